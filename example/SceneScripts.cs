/*
 * Every public method builds GameObjects, adds and configures components, then advances the host
 * with Host.Step or Host.Run while printing positions, scales, levels or material values. Input is
 * scripted through Host.SetKey and the hand tracker's SetWorldPos, and prefabs come from
 * Host.Prefab. Chain and LevelScene share Levels, which adds the LaspOutput whose fields they
 * print.
 */
using System;
using System.Collections.Generic;
using Klak.Motion;
using UnityEngine;

// The 001_Blunt scene scripts: each scene is built here as the Unity scene would hold it.
static class SceneScripts
{
    // A small UV sphere of radius 1.
    static Mesh Sphere(int rings, int segments)
    {
        // Vertices lie in (rings + 1) rows of (segments + 1); the last column repeats the first at
        // phi = 2π and each pole row repeats one point. Sphere(8, 12) gives 117 vertices.
        List<Vector3> verts = new List<Vector3>();
        List<int> tris = new List<int>();
        for (int r = 0; r <= rings; r++)
            for (int s = 0; s <= segments; s++)
            {
                // theta runs from 0 at the top pole (y = 1) to π at the bottom; phi goes round the
                // y axis.
                float theta = Mathf.PI * r / rings, phi = 2 * Mathf.PI * s / segments;
                verts.Add(new Vector3(Mathf.Sin(theta) * Mathf.Cos(phi), Mathf.Cos(theta), Mathf.Sin(theta) * Mathf.Sin(phi)));
            }
        for (int r = 0; r < rings; r++)
            for (int s = 0; s < segments; s++)
            {
                // a is a vertex and b the one below it on the next row; each quad between them
                // splits into two triangles, giving 192 triangles for 8 × 12.
                int a = r * (segments + 1) + s, b = a + segments + 1;
                tris.AddRange(new[] { a, a + 1, b, a + 1, b + 1, b });
            }
        Mesh mesh = new Mesh { name = "sphere", vertices = verts.ToArray(), triangles = tris.ToArray() };
        mesh.RecalculateNormals();
        mesh.RecalculateBounds();
        return mesh;
    }

    /// <summary>
    /// Average distance of the vertices from the local origin; the repeated seam and pole vertices
    /// count too.
    /// </summary>
    static float MeanRadius(Mesh mesh)
    {
        float sum = 0;
        foreach (Vector3 v in mesh.vertices) sum += v.magnitude;
        return sum / mesh.vertexCount;
    }

    public static void Planet(string[] args)
    {
        GameObject go = new GameObject("planet");
        go.AddComponent<MeshFilter>().sharedMesh = Sphere(8, 12);
        PlanetGen3 planet = go.AddComponent<PlanetGen3>();
        // Seed from the first argument, 0 by default; int.Parse throws on text that is not a
        // number.
        planet.noiseSeed = args.Length > 0 ? int.Parse(args[0]) : 0;
        planet.outerScale = 0.3f;
        // This count is of the undeformed sphere; the radius of 1 holds by construction and is not
        // measured.
        Console.WriteLine("sphere: " + go.GetComponent<MeshFilter>().sharedMesh.vertexCount + " vertices, mean radius 1");
        for (int i = 0; i < 4; i++)
        {
            Host.Step();
            Mesh m = go.GetComponent<MeshFilter>().mesh;
            // normal[60] is row 4, column 8: on the equator at phi 240°, where the undeformed
            // sphere's normal is about (-0.5, 0, -0.87).
            Console.WriteLine("frame " + Time.frameCount + ": seed " + planet.noiseSeed + ", mean radius " + MeanRadius(m).ToString("F3")
                + ", bounds " + m.bounds.size + ", normal[60] " + m.normals[60]);
            // Moved after printing, so the four frames run with the planet at x 0, 0.5, 1.0 and
            // 1.5.
            go.transform.position += new Vector3(0.5f, 0, 0);
        }
    }

    static LaspOutput Levels()
    {
        LaspOutput lasp = new GameObject("lasp").AddComponent<LaspOutput>();
        // Only prints the variable; when it is missing, the output shows silent.
        Console.WriteLine("LASP_INPUT: " + (Environment.GetEnvironmentVariable("LASP_INPUT") ?? "(none: silent)"));
        return lasp;
    }

