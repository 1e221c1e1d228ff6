/*
 * Records the average speed near each waypoint and answers nearest-waypoint and travel-time
 * queries. A left click starts a recording with zeroed arrays sized to wayPointObjects. While
 * recording, each physics step adds the current speed to the nearest waypoint's sum and count, and
 * a right click turns the sums into means. Start publishes the instance as singleton, which
 * CarController uses when respawning.
 */
using System.Linq;
using UnityEngine;

public class WaypointSpeeds : MonoBehaviour
{
	public bool saveData = true;
	public float[] targetSpeeds;
	public int[] numberOfSavedSpeedsPerTarget;
	public WayPointObject[] wayPointObjects;
	public Rigidbody rb;
	public bool recording = false;
	public static WaypointSpeeds singleton;
	private bool leftClicked;
	private bool rightClicked;

	private void Start()
	{
		singleton = this;
	}

	// Clicks are caught each rendered frame, since a frame may run no physics step.
	private void Update()
	{
		leftClicked |= Input.GetMouseButtonDown(0);
		rightClicked |= Input.GetMouseButtonDown(1);
	}

	private void FixedUpdate()
	{
		if (saveData == false)
			return;

		if (rightClicked && recording == true)
		{
			recording = false;
			// A waypoint that was never nearest to the car has no samples and takes the mean of
			// the whole recording.
			float meanSpeed = targetSpeeds.Sum() / numberOfSavedSpeedsPerTarget.Sum();
			for (int i = 0; i < targetSpeeds.Length; i++)
			{
				Debug.Log(targetSpeeds[i] + " / " + numberOfSavedSpeedsPerTarget[i] + " == ");
				// Turns each running sum into a mean.
				targetSpeeds[i] = numberOfSavedSpeedsPerTarget[i] == 0 ? meanSpeed : targetSpeeds[i] / numberOfSavedSpeedsPerTarget[i];
				Debug.Log(targetSpeeds[i]);
			}
		}
		else if (leftClicked && recording == false)
		{
			recording = true;
			targetSpeeds = new float[wayPointObjects.Length];
			numberOfSavedSpeedsPerTarget = new int[wayPointObjects.Length];


		}
		// Latched clicks are cleared each step, so a click that arrives in the wrong state is
		// dropped.
		leftClicked = rightClicked = false;

		if (saveData == true && recording == true)
		{
			int nearestIndex = GetNearestWaypointIndex(rb.position);

			targetSpeeds[nearestIndex] += rb.velocity.magnitude;
			numberOfSavedSpeedsPerTarget[nearestIndex]++;
		}
	}

	public int GetNearestWaypointIndex(Vector3 position)
	{
		int bestIndex = 0;
		// A linear scan in which ties keep the lower index; an empty array returns 0.
		for (int i = 1; i < wayPointObjects.Length; i++)
		{
			if (Vector3.Distance(position, wayPointObjects[i].transform.position) < Vector3.Distance(position, wayPointObjects[bestIndex].transform.position))
				bestIndex = i;
		}

		return bestIndex;
	}

	public Transform GetNearestWaypointTransform(Vector3 position)
	{
		int nearestIndex = GetNearestWaypointIndex(position);

		return wayPointObjects[nearestIndex].transform;
	}

	public float GetWaypointSpeedAtPosition(Vector3 position)
	{
		// Returns 0 when no speeds have been recorded or assigned.
		if (targetSpeeds.Length == 0)
			return 0f;

		int nearestIndex = GetNearestWaypointIndex(position);

		return targetSpeeds[nearestIndex];
	}


	/// <summary>
	/// Walks forward from the waypoint after nearestIndex, wrapping at the end, and sums leg length
	/// divided by that waypoint's speed until it reaches targetIndex. Example: nearest 3 and target
	/// 5 give the legs start→4 and 4→5. A target equal to nearestIndex makes it go once around the
	/// loop.
	/// </summary>
	public float GetTimeToReachWaypoint(Vector3 startPosition, int nearestIndex, int targetIndex)
	{
		float timeToFinish = 0;

		while (true)
		{
			nearestIndex += 1;
			if (nearestIndex == wayPointObjects.Length)
				nearestIndex = 0;

			float distanceFromLast = Vector3.Distance(startPosition, wayPointObjects[nearestIndex].transform.position);

			startPosition = wayPointObjects[nearestIndex].transform.position;

			timeToFinish += distanceFromLast / targetSpeeds[nearestIndex];

			if (nearestIndex == targetIndex)
				break;
		}

		return timeToFinish;
	}
}
