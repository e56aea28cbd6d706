using System;
using System.IO;
using InputIOManager;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
	/// <summary>
	/// Boots the game on the engine stand-in as the start program does, and drives it: frames, key
	/// presses by the game's key ids, waits on a condition.
	/// </summary>
	public static class Harness
	{
		/// <summary>Boots to the title. With a language, the language pick is skipped as a saved
		/// setting would skip it; with -1 the first-boot language list opens.</summary>
		public static void Boot(int language = 0)
		{
			EngineHost.Reset();
			string data = Path.Combine(Path.GetTempPath(), "gametests-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(data);
			EngineHost.PersistentDataPath = data;
			MainManager.basicload = false;
			MainManager.languageid = language;
			EngineHost.RegisterScene(0, Start.BootScene.Build);
			EngineHost.LoadScene(0);
			Until(() => MainManager.basicload, 600);
		}

		/// <summary>Boots and picks New Game on the title, as a player does; returns once the leader
		/// can act on map 0 and the screen has uncovered.</summary>
		public static void NewGame()
		{
			Boot();
			StartMenu menu = UnityEngine.Object.FindObjectOfType<StartMenu>();
			for (int i = 0; i < 40 && menu.enabled; i++)
			{
				Press(4);
				Frames(30);
			}
			Until(() => !menu.enabled && MainManager.player != null && MainManager.player.CanAct() && MainManager.transition == null, 1200);
		}

		public static void Frames(int n)
		{
			EngineHost.Step(n);
		}

		/// <summary>Steps frames until the condition holds; fails the test after max frames.</summary>
		public static void Until(Func<bool> condition, int max = 1200)
		{
			for (int i = 0; i < max; i++)
			{
				if (condition())
				{
					return;
				}
				EngineHost.Step();
			}
			Assert.True(condition(), "condition not reached in " + max + " frames");
		}

		/// <summary>Presses the key bound to a game key id (0 up … 8 pause) for one frame.</summary>
		public static void Press(int keyid)
		{
			KeyCode key = InputIO.keys[keyid];
			EngineHost.SetKey(key, true);
			EngineHost.Step();
			EngineHost.SetKey(key, false);
			EngineHost.Step(2);
		}

		public static void Hold(int keyid, int frames)
		{
			KeyCode key = InputIO.keys[keyid];
			EngineHost.SetKey(key, true);
			EngineHost.Step(frames);
			EngineHost.SetKey(key, false);
			EngineHost.Step();
		}

		/// <summary>Runs a coroutine of the game on the MainManager object to its end.</summary>
		public static void Run(System.Collections.IEnumerator routine, int max = 3000)
		{
			bool done = false;
			MainManager.instance.StartCoroutine(Wrap(routine, () => done = true));
			Until(() => done, max);
		}

		static System.Collections.IEnumerator Wrap(System.Collections.IEnumerator routine, Action end)
		{
			yield return routine;
			end();
		}

		/// <summary>The errors the game's code threw since boot (the stand-in keeps them).</summary>
		public static void NoErrors()
		{
			Assert.True(EngineHost.Errors.Count == 0, string.Join("\n", EngineHost.Errors));
		}
	}
}
