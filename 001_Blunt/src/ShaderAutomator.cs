/*
 * Drives a list of named material properties each frame. For each entry, a driving value comes
 * from LaspOutput's filtered level or from a shared timer that wraps from 1 back to 0, chosen by
 * its automation type. That value is then written as a float, an HSV hue, or a scale on the
 * entry's vector, by its variable type.
 */
using UnityEngine;

public class ShaderAutomator : MonoBehaviour
{
    public enum ShaderVariableType
    {
        _float,
        _color,
        _vector3,
        _vector4
    }

    public enum AutomationType
    {
        lasp,
        additive,
        pingpong
    }

    /// <summary>
    /// One automated property: its shader name, how to write it, which source drives it, and for
    /// audio input the output range and filter.
    /// </summary>
    [System.Serializable]
    public struct ShaderVariable
    {
        [System.Serializable]
        public struct LaspValues
        {
            public float min;
            public float max;
            public Lasp.FilterType filterType;
        }

        public string name;
        public ShaderVariableType varType;
        public Vector4 vectorComponents;
        public AutomationType autoType;
        public bool laspInput;
        public LaspValues lasp;
    }

    public Material mat;
    Material matBackup;

    public ShaderVariable[] variableStructs;
    public float timeSpeed = .1f;
    private float additiveTime;


    // Start is called before the first frame update
    void Start()
    {
        matBackup = mat;
    }

    // Update is called once per frame
    void Update()
    {
        // One timer shared by every additive entry, advancing timeSpeed per second; at 0.1 it
        // loops every ten seconds.
        additiveTime += Time.deltaTime * timeSpeed;

        if(additiveTime > 1f)
        {
            additiveTime--;
        }

        foreach(ShaderVariable svs in variableStructs)
        {
            float indepVal = 0f;

            switch(svs.autoType)
            {
                case AutomationType.lasp:
                    // Remap is given the 0–1 source range and the entry's min and max.
                    indepVal = LaspOutput.instance.LaspByFilter(svs.lasp.filterType).Remap(0f, 1f, svs.lasp.min, svs.lasp.max);
                    break;

                case AutomationType.additive:
                    indepVal = additiveTime;
                    break;

                case AutomationType.pingpong:
                    break;
            }

            switch(svs.varType)
            {
                case ShaderVariableType._float:
                    mat.SetFloat(svs.name, indepVal);
                    break;

                case ShaderVariableType._color:
                    mat.SetColor(svs.name, Color.HSVToRGB(indepVal, .8f, .8f));
                    break;

                case ShaderVariableType._vector3:
                    // Converting to Vector3 drops w, so components (1,2,3,4) at value 0.5 are sent
                    // as (0.5,1,1.5,0).
                    Vector3 finVectComps3 = svs.vectorComponents;
                    mat.SetVector(svs.name, indepVal * finVectComps3);
                    break;

                case ShaderVariableType._vector4:
                    mat.SetVector(svs.name, indepVal * svs.vectorComponents);
                    break;
            }
        }
    }
}
