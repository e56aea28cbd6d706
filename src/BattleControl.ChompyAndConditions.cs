/*
 * Runs battle actions as coroutines: a falling icicle that freezes nearby enemies, roots that rise
 * under a player, and a bite chosen from a rotating vine menu. It also has helpers that apply
 * status conditions, link an eater to the player it ate, find enemy indices and refresh condition
 * icons. The coroutines move objects with frame-tied timers, deal damage through DoDamage at a set
 * point, then destroy what they spawned. VineAttack and Chompy both use the shared checkingdead
 * handle: VineAttack clears it, and Chompy stores CheckDead in it and waits until it is null
 * again. Chompy sets action when it starts and clears it when it finishes, unless no enemies
 * remain.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public partial class BattleControl : MonoBehaviour
{
	private static readonly int[] rankletter = new int[] { 4, 6, -1, 4 };

	/// <summary>
	/// Drops icecle from its current position toward ground level at x = startpos over 45
	/// frame-tied units. It then freezes every reachable enemy within radius 2 of the landing
	/// point, using the current player's attack.
	/// </summary>
	private IEnumerator IceRain(float startpos, Transform icecle)
	{
		float timer2 = 0f;
		float end2 = 45f;
		Vector3 tpos = new Vector3(startpos, 0f);
		Vector3 spos = icecle.transform.position;
		// Locks onto the first enemy, in index order, whose centre is within 1 unit of startpos on
		// x, and keeps that centre in epos. With no lock the icicle always falls the full
		// distance.
		int lockedat = -1;
		Vector3 epos = Vector3.zero;
		for (int k = 0; k < enemydata.Length; k++)
		{
			epos = CenterPos(enemydata[k], true);
			if (MainManager.GetDistance(epos.x, startpos) < 1f)
			{
				lockedat = k;
				break;
			}
		}
		// The extra 1 lets the final frames pass a lerp factor of at least 1, which Lerp clamps,
		// so the icicle settles exactly on tpos.
		while (timer2 < end2 + 1f)
		{
			float framestep = MainManager.TieFramerate(1f);
			icecle.transform.position = Vector3.Lerp(spos, tpos, timer2 / end2);
			icecle.transform.eulerAngles += new Vector3(0f, framestep * 20f);
			// A locked icicle stops once it drops below the enemy's centre height, and tpos
			// becomes that stop point. This centres both the burst and the damage radius on the
			// enemy instead of the ground.
			if (lockedat > -1 && icecle.transform.position.y < epos.y)
			{
				tpos = icecle.transform.position;
				break;
			}
			timer2 += framestep;
			yield return null;
		}
		MainManager.PlayParticle("mothicenormal", tpos + Vector3.up).transform.localScale = Vector3.one * 2f;
		for (int j = 0; j < enemydata.Length; j++)
		{
			if (enemydata[j].position != BattlePosition.OutOfReach && enemydata[j].position != BattlePosition.Underground && IsInRadius(tpos, enemydata[j], 2f))
			{
				DoDamage(MainManager.instance.playerdata[currentturn], ref enemydata[j], MainManager.instance.playerdata[currentturn].atk, AttackProperty.Freeze, false);
			}
		}
		// Moving the icicle far off makes it vanish at once, while the half-second wait still runs
		// before it is destroyed.
		icecle.transform.position = new Vector3(0f, -999f);
		yield return EventControl.halfsec;
		Object.Destroy(icecle.gameObject);
	}

	/// <summary>
	/// Raises roots one after another under the player target, each dealing Pierce damage halfway
	/// through its rise. Damage shrinks after each root, then all roots shrink away and are
	/// destroyed.
	/// </summary>
	private IEnumerator VineAttack(int damageamt, int callerid, bool gettarget)
	{
		EntityControl entity = enemydata[callerid].battleentity;
		bool hardmode = HardMode();
		// The big variant needs animid 91 and a grounded caller; it uses one fewer root, scales
		// each root by 1.65 and waits longer between roots.
		bool big = enemydata[callerid].animid == 91 && enemydata[callerid].position == BattlePosition.Ground;
		float timer = 0f;
		if (gettarget)
		{
			// Without gettarget, the playertargetentity and playertargetID already set are reused.
			GetSingleTarget();
		}
		MainManager.PlaySound("Rumble3");
		MainManager.ShakeScreen(new Vector3(0.1f, 0.05f, 0f), 0.75f, persist: true);
		MainManager.instance.camtarget = playertargetentity.transform;
		MainManager.instance.camoffset = new Vector3(0f, 2.5f, -5f);
		if (big)
		{
			MainManager.instance.camoffset += new Vector3(0f, 0.5f, -0.75f);
		}
		// Random.Range(1, 3) yields 1 or 2. Normal mode gives 2 roots, or 1 when big; hard mode
		// gives 2–3 roots, or 1–2 when big.
		int rootcount = ((!hardmode) ? 1 : Random.Range(1, 3)) + ((!big) ? 1 : 0);
		GameObject[] roots = new GameObject[rootcount];
		Vector3[] startdist = new Vector3[roots.Length];
		for (int j = 0; j < roots.Length; j++)
		{
			roots[j] = Object.Instantiate(Resources.Load("Prefabs/Objects/VenusRoot"), new Vector3(playertargetentity.transform.position.x + Random.Range(-2f, 2f), -5f, playertargetentity.transform.position.z), Quaternion.identity) as GameObject;
			roots[j].transform.LookAt(playertargetentity.transform.position);
			roots[j].transform.position += new Vector3(Random.Range(-1f, 1f), 0f, -0.15f);
			startdist[j] = MainManager.GetDirection(playertargetentity.transform.position, roots[j].transform.position).normalized;
		}
		yield return new WaitForSeconds(0.75f);
		for (int i = 0; i < roots.Length; i++)
		{
			timer = 0f;
			Vector3 spos = roots[i].transform.position;
			bool damaged = false;
			MainManager.PlaySound("Charge8");
			if (big)
			{
				roots[i].transform.localScale *= 1.65f;
				MainManager.ShakeScreen(0.2f, 0.65f, true);
			}
			while (timer < 10f)
			{
				roots[i].transform.position = Vector3.Lerp(spos, spos + startdist[i] * 5f, timer / 10f);
				// Damage lands once, at timer 5 of 10, and only if the target still has HP.
				if (!damaged && timer >= 5f && MainManager.instance.playerdata[playertargetID].hp > 0)
				{
					DoDamage(callerid, playertargetID, damageamt, AttackProperty.Pierce, commandsuccess);
					damaged = true;
				}
				timer += MainManager.TieFramerate(1f);
				yield return null;
			}
			yield return EventControl.halfsec;
			if (big)
			{
				yield return EventControl.halfsec;
			}
			if (i + 1 < roots.Length)
			{
				MainManager.PlaySound("Rumble3");
				MainManager.ShakeScreen(new Vector3(0.1f, 0.05f, 0f), 0.5f, persist: true);
				yield return EventControl.halfsec;
			}
			// damageamt / 2 is integer division, so CeilToInt changes nothing, and the clamp keeps
			// the result between 1 and 99. Example: 5 → 2 → 1 → 1.
			damageamt = Mathf.Clamp(Mathf.CeilToInt(damageamt / 2), 1, 99);
		}
		timer = 0f;
		while (timer < 60f)
		{
			// The scale is re-read from roots[0] every frame, so the shrink eases out instead of
			// running linearly.
			Vector3 scale = roots[0].transform.localScale;
			for (int k = 0; k < roots.Length; k++)
			{
				roots[k].transform.localScale = Vector3.Lerp(scale, Vector3.zero, timer / 60f);
			}
			timer += MainManager.TieFramerate(1f);
			yield return null;
		}
		yield return null;
		for (int l = 0; l < roots.Length; l++)
		{
			Object.Destroy(roots[l].gameObject);
		}
		checkingdead = null;
	}

	/// <summary>
	/// Returns the enemydata index whose battle entity owns this transform, or -1 when none
	/// matches.
	/// </summary>
	private int GetActionID(Transform entity)
	{
		for (int i = 0; i < enemydata.Length; i++)
		{
			if (enemydata[i].battleentity.transform == entity)
			{
				return i;
			}
		}
		return -1;
	}

	/// <summary>
	/// Picks one entry uniformly, so a repeated value gets proportionally more weight. The array
	/// must not be empty.
	/// </summary>
	public static int GetChance(int[] chances)
	{
		return chances[Random.Range(0, chances.Length)];
	}

	/// <summary>
	/// Allocates only when data is null or empty. Existing data is kept even if it is shorter than
	/// dataslots.
	/// </summary>
	private void SetData(int enemyid, int dataslots)
	{
		if (enemydata[enemyid].data == null || enemydata[enemyid].data.Length == 0)
		{
			enemydata[enemyid].data = new int[dataslots];
		}
	}

	/// <summary>
	/// Links eater and eaten both ways, hides the player's sprite and shadow, and sets Eaten for
	/// the given turns.
	/// </summary>
	private void Eat(int enemyid, int playerid, int turns)
	{
		MainManager.instance.playerdata[playerid].eatenby = enemydata[enemyid].battleentity;
		enemydata[enemyid].ate = MainManager.instance.playerdata[playerid].battleentity;
		MainManager.instance.playerdata[playerid].battleentity.sprite.gameObject.SetActive(value: false);
		MainManager.instance.playerdata[playerid].battleentity.shadow.gameObject.SetActive(value: false);
		MainManager.SetCondition(MainManager.BattleCondition.Eaten, MainManager.instance.playerdata[playerid], turns);
	}

	/// <summary>
	/// Acts only on targets weak to Flip that are not already Flipped. Condition entries are {id,
	/// turns} pairs.
	/// </summary>
	private void Flip(ref MainManager.BattleData data)
	{
		if (MainManager.HasWeakness(AttackProperty.Flip, data) && MainManager.HasCondition(MainManager.BattleCondition.Flipped, data) == -1)
		{
			// Targets weak to ToppleFirst need two calls: the first adds condition 8 and, on the
			// ground, sets basestate 21. The second finds Topple, swaps it for condition 9 and
			// removes Topple.
			if (!MainManager.HasWeakness(AttackProperty.ToppleFirst, data))
			{
				data.condition.Add(new int[2] { 9, 1 });
			}
			else if (MainManager.HasCondition(MainManager.BattleCondition.Topple, data) > -1)
			{
				data.condition.Add(new int[2] { 9, 1 });
				MainManager.RemoveCondition(MainManager.BattleCondition.Topple, data);
			}
			else
			{
				if (data.position == BattlePosition.Ground)
				{
					data.battleentity.basestate = 21;
				}
				data.condition.Add(new int[2] { 8, 1 });
			}
		}
	}

	private void TryCondition(ref MainManager.BattleData data, MainManager.BattleCondition condition, int turns)
	{
		// The 15 is subtracted from the resistance in the roll, so it raises the chance that the
		// condition lands.
		int resistbonus = ((data.battleentity.CompareTag("Player") && MainManager.BadgeIsEquipped(43, data.trueid)) ? 15 : 0);
		switch (condition)
		{
		case MainManager.BattleCondition.Freeze:
			// Random.Range(0, 100) gives 0–99, and success needs a roll above the resistance.
			// Example: freezeres 30 succeeds on 31–99, which is 69%. A resistance of 100 or more
			// blocks the condition outright.
			if (data.freezeres < 100 && Random.Range(0, 100) > data.freezeres - resistbonus)
			{
				MainManager.SetCondition(MainManager.BattleCondition.Freeze, data, turns);
				data.battleentity.Freeze();
				// Enemies with an ice animation, outside area 15 or inside GiantLairFridgeInside,
				// gain 70 freeze resistance, are marked as encased in ice, and have their
				// weaknesses replaced by HornExtraDamage alone.
				if (MainManager.endata[data.battleentity.originalid + 1].hasiceanim && (MainManager.instance.areaid != 15 || MainManager.map.mapid == MainManager.Maps.GiantLairFridgeInside))
				{
					data.freezeres += 70;
					data.battleentity.inice = true;
					data.weakness = new List<AttackProperty>(new AttackProperty[1] { AttackProperty.HornExtraDamage });
				}
				else
				{
					data.freezeres += (HardMode() ? 18 : 15);
				}
				UpdateAnim();
			}
			break;
		case MainManager.BattleCondition.Fire:
			// Fire has no resistance roll and no resistance growth; only CanBeOnFire decides.
			if (CanBeOnFire(data))
			{
				// A sound plays only if it is not already playing, so several targets hit at once
				// do not stack the same sound.
				if (MainManager.SoundIsPlaying("Flame") == -1)
				{
					MainManager.PlaySound("Flame");
				}
				MainManager.SetCondition(MainManager.BattleCondition.Fire, data, turns);
				UpdateAnim();
			}
			break;
		case MainManager.BattleCondition.Sleep:
			if (data.sleepres < 100 && Random.Range(0, 100) > data.sleepres - resistbonus)
			{
				if (MainManager.SoundIsPlaying("Sleep") == -1)
				{
					MainManager.PlaySound("Sleep");
				}
				MainManager.SetCondition(MainManager.BattleCondition.Sleep, data, turns);
				data.isasleep = true;
				data.sleepres += (HardMode() ? 10 : 8);
				UpdateAnim();
			}
			break;
		case MainManager.BattleCondition.Numb:
			if (data.numbres < 100 && Random.Range(0, 100) > data.numbres - resistbonus)
			{
				if (MainManager.SoundIsPlaying("Numb") == -1)
				{
					MainManager.PlaySound("Numb");
				}
				MainManager.SetCondition(MainManager.BattleCondition.Numb, data, turns);
				data.isnumb = true;
				data.cantmove = 1;
				data.numbres += (HardMode() ? 15 : 12);
				UpdateAnim();
			}
			break;
		case MainManager.BattleCondition.Poison:
			if (data.poisonres < 100 && Random.Range(0, 100) > data.poisonres - resistbonus)
			{
				if (MainManager.SoundIsPlaying("Poison") == -1)
				{
					MainManager.PlaySound("Poison");
				}
				MainManager.SetCondition(MainManager.BattleCondition.Poison, data, turns);
				data.poisonres += (HardMode() ? 8 : 5);
				UpdateAnim();
			}
			break;
		}
	}

	/// <summary>
	/// Refreshes the bubbles of every player, but only of enemies that have an entity and HP left.
	/// It does nothing while enemy is set.
	/// </summary>
	public void UpdateConditionIcons()
	{
		if (enemy)
		{
			return;
		}
		for (int i = 0; i < MainManager.instance.playerdata.Length; i++)
		{
			MainManager.instance.playerdata[i].battleentity.UpdateConditionBubbles(player: true, MainManager.instance.playerdata[i]);
		}
		for (int j = 0; j < enemydata.Length; j++)
		{
			if (enemydata[j].battleentity != null && enemydata[j].hp > 0)
			{
				enemydata[j].battleentity.UpdateConditionBubbles(player: false, enemydata[j]);
			}
		}
	}

	/// <summary>
	/// Shows a ring of vines to choose from, then runs the chosen bite on the next grounded enemy.
	/// It always sets chompyattacked at the end.
	/// </summary>
	private IEnumerator Chompy()
	{
		action = true;
		yield return null;
		Transform vineparent = new GameObject("ChompyVine").transform;
		Transform vine = new GameObject("Base").transform;
		// A third option appears only when flag 404 is set and flagvar 56 is not 94, 185 or 0.
		maxoptions = ((!MainManager.instance.flags[404] || MainManager.instance.flagvar[56] == 94 || MainManager.instance.flagvar[56] == 185 || MainManager.instance.flagvar[56] == 0) ? 2 : 3);
		AttackProperty? ap = null;
		// Opens on the option picked last time.
		option = chompyoption;
		vine.parent = vineparent;
		for (int j = 0; j < maxoptions; j++)
		{
			GameObject vineobj = Object.Instantiate(Resources.Load("Prefabs/Objects/Vine")) as GameObject;
			vineobj.transform.position = vineparent.transform.position + new Vector3(0f, 0f, -1f);
			vineobj.transform.eulerAngles = new Vector3(-180f, 275f);
			vineobj.transform.localScale = Vector3.one * 2.5f;
			vineobj.transform.parent = vine;
			SpriteRenderer vinesprite = vineobj.GetComponentInChildren<SpriteRenderer>();
			// 360 / maxoptions is integer division, giving 180 or 120 degrees between vines.
			vineparent.eulerAngles -= new Vector3(0f, 360 / maxoptions);
			if (j < 2)
			{
				vinesprite.sprite = MainManager.guisprites[147 + j];
			}
			else
			{
				// Only values 168, 169 and 170 give the third vine a sprite and an attack property
				// (Poison, Numb or Sleep). The vine is greyed out while TP is below 3.
				switch (MainManager.instance.flagvar[56])
				{
				case 168:
					vinesprite.sprite = MainManager.guisprites[158];
					ap = AttackProperty.Poison;
					break;
				case 169:
					vinesprite.sprite = MainManager.guisprites[159];
					ap = AttackProperty.Numb;
					break;
				case 170:
					vinesprite.sprite = MainManager.guisprites[160];
					ap = AttackProperty.Sleep;
					break;
				}
				if (MainManager.instance.tp < 3)
				{
					vinesprite.material = MainManager.grayscale;
				}
			}
			vinesprite.flipX = true;
		}
		vine.transform.localScale = new Vector3(1f, 0.75f, 1f);
		vineparent.parent = battlemap.transform;
		vineparent.transform.position = chompy.transform.position + new Vector3(0f, 10f);
		vine.transform.eulerAngles = new Vector3(0f, -40f);
		currentaction = Pick.Chompy;
		UpdateText();
		while (true)
		{
			if (MainManager.GetKey(4))
			{
				// Confirming the third option with under 3 TP only buzzes, and the menu stays
				// open.
				if (option == 2 && MainManager.instance.tp < 3)
				{
					MainManager.PlayBuzzer();
					yield return null;
					continue;
				}
				break;
			}
			if (MainManager.GetKey(3))
			{
				MainManager.PlaySound("Scroll", 10);
				option--;
				if (option < 0)
				{
					option = maxoptions - 1;
				}
				UpdateText();
			}
			else if (MainManager.GetKey(2))
			{
				MainManager.PlaySound("Scroll", 10);
				option++;
				if (option >= maxoptions)
				{
					option = 0;
				}
				UpdateText();
			}
			float speed = MainManager.TieFramerate(0.1f);
			// Each frame the ring eases toward -option × (360 / maxoptions) − 40 degrees, and its
			// y scale eases from 0.75 to 1.
			vine.eulerAngles = new Vector3(vine.eulerAngles.x, Mathf.LerpAngle(vine.eulerAngles.y, (float)(-option) * (360f / (float)maxoptions) - 40f, speed), vine.eulerAngles.z);
			vine.localScale = new Vector3(1f, Mathf.Lerp(vine.localScale.y, 1f, speed), 1f);
			yield return null;
		}
		chompyoption = option;
		currentaction = Pick.BaseAction;
		UpdateText();
		MainManager.PlaySound("Confirm");
		Object.Destroy(vineparent.gameObject);
		chompyattack = null;
		// Option 1 ends the action without attacking. Option 2 costs 3 TP and keeps its property,
		// while option 0 clears it.
		if (option == 0 || option == 2)
		{
			if (option == 2)
			{
				MainManager.instance.tp -= 3;
			}
			else
			{
				ap = null;
			}
			int target = GetNextGrounded(false, true);
			MainManager.SetCamera(null, enemydata[target].battleentity.transform.position, 0.03f, new Vector3(0f, 2.85f, -7.5f));
			Vector3 spos = new Vector3(chompy.transform.position.x, 0f, chompy.transform.position.z);
			chompy.overrideflip = true;
			chompy.MoveTowards(enemydata[target].battleentity.transform.position + new Vector3(0f - enemydata[target].size, 0f, -0.1f), 3f);
			while (chompy.forcemove)
			{
				yield return null;
			}
			chompy.animstate = 100;
			MainManager.PlaySound("Chew", -1, 1.5f, 1f);
			if (enemydata[target].position == BattlePosition.Ground)
			{
				// A grounded target requires a timed press command of 4–6 presses. Any other
				// position always fails the bite.
				StartCoroutine(DoCommand(60f, ActionCommands.PressKeyTimer, Random.Range(4, 7)));
				yield return null;
				while (doingaction)
				{
					yield return null;
				}
			}
			if (enemydata[target].position != BattlePosition.Ground || !commandsuccess)
			{
				yield return EventControl.tenthsec;
				MainManager.PlaySound("AtkFail");
				chompy.animstate = 103;
			}
			else
			{
				chompy.animstate = 102;
				MainManager.PlaySound("Bite", -1, 1.25f, 1f);
				// The bite deals 2 damage, or 3 when flag 404 is set and flagvar 56 is 94.
				DoDamage(null, ref enemydata[target], 2 + ((MainManager.instance.flags[404] && MainManager.instance.flagvar[56] == 94) ? 1 : 0), ap, false);
				// With flagvar 56 at 185, a bite that deals damage restores 1 TP, capped at maxtp.
				if (MainManager.instance.flagvar[56] == 185 && lastdamage > 0)
				{
					MainManager.instance.tp = Mathf.Clamp(MainManager.instance.tp + 1, 0, MainManager.instance.maxtp);
					MainManager.PlaySound("Heal2");
					ShowDamageCounter(2, 1, chompy.transform.position + new Vector3(-1f, 1f), Vector3.up);
				}
			}
			yield return new WaitForSeconds(0.4f);
			SetDefaultCamera();
			chompy.rigid.constraints = RigidbodyConstraints.FreezePositionY | RigidbodyConstraints.FreezeRotation;
			chompy.MoveTowards(spos, 2f);
			while (chompy.forcemove)
			{
				yield return null;
			}
			chompy.StopForceMove();
			chompy.rigid.useGravity = true;
			// After the walk back, the position is snapped to spos and gravity is turned back on.
			chompy.transform.position = spos;
			yield return null;
			chompy.flip = true;
			chompy.overrideflip = false;
			checkingdead = StartCoroutine(CheckDead());
			while (checkingdead != null)
			{
				yield return null;
			}
			// action is left true when every enemy is dead.
			if (AliveEnemies() > 0)
			{
				action = false;
			}
		}
		else
		{
			action = false;
		}
		chompyattacked = true;
	}
}
