/*
 * Keeps a Rigidbody hovering near target with impulses: each shot aims at a random point on a
 * sphere of radius randomOffset around the target with strength impulseSpeed, fired once at start
 * and again on every frame the body is farther than pulseDistance.
 */
using UnityEngine;

namespace TalvaRen
{
    [RequireComponent(typeof(Rigidbody))]
    public class DemoFlyer : MonoBehaviour
    {
        public Transform target;

        Rigidbody rigidB;

        public float impulseSpeed = 10;
        public float pulseDistance = 100;
        public float randomOffset = 50;

        // Use this for initialization
        void Start()
        {
            rigidB = GetComponent<Rigidbody>();

            PulseShot();
        }

        // Update is called once per frame
        void Update()
        {
            if (Vector3.Distance(transform.position, target.position) > pulseDistance) PulseShot();
        }

        void PulseShot()
        {
            Vector3 endTarget = target.position + Random.onUnitSphere * randomOffset;

            Vector3 dir = endTarget - transform.position;

            rigidB.AddForce(dir.normalized * impulseSpeed, ForceMode.Impulse);
        }
    }
}
