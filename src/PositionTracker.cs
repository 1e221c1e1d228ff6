using UnityEngine;

/**
 * This script keeps track of what checkpoints
 * have been crossed. Uses that etc to keep track
 * of the total positional score (current lap, and your
 * distance from the next checkpoint), and also
 * keeps track of how many laps the car has finished.
 */

public class PositionTracker : MonoBehaviour
{
    [Tooltip("The rigidbody of the car this script is attached to.")]
    public Rigidbody carRb;
    public int currentLap;
    public float positionalScore;

    private WaypointSpeeds waypointSpeedsScript;
    public GameObject[] checkPointObjects;
    public int lastCrossedCheckpoint = -1;
    public int nearestIndex;
    private OnScreenUI onScreenUI;
    private ResultPage resultPage;

    void Start()
    {
        lastCrossedCheckpoint = -1;
        currentLap = 0;
        carRb = GetComponent<Rigidbody>();
        waypointSpeedsScript = GameObject.FindGameObjectWithTag("WaypointParent").GetComponent<WaypointSpeeds>();
        checkPointObjects = GameObject.FindGameObjectsWithTag("Checkpoint");
    }

    private void Update()
    {
        positionalScore = GetPositionalScore();
        if (onScreenUI == null)
        {
            GameObject onScreenUIObj = GameObject.FindGameObjectWithTag("OnScreenUI");
            if (onScreenUIObj != null && onScreenUIObj.activeSelf)
            {
                onScreenUI = onScreenUIObj.GetComponent<OnScreenUI>();
            }
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        if(other.tag.Equals("Checkpoint"))
        {
            // Checkpoint objects must be named with their index from 0; any other name makes
            // int.Parse throw.
            int number = int.Parse(other.name);
            // Only the next checkpoint in order counts, so skipping or recrossing a checkpoint has
            // no effect.
            if (number == ((lastCrossedCheckpoint + 1) % checkPointObjects.Length))
            {
                lastCrossedCheckpoint++;
                lastCrossedCheckpoint %= checkPointObjects.Length;
                // Crossing checkpoint 0 starts a new lap, so the first crossing at the start turns
                // lap 0 into lap 1.
                if (lastCrossedCheckpoint == 0)
                {
                    currentLap++;
                    positionalScore = GetPositionalScore();
                    // The race is finished once numberOfLaps laps have been completed after that
                    // first crossing.
                    if (onScreenUI != null && currentLap == 1 + onScreenUI.numberOfLaps)
                    {
                        ResultPage rp = ResultPage.singleton;
                        rp.AddCarTime(onScreenUI.GetTimeAsString());
                        CarController cc = this.gameObject.GetComponent<CarController>();
                        CarAiInput aiInput = this.gameObject.GetComponent<CarAiInput>();
                        // The player is the car whose input is not its own AI input.
                        if (cc.carInput != aiInput)
                        {
                            rp.SetPlayerPosition();
                            rp.SetTimeOfPlayer(onScreenUI.GetTimeAsString());
                            rp.SetTimeUsed(onScreenUI.timeUsed);
                            rp.SetNumberOfCrashes(cc.numberOfCrashes);
                            onScreenUI.HideAllChildren();
                            StartCoroutine(rp.RaceFinished());
                        }
                        // Finished cars, the player included, are handed to a slow AI so they keep
                        // driving without racing.
                        aiInput.maxVerticalInput = 0.3f;
                        this.gameObject.GetComponent<CarController>().carInput = aiInput;
                        this.gameObject.GetComponent<CarAiInput>().enabled = true;
                    }
                }
            }
        }
    }

    public int GetNextWaypointIndex()
    {
        return waypointSpeedsScript.GetNearestWaypointIndex(carRb.position);
    }

    /**
     * The score increases each time a lap is completed.
     * Part of the score is the next checkpoint to be reached,
     * the shorter distance to that checkpoint, the larged the score
     * becomes.
     */
    private float GetPositionalScore()
    {
        // Each lap is worth 1000, so this holds while a track has fewer than 1000 waypoints.
        float score = currentLap*1000;
        nearestIndex = GetNextWaypointIndex();
        score += nearestIndex;
        Vector3 objectOfInterest = waypointSpeedsScript.wayPointObjects[(1 + nearestIndex) % waypointSpeedsScript.wayPointObjects.Length].transform.position;
        // Adds at most 1, using 1/distance with the distance clamped to at least 1, so this part
        // never reaches the next waypoint index.
        score += (1f/Mathf.Max(1, (Vector3.Distance(carRb.position, objectOfInterest)))); // Makes the difference in score large when the car is beside the checkpoint
        return score;
    }
}
