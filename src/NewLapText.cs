/*
 * Each frame, shows only the lap object whose index equals the player's currentLap and hides the
 * rest, so on lap 2 only lapObjects[2] is active; a lap outside the array hides all.
 */
using UnityEngine;

/**
 * Makes new lap-text visible each time
 * the player completes a new lap.
 */

public class NewLapText : MonoBehaviour
{
    [Tooltip("Each slot in the array means that object is shown when player.currentlap == i for index i")]
    public GameObject[] lapObjects;

    private PositionTracker playerPositionTracker;

    void Update()
    {
        // Looked up lazily because the player car may not exist yet.
        if (playerPositionTracker == null)
        {
            GameObject playerObj = GameObject.FindGameObjectWithTag("Player");
            if (playerObj == null)
            {
                return;
            }
            playerPositionTracker = playerObj.GetComponent<PositionTracker>();
        }

        for (int i = 0; i < lapObjects.Length; i++)
        {
            if (i == playerPositionTracker.currentLap)
            {
                lapObjects[i].SetActive(true);
            }
            else
            {
                lapObjects[i].SetActive(false);
            }
        }
    }
}
