using UnityEngine;

/// <summary>
/// Grows an object from its current scale to targetscale (and slides it to targetpos) at speed;
/// with shrink it shrinks to nothing at shrinkspeed instead.
/// </summary>
public class DialogueAnim : MonoBehaviour
{
	public bool shrink;
	public float speed = 0.2f;
	public float shrinkspeed = 0.2f;
	public Vector3 targetscale = Vector3.one;
	public Vector3? targetpos;

	public void SetUp(Vector3 targetpos, float speed)
	{
		this.targetpos = targetpos;
		this.speed = speed;
	}

	public void SetUp(Vector3 targetscale, Vector3 targetpos, float speed)
	{
		this.targetscale = targetscale;
		this.targetpos = targetpos;
		this.speed = speed;
	}

	void LateUpdate()
	{
		float t = Mathf.Clamp01(MainManager.TieFramerate(shrink ? shrinkspeed : speed));
		transform.localScale = Vector3.Lerp(transform.localScale, shrink ? Vector3.zero : targetscale, t);
		if (targetpos != null)
		{
			transform.localPosition = Vector3.Lerp(transform.localPosition, targetpos.Value, Mathf.Clamp01(MainManager.TieFramerate(speed)));
		}
	}
}
