using System;
using UnityEngine;

// Fills the static data tables from the text files under Resources/Data.
// Table files hold one row per line (LF, no trailing newline) with '@' between the columns,
// because cells may hold ',', ';', '{', '}', '?' and '|'. Row i of a table is id i of its enum.
public partial class MainManager : MonoBehaviour
{
	/// <summary>
	/// Language-independent tables: skills, badges, items, enemies, board quests, library, recipes,
	/// arcade prizes, badge order, the language help lines and the prize medals.
	/// </summary>
	void LoadTables()
	{
		languagehelp = ReadLines("Data/LanguageHelp");
		skilldata = ReadTable("Data/SkillData");
		badgedata = ReadTable("Data/BadgeData");
		enemydata = ReadTable("Data/EnemyData");
		boardquestdata = ReadTable("Data/BoardQuestData");

		// Every item list reads the same item table, so each item type gets a copy of its rows
		// (the sell list indexes the table by its list type 0..2).
		string[,] itemrows = ReadTable("Data/ItemData");
		itemdata = new string[3, itemrows.GetLength(0), itemrows.GetLength(1)];
		for (int t = 0; t < itemdata.GetLength(0); t++)
		{
			for (int i = 0; i < itemrows.GetLength(0); i++)
			{
				for (int c = 0; c < itemrows.GetLength(1); c++)
				{
					itemdata[t, i, c] = itemrows[i, c];
				}
			}
		}

		// Library rows are "section@id@col0@col1@...".
		string[] lib = ReadLines("Data/LibraryData");
		librarydata = new string[librarylimit.Length, totalitems, 5];
		for (int i = 0; i < lib.Length; i++)
		{
			string[] cells = lib[i].Split('@');
			for (int c = 2; c < cells.Length; c++)
			{
				librarydata[Convert.ToInt32(cells[0]), Convert.ToInt32(cells[1]), c - 2] = cells[c];
			}
		}

		// Library order: one line per section, the entry ids separated by ','.
		string[] order = ReadLines("Data/LibraryOrder");
		libraryorder = new int[librarylimit.Length, totalitems];
		for (int i = 0; i < order.Length; i++)
		{
			int[] ids = ReadInts(order[i], ',');
			for (int j = 0; j < ids.Length; j++)
			{
				libraryorder[i, j] = ids[j];
			}
		}

		recipedata = ReadIntTable("Data/RecipeData");
		termacadeprize = ReadIntTable("Data/TermacadePrize");
		badgeorder = ReadInts(ReadLines("Data/BadgeOrder")[0], ',');

		// Prize medals: flagvar index, badge id, enemy id.
		int[,] prizes = ReadIntTable("Data/PrizeData");
		prizeflags = new int[prizes.GetLength(0)];
		prizeids = new int[prizes.GetLength(0)];
		prizeenemyids = new int[prizes.GetLength(0)];
		for (int i = 0; i < prizes.GetLength(0); i++)
		{
			prizeflags[i] = prizes[i, 0];
			prizeids[i] = prizes[i, 1];
			prizeenemyids[i] = prizes[i, 2];
		}
	}

	/// <summary>
	/// Texts of the current language (languageid; before a language is picked, language 0) from
	/// Data/Dialogues{languageid}/.
	/// </summary>
	void LoadLanguageTables()
	{
		string folder = "Data/Dialogues" + Mathf.Max(languageid, 0) + "/";
		menutext = ReadLines(folder + "menutext");
		enemynames = ReadLines(folder + "enemynames");
		commondialogue = ReadLines(folder + "commondialogue");
		commandhelptext = ReadLines(folder + "commandhelptext");
		areanames = ReadLines(folder + "areanames");
		musicnames = ReadLines(folder + "musicnames");
	}

	static string[] ReadLines(string path)
	{
		return Resources.Load<TextAsset>(path).text.Split('\n');
	}

	static int[] ReadInts(string line, char separator)
	{
		string[] cells = line.Split(separator);
		int[] values = new int[cells.Length];
		for (int i = 0; i < cells.Length; i++)
		{
			values[i] = Convert.ToInt32(cells[i]);
		}
		return values;
	}

	// A table of rows; the column count is that of the widest row.
	static string[,] ReadTable(string path)
	{
		string[] lines = ReadLines(path);
		string[][] rows = new string[lines.Length][];
		int columns = 0;
		for (int i = 0; i < lines.Length; i++)
		{
			rows[i] = lines[i].Split('@');
			columns = Mathf.Max(columns, rows[i].Length);
		}

		string[,] table = new string[lines.Length, columns];
		for (int i = 0; i < rows.Length; i++)
		{
			for (int c = 0; c < rows[i].Length; c++)
			{
				table[i, c] = rows[i][c];
			}
		}
		return table;
	}

	static int[,] ReadIntTable(string path)
	{
		string[,] cells = ReadTable(path);
		int[,] table = new int[cells.GetLength(0), cells.GetLength(1)];
		for (int i = 0; i < cells.GetLength(0); i++)
		{
			for (int c = 0; c < cells.GetLength(1); c++)
			{
				table[i, c] = Convert.ToInt32(cells[i, c]);
			}
		}
		return table;
	}
}
