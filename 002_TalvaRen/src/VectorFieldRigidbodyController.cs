using System.Collections.Generic;
using UnityEngine;

namespace TalvaRen
{
    [RequireComponent(typeof(Rigidbody))]
    public class VectorFieldRigidbodyController : MonoBehaviour
    {
        public List<VectorField> customVectorFields;

        public bool allVectorFields = true;

        Rigidbody r;

        // Use this for initialization
        void Start()
        {
            r = GetComponent<Rigidbody>();
        }

        void FixedUpdate()
        {
            // Needs the manager to exist, which happens once any VectorField has started.
            Vector3 f = (allVectorFields) ? VectorFieldManager.Instance.GetSumForce(transform.position) :
                                            VectorFieldManager.Instance.GetSumForce(transform.position, customVectorFields);

            // Called every physics step, so the force does not depend on the frame rate.
            if (f != Vector3.zero) r.AddForce(f);
        }
    }
}
