using System.Collections;
using UnityEngine;

public partial class MainManager : MonoBehaviour
{
    /// <summary>
    /// A text in a given font and line break, with the dialogue box when dialogue is set, placed
    /// at the box's default spot (no position, camera offset or parent) at normal size.
    /// </summary>
    public static IEnumerator SetText(string text, int fonttype, float? linebreak, bool dialogue)
    {
        instance.StartCoroutine(SetText(text, fonttype, linebreak, dialogue, false, Vector3.zero, Vector3.zero, Vector2.one, null, null));
        yield return null;
    }

    /// <summary>
    /// Clears the texts under parent: every pooled letter goes back to the pool, then, with
    /// destroy, the "Text" holders under it are destroyed. Without destroy only the letters are
    /// released, for callers that destroy the parent themselves.
    /// </summary>
    public static void DestroyText(Transform parent, bool destroy = true)
    {
        TextMesh[] letters = parent.GetComponentsInChildren<TextMesh>(true);
        for (int i = 0; i < letters.Length; i++)
        {
            if (letters[i].tag == "Letter")
            {
                DisableLetter(letters[i]);
            }
        }
        if (destroy)
        {
            for (int i = parent.childCount - 1; i >= 0; i--)
            {
                if (parent.GetChild(i).tag == "Text")
                {
                    Destroy(parent.GetChild(i).gameObject);
                }
            }
        }
    }

    /// <summary>
    /// Returns a letter to the pool: empty text (what GetEmptyLetter looks for), no effects, out
    /// of its text so that destroying the text keeps the letter.
    /// </summary>
    public static void DisableLetter(TextMesh letter)
    {
        letter.text = string.Empty;
        FontEffects[] effects = letter.GetComponents<FontEffects>();
        for (int i = 0; i < effects.Length; i++)
        {
            Destroy(effects[i]);
        }
        DialogueAnim[] anims = letter.GetComponents<DialogueAnim>();
        for (int i = 0; i < anims.Length; i++)
        {
            Destroy(anims[i]);
        }
        letter.transform.parent = null;
        letter.transform.localScale = Vector3.one;
    }

    /// <summary>
    /// A new pooled letter: a TextMesh on the UI layer, tagged "Letter", with no text yet.
    /// SetLetter gives it font, place and colour when it is used.
    /// </summary>
    public static TextMesh NewLetter(string name)
    {
        GameObject obj = new GameObject("Letter " + name);
        obj.tag = "Letter";
        obj.layer = 5;
        obj.AddComponent<MeshRenderer>();
        TextMesh letter = obj.AddComponent<TextMesh>();
        letter.text = string.Empty;
        letter.anchor = TextAnchor.LowerLeft;
        return letter;
    }

    /// <summary>
    /// The expansion every dialogue page gets before its first character is read: |sstring,N| and
    /// |menu,N[,mode]| become their text (the same expansion line wrapping uses).
    /// </summary>
    static void GlobalCommand(ref string text)
    {
        text = ReplaceFunctions(text);
    }

    /// <summary>
    /// Language 3 is the one written without spaces (its lines are not wrapped and it has its own
    /// font), and its dialogue gets the larger size and slower speed.
    /// </summary>
    public static bool AsianLang()
    {
        return languageid == 3;
    }
}
