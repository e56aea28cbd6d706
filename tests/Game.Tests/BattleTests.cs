/*
 * Runs whole battles inside the booted game and checks their results. The tests set party, item
 * and enemy values directly, then steer the menus with simulated key presses, waiting on
 * BattleControl's private fields, which F reads by reflection. Fight starts a battle and returns
 * once the first party turn is up. PressUntil, StrikeFirstEnemy, ToEnemyTurn, ChooseFlee and
 * ChooseStrategy chain the menu steps into longer actions. Each test compares HP, TP, EXP, flags
 * or levels before and after, and ends with Harness.NoErrors.
 */
using System;
using System.Reflection;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// Battles started on the running game after a new game, driven through the choice vine and
	/// the lists with keys (4 confirm, 2 next vine option).
	/// </summary>
	public class BattleTests
	{
		/// <summary>
		/// Reads an instance field of the object's runtime type, public or not, by name, so tests
		/// can watch state such as option, currentaction or caninputcooldown. A misspelt name makes
		/// GetField return null, and GetValue then throws; a wrong T fails the cast.
		/// </summary>
		static T F<T>(object o, string name)
		{
			return (T)o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(o);
		}

		// A new game from the title, past the opening battle (flag 15).
		static void NewGame()
		{
			Harness.NewGame();
			// Set after Harness.NewGame so that Fight gets an ordinary battle;
			// TheFirstBattleDemonstratesBothAttacks clears it again to get the first battle.
			MainManager.instance.flags[15] = true;
		}

		static BattleControl Fight(int[] ids, bool canflee = true)
		{
			// Started as a coroutine on MainManager.instance, so the battle builds itself over
			// frames while Harness.Until waits for inbattle and the first party turn (currentturn
			// 0).
			MainManager.instance.StartCoroutine(BattleControl.StartBattle(ids, 0, -1, null, null, canflee));
			Harness.Until(() => MainManager.instance.inbattle && MainManager.battle.currentturn == 0, 900);
			return MainManager.battle;
		}

		static void PressUntil(int key, Func<bool> cond)
		{
			// The condition is checked before each press, so nothing is pressed if it already
			// holds, and at most 20 presses are sent. For example, moving the vine from option 0
			// to 1 with key 2 takes one press.
			for (int i = 0; i < 20 && !cond(); i++)
			{
				Harness.Press(key);
			}
			// A failure names the key, which tells which menu step stalled.
			Assert.True(cond(), "not reached with key " + key);
		}

		// Confirms the first enemy as target; with press, hits the action command in its window.
		static void StrikeFirstEnemy(BattleControl b, bool press)
		{
			// Confirms until an action starts; the cursor is expected to be on the first enemy
			// already.
			PressUntil(4, () => b.action);
			// The tests treat doingaction with a running input cooldown as the action command's
			// window; without a press in it the command counts as missed.
			Harness.Until(() => F<bool>(b, "doingaction") && F<float>(b, "caninputcooldown") > 0, 600);
			if (press)
			{
				Harness.Press(4);
			}
		}

		// Each member in turn strikes the first enemy (the vine turned back to the attack), until
		// the enemies' turn.
		static void ToEnemyTurn(BattleControl b)
		{
			// On each party turn with no action running, this presses 4 when the vine is on option
			// 0 or a list or target pick is open. Otherwise it presses 3, which turns the vine
			// back to the attack. The currentaction checks rely on the enum's name from ToString.
			Harness.Until(() => { if (b.currentturn >= 0 && b.currentturn < 3 && !b.action) Harness.Press(F<int>(b, "option") == 0 || F<object>(b, "currentaction").ToString() != "BaseAction" ? 4 : 3); return b.enemy; }, 900);
		}

		/// <summary>
		/// Sums every member's HP so damage can be checked without knowing which member was hit.
		/// </summary>
		static int PartyHP()
		{
			int hp = 0;
			foreach (MainManager.BattleData p in MainManager.instance.playerdata)
			{
				hp += p.hp;
			}
			return hp;
		}

		[Fact]
		public void BattleWithTwoEnemiesStarts()
		{
			NewGame();
			BattleControl b = Fight(new[] { 0, 1 });
			Assert.Equal(2, b.enemydata.Length);
			Assert.False(MainManager.map.gameObject.activeSelf);
			Assert.NotNull(GameObject.Find("Battle"));
			Harness.NoErrors();
		}

		[Fact]
		public void BasicAttackWithCommandHitsForAttack()
		{
			NewGame();
			MainManager.instance.playerdata[0].atk = 3;
			BattleControl b = Fight(new[] { 0, 1 });
			int hp = b.enemydata[0].hp;
			PressUntil(4, () => F<object>(b, "currentaction").ToString() == "SelectEnemy");
			StrikeFirstEnemy(b, true);
			Harness.Until(() => !b.action, 600);
			// attack 3, +1 for the front member's turn, defense 0
			Assert.Equal(hp - 4, b.enemydata[0].hp);
			Harness.NoErrors();
		}

		[Fact]
		public void SkillCostsTPAndAMissedCommandHitsForOne()
		{
			NewGame();
			MainManager.instance.playerdata[0].atk = 3;
			BattleControl b = Fight(new[] { 0, 1 });
			int tp = MainManager.instance.tp;
			PressUntil(2, () => F<int>(b, "option") == 1);
			// A non-null itemlist is the sign that the Skill list is open.
			PressUntil(4, () => MainManager.instance.itemlist != null);
			PressUntil(4, () => F<object>(b, "currentaction").ToString() == "SelectEnemy");
			int hp = b.enemydata[0].hp;
			// No press, so the command is missed and the lower damage below applies.
			StrikeFirstEnemy(b, false);
			Harness.Until(() => !b.action, 600);
			// The level-1 skill costs 1 TP from the shared pool.
			Assert.Equal(tp - 1, MainManager.instance.tp);
			// a missed command: attack 1, +1 for the front member
			Assert.Equal(hp - 2, b.enemydata[0].hp);
			Harness.NoErrors();
		}

		[Fact]
		public void ItemHealsTheChosenMember()
		{
			NewGame();
			MainManager.instance.items[0].Add((int)MainManager.Items.TangyBerry);
			MainManager.instance.playerdata[0].hp = 1;
			BattleControl b = Fight(new[] { 0, 1 });
			// Vine option 2 opens the items.
			PressUntil(2, () => F<int>(b, "option") == 2);
			PressUntil(4, () => MainManager.instance.itemlist != null);
			// Confirms the item, then the member to use it on, until the action runs.
			PressUntil(4, () => b.action);
			Harness.Until(() => !b.action, 600);
			// The heal is capped at max HP; with maxhp 4 the member would end at 4, not 6.
			Assert.Equal(Mathf.Min(1 + 5, MainManager.instance.playerdata[0].maxhp), MainManager.instance.playerdata[0].hp);
			// The berry is used up.
			Assert.DoesNotContain((int)MainManager.Items.TangyBerry, MainManager.instance.items[0]);
			Harness.NoErrors();
		}

		[Fact]
		public void EnemiesTakeTheirTurnsAndDamageTheParty()
		{
			NewGame();
			BattleControl b = Fight(new[] { 0, 1 });
			// Taken before any turn so the whole enemy phase is measured.
			int hp = PartyHP();
			// each member strikes the first enemy (5 hp) once: 2 + 1 + 1 leaves it standing
			ToEnemyTurn(b);
			Assert.Equal(1, b.enemydata[0].hp);
			// Waits until the enemies have acted and the turn is back at the first party slot.
			Harness.Until(() => !b.enemy && b.currentturn == 0, 1800);
			// The test expects the two foes to take 4 HP off the party in total.
			Assert.Equal(hp - 4, PartyHP());
			Harness.NoErrors();
		}

		// The Snail's beam waits until its shots are destroyed; the FireCape's pillar marks its data.
		[Fact]
		public void TheSnailsBeamAndTheFireCapesPillarEndAndTheNextTurnComes()
		{
			NewGame();
			BattleControl b = Fight(new[] { (int)MainManager.Enemies.Snail, (int)MainManager.Enemies.FireCape });
			// 99 HP keeps the Snail alive through the party's strikes, so its beam is actually
			// used.
			b.enemydata[0].hp = b.enemydata[0].maxhp = 99;
			ToEnemyTurn(b);
			// Measured after the party turns, so only enemy damage counts.
			int hp = PartyHP();
			Harness.Until(() => !b.enemy && b.currentturn >= 0, 1800);
			Assert.True(PartyHP() < hp);
			Harness.NoErrors();
		}

		[Fact]
		public void TheSecondMemberUsesItsSkill()
		{
			NewGame();
			BattleControl b = Fight(new[] { 0, 1 });
			int tp = MainManager.instance.tp;
			// 6 puts member 1 in front; the Skill list opens on its level-1 skill
			Harness.Press(6);
			// Waits for the switch to finish before choosing, since input during the action would
			// be lost or misread.
			Harness.Until(() => !b.action && b.currentturn == 1, 300);
			PressUntil(2, () => F<int>(b, "option") == 1);
			PressUntil(4, () => MainManager.instance.itemlist != null);
			PressUntil(4, () => F<object>(b, "currentaction").ToString() == "SelectEnemy");
			StrikeFirstEnemy(b, true);
			Harness.Until(() => !b.action, 600);
			Assert.Equal(tp - 1, MainManager.instance.tp);
			Harness.NoErrors();
		}

		// Opens the strategy list (vine option 3) and confirms Flee, its last row.
		static void ChooseFlee(BattleControl b)
		{
			PressUntil(3, () => F<int>(b, "option") == 3);
			PressUntil(4, () => MainManager.instance.itemlist != null);
			// Key 1 moves the list cursor; option 3 is the Flee row.
			PressUntil(1, () => MainManager.instance.option == 3);
			Harness.Press(4);
		}

		[Fact]
		public void FleeIsRefusedWhereNotAllowed()
		{
			NewGame();
			BattleControl b = Fight(new[] { 0, 1 }, false);
			ChooseFlee(b);
			// With canflee false, a message is shown and the battle goes on with no action
			// started.
			Assert.True(MainManager.instance.message);
			Assert.False(b.action);
			Assert.True(MainManager.instance.inbattle);
			Harness.NoErrors();
		}

		[Fact]
		public void FleeWorksWhereAllowed()
		{
			NewGame();
			BattleControl b = Fight(new[] { 0, 1 }, true);
			// The count of flights, read so the increment can be checked.
			int fled = MainManager.instance.flagvar[(int)MainManager.FlagVarIndex.Fled];
			ChooseFlee(b);
			// the escape command: the keys shown, in order
			Harness.Until(() => F<bool>(b, "doingaction"), 300);
			ButtonSprite[] keys = F<ButtonSprite[]>(b, "buttons");
			foreach (ButtonSprite k in keys)
			{
				Harness.Press(k.button);
			}
			// A null battle means it has ended and been torn down.
			Harness.Until(() => MainManager.battle == null, 1200);
			// battleresult false marks the battle as not won.
			Assert.False(MainManager.battleresult);
			Assert.Equal(fled + 1, MainManager.instance.flagvar[(int)MainManager.FlagVarIndex.Fled]);
			// The map is shown again after the flight.
			Assert.True(MainManager.map.gameObject.activeSelf);
			Harness.NoErrors();
		}

		[Fact]
		public void WinningGivesEXP()
		{
			NewGame();
			// An attack of 9 is enough to finish the lone foe with one strike.
			MainManager.instance.playerdata[0].atk = 9;
			BattleControl b = Fight(new[] { 0 });
			int exp = b.enemydata[0].exp;
			Assert.True(exp > 0);
			PressUntil(4, () => F<object>(b, "currentaction").ToString() == "SelectEnemy");
			StrikeFirstEnemy(b, true);
			Harness.Until(() => MainManager.battle == null, 1800);
			Assert.True(MainManager.battleresult);
			// Equal to the reward alone, since a new game starts at 0 EXP.
			Assert.Equal(exp, MainManager.instance.partyexp);
			Harness.NoErrors();
		}

		[Fact]
		public void WinningAtTheThresholdLevelsUpWithTheChosenStat()
		{
			NewGame();
			MainManager.instance.playerdata[0].atk = 9;
			int level = MainManager.instance.partylevel;
			// One short of the threshold, so any reward causes a level-up.
			MainManager.instance.partyexp = MainManager.instance.neededexp - 1;
			BattleControl b = Fight(new[] { 0 });
			PressUntil(4, () => F<object>(b, "currentaction").ToString() == "SelectEnemy");
			StrikeFirstEnemy(b, true);
			// The test takes the medalhud object as the sign that the level-up screen is up.
			Harness.Until(() => GameObject.Find("medalhud") != null, 1800);
			// Read now, so the gain from the chosen stat can be measured.
			int maxtp = MainManager.instance.maxtp;
			Harness.Frames(60);
			// past the level-up notice, then the second stat (max TP)
			Harness.Press(4);
			PressUntil(1, () => MainManager.instance.option == 1);
			// A few frames so the cursor move settles before the confirm.
			Harness.Frames(3);
			Harness.Press(4);
			// the level's news (a new skill) is read on by confirm
			Harness.Until(() => { if (MainManager.instance.message) Harness.Press(4); return MainManager.battle == null; }, 1800);
			Assert.Equal(level + 1, MainManager.instance.partylevel);
			// The second stat gives +3 max TP.
			Assert.Equal(maxtp + 3, MainManager.instance.maxtp);
			Harness.NoErrors();
		}

		[Fact]
		public void PoisonLastsItsTurnsAndWearsOff()
		{
			NewGame();
			// Only the dart remains, so the item list opens on it.
			MainManager.instance.items[0].Clear();
			MainManager.instance.items[0].Add((int)MainManager.Items.PoisonDart);
			BattleControl b = Fight(new[] { 0 });
			// a foe with 40 max HP loses 2 a turn to poison
			b.enemydata[0].hp = b.enemydata[0].maxhp = 40;
			PressUntil(2, () => F<int>(b, "option") == 2);
			PressUntil(4, () => MainManager.instance.itemlist != null);
			PressUntil(4, () => b.action);
			Harness.Until(() => !b.action, 600);
			// HasCondition returns the condition's index, or -1 when it is absent.
			Assert.True(MainManager.HasCondition(MainManager.BattleCondition.Poison, b.enemydata[0]) > -1);
			// Two enemy phases: each costs 2 HP to poison. After the first the foe is still
			// poisoned, and after the second the poison is gone.
			for (int turn = 0; turn < 2; turn++)
			{
				ToEnemyTurn(b);
				int hp = b.enemydata[0].hp;
				Harness.Until(() => !b.enemy && b.currentturn == 0, 1800);
				Assert.Equal(hp - 2, b.enemydata[0].hp);
				Assert.Equal(turn == 0, MainManager.HasCondition(MainManager.BattleCondition.Poison, b.enemydata[0]) > -1);
			}
			Harness.NoErrors();
		}

		[Fact]
		public void LosingReachesTheGameOverAndItsRetry()
		{
			NewGame();
			BattleControl b = Fight(new[] { 0, 1 }, false);
			int hp = PartyHP();
			// Every member at 1 HP so the foes' first hits end the party.
			for (int i = 0; i < MainManager.instance.playerdata.Length; i++)
			{
				MainManager.instance.playerdata[i].hp = 1;
			}
			// 99 HP keeps the party from winning before it is beaten.
			b.enemydata[0].hp = b.enemydata[0].maxhp = 99;
			// Keeps confirming on party turns until the gameover coroutine exists, then stops
			// pressing. It waits for the retry prompt to accept input.
			Harness.Until(() => { if (F<Coroutine>(b, "gameover") == null && b.currentturn >= 0 && b.currentturn < 3 && !b.action && !b.enemy) Harness.Press(4); return MainManager.instance.prompt && MainManager.instance.inputcooldown <= 0; }, 6000);
			Assert.NotNull(F<Coroutine>(b, "gameover"));
			// the first choice retries the battle from its start, with new foes
			Assert.Equal(0, MainManager.instance.option);
			// Kept so the wait below can tell when the foes have been built anew.
			EntityControl foe = b.enemydata[0].battleentity;
			Harness.Press(4);
			// A new entity, turn 0 and no action together show that the retry has rebuilt the
			// battle.
			Harness.Until(() => b.enemydata[0].battleentity != foe && b.currentturn == 0 && !b.action, 1800);
			// The retry reuses the same BattleControl.
			Assert.Same(b, MainManager.battle);
			// HP is back to its value from before it was set to 1.
			Assert.Equal(hp, PartyHP());
			Assert.Equal(2, b.enemydata.Length);
			// The rebuilt foe has its full 5 HP again.
			Assert.Equal(5, b.enemydata[0].hp);
			Harness.NoErrors();
		}

		[Fact]
		public void BlockInTimeTakesOneOffTheHit()
		{
			NewGame();
			BattleControl b = Fight(new[] { 0 });
			ToEnemyTurn(b);
			int hp = PartyHP();
			// guard once the foe has walked up to its target and winds up
			EntityControl foe = b.enemydata[0].battleentity;
			// forcemove becomes true as the foe walks up and false when it stops. The guard press
			// goes right after that.
			Harness.Until(() => foe.forcemove, 600);
			Harness.Until(() => !foe.forcemove, 600);
			Harness.Press(4);
			Harness.Until(() => !b.enemy && b.currentturn == 0, 1800);
			// With one foe, the blocked hit costs the party 1 HP in total.
			Assert.Equal(hp - 1, PartyHP());
			Harness.NoErrors();
		}

		[Fact]
		public void DamageWeighsDefensePierceAndWeakness()
		{
			NewGame();
			BattleControl b = Fight(new[] { 0, 1 });
			// The exact parameter list picks one overload: a nullable attacker, the target by ref,
			// the damage, a nullable property, an array of the private DamageOverride type, and a
			// flag. If the signature changes, GetMethod returns null and Invoke throws.
			MethodInfo dodamage = typeof(BattleControl).GetMethod("DoDamage", BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { typeof(MainManager.BattleData?), typeof(MainManager.BattleData).MakeByRefType(), typeof(int), typeof(BattleControl.AttackProperty?), typeof(BattleControl).GetNestedType("DamageOverride", BindingFlags.NonPublic).MakeArrayType(), typeof(bool) }, null);
			b.enemydata[0].hp = b.enemydata[0].maxhp = 99;
			b.enemydata[0].def = 2;
			// enemy 1 hits enemy 0 for 5, as enemy moves call it
			Func<BattleControl.AttackProperty?, int> hit = p =>
			{
				// BattleData is a struct, so the array holds a copy of the target and Invoke
				// writes the changed copy back into args[1].
				object[] args = { b.enemydata[1], b.enemydata[0], 5, p, null, false };
				int done = (int)dodamage.Invoke(b, args);
				// Without this copy-back, the HP change would be lost and the next hit would start
				// from stale data.
				b.enemydata[0] = (MainManager.BattleData)args[1];
				return done;
			};
			// 5 damage − 2 defense = 3, and HP goes from 99 to 96.
			Assert.Equal(3, hit(null));
			Assert.Equal(96, b.enemydata[0].hp);
			// Pierce ignores the defense, so the full 5 lands.
			Assert.Equal(5, hit(BattleControl.AttackProperty.Pierce));
			// Magic alone is reduced like a plain hit: 5 − 2 = 3.
			Assert.Equal(3, hit(BattleControl.AttackProperty.Magic));
			b.enemydata[0].weakness = new System.Collections.Generic.List<BattleControl.AttackProperty> { BattleControl.AttackProperty.Magic };
			// A weakness to Magic adds 1: 3 + 1 = 4.
			Assert.Equal(4, hit(BattleControl.AttackProperty.Magic));
			Harness.NoErrors();
		}

		[Fact]
		public void NoLevelBeyondTheCap()
		{
			NewGame();
			MainManager.instance.playerdata[0].atk = 9;
			// At the cap with EXP one short, a win would level up if it were allowed.
			MainManager.instance.partylevel = MainManager.levelcap;
			MainManager.instance.partyexp = MainManager.instance.neededexp - 1;
			MainManager.instance.playerdata[0].hp = 1;
			BattleControl b = Fight(new[] { 0 });
			// Foes give no EXP at the level cap.
			Assert.Equal(0, b.enemydata[0].exp);
			PressUntil(4, () => F<object>(b, "currentaction").ToString() == "SelectEnemy");
			StrikeFirstEnemy(b, true);
			Harness.Until(() => MainManager.battle == null, 1800);
			Assert.True(MainManager.battleresult);
			Assert.Equal(MainManager.levelcap, MainManager.instance.partylevel);
			// A win at the cap heals the party.
			Assert.Equal(MainManager.instance.playerdata[0].maxhp, MainManager.instance.playerdata[0].hp);
			Harness.NoErrors();
		}
		[Fact]
		public void SwitchPassAndTheEXPCounterOnTheVine()
		{
			NewGame();
			BattleControl b = Fight(new[] { 0, 1 });
			// Cloned because partypointer is reordered in place by the switch.
			int[] order = (int[])b.partypointer.Clone();
			Assert.Equal(order[0], b.currentturn);
			// 6 rotates the party order: the new front member takes the turn
			Harness.Press(6);
			Harness.Until(() => !b.action && b.currentturn >= 0, 300);
			Assert.Equal(order[1], b.partypointer[0]);
			Assert.Equal(order[1], b.currentturn);
			// 5 passes the turn to the next member in the new order
			Harness.Until(() => F<float>(b, "caninputcooldown") <= 0, 60);
			Harness.Press(5);
			Harness.Until(() => b.currentturn >= 0 && b.currentturn != order[1], 300);
			// The turn goes to the second slot of the new order.
			Assert.Equal(b.partypointer[1], b.currentturn);
			// 7 raises the EXP counter at once
			Transform counter = GameObject.Find("expcounter").transform;
			Harness.Press(7);
			Harness.Frames(40);
			// The counter is judged raised once its local y is above −5.
			Assert.True(counter.localPosition.y > -5f, counter.localPosition.ToString());
			Harness.NoErrors();
		}

		[Fact]
		public void RelayGivesTheTurnToAnother()
		{
			NewGame();
			MainManager.instance.flags[16] = true;
			MainManager.instance.flags[24] = true;
			BattleControl b = Fight(new[] { 0, 1 });
			int giver = b.currentturn;
			// vine option 4, then the other member
			PressUntil(3, () => F<int>(b, "option") == 4);
			Harness.Press(4);
			// Vine option 4 opens a pick of party members.
			Assert.Equal(BattleControl.Pick.SelectPlayer, F<BattleControl.Pick>(b, "currentaction"));
			// The member under the cursor, which becomes the receiver on confirm.
			int receiver = F<int>(b, "option");
			Assert.NotEqual(giver, receiver);
			Harness.Press(4);
			Harness.Until(() => !b.action && b.currentturn >= 0, 600);
			// The giver's turn counts as passed.
			Assert.True(MainManager.instance.playerdata[giver].haspassed);
			Assert.Equal(receiver, b.currentturn);
			// The receiver gets the turn and is not blocked from moving.
			Assert.Equal(-1, MainManager.instance.playerdata[receiver].cantmove);
			Harness.NoErrors();
		}

		// Opens the strategy list and confirms its row.
		static void ChooseStrategy(BattleControl b, MainManager.Strategies row)
		{
			PressUntil(3, () => F<int>(b, "option") == 3);
			PressUntil(4, () => MainManager.instance.itemlist != null);
			// The Strategies enum value doubles as the row index in the list.
			PressUntil(1, () => MainManager.instance.option == (int)row);
			Harness.Press(4);
		}

		[Fact]
		public void TattleAimedInTimeReadsTheFoeIntoTheBestiary()
		{
			NewGame();
			BattleControl b = Fight(new[] { 0, 1 });
			int member = b.currentturn;
			// The foe's animid is the column checked in the bestiary.
			int foe = b.enemydata[0].animid;
			ChooseStrategy(b, MainManager.Strategies.Tattle);
			PressUntil(4, () => F<bool>(b, "doingaction"));
			// three presses while the crosshair sits on the foe
			Harness.Until(() =>
			{
				SpriteRenderer[] cross = F<SpriteRenderer[]>(b, "commandsprites");
				// Presses only when input is open and the two command sprites (the crosshair and
				// its mark) are within 0.5 units of each other.
				if (F<float>(b, "caninputcooldown") <= 0 && Vector3.Distance(cross[0].transform.position, cross[1].transform.position) < 0.5f)
				{
					Harness.Press(4);
				}
				return !F<bool>(b, "doingaction");
			}, 900);
			Assert.True(F<bool>(b, "commandsuccess"));
			// Reads on any messages until the tattle action ends.
			Harness.Until(() => { if (MainManager.instance.message) Harness.Press(4); return !b.action; }, 1200);
			Assert.True(MainManager.instance.librarystuff[(int)MainManager.Library.Bestiary, foe]);
			Assert.NotEqual(member, b.currentturn);
			Harness.NoErrors();
		}

		[Fact]
		public void DoingNothingWithLonelyBadgesGivesTPAndHP()
		{
			NewGame();
			BattleControl b = Fight(new[] { 0, 1 });
			int member = b.currentturn;
			int trueid = MainManager.instance.playerdata[member].trueid;
			// Each badge entry is a pair of the badge id and the trueid of the member wearing it.
			MainManager.instance.badges.Add(new[] { (int)BadgeList.Badges.Lonely, trueid });
			MainManager.instance.badges.Add(new[] { (int)BadgeList.Badges.LonelyHP, trueid });
			// TP 0 and HP 1 make each badge's gain show on its own.
			MainManager.instance.tp = 0;
			MainManager.instance.playerdata[member].hp = 1;
			ChooseStrategy(b, MainManager.Strategies.DoNothing);
			Harness.Until(() => !b.action && b.currentturn != member, 300);
			// One TP from Lonely and two HP from LonelyHP.
			Assert.Equal(1, MainManager.instance.tp);
			Assert.Equal(3, MainManager.instance.playerdata[member].hp);
			Assert.True(MainManager.instance.playerdata[member].didnothing);
			Harness.NoErrors();
		}

		[Fact]
		public void TheFirstBattleDemonstratesBothAttacks()
		{
			NewGame();
			MainManager.instance.flags[15] = false;
			MainManager.instance.flagvar[11] = 0;
			// Started here rather than through Fight, because Fight waits for turn 0 and this
			// battle runs as an event first.
			MainManager.instance.StartCoroutine(BattleControl.StartBattle(new[] { 0 }, 0, -1, null, null, true));
			Harness.Until(() => MainManager.battle != null && MainManager.instance.inbattle, 900);
			BattleControl b = MainManager.battle;
			int hp = b.enemydata[0].hp;
			// Confirms through the messages until flagvar[11] reaches 1 and the event has ended.
			Harness.Until(() => { if (MainManager.instance.message) Harness.Press(4); return MainManager.instance.flagvar[11] == 1 && !F<bool>(b, "inevent"); }, 3000);
			Assert.True(b.enemydata[0].hp < hp);
			Harness.NoErrors();
		}

		[Fact]
		public void AllyHelpersTakeTheirTurnAfterTheParty()
		{
			NewGame();
			MainManager.instance.flags[594] = true;
			MainManager.instance.flags[402] = true;
			BattleControl b = Fight(new[] { 0, 1 });
			b.enemydata[0].hp = b.enemydata[0].maxhp = 40;
			// the party strikes, then the chomper's vine opens: its second option lets it rest
			Harness.Until(() => { if (b.currentturn >= 0 && b.currentturn < 3 && !b.action) Harness.Press(F<int>(b, "option") == 0 || F<object>(b, "currentaction").ToString() != "BaseAction" ? 4 : 3); return F<BattleControl.Pick>(b, "currentaction") == BattleControl.Pick.Chompy; }, 900);
			int hp = b.enemydata[0].hp;
			PressUntil(2, () => F<int>(b, "option") == 1);
			Harness.Press(4);
			// the helper stomps the front foe for 6 before the enemies' turn
			Harness.Until(() => b.enemy, 1800);
			Assert.True(F<bool>(b, "chompyattacked"));
			// The helper's stomp takes 6 HP off the foe.
			Assert.Equal(hp - 6, b.enemydata[0].hp);
			Harness.NoErrors();
		}
			[Fact]
		public void TheLastEXPCharmRaisesTheRewardByHalf()
		{
			NewGame();
			MainManager.instance.playerdata[0].atk = 9;
			MainManager.instance.flagvar[22] = 1;
			BattleControl b = Fight(new[] { 0 });
			int exp = b.enemydata[0].exp;
			// a generator state whose next roll of 100 is within the charm's 6 chances
			int seed = 0;
			do
			{
				UnityEngine.Random.InitState(++seed);
			}
			while (UnityEngine.Random.Range(0, 100) > 5);
			UnityEngine.Random.InitState(seed);
			// The state right after seeding, whose next roll is the lucky one.
			UnityEngine.Random.State lucky = UnityEngine.Random.state;
			PressUntil(4, () => F<object>(b, "currentaction").ToString() == "SelectEnemy");
			StrikeFirstEnemy(b, true);
			// the roll comes once the foe is down; the last charm's notice is read on
			Harness.Until(() =>
			{
				// Once the foe is down and the charm is still unused, each frame resets the
				// generator, so the reward roll gets the lucky value whatever was drawn before.
				if ((b.enemydata.Length == 0 || b.enemydata[0].hp <= 0) && MainManager.instance.flagvar[22] > 0) UnityEngine.Random.state = lucky;
				if (MainManager.instance.message) Harness.Press(4);
				return MainManager.battle == null;
			}, 2400);
			Assert.Equal(0, MainManager.instance.flagvar[22]);
			// The reward is floored: 5 EXP × 1.5 = 7.5 gives 7.
			Assert.Equal(Mathf.FloorToInt(exp * 1.5f), MainManager.instance.partyexp);
			Harness.NoErrors();
		}

		[Fact]
		public void AnEnemyRowRedirectTakesTheOtherRowsStats()
		{
			NewGame();
			// row 1 points at row 3 (column 25): stats and look from row 3, moves from its own row
			MainManager.enemydata[1, 25] = "3";
			MainManager.enemydata[3, 0] = "7";
			MainManager.enemydata[3, 1] = "17";
			MainManager.enemydata[1, 27] = "2";
			BattleControl b = Fight(new[] { 1 });
			// The enemy's animid follows the borrowed row, 3.
			Assert.Equal(3, b.enemydata[0].animid);
			// HP comes from row 3's column 1, which is 17.
			Assert.Equal(17, b.enemydata[0].hp);
			// The entity's animid comes from row 3's column 0, which is 7.
			Assert.Equal(7, b.enemydata[0].battleentity.animid);
			// moves comes from row 1's own column 27, which is 2.
			Assert.Equal(2, b.enemydata[0].moves);
			Harness.NoErrors();
		}
	}
}
