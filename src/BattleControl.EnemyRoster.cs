/*
 * Keeps the battle's enemy list, delayed projectiles, recent-turn history and exp orb display for
 * this battle controller. Enemies live in the enemydata array, which is rebuilt as a new array
 * whenever enemies are added, revived or reorganized. After each rebuild, SetBEntityIDs makes each
 * entity's battleid equal its index. Adding is capped at four enemies, and an animated spawn runs
 * as a coroutine held in checkingdead until it ends.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public partial class BattleControl : MonoBehaviour
{
	/// <summary>
	/// Returns the index of the leftmost Ground enemy, or of the leftmost Ground or Flying enemy
	/// when getflying is set. For example, with a Flying enemy at x -1 and a Ground one at x 2, it
	/// returns 1, or 0 with getflying. With no match it returns 0 if canzero, else -1.
	/// </summary>
	private int GetNextGrounded(bool getflying, bool canzero)
	{
		// Side effect: this drops enemies that are not alive and re-sorts by x, so indices held
		// before the call may no longer match.
		this.ReorganizeEnemies(true);
		for (int i = 0; i < this.enemydata.Length; i++)
		{
			if (this.enemydata[i].position == BattleControl.BattlePosition.Ground || (getflying && this.enemydata[i].position == BattleControl.BattlePosition.Flying))
			{
				return i;
			}
		}
		if (canzero)
		{
			return 0;
		}
		return -1;
	}

	public static int GetCurrentPlayerID()
	{
		// Needs currentturn to be a valid party index; EndPlayerTurn sets it to -1.
		return MainManager.battle.partyentities[MainManager.battle.currentturn].animid;
	}

	private void AddAI(int id, int basestate)
	{
		// The new entity is flipped and parented to the battle map at a fixed spot.
		this.aiparty = EntityControl.CreateNewEntity("ai party", id, new Vector3(-3f, 0f, 2f));
		this.aiparty.animstate = basestate;
		this.aiparty.flip = true;
		this.aiparty.transform.parent = this.battlemap.transform;
		this.aiparty.battle = true;
	}

	/// <summary>
	/// Copies the current projectiles into a list, appends the new one and replaces the array. The
	/// stored turns is one more than turnstohit, so 2 is stored as 3.
	/// </summary>
	private void AddDelayedProjectile(GameObject obj, int targetpos, int damage, int turnstohit, int areadamage, BattleControl.AttackProperty? property, float framespeed, MainManager.BattleData summonedby, string hitsound, string hitparticle, string whilesound)
	{
		List<BattleControl.DelayedProjectileData> list = new List<BattleControl.DelayedProjectileData>();
		if (this.delprojs != null && this.delprojs.Length != 0)
		{
			for (int i = 0; i < this.delprojs.Length; i++)
			{
				list.Add(this.delprojs[i]);
			}
		}
		BattleControl.DelayedProjectileData item = new BattleControl.DelayedProjectileData
		{
			obj = obj,
			calledby = summonedby,
			damage = damage,
			turns = turnstohit + 1,
			framestep = framespeed,
			position = targetpos,
			deathparticle = hitparticle,
			deathsound = hitsound,
			whilesound = whilesound,
			areadamage = areadamage,
			property = property
		};
		item.obj.transform.parent = this.battlemap.transform;
		list.Add(item);
		this.delprojs = list.ToArray();
	}

	/// <summary>
	/// Rebuilds the array without the entry at arraypos, so later projectiles move down one index.
	/// An index out of range leaves every entry in place.
	/// </summary>
	private void RemoveDelayedProjectile(int arraypos)
	{
		List<BattleControl.DelayedProjectileData> list = new List<BattleControl.DelayedProjectileData>();
		for (int i = 0; i < this.delprojs.Length; i++)
		{
			if (i != arraypos)
			{
				list.Add(this.delprojs[i]);
			}
		}
		this.delprojs = list.ToArray();
	}

	private void EndPlayerTurn()
	{
		// This must run before currentturn is cleared below, since it uses it to find the player.
		MainManager.instance.playerdata[this.currentturn].cantmove++;
		this.currentturn = -1;
		this.UpdateConditionIcons();
		this.currentaction = BattleControl.Pick.BaseAction;
		this.RefreshAllData();
		for (int i = 0; i < this.enemydata.Length; i++)
		{
			// Frozen or sleeping enemies that are not actimmobile are marked unable to move for
			// their next turn.
			if ((MainManager.HasCondition(MainManager.BattleCondition.Freeze, this.enemydata[i]) > 0 || this.enemydata[i].isasleep) && !this.enemydata[i].actimmobile)
			{
				this.enemydata[i].cantmove = 1;
			}
		}
		// Resets the recent-turn history for the next round.
		this.SetLastTurns();
	}

	/// <summary>
	/// Counts enemies that still have hp and whose cantmove is zero or less.
	/// </summary>
	private int GetFreeEnemies()
	{
		int count = 0;
		for (int i = 0; i < this.enemydata.Length; i++)
		{
			if (this.enemydata[i].cantmove <= 0 && this.enemydata[i].hp > 0)
			{
				count++;
			}
		}
		return count;
	}

	public void SetLastTurns()
	{
		// With 3 free players the history gets 2 slots, each set to -1. If the count is zero or
		// less, the old array stays as it was.
		int count = MainManager.GetFreePlayerAmmount() - 1;
		if (count > 0)
		{
			this.lastturns = new int[count];
			for (int i = 0; i < this.lastturns.Length; i++)
			{
				this.lastturns[i] = -1;
			}
		}
	}

	/// <summary>
	/// Fills the first empty (-1) slot. When none is left, it shifts entries left, dropping the
	/// oldest, and puts turn last: [0,1] plus 2 gives [1,2]. An empty array stays empty. The return
	/// value is always 0.
	/// </summary>
	private int AddLastTurn(int turn)
	{
		for (int i = 0; i < this.lastturns.Length; i++)
		{
			if (this.lastturns[i] == -1)
			{
				this.lastturns[i] = turn;
				return 0;
			}
		}
		if (this.lastturns.Length != 0)
		{
			for (int j = 0; j < this.lastturns.Length - 1; j++)
			{
				this.lastturns[j] = this.lastturns[j + 1];
			}
			this.lastturns[this.lastturns.Length - 1] = turn;
		}
		return 0;
	}

	/// <summary>
	/// True only when current is not in the recent-turn history.
	/// </summary>
	private bool CheckLastTurns(int current)
	{
		for (int i = 0; i < this.lastturns.Length; i++)
		{
			if (this.lastturns[i] == current)
			{
				return false;
			}
		}
		return true;
	}

	private bool CheckFreePlayers(int freeplayers, int id)
	{
		// A lone free player may always act. With more than one, the id must not be in the
		// history, and with none the result is false.
		return (freeplayers > 1 && this.CheckLastTurns(id)) || freeplayers == 1;
	}

	private void ReorganizeEnemies()
	{
		// -1 matches no index, so only the hp and fled checks remove entries.
		this.ReorganizeEnemies(-1);
	}

	private bool EnemyAlive(int id)
	{
		// The length check comes first so the other checks never index past the end.
		return id < this.enemydata.Length && !(this.enemydata[id].battleentity == null) && this.enemydata[id].hp > 0 && this.enemydata[id].battleentity.deathcoroutine == null && !this.enemydata[id].battleentity.dead && !this.enemydata[id].battleentity.iskill;
	}

	/// <summary>
	/// When swap is true, drops enemies that are not alive and sorts the rest left to right by
	/// world x. When swap is false, it keeps array order and only drops enemies with no hp and
	/// enemies that fled.
	/// </summary>
	private void ReorganizeEnemies(bool swap)
	{
		if (swap)
		{
			List<MainManager.BattleData> list = new List<MainManager.BattleData>();
			for (int i = 0; i < this.enemydata.Length; i++)
			{
				if (this.EnemyAlive(i))
				{
					list.Add(this.enemydata[i]);
				}
			}
			// OrderBy is stable, so enemies with the same x keep their earlier order.
			this.enemydata = (from point in list
			orderby point.battleentity.transform.position.x
			select point).ToList<MainManager.BattleData>().ToArray();
		}
		else
		{
			// This path keeps array order and runs SetBEntityIDs itself before the one below.
			this.ReorganizeEnemies();
		}
		this.SetBEntityIDs();
	}

	private void ReorganizeEnemies(int skip)
	{
		List<MainManager.BattleData> list = new List<MainManager.BattleData>();
		for (int i = 0; i < this.enemydata.Length; i++)
		{
			if (this.enemydata[i].hp > 0 && i != skip && !this.enemydata[i].fled)
			{
				list.Add(this.enemydata[i]);
				// This index is the old position. SetBEntityIDs below replaces it with the new
				// one.
				this.enemydata[i].battleentity.battleid = i;
			}
		}
		this.enemydata = list.ToArray();
		this.SetBEntityIDs();
	}

	/// <summary>
	/// Every entry must have a battleentity here, or the loop throws.
	/// </summary>
	private void SetBEntityIDs()
	{
		for (int i = 0; i < this.enemydata.Length; i++)
		{
			this.enemydata[i].battleentity.battleid = i;
		}
	}

	private void RefreshEXP()
	{
		// The holder is created once under the GUI camera, and both orb rows are parented to it.
		if (this.expholder == null)
		{
			this.expholder = new GameObject("expholder").transform;
			this.expholder.transform.parent = MainManager.GUICamera.transform;
			this.expholder.transform.localPosition = Vector3.zero;
			this.expholder.transform.localEulerAngles = Vector3.zero;
		}
		float xpos = 8.5f;
		// Integer division: an expreward of 37 gives 3 big orbs and 7 small ones.
		int bigorbs = Mathf.FloorToInt((float)(this.expreward / 10));
		int smallorbs = this.expreward - bigorbs * 10;
		// Orbs from the previous call are destroyed before the arrays are replaced.
		if (this.bigexporbs != null && this.bigexporbs.Length != 0)
		{
			for (int i = 0; i < this.bigexporbs.Length; i++)
			{
				if (this.bigexporbs[i] != null)
				{
					UnityEngine.Object.Destroy(this.bigexporbs[i].gameObject);
				}
			}
		}
		if (this.smallexporbs != null && this.smallexporbs.Length != 0)
		{
			for (int j = 0; j < this.smallexporbs.Length; j++)
			{
				if (this.smallexporbs[j] != null)
				{
					UnityEngine.Object.Destroy(this.smallexporbs[j].gameObject);
				}
			}
		}
		this.bigexporbs = new Transform[bigorbs];
		this.smallexporbs = new Transform[smallorbs];
		// Big orbs go right to left from x 8.5 in steps of 0.65. Small orbs below start again at
		// 8.5 and use steps of 0.5.
		for (int k = 0; k < bigorbs; k++)
		{
			GameObject orb = UnityEngine.Object.Instantiate(Resources.Load("Prefabs/Objects/ExpOrbGUI")) as GameObject;
			orb.transform.parent = this.expholder;
			orb.transform.localScale = Vector3.one * 0.35f;
			orb.transform.localPosition = new Vector3(xpos, -4.26f, 10f);
			this.bigexporbs[k] = orb.transform;
			xpos -= 0.65f;
		}
		xpos = 8.5f;
		for (int l = 0; l < smallorbs; l++)
		{
			GameObject smallorb = UnityEngine.Object.Instantiate(Resources.Load("Prefabs/Objects/ExpOrbGUI")) as GameObject;
			smallorb.transform.parent = this.expholder;
			smallorb.transform.localScale = Vector3.one * 0.25f;
			smallorb.transform.localPosition = new Vector3(xpos, -4.9f, 10f);
			this.smallexporbs[l] = smallorb.transform;
			xpos -= 0.5f;
		}
		// Records the reward value the orbs now show.
		this.oldexp = this.expreward;
	}

	private void UpdateSwitchIcon()
	{
		if (this.switchicon != null)
		{
			// Shown only during the base action menu of a player turn with more than one available
			// player, no running action, event or message.
			this.switchicon.gameObject.SetActive(!this.action && this.avaliableplayers > 1 && !this.enemy && !this.inevent && !MainManager.instance.message && this.currentaction == BattleControl.Pick.BaseAction);
			if (this.switchicon.gameObject.activeInHierarchy)
			{
				// x is -7 plus 3.325 per party member, plus 0.3 with longcancel: 3 members give
				// 2.975, or 3.275.
				this.switchicon.localPosition = new Vector3(-7f + 3.325f * (float)MainManager.instance.playerdata.Length + (this.longcancel ? 0.3f : 0f), 4.25f, 5f);
				return;
			}
			// A hidden icon is also moved far off screen.
			this.switchicon.localPosition = new Vector3(0f, 99f);
		}
	}

	/// <summary>
	/// Moves a reserve entry to the end of enemydata, then resets it as a fresh enemy.
	/// </summary>
	private void ReviveEnemy(int reserveid, float hppercent, bool canmove)
	{
		List<MainManager.BattleData> list = new List<MainManager.BattleData>(this.enemydata);
		list.Add(this.reservedata.ToArray()[reserveid]);
		this.reservedata.RemoveAt(reserveid);
		this.enemydata = list.ToArray();
		// From here reserveid holds the revived enemy's index in enemydata.
		reserveid = this.enemydata.Length - 1;
		// Rounds up: maxhp 15 at 0.5 gives 8. A result of 0 hp fails EnemyAlive, so the reorganize
		// below drops the enemy again.
		this.enemydata[reserveid].hp = Mathf.CeilToInt((float)this.enemydata[reserveid].maxhp * hppercent);
		// Exp and money are zeroed for the revived enemy.
		this.enemydata[reserveid].exp = 0;
		this.enemydata[reserveid].money = 0;
		this.enemydata[reserveid].cantmove = (canmove ? 0 : 1);
		this.enemydata[reserveid].turnssincedeath = 0;
		this.enemydata[reserveid].turnsalive = 0;
		this.enemydata[reserveid].hitaction = false;
		this.ClearStatus(ref this.enemydata[reserveid]);
		if (this.enemydata[reserveid].battleentity != null)
		{
			this.enemydata[reserveid].battleentity.Revive();
		}
		this.enemydata[reserveid].alreadycounted = true;
		// Sorting by x means the revived enemy may not stay last.
		this.ReorganizeEnemies(true);
	}

	private Transform AddNewEnemy(int id, Vector3 position, BattleControl.SpawnAnim animation)
	{
		// The animated path returns null at once. The enemy appears later through the coroutine,
		// and checkingdead is set until it ends.
		if (animation != BattleControl.SpawnAnim.None)
		{
			this.checkingdead = base.StartCoroutine(this.NewEnemy(id, position, animation));
			return null;
		}
		return this.AddNewEnemy(id, position);
	}

	/// <summary>
	/// Wraps an existing entity instead of spawning one, then appends it if fewer than four enemies
	/// are present. Otherwise it returns null.
	/// </summary>
	private Transform AddNewEnemy(int id, EntityControl entity)
	{
		if (this.enemydata.Length < 4)
		{
			List<MainManager.BattleData> list = new List<MainManager.BattleData>();
			for (int i = 0; i < this.enemydata.Length; i++)
			{
				list.Add(this.enemydata[i]);
			}
			MainManager.BattleData enemyData = MainManager.GetEnemyData(id, false);
			enemyData.battleentity = entity;
			enemyData.battleentity.transform.position = entity.transform.position;
			enemyData.battleentity.battleid = this.enemydata.Length;
			enemyData.battleentity.transform.parent = this.battlemap.transform;
			enemyData.battleentity.hologram = MainManager.instance.flags[162];
			// In the Cave of Trials, an enemy never encountered before is shown in its unknown
			// form.
			if (MainManager.map.mapid == MainManager.Maps.CaveOfTrials && MainManager.instance.enemyencounter[enemyData.animid, 0] == 0)
			{
				enemyData.battleentity.cotunknown = true;
				enemyData.battleentity.ForceCOT();
				enemyData.battleentity.Invoke("RefreshCOT", 0.1f);
			}
			list.Add(enemyData);
			this.enemydata = list.ToArray();
			// The encounter count goes up only for an animid inside the table and an enemy not
			// marked unknown. So a first Cave of Trials meeting is not counted.
			if (enemyData.animid < MainManager.instance.enemyencounter.GetLength(0) && !enemyData.battleentity.cotunknown)
			{
				MainManager.instance.enemyencounter[enemyData.animid, 0]++;
			}
			// The match is found by transform, and since the entry was just appended it is the
			// last index.
			for (int j = 0; j < this.enemydata.Length; j++)
			{
				if (this.enemydata[j].battleentity.transform == enemyData.battleentity.transform)
				{
					this.lastaddedid = j;
					break;
				}
			}
			return enemyData.battleentity.transform;
		}
		return null;
	}

	/// <summary>
	/// Same as the entity overload, but the entity comes from GetEnemyData and is placed at
	/// position.
	/// </summary>
	private Transform AddNewEnemy(int id, Vector3 position)
	{
		if (this.enemydata.Length < 4)
		{
			List<MainManager.BattleData> list = new List<MainManager.BattleData>();
			for (int i = 0; i < this.enemydata.Length; i++)
			{
				list.Add(this.enemydata[i]);
			}
			MainManager.BattleData enemyData = MainManager.GetEnemyData(id, true);
			enemyData.battleentity.transform.position = position;
			enemyData.battleentity.battleid = this.enemydata.Length;
			enemyData.battleentity.transform.parent = this.battlemap.transform;
			enemyData.battleentity.hologram = MainManager.instance.flags[162];
			list.Add(enemyData);
			if (MainManager.map.mapid == MainManager.Maps.CaveOfTrials && MainManager.instance.enemyencounter[enemyData.animid, 0] == 0)
			{
				enemyData.battleentity.cotunknown = true;
				enemyData.battleentity.ForceCOT();
				enemyData.battleentity.Invoke("RefreshCOT", 0.1f);
			}
			this.enemydata = list.ToArray();
			if (enemyData.animid < MainManager.instance.enemyencounter.GetLength(0) && !enemyData.battleentity.cotunknown)
			{
				MainManager.instance.enemyencounter[enemyData.animid, 0]++;
			}
			for (int j = 0; j < this.enemydata.Length; j++)
			{
				if (this.enemydata[j].battleentity.transform == enemyData.battleentity.transform)
				{
					this.lastaddedid = j;
					break;
				}
			}
			return enemyData.battleentity.transform;
		}
		return null;
	}

	private IEnumerator NewEnemy(int id, Vector3 pos, BattleControl.SpawnAnim animation)
	{
		// AddNewEnemy returns null when the field is full, so nothing is spawned in that case.
		Transform added = this.AddNewEnemy(id, pos);
		if (added == null)
		{
			// Waits one frame before clearing checkingdead.
			yield return null;
			this.checkingdead = null;
			yield break;
		}
		EntityControl nenemy = added.GetComponent<EntityControl>();
		if (animation == BattleControl.SpawnAnim.Seed || animation == BattleControl.SpawnAnim.SeedMini)
		{
			float size = (animation == BattleControl.SpawnAnim.SeedMini) ? 0.75f : 1f;
			MainManager.PlaySound("Charge");
			if (nenemy.cotunknown)
			{
				nenemy.ForceCOT();
				nenemy.spritebasecolor = new Color(0f, 0f, 0f, 0.5f);
			}
			nenemy.transform.localScale = Vector3.zero;
			nenemy.spin = new Vector3(0f, 25f);
			yield return null;
			float frame = 0f;
			do
			{
				nenemy.animstate = 11;
				// Grows from zero to the target size over 60 frames, paced by TieFramerate so the
				// length is tied to framerate.
				nenemy.transform.localScale = Vector3.Lerp(Vector3.zero, Vector3.one * size, frame / 60f);
				frame += MainManager.TieFramerate(1f);
				yield return null;
			}
			while (frame < 60f);
			// After growing, the root scale returns to one and only the sprite keeps the smaller
			// size.
			nenemy.startscale = Vector3.one;
			nenemy.sprite.transform.localScale = Vector3.one * size;
			nenemy.spin = Vector3.zero;
			nenemy.animstate = 0;
			if (size < 1f)
			{
				// A mini seed (0.75) enlarges the hp bar by 0.25 on each axis.
				nenemy.hpbar.localScale += Vector3.one * (1f - size);
			}
			// Takes the last entry of enemydata, where AddNewEnemy appended the new enemy.
			this.tempslot = this.enemydata[this.enemydata.Length - 1];
		}
		// Clearing this marks the spawn as finished.
		this.checkingdead = null;
		yield break;
	}
}
