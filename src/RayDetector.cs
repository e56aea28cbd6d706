/*
 * Sets the parent EntityControl's hitwall flag while this trigger overlaps colliders on layers 8,
 * 10 or 13. For the player outside an event, it casts a one-unit ray forward and clears hitwall
 * when the surface faces along a positive axis.
 */
using UnityEngine;

public class RayDetector : MonoBehaviour
{
    EntityControl entity;
    bool player;
    void Start()
    {
        entity = GetComponentInParent<EntityControl>();
        player = entity.tag == "Player";
    }

    bool CheckWall(Vector3 n)
    {
        // This is true only when the normal lies within 0.05 of +Y, +X or +Z: a floor normal
        // (0,1,0) passes, while (-1,0,0) fails.
        return n.y >= 0.95f && Mathf.Abs(n.x) < 0.05f && Mathf.Abs(n.z) < 0.05f || n.x >= 0.95f && Mathf.Abs(n.y) < 0.05f && Mathf.Abs(n.z) < 0.05f || n.z >= 0.95f && Mathf.Abs(n.x) < 0.05f && Mathf.Abs(n.y) < 0.05f;
    }

    private void OnTriggerStay(Collider other)
    {
        if(other.gameObject.layer == 8 || other.gameObject.layer == 10 || other.gameObject.layer == 13)
        {
            // Respawn-tagged colliders are skipped here, but leaving one still clears hitwall in
            // OnTriggerExit.
            if (entity != null && other.tag != "Respawn")
            {
                if (player && !MainManager.instance.inevent)
                {
                    RaycastHit ray;
                    if (entity.animstate != 116 && Physics.Raycast(transform.position, transform.forward, out ray, 1f, 9216 + 256) && ray.transform != null)
                    {
                        entity.hitwall = !CheckWall(ray.normal);
                    }
                    else
                    {
                        // A missed ray, or animstate 116, counts as hitting a wall.
                        entity.hitwall = true;
                    }
                }
                else
                    entity.hitwall = true;
            }
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if (other.gameObject.layer == 8 || other.gameObject.layer == 10 || other.gameObject.layer == 13)
        {
            if (entity != null)
            {
                // Leaving any matching collider clears the flag, even while another one still
                // overlaps.
                entity.hitwall = false;
            }
        }
    }
}
