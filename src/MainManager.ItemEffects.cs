/*
 * Applies the effect of a used item to party HP, the shared TP pool, stat bonuses and battle
 * conditions, and gathers static helpers that resolve entity ids, rotate the party order, list
 * prize badges and ease vectors, next to a set of static settings defaults. DoItemEffect switches
 * on the usage kind and chains cases with goto: gradual items fall back to instant recovery
 * outside battle, and most recovery or stat cases end in the poison case when badge 24 is worn.
 * Everything works on the singleton instance, its playerdata array and the static battle and map
 * references, so these must be set before any helper runs. GetEntity turns string ids into numbers
 * through aliases, then maps number ranges to party, map, follower, extra or enemy entities, and
 * GetEntities builds on that mapping.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public partial class MainManager : MonoBehaviour
{
    /// <summary>
    /// Display names for the four selectable languages, in a fixed order.
    /// </summary>
    public static readonly string[] languagenames = { "English (US)", "Español (LA)", "Português (BR)", "日本語 (Japanese)" };

    public static bool[] secretunlocks = new bool[5];

    /// <summary>
    /// Applies one item effect and returns the amount actually used, which may be doubled or raised
    /// by badges along the way. characterid is cast to an index into instance.playerdata in most
    /// cases, so those cases need a real party index. Party-wide cases loop over all of playerdata
    /// themselves. Conditions only change in battle, and after the switch the battle's condition
    /// icons are refreshed whenever a battle exists.
    /// </summary>
    public static int DoItemEffect(MainManager.ItemUsage type, int value, int? characterid)
    {
        switch(type)
        {
            // Revive shares plain healing. Outside battle, GradualHP jumps here with type still
            // GradualHP, so the check below doubles its amount: a gradual item of value 5 restores
            // 10 at once.
            case ItemUsage.HPRecover:
            case ItemUsage.Revive:
                PlaySound("Heal");
                if(type == ItemUsage.GradualHP)
                {
                    value *= 2;
                }

                // The badge bonus is only added in battle and only when a target was given.
                if (characterid != null && instance.inbattle)
                {
                    value += BadgeHowManyEquipped(74, lastitemuser); //Alcohol
                }

                // HP stays within 0 and maxhp. For example, hp 8, maxhp 10 and value 5 gives 10,
                // not 13.
                instance.playerdata[(int)characterid].hp = Mathf.Clamp(instance.playerdata[(int)characterid].hp + value, 0, instance.playerdata[(int)characterid].maxhp);

                //inflict poison in battle if the badge is equipped and the character isn't poisoned yet
                if (instance.inbattle && BadgeIsEquipped(24, (int)characterid) && HasCondition(BattleCondition.Poison, instance.playerdata[(int)characterid]) == -1) goto case ItemUsage.AddPoison;

                break;

            // Checks the static battle reference rather than instance.inbattle, so this
            // heal-or-hurt roll only happens when no battle object exists.
            case ItemUsage.HPorDamage:

                //only effective outside battle
                if(battle == null)
                {
                    if(characterid != null)
                    {
                        value += BadgeHowManyEquipped(74, lastitemuser); //Alcohol
                    }

                    // Random.Range with integers excludes 100, so the roll is 0 to 99. Rolls of 41
                    // to 99 (59 of 100) heal, and 0 to 40 (41 of 100) hurt.
                    if(UnityEngine.Random.Range(0, 100) > 40)
                    {
                        PlaySound("Heal");
                        instance.playerdata[(int)characterid].hp = Mathf.Clamp(instance.playerdata[(int)characterid].hp + value, 0, instance.playerdata[(int)characterid].maxhp);
                    }
                    else
                    {
                        PlaySound("Damage0");
                        // The floor is 1 rather than 0, so the damage branch can never knock the
                        // character out.
                        instance.playerdata[(int)characterid].hp = Mathf.Clamp(instance.playerdata[(int)characterid].hp - value, 1, instance.playerdata[(int)characterid].maxhp);
                    }
                }

                //inflict poison in battle if the badge is equipped and the character isn't poisoned yet
                if (instance.inbattle && BadgeIsEquipped(24, (int)characterid) && HasCondition(BattleCondition.Poison, instance.playerdata[(int)characterid]) == -1) goto case ItemUsage.AddPoison;

                break;

            // Outside battle, GradualTP jumps here with its own type, so the amount is doubled
            // before it is added to the shared TP pool.
            case ItemUsage.TPRecover:
                if(type == ItemUsage.GradualTP)
                {
                    value *= 2;
                }

                PlaySound("Heal2");
                // TP is one value for the whole party, capped at instance.maxtp, so characterid
                // only matters for the poison check below.
                instance.tp = Mathf.Clamp(instance.tp + value, 0, instance.maxtp);

                //inflict poison in battle if the badge is equipped and the character isn't poisoned yet
                if (instance.inbattle && BadgeIsEquipped(24, (int)characterid) && HasCondition(BattleCondition.Poison, instance.playerdata[(int)characterid]) == -1) goto case ItemUsage.AddPoison;

                break;

            // The sound always plays, but the extra-turn flag is only set in battle.
            case ItemUsage.TurnNextTurn:
                PlaySound("Heal3");
                if(instance.inbattle)
                {
                    instance.playerdata[(int)characterid].moreturnnextturn = true;
                }
                break;

            case ItemUsage.HPUP:
                PlaySound("StatUp");
                // The HP bonus is tied to the chosen character, while TP, all-party HP and MP
                // bonuses below pass -1 instead of an index.
                AddStatBonus(StatBonus.HP, value, (int)characterid);
                ApplyStatBonus();
                break;

            case ItemUsage.TPUP:
                PlaySound("StatUp");
                AddStatBonus(StatBonus.TP, value, -1);
                ApplyStatBonus();
                break;

            case ItemUsage.HPUPAll:
                PlaySound("StatUp");
                AddStatBonus(StatBonus.HP, value, -1);
                ApplyStatBonus();
                break;

            case ItemUsage.MPUP:
                PlaySound("StatUp");
                AddStatBonus(StatBonus.MP, value, -1);
                // Besides the recorded bonus, current and maximum BP are both raised here, so the
                // new points are usable at once.
                instance.maxbp += value;
                instance.bp += value;
                ApplyStatBonus();
                break;

            case ItemUsage.AttackUp:
                PlaySound("StatUp");
                AddStatBonus(StatBonus.Attack, value, (int)characterid);
                ApplyStatBonus();

                //inflict poison in battle if the badge is equipped and the character isn't poisoned yet
                if (instance.inbattle && BadgeIsEquipped(24, (int)characterid) && HasCondition(BattleCondition.Poison, instance.playerdata[(int)characterid]) == -1) goto case ItemUsage.AddPoison;
                
                break;

            // Only sets a flag on the character, with no sound and no condition icon change.
            case ItemUsage.AtkDownAfter:
                instance.playerdata[(int)characterid].atkdownonloseatkup = true;
                break;

            case ItemUsage.DefenseUp:
                PlaySound("StatUp");
                AddStatBonus(StatBonus.Defense, value, (int)characterid);
                ApplyStatBonus();

                //inflict poison in battle if the badge is equipped and the character isn't poisoned yet
                if (instance.inbattle && BadgeIsEquipped(24, (int)characterid) && HasCondition(BattleCondition.Poison, instance.playerdata[(int)characterid]) == -1) goto case ItemUsage.AddPoison;

                break;

            case ItemUsage.ChargeUp:
                // Charge rises by one and is capped at 3, so using this at charge 3 leaves it at
                // 3.
                instance.playerdata[(int)characterid].charge = Mathf.Clamp(instance.playerdata[(int)characterid].charge + 1, 0, 3);

                //inflict poison in battle if the badge is equipped and the character isn't poisoned yet
                if (instance.inbattle && BadgeIsEquipped(24, (int)characterid) && HasCondition(BattleCondition.Poison, instance.playerdata[(int)characterid]) == -1) goto case ItemUsage.AddPoison;

                break;

            // Reached either directly or by goto from other cases when badge 24 is worn. Nothing
            // happens outside battle.
            case ItemUsage.AddPoison:
                if(instance.inbattle)
                {
                    PlaySound("Poison");
                    // Badge 7 blocks the poison entirely. With badge 27 the duration is 9999999
                    // turns. Otherwise the base is value for a direct AddPoison or 2 when jumped
                    // to from another case, plus 1 if badge 24 is worn. A jump from HPRecover
                    // therefore gives 2 + 1 = 3 turns.
                    if (!(BadgeIsEquipped(7, (int)characterid))) SetCondition(BattleCondition.Poison, instance.playerdata[(int)characterid], (BadgeIsEquipped(27, (int)characterid)) ? 9999999 : (type == ItemUsage.AddPoison ? value : 2) + ((BadgeIsEquipped(24, (int)characterid)) ? 1 : 0));
                }
                break;

            // Each inflict case below is skipped outside battle and blocked by one badge on the
            // target: 21 for numb, 33 for freeze and 12 for sleep. The duration is value.
            case ItemUsage.AddNumb:
                if (instance.inbattle)
                {
                    PlaySound("Shock");
                    if (!(BadgeIsEquipped(21, (int)characterid))) SetCondition(BattleCondition.Numb, instance.playerdata[(int)characterid], value);
                }
                break;

            case ItemUsage.AddFreeze:
                if (instance.inbattle)
                {
                    PlaySound("Freeze");
                    if (!(BadgeIsEquipped(33, (int)characterid))) SetCondition(BattleCondition.Freeze, instance.playerdata[(int)characterid], value);
                }
                break;

            case ItemUsage.AddSleep:
                if (instance.inbattle)
                {
                    PlaySound("Sleep");
                    if (!(BadgeIsEquipped(12, (int)characterid))) SetCondition(BattleCondition.Sleep, instance.playerdata[(int)characterid], value);
                }
                break;

            case ItemUsage.CureFire:

                PlaySound("Heal3");
                // The condition is removed in or out of battle, but the flame particle object only
                // exists on the battle entity, so it is only destroyed in battle.
                RemoveCondition(BattleCondition.Fire, instance.playerdata[(int)characterid]);

                //remove the flames particle if present
                if (instance.inbattle && instance.playerdata[(int)characterid].battleentity.firepart != null) Destroy(instance.playerdata[(int)characterid].battleentity.firepart.gameObject);

                break;

            // Removes all five conditions from one character. In battle it also clears the fire
            // particle, breaks the ice and resets the sleep and numb flags, so the visuals and
            // turn flags match the cleared conditions.
            case ItemUsage.CureAll:
                PlaySound("Heal3");
                RemoveCondition(BattleCondition.Poison, instance.playerdata[(int)characterid]);
                RemoveCondition(BattleCondition.Sleep, instance.playerdata[(int)characterid]);
                RemoveCondition(BattleCondition.Freeze, instance.playerdata[(int)characterid]);
                RemoveCondition(BattleCondition.Numb, instance.playerdata[(int)characterid]);
                RemoveCondition(BattleCondition.Fire, instance.playerdata[(int)characterid]);

                //remove the flames particle if present
                if (instance.inbattle && instance.playerdata[(int)characterid].battleentity.firepart != null) Destroy(instance.playerdata[(int)characterid].battleentity.firepart.gameObject);

                //thaw if present
                if (instance.inbattle) instance.playerdata[(int)characterid].battleentity.BreakIce();

                //reset sleep and numb state
                if(instance.inbattle)
                {
                    instance.playerdata[(int)characterid].isasleep = false;
                    instance.playerdata[(int)characterid].isnumb = false;
                }
                
                break;

            // Clears poison from every party slot, including knocked-out or eaten members, unlike
            // CureParty.
            case ItemUsage.CurePoisonAll:
                PlaySound("Heal3");
                for(int i = 0; i < instance.playerdata.Length; i++)
                {
                    RemoveCondition(BattleCondition.Poison, instance.playerdata[i]);
                }
                break;

            case ItemUsage.CurePoison:
                PlaySound("Heal3");
                RemoveCondition(BattleCondition.Poison, instance.playerdata[(int)characterid]);
                break;

            // Unlike CureAll, the sleep flag is reset even outside battle.
            case ItemUsage.CureSleep:
                PlaySound("Heal3");

                //reset sleep state
                instance.playerdata[(int)characterid].isasleep = false;

                RemoveCondition(BattleCondition.Sleep, instance.playerdata[(int)characterid]);
                break;

            case ItemUsage.CureFreeze:
                PlaySound("Heal3");
                RemoveCondition(BattleCondition.Freeze, instance.playerdata[(int)characterid]);
                if(instance.inbattle) instance.playerdata[(int)characterid].battleentity.BreakIce();
                break;

            case ItemUsage.CureNumb:
                PlaySound("Heal3");

                //reset numb state
                instance.playerdata[(int)characterid].isnumb = false;
                
                RemoveCondition(BattleCondition.Numb, instance.playerdata[(int)characterid]);
                break;

            // The same cleanup as CureAll, applied to each member still standing.
            case ItemUsage.CureParty:
                PlaySound("Heal3");
                for(int i = 0; i < instance.playerdata.Length; i++)
                {
                    // Members at 0 HP or held by an eatenby entity are left untouched.
                    if (instance.playerdata[i].hp <= 0 || instance.playerdata[i].eatenby != null) continue;

                    RemoveCondition(BattleCondition.Poison, instance.playerdata[i]);
                    RemoveCondition(BattleCondition.Sleep, instance.playerdata[i]);
                    RemoveCondition(BattleCondition.Freeze, instance.playerdata[i]);
                    RemoveCondition(BattleCondition.Numb, instance.playerdata[i]);
                    RemoveCondition(BattleCondition.Fire, instance.playerdata[i]);

                    //remove the flames particle if present
                    if (instance.inbattle && instance.playerdata[i].battleentity.firepart != null) Destroy(instance.playerdata[i].battleentity.firepart.gameObject);

                    //thaw if present
                    if (instance.inbattle) instance.playerdata[i].battleentity.BreakIce();

                    //reset sleep and numb state
                    if (instance.inbattle)
                    {
                        instance.playerdata[i].isasleep = false;
                        instance.playerdata[i].isnumb = false;
                    }
                }
                break;

            // Sets HP to exactly 1 whatever it was before. The damage sound only plays outside
            // battle.
            case ItemUsage.HPto1:
                if(!instance.inbattle) PlaySound("Damage0");
                instance.playerdata[(int)characterid].hp = 1;
                break;

            // In battle this sets a GradualHP condition with value as its parameter, and outside
            // battle it becomes an instant heal of twice value through the HPRecover case.
            case ItemUsage.GradualHP:

                if(instance.inbattle)
                {
                    PlaySound("Heal3");
                    SetCondition(BattleCondition.GradualHP, instance.playerdata[(int)characterid], value);

                    //inflict poison in battle if the badge is equipped and the character isn't poisoned yet
                    if (instance.inbattle && BadgeIsEquipped(24, (int)characterid) && HasCondition(BattleCondition.Poison, instance.playerdata[(int)characterid]) == -1) goto case ItemUsage.AddPoison;

                } else
                {
                    // type stays GradualHP across the jump, which is what triggers the doubling in
                    // the HPRecover case.
                    goto case ItemUsage.HPRecover;
                }

                break;

            case ItemUsage.GradualTP:

                if(instance.inbattle)
                {
                    PlaySound("Heal3");
                    SetCondition(BattleCondition.GradualTP, instance.playerdata[(int)characterid], value);

                    //inflict poison in battle if the badge is equipped and the character isn't poisoned yet
                    if (instance.inbattle && BadgeIsEquipped(24, (int)characterid) && HasCondition(BattleCondition.Poison, instance.playerdata[(int)characterid]) == -1) goto case ItemUsage.AddPoison;

                } else
                {
                    goto case ItemUsage.TPRecover;
                }

                break;

            // In battle every living member gets the GradualHP condition. Outside battle this
            // jumps to the party heal, which doubles value because type is still GradualHPParty.
            case ItemUsage.GradualHPParty:

                if(instance.inbattle)
                {
                    PlaySound("Heal3");
                    for (int i = 0; i < instance.playerdata.Length; i++)
                    {
                        // Knocked-out members are skipped in battle, but eaten members are not.
                        if (instance.playerdata[i].hp <= 0) continue;

                        SetCondition(BattleCondition.GradualHP, instance.playerdata[i], value);
                    }
                    //inflict poison in battle if the badge is equipped and the character isn't poisoned yet
                    if (instance.inbattle && BadgeIsEquipped(24, (int)characterid) && HasCondition(BattleCondition.Poison, instance.playerdata[(int)characterid]) == -1) goto case ItemUsage.AddPoison;
                } else
                {
                    // The poison check above uses only characterid, while the HPRecoverAll path
                    // below checks each member separately.
                    goto case ItemUsage.HPRecoverAll;
                }

                break;

            //both party recovery and gradual party hp cases use the heal effect
            case ItemUsage.HPRecoverAll:
            // Revive and plain party healing share this loop. The only difference is whether
            // knocked-out members are healed.
            case ItemUsage.ReviveAll:

                // Only true when arriving from GradualHPParty outside battle.
                if(type == ItemUsage.GradualHPParty)
                {
                    value *= 2;
                }

                PlaySound("Heal");
                if (characterid != null && instance.inbattle)
                {
                    value += BadgeHowManyEquipped(74, lastitemuser); //Alcohol
                }
                for (int i = 0; i < instance.playerdata.Length; i++)
                {
                    // Eaten members are always skipped. Members at 0 HP are skipped unless the
                    // item is ReviveAll.
                    if (instance.playerdata[i].eatenby != null) continue;
                    if (type != ItemUsage.ReviveAll && instance.playerdata[i].hp <= 0) continue;
                    // Each member is clamped to their own maxhp. A revived member at 0 with value
                    // 10 and maxhp 8 ends at 8.
                    instance.playerdata[i].hp = Mathf.Clamp(instance.playerdata[i].hp + value, 0, instance.playerdata[i].maxhp);

                    //inflict poison in battle if the badge is equipped and the character isn't poisoned yet
                    if (instance.inbattle && BadgeIsEquipped(24, instance.playerdata[i].trueid) && HasCondition(BattleCondition.Poison, instance.playerdata[i]) == -1) DoItemEffect(ItemUsage.AddPoison, 2, i);
                }

                break;

            //by default do nothing
            default:
                break;
        }

        //update condition display
        if (battle != null) battle.UpdateConditionIcons();
        // The returned amount is value after any doubling and badge bonus. Cases that jump to
        // AddPoison still return the amount of the case that jumped.
        return value;
    }

    /// <summary>
    /// Turns collision between col and the scol collider of every NPCControl in the scene on or
    /// off. NPCs created later are not affected.
    /// </summary>
    public static void IgnoreRadius(Collider col, bool ignore)
    {
        NPCControl[] npcs = FindObjectsOfType<NPCControl>();
        if(npcs != null)
        {
            for(int i = 0; i < npcs.Length; i++)
            {
                Physics.IgnoreCollision(col, npcs[i].scol, ignore);
            }
        }
    }

    static Sprite GetButtonSpriteD(int id)
    {
        switch (forcejoystick)
        {
            case 0:
                break;
            case 1:
                break;
            case 2:
                break;
        }
        return null;
    }


    //redid the switch party to shuffle in battle too

    public static void SwitchParty(bool battle)
    {
        // Rotates the party one slot to the left, so [A, B, C] becomes [B, C, A]. In battle it
        // rotates battle.partypointer, and outside battle it rotates playerdata animid values. The
        // parameter shadows the static battle field, hence the MainManager.battle qualifier. The
        // first slot's value is saved before it is overwritten.
        int storage = 0;
        // This tests the static battle object, not the parameter, so the sound plays whenever no
        // battle exists.
        if(MainManager.battle == null) PlaySound("Switch");
        for(int i = 0; i < instance.playerdata.Length; i++)
        {
            if(i == 0)
            {
                if (battle)
                    storage = MainManager.battle.partypointer[i];
                else
                    storage = instance.playerdata[i].animid;
            }
            // Wraps the last slot to slot 0. That value is then replaced by the saved copy,
            // because slot 0 has already been overwritten.
            int next = i + 1;
            if (next >= instance.playerdata.Length) next = 0;
            if (!battle)
            {
                instance.playerdata[i].animid = instance.playerdata[next].animid;
                // In battle, partypointer is rotated with playerdata.Length as its bound, so both
                // arrays are assumed to be the same length.
                if(i == instance.playerdata.Length - 1)
                {
                    instance.playerdata[i].animid = storage;
                }
            }
            else
            {
                MainManager.battle.partypointer[i] = MainManager.battle.partypointer[next];
                if (i == instance.playerdata.Length - 1)
                {
                    MainManager.battle.partypointer[i] = storage;
                }
            }
            if(!battle)
            {
                if (instance.switchicon != null)
                {
                    // Runs on every pass but reads slot 0, which is final after the first pass, so
                    // the icon shows the new leader at half opacity.
                    instance.switchicon.sprite = guisprites[instance.playerdata[0].animid + 94];
                    instance.switchicon.color = new Color(1f, 1f, 1f, 0.5f);
                }
                // The leader's emoticon height grows with animid: animid 0 gives 1.8, and animid 2
                // gives 1.8 + 0.5 = 2.3.
                instance.playerdata[0].entity.emoticonoffset = new Vector3(0f, 1.8f + (0.25f * instance.playerdata[0].animid), -0.1f);
            }
        }
    }

    static float[] keyhold = new float[2];

    /// <summary>
    /// Same lookup with no caller, so the "caller" alias returns null.
    /// </summary>
    public static EntityControl GetEntity(string id)
    {
        return GetEntity(id, null);
    }

    /// <summary>
    /// Outside battle, "this", "caller" and define aliases are checked first. In battle the string
    /// is always parsed as a number.
    /// </summary>
    public static EntityControl GetEntity(string id, EntityControl caller)
    {
        if(!instance.inbattle)
        {
            // "this" resolves to the EntityControl on instance.tailtarget.
            if (id == "this") return instance.tailtarget.GetComponent<EntityControl>();
            if (id == "caller") return caller;
            // Each define entry is a name and number pair. The name is matched case-insensitively
            // and the number is parsed, so "Guard" matches "guard".
            if (define != null && define.Count > 0)
            {
                string[][] list = define.ToArray();
                for (int i = 0; i < define.Count; i++)
                {
                    if(list[i][0].ToLower() == id.ToLower())
                    {
                        return GetEntity(Convert.ToInt32(list[i][1]));
                    }
                }
            }
        }
        // Convert.ToInt32 throws a FormatException for text that is neither a number nor a matched
        // alias.
        return GetEntity(Convert.ToInt32(id));
    }

    /// <summary>
    /// Ten input binding slots, each filled with the same starting value.
    /// </summary>
    public static int[] joybinds = new int[] { -55, -55, -55, -55, -55, -55, -55, -55, -55, -55 };

    public static int[] overridedlist = null;

    /// <summary>
    /// Five limits, one for each position in the array.
    /// </summary>
    public static int[] librarylimit = new int[] { 50, 90, 70, 30, 100 };

    //settingsindex is used to convert the value in the slider to an integer index of its related setting
    public static int[] settingsindex = new int[] { 33, 34, 160, 28, 29, 32, 116, 30, 31, 147, 140, 156, 80, 157, 35, 36, 183, 222, 231, 239, 245, 261 };

    public static bool debugskill = false;

    /// <summary>
    /// Starts at -1 until a language is chosen.
    /// </summary>
    public static int languageid = -1;

    /// <summary>
    /// Seven selectable window sizes, all with a 16:9 ratio.
    /// </summary>
    public static Vector2[] resolution = new Vector2[] { new Vector2(1024f, 576f), 
                                                        new Vector2(1152f, 648f), 
                                                        new Vector2(1280f, 720f), 
                                                        new Vector2(1366f, 768f), 
                                                        new Vector2(1600f, 900f), 
                                                        new Vector2(1920f, 1080f), 
                                                        new Vector2(3840f, 2160f) };

    /// <summary>
    /// Default values for several display and input settings, declared on one line.
    /// </summary>
    public static int fps = 1, enableoutline = 2, eventtoss = -1, particlelevel = 2, vsync = 0, basefont = 0, usejoystick = 1;

    public static int forcejoystick = -1;

    /// <summary>
    /// Default volume levels in the 0 to 1 range.
    /// </summary>
    public static float musicvolume = 0.4f, soundvolume = 0.5f, bleepvolume = 0.5f;

    public static float musicresume = -1;

    public static float messagebreak = 10.5f, itemdescbreak = 10.5f;

    public static Vector2 defaultlistpos = new Vector2(4f, 0.5f);

    public static Vector2 letteroffset = new Vector2(0f, -0.1f);

    /// <summary>
    /// Seven scale factors, from full size down to 0.4.
    /// </summary>
    public static float[] downsamples = new float[] { 1f, 0.9f, 0.8f, 0.75f, 0.6f, 0.5f, 0.4f };

    public static Vector3 bubblepos = new Vector3(0f, 4.15f, 10f);

    /// <summary>
    /// Fixed camera position and Euler angle used for battles, next to the default follow offset
    /// below.
    /// </summary>
    public static Vector3 battlecampos = new Vector3(0f, 3f, -9.25f), battlecamangle = new Vector3(5, 0, 0);

    public static Vector3 defaultcamoffset = new Vector3(0f, 2.25f, -8.25f), defaultcamangle = new Vector3(10, 0);

    public static Vector3 entityactive = new Vector3(0.6f, 1.25f, -1f);

    public static readonly string asiansize = "|size,0.8,0.9|";

    //1. Regional Representative
    //2. Ghosthunt time
    //3. Pandora's box
    //4. Flame cleanser
    //5. Original artist
    private static int[] bountyquests = new int[] { 9, 23, 8, 21, 10 };

    //pre configurated buttons for 8 ways and select
    public static int[] preconfigjoy = new int[] { 0, 1, 2, 3, 4, 5, 6, 7, 8 };

    /// <summary>
    /// Holds nine entries, the same count as preconfigjoy.
    /// </summary>
    public static int[] precjoystring = new int[] { 225, 226, 227, 232, 233, 228, 229, 242, 269 };

    /// <summary>
    /// Maps a number to an entity. Ids of 1000 and above are temporary followers, and the rest
    /// depend on battle state. Any id that matches nothing returns null.
    /// </summary>
    public static EntityControl GetEntity(int id)
    {
        //summoned/follow entities
        if (id >= 1000)
        {
            // Id 1000 is the first temporary follower, 1001 the second, and so on.
            return map.tempfollowers.ToArray()[id - 1000];
        }
        if (!instance.inbattle)
        {
            // Ids -1, -2 and -3 pick party slots 0, 1 and 2 when that slot exists and has an
            // entity.
            if(id == -1)
            {
                if (instance.playerdata.Length > 0 && instance.playerdata[0].entity != null) return instance.playerdata[0].entity;
            }
            else if (id == -2)
            {
                if (instance.playerdata.Length > 1 && instance.playerdata[1].entity != null) return instance.playerdata[1].entity;
            } else if(id == -3)
            {
                if (instance.playerdata.Length > 2 && instance.playerdata[2].entity != null) return instance.playerdata[2].entity;
            } else if(id == -4)
            {
                // Ids -4, -5 and -6 search the party for the member whose entity animid is 0, 1 or
                // 2, so they follow a character rather than a slot.
                for(int i = 0; i < instance.playerdata.Length; i++)
                {
                    if (instance.playerdata[i].entity.animid == 0) return instance.playerdata[i].entity;
                }
            }
            else if (id == -5)
            {
                for (int i = 0; i < instance.playerdata.Length; i++)
                {
                    if (instance.playerdata[i].entity.animid == 1) return instance.playerdata[i].entity;
                }
            }
            else if (id == -6)
            {
                for (int i = 0; i < instance.playerdata.Length; i++)
                {
                    if (instance.playerdata[i].entity.animid == 2) return instance.playerdata[i].entity;
                }
            }
            else
            {
                // Non-negative ids index map.entities, with bounds and null checked.
                if (map != null && id < map.entities.Length && id >= 0 && map.entities[id] != null) return map.entities[id];
            }
        }
        else
        {
            if(id < 0)
            {
                if(battle.extraentities != null && battle.extraentities.Length > 0)
                {
                    // In battle, negative ids index extraentities from 0: -1 gives index 0 and -2
                    // gives index 1.
                    return battle.extraentities[Mathf.Abs(id + 1)];
                }
            }
            else
            {
                // Party members come first and enemies follow. With three party members, id 4
                // gives enemydata[1].
                if (id < instance.playerdata.Length)
                    return instance.playerdata[id].battleentity;
                else
                    return battle.enemydata[id - instance.playerdata.Length].battleentity;
            }
        }
        return null;
    }

    /// <summary>
    /// Returns prize ids whose flag is 2 when caravan is true, or flag numbers whose flag is 1
    /// otherwise. It returns null instead of an empty array when nothing matches.
    /// </summary>
    public static int[] PrizeBadges(bool caravan)
    {
        List<int> list = new List<int>();

        for (int i = 0; i < instance.prizeflags.Length; i++)
        {
            // && binds tighter than ||, so this reads as (caravan and flag 2) or (not caravan and
            // flag 1).
            if (caravan && instance.flagvar[instance.prizeflags[i]] == 2 || !caravan && instance.flagvar[instance.prizeflags[i]] == 1) list.Add(caravan ? instance.prizeids[i] : instance.prizeflags[i]);
        }

        if (list.ToArray().Length > 0) return list.ToArray();

        return null;
    }

    //get prize ID by the flag value from the enemy
    public static int GetEnemyPrizeID(int flagvalue)
    {
        // Returns the index of the first prizeflags entry equal to flagvalue, or -1 if there is
        // none.
        for (int i = 0; i < instance.prizeflags.Length; i++)
        {
            if (instance.prizeflags[i] == flagvalue) return i;
        }
        return -1;
    }

    /// <summary>
    /// Resolves the ids in order, with no extra entities appended.
    /// </summary>
    public static EntityControl[] GetEntities(params int[] ids)
    {
        return GetEntities(ids, null);
    }

    /// <summary>
    /// Each id goes through GetEntity(int), so unresolved ids stay in the result as nulls, keeping
    /// positions aligned with ids.
    /// </summary>
    public static EntityControl[] GetEntities(int[] ids, EntityControl[] ads)
    {
        List<EntityControl> entities = new List<EntityControl>();
        for (int i = 0; i < ids.Length; i++)
        {
            entities.Add(GetEntity(ids[i]));
        }
        // Extra entities are appended after the resolved ids.
        if (ads != null) entities.AddRange(ads);
        return entities.ToArray();
    }

    /// <summary>
    /// Passes zeros for both limits, so the result is always eased on each axis.
    /// </summary>
    public static Vector3 SmoothLerp(Vector3 a, Vector3 b, float t)
    {
        return SmoothLerp(a, b, t, 0, 0);
    }

    /// <summary>
    /// Eases each axis with Mathf.SmoothStep, except that t below onlythrough or above onlyafter
    /// uses plain linear interpolation. A limit of 0 or less disables it. For example, with
    /// onlythrough 0.2, t = 0.1 is linear and t = 0.5 is eased.
    /// </summary>
    public static Vector3 SmoothLerp(Vector3 a, Vector3 b, float t, float onlythrough, float onlyafter)
    {
        if (onlythrough > 0 && t < onlythrough) return Vector3.Lerp(a, b, t);
        if (onlyafter > 0 && t > onlyafter) return Vector3.Lerp(a, b, t);
        return new Vector3(Mathf.SmoothStep(a.x, b.x, t),
                           Mathf.SmoothStep(a.y, b.y, t),
                           Mathf.SmoothStep(a.z, b.z, t));
    }
}
