using UnityEngine;

/// <summary>
/// Caches the particle renderer once at start; it is null when no ParticleSystemRenderer is
/// attached.
/// </summary>
public class ParticleSpeedScale : MonoBehaviour
{
	private ParticleSystemRenderer rend;

	// Start is called before the first frame update
	void Start()
	{
		rend = GetComponent<ParticleSystemRenderer>();
	}

	// Update is called once per frame
	void Update()
	{


	}
}
