/*
 * Animates a prompt option made of child TextMesh letters, highlighting it while
 * MainManager.instance.option equals the id passed to SetUp. SetUp has to run before Start,
 * because Start reads the underline flag to decide whether to build an underscore object under
 * each letter. Start caches each letter's TextMesh, renderer and rest position. FixedUpdate then
 * either bobs the letters and shows the underscores or tints them red, or restores the rest
 * positions and hides the underscores or tints them black.
 */
using UnityEngine;

public class PromptAnim : MonoBehaviour
{
    int option;
    bool underline;
    Vector2[] letterpos;
    TextMesh[] underscore;
    TextMesh[] lettersprite;
    MeshRenderer[] m;
    MeshRenderer[] lm;
    public void SetUp(int selectid, bool underlines)
    {
        option = selectid;
        underline = underlines;
    }

    void Start()
    {
        // Every array is sized by the child count, so each child must carry a TextMesh, and with
        // underlines its text must be non-empty for text[0].
        letterpos = new Vector2[transform.childCount];
        lettersprite = new TextMesh[transform.childCount];
        lm = new MeshRenderer[lettersprite.Length];
        if (underline)
        {
            underscore = new TextMesh[transform.childCount];
            m = new MeshRenderer[underscore.Length];
        }

        for (int i = 0; i < transform.childCount; i++)
        {
            lettersprite[i] = transform.GetChild(i).GetComponent<TextMesh>();
            lm[i] = lettersprite[i].GetComponent<MeshRenderer>();
            letterpos[i] = lettersprite[i].transform.localPosition;


            if (underline)
            {
                underscore[i] = new GameObject().AddComponent<TextMesh>();
                MainManager.SetFont(underscore[i], 0);
                underscore[i].gameObject.layer = 5;
                underscore[i].transform.parent = transform.GetChild(i);
                // The underscore sits half a unit left of and two units below the letter's origin,
                // anchored at its lower-left corner.
                underscore[i].transform.localPosition = new Vector3(-0.5f, -2f);
                underscore[i].transform.localEulerAngles = Vector3.zero;
                underscore[i].anchor = TextAnchor.LowerLeft;
                // The width is the letter's offset times three, with a floor of 0.75: an offset of
                // 0.2 gives 0.6, raised to 0.75, while 0.4 gives 1.2.
                underscore[i].transform.localScale = new Vector3(Mathf.Clamp(MainManager.GetLetterOffset(lettersprite[i].text[0], 0, 1f) * 3f, 0.75f, Mathf.Infinity), 1f, 1f);
                underscore[i].color = Color.red;
                m[i] = underscore[i].GetComponent<MeshRenderer>();
                // Copying the letter's sorting order draws the underscore at the same sorting
                // depth as its letter.
                m[i].sortingOrder = lettersprite[i].GetComponent<MeshRenderer>().sortingOrder;
                m[i].material.color = underscore[i].color;
            }
        }
    }

    void FixedUpdate()
    {
        for (int i = 0; i < transform.childCount; i++)
        {
            if (MainManager.instance.option == option)
            {
                // Shifting the phase by the index i staggers the letters into a wave; the sine is
                // divided by 20, so each letter moves at most 0.05 units up or down.
                lettersprite[i].transform.localPosition = new Vector2(letterpos[i].x, letterpos[i].y + Mathf.Sin((Time.time + i) * 5f) / 20f);
                if (underline)
                {
                    // This resets every underscore, not only the one under letter i, on each pass
                    // of the outer loop.
                    for (int h = 0; h < underscore.Length; h++)
                    {
                        underscore[h].text = "_";
                    }
                }
                else
                {
                    lm[i].material.color = Color.red;
                }
            }
            else
            {
                lettersprite[i].transform.localPosition = letterpos[i];
                if (underline)
                {
                    for (int h = 0; h < underscore.Length; h++)
                    {
                        underscore[h].text = string.Empty;
                    }
                }
                else
                {
                    lm[i].material.color = Color.black;
                }
            }
            // The TextMesh color follows the material color, so in underline mode the text keeps
            // whatever color its material already has.
            lettersprite[i].color = lm[i].material.color;
        }
    }
}
