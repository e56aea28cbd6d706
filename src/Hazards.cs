using UnityEngine;

/// <summary>
/// Holder of a map's hazards: its colliders only work outside events, unless alwaysactive.
/// </summary>
public class Hazards : MonoBehaviour
{
	public bool alwaysactive;
	Collider[] c;

	void Start()
	{
		c = GetComponentsInChildren<Collider>();
	}

	void Update()
	{
		bool active = alwaysactive || !MainManager.instance.inevent;
		for (int i = 0; i < c.Length; i++)
		{
			c[i].enabled = active;
		}
	}
}
