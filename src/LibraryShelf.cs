using UnityEngine;

/// <summary>
/// The library's shelf: one book object per collected lore book (flagvar[15]); Refresh shows as
/// many books as have been found.
/// </summary>
public class LibraryShelf : MonoBehaviour
{
	void Start()
	{
		Refresh();
	}

	public void Refresh()
	{
		for (int i = 0; i < transform.childCount; i++)
		{
			transform.GetChild(i).gameObject.SetActive(i < MainManager.instance.flagvar[15]);
		}
	}
}
