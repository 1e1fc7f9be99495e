/*
 * Spawns a chain of num copies at this position, each targeting the previous one (the first
 * targets the spawner) with a growing lerpVal and shrinking size.
 */
using UnityEngine;

public class SpawnMany : MonoBehaviour
{
	public GameObject obj;
	GameObject lastObj;
	public int num = 30;
	public float scale = 5f;

	// Start is called before the first frame update
	void Start()
	{
		lastObj = gameObject;
		for (int i = 0; i < num; i++)
		{
			// With num 30 and scale 5: copy 0 gets 0.01 and size 4.95, copy 29 about 0.977 and
			// size about 0.12.
			float finScale = (float)i / num + .01f;
			GameObject inst = Instantiate(obj, transform.position, Quaternion.identity);
			if (inst.GetComponent<SlerpyRotate>() != null)
			{
				inst.GetComponent<SlerpyRotate>().target = lastObj.transform;
				inst.GetComponent<SlerpyRotate>().lerpVal = finScale;
			}
			else if (inst.GetComponent<SlerpyRotate2>() != null)
			{
				inst.GetComponent<SlerpyRotate2>().target = lastObj.transform;
				inst.GetComponent<SlerpyRotate2>().lerpVal = finScale;
			}

			inst.transform.localScale = Vector3.Lerp(scale * Vector3.one, Vector3.zero, finScale);

			lastObj = inst;
		}
	}

	// Update is called once per frame
	void Update()
	{

	}
}