    public static void Chain(string[] args)
    {
        LaspOutput lasp = Levels();
        GameObject prefab = Host.Prefab("link");
        prefab.AddComponent<SlerpyRotate>();
        SpawnMany spawner = new GameObject("spawner").AddComponent<SpawnMany>();
        spawner.obj = prefab;
        // Link count from the first argument, 10 by default; with 0 links the list is empty and
        // links[0] throws.
        spawner.num = args.Length > 0 ? int.Parse(args[0]) : 10;
        Host.Step();
        // Found after one step, by their SlerpyRotate component, in the order Host.SceneObjects
        // returns them.
        List<GameObject> links = Host.SceneObjects().FindAll(g => g.GetComponent<SlerpyRotate>() != null);
        Console.WriteLine("spawned " + links.Count + " links, scale " + links[0].transform.localScale.x.ToString("F2")
            + " down to " + links[links.Count - 1].transform.localScale.x.ToString("F2"));
        // The spawner turns; the links ease after it, each after the one before.
        for (int frame = 1; frame <= 60; frame++)
        {
            // 3° a frame about z: the lines printed at frames 20, 40 and 60 show the spawner at
            // 60°, 120° and 180°.
            spawner.transform.rotation = Quaternion.Euler(0, 0, frame * 3f);
            Host.Step();
            if (frame % 20 != 0) continue;
            Console.WriteLine("t " + Time.time.ToString("F2") + "s: lo " + lasp.loPass.ToString("F3") + " hi " + lasp.hiPass.ToString("F3")
                + "; spawner at " + frame * 3 + " deg, first link lags " + Quaternion.Angle(spawner.transform.rotation, links[0].transform.rotation).ToString("F1")
                + " deg, last " + Quaternion.Angle(spawner.transform.rotation, links[links.Count - 1].transform.rotation).ToString("F1")
                + " deg; last link at " + links[links.Count - 1].transform.localPosition + " scale " + links[links.Count - 1].transform.localScale);
        }
    }

    public static void HexGrid(string[] args)
    {
        GameObject cam = new GameObject("camera");
        cam.AddComponent<Camera>();
        cam.transform.position = new Vector3(0, 1, -10);
        SpawnHexGrid grid = new GameObject("grid").AddComponent<SpawnHexGrid>();
        grid.cam = cam.transform;
        grid.spawnee = Host.Prefab("hex");
        grid.width = 2;
        grid.height = 1;
        grid.hexOffsetAmt = 0.5f;
        Host.Step();
        // Instantiated copies carry the prefab's name plus "(Clone)", which picks the hexes out
        // from the camera and grid objects.
        foreach (GameObject g in Host.SceneObjects())
            if (g.name == "hex(Clone)") Console.WriteLine("hex at " + g.transform.position);
    }

    public static void Draw(string[] args)
    {
        HoloPlaySDK.RealsenseCalibrator hand = HoloPlaySDK.RealsenseCalibrator.Instance;
        GameObject pointer = new GameObject("pointer");
        pointer.AddComponent<PositionPointer>();
        SpawnAudioSequence drawer = pointer.AddComponent<SpawnAudioSequence>();
        drawer.nodeObj = Host.Prefab("node");
        drawer.nodeObj.AddComponent<NodeObj>();
        drawer.stepSize = 0.5f;
        PositionOnBase follower = new GameObject("cursor").AddComponent<PositionOnBase>();
        follower.objBase = pointer.transform;

        // The tracked hand goes round a circle of radius 2 while Space is held.
        hand.SetWorldPos(0, new Vector3(2, 0, 0));
        // Space goes down before the first frame and stays down through all 61 frames of the loop.
        Host.SetKey(KeyCode.Space, true);
        for (int frame = 0; frame <= 60; frame++)
        {
            // Frame 0 and frame 60 both sit at angle 0, so the path closes; each frame moves the
            // hand about 0.21 along the circle (2 × 2π / 60), which is less than the 0.5 stepSize.
            float a = frame / 60f * 2 * Mathf.PI;
            hand.SetWorldPos(0, new Vector3(2 * Mathf.Cos(a), 2 * Mathf.Sin(a), 3));
            Host.Step();
        }
        Console.WriteLine("cursor at " + follower.transform.position + " (pointer " + pointer.transform.position + ")");
        Host.SetKey(KeyCode.Space, false);
        // One more frame runs with Space up before the SequencePlayer is looked up; if none
        // exists, Find returns null and GetComponent throws.
        Host.Step();
        SequencePlayer player = Host.SceneObjects().Find(g => g.GetComponent<SequencePlayer>() != null).GetComponent<SequencePlayer>();
        Console.WriteLine("released: the sequence holds " + player.nodes.Length + " nodes");
        foreach (NodeObj n in player.nodes) Console.WriteLine("  node at " + n.transform.position);
    }

