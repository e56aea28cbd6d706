/*
 * Tests the pause menu on a fresh new game by pressing game key ids through Harness and then
 * checking the menu's window, list and option fields and the game state. OpenPause is the shared
 * entry: it opens the menu with key 8 and waits 12 frames before the menu reacts to keys. The
 * settings test restarts the engine on the same data folder, so a change can only survive through
 * the saved settings file. Statics such as musicvolume outlive a test, so a test that changes one
 * puts it back before it ends.
 */
using System.IO;
using InputIOManager;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// The pause menu from a new game on its first map: opening, an item use, a setting, the save.
	/// </summary>
	public class MenuTests
	{
		/// <summary>Opens the pause menu with its key and waits out its opening cooldown.</summary>
		static PauseMenu OpenPause()
		{
			Harness.Press(8);
			PauseMenu menu = MainManager.pausemenu;
			Assert.NotNull(menu);
			Harness.Frames(12);
			return menu;
		}

		[Fact]
		public void PauseKeyOpensTheMenuAndAnItemUsedThereHeals()
		{
			Harness.NewGame();
			MainManager m = MainManager.instance;
			m.items[0].Add((int)MainManager.Items.TangyBerry);
			m.playerdata[0].hp = 1;
			PauseMenu menu = OpenPause();
			Assert.True(m.pause);
			Assert.Equal(0, menu.windowid);
			Harness.Press(4);
			Assert.Equal(1, menu.windowid);
			Assert.Equal(0, MainManager.listtype);
			Harness.Press(4);
			Harness.Press(4);
			// The member starts at 1 HP and the berry's heal is capped at the maximum: with maxhp
			// 4 the expected value is 4, with maxhp 10 it is 6.
			Assert.Equal(Mathf.Min(6, m.playerdata[0].maxhp), m.playerdata[0].hp);
			Assert.Empty(m.items[0]);
			Harness.Press(5);
			Assert.Equal(0, menu.windowid);
			Harness.Press(5);
			Harness.Until(() => MainManager.pausemenu == null, 60);
			Assert.True(MainManager.player.CanAct());
			Harness.NoErrors();
		}

		[Fact]
		public void ASettingChangedAppliesAndSurvivesARestart()
		{
			Harness.NewGame();
			PauseMenu menu = OpenPause();
			Harness.Press(0);
			Harness.Press(4);
			Assert.Equal(4, menu.windowid);
			Assert.Equal(17, MainManager.listtype);
			// The first row of list 17 is the settings entry 33; the left press (key 2) that
			// follows changes that entry.
			Assert.Equal(33, MainManager.settingsindex[MainManager.listvar[MainManager.instance.option]]);
			float before = MainManager.musicvolume;
			Harness.Press(2);
			Harness.Press(8);
			Harness.Until(() => MainManager.pausemenu == null, 60);
			// One press lowers the volume by a tenth, rounded to tenths: a before of 0.5 gives
			// round(5 - 1) / 10 = 0.4.
			float after = Mathf.Round(before * 10 - 1) / 10f;
			Assert.Equal(after, MainManager.musicvolume, 3);
			Assert.Equal(after, MainManager.music[0].volume, 3);

			// A restart of the program: the statics are back at their first values, the settings
			// file is what carries the change.
			string data = EngineHost.PersistentDataPath;
			// Reset clears the engine but keeps the data folder path. Setting languageid to -1
			// would open the first-boot language list, so reading 0 afterwards shows the saved
			// settings set it. Setting musicvolume back to before means the later check can only
			// pass if the value came from the file.
			EngineHost.Reset();
			EngineHost.PersistentDataPath = data;
			MainManager.basicload = false;
			MainManager.languageid = -1;
			MainManager.musicvolume = before;
			EngineHost.RegisterScene(0, Start.BootScene.Build);
			EngineHost.LoadScene(0);
			Harness.Until(() => MainManager.basicload, 600);
			Assert.Equal(0, MainManager.languageid);
			Assert.Equal(after, MainManager.musicvolume, 3);
			Assert.Equal(after, MainManager.music[0].volume, 3);
			// Puts the static back so later tests start from the same volume.
			MainManager.musicvolume = before;
			Harness.NoErrors();
		}

		[Fact]
		public void ThePauseKeyWaitsWhileTextIsUp()
		{
			Harness.NewGame();
			MainManager m = MainManager.instance;
			m.StartCoroutine(MainManager.SetText("Hello", true, Vector3.zero, null, null));
			Harness.Until(() => m.message, 60);
			Harness.Press(8);
			Assert.Null(MainManager.pausemenu);
			Harness.NoErrors();
		}

		[Fact]
		public void AnItemUseRefusesAnItemWithNoUseAndADownedMember()
		{
			Harness.NewGame();
			MainManager m = MainManager.instance;
			m.items[0].Add((int)MainManager.Items.BlackSoap);
			m.items[0].Add((int)MainManager.Items.TangyBerry);
			// Black Soap is at option 0 and Tangy Berry at option 1. The leader is downed, so
			// neither item may be used and the bag keeps both.
			m.playerdata[0].hp = 0;
			PauseMenu menu = OpenPause();
			Harness.Press(4);
			Harness.Press(4);
			Harness.Press(4);
			Assert.Equal(2, m.items[0].Count);
			Harness.Press(5);
			Harness.Press(1);
			Assert.Equal(1, m.option);
			Harness.Press(4);
			Harness.Press(4);
			Assert.Equal(2, m.items[0].Count);
			Assert.Equal(0, m.playerdata[0].hp);
			Harness.NoErrors();
		}

		[Fact]
		public void BadgesEquipOnlyWithinTheBPLeft()
		{
			Harness.NewGame();
			MainManager m = MainManager.instance;
			// The second value of each badge is -2 while it is off and -1 once it is worn. With 1
			// BP, the first badge fits, the second is refused, and taking the first off returns
			// the point.
			m.badges.Add(new int[] { 1, -2 });
			m.badges.Add(new int[] { 2, -2 });
			m.bp = 1;
			PauseMenu menu = OpenPause();
			Harness.Press(1);
			Harness.Press(1);
			Harness.Press(4);
			Assert.Equal(5, menu.windowid);
			int first = MainManager.listvar[m.option];
			Harness.Press(4);
			Assert.Equal(-1, m.badges[first][1]);
			Assert.Equal(0, m.bp);
			Harness.Press(1);
			int second = MainManager.listvar[m.option];
			Harness.Press(4);
			Assert.Equal(-2, m.badges[second][1]);
			Assert.Equal(0, m.bp);
			Harness.Press(0);
			Harness.Press(4);
			Assert.Equal(-2, m.badges[first][1]);
			Assert.Equal(1, m.bp);
			Harness.NoErrors();
		}

		[Fact]
		public void AKeyBoundInTheSettingsIsSaved()
		{
			Harness.NewGame();
			PauseMenu menu = OpenPause();
			Harness.Press(0);
			Harness.Press(4);
			// Moves down until the row for settings entry 35, the one that opens the key list 19.
			while (MainManager.settingsindex[MainManager.listvar[MainManager.instance.option]] != 35)
			{
				Harness.Press(1);
			}
			Harness.Press(4);
			Assert.Equal(19, MainManager.listtype);
			Assert.Equal(0, MainManager.instance.option);
			Harness.Press(4);
			Harness.Frames(6);
			// A single W press held for one frame, after the listening state opens, is taken as
			// the new binding for key id 0.
			EngineHost.SetKey(KeyCode.W, true);
			Harness.Frames(1);
			EngineHost.SetKey(KeyCode.W, false);
			Harness.Frames(8);
			Assert.Equal(KeyCode.W, InputIO.keys[0]);
			Harness.Press(8);
			Harness.Until(() => MainManager.pausemenu == null, 60);
			// The saved settings file writes the keys starting with key id 0, so W comes first in
			// the list.
			Assert.Contains("keys=W,", File.ReadAllText(Path.Combine(EngineHost.PersistentDataPath, "settings.dat")));
			Harness.NoErrors();
		}

		// |addquest,60| (events 204, 213): the board lists it from its row of Data/BoardQuestData.
		[Fact]
		public void AnAddedQuestIsListedOnTheBoard()
		{
			Harness.NewGame();
			MainManager m = MainManager.instance;
			MainManager.DialogueText("|addquest,60|");
			Harness.Until(() => m.waitinput && m.inputcooldown <= 0, 300);
			Harness.Press(4);
			Harness.Until(() => !m.message, 60);
			m.StartCoroutine(MainManager.OpenQuestBoard(null, null));
			Harness.Until(() => m.itemlist != null, 300);
			// The board shows exactly one quest, the one that was added.
			Assert.Equal(new[] { 60 }, MainManager.listvar);
			Harness.NoErrors();
		}
	}
}
