/*
 * Orbits the object around origin's position about a world-space axis at speed degrees per second.
 */
using UnityEngine;

namespace TalvaRen
{
    public class RotateAround : MonoBehaviour
    {
        public Transform origin;
        public Vector3 axis = Vector3.up;
        public float speed = 10;

        void FixedUpdate()
        {
            transform.RotateAround(origin.position, axis, speed * Time.deltaTime);
        }
    }
}
