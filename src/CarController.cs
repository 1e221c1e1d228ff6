/*
 * Simulates a four-wheeled car on a Rigidbody by casting a ray down from each spring to the
 * "Ground" layer and pushing the body up in proportion to how far the spring is compressed. Drive,
 * brake and friction forces are added once for each wheel whose ray lands closer than the spring
 * length. FixedUpdate runs a fixed sequence: damp spin, smooth input, regain health, suspension,
 * airborne check, wheel placement, friction, drive, steering, off-track check. The suspension step
 * fills hitPointOfSprings, which every later step reads, so it must stay ahead of them. Collisions
 * and the off-track layer lower health, and at zero ResetCar fades out, moves the car to the
 * nearest waypoint from WaypointSpeeds.singleton and restores health.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class CarController : MonoBehaviour
{
	[Tooltip("The rigidbody that is in charge of the physics.")]
	public Rigidbody rb;
	[Tooltip("The object that decides the center of mass of the car.")]
	public GameObject centerOfMassObj;
	[Tooltip("The script resposible for all input to the car.")]
	public CarInput carInput;
	[Tooltip("How quickly to interpolate between inputs from two consecutive frames.")]
	public float inputInterpolation;
	[Tooltip("True if the player should be controlling this car.")]
	public bool isPlayerControlled;


	[Tooltip("The springs for the supsension of the car.")]
	public GameObject[] springObjects;
	[Tooltip("How long the springs are when fully extended.")]
	public float springLength;
	[Tooltip("The spring constant of the springs. The F = SpringConstant * compression")]
	public float springConstant;
	/// <summary>
	/// Computed in Start. Unless the body is moving down, a spring pushes only while it is
	/// compressed more than this.
	/// </summary>
	public float stableCompression;
	[Tooltip("How many degrees the car needs to be turned away from it's velocity direction to leave skid marks.")]
	public float minimumAngleForSkidMarks;
	[Tooltip("How fast the car needs to be going to leave skidmarks.")]
	public float minimumSpeedForSkidMarks;


	[Tooltip("The objects showing a visual representation of the wheels.")]
	public GameObject[] wheelMeshes;
	[Tooltip("The radius of the wheels in world units.")]
	public float wheelRadius;
	[Tooltip("How far from the original position the wheels can move.")]
	public float wheelMoveability;
	[Tooltip("How many degrees the wheels can turn at most for visual representation.")]
	public float maxWheelAngle;


	[Space(50)]
	[Tooltip("How much driving force is applied on each wheel when driving.")]
	public float driveForce;
	[Tooltip("How much force is applied to the car when braking.")]
	public float brakeForce;
	[Tooltip("How much force to apply when reversing.")]
	public float reverseForce;
	[Tooltip("How far under the center of mass the driving forces are applied.")]
	public float distanceUnderCOMForForce;
	[Tooltip("How far under the center of mass the friction forces are applied.")]
	public float distanceUnderCOMForFriction;
	[Tooltip("How much torque to add to the car for turning purposes.")]
	public float turnTorque;
	[Tooltip("The minimum velocity needed for the car to turn at the normal speed.")]
	public float minimumSpeedForNormalTurn;
	[Space(50)]
	[Tooltip("The coefficient of airResistance. The higher the number the more air resistance is added.")]
	public float dragCoefficient;
	[Tooltip("How much friction to add in the direction of travel per wheel.")]
	public float forwardFriction;
	[Tooltip("How much friction to add perpendicularly to the direction of travel per wheel.")]
	public float sidewaysFriction;
	[Tooltip("How much torque to add to the car when it is in the air in order to stabilise it.")]
	public float airStabilisingTorque;
	[Tooltip("How much health to regain per second.")]
	public float healthRegain = 1f;
	[Tooltip("By what factor the angular velocity should lerp toward 0.")]
	public Vector3 angularLerpTo0;


	[Space(50)]
	[Tooltip("How much health the car has. If health <= at any point, the car is reset.")]
	public float health;
	[Tooltip("A bigger number means the car receives more damage from collissions.")]
	public float damageMultiplier;
	private float maxHealth;
	public int numberOfCrashes;

	[Space(50)]
	[Tooltip("Should particle effects be instantiated.")]
	public bool useEffects;
	private Skidmarks skidmarksController;
	/// <summary>
	/// One value per wheel from AddSkidMark, passed back into that wheel's next call; -1 is stored
	/// whenever the wheel misses the ground or stops skidding.
	/// </summary>
	private int[] lastSkid = new int[4] { -1, -1, -1, -1 };

	// OpponentAI:
	public bool placeWaypoints;
	public float minimumDistanceBetweenWaypoints;
	/// <summary>
	/// Starts far from any normal position, so the first Update places a waypoint at once.
	/// </summary>
	private Vector3 lastWaypointPosition = Vector3.one * 1e8f;
	public Transform wayPointParent;
	public GameObject wayPointObj;




	private float verticalInput;
	private float horizontalInput;
	private bool isAirBorn;
	private bool isGrounded;
	/// <summary>
	/// Ground hit for each spring, or the point at full spring length when the ray misses; its
	/// distance from the spring tells the other methods whether that wheel touches.
	/// </summary>
	private Vector3[] hitPointOfSprings = new Vector3[4];
	public bool isResetingCar;






	private void Start()
	{
		if (placeWaypoints && GameObject.FindGameObjectWithTag("WaypointParent") != null)
			wayPointParent = GameObject.FindGameObjectWithTag("WaypointParent").transform;


		if (useEffects && GameObject.FindGameObjectWithTag("SkidMarksController") != null)
			skidmarksController = GameObject.FindGameObjectWithTag("SkidMarksController").GetComponent<Skidmarks>();

		// Indices 0 and 2 get +0.35 on local x, and indices 1 and 3 get -0.35.
		springObjects[0].GetComponent<SphereCollider>().center = new Vector3(0.35f, 0, 0f);
		springObjects[1].GetComponent<SphereCollider>().center = new Vector3(-0.35f, 0, 0f);
		springObjects[2].GetComponent<SphereCollider>().center = new Vector3(0.35f, 0, 0f);
		springObjects[3].GetComponent<SphereCollider>().center = new Vector3(-0.35f, 0, 0f);



		// Compression at which four springs together push with 10 × mass. Example: mass 1000 and
		// springConstant 5000 give 10000 / 20000 = 0.5.
		stableCompression = (10.0f * rb.mass) / (4f * springConstant);

		// localPosition only matches the body's local space when the marker's parent is the
		// Rigidbody's transform.
		rb.centerOfMass = centerOfMassObj.transform.localPosition;

		StartCoroutine(StabiliseInMidAir());

		maxHealth = health;

		numberOfCrashes = 0;

		// Two downward rays 2 units apart along forward turn the car so that forward follows the
		// ground slope and up follows the ground normal under the car.
		if (Physics.Raycast(transform.position + Vector3.up * 10f, Vector3.down, out RaycastHit hit1, 100f, 1 << LayerMask.NameToLayer("Ground")))
		{
			if (Physics.Raycast(transform.position + transform.forward * 2f + Vector3.up * 10f, Vector3.down, out RaycastHit hit2, 100f, 1 << LayerMask.NameToLayer("Ground")))
			{
				transform.LookAt(transform.position + hit2.point - hit1.point, hit1.normal.normalized);
			}
		}
	}

	private void Update()
	{
		if (placeWaypoints)
		{
			// Drops a waypoint, with yaw only, each time the car has moved more than
			// minimumDistanceBetweenWaypoints from the last one.
			if (Vector3.Distance(rb.position, lastWaypointPosition) > minimumDistanceBetweenWaypoints)
			{
				Instantiate(wayPointObj, rb.position, Quaternion.Euler(0f, rb.rotation.eulerAngles.y, 0f), wayPointParent);
				lastWaypointPosition = rb.position;
			}
		}
	}



	private void FixedUpdate()
	{
		ReduceAngularVelocity();

		// Moves a fraction of the way toward the new input each physics step. With
		// inputInterpolation 0.5, a jump from 0 to 1 gives 0.5, then 0.75, then 0.875.
		verticalInput = Mathf.Lerp(verticalInput, carInput.GetVerticalInput(), inputInterpolation);
		horizontalInput = Mathf.Lerp(horizontalInput, carInput.GetHorizontalInput(), inputInterpolation);

		// maxHealth is the health set in the inspector, so regeneration never exceeds the starting
		// value.
		health += healthRegain * Time.fixedDeltaTime;
		if (health > maxHealth)
			health = maxHealth;

		AddSuspensionForces();

		isAirBorn = IsAirBorn();

		PositionWheels();


		AddWheelFriction();

		AddDrivingAndBraking();

		Steer();


		ResetIfOffTrack();
	}

	private void OnCollisionStay(Collision collision)
	{
		// Contacts on this car's sphere colliders are ignored unless the other collider is tagged
		// "Car". Any other contact deals damage on every physics step it lasts.
		if (collision.contacts[0].thisCollider.GetType().Equals(typeof(SphereCollider)) && collision.collider.tag.Equals("Car") == false)
			return;

		DamageCar(collision.impulse.magnitude);
	}


	private void AddSuspensionForces()
	{

		for (int i = 0; i < 4; i++)
		{
			if (Physics.Raycast(springObjects[i].transform.position, -rb.transform.up, out RaycastHit hit, springLength, 1 << LayerMask.NameToLayer("Ground")))
			{
				// Example: springLength 1 and a hit 0.7 away give a compression of 0.3.
				float springCompression = springLength - Vector3.Distance(springObjects[i].transform.position, hit.point);

				if (springCompression < 0)
					springCompression = 0;


				// The push is along world up, and it is added only while the car moves down in its
				// own frame or the spring is past stableCompression.
				if (rb.transform.InverseTransformDirection(rb.velocity).y < 0 || springCompression > stableCompression)
					rb.AddForceAtPosition(Vector3.up * springCompression * springConstant, springObjects[i].transform.position);

				hitPointOfSprings[i] = hit.point;

				if (useEffects && skidmarksController != null)
				{
					if (rb.velocity.magnitude > minimumSpeedForSkidMarks && Vector3.Angle(rb.transform.forward, rb.velocity) > minimumAngleForSkidMarks)
					{
						// The mark is placed one physics step ahead of the hit point along the
						// velocity.
						lastSkid[i] = skidmarksController.AddSkidMark(hit.point + rb.velocity * Time.fixedDeltaTime, hit.normal, 1f, lastSkid[i]);
					}
					else
						lastSkid[i] = -1;
				}
				else
					lastSkid[i] = -1;
			}
			else
			{
				// A miss records a point exactly springLength away, which the later distance
				// checks treat as not touching.
				hitPointOfSprings[i] = springObjects[i].transform.position - rb.transform.up * springLength;
				lastSkid[i] = -1;
			}
		}
				
	}

	private void PositionWheels()
	{
		for (int i = 0; i < 4; i++)
		{
			// The mesh sits one wheel radius above the hit, clamped to 0..wheelMoveability.
			// Example: distance 0.8 and radius 0.3 give 0.5, which moveability 0.4 cuts to 0.4.
			float distance = Vector3.Distance(springObjects[i].transform.position, hitPointOfSprings[i]) - wheelRadius;
			if (distance < 0)
				distance = 0f;
			if (distance > wheelMoveability)
				distance = wheelMoveability;

			wheelMeshes[i].transform.position = springObjects[i].transform.position - rb.transform.up * distance;
		}
	}

	private void AddDrivingAndBraking()
	{
		Vector3 localVelocity = rb.transform.InverseTransformVector(rb.velocity);

		// Get the angle the car's forward direction makes with the horizontal plane
		float angle = Vector3.Angle(rb.transform.forward, new Vector3(rb.transform.forward.x, 0, rb.transform.forward.z));

		// Cosine of the pitch, so drive shrinks on slopes. At 30° of pitch the forces are scaled
		// by about 0.866.
		float alpha = Mathf.Cos(angle * Mathf.Deg2Rad);

		for (int i = 0; i < 4; i++)
		{
			// Adds the force once per touching wheel, so four grounded wheels give four times
			// driveForce.
			if (Vector3.Distance(springObjects[i].transform.position, hitPointOfSprings[i]) < springLength - 0.05f)
			{
				if (verticalInput > 0f)
					rb.AddForceAtPosition(rb.transform.forward * driveForce * verticalInput * alpha, centerOfMassObj.transform.position - rb.transform.up * distanceUnderCOMForForce);

				// verticalInput is negative here, so both forces point backward. brakeForce
				// applies while the car still moves forward, and reverseForce applies otherwise.
				if (verticalInput < 0f && localVelocity.z > 0f)
					rb.AddForceAtPosition(rb.transform.forward * brakeForce * verticalInput * alpha, centerOfMassObj.transform.position - rb.transform.up * distanceUnderCOMForForce);
				else if (verticalInput < 0f && localVelocity.z > 0f == false)
					rb.AddForceAtPosition(rb.transform.forward * reverseForce * verticalInput * alpha, centerOfMassObj.transform.position - rb.transform.up * distanceUnderCOMForForce);

			}
		}
	}

	private void AddWheelFriction()
	{
		Vector3 localVelocity = rb.transform.InverseTransformVector(rb.velocity);

		for (int i = 0; i < 4; i++)
		{
			if (Vector3.Distance(springObjects[i].transform.position, hitPointOfSprings[i]) < springLength - 0.05f)
			{
				// Each force is proportional to the local velocity component, so it acts as
				// damping, added once per touching wheel below the centre of mass.
				rb.AddForceAtPosition(-rb.transform.forward * localVelocity.z * forwardFriction, centerOfMassObj.transform.position - rb.transform.up * distanceUnderCOMForFriction);
				rb.AddForceAtPosition(-rb.transform.right * localVelocity.x * sidewaysFriction, centerOfMassObj.transform.position - rb.transform.up * distanceUnderCOMForFriction);
			}
		}
	}

	private void Steer()
	{
		Vector3 localVelocity = rb.transform.InverseTransformVector(rb.velocity);




		// In the air, turning uses full torque at any speed. On the ground, the sign of local z
		// flips steering when reversing, and below minimumSpeedForNormalTurn the torque scales
		// linearly: speed 5 against a minimum of 10 gives half.
		if (isAirBorn)
		{
			rb.AddTorque(rb.transform.up * horizontalInput * turnTorque);
		}
		else
		{

			if (rb.velocity.magnitude > minimumSpeedForNormalTurn)
			{
				rb.AddTorque(Mathf.Sign(localVelocity.z) * rb.transform.up * horizontalInput * turnTorque);
			}
			else
			{
				float lerpAlpha = rb.velocity.magnitude / minimumSpeedForNormalTurn;
				rb.AddTorque(Mathf.Sign(localVelocity.z) * rb.transform.up * horizontalInput * turnTorque * lerpAlpha);
			}

		}

		// Only meshes 0 and 1 are turned by steering.
		wheelMeshes[0].transform.localRotation = Quaternion.Euler(Vector3.up * horizontalInput * maxWheelAngle);
		wheelMeshes[1].transform.localRotation = Quaternion.Euler(Vector3.up * horizontalInput * maxWheelAngle);
	}

	private void ReduceAngularVelocity()
	{
		Vector3 newAngularV = Vector3.zero;
		// Each world-axis component moves toward 0 by its own factor per step. Example: factor 0.1
		// takes 2 rad/s to 1.8.
		newAngularV.x = Mathf.Lerp(rb.angularVelocity.x, 0, angularLerpTo0.x);
		newAngularV.y = Mathf.Lerp(rb.angularVelocity.y, 0, angularLerpTo0.y);
		newAngularV.z = Mathf.Lerp(rb.angularVelocity.z, 0, angularLerpTo0.z);

		rb.angularVelocity = newAngularV;
	}

	/// <summary>
	/// Runs for the car's lifetime after Start. While airborne, it cuts spin by 1% each physics
	/// step, and after 0.2 s in the air it adds torque on local x and z toward the nearer of 0° or
	/// 360°. Example: pitch 30 gives sign(30 - 180) = -1, a negative torque about local x.
	/// </summary>
	private IEnumerator StabiliseInMidAir()
	{
		// make sure not to add a lot of torque, to quickly, in case of a short jump
		float airBorneTimeBeforeStabilising = 0.2f;

		while (true)
		{
			float timeInAir = 0f;
			while (isAirBorn)
			{
				timeInAir += Time.fixedDeltaTime;
				Vector3 localAngularVelocity = rb.transform.InverseTransformVector(rb.angularVelocity);

				rb.angularVelocity = rb.angularVelocity * 0.99f;

				if (timeInAir > airBorneTimeBeforeStabilising)
				{
					if (Mathf.Sign(rb.rotation.eulerAngles.x - 180f) != Mathf.Sign(localAngularVelocity.x) || (Mathf.Abs(localAngularVelocity.x) < 1f && Mathf.Abs(rb.rotation.eulerAngles.x - 180) > 5))
						rb.AddRelativeTorque(Vector3.right * Mathf.Sign(rb.rotation.eulerAngles.x - 180) * airStabilisingTorque);


					if (Mathf.Sign(rb.rotation.eulerAngles.z - 180f) != Mathf.Sign(localAngularVelocity.z) || (Mathf.Abs(localAngularVelocity.z) < 1f && Mathf.Abs(rb.rotation.eulerAngles.z - 180) > 5))
						rb.AddRelativeTorque(Vector3.forward * Mathf.Sign(rb.rotation.eulerAngles.z - 180) * airStabilisingTorque);
				}

				yield return new WaitForFixedUpdate();
			}

			// While grounded, the loop only waits one physics step between checks.
			yield return new WaitForFixedUpdate();
		}
	}

	private bool IsGrounded()
	{
		for (int i = 0; i < 4; i++)
		{
			if (Vector3.Distance(springObjects[i].transform.position, hitPointOfSprings[i]) >= springLength - 0.025f)
				return false;
		}
		return true;
	}

	/// <summary>
	/// True only when no spring's ray lands within springLength - 0.025.
	/// </summary>
	private bool IsAirBorn()
	{
		for (int i = 0; i < 4; i++)
		{
			if (Vector3.Distance(springObjects[i].transform.position, hitPointOfSprings[i]) < springLength - 0.025f)
				return false;
		}
		return true;
	}

	private void ResetIfOffTrack()
	{
		// The ray goes straight down with no length limit against the "OutsideOfTrack" layer. The
		// huge impulse normally makes the damage exceed any health and starts ResetCar.
		if (Physics.Raycast(rb.position, -Vector3.up, out RaycastHit hit, float.MaxValue, 1 << LayerMask.NameToLayer("OutsideOfTrack")))
		{
			DamageCar(1e9f);
		}
	}

	public float GetRatioOfHealthRemaining()
	{
		float calculation = health / maxHealth;
		// Health can go below zero after a large hit, so the ratio is clamped at 0.
		if (calculation < 0)
			return 0;

		return calculation;
	}

	private IEnumerator ResetCar()
	{
		// The target is the waypoint nearest to where the car was when the reset began.
		Transform targetWaypoint = WaypointSpeeds.singleton.GetNearestWaypointTransform(rb.position);

		if (isPlayerControlled)
			numberOfCrashes += 1;

		Image blackScreen = GameObject.FindGameObjectWithTag("BlackScreen").GetComponent<Image>();
		// Fade time in seconds, counted with Time.deltaTime. Cars not controlled by the player
		// wait out the same fades without touching the screen.
		float duration = 0.7f;

		float fade = 0f;
		while (fade < 1f)
		{
			fade += Time.deltaTime / duration;

			if (isPlayerControlled)
				blackScreen.color = new Color(0, 0, 0, fade);

			yield return null;
		}


		// The car is placed 2 units above the waypoint and takes its rotation.
		rb.transform.position = targetWaypoint.position + Vector3.up * 2f;
		rb.transform.rotation = targetWaypoint.rotation;

		while (true)
		{
			// Any collider on the "Car" layer within 4 units that belongs to another rigidbody
			// counts as occupied. The car then steps 10 units back along its forward, snaps to the
			// nearest waypoint there, and tries again next frame.
			Collider[] cols = Physics.OverlapSphere(rb.position, 4f, 1 << LayerMask.NameToLayer("Car"));
			bool foundColliderNotOnThisCar = false;
			for (int i = 0; i < cols.Length; i++)
			{
				if (cols[i].attachedRigidbody != rb)
				{
					foundColliderNotOnThisCar = true;
					break;
				}
			}


			if (foundColliderNotOnThisCar)
			{
				rb.transform.position = rb.transform.position - rb.transform.forward * 10f;
				targetWaypoint = WaypointSpeeds.singleton.GetNearestWaypointTransform(rb.position);
				rb.transform.position = targetWaypoint.position + Vector3.up * 3f;
				rb.transform.rotation = targetWaypoint.rotation;
			}
			else
				break;

			yield return null;
		}

		// Holds the car still during the fade-in; the constraints are released afterwards.
		rb.constraints = RigidbodyConstraints.FreezeAll;


		fade = 1f;
		while (fade > 0f)
		{
			fade -= Time.deltaTime / duration;

			if (isPlayerControlled)
				blackScreen.color = new Color(0, 0, 0, fade);

			yield return null;
		}

		rb.constraints = RigidbodyConstraints.None;

		health = maxHealth;


		// Clearing this flag lets DamageCar start another reset.
		isResetingCar = false;
	}

	private void DamageCar(float impulseChange)
	{
		// Damage scales with impulse per unit mass, and anything below 0.1 is dropped. Example:
		// impulse 500, mass 1000 and multiplier 1 take 0.5, while impulse 50 gives 0.05 and is
		// ignored.
		float damage = (impulseChange / rb.mass) * damageMultiplier;
		if (damage >= 0.1f)
		{
			health -= damage;
		}


		// The flag ensures a new reset starts only when none is already running.
		if (health <= 0 && !isResetingCar)
		{
			isResetingCar = true;
			StopCoroutine(ResetCar());
			StartCoroutine(ResetCar());
		}
	}

	private void SetActiveAllColliders(bool newState)
	{
		Collider[] cols = GetComponentsInChildren<Collider>();

		foreach (Collider c in cols)
		{
			c.enabled = newState;
		}
	}
}
