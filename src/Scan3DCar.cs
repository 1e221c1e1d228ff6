/*
 * Voxelizes whatever colliders lie inside this object's cube-shaped volume on a 126 by 126 by 126
 * grid, then writes the result to a text file. Start copies its position and scale to cubeParent,
 * marks each grid point whose small box overlaps a collider, fills enclosed empty points through
 * IsInsideCar, spawns a visible cube for every filled point and writes the grid out. Afterwards
 * the Up and Down arrows change layerToShow, and RefreshShowingCubes hides every cube whose z
 * index differs from it.
 */
using UnityEngine;
using System.IO;

public class Scan3DCar : MonoBehaviour
{
    [Tooltip("The small cube that will be spawned everywhere inside this gameObejct.")]
    public GameObject cubeToSpawn;

    public Transform cubeParent;

    /// <summary>
    /// Taken from cubeParent's x scale only, so the volume is treated as a cube even if y or z
    /// scale differ.
    /// </summary>
    float lengthOfSide;

    /// <summary>
    /// Each full pass over the grid visits 126³ = 2,000,376 points.
    /// </summary>
    private int cubesPerSide = 126;
    /// <summary>
    /// Indexed [x, y, z]; true where a point touches a collider or was found to be enclosed.
    /// </summary>
    public bool[ , , ] containsCube;
    /// <summary>
    /// Holds the spawned cube for every filled point and null elsewhere.
    /// </summary>
    public GameObject[, ,] smallCubes;

    /// <summary>
    /// A z index; values outside 0 to 125 leave every cube hidden.
    /// </summary>
    public int layerToShow;
    /// <summary>
    /// Passed straight to StreamWriter, so a relative path resolves against the process's working
    /// directory.
    /// </summary>
    public string namesOfTextFile;

    void Start ()
    {
        cubeParent.position = transform.position;
        cubeParent.localScale = transform.localScale;
        lengthOfSide = cubeParent.localScale.x;
        // Half-extents of one grid cell for OverlapBox; for example lengthOfSide 2 gives a cell of
        // 2/126 ≈ 0.0159 and half-extents ≈ 0.0079.
        Vector3 smallCubeSize = new Vector3((lengthOfSide / cubesPerSide) * 0.5f, (lengthOfSide / cubesPerSide) * 0.5f, (lengthOfSide / cubesPerSide) * 0.5f);

        containsCube = new bool[cubesPerSide, cubesPerSide, cubesPerSide];
        smallCubes = new GameObject[cubesPerSide, cubesPerSide, cubesPerSide];

        for(int i = 0; i < cubesPerSide; i++)
        {
            for(int j = 0; j < cubesPerSide; j++)
            {
                for(int k = 0; k < cubesPerSide; k++)
                {
                    Vector3 positionOfSmallCube = GetPositionOfSmallCube(i, j, k);

                    // No layer mask is passed, so a collider on any layer marks the point.
                    if(Physics.OverlapBox(positionOfSmallCube, smallCubeSize, Quaternion.identity).Length > 0)
                    {
                        containsCube[i, j, k] = true;
                    }
                }
            }
        }

        //Fill up the insides (without cubes) of the car with cubes
        for(int i = 0; i < cubesPerSide; i++)
        {
            for(int j = 0; j < cubesPerSide; j++)
            {
                for (int k = 0; k < cubesPerSide; k++)
                {
                    // The fill pass reads the same array it writes, so points filled earlier in
                    // the scan already count as walls for later points.
                    if (!containsCube[i, j, k])
                    {
                        if(IsInsideCar(i, j, k))
                        {
                            containsCube[i, j, k] = true;
                        }
                    }
                }
            }
        }

        CreateCubes();

        PrintCarAsStringInformation();
    }

    //Create the cubes that represent the spaces that the car is in.
    private void CreateCubes()
    {
        for(int i = 0; i < cubesPerSide; i++)
        {
            for (int j = 0; j < cubesPerSide; j++)
            {
                for (int k = 0; k < cubesPerSide; k++)
                {
                    if(containsCube[i, j, k])
                    {
                        Vector3 positionOfSmallCube = GetPositionOfSmallCube(i, j, k);
                        smallCubes[i, j, k] = Instantiate(cubeToSpawn, positionOfSmallCube, Quaternion.identity, cubeParent);
                        // Scale is local to cubeParent, so the visible cube's size also follows
                        // cubeParent's scale.
                        smallCubes[i, j, k].transform.localScale = (new Vector3(0.5f, 0.5f, 0.5f) / cubesPerSide);
                    }
                }
            }
        }
    }

