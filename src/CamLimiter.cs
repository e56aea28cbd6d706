/*
 * Builds a trigger box at startup, and while the camera's parent overlaps it, hands that parent to
 * MainManager.PushAway together with the position the parent had when it entered.
 */
using UnityEngine;

public class CamLimiter : MonoBehaviour
{

    public float sizex = 10, sizez = 5;

    private Vector3 lastcampoint;

    // Use this for initialization
    void Start()
    {
        BoxCollider b = gameObject.AddComponent<BoxCollider>();
        b.size = new Vector3(sizex, 50, sizez);
        b.isTrigger = true;

        // Unity raises trigger events only when at least one of the two colliders has a Rigidbody,
        // so a frozen kinematic one is added here.
        Rigidbody r = gameObject.AddComponent<Rigidbody>();
        r.isKinematic = true;
        r.useGravity = false;
        r.constraints = RigidbodyConstraints.FreezeAll;
    }

    void OnTriggerEnter(Collider other)
    {
        if (other.transform == MainManager.MainCamera.transform.parent)
        {
            lastcampoint = MainManager.MainCamera.transform.parent.position;
        }
    }

    void OnTriggerStay(Collider other)
    {
        if (other.transform == MainManager.MainCamera.transform.parent)
        {
            MainManager.PushAway(other.transform, lastcampoint);
        }
    }
}
