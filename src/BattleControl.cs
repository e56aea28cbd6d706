/*
 * Part of the battle controller: the per-battle state fields, plus the code that filters enemy IDs
 * and snapshots and restores the start of a battle. StartData copies the current party, flags,
 * items and encounter settings into sdata. It then schedules GetStartConditions 2.5 seconds later,
 * which records the conditions and weaknesses present at that point and retries every 0.5 seconds
 * if reading them throws. SetStartConditions later puts the recorded conditions and weaknesses
 * back onto the party and enemies, so StartData and GetStartConditions must have run first.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
public partial class BattleControl : MonoBehaviour
{
    #region Data
    Vector3 defaultcounteroffset = new Vector3(0, 1.25f);
    /// <summary>
    /// Read from MainManager.battlecampos once, when the component is created, not each battle.
    /// </summary>
    Vector3 camoffset = MainManager.battlecampos;
    Vector3 campos = Vector3.zero;
    Vector3 partymiddle = new Vector3(-4.5f, 0);
    /// <summary>
    /// Three fixed party slot positions; the middle entry is pushed back on z.
    /// </summary>
    readonly Vector3[] partypos = new Vector3[] { new Vector3(-3f, 0.1f), new Vector3(-5f, 0.1f, 1f), new Vector3(-6f, 0.1f) };
    AttackArea itemarea;
    public Pick currentaction;
    Actions currentchoice;
    public bool action;
    public bool enemy;
    public MainManager.BattleData[] enemydata;
    public MainManager.BattleData[] alldata;
    List<MainManager.BattleData> reservedata;
    MainManager.BattleData[] avaliabletargets;
    MainManager.BattleData tempslot;
    EntityControl[] partyentities;
    public EntityControl[] extraentities;
    Coroutine[] enemybounce;
    int selecteditem = -1;
    Coroutine checkingdead;
    Coroutine actionroutine;
    Coroutine gameover;
    public Coroutine chompyattack;
    EntityControl currententity;
    EntityControl chompy;
    NPCControl caller;
    public GameObject battlemap;
    Transform oldcamtarget;
    SpriteRenderer actiontext;
    Transform choicevine;
    Transform vinebase;
    SpriteRenderer fronticon;
    Transform cursor;
    SpriteRenderer dimmer;
    Transform switchicon;
    Transform hexpcounter;
    Transform expholder;
    Transform[] bigexporbs;
    Transform[] smallexporbs;
    Transform[] tiredpart;
    SpriteRenderer[] vineicons;
    EntityControl playertargetentity;
    int playertargetID = -1;
    SpriteRenderer[] commandsprites;
    Sprite[] charmdance;
    List<Transform> damcounters;
    EntityControl aiparty;
    ButtonSprite cancelb;
    Coroutine mainturn;
    Vector3 oldcamoffset;
    Vector3 oldcamrotation;
    public bool cancelupdate;
    public bool canflee;
    public bool commandsuccess;
    public bool doingaction;
    public bool startdrop;
    int lastaddedid;
    int target;
    int turns;
    int selection;
    int maxoptions;
    int option;
    int counter;
    public bool keepmusic;
    int lastoption;
    int vineoption;
    public bool firstaction;
    int presskey;
    int expreward;
    int oldexp;
    int moneyreward;
    int avaliableplayers;
    int successfulchain;
    int combo;
    Coroutine tryenemyheal;
    int oldmusicchannel;
    DialogueAnim helpbox;
    int helpboxid = -1;
    AudioClip overworldmusic;
    List<int> extraenemies;
    bool firststrike;
    public bool excludeself;
    bool nonphyscal;
    bool scopeequipped;
    int lastaction;
    bool dontusecharge;
    bool hasblocked;
    bool enemyfled;
    int forceattack = -1;
    int lastdamage;
    int idletimer;
    public bool halfload;
    int charmcooldown;
    int estimatedexp;
    int sadv = -1;
    int attackedally = -1;
    int damagethisturn;
    int chompyoption;
    int actionid;
    bool chompyattacked;
    public bool disablespy;
    public bool specialdefeat;
    bool aiattacked;
    public bool inevent;
    int calleventnext = -1;
    bool longcancel;
    public int currentturn = -1;
    int targetedenemy;
    public bool gottaspit;
    int lastskill;
    bool selfsacrifice;
    bool chompylock;
    public bool overridechallengeblock;
    bool infinitecommand;
    int noaction;
    public int tempskill;
    public int tempdata;
    bool[] receivedrelay;
    int[] counterspriteindex = new int[] { 8, 40, 101 };
    float turncooldown;
    float guicooldown;
    float oldcamspeed;
    float caninputcooldown;
    float blockcooldown;
    float barfill;
    float overmusic;
    float superblockedthisframe;
    float fogdist;
    bool killinput;
    SpriteRenderer commandword;
    Coroutine wordroutine;
    bool demomode;
    ButtonSprite[] buttons;
    bool leveled;
    List<Vector3> deadenemypos;
    bool weakenemyfound;
    bool summonnewenemy;
    bool actedthisturn;
    const int weakhp = 4;
    const float defaultshaketime = 15;
    const float hudshakeintensity = 0.1f;
    const float movespeedmultiplier = 2;
    const float defaultpresstime = 30;
    Material tskybox;
    public DelayedProjectileData[] delprojs;
    bool saveddata;
    public int[] partypointer;
    /// <summary>
    /// Snapshot filled by StartData and GetStartConditions and read back by SetStartConditions.
    /// </summary>
    StartUpData sdata;
    Transform lvicon;
    int[] lastturns;
    Coroutine spitout;
    #endregion
    /// <summary>
    /// ids is passed by ref because the whole array can be replaced, not just edited in place.
    /// </summary>
    private void EnemyCheck(ref int[] ids)
    {
        for (int f = 0; f < ids.Length; f++)
        {
            // Without braces, the flag check and the chance roll below only run outside events.
            if(!MainManager.instance.inevent)
            if (MainManager.instance.flags[41])
            {
                if (ids[f] == 9 || ids[f] == 16 || ids[f] == 30 || ids[f] == 38 || ids[f] == 37)
                {
                    // Random.Range with ints returns 0 to 99, so the chance is the count of values
                    // at or under the threshold. For example, 2.5 passes 0, 1 and 2, giving 3 in
                    // 100. On SeedlingHaven with badge 78 equipped, 7.5 × 2.5 = 18.75 passes 0 to
                    // 18, giving 19 in 100.
                    if (Random.Range(0, 100) <= (MainManager.map.mapid == MainManager.Maps.SeedlingHaven ? 7.5f : 2.5f) * (MainManager.BadgeIsEquipped(78) ? 2.5f : 1))
                    {
                        ids[f] = 32;
                    }
                }
            }
            // Finding either ID swaps the entire group for exactly this pair and drops any other
            // IDs. The loop then goes on over the new two-element array, so it stops at once if f
            // is already past index 1.
            if (ids[f] == 50 || ids[f] == 99)
            {
                ids = new int[] { 50, 99 };
            }
        }
    }
    public void StartData(int[] enemyids, int stageid, string music, NPCControl calledfrom, int adv)
    {
        sdata = new StartUpData();
        sdata.called = calledfrom;
        sdata.enemies = enemyids;
        // An empty or null music name falls back to the clip currently playing on channel 0. If
        // nothing is playing there, the given value is kept as it is.
        sdata.music = (music == null || music.Length == 0) && MainManager.music[0].clip != null && MainManager.music[0].isPlaying ? MainManager.music[0].clip.name : music;
        sdata.stage = stageid;
        sdata.adv = adv;
        sdata.encounter = MainManager.instance.enemyencounter;
        sdata.tp = MainManager.instance.tp;
        // Flags and flag variables are copied element by element, so later changes during the
        // battle don't reach the snapshot.
        sdata.flagvar = new int[MainManager.instance.flagvar.Length];
        sdata.flags = new bool[MainManager.instance.flags.Length];
        for (int i = 0; i < sdata.flagvar.Length; i++)
        {
            sdata.flagvar[i] = MainManager.instance.flagvar[i];
        }
        for (int j = 0; j < sdata.flags.Length; j++)
        {
            sdata.flags[j] = MainManager.instance.flags[j];
        }
        sdata.items = MainManager.instance.items[0].ToArray();
        sdata.hp = new int[MainManager.instance.playerdata.Length];
        sdata.atk = new int[MainManager.instance.playerdata.Length];
        sdata.def = new int[MainManager.instance.playerdata.Length];
        sdata.partyitemuse = new bool[MainManager.instance.playerdata.Length];
        // Item lock, HP, attack and defense are stored per party index. The arrays are sized to
        // the party at the time of the call.
        for (int i = 0; i < MainManager.instance.playerdata.Length; i++)
        {
            sdata.partyitemuse[i] = MainManager.instance.playerdata[i].lockitems;
            sdata.hp[i] = MainManager.instance.playerdata[i].hp;
            sdata.atk[i] = MainManager.instance.playerdata[i].atk;
            sdata.def[i] = MainManager.instance.playerdata[i].def;
        }
        // The 2.5 second delay lets the battle set up enemy data before conditions and weaknesses
        // are read.
        Invoke("GetStartConditions", 2.5f);
    }
    void GetStartConditions()
    {
        try
        {
            // The lists are rebuilt on every attempt, so a retry after an exception discards
            // anything a failed pass added.
            sdata.psc = new List<int[][]>();
            sdata.esc = new List<int[][]>();
            sdata.enemyweakness = new List<AttackProperty[]>();
            for (int i = 0; i < enemydata.Length; i++)
            {
                if (enemydata[i].condition != null)
                {
                    sdata.esc.Add(enemydata[i].condition.ToArray());
                }
                // A weakness entry is added for every enemy, with null as a placeholder when there
                // is none, so its index lines up with enemydata. Conditions are only added for
                // enemies and players whose list is non-null.
                if (enemydata[i].weakness != null)
                {
                    sdata.enemyweakness.Add(enemydata[i].weakness.ToArray());
                }
                else
                {
                    sdata.enemyweakness.Add(null);
                }
            }
            for (int i = 0; i < MainManager.instance.playerdata.Length; i++)
            {
                if (MainManager.instance.playerdata[i].condition != null)
                {
                    sdata.psc.Add(MainManager.instance.playerdata[i].condition.ToArray());
                }
            }
        }
        catch { Invoke("GetStartConditions", 0.5f); }
    }
    void SetStartConditions()
    {
        // Conditions are read from MainManager.battle.sdata, not this instance's field. They are
        // appended to each entity's current conditions by index rather than replacing them.
        if (sdata.psc != null && sdata.psc.Count > 0)
        {
            for (int i = 0; i < MainManager.instance.playerdata.Length; i++)
            {
                MainManager.instance.playerdata[i].condition.AddRange(MainManager.battle.sdata.psc.ToArray()[i]);
            }
        }
        if (sdata.esc != null && sdata.esc.Count > 0)
        {
            for (int i = 0; i < enemydata.Length; i++)
            {
                enemydata[i].condition.AddRange(MainManager.battle.sdata.esc.ToArray()[i]);
            }
        }
        for (int i = 0; i < enemydata.Length; i++)
        {
            // A null entry leaves that enemy's current weakness list untouched. Otherwise the list
            // is replaced with a fresh copy of the recorded one.
            if (sdata.enemyweakness.ToArray()[i] != null)
            {
                enemydata[i].weakness = new List<AttackProperty>();
                enemydata[i].weakness.AddRange(sdata.enemyweakness.ToArray()[i]);
            }
        }
        SetLastTurns();
    }
}
