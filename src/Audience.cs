using UnityEngine;
using System.Collections;

/// <summary>
/// A member of a crowd that hops in place when cheered.
/// </summary>
public class Audience : MonoBehaviour
{
	public float jumpheight = 0.5f;
	Coroutine jumping;

	public void Jump()
	{
		if (jumping == null)
		{
			jumping = StartCoroutine(Hop());
		}
	}

	IEnumerator Hop()
	{
		Vector3 start = transform.localPosition;
		float a = 0;
		while (a < 20f)
		{
			transform.localPosition = start + Vector3.up * Mathf.Sin(a / 20f * Mathf.PI) * jumpheight;
			a += MainManager.TieFramerate(1f);
			yield return null;
		}
		transform.localPosition = start;
		jumping = null;
	}
}
