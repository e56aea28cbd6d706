/*
 * Creates a child sprite that serves as a blob shadow. Each LateUpdate it casts a ray down from
 * one unit above the object, for up to 10 units, then places, scales and tilts the sprite at the
 * hit point, or hides it on a miss. Opacity is applied only in Start, so SetUp must come first for
 * it to take effect.
 */
using UnityEngine;

public class ShadowLite : MonoBehaviour
{
    SpriteRenderer shadow;
    public float shadowammount = 0.4f;
    public float shadowsize = 1f;
    // Start is called before the first frame update
    void Start()
    {
        shadow = new GameObject("shadow").AddComponent<SpriteRenderer>();
        shadow.transform.parent = transform;
        shadow.sprite = MainManager.shadowsprite;
        shadow.color = new Color(1, 1, 1, shadowammount);
        shadow.transform.localEulerAngles = new Vector3(90f, 0f, 0f);
    }

    public void SetUp(float opacity, float size)
    {
        shadowsize = size;
        shadowammount = opacity;
    }

    void LateUpdate()
    {
        Physics.Raycast(transform.position + Vector3.up, Vector3.down, out RaycastHit ray, 10f, 8192+256);
        if (ray.transform != null)
        {
            // The 0.025 lift keeps the sprite just above the ground it lands on.
            shadow.transform.position = new Vector3(transform.position.x, ray.point.y + 0.025f, transform.position.z);
            // The size shrinks linearly with height and the result is capped at magnitude 1:
            // shadowsize 0.5 at 2 units gives 0.4 per axis, which stays under the cap.
            shadow.transform.localScale = Vector3.ClampMagnitude(Vector3.one * shadowsize * Mathf.Clamp(1f - Mathf.Abs(ray.point.y - transform.position.y) / 10f, 0f, Mathf.Infinity), 1f);
            // Facing along the hit normal replaces the 90-degree tilt set in Start.
            shadow.transform.LookAt(shadow.transform.position + ray.normal);
        }
        shadow.enabled = ray.transform != null;
    }
}
