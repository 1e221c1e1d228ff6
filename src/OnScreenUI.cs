/*
 * Runs the in-race HUD. Start finds the player car, treats every object tagged Car as an opponent
 * and starts the health bar animation. Update advances the race timer while shouldTick is on and
 * refreshes the place, lap, time and gap text. Place comes from comparing
 * PositionTracker.positionalScore values, and the gap from WaypointSpeeds estimates of when two
 * cars reach the same waypoint.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;

/**
 * This script keeps track of how far the player is
 * from the player that is in front of him, and what
 * place the player has.
 * Also animates the health bar.
 */

public class OnScreenUI : MonoBehaviour
{
    [Tooltip("How many laps have to be completed to finish the race.")]
    public int numberOfLaps;
    [Tooltip("The text object that shows what position you are in.")]
    public TextMeshProUGUI positionText;
    [Tooltip("The text object that shows what lap you are on.")]
    public TextMeshProUGUI lapText;
    [Tooltip("The text object that shows how much time has passed for this race.")]
    public TextMeshProUGUI timeText;
    [Tooltip("The text object that shows how much time is between you and the player in front of you.")]
    public TextMeshProUGUI leadOverPlayerText;
    [Tooltip("The RectTransform of the red part of the health bar.")]
    public RectTransform redHealthBar;
    [Tooltip("The RectTransform of the yellow part of the health bar.")]
    public RectTransform yellowHealthBar;
    [Tooltip("How quickly the yellow bar should lerp to it's correct size.")]
    public float yellowLerpFactor;
    [Tooltip("How quickly the red bar should lerp to it's correct size.")]
    public float redLerpFactor;
    [Tooltip("The script that keeps track of how fast the cars should be travelling at each point of the track.")]
    public WaypointSpeeds wayPointSpeedsScript;
    [Tooltip("True when and only when the timer should tick.")]
    public bool shouldTick;

    public float timeUsed;
    public float timeLead;
    public int playerPosition;

    private CarController playerCarController;
    private PositionTracker[] opponentPositionScripts;
    private PositionTracker playerPositionScript;
    private Rigidbody[] opponentRigidBodies;
    private Rigidbody playerRigidbody;
    private float oldHealthRatio = 1f;
    private float currentHealthRatio = 1f;

    void Start()
    {
        // The player car and the WaypointParent object must already exist when Start runs.
        playerCarController = GameObject.FindGameObjectWithTag("Player").GetComponent<CarController>();
        StartCoroutine(UpdateHealthBar());
        SetPositionScripts();
    }

    private void SetPositionScripts()
    {
        wayPointSpeedsScript = GameObject.FindGameObjectWithTag("WaypointParent").GetComponent<WaypointSpeeds>();
        // Only objects tagged Car count as opponents; the player is tracked separately, which is
        // why the place total adds 1.
        GameObject[] cars = GameObject.FindGameObjectsWithTag("Car");
        opponentPositionScripts = new PositionTracker[cars.Length];
        opponentRigidBodies = new Rigidbody[cars.Length];
        for (int i = 0; i < cars.Length; i++)
        {
            opponentPositionScripts[i] = cars[i].GetComponent<PositionTracker>();
            opponentRigidBodies[i] = cars[i].GetComponent<Rigidbody>();
        }
        playerPositionScript = GameObject.FindGameObjectWithTag("Player").GetComponent<PositionTracker>();
        playerRigidbody = GameObject.FindGameObjectWithTag("Player").GetComponent<Rigidbody>();
    }

    void Update()
    {
        if (shouldTick)
        {
            // CameraFollow sets shouldTick when the countdown ends.
            timeUsed += Time.deltaTime;
        }
        playerPosition = GetPositionOfPlayer();
        positionText.text = "Pos " + playerPosition + "/" + (opponentPositionScripts.Length + 1);
        lapText.text = "Lap " + GetLapOfPlayer() + "/" + numberOfLaps;
        timeText.text = GetTimeAsString();
        leadOverPlayerText.text = GetLeadAsString();
        if (playerPosition == 1)
        {
            leadOverPlayerText.color = Color.green;
        }
        else
        {
            leadOverPlayerText.color = Color.red;
        }
    }

    public int GetPositionOfPlayer()
    {
        // Place is 1 plus the number of opponents with a strictly higher score, so ties go to the
        // player: with the player at 2005.3 and opponents at 2010.1, 1999.8 and 2005.3, the player
        // is 2nd.
        float playerScore = playerPositionScript.positionalScore;
        int position = 1;
        for (int i = 0; i < opponentPositionScripts.Length; i++)
        {
            if (opponentPositionScripts[i].positionalScore > playerScore)
            {
                position++;
            }
        }
        return position;
    }

    private int GetLapOfPlayer()
    {
        return playerPositionScript.currentLap;
    }

