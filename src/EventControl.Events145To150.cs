/*
 * Six cutscene coroutines on the partial EventControl script the scenes by calling MainManager's
 * text boxes, camera, sounds, fades and entity movement. Each one polls shared state to pace
 * itself: MainManager.instance.message while a text box is open, forcemove or PartyIsNotMoving
 * while entities walk, and the static temproutine while PartyMover runs. Event145 runs a
 * multi-floor lift ride. Event146 through Event150 play one-off scenes that set story flags in
 * MainManager.instance.flags. Every path ends with a one-frame yield followed by EndEvent.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Dynamic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Events;

public partial class EventControl : MonoBehaviour
{
	/// <summary>
	/// NPC tied to the running event: Event145 reads its mapid to pick the lift layout, and
	/// Event146 destroys its GameObject if it is non-null.
	/// </summary>
	static NPCControl call;
	/// <summary>
	/// Holds the PartyMover coroutine started by an event; the waiting loops only exit once this
	/// field is set back to null.
	/// </summary>
	public static Coroutine temproutine;
	
	/// <summary>
	/// Lift ride: the player picks a floor from a prompt, the doors open, the party walks in, and
	/// the player is moved to the chosen floor's height with the camera limits adjusted. The doors
	/// then open again and the party walks out at apos.
	/// </summary>
	IEnumerator Event145()
	{
		int floor = 0;
		int message = 1;
		Transform[] door = null;
		// Only the first part of the prompt tag; each switch case appends its remaining fields and
		// the closing bar.
		string prompt = "|prompt,map,1.5,3,-11,-11,-11,";
		Vector3 pos = Vector3.zero;
		Vector3 apos = Vector3.zero;
		float[] height = null;
		// The camera's current positive z limit is saved here so it can be put back after a
		// temporary limitz override.
		float tempz = MainManager.map.camlimitpos.z;
		// -1 means no camera z override; only the second group of maps sets a positive value.
		float limitz = -1;
		
		// Each group of three map ids is one lift with three floors, and floor is the index of the
		// current one, e.g. mapid 10 gives 10 - 9 = 1, which is height 19.
		switch (call.mapid)
		{
			case 4:
			case 5:
			case 6:
				prompt += "6,4,3,none|";
				floor = call.mapid - 4;
				// The two door halves are the first two children of child 1 of the relevant
				// insides object.
				door = new Transform[] { MainManager.map.insides[0].transform.GetChild(1).GetChild(0), MainManager.map.insides[0].transform.GetChild(1).GetChild(1) };
				height = new float[] { 0, 9, 18 };
				pos = new Vector3(-50, 0, 12.5f);
				apos = new Vector3(-44.5f, 0, 12.5f);
				break;
			case 9:
			case 10:
			case 11:
				limitz = 14;
				prompt += "6,5,3,none|";
				floor = call.mapid - 9;
				door = new Transform[] { MainManager.map.insides[2].transform.GetChild(1).GetChild(0), MainManager.map.insides[2].transform.GetChild(1).GetChild(1) };
				height = new float[] { 0, 19, 36 };
				pos = new Vector3(32, 0, 25);
				apos = new Vector3(32, 0, 20.5f);
				break;
		}
		
		// The closed local positions of both door halves, used to slide them shut again.
		Vector3[] ip = { door[0].localPosition, door[1].localPosition };
		
		MainManager.instance.StartCoroutine(MainManager.SetText("|boxstyle,4||spd,0|" + MainManager.map.dialogues[message] + prompt));
		while (MainManager.instance.message)
			yield return null;
		
		// Swaps choices 0 and 2 and leaves 1 alone, so the chosen option indexes height the same
		// way floor does.
		if (MainManager.instance.option == 2)
			MainManager.instance.option = 0;
		else if (MainManager.instance.option == 0)
			MainManager.instance.option = 2;
		
		// Picking the floor the party is already on only shows dialogue 2, with no ride.
		if (MainManager.instance.option == floor)
		{
			MainManager.instance.StartCoroutine(MainManager.SetText("|boxstyle,4||spd,0|" + MainManager.map.dialogues[2]));
			while (MainManager.instance.message)
				yield return null;
		}
		else
		{
			MainManager.TeleportFollowers(5, MainManager.TPDir.Away, MainManager.player.transform.position);
			MainManager.instance.camspeed = 0.05f;
			
			MainManager.PlaySound("Ding");
			MainManager.PlaySound("Door2", -1, 1.1f);
			
			for (int i = 0; i < door.Length; i++)
			{
				door[i].gameObject.isStatic = false;
				// Opens the doors by sliding the first half to x = -6 and the second to x = 6,
				// keeping each half's own y and z.
				StartCoroutine(MainManager.MoveTowards(door[i], new Vector3(i == 0 ? -6 : 6, ip[i].y, ip[i].z), 40, true, true));
			}
			
			yield return new WaitForSeconds(0.75f);
			// Follower override is turned off while the player walks into the cabin at the current
			// floor's height, then turned back on before PartyMover runs.
			MainManager.instance.overridefollower = false;
			MainManager.player.entity.MoveTowards(new Vector3(pos.x, height[floor], pos.z));
			
			yield return halfsec;
			MainManager.instance.overridefollower = true;
			temproutine = StartCoroutine(PartyMover(false));
			// Waits until both the player's forced move and the PartyMover coroutine have
			// finished.
			while (MainManager.player.entity.forcemove || temproutine != null)
				yield return null;
			
			MainManager.PlaySound("Door3", -1, 1.1f);
			for (int i = 0; i < door.Length; i++)
			{
				door[i].gameObject.isStatic = false;
				StartCoroutine(MainManager.MoveTowards(door[i], ip[i], 40, true, true));
			}
			
			// On the lifts that set limitz (14), the camera's z limit is clamped while the doors
			// close.
			if (limitz > 0)
				MainManager.map.camlimitpos = new Vector3(MainManager.map.camlimitpos.x, MainManager.map.camlimitpos.y, limitz);
			
			yield return new WaitForSeconds(0.75f);
			
			// The actual floor change: the player jumps to the chosen height, e.g. mapid 9 with
			// option 2 lands at y = 36.
			MainManager.player.entity.transform.position = new Vector3(pos.x, height[MainManager.instance.option], pos.z);
			// Both camera limits get the new height as their y so the camera stays on the
			// destination floor.
			MainManager.map.camlimitneg = new Vector3(MainManager.map.camlimitneg.x, height[MainManager.instance.option], MainManager.map.camlimitneg.z);
			MainManager.map.camlimitpos = new Vector3(MainManager.map.camlimitpos.x, height[MainManager.instance.option], MainManager.map.camlimitpos.z);
			yield return null;
			
			// Runs one frame after the player is moved, so followers regroup at the new position.
			MainManager.TeleportFollowers(true);
			
			yield return new WaitForSeconds(0.85f);
			
			// Lifts with a z override wait an extra half second before tempz is restored.
			if (limitz > 0)
				yield return halfsec;
			MainManager.map.camlimitpos = new Vector3(MainManager.map.camlimitpos.x, MainManager.map.camlimitpos.y, tempz);
			
			MainManager.PlaySound("Ding");
			MainManager.PlaySound("Door2", -1, 1.1f);
			
			for (int i = 0; i < door.Length; i++)
			{
				door[i].gameObject.isStatic = false;
				StartCoroutine(MainManager.MoveTowards(door[i], new Vector3(i == 0 ? -6 : 6, ip[i].y, ip[i].z), 40, true, true));
			}
			
			yield return new WaitForSeconds(0.75f);
			// The party walks out to apos at the destination height, mirroring the walk-in
			// sequence.
			MainManager.player.entity.MoveTowards(new Vector3(apos.x, height[MainManager.instance.option], apos.z));
			
			MainManager.instance.overridefollower = false;
			yield return new WaitForSeconds(0.75f);
			
			MainManager.instance.overridefollower = true;
			temproutine = StartCoroutine(PartyMover(false));
			while (MainManager.player.entity.forcemove || temproutine != null)
				yield return null;
			
			MainManager.PlaySound("Door3", -1, 1.1f);
			for (int i = 0; i < door.Length; i++)
			{
				door[i].gameObject.isStatic = false;
				StartCoroutine(MainManager.MoveTowards(door[i], ip[i], 40, true, true));
			}
			yield return new WaitForSeconds(0.75f);
			
			// Sets camera speed to 0.1 after the ride's 0.05.
			MainManager.instance.camspeed = 0.1f;
		}
		
		yield return null;
		EndEvent();
	}
	/// <summary>
	/// Removes the calling NPC, then shakes a cog on the main mesh and tips it over with a camera
	/// pan, and sets flag 382.
	/// </summary>
	IEnumerator Event146()
	{
		if (call != null)
			Destroy(call.gameObject);
		
		Transform cog = MainManager.map.mainmesh.GetChild(1);
		// isStatic is cleared before the cog's rotation is animated.
		cog.gameObject.isStatic = false;
		
		MainManager.PlaySound("Damage0");
		MainManager.PlaySound("Rumble3", -1, 0.8f);
		MainManager.ShakeScreen(0.075f, 1);
		
		// t counts frame-tied ticks toward w; the loop stops once t passes w + 1.
		float t = 0, w = 60;
		do
		{
			// The wobble is a sine of ±5 degrees on y whose amplitude falls linearly to zero: at t
			// = 30 of 60 it is ±2.5.
			cog.transform.localEulerAngles = new Vector3(0, Mathf.Sin(Time.time * 10) * 5 * (1 - (t / w)), 90);
			t += MainManager.TieFramerate();
			yield return null;
		} while (t < w + 1);
		
		MainManager.SetCamera(null, new Vector3(6.9f, 2.85f, 6.8f), 0.05f);
		
		yield return halfsec;
		
		t = 0;
		w = 130;
		MainManager.PlaySound("Creak2");
		do
		{
			cog.transform.localEulerAngles = MainManager.LerpVectorAngle(new Vector3(0, 0, 90), new Vector3(-10.85f, -102, 92), t / w);
			// The step grows with progress, from 1× at the start to about 2× at the end, so the
			// cog speeds up as it falls.
			t += MainManager.TieFramerate(1 + (t / w));
			yield return null;
		} while (t < w + 1);
		
		MainManager.PlayParticle("impactsmoke", new Vector3(0.5f, 0, 12));
		MainManager.PlaySound("Thud3");
		MainManager.ShakeScreen(0.1f, 0.75f);
		yield return sec;
		
		MainManager.ResetCamera();
		MainManager.instance.flags[382] = true;
		
		yield return null;
		EndEvent();
	}
	/// <summary>
	/// A reaction and dialogue lead into entity 27 being darkened, enlarged and sent across the
	/// scene before it is removed. The party is then repositioned facing away, and flag 383 is set.
	/// </summary>
	IEnumerator Event147()
	{
		EntityControl[] p = MainManager.GetPartyEntities(true);
		EntityControl e = MainManager.GetEntity(27);

		yield return quartersec;
		
		e.flip = true;
		p[1].animstate = 5;
		p[1].Emoticon(MainManager.Emoticons.Exclamation, 70);
		// The dialogue waits until p[1]'s exclamation emoticon has finished.
		while (p[1].emoticoncooldown > 0)
			yield return null;
		
		MainManager.instance.StartCoroutine(MainManager.SetText("|face,-6,-5||face,-4,-5|" + MainManager.map.dialogues[1], true, Vector3.zero, p[2].transform));
		while (MainManager.instance.message)
			yield return null;
		
		MainManager.FadeMusic(0.025f);
		e.LockRigid(true);
		
		SpriteRenderer[] r = e.model.GetComponentsInChildren<SpriteRenderer>();
		// Every SpriteRenderer under the entity's model has its material color set to black.
		for (int i = 0; i < r.Length; i++)
			r[i].material.color = Color.black;
		
		MainManager.SetCamera(null, new Vector3(-2, 7, 7.5f), 0.05f);
		
		yield return new WaitForSeconds(1.15f);
		
		MainManager.PlaySound("CentipedeCutscene");
		float t = 0, w = 300;
		e.animstate = 1;
		e.model.transform.localScale = Vector3.one * 2;
		// Moves the entity from x = -18 to x = 14.5 over 300 frame-tied ticks, then destroys it.
		do
		{
			e.transform.position = Vector3.Lerp(new Vector3(-18, 1.5f, 14.5f), new Vector3(14.5f, 1.5f, 15), t / w);
			t += MainManager.TieFramerate();
			yield return null;
		} while (t < w + 1);
		
		
		Destroy(e.gameObject);
		
		yield return halfsec;
		
		for (int i = 0; i < p.Length; i++)
		{
			// The party members are set to back sprites and flipped, and placed at fixed spots
			// below.
			p[i].backsprite = true;
			p[i].animstate = 0;
			p[i].flip = true;
		}
		if (MainManager.map.chompy != null)
		{
			MainManager.map.chompy.transform.position = new Vector3(-15.2f, 0, -3);
			MainManager.map.chompy.flip = true;
		}
		
		p[0].transform.position = new Vector3(-11.7f, 0, -2.6f);
		p[1].transform.position = new Vector3(-13.1f, 0, -3.15f);
		p[2].transform.position = new Vector3(-14.8f, 0, -2.25f);
		yield return null;
		
		MainManager.SetCamera(null, new Vector3(-12.55f, -0.5f, -0.75f), 0.05f);
		yield return new WaitForSeconds(0.75f);
		
		for (int i = 0; i < p.Length; i++)
			p[i].Emoticon(MainManager.Emoticons.DotsLong, 100);
		// Only p[0]'s emoticon is awaited; all three emoticons were started together with the same
		// duration.
		while (p[0].emoticoncooldown > 0)
			yield return null;
		
		MainManager.instance.StartCoroutine(MainManager.SetText(MainManager.map.dialogues[2], true, Vector3.zero, p[0].transform));
		while (MainManager.instance.message)
			yield return null;
		
		EventControl.temproutine = StartCoroutine(this.PartyMover(false));
		while (EventControl.temproutine != null)
			yield return null;
		
		MainManager.ResetCamera();
		
		MainManager.ChangeMusic(0);
		MainManager.instance.flags[383] = true;
		yield return null;
		EndEvent();
	}
	/// <summary>
	/// Gathers the party in front of entity 8, then runs fades and dialogue around a map reload
	/// that follows setting flag 360. It ends with a full heal.
	/// </summary>
	IEnumerator Event148()
	{
		EntityControl e = MainManager.GetEntity(8);
		e.flip = true;
		EntityControl[] p = MainManager.GetPartyEntities(true);
		
		Vector3[] pos = { new Vector3(3.8f, 4, 62.15f), new Vector3(6.26f, 4, 61.7f), new Vector3(5f, 4, 62.9f) };
		 
		// More than 7.5 units away, the party is placed under a black screen instead of walking;
		// otherwise each member walks to its slot.
		if (Vector3.Distance(MainManager.player.transform.position, e.transform.position) > 7.5f)
		{
			MainManager.FadeIn();
			yield return sec;
			
			for (int i = 0; i < p.Length; i++)
			{
				p[i].animstate = 0;
				p[i].backsprite = false;
				p[i].transform.position = pos[i];
				p[i].flip = false;
			}
			
			MainManager.SetCamera(null, new Vector3(3.7f, 4, 63.7f), 1);
			yield return quartersec;
			
			MainManager.FadeOut();
			yield return new WaitForSeconds(0.75f);
		}
		else
		{
			MainManager.SetCamera(null, new Vector3(3.7f, 4, 63.7f), 0.025f);
			for (int i = 0; i < p.Length; i++)
				p[i].MoveTowards(pos[i]);
			
			while (!MainManager.PartyIsNotMoving())
				yield return null;
		}
		
		MainManager.instance.StartCoroutine(MainManager.SetText("|face,party,8|" + MainManager.map.dialogues[7], true, Vector3.zero, p[1].transform, e.npcdata));
		while (MainManager.instance.message)
			yield return null;
		
		MainManager.FadeIn(0.035f);
		SpriteRenderer ts = MainManager.GetTransitionSprite();
		// Waits on the transition sprite's alpha rather than a fixed time, so the next step starts
		// once the fade is almost opaque (0.95).
		while (ts.color.a < 0.95f)
			yield return null;
		
		yield return sec;
		// The flag is set before LoadMap so the reloaded map is built with it.
		MainManager.instance.flags[360] = true;
		
		MainManager.LoadMap();
		yield return new WaitForSeconds(0.5f);
		
		// Entity 8 is fetched again after the reload instead of reusing the earlier reference; it
		// and the party are shifted one unit left.
		e = MainManager.GetEntity(8);
		e.flip = true;
		e.transform.position += Vector3.left;
		for (int i = 0; i < p.Length; i++)
			p[i].transform.position += Vector3.left;
		if (MainManager.map.chompy != null)
		{
			MainManager.map.chompy.transform.position = new Vector3(6.93f, 4, 62.5f);
			MainManager.map.chompy.flip = false;
		}
		
		MainManager.FadeOut(0.035f);
		ts = MainManager.GetTransitionSprite();
		while (ts.color.a > 0.05f)
			yield return null;
		
		// The @EVENT@ marker inside dialogue 8 is swapped for face and idle-animation tags before
		// display.
		MainManager.instance.StartCoroutine(MainManager.SetText(MainManager.map.dialogues[8].Replace("@EVENT@", "|face,-4,-5||face,-6,-5||anim,-4,Idle|"), true, Vector3.zero, e.transform, e.npcdata));
		while (MainManager.instance.message)
			yield return null;
		
		MainManager.FadeIn(0.035f);
		ts = MainManager.GetTransitionSprite();
		while (ts.color.a < 0.95f)
			yield return null;
		
		yield return new WaitForSeconds(0.65f);
		
		// Lowered while the screen is still faded in, just before dialogue 10 starts.
		ts.sortingOrder = -10;
		MainManager.instance.StartCoroutine(MainManager.SetText("|face,party,8|" + MainManager.map.dialogues[10], true, Vector3.zero, e.transform, e.npcdata));
		while (MainManager.instance.message)
			yield return null;
		
		MainManager.FadeOut(0.035f);
		ts = MainManager.GetTransitionSprite();
		while (ts.color.a > 0.05f)
			yield return null;
		
		MainManager.instance.StartCoroutine(MainManager.SetText(MainManager.map.dialogues[1], true, Vector3.zero, e.transform, e.npcdata));
		while (MainManager.instance.message)
			yield return null;
		
		EventControl.temproutine = StartCoroutine(this.PartyMover(false));
		while (EventControl.temproutine != null)
			yield return null;
		
		MainManager.ResetCamera();
		MainManager.Heal(true, true);
		
		yield return null;
		EndEvent();
	}
	/// <summary>
	/// Flag 384 records that the first visit has played: on the first visit the party walks up and
	/// talks, and two entities leave after the map load; on later runs only the transition and
	/// PartyMover remain.
	/// </summary>
	IEnumerator Event149()
	{
		// The party list is requested with the negated flag, so the argument differs between the
		// first visit and later ones.
		EntityControl[] p = MainManager.GetPartyEntities(!MainManager.instance.flags[384]);
		EntityControl[] e = null;
		
		if (!MainManager.instance.flags[384])
		{
			MainManager.SetCamera(null, new Vector3(1.3f, 0, 28), 0.025f, new Vector3(0, 2.65f, -10), new Vector3(10, -35));
			
			e = new EntityControl[] { MainManager.GetEntity(1000), MainManager.GetEntity(1), MainManager.GetEntity(0) };
			p[0].MoveTowards(-2.25f, 24.4f);
			p[1].MoveTowards(-3.45f, 23.55f);
			p[2].MoveTowards(-2.8f, 22.35f);
			e[0].MoveTowards(0, 25.12f);
			e[1].flip = false;
			e[2].flip = false;
			
			if (MainManager.map.chompy != null)
				MainManager.map.chompy.MoveTowards(-5.25f, 23.4f);
			
			// Waits for the party and e[0]; chompy is awaited separately below because the party
			// check does not include it.
			while (!MainManager.PartyIsNotMoving() || e[0].forcemove)
				yield return null;
			
			e[0].flip = true;
			
			for (int i = 0; i < p.Length; i++)
			{
				p[i].flip = true;
				p[i].backsprite = false;
			}
			
			if (MainManager.map.chompy != null)
			{
				while (MainManager.map.chompy.forcemove)
					yield return null;
				
				MainManager.map.chompy.flip = true;
			}
			
			MainManager.instance.StartCoroutine(MainManager.SetText(MainManager.map.dialogues[1], true, Vector3.zero, e[2].transform));
			while (MainManager.instance.message)
				yield return null;
		}
		
		// The door sound is started on channel 9 and stopped on that channel once the new map has
		// loaded.
		MainManager.PlaySound("Door1", 9, 1.3f);
		MainManager.FadeMusic(0.05f);
		// A -1 duration keeps the shake running until screenshake is zeroed manually after the 1.5
		// s wait.
		MainManager.ShakeScreen(0.1f, -1);
		MainManager.FadeIn();
		yield return new WaitForSeconds(1.5f);
		
		MainManager.screenshake = Vector3.zero;
		// Area 7 loads map 174 with the party lined up at z = -8.35 facing flipped; any other area
		// loads map 173 with them unflipped.
		if (MainManager.instance.areaid == 7)
		{
			MainManager.LoadMap(174);
			p[0].transform.position = new Vector3(-38.5f, 0, -8.35f);
			p[1].transform.position = new Vector3(-40.25f, 0, -8.35f);
			p[2].transform.position = new Vector3(-42, 0, -8.35f);
			for (int i = 0; i < p.Length; i++)
			{
				p[i].flip = true;
				p[i].backsprite = false;
			}
		}
		else
		{
			MainManager.LoadMap(173);
			p[0].transform.position = new Vector3(1.6f, 0, 29.5f);
			p[1].transform.position = new Vector3(3.4f, 0, 29.9f);
			p[2].transform.position = new Vector3(0.44f, 0, 30.3f);
			for (int i = 0; i < p.Length; i++)
			{
				p[i].flip = false;
				p[i].backsprite = false;
			}
		}
		yield return null;
		
		if (MainManager.instance.flags[384])
			MainManager.ResetCamera(true);
		else
			MainManager.SetCamera(null, new Vector3(-36.6f, 0, -6.75f), 1);
		
		// Waits for the music fade started earlier to finish before the explosion sound and music
		// change.
		while (MainManager.musiccoroutine != null)
			yield return null;
		
		yield return null;
		MainManager.StopSound(9);
		MainManager.PlaySound("Explosion4");
		MainManager.ChangeMusic();
		// The first visit fades back in slower (0.015 versus 0.05) and waits longer (2 s versus
		// 0.75 s).
		MainManager.FadeOut(!MainManager.instance.flags[384] ? 0.015f : 0.05f);
		yield return new WaitForSeconds(!MainManager.instance.flags[384] ? 2 : 0.75f);
		
		if (!MainManager.instance.flags[384])
		{
			yield return halfsec;
			
			e = MainManager.GetEntities(new int[] { 15, 16 });
			e[0].flip = false;
			yield return null;
			
			MainManager.instance.StartCoroutine(MainManager.SetText(MainManager.map.dialogues[22], true, Vector3.zero, e[0].transform));
			while (MainManager.instance.message)
				yield return null;
			
			for (int i = 0; i < e.Length; i++)
			{
				// Entities 15 and 16 are kept active and moved to layer 9 before walking to (-27,
				// -9), and are destroyed once both have stopped.
				e[i].alwaysactive = true;
				e[i].gameObject.layer = 9;
				e[i].MoveTowards(-27, -9);
			}
			
			while (!MainManager.EntitiesAreNotMoving(e))
				yield return null;
			
			for (int i = 0; i < e.Length; i++)
				Destroy(e[i].gameObject);
			
			MainManager.instance.camspeed = 0.025f;
			MainManager.instance.camtargetpos = new Vector3(-39.5f, 0, -6.75f);
			yield return new WaitForSeconds(0.75f);
			
			p[0].flip = false;
			yield return null;
			
			MainManager.instance.StartCoroutine(MainManager.SetText(MainManager.map.dialogues[23], true, Vector3.zero, p[2].transform));
			while (MainManager.instance.message)
				yield return null;
			
			EventControl.temproutine = StartCoroutine(this.PartyMover(false));
			while (EventControl.temproutine != null)
				yield return null;
			
			// Follower id 96 is dropped from the extra followers at the end of the first-visit
			// scene.
			MainManager.instance.extrafollowers.Remove(96);
			MainManager.ResetCamera();
		}
		else
		{
			EventControl.temproutine = StartCoroutine(this.PartyMover(false));
			while (EventControl.temproutine != null)
				yield return null;
		}
		
		// Set on both paths, so later runs take the short path.
		MainManager.instance.flags[384] = true;
		yield return null;
		EndEvent();
	}
	/// <summary>
	/// The party and entity 1000 gather for a dialogue with confused emoticons and back-and-forth
	/// flipping, after which flag 19 is set.
	/// </summary>
	IEnumerator Event150()
	{
		EntityControl[] p = MainManager.GetPartyEntities(true);
		EntityControl q = MainManager.GetEntity(1000);
		
		MainManager.SetCamera(null, new Vector3(1.85f, 0, -4.9f), 0.03f);
		
		p[0].MoveTowards(new Vector3(3.95f, 0, -6.25f));
		p[1].MoveTowards(new Vector3(2.35f, 0, -5.6f));
		p[2].MoveTowards(new Vector3(0.8f, 0, -6.3f));
		q.MoveTowards(new Vector3(-0.7f, 0, -6.55f));
		// Lifts entity 1000's emoticon to 3.1 units above it.
		q.emoticonoffset = new Vector3(0, 3.1f);
		
		if (MainManager.map.chompy != null)
			MainManager.map.chompy.MoveTowards(-2.1f, -7.4f);
		
		// The chompy wait below is separate because the party check does not cover it.
		while (q.forcemove || !MainManager.PartyIsNotMoving())
			yield return null;
		
		if (MainManager.map.chompy != null)
		{
			while (MainManager.map.chompy.forcemove)
				yield return null;
			
			MainManager.map.chompy.flip = true;
		}
		
		for (int i = 0; i < p.Length; i++)
		{
			p[i].flip = true;
			p[i].backsprite = false;
		}
		
		q.flip = true;
		
		MainManager.SetCamera(null, new Vector3(5.35f, 1.15f, -8.1f), 0.025f, MainManager.defaultcamoffset, new Vector3(10, 20));
		yield return new WaitForSeconds(0.75f);
		
		MainManager.instance.StartCoroutine(MainManager.SetText(MainManager.map.dialogues[2], true, Vector3.zero, p[1].transform));
		while (MainManager.instance.message)
			yield return null;
		
		for (int i = 0; i < p.Length; i++)
			p[i].Emoticon(MainManager.Emoticons.DotsLong, 100);
		
		// Flips the whole party four times, 0.75 s apart, about 3 s in total.
		for (int i = 0; i < 4; i++)
		{
			for (int j = 0; j < p.Length; j++)
				p[j].FlipSimple();
			
			yield return new WaitForSeconds(0.75f);
		}
		
		MainManager.instance.StartCoroutine(MainManager.SetText(MainManager.map.dialogues[3], true, Vector3.zero, q.transform));
		while (MainManager.instance.message)
			yield return null;
		
		MainManager.SetCamera(null, new Vector3(1.85f, 0, -4.9f), 0.02f);
		yield return new WaitForSeconds(0.75f);
		
		MainManager.instance.StartCoroutine(MainManager.SetText(MainManager.map.dialogues[4], true, Vector3.zero, p[1].transform));
		while (MainManager.instance.message)
			yield return null;
		
		// q's emoticon must finish before its next line of dialogue.
		q.Emoticon(MainManager.Emoticons.DotsLong, 100);
		while (q.emoticoncooldown > 0)
			yield return null;
		
		yield return new WaitForSeconds(0.2f);
		
		MainManager.instance.StartCoroutine(MainManager.SetText(MainManager.map.dialogues[5], true, Vector3.zero, q.transform));
		while (MainManager.instance.message)
			yield return null;
		
		EventControl.temproutine = StartCoroutine(this.PartyMover(false));
		while (EventControl.temproutine != null)
			yield return null;
		
		MainManager.ResetCamera();
		MainManager.instance.flags[19] = true;
		
		yield return null;
		EndEvent();
	}
}
