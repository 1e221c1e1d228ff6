/*
 * Loads race levels and checks spawning, the countdown, the tutorial, the having-trouble ad offer,
 * driving input and physics, opponent pacing, respawns, damage, the race screen, checkpoints and
 * the result page. Most tests start Level_0 with the Ready prefs and move time forward with "wait"
 * steps. Input is fed with "tilt", "touch", "key" and "mouse" steps. Between steps a test may move
 * rigidbodies, freeze cars or set fields directly to force a situation. Cars are found by tag, so
 * every lookup sees the scene as it is at that moment.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class RaceTests
{
    /// <summary>
    /// isFirstGame = 1 skips the tutorial, and easy with car 16 gives the known stats and opponents
    /// the tests expect.
    /// </summary>
    private const string Ready = "isFirstGame = 1\ndifficulty = \"easy\"\ncurrentlySelectedCar = 16\n";
    /// <summary>
    /// Waits past the countdown. The camera test places "GO" between 5 and 7 s, so after this the
    /// player can drive.
    /// </summary>
    private const string AfterGo = "wait 7";

    /// <summary>
    /// These look up the tagged objects on every read instead of caching them, so they still work
    /// after a scene load replaces the cars.
    /// </summary>
    private static GameObject Player => GameObject.FindGameObjectWithTag("Player");
    private static CarController PlayerCar => Player.GetComponent<CarController>();
    private static GameObject[] Opponents => GameObject.FindGameObjectsWithTag("Car");

    /// <summary>
    /// Gives the horizontal distance from the world origin, ignoring height. The tests use it to
    /// tell whether a car is on the ring of the Level_0 track.
    /// </summary>
    private static float Radius(Vector3 p) => Mathf.Sqrt(p.x * p.x + p.z * p.z);

    [Fact]
    public void CarsAreSpawnedFrozenWithDifficultyAndUpgrades()
    {
        // From the menu, two engine upgrades, one health upgrade and medium difficulty are bought
        // or chosen before Level_0 is loaded, so each stat array index shows what was applied.
        Game game = new Game("Menu", "isFirstGame = 1\namountOfCash = 5000\n");
        game.Do("wait 0.02", "click CarManager CarManager.UpgradeSelectedCarsEngine", "click CarManager CarManager.UpgradeSelectedCarsEngine",
            "click CarManager CarManager.UpgradeSelectedCarsHealth", "click mediumButton DifficultyProgress.SelectDifficulty",
            "click LevelList GameObject.SetActive true", "wait 0.02", "click LevelButton(Clone)#0 LevelButton.LoadLevelFromThisButton", "wait 0.2");
        Assert.Equal("Level_0", Host.ActiveScene);
        game.Do("wait 1");

        // Medium gives five MediumOpponent cars capped at 0.8 vertical input. All six cars wait
        // frozen before the start.
        Assert.Equal(5, Opponents.Length);
        Assert.All(Opponents, car => Assert.StartsWith("MediumOpponent", car.name));
        Assert.All(Opponents, car => Assert.Equal(0.8f, car.GetComponent<CarAiInput>().maxVerticalInput));
        Assert.All(Opponents.Append(Player), car => Assert.Equal(RigidbodyConstraints.FreezeAll, car.GetComponent<Rigidbody>().constraints));
        Assert.Equal("Car16(Clone)", Player.name);
        CarStats stats = Assets.carStats[16];
        // Two engine upgrades choose index 2 for both the drive force and the brake force. One
        // health upgrade chooses healths[1], and the turn torque stays at index 0.
        Assert.Equal(stats.driveForces[2], PlayerCar.driveForce);
        Assert.Equal(stats.brakeForces[2], PlayerCar.brakeForce);
        Assert.Equal(stats.healths[1], PlayerCar.health);
        Assert.Equal(stats.turnTorques[0], PlayerCar.turnTorque);
        // The player is placed on StartMarker5.
        Assert.Equal(Game.Find("StartMarker5").transform.position, Player.transform.position);

        // Start markers and waypoints are expected at height 0, and Tree2 at 0.2.
        Assert.Equal(0f, Game.Find("StartMarker0").transform.position.y, 3);
        Assert.Equal(0f, Game.Find("Waypoint7").transform.position.y, 3);
        Assert.Equal(0.2f, Game.Find("Tree2").transform.position.y, 3);
    }

    [Fact]
    public void ATiltedStartMarkerIsTurnedUprightKeepingItsHeading()
    {
        Game game = new Game("Level_0", Ready);
        Transform marker = Game.Find("StartMarker5").transform;
        Vector3 heading = marker.forward;
        // The marker is rolled 20 degrees about its forward axis. After one step it must be
        // upright again, face the same way and leave the player upright.
        marker.rotation = marker.rotation * Quaternion.Euler(0f, 0f, 20f);
        game.Do("wait 0.02");
        Assert.InRange(Vector3.Angle(Vector3.up, marker.up), 0f, 0.5f);
        Assert.InRange(Vector3.Angle(heading, marker.forward), 0f, 0.5f);
        Assert.InRange(Vector3.Angle(Vector3.up, Player.transform.up), 0f, 0.5f);
    }

    [Fact]
    public void CameraPansFadesFollowsAndCountsDownToTheStart()
    {
        Game game = new Game("Level_0", Ready);
        Transform camera = Game.Find("MainCamera").transform;
        TextMeshProUGUI countdown = Game.Get<TextMeshProUGUI>("Countdown");
        game.Do("wait 1");
        // One second in, the camera is at height 1.5 and x 75 during its opening pan.
        Assert.Equal(1.5f, camera.position.y, 3);
        Assert.Equal(75f, camera.position.x, 3);

        string seen = string.Empty;
        float goAt = 0f;
        // t starts at 1 because a second has already passed. Each countdown text is added once,
        // however many frames it stays, so "321GO" shows each step appeared in order.
        for (float t = 1f; t < 8f; t += 0.02f)
        {
            game.Do("wait 0.02");
            if (countdown.text.Length > 0 && !seen.EndsWith(countdown.text))
                seen += countdown.text;
            if (countdown.text == "GO" && goAt == 0f)
                goAt = t;
            // Until GO the player must stay frozen. This is checked every frame.
            if (goAt == 0f)
                Assert.Equal(RigidbodyConstraints.FreezeAll, Player.GetComponent<Rigidbody>().constraints);
        }
        Assert.Equal("321GO", seen);
        Assert.InRange(goAt, 5f, 7f);
        // After GO the player is unfrozen and driven by CarPlayerInput, the opponents by
        // CarAiInput. The race UI ticks and the black screen has faded fully.
        Assert.Equal(RigidbodyConstraints.None, Player.GetComponent<Rigidbody>().constraints);
        Assert.IsType<CarPlayerInput>(PlayerCar.carInput);
        Assert.All(Opponents, car => Assert.IsType<CarAiInput>(car.GetComponent<CarController>().carInput));
        Assert.True(Game.Get<OnScreenUI>("OnScreenUI").shouldTick);
        Assert.Equal(0f, Game.Get<Image>("BlackScreen").color.a, 3);

        // Once following, the camera stays 5 to 12 units from the player and more than one unit
        // above it.
        float distance = Vector3.Distance(camera.position, Player.transform.position);
        Assert.InRange(distance, 5f, 12f);
        Assert.True(camera.position.y > Player.transform.position.y + 1f);
    }

    [Fact]
    public void TutorialPagesMoveOnAtATapOnTheFirstRaceOnly()
    {
        // Without isFirstGame the tutorial runs. Its first page stays up, with the tap prompt,
        // until a tap arrives.
        Game game = new Game("Level_0", "difficulty = \"easy\"\n");
        TextMeshProUGUI instruction = Game.Get<TextMeshProUGUI>("InstructionText");
        game.Do("wait 0.5");
        Assert.True(instruction.isActiveAndEnabled);
        string first = instruction.text;
        Assert.Contains("TapText: Tap anywhere to proceed", game.Do("wait 1", "show"));
        Assert.Equal(first, instruction.text);
        // Each quick tap turns to a new page. A longer 0.5 s hold also turns one.
        for (int page = 2; page <= 4; page++)
        {
            game.Do("touch 1", "wait 0.04", "touch 0", "wait 0.2");
            Assert.NotEqual(first, instruction.text);
            first = instruction.text;
        }
        game.Do("touch 1", "wait 0.5", "touch 0", "wait 0.2");
        Assert.NotEqual(first, instruction.text);
        Assert.True(instruction.isActiveAndEnabled);
        // A mouse click on the last page closes the tutorial and saves isFirstGame as 1. The next
        // start of the level then shows no tutorial menu.
        game.Do("mouse 0 down", "wait 0.04", "mouse 0 up", "wait 0.1");
        Assert.False(instruction.isActiveAndEnabled);
        Assert.Equal(1, PlayerPrefs.GetInt("isFirstGame"));

        game = new Game("Level_0", "difficulty = \"easy\"\nisFirstGame = 1\n");
        game.Do("wait 1");
        Assert.False(Game.Find("TutorialMenu").activeSelf);
    }

    [Theory]
    [InlineData("click Ads UnityAdsScript.ShowRewardedAd2", 1.15f)]
    [InlineData("click MainCamera CameraFollow.GainExtraSpeed false", 1f)]
    public void HavingTroubleOfferGivesMoreForceOnlyForAWatchedAd(string answer, float factor)
    {
        // Four races without a win bring up the offer after 8 s, with the countdown held blank.
        Game game = new Game("Level_0", Ready + "gamesWithoutWin = 4\n");
        game.Do("wait 8");
        Assert.True(Game.Find("HavingTroubleMenu").activeSelf);
        Assert.Equal(string.Empty, Game.Get<TextMeshProUGUI>("Countdown").text);
        float force = PlayerCar.driveForce;
        // A watched ad raises the drive force by 15%, while declining leaves it unchanged. Either
        // answer closes the menu, sets gamesWithoutWin to 1 and lets the countdown go on.
        game.Do(answer, "wait 0.02");
        Assert.False(Game.Find("HavingTroubleMenu").activeSelf);
        Assert.Equal(force * factor, PlayerCar.driveForce, 2);
        Assert.Equal(1, PlayerPrefs.GetInt("gamesWithoutWin"));
        game.Do("wait 0.3");
        Assert.Equal("3", Game.Get<TextMeshProUGUI>("Countdown").text);
    }

    [Fact]
    public void TiltAndArrowsSteerAndATouchOrTheDownArrowBrakesThenReverses()
    {
        Game game = new Game("Level_0", Ready);
        game.Do(AfterGo);
        CarPlayerInput input = Player.GetComponent<CarPlayerInput>();
        // Without input the car always accelerates at 1.
        Assert.Equal(1f, input.GetVerticalInput());
        // A tilt of 0.25 steers at 0.5. A tilt of 0.9 with the left arrow held nets 0.
        game.Do("tilt 0.25");
        Assert.Equal(0.5f, input.GetHorizontalInput(), 3);
        game.Do("tilt 0.9", "key LeftArrow down");
        Assert.Equal(0f, input.GetHorizontalInput(), 3);
        // A tilt of -0.1 steers at -0.2. A touch held down turns vertical input to -1, which
        // brakes the car.
        game.Do("tilt -0.1", "key LeftArrow up", "touch 2");
        Assert.Equal(-0.2f, input.GetHorizontalInput(), 3);
        Assert.Equal(-1f, input.GetVerticalInput());
        game.Do("touch 0", "tilt 0");

        Rigidbody rb = Player.GetComponent<Rigidbody>();
        // After 2 s of free driving the car moves forward at 10 to 40 on the ground. Its rear
        // wheel mesh hangs more than 0.3 below its spring object.
        game.Do("wait 2");
        float speed = rb.velocity.magnitude;
        Assert.InRange(speed, 10f, 40f);
        Assert.InRange(rb.transform.InverseTransformDirection(rb.velocity).z, 10f, 40f);
        Assert.InRange(rb.position.y, -0.1f, 0.1f);
        Assert.True(PlayerCar.wheelMeshes[2].transform.position.y < PlayerCar.springObjects[2].transform.position.y - 0.3f);

        // Holding the down arrow slows the car within 0.5 s. A second later its local forward
        // speed is negative, so it is reversing.
        game.Do("key DownArrow down", "wait 0.5");
        Assert.True(rb.velocity.magnitude < speed - 2f);
        game.Do("wait 1");
        Assert.True(rb.transform.InverseTransformDirection(rb.velocity).z < -1f);
        game.Do("key DownArrow up");

        // Lifted high with a roll, the car turns itself back toward level while in the air.
        rb.position += Vector3.up * 30f;
        rb.rotation = Quaternion.Euler(0f, rb.rotation.eulerAngles.y, 30f);
        rb.velocity = Vector3.zero;
        rb.angularVelocity = Vector3.zero;
        game.Do("wait 1.5");
        // After 1.5 s the car is still high up, and the roll has dropped from 30 degrees to
        // between 1 and 25.
        Assert.True(rb.position.y > 10f);
        Assert.InRange(rb.rotation.eulerAngles.z, 1f, 25f);
    }

    [Fact]
    public void OpponentsLapTheWaypointsAndEaseOffWhileThePlayerTrails()
    {
        Game game = new Game("Level_0", Ready);
        // The player reverses for 30 s while the opponents drive. Each opponent must pass a
        // positional score of 1030 and stay on the track ring, leaving the player last of six.
        game.Do(AfterGo, "key DownArrow down", "wait 30");
        Assert.All(Opponents, car => Assert.True(car.GetComponent<PositionTracker>().positionalScore > 1030f));
        Assert.All(Opponents, car => Assert.InRange(Radius(car.transform.position), 45f, 75f));
        Assert.Contains("PositionText: Pos 6/6", game.Do("show"));

        OnScreenUI ui = Game.Get<OnScreenUI>("OnScreenUI");
        CarAiInput ai = Opponents[0].GetComponent<CarAiInput>();
        // The AI base throttle of 0.55 is scaled by 0.8 when the player trails by more than 2 s
        // and by 1.2 at a lead of 2.5. A lead of 1 keeps it at 0.55.
        Assert.True(ui.timeLead < -2f);
        Assert.Equal(0.55f * 0.8f, ai.GetVerticalInput(), 3);
        ui.timeLead = 2.5f;
        Assert.Equal(0.55f * 1.2f, ai.GetVerticalInput(), 3);
        ui.timeLead = 1f;
        Assert.Equal(0.55f, ai.GetVerticalInput(), 3);
        game.Do("key DownArrow up");
    }

    [Fact]
    public void LeavingTheTrackFadesOutAndRespawnsAtTheNearestWaypointClearOfCars()
    {
        Game game = new Game("Level_0", Ready);
        game.Do(AfterGo, "wait 1");
        Rigidbody rb = Player.GetComponent<Rigidbody>();
        Transform waypoint = Game.Find("Waypoint10").transform;
        // Opponent 0 is frozen on Waypoint10, and the player is moved halfway toward the origin,
        // off the track.
        Opponents[0].transform.position = waypoint.position;
        Opponents[0].GetComponent<Rigidbody>().constraints = RigidbodyConstraints.FreezeAll;
        rb.position = waypoint.position * 0.5f;
        game.Do("wait 0.4");
        // Within 0.4 s the screen darkens and health is pushed below zero.
        Assert.True(Game.Get<Image>("BlackScreen").color.a > 0.3f);
        Assert.True(PlayerCar.health < 0f);
        game.Do("wait 1.2");
        // After respawning the player is back on the ring, about 60 from the origin, and more than
        // 4 from the frozen car on the nearest waypoint.
        Assert.True(Vector3.Distance(rb.position, Opponents[0].transform.position) > 4f);
        Assert.InRange(Radius(rb.position), 59f, 61f);
        game.Do("wait 0.8");
        // Once the reset ends the player is unfrozen, has full base health and has one crash
        // counted.
        Assert.Equal(RigidbodyConstraints.None, rb.constraints);
        Assert.Equal(Assets.carStats[16].healths[0], PlayerCar.health, 1);
        Assert.Equal(1, PlayerCar.numberOfCrashes);
        Assert.False(PlayerCar.isResetingCar);
    }

    [Fact]
    public void HardHitsTakeHealthThatComesBackWithSparksAndSkidMarks()
    {
        Game game = new Game("Level_0", Ready);
        game.Do(AfterGo);
        GameObject other = Opponents[0];
        CarController otherCar = other.GetComponent<CarController>();
        Rigidbody rb = Player.GetComponent<Rigidbody>();
        other.GetComponent<Rigidbody>().constraints = RigidbodyConstraints.FreezeAll;
        // A frozen opponent is placed 8 ahead and 0.5 right, turned 70 degrees, and the player
        // drives into it at 25.
        other.transform.position = rb.position + rb.transform.forward * 8f + rb.transform.right * 0.5f;
        other.transform.rotation = rb.rotation * Quaternion.Euler(0f, 70f, 0f);
        rb.velocity = rb.transform.forward * 25f;
        game.Do("wait 0.5");
        float health = PlayerCar.health;
        // The hit must cost at least 5 health without killing the car. It also spawns sparks and
        // leaves skid marks.
        Assert.InRange(health, 1f, Assets.carStats[16].healths[0] - 5f);
        Assert.NotEmpty(Game.All("Sparks(Clone)"));
        Assert.True(Game.Get<Skidmarks>("SkidMarks").numberOfMarks > 0);
        // With the other car lifted away and the player frozen, health regains more than 1 within
        // 2 s.
        other.transform.position += Vector3.up * 50f;
        rb.constraints = RigidbodyConstraints.FreezeAll;
        health = PlayerCar.health;
        game.Do("wait 2");
        Assert.True(PlayerCar.health > health + 1f);
    }

    [Fact]
    public void WithoutASkidMarkManagerASkiddingCarStillRunsItsPhysics()
    {
        Game game = new Game("Level_0", Ready);
        // Untagging the SkidMarks object means it cannot be found by tag. A car skidding sideways
        // at 25 must still log no exception and lose speed to below 15.
        Game.Find("SkidMarks").tag = "Untagged";
        game.Do(AfterGo);
        Rigidbody rb = Player.GetComponent<Rigidbody>();
        rb.velocity = rb.transform.right * 25f;
        game.Do("wait 1");
        Assert.DoesNotContain("Exception", game.Everything);
        Assert.True(rb.velocity.magnitude < 15f);
    }

    [Fact]
    public void RaceScreenShowsPlaceLapTimeLeadHealthAndLapBanner()
    {
        Game game = new Game("Level_0", Ready);
        string screen = game.Do(AfterGo, "wait 2", "show");
        // Two seconds after GO the player leads the first of two laps. The time starts with
        // "00:02:", and the lead shows a negative value to one decimal in green.
        Assert.Contains("PositionText: Pos 1/6\n", screen);
        Assert.Contains("LapText: Lap 1/2\n", screen);
        Assert.Contains("TimeText: 00:02:", screen);
        Assert.Matches("LeadText: - [0-9]+\\.[0-9]\n", screen);
        // Only the lap 1 banner has appeared.
        Assert.Contains("LapBanner1: Lap 1\n", screen);
        Assert.DoesNotContain("LapBanner2", screen);
        Assert.Equal(Color.green, Game.Get<TextMeshProUGUI>("LeadText").color);
        // At full health the yellow bar is at 0.99.
        Assert.Equal(0.99f, Game.Get<RectTransform>("YellowHealthBar").anchorMax.x, 2);

        // Halving health moves the yellow bar to between 0.45 and 0.7 within 0.3 s. The red bar
        // trails behind it, staying further right.
        PlayerCar.health = PlayerCar.health / 2f;
        game.Do("wait 0.3");
        Assert.InRange(Game.Get<RectTransform>("YellowHealthBar").anchorMax.x, 0.45f, 0.7f);
        Assert.True(Game.Get<RectTransform>("RedHealthBar").anchorMax.x > Game.Get<RectTransform>("YellowHealthBar").anchorMax.x);
    }

    [Fact]
    public void CheckpointsCountOnlyInOrder()
    {
        Game game = new Game("Level_0", Ready);
        game.Do(AfterGo, "wait 1");
        PositionTracker tracker = Player.GetComponent<PositionTracker>();
        Assert.Equal(0, tracker.lastCrossedCheckpoint);
        Rigidbody rb = Player.GetComponent<Rigidbody>();
        // Checkpoints are objects named by number. Moving the player through checkpoint 2 before
        // checkpoint 1 leaves the last crossed one at 0, and passing 1 then counts it.
        rb.position = Game.Find("2").transform.position - Vector3.up * 2f;
        game.Do("wait 0.1");
        Assert.Equal(0, tracker.lastCrossedCheckpoint);
        rb.position = Game.Find("1").transform.position - Vector3.up * 2f;
        game.Do("wait 0.1");
        Assert.Equal(1, tracker.lastCrossedCheckpoint);
        Assert.Equal(1, tracker.currentLap);
    }

    [Fact]
    public void ACarStartingOnTheLineCountsItsLapBeforeTheRaceScreenIsUp()
    {
        Game game = new Game("Level_0", Ready);
        // The player starts on checkpoint 0. Its lap is counted during the countdown while the
        // race screen is still inactive, and no exception may come of it.
        Game.Find("StartMarker5").transform.position = Game.Find("0").transform.position;
        game.Do("wait 1");
        Assert.False(Game.Find("OnScreenUI").activeSelf);
        Assert.Equal(1, Player.GetComponent<PositionTracker>().currentLap);
        Assert.DoesNotContain("Exception", game.Everything);
    }

    [Fact]
    public void FinishHandsTheTimeToTheResultPageWhichPaysAndAwardsStars()
    {
        Game game = new Game("Level_0", Ready + "gamesWithoutWin = 2\n");
        // A steady left tilt keeps the car going round. The loop waits up to 2000 steps of 0.02 s,
        // about 40 s, for the placing text.
        game.Do(AfterGo, "tilt -0.18");
        ResultPage result = Game.Get<ResultPage>("ResultPage");
        for (int i = 0; i < 2000 && Game.Get<TextMeshProUGUI>("PlacingText").text.Length == 0; i++)
            game.Do("wait 0.02");
        string screen = game.Do("show");
        Assert.Contains("PlacingText: 1st", screen);
        Assert.Contains("LapBanner3: Finish", screen);
        Assert.DoesNotContain("PositionText", screen);
        // At the finish the player's input switches to its own CarAiInput, capped at 0.3, and
        // gamesPlayed counts the race.
        CarAiInput slow = Player.GetComponent<CarAiInput>();
        Assert.Same(slow, PlayerCar.carInput);
        Assert.True(slow.enabled);
        Assert.Equal(0.3f, slow.maxVerticalInput);
        Assert.Equal(1, PlayerPrefs.GetInt("gamesPlayed"));

        // About four seconds later the result page shows first place, no resets and 1000 cash,
        // with an empty best-time slot. All three stars are awarded and saved, and the no-win
        // streak resets to 0.
        screen = game.Do("wait 4.1", "show");
        Assert.Matches("LeftText: .nFinish: 1st.*Time to beat: 02:15:00.*Car resets: 0.*Cash gained: 1000", screen);
        Assert.Matches("RightText: Time.*00:[0-9][0-9]:[0-9][0-9].*--:--:--", screen);
        Assert.Equal(1000, PlayerPrefs.GetInt("amountOfCash"));
        Assert.Equal(3, PlayerPrefs.GetInt("numberOfStars"));
        Assert.Equal(1, PlayerPrefs.GetInt("0easystar2"));
        Assert.Equal(0, PlayerPrefs.GetInt("gamesWithoutWin"));
        Assert.All(result.starImages, star => Assert.Equal(Assets.yellowStar, star.sprite));
        // After 40 s more every opponent has finished at least 3 laps and is capped at 0.3 as
        // well.
        game.Do("wait 40");
        Assert.All(Opponents, car => Assert.Equal(0.3f, car.GetComponent<CarAiInput>().maxVerticalInput));
        Assert.All(Opponents, car => Assert.True(car.GetComponent<PositionTracker>().currentLap >= 3));
        Assert.Contains("Analytics: level_start Level_0", game.Everything);
        Assert.Contains("Analytics: level_complete Level_0", game.Everything);
        Assert.DoesNotContain("Exception", game.Everything);
    }

    [Theory]
    [InlineData("hard", 3, 100f, 0, 2000, 2)]
    [InlineData("medium", 2, 140f, 1, 1500, 0)]
    [InlineData("easy", 6, 135f, 0, 300, 2)]
    public void PrizeAndStarsFollowThePlaceTimeResetsAndDifficulty(string difficulty, int place, float time, int resets, int cash, int stars)
    {
        // Each row starts Level_3 with star slot 1 of its difficulty already collected.
        Game game = new Game("Level_3", "isFirstGame = 1\ndifficulty = \"" + difficulty + "\"\n0" + difficulty + "star1 = 1\n");
        game.Do("wait 0.1");
        ResultPage result = Game.Get<ResultPage>("ResultPage");
        // The result page is fed directly: one car time per row's place, then the player's
        // position, time, resets and the finish coroutine. The coroutine runs on the player's
        // PositionTracker as its host.
        for (int i = 0; i < place; i++)
            result.AddCarTime("00:01:00");
        result.SetPlayerPosition();
        // The time passed is the row's value times 110/135, so 135 becomes 110, 100 about 81.5 and
        // 140 about 114.1.
        result.SetTimeUsed(time * 110f / 135f);
        result.SetNumberOfCrashes(resets);
        Player.GetComponent<PositionTracker>().StartCoroutine(result.RaceFinished());
        game.Do("wait 4.1");
        // Each row checks the cash and total stars. None of these results is a win, so
        // gamesWithoutWin ends at 1.
        Assert.Equal(cash, PlayerPrefs.GetInt("amountOfCash"));
        Assert.Equal(stars, PlayerPrefs.GetInt("numberOfStars"));
        Assert.Equal(1, PlayerPrefs.GetInt("gamesWithoutWin"));
    }
}