    public static void LevelScene(string[] args)
    {
        LaspOutput lasp = Levels();
        GameObject cylinder = new GameObject("cylinder");
        ScaleCylinder sc = cylinder.AddComponent<ScaleCylinder>();
        sc.filter = Lasp.FilterType.LowPass;
        sc.scale = 10;
        sc.amp = 0.1f;

        Material mat = new Material(Shader.Find("Blunt/Wave"));
        SetMaterialVars vars = new GameObject("vars").AddComponent<SetMaterialVars>();
        vars.mat = mat;
        vars.light = vars.gameObject.AddComponent<Light>();
        vars.lightSpeed = 0.5f;

        ShaderAutomator auto = new GameObject("automator").AddComponent<ShaderAutomator>();
        auto.mat = mat;
        // Five variables covering float, colour, vector3 and vector4, automated two by lasp, two
        // additively and one by pingpong.
        auto.variableStructs = new[]
        {
            Var("_Level", ShaderAutomator.ShaderVariableType._float, ShaderAutomator.AutomationType.lasp),
            Var("_Hue", ShaderAutomator.ShaderVariableType._color, ShaderAutomator.AutomationType.additive),
            Var("_Offset", ShaderAutomator.ShaderVariableType._vector3, ShaderAutomator.AutomationType.lasp),
            Var("_Wave", ShaderAutomator.ShaderVariableType._vector4, ShaderAutomator.AutomationType.additive),
            Var("_Still", ShaderAutomator.ShaderVariableType._float, ShaderAutomator.AutomationType.pingpong)
        };

        SlerpyRotate2 grower = new GameObject("grower").AddComponent<SlerpyRotate2>();
        grower.target = cylinder.transform;
        grower.lerpVal = 0.5f;
        grower.scaleScale = 2;

        // 120 frames, printing at frames 30, 60, 90 and 120.
        for (int frame = 1; frame <= 120; frame++)
        {
            Host.Step();
            if (frame % 30 != 0) continue;
            Console.WriteLine("t " + Time.time.ToString("F2") + "s: bypass " + lasp.bypass.ToString("F3") + " lo " + lasp.loPass.ToString("F3")
                + " band " + lasp.bandPass.ToString("F3") + " hi " + lasp.hiPass.ToString("F3"));
            Console.WriteLine("  cylinder scale " + cylinder.transform.localScale + ", grower scale " + grower.transform.localScale
                + ", light " + vars.light.color);
            // _Color and _dir are printed beside the automated variables though no line here
            // assigns them.
            Console.WriteLine("  _Color " + mat.GetColor("_Color") + " _dir " + mat.GetVector("_dir") + " _Level " + mat.GetFloat("_Level").ToString("F3")
                + " _Hue " + mat.GetColor("_Hue") + " _Offset " + mat.GetVector("_Offset") + " _Wave " + mat.GetVector("_Wave") + " _Still " + mat.GetFloat("_Still"));
        }
    }

    /// <summary>
    /// Every variable gets the same vectorComponents (1, 2, 3, 4) and a Bypass lasp range of 0 to
    /// 10, whatever its automation type.
    /// </summary>
    static ShaderAutomator.ShaderVariable Var(string name, ShaderAutomator.ShaderVariableType type, ShaderAutomator.AutomationType auto)
    {
        ShaderAutomator.ShaderVariable v = new ShaderAutomator.ShaderVariable { name = name, varType = type, autoType = auto };
        v.vectorComponents = new Vector4(1, 2, 3, 4);
        v.lasp.filterType = Lasp.FilterType.Bypass;
        v.lasp.min = 0;
        v.lasp.max = 10;
        return v;
    }

    public static void Motion(string[] args)
    {
        GameObject spinner = new GameObject("spinner");
        ConstantMotion cm = spinner.AddComponent<ConstantMotion>();
        spinner.AddComponent<RandomizeConstantMotion>();

        GameObject wheel = new GameObject("wheel");
        wheel.AddComponent<Rigidbody>();
        ExampleWheelController controller = wheel.AddComponent<ExampleWheelController>();
        controller.acceleration = 20;
        controller.motionVectorRenderer = wheel.AddComponent<MeshRenderer>();
        controller.motionVectorRenderer.sharedMaterial = new Material(Shader.Find("MotionVectors"));

        // AddComponent returns the EnableCameraDepthInForward component, and the Camera is then
        // read from the same object.
        Camera cam = new GameObject("camera").AddComponent<EnableCameraDepthInForward>().GetComponent<Camera>();
        Host.Step();
        Console.WriteLine("camera depth mode: " + cam.depthTextureMode);

        // Up held for 3 s, Down for 3 s, then nothing: the spinner rerolls every 5 s.
        for (int second = 1; second <= 11; second++)
        {
            // Seconds 1 to 3 hold Up, 4 to 6 hold Down and 7 to 11 hold neither; keys change only
            // between Run calls.
            Host.SetKey(KeyCode.UpArrow, second <= 3);
            Host.SetKey(KeyCode.DownArrow, second > 3 && second <= 6);
            // Each pass runs 60 frames, counted as one second in the printout.
            Host.Run(60);
            Console.WriteLine("t " + second + "s: keys " + (second <= 3 ? "Up" : second <= 6 ? "Down" : "none")
                + ", wheel spin " + wheel.GetComponent<Rigidbody>().angularVelocity.x.ToString("F2") + " rad/s, _MotionAmount "
                + controller.motionVectorRenderer.material.GetFloat("_MotionAmount").ToString("F3")
                + "; spinner " + cm.rotationMode + " at " + cm.rotationSpeed.ToString("F0") + " deg/s, rotation " + spinner.transform.rotation);
        }
    }
}
