using System.IO;
using InputIOManager;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class BootTests
	{
		// Waits for the title options and the start menu's input cooldown.
		static void Title()
		{
			Harness.Until(() => Start.Program.ScreenText().Contains("New Game"));
			Harness.Frames(10);
		}

		[Fact]
		public void BootReachesTheTitle()
		{
			Harness.Boot();
			Assert.True(Object.FindObjectOfType<StartMenu>().enabled);
			Assert.NotNull(MainManager.events);
			// The font set: every letter of every font drawn once under the main camera.
			Assert.Contains(MainManager.MainCamera.GetComponentsInChildren<TextMesh>(true), t => t.transform.parent.name.StartsWith("Text: |single||font,0|"));
			Harness.NoErrors();
		}

		// On a first boot with no settings file the language list opens; the pick sets the
		// language, writes it to the settings file and goes on to the title.
		[Fact]
		public void FirstBootPicksTheLanguage()
		{
			Harness.Boot(-1);
			Harness.Until(() => MainManager.instance.itemlist != null && MainManager.listtype == MainManager.diaglimit);
			Harness.Frames(20);
			Harness.Press(1);
			Harness.Press(4);
			Title();
			Assert.Equal(3, MainManager.languageid);
			Assert.Contains("language=3", File.ReadAllText(Path.Combine(EngineHost.PersistentDataPath, InputIO.settingsfile)));
			Harness.NoErrors();
		}

		// A boot that does not know the language reads the settings file: the language (no list
		// opens), the frame rate, v-sync, the sound volume and the key bindings.
		[Fact]
		public void SettingsLoadAndApply()
		{
			int fps = MainManager.fps, vsync = MainManager.vsync;
			float soundvolume = MainManager.soundvolume;
			try
			{
				Harness.Boot();
				File.WriteAllText(Path.Combine(EngineHost.PersistentDataPath, InputIO.settingsfile),
					"language=1\nfps=0\nvsync=1\nsoundvolume=0.25\nkeys=UpArrow,DownArrow,LeftArrow,RightArrow,A,X,C,V,Return");
				MainManager.basicload = false;
				MainManager.languageid = -1;
				EngineHost.LoadScene(0);
				Harness.Until(() => MainManager.basicload, 600);
				Title();

				Assert.Equal(1, MainManager.languageid);
				Assert.Null(MainManager.instance.itemlist);
				Assert.Equal(30, Application.targetFrameRate);
				Assert.Equal(1, QualitySettings.vSyncCount);
				Assert.Equal(0.25f, MainManager.sounds[0].volume);
				EngineHost.SetKey(KeyCode.A, true);
				Harness.Frames(1);
				Assert.True(MainManager.GetKey(4));
				Harness.NoErrors();
			}
			finally
			{
				MainManager.fps = fps;
				MainManager.vsync = vsync;
				MainManager.soundvolume = soundvolume;
			}
		}

		// The title's settings option opens the pause menu's settings window alone; cancel closes
		// it and the title options come back.
		[Fact]
		public void TitleOpensTheSettings()
		{
			Harness.Boot();
			Title();
			Harness.Press(1);
			Harness.Press(1);
			Harness.Press(4);
			Harness.Until(() => MainManager.listtype == 17 && MainManager.instance.itemlist != null);
			Assert.True(MainManager.pausemenu.calledfrommain);
			Assert.Equal(4, MainManager.pausemenu.windowid);
			Harness.Frames(10);
			Harness.Press(5);
			Harness.Until(() => MainManager.pausemenu == null);
			Title();
			Assert.False(MainManager.instance.pause);
			Harness.NoErrors();
		}

		// A press counts on its first frame only; a held direction repeats after 15 frames, then
		// every 8, and starts over once every direction is let go.
		[Fact]
		public void GetKeyAndKeyHoldRepeat()
		{
			Harness.Boot();
			Object.FindObjectOfType<StartMenu>().enabled = false;
			EngineHost.SetKey(InputIO.keys[1], true);
			string pressed = "", repeats = "";
			for (int f = 0; f < 40; f++)
			{
				Harness.Frames(1);
				Assert.True(MainManager.GetKey(1, true));
				if (MainManager.GetKey(1))
				{
					pressed += f + " ";
				}
				if (MainManager.KeyHold(Directions.Down))
				{
					repeats += f + " ";
				}
			}
			Assert.Equal("0 ", pressed);
			Assert.Equal("23 31 39 ", repeats);

			EngineHost.SetKey(InputIO.keys[1], false);
			Harness.Frames(1);
			MainManager.ResetKeyHold();
			EngineHost.SetKey(InputIO.keys[1], true);
			for (int f = 0; f < 20; f++)
			{
				Harness.Frames(1);
				Assert.False(MainManager.KeyHold(Directions.Down));
			}
			Harness.NoErrors();
		}

		// A new game from the title reaches map 0 with the party on it; saving there and loading
		// the slot from the title brings back money, level, flags and the place.
		[Fact]
		public void SaveThenLoadRoundTrips()
		{
			Harness.Boot();
			StartMenu menu = Object.FindObjectOfType<StartMenu>();
			Title();
			Harness.Press(4);
			Harness.Until(() => !menu.enabled);
			Assert.Equal("0", MainManager.map.name);
			MainManager m = MainManager.instance;
			foreach (MainManager.BattleData p in m.playerdata)
			{
				Assert.True(Vector3.Distance(p.entity.transform.position, MainManager.player.transform.position) < 1);
			}
			Assert.Equal(0f, MainManager.player.transform.position.y, 1);

			m.money = 321;
			m.partylevel = 5;
			m.flags[7] = true;
			m.flagvar[3] = 9;
			m.flagstring[2] = "abc";
			// A second of play time, which the slot shows.
			Harness.Frames(70);
			// A save point's text: |save| saves at the caller's vectordata[0].
			NPCControl point = new GameObject("SavePoint").AddComponent<NPCControl>();
			point.vectordata = new[] { new Vector3(2, 0, 3) };
			m.StartCoroutine(MainManager.SetText("|save|", true, Vector3.zero, point.transform, point));
			Harness.Until(() => InputIO.SaveExists(0));
			// Confirm closes the saved message.
			Harness.Until(() => { Harness.Press(4); return !m.message; }, 100);

			MainManager.Reset();
			Harness.Frames(2);
			menu = Object.FindObjectOfType<StartMenu>();
			Harness.Until(() => menu.enabled);
			Title();
			Assert.Equal(0, MainManager.instance.money);
			Harness.Press(1);
			Harness.Press(4);
			Harness.Until(() => Start.Program.ScreenText().Contains("Lv 5"));
			Assert.DoesNotContain("0:00:00", Start.Program.ScreenText());
			Harness.Frames(10);
			Harness.Press(4);
			Harness.Until(() => MainManager.player != null && !MainManager.instance.inevent);

			m = MainManager.instance;
			Assert.Equal(321, m.money);
			Assert.Equal(5, m.partylevel);
			Assert.True(m.flags[7]);
			Assert.Equal(9, m.flagvar[3]);
			Assert.Equal("abc", m.flagstring[2]);
			Assert.Equal(2f, MainManager.player.transform.position.x, 1);
			Assert.Equal(3f, MainManager.player.transform.position.z, 1);
			Harness.NoErrors();
		}

		// Map 0's save point, from keys: walk up to it, confirm, pick yes; the slot is written with
		// the point's save position (loading it back is SaveThenLoadRoundTrips).
		[Fact]
		public void SavePointSavesFromKeys()
		{
			Harness.Boot();
			StartMenu menu = Object.FindObjectOfType<StartMenu>();
			Title();
			Harness.Press(4);
			Harness.Until(() => !menu.enabled);
			Harness.Frames(30);
			Harness.Until(() => { Harness.Hold(2, 5); return MainManager.player.npc.Count > 0; }, 100);
			Harness.Press(4);
			Harness.Until(() => MainManager.instance.prompt);
			Harness.Frames(10);
			Harness.Press(4);
			Harness.Until(() => InputIO.SaveExists(0));
			LoadData save = (LoadData)MainManager.Load(0, false);
			Assert.Equal(new Vector3(-4, 0, -1), save.loadpos);
			Harness.NoErrors();
		}

		// The slot list shows a slot with no file, and one whose file does not read, as empty;
		// confirming it starts nothing.
		[Fact]
		public void EmptySlotsShowAsEmpty()
		{
			Harness.Boot();
			File.WriteAllText(Path.Combine(EngineHost.PersistentDataPath, "save1.dat"), "not a save");
			Title();
			Harness.Press(1);
			Harness.Press(4);
			Harness.Until(() => Start.Program.ScreenText().Contains("SLOT 3 - EMPTY"));
			Harness.Frames(10);
			Assert.Contains("SLOT 1 - EMPTY", Start.Program.ScreenText());
			Assert.Contains("SLOT 2 - EMPTY", Start.Program.ScreenText());
			Harness.Press(4);
			Harness.Frames(30);
			Assert.True(Object.FindObjectOfType<StartMenu>().enabled);
			Assert.False(MainManager.instance.inevent);
			Assert.True(MainManager.map == null);
			Harness.NoErrors();
		}

		// Each line of Data/EntityValues fills the entity of that AnimIDs value; entities past the
		// last line get pitch 1, scale 1 and shadow 1.
		[Fact]
		public void LoadEntityDataReadsALineAndDefaultsTheRest()
		{
			string root = EngineHost.ResourcesRoot;
			string temp = Path.Combine(Path.GetTempPath(), "gametests-" + System.Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(Path.Combine(temp, "Data"));
			File.WriteAllText(Path.Combine(temp, "Data", "EntityValues.txt"),
				"0.5,(2,3,4),1.5,7,True,(1,1,1),(0,1,0),(1,1,1),(0,0,0),(0,0,0),a?b,False,False,False,False,True,2,0,0,0,0.25,0,0,False");
			try
			{
				EngineHost.Reset();
				EngineHost.ResourcesRoot = temp;
				Entity_Data[] data = MainManager.LoadEntityData();
				Assert.Equal(System.Enum.GetNames(typeof(MainManager.AnimIDs)).Length, data.Length);
				Assert.Equal(0.5f, data[0].shadowsize);
				Assert.Equal(new Vector3(2, 3, 4), data[0].startscale);
				Assert.Equal(1.5f, data[0].bleeppitch);
				Assert.Equal(7, data[0].bleepid);
				Assert.True(data[0].ismodel);
				Assert.Equal(new[] { "a", "b" }, data[0].preloaddata);
				Assert.True(data[0].noshadow);
				Assert.Equal(0.25f, data[0].startheight);
				Assert.Equal(1f, data[1].bleeppitch);
				Assert.Equal(Vector3.one, data[1].startscale);
				Assert.Equal(1f, data[1].shadowsize);
				Assert.Equal(0, data[1].bleepid);
			}
			finally
			{
				EngineHost.ResourcesRoot = root;
				EngineHost.Reset();
			}
		}
	}
}
