/*
 * Tests scene scripts by building GameObjects and components, advancing the test host with Step or
 * Run, and checking the results against values traced by hand. xUnit makes a new instance for
 * every test, so the constructor resets the host before each test and Dispose tidies up after it.
 * Play writes a one-second sine tone to a temporary WAV file and points LASP_INPUT at it. Tests
 * that then add a LaspOutput read their low-, high- and band-pass levels from that tone. The Near
 * overloads compare floats, vectors and colors within a small tolerance.
 */
using System;
using System.Collections.Generic;
using System.IO;
using CoherentNoise.Generation;
using DFVolume;
using HoloPlaySDK;
using Klak.Motion;
using Solrifen;
using UnityEngine;
using Xunit;
using AT = ShaderAutomator.AutomationType;
using VT = ShaderAutomator.ShaderVariableType;

public class SceneScriptTests : IDisposable
{
    /// <summary>
    /// Paths of every WAV file written by Play in this test, kept so Dispose can delete them.
    /// </summary>
    readonly List<string> wavs = new List<string>();

    /// <summary>
    /// Runs once per test, because xUnit builds a new instance for each Fact.
    /// </summary>
    public SceneScriptTests() { Host.Reset(); }

    public void Dispose()
    {
        // Clearing the variable stops the next test from hearing this test's tone.
        // LaspOutputReadsEachFilterOfTheInput expects a bypass level of exactly 0 before it calls
        // Play itself.
        Environment.SetEnvironmentVariable("LASP_INPUT", null);
        foreach (string w in wavs) File.Delete(w);
    }

