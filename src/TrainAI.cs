/*
 * Trains the network on the paired Inputs and Outputs text files. Start builds a 12-30-30-2
 * network, saves its initial state, and starts Train. Each pass shuffles the line order, feeds
 * each well-formed line pair to Learn, then records the pass's total cost and starts the next
 * pass. Lines at the same index in the two files must belong together.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TrainAI : MonoBehaviour
{
    public TextAsset inputData;
    public TextAsset outputData;

    public int trainingIterations;

    public NeuralNetwork neuralNet;

    public List<float> totalCosts;

    public bool printNetworkAtEndOfBatch;

    private void Start() {

        neuralNet.CreateNewNetwork(new int[] { 12, 30, 30, 2 });
        neuralNet.MakeFileOfVariables(totalCosts.Count);

        StartCoroutine(Train());
    }

    IEnumerator Train() {


        neuralNet.totalCost = 0;


        // Splitting on '\n' can leave '\r' at line ends, which float.Parse accepts as trailing
        // white space.
        string[] inputLines = inputData.ToString().Split('\n');
        string[] outputLines = outputData.ToString().Split('\n');

        float prevTime = Time.realtimeSinceStartup;

        int[] indexToUse = new int[inputLines.Length];
        for(int i = 0; i < indexToUse.Length; i++) {
            indexToUse[i] = i;
        }

        // shuffling
        for(int i = indexToUse.Length - 1; i >= 0; i--) {
            int randomIndex = Random.Range(0, i + 1);
            int temp = indexToUse[i];
            indexToUse[i] = indexToUse[randomIndex];
            indexToUse[randomIndex] = temp;
        }

        // learning
        for(int i = 0; i < inputLines.Length; i++) {

            string[] inputWords = inputLines[indexToUse[i]].Split(' ');

            // Lines without exactly twelve tokens, such as a trailing empty line, are skipped but
            // still counted in trainingIterations.
            if(inputWords.Length == neuralNet.nodesPerLayer[0]) {
                string[] outputWords = outputLines[indexToUse[i]].Split(' ');

                float[] nextInputs = new float[] { float.Parse(inputWords[0]), float.Parse(inputWords[1]), float.Parse(inputWords[2]), float.Parse(inputWords[3]),
                    float.Parse(inputWords[4]), float.Parse(inputWords[5]), float.Parse(inputWords[6]), float.Parse(inputWords[7]), float.Parse(inputWords[8]),
                    float.Parse(inputWords[9]), float.Parse(inputWords[10]), float.Parse(inputWords[11])};

                float[] nextOutputs = new float[] { float.Parse(outputWords[0]), float.Parse(outputWords[1]) };

                neuralNet.Learn(nextInputs, nextOutputs);
            }


            trainingIterations++;

            float currentTime = Time.realtimeSinceStartup;

            // Yields about once a second of real time so frames can render during a long pass.
            if(currentTime - prevTime > 1) {
                prevTime = currentTime;

                Debug.Log("i == " + i);
                Debug.Log("cost == " + neuralNet.CostFunction());
                yield return null;
            }
        }

        totalCosts.Add(neuralNet.totalCost);
        if(printNetworkAtEndOfBatch) {
            neuralNet.MakeFileOfVariables(totalCosts.Count);
        }

        // Each pass resets totalCost at its start. The next pass starts a frame later, so passes
        // that never yield don't nest without end.
        yield return null;
        StartCoroutine(Train());
    }
}
