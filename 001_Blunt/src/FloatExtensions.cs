/// <summary>
/// Remap maps a value linearly from one range onto another; for example 0.5 from 0..1 onto 2..6
/// gives 4.
/// </summary>
public static class FloatExtensions
{
    public static float Remap(this float value, float from1, float to1, float from2, float to2)
    {
        return (value - from1) / (to1 - from1) * (to2 - from2) + from2;
    }
}
