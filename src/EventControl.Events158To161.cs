/*
 * Four scripted event coroutines for the same partial class, each started as an event and each
 * finishing by calling EndEvent. They drive camera moves, sounds, entity movement and dialogue in
 * a fixed order, waiting frame by frame on state such as MainManager.instance.message or an
 * entity's forcemove until it clears. Event158 and Event159 run a single fixed scene, while
 * Event160 and Event161 first branch on the current map. Event160 picks its dialogue from save
 * flags and defeat counts.
 */
using UnityEngine;
using System.Collections;

public partial class EventControl : MonoBehaviour
{
	IEnumerator Event158()
	{
		Transform book = MainManager.map.transform.GetChild(0).GetChild(0);
		ParticleSystem part = book.GetComponentInChildren<ParticleSystem>();
		// Unparenting the particle system keeps it in place while the book slides away; it is
		// destroyed separately at the end of the event.
		part.transform.parent = null;

		yield return halfsec;

		MainManager.PlaySound("Rumble",-1,1.1F,1F,true);
		// The id is read right after PlaySound so the rumble can be stopped once the book lands.
		var la = MainManager.lastsoundid;
		MainManager.ShakeScreen(0.2F,-1);
		StartCoroutine(MainManager.ShakeObject(book,new Vector3(0.1F,0),45,true));
		yield return new WaitForSeconds(0.75F);
		part.Play();
		MainManager.SetCamera(null,new Vector3(-4.45F,1.6F,4),0.04F,MainManager.defaultcamoffset,new Vector3(20,-10));
		MainManager.ShakeScreen(0.1F,-1);
		EntityControl[] p = MainManager.GetPartyEntities(true);
		for(int x=0;x<p.Length;x++)
		{
			p[x].animstate = 11;
		}
		// Start pose captured once so every frame of the slide interpolates from the same origin.
		Vector3 pos = book.transform.localPosition;
		Vector3 an = book.transform.localEulerAngles;
		StartCoroutine(MainManager.ShakeObject(book,new Vector3(0.2F,0,0.1F),45,true));

		yield return new WaitForSeconds (0.75F);
		float f=0;
		float dur=80;
		// The counter f advances by TieFramerate(1) each frame and is divided by dur to give the
		// blend factor; the loop keeps running until f passes dur+1, so the last frames use a
		// factor at or just above 1 and Vector3.Lerp, which clamps, settles on the target
		// position.
		do
		{
			book.transform.localEulerAngles = MainManager.LerpVectorAngle(an,new Vector3(-20,-45.5F,0.045F),f/dur);
			book.transform.localPosition = Vector3.Lerp(pos,new Vector3(-9.4F,1.8F,9.5F),f/dur);

			f+=MainManager.TieFramerate(1);
			yield return null;
		}while(f<dur+1);

		MainManager.DestroyTemp(part.gameObject,2);
		MainManager.StopSound(la);
		MainManager.PlaySound("ThudRocks");
		MainManager.ShakeScreen(0.3F,0.75F);

		yield return new WaitForSeconds (1.25F);

		MainManager.ResetCamera();
		// The flag is set only after the camera reset and the landing delay, so the scene has
		// fully played before the state changes.
		MainManager.instance.flags[417] = true;

		yield return null;

		EndEvent();
	}

