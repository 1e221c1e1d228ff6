/*
 * Tracks one race's outcome and, when the race ends, shows the result screen and records progress
 * in PlayerPrefs. Start registers the singleton, sends a level-start analytics event and loads the
 * per-scene star-time thresholds. During the race, callers push the player's position, reset
 * count, time used and each car's finish time through the setters. RaceFinished then shows the
 * ordinal place for four seconds, pays prize cash by difficulty and place, awards stars through
 * SetStarsGained, fills both text panels through SetTexts, and finally pulses a red marker behind
 * the player's row until the component is disabled.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using TMPro;
using UnityEngine.Analytics;

public class ResultPage : MonoBehaviour
{
    /// <summary>
    /// Assigned in Start to the most recent instance; nothing in this class clears it, so it stays
    /// null until that Start has run.
    /// </summary>
    public static ResultPage singleton;

    /// <summary>
    /// Prefabs instantiated only to mark an event; each copy is renamed to the active scene's name.
    /// </summary>
    public GameObject analyticLevelStartBroadcaster;
    public GameObject analyticLevelCompleteBroadcaster;

    [Tooltip("The text object that shows the text on the left half of the screen.")]
    public TextMeshProUGUI leftText;
    [Tooltip("The text object that shows the text on the right half of the screen.")]
    public TextMeshProUGUI rightText;
    [Tooltip("The gameobject that is parent to all the objects that are shown after a race is completed.")]
    public GameObject raceStatsMenu;
    [Tooltip("Position of player text.")]
    public TextMeshProUGUI playerPositionText;
    [Tooltip("The object that shows which time was the player's.")]
    public Image behindPlayerTime;
    [Tooltip("The images that show if you got a star for the race.")]
    public Image[] starImages;
    public Sprite grayStar;
    public Sprite yellowStar;

    /// <summary>
    /// Overwritten by SetLevelNumberStuff for scenes Level_0 to Level_15; for any other scene the
    /// inspector values stay in effect.
    /// </summary>
    public int levelNumber;
    public float timeNeededForStarEasy;
    public float timeNeededForStarMedium;
    public float timeNeededForStarHard;

    /// <summary>
    /// One-based finishing place; it builds the ordinal text and, minus one, indexes the prize
    /// tables.
    /// </summary>
    private int playerPosition;
    private string timeOfPlayerAsString = null;
    private int numberOfCrashes;
    private float timeUsed;

    /// <summary>
    /// Star threshold for the current difficulty, written by SetStarsGained and read by SetTexts,
    /// so SetTexts shows the right value only after SetStarsGained has run.
    /// </summary>
    private float timeToBeat;

    /// <summary>
    /// Prize cash per place, index 0 for 1st; each table holds six entries, so a position outside 1
    /// to 6 throws when RaceFinished indexes it.
    /// </summary>
    private int[] easyPricesPerPosition = new int[]
    {
        1000,
        800,
        600,
        500,
        400,
        300
    };

    private int[] mediumPricesPerPosition = new int[]
    {
        2000,
        1500,
        1200,
        800,
        600,
        300
    };

    private int[] hardPricesPerPosition = new int[]
    {
        3000,
        2500,
        2000,
        1000,
        700,
        300
    };

    /// <summary>
    /// Finish times in the order they were added; SetTexts pads this list to six entries with
    /// placeholders.
    /// </summary>
    private List<string> timesOfCars = new List<string>();

    void Start()
    {
        //Analytics stuff
        Scene scene = SceneManager.GetActiveScene();
        AnalyticsEvent.LevelStart(scene.name);
        // The copy is named after the scene so the level can be read from the object's name.
        GameObject go = Instantiate(analyticLevelStartBroadcaster);
        go.name = scene.name;

        singleton = this;

        SetLevelNumberStuff();
    }

    /// <summary>
    /// Maps the exact, case-sensitive scene name to a level number and three thresholds in seconds;
    /// for example Level_1 gives 65 on easy, 55 on medium and 47 on hard.
    /// </summary>
    private void SetLevelNumberStuff()
    {
        Scene scene = SceneManager.GetActiveScene();
        if (scene.name.Equals("Level_0"))
        {
            levelNumber = 0;

            timeNeededForStarEasy = 135.0f;
            timeNeededForStarMedium = 125.0f;
            timeNeededForStarHard = 120.0f;
        }
        else if (scene.name.Equals("Level_1"))
        {
            levelNumber = 1;

            timeNeededForStarEasy = 65.0f;
            timeNeededForStarMedium = 55.0f;
            timeNeededForStarHard = 47.0f;
        }
        else if (scene.name.Equals("Level_2"))
        {
            levelNumber = 2;

            timeNeededForStarEasy = 175.0f;
            timeNeededForStarMedium = 160.0f;
            timeNeededForStarHard = 155.0f;
        }
        else if (scene.name.Equals("Level_3"))
        {
            levelNumber = 3;

            timeNeededForStarEasy = 125.0f;
            timeNeededForStarMedium = 110.0f;
            timeNeededForStarHard = 105.0f;
        }
        else if (scene.name.Equals("Level_4"))
        {
            levelNumber = 4;

            timeNeededForStarEasy = 110.0f;
            timeNeededForStarMedium = 105.0f;
            timeNeededForStarHard = 100.0f;
        }
        else if (scene.name.Equals("Level_5"))
        {
            levelNumber = 5;

            timeNeededForStarEasy = 138.0f;
            timeNeededForStarMedium = 125.0f;
            timeNeededForStarHard = 120.0f;
        }
        else if (scene.name.Equals("Level_6"))
        {
            levelNumber = 6;

            timeNeededForStarEasy = 120.0f;
            timeNeededForStarMedium = 112.0f;
            timeNeededForStarHard = 107.0f;
        }
        else if (scene.name.Equals("Level_7"))
        {
            levelNumber = 7;

            timeNeededForStarEasy = 130.0f;
            timeNeededForStarMedium = 120.0f;
            timeNeededForStarHard = 110.0f;
        }
        else if (scene.name.Equals("Level_8"))
        {
            levelNumber = 8;

            timeNeededForStarEasy = 170.0f;
            timeNeededForStarMedium = 158.0f;
            timeNeededForStarHard = 152.0f;
        }
        else if (scene.name.Equals("Level_9"))
        {
            levelNumber = 9;

            timeNeededForStarEasy = 115.0f;
            timeNeededForStarMedium = 110.0f;
            timeNeededForStarHard = 108.0f;
        }
        else if (scene.name.Equals("Level_10"))
        {
            levelNumber = 10;

            timeNeededForStarEasy = 170.0f;
            timeNeededForStarMedium = 155.0f;
            timeNeededForStarHard = 150.0f;
        }
        else if (scene.name.Equals("Level_11"))
        {
            levelNumber = 11;

            timeNeededForStarEasy = 120.0f;
            timeNeededForStarMedium = 115.0f;
            timeNeededForStarHard = 110.0f;
        }
        else if (scene.name.Equals("Level_12"))
        {
            levelNumber = 12;

            timeNeededForStarEasy = 180.0f;
            timeNeededForStarMedium = 165.0f;
            timeNeededForStarHard = 160.0f;
        }
        else if (scene.name.Equals("Level_13"))
        {
            levelNumber = 13;

            timeNeededForStarEasy = 130.0f;
            timeNeededForStarMedium = 125.0f;
            timeNeededForStarHard = 123.0f;
        }
        else if (scene.name.Equals("Level_14"))
        {
            levelNumber = 14;

            timeNeededForStarEasy = 170.0f;
            timeNeededForStarMedium = 160.0f;
            timeNeededForStarHard = 150.0f;
        }
        else if (scene.name.Equals("Level_15"))
        {
            levelNumber = 15;

            timeNeededForStarEasy = 160.0f;
            timeNeededForStarMedium = 155.0f;
            timeNeededForStarHard = 143.0f;
        }
    }

    /// <summary>
    /// Call this so the race page knows what position the player is.
    /// Should just be used by the car that is in front after race finished.
    /// </summary>
    /// <param name="place">The position of the player.</param>
    public void SetPlayerPosition(int place)
    {
        // No range check is made; RaceFinished later needs a value from 1 to 6.
        playerPosition = place;
    }

    /// <summary>
    /// Call this so the race page knows what position the player is.
    /// Should just be used by the player after race finished.
    /// </summary>
    public void SetPlayerPosition()
    {
        // Uses the count of times added through AddCarTime at the moment of the call, so the
        // result depends on whether the caller's own time has already been added.
        playerPosition = timesOfCars.Count;
    }

    public void SetTimeOfPlayer(string time)
    {
        timeOfPlayerAsString = time;
    }

    public void SetNumberOfCrashes(int num)
    {
        numberOfCrashes = num;
    }

    public void SetTimeUsed(float time)
    {
        timeUsed = time;
    }

    public void AddCarTime(string timeToAdd)
    {
        // Call order sets the row order shown on the right panel.
        timesOfCars.Add(timeToAdd);
    }

    /// <summary>
    /// This function should be called after the race is done. It will display the result page. It will also add positions and award prize money.
    /// </summary>
    /// <returns></returns>
    public IEnumerator RaceFinished()
    {
        // Scaling the tagged black screen to zero hides it; an object tagged BlackScreen with a
        // RectTransform must exist.
        RectTransform blackScreen = GameObject.FindGameObjectWithTag("BlackScreen").GetComponent<RectTransform>();
        blackScreen.localScale = Vector3.zero;

        //Statistics
        PlayerPrefs.SetInt("gamesPlayed", PlayerPrefs.GetInt("gamesPlayed", 0) + 1);

        int position = playerPosition;
        string positionText = position.ToString();
        // Only a win logs the level-complete event and resets the gamesWithoutWin streak; any
        // other place increments it.
        if (playerPosition == 1)
        {
            //Analytics stuff
            Scene scene = SceneManager.GetActiveScene();
            AnalyticsEvent.LevelComplete(scene.name);
            GameObject go = Instantiate(analyticLevelCompleteBroadcaster);
            go.name = scene.name;

            positionText += "st";

            PlayerPrefs.SetInt("gamesWithoutWin", 0);
        }
        else
        {
            PlayerPrefs.SetInt("gamesWithoutWin", PlayerPrefs.GetInt("gamesWithoutWin", 0) + 1);

            if (playerPosition == 2)
            {
                positionText += "nd";
            }
            else if (playerPosition == 3)
            {
                positionText += "rd";
            }
            else
            {
                positionText += "th";
            }
        }
        // For example position 2 shows "2nd" and position 5 shows "5th".
        playerPositionText.text = positionText;
        //Stops for 4 seconds
        yield return new WaitForSeconds(4.0f);
        playerPositionText.text = string.Empty;

        Debug.Log(position);

        int cashGained = 0;
        // GetString returns an empty string when unset, so a missing or unknown difficulty pays
        // from the hard table; for example medium in 3rd pays 1200.
        string difficulty = PlayerPrefs.GetString("difficulty");
        if (difficulty.Equals("easy"))
        {
            cashGained = easyPricesPerPosition[position - 1];
        }
        else if (difficulty.Equals("medium"))
        {
            cashGained = mediumPricesPerPosition[position - 1];
        }
        else
        {
            cashGained = hardPricesPerPosition[position - 1];
        }
        // The reward is added to the stored total, which reads as 0 when never saved.
        PlayerPrefs.SetInt("amountOfCash", PlayerPrefs.GetInt("amountOfCash") + cashGained);

        // Must run before SetTexts because it sets timeToBeat, which SetTexts displays.
        SetStarsGained();

        SetTexts(cashGained);

        raceStatsMenu.SetActive(true);

        // Moves the marker down 80 units per place; for position 3 the change is -160, giving
        // offsetMin y 245 and offsetMax y -245.
        int changeInY = (position - 1) * -80;
        RectTransform behindTimeRectTrans = behindPlayerTime.GetComponent<RectTransform>();
        behindTimeRectTrans.offsetMin = new Vector2(2.5f, 405 + changeInY);
        behindTimeRectTrans.offsetMax = new Vector2(0, -85 + changeInY);

        float transitionTime = 0.2f;

        // Loops for as long as the component stays enabled, so the coroutine otherwise never
        // finishes.
        while (enabled)
        {
            float alpha = 0.0f;
            while (alpha < 1.0f)
            {
                // Each fixed step adds fixedDeltaTime divided by 0.2; at 0.02 that is 0.1 per
                // step, so one fade takes ten steps. Alpha can overshoot 1 slightly, which is why
                // it is reset before fading out.
                alpha += (1 / transitionTime) * Time.fixedDeltaTime;
                behindPlayerTime.color = new Color(1.0f, 0.0f, 0.0f, alpha);
                yield return new WaitForFixedUpdate();
            }
            alpha = 1.0f;
            while (alpha > 0f)
            {
                alpha -= (1 / transitionTime) * Time.fixedDeltaTime;
                behindPlayerTime.color = new Color(1.0f, 0.0f, 0.0f, alpha);
                yield return new WaitForFixedUpdate();
            }
        }
    }

    /// <summary>
    /// Grades three stars: a win, a time at or under the threshold, and zero resets. A PlayerPrefs
    /// key made of level, difficulty and star index (for example "3hardstar0") is set on the first
    /// award, so numberOfStars rises only once per star.
    /// </summary>
    private void SetStarsGained()
    {
        if (playerPosition == 1)
        {
            starImages[0].sprite = yellowStar;
            int hasGotten = PlayerPrefs.GetInt(levelNumber + PlayerPrefs.GetString("difficulty") + "star0", 0);
            if (hasGotten == 0)
            {
                PlayerPrefs.SetInt(levelNumber + PlayerPrefs.GetString("difficulty") + "star0", 1);
                PlayerPrefs.SetInt("numberOfStars", PlayerPrefs.GetInt("numberOfStars") + 1);
            }
        }
        else
        {
            starImages[0].sprite = grayStar;
        }

        // Any difficulty other than medium or hard, including an unset one, uses the easy
        // threshold.
        timeToBeat = timeNeededForStarEasy;

        string difficulty = PlayerPrefs.GetString("difficulty");
        if (difficulty.Equals("medium"))
        {
            timeToBeat = timeNeededForStarMedium;
        }
        else if (difficulty.Equals("hard"))
        {
            timeToBeat = timeNeededForStarHard;
        }
        Debug.Log(timeUsed + "  " + timeToBeat);

        // The comparison is inclusive, so finishing exactly on the threshold still earns the star.
        if (timeUsed <= timeToBeat)
        {
            starImages[1].sprite = yellowStar;
            int hasGotten = PlayerPrefs.GetInt(levelNumber + PlayerPrefs.GetString("difficulty") + "star1", 0);
            if (hasGotten == 0)
            {
                PlayerPrefs.SetInt(levelNumber + PlayerPrefs.GetString("difficulty") + "star1", 1);
                PlayerPrefs.SetInt("numberOfStars", PlayerPrefs.GetInt("numberOfStars") + 1);
            }
        }
        else
        {
            starImages[1].sprite = grayStar;
        }

        if (numberOfCrashes == 0)
        {
            starImages[2].sprite = yellowStar;
            int hasGotten = PlayerPrefs.GetInt(levelNumber + PlayerPrefs.GetString("difficulty") + "star2", 0);
            if (hasGotten == 0)
            {
                PlayerPrefs.SetInt(levelNumber + PlayerPrefs.GetString("difficulty") + "star2", 1);
                PlayerPrefs.SetInt("numberOfStars", PlayerPrefs.GetInt("numberOfStars") + 1);
            }
        }
        else
        {
            starImages[2].sprite = grayStar;
        }
    }

    /// <summary>
    /// Just sets the position and time cells on this race page.
    /// </summary>
    public void SetTexts(int cashGained)
    {
        // Same ordinal rule as RaceFinished: 1, 2 and 3 get their own suffixes, every other value
        // gets "th".
        string positionAsString = playerPosition.ToString();
        if (playerPosition == 1)
        {
            positionAsString += "st";
        }
        else if (playerPosition == 2)
        {
            positionAsString += "nd";
        }
        else if (playerPosition == 3)
        {
            positionAsString += "rd";
        }
        else
        {
            positionAsString += "th";
        }

        // Whole seconds only; for example 125 becomes minutes 2 and seconds 5, shown as
        // "02:05:00", with the last field always "00".
        int minutes = Mathf.FloorToInt(timeToBeat / 60.0f);
        int seconds = Mathf.FloorToInt(timeToBeat % 60.0f);
        string minutesText = minutes.ToString();
        if (minutes < 10)
        {
            minutesText = "0" + minutesText;
        }
        string secondsText = seconds.ToString();
        if (seconds < 10)
        {
            secondsText = "0" + secondsText;
        }
        string timeText = minutesText + ":" + secondsText + ":00";

        leftText.text = "\nFinish: " + positionAsString + "\n\n\n\nTime to beat: " + timeText + "\n\n\n\nCar resets: " + numberOfCrashes + "\n\n\nCash gained: " + cashGained;
        // Pads the list itself, so any later call to SetPlayerPosition() would count the
        // placeholders too.
        while (timesOfCars.Count < 6)
        {
            timesOfCars.Add("--:--:--");
        }
        // Exactly six rows are shown; entries beyond the sixth are left out.
        rightText.text = "Time\n\n" + timesOfCars[0] + "\n\n" + timesOfCars[1] + "\n\n" + timesOfCars[2] + "\n\n" + timesOfCars[3] + "\n\n" + timesOfCars[4] + "\n\n" + timesOfCars[5];
    }
}
