/*
 * When a collider enters this trigger, a Player tag reports a finish and an AI tag reports a loss
 * to the first RaceManager found; other tags are ignored.
 */
using UnityEngine;

namespace Code.Gameplay
{
    public class FinishTrigger : MonoBehaviour
    {
        void OnTriggerEnter(Collider other)
        {
            if (other.CompareTag("Player"))
            {
                RaceManager raceManager = FindFirstObjectByType<RaceManager>();
                raceManager?.OnFinish();
            }
            else if (other.CompareTag("AI"))
            {
                RaceManager raceManager = FindFirstObjectByType<RaceManager>();
                raceManager?.OnLose();
            }
        }
    }
}
