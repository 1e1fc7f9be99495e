using UnityEngine;
using Lasp;

/// <summary>
/// The scene's audio levels: each frame it reads the peak level after every Lasp filter.
/// </summary>
public class LaspOutput : MonoBehaviour
{
    public static LaspOutput instance;

    public float bypass;
    public float loPass;
    public float bandPass;
    public float hiPass;

    void Awake()
    {
        instance = this;
    }

    // Update is called once per frame
    void Update()
    {
        bypass = AudioInput.GetPeakLevel(FilterType.Bypass);
        loPass = AudioInput.GetPeakLevel(FilterType.LowPass);
        bandPass = AudioInput.GetPeakLevel(FilterType.BandPass);
        hiPass = AudioInput.GetPeakLevel(FilterType.HighPass);
    }

    public float LaspByFilter(FilterType filter)
    {
        switch (filter)
        {
            case FilterType.LowPass: return loPass;
            case FilterType.BandPass: return bandPass;
            case FilterType.HighPass: return hiPass;
            default: return bypass;
        }
    }
}
