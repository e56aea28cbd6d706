/*
 * A trigger zone: with onlyrock set, a PushRock-tagged object entering makes the DeadLanderOmega
 * with this id look by setoffset; otherwise the player entering makes id the active one.
 */
using UnityEngine;

public class DeadLanderZones : MonoBehaviour
{
    public bool onlyrock;
    public Vector3 setoffset;
    public int id;
    private void OnTriggerEnter(Collider other)
    {
        if (onlyrock)
        {
            if (other.tag=="PushRock")
            {
                DeadLanderOmega.GetOmega(id).ForceLook(setoffset);
            }
        }
        else if (MainManager.player != null && MainManager.player.transform == other.transform)
        {
            DeadLanderOmega.activeid = id;
        }
    }

    }
