/*
 * Walks a new player through a fixed sequence of instruction pages. Each page shows its text,
 * waits 0.1 seconds, shows a prompt, then waits for any held press to be released and a fresh
 * touch or left click before moving on.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;

public class Tutorial : MonoBehaviour
{
    [Tooltip("This should be the text that actually explains what to do.")]
    public TextMeshProUGUI instructionText;

    [Tooltip("After displaying the instruction for a second, this text will be brought up.")]
    public TextMeshProUGUI tapAnywhereText;
    
    void Start ()
    {
        StartCoroutine(TutorialRunThrough());
    }

    private IEnumerator TutorialRunThrough()
    {
        string[] texts = new string[]
        {
            "Welcome to Voxel Racing. We see this is your first game. Here are some general instructions for the game.",
            "Your car will automatically accelerate at all times. To break/reverse, simple tap and hold anywhere on the screen.",
            "To steer, simply tilt your device.",
            "The yellow bar at the top is your health-bar. If you bump into other cars or the railing, it will go down. If it hits 0, your car will be forced to reset.",
            "That's all you need to know to play. Good luck!"
        };

        for(int i = 0; i < texts.Length; i++)
        {
            tapAnywhereText.text = string.Empty;
            instructionText.text = texts[i];
            // Keeps the prompt hidden briefly after each page appears.
            yield return new WaitForSeconds(0.1f);
            tapAnywhereText.text = "Tap anywhere to proceed";

            // A press still held from the page before must be let go first.
            while (Input.touchCount > 0 || Input.GetMouseButton(0))
            {
                yield return null;
            }
            while (Input.touchCount <= 0 && !Input.GetMouseButton(0))
            {
                yield return null;
            }
        }

        // Removes only this component; the GameObject and its text objects remain.
        Destroy(this);
    }
}
