/*
 * Tests the driving tools by running scenes through Game with scripted steps (waits, mouse, key
 * presses, scene loads), then reading component fields, the log string Game.Do returns, and the
 * files the tools write. Covers waypoint speed recording and lookup, waypoint laying, training
 * data capture, network training and saving, car scanning and the turn test. Several tests read or
 * write the TrainingData, NeuralNets and Scan.txt paths relative to the working directory, so
 * tests that share those files depend on the data each one writes first.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class ToolTests
{
    private static Rigidbody Car => Game.Get<Rigidbody>("RecordingCar");

    [Fact]
    public void WaypointSpeedsRecordsTheMeanSpeedBetweenALeftAndARightClick()
    {
        Game game = new Game("Recording");
        WaypointSpeeds speeds = Game.Get<WaypointSpeeds>("WaypointParent");
        // The 0.04 s wait keeps the left button held across frames so the click is registered
        // before release.
        game.Do("wait 1", "mouse 0 down", "wait 0.04", "mouse 0 up");
        Assert.True(speeds.recording);
        game.Do("wait 2", "mouse 1 down", "wait 0.02");
        // Counts and sums are cloned before the right button is released, because the release
        // overwrites targetSpeeds with means; 102 samples are expected over about 2.04 s of
        // recording.
        int[] counts = (int[])speeds.numberOfSavedSpeedsPerTarget.Clone();
        Assert.Equal(102, counts.Sum());
        float[] sums = (float[])speeds.targetSpeeds.Clone();
        string log = game.Do("wait 0.02", "mouse 1 up");
        Assert.False(speeds.recording);
        Assert.Contains(" / ", log);
        Assert.Contains(0, counts);
        // A waypoint with samples gets its own mean, for example a sum of 30 over 2 samples gives
        // 15. One with none gets the overall mean of all sums over all counts.
        for (int i = 0; i < counts.Length; i++)
        {
            if (counts[i] == 0)
                Assert.Equal(sums.Sum() / counts.Sum(), speeds.targetSpeeds[i], 3);
            else
                Assert.Equal(sums[i] / counts[i], speeds.targetSpeeds[i], 3);
        }
        Assert.InRange(speeds.targetSpeeds.Max(), 10f, 40f);
    }

    [Fact]
    public void NearestWaypointAndTimeToReachFollowTheLoop()
    {
        Game game = new Game("Level_0", "isFirstGame = 1\n");
        game.Do("wait 0.02");
        WaypointSpeeds speeds = WaypointSpeeds.singleton;
        Vector3 seventh = speeds.wayPointObjects[7].transform.position;
        // An offset of (1, 0, 1) must still resolve to waypoint 7, so neighbours are farther than
        // that offset.
        Assert.Equal(7, speeds.GetNearestWaypointIndex(seventh + new Vector3(1f, 0f, 1f)));
        Assert.Equal(speeds.wayPointObjects[7].transform, speeds.GetNearestWaypointTransform(seventh));
        float gap = Vector3.Distance(speeds.wayPointObjects[0].transform.position, speeds.wayPointObjects[1].transform.position);
        // The expectation treats waypoints as evenly spaced by gap and travelled at 24 units per
        // second, so going from index 0 to 2 covers two gaps.
        Assert.Equal(2f * gap / 24f, speeds.GetTimeToReachWaypoint(speeds.wayPointObjects[0].transform.position, 0, 2), 2);
        // Asking from waypoint 59 to itself is expected to cost a full lap of 60 gaps rather than
        // zero.
        Assert.Equal(60f * gap / 24f, speeds.GetTimeToReachWaypoint(speeds.wayPointObjects[59].transform.position, 59, 59), 1);
    }

    [Fact]
    public void DrivingLaysAWaypointEachTimeTheCarHasMovedTheSetDistance()
    {
        Game game = new Game("Recording");
        game.Do("wait 3");
        // Three seconds of driving should lay 3 to 8 clones under WaypointParent, each 10 to 11
        // units from the previous one.
        Transform[] laid = Game.All("Waypoint(Clone)").Select(go => go.transform).ToArray();
        Assert.InRange(laid.Length, 3, 8);
        Assert.All(laid, w => Assert.Equal("WaypointParent", w.parent.name));
        for (int i = 1; i < laid.Length; i++)
            Assert.InRange(Vector3.Distance(laid[i - 1].position, laid[i].position), 10f, 11f);
    }

    [Fact]
    public void TrainingDataIsRecordedWithItsMirrorUntilReturn()
    {
        Game game = new Game("Recording");
        // Holding Up and Left for 9.9 s must not yet log recording, but it must by 11.1 s. Return
        // then saves.
        Assert.DoesNotContain("Recording data.", game.Do("key UpArrow down", "key LeftArrow down", "wait 9.9"));
        Assert.Contains("Recording data.", game.Do("wait 1.2"));
        Assert.Contains("Training data saved.", game.Do("key Return down", "wait 0.04", "key Return up", "key LeftArrow up", "key UpArrow up"));

        string[] inputs = File.ReadAllLines("TrainingData/Inputs.txt");
        string[] outputs = File.ReadAllLines("TrainingData/Outputs.txt");
        Assert.Equal(inputs.Length, outputs.Length);
        Assert.InRange(inputs.Length, 100, 120);
        // Lines come in pairs: each sample is followed by its mirror, whose 12 readings are
        // reversed and whose steering sign flips from -1 to 1.
        for (int i = 0; i < inputs.Length; i += 2)
        {
            Assert.Equal(12, inputs[i].Split(' ').Length);
            Assert.Equal(inputs[i].Split(' ').Reverse(), inputs[i + 1].Split(' '));
            Assert.Equal("1 -1", outputs[i]);
            Assert.Equal("1 1", outputs[i + 1]);
        }
        // At least one reading above 0.1 shows the sensors saw something rather than writing only
        // zeros.
        Assert.Contains(inputs, line => line.Split(' ').Any(ratio => float.Parse(ratio, CultureInfo.InvariantCulture) > 0.1f));
    }

    [Fact]
    public void TrainingDataRecordedSoFarIsKeptWhenTheSceneEndsBeforeReturn()
    {
        Game game = new Game("Recording");
        // Loading Menu mid-recording must still leave the roughly half second of data captured so
        // far, with matching line counts.
        game.Do("key UpArrow down", "wait 10.5", "load Menu", "key UpArrow up");
        string[] inputs = File.ReadAllLines("TrainingData/Inputs.txt");
        Assert.InRange(inputs.Length, 40, 60);
        Assert.Equal(inputs.Length, File.ReadAllLines("TrainingData/Outputs.txt").Length);
    }

    /// <summary>
    /// Writes 200 deterministic samples (seed 5) in invariant culture. Output is full throttle plus
    /// a turn equal to the first six sensors minus the last six, clamped to [-1, 1]; for example,
    /// sums of 3.2 and 2.9 give a turn of 0.3.
    /// </summary>
    private static void WriteTrainingData()
    {
        Directory.CreateDirectory("TrainingData");
        System.Random random = new System.Random(5);
        string[] inputs = new string[200];
        string[] outputs = new string[200];
        for (int i = 0; i < inputs.Length; i++)
        {
            float[] sensors = Enumerable.Range(0, 12).Select(_ => (float)random.NextDouble()).ToArray();
            inputs[i] = string.Join(" ", sensors.Select(s => s.ToString(CultureInfo.InvariantCulture)));
            float turn = Math.Clamp(sensors.Take(6).Sum() - sensors.Skip(6).Sum(), -1f, 1f);
            outputs[i] = "1 " + turn.ToString(CultureInfo.InvariantCulture);
        }
        File.WriteAllLines("TrainingData/Inputs.txt", inputs);
        File.WriteAllLines("TrainingData/Outputs.txt", outputs);
    }

    [Fact]
    public void TrainingPassesLowerTheCostAndSavedNetworksLoadBackTheSame()
    {
        // The scene starts as Menu so the data exists before Training loads and reads it.
        Game game = new Game("Menu");
        WriteTrainingData();
        game.Do("load Training", "wait 0.5");
        TrainAI train = Game.Get<TrainAI>("Trainer");
        int passes = train.totalCosts.Count;
        Assert.InRange(passes, 20, 30);
        // Within 0.5 s there must be 20 to 30 passes, and the last cost must be under 70% of the
        // first.
        Assert.True(train.totalCosts[passes - 1] < train.totalCosts[0] * 0.7f);
        Assert.True(File.Exists("NeuralNets/0.txt"));
        Assert.True(File.Exists("NeuralNets/" + passes + ".txt"));

        NeuralNetwork loaded = new GameObject("Loaded").AddComponent<NeuralNetwork>();
        loaded.CreateNewNetwork("NeuralNets/" + passes + ".txt");
        Assert.Equal(new[] { 12, 30, 30, 2 }, loaded.nodesPerLayer);
        float[] sample = Enumerable.Range(0, 12).Select(i => i / 12f).ToArray();
        // The same sample is written into the input layer of both networks, so equal outputs show
        // the saved file reproduces the trained weights.
        sample.CopyTo(train.neuralNet.a[0], 0);
        sample.CopyTo(loaded.a[0], 0);
        Assert.Equal(train.neuralNet.ForwardPropogate(), loaded.ForwardPropogate());
    }

    [Fact]
    public void ALearningStepLowersTheCostOfItsSample()
    {
        NeuralNetwork net = new GameObject("Net").AddComponent<NeuralNetwork>();
        net.CreateNewNetwork(new[] { 3, 4, 2 });
        float[] input = { 0.2f, 0.9f, 0.5f };
        float[] target = { 0.5f, -0.5f };
        net.Learn(input, target);
        // before holds totalCost after the first step. The second step's increase of totalCost
        // must be smaller than that value.
        float before = net.totalCost;
        net.Learn(input, target);
        Assert.True(net.totalCost - before < before);
        // Tanh must match tanh(1) to 5 places and be odd-symmetric.
        Assert.Equal(0.7615942f, net.Tanh(1f), 5);
        Assert.Equal(-net.Tanh(2f), net.Tanh(-2f));
        Assert.Equal(net.TanhDerivative(3f), net.TanhDerivative(7f));
    }

    [Fact]
    public void ScanFillsTheGridWritesItsLayersAndShowsOneLayerAtATime()
    {
        Game game = new Game("Scan");
        game.Do("wait 0.02");
        Scan3DCar scan = Game.Get<Scan3DCar>("Scanner");
        string[] words = File.ReadAllText("Scan.txt").Split(new[] { ' ', '\n' }, StringSplitOptions.RemoveEmptyEntries);
        // Scan.txt holds 126 NewLayer markers, and every other word is one of two numbers per
        // solid cell.
        Assert.Equal(126, words.Count(word => word == "NewLayer"));
        int solid = 0;
        foreach (bool cell in scan.containsCube)
            solid += cell ? 1 : 0;
        GameObject[] cubes = Game.All("Cube(Clone)");
        Assert.Equal(solid, cubes.Length);
        Assert.InRange(solid, 20000, 80000);
        Assert.Equal(2 * solid, words.Length - 126);

        // One Up press must select layer 64, and every visible cube then shares a single z.
        game.Do("key UpArrow down", "wait 0.02", "key UpArrow up", "wait 0.02");
        Assert.Equal(64, scan.layerToShow);
        float[] shown = cubes.Where(c => c.GetComponent<MeshRenderer>().enabled).Select(c => c.transform.position.z).ToArray();
        Assert.NotEmpty(shown);
        Assert.All(shown, z => Assert.Equal(shown[0], z, 3));
        game.Do("key DownArrow down", "wait 0.04", "key DownArrow up");
        Assert.Equal(63, scan.layerToShow);
    }

    [Fact]
    public void TurnTestLogsTheTurnDiameterAndStartsAgainWithMoreTorque()
    {
        Game game = new Game("TurnTest");
        CarController car = Game.Get<CarController>("TurnTestCar");
        game.Do("wait 6");
        string log = game.Do("key Space down", "wait 0.04", "key Space up");
        // The log must contain "turnDiameter = " followed by an invariant-culture number between
        // 20 and 80.
        float diameter = float.Parse(log.Split("turnDiameter = ")[1], CultureInfo.InvariantCulture);
        Assert.InRange(diameter, 20f, 80f);
        // After Space, turn torque must total 50000 and the car must be back under 5 units per
        // second.
        Assert.Equal(40000f + 8000f + 2000f, car.turnTorque);
        Assert.InRange(car.rb.velocity.magnitude, 0f, 5f);
    }
}
