// Stands in for HoloPlaySDK's RealsenseCalibrator, the hand-tracking device: GetWorldPos gives the
// positions that the host sets with SetWorldPos (zero until set).
using System.Collections.Generic;
using UnityEngine;

namespace HoloPlaySDK
{
    public class RealsenseCalibrator
    {
        readonly Dictionary<int, Vector3> positions = new Dictionary<int, Vector3>();

        public static RealsenseCalibrator Instance { get; } = new RealsenseCalibrator();

        public Vector3 GetWorldPos(int index)
        {
            return positions.TryGetValue(index, out Vector3 p) ? p : Vector3.zero;
        }

        public void SetWorldPos(int index, Vector3 position) { positions[index] = position; }
    }
}
