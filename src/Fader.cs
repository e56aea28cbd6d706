using UnityEngine;

/// <summary>
/// Fades the renderers of an object (a tent, a roof) out while the player is inside its range and
/// back in when the player leaves.
/// </summary>
public class Fader : MonoBehaviour
{
	public float range = 3f;
	public float fadespeed = 0.1f;
	Renderer[] renders;

	void Start()
	{
		renders = GetComponentsInChildren<Renderer>();
	}

	void LateUpdate()
	{
		if (MainManager.player == null)
		{
			return;
		}
		bool inside = MainManager.GetDistance(transform.position, MainManager.player.transform.position, true) < range;
		for (int i = 0; i < renders.Length; i++)
		{
			if (renders[i] == null)
			{
				continue;
			}
			Color c = renders[i].material.color;
			c.a = Mathf.Lerp(c.a, inside ? 0.25f : 1f, Mathf.Clamp01(MainManager.TieFramerate(fadespeed)));
			renders[i].material.color = c;
		}
	}
}
