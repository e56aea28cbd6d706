using System;
using System.Collections;
using UnityEngine;

public partial class MainManager : MonoBehaviour
{
    #region UI objects
    /// <summary>
    /// An empty object on the UI layer at a local position under parent; a null parent is the GUI
    /// camera.
    /// </summary>
    public static GameObject NewUIObject(string name, Transform parent, Vector3 position)
    {
        Transform obj = NewChild(name, parent != null ? parent : GUICamera.transform);
        obj.localPosition = position;
        obj.gameObject.layer = 5;
        return obj.gameObject;
    }

    /// <summary>
    /// A UI sprite: the object of the short form with a SpriteRenderer of this sprite, scale and
    /// sorting order.
    /// </summary>
    public static GameObject NewUIObject(string name, Transform parent, Vector3 position, Vector3 scale, Sprite sprite, int sortorder = 0)
    {
        GameObject obj = NewUIObject(name, parent, position);
        obj.transform.localScale = scale;
        SpriteRenderer s = obj.AddComponent<SpriteRenderer>();
        s.sprite = sprite;
        s.sortingOrder = sortorder;
        return obj;
    }

    /// <summary>
    /// A one-pixel sprite tinted with color at a world position. pixelsperunit sets its size (1 is
    /// one unit, 0.01 is a hundred) and pivot the point it is placed by.
    /// </summary>
    public static SpriteRenderer NewSolidColor(string name, Color color, float pixelsperunit, Vector3 position, Vector2 pivot)
    {
        Texture2D tex = new Texture2D(1, 1);
        tex.SetPixel(0, 0, Color.white);
        tex.Apply();
        SpriteRenderer s = new GameObject(name).AddComponent<SpriteRenderer>();
        s.sprite = Sprite.Create(tex, new Rect(0, 0, 1, 1), pivot, pixelsperunit);
        s.color = color;
        s.transform.position = position;
        return s;
    }

    /// <summary>
    /// Empties a transform. Pooled letters go back to the pool, everything else is destroyed.
    /// </summary>
    public static void DestroyAllChildren(Transform parent)
    {
        DestroyText(parent, false);
        for (int i = parent.childCount - 1; i >= 0; i--)
        {
            Destroy(parent.GetChild(i).gameObject);
        }
    }

    public static Transform Create9Box(Vector3 position, Vector2 size, int type, int sortorder)
    {
        return Create9Box(position, size, type, sortorder, Color.white, true);
    }

    /// <summary>
    /// Redraws a list with the position, description and sell settings of the last SetUpList.
    /// </summary>
    public static void ShowItemList(int type)
    {
        ShowItemList(type, defaultlistpos, listdesc, listsell);
    }
    #endregion

    #region Transitions
    /// <summary>
    /// Screen transitions on the fade sprite (transitionobj[0]). Types: 0 and 4 cover the screen
    /// with color, 1 and 5 uncover it, 2 and 3 are the battle cover and uncover (id is the map's
    /// leaf type, the sprite keeps its sort order). For the fades id is the sorting order of the
    /// sprite. speed is the share of the way done per frame. transition holds the running fade
    /// and is null once it is done.
    /// </summary>
    public static void PlayTransition(int type, int id, float speed, Color color)
    {
        if (transition != null)
        {
            instance.StopCoroutine(transition);
        }
        transition = instance.StartCoroutine(Transition(type, id, speed, color));
    }

    public static void PlayTransition(int type, int id, float speed = 0.05f)
    {
        PlayTransition(type, id, speed, Color.black);
    }

    static IEnumerator Transition(int type, int id, float speed, Color color)
    {
        SpriteRenderer sprite = GetTransitionSprite();
        bool cover = type == 0 || type == 2 || type == 4;
        if (type != 2 && type != 3)
        {
            sprite.sortingOrder = id;
        }
        sprite.gameObject.SetActive(true);
        Color start = sprite.color;
        Color target = cover ? color : new Color(color.r, color.g, color.b, 0);
        if (cover)
        {
            // A cover starts from the target tint so only the alpha fades in.
            start = new Color(color.r, color.g, color.b, start.a);
        }
        float t = 0;
        while (t < 1)
        {
            t += TieFramerate(speed);
            sprite.color = Color.Lerp(start, target, t);
            yield return null;
        }
        sprite.color = target;
        transition = null;
    }

    public static void FadeIn(float speed = 0.05f)
    {
        PlayTransition(0, 0, speed, Color.black);
    }

    public static void FadeIn(float speed, Color color)
    {
        PlayTransition(0, 0, speed, color);
    }

    public static void FadeOut(float speed = 0.05f)
    {
        PlayTransition(1, 0, speed, Color.black);
    }
    #endregion

    #region HUD
    // Where each HUD panel rests when shown (LoadEssentials records it as it builds the HUD).
    private static Vector3[] hudrest;

