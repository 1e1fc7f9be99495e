using UnityEngine;

public class Spawn3dGrid : MonoBehaviour
{
	/// <summary>
	/// Grid settings are edited in the inspector.
	/// </summary>
	public float scale = 0f;
	public int num = 5;

	// Start is called before the first frame update
	void Start()
	{

	}

	// Update is called once per frame
	void Update()
	{

	}
}
