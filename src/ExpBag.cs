/*
 * Scales a bag sprite with the party's experience progress and adds a bounce once progress reaches
 * three quarters.
 */
using UnityEngine;

public class ExpBag : MonoBehaviour
{
    public SpriteBounce t;
    public bool overridescale;

    private void Start()
    {
        transform.parent.parent.GetChild(1).GetComponent<SkinnedMeshRenderer>().materials[1].SetFloat("_Outline", 0.1f);
    }

    private void LateUpdate()
    {
        if (!overridescale)
        {
            // Progress is partyexp / neededexp; 30 of 40 gives 0.75, so x = 0.925 and y = 1.1875,
            // and Lerp clamps, so overflowing progress stays at 1.15 by 1.25.
            float percen = (float)MainManager.instance.partyexp / (float)MainManager.instance.neededexp;
            transform.localScale = new Vector3(Mathf.Lerp(0.25f, 1.15f, percen), Mathf.Lerp(1f, 1.25f, percen), transform.localScale.z);
            if (percen >= 0.75f)
            {
                // The bounce component is added to the parent once and reused; its base scale
                // follows the bag every frame.
                if (t == null)
                {
                    t = transform.parent.gameObject.AddComponent<SpriteBounce>();
                    t.frequency = 0.01f;
                    t.maxx = 0.1f;
                    t.maxy = 1f;
                    t.speed = 20f;
                }
                t.basescale = transform.localScale;
            }
        }
    }
}
