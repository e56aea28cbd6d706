using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A watcher of the dead lands. activeid names the zone the player stands in; the watcher of
/// that zone turns to look at the player, and ForceLook makes one stare at a fixed point.
/// </summary>
public class DeadLanderOmega : MonoBehaviour
{
	public static int activeid = -1;
	static List<DeadLanderOmega> all = new List<DeadLanderOmega>();
	public int id;
	public Vector3? lookat;

	void OnEnable()
	{
		all.Add(this);
	}

	void OnDisable()
	{
		all.Remove(this);
	}

	public static DeadLanderOmega GetOmega(int id)
	{
		for (int i = 0; i < all.Count; i++)
		{
			if (all[i] != null && all[i].id == id)
			{
				return all[i];
			}
		}
		return null;
	}

	/// <summary>
	/// Stares at its own position plus offset.
	/// </summary>
	public void ForceLook(Vector3 offset)
	{
		lookat = transform.position + offset;
	}

	void LateUpdate()
	{
		Vector3? target = lookat;
		if (target == null && activeid == id && MainManager.player != null)
		{
			target = MainManager.player.transform.position;
		}
		if (target != null)
		{
			MainManager.FaceTowardsY(transform, target.Value);
		}
	}
}
