/*
 * Drives the race camera in two phases. PanCameraBeforeGame is started by BeforeRace once the cars
 * exist. It glides over the track, may run the first-game tutorial, fades through black into
 * following the player, may show the having-trouble menu, counts down and then releases every car.
 * From then on FixedUpdate keeps the camera behind carRb, and GainExtraSpeed is the callback that
 * ends the having-trouble wait.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

/**
 * This script makes the camera follow the player,
 * and be smart about it so that it does not get stuck
 * behind the player's vehicle.
 * 
 * It also animates the camera moving accross the 
 * level before the game starts to show the player what
 * the track looks like.
 */

public class CameraFollow : MonoBehaviour
{
    public Rigidbody carRb;
    public Transform lookAtTarget;

    public float distanceBehindCar;
    public float distanceAboveCar;

    public float positionLerpFactor;

    [Tooltip("Each gameobject in the array represents one position that the camera should move towards before the game starts.")]
    public Transform[] beforeGamePositions;
    public float panSpeed;
    [Tooltip("The black screen used for fade transitions.")]
    public Image blackScreen;
    [Tooltip("The text object that shows the count down before the race stars.")]
    public TextMeshProUGUI countdownText;
    [Tooltip("The parent to all the UI elements that are seen on the screen during gameplay.")]
    public OnScreenUI onScreenUI;
    [Tooltip("The menu that lets the user watch a rewarded ad")]
    public GameObject havingTroubleMenu;
    [Tooltip("The parent object to all objects that are part of the tutorial")]
    public GameObject tutorialMenu;
    public TextMeshProUGUI instructionsText;
    public TextMeshProUGUI tapAnywhereText;
    public bool shouldFollowPlayer;
    
    /// <summary>
    /// Polled by the having-trouble wait in PanCameraBeforeGame; only GainExtraSpeed sets it.
    /// </summary>
    private bool startRace;

    private void FixedUpdate()
    {
        if (!shouldFollowPlayer || carRb == null)
        {
            return;
        }

        FollowPlayer();
    }

    /**
     * Moves the camera to position behind the car,
     * but above it if there is something behind the
     * car. Always looks at the same point on the 
     * car, no matter how the position and rotation is changed.
     */
    private void FollowPlayer()
    {
        Vector3 directionOfCar = carRb.transform.forward;
        directionOfCar.Normalize();
        Vector3 idealLocation = carRb.position - directionOfCar * distanceBehindCar
                                    + carRb.transform.up * distanceAboveCar;
        Vector3 ray = carRb.position + (carRb.transform.up * 0.1f);
        // Casts from just above the car toward the ideal spot on the Ground layer; if ground lies
        // between, the camera sits at the hit point, pushed out by the near clip distance.
        if (Physics.Raycast(ray, idealLocation - ray, out RaycastHit hit, Vector3.Distance(ray, idealLocation), (1 << LayerMask.NameToLayer("Ground"))))
        {
            // Fail save in case the camera moves behind something
            idealLocation = hit.point + hit.normal * Camera.main.nearClipPlane;
        }
        Vector3 newPosition = Vector3.Lerp(transform.position, idealLocation, positionLerpFactor);
        transform.position = newPosition;

        Vector3 upVector = carRb.transform.up;
        // Shrinking the sideways parts of the car's up vector keeps the camera roll mild: an up of
        // (0.5, 0.866, 0) becomes (0.05, 0.866, 0).
        upVector.x /= 10f;
        upVector.z /= 10f;
        transform.LookAt(lookAtTarget, upVector);
    }

