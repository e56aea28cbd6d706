// Stands in for the missing card game: its rules stand in no file, so a match here has no rules.
using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Started by |cardbattle| on the main camera's object. While a match runs it is
/// MainManager.instance.cardgame; confirm ends the match won, cancel ends it lost
/// (MainManager.battleresult), then the component removes itself and the text goes on.
/// The cards are one per enemy id, listed in enemy id order.
/// </summary>
public class CardGame : MonoBehaviour
{
	public enum Tribe
	{
		Fungi
	}

	public class CardData
	{
		public int enemyid;
	}

	// Preset decks that |cardbattle,…,@n| names; no preset stands in any file.
	public static int[][] pdecks = new int[0][];

	// The order of the card list (list type 33).
	public static int[] order = MainManager.GradualFill(Enum.GetNames(typeof(MainManager.Enemies)).Length);

	public CardData[] carddata;

	// Texts of |prompt,card,…| choices; none stand in any file.
	public string[] carddiag = new string[0];

	public bool finalboss;

	void Awake()
	{
		carddata = new CardData[order.Length];
		for (int i = 0; i < carddata.Length; i++)
		{
			carddata[i] = new CardData();
			carddata[i].enemyid = i;
		}
	}

	public IEnumerator StartCard(int enemydeck, int reward, int[] extradeck)
	{
		MainManager.instance.cardgame = this;
		// The key that moved the text on is not taken for the match.
		yield return null;
		while (true)
		{
			if (MainManager.GetKey(4))
			{
				MainManager.battleresult = true;
				break;
			}
			if (MainManager.GetKey(5))
			{
				MainManager.battleresult = false;
				break;
			}
			yield return null;
		}
		MainManager.instance.cardgame = null;
		Destroy(this);
	}
}
