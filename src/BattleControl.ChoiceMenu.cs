/*
 * Runs the player's command phase in battle. PlayerTurn refreshes the command count and vine icon
 * greying through SetMaxOptions, keeps the choice vine above the acting member, and hands input to
 * GetChoiceInput while no action runs. GetChoiceInput acts as a state machine on currentaction: in
 * BaseAction it scrolls the commands, and on confirm it moves to a target or list state; in the
 * select states it cycles option over targets and starts DoAction, Tattle or Relay. The fields
 * option, maxoptions, lastoption, target, excludeself and itemarea carry the selection across
 * frames. Coroutines set action to true, which stops GetChoiceInput from being called until they
 * clear it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public partial class BattleControl : MonoBehaviour
{


	/// <summary>
	/// Only while in battle, not cancelled or leveled, and with no pause menu open: shows no money
	/// during idle input, and sets hudcooldown to 10 when no message shows, or to -100 while a
	/// message shows with hudstats on. The superblockedthisframe countdown outside that block runs
	/// on every frame regardless of battle state.
	/// </summary>
	private void LateUpdate()
	{
		if (MainManager.instance.inbattle && !cancelupdate && !leveled && MainManager.pausemenu == null)
		{
			if (!action)
			{
				MainManager.instance.showmoney = -1;
			}
			if (!MainManager.instance.message)
			{
				MainManager.instance.hudcooldown = 10;
				if (!MainManager.instance.hudstats)
				{

				}
			}
			else
			{
				if (MainManager.instance.hudstats)
				{
					MainManager.instance.hudcooldown = -100;
				}
			}
		}
		if (superblockedthisframe > 0)
		{
			// Can undershoot to a negative value by up to one framestep, after which the check
			// above stops further decrements.
			superblockedthisframe -= MainManager.framestep;
		}
	}

	void PlayerTurn()//Handles the choice mechanic of battle and updates party animations (sometimes if a condition change or some other thing)
	{
		// In BaseAction, this scan clears overrideanim on members that are not stopped. The break
		// after the first member in animstate 24 also ends clearing for every member after it.
		actedthisturn = true;
		if (currentaction == Pick.BaseAction)
		{
			SetMaxOptions();

			MainManager.instance.inlist = false;
			//Check if parties are okay
			for (int i = 0; i < MainManager.instance.playerdata.Length; i++)
			{
				if (!IsStopped(MainManager.instance.playerdata[i]))
				{
					MainManager.instance.playerdata[i].battleentity.overrideanim = false;
				}
				if (MainManager.instance.playerdata[i].battleentity.animstate == 24)
				{
					UpdateAnim();
					break;
				}
			}

		}
		if (choicevine == null)
		{
			// The vine is created lazily on the first call that finds it missing.
			CreateVine();
		}
		// currentturn is -1 after the cancel key in BaseAction, and then the vine stays where it
		// was.
		if (currentturn > -1)
		{
			choicevine.transform.position = MainManager.instance.playerdata[currentturn].battleentity.transform.position + new Vector3(0, 10);
		}
		// Input is read only when no action coroutine runs and turncooldown has run out.
		if (!action && turncooldown <= 0)
		{
			GetChoiceInput();
		}
	}

	/// <summary>
	/// Sets the command count and greys unusable vine icons. Three base commands, plus one each for
	/// flags 15 and 16, so 3 to 5. With both flags set, maxoptions is 5 and icon index 4 exists.
	/// </summary>
	void SetMaxOptions()
	{
		maxoptions = 3;
		if (MainManager.instance.flags[15])
		{
			maxoptions += 1;
		}
		if (MainManager.instance.flags[16])
		{
			maxoptions += 1;
		}
		SetTargets();
		if (choicevine != null)
		{
			if (currentturn >= 0)
			{
				// Taunted greys the skill, item and relay icons but never the attack icon, which
				// greys only when SetTargets leaves no targets.
				bool taunted = MainManager.HasCondition(MainManager.BattleCondition.Taunted, MainManager.GetPlayerData(currentturn)) > -1;
				if (avaliabletargets.Length == 0)
				{
					vineicons[0].material = MainManager.grayscale;
				}
				else
				{
					vineicons[0].material = MainManager.spritedefaultunity;
				}
				// The length guards let the vine carry fewer icons than there are commands. Icon 3
				// is never greyed here.
				if (vineicons.Length >= 2)
				{
					if (MainManager.GetPlayerData(currentturn).skills.ToArray().Length == 0 || MainManager.GetPlayerData(currentturn).lockskills || taunted)
					{
						vineicons[1].material = MainManager.grayscale;
					}
					else
					{
						vineicons[1].material = MainManager.spritedefaultunity;
					}
				}
				if (vineicons.Length >= 3)
				{
					if (MainManager.instance.items[0].ToArray().Length == 0 || MainManager.GetPlayerData(currentturn).lockitems || taunted)
					{
						vineicons[2].material = MainManager.grayscale;
					}
					else
					{
						vineicons[2].material = MainManager.spritedefaultunity;
					}
				}
				if (vineicons.Length >= 5)
					if (MainManager.instance.playerdata.Length == 1 || MainManager.GetPlayerData(currentturn).haspassed || MainManager.GetPlayerData(currentturn).locktri || taunted)
					{
						vineicons[4].material = MainManager.grayscale;
					}
					else
					{
						vineicons[4].material = MainManager.spritedefaultunity;
					}
			}
		}
		// vineoption is reset to the full count each time the options are recomputed.
		vineoption = maxoptions;
	}

	/// <summary>
	/// Any position other than Underground passes. An underground enemy passes only for attackid
	/// -3, 21, 6, 27 or 18, so the default -1 excludes it.
	/// </summary>
	bool UndergroundCheck(BattlePosition pos,int attackid)
    {
		return pos != BattlePosition.Underground || (attackid == -3|| attackid == 21 || attackid == 6 || attackid == 27 || attackid == 18);
    }

	/// <summary>
	/// Fills avaliabletargets. In SkillList, column 3 of the skill row is parsed by name into
	/// AttackArea, so attackid must index a valid skill row. Ally areas return the party array
	/// itself, not a filtered copy. Otherwise, enemies that are not OutOfReach are filtered by
	/// ground, underground and the height rule, and onlyfront stops after the first match, leaving
	/// at most one target.
	/// </summary>
	void GetAvaliableTargets(bool onlyground = false,bool onlyfront = false,int attackid = -1)
    {
		List<MainManager.BattleData> temp = new List<MainManager.BattleData>();
		AttackArea atkarea = AttackArea.All;
		if(currentaction == Pick.SkillList )
        {
			atkarea = (AttackArea)System.Enum.Parse(typeof(AttackArea), MainManager.skilldata[attackid, 3]);
		}
		if(atkarea == AttackArea.AllParty || atkarea == AttackArea.SingleAlly)
        {
			avaliabletargets = MainManager.instance.playerdata;
			return;
        }
		for (int i = 0; i < enemydata.Length; i++)
        {
			if (enemydata[i].position != BattlePosition.OutOfReach)
			{
				if (!onlyground || (onlyground && (enemydata[i].position == BattlePosition.Ground || enemydata[i].position == BattlePosition.Underground)))
				{
					if (UndergroundCheck(enemydata[i].position, attackid))
					{
						// Rejects an enemy only when all of these hold: a skill is being picked,
						// attackid is 4, 5, 6, 24 or 25, height is 3 or more, and animid is 24.
						if (currentaction != Pick.SkillList || ((attackid != 5 && attackid != 6 && attackid != 4 && attackid != 24 && attackid != 25) || enemydata[i].battleentity.height < 3 || enemydata[i].animid != 24))
						{
							temp.Add(enemydata[i]);
							if (onlyfront)
							{
								break;
							}
						}
					}
				}
			}
		}
		avaliabletargets = temp.ToArray();

	}
	void GetChoiceInput()//Input for selecting actions
	{
		switch (currentaction)
		{
			case Pick.BaseAction:
				// Each handled key sets caninputcooldown to 2; the else branch below counts it
				// down by framestep before any further key is read.
				if (caninputcooldown <= 0)
				{
					// Any other key resets idletimer. Key 7 alone toggles it: a value below 200
					// jumps to 250, and 200 or more drops to 0.
					if (MainManager.AnyKeyButThis(7, false))
					{
						idletimer = 0;
					}
					else if (MainManager.GetKey(7))
					{
						if (idletimer < 200)
						{
							idletimer = 250;
						}
						else
						{
							idletimer = 0;
						}
					}
					if (MainManager.GetKey(3, false))
					{
						caninputcooldown = 2;
						MainManager.PlaySound("Scroll");
						// Wraps downward: with option 0 and four commands, option becomes 3.
						option -= 1;
						if (option < 0)
						{
							option = maxoptions - 1;
						}
						UpdateText();
					}
					else if (MainManager.GetKey(2, false))
					{
						caninputcooldown = 2;
						MainManager.PlaySound("Scroll");
						option += 1;
						if (option >= maxoptions)
						{
							option = 0;
						}
						UpdateText();
					}
					else if (MainManager.GetKey(4, false))
					{
						caninputcooldown = 2;
						MainManager.instance.inputcooldown = 2;
						MainManager.PlaySound("Confirm");
						// lastoption is kept so that ReturnToMainSelect can restore the cursor,
						// and option is cast straight to Actions.
						lastoption = option;
						vineoption = maxoptions;
						lastaction = option;
						currentchoice = (Actions)option;
						switch (currentchoice)
						{
							case Actions.Attack:
								// On success, maxoptions becomes the target count so the cursor
								// cycles enemies. With no targets, it stays in BaseAction with a
								// buzzer.
								SetTargets();
								if (avaliabletargets.Length > 0)
								{
									maxoptions = avaliabletargets.Length;
									currentaction = Pick.SelectEnemy;
									itemarea = AttackArea.SingleEnemy;
									option = 0;
								}
								else
								{
									MainManager.PlayBuzzer();
								}
								break;
							case Actions.Skill:
								excludeself = false;
								if (!MainManager.instance.playerdata[currentturn].lockskills && MainManager.HasCondition(MainManager.BattleCondition.Taunted, MainManager.instance.playerdata[currentturn]) == -1)
								{
									currentaction = Pick.SkillList;
									MainManager.RefreshSkills();
									// The list id is derived from the turn: turn 0 gives -1, and
									// turn 1 gives -2.
									MainManager.SetUpList(-currentturn - 1, true, false);
									MainManager.listammount = 5;
									MainManager.ShowItemList(-currentturn - 1);

								}
								else
								{
									MainManager.PlayBuzzer();
								}
								break;
							case Actions.Item:
								excludeself = false;
								// Runs before the checks, so avaliabletargets is replaced by
								// ground targets even when the item menu is refused.
								GetAvaliableTargets(true, false, -1);
									if (!MainManager.instance.playerdata[currentturn].lockitems && MainManager.instance.items[0].ToArray().Length > 0 && MainManager.HasCondition(MainManager.BattleCondition.Taunted, MainManager.instance.playerdata[currentturn]) == -1)
									{
										currentaction = Pick.ItemList;
										excludeself = false;
										MainManager.SetUpList(0, true, false);
										MainManager.listammount = 5;
										MainManager.ShowItemList(0);
										UpdateText();
									}
									else
									{
										MainManager.PlayBuzzer();
									}

								break;
							case Actions.Strategy:
								// Strategy has no availability checks, unlike the other commands.
								currentaction = Pick.StrategyList;
								MainManager.SetUpList(9, true, false);
								MainManager.ShowItemList(9);
								UpdateText();
								break;
							case Actions.Relay:
								if(MainManager.instance.playerdata.Length > 1 && !MainManager.instance.playerdata[currentturn].locktri && !MainManager.instance.playerdata[currentturn].haspassed && MainManager.HasCondition(MainManager.BattleCondition.Taunted, MainManager.instance.playerdata[currentturn]) == -1)
								{
									excludeself = true;
									option = 0;
									helpboxid = -1;
									maxoptions = MainManager.instance.playerdata.Length;
									itemarea = AttackArea.SingleAlly;
									// Starts at 0 and steps past the acting member. With
									// currentturn 0, option ends at 1. The loop ends because this
									// branch needs more than one member. helpboxid -1 keeps
									// CreateHelpBox from drawing a box.
									while (option == currentturn)
									{
										IncreaseOption();
									}
									currentaction = Pick.SelectPlayer;
								}
								else
								{
									MainManager.PlayBuzzer();
								}
								break;
						}
						UpdateText();
					}
					else if (MainManager.GetKey(5, false) && MainManager.GetFreePlayerAmmount() > 1)
					{
						caninputcooldown = 2;
						MainManager.PlaySound("Money",-1, 1f + (currentturn / 10f));
						lastoption = option;
						currentturn = -1;
					}
					else if (MainManager.GetKey(6, false))
                    {
						// Party switching is allowed only when the whole party is free or one
						// member is alive.
						if(MainManager.AllPartyFree() || MainManager.GetAlivePlayerAmmount() == 1)
                        {
							caninputcooldown = 2;
							MainManager.PlaySound("Switch");
							StartCoroutine(SwitchParty(false));
						}
                    }
				}
				else
				{
					caninputcooldown -= MainManager.framestep;
				}
				break;
			case Pick.SelectEnemy:
			case Pick.SelectPlayer:  
				// Called every frame, but it builds a box only once per helpboxid, and none at all
				// when helpboxid is -1.
				CreateHelpBox();
				if (currentaction == Pick.SelectEnemy)
				{
					excludeself = false;
				}
				// Left and right do nothing for whole-group areas, because every member of the
				// group is hit at once.
				if (MainManager.GetKey(2, false) && itemarea != AttackArea.AllParty && itemarea != AttackArea.AllEnemies && itemarea != AttackArea.All)
				{
					MainManager.PlaySound("Scroll");
					// The scroll direction is mirrored between enemy and player rows. The skip
					// loop matters only in SelectPlayer, since SelectEnemy clears excludeself each
					// frame.
					if (currentaction != Pick.SelectPlayer)
					{
						DecreaseOption();
						while (excludeself && option == currentturn)
						{
							DecreaseOption();
						}
					}
					else
					{
						IncreaseOption();
						while (excludeself && option == currentturn)
						{
							IncreaseOption();
						}
					}
					UpdateText();
				}
				else if (MainManager.GetKey(3, false) && itemarea != AttackArea.AllParty && itemarea != AttackArea.AllEnemies && itemarea != AttackArea.All)
				{
					MainManager.PlaySound("Scroll");
					if (currentaction != Pick.SelectPlayer)
					{
						IncreaseOption();
						while (excludeself && option == currentturn)
						{
							IncreaseOption();
						}
					}
					else
					{
						DecreaseOption();
						while (excludeself && option == currentturn)
						{
							DecreaseOption();
						}
					}
					UpdateText();
				}
				else if (MainManager.GetKey(5, false))
				{
					ReturnToMainSelect();
				}
				else if (MainManager.GetKey(4, false))
				{
					MainManager.PlaySound("Confirm");
					// target copies the cursor index. Enemy actions index avaliabletargets with
					// it, and player actions index playerdata.
					target = option;
					if (currentaction == Pick.SelectEnemy)
					{
						if (currentchoice == Actions.Attack)
						{
							StartCoroutine(DoAction(MainManager.instance.playerdata[currentturn].battleentity));
						}
						else if (currentchoice == Actions.Item)
						{
							if (!CheckItemUse(selecteditem))
							{
								MainManager.PlayBuzzer();
							}
						}
						else if (currentchoice == Actions.Skill)
						{
							lastskill = selecteditem;
							StartCoroutine(DoAction(MainManager.instance.playerdata[currentturn].battleentity, selecteditem));
						}
						else if (currentchoice == Actions.Strategy)
						{
							MainManager.listredirect = -1;
							currentaction = Pick.BaseAction;
							StartCoroutine(Tattle());
						}
					}
					else if (currentaction == Pick.SelectPlayer)
					{
						if(itemarea == AttackArea.AllParty)
                        {
							// For a whole-party area, the acting member stands in as the target.
							option = currentturn;
						}
						if (currentchoice == Actions.Item)
						{
							if (!CheckItemUse(selecteditem))
							{
								MainManager.PlayBuzzer();
							}
						}
						else
                        {
							if(currentchoice == Actions.Relay)
                            {
								if (CanBeRelayed(option))
								{
									StartCoroutine(Relay());
								}
								else
								{
									MainManager.PlayBuzzer();
								}
							}
							else if(currentchoice == Actions.Skill)
                            {
								// Columns 10 and 12 of the skill row decide whether a living or
								// downed ally is accepted; with both false, any ally passes.
								// Example: alive-only skill on an ally at 0 hp falls through to
								// the Cancel sound. The break skips that sound once DoAction
								// starts, and an eaten ally is always refused.
								bool allowsalive = System.Convert.ToBoolean(MainManager.skilldata[tempskill, 10]);
								bool allowsdowned = System.Convert.ToBoolean(MainManager.skilldata[tempskill, 12]);
								if((allowsalive && MainManager.instance.playerdata[target].hp > 0)
									||(allowsdowned && MainManager.instance.playerdata[target].hp <= 0)
									|| (!allowsalive && !allowsdowned))
								{
									if (MainManager.instance.playerdata[target].eatenby == null)
									{
										StartCoroutine(DoAction(MainManager.instance.playerdata[currentturn].battleentity, tempskill));
										break;
									}
								}
								MainManager.PlaySound("Cancel");
							}
                        }
					}
				}
				
				break;

		}
	}

	/// <summary>
	/// Restores the cursor to the chosen command and recomputes maxoptions. Without this, the
	/// select states would leave maxoptions holding a target count.
	/// </summary>
	void ReturnToMainSelect()
	{
		MainManager.PlaySound("Cancel");
		currentaction = Pick.BaseAction;
		option = lastoption;
		selecteditem = -1;
		DestroyHelpBox();
		SetMaxOptions();
		UpdateText();
	}

	bool CanBeRelayed(int id)
    {
		// A relay receiver must be alive, not locked from receiving, not eaten, and free of Numb,
		// Sleep, Freeze, Taunted, Sturdy and EventStop.
		return MainManager.instance.playerdata[id].hp > 0 
			&& !MainManager.instance.playerdata[id].lockrelayreceive
			&& MainManager.HasCondition(MainManager.BattleCondition.Numb, MainManager.instance.playerdata[id]) == -1 
			&& MainManager.HasCondition(MainManager.BattleCondition.Sleep, MainManager.instance.playerdata[id]) == -1 
			&& MainManager.HasCondition(MainManager.BattleCondition.Freeze, MainManager.instance.playerdata[id]) == -1
			&& MainManager.HasCondition(MainManager.BattleCondition.Taunted, MainManager.instance.playerdata[id]) == -1 
			&& MainManager.HasCondition(MainManager.BattleCondition.Sturdy, MainManager.instance.playerdata[id]) == -1 
			&& MainManager.HasCondition(MainManager.BattleCondition.EventStop, MainManager.instance.playerdata[id]) == -1
			&& MainManager.instance.playerdata[id].eatenby == null;
    }

	//Helpboxes showing useful tips

	void CreateHelpBox()
    {
		// Creates the box only when an id is set and none exists, so per-frame calls build one
		// box.
		if(helpboxid > -1 && helpbox == null)
		{
            helpbox = MainManager.Create9Box(new Vector3(-3, -4.25f, 10), new Vector2(12, 1.75f), 0, -5).GetComponent<DialogueAnim>();
            StartCoroutine(MainManager.SetText(MainManager.commandhelptext[helpboxid], 0, 9, false, false, new Vector3(-5.5f, 0.1f), Vector3.zero, Vector2.one * 0.75f, helpbox.transform));
        }
	}

	void CreateHelpBox(int id)
	{
		helpboxid = GetHelpID(id);
		CreateHelpBox();
	}

	int GetHelpID(int id)
    {
		// With mashcommandalt set, ids 10, 11 and 4 map to help text 8, and id 9 maps to 12; every
		// other id is returned unchanged.
		if(MainManager.mashcommandalt)
		{
			switch (id)
			{
				case 10:
				case 11:
				case 4:
					return 8;
				case 9:
					return 12;
			}
		}
		return id;
	}

	void DestroyHelpBox()
    {
		helpboxid = -1;
		if(helpbox != null)
		{
			// The box shrinks and is destroyed half a second later. The reference is cleared at
			// once, so a new box can be created meanwhile.
			helpbox.shrink = true;
			Destroy(helpbox.gameObject, 0.5f);
			helpbox = null;
		}
    }
	//====================================

	IEnumerator Tattle()//Brief Targeting Window
	{
		// With disablespy, only a buzzer plays and the turn is not spent. Otherwise, command state
		// is reset before the crosshair command runs.
		if (!disablespy)
		{
			DestroyHelpBox();
			action = true;
			caninputcooldown = 0;
			blockcooldown = 0;
			combo = 0;
			killinput = false;
			nonphyscal = false;
			commandsuccess = false;
			UpdateText();

			bool hasmedal = MainManager.BadgeIsEquipped(17);
			if (!hasmedal)
			{
				// Badge 17 skips the crosshair command and counts as success. The command aims at
				// avaliabletargets[target], and the code below reads option, which was copied into
				// target on confirm.
				StartCoroutine(DoCommand(60, ActionCommands.Crosshairs, new float[] { 3, avaliabletargets[target].battleentity.battleid, 3.25f, 10 }));
				while (doingaction)
				{
					yield return null;
				}
			}
			else
			{
				MainManager.PlaySound("AtkSuccess");
			}
			if (commandsuccess || hasmedal)
			{
				MainManager.instance.playerdata[currentturn].battleentity.spin = new Vector3(0, 20);
				MainManager.instance.playerdata[currentturn].battleentity.animstate = 4;
				yield return new WaitForSeconds(0.65f);
				MainManager.instance.playerdata[currentturn].battleentity.animstate = 13;
				MainManager.instance.playerdata[currentturn].battleentity.spin = Vector3.zero;

				MainManager.instance.skiptext = false;
				MainManager.instance.waitinput = false;
				MainManager.instance.inputcooldown = 15;
				yield return null;
				// The flavour line comes from librarydata row 1, picked by the enemy's animid and
				// the actor's trueid offset by 2.
				StartCoroutine(MainManager.SetText("|fwait,0.075||spd,-1||stopskip|" + MainManager.librarydata[1, avaliabletargets[option].animid, MainManager.instance.playerdata[currentturn].trueid + 2], true, Vector3.zero, MainManager.instance.playerdata[currentturn].battleentity.transform));
				yield return null;
				// The stat panel starts off-screen at x 20 and slides to its target position.
				DialogueAnim tattleanim = MainManager.Create9Box(new Vector3(20, 0, 10), new Vector2(10.75f, 5), 4, -20).gameObject.AddComponent<DialogueAnim>();
				tattleanim.targetpos = new Vector3(3.5f, -1.75f, 10);
				tattleanim.speed = 0.1f;
				MainManager.NewUIObject("enemyimage", tattleanim.transform, new Vector3(-2.85f, 0), Vector3.one * 3, MainManager.librarysprites[MainManager.GetEnemyPortrait(avaliabletargets[option].animid)]);
				// Hard mode comes from badge 11 or flag 614 and adds hardhp and harddef. Example:
				// maxhp 10 with hardhp 4 shows 14. Negative defence shows as ???.
				bool hellmode = MainManager.BadgeIsEquipped(11) || MainManager.instance.flags[614];
				int hp = hellmode ? avaliabletargets[option].maxhp + avaliabletargets[option].hardhp : avaliabletargets[option].maxhp;
				int def = hellmode ? avaliabletargets[option].def + avaliabletargets[option].harddef : avaliabletargets[option].def;
				// In Asian languages, names longer than 5 characters shrink to 1 - 0.075 per extra
				// character, clamped to 0.5..0.65. Seven characters gives 0.85, clamped to 0.65;
				// twelve characters gives 0.475, clamped to 0.5.
				StartCoroutine(MainManager.SetText("|single|" + (MainManager.AsianLang() && avaliabletargets[option].entityname.Length > 5 ? "|size,"+Mathf.Clamp(1f- (0.075f*(avaliabletargets[option].entityname.Length - 5)),0.5f,0.65f)+",1|" : "")
					+ avaliabletargets[option].entityname + "|line||halfline||size,1,1,lock|" 
					+ MainManager.menutext[14] + ": " + (hp) + "|line|"
					+ MainManager.menutext[17] + ": " + ((def) >= 0 ? (def).ToString() : "???")
					+ "|line|" + (MainManager.AsianLang() ? "|size,0.8,1,force|" : "")
					+ MainManager.menutext[137] + ": " + MainManager.instance.enemyencounter[avaliabletargets[option].animid, 0] + "|line|"
					+ MainManager.menutext[138] + ": " + MainManager.instance.enemyencounter[avaliabletargets[option].animid, 1], new Vector3(-0.65f, 1.3f), tattleanim.transform));
				// Waits for the text to close before logging the bestiary entry and sliding the
				// panel out, destroying it after one second.
				while (MainManager.instance.message)
				{
					yield return null;
				}
				MainManager.UpdateJounal(MainManager.Library.Bestiary, avaliabletargets[option].animid);
				tattleanim.targetpos = new Vector3(20, 0, 10);
				Destroy(tattleanim.gameObject, 1);
			}
			else
			{
				MainManager.instance.playerdata[currentturn].battleentity.animstate = 11;
 			}
			yield return EventControl.halfsec;
			// With badge 17, the turn is not ended here, so scanning costs no turn. CancelList
			// still runs in both cases.
			if (hasmedal)
			{

			}
			else
			{
				EndPlayerTurn();
			}
			CancelList();

			yield return null;
			action = false;
			UpdateText();
		}
		else
        {
			MainManager.PlayBuzzer();
		}
		// Runs on both paths, including the refused one.
		UpdateAnim();
	}

	/// <summary>
	/// Hands the turn from currentturn to the member at option. It reads option throughout, which
	/// holds because action is set before the first yield and blocks GetChoiceInput. The spin eases
	/// from -20 to 0 in framerate-tied steps of 0.1.
	/// </summary>
	IEnumerator Relay()//Action that allows one party to give its turn to another party
	{
		action = true;
		UpdateText();
		yield return null;
		MainManager.PlaySound("Relay");
		MainManager.instance.playerdata[currentturn].battleentity.animstate = 4;
		MainManager.instance.playerdata[option].battleentity.animstate = 4;
		MainManager.instance.playerdata[currentturn].battleentity.spin = new Vector3(0, -20, 0);
		MainManager.instance.playerdata[option].battleentity.spin = new Vector3(0, -20, 0);
		yield return new WaitForSeconds(0.3f);
		float temp = 0;
		while (temp < 1)
		{
			Vector3 holder = Vector3.Lerp(new Vector3(0, -20, 0), Vector3.zero, temp);
			MainManager.instance.playerdata[option].battleentity.spin = holder;
			MainManager.instance.playerdata[currentturn].battleentity.spin = holder;
			temp += MainManager.TieFramerate(0.1f);
			yield return null;
		}
		MainManager.instance.playerdata[option].battleentity.spin = Vector3.zero;
		MainManager.instance.playerdata[currentturn].battleentity.spin = Vector3.zero;
		MainManager.instance.playerdata[option].battleentity.animstate = 0;
		MainManager.instance.playerdata[currentturn].battleentity.animstate = 0;

		// The receiver gets one more move through cantmove, and the giver is marked as passed,
		// which blocks relaying again.
		receivedrelay[option] = true;
		yield return null;
		MainManager.instance.playerdata[currentturn].haspassed = true;
		MainManager.instance.playerdata[option].cantmove -= 1;
		// With badge 45 on the giver, every condition except Topple, Flipped and Shield moves to
		// the receiver with its remaining count, and the giver keeps only those three. Charge is
		// pooled up to 3: 2 plus 2 gives the receiver 3 and the giver 0. The sound plays once for
		// any moved conditions.
		if (MainManager.BadgeIsEquipped(45, MainManager.instance.playerdata[currentturn].trueid))
		{
			int[][] temparray = MainManager.instance.playerdata[currentturn].condition.ToArray();
			List<int[]> tempc = new List<int[]>();
			bool movedanycondition = false;
			for (int i = 0; i < temparray.Length; i++)
			{
				switch ((MainManager.BattleCondition)temparray[i][0])
				{
					case MainManager.BattleCondition.Topple:
						tempc.Add(temparray[i]);
						break;
					case MainManager.BattleCondition.Flipped:
						tempc.Add(temparray[i]);
						break;
					case MainManager.BattleCondition.Shield:
						tempc.Add(temparray[i]);
						break;
					default:
						MainManager.SetCondition((MainManager.BattleCondition)temparray[i][0], MainManager.instance.playerdata[option], temparray[i][1]);
						if (!movedanycondition)
						{
							MainManager.PlaySound("Charge10");
						}
						movedanycondition = true;
						break;
				}
			}
			MainManager.instance.playerdata[currentturn].condition = new List<int[]>(tempc.ToArray());
			MainManager.instance.playerdata[option].charge = Mathf.Clamp(MainManager.instance.playerdata[currentturn].charge + MainManager.instance.playerdata[option].charge, 0, 3);
			MainManager.instance.playerdata[currentturn].charge = 0;
			UpdateAnim();
			UpdateConditionIcons();
		}
		EndPlayerTurn();
		CancelList();
		yield return null;
		action = false;
		UpdateText();
	}

	void DecreaseOption()
	{
		// Wraps downward: with maxoptions 3, option 0 becomes 2.
		option -= 1;
		if (option < 0)
		{
			option = maxoptions - 1;
		}
	}
	void IncreaseOption()
	{
		// Wraps upward: with maxoptions 3, option 2 becomes 0.
		option += 1;
		if (option >= maxoptions)
		{
			option = 0;
		}
	}
	void GUIMovement()//Moves EGGs up and down.
	{
		if (fronticon != null)
		{
			// The front marker is reparented to the HUD of the member at partypointer[0] each
			// call, so it follows party switches.
			fronticon.transform.parent = MainManager.instance.hud[partypointer[0]].transform.GetChild(0).GetChild(0);
			fronticon.transform.localPosition = new Vector2(-0.45f, -0.4f);
		}
		for (int i = 0; i < MainManager.instance.playerdata.Length; i++)
		{
			if (!action && i == currentturn)
			{
				// Only the acting member's HUD bobs, and only while no action runs. It moves
				// downward by up to 1/7 of a unit, following |sin(2t)|.
				MainManager.instance.hud[i].transform.GetChild(0).localPosition = new Vector3(0, -Mathf.Abs(Mathf.Sin(Time.time * 2) / 7));
			}
			else
			{
				MainManager.instance.hud[i].transform.GetChild(0).localPosition = Vector3.zero;
			}
		}
	}

	IEnumerator ShakeGUI(int id,Vector2 shake, float time)
    {
		while(time > 0)
        {
			// Jitters within plus or minus shake on each axis until time, counted in
			// framerate-tied frames, runs out. The position is then reset to zero.
			MainManager.instance.hud[id].transform.GetChild(0).localPosition = new Vector3(Random.Range(-shake.x, shake.x), Random.Range(-shake.y, shake.y));
			time -= MainManager.TieFramerate(1);
			yield return null;
        }
		MainManager.instance.hud[id].transform.GetChild(0).localPosition = Vector3.zero;
	}

	IEnumerator DelayCancelBox()
    {
		// The back sprite is added one frame later, under cancelb at half alpha.
		yield return null;
		MainManager.NewUIObject("back", cancelb.transform, new Vector3(2.25f, 0), new Vector3(1.1f, 2.75f, 1), MainManager.guisprites[0],-10).GetComponent<SpriteRenderer>().color = new Color(1, 1, 1, 0.5f);
	}
}
