using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// The minigames that the text commands start: a card match, the maze and the flappy game.
	/// </summary>
	public class MinigameTests
	{
		/// <summary>A new game on a map that plays music, as the arcade's map does.</summary>
		internal static MainManager OnAMapWithMusic()
		{
			Harness.NewGame();
			MainManager.ChangeMusic("Battle0");
			Harness.Until(() => MainManager.musiccoroutine == null, 300);
			return MainManager.instance;
		}

		// After a card match the text goes on: |battlewon| keeps a won match's line and turns a
		// lost one to its other line (-2: common dialogue 1).
		[Fact]
		public void ACardBattleWonGoesOnAndALostOneTakesTheOtherLine()
		{
			Harness.NewGame();
			MainManager m = MainManager.instance;
			foreach (int key in new int[] { 4, 5 })
			{
				m.StartCoroutine(MainManager.SetText("|cardbattle,1||battlewon,-2|after", true, Vector3.zero, null, null));
				Harness.Until(() => m.cardgame != null, 120);
				Harness.Frames(5);
				Harness.Press(key);
				Harness.Until(() => m.message && m.waitinput, 300);
				Assert.Equal(key == 4 ? "after" : MainManager.commondialogue[1].Replace(" ", ""), TextTests.Box());
				Harness.Frames(60);
				Harness.Press(4);
				Harness.Until(() => !m.message, 300);
			}
			Harness.NoErrors();
		}

		// |DungeonGame| opens the map's camera limits for the maze; a lost run gives the floor of
		// two tokens, the limits come back and the text goes on.
		[Fact]
		public void TheMazeGameGivesTokensAndTheMapBack()
		{
			MainManager m = OnAMapWithMusic();
			MainManager.map.camlimitpos = Vector3.one * 9;
			m.StartCoroutine(MainManager.SetText("|DungeonGame|after", true, Vector3.zero, null, null));
			Harness.Until(() => UnityEngine.Object.FindObjectOfType<MazeGame>() != null, 300);
			Assert.Equal(1, m.flagvar[6]);
			Assert.Equal(Vector3.one * 999, MainManager.map.camlimitpos);
			Harness.Frames(90);
			Harness.Press(5);
			Harness.Until(() => m.message && m.waitinput, 600);
			Assert.Equal(2, m.flagvar[1]);
			Assert.Equal(Vector3.one * 9, MainManager.map.camlimitpos);
			Assert.Equal("after", TextTests.Box());
			Harness.Press(4);
			Harness.Until(() => !m.message, 300);
			Harness.NoErrors();
		}

		[Fact]
		public void FlappyBeeScoresThenCrashesAndItsScoreGivesTokens()
		{
			MainManager m = OnAMapWithMusic();
			m.StartCoroutine(MainManager.SetText("|BeeGame|after", true, Vector3.zero, null, null));
			Harness.Until(() => UnityEngine.Object.FindObjectOfType<FlappyBee>() != null, 300);
			Transform bee = UnityEngine.Object.FindObjectOfType<FlappyBee>().transform;
			Harness.Until(() => m.transitionobj != null && bee.Find("back") != null, 600);
			Harness.Frames(90);
			Harness.Press(4);
			Harness.Until(() => bee.GetComponentInChildren<DynamicFont>() != null, 600);
			DynamicFont shown = bee.GetComponentInChildren<DynamicFont>();
			Harness.Until(() => shown.text.Length > 0, 60);
			Transform player = bee.Find("player");
			// Flaps whenever the bee sinks below the middle of the gap of the next wall, until the
			// shown score leaves zero.
			KeyCode flap = InputIOManager.InputIO.keys[4];
			for (int i = 0; i < 1200 && shown.text.EndsWith("000000"); i++)
			{
				float gap = 2.2f;
				float nearest = 999;
				for (int c = 0; c < bee.childCount; c++)
				{
					Transform child = bee.GetChild(c);
					if (child.name.StartsWith("wall") && child.localPosition.x > player.localPosition.x - 1 && child.localPosition.x < nearest)
					{
						nearest = child.localPosition.x;
						gap = child.localPosition.y + 2.19f;
					}
				}
				bool down = player.localPosition.y < gap - 0.2f && player.GetComponent<Rigidbody2D>().velocity.y <= 0;
				EngineHost.SetKey(flap, down);
				Harness.Frames(1);
				EngineHost.SetKey(flap, false);
				Harness.Frames(1);
			}
			Assert.EndsWith("000010", shown.text);
			// No more flaps: the bee falls to the floor, the game-over text waits for confirm.
			Harness.Until(() => player.GetComponent<Rigidbody2D>().constraints == RigidbodyConstraints2D.None, 600);
			Harness.Frames(120);
			Harness.Press(4);
			Harness.Until(() => bee == null, 300);
			Assert.Equal(10, m.flagvar[0]);
			Assert.Equal(10, m.flagvar[29]);
			Assert.Equal(2, m.flagvar[1]);
			Harness.Frames(120);
			Harness.Press(4);
			Harness.Until(() => !m.message, 300);
			Harness.NoErrors();
		}

		[Fact]
		public void TokensFollowTheResultAndTheGameWithATwoTokenFloor()
		{
			Harness.NewGame();
			MainManager m = MainManager.instance;
			// flagvar[6]: 0 the flappy game, 1 the maze.
			int[][] cases = new int[][] { new int[] { 0, 0, 950, 4 }, new int[] { 1, 0, 950, 10 }, new int[] { 1, 1, 950, 6 }, new int[] { 1, 0, 100, 2 } };
			foreach (int[] c in cases)
			{
				MainManager.battleresult = c[0] == 1;
				m.flagvar[6] = c[1];
				MainManager.EndMiniGame(false, c[2]);
				Assert.Equal(c[3], m.flagvar[1]);
				Assert.Equal(c[2], m.flagvar[0]);
			}
			Harness.NoErrors();
		}

		[Fact]
		public void FlappyBeeQuitFromItsPauseStillEnds()
		{
			MainManager m = OnAMapWithMusic();
			m.StartCoroutine(MainManager.SetText("|BeeGame|after", true, Vector3.zero, null, null));
			Harness.Until(() => UnityEngine.Object.FindObjectOfType<FlappyBee>() != null, 300);
			Transform bee = UnityEngine.Object.FindObjectOfType<FlappyBee>().transform;
			Harness.Until(() => bee.Find("back") != null, 600);
			Harness.Frames(90);
			Harness.Press(4);
			Harness.Until(() => bee.GetComponentInChildren<DynamicFont>() != null, 600);
			Harness.Press(8);
			Rigidbody2D body = bee.Find("player").GetComponent<Rigidbody2D>();
			Assert.True(body.isKinematic);
			Harness.Frames(60);
			Assert.Equal(Vector2.zero, body.velocity);
			Harness.Press(5);
			Harness.Until(() => bee == null, 300);
			Assert.True(MainManager.battleresult);
			Assert.Equal(2, m.flagvar[1]);
			Harness.NoErrors();
		}
	}
}
