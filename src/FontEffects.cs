/*
 * Adds per-letter effects to a TextMesh or SpriteRenderer. Awake records the resting position and
 * colour, and SetEffects switches effects on and takes the position again. Each LateUpdate
 * advances a frame-tied clock and rebuilds the position and colour from those saved values.
 */
using UnityEngine;

/// <summary>
/// Per-letter text effects: shaky jitter, wavy bob (offset by the letter index), rainbow colour
/// cycling, glitch flicker and, with rotate, a slow spin. Works on a TextMesh or SpriteRenderer.
/// </summary>
public class FontEffects : MonoBehaviour
{
	public bool shaky, wavy, rainbow, glitch, rotate;
	public int index;
	TextMesh text;
	SpriteRenderer sprite;
	Vector3 basepos;
	Color basecolor = Color.white;
	float time;

	void Awake()
	{
		text = GetComponent<TextMesh>();
		sprite = GetComponent<SpriteRenderer>();
		basepos = transform.localPosition;
		if (text != null)
		{
			basecolor = text.color;
		}
		else if (sprite != null)
		{
			basecolor = sprite.color;
		}
	}

	public void SetEffects(bool shaky, bool wavy, bool rainbow, bool glitch, bool nofade, int fonttype, int index)
	{
		this.shaky = shaky;
		this.wavy = wavy;
		this.rainbow = rainbow;
		this.glitch = glitch;
		this.index = index;
		// Taken again so the offsets center on wherever the letter has been placed.
		basepos = transform.localPosition;
	}

	void LateUpdate()
	{
		time += MainManager.TieFramerate(1f);
		Vector3 offset = Vector3.zero;
		if (shaky)
		{
			offset += new Vector3(Random.Range(-0.025f, 0.025f), Random.Range(-0.025f, 0.025f));
		}
		if (wavy)
		{
			// With index 3 the wave runs 30 time units ahead; one wave lasts about 63 units.
			offset += new Vector3(0f, Mathf.Sin((time + index * 10f) * 0.1f) * 0.05f);
		}
		if (shaky || wavy)
		{
			// Added to basepos rather than the current position, so jitter never drifts.
			transform.localPosition = basepos + offset;
		}
		if (rotate)
		{
			transform.Rotate(0f, 0f, MainManager.TieFramerate(2f));
		}
		Color c = basecolor;
		if (rainbow)
		{
			// A full colour cycle takes 120 time units; the 2.094 and 4.189 offsets split red,
			// green and blue a third of a turn apart.
			float h = (time + index * 10f) / 120f * Mathf.PI * 2f;
			c = new Color(0.5f + 0.5f * Mathf.Sin(h), 0.5f + 0.5f * Mathf.Sin(h + 2.094f), 0.5f + 0.5f * Mathf.Sin(h + 4.189f));
			c.a = basecolor.a;
		}
		if (glitch)
		{
			// Each frame has a one-in-ten chance of dropping to 0.25 alpha.
			c.a = Random.Range(0, 10) == 0 ? 0.25f : basecolor.a;
		}
		if (rainbow || glitch)
		{
			if (text != null)
			{
				text.color = c;
			}
			else if (sprite != null)
			{
				sprite.color = c;
			}
		}
	}
}
