using UnityEngine;

public class CarPlayerInput : CarInput
{
	[Tooltip("Tilting the device more than this will give an output of one.")]
	public float accelerometerThreshhold;

	/// <summary>
	/// Device tilt x divided by the threshold and clamped to ±1. For example, a threshold of 0.5
	/// and a tilt of 0.25 give 0.5. Arrow keys add on top, so the total can reach ±2.
	/// </summary>
	public override float GetHorizontalInput()
	{
		float result = 0;

		// On a phone...
		result = Input.acceleration.x;
		// Adjust the turn rate to actually be useful
		result /= accelerometerThreshhold;
		if (Mathf.Abs(result) > 1)
			result = Mathf.Sign(result);


		// Fallback controls when testing in the unity editor
		if (Input.GetKey(KeyCode.LeftArrow))
			result -= 1;
		if (Input.GetKey(KeyCode.RightArrow))
			result += 1;

		return result;
	}

	/// <summary>
	/// Accelerates by default. Any touch or the down arrow gives full brake or reverse.
	/// </summary>
	public override float GetVerticalInput()
	{
		if (Input.GetKey(KeyCode.DownArrow))
			return -1.0f;

		else if (Input.touchCount > 0)
			return -1.0f;
		else
			return 1.0f;
	}
}
