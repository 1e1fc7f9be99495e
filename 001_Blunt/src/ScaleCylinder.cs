using UnityEngine;

public class ScaleCylinder : MonoBehaviour
{
    Vector3 startScale;

    public float scale;
    public Lasp.FilterType filter;
    public float amp;

    // Start is called before the first frame update
    void Start()
    {
        startScale = transform.localScale;
    }

    // Update is called once per frame
    void Update()
    {
        // Only y grows. For example, level 0.2, amp 0.1 and scale 10 add 3 to the start height.
        transform.localScale = startScale + (Vector3.up * (LaspOutput.instance.LaspByFilter(filter) + amp) * scale);
    }
}
