/*
 * Records a path while Space is held: pressing creates a new parent object with a SequencePlayer
 * and drops a node here, holding drops another node whenever the spawner has moved more than
 * stepSize since the last one, and releasing hands the collected nodes to that player and empties
 * the list for the next path.
 */
using System.Collections.Generic;
using UnityEngine;

public class SpawnAudioSequence : MonoBehaviour
{

    private bool drawing = false;

    public GameObject nodeObj;

    public float stepSize = 1f;
    private Vector3 lastPos;

    public int notes = 10;
    public float notesPerMinute = 120f;

    GameObject currentSequenceObj;

    public List<NodeObj> nodes = new List<NodeObj>();

    bool play = true;

    // Update is called once per frame
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Space))
        {
            drawing = true;
            currentSequenceObj = new GameObject();
            currentSequenceObj.AddComponent<SequencePlayer>();

            GameObject instNode = Instantiate(nodeObj, transform.position, Quaternion.identity, currentSequenceObj.transform);
            nodes.Add(instNode.GetComponent<NodeObj>());

            lastPos = transform.position;
        }

        if (Input.GetKey(KeyCode.Space))
        {
            float dist = Vector3.Distance(transform.position, lastPos);

            // Example: stepSize 1 and 0.4 units per frame drops a node every third frame, at 1.2.
            if (dist > stepSize)
            {
                GameObject instNode = Instantiate(nodeObj, transform.position, Quaternion.identity, currentSequenceObj.transform);
                nodes.Add(instNode.GetComponent<NodeObj>());
                lastPos = transform.position;
            }
        }

        if (Input.GetKeyUp(KeyCode.Space))
        {
            drawing = false;
            currentSequenceObj.GetComponent<SequencePlayer>().nodes = nodes.ToArray();
            nodes.Clear();
        }
    }
}
