/*
 * Lays one sprite on each segment between consecutive nodes and slides it toward the next node
 * over framespeed, then snaps all of them back together to loop a conveyor. A shared step,
 * advanced on each snap, offsets each sprite's frame, and named particles fire on each snap. Start
 * must build the sprites before LateUpdate runs.
 */
using UnityEngine;

public class ConveyorSprite : MonoBehaviour
{
    public enum AnimType
    {
        AlternateEach,
        RandomEach
    }

    public AnimType type = AnimType.AlternateEach;
    public Vector3[] nodes;
    public Sprite[] sprites;
    public float framespeed;
    public string[] particle;
    public bool billboard;

    private int[] currentnode;
    private int step;
    private float timer;
    private SpriteRenderer[] obj;
    void Start()
    {
        // One sprite per segment, so a single node gives none.
        obj = new SpriteRenderer[nodes.Length-1];
        for (int n = 0; n < obj.Length; n++)
        {
            obj[n] = MainManager.NewSpriteObject(nodes[n], transform, GetSprite(n));
            if (billboard)
            {
                obj[n].gameObject.AddComponent<FaceCamera>().billboard = true;
            }
            
        }
    }

    Sprite GetSprite(int id)
    {
        if (type == AnimType.AlternateEach)
        {
            // Clamps the index to the last sprite, e.g. two sprites and id 3 give sprites[1].
            if (id >= sprites.Length-1)
            {
                id = sprites.Length-1;
            }
            return sprites[id];
        }
        else if (type == AnimType.RandomEach)
        {
            return sprites[Random.Range(0, sprites.Length)];
        }
        return null;
    }

    Vector3 NextNode(int id)
    {
        id++;
        // LateUpdate passes at most nodes.Length-2, so the wrap is never reached from there.
        if (id >= nodes.Length)
        {
            return nodes[0];
        }
        else
        {
            return nodes[id];
        }
    }

    void LateUpdate()
    {
        for (int n = 0; n < obj.Length; n++)
        {
            obj[n].transform.position = Vector3.Lerp(nodes[n], NextNode(n), timer/framespeed);
            if (sprites.Length>1)
            {
                // Shifts the frame per sprite so each one shows the frame its neighbour showed one
                // step earlier, e.g. 3 sprites, step 0, n 1 gives 2.
                int st = step - n;
                while (st < 0)
                {
                    st += sprites.Length;
                }
                obj[n].sprite = sprites[st];
            }
        }
        timer += MainManager.TieFramerate(1);
        if (timer>=framespeed)
        {
            step++;
            // Wrapping at sprites.Length keeps step a valid frame, so st lands in range once its
            // own wrap runs.
            if (step >= sprites.Length)
            {
                step = 0;
            }
            timer = 0;
            if (particle != null)
            {
                for (int i = 0; i < particle.Length; i++)
                {
                    // Names of one character or fewer are skipped, and each entry plays at the
                    // node of the same index.
                    if (particle[i].Length > 1)
                    {
                        MainManager.PlayParticle(particle[i], nodes[i]);
                    }
                }
            }
        }
    }
    
}
