using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// One button in the level list. LevelManager fills its references and sets levelToLoadOnClick only
/// for unlocked levels.
/// </summary>
public class LevelButton : MonoBehaviour
{
    //References to children in the prefab, set in the instantiate method in level manager.
    public TextMeshProUGUI numberOfLevelText;
    public Image padlockImage;
    public TextMeshProUGUI starsNeededText;
    public Image starImage;

    //Set with the other references.
    public string levelToLoadOnClick;

    [Tooltip("The images that show if a star has been collected for the level or not.")]
    public Image[] collectedStarImages;
    
    [Tooltip("The star that is yellow.")]
    public Sprite yellowStar;
    [Tooltip("The star that is gray.")]
    public Sprite grayStar;

    //levelNumber is the index of the level. state determines if this button is clickable or not.
    public void SetStars(int levelNumber, bool state) {
        if (state) {
            //Level is unlocked.
            for (int i = 0; i < 3; ++i) {
                // The key is level index + saved difficulty + "star" + n, the same format
                // DifficultyProgress sums; 1 means collected.
                int star = PlayerPrefs.GetInt((levelNumber + PlayerPrefs.GetString("difficulty") + "star" + i), 0);
                if (star == 1) {
                    //Already collected
                    collectedStarImages[i].sprite = yellowStar;
                }
                else {
                    // Only uncollected stars are tinted dark; collected ones keep the prefab's
                    // colour.
                    collectedStarImages[i].color = new Color(0.25f, 0.25f, 0.25f) ;
                    collectedStarImages[i].sprite = grayStar;
                }
            }
        }
        else {
            //Level is locked.
            for (int i = 0; i < 3; ++i) {
                collectedStarImages[i].gameObject.SetActive(false);
            }
        }
    }

    public void LoadLevelFromThisButton() {
        // Locked buttons have no name set, so clicking them does nothing.
        if (levelToLoadOnClick != null && !levelToLoadOnClick.Equals(string.Empty)) {
            StartCoroutine(LoadLevelASynchronously(levelToLoadOnClick));
        }
    }

    private IEnumerator LoadLevelASynchronously(string nameOfLevel) {
        //Find the loading screen in the scene. It should allways exist if following the correct process.
        GameObject loadingScreen = GameObject.FindGameObjectWithTag("LoadingScreen");
        Slider slider = loadingScreen.GetComponentInChildren<Slider>();
        //Make the canvas active.
        loadingScreen.GetComponent<RectTransform>().localScale = Vector3.one;
        TextMeshProUGUI loadingText = loadingScreen.GetComponentInChildren<TextMeshProUGUI>();

        //Start loading the level so the scene manager keeps track of it.
        AsyncOperation operation = SceneManager.LoadSceneAsync(nameOfLevel);
        while (!operation.isDone) {
            //Operation progress goes from 0 to 0.9, and then it loads level specific stuff.
            float progress = Mathf.Clamp01(operation.progress / 0.9f);
            //Fills up the bar.
            slider.value = progress;
            //Updates the text.
            int percentageDone = Mathf.RoundToInt(progress * 100f);
            loadingText.text = "Loading " + percentageDone + "%";
            yield return null;
        }
    }
}
