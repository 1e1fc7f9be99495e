/*
 * Chain link that only eases its scale toward its start scale plus a uniform growth from
 * LaspOutput's loPass, at a rate set by lerpVal.
 */
using UnityEngine;

public class SlerpyRotate2 : MonoBehaviour
{
    public Transform target;
    private SlerpyRotate2 targetScript;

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
        targetScript = target.GetComponent<SlerpyRotate2>();
        startScale = transform.localScale;
    }

    // Update is called once per frame
    void Update()
    {
        // A fixed fraction per frame, so the easing speed depends on frame rate; lerpVal 0 never
        // changes scale.
        transform.localScale = Vector3.Lerp(transform.localScale, startScale + (Vector3.one * LaspOutput.instance.loPass * scaleScale), lerpVal);

    }
}
