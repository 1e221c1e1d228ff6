// Stand-in for the skid-mark manager that CarController finds on the object tagged SkidMarksController.
using UnityEngine;

/// <summary>
/// Keeps skid marks in a fixed ring. Each mark links to the last one of its strip, so a strip can
/// be drawn as joined segments; the oldest mark is overwritten when the ring is full.
/// </summary>
public class Skidmarks : MonoBehaviour
{
    private struct Mark
    {
        public Vector3 position;
        public Vector3 normal;
        public float intensity;
        public int lastIndex;
    }

    public int maxMarks = 1024;
    public int numberOfMarks;

    private Mark[] marks;
    private int nextIndex;

    public int AddSkidMark(Vector3 pos, Vector3 normal, float intensity, int lastIndex)
    {
        if (marks == null)
            marks = new Mark[maxMarks];
        int index = nextIndex;
        marks[index] = new Mark { position = pos, normal = normal, intensity = Mathf.Clamp01(intensity), lastIndex = lastIndex };
        nextIndex = (nextIndex + 1) % marks.Length;
        if (numberOfMarks < marks.Length)
            numberOfMarks++;
        return index;
    }
}
