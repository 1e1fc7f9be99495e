/*
 * Deforms a mesh into a noisy planet by pushing each vertex along its direction from the object's
 * origin by a noise value sampled at its world position. Start captures the undeformed vertices
 * and builds the noise generators, which RenoisePlanet needs. RenoisePlanet rebuilds every vertex
 * from that captured copy, so repeated calls, including the per-frame ones from Update, do not
 * accumulate displacement. Because noise is sampled in world space, moving or rotating the object
 * changes the surface.
 */
using UnityEngine;
using CoherentNoise.Generation;

public class PlanetGen3 : MonoBehaviour
{
    public Vector3[] baseVerts;
    public Vector3[] newVerts;
    public Color[] vertColors;

    public float val = 0f;
    public float yVal = 0f;
    public float outerScale = 1f;
    public float innerScale = 1f;
    public float gen2InnerScale = 1f;
    public float wiggleSpeed = 1f;

    public int noiseSeed;
    private int gen2Seed = 10;
    public float valueLerpSpeed = 2f;

    public ValueNoise gen;
    public ValueNoise gen2;

    public float extraLinearScaleFromCenter = 0f;
    public float offsetAmt = 0f;

    Mesh mesh;

    public bool lerpingToNewValue = false;
    public bool updateEveryFrame = true;
    public bool multiLevelNoise = true;

    // Use this for initialization
    void Start()
    {
        // A seed of 0 draws both seeds at random from 0–499; a nonzero seed leaves the second
        // generator at 10.
        if (noiseSeed == 0)
        {
            noiseSeed = Random.Range(0, 500);
            gen2Seed = Random.Range(0, 500);
        }

        //Initialisation
        gen2 = new ValueNoise(gen2Seed);
        gen = new ValueNoise(noiseSeed);
        mesh = GetComponent<MeshFilter>().mesh;
        baseVerts = new Vector3[mesh.vertexCount];
        baseVerts = mesh.vertices;
        newVerts = new Vector3[mesh.vertexCount];

        RenoisePlanet();

        mesh.MarkDynamic();
    }

    public void RenoisePlanet()
    {
        mesh = GetComponent<MeshFilter>().mesh;
        // Reading vertices gives an array of the right length to overwrite; every entry is then
        // recomputed from baseVerts.
        newVerts = mesh.vertices;

        for (int i = 0; i < mesh.vertexCount; i++)
        {
            Vector3 v = transform.TransformPoint(baseVerts[i]);
            newVerts[i] = transform.InverseTransformPoint(NoiseModifiedVert(v));
        }

        mesh.vertices = newVerts;
        mesh.RecalculateBounds();
        mesh.RecalculateNormals();
    }

    void Update()
    {
        if (updateEveryFrame)
        {
            RenoisePlanet();
        }
    }

    public Vector3 NoiseModifiedVert(Vector3 baseVert)
    {
        float simplex = GetNoiseVector(baseVert, innerScale);

        //set up directions
        Vector3 dir = baseVert - transform.position;

        // Example: a vertex 1 unit from center with noise 0.2, outerScale 1 and
        // extraLinearScaleFromCenter 0.1 moves out by 0.3.
        Vector3 finalVert = baseVert + (dir.normalized * simplex * outerScale) + (dir * extraLinearScaleFromCenter);

        return finalVert;
    }

    public float GetNoiseVector(Vector3 pos, float _innerScale)
    {
        float gen1 = 0;

        if(multiLevelNoise)
        {
            //get noise gens
            gen1 = gen.GetValue(pos / _innerScale);
            gen1 += gen2.GetValue(pos / gen2InnerScale);
        }
        else
        {
            gen1 = gen.GetValue(pos / _innerScale);
        }
        
        return gen1;
    }
}
