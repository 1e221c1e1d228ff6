/*
 * Lays out the shared race track around the origin and, for levels, the race's camera, UI and
 * starting grid. OnTrack and Heading turn an angle round the ring, in radians from the +x axis,
 * into a position and a direction of travel. Ring, BuildTrack and BuildRace place everything
 * through these two. BuildTrack makes the ground, waypoints and decoration that every track scene
 * shares, adds checkpoints for races or walls for recording, and returns the WaypointSpeeds it
 * filled. BuildRace then wires the camera, on-screen UI, menus, result page and BeforeRace to each
 * other and to the Assets fields.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The race track that serves every level: a ring of Ground 60 units round the middle and 40 wide,
/// driven anticlockwise seen from above, with OutsideOfTrack below what is off it.
/// </summary>
public static partial class Scenes
{
    /// <summary>
    /// The ground spans radius 40 to 80, half the width on either side of TrackRadius.
    /// </summary>
    public const float TrackRadius = 60f;
    public const float TrackWidth = 40f;
    public const int NumberOfWaypoints = 60;

    public static Vector3 OnTrack(float radius, float angle, float height)
    {
        // The angle is in radians from the +x axis, so at radius 60, angle 0 gives (60, h, 0) and
        // pi/2 gives (0, h, 60).
        return new Vector3(radius * (float)Math.Cos(angle), height, radius * (float)Math.Sin(angle));
    }

    /// <summary>The direction of travel at an angle round the ring.</summary>
    public static Quaternion Heading(float angle) => Quaternion.Euler(0f, -angle * Mathf.Rad2Deg, 0f);

    private static void Ring(string name, string layer, float radius, float width, float height, float top, int count)
    {
        // The pieces are children of one parent at the origin, so their local positions equal
        // their world positions.
        Transform parent = Node(name, null, Vector3.zero).transform;
        for (int i = 0; i < count; i++)
        {
            // The pieces are spaced evenly, so the track's 48 pieces sit 7.5 degrees apart.
            float angle = i * 2f * (float)Math.PI / count;
            // The box centre goes half its height below top, so the surface lies exactly at top: 0
            // for the track and -1 for the off-track rings.
            GameObject piece = Node(name + i, parent, OnTrack(radius, angle, top - height / 2f));
            // Heading turns each piece's local z along the ring, which is why the arc length goes
            // into the z size.
            piece.transform.rotation = Heading(angle);
            piece.layer = LayerMask.NameToLayer(layer);
            // Each piece is one arc length plus 10%, so neighbours overlap and leave no gap. For
            // the track, 2*pi*60/48 is about 7.85, stretched to about 8.64.
            piece.AddComponent<BoxCollider>().size = new Vector3(width, height, 2f * (float)Math.PI * radius / count * 1.1f);
        }
    }

    /// <summary>
    /// Ground, off-track areas, waypoints with their target speeds, trees and the parents of skid
    /// marks and sparks; checkpoints for a race, or walls at the edges for recording.
    /// </summary>
    private static WaypointSpeeds BuildTrack(bool recording)
    {
        // The track covers radius 40 to 80, the infield 26 to 40 and the outfield 80 to 120, so
        // the off-track surfaces meet both track edges.
        Ring("Track", "Ground", TrackRadius, TrackWidth, 1f, 0f, 48);
        Ring("Infield", "OutsideOfTrack", 33f, 14f, 1f, -1f, 36);
        Ring("Outfield", "OutsideOfTrack", 100f, 40f, 1f, -1f, 64);
        // The middle box's top lies at -1, level with the infield and outfield surfaces.
        GameObject middle = Node("Middle", null, new Vector3(0f, -1.5f, 0f));
        middle.layer = LayerMask.NameToLayer("OutsideOfTrack");
        middle.AddComponent<BoxCollider>().size = new Vector3(40f, 1f, 40f);
        if (recording)
        {
            // The walls stand just outside both edges, at radius 39.5 and 80.5, and reach from 0
            // to 1.5 high.
            Ring("InnerWall", "EdgeOfTrackCollider", TrackRadius - TrackWidth / 2f - 0.5f, 1f, 1.5f, 1.5f, 64);
            Ring("OuterWall", "EdgeOfTrackCollider", TrackRadius + TrackWidth / 2f + 0.5f, 1f, 1.5f, 1.5f, 64);
        }

        GameObject waypointParent = Node("WaypointParent", null, Vector3.zero);
        waypointParent.tag = "WaypointParent";
        WaypointSpeeds speeds = waypointParent.AddComponent<WaypointSpeeds>();
        speeds.saveData = false;
        speeds.wayPointObjects = new WayPointObject[NumberOfWaypoints];
        speeds.targetSpeeds = new float[NumberOfWaypoints];
        speeds.numberOfSavedSpeedsPerTarget = new int[NumberOfWaypoints];
        // There are 60 waypoints, one every 6 degrees on the centre line at height 3, each with a
        // target speed of 24.
        for (int i = 0; i < NumberOfWaypoints; i++)
        {
            float angle = i * 2f * (float)Math.PI / NumberOfWaypoints;
            GameObject waypoint = Node("Waypoint" + i, waypointParent.transform, OnTrack(TrackRadius, angle, 3f));
            waypoint.transform.rotation = Heading(angle);
            speeds.wayPointObjects[i] = waypoint.AddComponent<WayPointObject>();
            speeds.targetSpeeds[i] = 24f;
        }

        Transform checkpoints = Node("Checkpoints", null, Vector3.zero).transform;
        // A recording track gets no checkpoints, but the empty Checkpoints parent is still made.
        for (int i = 0; i < (recording ? 0 : 4); i++)
        {
            // The four checkpoints sit at quarter turns. Checkpoint 0, at angle 0 and position
            // (60, 2, 0), is the line that BuildRace's starting grid lines up behind.
            float angle = i * (float)Math.PI / 2f;
            GameObject checkpoint = Node(i.ToString(), checkpoints, OnTrack(TrackRadius, angle, 2f));
            checkpoint.tag = "Checkpoint";
            checkpoint.transform.rotation = Heading(angle);
            BoxCollider box = checkpoint.AddComponent<BoxCollider>();
            box.isTrigger = true;
            // The trigger is 44 wide, reaching 2 past each track edge, and 2 thick along the
            // direction of travel.
            box.size = new Vector3(TrackWidth + 4f, 6f, 2f);
        }

        for (int i = 0; i < 4; i++)
        {
            // The corners (±95, ±95) lie about 134 from the middle, outside the outfield.
            Vector3 corner = new Vector3(i % 2 == 0 ? 95f : -95f, 0f, i < 2 ? 95f : -95f);
            GameObject grass = Node("Grass" + i, null, corner + new Vector3(0f, -0.3f, 0f));
            grass.layer = LayerMask.NameToLayer("Ground");
            grass.AddComponent<BoxCollider>().size = new Vector3(20f, 1f, 20f);
            Node("Tree" + i, null, corner + new Vector3(0f, 10f, 0f)).AddComponent<TreePositioning>();
        }

        GameObject skidMarks = Node("SkidMarks", null, Vector3.zero);
        skidMarks.tag = "SkidMarksController";
        skidMarks.AddComponent<Skidmarks>();
        Node("SparksParent", null, Vector3.zero).tag = "SparksParent";
        return speeds;
    }

    private static void BuildRace()
    {
        // The WaypointSpeeds that BuildTrack returns isn't used here.
        BuildTrack(false);
        Transform canvas = Ui("Canvas", null).transform;

        GameObject cameraObject = Node("MainCamera", null, Vector3.zero);
        cameraObject.tag = "MainCamera";
        cameraObject.AddComponent<Camera>();
        CameraFollow follow = cameraObject.AddComponent<CameraFollow>();
        follow.distanceBehindCar = 8f;
        follow.distanceAboveCar = 3f;
        follow.positionLerpFactor = 0.2f;
        follow.panSpeed = 50f;
        Vector3[] pan = { new Vector3(75f, 0f, -40f), new Vector3(75f, 0f, 30f), new Vector3(45f, 0f, 50f) };
        follow.beforeGamePositions = new Transform[pan.Length];
        for (int i = 0; i < pan.Length; i++)
            follow.beforeGamePositions[i] = Node("PanMarker" + i, null, pan[i]).transform;
        GameObject blackScreen = Ui("BlackScreen", canvas);
        blackScreen.tag = "BlackScreen";
        follow.blackScreen = blackScreen.AddComponent<Image>();
        // The black screen starts fully transparent.
        follow.blackScreen.color = new Color(0f, 0f, 0f, 0f);
        follow.countdownText = Text("Countdown", canvas, string.Empty);

        GameObject onScreen = Ui("OnScreenUI", canvas);
        onScreen.tag = "OnScreenUI";
        // The in-race UI starts inactive, as do the two menus below.
        onScreen.SetActive(false);
        OnScreenUI ui = onScreen.AddComponent<OnScreenUI>();
        ui.numberOfLaps = 2;
        ui.positionText = Text("PositionText", onScreen.transform, string.Empty);
        ui.lapText = Text("LapText", onScreen.transform, string.Empty);
        ui.timeText = Text("TimeText", onScreen.transform, string.Empty);
        ui.leadOverPlayerText = Text("LeadText", onScreen.transform, string.Empty);
        ui.redHealthBar = Ui("RedHealthBar", onScreen.transform).GetComponent<RectTransform>();
        ui.yellowHealthBar = Ui("YellowHealthBar", onScreen.transform).GetComponent<RectTransform>();
        ui.yellowLerpFactor = 0.2f;
        ui.redLerpFactor = 0.05f;
        follow.onScreenUI = ui;

        follow.havingTroubleMenu = Ui("HavingTroubleMenu", canvas);
        follow.havingTroubleMenu.SetActive(false);
        Text("HavingTroubleText", follow.havingTroubleMenu.transform, "Having trouble? Watch an ad for 15% more speed in this race.");
        follow.tutorialMenu = Ui("TutorialMenu", canvas);
        follow.tutorialMenu.SetActive(false);
        follow.instructionsText = Text("InstructionText", follow.tutorialMenu.transform, string.Empty);
        follow.tapAnywhereText = Text("TapText", follow.tutorialMenu.transform, string.Empty);
        Ui("Ads", canvas).AddComponent<UnityAdsScript>().cameraFollowScript = follow;

        NewLapText banners = Ui("LapBanners", canvas).AddComponent<NewLapText>();
        // Lap banner 0 carries an empty text.
        string[] lapTexts = { string.Empty, "Lap 1", "Final lap", "Finish" };
        banners.lapObjects = new GameObject[lapTexts.Length];
        for (int i = 0; i < lapTexts.Length; i++)
            banners.lapObjects[i] = Text("LapBanner" + i, banners.transform, lapTexts[i]).gameObject;

        GameObject resultObject = Ui("ResultPage", canvas);
        ResultPage result = resultObject.AddComponent<ResultPage>();
        // One broadcaster prefab serves both analytics fields.
        result.analyticLevelStartBroadcaster = Assets.broadcaster;
        result.analyticLevelCompleteBroadcaster = Assets.broadcaster;
        result.playerPositionText = Text("PlacingText", resultObject.transform, string.Empty);
        result.raceStatsMenu = Ui("RaceStats", resultObject.transform);
        result.raceStatsMenu.SetActive(false);
        result.leftText = Text("LeftText", result.raceStatsMenu.transform, string.Empty);
        result.rightText = Text("RightText", result.raceStatsMenu.transform, string.Empty);
        result.behindPlayerTime = Ui("Highlight", result.raceStatsMenu.transform).AddComponent<Image>();
        result.starImages = new Image[3];
        for (int i = 0; i < 3; i++)
            result.starImages[i] = Ui("ResultStar" + i, result.raceStatsMenu.transform).AddComponent<Image>();
        result.grayStar = Assets.grayStar;
        result.yellowStar = Assets.yellowStar;

        BeforeRace before = Node("BeforeRace", null, Vector3.zero).AddComponent<BeforeRace>();
        before.cameraFollow = follow;
        before.carStats = Assets.carStats;
        before.carObjects = Assets.playerCars;
        before.opponentsEasy = Assets.opponentsEasy;
        before.opponentsMedium = Assets.opponentsMedium;
        before.opponentsHard = Assets.opponentsHard;
        // Two lanes behind the line; the last marker, the player's, leads in the middle.
        before.startingObjects = new Transform[6];
        for (int i = 0; i < 6; i++)
        {
            // Each angle is an arc length divided by the radius. Markers 0 and 1 sit 16 units
            // behind angle 0, markers 2 and 3 sit 24 behind, marker 4 sits 32 behind and marker 5
            // only 8 behind.
            float angle = i == 5 ? -8f / TrackRadius : -(16f + 8f * (i / 2)) / TrackRadius;
            // Even markers take the lane 5 out from the centre line and odd markers the lane 5 in,
            // so marker 4 has no partner beside it.
            float lane = i == 5 ? 0f : i % 2 == 0 ? 5f : -5f;
            GameObject marker = Node("StartMarker" + i, null, OnTrack(TrackRadius + lane, angle, 2f));
            marker.transform.rotation = Heading(angle);
            before.startingObjects[i] = marker.transform;
        }
    }
}
