/*
 * Sets up the race scene on load. It snaps each start marker onto the ground, then spawns the
 * opponents for the difficulty stored in PlayerPrefs and then the player's chosen car with its
 * upgrade stats. Every car is created frozen. The player car's Rigidbody and camera target go to
 * CameraFollow before its pre-race pan coroutine starts, and that coroutine later unfreezes the
 * cars.
 */
using UnityEngine;

public class BeforeRace : MonoBehaviour
{
    [Tooltip("The CameraFollowScript on the camera.")]
    public CameraFollow cameraFollow;
    [Tooltip("The objects that marks where the cars start the race.")]
    public Transform[] startingObjects;
    [Tooltip("The carStats scriptable objects")]
    public CarStats[] carStats;
    [Tooltip("The gameObjects to add for the opponent cars on easy mode.")]
    public GameObject[] opponentsEasy;
    [Tooltip("The gameObjects to add for the opponent cars on medium mode.")]
    public GameObject[] opponentsMedium;
    [Tooltip("The gameObjects to add for the opponent cars on hard mode.")]
    public GameObject[] opponentsHard;
    [Tooltip("The car prefabs that can be added to the scene.")]
    public GameObject[] carObjects;

    void Start()
    {
        PositionStartingPointsOnGround();
        // Any value other than "easy" or "medium", including an unset key (read as an empty
        // string), falls through to the hard opponents.
        string difficulty = PlayerPrefs.GetString("difficulty");
        if (difficulty.Equals("easy"))
        {
            MakeOpponentCars(opponentsEasy);
        }
        else if (difficulty.Equals("medium"))
        {
            MakeOpponentCars(opponentsMedium);
        }
        else
        {
            MakeOpponentCars(opponentsHard);
        }
        // The player car is built before the pan starts because the pan coroutine needs
        // cameraFollow.carRb and lookAtTarget, which MakePlayerCar sets.
        MakePlayerCar();
        StartCoroutine(cameraFollow.PanCameraBeforeGame());
    }

    private void PositionStartingPointsOnGround()
    {
        foreach (Transform startingPosition in startingObjects)
        {
            // Casts down from 100 units above the marker, on the Ground layer only; a marker with
            // no ground below keeps its placed position and rotation.
            if (Physics.Raycast(startingPosition.position + Vector3.up * 100f, Vector3.down, out RaycastHit hit, float.MaxValue, (1 << LayerMask.NameToLayer("Ground"))))
            {
                startingPosition.position = hit.point;
                // Rotating by the angle between the marker's up and the surface normal, about the
                // axis perpendicular to both, lines its up with the slope: a 10° slope gives a 10°
                // tilt.
                float angle = Vector3.Angle(hit.normal, startingPosition.up);
                startingPosition.Rotate(Vector3.Cross(startingPosition.up, hit.normal), angle, Space.World);
            }
        }
    }

    private void MakeOpponentCars(GameObject[] arrayOfCarsToMake)
    {
        for (int i = 0; i < arrayOfCarsToMake.Length; i++)
        {
            // Opponent i takes starting marker i, so startingObjects needs at least one more entry
            // than this array, since the last marker goes to the player.
            GameObject newCar = Instantiate(arrayOfCarsToMake[i], startingObjects[i].position, startingObjects[i].rotation);
            Rigidbody rb = newCar.GetComponent<Rigidbody>();
            // Stays frozen until the countdown in CameraFollow.PanCameraBeforeGame clears the
            // constraints.
            rb.constraints = RigidbodyConstraints.FreezeAll;
            if (PlayerPrefs.GetString("difficulty").Equals("easy"))
            {
                newCar.GetComponent<CarAiInput>().maxVerticalInput = 0.55f;
            }
            else if (PlayerPrefs.GetString("difficulty").Equals("medium"))
            {
                newCar.GetComponent<CarAiInput>().maxVerticalInput = 0.8f;
            }
            else
            {
                newCar.GetComponent<CarAiInput>().maxVerticalInput = 1f;
            }
        }
    }

    private void MakePlayerCar()
    {
        int currentCarIndex = PlayerPrefs.GetInt("currentlySelectedCar");
        int numberOfOpponents = startingObjects.Length - 1;
        // The stored car index selects both the prefab here and the CarStats entry below, so
        // carObjects and carStats must be in the same order.
        GameObject newCar = Instantiate(carObjects[currentCarIndex], startingObjects[numberOfOpponents].position, startingObjects[numberOfOpponents].rotation);
        Rigidbody rb = newCar.GetComponent<Rigidbody>();
        rb.constraints = RigidbodyConstraints.FreezeAll;
        cameraFollow.carRb = rb;
        Transform[] children = newCar.GetComponentsInChildren<Transform>();
        foreach (Transform child in children)
        {
            if (child.tag.Equals("CameraTarget"))
            {
                cameraFollow.lookAtTarget = child;
            }
        }
        CarController cc = newCar.GetComponent<CarController>();
        CarStats carStat = carStats[currentCarIndex];
        // The engine upgrade count indexes the drive, brake and reverse arrays alike, so each
        // needs an entry for every reachable count.
        cc.driveForce = carStat.driveForces[carStat.numberOfBoughtEngineUpgrades];
        cc.brakeForce = carStat.brakeForces[carStat.numberOfBoughtEngineUpgrades];
        cc.reverseForce = carStat.reverseForces[carStat.numberOfBoughtEngineUpgrades];
        cc.health = carStat.healths[carStat.numberOfBoughtHealthUpgrades];
        cc.turnTorque = carStat.turnTorques[carStat.numberOfBoughtHandlingUpgrades];
    }
}
