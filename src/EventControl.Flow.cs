using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public partial class EventControl : MonoBehaviour
{
    /// <summary>
    /// Starts event id: caller becomes call (null when no NPC started it), the game is put in event
    /// state (inevent and minipause set, followers held by the event) and the coroutine EventNNN of
    /// that number runs. The event hands control back itself through EndEvent. A number with no
    /// EventNNN has no scene: it only waits for an open message to close and ends.
    /// An event started while another runs takes the event state over (call is replaced, the
    /// state stays on): the event handing over ends without EndEvent (Event205 to the credits),
    /// and ReloadSave stops the running one first, so the state is given back once, when the
    /// last one ends.
    /// </summary>
    public void StartEvent(int id, NPCControl caller = null)
    {
        call = caller;
        MainManager.instance.inevent = true;
        MainManager.instance.minipause = true;
        MainManager.instance.overridefollower = true;
        MethodInfo ev = GetType().GetMethod("Event" + id, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        if (ev != null)
        {
            StartCoroutine((IEnumerator)ev.Invoke(this, null));
        }
        else
        {
            StartCoroutine(EmptyEvent());
        }
    }

    IEnumerator EmptyEvent()
    {
        while (MainManager.instance.message)
        {
            yield return null;
        }
        EndEvent();
    }

    /// <summary>
    /// The counterpart of StartEvent: leaves event state, gives the followers back to the normal
    /// follow and the player back its control, then runs the end-of-message checks that dialogue
    /// skips while an event is running.
    /// </summary>
    void EndEvent()
    {
        MainManager.instance.inevent = false;
        MainManager.instance.minipause = false;
        MainManager.instance.overridefollower = false;
        if (MainManager.player != null)
        {
            MainManager.player.actioncooldown = 20;
        }
        MainManager.EndOfMessage();
    }

    /// <summary>
    /// Walks every follower (the party behind the player, the extra followers and chompy) back into
    /// the follow line, each one stopping 1 + followoffset short of the spot its leader ends on,
    /// then gives them back to the normal follow unless keepoverride is set. temproutine is set to
    /// null when done, which is what every caller waits for. It always yields once first, so the
    /// null is not overwritten by the caller's own assignment of the returned Coroutine.
    /// </summary>
    public IEnumerator PartyMover(bool keepoverride = false)
    {
        yield return null;
        EntityControl leader = MainManager.player != null ? MainManager.player.entity : null;
        if (leader != null)
        {
            List<EntityControl> line = new List<EntityControl>();
            for (int i = 0; i < MainManager.instance.playerdata.Length; i++)
            {
                if (MainManager.instance.playerdata[i].entity != null && MainManager.instance.playerdata[i].entity != leader)
                {
                    line.Add(MainManager.instance.playerdata[i].entity);
                }
            }
            if (MainManager.map != null)
            {
                if (MainManager.map.tempfollowers != null)
                {
                    line.AddRange(MainManager.map.tempfollowers);
                }
                if (MainManager.map.chompy != null)
                {
                    line.Add(MainManager.map.chompy);
                }
            }
            Dictionary<EntityControl, Vector3> ends = new Dictionary<EntityControl, Vector3>();
            ends[leader] = leader.transform.position;
            for (int i = 0; i < line.Count; i++)
            {
                if (line[i] == null || line[i].following == null)
                {
                    continue;
                }
                Vector3 lead = ends.ContainsKey(line[i].following) ? ends[line[i].following] : line[i].following.transform.position;
                Vector3 pos = line[i].transform.position;
                Vector3 flat = new Vector3(pos.x - lead.x, 0, pos.z - lead.z);
                float keep = 1f + line[i].followoffset;
                if (flat.magnitude > keep)
                {
                    Vector3 target = new Vector3(lead.x, pos.y, lead.z) + flat.normalized * keep;
                    line[i].MoveTowards(target);
                    ends[line[i]] = target;
                }
                else
                {
                    ends[line[i]] = pos;
                }
            }
            while (!MainManager.EntitiesAreNotMoving(line.ToArray()))
            {
                yield return null;
            }
        }
        if (!keepoverride)
        {
            MainManager.instance.overridefollower = false;
        }
        temproutine = null;
    }

    /// <summary>
    /// Event 22 is what ReloadSave starts after tearing down the battle, the party and the map: it
    /// reads the current save slot again, loads its map with a new party, puts the player on the
    /// saved position and the followers behind it, and brings the screen and the map music back.
    /// </summary>
    IEnumerator Event22()
    {
        // One frame lets the destroys of ReloadSave land before the map is built again.
        yield return null;
        LoadData save = (LoadData)MainManager.Load(MainManager.saveslot, false);
        MainManager.LoadMap(save.mapid, true);
        yield return null;
        MainManager.player.transform.position = save.loadpos;
        MainManager.TeleportFollowers(true);
        MainManager.ResetCamera(true);
        MainManager.ChangeMusic();
        yield return null;
        MainManager.FadeOut();
        yield return sec;
        EndEvent();
    }
}
