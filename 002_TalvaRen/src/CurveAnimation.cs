/*
 * Curve asset whose period and scale drive VectorField.AnimateMagnitude's looping magnitude.
 */
using UnityEngine;

namespace TalvaRen
{
    [CreateAssetMenu()]
    public class CurveAnimation : ScriptableObject
    {
        public AnimationCurve curve;
        public float time = 1;
        public float amplitude = 1;
    }
}
