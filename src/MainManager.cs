/*
 * A single MainManager component holds the game's shared state: static references to cameras, map,
 * player, battle and menus, numeric limits, and per-save fields such as money, flags and party
 * data. Start forces invariant number formatting, registers this object as instance and launches
 * LoadEverything, which keeps the StartMenu disabled while it adds an EventControl, waits for
 * LoadEssentials, applies language or saved settings, sets full-resolution rendering and passes
 * every font through SetText. SetRenderTexture and RefreshRenderTex switch the main camera between
 * drawing straight to the screen and drawing into a smaller texture that a GUI quad shows.
 * LoadEntityData turns a comma-separated text asset into one record per AnimIDs entry, and
 * EndMiniGame restores the camera and rendering after a minigame and stores its score.
 */
using InputIOManager;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

public partial class MainManager : MonoBehaviour
{
    public static string[] languagehelp;
    /// <summary>
    /// Eight colours, looked up by index, so appending keeps existing indexes valid.
    /// </summary>
    public Color[] textcolors = { Color.black, Color.red, Color.green, Color.blue, Color.white, Color.gray, Color.yellow, new Color(0.35f, 0.35f, 0.35f) };
    public Color[] charcolor = new Color[]{Color.yellow,Color.green,new Color(0,0.75f,0.9f,1)};
    public Color[] questcolors = { Color.green, Color.yellow, Color.red };
	public static MainManager instance;
    public static MapControl map;
    public static Camera GUICamera;
    public static Camera MainCamera;
    public static PlayerControl player;
    public static BattleControl battle;
	public SpriteRenderer cursor,blinker,switchicon;
    public static Coroutine transition, hudmovement, musiccoroutine;
	//constants
	public const int totalenemies = 4;
    public const int flaglimit = 10;
    /// <summary>
    /// Also used as column index 20 in LoadEntityData, so changing this value moves the column that
    /// freezeflipoffset.y is read from.
    /// </summary>
    public const int diaglimit = 20;
    public const int maxdata = 10;
    public const int max9box = 5;
    public const int maxitemtypes = 1;
    public const int totalitems = 256;
    public const int moneymax = 999;
    public const int hpmax = 999;
    public const int tpmax = 99;
    public const int regionalammount = 100;
    public const int maxdamage = 99;
    public const int chargelimit = 3;
    public const int maxfpsv = 2;
    public const int saveslots = 3;
    public const int maxletters = 500;
    public const int itemtime = 600;
    /// <summary>
    /// Also used as column index 27 in LoadEntityData, so changing this value moves the column that
    /// noshadow is read from.
    /// </summary>
    public const int levelcap = 27;
    public const int maxletterprompt = 4;
    public const int lowhp = 4;
    public const int defaultpartqueue = 3000;
    public const int beehs = 5000;
    public const int mkhs = 9500;
    public const float kerning = -2f;
    public const float lineheight = 0.7f;
    public const float spacing = 0.3f;
    public const float punctuationdelay = 0.15f;
    public const float defaultcamspeed = 0.1f;
    public const float defaultcamoffsetspeed = 0.1f;
    public const float defaultcamanglespeed = 0.1f;
    public const float letterfixer = 0.07f;
    public const float wordmulti = 25;
    public int tp, tpt, maxtp, basetp, partyexp;
    public static Vector2[] leafpos;
    public int areaid, insideid, option, maxoptions;
    public static int saveslot;
    public bool prompt, pause, minipause, message, waitinput;
    public int maxitems;
    public static Vector2 listpos;
    public int money;
    public int bp, maxbp;
    public static int lastsoundid;
    public int promptpick;
    public static EventControl events;
    public CardGame cardgame;
    public int battlestage;
    public int moneyt;
    public int[] flagvar;
    public bool[] flags, regionalflags, crystalbflags;
    public bool[,] librarystuff;
    public string[] flagstring;
    public Vector3 camoffset, camangleoffset, camoffset2;
    public Vector3[] vectorflags;
    public Vector3? camtargetpos;
    public static Vector3 tempcamangleoffset, tempcamoffset, screenshake, tempmaplp, tempmapln;
    public static Vector3? tempcampos;
    public static Transform tempcamtarget;
    public static Transform gamemonitor;
    public int[] promptpointers;
    public static Transform listdescbox;
    public static bool notextbacktrack, listdesc, noskip;
    public bool inbattle, skiptext, started, intransition, inlist, inevent;
    public bool overridefollower, hudstats, numberprompt, speedup;
    public static bool listsell;
    public static bool joystick;
    public static bool stickholdx, stickholdy;
    public bool camanglechange, changecamspeed;
    public static bool fullscreen, lowshadows, lowtexture, halt, nowindeffect;
    public static bool listcanceled, battleresult;
    public static int lastinside;
    public static int lastitemuser;
    public static int storeid;
    public static int listcancel, listcursor, listtype, joyid, musicchannel;
    public static int listoption;
    private static int lastmusic;
    public static int downsample;
    public static int resolutionindex;
    public static int listlow, listmax, listammount;
    public static int listY;
    public static int? listredirect;
    public static bool savelastlist;
    public static float lasttextcenter, textwidth;
    public static GameObject maintextbox;
    //pauseMenu
    public static PauseMenu pausemenu;
    public static bool battlelossevent;
    public static int[] listvar;
    public static float tempcamspeed;
    public float hudcooldown;
    public float camspeed;
    public static bool battlefled;
    public static bool battlenoexp;
    public static bool haltbattleload;
    public static bool battleenemyfled;
    public float showmoney, discoveryhud;
    public float globalcooldown;
    public float camoffsetspeed;
    public float camanglespeed;
    public static bool forcecontrollerupdate;
    public float inputcooldown;
    public bool isholdingskip;
    public static bool benchmark;
    public bool firstbattleaction;
    public bool itempicked;
    public static bool keepmusicafterbattle;
    public int letterprompt = -1;
    public static bool mashcommandalt;
    public static Shader fakelight, shadowcaster;
    private static TextMesh[] letterpool;
    public static Font[] fonts;
    public static Material[] fontmat;
    /// <summary>
    /// Starts as the identity order of the three party slots.
    /// </summary>
    public int[] partyorder = { 0, 1, 2 };
    public BattleData[] playerdata;
    public int partylevel = 1;
    public int neededexp = 100;
    public static int[] discoveryicons;
    public static int[] achiveicons;
    public static float framestep;
    private static SpriteRenderer[] letterbox, hudsprites;
    public List<BattleData> reserveplayers;
    public int maxstorage = 35;
    public static int[] badgeorder, musicids;
    public static int[,] libraryorder,recipedata,termacadeprize;
    public static Material spritemat, holosprite, spritematlit, spritedefaultunity, grayscale, outlinemain, Main3D, Fade3D, mainPlane, fadePlane, windShader,emptymat;
    public static PhysicMaterial defaultpmat;
    private static int[][] questchecks;
    private static float[] hudvalue;
    public static string[] menutext, enemynames, commondialogue, commandhelptext, areanames, musicnames;
    public static string[,] skilldata, badgedata, boardquestdata, enemydata;
    public static string[,,] itemdata, librarydata;
    public static Sprite[] guisprites, cursorsprite, grasssprite, leafsprites, battlemessage,librarysprites;
    public Sprite[] joybuttons, joybuttonsps, dynamicfont, conditionsprites, projectilepsrites;
    public static Sprite shadowsprite;
    private static Sprite[] textboxsprites;
    public static Sprite[,] itemsprites;
    public List<int>[] items;
    public List<int>[] boardquests, badgeshops, avaliablebadgepool;
    public List<int> extrafollowers, lastdefeated;
    public List<int[]> badges, samiramusics, statbonus;
    public Color[] menucolors;
    public Transform camtarget, promptbox, globalcamdir, texttail, tailtarget, itemlist, npromptholder, questboardobj, discoverymessage;
    public Transform[] hud;
    public Transform[] transitionobj;
    private DynamicFont[] hudfont;
    private static char[] letters;
    public NPCControl boardcaller;
    public static ParticleSystem hitpart, deathpart;
    private static List<string> diagstring;
    private static int currentdialogue;
    private RenderTexture rtex;
    private static bool joytest;
    public static AudioSource[] sounds, music;
    private static AudioClip[] asounds, dsounds, msounds;
    private static AudioSource bleeps;
    private static Texture[] parttex;
    private static Sprite[] spritepart;
    private static GameObject[] partfab;
    /// <summary>
    /// False while LoadEverything runs and true once it finishes; because it is static it keeps its
    /// value across scene loads, so a later Start skips InputIO.StartUp.
    /// </summary>
    public static bool basicload;
    public static Entity_Data[] endata;
    public int[,] enemyencounter;
    public int[] prizeflags;
    public int[] prizeids;
    public int[] prizeenemyids;
    public int clocksec, clockmin, clockhour;
    private float clockfraction;
    public static bool timeddemo;
    private int demotimer;
    public static bool debugenalbed;
    private Transform textbox;
    private static string tempdiag;
    private static float linebr, fontdsize;
    private static int fontdtype;
    private static bool backtracking;
    public static Coroutine templetter;
    public int inmusicrange = -1;
    public static float[][] musicloop;
    public int entitytouchevent = -1;
    public int[] multilist;
    //distance music stuff
    public const float distancemultiplier = 1;
    public const float holdkeytime = 7f;
    private const float colormultiplier = 2f;
    public const float defaultcolorspeed = 5.9f;

