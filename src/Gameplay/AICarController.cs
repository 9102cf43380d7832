/*
 * Drives an AI car toward a list of waypoints each frame, turning toward the current target and
 * moving along its own forward axis. SetRoute supplies the points and restarts from the first one.
 * Reaching the last point reports a loss to the RaceManager and halts the car.
 */
using UnityEngine;

namespace Code.Gameplay
{
    public class AICarController : MonoBehaviour
    {
        /// <summary>
        /// Public so RaceManager can set it to 0 when the race ends.
        /// </summary>
        [SerializeField] public float speed = 15f;
        [SerializeField] private float stoppingDistance = 2f;
        [SerializeField] private float turnSpeed = 3f;
        
        private Vector3[] _waypoints;
        private int _currentWaypointIndex = 0;
        private bool _isStopped;
        
        public void SetRoute(Vector3[] waypoints)
        {
            _waypoints = waypoints;
            _currentWaypointIndex = 0;
        }
        
        private void Update()
        {
            if (_waypoints == null || _waypoints.Length == 0)
                return;

            if (_isStopped)
                return;
            // Once the car is within stoppingDistance of the last waypoint, the loss is reported a
            // single time, and the early return above stops all later frames.
            if (_currentWaypointIndex >= _waypoints.Length - 1 && (_waypoints[_currentWaypointIndex] - transform.position).magnitude < stoppingDistance)
            {
                var raceManager = FindFirstObjectByType<RaceManager>();
                raceManager?.OnLose();
                _isStopped = true;
            }
            Vector3 targetPoint = _waypoints[_currentWaypointIndex];
            Vector3 direction = (targetPoint - transform.position);

            // Skips turning when the target is under 0.1 units away, where the direction is too
            // short to aim by.
            if (direction.magnitude > 0.1f)
            {
                Quaternion targetRot = Quaternion.LookRotation(direction);
                transform.rotation = Quaternion.Slerp(transform.rotation, targetRot, turnSpeed * Time.deltaTime);
            }

            transform.Translate(Vector3.forward * (speed * Time.deltaTime), Space.Self);

            if (direction.magnitude < stoppingDistance)
            {
                // The index wraps to 0 after the last waypoint, e.g. with 4 points index 3 goes to
                // 0, but this happens in the same frame the loss is reported.
                _currentWaypointIndex = (_currentWaypointIndex + 1) % _waypoints.Length;
            }
        }
    }
}
