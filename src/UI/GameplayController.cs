/*
 * A component carrying the current track: a serializable list of waypoint positions.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Code.UI
{
    [System.Serializable]
    public class TrackData
    {
        public List<Vector3> Waypoints = new();
    }

    public class GameplayController : MonoBehaviour
    {
        public TrackData currentTrack;
    }
}
