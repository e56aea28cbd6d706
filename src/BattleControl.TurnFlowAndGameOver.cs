/*
 * Runs the battle's per-frame turn flow and its game-over handling. Update is the entry point and
 * does nothing while cancelupdate or the pause menu is set. Otherwise it refreshes the EXP
 * counter, enemy HP bars, block input and scripted events, then picks one actor. On the player
 * side that is the first free party member in partypointer order, then chompy, then the AI party,
 * and finally the enemies; on the enemy side it is the first enemy able to act, or AdvanceMainTurn
 * once none is free. The shared flags action, enemy, inevent and cancelupdate decide which branch
 * runs. GameOver ends in Retry, ReloadInitialData or SetFlags, which copy values back from sdata.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using UnityEngine;
using System;

public partial class BattleControl:MonoBehaviour
{
    /// <summary>
    /// Acts only when no event or action is running and at least one enemy exists. A queued
    /// calleventnext takes priority over everything else; otherwise global flags, flagvar[11] and
    /// the turn count choose a dialogue or an exit.
    /// </summary>
    private void CheckEvent()
    {
        if (!inevent && !action && enemydata.Length>0)
        {
            if (calleventnext > -1)
            {
                StartCoroutine(EventDialogue(calleventnext));
                // Reset to -1 right after starting the event so the same queued event is not
                // started again on the next frame.
                calleventnext = -1;
            }
            else
            {
                // With flags[15] clear, flagvar[11] alone decides: 0 starts event 0, 2 starts
                // event 2, and 3 leaves the battle on turn 3. Any other value does nothing.
                if (!MainManager.instance.flags[15])
                {
                    if (MainManager.instance.flagvar[11] == 0)
                    {
                        //normal event
                        StartCoroutine(EventDialogue(0));
                    }
                    else if (MainManager.instance.flagvar[11] == 2)
                    {
                        StartCoroutine(EventDialogue(2));
                    }
                    else if (MainManager.instance.flagvar[11] == 3 && turns == 3)
                    {
                        ExitBattle();
                    }
                }
                else
                {
                    // This runs on every call, so the first enemy's hp and def are reset to 999
                    // and 99 each frame. The Contains guard keeps AntiPierce from being added to
                    // weakness more than once.
                    if (enemydata[0].animid == 2 && !MainManager.instance.flags[27])
                    {
                        enemydata[0].hp = 999;
                        enemydata[0].def = 99;
                        if (!enemydata[0].weakness.Contains(AttackProperty.AntiPierce))
                        {
                            enemydata[0].weakness.Add(AttackProperty.AntiPierce);
                        }

                        // Example: with flagvar[11] at 2, event 5 fires on turns 2, 4, 6 and so
                        // on. The turns > 0 test excludes turn 0, where turns % 2 is also 0.
                        if (turns == 2 && MainManager.instance.flagvar[11] == 0)
                        {
                            StartCoroutine(EventDialogue(4));
                        }
                        else if (turns == 3 && MainManager.instance.flagvar[11] == 1)
                        {
                            ExitBattle();
                        }
                        else if (MainManager.instance.flagvar[11] == 2 && turns % 2 == 0 && turns > 0)
                        {
                            StartCoroutine(EventDialogue(5));
                        }
                    }
                    else if (MainManager.instance.flags[16] && !MainManager.instance.flags[24])
                    {
                        StartCoroutine(EventDialogue(3));
                    }
                    else if (!MainManager.instance.flags[37] && MainManager.instance.flagvar[11] < 200 && MainManager.instance.flags[27] && enemydata[0].animid == 2 && enemydata[0].hp < enemydata[0].maxhp / 2 && enemydata[0].hp > 0 && MainManager.GetFreePlayerAmmount() == 0)
                    {
                        StartCoroutine(EventDialogue(7));
                        MainManager.instance.flagvar[11] = 200;
                    }
                    else if (!MainManager.instance.flags[37] && MainManager.instance.flagvar[11] < 150 && MainManager.instance.flags[27] && enemydata[0].animid == 2 && turns == 0)
                    {
                        StartCoroutine(EventDialogue(8));
                        MainManager.instance.flagvar[11] = 150;
                    }
                }
            }

        }
            
            
    }

    /// <summary>
    /// Builds a new array where slot i holds the old entry at order[i]. For example, order {2,0,1}
    /// applied to [A,B,C] gives [C,A,B]. If the lengths differ, enemydata is left as it is, and a
    /// repeated index puts the same entry in two slots.
    /// </summary>
    private void ReorganizeEnemies(int[] order)
    {
        //reorganize by given user order
        if (order.Length == enemydata.Length)
        {
            var newarray = new List<MainManager.BattleData>();
            for (int i = 0; i < order.Length; i++)
            {
                newarray.Add(enemydata[order[i]]);
            }

            enemydata = newarray.ToArray();
        }
    }

    /// <summary>
    /// Setting cancelupdate stops Update from doing any more work while the return runs. enemy =
    /// false and action = true also keep GetBlock's gate closed.
    /// </summary>
    private void ExitBattle()
    {
        StartCoroutine(ReturnToOverworld());
        cancelupdate = true;
        enemy = false;
        action = true;
    }


    void RefreshMusic()
    {

    }
    /// <summary>
    /// The result depends only on blockcooldown: it is true while the cooldown is still at least 16
    /// of the 20 that a block press sets.
    /// </summary>
    bool GetSuperBlock(int id)
    {
        return blockcooldown >= 16;
    }
    /// <summary>
    /// Works only while enemies are acting (enemy and action set, no event) and no other action or
    /// message is running. It reads the block key, sets each player's stance and counts down both
    /// block timers.
    /// </summary>
    void GetBlock()
    {
        if (enemy && action && !inevent)
        {
            if (!doingaction && !MainManager.instance.message)
            {
                //get other input
                if (MainManager.GetKey(-3) && caninputcooldown <= 0 && caninputcooldown <= 0)
                {
                    blockcooldown = 20;
                    caninputcooldown = 37;
                }
                // Collects whether any player needs its normal animation back. UpdateAnim(true) is
                // then called once after the loop rather than once per player.
                var update = false;
                for (int i = 0; i < MainManager.instance.playerdata.Length; i++)
                {
                    if (!MainManager.instance.playerdata[i].battleentity.overrideanim)
                    {
                        // A player at 0 HP who is not yet marked dead is shown in the downed pose,
                        // which takes priority over the stance logic.
                        if (MainManager.instance.playerdata[i].hp == 0 && !MainManager.instance.playerdata[i].battleentity.dead)
                        {
                            MainManager.instance.playerdata[i].battleentity.animstate = (int)MainManager.AnimationStates.DownedBattle;
                        }
                        else if (IsStopped(MainManager.instance.playerdata[i]))
                        {
                            if (MainManager.instance.playerdata[i].isasleep)
                            {
                                MainManager.instance.playerdata[i].battleentity.animstate = (int)MainManager.AnimationStates.SleepBattle;
                            }
                            else if (MainManager.instance.playerdata[i].isnumb || MainManager.HasCondition(MainManager.BattleCondition.Freeze, MainManager.instance.playerdata[i])>-1)
                            {
                                MainManager.instance.playerdata[i].battleentity.animstate = (int)MainManager.AnimationStates.DownedBattle;
                            }
                        }
                        else if (!MainManager.instance.playerdata[i].battleentity.overrideanim)
                        {
                            if (MainManager.instance.playerdata[i].hp > 0)
                            {
                                // Only the targeted player, or every player when playertargetID is
                                // -1, takes Stance1 while the window is open. Everyone else,
                                // including the target once the window closes, asks for an
                                // animation refresh instead.
                                if (playertargetID == -1 || playertargetID == i)
                                {
                                    if (MainManager.instance.playerdata[i].battleentity.animstate != (int)MainManager.AnimationStates.DownedBattle)
                                    {
                                        if (blockcooldown > 0)
                                        {
                                            MainManager.instance.playerdata[i].battleentity.animstate = (int)MainManager.AnimationStates.Stance1;
                                        }
                                        else
                                        {
                                            update = true;
                                        }

                                    }
                                    else
                                    {
                                        update = true;
                                    }
                                }
                                else
                                {
                                    update = true;
                                }
                            }
                            else
                            {
                                update = true;
                            }
                        }
                    }
                }
                // commandsuccess stays true for exactly as long as blockcooldown is positive.
                if (blockcooldown > 0)
                {
                    commandsuccess = true;
                    blockcooldown -= MainManager.framestep;
                }
                else
                {
                    commandsuccess = false;
                    if (caninputcooldown > 0)
                    {
                        caninputcooldown -= MainManager.framestep;
                    }
                }
                if (update)
                {
                    UpdateAnim(true);
                }
            }

        }
    }
    void Update()
    {
        if (!cancelupdate && !MainManager.pausemenu)
        {
            // The EXP display is refreshed only when expreward differs from oldexp, not on every
            // frame.
            if (oldexp != expreward)
            {
                RefreshEXP();
            }
            if (MainManager.instance.inbattle)
            {
                RefreshEnemyHP();
                UpdateSwitchIcon();
                GetBlock();
                CheckEvent();
                if (!action)
                {
                    if (!(inevent))
                    {
                        //do exp counter
                        if (hexpcounter != null)
                        {
            
                            // idletimer counts up only while the TP menu is open and stops at 250;
                            // it drops back to 0 as soon as another menu is selected.
                            if (currentaction != Pick.TPMenu)
                            {
                                idletimer = 0;
                            }
                            else if (idletimer < 250)
                            {
                                idletimer++;
                            }
                            // Once idletimer reaches 200, the counter eases up from y -6.5 to -4.4
                            // and expholder shifts left by 3.25. TieFramerate(0.1f) keeps the
                            // easing speed independent of frame rate.
                            hexpcounter.transform.localPosition = Vector3.Lerp(hexpcounter.transform.localPosition,
        new Vector3(7.4f, idletimer >= 200 ? -4.4f : -6.5f, 10), MainManager.TieFramerate(0.1f));

                            if (expholder != null)
                            {
                                expholder.transform.localPosition = new Vector3(idletimer >= 200 ? -3.25f : 0, 0);
                            }
                        }
                        else
                        {
                            // The counter is built on the first idle frame without one: a tinted
                            // background, an icon, and text showing partyexp padded to two digits,
                            // so 7 appears as "07/" followed by neededexp.
                            hexpcounter = MainManager.NewUIObject("expcounter", MainManager.GUICamera.transform, new Vector3(7.4f, -6.5f, 10), new Vector3(0.5f, 0.6f, 1),MainManager.guisprites[4], 10).transform;
            var o1 = hexpcounter.GetComponent<SpriteRenderer>();
            o1.color = MainManager.instance.charcolor[0];
            MainManager.NewUIObject("icon", hexpcounter, new Vector3(-2.5f, 0), new Vector3(1.25f, 1f, 1f), MainManager.guisprites[27], o1.sortingOrder + 1);
            StartCoroutine(MainManager.SetText("|font,2||sort,20||color,4|"+MainManager.instance.partyexp.ToString().PadLeft(2,'0')+"/|size,0.8|"+MainManager.instance.neededexp, new Vector3( -1.2f, -0.3f), hexpcounter));
            
        
                            hexpcounter.GetChild(1).localScale = new Vector3(1.75f, 1.75f, 1f);
                        }
                        // Enemies flagged with hitaction act immediately. A stopped enemy simply
                        // loses the flag, while the first able one sets enemy and starts DoAction;
                        // break limits this to one start per frame.
                        for (int i = 0; i < enemydata.Length; i++)
                        {
                            if (enemydata[i].hitaction)
                            {
                                if (IsStopped(enemydata[i], true))
                                {
                                    enemydata[i].hitaction = false;
                                }
                                else
                                {
                                    enemy = true;
                                    StartCoroutine(DoAction(enemydata[i].battleentity, i));
                                    break;
                                }
                            }
                        }
                    }
                }
                        
                
                
            }
            if (MainManager.instance.inbattle && !action && !MainManager.instance.message)
            {
                if (!inevent)
                {
                    // guicooldown is reduced by a framerate-tied amount only during non-event
                    // frames with no action or message running.
                    if (guicooldown > 0)
                    {
                        guicooldown -= MainManager.TieFramerate(1);
                    }
                    #region player turn

                    if (!enemy)
                    {
                        UpdateAnim();
                        // Zeroed here so a block window left over from the enemy phase cannot
                        // carry into the player phase.
                        blockcooldown = 0;
                        // A currentturn of -1 means no player has been chosen for this step yet.
                        if (currentturn == -1)
                        {
                            avaliableplayers = MainManager.GetFreePlayerAmmount();
                            if (avaliableplayers > 0)
                            {
                                // Party members are checked in partypointer order, and stopped
                                // members are skipped. The first one with cantmove at 0 or below
                                // that CheckFreePlayers accepts becomes currentturn, and break
                                // ensures only one is picked per frame. AddLastTurn is called only
                                // for parties with more than one member.
                                for (int j = 0; j < MainManager.instance.playerdata.Length; j++)
                                {
                                    if (IsStopped(MainManager.instance.playerdata[partypointer[j]])) continue;
                                    if (MainManager.instance.playerdata[partypointer[j]].cantmove <= 0 && CheckFreePlayers(avaliableplayers, partypointer[j]))
                                    {
                                        currentturn = partypointer[j];
                                        UpdateText();
                                        if (MainManager.instance.playerdata.Length > 1)
                                        {
                                            AddLastTurn(partypointer[j]);
                                        }
                                        PlayerTurn();

                                        break;
                                    }

                                }
                            }
                            else
                            {
                                //chompy turn
                                if (chompy != null && !chompyattacked && enemydata.Length > 0 && !chompylock)
                                {
                                    chompyattack = StartCoroutine(Chompy());
                                }
                                else if (aiparty != null && !aiattacked && enemydata.Length>0)
                                {
                                    StartCoroutine(AIAttack());
                                }
                                else
                                {
                                    // Hands the phase to the enemies. currentturn is set to the
                                    // party length, past every player index, so it neither reads
                                    // as -1 nor matches any player.
                                    enemy = true;
                                    for (int j = 0; j < MainManager.instance.playerdata.Length; j++)
                                    {
                                        MainManager.instance.hud[j].transform.GetChild(0).localPosition = Vector3.zero;
                                    }
                                    currentturn = MainManager.instance.playerdata.Length;
                                }
                                UpdateText();
                            }


                        }
                        else
                        {
                            // While a player is chosen and free players remain, PlayerTurn is
                            // called every frame, with GUIMovement also called when a HUD exists.
                            if (avaliableplayers > 0)
                            {
                                if (MainManager.instance.hud != null && MainManager.instance.hud.Length > 0)

                                {
                                    GUIMovement();
                                }
                                PlayerTurn();

                            }

                        }

                    }

                    #endregion
                    #region enemy turn
                    else
                    {
                        // At most one enemy starts acting per frame. A stopped enemy that does not
                        // act while immobile gets cantmove 1 instead, which uses up its slot so
                        // the loop moves past it on the next frame.
                        var freeenemies = GetFreeEnemies();
                        if (freeenemies > 0)
                        {
                            for (int i = 0; i < enemydata.Length; i++)
                            {


                                if (enemydata[i].cantmove <= 0 && MainManager.GetAlivePlayerAmmount() > 0)
                                {
                                    if (IsStoppedLite(enemydata[i]) && !enemydata[i].actimmobile)
                                    {
                                        enemydata[i].cantmove = 1;
                                    }
                                    else
                                    {
                                        StartCoroutine(DoAction(enemydata[i].battleentity, i));

                                    }
                                    break;
                                }
                                else if (MainManager.GetAlivePlayerAmmount() == 0)
                                {
                                    if (mainturn == null)
                                    {
                                        mainturn = StartCoroutine(AdvanceMainTurn());
                                    }
                                    cancelupdate = true;
                                }
                            }

                        }
                        else
                        {
                            //restart
                            if (mainturn == null)
                            {
                                // When no enemy is free, the round ends. The mainturn guard stops
                                // AdvanceMainTurn from being started again on later frames while
                                // it is still running.
                                mainturn = StartCoroutine(AdvanceMainTurn());
                            }
                        }
                    }
                    #endregion


                }
            }
        }
    }
    void SetTargets()
    {
        // The target rules depend on the current player's animid; unlisted ids leave targets
        // untouched. helpboxid follows that animid, and is -1 when no player is chosen.
        if (currentturn > -1)
        {
            helpboxid = MainManager.instance.playerdata[currentturn].battleentity.animid;
            switch (MainManager.instance.playerdata[currentturn].battleentity.animid)
            {
            case 0:
                GetAvaliableTargets();
                break;
            case 1:
                GetAvaliableTargets(true, true, -2);
                break;
            case 2:
                GetAvaliableTargets(true, false, -3);
                break;
            default:
                break;
            }
        }
        else
        {
            helpboxid = -1;
        }

    }

    bool HPBarOnOther(int thisid)
    {
        // For these enemies the HP bar can also show based on a different library entry: index 98
        // for PitcherFlytrap and index 91 for either key.
        switch ((MainManager.Enemies)thisid)
        {
        case MainManager.Enemies.PitcherFlytrap:
            return MainManager.instance.librarystuff[1, 98];
        case MainManager.Enemies.KeyL:
        case MainManager.Enemies.KeyR:
            return MainManager.instance.librarystuff[1, 91];
        default:
            return false;
        }
    }
    void RefreshEnemyHP()
    {
        for (int i = 0; i < enemydata.Length; i++)
        {
            if (enemydata[i].battleentity.hpbar!=null)
            {
                // hidehp holds the bar hidden only when it is already inactive; a bar that is
                // active still goes through the normal checks below.
                if (enemydata[i].hidehp && !enemydata[i].battleentity.hpbar.gameObject.activeSelf)
                {
                    enemydata[i].battleentity.hpbar.gameObject.SetActive(false);
                }
                else
                {
                    // The base rule shows the bar if the enemy's library entry is set, the scope
                    // is equipped or HPBarOnOther allows it, and no help box is open. While no
                    // chompy attack runs, the bar is also hidden during messages, actions, an open
                    // item list, events and the enemy phase, so in practice it shows during player
                    // selection.
                    bool shouldbeactive = (MainManager.instance.librarystuff[1, enemydata[i].animid] || scopeequipped || HPBarOnOther(enemydata[i].animid)) && helpbox == null;
                    if (chompyattack == null)
                    {
                        if (!MainManager.instance.message)
                        {
                            if (!action)
                            {
                                if (MainManager.instance.itemlist == null)
                                {
                                    if (!inevent)
                                    {
                                        if (enemy)
                                        {
                                            shouldbeactive = false;
                                        }
                                    }
                                    else
                                    {
                                        shouldbeactive = false;
                                    }

                                }
                                else
                                {
                                    shouldbeactive = false;
                                }
                            }
                            else
                            {
                                shouldbeactive = false;
                            }
                        }
                        else
                        {
                            shouldbeactive = false;
                        }

                    }


                    // SetActive is called only when the state actually changes.
                    if (enemydata[i].battleentity.hpbar.gameObject.activeSelf != shouldbeactive)
                    {
                        enemydata[i].battleentity.hpbar.gameObject.SetActive(shouldbeactive);
                    }


                }
                // The float casts avoid integer division, which would round most values down to 0.
                // For example, 15/20 gives a fill scale of 0.75.
                enemydata[i].battleentity.hpbar.GetChild(0).GetChild(0).localScale = new Vector3((float)enemydata[i].hp / (float)enemydata[i].maxhp, 1, 1);
                // The width is based on the text from the previous frame, because the text is only
                // updated after this line. For example, "15" gives 0.65 + 0.25 + 0.5 = 1.4.
                enemydata[i].battleentity.hpbar.GetChild(0).GetChild(1).localScale = new Vector3(0.65f +(0.25f + 0.25f * enemydata[i].battleentity.hpbarfont.text.Length), 1, 1);
                enemydata[i].battleentity.hpbarfont.text = string.Empty + enemydata[i].hp;
            }
        }
    }

    /// <summary>
    /// Ticks one battler's conditions at the end of a turn. Each entry gets its per-turn effect if
    /// the battler is alive and is counted down; expired entries are then removed, and the status
    /// flags and cantmove are recomputed. delay is only ever set to true here, and marks that a
    /// visible effect was played.
    /// </summary>
    void AdvanceTurnEntity(ref MainManager.BattleData t, ref bool delay)
    {
        var player = t.battleentity.CompareTag("Player");
        var flipatkdown = false;
        var remindices = new List<int>();

        // Condition entries are int arrays of [condition id, turns left]. ToArray copies only the
        // outer list, so decrementing [i][1] changes the stored entry itself.
        for (int i = 0; i < t.condition.ToArray().Length; i++)
        {

      
            if (t.hp > 0)
            {
                var skipaction = false;
                switch ((MainManager.BattleCondition)t.condition.ToArray()[i][0])
                {
                    case MainManager.BattleCondition.Poison:
                        // With badge 26, poison heals 1 HP instead of dealing damage. If badge 27
                        // is also equipped, skipaction stops the countdown, so the poison never
                        // runs out here.
                        if (player && MainManager.BadgeIsEquipped(26, t.battleentity.animid))
                        {
                            t.hp++;

                            t.hp = Mathf.Clamp(t.hp, 0, t.maxhp);
                            var pl = MainManager.SoundIsPlaying("Heal");
                            if (pl == -1 || MainManager.sounds[pl].time > 0.5f)
                            {
                                MainManager.PlaySound("Heal");
                            }
                            ShowDamageCounter(1, 1, t.battleentity.transform.position + new Vector3(0, 1),new Vector3(0,2));
                            skipaction = MainManager.BadgeIsEquipped(27, t.battleentity.animid);
                        }
                        else
                        {
                            // Damage is ceil(maxhp / 10) - 1, clamped to 1..3 for players and 1..2
                            // for others. For example, maxhp 25 gives 3 - 1 = 2, and maxhp 50
                            // gives 4, which becomes 3 for a player and 2 for an enemy.
                            DoDamage(null, ref t,Mathf.Clamp(Mathf.CeilToInt(t.maxhp / 10f) - 1, 1, player ? 3 : 2),
                      AttackProperty.NoExceptions, new DamageOverride[] { DamageOverride.NoFall, DamageOverride.NoIceBreak, DamageOverride.FakeAnim, DamageOverride.DontAwake }, false);
                        }
                        
                        // If the damage reached 0, the override animation is released, and the
                        // clamp below then raises hp back to 1, so poison leaves the battler at 1
                        // HP or more.
                        if (t.hp == 0)
                        {
                            t.battleentity.overrideanim = false;
                            t.battleentity.Invoke("OverrideOver",1);
                        }
                        t.hp = Mathf.Clamp(t.hp, 1, t.maxhp);
                        delay = true;
                        break;
                    case MainManager.BattleCondition.Fire:
                        MainManager.PlaySound("Flame");
                        // Damage is ceil(maxhp / 7.5) - 1, clamped to 2..3. For example, maxhp 10
                        // gives 1, which becomes 2, and maxhp 30 gives 3. Like poison, it leaves
                        // the battler at 1 HP or more.
                        DoDamage(null, ref t, Mathf.Clamp(Mathf.CeilToInt(t.maxhp / 7.5f) - 1, 2, 3),
                AttackProperty.NoExceptions, new DamageOverride[] { DamageOverride.NoFall, DamageOverride.NoIceBreak, DamageOverride.FakeAnim, DamageOverride.DontAwake }, false);

                        if (t.hp == 0)
                        {
                            t.battleentity.overrideanim = false;
                            t.battleentity.Invoke("OverrideOver",1);
                        }
                        t.hp = Mathf.Clamp(t.hp, 1, t.maxhp);
                        delay = true;
                        break;
                    case MainManager.BattleCondition.Eaten:
                        // Eaten is never counted down here. Each turn the battler, read through
                        // playerdata[t.trueid], loses ceil(maxhp / 10) + 1, and the eating enemy
                        // is healed by the same amount; maxhp 20 gives 3.
                        skipaction = true;
                        delay = true;
                        if (t.eatenby!=null && MainManager.instance.playerdata[t.trueid].hp > 0)
                        {
                            var damage = Mathf.Clamp(Mathf.CeilToInt(t.maxhp / 10f) +1, 1, 99);
                            var enemyid = GetEnemyID(t.eatenby.transform);
                    DoDamage(null, ref t, damage,
            AttackProperty.NoExceptions, new DamageOverride[] { DamageOverride.NoCounter }, false);
                    ShowDamageCounter(0, damage, enemydata[enemyid].cursoroffset, new Vector3(0, 2));
                    Heal(ref enemydata[enemyid], damage);
                        }
                // This check runs even when eatenby is null. If that party member is at 0 HP,
                // event 19 starts and its handle is kept in checkingdead.
                if (MainManager.instance.playerdata[t.trueid].hp <= 0)
                {
                    checkingdead = StartCoroutine(EventDialogue(19));
                }
                        break;
                    case MainManager.BattleCondition.Freeze:
                        t.battleentity.PlaySound("Freeze",1,1.5f);
                        t.battleentity.shakeice = true;
                        delay = true;
                        break;
                    case MainManager.BattleCondition.Numb:
                        delay = true;
                        MainManager.PlayParticle("ElecFast", t.battleentity.transform.position + Vector3.up);
                        StartCoroutine(t.battleentity.ShakeSprite(new Vector3(0.1f, 0.15f), 40));
                        t.battleentity.PlaySound("Shock", 1,1.25f);
                        break;
                    case MainManager.BattleCondition.Sleep:
                    case MainManager.BattleCondition.GradualHP:
                        // Healing happens only below max HP. Sleep heals ceil(maxhp * 0.1),
                        // tripled by badge 47 and capped at 4 for non-players; GradualHP heals a
                        // flat 2. For example, maxhp 35 gives 4, or 12 with the badge.
                        if (t.hp < t.maxhp)
                        {
                            var gain = 0;
                            switch ((MainManager.BattleCondition)t.condition.ToArray()[i][0])
                            {
                                case MainManager.BattleCondition.Sleep:
                                    gain = Mathf.CeilToInt(t.maxhp * 0.1f);
                                    if (MainManager.BadgeIsEquipped(47,t.trueid))
                                    {
                                        gain = gain * 3;
                                    }
                                    if (!t.battleentity.CompareTag("Player"))
                                    {
                                        gain = Mathf.Clamp(gain, 0, 4);
                                    }

                                    break;
                                default:
                                    gain = 2;
                                    break;
                            }
                            ShowDamageCounter(1,gain, t.battleentity.transform.position + t.cursoroffset, Vector3.up);
                            t.hp = Mathf.Clamp(t.hp + gain,0, t.maxhp);
                            MainManager.PlaySound("Heal");
                            delay = true;
                        }
                        break;
                    case MainManager.BattleCondition.GradualTP:
                        // TP is shared by the party, so each battler with GradualTP adds 2,
                        // clamped to maxtp.
                        if (MainManager.instance.tp < MainManager.instance.maxtp)
                        {
                            MainManager.PlaySound("Heal2");
                            var gain = 2;
                            ShowDamageCounter(2, gain, t.battleentity.transform.position + t.cursoroffset, Vector3.up);
                            MainManager.instance.tp = Mathf.Clamp(MainManager.instance.tp + gain,0, MainManager.instance.maxtp);
                            delay = true;
                        }
                        break;
                    case MainManager.BattleCondition.EventStop:
                        break;

                }

                if (!skipaction)
                {
                    // Flipped only counts down while HasCondition returns more than 1 turn left,
                    // so a Flipped with 1 turn left keeps its duration.
                    if (t.condition.ToArray()[i][0] != (int)MainManager.BattleCondition.Flipped || MainManager.HasCondition(MainManager.BattleCondition.Flipped, t) > 1)
                    {
                        t.condition.ToArray()[i][1]--;
                    }

                }
            }

            // The expiry check also runs for battlers at 0 HP, so their conditions are still
            // removed once they reach 0.
            if (t.condition.ToArray()[i][1] <= 0)
            {

                switch ((MainManager.BattleCondition)t.condition.ToArray()[i][0])
                {
                    case MainManager.BattleCondition.Numb:
                        t.isnumb = false;
                        // The 1 set here is reduced to 0 further down unless firststrike is set or
                        // hp is 0, so recovery only costs a turn during a first strike.
                        t.cantmove = 1;
                        break;
                    case MainManager.BattleCondition.Sleep:
                        t.isasleep = false;
                        t.cantmove = 1;
                        break;
                    case MainManager.BattleCondition.Freeze:
                    case MainManager.BattleCondition.EventStop:
                        if (t.battleentity.icecube != null)
                        {
                            t.battleentity.BreakIce();
                        }
                        t.cantmove = 1;
                        break;
                    case MainManager.BattleCondition.Shield:
                        t.battleentity.shieldenabled = false;
                        break;
                    case MainManager.BattleCondition.AttackUp:
                        // If AttackUp expires while atkdownonloseatkup is set, flipatkdown records
                        // it so that a 2-turn AttackDown is applied after the removals.
                        if (t.atkdownonloseatkup)
                        {
                            flipatkdown = true;
                            t.atkdownonloseatkup = false;
                        }

                        break;
                    default:
                        break;
                }
                remindices.Add(i);
            }
        }
        if (remindices.Count > 0)
        {
            // Removing from the highest index down keeps the lower stored indices valid; for
            // example, with [1,3], entry 3 is removed before entry 1.
            for (int i = remindices.Count - 1; i >= 0; i--)
            {
                t.condition.RemoveAt(remindices[i]);
            }
        }

        if (flipatkdown)
        {
            MainManager.SetCondition(MainManager.BattleCondition.AttackDown, t,2);
            MainManager.PlaySound("StatDown");
            StartCoroutine(StatEffect(t.battleentity, 2));
        }

        // These flags are rebuilt from the conditions that remain, so an expired sleep or numb is
        // cleared here.
        t.isasleep = MainManager.HasCondition(MainManager.BattleCondition.Sleep, t) > -1;
        t.isnumb = MainManager.HasCondition(MainManager.BattleCondition.Numb, t) > -1;
        bool frost = MainManager.HasCondition(MainManager.BattleCondition.Freeze, t) > -1;
        bool evstop = MainManager.HasCondition(MainManager.BattleCondition.EventStop, t) > -1;
        // During a first strike, the life counters are not advanced and cantmove is not
        // decremented.
        if (!firststrike)
        {
            if (t.hp > 0)
            {
                t.turnsalive++;
            }
            else
            {
                t.turnssincedeath++;
            }
        }

        // Any stopping condition pins enemies at cantmove 1 and players at 0. Stopped players are
        // instead skipped through IsStopped in Update's turn loop.
        if (frost || t.isnumb || t.isasleep || evstop)
        {
            if (!player)
            {
                t.cantmove = 1;
            }
            else
            {
                t.cantmove = 0;
            }

        }
        else
        {
            if (t.hp > 0 && !firststrike)
            {
                // cantmove is reduced by 1 per turn, or by 2 once when moreturnnextturn was set;
                // for example, 0 becomes -2.
                t.cantmove--;
                if (t.moreturnnextturn)
                {
                    t.cantmove--;
                    t.moreturnnextturn = false;
                }
            }
            else
            {
                if (t.hp == 0)
                {
                    t.cantmove = 0;
                }
            }
        }
        // These per-turn flags are reset for every battler, whatever branch was taken above.
        t.tired = 0;
        t.didnothing = false;
        t.haspassed = false;
    }
    void SetFlags()
    {
        // Copies are made over the lengths of the sdata arrays, so the global flags and flagvar
        // arrays must be at least that long.
        for (int i = 0; i < sdata.flags.Length; i++)
        {
            MainManager.instance.flags[i] = sdata.flags[i];
        }
        for (int i = 0; i < sdata.flagvar.Length; i++)
        {
            MainManager.instance.flagvar[i] = sdata.flagvar[i];
        }

    }

    /// <summary>
    /// skipsetup is true when GameOver restarts itself after the missing-save message. In that case
    /// cleanup and the fade are skipped, and the prompt reappears with only the plain box style.
    /// </summary>
    IEnumerator GameOver(bool skipsetup)
    {
        var text = "|boxstyle,-1|";
        if (!skipsetup)
        {
            if (smallexporbs != null)
            {
                if (smallexporbs.Length > 0)
                {
                    for (int i = 0; i < smallexporbs.Length; i++)
                    {
                        if (smallexporbs[i] != null)
                        {
                            Destroy(smallexporbs[i].gameObject);
                        }
                    }
                }
            }
            if (bigexporbs != null)
            {
                if (bigexporbs.Length > 0)
                {
                    for (int i = 0; i < bigexporbs.Length; i++)
                    {
                        if (bigexporbs[i] != null)
                        {
                            Destroy(bigexporbs[i].gameObject);
                        }
                    }
                }
            }
            // Setting action and cancelupdate stops Update's turn logic. With action set, the
            // RefreshEnemyHP call then hides the bars, unless a chompy attack is still running.
            action = true;
            cancelupdate = true;
            RefreshEnemyHP();
            // Global flags go back to their sdata values before the player picks any option.
            SetFlags();
            MainManager.instance.hudcooldown = -1;
            MainManager.FadeMusic(0.035f);
            MainManager.PlayTransition(4, -10, 0.05f, Color.black);
            yield return null;
            // After waiting one frame, transitionobj[0] is moved and given sortingOrder -100.
            MainManager.instance.transitionobj[0].localPosition = new Vector3(0, 0, 15);
            MainManager.instance.transitionobj[0].GetComponent<SpriteRenderer>().sortingOrder = -100;
            yield return new WaitForSeconds(2f);
            if (cursor != null)
            {
                Destroy(cursor.gameObject);
            }

            var gameovert = MainManager.PlaySound("Gameover");
            // The game-over sound plays at the music volume rather than the sound-effect level.
            gameovert.volume = MainManager.musicvolume;

            text = "|boxstyle,-1||center||line||line||line||line||line||halfline||spd,0||color,4||sort,10||fadeletter|" + MainManager.menutext[146] + "|fwait,4.5|";
        }
        if (actiontext != null)
        {
            Destroy(actiontext.gameObject);
        }
        if (hexpcounter != null)
        {
            Destroy(hexpcounter.gameObject);
        }
        // With canflee, the prompt has two options: 0 loads the save and 1 goes to the title.
        // Otherwise it has four: 0 retry, 1 pause menu then retry, 2 load the save, 3 title.
        if (canflee)
        {
            StartCoroutine(MainManager.SetText(text + "|prompt,menu,3,2,78,78,135,36|"));

        }
        else
        {
            StartCoroutine(MainManager.SetText(text + "|prompt,menu,4.5,4,78,78,78,78,134,136,135,36|"));
        }
        // First waits for the prompt box to exist so it can be moved, then waits for the message
        // to close, which is when a choice has been made.
        while (MainManager.instance.promptbox == null)
        {
            yield return null;
        }
        MainManager.instance.promptbox.transform.localPosition = new Vector3(0, 0, 10);
        
        while (MainManager.instance.message)
        {
            yield return null;
        }
        MainManager.StopSound("Gameover", 0.002f);
        
        if (!canflee && MainManager.instance.option == 0)
        {
           
            Retry(false);
        }
        else if (!canflee && MainManager.instance.option == 1)
        {
            //restore the data from the start of the battle
            ReloadInitialData();
            // The pause menu opens with inbattle off, and badges are reapplied one frame later.
            // Retry(true) then skips ReloadInitialData, so any changes made in the menu are kept.
            MainManager.instance.inbattle = false;
            MainManager.instance.transitionobj[0].GetComponent<SpriteRenderer>().sortingOrder = -100;
            MainManager.pausemenu = new GameObject("PauseMenu").AddComponent<PauseMenu>();
            yield return null;
            MainManager.ApplyBadges();
            while (MainManager.pausemenu != null)
            {
                yield return null;
            }
            Retry(true);
        }
        else if ((!canflee && MainManager.instance.option == 2) || (canflee && MainManager.instance.option == 0))
        {
            //doesnt exist. BACK
            if (!InputIOManager.InputIO.SaveExists(MainManager.saveslot))
            {
                yield return null;
                StartCoroutine(MainManager.SetText("|boxstyle,4||center||halfline||spd,0|"+MainManager.menutext[145]));
                while (MainManager.instance.message)
                {
                    yield return null;
                }
                // When no save exists, a message is shown and GameOver restarts with skipsetup
                // set. The new handle is stored in gameover.
                gameover = StartCoroutine(GameOver(true));
            }
            else
            {
                //exist. LOAD AND CANCEL GAMEOVER
                
                yield return EventControl.halfsec;
                MainManager.ReloadSave();
                MainManager.instance.inbattle = false;
                MainManager.instance.minipause = true;
                MainManager.instance.pause = false;
                // Removes this component once the save has been reloaded.
                Destroy(this);
            }
        }

        else if ((!canflee && MainManager.instance.option == 3) || canflee && MainManager.instance.option == 1)
        {
            //TITLE SCREEN
            MainManager.StopSound("CrowdChatter");
            yield return EventControl.halfsec;
            SceneManager.LoadScene(0);
        }
        
        yield return null;
    }
    void ReloadInitialData()
    {
        // TP and each HP value are clamped to the current maxima. The first item list is replaced
        // with a new list built from sdata.items.
        MainManager.instance.tp = Mathf.Clamp(sdata.tp, 0, MainManager.instance.maxtp);

        for (int i = 0; i < MainManager.instance.playerdata.Length; i++)
        {
            MainManager.instance.playerdata[i].atk = sdata.atk[i];
            MainManager.instance.playerdata[i].def = sdata.def[i];
            MainManager.instance.playerdata[i].hp = Mathf.Clamp(sdata.hp[i],0, MainManager.instance.playerdata[i].maxhp);
            MainManager.instance.playerdata[i].lockitems = sdata.partyitemuse[i];
        }
        MainManager.instance.items[0] = new List<int>();
        for (int i = 0; i < sdata.items.Length; i++)
        {
            MainManager.instance.items[0].Add(sdata.items[i]);
        }
    }
    /// <summary>
    /// Clears leftover projectiles, the battle map and the camera, and resets the chompy and AI
    /// flags. The skybox is stored in tskybox and cleared, and the encounter is restored from
    /// sdata. StartBattle then restarts with the parameters saved in sdata; skipdata leaves stats
    /// and items as they are.
    /// </summary>
    void Retry(bool skipdata)
    {
        if (delprojs!=null)
        {
            for (int i = 0; i < delprojs.Length; i++)
            {
                if (delprojs[i].obj!=null)
                {
                    Destroy(delprojs[i].obj);
                }
            }
        }
        delprojs = null;
        Destroy(battlemap);
        SetDefaultCamera(true);
        chompyattacked = false;
        aiattacked = false;
        tskybox = RenderSettings.skybox;
        RenderSettings.skybox = null;
        MainManager.instance.enemyencounter = sdata.encounter;
        if (!skipdata) ReloadInitialData();
        StartCoroutine(StartBattle(sdata.enemies,sdata.stage,sdata.adv,sdata.music,sdata.called,canflee));
    }
}
