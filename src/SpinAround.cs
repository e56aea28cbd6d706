using UnityEngine;

/// <summary>
/// Turns the object by itself (degrees per 60 fps frame) every frame.
/// </summary>
public class SpinAround : MonoBehaviour
{
	public Vector3 itself;

	void Update()
	{
		transform.Rotate(itself * MainManager.TieFramerate(1f));
	}
}
