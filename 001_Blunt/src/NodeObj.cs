using UnityEngine;

/// <summary>
/// Marks a node of a drawn sequence; SpawnAudioSequence collects these in drawing order.
/// </summary>
public class NodeObj : MonoBehaviour
{
}
