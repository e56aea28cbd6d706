using UnityEngine;

/// <summary>
/// Plays the model's animator at speed (a looping idle for scenery models).
/// </summary>
public class StaticModelAnim : MonoBehaviour
{
	public float speed = 1f;
	Animator anim;

	void Start()
	{
		anim = GetComponentInChildren<Animator>();
	}

	void OnDisable()
	{
		if (anim != null)
		{
			anim.speed = 0f;
		}
	}

	void Update()
	{
		if (anim != null)
		{
			anim.speed = speed;
		}
	}
}
