// Stands in for the missing maze minigame: its rules stand in no file, so a run here has no rules.
using System.Collections;
using UnityEngine;

/// <summary>
/// Started by |DungeonGame| (flagvar[6] = 1). The text has covered the screen; the game uncovers
/// it, then confirm ends it won and cancel lost (MainManager.battleresult). It covers the screen
/// again, hands the saved antialias state and the score to EndMiniGame as the flappy minigame
/// does, and destroys its object, which lets the text go on.
/// </summary>
public class MazeGame : MonoBehaviour
{
	// No rules give points here, so the score handed on stays 0.
	int score;
	bool antialias;

	void Start()
	{
		StartCoroutine(Play());
	}

	IEnumerator Play()
	{
		antialias = MainManager.MainCamera.GetComponent<FXAA>().enabled;
		MainManager.FadeOut();
		yield return EventControl.sec;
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
		MainManager.FadeIn();
		yield return EventControl.sec;
		MainManager.EndMiniGame(antialias, score);
		yield return null;
		Destroy(gameObject);
	}
}
