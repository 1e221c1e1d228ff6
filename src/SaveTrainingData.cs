/*
 * Records pairs of sensor readings and player controls for training. Ten seconds after Start, a
 * coroutine opens two files. Each physics step until Return is held, it writes every sensor's hit
 * ratio as one input line and the Vertical and Horizontal axes as the matching output line. Every
 * sample is also written mirrored, with sensors in reverse order and horizontal negated, which
 * matches a true mirror only if the sensor array is laid out symmetrically. Line n of one file
 * belongs with line n of the other.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.IO;

public class SaveTrainingData : MonoBehaviour
{
    public Transform[] raycastTransforms;
    /// <summary>
    /// Maximum ray length per sensor, indexed like raycastTransforms.
    /// </summary>
    public float[] lengthOfRaycasts;

    public Rigidbody rb;

    float[] sensorInputs;
    StreamWriter inputWriter;
    StreamWriter outputWriter;



    private void Start() {
        sensorInputs = new float[raycastTransforms.Length];

        StartCoroutine(WriteToFile());
    }


    IEnumerator WriteToFile() {

        yield return new WaitForSeconds(10);

        Debug.Log("Recording data.");

        inputWriter = new StreamWriter("TrainingData/Inputs.txt");
        outputWriter = new StreamWriter("TrainingData/Outputs.txt");

        // Return is checked once per physics step, so it must be held down.
        while(!Input.GetKey(KeyCode.Return)) {
            if(SetInputData()) {
                string inputString = string.Empty;
                for(int i = 0; i < sensorInputs.Length; i++) {
                    inputString += sensorInputs[i];
                    if(i != sensorInputs.Length - 1) inputString += " ";
                }
                inputWriter.WriteLine(inputString);
                outputWriter.WriteLine(Input.GetAxis("Vertical") + " " + Input.GetAxis("Horizontal"));


                inputString = string.Empty;
                for(int i = sensorInputs.Length - 1; i >= 0; i--) {
                    inputString += sensorInputs[i];
                    if(i != 0) inputString += " ";
                }
                inputWriter.WriteLine(inputString);
                outputWriter.WriteLine(Input.GetAxis("Vertical") + " " + (-Input.GetAxis("Horizontal")));
            }

            yield return new WaitForFixedUpdate();
        }


        inputWriter.Close();
        outputWriter.Close();
        Debug.Log("Training data saved.");
    }

    // Closes the files when recording is cut short before Return, so no sample is lost.
    private void OnDestroy() {
        if(inputWriter != null) inputWriter.Close();
        if(outputWriter != null) outputWriter.Close();
    }



    bool SetInputData() {

        for(int i = 0; i < sensorInputs.Length; i++) {
            sensorInputs[i] = GetSensorRatio(raycastTransforms[i], lengthOfRaycasts[i]);
        }

        return true;
    }

    /// <summary>
    /// Returns 1 - distance / maxLength when the ray hits a track edge, so closer walls give larger
    /// values, and 0 when nothing is hit. Example: a maxLength of 20 and a hit at 5 give 0.75.
    /// </summary>
    float GetSensorRatio(Transform raycastTransform, float maxLength) {
        RaycastHit hit;
        if(Physics.Raycast(raycastTransform.position, raycastTransform.forward, out hit, maxLength, 1 << LayerMask.NameToLayer("EdgeOfTrackCollider"))) {
            float dist = Vector3.Distance(raycastTransform.position, hit.point);

            Debug.DrawLine(raycastTransform.position, hit.point);

            return 1 - (dist / maxLength);
        } else {
            Debug.DrawLine(raycastTransform.position, raycastTransform.position + raycastTransform.forward * maxLength);
            return 0;
        }
    }
}
