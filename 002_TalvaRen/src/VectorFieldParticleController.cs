/*
 * Steers live particles toward the summed vector-field force each frame, reading and writing the
 * particle buffer and using either every registered field or customVectorFields.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TalvaRen
{
    [RequireComponent(typeof(ParticleSystem))]
    public class VectorFieldParticleController : MonoBehaviour
    {
        public List<VectorField> customVectorFields;

        public float vectorScaler = 1;

        public bool allVectorFields = true;

        ParticleSystem.Particle[] particles;

        ParticleSystem ps;

        void Awake()
        {
            ps = GetComponent<ParticleSystem>();
            // World simulation space puts particle positions in the same space the fields test.
            ps.simulationSpace = ParticleSystemSimulationSpace.World;
            particles = new ParticleSystem.Particle[ps.maxParticles];
        }

        void Update()
        {
            int count = ps.GetParticles(particles);

            for (int i = 0; i < count; i++)
            {
                Vector3 force = (allVectorFields) ? VectorFieldManager.Instance.GetSumForce(particles[i].position) :
                                                    VectorFieldManager.Instance.GetSumForce(particles[i].position, customVectorFields);

                // Moves velocity a fraction smoothDeltaTime of the way toward the scaled force,
                // e.g. 2% at 0.02 s; particles outside every field keep their velocity.
                if (force != Vector3.zero)
                    particles[i].velocity = Vector3.Lerp(particles[i].velocity, force * vectorScaler, Time.smoothDeltaTime);
            }

            ps.SetParticles(particles, count);
        }
    }
}
