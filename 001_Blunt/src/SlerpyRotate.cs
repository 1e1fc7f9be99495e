/*
 * One link of a chain: each frame it turns partway toward its target's rotation, eases its scale
 * toward a Y stretch set by LaspOutput's hiPass, and sits along its own up axis at a distance from
 * loPass; lerpVal weights both the scale easing and the offset, and target must be set before
 * Start.
 */
using UnityEngine;

public class SlerpyRotate : MonoBehaviour
{
    public Transform target;
    private SlerpyRotate targetScript;

    public float lerpVal;
    Vector3 startScale;

    public float slerpSpeed = .3f;
    public float scaleLerpSpeed = .5f;
    public float maxScale = 2f;
    public float positionScale = 10f;
    public float scaleScale = 10f;
    

    public float posLerpSpeed = .1f;

    // Start is called before the first frame update
    void Start()
    {
        targetScript = target.GetComponent<SlerpyRotate>();
        startScale = transform.localScale;
    }

    // Update is called once per frame
    void Update()
    {
        transform.rotation = Quaternion.Slerp(transform.rotation, target.rotation, slerpSpeed);

        transform.localScale = Vector3.Lerp(transform.localScale, startScale + (Vector3.up * LaspOutput.instance.hiPass * scaleScale), lerpVal);
        transform.localPosition = transform.up * LaspOutput.instance.loPass * positionScale * lerpVal; 

    }
}
