using UnityEngine;
using TMPro;

public class DifficultyProgress : MonoBehaviour {
    
    [Tooltip("The difficulty that is selected if this button is pressed.")]
    public string difficultyOfButton;
    [Tooltip("The text that shows how many percent of the difficulty you have finished.")]
    public TextMeshProUGUI progressText;
    [Tooltip("How many different levels there are in the game.")]
    public int numberOfLevels = 16;

    /// <summary>
    /// Each star key holds 0 or 1 and uses the same level + difficulty + "star" + n format as
    /// LevelButton. Integer division rounds down: 47 of 48 stars shows 97%.
    /// </summary>
    void Start() {
        int totalStarsInDifficulty = 0;
        int maxStarsInDifficulty = numberOfLevels * 3;
        for (int i = 0; i < numberOfLevels; ++i) {
            //For each star, check if it's secured or not, then add it to the sum.
            for (int j = 0; j < 3; ++j) {
                totalStarsInDifficulty += PlayerPrefs.GetInt(i + difficultyOfButton + "star" + j, 0);
            }
        }
        progressText.text = (totalStarsInDifficulty * 100 / maxStarsInDifficulty) + "%";
    }

    /// <summary>
    /// Called by this button. Saves difficultyOfButton as the difficulty that the level list and
    /// the races read.
    /// </summary>
    public void SelectDifficulty() {
        PlayerPrefs.SetString("difficulty", difficultyOfButton);
    }
}
