/*
 * These tests cover the vector-field scripts: a field read from a text file, the manager that
 * registers fields and sums their forces, particle and rigidbody users of those forces,
 * curve-driven magnitude, and demo movers. Each test resets the Host, builds GameObjects, then
 * advances frames with Host.Step or Host.Run. MakeField writes its file as a counts line, a size
 * line, a line of zeros, then one vector line per node, with components in z, x, y order. The
 * tests then check forces at chosen points against the node layout.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using TalvaRen;
using UnityEngine;
using Xunit;

public class TalvaRenTests
{
    // An nx by 2 by 2 field, of unit size unless the file gives another, whose nodes with the last x
    // index point right and the others forward. File lines hold z, x, y.
    static VectorField MakeField(float magnitude = 2, int nx = 2, string size = "1, 1, 1")
    {
        // The first line gives counts 2, nx, 2 in z, x, y order, so the loops below write 2·nx·2
        // vector lines, 8 when nx is 2.
        StringBuilder file = new StringBuilder("2, " + nx + ", 2\n" + size + "\n0, 0, 0");
        for (int j = 0; j < 2; j++)
            for (int i = 0; i < nx; i++)
                for (int l = 0; l < 2; l++)
                    file.Append(i < nx - 1 ? "\n1, 0, 0" : "\n0, 1, 0");
        VectorField field = new GameObject("Field").AddComponent<VectorField>();
        field.vectorFile = new TextAsset(file.ToString());
        field.magnitude = magnitude;
        return field;
    }

    [Fact]
    public void FieldReadsItsFileRegistersAndAnswersForPointsInsideOnly()
    {
        Host.Reset();
        VectorField field = MakeField();
        Host.Step();

        Assert.True(field.GetComponent<VectorFieldManager>() == VectorFieldManager.Instance);
        // x = -0.4 falls in the first x index, which points forward, and magnitude 2 gives (0, 0,
        // 2); x = 0.4 falls in the last index, which points right.
        Assert.True(field.GetForceAtPoint(new Vector3(-0.4f, 0.3f, 0.2f)) == new Vector3(0, 0, 2));
        Assert.True(field.GetForceAtPoint(new Vector3(0.4f, -0.3f, 0)) == new Vector3(2, 0, 0));
        Assert.True(field.GetForceAtPoint(new Vector3(5, 0, 0)) == Vector3.zero);
        // The ray grid has one entry per node: 2·2·2 = 8.
        Assert.Equal(8, field.GetRaySize().x * field.GetRaySize().y * field.GetRaySize().z);

        for (int n = 0; n < 30; n++)
        {
            Assert.True(field.IsPointInField(field.GetPointInField()));
            Assert.True(field.IsPointInField(field.GetPointOnEdge()));
            Assert.True(field.IsPointInField(field.GetPointOnVolume()));
            Vector3 corner = field.GetRandomCorner();
            // A unit field spans -0.5 to 0.5 on each axis, so corners and ray origins sit at ±0.5.
            Assert.Equal(0.5f, Mathf.Abs(corner.x), 4);
            Assert.Equal(0.5f, Mathf.Abs(field.GetRandomRay().origin.z), 4);
        }

        // Box and one arrow a node; the cone placeholder is loaded on the first draw.
        Host.DrawGizmos();
        // The 12 lines are the box edges and the 8 are one arrow line per node.
        Assert.Equal(12 + 8, Gizmos.lines.Count);
        Host.DrawGizmos();
        Assert.Equal(8, Gizmos.meshesDrawn);
    }

    [Fact]
    public void FileWithDecimalsAndAFinalNewlineReadsTheSameWhereCommasMarkDecimals()
    {
        Host.Reset();
        // A culture with comma decimals and dot grouping is made current, so these values must
        // parse the same as under the invariant culture.
        CultureInfo culture = (CultureInfo)CultureInfo.InvariantCulture.Clone();
        culture.NumberFormat.NumberDecimalSeparator = ",";
        culture.NumberFormat.NumberGroupSeparator = ".";
        CultureInfo previous = CultureInfo.CurrentCulture;
        CultureInfo.CurrentCulture = culture;
        try
        {
            VectorField field = new GameObject("Field").AddComponent<VectorField>();
            // The size line "2, 4, 0.5" in z, x, y order gives size (4, 0.5, 2). Each of the 8
            // nodes reads (x 0.08, z 0.6), and the trailing newline must not add a node.
            field.vectorFile = new TextAsset("2, 2, 2\n2, 4, 0.5\n0, 0, 0" + new StringBuilder().Insert(0, "\n0.6, 0.08, 0", 8) + "\n");
            field.magnitude = 1;
            Host.Step();

            Assert.True(field.size == new Vector3(4, 0.5f, 2));
            // At magnitude 1 the force is the node vector normalized; x = 2.2 lies past the
            // half-width of 2, so it gets zero.
            Assert.True(field.GetForceAtPoint(new Vector3(1.9f, 0, 0)) == new Vector3(0.08f, 0, 0.6f).normalized);
            Assert.True(field.GetForceAtPoint(new Vector3(2.2f, 0, 0)) == Vector3.zero);
        }
        finally
        {
            CultureInfo.CurrentCulture = previous;
        }
    }

    [Fact]
    public void PointInTheMarginOfAFineGridGetsTheEdgeNodesForce()
    {
        Host.Reset();
        VectorField field = MakeField(2, 11);
        Host.Step();

        // With 11 nodes along x, x = ±0.58 lies just outside the 0.5 half-width, yet still gets
        // the last node's right-pointing force or the first node's forward force.
        Assert.True(field.GetForceAtPoint(new Vector3(0.58f, 0, 0)) == new Vector3(2, 0, 0));
        Assert.True(field.GetForceAtPoint(new Vector3(-0.58f, 0, 0)) == new Vector3(0, 0, 2));
    }

    [Fact]
    public void PointsOnFacesOfAScaledTurnedFieldCoverEachFaceAndStayOnTheBox()
    {
        Host.Reset();
        // The seed makes the sampled face points repeatable.
        Random.InitState(3);
        VectorField field = MakeField(2, 2, "2, 3, 1");
        field.transform.localScale = new Vector3(2, 1, 0.5f);
        field.transform.rotation = Quaternion.Euler(0, 90, 0);
        Host.Step();

        // Size "2, 3, 1" in z, x, y order gives half-sizes of 1.5 on x, 0.5 on y and 1 on z.
        // InverseTransformPoint removes the scale and rotation, so points can be compared in these
        // local units.
        float[] half = { 1.5f, 0.5f, 1 };
        foreach (Face face in System.Enum.GetValues(typeof(Face)))
        {
            // The ±9 seeds lie outside any extent of this box, so the first sample always replaces
            // them.
            float[] min = { 9, 9, 9 }, max = { -9, -9, -9 };
            for (int n = 0; n < 100; n++)
            {
                Vector3 p = field.transform.InverseTransformPoint(field.GetPointOnFace(face));
                float[] local = { p.x, p.y, p.z };
                for (int a = 0; a < 3; a++)
                {
                    min[a] = Mathf.Min(min[a], local[a]);
                    max[a] = Mathf.Max(max[a], local[a]);
                }
            }
            // Along the face the points cover most of each side; across it they all lie on the face.
            for (int a = 0; a < 3; a++)
            {
                Assert.InRange(min[a], -half[a] - 1e-3f, half[a] + 1e-3f);
                Assert.InRange(max[a], -half[a] - 1e-3f, half[a] + 1e-3f);
                float spread = max[a] - min[a];
                // Across a face the spread is about zero. Along it, the spread must exceed 80% of
                // the side, since 1.6 times the half-size is 0.8 of the full length.
                Assert.True(spread < 1e-3f || spread > 1.6f * half[a], face + " axis " + a + " spread " + spread);
            }
        }
    }

    [Fact]
    public void FieldWithoutFileRegistersAndTheSceneRunsOn()
    {
        Host.Reset();
        VectorField field = new GameObject("Empty").AddComponent<VectorField>();
        TalvaRen.Rotate spin = new GameObject("Spin").AddComponent<TalvaRen.Rotate>();
        Host.Step();
        Assert.True(field.GetComponent<VectorFieldManager>() == VectorFieldManager.Instance);

        // The field's FixedUpdate throws on every physics step; the other scripts still run.
        Host.Run(29);
        Assert.Equal(25f, Quaternion.Angle(Quaternion.identity, spin.transform.rotation), 1);
    }

    [Fact]
    public void ManagerSumsEveryFieldOrOnlyTheListGiven()
    {
        Host.Reset();
        VectorField a = MakeField(2);
        VectorField b = MakeField(3);
        // At x = 0.3, field a gives its last x node's force, right with magnitude 2. Field b,
        // moved by 0.6, sees local x = -0.3 and gives its first node's force, forward with
        // magnitude 3, so the sum is (2, 0, 3).
        b.transform.position = new Vector3(0.6f, 0, 0);
        Host.Step();

        Vector3 p = new Vector3(0.3f, 0, 0);
        Assert.True(VectorFieldManager.Instance.GetSumForce(p) == new Vector3(2, 0, 3));
        Assert.True(VectorFieldManager.Instance.GetSumForce(p, new List<VectorField> { b }) == new Vector3(0, 0, 3));
    }

    [Fact]
    public void EmitterEmitsAtTheRateWithTheFieldsForceForEveryEmissionType()
    {
        foreach (Emission type in System.Enum.GetValues(typeof(Emission)))
        {
            Host.Reset();
            VectorField field = MakeField(2);
            VectorFieldParticleEmitter emitter = new GameObject("Emitter").AddComponent<VectorFieldParticleEmitter>();
            ParticleSystem ps = emitter.GetComponent<ParticleSystem>();
            var emission = ps.emission;
            // The test resets Host and builds fresh objects for each emission type, and every type
            // must emit at the same rate.
            emission.rateOverTime = 25;
            emitter.vectorField = field;
            emitter.emissionType = type;
            Host.Run(60);

            ParticleSystem.Particle[] buffer = new ParticleSystem.Particle[100];
            int count = ps.GetParticles(buffer);
            // One a period at most; the leftover of each period is dropped.
            Assert.InRange(count, 12, 25);
            // Each particle starts with the field's force as its velocity, so the speed equals the
            // magnitude of 2.
            for (int i = 0; i < count; i++) Assert.Equal(2f, buffer[i].velocity.magnitude, 3);
        }
    }

    [Fact]
    public void ParticleControllerSteersParticlesInsideTheFieldOnly()
    {
        Host.Reset();
        MakeField(2);
        ParticleSystem ps = new GameObject("Particles").AddComponent<ParticleSystem>();
        // Stopping the system leaves only the two particles emitted by hand, which the buffer
        // returns in the checks below.
        ps.Stop();
        ps.gameObject.AddComponent<VectorFieldParticleController>();
        ps.Emit(new ParticleSystem.EmitParams { position = new Vector3(0.4f, 0, 0), velocity = Vector3.zero }, 1);
        ps.Emit(new ParticleSystem.EmitParams { position = new Vector3(9, 0, 0), velocity = Vector3.up }, 1);
        Host.Run(6);

        ParticleSystem.Particle[] buffer = new ParticleSystem.Particle[2];
        ps.GetParticles(buffer);
        // The particle at x = 0.4 sits in a right-pointing cell, so it speeds up along x only. The
        // one at x = 9 lies outside the field, so it keeps its upward velocity.
        Assert.True(buffer[0].velocity.x > 0.1f && buffer[0].velocity.x < 2f);
        Assert.Equal(0f, buffer[0].velocity.y, 4);
        Assert.True(buffer[1].velocity == Vector3.up);
    }

    [Fact]
    public void RigidbodyControllerPushesTheBodyByTheFieldsForceAtAnyFrameRate()
    {
        foreach (int frames in new[] { 30, 120 })
        {
            Host.Reset();
            MakeField(2);
            GameObject body = new GameObject("Body");
            body.transform.position = new Vector3(0.3f, 0, 0);
            body.AddComponent<VectorFieldRigidbodyController>();
            // Both runs cover 0.5 s of simulated time. A force of 2 over 0.5 s on a body of
            // Unity's default mass of 1 gives a speed of about 1, whatever the frame count.
            Host.Run(frames, 0.5f / frames);

            Vector3 v = body.GetComponent<Rigidbody>().velocity;
            Assert.InRange(v.x, 0.9f, 1.1f);
            Assert.Equal(0f, v.z, 4);
        }
    }

    [Fact]
    public void AnimatedFieldTakesItsMagnitudeFromTheCurveAndLoops()
    {
        Host.Reset();
        VectorField field = MakeField();
        field.curveAnimation = ScriptableObject.CreateInstance<CurveAnimation>();
        field.curveAnimation.curve = AnimationCurve.Linear(0, 0, 1, 1);
        field.curveAnimation.amplitude = 10;
        field.animateMagnitude = true;

        Host.Run(25, 0.02f);
        // 25 steps of 0.02 s reach 0.5 s on the linear curve, and 0.5 × amplitude 10 gives 5.
        // After 40 more steps the time is 1.3 s, which loops to 0.3 and gives 3.
        Assert.Equal(5f, field.magnitude, 3);
        Host.Run(40, 0.02f);
        Assert.Equal(3f, field.magnitude, 3);
    }

    [Fact]
    public void FlyerShootsTowardItsTargetAndRotatorsTurn()
    {
        Host.Reset();
        GameObject target = new GameObject("Target");
        target.transform.position = new Vector3(100, 0, 0);
        DemoFlyer flyer = new GameObject("Flyer").AddComponent<DemoFlyer>();
        flyer.target = target.transform;
        flyer.randomOffset = 0;
        flyer.pulseDistance = 90;
        TalvaRen.Rotate spin = new GameObject("Spin").AddComponent<TalvaRen.Rotate>();
        RotateAround orbit = new GameObject("Orbit").AddComponent<RotateAround>();
        orbit.transform.position = new Vector3(5, 0, 0);
        orbit.origin = target.transform;
        orbit.speed = 90;

        Host.Step();
        // After one frame the flyer's velocity of (20, 0, 0) points straight at the target at x =
        // 100, since randomOffset is 0.
        Assert.True(flyer.GetComponent<Rigidbody>().velocity == new Vector3(20, 0, 0));
        Host.Run(59);
        // Pulses stop once it is within pulseDistance.
        Vector3 v = flyer.GetComponent<Rigidbody>().velocity;
        Assert.InRange(v.x, 30f, 130f);
        Assert.True(Vector3.Distance(flyer.transform.position, target.transform.position) < 90);

        Assert.Equal(50f, Quaternion.Angle(Quaternion.identity, spin.transform.rotation), 1);
        // The orbit starts 95 units from the target, so a quarter turn around it lands near (100,
        // 0, 95).
        Assert.True(Vector3.Distance(orbit.transform.position, new Vector3(100, 0, 95)) < 2);
    }
}
