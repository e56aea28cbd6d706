/*
 * Moves a battle from one round to the next as a coroutine. It first lands delayed projectiles
 * whose countdown hits zero and damages the party slot each one aims at. It then advances every
 * player and enemy, applies badge revives and the ally rally, and either hands control back for a
 * new round or ends the battle. Other coroutines are awaited by polling checkingdead until it is
 * cleared, which EndOfTurnMedals does when it finishes. mainturn is cleared at the end of the
 * round, or by DeadParty when the whole party is down.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public partial class BattleControl : MonoBehaviour
{
	private IEnumerator AdvanceMainTurn()
	{
		commandsuccess = false;
		chompyattacked = false;
		aiattacked = false;
		blockcooldown = 0f;
		action = true;
		if (delprojs != null && delprojs.Length > 0 && MainManager.GetAlivePlayerAmmount() > 0 && gameover == null)
		{
			bool any = false;
			nonphyscal = true;
			// Walks from the last entry down, so removing entry i later in the loop cannot disturb
			// entries that are still to be visited.
			for (int i = delprojs.Length - 1; i >= 0; i--)
			{
				// A projectile fires only on the round its countdown reaches exactly zero.
				delprojs[i].turns--;
				if (delprojs[i].turns == 0)
				{
					MainManager.instance.camtarget = null;
					MainManager.instance.camtargetpos = new Vector3(-4.25f, 0f, 0f);
					MainManager.instance.camoffset = new Vector3(0f, 4f, -8.5f);
					any = true;
					enemy = true;
					blockcooldown = 0f;
					commandsuccess = false;
					Vector3 tpo = delprojs[i].obj.transform.position;
					float dtime = 0f;
					if (delprojs[i].whilesound != null)
					{
						// A leading '@' is stripped and the sound is played with the shorter
						// PlaySound call; any other name passes the extra true flag.
						if (delprojs[i].whilesound[0] == '@')
						{
							MainManager.PlaySound(delprojs[i].whilesound.Replace("@", string.Empty), -1, 1f, 1f);
						}
						else
						{
							MainManager.PlaySound(delprojs[i].whilesound, -1, 1f, 1f, true);
						}
					}
					bool noshadow = false;
					Vector3 offset = Vector3.up;
					Vector3 partoffset = Vector3.zero;
					if (delprojs[i].args != null)
					{
						// Args are '@'-separated entries whose first comma field is a keyword,
						// e.g. "move,0,2,0@noshadow" sets offset to (0,2,0) and skips the shadow;
						// unknown keywords are ignored.
						string[] projargs = delprojs[i].args.Split('@');
						foreach (string projarg in projargs)
						{
							string[] parts = projarg.Split(',');
							switch (parts[0])
							{
							case "partoff":
								partoffset = MainManager.VectorFromString(new string[]
								{
									parts[1],
									parts[2],
									parts[3]
								});
								break;
							case "move":
								offset = MainManager.VectorFromString(new string[]
								{
									parts[1],
									parts[2],
									parts[3]
								});
								break;
							case "noshadow":
								noshadow = true;
								break;
							}
						}
					}
					if (!noshadow)
					{
						delprojs[i].obj.AddComponent<ShadowLite>();
					}
					do
					{
						// Lerps from the launch point to the target slot plus offset, e.g.
						// framestep 30 moves the fraction 0, 1/30, 2/30... until dtime reaches 30
						// in TieFramerate units.
						delprojs[i].obj.transform.position = Vector3.Lerp(tpo, partypos[delprojs[i].position] + offset, dtime / delprojs[i].framestep);
						dtime += MainManager.TieFramerate(1f);
						yield return null;
					}
					while (!(dtime >= delprojs[i].framestep));
					if (delprojs[i].whilesound != null)
					{
						MainManager.StopSound(delprojs[i].whilesound);
					}
					if (delprojs[i].deathsound != null)
					{
						MainManager.PlaySound(delprojs[i].deathsound);
					}
					if (delprojs[i].deathparticle != null)
					{
						MainManager.PlayParticle(delprojs[i].deathparticle, delprojs[i].obj.transform.position + partoffset);
					}
					Object.Destroy(delprojs[i].obj);
					// Damage is dealt only if the target is still alive and not eaten; whatever
					// commandsuccess holds after the flight is passed as the block result.
					if (MainManager.instance.playerdata[partypointer[delprojs[i].position]].hp > 0 && MainManager.instance.playerdata[partypointer[delprojs[i].position]].eatenby == null)
					{
						DoDamage(null, ref MainManager.instance.playerdata[partypointer[delprojs[i].position]], delprojs[i].damage, delprojs[i].property, commandsuccess);
					}
					RemoveDelayedProjectile(i);
					enemy = false;
					yield return new WaitForSeconds(0.6f);
				}
			}
			// After at least one landing, waits for CheckDead to clear checkingdead, then lifts
			// any cantmove below 1 up to 1 for everyone.
			if (any)
			{
				SetDefaultCamera();
				checkingdead = StartCoroutine(CheckDead());
				yield return null;
				while (checkingdead != null)
				{
					yield return null;
				}
				action = true;
				yield return null;
				for (int p = 0; p < MainManager.instance.playerdata.Length; p++)
				{
					if (MainManager.instance.playerdata[p].cantmove < 1)
					{
						MainManager.instance.playerdata[p].cantmove = Mathf.Clamp(MainManager.instance.playerdata[p].cantmove, 1, 99);
					}
				}
				for (int j = 0; j < enemydata.Length; j++)
				{
					if (enemydata[j].cantmove < 1)
					{
						enemydata[j].cantmove = Mathf.Clamp(enemydata[j].cantmove, 1, 99);
					}
				}
				currentturn = -1;
				yield return EventControl.halfsec;
			}
		}
		nonphyscal = false;
		for (int k = 0; k < MainManager.instance.playerdata.Length; k++)
		{
			bool hasdelay = false;
			receivedrelay[k] = false;
			AdvanceTurnEntity(ref MainManager.instance.playerdata[k], ref hasdelay);
			if (hasdelay)
			{
				yield return new WaitForSeconds(0.75f);
			}
			MainManager.instance.playerdata[k].battleentity.shakeice = false;
			// Badge 68 revives a fallen wearer once turnssincedeath reaches Clamp(2 - (copies -
			// 1), 1, 3): one copy needs 2 turns, two or more need 1; skipped on a first strike.
			if (!firststrike && MainManager.BadgeIsEquipped(68, MainManager.instance.playerdata[k].trueid) && MainManager.instance.playerdata[k].turnssincedeath >= Mathf.Clamp(2 - (MainManager.BadgeHowManyEquipped(68, MainManager.instance.playerdata[k].trueid) - 1), 1, 3))
			{
				MainManager.instance.playerdata[k].turnssincedeath = 0;
				RevivePlayer(k, 2, true);
				yield return EventControl.halfsec;
				MainManager.instance.playerdata[k].cantmove = 0;
			}
		}
		yield return null;
		avaliableplayers = MainManager.GetFreePlayerAmmount(true);
		if (avaliableplayers == 0)
		{
			StartCoroutine(DeadParty());
			yield break;
		}
		if (enemydata.Length > 0)
		{
			// When an ally was attacked, every other living, uneaten player shows emoticon 2 and
			// the loop waits on the last one found; if none qualify, waitfor stays 0 and player
			// 0's cooldown is awaited.
			if (attackedally > -1 && MainManager.GetAlivePlayerAmmount() > 1)
			{
				int waitfor = 0;
				bool foundone = false;
				for (int l = 0; l < MainManager.instance.playerdata.Length; l++)
				{
					if (MainManager.instance.playerdata[l].trueid != attackedally && MainManager.instance.playerdata[l].hp > 0 && MainManager.HasCondition(MainManager.BattleCondition.Eaten, MainManager.instance.playerdata[l]) <= 0)
					{
						MainManager.instance.playerdata[l].battleentity.emoticoncooldown = 40f;
						MainManager.instance.playerdata[l].didnothing = false;
						MainManager.instance.playerdata[l].battleentity.emoticonid = 2;
						waitfor = l;
						foundone = true;
					}
				}
				if (foundone)
				{
					MainManager.PlaySound("Wam");
				}
				while (MainManager.instance.playerdata[waitfor].battleentity.emoticoncooldown > 0f)
				{
					yield return null;
				}
				foundone = false;
				for (int m = 0; m < MainManager.instance.playerdata.Length; m++)
				{
					// Each other living player below 3 charge gains one, so charge never rises
					// past 3 here.
					if (MainManager.instance.playerdata[m].trueid != attackedally && MainManager.instance.playerdata[m].hp > 0 && MainManager.instance.playerdata[m].charge < 3)
					{
						StartCoroutine(StatEffect(MainManager.instance.playerdata[m].battleentity, 4));
						MainManager.instance.playerdata[m].charge++;
						foundone = true;
					}
				}
				if (foundone)
				{
					MainManager.PlaySound("StatUp", -1, 1.25f, 1f);
				}
				yield return EventControl.halfsec;
				attackedally = -1;
			}
			for (int n = 0; n < enemydata.Length; n++)
			{
				bool hasdelay2 = false;
				AdvanceTurnEntity(ref enemydata[n], ref hasdelay2);
				if (hasdelay2)
				{
					yield return new WaitForSeconds(0.75f);
				}
				enemydata[n].battleentity.shakeice = false;
				// An enemy left at cantmove 0 is set to 1 - moves, e.g. moves 2 gives -1.
				if (enemydata[n].cantmove == 0)
				{
					enemydata[n].cantmove = -enemydata[n].moves + 1;
				}
				enemydata[n].battleentity.spin = Vector3.zero;
			}
			SetLastTurns();
			yield return null;
			// turns rises before EndOfTurnMedals runs, so its even-turn checks see the new count.
			turns++;
			checkingdead = StartCoroutine(EndOfTurnMedals());
			while (checkingdead != null)
			{
				yield return null;
			}
			option = 0;
			currentturn = -1;
			currentaction = BattleControl.Pick.BaseAction;
			enemy = false;
			UpdateConditionIcons();
			action = false;
			UpdateText();
		}
		else
		{
			// With no enemies left the battle is won, unless the party is also down.
			cancelupdate = true;
			yield return EventControl.sec;
			if (avaliableplayers == 0)
			{
				if (gameover != null)
				{
					checkingdead = null;
					yield break;
				}
				StartCoroutine(DeadParty());
				yield break;
			}
			StartCoroutine(AddExperience());
		}
		if (!actedthisturn)
		{
			noaction++;
		}
		// noaction counts rounds in which nothing acted; at exactly 5 it resets and players who
		// are stopped get their status cleared and can move.
		if (gameover == null && noaction == 5)
		{
			noaction = 0;
			bool wait = false;
			for (int s = 0; s < MainManager.instance.playerdata.Length; s++)
			{
				if (IsStopped(MainManager.instance.playerdata[s]))
				{
					MainManager.PlayParticle("MagicUp", MainManager.instance.playerdata[s].battleentity.transform.position);
					ClearStatus(ref MainManager.instance.playerdata[s]);
					wait = true;
					MainManager.instance.playerdata[s].cantmove = 0;
				}
			}
			UpdateAnim();
			if (wait)
			{
				MainManager.PlaySound("Heal3");
				yield return EventControl.halfsec;
			}
		}
		actedthisturn = false;
		forceattack = -1;
		playertargetID = -1;
		// flagvar[41] keeps the highest damage dealt in any single round.
		if (damagethisturn > MainManager.instance.flagvar[41])
		{
			MainManager.instance.flagvar[41] = damagethisturn;
		}
		damagethisturn = 0;
		RefreshAllData();
		UpdateEntities();
		UpdateAnim();
		option = lastaction;
		if (enemydata.Length > 0)
		{
			// Refreshes animations again after 0.75 s, once the round's effects have settled.
			Invoke("UpdateAnim", 0.75f);
		}
		if (charmcooldown > 0)
		{
			charmcooldown--;
		}
		mainturn = null;
	}

	/// <summary>
	/// On even turns, badge 64 heals each living wearer 2 HP per copy and badge 65 restores 2 TP
	/// per copy; clearing checkingdead at the end lets AdvanceMainTurn continue.
	/// </summary>
	private IEnumerator EndOfTurnMedals()
	{
		for (int i = 0; i < MainManager.instance.playerdata.Length; i++)
		{
			if (turns % 2 == 0 && MainManager.BadgeIsEquipped(64, MainManager.instance.playerdata[i].trueid) && MainManager.instance.playerdata[i].hp > 0)
			{
				Heal(ref MainManager.instance.playerdata[i], 2 * MainManager.BadgeHowManyEquipped(64, MainManager.instance.playerdata[i].trueid));
				yield return EventControl.halfsec;
			}
		}
		if (turns % 2 == 0 && MainManager.BadgeIsEquipped(65))
		{
			HealTP(2 * MainManager.BadgeHowManyEquipped(65));
			yield return EventControl.halfsec;
		}
		checkingdead = null;
	}

	private void HealTP(int ammount)
	{
		MainManager.PlaySound("Heal2");
		// TP is clamped to [0, maxtp], but the counter shows the requested amount, e.g. tp 9 of 10
		// plus 4 shows 4 even though only 1 is gained.
		MainManager.instance.tp = Mathf.Clamp(MainManager.instance.tp + ammount, 0, MainManager.instance.maxtp);
		ShowDamageCounter(2, ammount, MainManager.instance.playerdata[GetRandomAvaliablePlayer()].battleentity.transform.position + Vector3.up * 2f, Vector3.up * 5f);
	}

	private IEnumerator DeadParty()
	{
		cancelupdate = true;
		currentturn = partypointer[0];
		yield return EventControl.sec;
		// With battlelossevent set, the battle returns to the overworld with a false result
		// instead of a game over; GameOver is started only if none is already running.
		if (!MainManager.battlelossevent)
		{
			if (gameover == null)
			{
				gameover = StartCoroutine(GameOver(false));
			}
		}
		else
		{
			MainManager.battleresult = false;
			StartCoroutine(ReturnToOverworld(false));
		}
		forceattack = -1;
		mainturn = null;
	}

	/// <summary>
	/// Polls every frame until key 4 is pressed, sets skiptext, then ends.
	/// </summary>
	private IEnumerator GetSkip()
	{
		while (true)
		{
			if (MainManager.GetKey(4))
			{
				MainManager.instance.skiptext = true;
				break;
			}
			yield return null;
		}
	}

	private void Leveled()
	{
		// Only the first call spins the level icon and plays the sound; later calls just keep
		// leveled true.
		if (!leveled)
		{
			lvicon.gameObject.AddComponent<SpinAround>().itself = new Vector3(0f, 20f, 0f);
			MainManager.PlaySound("Lazer", -1, 1.2f, 1f);
		}
		leveled = true;
	}
}