    public const float defaultsounddistance = 25f;
    /// <summary>
    /// During start-up this also holds the LoadEssentials coroutine, and LoadEverything waits until
    /// it is set back to null.
    /// </summary>
    public static Coroutine chaptername;
    private static List<string[]> define;
    private static Vector3 camposshake;
    public static bool monoaudio;

    private void Start() 
    {
        // The game's data and text commands write decimals with a point, whatever the system's locale.
        CultureInfo.DefaultThreadCurrentCulture = CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        // InputIO.StartUp runs only while the basic load has not yet completed.
        if (!basicload) 
        {
            InputIOManager.InputIO.StartUp();
        }
        // Restores normal game speed each time this component starts.
        Time.timeScale = 1;
        MainCamera = Camera.main;
        musicresume = -1;
        // Must be assigned before LoadEverything starts, because that static coroutine reaches
        // every instance member through this field.
        instance = this;
        StartCoroutine(LoadEverything());
        if (!InputIO.IsEditor)
        {
            Debug.Log(Application.version);
        }
    }
    private void FontSet()
    {
        //string of all fonts while in game
        string completestring = string.Empty;

        // For each font the string gets a font switch tag followed by all LetterPrompt assets;
        // with two fonts it is "|font,0|" + LetterPrompt0..3 + "|font,1|" + LetterPrompt0..3.
        for (int i = 0; i < fonts.Length; i++) 
        {
            completestring += "|font," + i + "|";
            for (int j = 0; j < maxletterprompt; j++)
            {
                completestring += Resources.Load<TextAsset>("Data/LetterPrompt" + j).ToString();
            }
        }

        // The |single| prefix and the whole string go to SetText in one call, placed at
        // Vector3.back under the main camera.
        StartCoroutine(SetText("|single|" + completestring, Vector3.back, MainCamera.transform));
    }

