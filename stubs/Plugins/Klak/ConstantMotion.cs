// Stands in for Klak's ConstantMotion component (Klak.Motion): turns its transform about one local
// axis at a constant speed.
using UnityEngine;

namespace Klak.Motion
{
    public class ConstantMotion : MonoBehaviour
    {
        public enum RotationMode { Off, XAxis, YAxis, ZAxis }

        public RotationMode rotationMode = RotationMode.Off;
        /// <summary>Degrees a second.</summary>
        public float rotationSpeed = 30f;

        void Update()
        {
            if (rotationMode == RotationMode.Off) return;
            Vector3 axis = rotationMode == RotationMode.XAxis ? Vector3.right : rotationMode == RotationMode.YAxis ? Vector3.up : Vector3.forward;
            transform.Rotate(axis, rotationSpeed * Time.deltaTime);
        }
    }
}
