using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public partial class MainManager : MonoBehaviour
{
    #region Boot
    // Party slots the HUD has panels for; after them come the TP panel and the money panel.
    const int hudpartyslots = 3;

    /// <summary>
    /// Loads what the whole game shares, one part a frame: the GUI camera, the audio sources, fonts
    /// and the letter pool, particles, sprite sheets, materials and shaders, the entity table, the
    /// HUD, letterbox and fade sprite, and the data tables (the texts of language 0 until one is
    /// picked). Clears chaptername at the end, which is what LoadEverything waits for.
    /// </summary>
    IEnumerator LoadEssentials()
    {
        // The GUI camera is the boot scene's camera named GUICamera (child 0 is the screen quad
        // that the downsampled render texture is shown on).
        GUICamera = GameObject.Find("GUICamera").GetComponent<Camera>();
        globalcamdir = new GameObject("GlobalCamDir").transform;
        globalcamdir.parent = transform;
        yield return null;

        // Audio: sound channels (1 and 4 to 10 are addressed by number), the music channels and
        // the dialogue bleeps, on children of this object.
        Transform audioholder = new GameObject("Audio").transform;
        audioholder.parent = transform;
        sounds = new AudioSource[16];
        for (int i = 0; i < sounds.Length; i++)
        {
            sounds[i] = audioholder.gameObject.AddComponent<AudioSource>();
            sounds[i].playOnAwake = false;
            sounds[i].volume = soundvolume;
        }
        music = new AudioSource[2];
        musicids = new int[music.Length];
        for (int i = 0; i < music.Length; i++)
        {
            music[i] = audioholder.gameObject.AddComponent<AudioSource>();
            music[i].playOnAwake = false;
            music[i].loop = true;
            music[i].volume = 0;
            musicids[i] = -1;
        }
        bleeps = audioholder.gameObject.AddComponent<AudioSource>();
        bleeps.playOnAwake = false;
        bleeps.volume = bleepvolume;
        yield return null;

        // Fonts 0 to 3 (3 is the font of language 3) with their materials, and an empty pool of
        // letters that GetEmptyLetter fills as texts need them.
        fonts = new Font[maxletterprompt];
        fontmat = new Material[fonts.Length];
        for (int i = 0; i < fonts.Length; i++)
        {
            fonts[i] = Resources.Load<Font>("Fonts/Font" + i);
            fontmat[i] = Resources.Load<Material>("Materials/Font" + i);
        }
        letterpool = new TextMesh[maxletters];
        yield return null;

        // The hit sparks and the death smoke every entity shares.
        hitpart = new GameObject("HitPart").AddComponent<ParticleSystem>();
        hitpart.transform.parent = transform;
        deathpart = new GameObject("DeathPart").AddComponent<ParticleSystem>();
        deathpart.transform.parent = transform;
        deathpart.gameObject.AddComponent<MeshRenderer>().material = Resources.Load<Material>("Materials/DeathSmoke");
        yield return null;

        // Sprite sheets, picked by index.
        guisprites = Resources.LoadAll<Sprite>("Sprites/GUI/guisprites");
        cursorsprite = Resources.LoadAll<Sprite>("Sprites/GUI/cursor");
        battlemessage = Resources.LoadAll<Sprite>("Sprites/GUI/BattleMessage/battlemessage");
        librarysprites = Resources.LoadAll<Sprite>("Sprites/GUI/library");
        textboxsprites = Resources.LoadAll<Sprite>("Sprites/GUI/textbox");
        shadowsprite = Resources.Load<Sprite>("Sprites/Misc/shadow");
        projectilepsrites = Resources.LoadAll<Sprite>("Sprites/Objects/projectiles");
        // One row of item sprites per ItemType: items, badges, coins.
        string[] itemsheets = { "Sprites/Items/items", "Sprites/Items/badges", "Sprites/Items/coins" };
        Sprite[][] sheets = new Sprite[itemsheets.Length][];
        int itemcolumns = 0;
        for (int i = 0; i < sheets.Length; i++)
        {
            sheets[i] = Resources.LoadAll<Sprite>(itemsheets[i]);
            itemcolumns = Mathf.Max(itemcolumns, sheets[i].Length);
        }
        itemsprites = new Sprite[sheets.Length, itemcolumns];
        for (int i = 0; i < sheets.Length; i++)
        {
            for (int j = 0; j < sheets[i].Length; j++)
            {
                itemsprites[i, j] = sheets[i][j];
            }
        }
        // Bars: white, greyed, highlighted, and the party-wide badge bar.
        menucolors = new Color[] { Color.white, Color.gray, Color.yellow, new Color(0.5f, 0.8f, 1f, 0.75f) };
        yield return null;

        // Materials and shaders.
        spritemat = Resources.Load<Material>("Materials/SpriteMat");
        spritematlit = Resources.Load<Material>("Materials/SpriteMatLit");
        spritedefaultunity = Resources.Load<Material>("Materials/SpriteDefault");
        holosprite = Resources.Load<Material>("Materials/HoloSprite");
        grayscale = Resources.Load<Material>("Materials/Grayscale");
        outlinemain = Resources.Load<Material>("Materials/OutlineMain");
        Main3D = Resources.Load<Material>("Materials/Main3D");
        Fade3D = Resources.Load<Material>("Materials/Fade3D");
        mainPlane = Resources.Load<Material>("Materials/MainPlane");
        fadePlane = Resources.Load<Material>("Materials/FadePlane");
        windShader = Resources.Load<Material>("Materials/WindShader");
        emptymat = Resources.Load<Material>("Materials/Empty");
        fakelight = Resources.Load<Shader>("Shaders/FakeLight");
        shadowcaster = Resources.Load<Shader>("Shaders/ShadowCaster");
        defaultpmat = Resources.Load<PhysicMaterial>("Materials/Default");
        yield return null;

        endata = LoadEntityData();
        yield return null;

        // The HUD: a panel per party slot, then the TP panel and the money panel, each a panel
        // with a bobbing child holding the icon (hudsprites) and the number (hudfont). Panels
        // rest at the top (the money panel at the bottom) and RefreshHUD slides them in and out.
        hud = new Transform[hudpartyslots + 2];
        hudsprites = new SpriteRenderer[hud.Length];
        hudfont = new DynamicFont[hud.Length];
        hudrest = new Vector3[hud.Length];
        for (int i = 0; i < hud.Length; i++)
        {
            bool moneypanel = i == hud.Length - 1;
            hudrest[i] = moneypanel ? new Vector3(6.5f, -4.3f, 10) : new Vector3(-7.5f + i * 3f, 4.3f, 10);
            hud[i] = NewUIObject("HUD" + i, GUICamera.transform, hudrest[i]).transform;
            Transform bob = NewUIObject("Bob", hud[i], Vector3.zero).transform;
            // Party icons are guisprites 5 + slot, the TP icon 28, the money icon the first coin.
            Sprite icon = moneypanel ? itemsprites[(int)ItemType.Coin, 0] : i < hudpartyslots ? guisprites[5 + i] : guisprites[28];
            hudsprites[i] = NewUIObject("Icon", bob, Vector3.zero, Vector3.one, icon, 5).GetComponent<SpriteRenderer>();
            hudfont[i] = DynamicFont.SetUp(false, 0, 0, 6, Vector2.one * 0.6f, bob, new Vector2(0.5f, -0.2f));
            hudfont[i].dropshadow = true;
        }
        hudcooldown = 0;

        // The cinematic bars (top and bottom), clear until an event fades them in, and the
        // screen fade sprite in front of everything.
        Sprite solid = Resources.Load<Sprite>("Sprites/GUI/solid");
        letterbox = new SpriteRenderer[2];
        for (int i = 0; i < letterbox.Length; i++)
        {
            letterbox[i] = NewUIObject("Letterbox" + i, GUICamera.transform, new Vector3(0, i == 0 ? 5.5f : -5.5f, 10), new Vector3(40, 2, 1), solid, 50).GetComponent<SpriteRenderer>();
            letterbox[i].color = Color.clear;
        }
        transitionobj = new Transform[1];
        SpriteRenderer fade = NewUIObject("Transition", GUICamera.transform, new Vector3(0, 0, 15), new Vector3(40, 25, 1), solid, 100).GetComponent<SpriteRenderer>();
        fade.color = new Color(0, 0, 0, 0);
        transitionobj[0] = fade.transform;
        yield return null;

        // Achievements are the seven progress marks; each shows its progress icon.
        achiveicons = (int[])StartMenu.psprite.Clone();

        LoadTables();
        LoadLanguageTables();
        yield return null;

        chaptername = null;
    }

    /// <summary>
    /// The state a new game starts from, with the texts of the picked language: no flags, empty
    /// inventory, badges, quests and library, and the three party members (true ids 0, 1 and 2)
    /// at level 1 with their base stats and the skills of that level.
    /// </summary>
    public void SetVariables()
    {
        LoadLanguageTables();

        flags = new bool[700];
        flagvar = new int[65];
        flagstring = new string[15];
        for (int i = 0; i < flagstring.Length; i++)
        {
            flagstring[i] = string.Empty;
        }
        regionalflags = new bool[regionalammount];
        crystalbflags = new bool[50];
        librarystuff = new bool[librarylimit.Length, totalitems];
        enemyencounter = new int[Enum.GetNames(typeof(Enemies)).Length, 2];

        // Item pockets: items, key items, storage. Quest lists: open, taken, done. Two badge
        // shops, each with its pool of badges still to stock.
        items = NewLists(3);
        boardquests = NewLists(3);
        badgeshops = NewLists(2);
        avaliablebadgepool = NewLists(2);
        badges = new List<int[]>();
        samiramusics = new List<int[]>();
        statbonus = new List<int[]>();
        extrafollowers = new List<int>();
        lastdefeated = new List<int>();

        partylevel = 1;
        partyexp = 0;
        neededexp = 100;
        basetp = 10;
        tp = basetp;
        maxtp = basetp;
        bp = 3;
        maxbp = 3;
        money = 0;
        maxitems = 10;
        maxstorage = 35;
        clockhour = 0;
        clockmin = 0;
        clocksec = 0;
        areaid = 0;
        insideid = -1;

        partyorder = new int[] { 0, 1, 2 };
        playerdata = new BattleData[partyorder.Length];
        for (int i = 0; i < playerdata.Length; i++)
        {
            playerdata[i].trueid = partyorder[i];
            playerdata[i].animid = partyorder[i];
            playerdata[i].entityname = menutext[46 + partyorder[i]];
            playerdata[i].basehp = 5;
            playerdata[i].hp = 5;
            playerdata[i].baseatk = 1;
            playerdata[i].basedef = 0;
            playerdata[i].condition = new List<int[]>();
            playerdata[i].delayedcondition = new List<int>();
            playerdata[i].weakness = new List<BattleControl.AttackProperty>();
        }
        ApplyBadges();
        RefreshSkills();
        RefreshHUDValues();
    }

    static List<int>[] NewLists(int count)
    {
        List<int>[] lists = new List<int>[count];
        for (int i = 0; i < count; i++)
        {
            lists[i] = new List<int>();
        }
        return lists;
    }
    #endregion
}
