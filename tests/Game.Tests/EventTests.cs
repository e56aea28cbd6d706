using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class EventTests
	{
		// Boots and starts a new game from the title, as a player does: the party stands on map 0.
		static void NewGame()
		{
			Harness.Boot();
			Harness.Frames(200);
			Harness.Press(4);
			Harness.Until(() => MainManager.map != null && MainManager.player != null && !Object.FindObjectOfType<StartMenu>().enabled, 1200);
			Harness.Frames(30);
		}

		// Steps the game until the running event ends, confirming every message it opens (and, with
		// fight, every battle prompt); counts the battles started on the way.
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
				if (MainManager.instance.message || (fight && inbattle))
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

		// The player walks again once the event gives control back.
		static void AssertFreeMovement()
		{
			Vector3 before = MainManager.player.transform.position;
			Harness.Hold(3, 30);
			Assert.True(MainManager.player.transform.position.x > before.x + 1f, "the player did not move");
		}

		[Fact]
		public void EventCommandRunsTheSceneAndGivesControlBack()
		{
			NewGame();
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
			NewGame();
			MainManager.instance.StartCoroutine(MainManager.TransferMap((int)MainManager.Maps.CaveOfTrials, Vector3.zero));
			Harness.Until(() => MainManager.map.mapid == MainManager.Maps.CaveOfTrials && MainManager.transition == null && !MainManager.instance.inevent, 600);
			Harness.Frames(60);
			// The trial master, as the cave's map holds it: an event NPC starting 156 on confirm.
			EntityControl master = EntityControl.CreateNewEntity("TrialMaster", 0, MainManager.player.transform.position + Vector3.right);
			master.transform.parent = MainManager.map.transform;
			NPCControl npc = master.gameObject.AddComponent<NPCControl>();
			npc.interacttype = NPCControl.Interaction.Event;
			npc.data = new int[] { 156 };
			MainManager.instance.flags[412] = true;
			MainManager.instance.items[0].Add(5);
			string bag = MainManager.GetItemString();
			Harness.Frames(5);
			Harness.Press(4);
			Harness.Until(() => MainManager.instance.inevent, 60);
			Assert.Equal(2, Drive(true));
			Assert.Equal(1, MainManager.instance.flagvar[43]);
			Assert.False(MainManager.instance.flags[162]);
			Assert.Equal(bag, MainManager.GetItemString());
		}

		[Fact]
		public void AnEventWithNoSceneEndsWhenTheOpenMessageCloses()
		{
			NewGame();
			MainManager.DialogueText(MainManager.map.dialogues[0]);
			Harness.Until(() => MainManager.instance.message, 60);
			MainManager.events.StartEvent(9999);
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
			// Data/RecipeData holds 3@5@40: the pair is found in either order.
			Assert.Equal(40, MainManager.MixIngredients(5, 3));
			Assert.Equal(40, MainManager.MixIngredients(3, 5));
			Assert.Equal(8, MainManager.MixIngredients(1, 2));
		}

		[Fact]
		public void ReloadSaveReturnsToTheSavedMap()
		{
			NewGame();
			Assert.True(MainManager.Save(new Vector3(2, 0, 3)));
			MainManager.instance.StartCoroutine(MainManager.TransferMap((int)MainManager.Maps.CaveOfTrials, Vector3.zero));
			Harness.Until(() => MainManager.map.mapid == MainManager.Maps.CaveOfTrials && MainManager.transition == null && !MainManager.instance.inevent, 600);
			Harness.Frames(60);
			MainManager.ReloadSave();
			Harness.Until(() => !MainManager.instance.inevent, 600);
			Assert.Equal(MainManager.Maps.Map0, MainManager.map.mapid);
			Assert.True((MainManager.player.transform.position - new Vector3(2, 0, 3)).magnitude < 0.05f);
			Harness.NoErrors();
		}
	}
}
