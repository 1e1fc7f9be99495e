/*
 * Holds one shared manager and the list of registered fields, and sums their forces at a point.
 * Enabling a new manager destroys the GameObject of the previous one, which may be a field's own
 * object since VectorField.Start adds the manager there.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TalvaRen
{
    public class VectorFieldManager : MonoBehaviour
    {
        public static VectorFieldManager Instance;

        List<VectorField> vectorFields;

        void OnEnable()
        {
            if (Instance != null) Destroy(Instance.gameObject);

            Instance = this;
        }

        void OnDisable()
        {
            if (Instance == this) Instance = null;
        }


        public void AddVectorField(VectorField vectorField)
        {
            if (vectorFields == null) vectorFields = new List<VectorField>();

            if (!vectorFields.Contains(vectorField))
            {
                vectorFields.Add(vectorField);
            }
        }

        public Vector3 GetSumForce(Vector3 pos, List<VectorField> customVectors = null)
        {
            // A custom list replaces the registered one; fields whose box the point lies outside
            // add zero.
            var arr = (customVectors == null) ? vectorFields : customVectors;

            Vector3 f = Vector3.zero;

            foreach (var vf in arr)
            {
                f += vf.GetForceAtPoint(pos);
            }

            return f;
        }
    }
}
