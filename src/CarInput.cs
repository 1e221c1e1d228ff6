/*
 * Abstract source of steering and throttle that CarController polls each physics step.
 */
using UnityEngine;

public abstract class CarInput : MonoBehaviour
{
	public abstract float GetHorizontalInput();
	public abstract float GetVerticalInput();
}
