using UnityEngine;

public static partial class Scenes
{
    private static void BuildRecording()
    {
    }

    private static void BuildTraining()
    {
    }

    private static void BuildScan()
    {
    }

    private static void BuildTurnTest()
    {
    }
}
