/*
 * Scripted event coroutines on EventControl, run as Unity coroutines. Each one drives dialogue
 * through MainManager.SetText, waits while MainManager.instance.message is set, and ends with
 * EndEvent. Event134 is a menu that toggles a follow state in flag 402, and can store one held
 * item in flagvar[56] or hand it back; after following starts or stops it reloads the map and uses
 * ChangeInside to reopen an interior. Event135, Event136 and Event137 are cutscenes that move
 * entities, animate transforms and set flags in the shared MainManager.instance state; Event137
 * also runs a battle and waits for it to finish. Most animations share one loop: a counter a grows
 * by TieFramerate(1) each frame until it passes t + 1, and because Vector3.Lerp clamps a / t, the
 * last frame lands exactly on the target.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public partial class EventControl : MonoBehaviour
{
    /// <summary>
    /// Picks one of three dialogues from flag 402 and the current map, and may set follow. When
    /// follow ends up true, the follow state flips and the map is reloaded.
    /// </summary>
    IEnumerator Event134()
    {
		bool follow = false;
		// Runs when following is off and this map's matching flag (403 for BugariaMainPlaza, 405
		// for HoneycombsLab) is clear. The only effect is a message, so follow stays false and
		// nothing changes.
		if (!MainManager.instance.flags[402] && (MainManager.map.mapid == MainManager.Maps.BugariaMainPlaza && !MainManager.instance.flags[403] || MainManager.map.mapid == MainManager.Maps.HoneycombsLab && !MainManager.instance.flags[405]))
		{
			MainManager.instance.StartCoroutine(MainManager.SetText("|boxstyle,4||spd,0|" + MainManager.commondialogue[137], true, Vector3.zero, null, null));
			while (MainManager.instance.message) { yield return null; }
		}
		else if (MainManager.instance.flags[402])
		{
			// While following is on, a yes/no prompt asks whether to stop. Option 0 is the first
			// answer and sets follow, which later clears flag 402.
			MainManager.instance.StartCoroutine(MainManager.SetText("|boxstyle,4||spd,0|" + MainManager.commondialogue[136] + "|prompt,yesno,-11,-11|", true, Vector3.zero, null, null));
			while (MainManager.instance.message) { yield return null; }
			if (MainManager.instance.option == 0) { follow = true; }
		}
		else
		{
			// Gathers which of the five listed item ids are in items[1], in the fixed order
			// checked here. Duplicates in the inventory still add each id once.
			List<int> ribbons = new List<int>();
			if (MainManager.instance.items[1].Contains(94)) { ribbons.Add(94); }
			if (MainManager.instance.items[1].Contains(168)) { ribbons.Add(168); }
			if (MainManager.instance.items[1].Contains(169)) { ribbons.Add(169); }
			if (MainManager.instance.items[1].Contains(170)) { ribbons.Add(170); }
			if (MainManager.instance.items[1].Contains(185)) { ribbons.Add(185); }
			// With none of those items held and nothing stored (flag 404 clear), the only offer is
			// a yes/no prompt to start following.
			if (ribbons.Count == 0 && !MainManager.instance.flags[404])
			{
				MainManager.instance.StartCoroutine(MainManager.SetText("|boxstyle,4||spd,0|" + MainManager.commondialogue[130] + "|prompt,yesno,-11,-11|", true, Vector3.zero, null, null));
				while (MainManager.instance.message) { yield return null; }
				if (MainManager.instance.option == 0) { follow = true; }
			}
			else
			{
				// Otherwise a two-option map prompt is shown. The value passed in the second slot
				// is picked by flag 404, so the text of the second option follows whether an item
				// is already stored.
				MainManager.instance.StartCoroutine(MainManager.SetText("|boxstyle,4||spd,0|" + MainManager.commondialogue[131] + "|prompt,map,2,3,-11,-11,-11,-135," + (MainManager.instance.flags[404] ? -134 : -133) + ",-136|", true, Vector3.zero, null, null));
				while (MainManager.instance.message) { yield return null; }
				switch (MainManager.instance.option)
				{
					case 0:
						follow = true;
						break;
					case 1:
						// When an item is already stored, option 1 returns it. A stored id of 0 is
						// treated as id 94, so a flagvar[56] that was never written still gives an
						// item back.
						if (MainManager.instance.flags[404])
						{
							if (MainManager.instance.flagvar[56] == 0) { MainManager.instance.items[1].Add(94); }
							else { MainManager.instance.items[1].Add(MainManager.instance.flagvar[56]); }
							MainManager.instance.flags[404] = false;
						}
						else
						{
							// With several candidates, a list prompt is built from the count, one
							// -11 per entry, then each item's name from itemdata. For two items,
							// the choice string is "2,-11,-11,@NameA,@NameB," and then "none" is
							// appended.
							if (ribbons.Count > 1)
							{
								string choice = ribbons.Count + ",";
								for (int l = 0; l < ribbons.Count; l++) { choice += "-11,"; }
								for (int l = 0; l < ribbons.Count; l++) { choice += "@" + MainManager.itemdata[0, ribbons.ToArray()[l], 0] + ","; }
								MainManager.instance.StartCoroutine(MainManager.SetText("|boxstyle,4||spd,0|" + MainManager.commondialogue[174] + "|prompt,map,0," + choice + "none|", true, Vector3.zero, null, null));
								while (MainManager.instance.message) { yield return null; }
							}
							else { MainManager.instance.option = 0; }
							// The selected index maps straight into the ribbons list. The item is
							// taken out of items[1] and its id is kept in flagvar[56], with flag
							// 404 marking that something is stored.
							int a = ribbons.ToArray()[MainManager.instance.option];
							MainManager.instance.items[1].Remove(a);
							MainManager.instance.flagvar[56] = a;
							MainManager.instance.flags[404] = true;
						}
						break;
				}
			}
		}
		if (follow)
		{
			// Toggles following. When it turns off, only the flag for the map it ended on is set,
			// so talking here again hits the first branch. When it turns on, both are cleared.
			MainManager.instance.flags[402] = !MainManager.instance.flags[402];
			if (!MainManager.instance.flags[402])
			{
				MainManager.instance.flags[403] = MainManager.map.mapid == MainManager.Maps.BugariaMainPlaza;
				MainManager.instance.flags[405] = MainManager.map.mapid == MainManager.Maps.HoneycombsLab;
			}
			else
			{
				MainManager.instance.flags[403] = false;
				MainManager.instance.flags[405] = false;
			}
			MainManager.FadeIn();
			// The map reload happens only after the 0.75 s fade-in, so it stays hidden behind the
			// fade.
			yield return new WaitForSeconds(0.75f);
			MainManager.LoadMap();
			yield return halfsec;
			// After the reload on BugariaMainPlaza, interior 1 is opened again using entity 4's
			// NPC data as the door.
			if (MainManager.map.mapid == MainManager.Maps.BugariaMainPlaza) { ChangeInside(1, MainManager.GetEntity(4).npcdata); }
			MainManager.FadeOut();
			yield return halfsec;
		}
		yield return null;
		EndEvent();
	}

	/// <summary>
	/// Switches the active interior to insideid, or closes it when insideid is -1. Camera limits
	/// and interior refresh are applied for the given door before any visuals change.
	/// </summary>
	void ChangeInside(int insideid, NPCControl door)
	{
		// The previous id is kept because the close branch animates the interior that was open.
		// That branch requires previnside to be a valid index into insides.
		int previnside = MainManager.instance.insideid;
		MainManager.instance.insideid = insideid;
		MainManager.map.SetTCLimits(door);
		MainManager.map.RefreshInsides(true, door);
		// Opening plays StayOpen if an Animator exists and turns on every child Renderer. It then
		// activates only the chosen interior and deactivates all the others.
		if (insideid > -1)
		{
			Animator animator = MainManager.map.insides[insideid].GetComponent<Animator>();
			if (animator != null) { animator.Play("StayOpen"); }
			Renderer[] renderer = MainManager.map.insides[insideid].GetComponentsInChildren<Renderer>();
			for (int i = 0; i < renderer.Length; i++) { renderer[i].enabled = true; }
			for (int i = 0; i < MainManager.map.insides.Length; i++) { MainManager.map.insides[i].SetActive(insideid == i); }
		}
		else
		{
			Animator animator = MainManager.map.insides[previnside].GetComponent<Animator>();
			if (animator != null) { animator.Play("StayClose"); }
			MainManager.map.RefreshInsides(false, door);
		}
		// HideRenders runs last in both branches, after the active interiors have been set.
		MainManager.map.HideRenders();
	}

    /// <summary>
    /// Cutscene that removes item 38, gathers the characters, pulses two swamp map objects, and
    /// drops a spinning item-38 sprite that turns into a newly created Chompy entity. It then sets
    /// flags 341 and 405 and reloads the map.
    /// </summary>
    IEnumerator Event135()
    {
        // Sets flagstring[9] from menu text and waits out any open message before the item is
        // taken.
        MainManager.instance.flagstring[9] = MainManager.menutext[191];
        while (MainManager.instance.message) { yield return null; }
        MainManager.instance.items[1].Remove(38);
        MainManager.instance.StartCoroutine(MainManager.SetText("|align,right,true||anim,caller,Idle||face,caller,-1|" + MainManager.map.dialogues[11], true, Vector3.zero, call.transform, call));
        while (MainManager.instance.message) { yield return null; }
        EntityControl[] entities = MainManager.GetEntities(new int[2] { 0, 2 });
        EntityControl[] party = MainManager.GetPartyEntities(true);
        entities[1].alwaysactive = true;
        // Entity 2 walks to a spot offset from entity 0, and the event waits until its forcemove
        // clears before talking.
        entities[1].MoveTowards(entities[0].transform.position + new Vector3(-2f, 0, -0.5f));
        while (entities[1].forcemove) { yield return null; }
        MainManager.instance.StartCoroutine(MainManager.SetText(MainManager.map.dialogues[12], true, Vector3.zero, entities[1].transform, call));
        while (MainManager.instance.message) { yield return null; }
        MainManager.SetCamera(null, new Vector3(-2.5f, 0, 3), 0.03f);
        entities[0].gameObject.layer = 9;
        entities[0].speed = 4;
        entities[0].MoveTowards(-2.55f, 2.3f);
        entities[1].MoveTowards(-6.5f, 0.5f);
        party[0].MoveTowards(-0.75f, 1.15f);
        party[1].MoveTowards(0.8f, 1.15f);
        party[2].MoveTowards(2f, 1.15f);
        // Waits until both the two event entities and the party have stopped, so the facing
        // changes below are not overridden mid-walk.
        while (!MainManager.EntitiesAreNotMoving(entities) || !MainManager.PartyIsNotMoving()) { yield return null; }
        for (int i = 0; i < entities.Length; i++) { entities[i].flip = true; }
        for (int i = 0; i < party.Length; i++)
        {
            party[i].backsprite = false;
            party[i].flip = false;
        }
        MainManager.instance.StartCoroutine(MainManager.SetText(MainManager.map.dialogues[19], true, Vector3.zero, entities[0].transform, call));
        while (MainManager.instance.message) { yield return null; }
        entities[0].flip = false;
        yield return halfsec;
        Transform[] swampobj = MainManager.map.GetChilds(new int[2] { 3, 2 });
        SpriteBounce spritebounce = swampobj[0].GetComponent<SpriteBounce>();
        // SpriteBounce is turned off while this coroutine writes localScale directly, and turned
        // back on once the pulse is done.
        spritebounce.enabled = false;
        float a = 0;
        float t = 30;
        MainManager.PlaySound("ChompyVAT");
        // Grows x and y from 1 to 1.15 over t = 30 steps while z stays at 0.75.
        do
        {
            swampobj[0].localScale = Vector3.Lerp(new Vector3(1, 1, 0.75f), new Vector3(1.15f, 1.15f, 0.75f), a / t);
            a += MainManager.TieFramerate(1);
            yield return null;
        } while (a < t + 1);
        // Two 20-step passes, each starting from the current scale. Pass 0 goes to (1,1,1) and
        // pass 1 back to (1,1,0.75).
        for (int i = 0; i < 2; i++)
        {
            Vector3 startscale = swampobj[0].localScale;
            a = 0f; t = 20f;
            do
            {
                swampobj[0].localScale = Vector3.Lerp(startscale, new Vector3(1f, 1f, i == 0 ? 1f : 0.75f), a / t);
                a += MainManager.TieFramerate(1);
                yield return null;
            } while (a < t + 1);
        }
        yield return halfsec;
        spritebounce.enabled = true;
        // From here the second object is its child at index 1. It swells to 1.25 and then returns
        // to 1, again in two 20-step passes.
        swampobj[1] = swampobj[1].GetChild(1);
        for (int i = 0; i < 2; i++)
        {
            Vector3 startscale = swampobj[1].localScale;
            a = 0f; t = 20f;
            float value = i == 0 ? 1.25f : 1f;
            do
            {
                swampobj[1].localScale = Vector3.Lerp(startscale, new Vector3(value, value, 1), a / t);
                a += MainManager.TieFramerate(1);
                yield return null;
            } while (a < t + 1);
        }
        // The sprite uses item 38's icon, the same id removed at the start. With a null parent,
        // its localPosition equals its world position, so the world-space start can be lerped into
        // localPosition.
        SpriteRenderer seed = MainManager.NewSpriteObject(swampobj[1].transform.position, null, MainManager.itemsprites[0, 38]);
        seed.gameObject.AddComponent<SpinAround>().itself = new Vector3(0, 0, 10);
        a = 0f; t = 30;
        Vector3 startposition = seed.transform.position;
        do
        {
            // Falls 4.5 units over 30 steps while SpinAround rotates it.
            seed.transform.localPosition = Vector3.Lerp(startposition, startposition + new Vector3(0, -4.5f), a / t);
            a += MainManager.TieFramerate(1);
            yield return null;
        } while (a < t + 1);
        startposition = seed.transform.position;
        MainManager.DeathSmoke(startposition, Vector3.one, 2700);
        Destroy(seed.gameObject);
        yield return halfsec;
        // Created far below the scene at y = -99 and parented to the map. The two frame waits come
        // before its scale fields are overwritten below.
        EntityControl chompy = EntityControl.CreateNewEntity("Chompy", 169, new Vector3(0, -99));
        chompy.alwaysactive = true;
        chompy.flip = true;
        chompy.transform.parent = MainManager.map.transform;
        yield return null;
        yield return null;
        chompy.startscale = Vector3.zero;
        chompy.sprite.transform.localScale = Vector3.zero;
        MainManager.DeathSmoke(startposition, Vector3.one, 2700);
        MainManager.PlaySound("Charge");
        a = 0f; t = 40;
        chompy.transform.position = startposition;
        // Spins the model 20 degrees per step, scaled by TieFramerate, while startscale grows from
        // zero to one over 40 steps. The rotation is reset to zero afterwards.
        do
        {
            chompy.model.eulerAngles += new Vector3(0, MainManager.TieFramerate(20));
            chompy.startscale = Vector3.Lerp(Vector3.zero, Vector3.one, a / t);
            a += MainManager.TieFramerate(1);
            yield return null;
        } while (a < t + 1);
        chompy.model.localEulerAngles = Vector3.zero;
        yield return halfsec;
        MainManager.instance.StartCoroutine(MainManager.SetText(MainManager.map.dialogues[20], true, Vector3.zero, entities[0].transform, call));
        while (MainManager.instance.message) { yield return null; }
        entities[0].flip = false;
        for (int i = 0; i < 2; i++)
        {
            chompy.Jump();
            MainManager.PlaySound("Jump", -1, 1.2f, 1f);
            yield return sec;
        }
        MainManager.instance.StartCoroutine(MainManager.SetText(MainManager.map.dialogues[22], true, Vector3.zero, party[1].transform, call));
        while (MainManager.instance.message) { yield return null; }
        MainManager.instance.flags[341] = true;
        // Flag 405 is one of the flags Event134 checks on HoneycombsLab.
        MainManager.instance.flags[405] = true;
        MainManager.FadeIn();
        yield return new WaitForSeconds(0.75f);
        MainManager.LoadMap();
        yield return null;
        MainManager.ResetCamera(true);
        yield return null;
        MainManager.FadeOut();
        yield return sec;
        yield return null;
        EndEvent();
    }

    /// <summary>
    /// Lowers and removes a map obstacle with rumble and screen shake. FGCave uses a boulder,
    /// Swamplands8 uses spinning mesh parts. On any other map it only waits, starts the rumble
    /// sound, resets the camera and ends.
    /// </summary>
    IEnumerator Event136()
    {
        yield return halfsec;
        MainManager.PlaySound("Rumble", -1, 1f, 1f, true);
        switch (MainManager.CurrentMap())
        {
            case MainManager.Maps.FGCave:
                MainManager.ShakeScreen(0.1f, -1f);
                yield return halfsec;
                {
                    Transform boulder = null;
                    // Whether the caller's mapid is 12 picks which mainmesh child holds the
                    // boulder, and mirrors the camera's x position and angle.
                    if (call.mapid == 12)
                    {
                        MainManager.SetCamera(null, new Vector3(10.6f, 0, -2), 0.1f, MainManager.defaultcamoffset, new Vector3(10, -35));
                        boulder = MainManager.map.mainmesh.GetChild(4).GetChild(0);
                    }
                    else
                    {
                        boulder = MainManager.map.mainmesh.GetChild(3).GetChild(0);
                        MainManager.SetCamera(null, new Vector3(-10.6f, 0, -2), 0.1f, MainManager.defaultcamoffset, new Vector3(10, 35));
                    }
                    yield return halfsec;
                    // The boulder sinks 5 units over 120 steps and is then destroyed.
                    float a = 0, t = 120;
                    Vector3 pos = boulder.transform.position;
                    do
                    {
                        boulder.transform.position = Vector3.Lerp(pos, pos + new Vector3(0, -5), a / t);
                        a += MainManager.TieFramerate(1);
                        yield return null;
                    } while (a < t + 1);
                    Destroy(boulder.gameObject);
                }
                MainManager.StopSound("Rumble");
                MainManager.PlaySound("Thud");
                MainManager.ShakeScreen(0.2f, 0.75f);
                yield return sec;
                // On FGCave, the caller's own activation flag is set once the boulder is gone.
                MainManager.instance.flags[call.activationflag] = true;
                break;
            case MainManager.Maps.Swamplands8:
                MainManager.instance.flags[356] = true;
                MainManager.SetCamera(null, new Vector3(-1.35f, 2, 16.55f), 0.035f);
                MainManager.ShakeScreen(0.2f, 0.5f);
                {
                    Transform[] chompyparts = new Transform[3] { MainManager.map.mainmesh.GetChild(1).GetChild(0), MainManager.map.mainmesh.GetChild(1).GetChild(1), MainManager.map.mainmesh.GetChild(2) };
                    // Part 0 is moved under the map transform before the spin is added.
                    chompyparts[0].transform.parent = MainManager.map.transform;
                    SpinAround[] spin = new SpinAround[2];
                    float a = 0, t = 120;
                    // SpinAround is added to parts 0 and 1 on the first pass only. Their spin
                    // ramps from 0 to 20, around y for part 0 and around z for part 1.
                    do
                    {
                        for (int i = 0; i < spin.Length; i++)
                        {
                            if (spin[i] == null) { spin[i] = chompyparts[i].gameObject.AddComponent<SpinAround>(); }
                            spin[i].itself = Vector3.Lerp(Vector3.zero, i == 0 ? new Vector3(0, 20) : new Vector3(0, 0, 20), a / t);
                        }
                        a += MainManager.TieFramerate(1);
                        yield return null;
                    } while (a < t + 1);
                    yield return new WaitForSeconds(0.75f);
                    MainManager.ShakeScreen(0.2f, -1f);
                    Vector3 startposition = chompyparts[2].transform.position;
                    // The spin values reached are copied so the second loop can ease them back to
                    // zero. It reuses t = 120 while part 2 sinks 8 units.
                    Vector3[] spinitself = new Vector3[2] { spin[0].itself, spin[1].itself };
                    a = 0;
                    do
                    {
                        for (int i = 0; i < spin.Length; i++) { spin[i].itself = Vector3.Lerp(spinitself[i], Vector3.zero, a / t); }
                        chompyparts[2].transform.position = Vector3.Lerp(startposition, startposition + new Vector3(0, -8f), a / t);
                        a += MainManager.TieFramerate(1);
                        yield return null;
                    } while (a < t + 1);
                    Destroy(chompyparts[2].gameObject);
                }
                MainManager.StopSound("Rumble");
                MainManager.PlaySound("Thud");
                MainManager.ShakeScreen(0.3f, 0.75f);
                yield return sec;
                break;
        }
        MainManager.ResetCamera();
        yield return null;
        EndEvent();
    }

    /// <summary>
    /// Cutscene that lines up the party and event entities, has three entities flee, and starts
    /// battle 69. After the battle it sets flag 98, plays the aftermath, and sets flag 359 and
    /// prize medal 9.
    /// </summary>
    IEnumerator Event137()
    {
        MainManager.FadeMusic(0.035f);
        MainManager.SetCamera(null, new Vector3(0f, 0f, 36.8f), 0.025f);
        EntityControl[] party = MainManager.GetPartyEntities(true);
        // Index 0 is the entity that later jumps in, indices 1 to 3 are the three that flee, and
        // index 4 is the one that slides in and fights.
        EntityControl[] entities = MainManager.GetEntities(new int[5] { 1, 4, 5, 6, 8 });
        MainManager.TeleportFollowers();
        entities[0].alwaysactive = true;
        party[0].MoveTowards(new Vector3(-1.5f, 0, 35.5f), 1.5f);
        party[1].MoveTowards(new Vector3(-3.75f, 0, 36.4f), 1.5f);
        party[2].MoveTowards(new Vector3(-4.67f, 0, 35f), 1.5f);
        entities[1].MoveTowards(new Vector3(1.88f, 0, 35.55f), 1.5f);
        entities[2].MoveTowards(new Vector3(3.66f, 0, 36f), 1.5f);
        entities[3].MoveTowards(new Vector3(5.25f, 0, 35.4f), 1.5f);
        entities[4].animstate = 23;
        if (MainManager.map.chompy != null) { MainManager.map.chompy.MoveTowards(new Vector3(-5.5f, 0, 34.6f), 2f); }
        // Also waits for musiccoroutine to become null, so the music fade started above finishes
        // before music 1 plays.
        while (!MainManager.PartyIsNotMoving() || !MainManager.EntitiesAreNotMoving(entities) || MainManager.musiccoroutine != null) { yield return null; }
        for (int i = 0; i < party.Length; i++)
        {
            party[i].flip = true;
            party[i].animstate = 13;
        }
        for (int i = 0; i < 3; i++)
        {
            entities[i + 1].flip = false;
            entities[i + 1].gameObject.layer = 9;
            entities[i + 1].animstate = 5;
        }
        MainManager.ChangeMusic(1);
        if (MainManager.map.chompy != null)
        {
            // Chompy is optional. Only when the map has one does the scene wait for it to stop and
            // then turn it.
            while (MainManager.map.chompy.forcemove) { yield return null; }
            MainManager.map.chompy.flip = true;
        }
        yield return halfsec;
        MainManager.instance.StartCoroutine(MainManager.SetText(MainManager.map.dialogues[3], true, Vector3.zero, party[0].transform, null));
        while (MainManager.instance.message) { yield return null; }
        MainManager.FadeMusic(0.035f);
        for (int i = 0; i < 3; i++)
        {
            entities[i + 1].animstate = 11;
        }
        for (int i = 0; i < party.Length; i++)
        {
            party[i].animstate = 11;
        }
        MainManager.ShakeScreen(0.1f, 1f);
        MainManager.PlaySound("Roar2", -1, 0.9f, 0.5f);
        yield return new WaitForSeconds(1.25f);
        MainManager.instance.StartCoroutine(MainManager.SetText(MainManager.map.dialogues[4], true, Vector3.zero, party[2].transform, null));
        while (MainManager.instance.message) { yield return null; }
        MainManager.ShakeScreen(0.15f, 1.5f);
        MainManager.PlaySound("Roar2", -1, 0.9f, 0.75f);
        yield return new WaitForSeconds(1.75f);
        MainManager.instance.StartCoroutine(MainManager.SetText("|boxstyle,1||shaky|" + MainManager.map.dialogues[5], true, Vector3.zero, party[1].transform, null));
        while (MainManager.instance.message) { yield return null; }
        MainManager.SetCamera(null, new Vector3(0f, 0, 34.3f), 1f, MainManager.defaultcamoffset, new Vector3(10, 20));
        MainManager.ChangeMusic(2);
        yield return tenthsec;
        MainManager.PlaySound("Jump");
        for (int i = 0; i < 3; i++)
        {
            entities[i + 1].overrridejump = true;
            entities[i + 1].Jump();
        }
        yield return new WaitForSeconds(0.35f);
        // Waits a fixed 0.35 s after the jump, then until entities[1] is grounded, before all
        // three are force-moved away.
        while (!entities[1].onground) { yield return null; }
        float a = 0, t = 20;
        entities[1].LockRigid(true);
        entities[2].LockRigid(true);
        entities[3].flip = true;
        entities[1].ForceMove(new Vector3(-11, 0, 41), 40, true);
        entities[2].ForceMove(new Vector3(-11, 0, 32.65f), 40, true);
        entities[3].ForceMove(new Vector3(14.3f, 0, 31.6f), 40, true);
        MainManager.PlaySound("Flee");
        // The three fleeing entities are destroyed 0.5 s later while they run off screen.
        Destroy(entities[1].gameObject, 0.5f);
        Destroy(entities[3].gameObject, 0.5f);
        Destroy(entities[2].gameObject, 0.5f);
        MainManager.DeathSmoke(new Vector3(14, 0, 37.3f), Vector3.one * 3);
        // Entity 4 slides from (16,0,37.3) to (5,0,35.6) over t = 20 steps.
        do
        {
            entities[4].transform.position = Vector3.Lerp(new Vector3(16, 0, 37.3f), new Vector3(5, 0, 35.6f), a / t);
            a += MainManager.TieFramerate(1);
            yield return null;
        } while (a < t + 1);
        MainManager.ShakeScreen(0.1f, 1f);
        MainManager.DeathSmoke(entities[4].transform.position);
        yield return halfsec;
        entities[4].animstate = 104;
        yield return sec;
        entities[4].animstate = 105;
        MainManager.PlaySound("Roar2");
        MainManager.ShakeScreen(0.1f, 0.75f);
        yield return new WaitForSeconds(1.5f);
        MainManager.SetCamera(null, new Vector3(0.6f, 1, 36.1f), 0.05f, MainManager.defaultcamoffset, new Vector3(10, 0));
        yield return new WaitForSeconds(0.75f);
        party[0].animstate = 9;
        party[1].animstate = 5;
        party[2].animstate = 13;
        yield return null;
        MainManager.instance.StartCoroutine(MainManager.SetText("|boxstyle,1||shaky|" + MainManager.map.dialogues[6], true, Vector3.zero, party[0].transform, null));
        while (MainManager.instance.message) { yield return null; }
        // Starts the battle as a separate coroutine. The event waits a second, then until
        // enemydata exists, before adding SurviveWith10 to the first enemy's weakness list.
        StartCoroutine(BattleControl.StartBattle(new int[1] { 69 }, -1, -1, "Battle7"));
        yield return sec;
        while (MainManager.battle.enemydata == null) { yield return null; }
        MainManager.battle.enemydata[0].weakness.Add(BattleControl.AttackProperty.SurviveWith10);
        // The event stays paused here until MainManager.battle becomes null.
        while (MainManager.battle != null) { yield return null; }
        MainManager.instance.flags[98] = true;
        MainManager.ResetEntitySpeed(true);
        MainManager.SetCamera(null, new Vector3(0f, 1, 34.7f), 1f, MainManager.defaultcamoffset, new Vector3(10, 20));
        yield return null;
        for (int i = 0; i < party.Length; i++)
        {
            party[i].animstate = 17;
            party[i].flip = true;
        }
        entities[4].animstate = 106;
        MainManager.FadeOut();
        // The logbook entry is added only when badge 11 is equipped or flag 614 is set.
        if (MainManager.BadgeIsEquipped(11) || MainManager.instance.flags[614]) { MainManager.UpdateJounal(MainManager.Library.Logbook, 19); }
        yield return new WaitForSeconds(1.75f);
        MainManager.instance.StartCoroutine(MainManager.SetText("|anim,-4,Flustered|" + MainManager.map.dialogues[7], true, Vector3.zero, party[0].transform, null));
        while (MainManager.instance.message) { yield return null; }
        MainManager.PlaySound("Jump");
        a = 0; t = 40;
        entities[0].animstate = 0;
        for (int i = 0; i < party.Length; i++)
        {
            party[i].animstate = 0;
        }
        yield return null;
        entities[0].flip = true;
        entities[0].overrridejump = true;
        entities[0].LockRigid(true);
        // Entity 0 follows BeizierCurve3 between the two points, with 3.5 passed as the third
        // argument, over 40 steps. Its animstate is held at 0 on every frame.
        do
        {
            entities[0].animstate = 0;
            entities[0].transform.position = MainManager.BeizierCurve3(new Vector3(3.62f, 0, 28.17f), new Vector3(2.27f, 0, 34.08f), 3.5f, a / t);
            a += MainManager.TieFramerate(1f);
            yield return null;
        } while (a < t + 1);
        // Copies flag 699 into the second player's lockitems after the jump.
        MainManager.instance.playerdata[1].lockitems = MainManager.instance.flags[699];
        yield return new WaitForSeconds(0.75f);
        entities[0].flip = false;
        yield return null;
        MainManager.instance.StartCoroutine(MainManager.SetText("|anim,caller,Idle|" + MainManager.map.dialogues[8], true, Vector3.zero, entities[0].transform, entities[0].npcdata));
        while (MainManager.instance.message) { yield return null; }
        MainManager.SetCamera(null, new Vector3(-0.6f, 0f, 36.66f), 0.015f);
        yield return new WaitForSeconds(0.75f);
        party[0].FaceTowards(party[1].transform.position);
        yield return null;
        MainManager.instance.StartCoroutine(MainManager.SetText(MainManager.map.dialogues[9] + "|breakend|", true, Vector3.zero, party[1].transform, entities[0].npcdata));
        while (MainManager.instance.message) { yield return null; }
        // A 3 s wait keeps the fade-in covering the scene while entities 0 and 4 are destroyed and
        // the camera resets.
        MainManager.FadeIn(0.035f);
        yield return new WaitForSeconds(3f);
        Destroy(entities[0].gameObject);
        Destroy(entities[4].gameObject);
        MainManager.ResetCamera(true);
        yield return null;
        MainManager.ChangeMusic();
        MainManager.FadeOut();
        yield return sec;
        MainManager.instance.flags[359] = true;
        MainManager.AddPrizeMedal(9);
        yield return null;
        EndEvent();
    }
}
