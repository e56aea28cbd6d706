using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class EventTests
	{
		// Steps the game until the running event ends, confirming every message it opens (and, with
		// fight, every battle prompt and card match); counts the battles started on the way.
		static int Drive(bool fight = false, int max = 4000)
		{
			int battles = 0;
			bool inbattle = false;
			for (int i = 0; i < max && MainManager.instance.inevent; i++)
			{
				if (MainManager.battle != null && !inbattle)
				{
					battles++;
				}
				inbattle = MainManager.battle != null;
				if (inbattle)
				{
					// Items spent in the battle: the trial gives them back afterwards.
					MainManager.instance.items[0].Clear();
				}
				if (MainManager.instance.message || (fight && (inbattle || MainManager.instance.cardgame != null)))
				{
					Harness.Press(4);
				}
				else
				{
					Harness.Frames(10);
				}
			}
			Harness.NoErrors();
			Assert.False(MainManager.instance.inevent, "the event did not end");
			return battles;
		}

		// Takes the party to a map, as a door would, and waits until it stands there.
		static void ToMap(MainManager.Maps map)
		{
			MainManager.instance.StartCoroutine(MainManager.TransferMap((int)map, Vector3.zero));
			Harness.Until(() => MainManager.map.mapid == map && MainManager.transition == null && !MainManager.instance.inevent, 600);
			Harness.Frames(60);
		}

		// Walks right up to the map's counter and confirms, which starts its event.
		static void TalkRight()
		{
			Harness.Until(() => { Harness.Hold(3, 5); return MainManager.player.npc.Count > 0; }, 100);
			Harness.Press(4);
			Harness.Until(() => MainManager.instance.inevent, 60);
		}

		// The player walks again once the event gives control back.
		static void AssertFreeMovement()
		{
			Vector3 before = MainManager.player.transform.position;
			Harness.Hold(3, 30);
			Assert.True(MainManager.player.transform.position.x > before.x + 1f, "the player did not move");
		}

		// A dialogue opened during an event, whose |event,false| hands control back before the
		// box closes: the player's rigidbody gets back the constraints it had, not a frozen position.
		[Fact]
		public void EventFalseInADialogueGivesControlBack()
		{
			Harness.NewGame();
			RigidbodyConstraints free = MainManager.player.entity.rigid.constraints;
			MainManager.instance.inevent = true;
			MainManager.DialogueText("Hi|event,false|");
			Harness.Until(() => MainManager.instance.waitinput && MainManager.instance.inputcooldown <= 0, 600);
			Harness.Press(4);
			Harness.Until(() => !MainManager.instance.message, 300);
			Assert.Equal(free, MainManager.player.entity.rigid.constraints);
			Harness.NoErrors();
		}

		[Fact]
		public void EventCommandRunsTheSceneAndGivesControlBack()
		{
			Harness.NewGame();
			// 213: fade, map reload, two lines and the party walk back; 157: the party walks to a
			// spot and talks; 185: the party is placed, talks and is walked back by PartyMover.
			MainManager.DialogueText("|event,213|");
			Harness.Until(() => MainManager.instance.inevent, 60);
			Drive();
			Assert.True(MainManager.instance.flags[645]);
			AssertFreeMovement();
			MainManager.DialogueText("|event,157|");
			Harness.Until(() => MainManager.instance.inevent, 60);
			Drive();
			Assert.True(MainManager.instance.flags[416]);
			MainManager.DialogueText("|event,185|");
			Harness.Until(() => MainManager.instance.inevent, 60);
			Drive();
			Assert.Null(EventControl.temproutine);
			AssertFreeMovement();
		}

		[Fact]
		public void TrialGauntletFightsEachLineOfTheTableAndGivesTheBagBack()
		{
			Harness.NewGame();
			MainManager.instance.StartCoroutine(MainManager.TransferMap((int)MainManager.Maps.CaveOfTrials, Vector3.zero));
			Harness.Until(() => MainManager.map.mapid == MainManager.Maps.CaveOfTrials && MainManager.transition == null && !MainManager.instance.inevent, 600);
			Harness.Frames(60);
			MainManager.instance.flags[412] = true;
			MainManager.instance.items[0].Add(5);
			string bag = MainManager.GetItemString();
			// The cave's trial master stands to the right: walk up to it and confirm.
			Harness.Until(() => { Harness.Hold(3, 5); return MainManager.player.npc.Count > 0; }, 100);
			Harness.Press(4);
			Harness.Until(() => MainManager.instance.inevent, 60);
			Assert.Equal(2, Drive(true));
			Assert.Equal(1, MainManager.instance.flagvar[43]);
			Assert.False(MainManager.instance.flags[162]);
			Assert.Equal(bag, MainManager.GetItemString());
		}

		// |event,204| with no NPC is the story's credits: key 8 skips the roll to its end (a full
		// roll lasts over 35000 frames), then the ending on map 9 talks through its save point.
		[Fact]
		public void CreditsRollAndKeyEightSkipsThem()
		{
			Harness.NewGame();
			MainManager.DialogueText("|event,204|");
			Harness.Until(() => GameObject.FindGameObjectWithTag("Tent") != null, 600);
			Harness.Frames(150);
			Harness.Press(8);
			Harness.Until(() => GameObject.FindGameObjectWithTag("Tent") == null, 1500);
			Drive();
			Assert.Equal(MainManager.Maps.Map9, MainManager.map.mapid);
			Assert.True(InputIOManager.InputIO.SaveExists(MainManager.saveslot));
			Assert.Contains(60, MainManager.instance.boardquests[1]);
			AssertFreeMovement();
		}

		// An event started while another runs takes the event state over: ReloadSave (a lost
		// battle's load) stops the running scene and starts 22, which goes back to the saved map
		// and spot; the state ends only when 22 ends, and the stopped scene never finishes.
		[Fact]
		public void AnEventStartedWhileAnotherRunsTakesOver()
		{
			Harness.NewGame();
			Assert.True(MainManager.Save(new Vector3(2, 0, 3)));
			ToMap(MainManager.Maps.CaveOfTrials);
			MainManager.DialogueText("|event,213|");
			Harness.Until(() => MainManager.instance.inevent, 60);
			Harness.Frames(30);
			MainManager.ReloadSave();
			Harness.Frames(30);
			Assert.True(MainManager.instance.inevent);
			Drive();
			Harness.Frames(300);
			Assert.Equal(MainManager.Maps.Map0, MainManager.map.mapid);
			Assert.True((MainManager.player.transform.position - new Vector3(2, 0, 3)).magnitude < 0.05f);
			AssertFreeMovement();
		}

		[Fact]
		public void AnEventWithNoSceneEndsWhenTheOpenMessageCloses()
		{
			Harness.NewGame();
			MainManager.DialogueText(MainManager.map.dialogues[0]);
			Harness.Until(() => MainManager.instance.message, 60);
			MainManager.events.StartEvent(168);
			Harness.Frames(30);
			Assert.True(MainManager.instance.inevent);
			Harness.Press(4);
			Harness.Until(() => !MainManager.instance.message, 120);
			Harness.Frames(2);
			Assert.False(MainManager.instance.inevent);
			AssertFreeMovement();
			Harness.NoErrors();
		}

		[Fact]
		public void CookingGivesTheRecipeResultOrTheFailureItem()
		{
			Harness.Boot();
			// Data/RecipeData holds 3@5@40 and 4@6@41: a pair is found in either order.
			Assert.Equal(40, MainManager.MixIngredients(5, 3));
			Assert.Equal(40, MainManager.MixIngredients(3, 5));
			Assert.Equal(41, MainManager.MixIngredients(4, 6));
			Assert.Equal(8, MainManager.MixIngredients(1, 2));
		}

		// Event163 on a rematch (flag 409): three staged fights in the arena (map 179), then
		// ColiseumEnd with the win takes the party back to the reception (map 178) and heals it.
		[Fact]
		public void ArenaRematchFightsThreeBattlesAndColiseumEndHealsAtTheReception()
		{
			Harness.NewGame();
			ToMap(MainManager.Maps.Map178);
			MainManager.instance.flags[409] = true;
			MainManager.instance.playerdata[0].hp = MainManager.instance.playerdata[0].maxhp - 1;
			MainManager.DialogueText("|event,163|");
			Harness.Until(() => MainManager.instance.inevent, 60);
			Assert.Equal(3, Drive(true, 8000));
			Assert.Equal(MainManager.Maps.Map178, MainManager.map.mapid);
			Assert.Equal(MainManager.instance.playerdata[0].maxhp, MainManager.instance.playerdata[0].hp);
			Assert.False(MainManager.battlelossevent);
			AssertFreeMovement();
		}

		// Event163 the first time: two fights, Mothiva's smoke, her fight, then back at the
		// reception with flag 409 set for the rematches.
		[Fact]
		public void TheFirstArenaFightsThreeBattlesAndEndsAtTheReception()
		{
			Harness.NewGame();
			ToMap(MainManager.Maps.Map178);
			MainManager.DialogueText("|event,163|");
			Harness.Until(() => MainManager.instance.inevent, 60);
			Assert.Equal(3, Drive(true, 8000));
			Assert.Equal(MainManager.Maps.Map178, MainManager.map.mapid);
			Assert.True(MainManager.instance.flags[409]);
		}

		// Event208: the paid rank-up takes 30 berries at level 1, and Data/LevelData's row for
		// level 2 (type 3, amount 5) widens the bag.
		[Fact]
		public void RankUpCounterRaisesTheLevelForMoneyAndGivesTheTableReward()
		{
			Harness.NewGame();
			ToMap(MainManager.Maps.Map100);
			MainManager.instance.flags[629] = true;
			MainManager.instance.money = 100;
			int bag = MainManager.instance.maxitems;
			TalkRight();
			Drive();
			Assert.Equal(2, MainManager.instance.partylevel);
			Assert.Equal(70, MainManager.instance.money);
			Assert.Equal(bag + 5, MainManager.instance.maxitems);
		}

		// Event210: three card matches on the bracket, each won with confirm; the champion gets the
		// prizes and the host's map is built again around the party.
		[Fact]
		public void CardTournamentWinsThreeRoundsAndGivesThePrizes()
		{
			Harness.NewGame();
			ToMap(MainManager.Maps.Map101);
			int money = MainManager.instance.money;
			TalkRight();
			Drive(true, 8000);
			Assert.True(MainManager.instance.flags[647]);
			Assert.False(MainManager.instance.flags[400]);
			Assert.Contains(184, MainManager.instance.items[1]);
			Assert.True(MainManager.instance.crystalbflags[11]);
			Assert.Equal(money + 150, MainManager.instance.money);
			Assert.Equal(MainManager.Maps.Map101, MainManager.map.mapid);
		}

		// Events 155 and 214: counters that sell one thing per talk; buying (option 0) takes the
		// price and gives the thing.
		[Fact]
		public void CounterShopsSellForMoney()
		{
			Harness.NewGame();
			ToMap(MainManager.Maps.Map102);
			MainManager.instance.flags[152] = true;
			MainManager.instance.money = 150;
			TalkRight();
			Drive();
			Assert.True(MainManager.instance.flags[153]);
			Assert.Contains(83, MainManager.instance.items[1]);
			Assert.Equal(50, MainManager.instance.money);
			ToMap(MainManager.Maps.Map103);
			TalkRight();
			Drive();
			Assert.Equal(1, MainManager.instance.flagvar[62]);
			Assert.Contains(88, MainManager.instance.items[0]);
			Assert.Equal(40, MainManager.instance.money);
		}
	}
}
