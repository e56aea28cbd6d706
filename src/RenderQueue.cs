/*
 * After a 0.1 second delay, sets the render queue of this object's Renderer materials, then
 * disables the component.
 */
using UnityEngine;

public class RenderQueue : MonoBehaviour
{
    public int[] materials;
    public int queue = 3000;
    void Start()
    {
        Invoke("Set", 0.1f);
    }

    void Set()
    {
        Renderer r = GetComponent<Renderer>();
        if(r != null)
        {
            // An empty materials list applies the queue to every material; otherwise only the
            // listed indices change.
            if (materials.Length > 0)
            {
                for (int i = 0; i < materials.Length; i++)
                {
                    r.materials[materials[i]].renderQueue = queue;
                }
            }
            else
            {
                for (int i = 0; i < r.materials.Length; i++)
                {
                    r.materials[i].renderQueue = queue;
                }
            }
        }
        // The component disables itself even when no Renderer was found.
        enabled = false;
    }
}
