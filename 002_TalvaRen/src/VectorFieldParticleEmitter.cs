/*
 * Replaces a ParticleSystem's own emission with particles placed and launched from a VectorField.
 * Start stops the system and copies its start colour, size and lifetime into shared emit
 * parameters. Each physics step then emits at the system's rate-over-time constant, with position
 * and velocity chosen by emissionType.
 */
using UnityEngine;

namespace TalvaRen
{
    /// <summary>
    /// Spawn modes; Volume uses the box surface, RandomInsideField its interior.
    /// </summary>
    public enum Emission
    {
        VectorOrigins,
        RandomInsideField,
        Corners,
        Edges,
        Volume
    };

    [RequireComponent(typeof(ParticleSystem))]
    public class VectorFieldParticleEmitter : MonoBehaviour
    {
        public VectorField vectorField;
        public Emission emissionType;

        int index;
        float timer;
        float emissionInterval;

        ParticleSystem ps;

        ParticleSystem.EmitParams emitParams;

        void Start()
        {
            ps = GetComponent<ParticleSystem>();
            ps.playOnAwake = false;
            ps.Stop();

            emitParams = new ParticleSystem.EmitParams();
            emitParams.startColor = ps.startColor;
            emitParams.startSize = ps.startSize;
            emitParams.startLifetime = ps.startLifetime;
            // A rate of 0 makes the interval infinite, so nothing is emitted.
            emissionInterval = 1f / ps.emission.rateOverTime.constant;
        }

        void FixedUpdate()
        {
            // Recomputed each step so rate changes take effect while running.
            emissionInterval = 1f / ps.emission.rateOverTime.constant;
            
            if (timer > emissionInterval)
            {
                // Emits as many particles as whole intervals have passed, e.g. 0.05 s at rate 50
                // (interval 0.02) gives 2; the remainder is dropped when timer resets to 0.
                int count = (int)(timer / emissionInterval);
                    
                for (int i = 0; i < count; i++)
                {
                    switch (emissionType)
                    {
                        case Emission.RandomInsideField:
                            emitParams.position = vectorField.GetPointInField();
                            emitParams.velocity = vectorField.GetForceAtPoint(emitParams.position);

                            break;
                        case Emission.VectorOrigins:
                            Ray ray = vectorField.GetRandomRay();

                            emitParams.position = vectorField.transform.TransformPoint(ray.origin);
                            // Velocity comes straight from the chosen ray rather than from a point
                            // lookup, so it matches that sample exactly.
                            emitParams.velocity = vectorField.transform.TransformDirection(ray.direction) * vectorField.magnitude;
                            break;

                        case Emission.Corners:
                            emitParams.position = vectorField.GetRandomCorner();
                            // Corners lie within the field's 0.1 margin, so the lookup returns the
                            // corner cell's force instead of zero.
                            emitParams.velocity = vectorField.GetForceAtPoint(emitParams.position);
                            break;

                        case Emission.Edges:
                            emitParams.position = vectorField.GetPointOnEdge();
                            emitParams.velocity = vectorField.GetForceAtPoint(emitParams.position);
                            break;

                        case Emission.Volume:
                            emitParams.position = vectorField.GetPointOnVolume();
                            emitParams.velocity = vectorField.GetForceAtPoint(emitParams.position);
                            break;
                    }

                    ps.Emit(emitParams, 1);

                }

                timer = 0;
            }

            // Inside FixedUpdate, Time.deltaTime returns the fixed step length.
            timer += Time.deltaTime;
        }
    }
}
