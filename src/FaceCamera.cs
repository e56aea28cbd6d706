using UnityEngine;

/// <summary>
/// Keeps a sprite turned to the main camera: billboard copies the camera's whole rotation,
/// otherwise only its yaw.
/// </summary>
public class FaceCamera : MonoBehaviour
{
	public bool billboard;

	void LateUpdate()
	{
		if (MainManager.MainCamera == null)
		{
			return;
		}
		if (billboard)
		{
			transform.rotation = MainManager.MainCamera.transform.rotation;
		}
		else
		{
			transform.eulerAngles = new Vector3(transform.eulerAngles.x, MainManager.MainCamera.transform.eulerAngles.y, transform.eulerAngles.z);
		}
	}
}
