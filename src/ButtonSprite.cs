using UnityEngine;

/// <summary>
/// An on-screen input button icon: the key's base sprite with its key name on it, and optional
/// text beside it.
/// </summary>
public class ButtonSprite : MonoBehaviour
{
	public SpriteRenderer basesprite;
	public int button;
	public bool shrunkkey;
	public bool tridimentional;
	TextMesh keytext;
	Vector3? unparented;
	Vector3 setscale;

	public ButtonSprite SetUp(int button, int controltype, string text, Vector3 position, Vector3 scale, int sort, Transform parent)
	{
		return SetUp(button, controltype, text, position, scale, sort, parent, Color.white);
	}

	public ButtonSprite SetUp(int button, int controltype, string text, Vector3 position, Vector3 scale, int sort, Transform parent, Color color)
	{
		this.button = button;
		if (parent != null)
		{
			transform.parent = parent;
		}
		else
		{
			// The caller parents it afterwards: Start takes the position and scale as local ones.
			unparented = position;
			setscale = scale;
		}
		transform.localPosition = position;
		transform.localScale = scale;
		transform.localEulerAngles = Vector3.zero;
		if (!tridimentional)
		{
			gameObject.layer = 5;
		}
		basesprite = gameObject.AddComponent<SpriteRenderer>();
		basesprite.sortingOrder = sort;
		basesprite.color = color;
		keytext = new GameObject("Key").AddComponent<TextMesh>();
		keytext.transform.parent = transform;
		keytext.transform.localPosition = new Vector3(0f, 0f, -0.1f);
		keytext.transform.localEulerAngles = Vector3.zero;
		keytext.anchor = TextAnchor.MiddleCenter;
		keytext.text = button > -1 ? InputIOManager.InputIO.KeyboardString(button) : string.Empty;
		keytext.gameObject.layer = gameObject.layer;
		if (!string.IsNullOrEmpty(text))
		{
			StartCoroutine(MainManager.SetText(text, new Vector3(0.6f, 0f, 0f), transform));
		}
		return this;
	}

	void Start()
	{
		if (unparented != null)
		{
			transform.localPosition = unparented.Value;
			transform.localScale = setscale;
		}
	}

	/// <summary>
	/// A shrunk key (a long key name) draws its name smaller.
	/// </summary>
	void LateUpdate()
	{
		if (keytext != null)
		{
			keytext.transform.localScale = Vector3.one * (shrunkkey ? 0.6f : 1f);
		}
	}
}