	IEnumerator Event159()
	{
		MainManager.SetCamera(null,new Vector3(-6.45F,0,5.95F),0.025F);
		EntityControl[] p = MainManager.GetPartyEntities(true);
		EntityControl[] e = MainManager.GetEntities(new int[2] { 1000, 10 });
		MoveParty(new Vector3[4] {new Vector3(-8.45F,0,3.85F),new Vector3(-9.8F,0,4.1F),new Vector3(-10.9F,0,3.8F),new Vector3(-11.35F,0,3)});
		e[0].MoveTowards(-6.9F,3.25F);
		// Waits for both the party and the first entity to finish their moves before everyone
		// turns to face the same way.
		while (!MainManager.PartyIsNotMoving() || e[0].forcemove)
		{
			yield return null;
		}
		for(int x=0;x<p.Length;x++)
		{
			p[x].flip = true;
		}
		e[0].flip = true;
		// Chompy() is checked for null first because the follower may be absent; when present its
		// move is awaited before it is flipped.
		if(Chompy()!=null)
		{
			while (Chompy().forcemove)
			{
				yield return null;
			}
			Chompy().flip = true;
		}
		yield return null;
		MainManager.instance.StartCoroutine(MainManager.SetText(MainManager.map.dialogues[1],true,Vector3.zero,e[1].transform,e[1].npcdata));
		while (MainManager.instance.message)
		{
			yield return null;
		}
		e[1].MoveTowards(new Vector3(2,0,3.5F),0.5F);
		while (e[1].forcemove)
		{
			yield return null;
		}
		// The speaker is destroyed only after its walk finishes, so the exit is visible.
		Destroy(e[1].gameObject);

		temproutine = StartCoroutine(PartyMover(false));
		// Polls until temproutine is cleared, so the camera reset and flag wait for PartyMover to
		// end.
		while (temproutine != null)
		{
			yield return null;
		}
		
		MainManager.ResetCamera();
		MainManager.instance.flags[420] = true;

		yield return null;

		EndEvent();
	}

	IEnumerator Event160()
	{
		while (MainManager.instance.message)
		{
			yield return null;
		}

		int amt = 0;
		switch(MainManager.CurrentMap())
		{
			case MainManager.Maps.DefiantRoot3:
				// The second column of enemyencounter is summed over the listed enemy kinds to
				// give the count compared below.
				amt = MainManager.instance.enemyencounter[(int)MainManager.Enemies.Solidarian,1] + MainManager.instance.enemyencounter[(int)MainManager.Enemies.EnemySolidarian,1] + MainManager.instance.enemyencounter[(int)MainManager.Enemies.Women,1];
				string end = string.Empty;
				// The reward suffix needs flag 429 already set, and 429 is only set after the
				// first talk, so the first conversation never pays out.
				if (amt>=20 && MainManager.instance.flags[429])
				{
					end = "|break||flag,430,true||giveitem,2,"+(int)MainManager.Items.Pearl+",155|";
				}
				// Dialogue choice: flag 429 unset gives 150; set with amt 23 gives 154 plus the
				// reward suffix; set with amt 12 gives 151.
				MainManager.instance.StartCoroutine(MainManager.SetText("|align,right,true||face,caller,-1|"+MainManager.map.dialogues[(!MainManager.instance.flags[429])?150:((amt>=20)?154:151)]+end,true,Vector3.zero,call.transform,call));
				while (MainManager.instance.message)
				{
					yield return null;
				}
				// Flag 430 is set by the flag command inside the reward text, so the quest
				// completes only when that text was shown.
				if (MainManager.instance.flags[430])
				{
					MainManager.CompleteQuest(42);
				}
				MainManager.instance.flags[429] = true;
				break;

			case MainManager.Maps.BugariaResidential:
				amt = MainManager.instance.enemyencounter[(int)MainManager.Enemies.Priest,1];
				end = string.Empty;
				if (amt>=10 && MainManager.instance.flags[485])
				{
					end = "|break||flag,486,true||giveitem,1,"+(int)MainManager.Items.BlackSoap+",16|";
				}
				// Same pattern as above with a threshold of 10, and the @VAR@ placeholder is
				// filled with that threshold.
				MainManager.instance.StartCoroutine(MainManager.SetText((MainManager.map.dialogues[(!MainManager.instance.flags[485])?12:((amt>=10)?14:13)]+end).Replace("@VAR@","10"),true,Vector3.zero,call.transform,call));
				while (MainManager.instance.message)
				{
					yield return null;
				}
				if (MainManager.instance.flags[486])
				{
					MainManager.CompleteQuest(45);
				}
				MainManager.instance.flags[485] = true;
				break;

			case MainManager.Maps.TermiteIndustrial:
				amt = MainManager.instance.enemyencounter[(int)MainManager.Enemies.ClawBug,1] + MainManager.instance.enemyencounter[(int)MainManager.Enemies.ClawBug,1] + MainManager.instance.enemyencounter[(int)MainManager.Enemies.MantisBaby,1] + MainManager.instance.enemyencounter[(int)MainManager.Enemies.Crawler,1] + MainManager.instance.enemyencounter[(int)MainManager.Enemies.Snail,1] + MainManager.instance.enemyencounter[(int)MainManager.Enemies.ICreep,1] + MainManager.instance.enemyencounter[(int)MainManager.Enemies.IMeddle,1] + MainManager.instance.enemyencounter[(int)MainManager.Enemies.IWipe,1];
				end = string.Empty;
				if (amt>=50 && MainManager.instance.flags[474])
				{
					end = "|break||flag,477,true||giveitem,2,"+(int)MainManager.Items.Dilapidon+",56|";
				}
				// Here the placeholder @var@ is filled with the remaining count, for example amt
				// 38 gives 12.
				MainManager.instance.StartCoroutine(MainManager.SetText((MainManager.map.dialogues[(!MainManager.instance.flags[474])?52:((amt>=50)?53:54)]+end).Replace("@var@",(50 - amt).ToString()),true,Vector3.zero,call.transform,call));
				while (MainManager.instance.message)
				{
					yield return null;
				}
				MainManager.instance.flags[474] = true;
				break;
		}
		yield return null;
		EndEvent();
	}

