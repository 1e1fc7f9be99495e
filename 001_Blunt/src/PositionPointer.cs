using UnityEngine;

public class PositionPointer : MonoBehaviour
{
	public float z = -5f;

	// Start is called before the first frame update
	void Start()
	{

	}

	// Update is called once per frame
	void Update()
	{
		Vector3 worldPos = HoloPlaySDK.RealsenseCalibrator.Instance.GetWorldPos(0);
		// Keeps the tracked x and y but pins depth to a fixed z.
		worldPos.z = z;
		transform.position = worldPos;
	}
}
