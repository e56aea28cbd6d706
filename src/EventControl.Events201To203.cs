/*
 * Three scripted cutscenes run as coroutines on EventControl, and each ends by calling EndEvent.
 * Each one waits for open dialogue to close, then drives party and NPC entities, the camera,
 * screen fades and music through MainManager's static state, pausing on shared wait objects (sec,
 * halfsec, quartersec) between steps. Event201 runs an elevator ride as two passes of a small
 * state machine, loading a new map between them. Event202 stages a dialogue scene where a guard
 * walks in and out, then sets flag 595. Event203 reloads map 237, walks a crowd of NPCs off, moves
 * to map 240, and then updates flags and board quests.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public partial class EventControl : MonoBehaviour
{
	/// <summary>
	/// Each of the two loop passes acts on type. 0 rides elobj from its current position to tpos
	/// and loads targetmap. 2 rides the arrival elevator backwards from tpos to where it stood. 1
	/// walks to tpos, fades, loads targetmap and reads the elevator objects there. 3 teleports to
	/// tpos and walks to ev[0]. typeafter picks the type of the second pass.
	/// </summary>
	IEnumerator Event201() //Elevator Meet				
	{
		while(MainManager.instance.message) { yield return null; }
		// The map and call id are copied here because the switch after the ride runs after LoadMap
		// has replaced MainManager.map, and it must still branch on where the event started.
		int targetmap = 0, firstmap = (int)MainManager.map.mapid, callid = call.mapid, type = 0, typeafter = 2;
		Transform elobj = null;
		Transform[] extras = null;
		Vector3[] ev = null;
		Vector3 tpos = Vector3.zero, jumpto = Vector3.zero;
		//Which call
		switch(MainManager.map.mapid)
		{
			// Example: from inside the fridge, the first pass is type 0, riding child 0 to (-9.5,
			// 5, 41) and loading 237. The second pass is type 2 on the new map's child 0, which is
			// placed at (9.05, 17.13, 7.17) and rides back to its own position.
			case MainManager.Maps.GiantLairFridgeInside: //Leaving
			targetmap = 237;
			elobj = MainManager.map.mainmesh.GetChild(0);
			tpos = new Vector3(-9.5f, 5f, 41f);
			break;
			case MainManager.Maps.GiantLairRoachVillage: //Calling
			if(call.mapid == 4)
			{
				targetmap = 236;
				elobj = MainManager.map.mainmesh.GetChild(0);
				tpos = new Vector3(9.05f, 17.13f, 7.17f);
			}
			else
			{
				// In this branch the ride spins the three extras and grows extras[1], then the
				// second pass is type 3, a teleport and walk with no arrival ride.
				call.entity.flip = false;
				targetmap = 232;
				elobj = MainManager.map.mainmesh.GetChild(1).GetChild(1);
				extras = new Transform[]{MainManager.map.mainmesh.GetChild(1).GetChild(4), elobj.GetChild(0).GetChild(0), MainManager.map.mainmesh.GetChild(1).GetChild(3)};
				ev = new Vector3[]{extras[1].localScale, new Vector3(13.33f, 13.33f, 145f)};
				typeafter = 3;
				jumpto = elobj.position + new Vector3(0f, .5f);
				tpos = elobj.localPosition + new Vector3(0f, 0f, -15f);
			}
			break;
			// No ride on this map: the first pass is a walk and fade (type 1), and the ride
			// happens only on the second pass, in reverse, on map 237.
			case MainManager.Maps.GiantLairEntrance:
			type = 1;
			typeafter = 2;
			targetmap = 237;
			tpos = new Vector3(13.2f, 0f, 23f);
			break;
		}
		for(int i = 0; i < 2; i+=1)
		{
			if(type == 0 || type == 2)
			{
				if(type == 0)
				{
					// A zero jumpto means no jump, since only this branch sets it before a type 0
					// pass.
					if(jumpto.magnitude > .1f)
					{
						MainManager.PlaySound("Jump");
						MainManager.player.jumproutine = StartCoroutine(MainManager.player.JumpTo(jumpto, 5f));
						while(MainManager.player.jumproutine != null){ yield return null; }
					}
					MainManager.PlaySound("WoodStart");
				}
				// The party is parented to the elevator so it moves along with the lerp. LockRigid
				// and the disabled ccol keep physics from pulling members off while it moves.
				for(int j = 0; j < MainManager.instance.playerdata.Length; j+=1)
				{
					MainManager.instance.playerdata[j].entity.transform.parent = elobj;
					MainManager.instance.playerdata[j].entity.LockRigid(true);
					MainManager.instance.playerdata[j].entity.ccol.enabled = false;
				}
				MainManager.player.transform.localPosition = new Vector3(0f, 0f, .65f);
				// This spinner is destroyed only on the type 2 landing below.
				SpinAround s = elobj.GetChild(0).gameObject.AddComponent<SpinAround>();
				s.itself = new Vector3(0f, 7f);
				MainManager.TeleportFollowers(MainManager.TPDir.Center, MainManager.player.transform.position);
				if(MainManager.map.chompy != null)
				{
					MainManager.map.chompy.transform.position = MainManager.player.transform.position + new Vector3(0f, 0f, .35f);
					MainManager.map.chompy.transform.parent = elobj;
				}
				MainManager.ResetCamera(true);
				yield return null;
				yield return null;
				Vector3 sp = elobj.localPosition;
				// On type 2 the start and end are swapped: elobj jumps to tpos, and the ride heads
				// back to its old local position f.
				if(type == 0)
				{
					MainManager.ShakeScreen(.2f, .75f);
					yield return sec;
					MainManager.PlaySound("ElevatorStart");
				}
				else
				{
					MainManager.FadeOut();
					MainManager.PlaySound("ElevatorEnd");
					Vector3 f = elobj.localPosition;
					elobj.localPosition = tpos;
					sp = tpos;
					tpos = f;
				}
				MainManager.SetCamera(null);
				// ridelength is in framestep units; with framestep near 1 per frame the ride lasts about
				// 100 frames, and the loop runs until ridetime exceeds 101 so the lerp reaches its end.
				float ridetime = 0f, ridelength = 100f;
				bool half = false;
				do
				{
					if(extras != null)
					{
						extras[0].Rotate(new Vector3(0f, 0f, 10f * MainManager.framestep));
						extras[1].Rotate(new Vector3(0f, 0f, 10f * MainManager.framestep));
						extras[2].Rotate(new Vector3(0f, 10f * MainManager.framestep));
						// On the type 2 pass the lerp factor runs from 1 to 0, so extras[1]
						// shrinks back from (13.33, 13.33, 145) to the scale saved in ev[0].
						extras[1].localScale = Vector3.Lerp(ev[0], ev[1], (type == 0 ? ridetime/ridelength : 1f - (ridetime/ridelength)));
					}
					// ridetime overshoots ridelength by up to one step, but Vector3.Lerp clamps t
					// to 1, so the last frames hold exactly at tpos.
					elobj.localPosition = Vector3.Lerp(sp, tpos, ridetime/ridelength);
					// Fading in at the halfway point covers the screen before the map load that
					// follows a departure.
					if(type == 0 && !half && ridetime/ridelength > .5f)
					{
						half = true;
						MainManager.FadeIn();
					}
					ridetime+=MainManager.framestep;
					yield return null;
				}
				while(ridetime < ridelength + 1f);
				//Land
				for(int j = 0; j < MainManager.instance.playerdata.Length; j+=1)
				{
					MainManager.instance.playerdata[j].entity.transform.parent = null;
					MainManager.instance.playerdata[j].entity.LockRigid(false);
					MainManager.instance.playerdata[j].entity.ccol.enabled = true;
				}
				// The wait is needed because the switch below reads MainManager.map.mainmesh on
				// the new map.
				if(type == 0) { MainManager.LoadMap(targetmap); yield return null; while(MainManager.map == null || MainManager.map.mainmesh == null){ yield return null; } }
				else
				{
					Destroy(s);
					MainManager.ShakeScreen(.1f, .5f);
					MainManager.PlaySound("WoodEnd");
					yield return sec;
					if(jumpto.magnitude > .1f)
					{
						MainManager.ResetCamera();
						MainManager.PlaySound("Jump");
						MainManager.player.jumproutine = StartCoroutine(MainManager.player.JumpTo(jumpto, 5f));
						while(MainManager.player.jumproutine != null){ yield return null; }
					}
				}
				// tpos set here is the arrival start for a type 2 pass, or the teleport point for
				// type 3. Maps not listed here keep the values set during the type 1 pass.
				switch((MainManager.Maps)firstmap)
				{
					case MainManager.Maps.GiantLairFridgeInside: //Leaving
					tpos = new Vector3(9.05f, 17.13f, 7.17f);
					elobj = MainManager.map.mainmesh.GetChild(0);
					break;
					case MainManager.Maps.GiantLairRoachVillage: //Calling
					if(callid == 4)
					{
						tpos = new Vector3(-9.5f, 5f, 41f);
						elobj = MainManager.map.mainmesh.GetChild(0);
					}
					else
					{
						tpos = new Vector3(13.2f, 0f, 23f);
						// ev is reused as a one-element holder for the type 3 walk target.
						ev = new Vector3[]{new Vector3(13.2f, 0f, 17f)};
					}
					break;
				}
			}
			else if(type == 1 || type == 3)
			{
				if(type == 3)
				{
					MainManager.player.transform.position = tpos;
					MainManager.TeleportFollowers(MainManager.TPDir.Center, MainManager.player.transform.position);
					if(MainManager.map.chompy != null) { MainManager.map.chompy.transform.position = MainManager.player.transform.position + new Vector3(0f, 0f, .35f); }
					MainManager.ResetCamera(true);
					MainManager.PlaySound("WoodEnd");
					MainManager.instance.overridefollower = false;
					tpos = ev[0];
					yield return sec;
					MainManager.FadeOut();
				}
				else { MainManager.FadeIn(); }
				MainManager.instance.overridefollower = false;
				MainManager.player.entity.MoveTowards(tpos);
				// The walk is done when forcemove clears.
				while(MainManager.player.entity.forcemove) { yield return null; }
				if(type == 1)
				{
					SpriteRenderer tr = MainManager.GetTransitionSprite();
					// Loading waits until the transition sprite is almost fully opaque, so the map
					// swap stays hidden.
					while(tr.color.a < .975f) { yield return null; }
					yield return halfsec;
					MainManager.PlaySound("ElevatorStart");
					yield return sec;
					MainManager.LoadMap(targetmap);
					yield return null;
					yield return quartersec;
					// The elevator Transforms are read fresh from the newly loaded map, and jumpto
					// is set so the type 2 pass ends with a jump off.
					elobj = MainManager.map.mainmesh.GetChild(1).GetChild(1);
					extras = new Transform[]{MainManager.map.mainmesh.GetChild(1).GetChild(4), elobj.GetChild(0).GetChild(0), MainManager.map.mainmesh.GetChild(1).GetChild(3)};
					ev = new Vector3[]{extras[1].localScale, new Vector3(13.33f, 13.33f, 145f)};
					jumpto = new Vector3(-56.35f, 0f, -15.8f);
					tpos = elobj.localPosition + new Vector3(0f, 0f, -15f);
				}
			}
			type = typeafter;
		}
		MainManager.ResetCamera();
		yield return null;
		EndEvent();
	}

	IEnumerator Event202() //Talk To Elizant About Seed
	{
		MainManager.SaveCameraPosition();
		while(MainManager.instance.message) { yield return null; }
		// p is indexed 0 to 2 below, so at least three party entities are expected.
		EntityControl[] p = MainManager.GetPartyEntities(true);
		EntityControl elder = MainManager.GetEntity(33);
		EntityControl guard = MainManager.GetEntity(37);
		guard.alwaysactive = true;
		// Prefixed to each dialogue so its tags can refer to entity ids by these names.
		string define = "|define,33,elder|" +
			"|define,32,elizant|" +
			"|define,31,maki|" +
			"|define,37,guard|";
		//Enter
		MainManager.SetCamera(new Vector3(-10.2f, 8.15f, 9.325f), MainManager.instance.camangleoffset, .035f);
		MainManager.DialogueText(define + "|flip,elizant,true||flip,maki,true||flip,elder,false||align,left,true|" + MainManager.map.dialogues[35], null, elder.npcdata);
		while(MainManager.instance.message){ yield return null; }
		// The third member turns back and forth while the music fades. ChangeMusic(2) waits until
		// musiccoroutine clears so it does not cut the fade short.
		MainManager.FadeMusic(.05f);
		for(int i = 0; i < 2; i+=1)
		{
			p[i].flip = false;
			p[i].animstate = 0;
		}
		yield return quartersec;
		p[2].flip = true;
		yield return halfsec;
		yield return quartersec;
		p[2].flip = false;
		yield return halfsec;
		yield return quartersec;
		p[2].flip = true;
		yield return null;
		while(MainManager.musiccoroutine != null){ yield return null; }
		MainManager.ChangeMusic(2);
		MainManager.DialogueText(define + MainManager.map.dialogues[36], null, null);
		while(MainManager.instance.message){ yield return null; }
		for(int i = 0; i < 2; i+=1)
		{
			p[i].flip = true;
		}
		// The guard starts from (-17.1, 8.25, 4.75) and returns there before it is destroyed
		// together with entity 35.
		guard.transform.position = new Vector3(-17.1f, 8.25f, 4.75f);
		guard.MoveTowards(new Vector3(-9.8f, 8.25f, 4.65f));
		while(guard.forcemove){ yield return null; }
		guard.flip = false;
		elder.flip = true;
		yield return null;
		MainManager.DialogueText(define + MainManager.map.dialogues[40], null, null);
		while(MainManager.instance.message){ yield return null; }
		guard.MoveTowards(new Vector3(-17.1f, 8.25f, 4.75f));
		while(guard.forcemove){ yield return null; }
		Destroy(guard.gameObject);
		Destroy(MainManager.GetEntity(35).gameObject);
		MainManager.instance.flags[595] = true;
		MainManager.ChangeMusic();
		// Restores the camera saved at the start of the event.
		MainManager.LoadCameraPosition();
		yield return null;
		EndEvent();
	}

	//Leave Room
	IEnumerator Event203()
	{
		// On map 0 the screen is faded to black before the map change.
		if((int)MainManager.map.mapid == 0)
		{
			MainManager.FadeIn();
			yield return sec;
		}
		MainManager.ChangeMusic("Sad2");
		// Both flags stay false for the whole scene and are set true again at the end.
		MainManager.instance.flags[555] = false;
		MainManager.instance.flags[664] = false;
		MainManager.LoadMap(237);
		yield return null;
		MainManager.ChangeMusic("Moth");
		yield return null;
		//Set Up
		RemoveMapLimits();
		MainManager.SetCameraInstant(new Vector3(-32f, 0.25f, -11.7f));
		EntityControl[] p = MainManager.GetPartyEntities(true);
		// The order matters: later code addresses these by index, for example e[1] is entity 33
		// and e[7] to e[9] are 19, 20 and 22.
		EntityControl[] e = MainManager.GetEntities(32, 33, 31, 23, 24, 27, 26, 19, 20, 22);
		string define = "|define,32,elizant|" +
			"|define,33,elder|" +
			"|define,31,maki|" +
			"|define,26,mothiva|" +
			"|define,23,kina|" +
			"|define,27,zasp|" +
			"|define,22,roachguy|" +
			"|define,19,bigroach|" +
			"|define,20,otherroach|";
		for(int i = 0; i < e.Length; i+=1)
		{
			e[i].alwaysactive = true;
			// Indices 0 and 2 to 6 face flipped, while index 1 and indices 7 to 9 do not.
			e[i].flip = i != 1 && i < 7;
			e[i].gameObject.layer = 9;
			e[i].animstate = 0;
			e[i].npcdata.insideid = -1;
			e[i].disabletimer = true;
		}
		for(int i = 0; i < p.Length; i+=1)
		{
			p[i].transform.position = new Vector3(-33f + i * -1.5f, 0f, -12.75f);
			p[i].flip = true;
		}
		int[] removedids = new int[] { 47, 43, 42, 44, 45 };
		for(int i = 0; i < removedids.Length; i+=1)
		{
			Destroy(MainManager.GetEntity(removedids[i]).gameObject);
		}
		if(MainManager.map.chompy != null)
		{
			MainManager.map.chompy.transform.position = new Vector3();
		}
		e[0].transform.position = new Vector3(-32.2f, 0f, -11.6f);
		e[1].transform.position = new Vector3(-29.35f, 0f, -11.95f);
		e[2].transform.position = new Vector3(-34.5f, 0f, -11.3f);
		e[3].transform.position = new Vector3(-35.6f, 0f, -11.5f);
		e[4].transform.position = new Vector3(-37.3f, 0f, -11.3f);
		e[5].transform.position = new Vector3(-37.8f, 0f, -13.5f);
		e[6].transform.position = new Vector3(-36.5f, 0f, -13.7f);
		e[7].transform.position = new Vector3(-23.8f, 0f, -10.5f);
		e[8].transform.position = new Vector3(-27.35f, 0f, -11.3f);
		e[9].transform.position = new Vector3(-27.3f, 0f, -13.5f);
		yield return null;
		MainManager.FadeOut(.05f);
		yield return sec;
		yield return sec;
		MainManager.DialogueText(define + MainManager.map.dialogues[41], null, null);
		while(MainManager.instance.message){ yield return null; }
		// Only the last three entities show the dots, and the wait follows e[7]'s cooldown alone.
		for(int i = 7; i < e.Length; i+=1)
		{
			e[i].Emoticon(MainManager.Emoticons.DotsLong, 100);
		}
		while(e[7].emoticoncooldown > 0f) { yield return null; }
		yield return quartersec;
		MainManager.DialogueText(define + MainManager.map.dialogues[42], null, null);
		while(MainManager.instance.message) { yield return null; }
		//Moving
		MainManager.SetCamera(new Vector3(-38.85f, 0f, -11.3f));
		Vector3 tp = new Vector3(-49f, 0f, -12f);
		for(int i = 0; i < p.Length; i+=1)
		{
			p[i].flip = false;
		}
		// e[1] stays behind. e[5] first stops at a nearer point, speaks through dialogue 43, and
		// only then follows to tp.
		for(int i = 0; i < 7; i+=1)
		{
			if(i == 5 || i == 1) { continue; }
			e[i].MoveTowards(tp, 1.5f);
		}
		e[5].MoveTowards(new Vector3(-41.85f, 0f, -12.65f));
		// The wait covers every entry of e, including those that were not told to move.
		while(!MainManager.EntitiesAreNotMoving(e))
		{
			yield return null;
		}
		e[5].flip = true;
		yield return halfsec;
		MainManager.DialogueText(define + MainManager.map.dialogues[43], null, null);
		while(MainManager.instance.message) { yield return null; }
		e[5].MoveTowards(tp, 1.5f);
		while(e[5].forcemove) { yield return null; }
		MainManager.SetCamera(new Vector3(-38.6f, -.45f, -10.15f), .015f);
		p[0].MoveTowards(-39.95f, -12.8f);
		p[1].MoveTowards(-38.25f, -12.4f);
		p[2].MoveTowards(-36.6f, -12.8f);
		while(!MainManager.PartyIsNotMoving())
		{
			yield return null;
		}
		p[0].flip = true;
		yield return halfsec;
		MainManager.DialogueText(define + MainManager.map.dialogues[44], null, null);
		while(MainManager.instance.message) { yield return null; }
		for(int i = 0; i < p.Length; i+=1)
		{
			// Each member walks 5 units further along negative x while music and screen fade
			// together.
			p[i].MoveTowards(p[i].transform.position + new Vector3(-5f, 0f), .5f);
		}
		MainManager.FadeMusic(.035f);
		MainManager.FadeIn(.035f);
		yield return sec;
		yield return sec;
		yield return sec;
		while(!MainManager.PartyIsNotMoving())
		{
			yield return null;
		}
		MainManager.GetTransitionSprite().sortingOrder = -10;
		MainManager.DialogueText("|boxstyle,-1||color,4||bleep,2,1,1|" + MainManager.map.dialogues[45], null, null);
		// The map load waits for both the text and the music fade to finish.
		while(MainManager.instance.message || MainManager.musiccoroutine != null){ yield return null; }
		yield return halfsec;
		MainManager.LoadMap(240);
		yield return null;
		MainManager.ChangeMusic();
		MainManager.SetCameraInstant(new Vector3(0f, 13f, -2f));
		yield return quartersec;
		// Four positions are given, one per party slot plus a fourth.
		SetPartyPos(new Vector3[] { new Vector3(0f, 0f, -7.3f), new Vector3(1.5f, 0f, -7.75f), new Vector3(-1.5f, 0f, -7.75f), new Vector3(2.5f, 0f, -6.2f) });
		yield return null;
		MainManager.FadeOut(.025f);
		yield return sec;
		yield return sec;
		yield return halfsec;
		MainManager.SetCamera(new Vector3(0f, 0f, -6f));
		yield return sec;
		yield return sec;
		MainManager.DialogueText(MainManager.map.dialogues[1], null, null);
		while(MainManager.instance.message){ yield return null; }
		// The event continues only once temproutine is null again.
		temproutine = StartCoroutine(PartyMover(false));
		while(temproutine != null) { yield return null; }
		MainManager.ResetCamera();
		MainManager.instance.flags[555] = true;
		MainManager.instance.flags[664] = true;
		// Quest 17 moves from list 1 to index 6 of list 2. Insert needs list 2 to hold at least
		// six entries.
		MainManager.instance.boardquests[1].Remove(17);
		MainManager.instance.boardquests[2].Insert(6, 17);
		yield return null;
		EndEvent();
	}
}