    static IEnumerator LoadEverything()
    {
	    Application.runInBackground = true;
        StartMenu s = FindObjectOfType<StartMenu>();
        s.enabled = false;
	    Cursor.visible = false;
        MainCamera.depthTextureMode = DepthTextureMode.Depth;
        RenderSettings.ambientLight = Color.gray;
		basicload = false;
        yield return null;
        // EventControl is added one frame after Start and is available to everything loaded
        // afterwards.
        events = instance.gameObject.AddComponent<EventControl>();
        yield return null;
        chaptername = instance.StartCoroutine(instance.LoadEssentials());
        // Polls once per frame, so the load only moves on when chaptername is cleared; if nothing
        // clears it, the start menu is never re-enabled.
        while (chaptername != null)
        {
            yield return null;
        }

        yield return null;

        // A language id above -1 applies the variables for that language; otherwise the stored
        // settings are loaded through InputIO.
        if (languageid > -1)
        {
            instance.SetVariables();
        }
        else
        {
            InputIO.LoadSettings(false);
        }
        yield return null;

        // Loading always begins at full resolution (index 0), whatever downsample index was in use
        // before.
        SetRenderTexture(0);

        yield return null;

        instance.FontSet();

        yield return null;

        basicload = true;
        s.enabled = true;
        Application.runInBackground = false;
    }

