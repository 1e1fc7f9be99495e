/*
 * Asset type that stores one 3D texture and exposes it read-only.
 */
using UnityEngine;

namespace DFVolume {

public class VolumeData : ScriptableObject
{
    [SerializeField] Texture3D _texture;
    public Texture3D texture { get { return _texture; } }
}

} // namespace DFVolume
