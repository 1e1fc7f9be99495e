/*
 * Spins the object about axis in its own space at speed degrees per second.
 */
using UnityEngine;

namespace TalvaRen
{
    public class Rotate : MonoBehaviour
    {

        public float speed = 50;
        public Vector3 axis = Vector3.up;

        void FixedUpdate()
        {
            transform.Rotate(axis, speed * Time.deltaTime);
        }
    }
}
