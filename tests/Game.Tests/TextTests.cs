using System;
using System.Globalization;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// MainManager's text engine and the dialogue box, its prompts, the lists, the quest board and
	/// the journal, driven as the game's callers drive them: SetText / DialogueText and key presses.
	/// </summary>
	public class TextTests
	{
		static MainManager M => MainManager.instance;

		static string Shown(Transform t)
		{
			return string.Concat(t.GetComponentsInChildren<TextMesh>(true).Select(l => l.text));
		}

		internal static string Box()
		{
			return MainManager.maintextbox == null ? string.Empty : Shown(MainManager.maintextbox.transform);
		}

		// Opens a dialogue as an NPC's talk does and waits until its text is all out.
		static void Talk(string text)
		{
			MainManager.DialogueText(text);
			Harness.Until(() => (M.waitinput || M.prompt || M.itemlist != null) && M.inputcooldown <= 0, 900);
		}

		// A key press, then the wait for the input cooldown it sets, as a player's next press waits.
		static void Key(int id)
		{
			Harness.Until(() => M.inputcooldown <= 0, 60);
			Harness.Press(id);
			Harness.Until(() => M.inputcooldown <= 0, 60);
		}

		static void Close()
		{
			Harness.Until(() => M.waitinput, 900);
			Harness.Press(4);
			Harness.Until(() => !M.message, 300);
		}

		[Fact]
		public void PlainLabelShowsItsLetters()
		{
			Harness.Boot();
			Transform t = new GameObject("holder").transform;
			MainManager.instance.StartCoroutine(MainManager.SetText("|color,1|Hi", Vector3.zero, t));
			Harness.Frames(2);
			Transform text = t.Find("Text: |color,1|Hi");
			Assert.Equal("Hi", Shown(text));
			Assert.False(M.message);
			Harness.NoErrors();
		}

		// A line longer than the box wraps: each letter's width counts, so the letters sit on
		// more than one line.
		[Fact]
		public void LongLinesWrap()
		{
			Harness.Boot();
			Talk(string.Join(" ", Enumerable.Repeat("Wrapping", 16)));
			Assert.True(MainManager.maintextbox.GetComponentsInChildren<TextMesh>(true).Select(l => l.transform.position.y).Distinct().Count() > 1);
			Harness.NoErrors();
		}

		// On a system whose locale writes decimals with a comma, a text command's decimal still
		// reads with a point: half size draws the letters half as large.
		[Fact]
		public void DecimalsReadAlikeOnEveryLocale()
		{
			CultureInfo culture = CultureInfo.CurrentCulture;
			try
			{
				CultureInfo.CurrentCulture = new CultureInfo("de-DE");
				Harness.Boot();
				Transform half = new GameObject("half").transform, whole = new GameObject("whole").transform;
				MainManager.instance.StartCoroutine(MainManager.SetText("|size,0.5|Hi", Vector3.zero, half));
				MainManager.instance.StartCoroutine(MainManager.SetText("|size,1|Hi", Vector3.zero, whole));
				Harness.Frames(2);
				Assert.Equal(0.5f, half.GetComponentInChildren<TextMesh>().transform.lossyScale.x / whole.GetComponentInChildren<TextMesh>().transform.lossyScale.x, 3);
				Harness.NoErrors();
			}
			finally
			{
				CultureInfo.CurrentCulture = culture;
			}
		}

		[Fact]
		public void SwitchKeyStepsBackThroughEarlierPages()
		{
			Harness.Boot();
			Talk("One|next|Two|next|Three");
			Key(4);
			Harness.Until(() => M.waitinput && Box() == "Two", 600);
			Key(4);
			Harness.Until(() => M.waitinput && Box() == "Three", 600);
			Key(6);
			Assert.Equal("Two", Box());
			Key(6);
			Assert.Equal("One", Box());
			// Confirm pages forward again through the replayed pages, the last one whole.
			Key(4);
			Assert.Equal("Two", Box());
			Key(4);
			Assert.Equal("Three", Box());
			Harness.NoErrors();
		}

		[Fact]
		public void UnknownCommandStopsTheText()
		{
			Harness.Boot();
			Transform t = new GameObject("holder").transform;
			MainManager.instance.StartCoroutine(MainManager.SetText("Hi|nosuchcommand|There", Vector3.zero, t));
			Harness.Frames(2);
			Assert.Equal("Hi", Shown(t));
			Assert.Contains(EngineHost.Errors, e => e.ToString().Contains("nosuchcommand"));
		}

		[Fact]
		public void YesNoPromptSetsPromptpick()
		{
			Harness.Boot();
			Talk("Q|prompt,yesno,-1,-2|");
			Assert.True(M.prompt);
			Key(1);
			Assert.Equal(1, M.option);
			Key(4);
			Assert.False(M.prompt);
			// Pick 1 leads to its pointer, -2: common dialogue 1 replaces the question.
			Harness.Until(() => M.waitinput, 900);
			Assert.Equal(MainManager.commondialogue[1].Replace(" ", ""), Box());
			Close();
			Harness.NoErrors();
		}

		[Fact]
		public void CancelledPromptPicksItsCancelOption()
		{
			Harness.Boot();
			// By default cancel picks the last option.
			Talk("Q|prompt,yesno,-1,-2|");
			Key(5);
			Assert.False(M.prompt);
			Harness.Until(() => M.waitinput, 900);
			Assert.Equal(MainManager.commondialogue[1].Replace(" ", ""), Box());
			Close();
			// With "none" cancel does nothing and the prompt stays.
			Talk("Q|prompt,map,0.5,2,-1,-2,@A,@B,none|");
			Key(5);
			Assert.True(M.prompt);
			Key(4);
			Harness.Until(() => M.waitinput, 900);
			Assert.Equal(MainManager.commondialogue[0].Replace(" ", ""), Box());
			Close();
			Harness.NoErrors();
		}

		[Fact]
		public void NumberPromptWritesItsNumber()
		{
			Harness.Boot();
			Talk("How many?|numberprompt,7,3,-1,-2|");
			Assert.True(M.numberprompt);
			Key(3);
			Key(3);
			Key(4);
			Assert.Equal("2", M.flagstring[0]);
			Key(1);
			Key(4);
			Assert.Equal(2, M.flagvar[7]);
			Close();
			Harness.NoErrors();
		}

		[Fact]
		public void LetterPromptWritesItsName()
		{
			Harness.Boot();
			Talk("Name?|letterprompt,3,-1,-1,8|");
			Assert.Equal(-555, M.flagvar[0]);
			Key(4);
			string first = M.flagstring[1].Substring(0, 1);
			Assert.Equal(first, M.flagstring[3]);
			// Down by rows ends on the exit cell, the last option.
			for (int i = 0; i < 5; i++)
			{
				Key(1);
			}
			Assert.Equal(M.maxoptions - 1, M.option);
			Key(4);
			Assert.False(M.prompt);
			Assert.Equal(first, M.flagstring[3]);
			Close();
			Harness.NoErrors();
		}

		[Fact]
		public void ItemListMovesAndConfirms()
		{
			Harness.Boot();
			M.items[0].Clear();
			M.items[0].Add(1);
			M.items[0].Add(2);
			Talk("Which?|pickitem,0,-1,-1|");
			Assert.NotNull(M.itemlist);
			Assert.Equal(2, M.maxoptions);
			Key(1);
			Assert.Equal(1, M.option);
			Key(4);
			Assert.True(M.itemlist == null);
			Assert.Equal(2, M.flagvar[0]);
			Assert.Equal(MainManager.itemdata[0, 2, 0], M.flagstring[0]);
			Close();
			Harness.NoErrors();
		}

		[Fact]
		public void EmptyPocketListGivesNone()
		{
			Harness.Boot();
			M.items[0].Clear();
			Talk("Which?|pickitem,0,-1,-1|");
			Assert.Equal(1, M.maxoptions);
			Key(4);
			Assert.Equal(-1, M.flagvar[0]);
			Close();
			Harness.NoErrors();
		}

		[Fact]
		public void QuestBoardOpensPagesAndCloses()
		{
			Harness.NewGame();
			MainManager.ChangeBoardQuest(5, 1);
			M.StartCoroutine(MainManager.OpenQuestBoard(null, null));
			Harness.Until(() => M.itemlist != null, 300);
			Assert.Equal("QuestBoard", M.questboardobj.name);
			Assert.Equal(14, MainManager.listtype);
			Assert.True(M.minipause);
			Key(3);
			Assert.Equal(15, MainManager.listtype);
			Assert.Equal(new[] { 5 }, MainManager.listvar);
			Key(5);
			Harness.Frames(2);
			Assert.True(M.questboardobj == null);
			Assert.False(M.minipause);
			MainManager.CompleteQuest(5);
			Assert.Contains(5, M.boardquests[2]);
			Assert.Equal(1, M.flagvar[47]);
			Harness.NoErrors();
		}

		[Fact]
		public void JournalEntryIsMarked()
		{
			Harness.NewGame();
			MainManager.UpdateJounal(MainManager.Library.Discovery, 3);
			Assert.True(M.librarystuff[(int)MainManager.Library.Discovery, 3]);
			Assert.Equal(350, M.discoveryhud);
			// The Discovery HUD slides out again once its time is up.
			Harness.Frames(360);
			Assert.True(M.discoveryhud <= 0);
			Harness.NoErrors();
		}
	}
}
