/*
 * Reparents to the battle map if one exists, else to the field map, then tints and throws each
 * piece with random spin and bounce. After 60 ticks it fades both materials of every renderer to
 * clear over 60 more ticks, then destroys itself.
 */
using UnityEngine;

public class CrackRockBreak : MonoBehaviour
{
    public Color initialcolor;
    Renderer[] r;
    float alpha = 60;
    float timer = 60;
    
    void Start()
    {
        transform.parent = (MainManager.battle != null && MainManager.battle.battlemap != null) ? MainManager.battle.battlemap.transform : MainManager.map.transform;
        r = GetComponentsInChildren<Renderer>();
        Rigidbody[] rb = GetComponentsInChildren<Rigidbody>();
        for (int i = 0; i < rb.Length; i++)
        {
            // Renderers are indexed by rigidbody position, so each piece needs both in matching
            // order.
            r[i].material.color = initialcolor;
            rb[i].AddTorque(MainManager.RandomVector(0.5f));
            rb[i].velocity = MainManager.RandomItemBounce(3, 5);
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (timer > 0)
        {
            timer -= MainManager.TieFramerate(1);
        }
        else if (alpha>0)
        {
            for (int i = 0; i < r.Length; i++)
            {
                // At alpha 30 the blend is 0.5, halfway to clear.
                r[i].materials[0].color = Color.Lerp(initialcolor, Color.clear, 1 - alpha / 60);
                r[i].materials[1].color = Color.Lerp(Color.black, Color.clear, 1 - alpha / 60);
            }
            alpha -= MainManager.TieFramerate(1);
        }
        else
        {
            Destroy(gameObject);
        }
        
    }
}
