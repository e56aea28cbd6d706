using UnityEngine;

/// <summary>
/// A single text label that is rewritten often (HUD numbers, the EXP counter): setting text
/// updates the TextMesh, and dropshadow keeps a dark copy behind it.
/// </summary>
public class DynamicFont : MonoBehaviour
{
	public string text = string.Empty;
	public bool dropshadow;
	public bool tridimentional;
	public TextMesh mesh;
	TextMesh shadow;
	string shown;

	public static DynamicFont SetUp(bool tridimentional, int fontid, int align, int sort, Vector2 size, Transform parent, Vector2 position)
	{
		return SetUp(string.Empty, tridimentional, false, fontid, align, sort, size, parent, position, Color.white);
	}

	public static DynamicFont SetUp(string text, bool tridimentional, bool center, int fontid, int align, int sort, Vector2 size, Transform parent, Vector3 position, Color color)
	{
		DynamicFont d = new GameObject("DynamicFont").AddComponent<DynamicFont>();
		d.tridimentional = tridimentional;
		d.transform.parent = parent;
		d.transform.localPosition = position;
		d.transform.localEulerAngles = Vector3.zero;
		d.transform.localScale = new Vector3(size.x, size.y, 1f);
		d.mesh = d.gameObject.AddComponent<TextMesh>();
		if (MainManager.fonts != null && fontid >= 0 && fontid < MainManager.fonts.Length)
		{
			d.mesh.font = MainManager.fonts[fontid];
		}
		d.mesh.anchor = center || align == 1 ? TextAnchor.MiddleCenter : TextAnchor.LowerLeft;
		d.mesh.color = color;
		MeshRenderer r = d.GetComponent<MeshRenderer>();
		if (r != null)
		{
			r.sortingOrder = sort;
		}
		d.text = text;
		d.Refresh();
		return d;
	}

	void LateUpdate()
	{
		if (shown != text || (dropshadow && shadow == null))
		{
			Refresh();
		}
	}

	/// <summary>
	/// Shows text; the label sits on the world layer when tridimentional, else on the UI layer.
	/// </summary>
	void Refresh()
	{
		gameObject.layer = tridimentional ? 0 : 5;
		shown = text;
		mesh.text = text;
		if (dropshadow)
		{
			if (shadow == null)
			{
				shadow = new GameObject("Shadow").AddComponent<TextMesh>();
				shadow.transform.parent = transform;
				shadow.transform.localPosition = new Vector3(0.05f, -0.05f, 0.01f);
				shadow.transform.localEulerAngles = Vector3.zero;
				shadow.transform.localScale = Vector3.one;
				shadow.font = mesh.font;
				shadow.anchor = mesh.anchor;
				shadow.color = Color.black;
				shadow.gameObject.layer = gameObject.layer;
			}
			shadow.text = text;
		}
	}
}
