/*
 * Gives every scene material on the outline shader, except the fakelight material, a black colour
 * and an outline width. Direct children of mainmesh get twice baseoutline, and other renderers
 * scale it by their local scale. SetUp must run before Start to affect the first pass.
 */
using UnityEngine;

public class CheckOutlines : MonoBehaviour
{
    public Transform mainmesh;
    public float baseoutline = 20;
    public void SetUp(Transform mesh, float outline)
    {
        baseoutline = outline;
        mainmesh = mesh;
    }
    void Start()
    {
        MeshRenderer[] rend = FindObjectsOfType<MeshRenderer>();
        for (int i = 0; i < rend.Length; i++)
        {
            for (int j = 0; j < rend[i].materials.Length; j++)
            {
                if (rend[i].materials[j].shader == MainManager.outlinemain.shader && rend[i].materials[j] != MainManager.fakelight)
                {
                    rend[i].materials[j].color = Color.black;
                    if (rend[i].transform.parent != mainmesh)
                    {
                        // Scale (1,1,1) has magnitude about 1.73, giving about 0.87 times
                        // baseoutline.
                        rend[i].materials[j].SetFloat("_Outline", rend[i].gameObject.transform.localScale.magnitude/2 * baseoutline);
                    }
                    else
                    {
                        rend[i].materials[j].SetFloat("_Outline", baseoutline * 2);
                    }
                }
            }

        }
    }
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.O)&&Application.isEditor)
        {
            Start();
        }
    }
}
