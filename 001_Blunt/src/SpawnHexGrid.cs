/*
 * At startup, fills a grid of spawnee copies centered ahead of the camera, shifting every other
 * row sideways by hexOffsetAmt.
 */
using UnityEngine;

public class SpawnHexGrid : MonoBehaviour
{
	public Transform cam;

	public GameObject spawnee;

	public float offsetFromCam = 10f;

	public float width = 0f;
	public float height = 0f;
	public float scale = 1f;

	bool hexOffset = false;
	public float hexOffsetAmt =1f;

	// Start is called before the first frame update
	void Start()
	{
		// Bounds are inclusive, so width 2 gives five columns, -2 to 2, times scale.
		for (float y = -height; y <= height; y++)
		{
			for (float x = -width; x <= width; x++)
			{
				Vector3 spawnPos = cam.position + (Vector3.forward * offsetFromCam);
				spawnPos.x += x * scale;
				if (hexOffset)
				{
					spawnPos.x += hexOffsetAmt;
				}
				spawnPos.y += y * scale;
				Instantiate(spawnee, spawnPos, Quaternion.identity);
			}

			// Toggled after each row, so the first row is unshifted and rows alternate.
			hexOffset = !hexOffset;
		}
	}

	// Update is called once per frame
	void Update()
	{

	}
}
