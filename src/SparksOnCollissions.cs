/*
 * Spawns spark effects at collision contact points while a car scrapes something faster than a
 * speed threshold. It caps both the sparks made per physics callback and the live sparks this car
 * owns.
 */
using System.Collections.Generic;
using UnityEngine;

public class SparksOnCollissions : MonoBehaviour {

    [Tooltip("The parent gameObject to the sparks.")]
    public Transform sparksParent;
    [Tooltip("The GameObject that creates sparks when created.")]
    public GameObject sparksEffectObj;
    [Tooltip("The rigidBody attached to the car this script is on.")]
    public Rigidbody rb;
    [Tooltip("Sparks are only created if you are going faster than this.")]
    public float threshholdVelocity;
    [Tooltip("This many spark objects can be in the world from this script at the same time.")]
    public int maxNumberOfSparksObjects;
    [Tooltip("How many spark objects can be created by this car per frame.")]
    public int maxNumberOfSparksPerFrame = 1;
    /// <summary>
    /// Holds sparks this component spawned; entries become null-equal once Unity destroys them
    /// elsewhere.
    /// </summary>
    List<GameObject> listOfSparks = new List<GameObject>();
    void Start () {
        sparksParent = GameObject.FindGameObjectWithTag("SparksParent").transform;
    }

    void OnCollisionStay(Collision collision) {
        if (collision.relativeVelocity.magnitude < threshholdVelocity) { return; }
        // A destroyed Unity object compares equal to null, so this prunes dead sparks before the
        // live-count cap is checked. Walking backwards keeps RemoveAt from skipping elements.
        for (int i = listOfSparks.Count - 1; i >= 0; i--) {
            if (listOfSparks[i] == null) {
                listOfSparks.RemoveAt(i);
            }
        }
        int numberOfSparksObjects = 0;
        foreach (ContactPoint contact in collision.contacts) {
            // With maxNumberOfSparksPerFrame 1, the first eligible contact spawns a spark and the
            // next iteration returns.
            if (numberOfSparksObjects == maxNumberOfSparksPerFrame || listOfSparks.Count == maxNumberOfSparksObjects) { return; }
            // Exact type match, so contacts on SphereColliders are skipped but subclasses would
            // not be.
            if (!contact.thisCollider.GetType().Equals(typeof(SphereCollider))) {
                GameObject instance = Instantiate(sparksEffectObj, contact.point, Quaternion.identity, sparksParent);
                // Turns the spark so its forward axis points along the contact normal.
                instance.transform.LookAt(instance.transform.position + contact.normal);
                listOfSparks.Add(instance);
                numberOfSparksObjects += 1;
            }
        }
    }
}
