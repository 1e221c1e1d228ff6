/*
 * Builds the level-select scroll list, with one button per level. It reads the saved star total
 * and difficulty from PlayerPrefs once, then compares that total against the unlock threshold for
 * the difficulty. An unlocked button shows its number, loads a scene on click and shows its
 * collected stars. A locked button shows a padlock and the stars still needed.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class LevelManager : MonoBehaviour
{
    //All the text and the image element in a levelbutton needs to be accessed
    [Tooltip("How many levels there are in the game. (The same level on two difficulties counts as 1 and not 2.)")]
    public int numberOfLevels;
    [Tooltip("How many stars you need for each level to be unlocked in easy mode.")]
    public int[] starsNeededEasy;
    [Tooltip("How many stars you need for each level to be unlocked in medium mode.")]
    public int[] starsNeededMedium;
    [Tooltip("How many stars you need for each level to be unlocked in hard mode.")]
    public int[] starsNeededHard;

    [Tooltip("The transform called \"content\" in the scroll view hierarchy.")]
    public Transform scrollViewContentParent;
    [Tooltip("The prefab for the level button.")]
    public GameObject levelButtonPrefab;
    
    /// <summary>
    /// The arrays starsNeededEasy, starsNeededMedium and starsNeededHard must each hold at least
    /// numberOfLevels entries. Otherwise indexing the chosen array throws for the first missing
    /// level.
    /// </summary>
    void Start()
    {
        // This is one total across all difficulties. The same number is checked against whichever
        // threshold table the difficulty picks.
        int starsTotal = PlayerPrefs.GetInt("numberOfStars", 0);
        // Any value other than "easy" or "medium" falls through to the hard branch below. That
        // includes the empty string that GetString returns when no difficulty was ever saved.
        string difficulty = PlayerPrefs.GetString("difficulty");
        for (int i = 0; i < numberOfLevels; ++i)
        {
            // Each button is parented under the scroll view content in creation order, so the list
            // runs from level 1 to level numberOfLevels.
            GameObject levelButtonInstance = Instantiate(levelButtonPrefab, scrollViewContentParent);
            LevelButton levelButtonInstanceComponentRef = levelButtonInstance.GetComponent<LevelButton>();
            // The three branches below differ only in which threshold array they read.
            if (difficulty.Equals("easy"))
            {
                //Easy level.
                if (starsTotal >= starsNeededEasy[i])
                {
                    //Level unlocked
                    levelButtonInstanceComponentRef.numberOfLevelText.text = (i + 1).ToString();
                    // When a level is unlocked, the padlock, the star icon and the needed-count
                    // text are cleared so only the level number shows.
                    levelButtonInstanceComponentRef.padlockImage.enabled = false;
                    levelButtonInstanceComponentRef.starsNeededText.text = string.Empty;
                    levelButtonInstanceComponentRef.starImage.enabled = false;
                    // Scene names are zero-based while the label is one-based. For example, i = 0
                    // shows "1" and loads "Level_0".
                    levelButtonInstanceComponentRef.levelToLoadOnClick = "Level_" + i; 
                    // Passing true makes the button colour its three star icons from the saved
                    // keys for this level and difficulty.
                    levelButtonInstanceComponentRef.SetStars(i, true);
                }
                else
                {
                    //Not unlocked. Padlock should show, with a text below it saying how many stars the player has out of the number needed.
                    levelButtonInstanceComponentRef.numberOfLevelText.text = string.Empty;
                    // When a level is locked, levelToLoadOnClick is not assigned, so it keeps the
                    // prefab's value. LoadLevelFromThisButton only loads when that value is
                    // non-empty.
                    levelButtonInstanceComponentRef.padlockImage.enabled = true;
                    // For example, with 5 stars saved and 8 needed, the text reads "5/8".
                    levelButtonInstanceComponentRef.starsNeededText.text = starsTotal + "/" + starsNeededEasy[i];
                    levelButtonInstanceComponentRef.starImage.enabled = true;
                    // Passing false hides all three star icons on the locked button.
                    levelButtonInstanceComponentRef.SetStars(i, false);
                }
            }
            else if (difficulty.Equals("medium"))
            {
                //Medium level.
                if (starsTotal >= starsNeededMedium[i])
                {
                    //Level unlocked
                    levelButtonInstanceComponentRef.numberOfLevelText.text = (i + 1).ToString();
                    levelButtonInstanceComponentRef.padlockImage.enabled = false;
                    levelButtonInstanceComponentRef.starsNeededText.text = string.Empty;
                    levelButtonInstanceComponentRef.starImage.enabled = false;
                    levelButtonInstanceComponentRef.levelToLoadOnClick = "Level_" + i;
                    levelButtonInstanceComponentRef.SetStars(i, true);
                }
                else
                {
                    //Not unlocked. Padlock should show, with a text below it saying how many stars the player has out of the number needed.
                    levelButtonInstanceComponentRef.numberOfLevelText.text = string.Empty;
                    levelButtonInstanceComponentRef.padlockImage.enabled = true;
                    levelButtonInstanceComponentRef.starsNeededText.text = starsTotal + "/" + starsNeededMedium[i];
                    levelButtonInstanceComponentRef.starImage.enabled = true;
                    levelButtonInstanceComponentRef.SetStars(i, false);
                }
            }
            else
            {
                //Hard level.
                if (starsTotal >= starsNeededHard[i])
                {
                    //Level unlocked
                    levelButtonInstanceComponentRef.numberOfLevelText.text = (i + 1).ToString();
                    levelButtonInstanceComponentRef.padlockImage.enabled = false;
                    levelButtonInstanceComponentRef.starsNeededText.text = string.Empty;
                    levelButtonInstanceComponentRef.starImage.enabled = false;
                    levelButtonInstanceComponentRef.levelToLoadOnClick = "Level_" + i;
                    levelButtonInstanceComponentRef.SetStars(i, true);
                }
                else
                {
                    //Not unlocked. Padlock should show, with a text below it saying how many stars the player has out of the number needed.
                    levelButtonInstanceComponentRef.numberOfLevelText.text = string.Empty;
                    levelButtonInstanceComponentRef.padlockImage.enabled = true;
                    levelButtonInstanceComponentRef.starsNeededText.text = starsTotal + "/" + starsNeededHard[i];
                    levelButtonInstanceComponentRef.starImage.enabled = true;
                    levelButtonInstanceComponentRef.SetStars(i, false);
                }
            }
        }
    }
}