    // Plays a mono 16-bit tone of one second through LASP_INPUT.
    void Play(float amplitude, float hz)
    {
        // A GUID file name keeps several Play calls in one test from overwriting each other.
        string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".wav");
        wavs.Add(path);
        int rate = 48000;
        using (BinaryWriter w = new BinaryWriter(File.Create(path)))
        {
            // Writes the standard 44-byte PCM WAV header. The RIFF size is 36 plus the data bytes,
            // followed by fmt size 16, format 1, one channel, the rate, a byte rate of rate * 2,
            // block align 2 and 16 bits. Char arrays are written so BinaryWriter emits bare ASCII,
            // without the length prefix that Write(string) adds.
            w.Write("RIFF".ToCharArray()); w.Write(36 + rate * 2); w.Write("WAVEfmt ".ToCharArray());
            w.Write(16); w.Write((short)1); w.Write((short)1); w.Write(rate); w.Write(rate * 2); w.Write((short)2); w.Write((short)16);
            // The data chunk holds rate * 2 = 96000 bytes, which is 48000 mono 16-bit samples or
            // one second.
            w.Write("data".ToCharArray()); w.Write(rate * 2);
            // The peak sample is amplitude * 32767, so amplitude 0.5 peaks near 16383. The cast
            // truncates toward zero.
            for (int i = 0; i < rate; i++) w.Write((short)(amplitude * 32767 * Math.Sin(2 * Math.PI * hz * i / rate)));
        }
        // The variable is set only after the using block has closed the file, so a reader finds a
        // complete file.
        Environment.SetEnvironmentVariable("LASP_INPUT", path);
    }

    /// <summary>
    /// Each call builds a new quad at z = 1 with forward normals. A test can keep one copy
    /// untouched and compare a transformed mesh against it.
    /// </summary>
    static Mesh Quad()
    {
        return new Mesh
        {
            vertices = new[] { new Vector3(-1, -1, 1), new Vector3(1, -1, 1), new Vector3(1, 1, 1), new Vector3(-1, 1, 1) },
            normals = new[] { Vector3.forward, Vector3.forward, Vector3.forward, Vector3.forward },
            triangles = new[] { 0, 2, 1, 0, 3, 2 }
        };
    }

    static void Near(float expected, float actual, float tolerance = 1e-4f)
    {
        Assert.True(Mathf.Abs(expected - actual) <= tolerance, "expected " + expected + ", got " + actual);
    }

    /// <summary>
    /// A squared distance below 1e-8 means a Euclidean distance below 1e-4 over all four
    /// components. Vector3 arguments convert to Vector4 with w set to 0.
    /// </summary>
    static void Near(Vector4 expected, Vector4 actual)
    {
        Vector4 d = expected - actual;
        Assert.True(d.x * d.x + d.y * d.y + d.z * d.z + d.w * d.w < 1e-8f, "expected " + expected + ", got " + actual);
    }

    /// <summary>
    /// Colors are compared as RGBA vectors with the same 1e-4 distance.
    /// </summary>
    static void Near(Color expected, Color actual)
    {
        Near(new Vector4(expected.r, expected.g, expected.b, expected.a), new Vector4(actual.r, actual.g, actual.b, actual.a));
    }

    [Fact]
    public void PlanetGen3DeformsAlongTheRadiusEachFrame()
    {
        GameObject go = new GameObject("planet");
        Mesh shared = Quad();
        go.AddComponent<MeshFilter>().sharedMesh = shared;
        go.transform.position = new Vector3(2, 0, 0);
        PlanetGen3 planet = go.AddComponent<PlanetGen3>();
        planet.noiseSeed = 7;
        planet.outerScale = 0.5f;
        Host.Step();

        // Reading MeshFilter.mesh gives this object's own copy. The assertion that follows shows
        // that the shared mesh keeps its original vertices.
        Mesh mesh = go.GetComponent<MeshFilter>().mesh;
        Assert.Equal(Quad().vertices, shared.vertices);
        Vector3[] first = mesh.vertices;
        for (int i = 0; i < 4; i++)
        {
            // The expected vertex is traced by hand: the world-space sample is the sum of gen and
            // a ValueNoise seeded 10. The vertex moves along its direction from the local origin
            // by that sum times outerScale 0.5.
            Vector3 world = go.transform.TransformPoint(shared.vertices[i]);
            float noise = planet.gen.GetValue(world) + new ValueNoise(10).GetValue(world);
            Vector3 expected = shared.vertices[i] + shared.vertices[i].normalized * noise * 0.5f;
            Near(expected, first[i]);
        }
        // The bounds must be recalculated: the height equals the lower of the two top vertices'
        // displaced y minus the higher of the two bottom ones.
        Near(Mathf.Max(first[2].y, first[3].y) - Mathf.Min(first[0].y, first[1].y), mesh.bounds.size.y);
        // The normals are recalculated after displacement, so they no longer point straight
        // forward.
        Assert.NotEqual(Vector3.forward, mesh.normals[0]);

        // Each pass starts again from the base shape; moving the object samples other noise.
        planet.RenoisePlanet();
        // Running RenoisePlanet again at the same position gives identical vertices, which shows
        // that the displacement does not build up from pass to pass.
        Assert.Equal(first, mesh.vertices);
        go.transform.position = new Vector3(5.5f, 0, 0);
        Host.Step();
        Assert.NotEqual(first, mesh.vertices);
    }

    [Fact]
    public void PlanetGen3SeedZeroPicksBothSeeds()
    {
        // Seeding Unity's random generator makes the seeds chosen for noiseSeed 0 the same on
        // every run.
        UnityEngine.Random.InitState(3);
        GameObject go = new GameObject("planet");
        go.AddComponent<MeshFilter>().sharedMesh = Quad();
        PlanetGen3 planet = go.AddComponent<PlanetGen3>();
        planet.multiLevelNoise = false;
        Host.Step();
        Assert.NotEqual(0, planet.noiseSeed);
        Vector3 p = new Vector3(0.3f, 1.7f, 2.2f);
        // The second generator must differ from the one seeded 10, showing that it was reseeded as
        // well.
        Assert.NotEqual(new ValueNoise(10).GetValue(p), planet.gen2.GetValue(p));
        // With multiLevelNoise off and scale 1, GetNoiseVector equals gen alone.
        Near(planet.gen.GetValue(p), planet.GetNoiseVector(p, 1f));
    }

    [Fact]
    public void SpawnManyChainsSlerpyRotateLinksThatFollowAndMoveWithTheLevels()
    {
        // A 100 Hz tone falls in the low-pass band; the later check expects lo > 0.4 and hi <
        // 0.05.
        Play(0.5f, 100);
        new GameObject("lasp").AddComponent<LaspOutput>();
        GameObject prefab = Host.Prefab("link");
        prefab.AddComponent<SlerpyRotate>();
        SpawnMany spawner = new GameObject("spawner").AddComponent<SpawnMany>();
        spawner.obj = prefab;
        spawner.num = 4;
        // The spawner is turned 90 degrees about z, so a link easing 0.3 of the way from identity
        // reaches 0.3 * 90 = 27 degrees after one frame.
        spawner.transform.rotation = Quaternion.Euler(0, 0, 90);
        Host.Step();

        List<SlerpyRotate> links = Host.SceneObjects().ConvertAll(g => g.GetComponent<SlerpyRotate>()).FindAll(l => l != null);
        Assert.Equal(4, links.Count);
        // The first link follows the spawner and each later link follows the one spawned before
        // it.
        Assert.Same(spawner.transform, links[0].target);
        for (int i = 1; i < 4; i++) Assert.Same(links[i - 1].transform, links[i].target);
        // The last of the four links carries lerpVal 0.76, whereas the scale check below uses 0.26
        // for link 1.
        Near(0.76f, links[3].lerpVal);

        // The first link turns 0.3 of the way each frame; the later ones trail behind.
        Near(27f, Quaternion.Angle(Quaternion.identity, links[0].transform.rotation), 0.1f);
        Assert.True(Quaternion.Angle(Quaternion.identity, links[3].transform.rotation) < 27f);

        float lo = LaspOutput.instance.loPass, hi = LaspOutput.instance.hiPass;
        Assert.True(lo > 0.4f && hi < 0.05f, "lo " + lo + ", hi " + hi);
        Vector3 up = links[1].transform.up;
        // Link 1's local position is its up vector times lo * 10 * 0.26.
        Near(up * lo * 10f * 0.26f, links[1].transform.localPosition);
        // Spawned at 5 * (1 - 0.26), then eased 0.26 of the way toward that plus the high-pass growth.
        Near(3.7f + 0.26f * hi * 10f, links[1].transform.localScale.y);
    }

    [Fact]
    public void SpawnManyChainsSlerpyRotate2LinksThatGrowWithTheLowPassLevel()
    {
        Play(0.5f, 100);
        new GameObject("lasp").AddComponent<LaspOutput>();
        GameObject prefab = Host.Prefab("link");
        prefab.AddComponent<SlerpyRotate2>();
        SpawnMany spawner = new GameObject("spawner").AddComponent<SpawnMany>();
        spawner.obj = prefab;
        spawner.num = 2;
        Host.Step();

        // Find returns the first matching scene object, which is the link whose target is the
        // spawner.
        SlerpyRotate2 link = Host.SceneObjects().Find(g => g.GetComponent<SlerpyRotate2>() != null).GetComponent<SlerpyRotate2>();
        Assert.Same(spawner.transform, link.target);
        float lo = LaspOutput.instance.loPass;
        Near(4.95f + 0.01f * lo * 10f, link.transform.localScale.x);
        // Equal x and z scales show that the growth is the same on both horizontal axes.
        Assert.Equal(link.transform.localScale.x, link.transform.localScale.z);
    }

    [Fact]
    public void LaspOutputReadsEachFilterOfTheInput()
    {
        LaspOutput lasp = new GameObject("lasp").AddComponent<LaspOutput>();
        // The instance is set as soon as the component is added, before any Step.
        Assert.Same(lasp, LaspOutput.instance);
        Host.Step();
        // No input is set yet, so the level is exactly 0.
        Assert.Equal(0f, lasp.LaspByFilter(Lasp.FilterType.Bypass));

        Play(0.5f, 12000);
        Host.Step();
        // For a sine of amplitude 0.5 the bypass level is 0.5 ± 0.01, matching the peak rather
        // than the RMS value of about 0.354.
        Near(0.5f, lasp.LaspByFilter(Lasp.FilterType.Bypass), 0.01f);
        Assert.Equal(lasp.hiPass, lasp.LaspByFilter(Lasp.FilterType.HighPass));
        // A 12 kHz tone lands in the high-pass band, with the low-pass level under 0.01.
        Assert.True(lasp.hiPass > 0.45f && lasp.loPass < 0.01f, "lo " + lasp.loPass + ", hi " + lasp.hiPass);
        Assert.Equal(lasp.loPass, lasp.LaspByFilter(Lasp.FilterType.LowPass));
        Assert.Equal(lasp.bandPass, lasp.LaspByFilter(Lasp.FilterType.BandPass));
    }

    [Fact]
    public void SpawnHexGridShiftsEveryOtherRowInFrontOfTheCamera()
    {
        GameObject cam = new GameObject("cam");
        cam.transform.position = new Vector3(1, 2, 3);
        cam.transform.rotation = Quaternion.Euler(0, 90, 0);
        SpawnHexGrid grid = new GameObject("grid").AddComponent<SpawnHexGrid>();
        grid.cam = cam.transform;
        grid.spawnee = Host.Prefab("hex");
        grid.width = 1.5f;
        grid.height = 1;
        grid.scale = 2;
        grid.hexOffsetAmt = 0.5f;
        Host.Step();

        List<Vector3> spots = Host.SceneObjects().FindAll(g => g.name == "hex(Clone)").ConvertAll(g => g.transform.position);
        // The positions describe 4 columns by 3 rows spaced 2 apart on x and y. Index 4 starts the
        // second row at -2 + 0.5, the row offset. Index 11 ends the unshifted third row at x 4.
        Assert.Equal(12, spots.Count);
        Near(new Vector3(-2, 0, 13), spots[0]);
        Near(new Vector3(-1.5f, 2, 13), spots[4]);
        Near(new Vector3(4, 4, 13), spots[11]);
    }

    [Fact]
    public void SpawnAudioSequenceDrawsNodesAtThePointerWhileSpaceIsHeld()
    {
        GameObject pointer = new GameObject("pointer");
        pointer.AddComponent<PositionPointer>();
        SpawnAudioSequence draw = pointer.AddComponent<SpawnAudioSequence>();
        draw.nodeObj = Host.Prefab("node");
        draw.nodeObj.AddComponent<NodeObj>();
        PositionOnBase cursor = new GameObject("cursor").AddComponent<PositionOnBase>();
        cursor.objBase = pointer.transform;

        SequencePlayer[] players = new SequencePlayer[2];
        for (int drawing = 0; drawing < 2; drawing++)
        {
            // Setting the position before Space goes down places the pointer at the start of the
            // stroke.
            RealsenseCalibrator.Instance.SetWorldPos(0, new Vector3(0, drawing, 9));
            Host.SetKey(KeyCode.Space, true);
            foreach (float x in new[] { 0.5f, 1.2f, 2f, 2.5f, 3.1f })
            {
                RealsenseCalibrator.Instance.SetWorldPos(0, new Vector3(x, drawing, 9));
                Host.Step();
            }
            // The cursor keeps the pointer's x and y, while world z 9 maps to -5.
            Near(new Vector3(3.1f, drawing, -5), cursor.transform.position);
            Host.SetKey(KeyCode.Space, false);
            // The frame after Space is released passes the stroke's nodes to a new SequencePlayer
            // and empties draw.nodes.
            Host.Step();
            // FindLast picks the newest player, so the second drawing's player is not mistaken for
            // the first.
            players[drawing] = Host.SceneObjects().FindLast(g => g.GetComponent<SequencePlayer>() != null).GetComponent<SequencePlayer>();
            Assert.Empty(draw.nodes);
        }

        // Space goes down at x 0.5; nodes follow each move of more than 1 from the last one.
        Assert.Equal(3, players[0].nodes.Length);
        for (int i = 0; i < 3; i++) Near(new Vector3(new[] { 0.5f, 2f, 3.1f }[i], 0, -5), players[0].nodes[i].transform.position);
        Assert.Equal(3, players[1].nodes.Length);
        // Nodes are parented under the player that received them.
        Assert.Same(players[1].transform, players[1].nodes[2].transform.parent);
        Near(new Vector3(3.1f, 1, -5), players[1].nodes[2].transform.position);
    }

    [Fact]
    public void ScaleCylinderAndSetMaterialVarsFollowTheLevelsAndTime()
    {
        Play(0.5f, 12000);
        LaspOutput lasp = new GameObject("lasp").AddComponent<LaspOutput>();
        ScaleCylinder cyl = new GameObject("cyl").AddComponent<ScaleCylinder>();
        cyl.transform.localScale = new Vector3(1, 2, 1);
        cyl.filter = Lasp.FilterType.HighPass;
        cyl.amp = 0.1f;
        cyl.scale = 10;
        Material mat = new Material(Shader.Find("x"));
        SetMaterialVars vars = new GameObject("vars").AddComponent<SetMaterialVars>();
        vars.mat = mat;
        vars.light = vars.gameObject.AddComponent<Light>();
        vars.lightSpeed = 0.6f;

        Host.Run(30, 0.1f);
        // Traced: base y 2 plus (hiPass + amp 0.1) * scale 10. The x scale stays at 1.
        Near(2 + (lasp.hiPass + 0.1f) * 10, cyl.transform.localScale.y);
        Near(1, cyl.transform.localScale.x);
        // The _dir vector carries five times the high-pass level on y and 0 on x.
        Near(5 * lasp.hiPass, mat.GetVector("_dir").y);
        Assert.Equal(0f, mat.GetVector("_dir").x);
        // 3 s at 0.6 a second wraps the hue to 0.8, and the light sits at 0.3.
        Near(Color.HSVToRGB(0.8f, .8f, .8f), mat.GetColor("_Color"));
        Near(Color.HSVToRGB(0.3f, .8f, .8f), vars.light.color);
    }

    /// <summary>
    /// Every variable shares components (1, 2, 3, 4), the Bypass filter and the range 2 to 6, so
    /// each expectation below scales these numbers.
    /// </summary>
    static ShaderAutomator.ShaderVariable Var(string name, VT type, AT auto)
    {
        ShaderAutomator.ShaderVariable v = new ShaderAutomator.ShaderVariable { name = name, varType = type, autoType = auto };
        v.vectorComponents = new Vector4(1, 2, 3, 4);
        v.lasp.filterType = Lasp.FilterType.Bypass;
        v.lasp.min = 2;
        v.lasp.max = 6;
        return v;
    }

    [Fact]
    public void ShaderAutomatorWritesEachAutomationIntoEachType()
    {
        Play(0.5f, 1000);
        LaspOutput lasp = new GameObject("lasp").AddComponent<LaspOutput>();
        ShaderAutomator auto = new GameObject("auto").AddComponent<ShaderAutomator>();
        auto.mat = new Material(Shader.Find("x"));
        auto.mat.SetFloat("_Ping", 7);
        auto.timeSpeed = 0.5f;
        auto.variableStructs = new[]
        {
            Var("_Lf", VT._float, AT.lasp),
            Var("_Lv3", VT._vector3, AT.lasp),
            Var("_Ac", VT._color, AT.additive),
            Var("_Av4", VT._vector4, AT.additive),
            Var("_Ping", VT._float, AT.pingpong)
        };

        Host.Run(25, 0.1f);
        // The level maps bypass into the range min to max: 2 + (6 - 2) * bypass.
        float level = 2 + 4 * lasp.bypass;
        Assert.True(lasp.bypass > 0.45f);
        Near(level, auto.mat.GetFloat("_Lf"));
        // The LASP vector3 multiplies components 1, 2 and 3 by the level and writes w as 0.
        Near(new Vector4(level, 2 * level, 3 * level, 0), auto.mat.GetVector("_Lv3"));
        // 2.5 s at 0.5 a second wraps the clock to 0.25.
        Near(Color.HSVToRGB(0.25f, .8f, .8f), auto.mat.GetColor("_Ac"));
        // The additive vector4 is the components times the clock: (1, 2, 3, 4) * 0.25.
        Near(new Vector4(0.25f, 0.5f, 0.75f, 1f), auto.mat.GetVector("_Av4"));
        // The ping-pong float starts at 7 and ends at exactly 0.
        Assert.Equal(0f, auto.mat.GetFloat("_Ping"));
    }

    [Fact]
    public void RandomizeConstantMotionRerollsEveryFiveSeconds()
    {
        GameObject go = new GameObject("spin");
        ConstantMotion cm = go.AddComponent<ConstantMotion>();
        go.AddComponent<RandomizeConstantMotion>();
        // Nine half-second steps make 4.5 s, short of the five-second reroll, so the mode is still
        // Off.
        Host.Run(9, 0.5f);
        Assert.Equal(ConstantMotion.RotationMode.Off, cm.rotationMode);

        HashSet<int> signs = new HashSet<int>();
        for (int i = 0; i < 40; i++)
        {
            // Each ten half-second steps make 5 s, so every check sees a fresh roll with a speed
            // of magnitude 50 to 300.
            Host.Run(10, 0.5f);
            Assert.NotEqual(ConstantMotion.RotationMode.Off, cm.rotationMode);
            Assert.InRange(Mathf.Abs(cm.rotationSpeed), 50f, 300f);
            signs.Add(Math.Sign(cm.rotationSpeed));
        }
        // Across 40 rolls both signs of the speed must turn up.
        Assert.Equal(2, signs.Count);
    }

    [Fact]
    public void ExampleWheelControllerSpinsWithTheArrowsAndWritesTheClampedMotion()
    {
        GameObject wheel = new GameObject("wheel");
        Rigidbody body = wheel.AddComponent<Rigidbody>();
        ExampleWheelController control = wheel.AddComponent<ExampleWheelController>();
        control.acceleration = 10;
        control.motionVectorRenderer = wheel.AddComponent<MeshRenderer>();
        control.motionVectorRenderer.sharedMaterial = new Material(Shader.Find("x"));

        Host.SetKey(KeyCode.UpArrow, true);
        Host.Run(10, 0.02f);
        Assert.True(body.angularVelocity.x < 0);
        // Before the clamp, the motion amount is the x spin divided by 100.
        Near(-body.angularVelocity.x / 100f, control.motionVectorRenderer.material.GetFloat("_MotionAmount"));
        Host.Run(1000, 0.02f);
        Assert.True(body.angularVelocity.x < -50, "spin " + body.angularVelocity.x);
        // At a spin faster than 50 the raw value would pass 0.5, so it holds at the 0.25 clamp.
        Assert.Equal(0.25f, control.motionVectorRenderer.material.GetFloat("_MotionAmount"));

        Host.SetKey(KeyCode.UpArrow, false);
        Host.SetKey(KeyCode.DownArrow, true);
        Host.Run(2000, 0.02f);
        // Holding Down for 40 s reverses the spin far enough to reach the opposite clamp of -0.25.
        Assert.Equal(-0.25f, control.motionVectorRenderer.material.GetFloat("_MotionAmount"));
    }

    [Fact]
    public void EnableCameraDepthInForwardSetsDepthOnlyWithoutAMode()
    {
        // The Camera comes with the script itself; GetComponent would return null otherwise.
        Camera plain = new GameObject("a").AddComponent<EnableCameraDepthInForward>().GetComponent<Camera>();
        GameObject b = new GameObject("b");
        Camera set = b.AddComponent<Camera>();
        set.depthTextureMode = DepthTextureMode.MotionVectors;
        b.AddComponent<EnableCameraDepthInForward>();
        Host.Step();
        Assert.Equal(DepthTextureMode.Depth, plain.depthTextureMode);
        // A camera that already has a mode keeps it unchanged rather than having Depth added.
        Assert.Equal(DepthTextureMode.MotionVectors, set.depthTextureMode);
    }

    [Fact]
    public void SolrifenUtilsRotateBakeAndSmooth()
    {
        // A quarter turn in the plane of axes 0 and 1 takes (1, 0, 5) to (0, 1, 5) and leaves z
        // alone.
        Vector3 turned = Utils.Rotation(0, 1, Mathf.PI / 2).MultiplyPoint(new Vector3(1, 0, 5));
        Near(new Vector3(0, 1, 5), turned);

        GameObject go = new GameObject("baked");
        Mesh shared = Quad();
        go.AddComponent<MeshFilter>().sharedMesh = shared;
        go.transform.position = new Vector3(0, 0, 10);
        go.transform.rotation = Quaternion.Euler(0, 90, 0);
        go.transform.localScale = new Vector3(2, 2, 2);
        Utils.ApplyWorldTransform(go);
        Mesh baked = go.GetComponent<MeshFilter>().sharedMesh;
        Assert.Equal(new Vector3(-1, -1, 1), shared.vertices[0]);
        // Traced: scaling by 2 gives (-2, -2, 2), yaw 90 gives (2, -2, 2), and the move gives (2,
        // -2, 12). The forward normal turns to +x.
        Near(new Vector3(2, -2, 12), baked.vertices[0]);
        Near(new Vector3(1, 0, 0), baked.normals[0]);
        // Stretched along x, a slanted normal leans away from x and stays of unit length.
        Mesh slanted = new Mesh { vertices = new[] { Vector3.zero }, normals = new[] { new Vector3(1, 1, 0).normalized } };
        Utils.ApplyTransform(slanted, Matrix4x4.TRS(Vector3.zero, Quaternion.identity, new Vector3(2, 1, 1)));
        // Normals transform by the inverse transpose: (1, 1, 0) times (0.5, 1, 1) is (0.5, 1, 0),
        // the same direction as (1, 2, 0).
        Near(new Vector3(1, 2, 0).normalized, slanted.normals[0]);
        // After baking, the transform is reset to identity so the world placement is not applied
        // twice.
        Assert.Equal(Vector3.zero, go.transform.position);
        Assert.Equal(Quaternion.identity, go.transform.rotation);
        Assert.Equal(Vector3.one, go.transform.localScale);

        SmoothValue2 v = new SmoothValue2(new Vector2(1, 1), 5f);
        Assert.False(v.IsMoving());
        v.target = new Vector2(3, 1);
        Assert.True(v.IsMoving());
        Host.Step(0.1f);
        Near(new Vector3(1, 0), (Vector3)v.GetDelta());
        Near(new Vector3(2.5f, 1), (Vector3)v.GetValue());
        // A hundred more 0.1 s steps, each followed by a read, bring the value close enough to the
        // target for IsMoving to turn false.
        for (int i = 0; i < 100; i++) { Host.Step(0.1f); v.GetValue(); }
        Assert.False(v.IsMoving());
        Near(new Vector3(3, 1), (Vector3)v.GetValue());
    }

    [Fact]
    public void DFVolumeGivesItsValuesAndTheEmptyScriptsRun()
    {
        GameObject go = new GameObject("volume");
        VolumeSampler sampler = go.AddComponent<VolumeSampler>();
        Assert.Equal(50, sampler.resolution);
        Assert.Equal(0.5f, sampler.extent);
        Assert.Null(ScriptableObject.CreateInstance<VolumeData>().texture);

        go.AddComponent<Spawn3dGrid>();
        go.AddComponent<ParticleSpeedScale>();
        // The remaining scripts only have to run three frames, since any exception fails the test.
        Host.Run(3);
    }
}