    /// <summary>
    /// Every frame while there is a party. The shown values (hpt, tpt, moneyt) count one step a
    /// frame toward the real ones; hud[0..n-1] are the party panels, hud[n] the TP panel and
    /// hud[n+1] the money panel, with the same index in hudfont. The panels slide in while
    /// hudcooldown is above zero (it counts down) and the money panel while showmoney is above
    /// zero; discoveryhud counts down as they do; flashed hudsprites fade back to white.
    /// </summary>
    void RefreshHUD()
    {
        for (int i = 0; i < playerdata.Length; i++)
        {
            playerdata[i].hpt = (int)Mathf.MoveTowards(playerdata[i].hpt, playerdata[i].hp, 1);
        }
        tpt = (int)Mathf.MoveTowards(tpt, tp, 1);
        moneyt = (int)Mathf.MoveTowards(moneyt, money, Mathf.Max(1, Mathf.Abs(money - moneyt) / 10));

        if (hudcooldown > 0)
        {
            hudcooldown -= framestep;
        }
        if (showmoney > 0)
        {
            showmoney -= framestep;
        }
        if (discoveryhud > 0)
        {
            discoveryhud -= framestep;
        }

        if (hud == null)
        {
            return;
        }

        int n = playerdata.Length;
        for (int i = 0; i < hud.Length; i++)
        {
            if (hud[i] == null)
            {
                continue;
            }
            bool show = i <= n ? hudcooldown > 0 : i == n + 1 && showmoney > 0;
            Vector3 target = show ? hudrest[i] : hudrest[i] + new Vector3(0, i == n + 1 ? -3 : 3);
            hud[i].localPosition = Vector3.Lerp(hud[i].localPosition, target, TieFramerate(0.2f));

            if (hudfont != null && i < hudfont.Length && hudfont[i] != null)
            {
                if (i < n)
                {
                    hudfont[i].text = playerdata[i].hpt + "/" + playerdata[i].maxhp;
                }
                else if (i == n)
                {
                    hudfont[i].text = tpt + "/" + maxtp;
                }
                else if (i == n + 1)
                {
                    hudfont[i].text = moneyt.ToString();
                }
            }
        }

        if (hudsprites != null)
        {
            for (int i = 0; i < hudsprites.Length; i++)
            {
                if (hudsprites[i] != null)
                {
                    hudsprites[i].color = Color.Lerp(hudsprites[i].color, Color.white, TieFramerate(0.1f));
                }
            }
        }
    }

    // How many progress marks have been announced as achievements this session.
    private static int achievementsgot;

    /// <summary>
    /// Runs after battles and messages. Each progress mark counted by SaveProgressIcons is one
    /// achievement, shown by its icon in achiveicons; a newly reached one is announced once.
    /// </summary>
    void CheckAchievement()
    {
        int progress = SaveProgressIcons();
        while (achievementsgot < progress)
        {
            if (achiveicons != null && achievementsgot < achiveicons.Length)
            {
                Debug.Log("Achievement " + achiveicons[achievementsgot]);
            }
            achievementsgot++;
        }
    }
    #endregion

    #region Minigame screen
    /// <summary>
    /// The GUI camera's screen quad becomes the game monitor that shows the minigame picture.
    /// </summary>
    public static void SetMonitor()
    {
        gamemonitor = GUICamera.transform.GetChild(0);
        gamemonitor.gameObject.SetActive(true);
    }

    /// <summary>
    /// The main camera draws into a portrait texture (9:16, RenderType.vertical) shown on the
    /// monitor quad. SetRenderTexture(0) undoes it.
    /// </summary>
    public static void SetRenderTexture(RenderType type)
    {
        RenderTexture rtex = new RenderTexture(608, 1080, 24);
        GUICamera.transform.GetChild(0).gameObject.SetActive(true);
        Material gmat = GUICamera.transform.GetChild(0).GetComponentInChildren<MeshRenderer>().material;
        MainCamera.rect = new Rect(0, 0, 1, 1);
        MainCamera.transform.GetChild(1).GetComponent<Camera>().targetTexture = rtex;
        rtex.filterMode = FilterMode.Bilinear;
        MainCamera.targetTexture = rtex;
        gmat.mainTexture = rtex;
    }

    /// <summary>
    /// Lists a track in the music player once it has been heard.
    /// </summary>
    public static void CheckSamira(string musicname)
    {
        int id = (int)Enum.Parse(typeof(Musics), musicname);
        int[][] list = instance.samiramusics.ToArray();
        for (int i = 0; i < list.Length; i++)
        {
            if (list[i][0] == id)
            {
                return;
            }
        }
        instance.samiramusics.Add(new int[] { id, -1 });
    }
    #endregion
}