    public static void SetRenderTexture(int downsampleindex)
    {
        downsample = downsampleindex;
        // Index 0 draws straight to the screen; the undo steps run only when a target texture is
        // currently set, so repeated calls with 0 do nothing.
        if (downsample == 0) 
        {
            if (MainCamera.targetTexture != null) 
            {
                MainCamera.targetTexture = null;
                MainCamera.rect = new Rect(0, 0, 1, 1);
                // The GUI quad that displays the texture is hidden and the main camera's second
                // child camera is also released from the texture.
                GUICamera.transform.GetChild(0).gameObject.SetActive(false);
                MainCamera.transform.GetChild(1).GetComponent<Camera>().targetTexture = null;
            }   
        }
        else 
        {
            GUICamera.transform.GetChild(0).gameObject.SetActive(true);
            Material gmat = GUICamera.transform.GetChild(0).GetComponentInChildren<MeshRenderer>().material;
            // Each non-zero index uses the scale factor from downsamples; a factor of 0.5 gives a
            // 960x540 texture with 24-bit depth, and the camera draws into the lower-left half of
            // its rect.
            MainCamera.rect = new Rect(0, 0, downsamples[downsample], downsamples[downsample]);
            RenderTexture rtex = new RenderTexture((int)(1920 * downsamples[downsample]), (int)(1080 * downsamples[downsample]), 24);
            // The main camera and its second child camera share the same texture, so both layers
            // end up in the one image shown on the GUI quad.
            MainCamera.transform.GetChild(1).GetComponent<Camera>().targetTexture = rtex;
            rtex.filterMode = FilterMode.Bilinear;
            MainCamera.targetTexture = rtex;
            gmat.mainTexture = rtex;
            // Must follow the texture swap so the quad's texture scale matches the new factor.
            RefreshRenderTex();
        }                
    }

    public static void RefreshRenderTex() 
    { 
        // With FXAA enabled the quad shows the whole texture (scale 1); otherwise the scale equals
        // the downsample factor, so it samples only the area the camera rect drew into.
        GUICamera.transform.GetChild(0).GetComponent<Renderer>().material.mainTextureScale = Vector2.one * (MainCamera.GetComponent<FXAA>().enabled ? 1 : downsamples[downsample]);
    }

    /// <summary>
    /// Returns false at the first entity that is not on the ground; an empty array returns true.
    /// </summary>
    public static bool AllOnGround(EntityControl[] entities)
    {
        //check to see all on the ground
        for (int i = 0; i < entities.Length; i++) {
            if (!entities[i].onground) {
                return false;
            }
        }
        //yes
        return true;
    }

