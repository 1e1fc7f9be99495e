/*
 * Builds a demo scene around one VectorField, runs it for 180 frames through Host and prints the
 * state of every object it made, then counts the gizmo lines from one drawing pass. All wiring
 * goes through public fields set before Host.Run, so each component's Start, called on the first
 * Step, already sees them.
 */
using System;
using System.IO;
using TalvaRen;
using UnityEngine;

static class TalvaRenScenes
{
    // A field from a vector file steering particles and a body, a flyer, and two turning objects.
    public static void VectorFieldScene(string[] args)
    {
        // With no argument the file is fields/swirl.txt beside the built program, and
        // File.ReadAllText throws if it is missing.
        string file = args.Length > 0 ? args[0] : Path.Combine(AppContext.BaseDirectory, "fields", "swirl.txt");

        GameObject fieldObj = new GameObject("Field");
        fieldObj.transform.localScale = Vector3.one * 4;
        VectorField field = fieldObj.AddComponent<VectorField>();
        field.vectorFile = new TextAsset(File.ReadAllText(file));
        field.magnitude = 2;
        field.curveAnimation = ScriptableObject.CreateInstance<CurveAnimation>();
        field.curveAnimation.curve = AnimationCurve.Linear(0, 0.5f, 1, 1.5f);
        field.curveAnimation.time = 2;
        field.curveAnimation.amplitude = 2;
        field.animateMagnitude = true;

        GameObject particles = new GameObject("Particles");
        ParticleSystem ps = particles.AddComponent<ParticleSystem>();
        var emission = ps.emission;
        emission.rateOverTime = 40;
        ps.startLifetime = 2;
        VectorFieldParticleEmitter emitter = particles.AddComponent<VectorFieldParticleEmitter>();
        emitter.vectorField = field;
        emitter.emissionType = Emission.RandomInsideField;
        particles.AddComponent<VectorFieldParticleController>();

        GameObject body = new GameObject("Body");
        body.AddComponent<VectorFieldRigidbodyController>();

        GameObject target = new GameObject("Target");
        target.transform.position = new Vector3(20, 0, 0);
        GameObject flyerObj = new GameObject("Flyer");
        DemoFlyer flyer = flyerObj.AddComponent<DemoFlyer>();
        flyer.target = target.transform;
        flyer.pulseDistance = 10;
        flyer.randomOffset = 2;

        GameObject spinner = new GameObject("Spinner");
        spinner.AddComponent<TalvaRen.Rotate>();
        GameObject orbiter = new GameObject("Orbiter");
        orbiter.transform.position = new Vector3(5, 0, 0);
        RotateAround orbit = orbiter.AddComponent<RotateAround>();
        orbit.origin = fieldObj.transform;
        orbit.speed = 45;

        // At the default 1/60 s a frame, 180 frames are three seconds of game time, and Run stops
        // early only if Application.Quit has gone through.
        Host.Run(180);

        // The buffer is sized to maxParticles so GetParticles can copy every live particle, and
        // only the first count entries are read.
        ParticleSystem.Particle[] buffer = new ParticleSystem.Particle[ps.maxParticles];
        int count = ps.GetParticles(buffer);
        float speed = 0;
        for (int i = 0; i < count; i++) speed += buffer[i].velocity.magnitude;
        // With no live particle the mean falls back to 0 instead of dividing by zero.
        Console.WriteLine("particles: " + count + ", mean speed " + (count > 0 ? speed / count : 0).ToString("F2"));
        Console.WriteLine("body at " + body.transform.position + ", velocity " + body.GetComponent<Rigidbody>().velocity);
        Console.WriteLine("flyer at " + flyerObj.transform.position + ", target at " + target.transform.position);
        Console.WriteLine("spinner rotation " + spinner.transform.rotation + ", orbiter at " + orbiter.transform.position);
        Console.WriteLine("field magnitude " + field.magnitude.ToString("F2"));
        // DrawGizmos clears Gizmos first and then sends OnDrawGizmos, so the count covers this one
        // pass only.
        Host.DrawGizmos();
        Console.WriteLine("gizmo lines drawn: " + Gizmos.lines.Count);
    }
}
