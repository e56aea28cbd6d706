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
		static T F<T>(object o, string name)
		{
			return (T)o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(o);
		}

		// A new game from the title, past the opening battle (flag 15).
		static void NewGame()
		{
			Harness.Boot();
			StartMenu menu = UnityEngine.Object.FindObjectOfType<StartMenu>();
			for (int i = 0; i < 40 && menu.enabled; i++)
			{
				Harness.Press(4);
				Harness.Frames(30);
			}
			MainManager.instance.flags[15] = true;
		}

		static BattleControl Fight(int[] ids, bool canflee = true)
		{
			MainManager.instance.StartCoroutine(BattleControl.StartBattle(ids, 0, -1, null, null, canflee));
			Harness.Until(() => MainManager.instance.inbattle && MainManager.battle.currentturn == 0, 900);
			return MainManager.battle;
		}

		static void PressUntil(int key, Func<bool> cond)
		{
			for (int i = 0; i < 20 && !cond(); i++)
			{
				Harness.Press(key);
			}
			Assert.True(cond(), "not reached with key " + key);
		}

		// Confirms the first enemy as target; with press, hits the action command in its window.
		static void StrikeFirstEnemy(BattleControl b, bool press)
		{
			PressUntil(4, () => b.action);
			Harness.Until(() => F<bool>(b, "doingaction") && F<float>(b, "caninputcooldown") > 0, 600);
			if (press)
			{
				Harness.Press(4);
			}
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
			PressUntil(4, () => MainManager.instance.itemlist != null);
			PressUntil(4, () => F<object>(b, "currentaction").ToString() == "SelectEnemy");
			int hp = b.enemydata[0].hp;
			StrikeFirstEnemy(b, false);
			Harness.Until(() => !b.action, 600);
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
			PressUntil(2, () => F<int>(b, "option") == 2);
			PressUntil(4, () => MainManager.instance.itemlist != null);
			PressUntil(4, () => b.action);
			Harness.Until(() => !b.action, 600);
			Assert.Equal(Mathf.Min(1 + 5, MainManager.instance.playerdata[0].maxhp), MainManager.instance.playerdata[0].hp);
			Assert.DoesNotContain((int)MainManager.Items.TangyBerry, MainManager.instance.items[0]);
			Harness.NoErrors();
		}

		[Fact]
		public void EnemiesTakeTheirTurnsAndDamageTheParty()
		{
			NewGame();
			BattleControl b = Fight(new[] { 0, 1 });
			int[] before = Array.ConvertAll(MainManager.instance.playerdata, p => p.hp);
			// each member strikes the first enemy (5 hp) once: 2 + 1 + 1 leaves it standing
			Harness.Until(() => { if (b.currentturn >= 0 && b.currentturn < 3 && !b.action) Harness.Press(4); return b.enemy; }, 900);
			Assert.Equal(1, b.enemydata[0].hp);
			Harness.Until(() => !b.enemy && b.currentturn == 0, 1800);
			int lost = 0;
			for (int i = 0; i < before.Length; i++)
			{
				lost += before[i] - MainManager.instance.playerdata[i].hp;
			}
			Assert.Equal(4, lost);
			Harness.NoErrors();
		}

		// Opens the strategy list (vine option 3) and confirms Flee, its last row.
		static void ChooseFlee(BattleControl b)
		{
			PressUntil(3, () => F<int>(b, "option") == 3);
			PressUntil(4, () => MainManager.instance.itemlist != null);
			PressUntil(1, () => MainManager.instance.option == 3);
			Harness.Press(4);
		}

		[Fact]
		public void FleeIsRefusedWhereNotAllowed()
		{
			NewGame();
			BattleControl b = Fight(new[] { 0, 1 }, false);
			ChooseFlee(b);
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
			int fled = MainManager.instance.flagvar[(int)MainManager.FlagVarIndex.Fled];
			ChooseFlee(b);
			// the escape command: the keys shown, in order
			Harness.Until(() => F<bool>(b, "doingaction"), 300);
			ButtonSprite[] keys = F<ButtonSprite[]>(b, "buttons");
			foreach (ButtonSprite k in keys)
			{
				Harness.Press(k.button);
			}
			Harness.Until(() => MainManager.battle == null, 1200);
			Assert.False(MainManager.battleresult);
			Assert.Equal(fled + 1, MainManager.instance.flagvar[(int)MainManager.FlagVarIndex.Fled]);
			Assert.True(MainManager.map.gameObject.activeSelf);
			Harness.NoErrors();
		}

		[Fact]
		public void WinningGivesEXP()
		{
			NewGame();
			MainManager.instance.playerdata[0].atk = 9;
			BattleControl b = Fight(new[] { 0 });
			int exp = b.enemydata[0].exp;
			Assert.True(exp > 0);
			PressUntil(4, () => F<object>(b, "currentaction").ToString() == "SelectEnemy");
			StrikeFirstEnemy(b, true);
			Harness.Until(() => MainManager.battle == null, 1800);
			Assert.True(MainManager.battleresult);
			Assert.Equal(exp, MainManager.instance.partyexp);
			Harness.NoErrors();
		}
	}
}
