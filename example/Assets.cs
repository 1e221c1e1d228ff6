/*
 * Builds, in one pass, the shared objects that every scene reads: two star sprites, a few
 * one-object prefabs, a level-list button, 17 player cars with matching stats and three sets of
 * five opponents. Build fills the public static fields, and the scene builders hand those fields
 * to their components, so Build must run before any scene is built. MakeCar assembles one drivable
 * car from a rigidbody, colliders, child nodes and the input, controller and effect components
 * wired together. Player cars and opponents both come from MakeCar and differ only in tag, chosen
 * input and a grade that scales the drive force. MakeCarStats derives each car's price and its
 * four-step stat ladders from the car's index.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The game's assets, made once a launch and kept across scene loads: the cars and their stats,
/// the prefabs and the sprites. All values are placeholders.
/// </summary>
public static class Assets
{
    /// <summary>
    /// Sizes both carStats and playerCars, so index i names the same car in both arrays.
    /// </summary>
    public const int NumberOfCars = 17;

    public static CarStats[] carStats;
    public static GameObject[] playerCars;
    public static GameObject[] opponentsEasy;
    public static GameObject[] opponentsMedium;
    public static GameObject[] opponentsHard;
    public static GameObject levelButton;
    public static GameObject sparks;
    public static GameObject broadcaster;
    public static GameObject waypoint;
    public static GameObject cube;
    public static Sprite yellowStar;
    public static Sprite grayStar;

    public static void Build()
    {
        // The stars come first because MakeLevelButton copies these two references into the
        // button. Sparks and waypoint must also exist before MakeCar runs, since every car stores
        // them.
        yellowStar = new Sprite { name = "YellowStar" };
        grayStar = new Sprite { name = "GrayStar" };
        sparks = Host.MakeAsset(new GameObject("Sparks"));
        broadcaster = Host.MakeAsset(new GameObject("AnalyticsBroadcaster"));
        waypoint = Host.MakeAsset(new GameObject("Waypoint"));
        waypoint.AddComponent<WayPointObject>();
        cube = Host.MakeAsset(new GameObject("Cube"));
        cube.AddComponent<MeshRenderer>();
        levelButton = Host.MakeAsset(MakeLevelButton());

        carStats = new CarStats[NumberOfCars];
        playerCars = new GameObject[NumberOfCars];
        for (int i = 0; i < NumberOfCars; i++)
        {
            carStats[i] = MakeCarStats(i);
            // The car's grade uses the same formula as in MakeCarStats, so car 16 gets grade 1.32
            // and a driveForce of 3960.
            playerCars[i] = Host.MakeAsset(MakeCar("Car" + i, true, 1f + 0.02f * i));
        }
        // Each difficulty gets its own five cars, named for example EasyOpponent0 to
        // EasyOpponent4.
        opponentsEasy = MakeOpponents("Easy");
        opponentsMedium = MakeOpponents("Medium");
        opponentsHard = MakeOpponents("Hard");
    }

    private static GameObject[] MakeOpponents(string difficulty)
    {
        GameObject[] cars = new GameObject[5];
        for (int i = 0; i < cars.Length; i++)
            cars[i] = Host.MakeAsset(MakeCar(difficulty + "Opponent" + i, false, 1f + 0.03f * i));
        return cars;
    }

    /// <summary>Car 16 is the default: free, and the others' prices are out of index order.</summary>
    private static CarStats MakeCarStats(int i)
    {
        CarStats stats = ScriptableObject.CreateInstance<CarStats>();
        // grade rises by 0.02 per index, from 1 for car 0 to 1.32 for car 16. It multiplies the
        // strength stats and divides the two where lower is better.
        float grade = 1f + 0.02f * i;
        stats.nameOfCar = "Car" + i;
        // The index is multiplied by 7 modulo 17, so car 3 costs (21 % 17 + 1) * 1000 = 5000 and
        // car 0 costs 1000. Since 7 and 17 share no factor, cars 0 to 15 all get different prices
        // from 1000 to 17000. The one price skipped is 11000, which index 16 would have produced.
        stats.costOfCar = i == 16 ? 0 : ((i * 7) % 17 + 1) * 1000;
        stats.numberOfUpgradesAvailable = 3;
        stats.costOfUpgraades = new List<int> { 500, 1000, 2000 };
        // Each stat is a four-step ladder, so car 5 (grade 1.1) gets healths 110, 130, 150 and
        // 170.
        stats.healths = Grades(100f * grade, 20f);
        stats.driveForces = Grades(3000f * grade, 300f);
        stats.brakeForces = Grades(6000f * grade, 300f);
        stats.reverseForces = Grades(2000f * grade, 200f);
        stats.turnTorques = Grades(40000f * grade, 4000f);
        // Turn diameter and acceleration time fall at each step, so their step is negative: car
        // 0's turn diameters are 30, 28, 26 and 24.
        stats.turnDiameters = Grades(30f / grade, -2f);
        stats.maxSpeeds = Grades(108f * grade, 10f);
        stats.accelerationTimes = Grades(6f / grade, -0.5f);
        return stats;
    }

    private static List<float> Grades(float first, float step)
    {
        // Always returns four values: first plus zero, one, two and three steps.
        return new List<float> { first, first + step, first + 2f * step, first + 3f * step };
    }

    /// <summary>
    /// One car, its root on the ground under it: a body box, four springs with wheel spheres (front right, front left, back right,
    /// back left), wheels, a centre of mass, a camera target and the AI's helpers. The AI input
    /// comes before the controller, so its steering is set before the controller reads it.
    /// </summary>
    public static GameObject MakeCar(string name, bool player, float grade)
    {
        int carLayer = LayerMask.NameToLayer("Car");
        GameObject car = new GameObject(name);
        // The tag tells the player's car from opponents. The root and every spring collider share
        // the Car layer.
        car.tag = player ? "Player" : "Car";
        car.layer = carLayer;
        Rigidbody rb = car.AddComponent<Rigidbody>();
        rb.mass = 1000f;
        BoxCollider body = car.AddComponent<BoxCollider>();
        // The springs rest at this height, slightly compressed under the car's weight.
        float lift = 0.875f;
        // With lift at 0.875, the body box spans heights 0.775 to 1.375, above the centres of the
        // spring spheres.
        body.center = new Vector3(0f, lift + 0.2f, 0f);
        body.size = new Vector3(1.8f, 0.6f, 4f);
        // Every car carries both input components. Only the one assigned to cc.carInput below is
        // handed to the controller.
        CarAiInput ai = car.AddComponent<CarAiInput>();
        CarController cc = car.AddComponent<CarController>();
        CarPlayerInput playerInput = car.AddComponent<CarPlayerInput>();
        PositionTracker tracker = car.AddComponent<PositionTracker>();
        SparksOnCollissions sparksScript = car.AddComponent<SparksOnCollissions>();

        // The centre of mass sits 0.3 below spring height, at 0.575, which is under the body box.
        GameObject centerOfMass = Scenes.Node("CenterOfMass", car.transform, new Vector3(0f, lift - 0.3f, 0f));
        GameObject[] springs = new GameObject[4];
        GameObject[] wheels = new GameObject[4];
        for (int i = 0; i < 4; i++)
        {
            // Even indices sit at x 0.8 and odd ones at -0.8. The first two sit at z 1.4 and the
            // last two at -1.4, so index 2 lands at (0.8, 0.875, -1.4).
            Vector3 at = new Vector3(i % 2 == 0 ? 0.8f : -0.8f, lift, i < 2 ? 1.4f : -1.4f);
            springs[i] = Scenes.Node("Spring" + i, car.transform, at);
            springs[i].layer = carLayer;
            springs[i].AddComponent<SphereCollider>().radius = 0.35f;
            // Each wheel node starts at its spring's position, and the springs and wheels arrays
            // share indices.
            wheels[i] = Scenes.Node("Wheel" + i, car.transform, at);
        }
        Scenes.Node("CameraTarget", car.transform, new Vector3(0f, lift + 1f, 2f)).tag = "CameraTarget";
        Transform[] origins = new Transform[4];
        for (int i = 0; i < 4; i++)
            origins[i] = Scenes.Node("RaycastOrigin" + i, car.transform, new Vector3(0f, lift + 0.3f, i < 2 ? 1.5f : -1.5f)).transform;

        cc.rb = rb;
        cc.centerOfMassObj = centerOfMass;
        // The cast is needed because the two branches have different types, so both must be
        // CarInput.
        cc.carInput = player ? (CarInput)playerInput : ai;
        cc.inputInterpolation = 0.2f;
        cc.isPlayerControlled = player;
        cc.springObjects = springs;
        cc.springLength = 1f;
        cc.springConstant = 20000f;
        cc.minimumAngleForSkidMarks = 10f;
        cc.minimumSpeedForSkidMarks = 5f;
        cc.wheelMeshes = wheels;
        cc.wheelRadius = 0.35f;
        cc.wheelMoveability = 0.5f;
        cc.maxWheelAngle = 30f;
        // Only the drive force scales with grade here. Brake, reverse and turn values are the same
        // for every car.
        cc.driveForce = 3000f * grade;
        cc.brakeForce = 6000f;
        cc.reverseForce = 2000f;
        cc.distanceUnderCOMForForce = 0.3f;
        cc.distanceUnderCOMForFriction = 0.3f;
        cc.turnTorque = 40000f;
        // Below this speed the turn torque grows with speed, so a steady tilt holds one radius.
        cc.minimumSpeedForNormalTurn = 50f;
        cc.dragCoefficient = 0.5f;
        cc.forwardFriction = 100f;
        cc.sidewaysFriction = 2000f;
        cc.airStabilisingTorque = 500f;
        cc.angularLerpTo0 = new Vector3(0.05f, 0.2f, 0.05f);
        cc.health = 100f;
        cc.damageMultiplier = 1f;
        cc.useEffects = true;
        cc.minimumDistanceBetweenWaypoints = 5f;
        // This reads the waypoint prefab, so Build must make it before any car.
        cc.wayPointObj = waypoint;

        ai.wayPointTargets = new List<Transform>();
        ai.rb = rb;
        ai.carController = cc;
        ai.helperTransform = Scenes.Node("Helper", car.transform, Vector3.zero).transform;
        ai.helperTransform2 = Scenes.Node("Helper2", car.transform, Vector3.zero).transform;
        ai.stepSize = 15f;
        ai.helperTransformPositioning = 0.3f;
        ai.degreesForFullHorizontalInput = 45f;
        ai.angularSpeedToInputMultiplier = 0.3f;
        ai.raycastOrigins = origins;
        ai.maxLengthOfRaycasts = 20f;
        ai.timeUntilCollissionThreshhold = 1f;
        // These three arrays hold one entry per raycast origin, so their length must stay equal to
        // that of origins.
        ai.lengthsOfRaycasts = new float[4];
        ai.changeInLengthsOfRaycasts = new float[4];
        ai.timeUntilCollission = new float[4];
        ai.maxVerticalInput = 1f;
        // The player's own AI input waits, disabled, until the car finishes.
        ai.enabled = !player;

        playerInput.accelerometerThreshhold = 0.5f;
        tracker.carRb = rb;
        sparksScript.sparksEffectObj = sparks;
        sparksScript.rb = rb;
        sparksScript.threshholdVelocity = 5f;
        sparksScript.maxNumberOfSparksObjects = 10;
        return car;
    }

    /// <summary>One button of the level list: number, padlock, stars needed and three star images.</summary>
    private static GameObject MakeLevelButton()
    {
        // The button root has no parent. The menu scene hands it to LevelManager as
        // levelButtonPrefab.
        GameObject button = Scenes.Ui("LevelButton", null);
        LevelButton script = button.AddComponent<LevelButton>();
        button.AddComponent<Button>();
        script.numberOfLevelText = Scenes.Text("LevelNumber", button.transform, string.Empty);
        script.padlockImage = Scenes.Ui("Padlock", button.transform).AddComponent<Image>();
        script.starsNeededText = Scenes.Text("StarsNeeded", button.transform, string.Empty);
        script.starImage = Scenes.Ui("StarIcon", button.transform).AddComponent<Image>();
        // collectedStarImages holds exactly three entries, each its own child image.
        script.collectedStarImages = new Image[3];
        for (int i = 0; i < 3; i++)
            script.collectedStarImages[i] = Scenes.Ui("CollectedStar" + i, button.transform).AddComponent<Image>();
        script.yellowStar = yellowStar;
        script.grayStar = grayStar;
        return button;
    }
}
