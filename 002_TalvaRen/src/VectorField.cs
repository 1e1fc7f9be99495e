/*
 * Samples a 3D grid of direction vectors inside a box attached to the transform and turns it into
 * forces, spawn points and editor gizmos. ReadFile parses a text file of grid counts, size and
 * per-cell directions; CalculateBounds derives the eight local corners, Identity lays ray origins
 * on a grid starting from the lowest corner, and UpdateRayDirections stores the directions and a
 * normalised per-cell intensity used for arrow colours. Start registers the field with
 * VectorFieldManager, whose GetSumForce calls GetForceAtPoint. The emitter and particle scripts
 * use the point helpers, which read the corner fields filled by CalculateBounds and
 * CalculateWorldBounds, and FixedUpdate keeps the world corners and edges current when the
 * transform moves.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using UnityEngine;

namespace TalvaRen
{
    public class VectorField : MonoBehaviour
    {
        public bool animateMagnitude;
        public CurveAnimation curveAnimation;
        /// <summary>
        /// Scales every returned force; overwritten each physics step when animateMagnitude is set.
        /// </summary>
        public float magnitude = 100;
        public Vector3 size = Vector3.one;
        public Color lowColor = Color.white;
        public Color highColor = Color.red;
        public bool gizmos = true;
        /// <summary>
        /// Grid counts per axis; rays and intensity are sized from it, so it has to match their
        /// dimensions whenever UpdateRayPositions or UpdateRayDirections run.
        /// </summary>
        public IntVector3 numVectors;
        /// <summary>
        /// Each Ray holds a local-space origin and a unit direction, because the Ray constructor
        /// normalises it; lengths read from the file are lost, and strength comes only from
        /// magnitude.
        /// </summary>
        public Ray[, ,] rays;
        public float[, ,] intensity;
        /// <summary>
        /// Spacing between grid samples on each axis, size/(count-1).
        /// </summary>
        public float xDelta;
        public float yDelta;
        public float zDelta;
        public TextAsset vectorFile;
        public Mesh arrowMesh;

        /// <summary>
        /// Local-space corners from CalculateBounds: A-D form the +up face and E-H the -up face,
        /// A/B/E/F lie on the +forward side and B/C/F/G on the +right side, so H is the minimum
        /// corner the grid starts from.
        /// </summary>
        Vector3 A;
        Vector3 B;
        Vector3 C;
        Vector3 D;
        Vector3 E;
        Vector3 F;
        Vector3 G;
        Vector3 H;

        /// <summary>
        /// World-space copies of A-H, refreshed by CalculateWorldBounds and read by GetPointOnFace.
        /// </summary>
        Vector3 a;
        Vector3 b;
        Vector3 c;
        Vector3 d;
        Vector3 e;
        Vector3 f;
        Vector3 g;
        Vector3 h;

        /// <summary>
        /// A-H in that order; worldBounds holds the same eight corners in world space.
        /// </summary>
        Vector3[] bounds;
        Vector3[] worldBounds;
        /// <summary>
        /// Twelve world-space edges whose direction is the full edge vector, so origin +
        /// direction*t with t in 0..1 stays on the edge.
        /// </summary>
        LanrinoRay[] edges;
        float timer;

        Gradient gradient;

        /// <summary>
        /// Reading the file first sizes the grid before the manager can ask for forces; the manager
        /// is created on this object when none exists.
        /// </summary>
        void Start()
        {
            ReadFile();

            if (VectorFieldManager.Instance == null) VectorFieldManager.Instance = gameObject.AddComponent<VectorFieldManager>();

            VectorFieldManager.Instance.AddVectorField(this);
        }

        /// <summary>
        /// Clearing hasChanged here means GetWorldBounds only recalculates when the transform moved
        /// after the last physics step.
        /// </summary>
        void FixedUpdate()
        {
            if (animateMagnitude) AnimateMagnitude();

            if (transform.hasChanged)
            {
                CalculateWorldBounds();
                transform.hasChanged = false;
            }
        }

        void OnDrawGizmos()
        {
            if (!gizmos) return;

            DrawBox();
            DrawVectors();
        }

        /// <summary>
        /// Recomputes the local corners when none exist yet or the transform has moved, then
        /// returns the world-space corners.
        /// </summary>
        public Vector3[] GetWorldBounds()
        {
            if (bounds == null || bounds.Length == 0 || transform.hasChanged)
            {
                CalculateBounds();
            }

            return worldBounds;
        }

        /// <summary>
        /// Nearest-sample lookup: the local position maps to the closest grid index on each axis.
        /// Example with size.x = 2 and 5 samples: local x = 0.3 gives (0.3 + 1) / 2 = 0.65, times 4
        /// is 2.6, rounded to index 3. Points outside the box plus its 0.1 margin return zero, and
        /// the clamp puts margin points on the border cells.
        /// </summary>
        public Vector3 GetForceAtPoint(Vector3 worldPos)
        {
            if (!IsPointInField(worldPos)) return Vector3.zero;

            Vector3 localPos = transform.InverseTransformPoint(worldPos);

            float x = size.x * 0.5f;
            float y = size.y * 0.5f;
            float z = size.z * 0.5f;

            int i = Mathf.Clamp(Mathf.RoundToInt((numVectors.x - 1) * ((localPos.x + x) / size.x)), 0, numVectors.x - 1);
            int j = Mathf.Clamp(Mathf.RoundToInt((numVectors.y - 1) * ((localPos.y + y) / size.y)), 0, numVectors.y - 1);
            int k = Mathf.Clamp(Mathf.RoundToInt((numVectors.z - 1) * ((localPos.z + z) / size.z)), 0, numVectors.z - 1);

            // TransformDirection applies only rotation, so a unit direction yields a world force
            // of length magnitude.
            return transform.TransformDirection(rays[i, j, k].direction) * magnitude;
        }

        /// <summary>
        /// Picks a uniform random local point between the corner extremes on each axis and converts
        /// it to world space.
        /// </summary>
        public Vector3 GetPointInField()
        {
            float x = Random.Range(A.x, B.x);
            float y = Random.Range(A.y, E.y);
            float z = Random.Range(D.z, A.z);

            Vector3 localPoint = new Vector3(x, y, z);

            return transform.TransformPoint(localPoint);
        }

        /// <summary>
        /// Picks one of the twelve edges and a uniform position along it; needs edges built by
        /// CalculateWorldBounds first.
        /// </summary>
        public Vector3 GetPointOnEdge()
        {
            LanrinoRay edge = edges[Random.Range(0, edges.Length)];
            return edge.origin + edge.direction * Random.value;
        }

        /// <summary>
        /// Starts at a world corner of the chosen face and adds random fractions of the two box
        /// axes spanning it, each scaled by localScale*size to a full edge length. For example
        /// Front starts at e (-right, -up, +forward) and spans right and up, covering the +forward
        /// face.
        /// </summary>
        public Vector3 GetPointOnFace(Face face)
        {
            Vector3 s = transform.localScale;
            Vector3 right = transform.right * s.x * size.x;
            Vector3 forward = transform.forward * s.z * size.z;
            Vector3 up = transform.up * s.y * size.y;

            Vector3 pos = Vector3.zero;

            switch (face)
            {
                case Face.Front:
                    pos = e + right * Random.value + up * Random.value;
                    break;
                case Face.Back:
                    pos = h + right * Random.value + up * Random.value;
                    break;
                case Face.Top:
                    pos = d + right * Random.value + forward * Random.value;
                    break;
                case Face.Bottom:
                    pos = h + right * Random.value + forward * Random.value;
                    break;
                case Face.Left:
                    pos = h + forward * Random.value + up * Random.value;
                    break;
                case Face.Right:
                    pos = g + forward * Random.value + up * Random.value;
                    break;
            }

            return pos;
        }

        /// <summary>
        /// Integer Random.Range excludes 6, so all six Face values can be chosen; points lie on the
        /// box surface, not inside it.
        /// </summary>
        public Vector3 GetPointOnVolume()
        {
            return GetPointOnFace((Face)Random.Range(0, 6));
        }

        /// <summary>
        /// The integer Random.Range excludes its upper bound, so every index is in range.
        /// </summary>
        public Ray GetRandomRay()
        {
            int x = Random.Range(0, rays.GetLength(0));
            int y = Random.Range(0, rays.GetLength(1));
            int z = Random.Range(0, rays.GetLength(2));

            return rays[x, y, z];
        }

        public Vector3 GetRandomCorner()
        {
            return transform.TransformPoint(bounds[Random.Range(0, bounds.Length)]);
        }

        public IntVector3 GetRaySize()
        {
            return new IntVector3(rays.GetLength(0), rays.GetLength(1), rays.GetLength(2));
        }

        /// <summary>
        /// Rebuilds the grid with origins spaced evenly from the minimum corner H to the opposite
        /// corner and every direction set to Vector3.one, normalised by Ray. Example: size.x = 2
        /// and 5 samples give xDelta = 0.5, so x offsets 0, 0.5, 1, 1.5, 2 from H.
        /// UpdateRayDirections replaces the directions afterwards.
        /// </summary>
        public void Identity(IntVector3 numVectors)
        {
            // H has to exist before origins are placed from it.
            if (bounds == null) CalculateBounds();

            this.numVectors = numVectors;
            rays = new Ray[numVectors.x, numVectors.y, numVectors.z];

            xDelta = size.x / (numVectors.x - 1);
            yDelta = size.y / (numVectors.y - 1);
            zDelta = size.z / (numVectors.z - 1);

            float x, y, z;

            for (int j = 0; j < numVectors.y; j++)
            {
                y = j * yDelta;

                for (int i = 0; i < numVectors.x; i++)
                {
                    x = i * xDelta;

                    for (int l = 0; l < numVectors.z; l++)
                    {
                        z = l * zDelta;

                        Vector3 localPos = H + Vector3.right * x + Vector3.up * y + Vector3.forward * z;
                        Ray ray = new Ray(localPos, Vector3.one);

                        rays[i, j, l] = ray;
                    }
                }
            }
        }

        /// <summary>
        /// Axis-aligned test in local space against the corner extremes, widened by 0.1 on every
        /// side so points on faces and corners count as inside.
        /// </summary>
        public bool IsPointInField(Vector3 worldPos)
        {
            Vector3 localPos = transform.InverseTransformPoint(worldPos);

            var bias = 0.1f;

            var p1 = localPos.x > A.x - bias && localPos.x < B.x + bias;
            var p2 = localPos.y > E.y - bias && localPos.y < A.y + bias;
            var p3 = localPos.z > D.z - bias && localPos.z < A.z + bias;

            return p1 && p2 && p3;
        }

        /// <summary>
        /// Expected text: the first line holds grid counts, the second the box size, and from the
        /// fourth line on one direction per line, each a comma-separated triple read with the
        /// invariant culture. Without a file nothing changes.
        /// </summary>
        public void ReadFile()
        {
            if (vectorFile == null) return;

            string txtStr = vectorFile.text;

            // TrimEnd drops trailing blank lines so no empty direction line is parsed; the
            // per-field Trim also strips a trailing \r from CRLF files.
            string[] lines = Regex.Split(txtStr.TrimEnd(), "\n");

            var numVStr = lines[0].Split(',');
            // Counts are parsed as floats and truncated, so "10.0" gives 10.
            var numV_y = (int)float.Parse(numVStr[1].Trim(), CultureInfo.InvariantCulture);
            var numV_z = (int)float.Parse(numVStr[2].Trim(), CultureInfo.InvariantCulture);
            var numV_x = (int)float.Parse(numVStr[0].Trim(), CultureInfo.InvariantCulture);
            // Fields are reordered: the second becomes x, the third y and the first z; the size
            // and direction lines below use the same mapping.
            numVectors = new IntVector3(numV_y, numV_z, numV_x);

            var sizeStr = lines[1].Split(',');
            var size_y = float.Parse(sizeStr[1].Trim(), CultureInfo.InvariantCulture);
            var size_z = float.Parse(sizeStr[2].Trim(), CultureInfo.InvariantCulture);
            var size_x = float.Parse(sizeStr[0].Trim(), CultureInfo.InvariantCulture);
            size = new Vector3(size_y, size_z, size_x);

            var boundsStr = lines[2].Split(',');
            var bounds_y = float.Parse(boundsStr[1].Trim(), CultureInfo.InvariantCulture);
            var bounds_z = float.Parse(boundsStr[2].Trim(), CultureInfo.InvariantCulture);
            var bounds_x = float.Parse(boundsStr[0].Trim(), CultureInfo.InvariantCulture);
            Vector3 bounds = new Vector3(bounds_y, bounds_z, bounds_x);

            // Identity has to run before UpdateRayDirections, which keeps the origins it places.
            Identity(numVectors);

            List<Vector3> directions = new List<Vector3>();

            // Directions must appear in the order UpdateRayDirections consumes them: y slowest,
            // then x, then z fastest.
            for (int i = 3; i < lines.Length; i++)
            {
                var s = lines[i].Split(',');
                var s_y = float.Parse(s[1].Trim(), CultureInfo.InvariantCulture);
                var s_z = float.Parse(s[2].Trim(), CultureInfo.InvariantCulture);
                var s_x = float.Parse(s[0].Trim(), CultureInfo.InvariantCulture);
                Vector3 v = new Vector3(s_y, s_z, s_x);

                directions.Add(v);
            }

            UpdateRayDirections(directions);
        }

        /// <summary>
        /// Re-spaces origins for the current size and transform while keeping each cell's
        /// direction; rays must already have numVectors dimensions.
        /// </summary>
        public void UpdateRayPositions()
        {
            if (rays == null) return;

            // Refreshes H so the grid starts at the current minimum corner.
            CalculateBounds();

            xDelta = size.x / (numVectors.x - 1);
            yDelta = size.y / (numVectors.y - 1);
            zDelta = size.z / (numVectors.z - 1);

            float x, y, z;

            for (int j = 0; j < numVectors.y; j++)
            {
                y = j * yDelta;

                for (int i = 0; i < numVectors.x; i++)
                {
                    x = i * xDelta;

                    for (int l = 0; l < numVectors.z; l++)
                    {
                        z = l * zDelta;

                        Vector3 localPos = H + Vector3.right * x + Vector3.up * y + Vector3.forward * z;
                        Ray dir = rays[i, j, l];

                        Ray ray = new Ray(localPos, dir.direction);

                        rays[i, j, l] = ray;
                    }
                }
            }
        }

        /// <summary>
        /// Assigns directions from a flat list, then computes a normalised intensity per cell. The
        /// list index is (j*nx + i)*nz + l, so with 2x2x2 samples index 5 is cell (0,1,1); the list
        /// needs at least nx*ny*nz entries and any extra ones are ignored.
        /// </summary>
        public void UpdateRayDirections(List<Vector3> directions)
        {
            int index = 0;

            for (int j = 0; j < numVectors.y; j++)
            {
                for (int i = 0; i < numVectors.x; i++)
                {
                    for (int l = 0; l < numVectors.z; l++)
                    {
                        Ray ray = rays[i, j, l];

                        rays[i, j, l] = new Ray(ray.origin, directions[index]);

                        index++;
                    }
                }
            }

            // Intensity measures how strongly the up to six axis neighbours point back toward each
            // cell.
            intensity = new float[numVectors.x, numVectors.y, numVectors.z];

            float maxI = -1;
            float minI = Mathf.Infinity;

            List<Ray> neighbours = new List<Ray>();

            for (int i = 0; i < numVectors.x; i++)
            {
                for (int j = 0; j < numVectors.y; j++)
                {
                    for (int k = 0; k < numVectors.z; k++)
                    {
                        //find neighbours                        
                        neighbours.Clear();

                        if (i > 0) neighbours.Add(rays[i - 1, j, k]);
                        if (i < numVectors.x - 1) neighbours.Add(rays[i + 1, j, k]);

                        if (j > 0) neighbours.Add(rays[i, j - 1, k]);
                        if (j < numVectors.y - 1) neighbours.Add(rays[i, j + 1, k]);

                        if (k > 0) neighbours.Add(rays[i, j, k - 1]);
                        if (k < numVectors.z - 1) neighbours.Add(rays[i, j, k + 1]);

                        Ray currentRay = rays[i, j, k];
                        //check variation
                        float variation = 0;

                        for (int l = 0; l < neighbours.Count; l++)
                        {
                            // dirToN runs from the neighbour to this cell, so a neighbour whose
                            // direction points at this cell gives dot 1 and adds 2, while one
                            // pointing away adds 0.
                            Vector3 dirToN = (currentRay.origin - neighbours[l].origin).normalized;

                            variation += (Vector3.Dot(dirToN, neighbours[l].direction) + 1);
                        }

                        // Dividing by twice the neighbour count averages the terms into 0..1,
                        // since directions are unit length.
                        variation /= (neighbours.Count * 2);

                        intensity[i, j, k] = variation;
                        maxI = Mathf.Max(variation, maxI);
                        minI = Mathf.Min(variation, minI);
                    }
                }
            }

            // Rescales so the lowest variation in the grid becomes 0 and the highest 1, e.g. 0.4
            // with min 0.2 and max 0.6 becomes 0.5.
            for (int i = 0; i < numVectors.x; i++)
            {
                for (int j = 0; j < numVectors.y; j++)
                {
                    for (int k = 0; k < numVectors.z; k++)
                    {
                        intensity[i, j, k] = (intensity[i, j, k] - minI) / (maxI - minI);
                    }
                }
            }
        }

        /// <summary>
        /// Loops through the curve once per curveAnimation.time seconds. Example: time = 2 and
        /// timer reaching 2.1 wraps to 0.1, t = 0.05, and magnitude becomes curve(0.05) *
        /// amplitude.
        /// </summary>
        void AnimateMagnitude()
        {
            timer += Time.fixedDeltaTime;

            if (timer > curveAnimation.time) timer -= curveAnimation.time;

            float t = timer / curveAnimation.time;

            magnitude = curveAnimation.curve.Evaluate(t) * curveAnimation.amplitude;
        }

        /// <summary>
        /// Builds the corners in world space from position, axes and localScale*size/2, then
        /// converts them back to local space; with no scaled parent this gives +-size/2 on each
        /// local axis. Ends by refreshing the world corners and edges.
        /// </summary>
        void CalculateBounds()
        {
            Vector3 pos = transform.position;
            Vector3 right = transform.right;
            Vector3 forward = transform.forward;
            Vector3 up = transform.up;
            Vector3 s = transform.localScale;

            float x = s.x * size.x * 0.5f;
            float y = s.y * size.y * 0.5f;
            float z = s.z * size.z * 0.5f;

            var r = right * x;
            var u = up * y;
            var f = forward * z;

            A = transform.InverseTransformPoint(pos - r + u + f);
            B = transform.InverseTransformPoint(pos + r + u + f);
            C = transform.InverseTransformPoint(pos + r + u - f);
            D = transform.InverseTransformPoint(pos - r + u - f);
            E = transform.InverseTransformPoint(pos - r - u + f);
            F = transform.InverseTransformPoint(pos + r - u + f);
            G = transform.InverseTransformPoint(pos + r - u - f);
            H = transform.InverseTransformPoint(pos - r - u - f);

            bounds = new Vector3[] { A, B, C, D, E, F, G, H };

            CalculateWorldBounds();
        }

        /// <summary>
        /// Reuses the worldBounds array after its first allocation and rebuilds all twelve edges
        /// from the new corners.
        /// </summary>
        void CalculateWorldBounds()
        {
            if (worldBounds == null) worldBounds = new Vector3[bounds.Length];

            for (int i = 0; i < bounds.Length; i++)
            {
                worldBounds[i] = transform.TransformPoint(bounds[i]);
            }

            a = worldBounds[0];
            b = worldBounds[1];
            c = worldBounds[2];
            d = worldBounds[3];
            e = worldBounds[4];
            f = worldBounds[5];
            g = worldBounds[6];
            h = worldBounds[7];

            // Each edge is a start corner plus the vector to its end: four on the top face, four
            // on the bottom and four verticals.
            edges = new LanrinoRay[12]
            {
                new LanrinoRay(a,b-a),
                new LanrinoRay(a,d-a),
                new LanrinoRay(a,e-a),
                new LanrinoRay(b,c-b),
                new LanrinoRay(b,f-b),
                new LanrinoRay(c,d-c),
                new LanrinoRay(c,g-c),
                new LanrinoRay(d,h-d),
                new LanrinoRay(e,f-e),
                new LanrinoRay(f,g-f),
                new LanrinoRay(g,h-g),
                new LanrinoRay(h,e-h)
            };
        }

        /// <summary>
        /// Draws a line coloured from the intensity gradient and a cone at the tip, turned along
        /// the line and scaled to a tenth of its length. When no mesh is assigned the cone is
        /// loaded from Resources and only drawn on later calls.
        /// </summary>
        void DrawArrow(Vector3 a, Vector3 b, float intensity)
        {
            var dir = b - a;
            var scale = Vector3.one * dir.magnitude * 0.1f;

            Gizmos.color = gradient.Evaluate(intensity);
            Gizmos.DrawLine(a, b);

            if (arrowMesh != null)
                Gizmos.DrawMesh(arrowMesh, 0, b, Quaternion.LookRotation(dir), scale);
            else
                arrowMesh = Resources.Load("cone", typeof(Mesh)) as Mesh;
        }

        /// <summary>
        /// Draws the twelve box edges: top face a-d, bottom face e-h and the four verticals joining
        /// them.
        /// </summary>
        void DrawBox()
        {
            Vector3[] bounds = GetWorldBounds();

            if (bounds.Length == 0) return;

            Vector3 a = bounds[0];
            Vector3 b = bounds[1];
            Vector3 c = bounds[2];
            Vector3 d = bounds[3];
            Vector3 e = bounds[4];
            Vector3 f = bounds[5];
            Vector3 g = bounds[6];
            Vector3 h = bounds[7];

            //draw box
            Gizmos.color = Color.white;
            Gizmos.DrawLine(a, b);
            Gizmos.DrawLine(b, c);
            Gizmos.DrawLine(c, d);
            Gizmos.DrawLine(d, a);
            Gizmos.DrawLine(e, f);
            Gizmos.DrawLine(f, g);
            Gizmos.DrawLine(g, h);
            Gizmos.DrawLine(h, e);
            Gizmos.DrawLine(a, e);
            Gizmos.DrawLine(b, f);
            Gizmos.DrawLine(c, g);
            Gizmos.DrawLine(d, h);
        }

        /// <summary>
        /// Loads the file when the grid is missing, which covers edit mode where Start has not run.
        /// Each arrow is the world direction times half the smallest grid spacing.
        /// </summary>
        void DrawVectors()
        {
            if (rays == null) ReadFile();

            Vector3 right = transform.right;
            Vector3 forward = transform.forward;
            Vector3 up = transform.up;
            float hs = Mathf.Min(new float[] { xDelta, yDelta, zDelta }) * 0.5f;

            Gizmos.color = Color.red;

            // Rebuilt every draw so colour edits show at once and DrawArrow has a gradient to
            // evaluate.
            gradient = GetColorGradient(lowColor, highColor);

            for (int y = 0; y < numVectors.y; y++)
            {
                for (int x = 0; x < numVectors.x; x++)
                {
                    for (int z = 0; z < numVectors.z; z++)
                    {
                        var ray = rays[x, y, z];
                        var pos = transform.TransformPoint(ray.origin);
                        var dir = transform.TransformDirection(ray.direction);

                        // Cells with a zero direction draw nothing.
                        if (dir != Vector3.zero)
                        {
                            DrawArrow(pos, pos + dir * hs, intensity[x, y, z]);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Two-key gradient from startColor at 0 to endColor at 1, using each colour's alpha as its
        /// alpha key.
        /// </summary>
        public static Gradient GetColorGradient(Color startColor, Color endColor)
        {
            Gradient gradient = new Gradient();

            var colors = new GradientColorKey[2];
            colors[0].color = startColor;
            colors[0].time = 0f;
            colors[1].color = endColor;
            colors[1].time = 1f;

            var alphas = new GradientAlphaKey[2];
            alphas[0].alpha = startColor.a;
            alphas[0].time = 0f;
            alphas[1].alpha = endColor.a;
            alphas[1].time = 1f;

            gradient.SetKeys(colors, alphas);

            return gradient;
        }
    }

    /// <summary>
    /// GetPointOnVolume casts random integers 0 to 5 to these values, so all six are reachable.
    /// </summary>
    public enum Face
    {
        Front,
        Back,
        Left,
        Right,
        Top,
        Bottom
    };
}

/// <summary>
/// Unlike UnityEngine.Ray it keeps direction unnormalised, which GetPointOnEdge needs to reach
/// along the whole edge.
/// </summary>
public class LanrinoRay
{
    public Vector3 origin;
    public Vector3 direction;

    public LanrinoRay(Vector3 origin, Vector3 direction)
    {
        this.origin = origin;
        this.direction = direction;
    }
}
