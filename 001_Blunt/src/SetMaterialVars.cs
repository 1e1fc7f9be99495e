/*
 * Cycles a material's color through the hue wheel over time, gives an optional light the opposite
 * hue, and pushes a vertical vector scaled by LaspOutput's hiPass value into the material.
 */
using UnityEngine;

public class SetMaterialVars : MonoBehaviour
{
    private float lightTime;

    public Material mat;
    public string floatName;
    public string vectorName = "_dir";
    public string colorName = "_Color";
    public Light light;
    public float val = .5f;

    public float offsetScale = 5f;
    public float lightSpeed = .1f;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        lightTime += Time.deltaTime * lightSpeed;   
        
        // Keeps the hue in 0–1 as HSVToRGB expects.
        if(lightTime > 1f)
        {
            lightTime--;
        }

        // Half a turn ahead: lightTime 0.7 gives 1.2, wrapped to 0.2.
        float lightTime2 = lightTime + .5f;
        if(lightTime2 > 1f)
        {
            lightTime2 --;
        }

        if(light != null)
        {
            light.color = Color.HSVToRGB(lightTime2, .8f, .8f);
        }

        mat.SetColor(colorName, Color.HSVToRGB(lightTime, .8f, .8f));

        Vector4 dir = new Vector4(0f, offsetScale * LaspOutput.instance.hiPass, 0f, 0f);
        mat.SetVector(vectorName, dir);

    }
}
