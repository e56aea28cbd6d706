/*
 * Runs the end-of-battle sequence and the battle's per-step UI motion. AddExperience is one long
 * coroutine: it applies end-of-battle badge heals and the EXP charm, then plays the win fanfare.
 * It then counts the EXP orbs into the party total one point at a time and, if a level was gained,
 * runs the three-way stat choice before it calls ExitBattle. MiddlePos gives the horizontal slots
 * used both for grouping the party and for placing the stat vines. SetDefaultCamera copies the
 * battle camera values into MainManager.instance. FixedUpdate moves the choice vine and the target
 * cursor and ticks turncooldown while a battle is running with no pause menu.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public partial class BattleControl : MonoBehaviour
{
	/// <summary>
	/// Must be run as a coroutine. The order matters: heals and the charm come before the EXP
	/// count, and the count finishes before the level-up, because the level-up reads the leveled
	/// flag set during counting. Every path ends in ExitBattle.
	/// </summary>
	private IEnumerator AddExperience()
	{
		// One shared accumulator: it serves as the timer for several loops and, in the letter
		// layout, as the running x offset.
		float a = 0;

		//Update everyone's statuses
		action = true;
		cancelupdate = true;
		enemy = false;
		// delay only becomes true if at least one member has hp above 0, so the half-second pause
		// is skipped when nobody was healed. The heal sound still plays whenever the badge is
		// equipped.
		bool delay = false;
		if(MainManager.BadgeIsEquipped(70))
		{
			for (int i = 0; i < MainManager.instance.playerdata.Length; i++)
			{
				if(MainManager.instance.playerdata[i].hp > 0)
				{
					Heal(ref MainManager.instance.playerdata[i], 2);
					delay = true;
				}
			}
			MainManager.PlaySound("Heal");
		}
		if(delay)
			yield return EventControl.halfsec;

		//Restore TP
		if(MainManager.BadgeIsEquipped(69))
		{
			HealTP(4);
			yield return EventControl.halfsec;
		}

		//EXP Up Charm
		checkingdead = StartCoroutine(UseCharm(Charm.ExpUp));
		while (checkingdead != null) yield return null;
		
		//Check if the battle music is still playing
		bool jingle = MainManager.musicvolume > 0 && MainManager.music[0].clip != null &&
			(MainManager.music[0].clip.name == "Battle0" || MainManager.music[0].clip.name == "Battle6");
		if(switchicon != null)
			Destroy(switchicon.gameObject);
		if(fronticon != null)
			Destroy(fronticon.gameObject);
		// Flag 613 forces a zero reward. Otherwise a battle that earned nothing still gives 1,
		// unless the enemies fled or the party is at the level cap. Example: expreward 0, no flee,
		// level 5 below cap gives 1.
		if(MainManager.instance.flags[613])
			expreward = 0;
		else if(expreward == 0 && !enemyfled && MainManager.instance.partylevel < MainManager.levelcap)
			expreward = 1;
		RefreshEXP();

		// fanfare stays null when jingle is false. The later wait loop tests jingle first, so it
		// never reads a null fanfare.
		AudioSource fanfare = null;
		if(jingle)
		{
			MainManager.FadeMusic(.05f);
			fanfare = MainManager.PlaySound("BattleWon");
			fanfare.volume = MainManager.musicvolume;
		}

		// Publishes the reward after the flag-613 and minimum adjustments above.
		MainManager.instance.flagvar[0] = expreward;
		MainManager.instance.hudcooldown = -1;

		// Waits until enemydata has no entries. A null array skips the wait entirely.
		if (enemydata != null)
			while(enemydata.Length > 0)
				yield return null;

		//Celebrate
		yield return new WaitForSeconds(.45f);
		// Every HUD child is recentred, but only living members are unfrozen and set spinning.
		// Breaking the ice first lets the celebration animation play on a frozen member.
		for (int i = 0; i < MainManager.instance.playerdata.Length; i++)
		{
			MainManager.instance.hud[i].GetChild(0).localPosition = Vector3.zero;
			if(MainManager.instance.playerdata[i].hp > 0)
			{
				if(MainManager.HasCondition(MainManager.BattleCondition.Freeze, MainManager.instance.playerdata[i]) > -1)
					MainManager.instance.playerdata[i].battleentity.BreakIce();
				MainManager.instance.playerdata[i].battleentity.spin = new Vector3(0, -17);
				MainManager.instance.playerdata[i].battleentity.animstate = 4;
			}
		}
		MainManager.instance.camtargetpos = new Vector3(-4.5f, 0, 2.5f);

		//Text holder
		Transform textholder = new GameObject("textholder").transform;
		yield return null;
		textholder.transform.parent = MainManager.GUICamera.transform;
		textholder.transform.localPosition = new Vector3(0, 0, 5);
		yield return null;
		StartCoroutine(MainManager.SetText("|sort,10000||color,4||center||dropshadow,0.05,-0.05||backbox,6|" + MainManager.menutext[117], 2, null, false, false, new Vector3(0, 3, 5), Vector3.zero, Vector2.one, textholder, null));

		//Create exp bar
		SpriteRenderer back = MainManager.NewUIObject("ExpBar", textholder.transform, new Vector3(10, 1.8f), new Vector3(1.25f, 1, 1), MainManager.guisprites[4], -1).GetComponent<SpriteRenderer>();
		lvicon = MainManager.NewUIObject("Icon", back.transform, new Vector3(-1.8f, 0, 0), Vector3.one, MainManager.guisprites[27], 0).transform; //Level icon
		back.color = Color.yellow;
		back.gameObject.AddComponent<DialogueAnim>().SetUp(new Vector3(0, 1.8f), .2f);

		//Create EXP
		yield return null;
		// EXP shows at least three digits. For example, 7 of 30 needed reads 007/30.
		DynamicFont expf = DynamicFont.SetUp(MainManager.instance.partyexp.ToString().PadLeft(3, '0') + "/" + MainManager.instance.neededexp, false, true, 2, 2, 10000, new Vector2(1.35f, 1.5f), back.transform, new Vector3(-.8f, -.55f), Color.white);
		expf.gameObject.layer = 5;

		for (int i = 0; i < MainManager.instance.playerdata.Length; i++)
			if(MainManager.instance.playerdata[i].hp > 0)
				MainManager.instance.playerdata[i].battleentity.spin = Vector3.zero;
		leveled = false;
		// Delay per counted point. Rewards under 10 tick at 0.075s, larger ones at 0.045s, so 25
		// points take about 1.1s of waiting instead of 1.9s.
		float spd = expreward < 10 ? .075f : .045f;

		//Gather exp loop
		yield return new WaitForSeconds(.15f);
		MainManager.instance.skiptext = false;
		// The loops below read skiptext, which was reset just above. Once it is true, they add
		// points without waiting.
		Coroutine troutine = StartCoroutine(GetSkip());
		if(bigexporbs != null)
		{
			// Big orbs are consumed from the last index down. Each one is worth 10 points, added
			// one at a time so Leveled can fire mid-orb and the text updates per point. Null
			// entries are skipped without a wait.
			int i = bigexporbs.Length-1;
			while(i >= 0)
			{
				if(bigexporbs[i] != null)
				{
					Destroy(bigexporbs[i].gameObject);
					for (int c = 0; c < 10; c++)
					{
						if(MainManager.AddExp(1))
							Leveled();
						expf.text = MainManager.instance.partyexp.ToString().PadLeft(3, '0') + "/" + MainManager.instance.neededexp;
						if(!MainManager.instance.skiptext)
							yield return new WaitForSeconds(spd);
					}
				}
				i --;
			}
		}
		yield return null;
		// Small orbs are worth 1 point each. Here the wait happens on every index, null or not.
		if(smallexporbs != null)
		{
			int i = smallexporbs.Length-1;
			while(i >= 0)
			{
				if(smallexporbs[i] != null)
				{
					Destroy(smallexporbs[i].gameObject);
					if(MainManager.AddExp(1))
						Leveled();
					expf.text = MainManager.instance.partyexp.ToString().PadLeft(3, '0') + "/" + MainManager.instance.neededexp;
				}
				if(!MainManager.instance.skiptext)
					yield return new WaitForSeconds(spd);
				i --;
			}
		}
		// Stops the skip watcher. If skipping happened, the text is refreshed once and held for
		// 0.2s so the final total is visible.
		if(troutine != null)
			StopCoroutine(troutine);
		if(MainManager.instance.skiptext)
		{
			expf.text = MainManager.instance.partyexp.ToString().PadLeft(3, '0') + "/" + MainManager.instance.neededexp;
			yield return new WaitForSeconds(.2f);
		}
		yield return null;

		MainManager.instance.skiptext = false;
		// Holds the result for roughly 50 steps of 0.02 at the base rate, or until any key is
		// pressed.
		a = 0;
		while(a < 1 && !MainManager.GetKey())
		{
			a += MainManager.TieFramerate(.02f);
			yield return null;
		}

		// Lets the fanfare play up to 2.35s, or until it stops, before the bar slides off to x
		// -40.
		while(jingle && fanfare.time < 2.35d && fanfare.isPlaying)
			yield return null;
		back.gameObject.AddComponent<DialogueAnim>().SetUp(new Vector3(-40, 1.8f), .1f);
		yield return EventControl.halfsec;

		Destroy(textholder.gameObject);

		//Level Up
		yield return null;
		// Only one level is added per battle here, even if several AddExp calls returned true
		// during counting.
		if(leveled && MainManager.instance.partylevel < MainManager.levelcap)
		{
			MainManager.instance.partylevel ++;
			yield return EventControl.quartersec;
			// The next level's cost grows by a tier based on the new level: +1 below 15, +2 from
			// 15, +3 from 24, and +5 in all cases under flag 656. Example: reaching 15 outside
			// that flag adds 2. At the cap the cost is left unchanged.
			if(MainManager.instance.partylevel < MainManager.levelcap)
			{
				if(MainManager.instance.flags[656]) //Hard Mode
					MainManager.instance.neededexp += 5;
				else if (MainManager.instance.partylevel >= 24)
					MainManager.instance.neededexp += 3;
				else if (MainManager.instance.partylevel >= 15)
					MainManager.instance.neededexp += 2;
				else
					MainManager.instance.neededexp ++;
			}
			MainManager.ChangeMusic("LevelUp");
			//Sparkles
			(Instantiate(Resources.Load("Prefabs/Particles/Floweretti"), new Vector3(0, 15, 4), Quaternion.Euler(90, 0, 0)) as GameObject).transform.parent = battlemap.transform;
			// Letter sprites are chosen per language, falling back to set 0 when a language has
			// none.
			Sprite[] lt = Resources.LoadAll<Sprite>("Sprites/GUI/BattleMessage/rank" + MainManager.languageid);
			if (lt == null || lt.Length == 0)
				lt = Resources.LoadAll<Sprite>("Sprites/GUI/BattleMessage/rank0");
			yield return null;
			// Only active objects tagged Enemy are destroyed.
			GameObject[] en = GameObject.FindGameObjectsWithTag("Enemy");
			for (int i = 0; i < en.Length; i++)
				if(en[i].activeSelf)
					Destroy(en[i]);
			SetDefaultCamera();

			//Restore HP and TP
			MainManager.Heal();

			//Reset turn cooldown
			MainManager.instance.hudcooldown = -1;

			//Reset option
			MainManager.instance.option = 0;
			MainManager.instance.maxoptions = 3;

			//Group of people
			Vector3[] stp = new Vector3[MainManager.instance.playerdata.Length];
			// Start positions are stored so each member can lerp from there to its MiddlePos slot.
			for (int i = 0; i < MainManager.instance.playerdata.Length; i++)
			{
				MainManager.instance.playerdata[i].battleentity.animstate = 4;
				MainManager.instance.playerdata[i].battleentity.spin = new Vector3(0, 20);
				stp[i] = MainManager.instance.playerdata[i].battleentity.transform.position;
			}
			a = 0;
			// At 0.03 per tied step the regrouping takes about 34 steps.
			while(a < 1)
			{
				for (int i = 0; i < MainManager.instance.playerdata.Length; i++)
					MainManager.instance.playerdata[i].battleentity.transform.position = Vector3.Lerp(stp[i], MiddlePos(i, MainManager.instance.playerdata.Length), a);
				a += MainManager.TieFramerate(.03f);
				yield return null;
			}
			for (int i = 0; i < MainManager.instance.playerdata.Length; i++)
			{
				MainManager.instance.playerdata[i].battleentity.spin = Vector3.zero;
				MainManager.instance.playerdata[i].battleentity.specialanim = MainManager.instance.playerdata[i].battleentity.StartCoroutine(MainManager.instance.playerdata[i].battleentity.SpecialAnimation("levelup"));
			}
			
			//Massive letters
			Transform h = new GameObject("LetterHolder").transform;
			h.transform.parent = MainManager.GUICamera.transform;
			h.transform.localPosition = Vector3.zero;
			SpriteRenderer[] rl = new SpriteRenderer[lt.Length];
			a = 0;
			// Letters are laid out left to right, each advancing by its sprite width plus 0.025.
			// After the letter numbered rankletter for the language, one extra unit of gap is
			// added.
			for (int i = 0; i < rl.Length; i ++)
			{
				rl[i] = MainManager.NewUIObject("letter" + i, h, new Vector3(a, 99, 5), Vector3.one, lt[i], 1).GetComponent<SpriteRenderer>();
				FontEffects fff = rl[i].gameObject.AddComponent<FontEffects>();
				fff.SetEffects(false, false, true, false, false, -1, i);
				a += rl[i].sprite.bounds.size.x + .025f;
				if (i + 1 == rankletter[MainManager.languageid]) //Add a missing space
					a += 1;
			}
			// Centres the word: three letters 1 wide give a = 3.075, so the holder sits at
			// -1.5375.
			h.transform.localPosition = new Vector3(-(a/2), 0);
			a = 0;
			// Staggered drop: letter i starts moving once a passes i/n. With 5 letters, the last
			// starts at a = 0.8 and lands at 1.8, before a reaches 2.
			while(a < 2)
			{
				for (int i = 0; i < rl.Length; i ++)
					rl[i].transform.localPosition = Vector3.Lerp(new Vector3(rl[i].transform.localPosition.x, 99, 5), new Vector3(rl[i].transform.localPosition.x, 0, 5), Mathf.Clamp01(a - (i * (1f / rl.Length))));
				a += MainManager.TieFramerate(.01f);
				yield return null;
			}

			yield return new WaitForSeconds(.65f);

			//Start fading
			a = 0;
			while(a < 1)
			{
				for (int i = 0; i < rl.Length; i ++)
				{
					// Each letter's x scale shrinks to 0 while y grows to 1.25, as it spins about
					// the vertical axis.
					rl[i].transform.localScale = Vector3.Lerp(Vector3.one, new Vector3(0, 1.25f, 1), a);
					rl[i].transform.localEulerAngles += Vector3.up * MainManager.TieFramerate(5);
				}
				a += MainManager.TieFramerate(.03f);
				yield return null;
			}
			Destroy(h.gameObject);

			//UI vines
			SpriteRenderer[,] statvines = new SpriteRenderer[3, 2];
			DialogueAnim[] vineanims = new DialogueAnim[3];
			// Icon sprite indices for vines 0, 1 and 2. Vine i is highlighted when option equals
			// i, and the option switch below applies HP, TP and MP in that order.
			int[] ti = new int[]{24, 28, 61};
			for (int i = 0; i < 3; i++)
			{
				GameObject s = Instantiate(Resources.Load("Prefabs/Objects/Vine")) as GameObject;
				s.transform.localScale = Vector3.one * 2;
				statvines[i, 0] = s.GetComponentInChildren<SpriteRenderer>();
				statvines[i, 0].sprite = MainManager.guisprites[42];
				statvines[i, 0].transform.localEulerAngles = new Vector3(180, 90);
				statvines[i, 0].transform.localScale = Vector3.one;
				statvines[i, 0].gameObject.layer = 15;
				statvines[i, 1] = new GameObject("Overicon").AddComponent<SpriteRenderer>();
				statvines[i, 1].sprite = MainManager.guisprites[ti[i]];
				statvines[i, 1].transform.parent = s.transform;
				statvines[i, 1].transform.localPosition = statvines[i, 0].transform.localPosition + statvines[i, 0].transform.forward.normalized * .1f; 
				statvines[i, 1].transform.localEulerAngles = new Vector3(180, 90);
				statvines[i, 1].material = statvines[i, 0].material;
				// Render queue 6001 against the vine's 6000 draws the icon over its vine.
				statvines[i, 1].material.renderQueue = 6001;
				statvines[i, 0].material.renderQueue = 6000;
				statvines[i, 0].material.color = Color.yellow;
				statvines[i, 1].material.color = Color.white;
				statvines[i, 1].gameObject.layer = 15;
				if(i == 1)
					statvines[i, 1].transform.localScale = Vector3.one * .75f;
				s.transform.localScale = new Vector3(1, .25f, 1);
				s.transform.parent = battlemap.transform;
				s.transform.localEulerAngles = new Vector3(-180, -90);
				// MiddlePos with 3 slots spreads the vines to x -4.5, 0 and 4.5.
				s.transform.localPosition = new Vector3(MiddlePos(i, 3).x, 9.25f, 0);
				vineanims[i] = s.AddComponent<DialogueAnim>();
				vineanims[i].SetUp(Vector3.one * 2, Vector3.zero, 1/50f);
			}

			//Stat changes
			caninputcooldown = 10;
			MainManager.instance.hudcooldown = 1;
			SpriteRenderer medalhud = MainManager.NewUIObject("medalhud", MainManager.GUICamera.transform, new Vector3(3.7f, 10, 5), new Vector3(.55f, .65f, 1), MainManager.guisprites[4]).GetComponent<SpriteRenderer>();
			medalhud.color = Color.yellow;
			MainManager.NewUIObject("medalicon", medalhud.transform, new Vector3(-2.3f, 0), new Vector3(1.3f, 1), MainManager.guisprites[61], 1);
			// Both sides are padded to two digits; for example 5 of 12 shows 05/12.
			DynamicFont df = DynamicFont.SetUp(MainManager.instance.bp.ToString().PadLeft(2, '0') + "/" + MainManager.instance.maxbp.ToString().PadLeft(2, '0'), false, true, 2, 2, 1, Vector2.one * 1.75f, medalhud.transform, new Vector3(-.8f, -.6f), Color.white);
			df.dropshadow = true;
			medalhud.gameObject.AddComponent<DialogueAnim>().SetUp(new Vector3(.55f, .65f), new Vector3(3.65f, 4.25f , 5), .2f);

			yield return new WaitForSeconds(.8f);
			DialogueAnim window = MainManager.Create9Box(new Vector3(0, -4, 5), new Vector2(16, 2.25f), 0, -5, Color.white, true).GetComponent<DialogueAnim>();
			StartCoroutine(MainManager.SetText("|single|" + MainManager.menutext[122], new Vector3(-7.5f, .15f), window.transform));
			Transform ic = MainManager.NewUIObject("t", MainManager.GUICamera.transform, new Vector3(7.75f, -4.85f, 10), Vector3.one, MainManager.cursorsprite[0], 20).transform;
			ic.gameObject.AddComponent<SpriteBounce>().SetUp(.1f, 10);
			ic.transform.localEulerAngles = new Vector3(0, 0, -90);
			while (!MainManager.GetKey(MainManager.Key.Space))
				yield return null;
			MainManager.PlaySound("Confirm");
			yield return null;
			// The prompt arrow is parked far off-screen under battlemap rather than destroyed.
			ic.parent = battlemap.transform;
			ic.transform.localPosition = new Vector3(0, 9999);
			MainManager.DestroyText(window.transform);

			//Restore HUD position
			MainManager.instance.hudcooldown = 1;

			//Details
			StartCoroutine(MainManager.SetText("|single|" + MainManager.menutext[119], new Vector3(-7.5f, .15f), window.transform));

			//Selector
			while(true)
			{
				// Comparing against loption redraws the description, menutext 119 + option, only
				// on the frame the option changes.
				int loption = MainManager.instance.option;
				if (caninputcooldown <= 0)
				{
					if(MainManager.GetKey(MainManager.Key.Up))
					{
						MainManager.instance.option --;
						// Wraps the choice: Up from 0 goes to 2, and Down from 2 goes to 0.
						if(MainManager.instance.option < 0)
							MainManager.instance.option = 2;
						MainManager.PlayScrollSound();
						caninputcooldown = 3;
					}
					else if(MainManager.GetKey(MainManager.Key.Down))
					{
						MainManager.instance.option ++;
						if(MainManager.instance.option >= 3)
							MainManager.instance.option = 0;
						MainManager.PlayScrollSound();
						caninputcooldown = 3;
					}
					if (MainManager.GetKey(MainManager.Key.Space))
					{
						MainManager.PlaySound("LevelUp");
						break;
					}
				}
				else
					caninputcooldown -= MainManager.framestep;
				if(loption != MainManager.instance.option)
				{
					MainManager.DestroyText(window.transform);
					StartCoroutine(MainManager.SetText("|single|" + MainManager.menutext[119 + MainManager.instance.option], new Vector3(-7.5f, .15f), window.transform));
				}
					// The selected vine spins about z and grows toward 1.25. The others snap back
					// to the default angle and ease back to scale 1.
					for (int i = 0; i < 3; i++)
					{
						if (i == MainManager.instance.option)
						{
							statvines[i, 0].transform.localEulerAngles += new Vector3(0, 0, MainManager.TieFramerate(5));
							statvines[i, 0].transform.localScale = Vector3.Lerp(statvines[i, 0].transform.localScale, Vector3.one * 1.25f, MainManager.TieFramerate(.1f));
						}
						else
						{
							statvines[i, 0].transform.localEulerAngles = new Vector3(180, 90);
							statvines[i, 0].transform.localScale = Vector3.Lerp(statvines[i, 0].transform.localScale, Vector3.one, MainManager.TieFramerate(.1f));
						}
					}
				yield return null;
			}
			a = 0;
			// The unchosen vines lerp toward y 20 with a rising factor, so they accelerate upward.
			// The chosen vine is held at the default angle.
			while(a < 1)
			{
				for (int i = 0; i < 3; i++)
					if (i != MainManager.instance.option)
						statvines[i, 0].transform.parent.localPosition = Vector3.Lerp(statvines[i, 0].transform.parent.localPosition, new Vector3(statvines[i, 0].transform.parent.localPosition.x, 20, 0), a);
				statvines[MainManager.instance.option, 0].transform.localEulerAngles = new Vector3(180, 90);
				a += MainManager.TieFramerate(.025f);
				yield return null;
			}

			//Charge up
			MainManager.PlaySound("CrowdClap", 9, 1, .5f);
			// Only the MP choice changes bp, so only that case rewrites the medal display. The HP
			// choice raises basehp and maxhp directly for every member, on top of the stat bonus.
			switch(MainManager.instance.option)
			{
				//Max HP
				case 0:
				for (int i = 0; i < MainManager.instance.playerdata.Length; i++)
				{
					MainManager.instance.playerdata[i].basehp ++;
					MainManager.instance.playerdata[i].maxhp ++;
				}
				MainManager.AddStatBonus(MainManager.StatBonus.HP, 1);
				break;
				//Max TP
				case 1:
				MainManager.AddStatBonus(MainManager.StatBonus.TP, 3);
				break;
				//Max MP
				case 2:
				MainManager.AddStatBonus(MainManager.StatBonus.MP, 3);
				MainManager.instance.maxbp += 3;
				MainManager.instance.bp += 3;
				df.text = MainManager.instance.bp.ToString().PadLeft(2, '0') + "/" + MainManager.instance.maxbp.ToString().PadLeft(2, '0');
				break;
			}
			// Applies the bonus just recorded by AddStatBonus.
			MainManager.ApplyStatBonus();
			
			//Dance
			for (int i = 0; i < MainManager.instance.playerdata.Length; i++)
			{
				// Each trueid gets its own pose. Members with other ids keep their current
				// animation.
				switch(MainManager.instance.playerdata[i].trueid)
				{
					case 0:
					MainManager.instance.playerdata[i].battleentity.animstate = 111;
					StartCoroutine(MainManager.instance.playerdata[i].battleentity.SlowSpinStop(new Vector3(0, -20), defaultpresstime));
					break;
					case 1:
					MainManager.instance.playerdata[i].battleentity.animstate = 114;
					MainManager.instance.playerdata[i].battleentity.flip = !MainManager.instance.playerdata[i].battleentity.flip;
					break;
					case 2:
					MainManager.instance.playerdata[i].battleentity.animstate = 115;
					break;
				}
			}

			yield return null;
			// Applied again after LevelUpMessage.
			MainManager.ApplyBadges();

			MainManager.instance.hudcooldown = -1;
			medalhud.GetComponent<DialogueAnim>().targetpos = new Vector3(3.7f, 10 , 5);
			Destroy(medalhud.gameObject, .5f);

			yield return EventControl.halfsec;
			Destroy(window.gameObject);
			// Reset to 0 so the wait below lasts until LevelUpMessage, or other code, sets the
			// slot nonzero.
			MainManager.instance.flagvar[2] = 0;
			StartCoroutine(MainManager.LevelUpMessage());
			while(MainManager.instance.flagvar[2] == 0)
				yield return null;
			MainManager.ApplyBadges();
			yield return null;
			MainManager.Heal(true, true);
			MainManager.instance.hudcooldown = -1;
		}
		else if(MainManager.instance.partylevel >= MainManager.levelcap) //If we're at max level
		{
			// A party already at the cap gets the heal without the level-up sequence.
			MainManager.Heal();
		}

		yield return null;
		// Stops what was played on 9, such as the crowd clap, before leaving the battle.
		MainManager.StopSound(9, .002f);
		ExitBattle();
	}

	#region AddExperience Support

	//Position for a specified amount of things
	private Vector3 MiddlePos(int slot, int max)
	{
		// Slot offsets along x: 2 items give -3 and 3; 3 items give -4.5, 0 and 4.5. Any other
		// count, including 1 or 4, returns zero for every slot.
		Vector3 r = Vector3.zero;
		if(max == 2)
		{
			if(slot == 0)
				r = new Vector3(-3, 0, 0);
			else
				r = new Vector3(3, 0, 0);
		}
		else if(max == 3)
		{
			if(slot == 0)
				r = new Vector3(-4.5f, 0, 0);
			else if (slot == 2)
				r = new Vector3(4.5f, 0, 0);
		}
		return r;
	}
	#endregion

	#region BattleControlMain Support

	//Sets the battle camera to the default
	public static void SetDefaultCamera(bool snap)
	{
		// snap resets both MainManager.instance and the battle's stored offset and position to
		// battlecampos and zero. Without snap, the battle's current stored values are reused.
		if(snap)
		{
			MainManager.instance.camspeed = .1f;
			MainManager.instance.camoffset = MainManager.battlecampos;
			MainManager.instance.camangleoffset = MainManager.battlecamangle;
			MainManager.instance.camtarget = null;
			MainManager.instance.camtargetpos = Vector3.zero;
			MainManager.battle.camoffset = MainManager.battlecampos;
			MainManager.battle.campos = Vector3.zero;
		}
		else
			SetDefaultCamera();
	}
	/// <summary>
	/// The camera follows the battle's stored campos and camoffset, with the target cleared so
	/// camtargetpos is used.
	/// </summary>
	public static void SetDefaultCamera()
	{
		MainManager.instance.camspeed = .1f;
		MainManager.instance.camoffset = MainManager.battle.camoffset;
		MainManager.instance.camangleoffset = MainManager.battlecamangle;
		MainManager.instance.camtarget = null;
		MainManager.instance.camtargetpos = MainManager.battle.campos;
	}
	#endregion

	#region FixedUpdate Method (Framerate Independent)

	//Vine rotation
	void UpdateRotation(int offset)
	{
		// Target angle is -(360 / vineoption) * offset, minus up to 24 degrees based on how far
		// left the vine sits on screen. Example: vineoption 5, offset 2 and viewport x 0.5 give
		// -144 - 12 = -156. It eases there at 0.2 per step.
		choicevine.transform.eulerAngles = new Vector3(0, Mathf.LerpAngle(
			//A
			choicevine.transform.eulerAngles.y,
			//B
			-((360 / vineoption) * offset) - (24 * (1-MainManager.MainCamera.WorldToViewportPoint(choicevine.transform.position).x)),
			//C
			.1f*2), //Lerp
											  0);
	}

	/// <summary>
	/// Runs once per fixed step, so its fixed lerp factors and its turncooldown decrement are
	/// independent of framerate. Nothing here runs outside battle or while the pause menu exists.
	/// </summary>
	void FixedUpdate()
	{
		if(MainManager.instance.inbattle && MainManager.pausemenu == null)
		{
			if(choicevine != null)
			{
				if(currentaction == Pick.Action)
				{
					//Set everything small
					for (int i = 0; i < choicevine.transform.GetChild(0).childCount; i++)
					{
						// While picking an action, every icon eases to a uniform 2.5.
						choicevine.transform.GetChild(0).GetChild(i).localScale = Vector3.Lerp(choicevine.transform.GetChild(0).GetChild(i).localScale, Vector3.one * 2.5f, .15f);
					}
					//Rotate to option
					UpdateRotation(option);
				}
				else
				{
					// Outside action picking, the vine stays turned to the last chosen option.
					// That option is drawn 2 tall when picking a player and 2.5 otherwise, and the
					// rest are squashed to 1.5.
					UpdateRotation(lastoption);
					//Set last option big
					for (int i = 0; i < choicevine.transform.GetChild(0).childCount; i++)
					{
						if (lastoption == i)
						{
							if (currentaction == Pick.SelectPlayer)
								choicevine.transform.GetChild(0).GetChild(i).localScale = Vector3.Lerp(choicevine.transform.GetChild(0).GetChild(i).localScale, new Vector3(2.5f, 2, 2.5f), .15f);
							else
								choicevine.transform.GetChild(0).GetChild(i).localScale = Vector3.Lerp(choicevine.transform.GetChild(0).GetChild(i).localScale, new Vector3(2.5f, 2.5f, 2.5f), .15f);
						}
						else
							choicevine.transform.GetChild(0).GetChild(i).localScale = Vector3.Lerp(choicevine.transform.GetChild(0).GetChild(i).localScale, new Vector3(2.5f, 1.5f, 2.5f), .15f);
					}
				}

				//Push offscreen again
				if (enemy || action)
					choicevine.transform.position = new Vector3(0, 999);
			}
			if(cursor != null)
			{
				if(!action && currentaction != Pick.Action)
				{
					if(itemarea == AttackArea.SingleAlly || itemarea == AttackArea.None)
					{
						// A cursor parked above y 20, such as at 100, jumps straight to its
						// target. Otherwise it eases there at 0.2 per step.
						float sp = cursor.transform.position.y > 20 ? 1f : .2f;
						if(currentaction == Pick.SelectEnemy)
						{
							//Find the top of the bounds
							if(currentchoice == Actions.Item || currentchoice == Actions.Skill || currentchoice == Actions.Strategy)
							{
								// Items, skills and strategies index the filtered avaliabletargets
								// list, while other choices index enemydata directly. Underground
								// targets get the cursor just one unit up instead of at their
								// height plus offset.
								Vector3 targ = avaliabletargets[option].position == BattlePosition.Underground ? Vector3.up : avaliabletargets[option].cursoroffset + (Vector3.up * avaliabletargets[option].battleentity.height);
								cursor.transform.position = Vector3.Lerp(cursor.transform.position, avaliabletargets[option].battleentity.transform.position + targ, sp);
							}
							else
							{
								Vector3 targ = enemydata[option].position == BattlePosition.Underground ? Vector3.up : enemydata[option].cursoroffset + (Vector3.up * enemydata[option].battleentity.height);
								cursor.transform.position = Vector3.Lerp(cursor.transform.position, enemydata[option].battleentity.transform.position + targ, sp);
							}
						}
						else if(currentaction == Pick.SelectPlayer)
							cursor.transform.position = Vector3.Lerp(cursor.transform.position, MainManager.instance.playerdata[option].battleentity.transform.position + MainManager.instance.playerdata[option].cursoroffset, sp);
					}
					else
						cursor.transform.position = new Vector3(0, 100, 0);
				}
				else
					cursor.transform.position = new Vector3(0, 100, 0);
			}
			// Ticks down once per fixed step and stops at 0.
			if(turncooldown > 0)
				turncooldown--;
			// Entities are updated only once halfload is set.
			if(halfload)
				UpdateEntities();
		}
	}
	#endregion
}