    public string GetTimeAsString()
    {
        // Formats as minutes:seconds:hundredths, each padded to two digits: 75.456 seconds gives
        // 01:15:45, and minutes past 99 print three digits.
        string minute = Mathf.FloorToInt(timeUsed / 60F).ToString();
        string sec =(Mathf.FloorToInt(timeUsed) % 60).ToString();
        string milliSeconds = Mathf.FloorToInt((timeUsed - Mathf.Floor(timeUsed))*100).ToString();
        if (minute.Length < 2)
        {
            minute = "0" + minute;
        }
        if (sec.Length < 2)
        {
            sec = "0" + sec;
        }
        if (milliSeconds.Length < 2)
        {
            milliSeconds = "0" + milliSeconds;
        }
        return (minute + ":" + sec + ":" + milliSeconds);
    }

    public void HideAllChildren()
    {
        // GetComponentInChildren checks the object itself first, so this is its own Transform, and
        // iterating it visits the direct children.
        Transform kids = gameObject.GetComponentInChildren<Transform>();

        foreach (Transform child in kids)
        {
            child.gameObject.SetActive(false);
        }
    }

    /**
     * Animates the health bar.
     */
    private IEnumerator UpdateHealthBar()  
    {
        // Anchors stay between 0.01 and 0.99: a ratio of 0 maps to 0.01 and 1 maps to 0.99.
        float minPossibleValue = 0.01f;
        float maxPossibleValue = 0.99f;
        while (enabled)
        {
            // Red eases toward yellow's previous value, and yellow eases toward the car's actual
            // health ratio, so after a hit the red part lingers and then shrinks.
            oldHealthRatio = Mathf.Lerp(oldHealthRatio, currentHealthRatio, redLerpFactor);
            currentHealthRatio = Mathf.Lerp(currentHealthRatio, playerCarController.GetRatioOfHealthRemaining(), yellowLerpFactor);

            float yellowMaxAnchor = Mathf.Lerp(minPossibleValue, maxPossibleValue, currentHealthRatio);
            float redMaxAnchor = Mathf.Lerp(minPossibleValue, maxPossibleValue, oldHealthRatio);
            yellowHealthBar.anchorMax = new Vector2(yellowMaxAnchor, yellowHealthBar.anchorMax.y);
            redHealthBar.anchorMax = new Vector2(redMaxAnchor, redHealthBar.anchorMax.y);
            yield return new WaitForFixedUpdate();
        }
    }

    public string GetLeadAsString()
    {
        int indexOfPlayer;
        int indexOfOpponentAhead;
        // The target is the waypoint after the nearest one of the leading car in the pair, which
        // is the player when first and the car ahead otherwise; it wraps, so with 10 waypoints
        // index 9 becomes 0.
        if (playerPosition == 1)
        {
            indexOfOpponentAhead = GetIndexOfOpponentInPosition(2);
            indexOfPlayer = playerPositionScript.nearestIndex + 1;
        }
        else
        {
            indexOfOpponentAhead = GetIndexOfOpponentInPosition(playerPosition - 1);
            indexOfPlayer = opponentPositionScripts[indexOfOpponentAhead].nearestIndex + 1;
        }
        indexOfPlayer %= wayPointSpeedsScript.wayPointObjects.Length;
        float timeToReachForPlayer = wayPointSpeedsScript.GetTimeToReachWaypoint(playerRigidbody.position, playerPositionScript.nearestIndex, indexOfPlayer);
        float timeToReachForAhead = wayPointSpeedsScript.GetTimeToReachWaypoint(opponentRigidBodies[indexOfOpponentAhead].position, opponentPositionScripts[indexOfOpponentAhead].nearestIndex, indexOfPlayer);
        // timeLead is positive when the player leads and negative otherwise.
        float diff = Mathf.Abs(timeToReachForPlayer - timeToReachForAhead);
        if (playerPosition == 1)
        {
            timeLead = diff;
        }
        else
        {
            timeLead = -diff;
        }
        // Rounds to tenths: a gap of 2.37 s becomes 24 and shows as 2.4, so the leader sees "-
        // 2.4" and a chaser "+ 2.4".
        int diffInMiliSec = Mathf.RoundToInt(diff * 10);
        int diffInSec = diffInMiliSec / 10;
        int miliSec = diffInMiliSec % 10;
        string diffString = diffInSec + "." + miliSec;
        if (playerPosition == 1)
        {
            return "- " + diffString;
        }
        return "+ " + diffString;
    }

    public int GetIndexOfOpponentInPosition(int soughtPosition)
    {
        float playerScore = playerPositionScript.positionalScore;
        for (int i = 0; i < opponentPositionScripts.Length; i++)
        {
            // An opponent's place is 1, plus 1 if its score is below the player's, plus 1 for each
            // other opponent scoring higher; the first match is returned, or 0 when none matches.
            int position = 1;
            if (opponentPositionScripts[i].positionalScore < playerScore)
            {
                position++;
            }
            for (int j = 0; j < opponentPositionScripts.Length; j++)
            {
                if (j != i && opponentPositionScripts[j].positionalScore > opponentPositionScripts[i].positionalScore)
                {
                    position++;
                }
            }
            if (position == soughtPosition)
            {
                return i;
            }
        }
        return 0;
    }
}