    /**
     * Pans the camera accross the track before starting
     * the game to see show the player what the track looks like.
     */
    public IEnumerator PanCameraBeforeGame()
    {
        float threshHoldDistance = 1f;
        float heightOffGround = 1.5f;
        transform.position = beforeGamePositions[0].position;
        transform.rotation = beforeGamePositions[0].rotation;
        Vector3 newPos = Vector3.zero;
        float currentDist = float.MaxValue;
        for (int targetIndex = 1; targetIndex < beforeGamePositions.Length; targetIndex++)
        {
            currentDist = float.MaxValue;
            // Each leg moves only horizontally toward the target and ends once the camera is
            // within 1 unit of it in x and z, while the height follows the ground 1.5 units up.
            while (currentDist > threshHoldDistance)
            {
                Vector3 displaceMent = beforeGamePositions[targetIndex].position - transform.position;
                displaceMent.y = 0;
                Vector3 movement = displaceMent.normalized * panSpeed * Time.fixedDeltaTime;
                // t is the share of the remaining distance covered this step, so the rotation
                // approaches the target's rotation at the same pace as the position.
                float t = movement.magnitude / displaceMent.magnitude;

                newPos = this.transform.position + movement;
                newPos.y = GetHeightOfGround() + heightOffGround;
                
                this.transform.position = newPos;
                this.transform.rotation = Quaternion.Lerp(this.transform.rotation, beforeGamePositions[targetIndex].rotation, t);
                float xDif = newPos.x - beforeGamePositions[targetIndex].position.x;
                float zDif = newPos.z - beforeGamePositions[targetIndex].position.z;
                currentDist = Mathf.Sqrt(xDif * xDif + zDif * zDif);

                // Checked on every step, but the key is set to 1 afterwards, so it blocks only
                // once; the inner loop waits until the Tutorial component has been destroyed.
                if (PlayerPrefs.GetInt("isFirstGame", 0) == 0)
                {
                    Tutorial tutorial = gameObject.AddComponent<Tutorial>();
                    tutorial.instructionText = instructionsText;
                    tutorial.tapAnywhereText = tapAnywhereText;
                    tutorialMenu.SetActive(true);
                    while (tutorial != null)
                    {
                        yield return null;
                    }
                    tutorialMenu.SetActive(false);
                    PlayerPrefs.SetInt("isFirstGame", 1);
                }
                
                yield return new WaitForFixedUpdate();
            }
        }
        
        float transparency = 0;
        float transitionTime = 0.5f;
        while (transparency < 1)
        {
            // Opacity rises by fixedDeltaTime / 0.5 per physics step: at a 0.02 s step that is
            // 0.04 per step, reaching full black after 25 steps.
            transparency += (1f / transitionTime) * Time.fixedDeltaTime;
            blackScreen.color = new Color(0, 0, 0, transparency);
            yield return new WaitForFixedUpdate();
        }

        onScreenUI.gameObject.SetActive(true);
        shouldFollowPlayer = true;
        float oldLerpFactor = positionLerpFactor;
        // While the screen is black, a lerp factor of 1 snaps the camera behind the car on the
        // next FixedUpdate, hiding the jump; the old factor returns after the fade-in.
        positionLerpFactor = 1f;
        yield return new WaitForFixedUpdate();
        transparency = 1;
        while (transparency > 0)
        {
            transparency -= (1f / transitionTime) * Time.fixedDeltaTime;
            blackScreen.color = new Color(0, 0, 0, transparency);
            yield return new WaitForFixedUpdate();
        }
        positionLerpFactor = oldLerpFactor;

        // After four or more games without a win the counter is reset to 1, and the menu blocks
        // until GainExtraSpeed is called.
        if (PlayerPrefs.GetInt("gamesWithoutWin", 0) >= 4)
        {
            PlayerPrefs.SetInt("gamesWithoutWin", 1);
            havingTroubleMenu.SetActive(true);
            while (!startRace)
            {
                yield return null;
            }
            havingTroubleMenu.SetActive(false);
        }
        
        yield return new WaitForSeconds(0.25f);
        countdownText.text = "3";
        yield return new WaitForSeconds(1f);
        countdownText.text = "2";
        yield return new WaitForSeconds(1f);
        countdownText.text = "1";
        yield return new WaitForSeconds(1f);
        countdownText.text = "GO";
        yield return new WaitForSeconds(0.5f);
        countdownText.text = string.Empty;

        // Clearing the constraints releases the FreezeAll set at spawn; opponents get their AI
        // input, the player car its player input, and then the race timer starts.
        GameObject[] carObjects = GameObject.FindGameObjectsWithTag("Car");
        foreach (GameObject carObject in carObjects)
        {
            Rigidbody rbCar = carObject.GetComponent<Rigidbody>();
            rbCar.constraints = RigidbodyConstraints.None;
            CarController cc = carObject.GetComponent<CarController>();
            cc.carInput = carObject.GetComponent<CarAiInput>();
        }
        GameObject playerObj = GameObject.FindGameObjectWithTag("Player");
        Rigidbody rbPlayer = playerObj.GetComponent<Rigidbody>();
        rbPlayer.constraints = RigidbodyConstraints.None;
        CarController carControllerPlayer = playerObj.GetComponent<CarController>();
        carControllerPlayer.carInput = playerObj.GetComponent<CarPlayerInput>();
        onScreenUI.shouldTick = true;
    }

    /**
     * Sets the bool startrace to true to end
     * the dialog. If parameter yesOrNo is true
     * then it also gives the player a speed boost.
     */
    public void GainExtraSpeed(bool yesOrNo)
    {
        // Set first, so the menu wait ends even when the player car cannot be found.
        startRace = true;
        if (yesOrNo)
        {
            GameObject playerCarObj = GameObject.FindGameObjectWithTag("Player");
            if (playerCarObj == null)
            {
                Debug.LogError("Player == null");
                return;
            }
            CarController cc = playerCarObj.GetComponent<CarController>();
            // Each force grows by 15%: a driveForce of 1000 becomes 1150.
            cc.driveForce *= 1.15f;
            cc.brakeForce *= 1.15f;
            cc.reverseForce *= 1.15f;
        }
    }

    /**
     * Returns the height of the ground at the
     * location where the camera is referenced.
     */
    private float GetHeightOfGround()
    {
        // Casts down from 50 units above the camera for 100 units, so ground up to 50 units below
        // it is found; with no Ground-layer hit, 0 is used.
        if (Physics.Raycast(transform.position + Vector3.up * 50f, Vector3.down, out RaycastHit hit, 100f, (1 << LayerMask.NameToLayer("Ground"))))
        {
            return hit.point.y;
        }

        return 0f;
    }
}
