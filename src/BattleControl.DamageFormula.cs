/*
 * Battle damage rules and several enemy attack routines for the battle controller. The DoDamage
 * overloads forward to a fuller overload with an empty override list. CalculateBaseDamage takes a
 * raw value through fixed stages in order: attacker modifiers, breaking ice, status infliction by
 * attack property, defense, knocking flyers down, buffs and debuffs, guarding, weakness caps, and
 * a final clamp. The helpers for weakness, topple, defense and delayed conditions feed those
 * stages. The coroutines (party switch, snail beam, dig, underground strike) share controller
 * state such as action, checkingdead and nonphyscal, and the enemy ones set checkingdead to null
 * when they finish.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public partial class BattleControl : MonoBehaviour {
	/// <summary>
	/// Rotates the party in battle. While the swap runs, action is raised and currentturn is set to
	/// -1. The fast path skips the spin and both pauses. action is lowered two frames before
	/// animation and text are refreshed.
	/// </summary>
	IEnumerator SwitchParty(bool fast = false) {
		action = true;
		currentturn = -1;
		SetLastTurns();
		if (!fast) {
			for (int i = 0; i < MainManager.instance.playerdata.Length; i++) {
				MainManager.instance.playerdata[i].battleentity.spin = new Vector3(0f, -20f, 0f);
			}
			yield return new WaitForSeconds(0.3f);
		}
		// Everything below depends on the order MainManager.SwitchParty leaves, so it runs only
		// after the swap and a tenth of a second wait.
		MainManager.SwitchParty(true);
		yield return EventControl.tenthsec;
		for (int j = 0; j < MainManager.instance.playerdata.Length; j++) {
			MainManager.instance.playerdata[j].battleentity.overrridejump = true;
			MainManager.instance.playerdata[j].battleentity.spin = Vector3.zero;
			// Slot j's stored position goes to the member that partypointer[j] names, which puts
			// each entity on its new slot.
			MainManager.instance.playerdata[partypointer[j]].battleentity.transform.position = partypos[j];
			// A member whose death coroutine was still running has it stopped and cleared, and its
			// animation state forced, so the swap doesn't leave it partway through a death.
			if (MainManager.instance.playerdata[j].battleentity.deathcoroutine != null) {
				MainManager.instance.playerdata[j].battleentity.StopCoroutine(MainManager.instance.playerdata[j].battleentity.deathcoroutine);
				MainManager.instance.playerdata[j].battleentity.deathcoroutine = null;
				MainManager.instance.playerdata[j].battleentity.animstate = 18;
			}
		}
		if (!fast) {
			yield return new WaitForSeconds(0.07f);
		}
		CancelList();
		UpdateConditionIcons();
		yield return null;
		action = false; 
		yield return null;
		UpdateAnim();
		UpdateText();
	}

	/// <summary>
	/// Rolls whether a Fire hit ignites. Random.Range(0, 100) gives 0 to 99. Players always ignite
	/// unless badge 66 is equipped, which makes it 50%. WaspKing and EverlastingKing ignite 30% of
	/// the time. Krawler, Cape and CursedSkull ignite 50% of the time outside area 15 or inside
	/// GiantLairFridgeInside, and never elsewhere. Every other enemy always ignites.
	/// </summary>
	bool CanBeOnFire(MainManager.BattleData data) {
		if (data.battleentity.CompareTag("Player")) {
			return !MainManager.BadgeIsEquipped(66, data.trueid) || UnityEngine.Random.Range(0, 100) >= 50;
		}
		switch ((MainManager.Enemies)data.animid) {
		case MainManager.Enemies.WaspKing:
		case MainManager.Enemies.EverlastingKing:
			return UnityEngine.Random.Range(0, 100) < 30;
		case MainManager.Enemies.Krawler:
		case MainManager.Enemies.Cape:
		case MainManager.Enemies.CursedSkull:
			if (MainManager.instance.areaid != 15 || MainManager.map.mapid == MainManager.Maps.GiantLairFridgeInside) {
				return UnityEngine.Random.Range(0, 100) < 50;
			}
			return false;
		default:
			return true;
		}
	}

	/// <summary>
	/// Shorthand with no overrides and no block.
	/// </summary>
	private int DoDamage(MainManager.BattleData? attacker, ref MainManager.BattleData target, int damageammount, AttackProperty? property) { 
		return this.DoDamage(attacker, ref target, damageammount, property, new BattleControl.DamageOverride[0], false);
	}

	/// <summary>
	/// Same as above but passes the block flag through.
	/// </summary>
	private int DoDamage(MainManager.BattleData? attacker, ref MainManager.BattleData target, int damageammount, AttackProperty? property, bool block) {
		return this.DoDamage(attacker, ref target, damageammount, property, new DamageOverride[0], block);
	}

	/// <summary>
	/// A frozen enemy uses sizeonfreeze in place of size, but only when that value exceeds
	/// hudshakeintensity.
	/// </summary>
	private float GetEnemySize(int id) {
		if (MainManager.HasCondition(MainManager.BattleCondition.Freeze, this.enemydata[id]) > -1 && this.enemydata[id].sizeonfreeze > BattleControl.hudshakeintensity) {
			return this.enemydata[id].sizeonfreeze;
		}
		return this.enemydata[id].size;
	}

	/// <summary>
	/// Starts the drop coroutine only for flying targets more than 0.05 above ground, so grounded
	/// flyers are left alone.
	/// </summary>
	private void StatusFall(ref MainManager.BattleData target) {
		if (target.position == BattleControl.BattlePosition.Flying && target.battleentity.height > 0.05f) {
			target.battleentity.droproutine = target.battleentity.StartCoroutine(target.battleentity.Drop());
		}
	}

	/// <summary>
	/// Computes hit damage and mutates target's conditions, resistances and state along the way.
	/// weaknesshit and superguarded are output flags. The result is clamped to 0..99, with a
	/// minimum of 1 for a player who didn't block.
	/// </summary>
	private int CalculateBaseDamage(MainManager.BattleData? attacker, ref MainManager.BattleData target, int basevalue, bool block, BattleControl.AttackProperty? property, ref bool weaknesshit, ref bool superguarded, BattleControl.DamageOverride[] overrides) {
		bool targetisplayer = target.battleentity.CompareTag("Player");
		bool nofall = false;
		bool noicebreak = false;
		// Pierce and Atleast1pierce count as piercing unless the target lists AntiPierce.
		bool piercing = !HasWeakness(target, BattleControl.AttackProperty.AntiPierce) && property != null && (property == BattleControl.AttackProperty.Atleast1pierce || property == BattleControl.AttackProperty.Pierce);
		// pid is the attacking player's animid, or -1 for enemy or absent attackers. It serves as
		// the badge owner and the condition source below.
		int pid = (attacker != null && attacker.Value.battleentity.CompareTag("Player")) ? attacker.Value.battleentity.animid : -1;
		if (overrides != null && overrides.Length > 0) {
			for (int i = 0; i < overrides.Length; i++) {
				switch (overrides[i]) {
				case BattleControl.DamageOverride.NoFall:
					nofall = true;
					break;
				case BattleControl.DamageOverride.NoIceBreak:
					noicebreak = true;
					break;
				}
			}
		}
		// Attacker stage. tired is subtracted first. Player bonuses read playerdata[currentturn],
		// so currentturn must index the acting player here. Example: an enemy with base 1, hardatk
		// 0 and badge 30 is clamped up to 2, then charge is added.
		if (attacker != null) {
			basevalue -= attacker.Value.tired;
			if (attacker.Value.battleentity.CompareTag("Player") && !demomode) {
				if (partypointer[0] == currentturn) {
					basevalue++;
				}
				if (MainManager.HasCondition(MainManager.BattleCondition.Poison, attacker.Value) > -1) {
					// Adds one per copy of badge 6 while the attacker is poisoned. The hp <= 4
					// check below likewise adds one per copy of badge 3.
					basevalue += MainManager.BadgeHowManyEquipped(6, MainManager.instance.playerdata[currentturn].trueid);
				}
				if (MainManager.instance.playerdata[currentturn].hp <= 4) {
					basevalue += MainManager.BadgeHowManyEquipped(3, MainManager.instance.playerdata[currentturn].trueid);
				}
			}
			else if (!attacker.Value.battleentity.CompareTag("Player")) {
				if (MainManager.instance.flags[614] && MainManager.instance.flags[88]) {
					basevalue++;
				}
				basevalue += attacker.Value.hardatk;
				if (MainManager.BadgeIsEquipped(30)) {
					basevalue = Mathf.Clamp(basevalue, 2, 99);
				}
			}
			basevalue += attacker.Value.charge;
		}
		// Hitting a frozen target breaks the ice unless NoIceBreak was passed.
		if (MainManager.HasCondition(MainManager.BattleCondition.Freeze, target) > -1 && !noicebreak) {
			// With this badge the hit is halved by integer division (5 becomes 2). Otherwise ice
			// adds 1.
			if (attacker != null && targetisplayer && MainManager.BadgeIsEquipped(46, pid)) {
				if (!nonphyscal) {
					var x = 0;
					// Finds the attacker's enemy index by transform. If no entry matches, x stays
					// 0.
					for (int i = 0; i < enemydata.Length; i++) {
						if (enemydata[i].battleentity.transform == attacker.Value.battleentity.transform) {
							x = i;
							break;
						}
					}
					AddDelayedCondition(x, MainManager.BattleCondition.Freeze);
				}
				basevalue /= 2;
			}
			else {
				basevalue++;
			}
			MainManager.RemoveCondition(MainManager.BattleCondition.Freeze, target);
			target.battleentity.BreakIce();
			// After the ice breaks, enemies have cantmove set to 0 and players to 1.
			if (!targetisplayer) {
				target.cantmove = 0;
			}
			else {
				target.cantmove = 1;
			}
		}
		if (MainManager.HasCondition(MainManager.BattleCondition.Numb, target) > -1 && MainManager.HasCondition(MainManager.BattleCondition.DefenseDown, target) <= 0 && (property == null || property != BattleControl.AttackProperty.Flip) && !piercing) {
			basevalue--;
		}
		bool sturdy = MainManager.HasCondition(MainManager.BattleCondition.Sturdy, target) > -1;
		bool playerasleep = targetisplayer && MainManager.HasCondition(MainManager.BattleCondition.Sleep, target) > -1;
		// Enemies flagged noexpatstart take 1 extra unless flag 162 is set.
		if (!targetisplayer && target.noexpatstart && !MainManager.instance.flags[162]) {
			basevalue++;
		}
		if (property != null) {
			// x lowers the target's resistance for each status roll. Example: poisonres 40 with
			// badge 43 means the roll must be at least 25, a 75% chance instead of 60%.
			float x = attacker != null && !targetisplayer && MainManager.BadgeIsEquipped(43, MainManager.instance.playerdata[currentturn].trueid) ? 15f : 0f;
			// Set only by a first Flip, which has already subtracted defense itself and must not
			// run the default defense step again.
			bool skipcalc = false;
			switch (property) {
			case BattleControl.AttackProperty.Poison:
				// Poison lands only when the hit isn't blocked, the target isn't sturdy, poisonres
				// is below 100 and the roll meets the resistance. It wakes the target and sets 2
				// turns of Poison with pid as the source.
				if (!block && target.poisonres < 100 && UnityEngine.Random.Range(0, 100) >= (int)(target.poisonres - x) && !sturdy) {
					if (MainManager.SoundIsPlaying("Poison") == -1) {
						MainManager.PlaySound("Poison");
					}
					MainManager.RemoveCondition(MainManager.BattleCondition.Sleep, target);
					MainManager.SetCondition(MainManager.BattleCondition.Poison, target, 2, pid);
					// With badge 75, a poisoned player returns Poison to the attacking enemy at
					// once.
					if (targetisplayer && attacker != null && MainManager.BadgeIsEquipped(75, pid) && attacker.Value.poisonres < 100) {
						MainManager.SetCondition(MainManager.BattleCondition.Poison, enemydata[GetEnemyID(attacker.Value.battleentity.transform)], 2);
					}
				}
				break;
			case AttackProperty.Numb:
				// Numb follows the same checks. On enemies it also sets cantmove (unless
				// actimmobile) and raises numbres by 10, or 15 in hard mode, so each later numb is
				// harder.
				if (!sturdy && target.numbres < 100 && !block && UnityEngine.Random.Range(0, 100) >= (int)(target.numbres - x) && (!CanBeToppled(target) || MainManager.HasCondition(MainManager.BattleCondition.Topple, target) == -1)) {
					if (MainManager.SoundIsPlaying("Numb") == -1) {
						MainManager.PlaySound("Numb");
					}
					MainManager.RemoveCondition(MainManager.BattleCondition.Sleep, target);
					MainManager.SetCondition(MainManager.BattleCondition.Numb, target, 2, pid);
					target.isnumb = true;
					if (!target.actimmobile && !targetisplayer) {
						target.cantmove = 1;
					}
					StatusFall(ref target);
					if (targetisplayer) {
						// Badge 75 queues Numb on the attacker through the delayed list instead of
						// applying it now.
						if (attacker != null && MainManager.BadgeIsEquipped(75, pid) && attacker.Value.numbres < 100) {
							AddDelayedCondition(GetEnemyID(attacker.Value.battleentity.transform), MainManager.BattleCondition.Numb);
						}
					}
					else {
						target.numbres += HardMode() ? 15 : 10;
					}
				}
				break;
			case AttackProperty.Sleep:
				if (!sturdy && !block && target.sleepres < 100 && UnityEngine.Random.Range(0, 100) >= (int)(target.sleepres - x) && (!CanBeToppled(target) || MainManager.HasCondition(MainManager.BattleCondition.Topple, target) == -1)) {
					if (MainManager.SoundIsPlaying("Sleep") == -1) {
						MainManager.PlaySound("Sleep");
					}
					// A player who is already asleep gets 3 turns, anyone else 2. The animation
					// state differs for flipped targets.
					MainManager.SetCondition(MainManager.BattleCondition.Sleep, target, playerasleep ? 3 : 2, pid);
					target.isasleep = true;
					if (MainManager.HasCondition(MainManager.BattleCondition.Flipped, target) > -1) {
						target.battleentity.animstate = 25;
					}
					else {
						target.battleentity.animstate = 14;
					}
					StatusFall(ref target);
					if (targetisplayer) {
						if (attacker != null && MainManager.BadgeIsEquipped(75, pid) && attacker.Value.sleepres < 100) {
							AddDelayedCondition(GetEnemyID(attacker.Value.battleentity.transform), MainManager.BattleCondition.Sleep);
						}
					}
					else {
						// Each successful sleep raises an enemy's sleepres by 9, or 13 in hard
						// mode.
						target.sleepres += HardMode() ? 13 : 9;
					}
				}
				break;
			case BattleControl.AttackProperty.Freeze:
				// Freeze clears Sleep and Topple and lasts 1 turn on enemies and 2 on players.
				if (!sturdy && !block && target.freezeres < 100 && UnityEngine.Random.Range(0, 100) >= (int)(target.freezeres - x) && (!CanBeToppled(target) || MainManager.HasCondition(MainManager.BattleCondition.Topple, target) == -1)) {
					MainManager.RemoveCondition(MainManager.BattleCondition.Sleep, target);
					MainManager.RemoveCondition(MainManager.BattleCondition.Topple, target);
					MainManager.SetCondition(MainManager.BattleCondition.Freeze, target, targetisplayer ? 2 : 1, pid);
					if (!targetisplayer) {
						// Enemies with an ice animation (looked up at originalid + 1) outside area
						// 15 or in GiantLairFridgeInside gain 70 freezeres and go into ice. Their
						// weakness list is replaced with only HornExtraDamage.
						if (MainManager.endata[target.battleentity.originalid + 1].hasiceanim && (MainManager.instance.areaid != 15 || MainManager.map.mapid == MainManager.Maps.GiantLairFridgeInside)) {
							target.freezeres += 70;
							target.battleentity.inice = true;
							target.weakness = new List<BattleControl.AttackProperty> { BattleControl.AttackProperty.HornExtraDamage };
						}
						else {
							target.freezeres += HardMode() ? 18 : 13;
						}
					}
					if (targetisplayer && attacker != null && MainManager.BadgeIsEquipped(75, pid) && attacker.Value.freezeres < 100) {
						AddDelayedCondition(GetEnemyID(attacker.Value.battleentity.transform), MainManager.BattleCondition.Freeze);
					}
					target.battleentity.Freeze();
					StatusFall(ref target);
				}
				break;
			case BattleControl.AttackProperty.Fire:
				// Fire uses the CanBeOnFire roll and no resistance stat.
				if (!sturdy && !block && CanBeOnFire(target)) {
					if (MainManager.SoundIsPlaying("Flame") == -1) {
						MainManager.PlaySound("Flame");
					}
					MainManager.RemoveCondition(MainManager.BattleCondition.Sleep, target);
					MainManager.SetCondition(MainManager.BattleCondition.Fire, target, 2, pid);
					if (targetisplayer && attacker != null && MainManager.BadgeIsEquipped(75, pid) && attacker.Value.poisonres < 100) {
						MainManager.SetCondition(MainManager.BattleCondition.Fire, enemydata[GetEnemyID(attacker.Value.battleentity.transform)], 2);
					}
				}
				break;
			case AttackProperty.Flip:
				// A first Flip subtracts def - 1, clamped 0..99 (def 3 removes 2). A target
				// already flipped only records that fact.
				bool alreadyflipped = false;
				if (MainManager.HasCondition(MainManager.BattleCondition.Flipped, target) == -1) {
					basevalue -= Mathf.Clamp(target.def - 1, 0, 99);
				}
				else {
					alreadyflipped = true;
				}
				// A flip-weak target that isn't flipped yet counts as a weakness hit. Without
				// ToppleFirst it gets condition {9,1} and at least 1 damage. With ToppleFirst and
				// already toppled, the topple is swapped for {9,1}. With ToppleFirst and not
				// toppled, it gets {8,1}, and flyers get basestate 21.
				if (MainManager.HasWeakness(BattleControl.AttackProperty.Flip, target) && MainManager.HasCondition(MainManager.BattleCondition.Flipped, target) == -1) {
					weaknesshit = true;
					if (!MainManager.HasWeakness(BattleControl.AttackProperty.ToppleFirst, target)) {
						target.condition.Add(new int[] { 9, 1 });
						basevalue = Mathf.Clamp(basevalue, 1, 99);
					}
					else if (MainManager.HasCondition(MainManager.BattleCondition.Topple, target) > -1) {
						target.condition.Add(new int[] { 9, 1 });
						basevalue = Mathf.Clamp(basevalue, 1, 99);
						MainManager.RemoveCondition(MainManager.BattleCondition.Topple, target);
					}
					else {
						if (target.position == BattleControl.BattlePosition.Flying) {
							target.battleentity.basestate = 21;
						}
						target.condition.Add(new int[] { 8, 1 });
					}
				}
				if (MainManager.HasWeakness(BattleControl.AttackProperty.HornExtraDamage, target)) {
					basevalue++;
					weaknesshit = true;
				}
				// A flipped enemy drops any held item into the inventory and stops defending.
				if (!targetisplayer) {
					if (target.holditem != -1) {
						DropItem(ref target, true);
					}
					if (target.isdefending) {
						target.isdefending = false;
					}
				}
				if (!alreadyflipped) {
					skipcalc = true;
				}
				break;
			}
			// Every property except a first Flip goes on to the default defense calculation, which
			// NoExceptions skips. A magic match adds 1 and sets weaknesshit only when
			// commandsuccess is true.
			if (!skipcalc) {
				if (property != BattleControl.AttackProperty.NoExceptions) {
					DefaultDamageCalc(target, ref basevalue, property != null && piercing, block, target.def);
				}
				if (attacker != null && AttackMagicProperty(property.Value, target, attacker.Value)) {
					basevalue++;
					if (commandsuccess) {
						weaknesshit = true;
					}
				}
			}
		}
		else {
			// With no property, piercing is always false here.
			DefaultDamageCalc(target, ref basevalue, property != null && piercing, block, target.def);
		}
		// An airborne flyer that can fall (not cantfall, not lockposition, no NoFall override) is
		// knocked down on any hit. A toppleable target gets {8,1} and basestate 21. Otherwise
		// bobbing stops and either eventonfall is queued into calleventnext or a drop starts,
		// unless one is already running.
		if (target.battleentity.height > 0f && !target.cantfall && target.position == BattleControl.BattlePosition.Flying && !target.lockposition && !nofall) {
			if (CanBeToppled(target)) {
				target.condition.Add(new int[] { 8, 1 });
				target.battleentity.basestate = 21;
			}
			else {
				MainManager.RemoveCondition(MainManager.BattleCondition.Topple, target);
				target.battleentity.bobrange = 0f;
				target.battleentity.bobspeed = 0f;
				if (target.animid != 208) {
					target.battleentity.basestate = 0;
				}
				if (target.eventonfall > -1) {
					calleventnext = target.eventonfall;
					target.battleentity.basestate = 11;
				}
				else if (target.battleentity.droproutine == null) {
					target.battleentity.droproutine = target.battleentity.StartCoroutine(target.battleentity.Drop());
				}
			}
		}
		// NoExceptions skips the buff and debuff stage.
		if (property == null || property != BattleControl.AttackProperty.NoExceptions) {
			bool defupabsorbed = false;
			if (MainManager.HasCondition(MainManager.BattleCondition.DefenseUp, target) > -1) {
				// DefenseUp absorbs 1 point except against piercing or Flip; defupabsorbed records that it
				// applied so DefenseDown can offset it even at zero defense.
				if (property == null || (!piercing && property != BattleControl.AttackProperty.Flip)) {
					basevalue--;
					defupabsorbed = true;
				}
			}
			if (MainManager.HasCondition(MainManager.BattleCondition.DefenseDown, target) > -1 && !piercing && (GetDefense(target) > 0 || defupabsorbed)) {
				basevalue++;
			}
			// AttackUp and AttackDown exclude each other; only AttackUp applies when both are
			// present.
			if (attacker != null) {
				if (MainManager.HasCondition(MainManager.BattleCondition.AttackUp, attacker.Value) > -1) {
					basevalue++;
				}
				else if (MainManager.HasCondition(MainManager.BattleCondition.AttackDown, attacker.Value) > -1) {
					basevalue--;
				}
			}
		}
		if (attacker != null) {
			// With badge 30, player targets take floor(x * 1.25) + 1. Example: 4 becomes 6 and 0
			// becomes 1.
			if (targetisplayer && MainManager.BadgeIsEquipped(30)) {
				basevalue = Mathf.FloorToInt((float)basevalue * 1.25f) + 1;
			}
			// Badge 63 adds 1 to a plain Attack by a player (actionid <= 0, not piercing) against
			// an enemy that has defense or DefenseUp.
			if (!piercing && !targetisplayer && pid > -1 && actionid <= 0 && MainManager.BadgeIsEquipped(63, MainManager.instance.playerdata[currentturn].trueid) && (GetDefense(target) > 0 || MainManager.HasCondition(MainManager.BattleCondition.DefenseUp, target) > -1) && currentchoice == Actions.Attack) {
				basevalue++;
			}
		}
		// Guarding removes 1. A superguard, judged by animid or an open superblock window, reopens
		// the window at 3, sets superguarded and removes 1 more plus one per copy of badge 19.
		// Example: 4 - 2 - 1 = 1.
		if (block || superblockedthisframe > 0) {
			if (GetSuperBlock(target.battleentity.animid) || superblockedthisframe > 0) {
				superblockedthisframe = 3f;
				superguarded = true;
				basevalue -= 1 + MainManager.BadgeHowManyEquipped(19, target.trueid);
			}
			basevalue--;
		}
		if (HasWeakness(target, BattleControl.AttackProperty.DefDownOnFlyHard) && target.position == BattleControl.BattlePosition.Flying && HardMode()) {
			basevalue++;
		}
		if (sturdy) {
			basevalue -= 2;
		}
		// LimitX10 subtracts 10 first for Atleast1 attacks, then divides by 10 rounding up, with 1
		// or less becoming 0. Example: 25 gives 3, or 2 with Atleast1. Without LimitX10, Atleast1
		// only raises the value to at least 1.
		bool limitx10 = HasWeakness(target, BattleControl.AttackProperty.LimitX10);
		bool atleast1 = property != null && (property == BattleControl.AttackProperty.Atleast1 || property == BattleControl.AttackProperty.Atleast1pierce);
		if (!limitx10 && atleast1) {
			basevalue = Mathf.Clamp(basevalue, 1, 99);
		}
		if (limitx10) {
			if (atleast1) {
				basevalue -= 10;
			}
			basevalue = ((basevalue <= 1) ? 0 : Mathf.CeilToInt((float)basevalue / 10f));
		}
		// Both input cooldowns reset on every damage calculation.
		caninputcooldown = 0f;
		blockcooldown = 0f;
		return Mathf.Clamp(basevalue, (targetisplayer && !block) ? 1 : 0, 99);
	}

	/// <summary>
	/// harddef counts only when badge 11 or flag 614 is active.
	/// </summary>
	private int GetDefense(MainManager.BattleData en) { 
		return en.def + ((MainManager.BadgeIsEquipped(11) || MainManager.instance.flags[614]) ? en.harddef : 0);
	}

	/// <summary>
	/// True only for Magic-weak targets hit by a Magic property, or by a player whose lastskill is
	/// 21, 4 or 25.
	/// </summary>
	private bool AttackMagicProperty(BattleControl.AttackProperty prop, MainManager.BattleData en, MainManager.BattleData attacker) {
		return MainManager.HasWeakness(BattleControl.AttackProperty.Magic, en) && (prop == BattleControl.AttackProperty.Magic || (attacker.battleentity.CompareTag("Player") && (lastskill == 21 || lastskill == 4 || lastskill == 25)));
	}

	/// <summary>
	/// Queues a condition for enemy enid. The list is created on first use and duplicates are
	/// ignored. Freeze also spawns a snowflake particle at the enemy's center, parented to the
	/// enemy so it follows it.
	/// </summary>
	private void AddDelayedCondition(int enid, MainManager.BattleCondition cond) { 
		if (enemydata[enid].delayedcondition == null) {
			enemydata[enid].delayedcondition = new List<int>();
		}
		if (!enemydata[enid].delayedcondition.Contains((int)cond)) {
			enemydata[enid].delayedcondition.Add((int)cond);
			if (cond == MainManager.BattleCondition.Freeze) {
				enemydata[enid].frostbitep = (UnityEngine.Object.Instantiate(Resources.Load("Prefabs/Particles/Snowflakes")) as GameObject).GetComponent<ParticleSystem>();
				enemydata[enid].frostbitep.transform.parent = enemydata[enid].battleentity.transform;
				enemydata[enid].frostbitep.transform.localPosition = CenterPos(enemydata[enid]);
			}
		}
	}

	/// <summary>
	/// Same test as the knock-down stage in CalculateBaseDamage, minus the lockposition and NoFall
	/// checks.
	/// </summary>
	private bool CheckFall(MainManager.BattleData target) {
		if (target.cantfall || target.position != BattleControl.BattlePosition.Flying) {
			return false;
		}
		return target.battleentity.height > 0f && !CanBeToppled(target);
	}

	/// <summary>
	/// Linear search over a copy of the weakness list. e.weakness must be non-null.
	/// </summary>
	private bool HasWeakness(MainManager.BattleData e, BattleControl.AttackProperty w) {
		BattleControl.AttackProperty[] array = e.weakness.ToArray();
		for (int i = 0; i < array.Length; i++) { 
			if (array[i] == w) {
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Runs the two-argument Dig with one jump and stores that coroutine in checkingdead. This
	/// wrapper ends after one frame while the dig continues.
	/// </summary>
	private IEnumerator Dig(int enemyid) { 
		checkingdead = base.StartCoroutine(this.Dig(enemyid, 1));
		yield return null;
		yield break;
	}

	/// <summary>
	/// Badge 11 or either flag turns on hard mode, which is the same test GetDefense uses plus flag
	/// 166.
	/// </summary>
	bool HardMode() { 
		return MainManager.BadgeIsEquipped(11) || MainManager.instance.flags[614] || MainManager.instance.flags[166];
	}

	/// <summary>
	/// Fires ammount Sleep projectiles while any player is alive. Each shot picks a new target,
	/// centers the camera between shooter and target, winds up for half a second and launches a
	/// magenta sprite, faster in hard mode. nonphyscal is set true, which stops the badge 46 ice
	/// counter in CalculateBaseDamage from queuing Freeze.
	/// </summary>
	private IEnumerator SnailBeam(int ammount, EntityControl entity, int damage, float delay, Vector3 offset) {
		bool hardmode = HardMode();
		nonphyscal = true;
		SpriteRenderer[] psprite = new UnityEngine.SpriteRenderer[ammount];
		for (int i = 0; i < ammount; i++) {
			if (MainManager.GetAlivePlayerAmmount() > 0) {
				GetSingleTarget();
				MainManager.instance.camtargetpos = new Vector3?(Vector3.Lerp(entity.transform.position, this.playertargetentity.transform.position, 0.5f));
				MainManager.instance.camoffset = new Vector3(0f, 2.5f, -7f);
				MainManager.instance.camspeed = 0.05f;
				entity.animstate = 100;
				yield return EventControl.halfsec;
				entity.animstate = 101;
				MainManager.PlaySound("Lazer");
				// Slots for shots skipped because no player was alive stay null.
				psprite[i] = new GameObject().AddComponent<SpriteRenderer>();
				psprite[i].transform.position = entity.transform.position + offset;
				psprite[i].transform.localEulerAngles = new Vector3(0f, 0f, 90f);
				psprite[i].sprite = MainManager.instance.projectilepsrites[4];
				psprite[i].transform.localScale = Vector3.one / 2f;
				psprite[i].material.color = Color.magenta;
				StartCoroutine(Projectile(damage, BattleControl.AttackProperty.Sleep, enemydata[GetEnemyID(entity.transform)], playertargetID, psprite[i].transform, hardmode ? 0.04f : 0.03f, "keepcolor", "deathsmokelow", null, null, Vector3.zero, false));
				if (delay > 0f) {
					yield return new WaitForSeconds(delay);
				}
			}
		}
		// Holds until MainManager.ArrayIsEmpty reports the sprite array empty, then clears
		// checkingdead after half a second.
		while (!MainManager.ArrayIsEmpty(psprite)) {
			yield return null;
		}
		yield return EventControl.halfsec;
		checkingdead = null;
	}

	/// <summary>
	/// Jumps jump times, waiting half a second and then until grounded after each. Then it digs
	/// until digtime reaches 29 and marks the enemy Underground.
	/// </summary>
	private IEnumerator Dig(int enemyid, int jump) {
		EntityControl entity = this.enemydata[enemyid].battleentity;
		for (int i = 0; i < jump; i++) {
			entity.Jump();
			entity.PlaySound("Jump");
			yield return EventControl.halfsec;
			while (!entity.onground) {
				yield return null;
			}
		}
		MainManager.PlaySound("Dig");
		entity.digging = true;
		while (entity.digtime < 29f) {
			yield return null;
		}
		yield return EventControl.quartersec;
		enemydata[enemyid].position = BattleControl.BattlePosition.Underground;
		checkingdead = null;
		yield break;
	}

	/// <summary>
	/// Burrows toward the targeted player over 100 framerate-tied ticks with a sine wobble on z,
	/// looping sound channel 9. It strikes with Pierce, using commandsuccess as the block flag.
	/// </summary>
	private IEnumerator UndergroundStrike(int damage, int enemyid, AttackProperty? property, bool stayunderground) {
		EntityControl entity = this.enemydata[enemyid].battleentity;
		MainManager.instance.camoffset = new Vector3(1f, 2.3f, -6f);
		MainManager.instance.camtarget = MainManager.instance.playerdata[playertargetID].battleentity.transform;
		MainManager.instance.camspeed = 0.05f;
		float t = 0f;
		float end = 100f;
		Vector3 movestart = entity.transform.position;
		MainManager.PlaySound("Digging", 9, 1.1f, 0.75f, true);
		do {
			entity.transform.position = Vector3.Lerp(movestart, playertargetentity.transform.position + new Vector3(0f, 0f, -0.25f), t / end) + new Vector3(0f, 0f, Mathf.Sin(Time.time * 10f));
			t += MainManager.TieFramerate(1f);
			yield return null;
		} 
		while (t < end);
		yield return EventControl.quartersec;
		MainManager.StopSound(9);
		MainManager.PlaySound("DigPop");
		DoDamage(actionid, playertargetID, damage, AttackProperty.Pierce, commandsuccess);
		// An unblocked Poison strike poisons for 3 turns if the roll beats poisonres and the
		// player has no Shield.
		if (property != null && !commandsuccess && property == BattleControl.AttackProperty.Poison && MainManager.instance.playerdata[playertargetID].poisonres < 100 && UnityEngine.Random.Range(0, 100) > MainManager.instance.playerdata[playertargetID].poisonres && MainManager.HasCondition(MainManager.BattleCondition.Shield, MainManager.instance.playerdata[playertargetID]) == -1) {
			MainManager.SetCondition(MainManager.BattleCondition.Poison, MainManager.instance.playerdata[playertargetID], 3);
		}
		t = 0f;
		end = 50f;
		entity.spin = new Vector3(0f, 20f);
		entity.digging = false;
		entity.sprite.transform.localScale = entity.startscale;
		switch ((MainManager.AnimIDs)(entity.originalid + 1)) {
		case MainManager.AnimIDs.Underling:
			entity.animstate = 100;
			break;
		case MainManager.AnimIDs.Pseudoscorp:
			entity.animstate = 103;
			break;
		}
		entity.overrridejump = true;
		entity.LockRigid(true);
		MainManager.PlayParticle("DirtExplodeLight", entity.transform.position);
		MainManager.ShakeScreen(0.15f, 0.2f);
		movestart = playertargetentity.transform.position;
		// Arcs 2 units right and 6 high over 50 ticks with the rigidbody locked. Then the enemy
		// either returns to Ground or digs back in when stayunderground is set.
		do {
			entity.transform.position = MainManager.BeizierCurve3(movestart, movestart + new Vector3(2f, 0f, 0f), 6f, t / end);
			t += MainManager.TieFramerate(1f);
			yield return null;
		}
		while (t < end);
		entity.spin = Vector3.zero;
		entity.LockRigid(false);
		if (!stayunderground) {
			enemydata[enemyid].position = BattleControl.BattlePosition.Ground;
		}
		else {
			MainManager.PlaySound("Dig");
			MainManager.PlayParticle("DirtExplodeLight", entity.transform.position);
			entity.digging = true;
		}
		yield return EventControl.quartersec;
		checkingdead = null;
		yield break;
	}

	/// <summary>
	/// Flyers that are asleep, frozen or numb can't be toppled. Otherwise the target needs
	/// ToppleFirst, or ToppleAirOnly while flying, and must not already be toppled.
	/// </summary>
	private bool CanBeToppled(MainManager.BattleData target) { 
		if (target.position == BattleControl.BattlePosition.Flying) {
			if (MainManager.HasCondition(MainManager.BattleCondition.Sleep, target) > -1 || MainManager.HasCondition(MainManager.BattleCondition.Freeze, target) > -1 || MainManager.HasCondition(MainManager.BattleCondition.Numb, target) > -1) {
				return false;
			}
		}
		return ((target.position == BattleControl.BattlePosition.Flying && MainManager.HasWeakness(BattleControl.AttackProperty.ToppleAirOnly, target)) || MainManager.HasWeakness(BattleControl.AttackProperty.ToppleFirst, target)) && MainManager.HasCondition(MainManager.BattleCondition.Topple, target) == -1;
	}

	/// <summary>
	/// Flips every reachable enemy within radius of (x, 0).
	/// </summary>
	private void FlipWithinPos(float x, float radius) {
		for (int i = 0; i < enemydata.Length; i++) {
			if (enemydata[i].position != BattleControl.BattlePosition.OutOfReach && IsInRadius(new Vector3(x, 0f), enemydata[i], radius)) {
				Flip(ref enemydata[i]);
			}
		}
	}

	/// <summary>
	/// Centers on the player's position, or on the origin when playerid is -1 or less.
	/// </summary>
	private void DamageWithinPos(int playerid, int damage, BattleControl.AttackProperty? property, float radius, bool xonly) { 
		DamageWithinPos(playerid, damage, property, radius, xonly, (playerid <= -1) ? Vector3.zero : MainManager.instance.playerdata[playerid].battleentity.transform.position);
	}

	private void DamageWithinPos(int playerid, int damage, BattleControl.AttackProperty? property, float radius, bool xonly, Vector3 pos) {
		BattleControl.DamageOverride[] overrides = null;
		// Zero damage passes the three overrides to every hit. The adjustment below still turns 0
		// into the player's atk when playerid is valid.
		if (damage == 0) {
			overrides = new BattleControl.DamageOverride[] {
				BattleControl.DamageOverride.NoCounter,
				BattleControl.DamageOverride.NoDamageAnim,
				BattleControl.DamageOverride.NoSound
			};
		}
		for (int i = 0; i < enemydata.Length; i++) {
			// Damage below 1 means the player's attack plus its absolute value. Example: atk 3 and
			// damage -2 gives 5; without a valid playerid the damage is used as given.
			int damageammount = (damage < 1 && playerid > -1) ? MainManager.instance.playerdata[playerid].atk + Mathf.Abs(damage) : damage;
			if (enemydata[i].position != BattleControl.BattlePosition.OutOfReach && IsInRadius(pos, enemydata[i], radius, true, xonly)) {
				DoDamage((playerid <= -1) ? (MainManager.BattleData?)null : MainManager.instance.playerdata[playerid], ref enemydata[i], damageammount, property, overrides, false);
			}
		}
	}

	/// <summary>
	/// Adds the held item to items[0] only when additem is set, an item is held and the list is
	/// below maxitems. In every case it clears the hold and drops the visual, so helditem must be
	/// non-null.
	/// </summary>
	private void DropItem(ref MainManager.BattleData target, bool additem) {
		MainManager.PlaySound("Fall");
		if (additem && target.holditem >= 0 && MainManager.instance.items[0].ToArray().Length < MainManager.instance.maxitems) {
			MainManager.instance.items[0].Add(target.holditem);
		}
		target.holditem = -1;
		ItemDrop(target.helditem.transform);
		target.helditem = null;
	}

	/// <summary>
	/// Detaches the object, throws it with a random bounce velocity and destroys it after one
	/// second.
	/// </summary>
	private void ItemDrop(Transform obj) {
		obj.parent = null;
		obj.gameObject.AddComponent<Rigidbody>().velocity = MainManager.RandomItemBounce(5f, 12.5f);
		UnityEngine.Object.Destroy(obj.gameObject, 1f);
	}
}