    public static Entity_Data[] LoadEntityData()
    {
        // Line i of EntityValues describes the AnimIDs entry with value i, so the order of lines
        // must match the enum.
        string[] tempdata = Resources.Load<TextAsset>("Data/EntityValues").ToString().Split('\n');
        // One record is created per AnimIDs name, whether or not the file has a line for it.
        Entity_Data[] data = new Entity_Data[System.Enum.GetNames(typeof(AnimIDs)).Length];

        for (int i = 0; i < data.Length; i++)
        {
            // Entries with no matching line keep default values except bleeppitch 1, startscale
            // one and shadowsize 1, set in the else branch.
            if (i < tempdata.Length)
            {
                //split the data
                string[] splitdata = tempdata[i].Split(',');

                // Numbers parse with a decimal point because Start set the invariant culture
                // before loading.
                data[i].shadowsize = (float)System.Convert.ToDouble(splitdata[0]);
                // Each vector takes three columns written as "(x, y, z)"; a comma split gives
                // "(x", " y" and " z)", so the brackets are stripped from the first and last
                // pieces only.
                data[i].startscale = new Vector3((float)System.Convert.ToDouble(splitdata[1].Replace("(", string.Empty)), (float)System.Convert.ToDouble(splitdata[2]), (float)System.Convert.ToDouble(splitdata[3].Replace(")", string.Empty)));
                data[i].bleeppitch = (float)System.Convert.ToDouble(splitdata[4]);
                data[i].bleepid = System.Convert.ToInt32(splitdata[5]);
                data[i].ismodel = System.Convert.ToBoolean(splitdata[6]);
                data[i].modelscale = new Vector3((float)System.Convert.ToDouble(splitdata[7].Replace("(", string.Empty)), (float)System.Convert.ToDouble(splitdata[8]), (float)System.Convert.ToDouble(splitdata[9].Replace(")", string.Empty)));
                data[i].modeloffset = new Vector3((float)System.Convert.ToDouble(splitdata[10].Replace("(", string.Empty)), (float)System.Convert.ToDouble(splitdata[11]), (float)System.Convert.ToDouble(splitdata[12].Replace(")", string.Empty)));
                data[i].freezesize = new Vector3((float)System.Convert.ToDouble(splitdata[13].Replace("(", string.Empty)), (float)System.Convert.ToDouble(splitdata[14]), (float)System.Convert.ToDouble(splitdata[15].Replace(")", string.Empty)));
                data[i].freezeoffset = new Vector3((float)System.Convert.ToDouble(splitdata[16].Replace("(", string.Empty)), (float)System.Convert.ToDouble(splitdata[17]), (float)System.Convert.ToDouble(splitdata[18].Replace(")", string.Empty)));
                data[i].freezeflipoffset = new Vector3((float)System.Convert.ToDouble(splitdata[19].Replace("(", string.Empty)), (float)System.Convert.ToDouble(splitdata[diaglimit]), (float)System.Convert.ToDouble(splitdata[21].Replace(")", string.Empty)));
                string[] preloadentries = null;
                // An empty column 22 leaves preloaddata unassigned; otherwise entries are
                // separated by '?', so "a?b" gives two entries.
                if (splitdata[22].Length > 0)
                {
                    preloadentries = splitdata[22].Split('?');
                    data[i].preloaddata = new string[preloadentries.Length];
                    for (int j = 0; j < preloadentries.Length; j++)
                    {
                        data[i].preloaddata[j] = preloadentries[j];
                    }
                }
                data[i].shakeondrop = System.Convert.ToBoolean(splitdata[23]);
                data[i].diganim = System.Convert.ToBoolean(splitdata[24]);
                data[i].dontoverridejump = System.Convert.ToBoolean(splitdata[25]);
                data[i].freezenofall = System.Convert.ToBoolean(splitdata[26]);
                data[i].noshadow = System.Convert.ToBoolean(splitdata[levelcap]);
                data[i].walktype = (EntityControl.WalkType)System.Convert.ToInt32(splitdata[28]);
                data[i].basestate = System.Convert.ToInt32(splitdata[29]);
                data[i].basewalk = System.Convert.ToInt32(splitdata[30]);
                data[i].minheight = (float)System.Convert.ToDouble(splitdata[31]);
                data[i].startheight = (float)System.Convert.ToDouble(splitdata[32]);
                data[i].startbobspd = (float)System.Convert.ToDouble(splitdata[33]);
                data[i].startbobfreq = (float)System.Convert.ToDouble(splitdata[34]);
                data[i].hasiceanim = System.Convert.ToBoolean(splitdata[35]);                
                // Columns 36 to 38 are optional as a group: they are read only when a line has
                // more than 36 columns, and then all three are read.
                if (splitdata.Length > 36)
                {
                    data[i].noflyanim = System.Convert.ToBoolean(splitdata[36]);
                    data[i].forceshadow = System.Convert.ToBoolean(splitdata[37]);
                    data[i].Object = System.Convert.ToBoolean(splitdata[38]);
                }
            } else
            {
                data[i].bleeppitch = 1;
                data[i].startscale = Vector3.one;
                data[i].shadowsize = 1;
            }
        }
        return data;
    }

    public static void EndMiniGame(bool antialias, int score) 
    {        
        // Camera and rendering go back to their defaults before the antialias setting is applied,
        // since SetRenderTexture(0) changes the camera's target and rect.
        ResetCamera(true);
        SetRenderTexture(0);
        MainCamera.GetComponent<FXAA>().enabled = antialias;
        // The score is given to GetRewardTokens and also written to flagvar[0], where later code
        // can read the result of the minigame.
        GetRewardTokens(score);
        instance.flagvar[0] = score;
    }
}
