/*
 * Measures a car's turning diameter. The car drives straight at full throttle until it is faster
 * than 150 km/h (about 41.7 m/s), then turns at -1 horizontal. When the Vector3.Angle between its
 * heading and +z has climbed and first falls again, the car is on the far side of its circle, and
 * the x offset from the start is taken as the diameter. Space logs the value, adds 2000 turn
 * torque and resets the car.
 */
using UnityEngine;

public class SetHowGoodCarIs : CarInput
{
    Rigidbody rb;
    CarController carController;

    float startX;
    Vector3 startPosition;

    float turnDiamter = 0;
    float prevAngleOfTurn = 0;

    float totalTimeTaken = 0;

    bool printedAccelerationTime = false;
    float accelerationTime;

    float maxSpeed;

    bool acceleratePhase = true;

    bool spacePressed;

    // Start is called before the first frame update
    void Start()
    {
        rb = GetComponent<Rigidbody>();
        carController = GetComponent<CarController>();
        int multiplier = 50;
        // startX uses the x the car will have after the scaling below.
        startX = rb.position.x * multiplier;
        transform.position *= multiplier;
        startPosition = rb.position;
        carController.turnTorque += 8000;
    }

    // The key is caught each rendered frame, since a frame may run no physics step.
    private void Update() {
        spacePressed |= Input.GetKeyDown(KeyCode.Space);
    }

    private void FixedUpdate() {
        if(rb.velocity.magnitude > 150.0f * 1000 / 3600) {
            acceleratePhase = false;
        }

        Vector3 velocityNoHeight = rb.velocity;
        velocityNoHeight.y = 0;

        float angle = Vector3.Angle(velocityNoHeight, Vector3.forward);

        if(angle < prevAngleOfTurn && turnDiamter == 0) {
            turnDiamter = Mathf.Abs(rb.position.x - startX);
        }

        // Headings of 10 degrees or less are ignored, so straight-line wobble never sets
        // prevAngleOfTurn or allows a reset.
        if(angle > 10)
            prevAngleOfTurn = angle;

        if(spacePressed && prevAngleOfTurn > 10) {
            Debug.Log("name = " + rb.name + ", turnDiameter = " + turnDiamter);
            carController.turnTorque += 2000;
            rb.transform.position = startPosition;
            rb.transform.rotation = Quaternion.identity;
            rb.velocity = Vector3.zero;
            rb.angularVelocity = Vector3.zero;
            prevAngleOfTurn = 0;
            turnDiamter = 0;
            acceleratePhase = true;
        }
        spacePressed = false;
    }

    public override float GetHorizontalInput() {
        if(acceleratePhase) return 0;
        else return -1;
    }

    public override float GetVerticalInput() {
        return 1;
    }
}
