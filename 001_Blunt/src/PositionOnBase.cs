using UnityEngine;

public class PositionOnBase : MonoBehaviour
{
    public Transform objBase;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        // Copies only the position each frame; rotation and scale stay independent.
        transform.position = objBase.position;
    }
}