    //Creates a line from (0, lengthOfSide/2, 0) to (0, -lengthOfSide/2, 0). Can be used for reference to calculate what layer cubes are on.
    private void CreateReferenceCubes()
    {
        // Walks every z index at the middle x and y index (63), halving cubes that exist and
        // spawning half-size ones where none do.
        for(int i = 0; i < cubesPerSide; i++)
        {
            // A Unity object tests false when null or destroyed, so empty grid slots fall through
            // to the spawning branch.
            if(smallCubes[cubesPerSide/2, cubesPerSide/2, i])
            {
                smallCubes[cubesPerSide / 2, cubesPerSide / 2, i].transform.localScale = smallCubes[cubesPerSide / 2, cubesPerSide / 2, i].transform.localScale / 2.0f;
            }
            else
            {
                Vector3 positionOfSmallCube = GetPositionOfSmallCube(cubesPerSide / 2, cubesPerSide / 2, i);
                smallCubes[cubesPerSide / 2, cubesPerSide / 2, i] = Instantiate(cubeToSpawn, positionOfSmallCube, Quaternion.identity, cubeParent);
                smallCubes[cubesPerSide / 2, cubesPerSide / 2, i].transform.localScale = (new Vector3(0.5f, 0.5f, 0.5f) / cubesPerSide) / 2.0f;
            }
        }
    }

    void Update()
    {
        if(Input.GetKeyDown(KeyCode.UpArrow))
        {
            // Not clamped; the up and down keys simply step the shown z index.
            layerToShow++;
            RefreshShowingCubes();
        }
        if (Input.GetKeyDown(KeyCode.DownArrow))
        {
            layerToShow--;
            RefreshShowingCubes();
        }
    }

    //Set so that cubes on layerToShow is the only one that is shown
    private void RefreshShowingCubes()
    {
        for(int i = 0; i < cubesPerSide; i++)
        {
            for (int j = 0; j < cubesPerSide; j++)
            {
                for (int k = 0; k < cubesPerSide; k++)
                {
                    if (smallCubes[i, j, k])
                    {
                        // Only the renderer is toggled; the cube objects themselves stay active.
                        smallCubes[i, j, k].GetComponent<MeshRenderer>().enabled = (k == layerToShow);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Spreads indices 0 to 125 across the whole edge by dividing by 125; with center 0 and
    /// lengthOfSide 2, x = 0 gives -1 and x = 125 gives +1, a spacing of 0.016.
    /// </summary>
    private Vector3 GetPositionOfSmallCube(int x, int y, int z)
    {
        Vector3 positionOfCenter = cubeParent.position;
        Vector3 positionOfSmallCube = new Vector3(positionOfCenter.x - lengthOfSide / 2.0f + ((float)x / (cubesPerSide - 1)) * lengthOfSide,
                                                  positionOfCenter.y - lengthOfSide / 2.0f + ((float)y / (cubesPerSide - 1)) * lengthOfSide,
                                                  positionOfCenter.z - lengthOfSide / 2.0f + ((float)z / (cubesPerSide - 1)) * lengthOfSide);
        return positionOfSmallCube;
    }

    //Shoot five rays in different direction to figure out if the cube is in the car. Return true if it is, false otherwise.
    private bool IsInsideCar(int x, int y, int z)
    {
        // Points on the grid's border can never be enclosed, and returning early also keeps the
        // scans below in range.
        if(x == 0 || y == 0 || z == 0)
        {
            return false;
        }
        if(x == cubesPerSide - 1 || y == cubesPerSide - 1 || z == cubesPerSide - 1)
        {
            return false;
        }

        //------
        bool foundOne = false;
        // Walks -x, +x, +y, -z and +z from the point; it counts as inside only if each of these
        // five walks meets a filled point, and the -y direction is not checked.
        for (int i = x - 1; i >= 0; i--)
        {
            if(containsCube[i, y, z])
            {
                foundOne = true;
                break;
            }
        }
        if(!foundOne)
        {
            return false;
        }
        //--------
        foundOne = false;
        for (int i = x + 1; i < cubesPerSide; i++)
        {
            if (containsCube[i, y, z])
            {
                foundOne = true;
                break;
            }
        }
        if (!foundOne)
        {
            return false;
        }
        //------
        foundOne = false;
        for (int i = y + 1; i < cubesPerSide; i++)
        {
            if (containsCube[x, i, z])
            {
                foundOne = true;
                break;
            }
        }
        if (!foundOne)
        {
            return false;
        }
        //------
        foundOne = false;
        for (int i = z - 1; i >= 0; i--)
        {
            if (containsCube[x, y, i])
            {
                foundOne = true;
                break;
            }
        }
        if (!foundOne)
        {
            return false;
        }
        //------
        foundOne = false;
        for (int i = z + 1; i < cubesPerSide; i++)
        {
            if (containsCube[x, y, i])
            {
                foundOne = true;
                break;
            }
        }
        if (!foundOne)
        {
            return false;
        }
        return true;
    }

    //Printing the car as a string of numbers, so that I can import the car's hitbox to Matlab
    private void PrintCarAsStringInformation()
    {
        // Opens the file for writing, replacing any earlier contents.
        StreamWriter writer = new StreamWriter(namesOfTextFile);
        for(int i = 0; i < cubesPerSide; i++)
        {
            // Each z index gets its own "NewLayer" line, followed by one line of filled points.
            writer.WriteLine("NewLayer");
            for (int j = 0; j < cubesPerSide; j++)
            {
                for(int k = 0; k < cubesPerSide; k++)
                {
                    if(containsCube[j, k, i])
                    {
                        // Writes the x and y index of each filled point as space-separated pairs
                        // on the current line.
                        writer.Write(j + " " + k + " ");
                    }
                }
            }
            writer.WriteLine();
        }
        writer.Close();
    }
}
