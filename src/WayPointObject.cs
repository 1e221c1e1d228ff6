using UnityEngine;

public class WayPointObject : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        RaycastHit hit;

        // Casts from 1000 units above to drop the waypoint onto the Ground layer. Without a hit,
        // the waypoint stays where it is.
        if(Physics.Raycast(transform.position + Vector3.up * 1000, -Vector3.up, out hit, float.MaxValue, 1 << LayerMask.NameToLayer("Ground"))) {
            transform.position = hit.point;
        }
    }
}
