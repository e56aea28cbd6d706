/*
 * Static helpers on the MainManager singleton cover transform and angle snapping, party-state
 * counts, applying settings, badge bookkeeping, list-cursor state and reading save files. Most of
 * them read or write static fields and the shared `instance`, so they need it to be assigned
 * first. Badges are held as `[id, owner]` pairs: AddBadge stores owner -2, which every badge check
 * treats as not equipped. ApplyBadges treats owner -1 as party-wide and any higher owner as a
 * player `trueid`. In full mode Load rebuilds the whole save state and ends with ApplyBadges,
 * which resets each player to base stats through ResetPlayerStat and then adds badge effects, so
 * saved max HP, attack and defense are recomputed rather than kept.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using InputIOManager;

public partial class MainManager : MonoBehaviour
{
    #region UTIL

    /// <summary>
    /// Divides by the parent's local scale so the child appears at `scale` despite a non-uniform
    /// parent. For example, scale (2,4,6) under a parent of (2,2,4) gives (1,2,1.5). With swapZY, y
    /// is divided by the parent's z and z by its y, giving (1,1,3) for the same input.
    /// </summary>
    public static Vector3 ChildScale(Vector3 scale, Transform parent, bool swapZY)
    {
        if (swapZY)
        {
            return new Vector3(scale.x / parent.localScale.x, scale.y / parent.localScale.z, scale.z / parent.localScale.y);
        }
        return new Vector3(scale.x / parent.localScale.x, scale.y / parent.localScale.y, scale.z / parent.localScale.z);
    }
    /// <summary>
    /// Zeroes local position and rotation and sets local scale to one, so the new object sits
    /// exactly at the parent's origin and follows it.
    /// </summary>
    public static Transform NewChild(string name, Transform parent)
    {
        Transform o = new GameObject(name).transform;
        o.parent = parent;
        o.localPosition = Vector3.zero;
        o.localEulerAngles = Vector3.zero;
        o.localScale = Vector3.one;
        return o;
    }
    /// <summary>
    /// True if any of the `boardquests` lists holds the id. An empty `boardquests` array gives
    /// false.
    /// </summary>
    public static bool HasQuest(int questid)
    {
        for (int i = 0; i < instance.boardquests.Length; i++)
        {
            if (instance.boardquests[i].Contains(questid))
            {
                return true;
            }
        }
        return false;
    }
    /// <summary>
    /// Counts party members who can act right now. A member counts only with `cantmove` at or below
    /// zero, HP above zero, and none of the Sleep, Numb, Freeze, EventStop or Eaten conditions
    /// active.
    /// </summary>
    public static int GetFreePlayerAmmount()
    {
        int r = 0;
        for (int i = 0; i < instance.playerdata.Length; i++)
        {
            if (instance.playerdata[i].cantmove <= 0 && instance.playerdata[i].hp > 0 && HasCondition(BattleCondition.Sleep, instance.playerdata[i]) <= 0
                && HasCondition(BattleCondition.Numb, instance.playerdata[i]) <= 0 && HasCondition(BattleCondition.Freeze, instance.playerdata[i]) <= 0 && HasCondition(BattleCondition.EventStop, instance.playerdata[i]) <= 0
                && HasCondition(BattleCondition.Eaten, instance.playerdata[i]) <= 0)
            {
                r++;
            }
        }
        return r;
    }
    /// <summary>
    /// Maps the y angle to one of four world axes. For example, 90 gives left and 180 gives
    /// forward. Exactly 45, anything from 315 up, and values outside 0–360 all fall to back.
    /// </summary>
    public static Vector3 CardinalSnap(Vector3 angle, bool cameratied)
    {
        Vector3 n = Vector3.zero;
        if (angle.y > 45 && angle.y < 135)
        {
            n = Vector3.left;
        }
        else if (angle.y >= 135 && angle.y < 225)
        {
            n = Vector3.forward;
        }
        else if (angle.y >= 225 && angle.y < 315)
        {
            n = Vector3.right;
        }
        else
        {
            n = Vector3.back;
        }
        // Blends the axis with the camera's forward and renormalizes. Left (-1,0,0) plus forward
        // (0,0,1) becomes about (-0.707,0,0.707).
        if (cameratied)
        {
            return (n + instance.globalcamdir.forward.normalized).normalized;
        }
        return n;
    }
    /// <summary>
    /// An eight-way version with 45-degree sectors centred on the axes and diagonals. A y of
    /// exactly 22.5 falls through to back.
    /// </summary>
    public static Vector3 CardinalSnap8(Vector3 angle, bool cameratied)
    {
        Vector3 n = Vector3.zero;
        if (angle.y > 22.5f && angle.y < 67.5f)
        {
            n = Vector3.left + Vector3.back;
        }
        else if (angle.y >= 67.5f && angle.y < 112.5f)
        {
            n = Vector3.left;
        }
        else if (angle.y >= 112.5f && angle.y < 157.5f)
        {
            n = Vector3.left + Vector3.forward;
        }
        else if (angle.y >= 157.5f && angle.y < 202.5f)
        {
            n = Vector3.forward;
        }
        else if (angle.y >= 202.5f && angle.y < 247.5f)
        {
            n = Vector3.right + Vector3.forward;
        }
        else if (angle.y >= 247.5f && angle.y < 292.5f)
        {
            n = Vector3.right;
        }
        else if (angle.y >= 292.5f && angle.y < 337.5f)
        {
            n = Vector3.right + Vector3.back;
        }
        else
        {
            n = Vector3.back;
        }
        // Diagonals have length √2, so the result is normalized in both branches. For example, 45
        // gives left+back, which becomes about (-0.707,0,-0.707).
        if (cameratied)
        {
            return (n + instance.globalcamdir.forward.normalized).normalized;
        }
        return n.normalized;
    }
    public static float ClampToMinMax(float v, float min, float max)
    {
        return ClampToMinMax(v, min, max, false);
    }
    /// <summary>
    /// Picks an endpoint by comparing v with the midpoint of min and max. With min 0, max 10 and v
    /// 3, lowest=true returns 0 (the nearer end) and lowest=false returns 10. A v exactly at the
    /// midpoint counts as not below it.
    /// </summary>
    public static float ClampToMinMax(float v, float min, float max, bool lowest)
    {
        float middle = Mathf.Lerp(min, max, 0.5f);
        if (lowest)
        {
            if (v < middle)
            {
                return min;
            }
            return max;
        }
        if (v < middle)
        {
            return max;
        }
        return min;
    }
    /// <summary>
    /// Half-open range, so a is included and b is not. InBetween(5,0,5) is false.
    /// </summary>
    public static bool InBetween(float v, float a, float b)
    {
        return (v >= a && v < b);
    }
    /// <summary>
    /// Rounds y to the nearest multiple of 360/directions and leaves x and z unchanged. With 4
    /// directions, 100 becomes 90. Mathf.RoundToInt sends .5 to the even integer, so 135 becomes
    /// 180 while 45 becomes 0.
    /// </summary>
    public static Vector3 CardinalSnap(Vector3 obj, int directions)
    {
        float f = 360f / directions;
        return new Vector3(obj.x, Mathf.RoundToInt(obj.y / f) * f, obj.z);
    }
    /// <summary>
    /// Turns to face the point and then drops pitch and roll, leaving a yaw-only rotation.
    /// </summary>
    public static void LookAt(Transform obj, Vector3 targetp)
    {
        obj.LookAt(targetp);
        obj.localEulerAngles = new Vector3(0, obj.localEulerAngles.y, 0);
    }
    public static void LookAt(Transform obj, Vector3 targetp, bool keepangle)
    {
        if (!keepangle)
        {
            LookAt(obj, targetp);
        }
        // Remembers the current tilt so that only the yaw from LookAt is kept and x and z return
        // to their earlier values.
        Vector3 ea = obj.localEulerAngles;
        obj.LookAt(targetp);
        obj.localEulerAngles = new Vector3(ea.x, obj.localEulerAngles.y, ea.z);
    }
    public static Vector3 CardinalSnap(Vector3 angle)
    {
        return CardinalSnap(angle, false);
    }
    public static float CardinalSnap(float angle)
    {
        return CardinalSnap(angle, 4);
    }
    /// <summary>
    /// Uses world euler angles, not local ones, so a rotated parent affects the result.
    /// </summary>
    public static Vector3 CardinalSnap(Transform obj, int directions)
    {
        return CardinalSnap(obj.transform.eulerAngles, directions);
    }
    public static Vector3 CardinalSnap(Transform obj)
    {
        return CardinalSnap(obj, 4);
    }
    /// <summary>
    /// 360 / directions is integer division and the result is stored as a float, so 4 directions
    /// gives a step of 90. The angle is then rounded to the nearest step.
    /// </summary>
    public static float CardinalSnap(float angle, int directions)
    {
        float f = 360 / directions;
        return Mathf.RoundToInt(angle / f) * f;
    }
    /// <summary>
    /// With hponly, anyone with HP above zero counts, whatever their conditions or `cantmove`.
    /// Otherwise the full rule of the parameterless overload applies.
    /// </summary>
    public static int GetFreePlayerAmmount(bool hponly)
    {
        if (hponly)
        {
            int r = 0;
            for (int i = 0; i < instance.playerdata.Length; i++)
            {
                if (instance.playerdata[i].hp > 0)
                {
                    r++;
                }
            }
            return r;
        }
        return GetFreePlayerAmmount();
    }
    /// <summary>
    /// Members who have been eaten (`eatenby` set) are not counted, even when their HP is above
    /// zero.
    /// </summary>
    public static int GetAlivePlayerAmmount()
    {
        int r = 0;
        for (int i = 0; i < instance.playerdata.Length; i++)
        {
            if (instance.playerdata[i].hp > 0 && instance.playerdata[i].eatenby == null)
            {
                r++;
            }
        }
        return r;
    }
    /// <summary>
    /// Pushes the static settings fields into Unity's audio, quality and screen systems. It is
    /// meant to run after any of those fields change.
    /// </summary>
    public static void ApplySettings()
    {
        if (music != null)
        {
            for (int i = 0; i < music.Length; i++)
            {
                // Music volume is written only while `inmusicrange` is -1. Otherwise the music
                // sources keep whatever volume was set elsewhere.
                if (instance.inmusicrange == -1)
                {
                    music[i].volume = musicvolume;
                }
            }
        }
        if (sounds != null)
        {
            for (int i = 0; i < sounds.Length; i++)
            {
                sounds[i].volume = soundvolume;
            }
        }
        QualitySettings.vSyncCount = vsync;
        // fps 0 caps at 30, fps 1 caps at 60, and fps 2 sets -1, which is Unity's platform
        // default. Any other value leaves the current target frame rate unchanged.
        if (fps == 0)
        {
            Application.targetFrameRate = 30;
        }
        else if (fps == 1)
        {
            Application.targetFrameRate = 60;
        }
        else if (fps == 2)
        {
            Application.targetFrameRate = -1;
        }
        if (lowshadows)
        {
            QualitySettings.shadowResolution = ShadowResolution.Low;
        }
        else
        {
            QualitySettings.shadowResolution = ShadowResolution.High;
        }
        if (lowtexture)
        {
            QualitySettings.masterTextureLimit = 1;
        }
        else
        {
            QualitySettings.masterTextureLimit = 0;
        }
        // Mobile builds always use the first reported resolution in windowed mode. Other platforms
        // index the `resolution` table with `resolutionindex` and honour `fullscreen`.
        if (Application.isMobilePlatform)
        {
            Screen.SetResolution(Screen.resolutions[0].width, Screen.resolutions[0].height, false);
        }
        else
        {
            Screen.SetResolution((int)resolution[resolutionindex].x, (int)resolution[resolutionindex].y, fullscreen);
        }
        if (map != null)
        {
            map.RefreshSoundVolume();
        }
        // Re-reads joystick button mapping and flags a controller refresh when a joystick is
        // forced with `usejoystick` 3, or when joystick use is enabled and `joystick` is set.
        if ((forcejoystick > -1 && usejoystick == 3) || (usejoystick > 0 && joystick))
        {
            InputIO.GetJoyButtons();
            forcecontrollerupdate = true;
        }
        // The speaker-mode enum is compared as an int, Mono being 1 and Stereo 2. The current clip
        // name and playback time are captured before the switch and restored after it, so the same
        // track resumes at the same point.
        if ((int)AudioSettings.speakerMode != (monoaudio ? 1 : 2))
        {
            string clip = (music[0].clip != null && music[0].isPlaying) ? music[0].clip.name : null;
            float time = (clip != null) ? music[0].time : 0;
            AudioSettings.speakerMode = (monoaudio ? AudioSpeakerMode.Mono : AudioSpeakerMode.Stereo);
            if (clip != null)
            {
                ChangeMusic(clip);
                music[0].Play();
                music[0].time = time;
            }
        }
    }
    /// <summary>
    /// Checks only `cantmove`. HP and conditions are ignored, unlike GetFreePlayerAmmount.
    /// </summary>
    public static bool AllPartyFree()
    {
        for (int i = 0; i < instance.playerdata.Length; i++)
        {
            if (instance.playerdata[i].cantmove > 0)
            {
                return false;
            }
        }
        return true;
    }
    public static int BadgeHowManyEquipped(int id)
    {
        return BadgeHowManyEquipped(id, -1);
    }
    /// <summary>
    /// Counts entries whose id matches and whose owner equals playerid exactly, skipping unequipped
    /// (-2) entries. With the default playerid -1, only party-wide equips are counted, not
    /// per-player ones.
    /// </summary>
    public static int BadgeHowManyEquipped(int id, int playerid)
    {
        int r = 0;
        for (int i = 0; i < instance.badges.ToArray().Length; i++)
        {
            if (instance.badges.ToArray()[i][0] == id && instance.badges.ToArray()[i][1] > -2 && playerid == instance.badges.ToArray()[i][1])
            {
                r++;
            }
        }
        return r;
    }
    public static bool BadgeIsEquipped(int id)
    {
        return BadgeIsEquipped(id, -1);
    }
    /// <summary>
    /// A non-negative id needs that entity's `hit` to be true. A negative id needs the entity at
    /// its absolute value to have `hit` false. For example, [3,-5] passes only if entity 3 is hit
    /// and entity 5 is not. An empty array returns true.
    /// </summary>
    public static bool CheckActiveEntities(int[] ids)
    {
        for (int i = 0; i < ids.Length; i++)
        {
            if (ids[i] >= 0)
            {
                if (!map.entities[ids[i]].npcdata.hit)
                {
                    return false;
                }
            }
            else if (map.entities[Mathf.Abs(ids[i])].npcdata.hit)
            {
                return false;
            }
        }
        return true;
    }
    /// <summary>
    /// With playerid -1, any equipped entry of the id returns true at once, whatever its owner.
    /// This differs from BadgeHowManyEquipped, where -1 matches only party-wide entries. Otherwise
    /// the owner must equal playerid.
    /// </summary>
    public static bool BadgeIsEquipped(int id, int playerid)
    {
        bool equipped = false;
        for (int i = 0; i < instance.badges.ToArray().Length; i++)
        {
            if (instance.badges.ToArray()[i][0] == id && instance.badges.ToArray()[i][1] > -2)
            {
                if (playerid == -1)
                {
                    return true;
                }
                if (playerid == instance.badges.ToArray()[i][1])
                {
                    equipped = true;
                }
            }
        }
        return equipped;
    }
    /// <summary>
    /// Tears down the running scene before starting event 22. Sound and music stop first, then the
    /// battle and its map, event coroutines, player entities, the skybox and the map object.
    /// </summary>
    public static void ReloadSave()
    {
        StopSound("CrowdChatter");
        FadeMusic(0.1f);
        if (battle != null)
        {
            battle.StopAllCoroutines();
            Destroy(battle.battlemap.gameObject);
        }
        // Event coroutines are stopped before StartEvent, so only the newly started event keeps
        // running on `events`.
        events.StopAllCoroutines();
        for (int i = 0; i < instance.playerdata.Length; i++)
        {
            if (instance.playerdata[i].entity != null)
            {
                Destroy(instance.playerdata[i].entity.gameObject);
            }
        }
        RenderSettings.skybox = null;
        if (map != null)
        {
            Destroy(map.gameObject);
        }
        events.StartEvent(22, null);
    }
    public static void ApplyBadges()
    {
        // speedup is cleared before any badges are read.
        instance.speedup = false;
        // Every player starts from base HP, attack, defense and zero resistances, so badges are
        // never stacked on top of an earlier pass. Each call also resets `maxtp` to `basetp`.
        for (int i = 0; i < instance.playerdata.Length; i++)
        {
            ResetPlayerStat(i);
        }
        int[][] badges = instance.badges.ToArray();
        for (int i = 0; i < badges.GetLength(0); i++)
        {
            if (badges[i][1] > -2)
            {
                // Column 4 of `badgedata` holds effects as "NAME,value" pairs separated by ';'.
                // Enum.Parse throws on a name that is not a BadgeEffects member.
                string[] badgedatatext = badgedata[badges[i][0], 4].Split(';');
                for (int j = 0; j < badgedatatext.Length; j++)
                {
                    string[] variables = badgedatatext[j].Split(',');
                    // Owner -1 and above means equipped. Owners of 0 or more are matched against
                    // `trueid` rather than against the array index, so party order does not
                    // matter.
                    if (badges[i][1] > -1)
                    {
                        for (int p = 0; p < instance.playerdata.Length; p++)
                        {
                            if (instance.playerdata[p].trueid == badges[i][1])
                            {
                                switch ((BadgeEffects)Enum.Parse(typeof(BadgeEffects), variables[0]))
                                {
                                    case BadgeEffects.HPUP:
                                        instance.playerdata[p].maxhp += Convert.ToInt32(variables[1]);
                                        break;

                                    case BadgeEffects.AttackMultiply:
                                        // The multiplier is floored to a whole number before the
                                        // multiply. Effects are applied in badge-list order, so an
                                        // AttackUp listed before an AttackMultiply is multiplied
                                        // too.
                                        instance.playerdata[p].atk *= Mathf.FloorToInt((float)Convert.ToDouble(variables[1]));
                                        break;

                                    case BadgeEffects.AttackUp:
                                        instance.playerdata[p].atk += Convert.ToInt32(variables[1]);
                                        break;

                                    case BadgeEffects.DefenseUp:
                                        instance.playerdata[p].def += Convert.ToInt32(variables[1]);
                                        break;

                                    case BadgeEffects.LockItems:
                                        instance.playerdata[p].lockitems = true;
                                        break;

                                    case BadgeEffects.LockSkills:
                                        instance.playerdata[p].lockskills = true;
                                        break;

                                    case BadgeEffects.LockRelayPass:
                                        instance.playerdata[p].lockrelayreceive = true;
                                        break;

                                    case BadgeEffects.LockRelay:
                                        instance.playerdata[p].locktri = true;
                                        break;

                                    case BadgeEffects.SleepRes:
                                        instance.playerdata[p].sleepres += Convert.ToInt32(variables[1]);
                                        break;

                                    case BadgeEffects.PoisonRes:
                                        instance.playerdata[p].poisonres += Convert.ToInt32(variables[1]);
                                        break;

                                    case BadgeEffects.NumbRes:
                                        instance.playerdata[p].numbres += Convert.ToInt32(variables[1]);
                                        break;

                                    case BadgeEffects.FreezeRes:
                                        instance.playerdata[p].freezeres += Convert.ToInt32(variables[1]);
                                        break;
                                }
                            }
                        }
                    }
                    else
                    {
                        // Party-wide badges handle only TPUP, SpeedUp and AttackUp. Other effect
                        // names parse but do nothing here, and likewise TPUP and SpeedUp do
                        // nothing on a per-player badge.
                        switch ((BadgeEffects)Enum.Parse(typeof(BadgeEffects), variables[0]))
                        {
                            case BadgeEffects.TPUP:
                                instance.maxtp += Convert.ToInt32(variables[1]);
                                break;

                            case BadgeEffects.SpeedUp:
                                instance.speedup = true;
                                break;

                            case BadgeEffects.AttackUp:
                                for (int p = 0; p < instance.playerdata.Length; p++)
                                {
                                    instance.playerdata[p].atk += Convert.ToInt32(variables[1]);
                                }
                                break;
                        }
                    }
                }
            }
        }
        // Badges can lower maxima, so current TP and HP are clamped afterwards. For example, HP 12
        // with a new max HP of 10 becomes 10.
        instance.tp = Mathf.Clamp(instance.tp, 0, instance.maxtp);
        for (int p = 0; p < instance.playerdata.Length; p++)
        {
            instance.playerdata[p].hp = Mathf.Clamp(instance.playerdata[p].hp, 0, instance.playerdata[p].maxhp);
        }
    }
    /// <summary>
    /// The spawned rock loses its MeshCollider and Fader, so it is a static visual with no
    /// collision.
    /// </summary>
    public static GameObject CreateRock(Vector3 pos, Vector3 size, Vector3 rotation)
    {
        GameObject g = Instantiate(Resources.Load("Prefabs/Objects/CrackedRock")) as GameObject;
        g.transform.position = pos;
        g.transform.localEulerAngles = rotation;
        g.transform.localScale = size;
        Destroy(g.GetComponent<MeshCollider>());
        Destroy(g.GetComponent<Fader>());
        return g;
    }
    /// <summary>
    /// Spawns the break effect at the parent's position, rotation and scale, so it lines up with
    /// the rock it replaces.
    /// </summary>
    public static void CrackRock(Transform parent, bool destroyparent)
    {
        (Instantiate(Resources.Load("Prefabs/Objects/CrackRockBreak"), parent.position, Quaternion.Euler(parent.eulerAngles)) as GameObject).transform.localScale = parent.localScale;
        if (destroyparent)
        {
            Destroy(parent.gameObject);
        }
    }
    #endregion

    #region GAME
    public static void AddBadge(int id)
    {
        // A new badge gets owner -2, which all the badge checks treat as unequipped.
        instance.badges.Add(new int[] { id, -2 });
    }
    /// <summary>
    /// Sets up the shared list state for a new menu: 6 visible rows and the store index reset to 0.
    /// It also sets an input cooldown so the key that opened the list is not read again at once.
    /// ResetList copies `listammount`, so call this first.
    /// </summary>
    public static void SetUpList(int type, bool showdescription, bool sell)
    {
        storeid = 0;
        listtype = type;
        listammount = 6;
        listdesc = showdescription;
        listsell = sell;
        instance.inputcooldown = 5;
    }
    /// <summary>
    /// Returns the player's stats to their base values and clears item, skill and relay locks and
    /// all resistances. Also sets `maxtp` back to `basetp`.
    /// </summary>
    private static void ResetPlayerStat(int id)
    {
        instance.maxtp = instance.basetp;
        instance.playerdata[id].lockitems = false;
        instance.playerdata[id].lockskills = false;
        instance.playerdata[id].locktri = false;
        instance.playerdata[id].lockrelayreceive = false;
        instance.playerdata[id].maxhp = instance.playerdata[id].basehp;
        instance.playerdata[id].atk = instance.playerdata[id].baseatk;
        instance.playerdata[id].def = instance.playerdata[id].basedef;
        instance.playerdata[id].poisonres = 0;
        instance.playerdata[id].sleepres = 0;
        instance.playerdata[id].freezeres = 0;
        instance.playerdata[id].numbres = 0;
    }
    #endregion

    #region LIST
    public static void ResetList()
    {
        listcursor = 0;
        instance.option = 0;
        listlow = 0;
        listmax = listammount;
        listY = -1;
    }
    /// <summary>
    /// Packs cursor state into a 5-int array in the order option, cursor, low, max, listoption.
    /// LoadList reads the same order back.
    /// </summary>
    public static int[] SaveList()
    {
        return new int[] { instance.option, listcursor, listlow, listmax, listoption };
    }
    /// <summary>
    /// Expects an array from SaveList or one of the same length and order. A shorter array throws.
    /// </summary>
    public static void LoadList(int[] v)
    {
        instance.option = v[0];
        listcursor = v[1];
        listlow = v[2];
        listmax = v[3];
        listoption = v[4];
    }
    #endregion

    #region SAVE/LOAD
    /// <summary>
    /// Reads a save slot as newline-separated sections. Lite mode fills only the header fields of
    /// LoadData for slot previews and changes no game state. Full mode rebuilds the save state on
    /// `instance` and ends with ApplyBadges. Any parse error is caught and returns null, but the
    /// instance fields assigned before the error keep their new values.
    /// </summary>
    public static LoadData? Load(int file, bool lite)
    {
        try
        {
            string[] s = new string[] { string.Empty };
            if (InputIO.IsConsole)
            {
                s = InputIO.ReadFile("save" + file + ".dat").Split('\n');
            }
            else
            {
                try
                {
                    // Off console the file text is passed through InputIO.Encrypt before
                    // splitting. If reading or that step throws, this returns null without the
                    // corruption log.
                    s = InputIO.Encrypt(InputIO.ReadFile("save" + file + ".dat")).Split('\n');
                }
                catch
                {
                    return null;
                }
            }
            LoadData lr = new LoadData();
            string[] seg = s[0].Split(',');
            if (!lite)
            {
                lr.loadpos = new Vector3((float)Convert.ToDouble(seg[0]), (float)Convert.ToDouble(seg[1]), (float)Convert.ToDouble(seg[2]));
                seg = s[7].Split('@');
                instance.badges = new List<int[]>();
                for (int i = 0; i < seg.Length; i++)
                {
                    string[] se = seg[i].Split(',');
                    List<int> inl = new List<int>();
                    if (se.Length > 0)
                    {
                        for (int ii = 0; ii < se.Length; ii++)
                        {
                            if (se[ii] != string.Empty)
                            {
                                inl.Add(Convert.ToInt32(se[ii]));
                            }
                        }
                    }
                    if (inl.ToArray().Length > 0)
                    {
                        instance.badges.Add(inl.ToArray());
                    }
                }
                seg = s[9].Split('@');
                instance.statbonus = new List<int[]>();
                for (int i = 0; i < seg.Length; i++)
                {
                    string[] se = seg[i].Split(',');
                    List<int> inl = new List<int>();
                    if (se.Length > 0)
                    {
                        for (int ii = 0; ii < se.Length; ii++)
                        {
                            if (se[ii] != string.Empty)
                            {
                                inl.Add(Convert.ToInt32(se[ii]));
                            }
                        }
                    }
                    if (inl.ToArray().Length > 0)
                    {
                        instance.statbonus.Add(inl.ToArray());
                    }
                }

                seg = s[1].Split('@');
                int[] party = new int[seg.Length];
                for (int i = 0; i < party.Length; i++)
                {
                    party[i] = Convert.ToInt32(seg[i].Split(',')[0]);
                }
                ChangeParty(party, false);
                instance.playerdata = new BattleData[party.Length];
                for (int i = 0; i < seg.Length; i++)
                {
                    string[] se = seg[i].Split(',');
                    instance.playerdata[i].trueid = party[i];
                    instance.playerdata[i].animid = party[i];
                    instance.playerdata[i].hp = Convert.ToInt32(se[1]);
                    instance.playerdata[i].maxhp = Convert.ToInt32(se[2]);
                    instance.playerdata[i].basehp = Convert.ToInt32(se[3]);
                    instance.playerdata[i].atk = Convert.ToInt32(se[4]);
                    instance.playerdata[i].baseatk = Convert.ToInt32(se[5]);
                    instance.playerdata[i].def = Convert.ToInt32(se[6]);
                    instance.playerdata[i].basedef = Convert.ToInt32(se[7]);
                    // Each member's display name comes from `menutext`, offset by its party id.
                    instance.playerdata[i].entityname = menutext[46 + party[i]];
                }
            }
            else
            {
                lr.challenges = new bool[6];
                try
                {
                    // Older headers with three or fewer fields leave every challenge false.
                    // Headers with fewer than ten fields, or any error here, get the placeholder
                    // slot name with the 1-based slot number.
                    if (seg.Length > 3)
                    {
                        for (int i = 0; i < lr.challenges.Length; i++)
                        {
                            lr.challenges[i] = seg[i + 3] == "True";
                        }
                    }
                    if (seg.Length < 10)
                    {
                        lr.filename = "|color,1|SLOT " + (file + 1) + " - NO FILE NAME";
                    }
                    else
                    {
                        lr.filename = seg[9];
                    }
                }
                catch
                {
                    lr.filename = "|color,1|SLOT " + (file + 1) + " - NO FILE NAME";
                }
            }
            seg = s[2].Split(',');
            if (!lite)
            {
                instance.partylevel = Convert.ToInt32(seg[0]);
                instance.partyexp = Convert.ToInt32(seg[1]);
                instance.neededexp = Convert.ToInt32(seg[2]);
                instance.basetp = Convert.ToInt32(seg[3]);
                instance.tp = Convert.ToInt32(seg[4]);
                instance.money = Convert.ToInt32(seg[5]);
                instance.bp = Convert.ToInt32(seg[8]);
                instance.maxbp = Convert.ToInt32(seg[9]);
                instance.maxitems = Convert.ToInt32(seg[10]);
                instance.maxstorage = Convert.ToInt32(seg[11]);
                instance.clockhour = Convert.ToInt32(seg[12]);
                instance.clockmin = Convert.ToInt32(seg[13]);
                instance.clocksec = Convert.ToInt32(seg[14]);
                instance.areaid = Convert.ToInt32(seg[7]);
            }
            lr.level = Convert.ToInt32(seg[0]);
            lr.mapid = Convert.ToInt32(seg[6]);
            lr.areaid = Convert.ToInt32(seg[7]);
            lr.timeh = Convert.ToInt32(seg[12]);
            lr.timem = Convert.ToInt32(seg[13]);
            lr.times = Convert.ToInt32(seg[14]);
            lr.progression = Convert.ToInt32(seg[15]);

            if (!lite)
            {
                seg = s[3].Split('@');
                instance.avaliablebadgepool = new List<int>[seg.Length];
                for (int i = 0; i < seg.Length; i++)
                {
                    instance.avaliablebadgepool[i] = new List<int>();
                    string[] se = seg[i].Split(',');
                    if (se.Length > 0)
                    {
                        for (int ii = 0; ii < se.Length; ii++)
                        {
                            if (se[ii] != string.Empty)
                            {
                                instance.avaliablebadgepool[i].Add(Convert.ToInt32(se[ii]));
                            }
                        }
                    }
                }
                seg = s[4].Split('@');
                instance.badgeshops = new List<int>[seg.Length];
                for (int i = 0; i < seg.Length; i++)
                {
                    instance.badgeshops[i] = new List<int>();
                    string[] se = seg[i].Split(',');
                    if (se.Length > 0)
                    {
                        for (int ii = 0; ii < se.Length; ii++)
                        {
                            if (se[ii] != string.Empty)
                            {
                                instance.badgeshops[i].Add(Convert.ToInt32(se[ii]));
                            }
                        }
                    }
                }
                seg = s[5].Split('@');
                instance.boardquests = new List<int>[seg.Length];
                for (int i = 0; i < seg.Length; i++)
                {
                    instance.boardquests[i] = new List<int>();
                    string[] se = seg[i].Split(',');
                    if (se.Length > 0)
                    {
                        for (int ii = 0; ii < se.Length; ii++)
                        {
                            if (se[ii] != string.Empty)
                            {
                                instance.boardquests[i].Add(Convert.ToInt32(se[ii]));
                            }
                        }
                    }
                }
                seg = s[6].Split('@');
                instance.items = new List<int>[seg.Length];
                for (int i = 0; i < seg.Length; i++)
                {
                    instance.items[i] = new List<int>();
                    string[] se = seg[i].Split(',');
                    if (se.Length > 0)
                    {
                        for (int ii = 0; ii < se.Length; ii++)
                        {
                            if (se[ii] != string.Empty)
                            {
                                instance.items[i].Add(Convert.ToInt32(se[ii]));
                            }
                        }
                    }
                }
                seg = s[8].Split('@');
                instance.samiramusics = new List<int[]>();
                for (int i = 0; i < seg.Length; i++)
                {
                    string[] se = seg[i].Split(',');
                    List<int> inl = new List<int>();
                    if (se.Length > 0)
                    {
                        for (int ii = 0; ii < se.Length; ii++)
                        {
                            if (se[ii] != string.Empty)
                            {
                                inl.Add(Convert.ToInt32(se[ii]));
                            }
                        }
                    }
                    if (inl.ToArray().Length > 0)
                    {
                        instance.samiramusics.Add(inl.ToArray());
                    }
                }
                // Library rows are sized to `totalitems` columns. A row with more values than that
                // throws and the load fails.
                seg = s[10].Split('@');
                instance.librarystuff = new bool[seg.Length, totalitems];
                for (int i = 0; i < seg.Length; i++)
                {
                    string[] se = seg[i].Split(',');
                    for (int ii = 0; ii < se.Length; ii++)
                    {
                        instance.librarystuff[i, ii] = Convert.ToBoolean(se[ii]);
                    }
                }
                seg = s[11].Split(',');
                instance.flags = new bool[seg.Length];
                for (int i = 0; i < seg.Length; i++)
                {
                    instance.flags[i] = Convert.ToBoolean(seg[i]);
                }
                // Flag strings are split on the literal "|SPLIT|" token. Only the first 15 are
                // kept, and missing slots stay null.
                seg = s[12].Replace("|SPLIT|", "¬").Split('¬');
                instance.flagstring = new string[15];
                for (int i = 0; i < instance.flagstring.Length; i++)
                {
                    if (i < seg.Length)
                    {
                        instance.flagstring[i] = seg[i];
                    }
                }
                if (instance.flagstring.Length <= 2)
                {
                    instance.flagstring = new string[15];
                }
                seg = s[13].Split(',');
                // Flag variables always get 65 slots. Fewer saved values leave the rest at zero,
                // and more than 65 throws.
                instance.flagvar = new int[65];
                for (int i = 0; i < seg.Length; i++)
                {
                    instance.flagvar[i] = Convert.ToInt32(seg[i]);
                }
                seg = s[14].Split(',');
                instance.regionalflags = new bool[seg.Length];
                for (int i = 0; i < seg.Length; i++)
                {
                    instance.regionalflags[i] = Convert.ToBoolean(seg[i]);
                }
                seg = s[15].Split(',');
                instance.crystalbflags = new bool[seg.Length];
                for (int i = 0; i < seg.Length; i++)
                {
                    instance.crystalbflags[i] = Convert.ToBoolean(seg[i]);
                }
                seg = s[16].Split(',');
                instance.extrafollowers = new List<int>();
                for (int i = 0; i < seg.Length; i++)
                {
                    if (seg[i] != string.Empty)
                    {
                        instance.extrafollowers.Add(Convert.ToInt32(seg[i]));
                    }
                }
                seg = s[17].Split('@');
                // Column count comes from the first row. A later row with more values throws.
                instance.enemyencounter = new int[seg.Length, seg[0].Split(',').Length];
                for (int i = 0; i < seg.Length; i++)
                {
                    string[] se = seg[i].Split(',');
                    for (int ii = 0; ii < se.Length; ii++)
                    {
                        instance.enemyencounter[i, ii] = Convert.ToInt32(se[ii]);
                    }
                }
                // Runs last because it needs the loaded badges, base stats and `basetp`. It
                // recomputes max HP, attack, defense and max TP, replacing the saved values.
                ApplyBadges();
            }
            return lr;
        }
        catch
        {
            Debug.Log("Save file " + file + " is corrupted.");
        }
        return null;
    }
    #endregion

    #region Other
    /// <summary>
    /// Returns evenly spaced interior points of 0–1. For example, 3 divisions gives 0.25, 0.5 and
    /// 0.75, and 0 gives an empty array.
    /// </summary>
    public static float[] Divisions(int divisions)
    {
        float between = 1 / ((float)divisions + 1);
        List<float> all = new List<float>();
        for (int i = 1; i <= divisions; i ++)
        {
            all.Add(between * i);
        }
        return all.ToArray();
    }
    /// <summary>
    /// With keeptrying, delay is truncated to a frame count and the position is reapplied every
    /// frame, so 3.7 means 3 frames. Otherwise it waits delay seconds and sets the position once.
    /// </summary>
    public static IEnumerator LatePos(Transform obj, Vector3 pos, float delay, bool keeptrying)
    {
        if (keeptrying)
        {
            int i = 0;
            while (i < (int)delay)
            {
                obj.position = pos;
                yield return null;
                i++;
            }
        }
        else
        {
            yield return new WaitForSeconds(delay);
            obj.position = pos;
        }
    }
    /// <summary>
    /// Counts how many of seven fixed flags are set, giving a value from 0 to 7.
    /// </summary>
    public static int SaveProgressIcons()
    {
        int progressIcons = 0;
        if (instance.flags[41])
        {
            progressIcons++;
        }
        if (instance.flags[88])
        {
            progressIcons++;
        }
        if (instance.flags[299])
        {
            progressIcons++;
        }
        if (instance.flags[345])
        {
            progressIcons++;
        }
        if (instance.flags[347])
        {
            progressIcons++;
        }
        if (instance.flags[346])
        {
            progressIcons++;
        }
        if (instance.flags[555])
        {
            progressIcons++;
        }
        return progressIcons;
    }
    /// <summary>
    /// Passes savepos straight to InputIO.Save, null included, and returns its success flag.
    /// </summary>
    public static bool Save(Vector3? savepos)
    {
        return InputIO.Save(savepos);
    }
    /// <summary>
    /// Builds an inline prompt command whose yes and no labels come from `menutext`, with the two
    /// ints passed as the answer targets.
    /// </summary>
    public static string PromptYesNo(int yes, int no)
    {
        return "|prompt,map,0.5,2," + yes + "," + no + ",@" + menutext[5] + ",@" + menutext[6] + "|";
    }
    public static string PromptYesNo()
    {
        return PromptYesNo(-11, -11);
    }
    /// <summary>
    /// Stores the token reward in `flagvar[1]`: score divided by 200, or by 95 or 140 depending on
    /// `battleresult` and `flagvar[6]`, then floored. Score 1000 gives 5, 10 or 7. The value is
    /// then clamped to at least 2, so score 100 still gives 2.
    /// </summary>
    private static void GetRewardTokens(int score)
    {
        if (!battleresult)
        {
            instance.flagvar[1] = Mathf.FloorToInt(score / 200f);
        }
        else
        {
            if (instance.flagvar[6] == 0)
            {
                instance.flagvar[1] = Mathf.FloorToInt(score / 95f);
            }
            else
            {
                instance.flagvar[1] = Mathf.FloorToInt(score / 140f);
            }
        }
        instance.flagvar[1] = Mathf.Clamp(instance.flagvar[1], 2, 999999);
    }
    /// <summary>
    /// True if any key index other than id is down, using hold or press semantics as in GetKey.
    /// </summary>
    public static bool AnyKeyButThis(int id, bool hold)
    {
        for (int i = 0; i < InputIO.keys.Length; i ++)
        {
            if (i != id)
            {
                if (GetKey(i, hold))
                {
                    return true;
                }
            }
        }
        return false;
    }
    /// <summary>
    /// Starts the full transfer as its own coroutine on `instance` and finishes after one frame. A
    /// caller yielding on this wrapper does not wait for the transfer itself.
    /// </summary>
    public static IEnumerator TransferMap(int targetmap, Vector3 targetpos)
    {
        instance.StartCoroutine(TransferMap(targetmap, player.transform.position, targetpos, targetpos, null));
        yield return null;
    }
    public static IEnumerator TransferMap(int targetmap, Vector3 moveto, Vector3 tppos, Vector3 othermovepos)
    {
        instance.StartCoroutine(TransferMap(targetmap, moveto, tppos, othermovepos, null));
        yield return null;
    }
    #endregion
}
