/*
 * Component holding a serialized sampling resolution (default 50) and extent (default 0.5),
 * readable but not settable from code.
 */
using UnityEngine;

namespace DFVolume {

public class VolumeSampler : MonoBehaviour
{
    [SerializeField] int _resolution = 50;
    [SerializeField] float _extent = 0.5f;

    public int resolution { get { return _resolution; } }
    public float extent { get { return _extent; } }
}

} // namespace DFVolume
