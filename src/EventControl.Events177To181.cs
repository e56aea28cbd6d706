/*
 * Scripted cutscenes that move the camera, party and map entities. They wait for each dialogue box
 * by polling MainManager.instance.message once a frame, and each finishes with EndEvent. Event177
 * and Event179 pick their scene from MainManager.CurrentMap(). Event178 and Event180 wait on
 * PartyMover through the shared temproutine field. Event181 records its caller's flag, and once
 * three flags are all set it starts Event179 and exits without calling EndEvent, so Event179's
 * EndEvent closes the event instead.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.SceneManagement;

public partial class EventControl : MonoBehaviour
{
	/// <summary>
	/// Picks one of two scenes by map; on any other map the switch does nothing and the coroutine
	/// goes straight to EndEvent.
	/// </summary>
	IEnumerator Event177()
	{
		switch(MainManager.CurrentMap())
		{
			case MainManager.Maps.HideoutWestStorage:
			{
				EntityControl[] party = MainManager.GetPartyEntities(true);
				// ents[0] (entity 1000) is handled apart from ents[1..3] throughout: only it walks
				// to the party, fetches the dropped item and walks back, while the other three
				// flee together.
				EntityControl[] ents = MainManager.GetEntities(new int[]{ 1000, 12, 13, 14 });
				EntityControl scarf = Chompy();
				
				//Change layers
				for(int i = 0; i < ents.Length; i++)
				{
					// These changes are never undone, because every entity in ents is destroyed at
					// the end of this branch.
					ents[i].gameObject.layer = 9;
					ents[i].alwaysactive = true;
				}
				
				MainManager.SetCamera(new Vector3(-8.85f, 0, 6.7f), 0.035f);
				MainManager.ChangeMusic(1);
				MoveParty(new Vector3[]{ new Vector3(-10.65f, 0, 4.1f), new Vector3(-11.7f, 0, 4.65f), new Vector3(-12.4f, 0, 3.9f), new Vector3(-13.3f, 0, 3.35f) });
				ents[0].MoveTowards(-9.4f, 3.85f);
				MainManager.TeleportFollowers(true);
				// Chompy() can return null here, which is why every use of scarf is guarded. The
				// loop also waits for ents[0]'s forced move so that no one is still walking when
				// the dialogue opens.
				while(!MainManager.PartyIsNotMoving() || (scarf != null && scarf.forcemove) || ents[0].forcemove)
				{
					yield return null;
				}
				
				for(int i = 0; i < party.Length; i++)
				{
					party[i].flip = true;
					party[i].animstate = 13;
				}
				
				if(scarf != null)
					scarf.flip = true;
				ents[0].flip = true;
				ents[0].animstate = 5;
				yield return halfsec;
				StartCoroutine(MainManager.SetText("|face,12,-1||face,13,-1||face,14,-1|" + MainManager.map.dialogues[7], true, Vector3.zero, ents[0].transform));
				while(MainManager.instance.message)
				{
					yield return null;
				}
				
				// After the half-second wait, the loop holds the cutscene for as long as
				// MainManager.battle is non-null.
				StartCoroutine(BattleControl.StartBattle(new int[]{ 7, 6, 39 }, -1, -1, "Miniboss"));
				yield return halfsec;
				while(MainManager.battle != null)
				{
					yield return null;
				}
				MainManager.ResetEntitySpeed(true);
				MainManager.SetCamera(new Vector3(-8.85f, 0, 6.7f), 1);
				// Starts at 1, so ents[0] keeps the animstate it was given before the battle.
				for(int i = 1; i < ents.Length; i++)
				{
					ents[i].animstate = 11;
				}
				for(int i = 0; i < party.Length; i++)
				{
					party[i].flip = true;
					party[i].animstate = 13;
				}
				yield return halfsec;
				MainManager.FadeOut();
				yield return sec;
				
				StartCoroutine(MainManager.SetText(MainManager.map.dialogues[8], true, Vector3.zero, ents[0].transform));
				while(MainManager.instance.message)
				{
					yield return null;
				}
				
				//Drops loot
				GameObject item = MainManager.NewSpriteObject(new Vector3(0, 1, 0.1f) + ents[1].transform.position, null, MainManager.itemsprites[1, 54]).gameObject;
				item.transform.eulerAngles = new Vector3(0, 0, 180);
				StartCoroutine(MainManager.ArcMovement(item, item.transform.position + new Vector3(0, -0.5f), 3, 40));
				MainManager.PlaySound("Flee");
				for(int i = 1; i < ents.Length; i++)
				{
					ents[i].MoveTowards(new Vector3(-9.1f, 0, -2.15f), 2);
				}
				// ents[0] is not moving at this point, so this loop effectively waits only for the
				// three fleeing entities.
				while(!MainManager.EntitiesAreNotMoving(ents))
				{
					yield return null;
				}
				yield return sec;
				// The rigidbody is unlocked before the walk, and ents[0] then heads to the item's
				// x and z at ground height.
				ents[0].LockRigid(false);
				ents[0].MoveTowards(new Vector3(item.transform.position.x, 0, item.transform.position.z));
				while(ents[0].forcemove)
				{
					yield return null;
				}
				// The item is removed only after ents[0] arrives, so it looks as if it was picked
				// up.
				UnityEngine.Object.Destroy(item);
				
				MainManager.PlaySound("ItemHold");
				yield return halfsec;
				StartCoroutine(MainManager.SetText("|face,1000,-1|" + MainManager.map.dialogues[9], true, Vector3.zero, ents[0].transform));
				while(MainManager.instance.message)
				{
					yield return null;
				}
				
				ents[0].MoveTowards(ents[1].transform.position, 2);
				while(ents[0].forcemove)
				{
					yield return null;
				}
				
				StartCoroutine(MainManager.SetText("|anim,-4,Flustered|" + MainManager.map.dialogues[10], true, Vector3.zero, party[0].transform));
				while(MainManager.instance.message)
				{
					yield return null;
				}
				
				// All four entities are destroyed. scarf is then reattached to the last playerdata
				// entity, and entry 72 is dropped from extrafollowers.
				for(int i = 0; i < ents.Length; i++)
				{
					UnityEngine.Object.Destroy(ents[i].gameObject);
				}
				if(scarf != null)
					scarf.following = MainManager.instance.playerdata[MainManager.instance.playerdata.Length - 1].entity;
				MainManager.ResetCamera();
				MainManager.instance.extrafollowers.Remove(72);
				MainManager.instance.flags[513] = true;
				MainManager.ChangeMusic();
			}
			break;
			case MainManager.Maps.BugariaResidential:
			{
				EntityControl[] party = MainManager.GetPartyEntities(true);
				EntityControl[] ents = MainManager.GetEntities(new int[]{ 27, 28 });
				
				// Only ents[0]'s layer is saved. The restore loop applies that one value to both
				// entities, so ents[1] ends on ents[0]'s original layer.
				int oldlayer = ents[0].gameObject.layer;
				for(int i = 0; i < ents.Length; i++)
				{
					ents[i].gameObject.layer = 9;
					ents[i].alwaysactive = true;
				}
				
				MainManager.FadeIn();
				yield return sec;
				// The returned limits are held in ml and handed back to ReturnMapLimits after the
				// scene.
				Vector3[] ml = SaveMapLimits(true);
				ents[1].animstate = 13;
				MainManager.SetCamera(new Vector3(-9.5f, 0, 4), 1);
				SetPartyPos(new Vector3[]{ new Vector3(-10.85f, 0, 2), new Vector3(-12.15f, 0, 2), new Vector3(-13.4f, 0, 2), new Vector3(-13.55f, 0, 3.15f) }, new bool[]{ true, true, true, true }, new int[]{ 0, 0, 0, 0 });
				for(int i = 0; i < party.Length; i++)
					party[i].backsprite = false;
				ents[0].transform.position = new Vector3(-9.1f, 0, 2);
				ents[1].transform.position = new Vector3(-7.6f, 0, 2);
				// This one-frame yield lets the new positions take effect before FadeOut runs.
				yield return null;
				MainManager.FadeOut();
				yield return sec;
				StartCoroutine(MainManager.SetText(MainManager.map.dialogues[20], true, Vector3.zero, ents[1].transform));
				while(MainManager.instance.message)
				{
					yield return null;
				}
				
				//Bumps up to jump
				Vector3 original = ents[0].transform.position;
				ents[0].MoveTowards(new Vector3(-12.15f, 0, 4.75f), 2);
				while(ents[0].transform.position.y < 6)
				{
					yield return null;
				}
				// The forced move is cut off, and ents[0] is parked at (0, 7, 0) with a locked
				// rigidbody so it stays put during the dialogue and item give.
				ents[0].StopForceMove();
				ents[0].transform.position = new Vector3(0, 7, 0);
				ents[0].LockRigid(true);
				yield return halfsec;
				
				StartCoroutine(MainManager.SetText(MainManager.map.dialogues[21], true, Vector3.zero, ents[1].transform));
				while(MainManager.instance.message)
				{
					yield return null;
				}
				
				//Drops loot
				GiveItem(2, 54);
				while(MainManager.instance.message)
				{
					yield return null;
				}
				
				// Hops down
				ents[0].transform.position = new Vector3(-13.05f, 7, 3.25f);
				ents[0].LockRigid(false);
				while(!ents[0].onground)
				{
					yield return null;
				}
				ents[0].MoveTowards(original, 2);
				// This yield gives MoveTowards a frame before forcemove is polled.
				yield return null;
				
				while(ents[0].forcemove)
				{
					yield return null;
				}
				
				// The giveitem tag follows a break, so the item is given as the second part of
				// this same message.
				StartCoroutine(MainManager.SetText("|face,27,-1|" + MainManager.map.dialogues[22] + "|break||giveitem,-1,20,53|", true, Vector3.zero, ents[0].transform));
				while(MainManager.instance.message)
				{
					yield return null;
				}
				
				for(int i = 0; i < ents.Length; i++)
				{
					ents[i].gameObject.layer = oldlayer;
					ents[i].alwaysactive = false;
				}
				// Restores the limits saved in ml, after the entities are returned to their saved
				// layer.
				ReturnMapLimits(ml);
				
				ents[0].animstate = 0;
				MainManager.ResetCamera();
				MainManager.CompleteQuest(41);
				MainManager.instance.flags[514] = true;
			}
			break;
		}
		// Both branches, and any unmatched map, reach EndEvent after this frame.
		yield return null;
		EndEvent();
	}
	
	// Shortcut door
	IEnumerator Event178()
	{
		EntityControl[] party = MainManager.GetPartyEntities(true);
		// The triggering object is destroyed immediately, and mainmesh child 2's child 1 is moved
		// to its local origin.
		UnityEngine.Object.Destroy(call.gameObject);
		MainManager.FadeMusic(0.025f);
		MainManager.map.mainmesh.GetChild(2).GetChild(1).transform.localPosition = Vector3.zero;
		MainManager.PlaySound("Click2");
		yield return sec;
		// The endless shake and the looping Rumble run until the door stops, where StopSound and a
		// timed shake replace them.
		MainManager.ShakeScreen(0.1f, -1);
		MainManager.PlaySound("Rumble", -1, 1, 1, true);
		
		for(int i = 0; i < party.Length; i++)
		{
			party[i].Emoticon(MainManager.Emoticons.Exclamation, 60);
			party[i].backsprite = false;
		}
		
		yield return sec;
		yield return halfsec;
		MainManager.instance.flags[517] = true;
		
		MainManager.PlaySound("Glow");
		yield return sec;
		
		MainManager.SetCamera(new Vector3(0, 0, 3), MainManager.instance.camangleoffset, new Vector3(0, 6, -5), 0.05f);
		yield return sec;
		// The frame yield after SetPartyPos lets the new positions apply before each member turns
		// toward z = 10.
		SetPartyPos(new Vector3[]{ new Vector3(1.2f, 0, 0.8f), new Vector3(2.75f, 0, -0.15f), new Vector3(-0.9f, 0, 0.5f), new Vector3(-2.35f, 0, 0.31f)});
		yield return null;
		for(int i = 0; i < party.Length; i++)
		{
			party[i].FaceTowards(new Vector3(0, 0, 10));
		}
		
		// l accumulates frame steps, and the door's x lerps from 0 to -13 over 300 steps. For
		// example, at l = 150 the x is -6.5. The loop runs until l passes 301 and Lerp clamps at
		// -13, so the door turns about 1.25 × 301 ≈ 376 degrees in all.
		float l = 0;
		float length = 300;
		if(Chompy() != null)
			Chompy().flip = true;
		Transform door = MainManager.map.mainmesh.GetChild(1);
		door.gameObject.isStatic = false;
		ParticleSystem particles = door.GetComponentInChildren<ParticleSystem>();
		// Unparenting keeps the particles out of the door's spin. Only their x is made to follow
		// the door each frame.
		particles.transform.parent = null;
		particles.Play();
		do
		{
			float framestep = MainManager.TieFramerate();
			door.transform.position = new Vector3(Mathf.Lerp(0, -13, l / length), door.transform.position.y, door.transform.position.z);
			door.localEulerAngles += new Vector3(0, -1.25f * framestep, 0);
			particles.transform.position = new Vector3(door.transform.position.x, particles.transform.position.y, particles.transform.position.z);
			l += framestep;
			yield return null;
		}
		while(l < length + 1);
		particles.Stop();
		// The three-second delay lets the stopped particles finish before the object is removed.
		UnityEngine.Object.Destroy(particles.gameObject, 3);
		MainManager.StopSound("Rumble");
		MainManager.PlaySound("ThudRocks");
		MainManager.ShakeScreen(0.2f, 1);
		
		yield return sec;
		yield return sec;
		
		MainManager.SetCamera(new Vector3(0, 0, 2.15f), 0.035f);
		yield return sec;
		StartCoroutine(MainManager.SetText(MainManager.map.dialogues[1], true, Vector3.zero));
		while(MainManager.instance.message)
		{
			yield return null;
		}
		
		// The wait ends only once temproutine is set back to null.
		temproutine = StartCoroutine(PartyMover(false));
		while(temproutine != null)
		{
			yield return null;
		}
		
		MainManager.ResetCamera();
		MainManager.ChangeMusic();
		yield return null;
		EndEvent();
	}
	
	// Various door opening
	IEnumerator Event179()
	{
		// The caller's activation flag is set only when call is non-null.
		if(call != null)
			MainManager.instance.flags[call.activationflag] = true;
		Transform door = null;
		bool keeplimits = false;
		// doordir is how far the door slides along its own right axis, and spin is the sign of its
		// Z rotation. keeplimits skips saving and restoring the map limits.
		float doordir = 0;
		float spin = 1;
		
		switch(MainManager.CurrentMap())
		{
			case MainManager.Maps.UpperSnekBeforeBoss:
			{
				MainManager.SetCamera(new Vector3(-9.7f, 0, 1.7f), new Vector3(10, -35), 0.035f);
				door = MainManager.map.mainmesh.GetChild(0);
				doordir = -8;
			}
			break;
			
			case MainManager.Maps.UpperSnekTransition:
			{
				MainManager.SetCamera(new Vector3(-56.45f, 0.85f, -0.55f), new Vector3(10, -45), 0.035f);
				door = MainManager.map.mainmesh.GetChild(0);
				doordir = -8;
			}
			break;
			
			case MainManager.Maps.UpperSnekSwitchPuzzle:
			{
				MainManager.SetCamera(new Vector3(-25.7f, 0, 1), new Vector3(10, -30), 0.035f);
				door = MainManager.map.mainmesh.GetChild(0);
				spin = -1;
				doordir = 8;
			}
			break;
			
			case MainManager.Maps.UpperSnekMiddleRoom:
			{
				MainManager.PlaySound("Slot3");
				keeplimits = true;
				// The mapid of call chooses the door. With 6, child 1 slides -8; otherwise child 0
				// slides +8 with reversed spin. The trigger is then destroyed.
				if(call.mapid == 6)
				{
					door = MainManager.map.mainmesh.GetChild(1);
					doordir = -8;
				}
				else
				{
					door = MainManager.map.mainmesh.GetChild(0);
					doordir = 8;
					spin = -1;
				}
				UnityEngine.Object.Destroy(call.gameObject);
			}
			break;
		}
		
		yield return sec;
		MainManager.ShakeScreen(0.1f, -1);
		MainManager.PlaySound("Rumble", -1, 1, 1, true);
		
		// ml stays null when keeplimits is true, which matches the guarded restore after the
		// slide.
		Vector3[] ml = keeplimits ? null : SaveMapLimits(true);
		
		yield return halfsec;
		// dest is fixed once from the starting right axis, so the path stays straight while the
		// door spins. With doordir -8, at r = 100 of 200 the door is 4 units toward its negative
		// right. The loop ends once r passes 201.
		float r = 0;
		float rl = 200;
		Vector3 start = door.transform.position;
		Vector3 dest = door.transform.position + door.transform.right.normalized * doordir;
		do
		{
			float framestep = MainManager.TieFramerate();
			door.transform.position = Vector3.Lerp(start, dest, r / rl);
			door.transform.eulerAngles += new Vector3(0, 0, -1.25f * framestep * spin);
			r += framestep;
			yield return null;
		}
		while(r < rl + 1);
		
		UnityEngine.Object.Destroy(door.gameObject);
		MainManager.StopSound("Rumble");
		MainManager.PlaySound("ThudRocks");
		MainManager.ShakeScreen(0.2f, 1);
		
		yield return sec;
		yield return halfsec;
		MainManager.ResetCamera();
		if(!keeplimits)
		{
			ReturnMapLimits(ml);
		}
		yield return null;
		EndEvent();
	}
	
	IEnumerator Event180()
	{
		EntityControl[] party = MainManager.GetPartyEntities(true);
		// Both entities are destroyed after the battle, so their layer and alwaysactive changes
		// are never reverted.
		EntityControl[] ents = MainManager.GetEntities(new int[]{ 2, 3 });
		
		for(int i = 0; i < ents.Length; i++)
		{
			ents[i].alwaysactive = true;
			ents[i].gameObject.layer = 9;
		}
		
		MainManager.SetCamera(new Vector3(4, 0, 2), 0.035f);
		MoveParty(new Vector3[]{ new Vector3(4.4f, 0), new Vector3(5.8f, 0, -0.5f), new Vector3(2.15f, 0), new Vector3(7.5f, 0, 0.35f) });
		while(!MainManager.PartyIsNotMoving())
		{
			yield return null;
		}
		
		yield return halfsec;
		StartCoroutine(MainManager.SetText("|anim,-6,Hurt|" + MainManager.map.dialogues[1], true, Vector3.zero, party[2].transform));
		while(MainManager.instance.message)
		{
			yield return null;
		}
		yield return halfsec;
		MainManager.FadeMusic(0.035f);
		
		for(int i = 0; i < party.Length; i++)
		{
			party[i].Emoticon(MainManager.Emoticons.Exclamation, 60);
		}
		
		StartCoroutine(MainManager.SetText("|shaky||halfline||size,1.5||boxstyle,1|" + MainManager.map.dialogues[2], true, Vector3.zero, ents[1].transform));
		// Besides the dialogue, this waits for the music fade coroutine to finish and for
		// party[0]'s exclamation emoticon to expire.
		while(MainManager.instance.message || MainManager.musiccoroutine != null || party[0].emoticoncooldown > 0)
		{
			yield return null;
		}
		
		
		MainManager.ChangeMusic(1);
		MainManager.SetCamera(new Vector3(2, 0, 2), 0.035f);
		ents[0].MoveTowards(-0.2f, -0.3f);
		ents[1].MoveTowards(-2.3f, 0.15f);
		while(!MainManager.EntitiesAreNotMoving(ents))
		{
			yield return null;
		}
		yield return halfsec;
		
		StartCoroutine(MainManager.SetText("|boxstyle,1|" + MainManager.map.dialogues[3], true, Vector3.zero, ents[0].transform));
		while(MainManager.instance.message)
		{
			yield return null;
		}
		
		party[2].animstate = 116;
		yield return halfsec;
		
		party[2].animstate = 117;
		yield return null;
		
		StartCoroutine(MainManager.SetText(MainManager.map.dialogues[4], true, Vector3.zero, party[2].transform));
		while(MainManager.instance.message)
		{
			yield return null;
		}
		
		// As in Event177, the loop waits for MainManager.battle to return to null before
		// continuing.
		StartCoroutine(BattleControl.StartBattle(new int[]{ 52, 53 }, -1, -1, "Miniboss"));
		yield return halfsec;
		while(MainManager.battle != null)
		{
			yield return null;
		}
		MainManager.SetCamera(new Vector3(2, 0, 2), 1);
		MainManager.ResetEntitySpeed(true);
		for(int i = 0; i < ents.Length; i++)
		{
			UnityEngine.Object.Destroy(ents[i].gameObject);
		}
		
		for(int i = 0; i < party.Length; i++)
		{
			party[i].flip = false;
			party[i].animstate = 13;
		}
		
		yield return halfsec;
		MainManager.FadeOut();
		yield return sec;
		for(int i = 0; i < party.Length; i++)
		{
			party[i].animstate = 0;
		}
		
		// Flustered cutscene
		MainManager.SetCamera(new Vector3(4, 0, 2), 0.035f);
		yield return halfsec;
		
		StartCoroutine(MainManager.SetText("|anim,-4,Flustered|" + MainManager.map.dialogues[5], true, Vector3.zero, party[0].transform));
		while(MainManager.instance.message)
		{
			yield return null;
		}
		
		MainManager.SetCamera(new Vector3(-4.8f, 0, 2), new Vector3(10, -40), 0.035f);
		MoveParty(new Vector3[]{ new Vector3(-4.9f, 0, 1.2f), new Vector3(-3.3f, 0, 2.4f), new Vector3(-6.9f, 0, 0.6f), new Vector3(-2.3f, 0, 4.2f) }, true);
		while(!MainManager.PartyIsNotMoving())
		{
			yield return null;
		}
		
		yield return halfsec;
		StartCoroutine(MainManager.SetText("|anim,-4,Angry|" + MainManager.map.dialogues[6], true, Vector3.zero, party[0].transform));
		while(MainManager.instance.message)
		{
			yield return null;
		}
		party[0].animstate = 0;
		
		MainManager.SetCamera(new Vector3(-8.5f, 0, 2), 0.035f);
		party[2].MoveTowards(new Vector3(-8.8f, 0, 0.8f), 1, 1, 105);
		while(party[2].forcemove)
		{
			yield return null;
		}
		
		// The Hazards object is kept always active through the prompt and the icicle, and released
		// after the closing dialogue.
		Hazards holder = UnityEngine.Object.FindObjectOfType<Hazards>();
		holder.alwaysactive = true;
		
		// A button prompt is created under the GUI camera. The loop blinks it and waits for key 5.
		// Sin(Time.time × 5) is positive half of each ~1.26 s period, so the colour flips about
		// every 0.63 s; the ×10 does not change the sign.
		GameObject g = new GameObject();
		ButtonSprite but = g.AddComponent<ButtonSprite>().
			SetUp(5, -1, string.Empty, new Vector3(-2.5f, 0, 10), Vector3.one, 1, MainManager.GUICamera.transform);
		
		yield return null;
		while(!MainManager.GetKey(5, false))
		{
			if(Mathf.Sin(Time.time * 5) * 10 > 0)
				but.basesprite.color = Color.white;
			else
				but.basesprite.color = Color.gray;
			yield return null;
		}
		
		MainManager.PlaySound("OverworldIce");
		UnityEngine.Object.Destroy(but.gameObject);
		
		// The icicle spawns 2.5 units left of and 3 above party[2]. It grows from zero to full
		// scale over 30 steps, turning 5 degrees per step about Y.
		GameObject icicle = UnityEngine.Object.Instantiate(Resources.Load("Prefabs/Objects/icecle")) as GameObject;
		icicle.transform.position = party[2].transform.position + new Vector3(-2.5f, 3);
		party[2].animstate = 108;
		
		float l = 0;
		float length = 30;
		do
		{
			float framestep = MainManager.TieFramerate();
			icicle.transform.localScale = Vector3.Lerp(Vector3.zero, Vector3.one, l / length);
			icicle.transform.eulerAngles += new Vector3(0, 5 * framestep);
			l += framestep;
			yield return null;
		}
		while(l < length + 1);
		// Once grown, it gets a rotation-frozen Rigidbody and a 1 × 1.5 × 1 trigger box. The loop
		// below ends only when the icicle object is destroyed, which Unity's null comparison
		// reports.
		icicle.gameObject.AddComponent<Rigidbody>().constraints = RigidbodyConstraints.FreezeRotation;
		BoxCollider box = icicle.gameObject.AddComponent<BoxCollider>();
		box.size = new Vector3(1, 1.5f, 1);
		box.isTrigger = true;
		
		while(icicle != null)
		{
			yield return null;
		}
		
		yield return sec;
		
		party[2].animstate = 0;	
		yield return null;
		
		StartCoroutine(MainManager.SetText("|anim,-6,Idle|" + MainManager.map.dialogues[8], true, Vector3.zero, party[0].transform));
		while(MainManager.instance.message)
		{
			yield return null;
		}
		holder.alwaysactive = false;
		
		temproutine = StartCoroutine(PartyMover(false));
		while(temproutine != null)
		{
			yield return null;
		}
		
		MainManager.ChangeMusic();
		MainManager.ResetCamera();
		
		// The flag is set only after PartyMover has finished and the music and camera are reset.
		MainManager.instance.flags[171] = true;
		yield return null;
		EndEvent();
	}
	
	IEnumerator Event181()
	{
		MainManager.PlaySound("Click2");
		// The caller's flag is set first, so the three-flag check below already counts this
		// switch.
		MainManager.instance.flags[call.activationflag] = true;
		yield return sec;
		UnityEngine.Object.Destroy(call.gameObject);
		
		// When flags 529, 530 and 531 are all set, flag 528 is raised and Event179 is started.
		// This coroutine then ends with yield break and skips its own EndEvent, leaving Event179's
		// EndEvent to close the event.
		if(MainManager.instance.flags[529] && MainManager.instance.flags[531] && MainManager.instance.flags[530])
		{
			MainManager.instance.flags[528] = true;
			MainManager.PlaySound("RoachMachine");
			MainManager.ShakeScreen(0.1f, 0.5f);
			yield return sec;
			StartCoroutine(Event179());
			yield break;
		}
		
		yield return null;
		EndEvent();
	}
}
