/*
 * Checks how text commands, events and menus change progress, money, items and tokens. Each test
 * starts a game (or a map with music), sets MainManager state directly, then starts a dialogue or
 * coroutine. It then steps frames and presses keys through Harness until a condition holds.
 * ReadUntil confirms any message that waits for input, so a test can run a whole dialogue without
 * counting its pages. The shop and prize tests put the static line arrays in place of the map's
 * dialogues, so the line pointers inside those strings index into these arrays.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// Progress and economy as the game drives them: the chapter card, an event's moving props,
	/// the level's rewards, a shop's buying and selling, and the arcade's prize counter.
	/// </summary>
	public class ProgressTests
	{
		/// <summary>
		/// An expression-bodied property, so every use reads the instance the current boot made.
		/// </summary>
		static MainManager M => MainManager.instance;

		static string Shown(Transform t)
		{
			// The true argument takes inactive TextMeshes too, so a whole textbox reads as one
			// string; a null transform gives an empty one.
			return t == null ? string.Empty : string.Concat(t.GetComponentsInChildren<TextMesh>(true).Select(l => l.text));
		}

		// The letters on screen of the text whose source holds part.
		static string Letters(string part)
		{
			// Only active meshes whose parent's name contains part count, joined in the order
			// FindObjectsOfType returns them.
			return string.Concat(Object.FindObjectsOfType<TextMesh>().Where(t => t.gameObject.activeInHierarchy && t.transform.parent != null && t.transform.parent.name.Contains(part)).Select(t => t.text));
		}

		// Reads on every message with confirm until the condition holds.
		static void ReadUntil(System.Func<bool> done, int max = 3000)
		{
			Harness.Until(() =>
			{
				if (done())
				{
					return true;
				}
				// Confirm (key 4) is pressed only once a message waits for input and the cooldown
				// is over, so no press is lost while the text is still typing.
				if (M.message && M.waitinput && M.inputcooldown <= 0)
				{
					Harness.Press(4);
				}
				return false;
			}, max);
		}

		[Fact]
		public void ChapterIntroShowsTheCardThenTheTextGoesOn()
		{
			MinigameTests.OnAMapWithMusic();
			// Taken before the intro so the test can check that the music dips and later comes
			// back to this level.
			float volume = MainManager.music[0].volume;
			MainManager.DialogueText("|chapterintro,0|after");
			Harness.Until(() => MainManager.chaptername != null, 60);
			Harness.Until(() => M.waitinput, 600);
			Assert.Contains(Object.FindObjectsOfType<AudioSource>(), a => a.clip != null && a.clip.name == "ch2" && a.isPlaying);
			// The music is turned down while the card is up.
			Assert.True(MainManager.music[0].volume < volume);
			Assert.StartsWith("Chapter2", Letters("Chapter 2"));
			// A jingle outlasts the music's fade down; the placeholder clip lasts one second.
			Harness.Frames(60);
			// Confirm dismisses the card, which clears chaptername before the rest of the line
			// shows.
			Harness.Press(4);
			Harness.Until(() => MainManager.chaptername == null, 1200);
			Harness.Until(() => M.waitinput, 300);
			Assert.Equal("after", Letters("after"));
			Harness.Press(4);
			Harness.Until(() => !M.message, 300);
			Harness.Frames(60);
			// Two decimal places: the music is back at its starting volume once the message has
			// closed.
			Assert.Equal(volume, MainManager.music[0].volume, 2);
			Harness.NoErrors();
		}

		[Fact]
		public void ABookShakenLooseFallsToItsSpot()
		{
			Harness.NewGame();
			// The map's art: the book is the first child of the map's first child, with its dust.
			Transform book = new GameObject("book").transform;
			book.parent = MainManager.map.transform.GetChild(0);
			book.localPosition = new Vector3(-8, 4, 9);
			// The dust is a child ParticleSystem of the book.
			new GameObject("dust").AddComponent<ParticleSystem>().transform.parent = book;
			MainManager.DialogueText("|event,158|");
			Harness.Until(() => M.inevent, 60);
			Harness.Frames(40);
			// After 40 frames the book has already left its start, so it moves while the event
			// runs.
			Assert.NotEqual(new Vector3(-8, 4, 9), book.localPosition);
			ReadUntil(() => !M.inevent, 1200);
			Assert.True(M.flags[417]);
			// The book ends within 0.01 of its spot; the message prints where it did end up.
			Assert.True(Vector3.Distance(new Vector3(-9.4f, 1.8f, 9.5f), book.localPosition) < 0.01f, book.localPosition.ToString());
			Harness.NoErrors();
		}

		[Fact]
		public void AStatRowRaisesOnlyItsMemberAndATPRowRaisesTPOnce()
		{
			Harness.NewGame();
			// Data/LevelData: 3,1,0,0,2 (member 0 attack +2) and 3,2,0,3 (TP +3).
			int[] atk = M.playerdata.Select(p => p.atk).ToArray();
			int maxtp = M.maxtp;
			// Level 3 selects the level-3 rows; flagvar[2] is cleared so the wait below can only
			// end once the level-up sets it to 1.
			M.partylevel = 3;
			M.flagvar[2] = 0;
			M.StartCoroutine(MainManager.LevelUpMessage());
			Harness.Until(() => M.message && M.waitinput, 300);
			// Spaces are stripped from both sides of the comparison, so only the letters have to
			// match.
			Assert.Equal(MainManager.menutext[46] + "got2" + MainManager.menutext[16] + "!", Shown(MainManager.maintextbox.transform).Replace(" ", ""));
			ReadUntil(() => M.flagvar[2] == 1, 600);
			for (int i = 0; i < atk.Length; i++)
			{
				// Only the member whose trueid is 0 gains 2 attack; every other member keeps its
				// old value.
				Assert.Equal(atk[i] + (M.playerdata[i].trueid == 0 ? 2 : 0), M.playerdata[i].atk);
			}
			Assert.Equal(maxtp + 3, M.maxtp);
			// TP is refilled to the raised maximum.
			Assert.Equal(M.maxtp, M.tp);
			Harness.NoErrors();
		}

		// Map lines of a shop: buying item 5 at its price, selling from the item list.
		static readonly string[] shop = new string[]
		{
			"|itemvalue,5||checkmoney,var,0,2||money,var,-,0||additem,0,5|Thanks!",
			"Sell?|pickitem,0,1,true,true,3,-1|",
			"Not enough money.",
			"|money,var,10||removeitem,0,var,1|Sold!"
		};

		/// <summary>
		/// The stand has the Shop interaction and points at the keeper, whose first dialogue
		/// vector's x selects the map line. The stand sits half a unit from the player so that
		/// confirm reaches it.
		/// </summary>
		static NPCControl ShopNear(int line)
		{
			NPCControl keeper = new GameObject("keeper").AddComponent<NPCControl>();
			keeper.dialogues = new Vector3[] { new Vector3(line, 0, 0), Vector3.zero };
			NPCControl stand = new GameObject("stand").AddComponent<NPCControl>();
			stand.interacttype = NPCControl.Interaction.Shop;
			stand.shopkeeper = keeper;
			keeper.transform.position = MainManager.player.transform.position + new Vector3(3, 0, 2);
			stand.transform.position = MainManager.player.transform.position + new Vector3(0.5f, 0, 0);
			return stand;
		}

		[Fact]
		public void AShopSellsToThePlayerAndBuysFromTheItemList()
		{
			Harness.NewGame();
			MainManager.map.dialogues = shop;
			M.money = 25;
			M.items[0].Clear();
			M.items[0].Add(3);
			ShopNear(0);
			Harness.Frames(2);
			Harness.Press(4);
			Harness.Until(() => M.message, 60);
			// The money display is shown while the shop talks.
			Assert.True(M.showmoney > 0);
			ReadUntil(() => !M.message, 600);
			// Item 5 costs 10, so 25 − 10 = 15, and the item is added after the 3 already held.
			Assert.Equal(15, M.money);
			Assert.Equal(new[] { 3, 5 }, M.items[0]);

			MainManager.DialogueText(shop[1]);
			Harness.Until(() => M.itemlist != null && M.inputcooldown <= 0, 300);
			// Down moves to the second entry, item 5.
			Harness.Press(1);
			Harness.Until(() => M.inputcooldown <= 0, 60);
			Harness.Press(4);
			ReadUntil(() => !M.message, 600);
			// The sell list writes the picked item's id to flagvar[1].
			Assert.Equal(5, M.flagvar[1]);
			// Selling item 5 adds 5: 15 becomes 20, and only item 3 is left.
			Assert.Equal(15 + 5, M.money);
			Assert.Equal(new[] { 3 }, M.items[0]);
			Harness.NoErrors();
		}

		// Map lines of the arcade's prize counter: the prize list (Data/TermacadePrize: item 0 for
		// 10 tokens), then the pick's price is checked against the tokens (flagvar[27]).
		static readonly string[] prizes = new string[]
		{
			"|showtokens|Which prize?|pickitem,26,2,true,false,1,-1|",
			"|checkvar,2,0,2|",
			"|checkvar,atleast,27,10,3||setvar,sub,27,10||additem,0,0|Enjoy!",
			"Not enough tokens."
		};

		[Fact]
		public void APrizeIsBoughtWithTokens()
		{
			Harness.NewGame();
			MainManager.map.dialogues = prizes;
			M.flagvar[27] = 12;
			// −1 clears flagvar[2] so an old value can't pass for a pick.
			M.flagvar[2] = -1;
			M.items[0].Clear();
			MainManager.DialogueText(prizes[0]);
			Harness.Until(() => M.itemlist != null && M.inputcooldown <= 0, 300);
			Assert.Equal(26, MainManager.listtype);
			Assert.Contains("10", Shown(M.itemlist));
			Harness.Press(4);
			ReadUntil(() => !M.message, 600);
			// 12 tokens minus the 10-token price leaves 2.
			Assert.Equal(2, M.flagvar[27]);
			Assert.Equal(new[] { 0 }, M.items[0]);
			Harness.NoErrors();
		}
	
		[Fact]
		public void TooLittleMoneyOrTooFewTokensBuyNothing()
		{
			Harness.NewGame();
			MainManager.map.dialogues = shop;
			// 9 is below the price of 10, so the money check jumps to the "Not enough money."
			// line.
			M.money = 9;
			M.items[0].Clear();
			ShopNear(0);
			Harness.Frames(2);
			Harness.Press(4);
			Harness.Until(() => M.message && M.waitinput, 300);
			Assert.Equal("Notenoughmoney.", Shown(MainManager.maintextbox.transform).Replace(" ", ""));
			ReadUntil(() => !M.message, 600);
			Assert.Equal(9, M.money);
			Assert.Empty(M.items[0]);

			MainManager.map.dialogues = prizes;
			// 9 tokens fail the at-least-10 check, so the flow goes to the "Not enough tokens."
			// line.
			M.flagvar[27] = 9;
			M.flagvar[2] = -1;
			MainManager.DialogueText(prizes[0]);
			Harness.Until(() => M.itemlist != null && M.inputcooldown <= 0, 300);
			Harness.Press(4);
			Harness.Until(() => M.message && M.waitinput, 300);
			Assert.Equal("Notenoughtokens.", Shown(MainManager.maintextbox.transform).Replace(" ", ""));
			ReadUntil(() => !M.message, 600);
			// The failed purchase takes no tokens and gives no item.
			Assert.Equal(9, M.flagvar[27]);
			Assert.Empty(M.items[0]);
			Harness.NoErrors();
		}
	}
}