	IEnumerator Event161()
	{
		EntityControl[] p = MainManager.GetPartyEntities();
		EntityControl[] e = null;
		// Only BugariaOutskirtsEast1 has a scene; on any other map the event just ends.
		switch(MainManager.CurrentMap())
		{
			case MainManager.Maps.BugariaOutskirtsEast1:
				e = MainManager.GetEntities(new int[3] {26,27,28});
				for (int x=0;x<e.Length;x++)
				{
					// alwaysactive and the layer change are applied to all three entities before
					// any of them move.
					e[x].alwaysactive = true;
					e[x].gameObject.layer = 9;
				}
				MainManager.SetCamera(null,new Vector3(3.5F,1,10.75F),0.035F);
				MainManager.ChangeMusic((int)MainManager.Musics.Defiance);
				yield return sec;
				MainManager.instance.StartCoroutine(MainManager.SetText(MainManager.map.dialogues[1],true,Vector3.zero,e[0].transform,e[0].npcdata));
				while (MainManager.instance.message)
				{
					yield return null;
				}
				e[1].MoveTowards(10.75F,3.6F);
				e[2].MoveTowards(10.75F,3.6F);
				// EntitiesAreNotMoving is given the whole array, so the wait also covers the first
				// entity, which is not moving at that point.
				while (!MainManager.EntitiesAreNotMoving(e))
				{
					yield return null;
				}
				MainManager.SetCamera(null,e[0].transform.position,0.025F,new Vector3(0,2,-5));
				MainManager.FadeMusic(0.035F);
				yield return sec;
				e[0].animstate = 0;
				yield return new WaitForSeconds (0.6F);
				MainManager.instance.StartCoroutine(MainManager.SetText(MainManager.map.dialogues[2],true,Vector3.zero,e[0].transform,e[0].npcdata));
				while (MainManager.instance.message)
				{
					yield return null;
				}
				yield return new WaitForSeconds (0.65F);
				e[0].animstate = 6;
				yield return new WaitForSeconds (0.6F);
				MainManager.instance.StartCoroutine(MainManager.SetText(MainManager.map.dialogues[3],true,Vector3.zero,e[0].transform,e[0].npcdata));
				while (MainManager.instance.message)
				{
					yield return null;
				}
				// overrideflip is set before the walk starts.
				e[0].overrideflip = true;
				e[0].MoveTowards(new Vector3(-0.5F,0,-0.4F),0.65F);
				while (e[0].forcemove)
				{
					yield return null;
				}
				// The flag is set before the entities are destroyed and the music is restored.
				MainManager.instance.flags[427] = true;
				for (int x=0;x<e.Length;x++)
				{
					Destroy(e[x].gameObject);
				}
				MainManager.ResetCamera();
				MainManager.ChangeMusic();
				break;
		}
		yield return null;
		EndEvent();
	}
}
