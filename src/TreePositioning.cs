/*
 * Drops this object onto the Ground layer below it, adding a fixed offset and a random yaw.
 */
using UnityEngine;

public class TreePositioning : MonoBehaviour {

    [Tooltip("How to change the position of the tree so that it stands on the ground.")]
    [SerializeField]
    private Vector3 displaceMentFromHit;

    private void Start ()
    {
        // Casts from 100 units above; with no hit, the object stays put.
        if(Physics.Raycast(transform.position + Vector3.up * 100.0f, Vector3.down, out RaycastHit hit, 10000.0f, 1 << LayerMask.NameToLayer("Ground")))
        {
            transform.position = hit.point + displaceMentFromHit;
            transform.rotation = Quaternion.Euler(0.0f, Random.Range(0, 360), 0.0f);
        }
    }

}
