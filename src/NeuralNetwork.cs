/*
 * A fully connected feed-forward network trained one sample at a time. It is built either randomly
 * from layer sizes or from a text file, and both paths size every array through the three
 * Initialize methods before use. Learn copies a sample into the input layer and target, runs
 * ForwardPropogate, adds the squared error to totalCost, back-propagates, and takes one gradient
 * step with weights and biases clamped to [-1, 1]. Hidden layers use leaky ReLU and the output
 * layer uses tanh. MakeFileOfVariables writes the layout that the file constructor reads.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class NeuralNetwork : MonoBehaviour
{
    
    private int numberOfLayers;
    public int[] nodesPerLayer;

    /// <summary>
    /// weight[layer][curr][next] links node curr of layer to node next of layer + 1; the last
    /// layer's slot stays null.
    /// </summary>
    private float[][][] weight;
    private float[][] bias;

    /// <summary>
    /// Activations per layer, with a[0] holding the input; z holds the sums before activation.
    /// </summary>
    public float[][] a;
    private float[][] z;

    private float[][][] dW;
    private float[][] dB;

    private float[][] dA;
    private float[][] dZ;

    float[] correctOutput;

    public float learnRate = 0.05f;

    /// <summary>
    /// Accumulates across Learn calls and is reset only by callers.
    /// </summary>
    public float totalCost;
    public bool printEveryCost;

    public void CreateNewNetwork(int[] nodeOflayer) {
        numberOfLayers = nodeOflayer.Length;
        nodesPerLayer = new int[numberOfLayers];
        nodeOflayer.CopyTo(nodesPerLayer, 0);


        InitializeWeightsAndBiases();
        InitializeActivationsAndZ();
        InitializeDerivatives();
    }

    /// <summary>
    /// File layout: the layer count on the first line, the node counts on the second, then all
    /// weights in layer, current node, next node order, then all biases, all separated by spaces.
    /// Initialization runs first to allocate the arrays, and the random values are then
    /// overwritten.
    /// </summary>
    public void CreateNewNetwork(string fileName) {
        StreamReader reader = new StreamReader(fileName);

        string line = reader.ReadLine();
        string[] words = line.Split(' ');
        numberOfLayers = int.Parse(words[0]);

        line = reader.ReadLine();
        words = line.Split(' ');
        nodesPerLayer = new int[numberOfLayers];
        for(int i = 0; i < numberOfLayers; i++) {
            nodesPerLayer[i] = int.Parse(words[i]);
        }

        string doc = reader.ReadToEnd();
        // Splitting on spaces leaves the line break attached to the first bias, which float.Parse
        // accepts as leading white space.
        words = doc.Split(' ');
        int index = 0;

        InitializeWeightsAndBiases();
        InitializeActivationsAndZ();
        InitializeDerivatives();

        for(int layer = 0; layer < numberOfLayers - 1; layer++) {
            for(int currNode = 0; currNode < nodesPerLayer[layer]; currNode++) {
                for(int nextNode = 0; nextNode < nodesPerLayer[layer + 1]; nextNode++) {
                    weight[layer][currNode][nextNode] = float.Parse(words[index]);
                    index++;
                }
            }
        }

        for(int layer = 0; layer < numberOfLayers; layer++) {
            for(int node = 0; node < nodesPerLayer[layer]; node++) {
                bias[layer][node] = float.Parse(words[index]);
                index++;
            }
        }

        reader.Close();
    }

    /// <summary>
    /// Every weight and bias starts as a uniform random value in [-0.1, 0.1].
    /// </summary>
    void InitializeWeightsAndBiases() {
        float maxWeight = 0.1f;
        float maxBias = 0.1f;

        weight = new float[numberOfLayers][][];
        for(int layer = 0; layer < numberOfLayers - 1; layer++) {

            weight[layer] = new float[nodesPerLayer[layer]][];

            for(int currNode = 0; currNode < nodesPerLayer[layer]; currNode++) {

                weight[layer][currNode] = new float[nodesPerLayer[layer + 1]];

                for(int nextNode = 0; nextNode < nodesPerLayer[layer+1]; nextNode++) {
                    weight[layer][currNode][nextNode] = Random.Range(-maxWeight, maxWeight);
                }
            }
        }

        bias = new float[numberOfLayers][];
        for(int i = 0; i < numberOfLayers; i++) {

            bias[i] = new float[nodesPerLayer[i]];

            for(int node = 0; node < nodesPerLayer[i]; node++) {
                bias[i][node] = Random.Range(-maxBias, maxBias);
            }
        }
    }

    void InitializeActivationsAndZ() {

        a = new float[numberOfLayers][];
        z = new float[numberOfLayers][];

        for(int i = 0; i < numberOfLayers; i++) {
            a[i] = new float[nodesPerLayer[i]];
            z[i] = new float[nodesPerLayer[i]];
        }
    }

    void InitializeDerivatives() {
        dW = new float[numberOfLayers][][];
        for(int layer = 0; layer < numberOfLayers - 1; layer++) {
            dW[layer] = new float[nodesPerLayer[layer]][];
            for(int currNode = 0; currNode < nodesPerLayer[layer]; currNode++) {
                dW[layer][currNode] = new float[nodesPerLayer[layer + 1]];
            }
        }

        dB = new float[numberOfLayers][];
        dZ = new float[numberOfLayers][];
        dA = new float[numberOfLayers][];
        for(int layer = 0; layer < numberOfLayers; layer++) {
            dB[layer] = new float[nodesPerLayer[layer]];
            dZ[layer] = new float[nodesPerLayer[layer]];
            dA[layer] = new float[nodesPerLayer[layer]];
        }
    }

    public float SigmoidOf(float x) {
        return (1 / (1 + Mathf.Exp(-x)));
    }

    /// <summary>
    /// Negative inputs use tanh's odd symmetry, so exp(-2x) is only taken for x ≥ 0, where it stays
    /// at most 1 and cannot overflow.
    /// </summary>
    public float Tanh(float x) {
        if(x < 0) {
            return -Tanh(-x);
        }
        return (1 - Mathf.Exp(-2 * x))/(1 + Mathf.Exp(-2 * x));
    }

    /// <summary>
    /// Inputs are clamped to [-3, 3], so the result never drops below about 0.01, the value at 3.
    /// </summary>
    public float TanhDerivative(float x) {
        if(x > 3) {
            return TanhDerivative(3);
        }
        if(x < -3) {
            return TanhDerivative(-3);
        }
        return 1 - Mathf.Pow(Tanh(x), 2);
    }

    float LeakyReLu(float x) {
        if(x < 0) {
            return 0.01f * x;
        }
        return x;
    }
    
    float ActivationFunction(float x, int layer) {
        if(layer == numberOfLayers - 1) {
            return Tanh(x);
        }
        return LeakyReLu(x);
    }

    /// <summary>
    /// The leaky ReLU slope is 0.01 below zero and 1 otherwise.
    /// </summary>
    float DerivativeOfActivation(float x, int layer) {
        if(layer == numberOfLayers - 1) {
            return TanhDerivative(x);
        }
        if(x < 0) {
            return 0.01f;
        }
        return 1;
    }

    /// <summary>
    /// input must match the input layer size: a longer array makes CopyTo throw, and a shorter one
    /// leaves stale inputs. The forward pass fills a and z, which the cost and back-propagation
    /// read, and AdjustVariables applies the gradients they leave.
    /// </summary>
    public void Learn(float[] input, float[] output) {
        input.CopyTo(a[0], 0);
        correctOutput = new float[output.Length];
        output.CopyTo(correctOutput, 0);

        ForwardPropogate();
        totalCost += CostFunction();
        if(printEveryCost) {
            Debug.Log(CostFunction());
        }

        BackPropogate();

        AdjustVariables();
    }

    /// <summary>
    /// Each node's z is the weighted sum of the previous layer's activations plus its bias. The
    /// method returns the network's own output array, which the next pass overwrites.
    /// </summary>
    public float[] ForwardPropogate() {
        for(int layer = 0; layer < numberOfLayers - 1; layer++) {
            for(int nextNode = 0; nextNode < nodesPerLayer[layer + 1]; nextNode++) {
                z[layer + 1][nextNode] = 0;
                for(int currNode = 0; currNode < nodesPerLayer[layer]; currNode++) {
                    z[layer + 1][nextNode] += a[layer][currNode] * weight[layer][currNode][nextNode];
                }
                z[layer + 1][nextNode] += bias[layer + 1][nextNode];
                a[layer + 1][nextNode] = ActivationFunction(z[layer + 1][nextNode], layer + 1);
            }
        }

        return a[numberOfLayers - 1];
    }

    /// <summary>
    /// The output layer's error is its activation minus the target. Each layer's dA is freshly
    /// zeroed before its += sums, and dW and dB are overwritten rather than accumulated, so each
    /// Learn call is one stochastic step. At least two layers are needed.
    /// </summary>
    void BackPropogate() {
        int layer = numberOfLayers - 2;
        dA[layer] = new float[nodesPerLayer[layer]];

        for(int nextNode = 0; nextNode < nodesPerLayer[layer + 1]; nextNode++) {
            dZ[layer + 1][nextNode] = a[layer + 1][nextNode] - correctOutput[nextNode];
            dB[layer + 1][nextNode] = dZ[layer + 1][nextNode];
            for(int currNode = 0; currNode < nodesPerLayer[layer]; currNode++) {
                dW[layer][currNode][nextNode] = a[layer][currNode] * dZ[layer+1][nextNode];
                dA[layer][currNode] += weight[layer][currNode][nextNode] * dZ[layer+1][nextNode];
            }
        }

        // Hidden layers multiply the error from the layer above by the activation slope at z.
        for(layer = numberOfLayers - 3; layer > -1; layer--) {
            dA[layer] = new float[nodesPerLayer[layer]];
            for(int nextNode = 0; nextNode < nodesPerLayer[layer + 1]; nextNode++) {
                dZ[layer + 1][nextNode] = DerivativeOfActivation(z[layer + 1][nextNode], layer + 1) * dA[layer + 1][nextNode];
                dB[layer + 1][nextNode] = dZ[layer + 1][nextNode];
                for(int currNode = 0; currNode < nodesPerLayer[layer]; currNode++) {
                    dW[layer][currNode][nextNode] = a[layer][currNode] * dZ[layer + 1][nextNode];
                    dA[layer][currNode] += weight[layer][currNode][nextNode] * dZ[layer + 1][nextNode];
                }
            }
        }
    }

    /// <summary>
    /// Plain gradient descent. Example: a bias of 0.98 with dB -1 and learnRate 0.05 becomes 1.03,
    /// which is clamped to 1. The last layer has biases but no outgoing weights, hence the
    /// continue.
    /// </summary>
    void AdjustVariables() {
        for(int layer = 0; layer < numberOfLayers; layer++) {
            for(int curr = 0; curr < nodesPerLayer[layer]; curr++) {
                float derivative = dB[layer][curr];
                bias[layer][curr] -= derivative * learnRate;
                if(bias[layer][curr] > 1) {
                    bias[layer][curr] = 1;
                }
                else if(bias[layer][curr] < -1) {
                    bias[layer][curr] = -1;
                }



                if(layer == numberOfLayers - 1) continue;

                for(int next = 0; next < nodesPerLayer[layer + 1]; next++) {
                    derivative = dW[layer][curr][next];
                    weight[layer][curr][next] -= derivative * learnRate;
                    if(weight[layer][curr][next] > 1) {
                        weight[layer][curr][next] = 1;
                    }
                    else if(weight[layer][curr][next] < -1) {
                        weight[layer][curr][next] = -1;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Sum of squared differences: a target of (1, 0) against an output of (0.5, 0.2) gives 0.25 +
    /// 0.04 = 0.29.
    /// </summary>
    public float CostFunction() {
        float sum = 0;
        for(int i = 0; i < nodesPerLayer[numberOfLayers - 1]; i++) {
            sum += (correctOutput[i] - a[numberOfLayers - 1][i]) * (correctOutput[i] - a[numberOfLayers - 1][i]);
        }
        return sum;
    }

    /// <summary>
    /// Writes NeuralNets/&lt;n&gt;.txt relative to the working directory, and StreamWriter throws
    /// if that folder does not exist.
    /// </summary>
    public void MakeFileOfVariables(int numberOfGamesPlayed) {
        StreamWriter writer = new StreamWriter("NeuralNets/" + numberOfGamesPlayed + ".txt");

        writer.WriteLine(numberOfLayers);
        for(int layer = 0; layer < numberOfLayers; layer++) {
            writer.Write(nodesPerLayer[layer] + " ");
        }
        writer.WriteLine(string.Empty);

        for(int layer = 0; layer < numberOfLayers - 1; layer++) {
            for(int node = 0; node < nodesPerLayer[layer]; node++) {
                for(int nextnode = 0; nextnode < nodesPerLayer[layer + 1]; nextnode++) {
                    writer.Write(weight[layer][node][nextnode] + " ");
                }
            }
        }

        writer.WriteLine(string.Empty);

        for(int layer = 0; layer < numberOfLayers; layer++) {
            for(int node = 0; node < nodesPerLayer[layer]; node++) {
                writer.Write(bias[layer][node] + " ");
            }
        }

        writer.Close();
    }
}
