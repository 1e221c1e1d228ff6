/*
 * Holds the scene-building helpers and the Menu scene. Register maps each scene name to the method
 * that builds it, and Host.LoadScene is later given one of those names. Node makes a plain object
 * placed relative to its parent, Ui makes a RectTransform object for the canvas, and Text makes a
 * Ui object with a TextMeshPro label. BuildMenu creates the menu's UI and managers and links them
 * to each other and to the prefabs and stats from Assets.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The scenes, built in code as the editor's scene files would hold them: the Menu here, the race
/// track in Race.cs and the author's tools in Tools.cs.
/// </summary>
public static partial class Scenes
{
    public static void Register()
    {
        Host.RegisterScene("Menu", BuildMenu);
        // All sixteen levels, Level_0 to Level_15, share one builder and so the same track.
        for (int level = 0; level < 16; level++)
            Host.RegisterScene("Level_" + level, BuildRace);
        Host.RegisterScene("Recording", BuildRecording);
        Host.RegisterScene("Training", BuildTraining);
        Host.RegisterScene("Scan", BuildScan);
        Host.RegisterScene("TurnTest", BuildTurnTest);
    }

    public static GameObject Node(string name, Transform parent, Vector3 at)
    {
        GameObject go = new GameObject(name);
        // SetParent with false keeps local values and localPosition is set afterwards, so at is
        // relative to the parent, or to the world when parent is null.
        go.transform.SetParent(parent, false);
        go.transform.localPosition = at;
        return go;
    }

    public static GameObject Ui(string name, Transform parent)
    {
        // UI objects get a RectTransform in place of a plain Transform, and no position is set.
        GameObject go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(parent, false);
        return go;
    }

    public static TextMeshProUGUI Text(string name, Transform parent, string text)
    {
        TextMeshProUGUI t = Ui(name, parent).AddComponent<TextMeshProUGUI>();
        t.text = text;
        return t;
    }

    private static void BuildMenu()
    {
        Node("MainCamera", null, new Vector3(0f, 2f, -8f)).AddComponent<Camera>().tag = "MainCamera";
        Transform canvas = Ui("Canvas", null).transform;

        FirstScreenText title = Ui("Title", canvas).AddComponent<FirstScreenText>();
        title.timeToWaitBeforeTyping = 0.5f;
        title.textToDisplay = "Tap anywhere to play";
        title.timeBetweenLetters = 0.04f;
        title.tapAnywhereText = Text("TitleText", canvas, string.Empty);

        GameObject managerObject = Node("CarManager", null, Vector3.zero);
        managerObject.tag = "CarManager";
        CarManager carManager = managerObject.AddComponent<CarManager>();
        carManager.carStats = Assets.carStats;
        carManager.carObjects = Assets.playerCars;
        carManager.carSelectHelper = Node("CarSelectHelper", null, new Vector3(0f, 0.5f, 0f)).transform;
        carManager.carNameText = Text("CarName", canvas, string.Empty);
        Ui("LeftArrow", canvas).AddComponent<Button>();
        Ui("RightArrow", canvas).AddComponent<Button>();

        string[] stats = { "Acceleration", "Speed", "Handling", "Health" };
        foreach (string stat in stats)
        {
            // Each bar starts 200 wide and 20 high, and is given the shared carManager and the
            // name of one stat.
            ShowStatWidth bar = Ui(stat + "Bar", canvas).AddComponent<ShowStatWidth>();
            bar.carManager = carManager;
            bar.rectTransform = bar.GetComponent<RectTransform>();
            bar.rectTransform.sizeDelta = new Vector2(200f, 20f);
            bar.statToShow = stat;
            bar.widthChangePerSecond = 400f;
        }

        GameObject upgradeObject = Ui("UpgradeMenu", canvas);
        upgradeObject.SetActive(false);
        UpgradeMenu upgradeMenu = upgradeObject.AddComponent<UpgradeMenu>();
        upgradeMenu.maxAnchorValue = 0.5f;
        upgradeMenu.lerpFactor = 0.2f;
        upgradeMenu.rectTransform = upgradeObject.GetComponent<RectTransform>();
        string[] upgrades = { "Engine", "Handling", "Health" };
        // upgradeButtons and costTextOnButtons share indices with upgrades: 0 for Engine, 1 for
        // Handling and 2 for Health.
        upgradeMenu.upgradeButtons = new Button[3];
        upgradeMenu.costTextOnButtons = new TextMeshProUGUI[3];
        for (int i = 0; i < 3; i++)
        {
            GameObject button = Ui(upgrades[i] + "Button", upgradeObject.transform);
            button.AddComponent<Image>();
            upgradeMenu.upgradeButtons[i] = button.AddComponent<Button>();
            upgradeMenu.costTextOnButtons[i] = Text(upgrades[i] + "Cost", button.transform, string.Empty);
        }

        string[] difficulties = { "easy", "medium", "hard" };
        foreach (string difficulty in difficulties)
        {
            GameObject button = Ui(difficulty + "Button", canvas);
            button.AddComponent<Button>();
            DifficultyProgress progress = button.AddComponent<DifficultyProgress>();
            // difficultyOfButton keeps the lowercase name exactly as written in difficulties.
            progress.difficultyOfButton = difficulty;
            progress.progressText = Text(difficulty + "Progress", button.transform, string.Empty);
        }

        GameObject levelList = Ui("LevelList", canvas);
        levelList.SetActive(false);
        LevelManager levelManager = levelList.AddComponent<LevelManager>();
        levelManager.numberOfLevels = 16;
        levelManager.starsNeededEasy = new int[16];
        levelManager.starsNeededMedium = new int[16];
        levelManager.starsNeededHard = new int[16];
        // Level i needs 2i, 3i or 4i stars depending on difficulty, so level 5 needs 10, 15 or 20
        // stars and level 0 needs none.
        for (int i = 0; i < 16; i++)
        {
            levelManager.starsNeededEasy[i] = 2 * i;
            levelManager.starsNeededMedium[i] = 3 * i;
            levelManager.starsNeededHard[i] = 4 * i;
        }
        levelManager.scrollViewContentParent = Ui("Content", levelList.transform).transform;
        levelManager.levelButtonPrefab = Assets.levelButton;

        GameObject loadingScreen = Ui("LoadingScreen", canvas);
        loadingScreen.tag = "LoadingScreen";
        // Scale zero hides the loading screen while it stays active, and Program's show command
        // leaves out its text for this reason.
        loadingScreen.transform.localScale = Vector3.zero;
        Ui("LoadingBar", loadingScreen.transform).AddComponent<Slider>();
        Text("LoadingText", loadingScreen.transform, string.Empty);

        GameObject giftMenu = Ui("GiftMenu", canvas);
        giftMenu.SetActive(false);
        // FreeGift sits on a plain node outside the canvas and is handed the inactive GiftMenu and
        // its text.
        FreeGift gift = Node("FreeGift", null, Vector3.zero).AddComponent<FreeGift>();
        gift.canAwardFreeGifts = true;
        gift.freeGiftMenu = giftMenu;
        gift.freeGiftText = Text("GiftText", giftMenu.transform, string.Empty);

        Ui("Shop", canvas).AddComponent<IAPHandler>();
        Ui("AdButton", canvas).AddComponent<UnityAdsScript>();
    }
}
