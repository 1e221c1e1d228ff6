/*
 * Sets up Unity Ads and offers two rewarded-video flows. The first adds 3000 cash when the video
 * finishes. The second tells the camera script whether to grant extra speed: true only when the
 * video finishes, and false when the ad is not ready, skipped or failed.
 */
using UnityEngine;
using UnityEngine.Advertisements;

public class UnityAdsScript : MonoBehaviour
{
    private bool testMode = false;
    [Tooltip("The CameraFollowScript on the camera.")]
    public CameraFollow cameraFollowScript;

    private string gameId = "YOUR_GAME_ID";

    void Start()
    {
        if (Advertisement.isSupported)
        {
            // Initialization only runs on platforms the Advertisement API reports as supported.
            Advertisement.Initialize(gameId, testMode);
        }
    }

    public void ShowRewardedAd()
    {
        // When no ad is ready, the method just logs and returns. No callback runs and no cash is
        // given.
        if (!Advertisement.IsReady())
        {
            Debug.Log("Ad not ready");
            return;
        }

        // The ad system calls the callback after the video closes and passes in how it ended.
        var options = new ShowOptions { resultCallback = HandleShowResult };
        Advertisement.Show("rewardedVideo", options);
    }

    private void HandleShowResult(ShowResult result)
    {
        switch (result)
        {
            case ShowResult.Finished:
                Debug.Log("You Watched the ad succesfully.");
                // This is a read-then-write on the saved balance. A missing key reads as 0, so the
                // first reward sets the balance to 3000.
                int amount = PlayerPrefs.GetInt("amountOfCash");
                PlayerPrefs.SetInt("amountOfCash", amount + 3000);
                break;
            case ShowResult.Skipped:
                Debug.LogWarning("The player skipped the video - DO NOT REWARD!");
                break;
            case ShowResult.Failed:
                Debug.LogWarning("Video failed to show");
                break;
        }
    }

    public void ShowRewardedAd2()
    {
        if (!Advertisement.IsReady())
        {
            Debug.Log("Ad not ready");
            // The camera script always gets an answer, even when no ad is ready.
            cameraFollowScript.GainExtraSpeed(false);
            return;
        }

        var options = new ShowOptions { resultCallback = HandleShowResult2 };
        Advertisement.Show("rewardedVideo", options);
    }

    private void HandleShowResult2(ShowResult result)
    {
        switch (result)
        {
            case ShowResult.Finished:
                Debug.Log("You Watched the ad succesfully.");
                cameraFollowScript.GainExtraSpeed(true);
                // This uses return instead of break so that the false call at the end is skipped.
                return;
            case ShowResult.Skipped:
                Debug.LogWarning("The player skipped the video - DO NOT REWARD!");
                break;
            case ShowResult.Failed:
                Debug.LogWarning("Video failed to show");
                break;
        }
        // Reached when the video was skipped or failed, and for any other result the switch does
        // not handle.
        cameraFollowScript.GainExtraSpeed(false);
    }
}
