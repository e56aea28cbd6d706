/*
 * At start, optionally tags this object NoMapColor, then tints one of its renderer's materials
 * with color.
 */
using UnityEngine;

public class MaterialColor : MonoBehaviour
{
	public Color color;
	public int materialid;
	public bool settag;

	private Renderer render;

	// Use this for initialization
	void Start ()
	{
		if (settag == true) {
			tag = "NoMapColor";
		}

		if (render == null) {
			render = GetComponent<Renderer>();
		}
		// materialid must index an existing material slot on this renderer.
		render.materials [materialid].color = color;
	}
}
