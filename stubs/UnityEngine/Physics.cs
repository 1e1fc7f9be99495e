// Stand-in for the Unity engine: Rigidbody (no colliders, no gravity) and ParticleSystem,
// both moved in the Host's physics step.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ForceMode
    {
        Force = 0,
        Acceleration = 5,
        Impulse = 1,
        VelocityChange = 2
    }

    public class Rigidbody : Component
    {
        Vector3 force, acceleration, torque, angularAcceleration;

        public float mass { get; set; } = 1f;
        public Vector3 velocity { get; set; }
        public Vector3 angularVelocity { get; set; }
        public float maxAngularVelocity { get; set; } = 7f;

        public void AddForce(Vector3 f) { AddForce(f, ForceMode.Force); }

        public void AddForce(Vector3 f, ForceMode mode)
        {
            switch (mode)
            {
                case ForceMode.Force: force += f; break;
                case ForceMode.Acceleration: acceleration += f; break;
                case ForceMode.Impulse: velocity += f / mass; break;
                case ForceMode.VelocityChange: velocity += f; break;
            }
        }

        // The body's inertia is taken as its mass about every axis.
        public void AddRelativeTorque(Vector3 t, ForceMode mode = ForceMode.Force)
        {
            Vector3 world = transform.TransformDirection(t);
            switch (mode)
            {
                case ForceMode.Force: torque += world; break;
                case ForceMode.Acceleration: angularAcceleration += world; break;
                case ForceMode.Impulse: angularVelocity += world / mass; break;
                case ForceMode.VelocityChange: angularVelocity += world; break;
            }
        }

        /// <summary>
        /// No drag is applied here, so motion and spin change only through added forces and the
        /// angular cap, while a Unity Rigidbody starts with an angular drag of 0.05 that slows
        /// spinning.
        /// </summary>
        internal void Simulate(float dt)
        {
            velocity += (force / mass + acceleration) * dt;
            Vector3 w = angularVelocity + (torque / mass + angularAcceleration) * dt;
            if (w.magnitude > maxAngularVelocity) w = w.normalized * maxAngularVelocity;
            angularVelocity = w;
            force = acceleration = torque = angularAcceleration = Vector3.zero;

            transform.position += velocity * dt;
            if (w != Vector3.zero)
                transform.rotation = Quaternion.AngleAxis(w.magnitude * dt * Mathf.Rad2Deg, w) * transform.rotation;
        }
    }

    public enum ParticleSystemSimulationSpace
    {
        Local = 0,
        World = 1,
        Custom = 2
    }

    public struct MinMaxCurve
    {
        public float constant;

        public MinMaxCurve(float constant) { this.constant = constant; }

        public static implicit operator MinMaxCurve(float constant) { return new MinMaxCurve(constant); }
    }

    public class ParticleSystem : Component
    {
        readonly List<Particle> particles = new List<Particle>();
        float emitDebt;
        bool playing = true;

        /// <summary>
        /// Stored but never read here: the system plays from the start whatever its value, while
        /// Unity leaves a system with playOnAwake false stopped.
        /// </summary>
        public bool playOnAwake { get; set; } = true;
        public ParticleSystemSimulationSpace simulationSpace { get; set; }
        public int maxParticles { get; set; } = 1000;
        public Color startColor { get; set; } = Color.white;
        public float startSize { get; set; } = 1f;
        public float startLifetime { get; set; } = 5f;
        public float startSpeed { get; set; } = 5f;
        internal float rateOverTime = 10f;

        public EmissionModule emission { get { return new EmissionModule(this); } }

        public struct EmissionModule
        {
            readonly ParticleSystem system;

            internal EmissionModule(ParticleSystem system) { this.system = system; }

            public MinMaxCurve rateOverTime
            {
                get { return system.rateOverTime; }
                set { system.rateOverTime = value.constant; }
            }
        }

        public struct Particle
        {
            public Vector3 position;
            public Vector3 velocity;
            public float remainingLifetime;
            public float startLifetime;
            public Color32 startColor;
            public float startSize;
        }

        public struct EmitParams
        {
            internal bool positionSet, velocitySet, colorSet, sizeSet, lifetimeSet;
            Vector3 m_Position, m_Velocity;
            Color32 m_Color;
            float m_Size, m_Lifetime;

            public Vector3 position { get { return m_Position; } set { m_Position = value; positionSet = true; } }
            public Vector3 velocity { get { return m_Velocity; } set { m_Velocity = value; velocitySet = true; } }
            public Color32 startColor { get { return m_Color; } set { m_Color = value; colorSet = true; } }
            public float startSize { get { return m_Size; } set { m_Size = value; sizeSet = true; } }
            public float startLifetime { get { return m_Lifetime; } set { m_Lifetime = value; lifetimeSet = true; } }
        }

        /// <summary>
        /// Nothing here sets playing back to true, so a stopped system never emits again, whereas
        /// in Unity Play starts it again.
        /// </summary>
        public void Stop() { playing = false; }

        public void Emit(int count)
        {
            Emit(new EmitParams(), count);
        }

        // Without a set position or velocity a particle starts at the system, moving along its
        // forward axis at startSpeed.
        public void Emit(EmitParams p, int count)
        {
            for (int i = 0; i < count && particles.Count < maxParticles; i++)
            {
                float life = p.lifetimeSet ? p.startLifetime : startLifetime;
                Vector3 origin = simulationSpace == ParticleSystemSimulationSpace.World ? transform.position : Vector3.zero;
                particles.Add(new Particle
                {
                    position = p.positionSet ? p.position : origin,
                    velocity = p.velocitySet ? p.velocity : transform.forward * startSpeed,
                    remainingLifetime = life,
                    startLifetime = life,
                    startColor = p.colorSet ? p.startColor : (Color32)startColor,
                    startSize = p.sizeSet ? p.startSize : startSize
                });
            }
        }

        public int GetParticles(Particle[] buffer)
        {
            int n = Mathf.Min(buffer.Length, particles.Count);
            particles.CopyTo(0, buffer, 0, n);
            return n;
        }

        public void SetParticles(Particle[] buffer, int size)
        {
            particles.Clear();
            for (int i = 0; i < size; i++)
                if (buffer[i].remainingLifetime > 0) particles.Add(buffer[i]);
        }

        internal void Simulate(float dt)
        {
            if (playing)
            {
                emitDebt += rateOverTime * dt;
                int n = (int)emitDebt;
                emitDebt -= n;
                Emit(n);
            }
            for (int i = particles.Count - 1; i >= 0; i--)
            {
                Particle p = particles[i];
                p.remainingLifetime -= dt;
                p.position += p.velocity * dt;
                if (p.remainingLifetime <= 0) particles.RemoveAt(i);
                else particles[i] = p;
            }
        }
    }

    public class ParticleSystemRenderer : Renderer { }
}
