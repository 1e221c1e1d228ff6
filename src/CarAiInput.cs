/*
 * Computes steering and throttle for a car through the CarInput overrides. Start gathers waypoints
 * from the object tagged WaypointParent and builds a braking-distance table. Each physics step,
 * SetHorizontalInput asks GetTargetPoint for a point ahead on the track and caches a steering
 * value for GetHorizontalInput. GetTargetPoint stores the nearest waypoint in lastClosestIndex,
 * and GetVerticalInput searches around that index, so a steering update must run before the first
 * throttle query.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class CarAiInput : CarInput
{
    [Tooltip("The transforms to target when racing in order.")]
    public List<Transform> wayPointTargets;

    [Tooltip("The rigidbody attached to the car.")]
    public Rigidbody rb;

    [Tooltip("The CarController script on this car.")]
    public CarController carController;

    [Tooltip("The WayPointSpeeds script containing how fast to travel at each waypoint for the optimal lap time.")]
    public WaypointSpeeds wayPointSpeeds;

    Vector3 lastTargetPosition;

    [Tooltip("A helper transform to look at the current target.")]
    public Transform helperTransform;
    public Transform helperTransform2;
    [Tooltip("How far in front of the car the current Target should be.")]
    public float stepSize;

    [Tooltip("The helper transform will be positioned at the car's position + the velocity of the car * this constant.")]
    public float helperTransformPositioning;
    
    [Tooltip("How many degrees rotation to the target is needed to get a horizontal input of 1.")]
    public float degreesForFullHorizontalInput = 90;
    
    [Tooltip("The horizontal input will be affected by the angularSpeed.y * this constant.")]
    public float angularSpeedToInputMultiplier;

    [Tooltip("The speed of the car * this gives how close you are allowed to be to a wall along the car's velocity vector.")]
    public float distanceToWallAllowedVelocity;
    [Tooltip("The speed of the car * this gives how close you are allowed to be to a wall along the car's forward vector.")]
    public float distanceToWallAllowedForward;

    [Tooltip("Where to raycast from to see if there is a car in front of this car.")]
    [Space(50)]
    public Transform[] raycastOrigins;

    [Tooltip("How long the raycasts can be at most when detecting if there is a car in front of this car.")]
    public float maxLengthOfRaycasts;

    [Tooltip("If it would take longer than this to collide with the car in front of this car, don't adjust the turn to avoid the other car.")]
    public float timeUntilCollissionThreshhold;

    /// <summary>
    /// -1 means no search has run yet, which makes GetTargetPoint scan every waypoint once.
    /// </summary>
    int lastClosestIndex = -1;

    /// <summary>
    /// These arrays are indexed like raycastOrigins and need at least four entries; the lengths
    /// carry over between calls so each call can measure the change.
    /// </summary>
    public float[] lengthsOfRaycasts;
    public float[] changeInLengthsOfRaycasts;
    public float[] timeUntilCollission;

    public float maxVerticalInput;

    public float vertical;
    public float horizontal;

    public float[] stoppingDistances;

    OnScreenUI onScreenUI;

    private void Start() {
        // Origins 0 and 2 face the car's left and 1 and 3 its right;
        // GetTurnAdjustmentFromNearbyCars adds the left pair and subtracts the right pair.
        raycastOrigins[0].localRotation = Quaternion.Euler(0, -90, 0);
        raycastOrigins[1].localRotation = Quaternion.Euler(0, 90, 0);
        raycastOrigins[2].localRotation = Quaternion.Euler(0, -90, 0);
        raycastOrigins[3].localRotation = Quaternion.Euler(0, 90, 0);

        wayPointSpeeds = GameObject.FindGameObjectWithTag("WaypointParent").GetComponent<WaypointSpeeds>();
        for(int i = 0; i < wayPointSpeeds.wayPointObjects.Length; i++) {
            wayPointTargets.Add(wayPointSpeeds.wayPointObjects[i].transform);
        }
        GameObject onScreenUIGO = GameObject.FindGameObjectWithTag("OnScreenUI");
        if(onScreenUIGO != null) {
            onScreenUI = onScreenUIGO.GetComponent<OnScreenUI>();
        }

        CalculateStoppingDistances();
    }

    /// <summary>
    /// Entry i is the distance needed to brake from speed i to zero. Each slice simulates slowing
    /// from i to i - 1 in 0.01 s steps, with deceleration equal to brake force plus linear friction
    /// and squared drag, over mass, then adds the entry for i - 1. With friction and drag at zero
    /// and deceleration 10, i = 1 takes about 10 steps and covers about 0.05.
    /// </summary>
    void CalculateStoppingDistances() {
        stoppingDistances = new float[100];
        stoppingDistances[0] = 0;
        for(int i = 1; i < stoppingDistances.Length; i++) {
            float startingSpeed = i;
            float travelDist = 0;
            int numberOfSteps = 100;
            float secondsPerStep = 1f / numberOfSteps;
            for(int s = 0; s < numberOfSteps; s++) {

                float speedAtStart = startingSpeed;
                float acceleration = (carController.brakeForce + carController.forwardFriction * startingSpeed + carController.dragCoefficient * startingSpeed * startingSpeed) / rb.mass;
                startingSpeed -= (acceleration) * secondsPerStep;

                travelDist += ((startingSpeed + speedAtStart) / 2) * secondsPerStep;

                // A slice that loses less than one unit of speed in 100 steps stops at 1 s, so its
                // entry covers only that second.
                if(startingSpeed <= i-1) {
                    break;
                }
            }
            stoppingDistances[i] = travelDist + stoppingDistances[i - 1];
        }
    }

    private void FixedUpdate() {

        if(onScreenUI == null) {
            GameObject onScreenUIGO = GameObject.FindGameObjectWithTag("OnScreenUI");
            if(onScreenUIGO != null) {
                onScreenUI = onScreenUIGO.GetComponent<OnScreenUI>();
            }
        }

        
        SetHorizontalInput();
    }



    /// <summary>
    /// Places helperTransform where the car will be after helperTransformPositioning seconds at its
    /// current velocity, aims it at the target, and turns the yaw difference into steering.
    /// </summary>
    void SetHorizontalInput() {
        helperTransform.position = transform.position + rb.velocity * helperTransformPositioning;

        helperTransform2.transform.position = GetTargetPoint();
        helperTransform.LookAt(helperTransform2);


        // Example: a helper yaw of 30 and a car yaw of 350 give -320, which wraps to 40; with
        // degreesForFullHorizontalInput at 90 that becomes 0.44.
        Vector3 angleDifference = helperTransform.rotation.eulerAngles - rb.rotation.eulerAngles;
        float horizontalInputTemp = angleDifference.y;
        while(horizontalInputTemp > 180) horizontalInputTemp -= 360;
        while(horizontalInputTemp < -180) horizontalInputTemp += 360;

        horizontalInputTemp /= degreesForFullHorizontalInput;

        // Damps steering in proportion to the yaw rate already under way.
        horizontalInputTemp -= rb.angularVelocity.y * angularSpeedToInputMultiplier;

        horizontalInputTemp += Random.Range(-.01f, .01f);

        if(Mathf.Abs(horizontalInputTemp) > 1) horizontalInputTemp = Mathf.Sign(horizontalInputTemp);
        
        
        horizontal = horizontalInputTemp;
    }

    public override float GetHorizontalInput() {
        return horizontal;
    }

    /// <summary>
    /// Returns the scaled maxVerticalInput while the car is below the target speed of the waypoint
    /// nearest its predicted position, and -1 otherwise. It needs lastClosestIndex set by
    /// GetTargetPoint, since -1 is not a valid index.
    /// </summary>
    public override float GetVerticalInput() {
        int closestIndex = lastClosestIndex;

        Vector3 tempPoint = rb.position + rb.velocity * helperTransformPositioning;

        float minDist = Vector3.Distance(tempPoint, wayPointTargets[closestIndex].position);
        // Searches from 3 behind to 5 ahead of the last nearest waypoint and wraps around the lap:
        // with 50 waypoints, s = -2 gives 48. The result is not stored back.
        for(int s = lastClosestIndex - 3; s <= lastClosestIndex + 5; s++) {
            int modifiedS = (s + wayPointTargets.Count) % wayPointTargets.Count;

            float dist = Vector3.Distance(tempPoint, wayPointTargets[modifiedS].position);
            if(dist < minDist) {
                minDist = dist;
                closestIndex = modifiedS;
            }
        }

        float targetSpeed = WaypointSpeeds.singleton.targetSpeeds[closestIndex];
        if(rb.velocity.magnitude < targetSpeed) {
            // A timeLead above 2 gives 1.2 times maxVerticalInput and one below -2 gives 0.8
            // times; with no UI the value is maxVerticalInput.
            if(onScreenUI != null && onScreenUI.timeLead > 2) {
                return maxVerticalInput * 1.2f;
            } else if(onScreenUI != null && onScreenUI.timeLead < -2) {
                return maxVerticalInput * 0.8f;
            } else {
                return maxVerticalInput;
            }
        } else {
            return -1;
        }
    }



    /// <summary>
    /// Estimates for each side ray, cast against cars only, the seconds until the gap closes, based
    /// on how much the ray shortened since the last call; it assumes one call per physics step.
    /// </summary>
    void SetTimesUntilCollission() {

        // Takes this car's whole hierarchy off the Car layer so its own colliders can't block its
        // rays, then puts it back on Car afterwards.
        SetLayerRecursively(rb.transform, LayerMask.NameToLayer("Default"));

        int layerMask = 1 << LayerMask.NameToLayer("Car");

        RaycastHit hit;
        float tempLengthOfRaycast = 0;
        for(int i = 0; i < 4; i++) {
            tempLengthOfRaycast = lengthsOfRaycasts[i];
            if(Physics.Raycast(raycastOrigins[i].position, raycastOrigins[i].forward, out hit, maxLengthOfRaycasts, layerMask)) {
                lengthsOfRaycasts[i] = Vector3.Distance(raycastOrigins[i].position, hit.point);
            } else {
                lengthsOfRaycasts[i] = maxLengthOfRaycasts;
            }

            changeInLengthsOfRaycasts[i] = lengthsOfRaycasts[i] - tempLengthOfRaycast;
            if(changeInLengthsOfRaycasts[i] == 0)
                changeInLengthsOfRaycasts[i] = .0000000001f;

            // Example: a gap of 10 shrinking 0.5 per step with 0.02 s steps gives 20 steps, or 0.4
            // s. A growing gap gives a negative time, which is treated as no approach.
            timeUntilCollission[i] = lengthsOfRaycasts[i] / -changeInLengthsOfRaycasts[i] * Time.fixedDeltaTime;
            if(timeUntilCollission[i] <= 0) timeUntilCollission[i] = 10000000000;

            // Within 2 units the time is capped at the length, so close cars stay urgent even when
            // they are not closing.
            if(lengthsOfRaycasts[i] < 2) timeUntilCollission[i] = Mathf.Min(timeUntilCollission[i], lengthsOfRaycasts[i]);
        }


        SetLayerRecursively(rb.transform, LayerMask.NameToLayer("Car"));
    }

    /// <summary>
    /// Each time maps linearly from full weight at zero to none at the threshold. Left rays push
    /// positive and right rays negative, with rays 2 and 3 at half weight. Example: with a
    /// threshold of 1 and only ray 0 at 0.5 s, the sum is 0.5, doubled to 1.
    /// </summary>
    float GetTurnAdjustmentFromNearbyCars() {
        float turnAdjustment = 0;
        turnAdjustment += Mathf.Lerp(1, 0, timeUntilCollission[0] / timeUntilCollissionThreshhold);
        turnAdjustment -= Mathf.Lerp(1, 0, timeUntilCollission[1] / timeUntilCollissionThreshhold);
        turnAdjustment += Mathf.Lerp(.5f, 0, timeUntilCollission[2] / timeUntilCollissionThreshhold);
        turnAdjustment -= Mathf.Lerp(.5f, 0, timeUntilCollission[3] / timeUntilCollissionThreshhold);
        turnAdjustment *= 2;
        turnAdjustment = Mathf.Clamp(turnAdjustment, -1, 1);
        return turnAdjustment;
    }

    /// <summary>
    /// Records the nearest waypoint, walks about stepSize ahead along the waypoints, and returns
    /// the waypoint there, pulled back while a track edge blocks the straight line to it.
    /// </summary>
    Vector3 GetTargetPoint() {
        int closestIndex = lastClosestIndex;
        // The first call scans all waypoints; later calls check only 3 either side of the last
        // result, wrapping around the lap.
        if(closestIndex == -1) {
            closestIndex = 0;
            float minDist = Vector3.Distance(rb.position, wayPointTargets[closestIndex].position);
            for(int i = 1; i < wayPointTargets.Count; i++) {
                float tempDist = Vector3.Distance(rb.position, wayPointTargets[i].position);
                if(tempDist < minDist) {
                    minDist = tempDist;
                    closestIndex = i;
                }
            }
        }
        else {
            float minDist = Vector3.Distance(rb.position, wayPointTargets[closestIndex].position);
            for(int s = closestIndex - 3; s <= closestIndex + 3; s++) {
                int modifiedS = (s + wayPointTargets.Count) % wayPointTargets.Count;

                float tempDist = Vector3.Distance(rb.position, wayPointTargets[modifiedS].position);
                if(tempDist < minDist) {
                    minDist = tempDist;
                    closestIndex = modifiedS;
                }
            }
        }

        lastClosestIndex = closestIndex;

        float distBetweenWaypoints = Vector3.Distance(wayPointTargets[0].position, wayPointTargets[1].position);

        float distFromPointToTravel = stepSize;

        // The spacing between waypoints 0 and 1 is used as the spacing everywhere. Example:
        // stepSize 25, spacing 10 and a car 4 from waypoint 7 leave 21; the loop moves to 8 with
        // 11 left, then to 9 with 1 left, and waypoint 10 is returned.
        distFromPointToTravel -= Mathf.Min(Vector3.Distance(rb.position, wayPointTargets[closestIndex].position), distBetweenWaypoints);

        while(distFromPointToTravel > distBetweenWaypoints) {
            distFromPointToTravel -= distBetweenWaypoints;
            closestIndex++;
            closestIndex %= wayPointTargets.Count;
        }

        Vector3 prevPosition = wayPointTargets[closestIndex].position;
        Vector3 nextPosition = wayPointTargets[(closestIndex + 1) % wayPointTargets.Count].position;

        int numberOfLoops = 0;
        // A blocked target steps back one waypoint at a time, at most 15 times, and stops once it
        // is within 2.5 spacings of the car.
        while(numberOfLoops < 15 && Physics.Raycast(rb.position, nextPosition - rb.position, Vector3.Distance(rb.position, nextPosition), 1 << LayerMask.NameToLayer("EdgeOfTrackCollider"))) {

            if(Vector3.Distance(rb.position, nextPosition) < 2.5f * distBetweenWaypoints) {
                break;
            }

            nextPosition = prevPosition;

            closestIndex--;
            if(closestIndex < 0) closestIndex += wayPointTargets.Count;

            prevPosition = wayPointTargets[closestIndex].position;
            numberOfLoops++;
        }

        return nextPosition;
    }

    float GetDistanceToObstacleAlongVector(Vector3 start, Vector3 direction) {
        RaycastHit hit;
        if(Physics.Raycast(start, direction, out hit, float.MaxValue, 1 << LayerMask.NameToLayer("EdgeOfTrackCollider"))) {
            return Vector3.Distance(start, hit.point);
        } else {
            return float.MaxValue;
        }
    }

    /// <summary>
    /// Speed divided by 2.25 and rounded gives the table index, clamped to 0 below and to the last
    /// entry above; a speed of 45 reads index 20.
    /// </summary>
    float GetStoppingDistance(float speed) {
        speed /= 2.25f;
        speed = Mathf.RoundToInt(speed);
        if(speed < 0) {
            return 0;
        } 
        else if(speed >= stoppingDistances.Length) {
            return stoppingDistances[stoppingDistances.Length - 1];
        } 
        else {
            return stoppingDistances[Mathf.RoundToInt(speed)];
        }
    }

    void SetLayerRecursively(Transform tr, int layerToSetTo) {
        tr.gameObject.layer = layerToSetTo;
        foreach(Transform child in tr) {
            SetLayerRecursively(child, layerToSetTo);
        }
    }
}
