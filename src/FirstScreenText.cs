using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;

public class FirstScreenText : MonoBehaviour
{
    //The time in seconds to wait before the text is typed
    public float timeToWaitBeforeTyping;

    //The text that will be displayed on the screen.
    public string textToDisplay;

    //The amount of time in seconds between the appearance of each letter.
    public float timeBetweenLetters;

    //The TextMeshProUGui that has the text
    public TextMeshProUGUI tapAnywhereText;

    void Start()
    {
        //Start the coroutine to write the text.
        StartCoroutine(WriteText());
    }

    private IEnumerator WriteText()
    {
        //Clear the text
        tapAnywhereText.text = string.Empty;

        yield return new WaitForSeconds(timeToWaitBeforeTyping);
        //Set the text each character at a time.

        for (int i = 1; i <= textToDisplay.Length; ++i)
        {
            // Starting at 1 shows one letter on the first step and the whole text on the last. An
            // empty textToDisplay leaves the text blank.
            tapAnywhereText.text = textToDisplay.Substring(0, i);
            yield return new WaitForSeconds(timeBetweenLetters);
        }
    }
}
