/*
 * Builds battle records for enemies from the string table enemydata and manages the per-frame
 * upkeep of the shared MainManager state. GetEnemyData reads one row by fixed column indexes and
 * can spawn a battle entity. It can reroute a fire or ice variant, or a row with its own anim id,
 * to another row. It then applies difficulty modifiers, with GetEXP scaling the experience reward.
 * Each BattleData keeps its conditions as [conditionId, turns] pairs: SetCondition adds or extends
 * them, FixCondition normalises them, HasCondition reads them and RemoveCondition deletes them.
 * The file also holds menu scrolling over option/listlow/listmax/listcursor, sound and recipe
 * helpers, and LateUpdate, which runs the play clock, HUD, speech tail and value caps each frame.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public partial class MainManager : MonoBehaviour
{
	/// <summary>
	/// Destroys the old prompt text and redraws it centred, padded with underscores to flagvar[10]
	/// characters so the empty slots show, e.g. "ab" with length 5 becomes "ab___". PadRight never
	/// truncates, so a longer string is drawn in full.
	/// </summary>
	void RefreshNumberPrompt()
	{
		DestroyText(npromptholder);

		string name = flagstring[0].PadRight(flagvar[10], '_');

		// When flagvar[0] holds -555, the text comes from flagstring[listtype] instead of
		// flagstring[0]. A null entry there is first replaced with an empty string, because
		// PadRight cannot run on null.
		if(instance.flagvar[0] == -555)
		{
			if(flagstring[listtype] == null)
			{
				flagstring[listtype] = string.Empty;
			}

			name = flagstring[listtype].PadRight(flagvar[10], '_');
		}

		StartCoroutine(SetText("|center|" + name, 0, null, false, false, Vector3.zero, Vector3.zero, Vector2.one, npromptholder));
	}

	/// <summary>
	/// Wraps input into the range 0 to max, inclusive at both ends, by adding or subtracting max
	/// until it fits, e.g. (-30, 360) gives 330 and (725, 360) gives 5. An input equal to max is
	/// returned unchanged. The loops only end when max is positive.
	/// </summary>
	public static float ClampedAngle(float input, float max)
	{
		for(; input < 0; input += max);
        for(; input > max; input -= max);

		return input;
	}

	/// <summary>
	/// Shorthand overloads: they leave out the battle entity and the experience suppression.
	/// </summary>
	public static BattleData GetEnemyData(int id)
	{
		return GetEnemyData(id, false, false);
	}

	public static BattleData GetEnemyData(int id, bool createentity)
	{
		return GetEnemyData(id, createentity, false);
	}

	public static float GetSoundDistance(Vector3 position)
	{
		return GetSoundDistance(position, 25f);
	}

	/// <summary>
	/// Returns a linear falloff from 1 at the camera position to 0 at maxdistance and beyond, e.g.
	/// 10 units away with the default 25 gives 1 - 10/25 = 0.6.
	/// </summary>
	public static float GetSoundDistance(Vector3 position, float maxdistance)
	{
		return 1f - Mathf.Clamp(Vector3.Distance(position, MainCamera.transform.position), 0f, maxdistance) / maxdistance;
	}

	public static float GetSoundDistance(float distance, float maxdistance)
	{
		return 1f - Mathf.Clamp(distance, 0f, maxdistance) / maxdistance;
	}

	public static float GetSoundDistance(float distance)
	{
		return GetSoundDistance(distance, 25f);
	}

	/// <summary>
	/// Plays on sound channel 9 and counts the entity as flying when its height is above 0.1.
	/// </summary>
	public static void PlayMoveSound(EntityControl entity)
	{
		PlayMoveSound(entity.originalid, 9, entity.height > 0.1f);
	}

	/// <summary>
	/// Chooses a movement clip, volume and pitch from the anim id. The enum is indexed one above
	/// animid, so animid 0 maps to the AnimIDs member whose value is 1.
	/// </summary>
	public static void PlayMoveSound(int animid, int soundid, bool fly)
	{
		string soundpath = null;
		float pitch = 1f;
		float volume = 1f;
		switch((AnimIDs)(animid + 1))
		{
			case AnimIDs.Scorpion:
			{
				soundpath = "Step";
				break;
			}

			case AnimIDs.DivingSpider:
			{
				soundpath = "WetStep";
				break;
			}

			case AnimIDs.FlyTrap:
			case AnimIDs.Krawler:
			{
				soundpath = "Scuttle3";
				break;
			}

			case AnimIDs.Armorpillar:
			{
				soundpath = "FunnyStep";
				volume = 0.9f;
				pitch = 0.3f;
				break;
			}

			// Mushroom, Seedling/Flowering and the winged kinds below only make a sound while
			// flying; on the ground soundpath stays null.
			case AnimIDs.Mushroom:
			{
				if(fly)
				{
					soundpath = "Fly";
					volume = 0.5f;
				}

				break;
			}

			case AnimIDs.Seedling:
			case AnimIDs.Flowering:
			{
				if(fly)
				{
					soundpath = "Toss2";
					pitch = 0.5f;
					volume = 1.1f;
				}

				break;
			}

			case AnimIDs.Thief:
			case AnimIDs.Midge:
			case AnimIDs.Mantidfly:
			{
				if(fly)
				{
					soundpath = "BugWing";
				}

				break;
			}

			case AnimIDs.Spuder:
			{
				soundpath = "Scuttle2";
				pitch = 0.8f;
				volume = 0.9f;
				break;
			}

			case AnimIDs.MimicSpider:
			{
				soundpath = "Scuttle2";
				pitch = 0.8f;
				volume = 1.1f;
				break;
			}

			case AnimIDs.Plumpling:
			{
				soundpath = "ThumpSoft";
				pitch = 0.65f;
				volume = 0.65f;
				break;
			}

			case AnimIDs.CordycepsAnt:
			{
				soundpath = "Scuttle";
				pitch = 0.8f;
				volume = 0.5f;
				break;
			}

			case AnimIDs.Abomihoney:
			{
				soundpath = "PuddleMove";
				volume = 1.15f;
				break;
			}
		}

		// Anim ids not listed in the switch, and flying-only kinds on the ground, leave soundpath
		// null, so nothing plays.
		if(soundpath != null)
		{
			PlaySound(soundpath, soundid, volume, pitch, true);
		}
	}

	/// <summary>
	/// Reads the enemy's row from enemydata by column index. Some columns are read before id can
	/// change: column 25 (an alternate anim row, -1 for none) and column 26. Variant swaps happen
	/// only when an entity is created, and they redirect the move and flag columns to the base
	/// enemy's row. After that, a realanimid above -1 redirects every later column to that row.
	/// </summary>
	public static BattleData GetEnemyData(int id, bool createentity, bool noexp)
	{
		BattleData enemy = new BattleData();
		int realanimid = Convert.ToInt32(enemydata[id, 25]);
		enemy.eventondeath = Convert.ToInt32(enemydata[id, 26]);
		bool cotunknown = false;

		// animid keeps the requested id even when a variant swap changes id. Only realanimid
		// overrides it.
		enemy.animid = id;

		if(createentity)
		{
			// The entity is named after the requested id and starts at y -10. Its height is read
			// from the column indexed by diaglimit.
			enemy.battleentity = EntityControl.CreateNewEntity("enemy" + id, 0, new Vector3(0f, -10f, 0f));
			enemy.battleentity.height = (float)Convert.ToDouble(enemydata[id, diaglimit]);
			enemy.battleentity.bobspeed = (float)Convert.ToDouble(enemydata[id, 21]);
            enemy.battleentity.bobrange = (float)Convert.ToDouble(enemydata[id, 22]);

            //swap ids
            switch((Enemies)id)
			{
				case Enemies.FireCape:
				{
					enemy.battleentity.forcefire = true;
					id = (int)Enemies.OrangeCape;
					
					if(map.mapid == Maps.CaveOfTrials && !instance.flags[664])
					{
						cotunknown = true;
					}

					break;
				}

				case Enemies.FireWarden:
				{
					enemy.battleentity.forcefire = true;
					id = (int)Enemies.ColdShoulder;
					
					if(map.mapid == Maps.CaveOfTrials && !instance.flags[664])
					{
						cotunknown = true;
					}

					break;
				}

				case Enemies.FireKrawler:
				{
					enemy.battleentity.forcefire = true;
					id = (int)Enemies.Krawler;
					
					if(map.mapid == Maps.CaveOfTrials && !instance.flags[664])
					{
						cotunknown = true;
					}

					break;
				}

				case Enemies.IceKrawler:
				{
					enemy.battleentity.inice = true;
					id = (int)Enemies.Krawler;

					break;
				}

				case Enemies.IceWarden:
				{
					id = (int)Enemies.ColdShoulder;
					enemy.battleentity.inice = true;

					break;
				}
			}
		}

		enemy.moves = Convert.ToInt32(enemydata[id, 27]);
		enemy.notaunt = Convert.ToBoolean(enemydata[id, 28]);
		enemy.cantfall = Convert.ToBoolean(enemydata[id, 29]);
		enemy.notired = Convert.ToBoolean(enemydata[id, 31]);
		enemy.fixedexp = Convert.ToBoolean(enemydata[id, 30]);
		// Enum.Parse matches column 19 by member name and throws if the text names no
		// BattlePosition.
		enemy.position = (BattleControl.BattlePosition)Enum.Parse(typeof(BattleControl.BattlePosition), enemydata[id, 19]);

		if(realanimid > -1)
		{
			enemy.animid = realanimid;
			id = realanimid;
		}

		// An enemy never encountered (enemyencounter[id,0] is 0) shows as unknown in the Cave of
		// Trials. It gets the name menutext[59], no tattle, and a hologram entity further down.
		if(map.mapid == Maps.CaveOfTrials && instance.enemyencounter[id,0] == 0)
		{
			cotunknown = true;
		}

		enemy.entityname = cotunknown ? menutext[59] : enemynames[id];
		
		enemy.holditem = -1;
		enemy.hp = Convert.ToInt32(enemydata[id, 1]);
		enemy.def = Convert.ToInt32(enemydata[id, 2]);
		
		// Experience is set only below levelcap while flags[613] is clear; otherwise exp keeps
		// BattleData's initial value. A fixedexp row keeps the raw column value, and noexp forces
		// 0.
		if(instance.partylevel < levelcap && !instance.flags[613])
		{
			enemy.exp = Convert.ToInt32(enemydata[id, 3]);

			if(!enemy.fixedexp && !noexp)
			{
				enemy.exp = GetEXP(enemy.exp, (Enemies)enemy.animid);
			}
			else if(noexp)
			{
				enemy.exp = 0;
			}
		}

		enemy.money = Convert.ToInt32(enemydata[id, 4]);
		enemy.cursoroffset = new Vector3((float)Convert.ToDouble(enemydata[id, 5]), (float)Convert.ToDouble(enemydata[id, 6]), (float)Convert.ToDouble(enemydata[id, 7]));
		enemy.itemoffset = new Vector3((float)Convert.ToDouble(enemydata[id, 39]), (float)Convert.ToDouble(enemydata[id, 40]), (float)Convert.ToDouble(enemydata[id, 41]));
		enemy.poisonres = Convert.ToInt32(enemydata[id, 8]);
		enemy.freezeres = Convert.ToInt32(enemydata[id, 9]);
		enemy.numbres = Convert.ToInt32(enemydata[id, 10]);
		enemy.sleepres = Convert.ToInt32(enemydata[id, 11]);
		enemy.size = (float)Convert.ToDouble(enemydata[id, 12]);
		enemy.deathtype = Convert.ToInt32(enemydata[id, 33]);

		// Column 34 is either "-1" or a list split on ';'. Empty parts become -1, so "3;;5" yields
		// [3, -1, 5].
		if(enemydata[id, 34] != "-1") //chargeonotherenemy
		{
			string[] statuseffects = enemydata[id, 34].Split(';');

			if(statuseffects.Length > 0)
			{
				enemy.chargeonotherenemy = new int[statuseffects.Length];
				
				for(int i = 0; i < enemy.chargeonotherenemy.Length; i++)
				{
					if(statuseffects[i].Length > 0)
					{
						enemy.chargeonotherenemy[i] = Convert.ToInt32(statuseffects[i]);
					}
					else
					{
						enemy.chargeonotherenemy[i] = -1;
					}
				}
			}
		}
		else
		{
			enemy.chargeonotherenemy = new int[0];
		}

		enemy.hidehp = Convert.ToBoolean(enemydata[id, 32]);
		enemy.defenseonhit = Convert.ToInt32(enemydata[id, 38]);
		enemy.eventonfall = Convert.ToInt32(enemydata[id, 45]);
		enemy.notattle = cotunknown || Convert.ToBoolean(enemydata[id, 44]);
		enemy.onhitaction = Convert.ToInt32(enemydata[id, 46]);
		enemy.actimmobile = Convert.ToBoolean(enemydata[id, 47]);
		enemy.sizeonfreeze = (float)Convert.ToDouble(enemydata[id, 48]);

		// A freeze size under 0.1 counts as unset and is derived from size, e.g. size 1.0 gives
		// 1.25.
		if(enemy.sizeonfreeze < 0.1f)
		{
			enemy.sizeonfreeze = enemy.size + 0.25f;
		}

		enemy.initialsize = enemy.size;

		// The harder settings (badge 11, flags[166] or flags[614]) add the bonus columns 35 to 37
		// to hardatk, hp and def.
		if(BadgeIsEquipped(11) || instance.flags[166] || instance.flags[614])
		{
			enemy.hardatk += Convert.ToInt32(enemydata[id, 35]);
			enemy.hp += Convert.ToInt32(enemydata[id, 36]);
			enemy.def += Convert.ToInt32(enemydata[id, 37]);

			// flags[614] adds 1 attack and raises hp by 15%, rounded up, e.g. 25 becomes 29.
			if(instance.flags[614])
			{
				enemy.hardatk++;
				enemy.hp = Mathf.CeilToInt(enemy.hp * 1.15f);
			}

			// flags[166] scales hp by 1.5 and then by 0.85 when over 90, e.g. 70 to 105 to 90, and
			// 20 to 30. It also cuts exp to a fifth, e.g. 12 to 2. Rows 101 to 103 and 72 skip
			// this step.
			if(instance.flags[166] && id != 103 && id != 72 && id != 102 && id != 101)
			{
				enemy.hp = Mathf.CeilToInt(enemy.hp * 1.5f);

				if(enemy.hp > 90)
				{
					enemy.hp = Mathf.CeilToInt(enemy.hp * 0.85f);
				}

				enemy.hardatk = Mathf.CeilToInt(enemy.hardatk * 1.5f);
				enemy.harddef = Mathf.CeilToInt(enemy.harddef * 1.5f);
				enemy.def = Mathf.Clamp(enemy.def, 1, 99);
				enemy.exp = Mathf.FloorToInt(enemy.exp * 0.2f);
			}
		}

		// maxhp is taken after every modifier, so it matches the adjusted hp.
		enemy.maxhp = enemy.hp;

		if(enemy.position == BattleControl.BattlePosition.Random)
		{
			if(id != (int)Enemies.Hornet || instance.flags[24])
			{
				// The integer Range excludes its upper bound, so a Random position resolves to
				// enum value 0 or 1. Hornet is forced to Flying until flags[24] is set.
				enemy.position = (BattleControl.BattlePosition)UnityEngine.Random.Range(0,2);
			}
			else
			{
				enemy.position = BattleControl.BattlePosition.Flying;
			}
		}

		if(createentity)
		{
			// The sprite anim id and the freeze box (columns 13 to 18) come from the final row,
			// after any redirect.
			enemy.battleentity.animid = Convert.ToInt32(enemydata[id, 0]);
			enemy.battleentity.freezesize = new Vector3((float)Convert.ToDouble(enemydata[id, 13]), (float)Convert.ToDouble(enemydata[id, 14]), (float)Convert.ToDouble(enemydata[id, 15]));
			enemy.battleentity.freezeoffset = new Vector3((float)Convert.ToDouble(enemydata[id, 16]), (float)Convert.ToDouble(enemydata[id, 17]), (float)Convert.ToDouble(enemydata[id, 18]));

			enemy.battleentity.overrridejump = true;
			enemy.battleentity.battle = true;
			enemy.battleentity.alwaysactive = true;
			enemy.battleentity.onground = true;

			// Unknown Cave of Trials enemies get a "COT" name prefix and a hologram. RefreshCOT is
			// scheduled 0.1 seconds later through Invoke.
			if(cotunknown)
			{
				enemy.battleentity.name = enemy.battleentity.name.Insert(0, "COT");
				enemy.battleentity.hologram = true;
				enemy.battleentity.cotunknown = true;

				enemy.battleentity.Invoke("RefreshCOT", 0.1f);
			}
			
			enemy.battleentity.tag = "Enemy";
			enemy.battleentity.gameObject.layer = 9;
			enemy.entity = enemy.battleentity;
			// Flying enemies are lifted to a height of at least 2. initialheight records the
			// result, and Underground enemies reset both values to 0 after InstantDig.
			enemy.battleentity.height = enemy.position == BattleControl.BattlePosition.Flying && enemy.battleentity.height < 2f ? 2f : enemy.battleentity.height;
            enemy.battleentity.initialheight = enemy.battleentity.height;
			enemy.battleentity.CreateHPBar();
			enemy.battleentity.emoticonoffset = enemy.cursoroffset;

			if(enemy.position == BattleControl.BattlePosition.Underground)
			{
				enemy.battleentity.InstantDig();
				enemy.battleentity.height = 0f;
				enemy.battleentity.initialheight = 0f;
			}

			// Hologram enemies give a tenth of the exp unless flags[166] is set, e.g. 25 becomes
			// 2.
			if(!instance.flags[166] && enemy.battleentity.hologram)
			{
				enemy.exp = Mathf.FloorToInt(enemy.exp * 0.1f);
			}

			if(Convert.ToBoolean(enemydata[id, 42]))
			{
				enemy.battleentity.basestate = 13;
			}
		}

		// entity is only assigned when createentity is true, so record-only calls skip this step.
		// deathtype values not listed leave destroytype as it was.
		if(enemy.entity != null)
		{
			switch(enemy.deathtype)
			{
				case 0:
				case 3:
				{
					enemy.entity.destroytype = NPCControl.DeathType.SpinSmoke;
					break;
				}

				case 2:
				case 4:
				{
					enemy.entity.destroytype = NPCControl.DeathType.KO;
					break;
				}

				case 1:
				{
					enemy.entity.destroytype = NPCControl.DeathType.SpinNoSmoke;
					break;
				}

				case 5:
				{
					enemy.entity.destroytype = NPCControl.DeathType.SpinKO;
					break;
				}

				case 6:
				{
					enemy.entity.destroytype = NPCControl.DeathType.Shrink;
					break;
				}

				case 7:
				{
					enemy.entity.destroytype = NPCControl.DeathType.ShrinkNoSmoke;
					break;
				}

				case 8:
				{
					enemy.entity.destroytype = NPCControl.DeathType.None;
					break;
				}

				case 9:
				{
					enemy.entity.destroytype = NPCControl.DeathType.Sink;
					break;
				}

				case 10:
				{
					enemy.entity.destroytype = NPCControl.DeathType.ExplodeAnim;
					break;
				}

				case 11:
				{
					enemy.entity.destroytype = NPCControl.DeathType.DropSprites;
					break;
				}
			}
		}

		enemy.condition = new List<int[]>();
		enemy.weakness = new List<BattleControl.AttackProperty>();

		// Column 23 holds a count followed by '{'-separated property names, e.g. "2{Fire{Ice". The
		// count only gates the loop, and every non-empty name after it is parsed.
		string[] properties = enemydata[id, 23].Split('{');

		if(Convert.ToInt32(properties[0]) > 0)
		{
			for(int i = 1; i < properties.Length; i++)
			{
				if(properties[i] != string.Empty)
				{
					enemy.weakness.Add((BattleControl.AttackProperty)Enum.Parse(typeof(BattleControl.AttackProperty), properties[i]));
				}
			}
		}

		enemy.weight = (float)Convert.ToDouble(enemydata[id, 24]);
		// cantmove is 1 - moves, so 1 move gives 0 and 2 moves give -1.
		enemy.cantmove = -enemy.moves + 1;

		return enemy;
	}

	public static int GetEXP(int input)
	{
		return GetEXP(input, instance.partylevel, null);
	}

	public static int GetEXP(int input, int level)
	{
		return GetEXP(input, level, null);
	}

	public static int GetEXP(int input, Enemies enemy)
	{
		return GetEXP(input, instance.partylevel, enemy);
	}

	/// <summary>
	/// Scales input by the map's expmulti (1 without a map), plus area bonuses for the two wasp
	/// enemies. It then subtracts 2.5 per level above 1, clamps to 1..99, floors and subtracts 1,
	/// so the result is always 0 to 98. Example: input 20 at level 5 gives 20 - 10 = 10, which
	/// returns 9. At level 9 the value falls to 0, is clamped to 1 and returns 0.
	/// </summary>
	public static int GetEXP(int input, int lv, Enemies? enemy)
	{
		float multiplyexp = map != null ? map.expmulti : 1f;

		if(enemy != null)
		{
			if(enemy == Enemies.WaspTrooper || enemy == Enemies.WaspHealer)
			{
				if(CurrentMap() == Maps.MetalLake || instance.areaid == (int)Areas.BeeHive)
				{
					input = Mathf.CeilToInt(input * 2f);
				}
				else if(instance.areaid == (int)Areas.BustierIsland)
				{
					input = Mathf.CeilToInt(input * 2.5f);

					if(enemy == Enemies.WaspHealer)
					{
						input += 10;
					}
				}
			}
		}
		
		return Mathf.FloorToInt(Mathf.Clamp((input * multiplyexp - (lv > 1f ? (lv - 1f) * 2.5f : 0f)), 1f, 99f)) - 1;
	}

	public static void PlayBuzzer()
	{
		MainManager.PlaySound("Buzzer", 10);
	}

	/// <summary>
	/// These overloads pass a one-element array holding the default Healing value.
	/// </summary>
	public static void Heal(bool noparticle, bool nosound)
	{
		Heal(new Healing[1], instance.partyorder, noparticle, nosound);
	}

	public static void Heal()
	{
		Heal(new Healing[1], instance.partyorder, false, false);
	}

	/// <summary>
	/// Every Healing entry runs over the party. Only the length of partyids is used: playerdata
	/// entries 0 to length-1 are healed. TPOnly restores TP alone and shows no particle.
	/// hudcooldown is set to 100 on every call.
	/// </summary>
	public static void Heal(Healing[] parameters, int[] partyids, bool noparticle, bool nosound)
	{
		if(!nosound)
		{
			PlaySound("Heal");
		}

		instance.hudcooldown = 100;

		for(int a = 0; a < parameters.Length; a++)
		{
			for(int i = 0; i < partyids.Length; i++)
			{
				if(parameters[a] == Healing.All)
				{
					instance.playerdata[i].hp = instance.playerdata[i].maxhp;
					instance.tp = instance.maxtp;
				}
				else if(parameters[a] == Healing.TPOnly)
				{
					instance.tp = instance.maxtp;
				}
				else if(parameters[a] == Healing.FullHPOnly)
				{
					instance.playerdata[i].hp = instance.playerdata[i].maxhp;
				}

				if(parameters[a] != Healing.TPOnly)
				{
					if(noparticle == false)
					{
						if(battle)
						{
							// In battle the particle follows the battle entity; outside battle it
							// follows the overworld entity.
							HealParticle(instance.playerdata[i].battleentity.transform, Vector3.one, Vector3.up);
						}
						else
						{
							HealParticle(instance.playerdata[i].entity.transform, Vector3.one, Vector3.up);
						}
					}
				}
			}
		}
	}

	public static int ConditionTurns(int playerid, int turns)
	{
		return turns;
	}

	/// <summary>
	/// Linear scan over a copy of the weakness list, returning on the first match.
	/// </summary>
	public static bool HasWeakness(BattleControl.AttackProperty property, MainManager.BattleData entity)
	{
		BattleControl.AttackProperty[] properties = entity.weakness.ToArray();

		for(int i = 0; i < properties.Length; i++)
		{
			if(properties[i] == property)
			{
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Conditions are stored as int[]{id, turns}. ToArray copies only the list, and the inner
	/// arrays are shared, so writing [i][1] through the copy updates the stored pair. An existing
	/// condition is extended only upward to |turns|: Poison at 2 with turns 3 becomes 3, and with
	/// turns 1 it stays 2. For a turns value of 0 or below, extending an existing condition needs a
	/// ConditionChance roll. A new condition is added without a roll.
	/// </summary>
	public static void SetCondition(MainManager.BattleCondition condition, MainManager.BattleData entity, int turns, int fromplayer)
	{
		if(condition == MainManager.BattleCondition.Shield)
		{
			// Shield also switches on the entity's shield, so battleentity must not be null here.
			entity.battleentity.shieldenabled = true;
		}

		for(int i = 0; i < entity.condition.ToArray().Length; i++)
		{
			if(entity.condition.ToArray()[i][0] == (int)condition)
			{
				if(turns > 0 || ConditionChance(condition, entity))
				{
					if(entity.condition.ToArray()[i][1] < Mathf.Abs(turns))
					{
						entity.condition.ToArray()[i][1] = Mathf.Abs(turns);
					}
				}

				FixCondition(entity);
				return;
			}
		}

		entity.condition.Add(new int[]{(int)condition, turns});
		FixCondition(entity);
	}

	/// <summary>
	/// Runs after every SetCondition. It turns negative turn counts positive, holds Shield on a
	/// Player-tagged entity at 1 turn, and sets isnumb while Numb is listed.
	/// </summary>
	static void FixCondition(MainManager.BattleData entity)
	{
		int[][] list = entity.condition.ToArray();

		for(int i = 0; i < list.Length; i++)
		{
			int c = entity.condition.ToArray()[i][1];

			if(c < 0)
			{
				entity.condition.ToArray()[i][1] = Mathf.Abs(c);
			}

			switch((BattleCondition)list[i][0])
			{
				case BattleCondition.Shield:
				{
					if(entity.battleentity.CompareTag("Player"))
					{
						entity.condition.ToArray()[i][1] = 1;
					}

					break;
				}

				case BattleCondition.Numb:
				{
					entity.isnumb = true;
					break;
				}
			}
		}
	}

	public static void SetCondition(MainManager.BattleCondition condition, MainManager.BattleData entity, int turns)
	{
		SetCondition(condition, entity, turns, -1);
	}

	public static bool ConditionChance(MainManager.BattleCondition condition, MainManager.BattleData entity)
	{
		// The roll is 0 to 100, and the condition lands when the roll exceeds the matching
		// resistance. Resistance 30 succeeds about 70% of the time, and 100 or more never
		// succeeds. Other conditions always land.
		float chance = UnityEngine.Random.Range(0f, 100f);

		switch(condition)
		{
			case BattleCondition.Freeze: return chance > entity.freezeres;
			case BattleCondition.Numb: return chance > entity.numbres;
			case BattleCondition.Poison: return chance > entity.poisonres;
			case BattleCondition.Sleep: return chance > entity.sleepres;
			default: return true;
		}
	}

	/// <summary>
	/// Returns the turns of the first matching pair, or -1 when the condition is absent, so 0 still
	/// means present. Finding Sleep also sets isasleep.
	/// </summary>
	public static int HasCondition(MainManager.BattleCondition condition, MainManager.BattleData entity)
	{
		for(int i = 0; i < entity.condition.ToArray().Length; i++)
		{
			if(entity.condition.ToArray()[i][0] == (int)condition)
			{
				if(condition == BattleCondition.Sleep)
				{
					entity.isasleep = true;
				}

				return entity.condition.ToArray()[i][1];
			}
		}

		return -1;
	}

	/// <summary>
	/// Removes only the first matching pair. Sleep and Numb refresh the battle entity's condition
	/// display, and Freeze breaks the ice when an entity exists.
	/// </summary>
	public static void RemoveCondition(MainManager.BattleCondition condition, MainManager.BattleData entity)
	{
		int index = -1;

		for(int i = 0; i < entity.condition.ToArray().Length; i++)
		{
			if(entity.condition.ToArray()[i][0] == (int)condition)
			{
				switch(condition)
				{
					case BattleCondition.Sleep:
					case BattleCondition.Numb:
					{
						entity.battleentity.RefreshCondition();
						break;
					}

					case BattleCondition.Freeze:
					{
						if(entity.entity != null)
						{
							entity.entity.BreakIce();
						}

						break;
					}
				}

				index = i;
				break;
			}
		}

		if(index > -1)
		{
			entity.condition.RemoveAt(index);
		}
	}

	public static SpriteRenderer GetTransitionSprite()
	{
		return GetTransitionSprite(0);
	}

	public static SpriteRenderer GetTransitionSprite(int id)
	{
		return instance.transitionobj[id].GetComponent<SpriteRenderer>();
	}

	/// <summary>
	/// Channel 10 is skipped while a scroll sound is already playing, so fast scrolling does not
	/// stack clips. From pause window 4 upward, the volume follows the pause menu's svolume.
	/// </summary>
	public static void PlayScrollSound()
	{
		if(!sounds[10].isPlaying)
		{
			PlaySound(Resources.Load<AudioClip>("Audio/Sounds/Scroll"), 10, 1f, 0.65f);

			if(pausemenu != null && pausemenu.windowid >= 4)
			{
				sounds[10].volume = pausemenu.svolume;
			}
		}
	}

	public void UpdateList(bool up)
	{
		UpdateList(up, 1);
	}

	/// <summary>
	/// Wraps around at the ends. Up at option 0 steps down maxoptions times to reach the last
	/// entry, and down at the last entry steps up maxoptions times to reach the first. Otherwise it
	/// moves skip steps, each stopping at the edge.
	/// </summary>
	public void UpdateList(bool up, int skip)
	{
		if(up == true)
		{
			if(option == 0)
			{
				for(int i = 0; i < maxoptions; i++)
				{
					UpdateList(Directions.Down);
					listY = -1;
				}
			}
			else
			{
				for(int i = 0; i < skip; i++)
				{
					UpdateList(Directions.Up);
				}
			}
		}
		else
		{
			if(option == maxoptions - 1)
			{
				for(int i = 0; i < maxoptions; i++)
				{
					UpdateList(Directions.Up);
				}

				listY = -1;
			}
			else
			{
				for(int i = 0; i < skip; i++)
				{
					UpdateList(Directions.Down);
				}
			}
		}
	}

    /// <summary>
    /// option is the selected index, listlow to listmax is the visible window, and listcursor is
    /// the row within it. Reaching the window edge slides the window instead of the cursor.
    /// Example: window 0..5 with option 4 and 10 options; Down makes option 5, equal to listmax, so
    /// the window becomes 1..6 and listcursor stays put.
    /// </summary>
    public void UpdateList(Directions dir)
    {
        switch (dir)
        {
            case Directions.Down:
            {
                if(option + 1 < maxoptions)
                {
                    PlayScrollSound();
                    option++;

                    if(listmax + 1 <= maxoptions && option == listmax)
                    {
                        listmax++;
                        listlow++;
                    }
                    else
                    {
                        listcursor++;
                    }
                }

                break;
            }

            case Directions.Up:
            {
                if(option - 1 >= 0)
                {
                    PlayScrollSound();
                    option--;

                    if(listlow - 1 >= 0 && option == listlow - 1)
                    {
                        listmax--;
                        listlow--;
                    }
                    else
                    {
                        listcursor--;
                    }
                }

                break;
            }
        }
    }

	/// <summary>
	/// inclusive chooses whether min and max themselves count as inside.
	/// </summary>
	public static bool Interval(float value, float min, float max, bool inclusive)
	{
		if(inclusive)
		{
			return value <= max && value >= min;
		}
		
		return value < max && value > min;
	}

	/// <summary>
	/// Builds the discovery popup once: a logbook icon as child 0, then three text lines of which
	/// children 2 and 3 start hidden. Each frame it eases toward y -3 while discoveryhud is
	/// positive, and back to the hidden y -6 otherwise.
	/// </summary>
	void RefreshDiscovery()
	{
		if(discoverymessage == null)
		{
			discoverymessage = NewUIObject("Discovery", GUICamera.transform, new Vector3(-8, -6, 0)).transform;

			GameObject uicons = GameObject.Instantiate(Resources.Load("Prefabs/Objects/logbookicon")) as GameObject;
			uicons.transform.parent = discoverymessage;
			uicons.transform.localPosition = new Vector3(0, -1, 10);

			instance.StartCoroutine(SetText("|single||color,4||dropshadow,1,-1|" + menutext[102], 1, null, false, false, new Vector3(1.2f, -1, 10), Vector3.zero, Vector2.one, discoverymessage));
			instance.StartCoroutine(SetText("|single||color,4||dropshadow,1,-1|" + menutext[154], 1, null, false, false, new Vector3(1.2f, -1, 10), Vector3.zero, Vector2.one, discoverymessage));
			instance.StartCoroutine(SetText("|single||color,4||dropshadow,1,-1|" + menutext[155], 1, null, false, false, new Vector3(1.2f, -1, 10), Vector3.zero, Vector2.one, discoverymessage));
			discoverymessage.GetChild(2).gameObject.SetActive(false);
			discoverymessage.GetChild(3).gameObject.SetActive(false);
		}

		if(discoveryhud > 0)
		{
			discoverymessage.localPosition = Vector3.Lerp(discoverymessage.localPosition, new Vector3(-8, -3, 0), TieFramerate(0.1f));
		}
		else
		{
			discoverymessage.localPosition = Vector3.Lerp(discoverymessage.localPosition, new Vector3(-8, -6, 0), TieFramerate(0.1f));
		}
	}

	/// <summary>
	/// Sets the global shader outline width. Metal Lake only switches between 0 and 0.1, while
	/// elsewhere setting 2 gives 0.3. Settings outside 0 to 2 leave the global value unchanged.
	/// </summary>
	public static void UpdateOutlines()
	{
		if(map != null && map.areaid == Areas.MetalLake)
		{
			if(enableoutline == 0)
			{
				Shader.SetGlobalFloat("GlobalOutline", 0f);
			}
			else
			{
				Shader.SetGlobalFloat("GlobalOutline", 0.1f);
			}
		}
		else
		{
			switch(enableoutline)
			{
				case 0:
				{
					Shader.SetGlobalFloat("GlobalOutline", 0f);
					break;
				}

				case 1:
				{
					Shader.SetGlobalFloat("GlobalOutline", 0.1f);
					break;
				}

				case 2:
				{
					Shader.SetGlobalFloat("GlobalOutline", 0.3f);
					break;
				}
			}
		}
	}

	void LateUpdate()
	{
		// Text wrap widths depend on whether languageid is above 0. Everything after this waits
		// for basicload.
		messagebreak = languageid > 0 ? 10.5f : 9.75f;
		itemdescbreak = languageid > 0 ? 9.9f : 10.5f;
		framestep = TieFramerate(1f);

		if(basicload)
		{
            UpdateOutlines();

            GUICamera.transform.localEulerAngles = Vector3.zero;

			if(globalcamdir != null)
			{
				globalcamdir.transform.eulerAngles = new Vector3(0f, MainCamera.transform.eulerAngles.y, 0f);
			}

			if(globalcooldown > 0f)
			{
				globalcooldown -= TieFramerate(1f);
			}

			// Play time counts while the party is out (not on the title) and the pause is closed.
			if(player != null && pausemenu == null)
			{
				// Whole seconds are taken from the accumulated frame time, so a long frame can
				// tick several seconds. Seconds carry into minutes and minutes into hours, e.g.
				// 0:59:59 becomes 1:00:00.
				clockfraction += Time.deltaTime;
				for (; clockfraction >= 1f; clockfraction -= 1f)
				{
					clocksec = (clocksec + 1) % 60;
					clockmin = (clockmin + (clocksec == 0 ? 1 : 0)) % 60;
					clockhour += clocksec == 0 && clockmin == 0 ? 1 : 0;
				}
			}

			if(instance.playerdata != null && instance.playerdata.Length > 0)
			{
				RefreshHUD();
				RefreshDiscovery();
			}

			if(texttail != null)
            {
                if(tailtarget != null)
                {
                    texttail.gameObject.SetActive(true);
                    texttail.transform.position = tailtarget.position;

                    // Maps the tail's z angle to -180..180 and lowers it as the tilt grows, e.g.
                    // 30 degrees gives -1 - 0.5 = -1.5. This is clamped to -1.7..-1.1, and x is
                    // kept within ±3.
                    float trueangle = texttail.transform.localEulerAngles.z;

                    if(trueangle > 180f) trueangle -= 360f;
                    trueangle = Mathf.Clamp(-1f - Mathf.Abs(trueangle) / 60f, -1.7f, -1.1f);

                    //position the tail here
                    texttail.transform.localPosition = new Vector3(Mathf.Clamp(texttail.transform.localPosition.x, -3f, 3f), trueangle, 0f);

                    // The z rotation comes from the viewport x gap divided by the world y gap,
                    // scaled by the target's viewport depth times 100, then clamped to ±50
                    // degrees.
                    Vector2 target = new Vector2(MainCamera.WorldToViewportPoint(tailtarget.position).x - MainCamera.WorldToViewportPoint(texttail.transform.position).x, tailtarget.transform.position.y - texttail.transform.position.y);
                    float r = target.x/target.y *  -MainCamera.WorldToViewportPoint(tailtarget.position).z * 100f;
                    texttail.transform.eulerAngles = new Vector3(texttail.transform.eulerAngles.x, globalcamdir.eulerAngles.y, Mathf.Clamp(r, -50f, 50f));
                }
                else
                {
                    texttail.gameObject.SetActive(false);						
                }
            }

			// Runs once, on the first frame with a player, and started latches it.
			if(!started && player != null)
			{
				player.entity.DetectIgnoreSphere(true);
				started = true;
			}

			// Both letterbox bars fade to black during events outside battle and back to clear
			// otherwise.
			for(int i = 0; i < 2; i++)
			{
				if(!inbattle && inevent)
				{
					letterbox[i].color = Color.Lerp(letterbox[i].color, Color.black, TieFramerate(0.15f));
				}
				else
				{
					letterbox[i].color = Color.Lerp(letterbox[i].color, Color.clear, TieFramerate(0.15f));
				}
			}

			if(inputcooldown > 0f)
			{
				inputcooldown -= TieFramerate(1f);
			}

			if(switchicon != null)
			{
				switchicon.color = Color.Lerp(switchicon.color, Color.clear, TieFramerate(0.01f));
			}

			// A stick counts as held only when both of its paired axes read zero.
			stickholdx = InputIOManager.InputIO.JoyStick(0) == 0 && InputIOManager.InputIO.JoyStick(2) == 0;
			stickholdy = InputIOManager.InputIO.JoyStick(1) == 0 && InputIOManager.InputIO.JoyStick(3) == 0;

			if(started)
			{
				// Caps flagvar[levelcap] at 9999 and flagvar[26] at 10000.
				if(flagvar != null && flagvar.Length >= levelcap)
				{
					if(flagvar[levelcap] > 9999)
					{
						flagvar[levelcap] = 9999;
					}

					if(flagvar[26] > 10000)
					{
						flagvar[26] = 10000;
					}
				}
				
				// A bounty already in boardquests[2] is taken out of boardquests[0] and
				// boardquests[1], so it sits in only one of them.
				for(int i = 0; i < bountyquests.Length; i++)
				{
					if(boardquests[2].Contains(bountyquests[i]))
					{
						if(boardquests[0].Contains(bountyquests[i]))
						{
							boardquests[0].Remove(bountyquests[i]);
						}

						if(boardquests[1].Contains(bountyquests[i]))
						{
							boardquests[1].Remove(bountyquests[i]);
						}
					}
				}

				// At the level cap, party exp is pinned to neededexp.
				if(partylevel == levelcap)
				{
					partyexp = neededexp;
				}
			}
		}
	}

    #pragma warning disable 0675

    public static int MixIngredients(int item1, int item2)
	{
		// 8 is the result when no recipe matches.
		int output = 8;
		int recipecount = recipedata.GetLength(0);

		// Orders the pair so the lower id comes first, matching recipedata's column order. Id 156
		// given second is swapped to the front. A negative item2 is never swapped in front.
		if((item1 > item2 && item2 > -1) || item2 == 156)
		{
			int item = item1;
			item1 = item2;
			item2 = item;
		}

		// Any pair containing 156 skips the recipe table. The result is drawn by
		// BattleControl.GetChance from one of two lists: the second list only when both items are
		// 156, the first otherwise.
		if(item1 == 156 || item2 == 156)
		{
			return BattleControl.GetChance(item1 != 156 || item2 != 156 ?
			new int[] {
				(int)Items.LimeWine,
				(int)Items.LimeWine,
				(int)Items.Warmweed,
				(int)Items.Warmweed,
				(int)Items.SuperSpicyHot,
				(int)Items.WowClusters,
				(int)Items.Warmweed,
				(int)Items.FancyStuff,
				(int)Items.CranberryWine,
				(int)Items.Warmweed,
				(int)Items.SuperSpicyHot,
			}
			:
			new int[] {
				(int)Items.LimeWine,
				(int)Items.SuperSpicyHot,
				(int)Items.SuperSpicyHot,
				(int)Items.WowClusters,
				(int)Items.CranberryWine,
				(int)Items.CranberryWine,
				(int)Items.Warmweed,
				(int)Items.FancyStuff,
				(int)Items.FancyStuff,
				(int)Items.MrPepper,
				(int)Items.LimeJuice,
				(int)Items.ShroomGolem,
				(int)Items.FancyStuff
			});
		}

		// Looks for an exact match on the ordered pair and takes the first row that fits, e.g.
		// (12, 5) is swapped to (5, 12) and matches a row beginning 5, 12.
		for(int i = 0; i < recipecount; i++)
		{
			if(recipedata[i,0] == item1 && recipedata[i,1] == item2)
			{
				output = recipedata[i,2];
				break;
			}
		}

		return output;
	}
}
