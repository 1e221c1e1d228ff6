using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Shows the gift menu and pays cash when FreeGiftReady finds the stored date behind the local
/// date, and only if canAwardFreeGifts is set.
/// </summary>
public class FreeGift : MonoBehaviour
{
    //Stores when the player last got a free gift.
    public int yearOfLastFreeGift;
    public int monthOfLastFreeGift;
    public int dayOfLastFreeGift;

    public bool canAwardFreeGifts;

    //References to the menu and the text that tells the player that they got a gift.
    public GameObject freeGiftMenu;
    public TextMeshProUGUI freeGiftText;

    void Start() {
        //Get when the last gift was given to the player, or -1 if none was given yet.
        yearOfLastFreeGift = PlayerPrefs.GetInt("yearOfLastFreeGift", -1);
        monthOfLastFreeGift = PlayerPrefs.GetInt("monthOfLastFreeGift", -1);
        dayOfLastFreeGift = PlayerPrefs.GetInt("dayOfLastFreeGift", -1);

        //If this is the first time the player plays the game, set the last free gift to now without awarding any free money.
        if (yearOfLastFreeGift == -1 || monthOfLastFreeGift == -1 || dayOfLastFreeGift == -1) {
            // A first run only stores today's date, so no gift is paid on the first day.
            SetLastFreeGiftTimeToNow();
        }

        //Award the player with a free gift
        if (canAwardFreeGifts && FreeGiftReady()) {
            freeGiftMenu.SetActive(true);
            StartCoroutine(DailyReward());
        }
    }

    private IEnumerator DailyReward() {
        // The date is saved before any payment, so leaving during the animation can't give the
        // gift again.
        SetLastFreeGiftTimeToNow();

        //Get the total amount of money to earn:
        int numberOfFrames = 200;
        // With ints, Random.Range excludes the max, so each step adds 1 to 24 and the total is 200
        // to 4800.
        int amountReceivedEachFrame = UnityEngine.Random.Range(1, 25);
        int totalAmount = amountReceivedEachFrame * numberOfFrames;

        //Use that as a value in the text and also make it colorful:
        freeGiftText.text = ("Welcome back. daily reward: " + totalAmount + " cash");
        yield return new WaitForSeconds(1f);
        Color[] colorsForText = new Color[2];
        colorsForText[0] = Color.white;
        colorsForText[1] = Color.yellow;
        for (int i = 0; i < numberOfFrames; ++i) {
            // Cash is added in 200 steps, three fixed updates apart, so the saved amount climbs
            // step by step. The colour swaps every 35 steps.
            PlayerPrefs.SetInt("amountOfCash", PlayerPrefs.GetInt("amountOfCash") + amountReceivedEachFrame);
            freeGiftText.color = colorsForText[(i / 35) % 2];
            yield return new WaitForFixedUpdate();
            yield return new WaitForFixedUpdate();
            yield return new WaitForFixedUpdate();
        }

        //Make it glow while waiting for the player to exit the screen by touching.
        for (int i = numberOfFrames; true; ++i) {
            freeGiftText.color = colorsForText[(i / 100) % 2];
            if (Input.touchCount > 0 || Input.GetMouseButton(0)) {
                break;
            }
            yield return new WaitForFixedUpdate();
        }
        
        //Deactivate the gift reward menu.
        yield return new WaitForFixedUpdate();
        yield return new WaitForFixedUpdate();
        freeGiftMenu.SetActive(false);
    }

    public bool FreeGiftReady() {
        if (System.DateTime.Now.Year > yearOfLastFreeGift || System.DateTime.Now.Month > monthOfLastFreeGift || System.DateTime.Now.Day > dayOfLastFreeGift) {
            return true;
        }
        return false;
    }

    public void SetLastFreeGiftTimeToNow() {
        yearOfLastFreeGift = System.DateTime.Now.Year;
        monthOfLastFreeGift = System.DateTime.Now.Month;
        dayOfLastFreeGift = System.DateTime.Now.Day;
        PlayerPrefs.SetInt("yearOfLastFreeGift", yearOfLastFreeGift);
        PlayerPrefs.SetInt("monthOfLastFreeGift", monthOfLastFreeGift);
        PlayerPrefs.SetInt("dayOfLastFreeGift", dayOfLastFreeGift);
    }
}
