/*
 * Four coroutine events on the partial EventControl class. Each one runs to its end and then calls
 * EndEvent. They share one pattern: open a box with MainManager.DialogueText, then yield every
 * frame while MainManager.instance.message stays true. Progress lives in
 * MainManager.instance.flags and flagvar, so later runs take different branches. Event189 pays
 * tiered rewards for a growing count, Event190 branches on a chain of flags, Event191 checks the
 * order of four placed items, and Event192 runs a map change with a one-time battle.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public partial class EventControl : MonoBehaviour
{
        private IEnumerator Event189()
	{
		// Waits until any box that is already open closes, so the event's own dialogue doesn't
		// overlap it.
		while (MainManager.instance.message)
		{
	    		yield return null;
		}
		// On the first talk, flag 579 is unset, so only dialogue 17 plays and no rewards are
		// checked.
		if (!(MainManager.instance.flags[579]))
		{
			MainManager.DialogueText(MainManager.map.dialogues[17], call.transform, call);
			while (MainManager.instance.message)
			{
		    		yield return null;
			}
			MainManager.instance.flags[579] = true;
		}
		else if (MainManager.instance.flagvar[53] == 10)
		{
			// flagvar[53] counts tiers already paid, so at 10 every entry of rewards has been
			// claimed.
			MainManager.DialogueText(MainManager.map.dialogues[26], call.transform, call);
			while (MainManager.instance.message)
			{
		    		yield return null;
			}
		}
		else
		{
			MainManager.DialogueText(MainManager.map.dialogues[18], call.transform, call);
			while (MainManager.instance.message)
			{
		    		yield return null;
			}
			call.entity.Emoticon(MainManager.Emoticons.DotsLong, 100);
			while (call.entity.emoticoncooldown > 0)
			{
		    		yield return null;
			}
			// Each entry's value picks the GiveItem call. Negatives use type -1 with the absolute
			// value, 0–999 use type 2, 1000–1999 use type 3 minus 1000, and 2000–2999 use type 1
			// minus 2000. For example, -10 gives GiveItem(-1, 10), 1043 gives GiveItem(3, 43) and
			// 2083 gives GiveItem(1, 83).
			var rewards = new int[]
			{
		    		-10,
		    		1043,
		    		1044,
		    		-20,
		    		69,
		    		-30,
		    		1045,
		    		1046,
		    		1047,
		    		2083
			};
			bool onereward = false;
			int discamt = 0, r = 0;
			// Counts the true entries among the first librarylimit[0] slots of row 0 of
			// librarystuff.
			for (int i = 0; i < MainManager.librarylimit[0]; i++)
			{
		    		if (MainManager.instance.librarystuff[0, i])
					{
						discamt++;
					}
			}
			MainManager.instance.flagvar[0] = discamt;
			// flagvar[54] holds the count from the previous talk, so a zero picks dialogue 19 and
			// anything else picks 20. It is overwritten just below.
			MainManager.DialogueText(MainManager.map.dialogues[MainManager.instance.flagvar[54] == 0? 19: 20], call.transform, call);
			while (MainManager.instance.message)
			{
		    		yield return null;
			}
			MainManager.instance.flagvar[54] = discamt;
			for (int i = 0; i < rewards.Length; i++)
			{
		    		// Tier i pays when it is not yet claimed and the count reaches 5*(i+1).
		    		// flagvar[53] rises inside the loop, so several tiers can pay in one talk, in
		    		// order. With flagvar[53]=0 and a count of 12, tier 0 pays (12≥5), then tier 1
		    		// pays (12≥10), and tier 2 stops (12<15).
		    		if (MainManager.instance.flagvar[53] < i + 1 && discamt >= 5 * (i + 1))
				{
					// The first reward in this talk uses dialogue 21, and any later ones use 22.
					MainManager.DialogueText(MainManager.map.dialogues[onereward? 22: 21], call.transform, call);
					while (MainManager.instance.message)
					{
						yield return null;
					}
					if (rewards[i] < 0)
					{
						GiveItem(-1, Mathf.Abs(rewards[i]));
					}
					else if (rewards[i] >= 0 && rewards[i] < 1000)
					{
						GiveItem(2, rewards[i]);
					}
					else if (rewards[i] >= 1000 && rewards[i] < 2000)
					{
						GiveItem(3, Mathf.Abs(1000 - rewards[i]));
					}
					else if (rewards[i] >= 2000 && rewards[i] < 3000)
					{
						GiveItem(1, Mathf.Abs(2000 - rewards[i]));
					}
					// GiveItem can open a message, so this waits for it before the next tier.
					while (MainManager.instance.message)
					{
						yield return null;
					}
					onereward = true;
					MainManager.instance.flagvar[53]++;
					r++;
				}
			}
			// Picks dialogue 23 if nothing was paid, 25 if all ten tiers are now claimed, and 24
			// otherwise.
			MainManager.DialogueText(MainManager.map.dialogues[r == 0? 23: MainManager.instance.flagvar[53] == 10? 25: 24], call.transform, call);
			while (MainManager.instance.message)
			{
		    		yield return null;
			}
		}
		yield return null;
		EndEvent();
	}
        private IEnumerator Event190()
	{
		// With no caller, this branch plays the startup sequence and sets flag 552, which moves
		// later talks to the next branch.
		if (call == null)
		{
			MainManager.PlaySound("StartUp", -1, 1.1f, 1);
			yield return halfsec;
			MainManager.ShakeScreen(0.1f, 0.65f, true);
			MainManager.instance.flags[552] = true;
			yield return sec;
			MainManager.DialogueText("|boxstyle,6||glitchy||color,5||sound,BlackTextBox|" + MainManager.map.dialogues[3], null, null);
			while (MainManager.instance.message)
			{
		    		yield return null;
			}
		}
		else if (!(MainManager.instance.flags[552]))
		{
			// Before flag 552, a plain interaction shows dialogue 1, and an interaction by hit
			// does nothing.
			if (!(call.interactedwithhit))
			{
		    		MainManager.DialogueText("|boxstyle,6||glitchy||color,5||sound,BlackTextBox|" + MainManager.map.dialogues[1], null, null);
		    		while (MainManager.instance.message)
				{
					yield return null;
				}
			}
		}
		else if (!(MainManager.instance.flags[553]))
		{
			if (!(call.interactedwithhit))
			{
		    		MainManager.DialogueText(MainManager.map.dialogues[2], null, null);
			    	while (MainManager.instance.message)
				{
						yield return null;
				}
			}
			else
			{
				// Hitting while flag 553 is unset plays the impact effects at the caller's
				// position.
				MainManager.PlaySound("Death3");
				MainManager.ShakeScreen(0.1f, 0.65f, true);
				MainManager.HitPart(call.transform.position);
				yield return sec;
				MainManager.PlaySound("BlackTextBox", -1, 0.7f, 1);
				// Flips flag 553 ten times, one flip per tenth of a second. The line after forces
				// it true, so its final state doesn't rest on the toggle count.
				for (int i = 0; i < 10; i++)
				{
		    			MainManager.instance.flags[553] = !(MainManager.instance.flags[553]);
		    			yield return tenthsec;
				}
				MainManager.instance.flags[553] = true;
				MainManager.DialogueText(MainManager.map.dialogues[4], null, null);
			    	while (MainManager.instance.message)
				{
					yield return null;
				}
			}
		}
		else
		{
			MainManager.DialogueText("|boxstyle,6||glitchy||color,5||sound,BlackTextBox|" + MainManager.map.dialogues[5] + "|prompt,yesno,-11,-11|", null, null);
		    	while (MainManager.instance.message)
			{
				yield return null;
			}
			// Only option 0, the first choice of the yes/no prompt, toggles flag 550.
			if (MainManager.instance.option == 0)
			{
		    		MainManager.instance.flags[550] = !(MainManager.instance.flags[550]);
		    		yield return halfsec;
			}
		}
		yield return null;
		EndEvent();
	}
	private IEnumerator Event191()
	{
		var placeditems = new List<int>();
		// Runs the placing sequence only if list 1 of items holds at least one of the ids 163–166.
		if (MainManager.instance.items[1].Contains(163) || MainManager.instance.items[1].Contains(164) || MainManager.instance.items[1].Contains(165) || MainManager.instance.items[1].Contains(166))
		{
			// GetComponentsInChildren includes child 0 itself, so obj[0] is the moving block and
			// obj[1..4] are the four props.
			Transform[] obj = MainManager.map.mainmesh.GetChild(0).GetComponentsInChildren<Transform>(true);
			var bpos = new Vector3[4];
			// Saves each prop's starting local position, which also serves as the slot for
			// placement step i.
			for (int i = 0; i < 4; i++)
			{
		    		bpos[i] = obj[i + 1].transform.localPosition;
			}
			for (int i = 0; i < 4; i++)
			{
		    		MainManager.DialogueText("|bleep,2,1,1||boxstyle,4|" + MainManager.map.dialogues[i == 0? 1: 2] + "|pickitem,1,-11,-11|", null, null);
		    		while (MainManager.instance.message)
				{
					yield return null;
				}
				// Cancelling the pick list ends placing early, and what was placed so far is
				// judged below.
				if (MainManager.listcanceled)
				{
					break;
				}
				// The picked id arrives in flagvar[0]. Anything outside 163–166 ends the placing.
				if (MainManager.instance.flagvar[0] >= 163 && MainManager.instance.flagvar[0] <= 166)
				{
					placeditems.Add(MainManager.instance.flagvar[0]);
					// Maps id 163 to prop 1 and 166 to prop 4. The prop then moves to the slot of
					// the current step.
					int propindex = Mathf.Abs(MainManager.instance.flagvar[0] - 163);
					if (MainManager.instance.items[1].Contains(163) || MainManager.instance.items[1].Contains(164) || MainManager.instance.items[1].Contains(165) || MainManager.instance.items[1].Contains(166))
					{
						obj[propindex + 1].gameObject.SetActive(true);
						obj[propindex + 1].localPosition = bpos[i];
						yield return quartersec;
					}
					else
					{
						break;
					}
					// placeditems holds exactly the ids removed here, which lets a failure return
					// them.
					MainManager.instance.items[1].Remove(MainManager.instance.flagvar[0]);
				}
				else
				{
					break;
				}
			}
			int[] placedorder = placeditems.ToArray();
			bool success = false;
			// Success needs all four picks, and they must be placed as 163, 164, 165, 166 in
			// order.
			if (placedorder.Length == 4)
			{
				for (int i = 0; i < 4; i++)
				{
					// Success requires placedorder[k] == 163+k at every step. A break ends the loop before
					// i reaches 3, so success stays false.
					if (placedorder[i] != 163 + i)
					{
						break;
					}
					if (i == 3)
					{
						success = true;
					}
				}
			}
			if (!(success) && placeditems.Count > 0)
			{
				yield return halfsec;
				// The failure line shows dialogue 3. Only while flag 659 is unset, the inline tags
				// append dialogue 5 and set flag 659, so that extra line plays once.
				MainManager.DialogueText("|bleep,2,1,1||boxstyle,4|" + MainManager.map.dialogues[3] + (MainManager.instance.flags[659]? string.Empty: "|next,-4,Angry||boxstyle,0||flag,659,true|" + MainManager.map.dialogues[5]), null, null);
				while (MainManager.instance.message)
				{
					yield return null;
				}
			}
			// Every prop goes back to its saved position. On failure, the props are also hidden.
			for (int i = 0; i < 4; i++)
			{
				if (!(success))
				{
					obj[i + 1].gameObject.SetActive(false);
				}
				obj[i + 1].localPosition = bpos[i];
			}
			if (success)
			{
				yield return quartersec;
				ParticleSystem ps = obj[0].GetComponentInChildren<ParticleSystem>();
				ps.Play();
				MainManager.PlaySound("Rumble", -1, 1, 1, true);
				MainManager.ShakeScreen(0.05f, -1, true);
				StartCoroutine(MainManager.ShakeObject(obj[0], new Vector3(0.1f, 0), 30, true));
				yield return quartersec;
				yield return halfsec;
				Vector3 pp = obj[0].transform.localPosition, tp = new Vector3(-8f, pp.y, pp.z);
				// Slides obj[0] to x = -8 over 120 frame-steps. The loop runs until a passes b+1,
				// so its last sample uses a/b of at least 1.
				float a = 0, b = 120;
				do
				{
					obj[0].transform.localPosition = MainManager.SmoothLerp(pp, tp, a / b);
					a += MainManager.framestep;
					yield return null;
				} while (a < b + 1);
				MainManager.instance.flags[554] = true;
				MainManager.ShakeScreen(0.2f, 0.75f);
				MainManager.StopSound("Rumble");
				MainManager.PlaySound("Thud");
				// Moves the particle object far off-screen, and then the calling entity is
				// destroyed.
				ps.transform.position = new Vector3(0, 999);
				Destroy(call.gameObject);
				yield return sec;
			}
			else if (placeditems.Count > 0)
			{
				// Gives back every item consumed in a failed attempt, including a partial one,
				// because placeditems holds exactly what was removed.
				MainManager.instance.items[1].AddRange(placeditems.ToArray());
			}
		}
		else
		{
			// Without any of the four items, only dialogue 1 plays.
			MainManager.DialogueText("|bleep,2,1,1||boxstyle,4|" + MainManager.map.dialogues[1], null, null);
			while (MainManager.instance.message)
			{
		    	yield return null;
			}
		}
		yield return null;
		EndEvent();
	}
        private IEnumerator Event192()
	{
		// Party entities are fetched up front so their animation state and facing can be reset
		// after the battle.
		EntityControl[] p = MainManager.GetPartyEntities(true);
		if (MainManager.CurrentMap() == MainManager.Maps.MetalIslandAuditorium)
		{
			if (!(MainManager.instance.flags[562]))
			{
				// The music fades only before flag 562 is set, that is, before the one-time battle
				// has been won.
				MainManager.FadeMusic(0.035f);
			}
			MainManager.FadeIn();
			yield return sec;
			MainManager.LoadMap((int)MainManager.Maps.MetalIslandCatChase);
			yield return null;
			MainManager.PlaySound("FunnyCrash", 9);
			// Waits for the crash sound on channel 9 to finish before setting up the loaded map.
			while (MainManager.sounds[9].isPlaying)
			{
				yield return null;
			}
			ChangeInside(1, MainManager.GetEntity(14).npcdata);
			MainManager.PlaySound(string.Empty, 1);
			// The door under inside 1 is turned to -105 degrees and hidden. The other branch shows
			// it and swings it back to zero.
			MainManager.map.insides[1].transform.GetChild(0).localEulerAngles = new Vector3(0, 0, -105);
			MainManager.map.insides[1].transform.GetChild(0).gameObject.SetActive(false);
			var carmina = MainManager.GetEntity(13);
			SetPartyPos(new Vector3[4] {new Vector3(23.25f, 0, 9.75f), new Vector3(24.3f, 0, 11.25f), new Vector3(22.5f, 0, 12.15f), new Vector3(20.55f, 0, 10.65f)}, new bool[4], new int[4] { 18, 18, 18, 18});
			while (MainManager.sounds[1].isPlaying)
			{
				yield return null;
			}
			yield return halfsec;
			MainManager.FadeOut();
			yield return sec;
			// temproutine is polled until it becomes null, which is taken as ShakeJump having
			// finished.
			temproutine = StartCoroutine(ShakeJump(!(MainManager.instance.flags[562])));
			while (temproutine != null)
			{
				yield return null;
			}
			if (!(MainManager.instance.flags[562]))
			{
				MainManager.Heal(true, true);
				MainManager.instance.hudcooldown = 0;
				MainManager.ChangeMusic(1);
				MainManager.DialogueText("|flip,caller||boxstyle,1||shaky||line||size,1.5|" + MainManager.map.dialogues[20], carmina.transform, carmina.npcdata);
				while (MainManager.instance.message)
				{
					yield return null;
				}
				MainManager.DialogueText("|align,left,true,2.5|" + MainManager.map.dialogues[21], carmina.transform, carmina.npcdata);
				while (MainManager.instance.message)
				{
					yield return null;
				}
				// Starts a battle against enemy 34 in the Miniboss_Mettaur arena. The loop below
				// waits until MainManager.battle is null again.
				StartCoroutine(BattleControl.StartBattle(new int[1] {34}, (int)MainManager.BattleArenas.Miniboss_Mettaur, -1, "Miniboss", null, false));
				yield return halfsec;
				while (MainManager.battle != null)
				{
					yield return null;
				}
				MainManager.ResetCamera(true);
				for (int i = 0; i < p.Length; i++)
				{
					p[i].animstate = 0;
					p[i].flip = true;
				}
				yield return halfsec;
				MainManager.FadeOut();
				yield return sec;
				MainManager.DialogueText(MainManager.map.dialogues[22], carmina.transform, carmina.npcdata);
				while (MainManager.instance.message)
				{
					yield return null;
				}
				// Prize medal 14 and flag 562 are granted together, so later visits take the
				// PartyMover branch instead.
				MainManager.AddPrizeMedal(14);
				MainManager.ChangeMusic();
				MainManager.instance.flags[562] = true;
			}
			else
			{
				temproutine = StartCoroutine(PartyMover(false));
				while (temproutine != null)
				{
					yield return null;
				}
			}
		}
		else
		{
			MainManager.TeleportFollowers();
			Transform door = MainManager.map.insides[1].transform.GetChild(0);
			door.gameObject.SetActive(true);
			Vector3 an = door.transform.localEulerAngles;
			// On any other map, the party leaves inside 1 and walks to vectordata[1] of entity 14.
			ChangeInside(-1, MainManager.GetEntity(14).npcdata);
			MainManager.map.RestoreLimit(false);
			for (int i = 0; i < MainManager.instance.playerdata.Length; i++)
			{
				// Each member's target is offset by 0.05 along z per index, so the targets don't
				// coincide. The chompy follower uses 0.1.
				MainManager.instance.playerdata[i].entity.MoveTowards(MainManager.GetEntity(14).npcdata.vectordata[1] + (Vector3.forward * i * 0.05f));
			}
			if (MainManager.map.chompy != null)
			{
				MainManager.map.chompy.MoveTowards(MainManager.GetEntity(14).npcdata.vectordata[1] + (Vector3.forward * 0.1f));
			}
			while (!(MainManager.PartyIsNotMoving()))
			{
				yield return null;
			}
			if (MainManager.map.chompy != null)
			{
				while (MainManager.map.chompy.forcemove)
				{
					yield return null;
				}
			}
			// After everyone stops, the door rotates from its current angles back to zero over 40
			// frame-steps.
			float a = 0, b = 40;
			do
			{
				door.transform.localEulerAngles = MainManager.LerpVectorAngle(an, Vector3.zero, a / b);
				a += MainManager.framestep;
				yield return null;
			} while (a < b + 1);
		}
		yield return null;
		EndEvent();
	  }
  }
