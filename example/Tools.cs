using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// The author's tool scenes. Their files go to TrainingData/, NeuralNets/ and Scan.txt in the
/// working folder.
/// </summary>
public static partial class Scenes
{
    /// <summary>
    /// The track with walls, one car on the player's input that lays waypoints, records target
    /// speeds (left click to right click) and writes training data.
    /// </summary>
    private static void BuildRecording()
    {
        Directory.CreateDirectory("TrainingData");
        WaypointSpeeds speeds = BuildTrack(true);
        GameObject blackScreen = Ui("BlackScreen", null);
        blackScreen.tag = "BlackScreen";
        blackScreen.AddComponent<UnityEngine.UI.Image>().color = new Color(0f, 0f, 0f, 0f);

        GameObject car = Assets.MakeCar("RecordingCar", true, 1f);
        car.transform.position = OnTrack(TrackRadius, -0.2f, 0f);
        car.transform.rotation = Heading(-0.2f);
        CarController cc = car.GetComponent<CarController>();
        cc.placeWaypoints = true;
        cc.minimumDistanceBetweenWaypoints = 10f;
        speeds.saveData = true;
        speeds.rb = cc.rb;

        SaveTrainingData recorder = car.AddComponent<SaveTrainingData>();
        recorder.rb = cc.rb;
        recorder.raycastTransforms = new Transform[12];
        recorder.lengthOfRaycasts = new float[12];
        for (int i = 0; i < 12; i++)
        {
            GameObject sensor = Node("Sensor" + i, car.transform, new Vector3(0f, 1.2f, 1.5f));
            sensor.transform.localRotation = Quaternion.Euler(0f, -82.5f + 15f * i, 0f);
            recorder.raycastTransforms[i] = sensor.transform;
            recorder.lengthOfRaycasts[i] = 30f;
        }
    }

    /// <summary>Trains a network on the recorded files, writing NeuralNets/N.txt as passes end.</summary>
    private static void BuildTraining()
    {
        Directory.CreateDirectory("NeuralNets");
        GameObject trainer = Node("Trainer", null, Vector3.zero);
        TrainAI train = trainer.AddComponent<TrainAI>();
        train.neuralNet = trainer.AddComponent<NeuralNetwork>();
        train.inputData = new TextAsset(ReadIfThere("TrainingData/Inputs.txt"));
        train.outputData = new TextAsset(ReadIfThere("TrainingData/Outputs.txt"));
        train.totalCosts = new List<float>();
        train.printNetworkAtEndOfBatch = true;
    }

    private static string ReadIfThere(string file) => File.Exists(file) ? File.ReadAllText(file) : string.Empty;

    /// <summary>A still car inside the scanner's cube, six units a side.</summary>
    private static void BuildScan()
    {
        GameObject car = StillCar("ScannedCar");
        Scan3DCar scan = Node("Scanner", null, new Vector3(0f, 1f, 0f)).AddComponent<Scan3DCar>();
        scan.transform.localScale = new Vector3(6f, 6f, 6f);
        scan.cubeToSpawn = Assets.cube;
        scan.cubeParent = Node("Cubes", null, Vector3.zero).transform;
        scan.namesOfTextFile = "Scan.txt";
        scan.layerToShow = 63;
    }

    private static GameObject StillCar(string name)
    {
        GameObject car = Assets.MakeCar(name, true, 1f);
        foreach (MonoBehaviour script in car.GetComponents<MonoBehaviour>())
            script.enabled = false;
        car.GetComponent<Rigidbody>().constraints = RigidbodyConstraints.FreezeAll;
        return car;
    }

    /// <summary>Open ground and a car strong enough to pass 150 km/h, driven by SetHowGoodCarIs.</summary>
    private static void BuildTurnTest()
    {
        GameObject ground = Node("Ground", null, new Vector3(0f, -0.5f, 0f));
        ground.layer = LayerMask.NameToLayer("Ground");
        ground.AddComponent<BoxCollider>().size = new Vector3(4000f, 1f, 4000f);
        GameObject car = Assets.MakeCar("TurnTestCar", true, 1f);
        car.GetComponent<PositionTracker>().enabled = false;
        car.GetComponent<SparksOnCollissions>().enabled = false;
        CarController cc = car.GetComponent<CarController>();
        cc.useEffects = false;
        cc.driveForce = 6000f;
        // Friction at the centre of mass, so full lock at speed doesn't roll the car over.
        cc.distanceUnderCOMForFriction = 0f;
        cc.carInput = car.AddComponent<SetHowGoodCarIs>();
    }
}
