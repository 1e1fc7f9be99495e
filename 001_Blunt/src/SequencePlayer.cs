using UnityEngine;

public class SequencePlayer : MonoBehaviour
{
	/// <summary>
	/// Filled by SpawnAudioSequence when space is released, in drawing order.
	/// </summary>
	public NodeObj[] nodes;
	// Start is called before the first frame update
	void Start()
	{

	}

	// Update is called once per frame
	void Update()
	{

	}
}
