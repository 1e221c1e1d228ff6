/*
 * Drives the Menu scene through scripted steps (waits, clicks on named objects and methods,
 * touches, prints of the visible texts) and checks the title animation, car browsing, stat bars,
 * upgrades, difficulty progress, level locking and loading, the daily gift, purchases and rewarded
 * ads. Each test builds a fresh Game from a scene name plus optional saved prefs written as "key =
 * value" lines. Results are read from the text Game.Do returns, from PlayerPrefs or from the scene
 * objects. Purchases and ads go through static test hooks on UnityPurchasing and Advertisement,
 * and the ad test puts its hook back before it ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Xunit;

public class MenuTests
{
    /// <summary>
    /// Builds the three prefs that record the day of the last free gift, in the same "key = value"
    /// lines the Game constructor takes. Passing yesterday makes a gift due, while passing today
    /// means one was already given.
    /// </summary>
    private static string GiftDate(DateTime day)
    {
        return $"yearOfLastFreeGift = {day.Year}\nmonthOfLastFreeGift = {day.Month}\ndayOfLastFreeGift = {day.Day}\n";
    }

    /// <summary>
    /// Nothing is typed in the first 0.4 s. By 0.6 s only "Tap" is shown, and one second later the
    /// full line is there.
    /// </summary>
    [Fact]
    public void TitleIsTypedLetterByLetterAfterItsWait()
    {
        Game game = new Game("Menu");
        Assert.DoesNotContain("TitleText", game.Do("wait 0.4", "show"));
        Assert.Contains("TitleText: Tap\n", game.Do("wait 0.2", "show"));
        Assert.Contains("TitleText: Tap anywhere to play\n", game.Do("wait 1", "show"));
    }

    [Fact]
    public void ArrowsStepThroughTheCarsInPriceOrderAndWrap()
    {
        Game game = new Game("Menu");
        // With no saved choice the menu opens on Car16. The shown model is a clone with every
        // script disabled and its rigidbody frozen, so it only sits on display.
        Assert.Contains("CarName: Car16\n", game.Do("wait 0.02", "show"));
        GameObject shown = Game.Find("Car16(Clone)");
        Assert.All(shown.GetComponents<MonoBehaviour>(), script => Assert.False(script.enabled));
        Assert.Equal(RigidbodyConstraints.FreezeAll, shown.GetComponent<Rigidbody>().constraints);

        List<int> costs = new List<int>();
        // One right click per car should visit every car once, and each time only one clone is
        // left in the scene.
        for (int i = 0; i < Assets.NumberOfCars; i++)
        {
            game.Do("click CarManager CarManager.CarSelectRightArrow", "wait 0.02");
            costs.Add(Assets.carStats[PlayerPrefs.GetInt("currentlySelectedCar")].costOfCar);
            Assert.Single(Host.SceneObjects(), go => go.name.EndsWith("(Clone)"));
        }
        // The last entry is left out because the final click wraps back round, so its cost need
        // not continue the rising order of the first 16.
        Assert.Equal(costs.Take(16).OrderBy(c => c), costs.Take(16));
        Assert.Equal(16, PlayerPrefs.GetInt("currentlySelectedCar"));

        // A left click from car 16 shows Car12. Car 16 counts as bought, having been the default
        // shown car.
        Assert.Contains("CarName: Car12\n", game.Do("click CarManager CarManager.CarSelectLeftArrow", "show"));
        Assert.Equal(1, PlayerPrefs.GetInt("boughtCar16"));
    }

    [Fact]
    public void StatBarsMoveTowardTheSelectedCarsRatios()
    {
        // Car 3 is preselected through the pref so the bars have a known target.
        Game game = new Game("Menu", "currentlySelectedCar = 3\n");
        CarManager manager = Game.Get<CarManager>("CarManager");
        RectTransform speed = Game.Get<RectTransform>("SpeedBar");
        game.Do("wait 0.04");
        // After 0.04 s the speed bar is expected at 184, written as 200 less two steps of 8. This
        // shows the bar moves gradually rather than jumping.
        Assert.Equal(200f - 2 * 8f, speed.sizeDelta.x, 3);
        game.Do("wait 1");
        string[] stats = { "Acceleration", "Speed", "Handling", "Health" };
        // After another second each bar has settled at 200 times its ratio from CarManager. Each
        // ratio is also checked to lie between 0.5 and 0.99.
        float[] ratios = { manager.GetAccelerationRatio(), manager.GetSpeedRatio(), manager.GetHandlingRatio(), manager.GetHealthRatio() };
        for (int i = 0; i < 4; i++)
        {
            Assert.InRange(ratios[i], 0.5f, 0.99f);
            Assert.Equal(200f * ratios[i], Game.Get<RectTransform>(stats[i] + "Bar").sizeDelta.x, 3);
        }
    }

    [Fact]
    public void UpgradesAreBoughtUntilTheLastAndTheMenuSlidesInAndOut()
    {
        Game game = new Game("Menu", "amountOfCash = 5000\n");
        RectTransform menu = Game.Get<RectTransform>("UpgradeMenu");
        // Shortly after the menu is opened its top anchor is near 0.1, so it is still sliding in.
        // The first engine upgrade is priced at 500.
        string screen = game.Do("wait 0.02", "click UpgradeMenu GameObject.SetActive true", "wait 0.02", "show");
        Assert.InRange(menu.anchorMax.y, 0.09f, 0.11f);
        Assert.Contains("EngineCost: Upgrade: 500\n", screen);

        // After a second the anchor has reached 0.5. Selecting button 0 turns the engine button
        // green and leaves health white.
        game.Do("wait 1", "click UpgradeMenu UpgradeMenu.SetSelectedButton 0");
        Assert.Equal(0.5f, menu.anchorMax.y, 3);
        Assert.Equal(Color.green, Game.Get<Image>("EngineButton").color);
        Assert.Equal(Color.white, Game.Get<Image>("HealthButton").color);

        // Four engine clicks buy only three upgrades, at 500, 1000 and 2000. The fourth is refused
        // because none are left.
        for (int i = 0; i < 4; i++)
            game.Do("click CarManager CarManager.UpgradeSelectedCarsEngine");
        screen = game.Do("click CarManager CarManager.UpgradeSelectedCarsHealth", "click UpgradeMenu UpgradeMenu.UpdateUpgradeTexts", "show");
        // 5000 less 500, 1000 and 2000 for the engine and 500 for the first health upgrade leaves
        // 1000. The next health upgrade is then shown at 1000.
        Assert.Equal(5000 - 500 - 1000 - 2000 - 500, PlayerPrefs.GetInt("amountOfCash"));
        Assert.Equal(3, PlayerPrefs.GetInt("Car16numberOfBoughtEngineUpgrades"));
        Assert.Equal(1, PlayerPrefs.GetInt("Car16numberOfBoughtHealthUpgrades"));
        Assert.Contains("EngineCost: Bought all upgrades\n", screen);
        Assert.Contains("HealthCost: Upgrade: 1000\n", screen);

        // ExitMenu slides the menu out and deactivates it within a second.
        game.Do("click UpgradeMenu UpgradeMenu.ExitMenu", "wait 1");
        Assert.False(menu.gameObject.activeSelf);
    }

    [Fact]
    public void DifficultyButtonsShowTheirShareOfStarsAndSaveTheChoice()
    {
        // Prefs keys read as level index, difficulty and star slot. That gives three easy stars
        // and one hard star.
        Game game = new Game("Menu", "0easystar0 = 1\n0easystar1 = 1\n5easystar2 = 1\n2hardstar0 = 1\n");
        string screen = game.Do("wait 0.02", "show");
        // With 16 levels of 3 stars, 3 of 48 easy stars is 6.25% and is shown as 6%. One hard star
        // is about 2.08% and is shown as 2%.
        Assert.Contains("easyProgress: 6%\n", screen);
        Assert.Contains("mediumProgress: 0%\n", screen);
        Assert.Contains("hardProgress: 2%\n", screen);

        // The chosen difficulty is saved as a string pref, and it also shows in the prefs dump.
        game.Do("click mediumButton DifficultyProgress.SelectDifficulty");
        Assert.Equal("medium", PlayerPrefs.GetString("difficulty"));
        Assert.Contains("difficulty = \"medium\"", string.Join("\n", game.Do("prefs")));
    }

    [Fact]
    public void LevelListLocksByStarsAndLoadsUnlockedLevels()
    {
        // With 6 stars on easy, levels 0 to 3 are unlocked, and only their buttons get a level
        // name to load. Button 4 shows that it needs 8 stars and hides its star images.
        Game game = new Game("Menu", "numberOfStars = 6\ndifficulty = \"easy\"\n0easystar1 = 1\n");
        game.Do("wait 0.02", "click LevelList GameObject.SetActive true", "wait 0.02");
        LevelButton[] buttons = Host.SceneObjects().Select(go => go.GetComponent<LevelButton>()).Where(b => b != null).ToArray();
        Assert.Equal(16, buttons.Length);
        Assert.Equal(new[] { "Level_0", "Level_1", "Level_2", "Level_3" }, buttons.Select(b => b.levelToLoadOnClick).Where(n => n != null));
        Assert.Equal("6/8", buttons[4].starsNeededText.text);
        // Level 0 has only star slot 1 set, so its second image is yellow and its first stays
        // gray.
        Assert.Equal(Assets.yellowStar, buttons[0].collectedStarImages[1].sprite);
        Assert.Equal(Assets.grayStar, buttons[0].collectedStarImages[0].sprite);
        Assert.False(buttons[4].collectedStarImages[0].gameObject.activeSelf);

        // Clicking a button with no level to load leaves the Menu scene active.
        game.Do("click LevelButton(Clone)#5 LevelButton.LoadLevelFromThisButton", "wait 0.2");
        Assert.Equal("Menu", Host.ActiveScene);
        // An unlocked button shows the loading screen at full scale with a percentage. A moment
        // later Level_2 is the active scene.
        string screen = game.Do("click LevelButton(Clone)#2 LevelButton.LoadLevelFromThisButton", "wait 0.04", "show");
        Assert.Contains("LoadingText: Loading 33%\n", screen);
        Assert.Equal(Vector3.one, Game.Find("LoadingScreen").transform.localScale);
        game.Do("wait 0.1");
        Assert.Equal("Level_2", Host.ActiveScene);
    }

    /// <summary>
    /// The same 6 stars unlock three levels on medium but two on hard. An empty or unknown
    /// difficulty falls back to the hard thresholds.
    /// </summary>
    [Theory]
    [InlineData("medium", 3)]
    [InlineData("hard", 2)]
    [InlineData("", 2)]
    public void LevelThresholdsFollowTheSavedDifficultyWithHardForAnyOther(string difficulty, int unlocked)
    {
        Game game = new Game("Menu", "numberOfStars = 6\ndifficulty = \"" + difficulty + "\"\n");
        game.Do("wait 0.02", "click LevelList GameObject.SetActive true", "wait 0.02");
        Assert.Equal(unlocked, Host.SceneObjects().Select(go => go.GetComponent<LevelButton>()).Count(b => b != null && b.levelToLoadOnClick != null));
    }

    [Fact]
    public void DailyGiftPaysOnceADayAndClosesOnATap()
    {
        // The last gift was yesterday, so one is due. Word five of the gift text is parsed as the
        // total, which must be between 200 and 4800.
        Game game = new Game("Menu", GiftDate(DateTime.Now.AddDays(-1)) + "amountOfCash = 100\n");
        TextMeshProUGUI text = Game.Get<TextMeshProUGUI>("GiftText");
        game.Do("wait 0.02");
        Assert.True(text.isActiveAndEnabled);
        int total = int.Parse(text.text.Split(' ')[4]);
        Assert.InRange(total, 200, 4800);
        // The gift day is saved as today as soon as the gift is shown, which keeps a second gift
        // from being paid the same day.
        Assert.Equal(DateTime.Now.Day, PlayerPrefs.GetInt("dayOfLastFreeGift"));
        // The cash counts up over time rather than at once: after 6 s it is above the starting 100
        // but below the full amount. By 13 s the full total is paid.
        game.Do("wait 6");
        Assert.InRange(PlayerPrefs.GetInt("amountOfCash"), 101, 100 + total - 1);
        game.Do("wait 7");
        Assert.Equal(100 + total, PlayerPrefs.GetInt("amountOfCash"));
        Assert.True(text.isActiveAndEnabled);
        // The gift text stays up until a touch begins and then ends.
        game.Do("touch 1", "wait 0.1", "touch 0");
        Assert.False(text.isActiveAndEnabled);
    }

    [Fact]
    public void NoGiftOnTheFirstDayOrTwiceADay()
    {
        // On a first run no gift date is saved, so the date is only recorded and no cash is paid.
        Game game = new Game("Menu");
        game.Do("wait 0.1");
        Assert.False(Game.Find("GiftMenu").activeSelf);
        Assert.Equal(DateTime.Now.Year, PlayerPrefs.GetInt("yearOfLastFreeGift"));
        Assert.Equal(0, PlayerPrefs.GetInt("amountOfCash"));

        // Starting again with today's date, no gift menu appears.
        game = new Game("Menu", GiftDate(DateTime.Now));
        game.Do("wait 0.1");
        Assert.False(Game.Find("GiftMenu").activeSelf);
    }

    [Fact]
    public void StoreAnswersUnpaidAndOnlyACompletedPurchaseAddsCash()
    {
        Game game = new Game("Menu", "amountOfCash = 7\n");
        // The stub store declines every purchase, so clicking a shop item only logs the request
        // and the cash stays at 7.
        string printed = game.Do("wait 0.02", "click Shop IAPHandler.PurchaseCASH_57_500");
        Assert.Contains("Purchasing product asychronously: '57.500_cash'", printed);
        Assert.Equal(7, PlayerPrefs.GetInt("amountOfCash"));

        // A purchase completed through the test hook is processed at once. "57.500_cash" adds
        // 57500 to the 7, and "300.000_cash" then adds 300000.
        Assert.Equal(PurchaseProcessingResult.Complete, UnityPurchasing.CompletePurchaseForTest("57.500_cash"));
        Assert.Equal(57507, PlayerPrefs.GetInt("amountOfCash"));
        UnityPurchasing.CompletePurchaseForTest("300.000_cash");
        Assert.Equal(357507, PlayerPrefs.GetInt("amountOfCash"));
    }

    [Theory]
    [InlineData(ShowResult.Finished, 3010)]
    [InlineData(ShowResult.Skipped, 10)]
    [InlineData(ShowResult.Failed, 10)]
    public void RewardedAdPaysOnlyForAFinishedView(ShowResult result, int cash)
    {
        Game game = new Game("Menu", "amountOfCash = 10\n");
        // Advertisement.nextResult is a static shared by every test. It is reset to Finished in
        // finally, so the other tests still see a watched ad even if this step throws.
        Advertisement.nextResult = result;
        try
        {
            game.Do("wait 0.02", "click AdButton UnityAdsScript.ShowRewardedAd");
        }
        finally
        {
            Advertisement.nextResult = ShowResult.Finished;
        }
        // Only a finished view pays: 10 plus 3000 makes 3010. A skipped or failed ad leaves the
        // 10.
        Assert.Equal(cash, PlayerPrefs.GetInt("amountOfCash"));
    }
}
