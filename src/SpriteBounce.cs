using UnityEngine;

/// <summary>
/// Makes an object pulse: its scale swings around basescale by frequency (times maxx/maxy per
/// axis) at speed. MessageBounce bobs the position instead (the text cursor).
/// </summary>
public class SpriteBounce : MonoBehaviour
{
	public float frequency = 0.1f;
	public float speed = 10f;
	public float maxx = 1f;
	public float maxy = 1f;
	public Vector3 basescale = Vector3.one;
	bool position;
	Vector3 basepos;
	float time;

	void Awake()
	{
		basescale = transform.localScale;
		basepos = transform.localPosition;
	}

	public void SetUp(float frequency, float speed)
	{
		this.frequency = frequency;
		this.speed = speed;
	}

	/// <summary>
	/// Bobs the object up and down (the "more text" cursor).
	/// </summary>
	public void MessageBounce()
	{
		position = true;
		basepos = transform.localPosition;
		frequency = 0.1f;
		speed = 10f;
	}

	void LateUpdate()
	{
		time += MainManager.TieFramerate(speed) / 60f;
		float s = Mathf.Sin(time) * frequency;
		if (position)
		{
			transform.localPosition = basepos + new Vector3(0f, s, 0f);
		}
		else
		{
			transform.localScale = basescale + new Vector3(s * maxx, s * maxy, 0f);
		}
	}
}
