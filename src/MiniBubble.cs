using UnityEngine;

/// <summary>
/// A small speech bubble on the GUI that shows a line beside a speaker without stopping play.
/// The text carries |minibubble| so SetText removes the bubble when the line ends.
/// </summary>
public class MiniBubble : MonoBehaviour
{
	public static MiniBubble SetUp(string text, EntityControl speaker, Vector3 position, int sort)
	{
		MiniBubble b = new GameObject("MiniBubble").AddComponent<MiniBubble>();
		b.transform.parent = MainManager.GUICamera.transform;
		b.transform.localPosition = position;
		b.transform.localEulerAngles = Vector3.zero;
		b.transform.localScale = Vector3.zero;
		b.gameObject.AddComponent<SpriteRenderer>().sortingOrder = sort;
		b.gameObject.AddComponent<DialogueAnim>();
		MainManager.instance.StartCoroutine(MainManager.SetText("|minibubble||sort," + (sort + 1) + "|" + text, 0, null, false, false, new Vector3(-2f, 0.25f, -0.1f), Vector3.zero, Vector2.one * 0.6f, b.transform, null));
		return b;
	}

	/// <summary>
	/// Shrinks the bubble away and removes it.
	/// </summary>
	public void DestroyThis()
	{
		DialogueAnim d = GetComponent<DialogueAnim>();
		if (d != null)
		{
			d.shrink = true;
		}
		Destroy(gameObject, 0.2f);
	}
}
