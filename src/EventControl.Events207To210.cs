/*
 * Scripted story coroutines for four events, each run as a Unity coroutine that polls
 * MainManager.instance.message every frame so it waits for on-screen dialogue to close before it
 * moves actors, starts battles or card games, or changes saved flags. Event207 plays one of two
 * scenes chosen by MainManager.map.mapid. Event208 raises partylevel in exchange for money.
 * Event209 walks a group away and reloads the map. Event210 runs up to three card-game rounds
 * against opponents drawn from a shuffled order. They share the npc held in call, the wait objects
 * sec, halfsec, quartersec and tenthsec, and the global state in MainManager.instance, and every
 * path ends with a one-frame yield and EndEvent.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public partial class EventControl : MonoBehaviour
{
    /// <summary>
    /// Dispatches on the current map. AntBridge plays either a one-time walk-away scene or a
    /// repeatable Bounty battle, and FGClearing plays a guard battle and hatching scene. Any other
    /// map skips the switch and only ends the event.
    /// </summary>
    IEnumerator Event207()
    {
        //Wait for dialogue to end
        while (MainManager.instance.message)
        {
            yield return null;
        }
        switch (MainManager.map.mapid)
        {
            case MainManager.Maps.AntBridge:
                // Flag 608 splits AntBridge: the first trigger runs this branch and sets the flag,
                // and every later trigger goes to the battle branch.
                if (!MainManager.instance.flags[608])
                {
                    MainManager.SetCamera(new Vector3(-5f, 0f, 6.5f));
                    // Entities 7 and 8 are fetched together; entity[0] is the speaker and the
                    // point the party keeps facing while the pair walks away.
                    EntityControl[] entity = MainManager.GetEntities(new int[] { 7, 8 });
                    for (int i = 0; i < entity.Length; i++)
                    {
                        entity[i].alwaysactive = true;
                        entity[i].gameObject.layer = 9;
                    }
                    MainManager.DialogueText("|align,right,true||face,7,-1||face,8,-1|" + MainManager.map.dialogues[14], entity[0].transform, entity[0].npcdata);
                    while (MainManager.instance.message)
                    {
                        yield return null;
                    }
                    for (int i = 0; i < entity.Length; i++)
                    {
                        entity[i].MoveTowards(Vector3.zero, 1, i == 0 ? 23 : 1, 6);
                    }
                    // The party is turned every frame, not once, because entity[0] is still moving
                    // and its position changes each frame.
                    while(!MainManager.EntitiesAreNotMoving(entity))
                    {
                        for(int i = 0; i < MainManager.instance.playerdata.Length; i++)
                        {
                            MainManager.instance.playerdata[i].entity.FaceTowards(entity[0].transform.position);
                        }
                        yield return null;
                    }
                    for (int i = 0; i < entity.Length; i++)
                    {
                        // The pair is destroyed rather than hidden, and flag 608 set right after
                        // keeps this branch from running again.
                        Destroy(entity[i].gameObject);
                    }
                    MainManager.instance.flags[608] = true;
                    MainManager.ResetCamera();
                }
                else
                {
                    // The music fade starts first. The wait below needs both the text to close and
                    // musiccoroutine to clear, so the attack sounds only play after the fade has
                    // finished.
                    MainManager.FadeMusic(0.045f);
                    EntityControl[] entity = MainManager.GetEntities(new int[] { 9, 10, 11 });
                    // This string holds only commands: it flips entities 9, 10 and 11, sets
                    // alignment and ends. No line is read, but message still has to clear before
                    // the loop exits.
                    MainManager.DialogueText("|flip,9,true||flip,10,true||flip,11,true||align,right,true||end|", entity[0].transform, entity[0].npcdata);
                    while(MainManager.instance.message || MainManager.musiccoroutine != null)
                    {
                        yield return null;
                    }
                    
                    // The two attack poses and sounds play first, then the whole party jumps
                    // before the challenge line is shown.
                    entity[1].animstate = EntityControl.AnimState.Jump;
                    entity[0].animstate = EntityControl.AnimState.Slash;
                    MainManager.PlaySound("Woosh2");
                    yield return new WaitForSeconds(0.4f);
                    MainManager.PlaySound("FastWoosh");
                    yield return new WaitForSeconds(0.7f);
                    for(int i = 0; i < MainManager.instance.playerdata.Length; i++)
                    {
                        MainManager.instance.playerdata[i].entity.animstate = EntityControl.AnimState.Jump;
                    }
                    entity[0].animstate = EntityControl.AnimState.Jump;
                    yield return null;
                    MainManager.DialogueText(MainManager.map.dialogues[21], entity[0].transform, entity[0].npcdata);
                    while (MainManager.instance.message)
                    {
                        yield return null;
                    }
                    // battlelossevent is set only for the length of this battle and cleared as
                    // soon as it returns. The Bounty battle uses enemy ids 92, 93 and 94.
                    MainManager.battlelossevent = true;
                    StartCoroutine(BattleControl.StartBattle(new int[] { 92, 93, 94 }, -1, -1, "Bounty", null, true));
                    // The coroutine waits one sec before it polls MainManager.battle, so the loop
                    // runs only after StartBattle has had time to begin.
                    yield return sec;
                    while(MainManager.battle != null)
                    {
                        yield return null;
                    }
                    // Fleeing counts as losing. lost is true when battleresult is false or when
                    // battlefled is true, so a result of true with battlefled also set still takes
                    // the loss path.
                    bool lost = !MainManager.battleresult || MainManager.battlefled;
                    if(lost)
                    {
                        for(int i = 0; i < MainManager.instance.playerdata.Length; i++)
                        {
                            MainManager.instance.playerdata[i].entity.animstate = EntityControl.AnimState.Hurt;
                        }
                    }
                    else
                    {
                        for(int i = 0; i < entity.Length; i++)
                        {
                            entity[i].animstate = EntityControl.AnimState.Spin;
                        }
                    }
                    MainManager.battlelossevent = false;
                    MainManager.ResetCamera(true);
                    yield return null;
                    MainManager.FadeOut();
                    yield return sec;
                    // Which poses were set before the fade depends on lost: the party shows Hurt
                    // on a loss and the three bounty entities Spin on a win.
                    if(lost)
                    {
                        entity[1].animstate = EntityControl.AnimState.Idle;
                        entity[0].animstate = EntityControl.AnimState.CaughtInWeb;
                        yield return halfsec;
                        entity[0].animstate = EntityControl.AnimState.Idle;
                        MainManager.DialogueText(MainManager.map.dialogues[22], entity[0].transform, entity[0].npcdata);
                        while (MainManager.instance.message)
                        {
                            yield return null;
                        }
                    }
                    else
                    {
                        for(int i = 0; i < entity.Length; i++)
                        {
                            // The shakes get longer one after another, with 30, 60 and 90 as the
                            // second argument for i = 0, 1 and 2. The entities then return to Idle
                            // one at a time, a halfsec apart.
                            StartCoroutine(entity[i].ShakeSprite(0.1f, 30 + (30 * i)));
                        }
                        yield return halfsec;
                        for (int i = 0; i < entity.Length; i++)
                        {
                            entity[i].animstate = EntityControl.AnimState.Idle;
                            yield return halfsec;
                        }
                        // The first win shows dialogue 23 and every later win shows 24, because
                        // flag 610 is only set after this line. Both versions end with the same
                        // giveitem command.
                        MainManager.DialogueText(MainManager.map.dialogues[MainManager.instance.flags[610] ? 24 : 23] + "|break||giveitem,-1,75,25|", entity[0].transform, entity[0].npcdata);
                        while (MainManager.instance.message)
                        {
                            yield return null;
                        }
                        MainManager.instance.flags[610] = true;
                    }
                    // Both outcomes reach this ChangeMusic, which follows the FadeMusic at the
                    // start of the branch.
                    MainManager.ChangeMusic();
                }
                break;
            case MainManager.Maps.FGClearing:
                {
                    // mainguys holds entities 3, 4 and 2 in that order, so mainguys[2] is entity
                    // 2. It is the one pinned in place and hatched later, and the code often
                    // touches only the first two.
                    EntityControl[] mainguys = MainManager.GetEntities(new int[] { 3, 4, 2 });
                    EntityControl[] players = MainManager.GetPartyEntities(true);
                    mainguys[2].flip = true;
                    MainManager.SetCamera(new Vector3(0f, 2f));
                    MainManager.FadeMusic(0.025f);
                    // There are four target spots, one per party slot, set in pairs on both sides
                    // of x = 0 at y = 2.
                    MoveParty(new Vector3[] { new Vector3(-3.8f, 2f, -1.1f), new Vector3(3.8f, 2f, -1.1f), new Vector3(-4.8f, 2f, -1.75f), new Vector3(4.8f, 2f, -1.75f) });
                    while(!MainManager.PartyIsNotMoving())
                    {
                        yield return null;
                    }
                    // When the map has a chompy, one extra frame passes before anyone turns, and
                    // the chompy is turned toward mainguys[0] like the party.
                    if(MainManager.map.chompy != null)
                    {
                        yield return null;
                    }
                    for(int i = 0; i < players.Length; i++)
                    {
                        players[i].FaceTowards(mainguys[0].transform.position);
                    }
                    if (MainManager.map.chompy != null)
                    {
                        MainManager.map.chompy.FaceTowards(mainguys[0].transform.position);
                    }
                    yield return halfsec;
                    mainguys[0].MoveTowards(new Vector3(-0.5f, 2f), 0.5f, 23, 6);
                    while (mainguys[0].forcemove)
                    {
                        yield return null;
                    }
                    yield return halfsec;
                    mainguys[0].flip = false;
                    yield return halfsec;
                    mainguys[0].animstate = EntityControl.AnimState.Point;
                    yield return halfsec;
                    // SetAnimForce and LockRigid(true) hold mainguys[2] in the CaughtInWeb pose at
                    // (0, 2, 0.1). LockRigid(false) is only called again for it when all three
                    // leave at the end.
                    mainguys[2].animstate = EntityControl.AnimState.CaughtInWeb;
                    mainguys[2].SetAnimForce();
                    mainguys[2].transform.position = new Vector3(0f, 2f, 0.1f);
                    mainguys[2].LockRigid(true);
                    yield return halfsec;
                    mainguys[0].flip = true;
                    yield return halfsec;
                    // overrideflip keeps the facing set just above while mainguys[0] walks back to
                    // startpos. It is then cleared and flip is set again.
                    mainguys[0].overrideflip = true;
                    mainguys[0].MoveTowards((Vector3)mainguys[0].startpos, 0.3f);
                    while (mainguys[0].forcemove)
                    {
                        yield return null;
                    }
                    mainguys[0].overrideflip = false;
                    mainguys[0].flip = true;

                    yield return halfsec;
                    StartCoroutine(mainguys[2].ShakeSprite(0.05f, 45));
                    yield return sec;
                    yield return halfsec;
                    StartCoroutine(mainguys[2].ShakeSprite(0.05f, 45));
                    yield return sec;
                    yield return sec;
                    MainManager.DialogueText(MainManager.map.dialogues[7], mainguys[1].transform, mainguys[0].npcdata);
                    while (MainManager.instance.message)
                    {
                        yield return null;
                    }

                    MainManager.ChangeMusic(1);
                    for (int i = 0; i < players.Length; i++)
                    {
                        players[i].FlipSimple();
                        players[i].backsprite = false;
                    }
                    // Only the first two mainguys turn; mainguys[2] stays pinned.
                    for (int i = 0; i < 2; i++)
                    {
                        mainguys[i].FlipSimple();
                    }

                    // Spawn guards
                    EntityControl[] guards = new EntityControl[4];
                    for (int i = 0; i < guards.Length; i++)
                    {
                        // Guards spawn at the four corners. x is 13 for i = 0 and 1 and -13 for i
                        // = 2 and 3, and z is 2 for even i and -2 for odd i. The second argument
                        // is 234, 235 and 236, then 234 again for i = 3.
                        guards[i] = EntityControl.CreateNewEntity("leafbug", 235 + (i < 3 ? i : 0) - 1, new Vector3(13 * (i < 2 ? 1 : -1), 0, 2 * (i % 2 == 0 ? 1 : -1)));
                        guards[i].transform.parent = MainManager.map.transform;
                    }
                    yield return null;
                    MainManager.SetCamera(new Vector3(0f, 2f, -2.75f), 0.015f);
                    for(int i = 0; i < guards.Length; i++)
                    {
                        // Each guard runs in to x = ±8.25 and z = ±1 on its own side, with
                        // forcejump set. A tenthsec passes between starts, so they arrive
                        // staggered.
                        guards[i].MoveTowards(new Vector3(8.25f * (i < 2 ? 1 : -1), 1f, i % 2 == 0 ? 1 : -1));
                        guards[i].forcejump = true;
                        yield return tenthsec;
                    }
                    while(!MainManager.EntitiesAreNotMoving(guards))
                    {
                        yield return null;
                    }
                    for (int i = 0; i < players.Length; i++)
                    {
                        players[i].animstate = EntityControl.AnimState.Jump;
                    }
                    for (int i = 0; i < mainguys.Length; i++)
                    {
                        mainguys[i].animstate = EntityControl.AnimState.Jump;
                    }
                    yield return halfsec;

                    //Battle
                    MainManager.DialogueText(MainManager.map.dialogues[8], players[0].transform, mainguys[0].npcdata);
                    while (MainManager.instance.message)
                    {
                        yield return null;
                    }
                    // The battle has nine enemies, 66, 65 and 67 repeated three times.
                    // battleresult is not read after it, so the lines below run the same whatever
                    // the outcome.
                    StartCoroutine(BattleControl.StartBattle(new int[] { 66, 65, 67, 66, 65, 67, 66, 65, 67 }, -1, -1, "Miniboss", null, false));
                    yield return sec;
                    while(MainManager.battle != null)
                    {
                        yield return null;
                    }
                    yield return null;

                    //Lose
                    for (int i = 0; i < guards.Length; i++)
                    {
                        // LockRigid(true) holds each guard in place in the Run pose while the
                        // camera snaps back and the screen fades.
                        guards[i].animstate = EntityControl.AnimState.Run;
                        guards[i].LockRigid(true);
                    }
                    mainguys[2].animstate = EntityControl.AnimState.GripStick;
                    for(int i = 0; i < players.Length; i++)
                    {
                        players[i].animstate = EntityControl.AnimState.Jump;
                    }
                    MainManager.SetCameraInstant(new Vector3(0f, 2f, -2.75f));
                    yield return null;
                    MainManager.FadeOut();
                    yield return sec;
                    yield return halfsec;

                    MainManager.PlaySound("Flee");
                    for(int i = 0; i < guards.Length; i++)
                    {
                        guards[i].FlipSimple();
                        guards[i].animstate = EntityControl.AnimState.RunStart;
                        guards[i].animspeed = 3;
                        guards[i].overrridejump = true;
                        guards[i].overrideanim = true;
                        // After FlipSimple each guard runs outward to x = ±17 and z = ±3, on the
                        // same side it came from. Unity's Destroy with a delay removes each
                        // GameObject 2 seconds later.
                        guards[i].ForceMove(new Vector3(17f * (i < 2 ? 1 : -1), 0, 3 * (i % 2 == 0 ? 1 : -1)), 45, 1, 1);
                        Destroy(guards[i].gameObject, 2);
                    }
                    yield return sec;
                    MainManager.SetCamera(new Vector3(0f, 2f));
                    for(int i = 0; i < players.Length; i++)
                    {
                        players[i].animstate = EntityControl.AnimState.Idle;
                    }
                    for(int i = 0; i < 2; i++)
                    {
                        mainguys[i].animstate = EntityControl.AnimState.Idle;
                    }
                    yield return halfsec;
                    MainManager.DialogueText(MainManager.map.dialogues[9], players[1].transform, mainguys[0].npcdata);
                    while (MainManager.instance.message)
                    {
                        yield return null;
                    }
                    for(int i = 0; i < players.Length; i++)
                    {
                        players[i].FaceTowards(mainguys[2].transform.position);
                    }
                    for(int i = 0; i < 2; i++)
                    {
                        mainguys[i].FaceTowards(mainguys[2].transform.position);
                    }
                    StartCoroutine(mainguys[2].ShakeSprite(0.05f, 60));
                    yield return sec;

                    //Hatch shit
                    MainManager.SetCamera(new Vector3(0, 1, 1.75f), 0.005f);
                    yield return halfsec;
                    MainManager.PlaySound("YinHatching");
                    StartCoroutine(mainguys[2].ShakeSprite(0.05f, 60));
                    mainguys[2].animstate = EntityControl.AnimState.Hatch;
                    yield return sec;

                    StartCoroutine(mainguys[2].ShakeSprite(0.05f, 60));
                    mainguys[2].animstate = EntityControl.AnimState.YinPunch;
                    yield return sec;
                    StartCoroutine(mainguys[2].ShakeSprite(0.05f, 150));
                    yield return sec;

                    yield return sec;
                    // A white FadeIn followed by FadeOut gives a flash, and the Slash pose is set
                    // while the screen is white.
                    MainManager.FadeIn(0.1f, Color.white);
                    yield return sec;
                    mainguys[2].animstate = EntityControl.AnimState.Slash;
                    MainManager.FadeOut(0.05f);
                    yield return sec;
                    yield return sec;
                    MainManager.SetCamera(new Vector3(0f, 2f));
                    yield return sec;
                    mainguys[2].animstate = EntityControl.AnimState.Idle;
                    // Two FlipSimple calls a sec apart turn mainguys[2] one way and then back.
                    for (int i = 0; i < 2; i++)
                    {
                        mainguys[2].FlipSimple();
                        yield return sec;
                    }
                    MainManager.DialogueText("|face,2,3|" + MainManager.map.dialogues[10], mainguys[2].transform, mainguys[0].npcdata);
                    while (MainManager.instance.message)
                    {
                        yield return null;
                    }
                    // GiveItem opens its own message, so each call is followed by a wait before
                    // the next item or line.
                    GiveItem(1, 4);
                    while (MainManager.instance.message)
                    {
                        yield return null;
                    }
                    yield return halfsec;
                    GiveItem(1, 5);
                    while (MainManager.instance.message)
                    {
                        yield return null;
                    }
                    MainManager.DialogueText(MainManager.map.dialogues[11], players[1].transform, mainguys[0].npcdata);
                    while (MainManager.instance.message)
                    {
                        yield return null;
                    }
                    // The three leave one by one, a quartersec apart, toward (0, 0, -12).
                    // LockRigid is released first so the pinned one can move too, and none is
                    // destroyed until all have stopped.
                    for (int i = 0; i < mainguys.Length; i++)
                    {
                        mainguys[i].LockRigid(false);
                        mainguys[i].gameObject.layer = 9;
                        mainguys[i].alwaysactive = true;
                        mainguys[i].MoveTowards(new Vector3(0f, 0, -12f));
                        yield return quartersec;
                    }
                    while(!MainManager.EntitiesAreNotMoving(mainguys))
                    {
                        yield return null;
                    }
                    for (int i = 0; i < mainguys.Length; i++)
                    {
                        Destroy(mainguys[i].gameObject);
                    }
                }
                // The wait ends only once temproutine goes back to null; this method starts the
                // routine but never clears the field. Flag 609 and quest 55 are recorded only
                // after the party has finished moving.
                temproutine = StartCoroutine(PartyMover(false));
                while(temproutine != null)
                {
                    yield return null;
                }
                MainManager.instance.flags[609] = true;
                MainManager.CompleteQuest(55);
                MainManager.ResetCamera();
                MainManager.ChangeMusic();
                break;
        }
        // Maps that match no case also reach this point, so every trigger ends with EndEvent.
        yield return null;
        EndEvent();
    }

    /// <summary>
    /// Sells one party level per talk. At levelcap only a refusal line plays. The first talk below
    /// the cap only explains and sets flag 629. Later talks quote a price, charge it through
    /// dialogue commands and apply the level rewards read from Data/LevelData.
    /// </summary>
    IEnumerator Event208()
    {
        while(MainManager.instance.message)
        {
            yield return null;
        }
        // The cap check comes first, so a party at levelcap never sees the intro or the price.
        if(MainManager.instance.partylevel == MainManager.levelcap)
        {
            MainManager.DialogueText(MainManager.map.dialogues[136], call.transform, call);
            while (MainManager.instance.message)
            {
                yield return null;
            }
        }
        else
        {
            if (!MainManager.instance.flags[629])
            {
                MainManager.DialogueText(MainManager.map.dialogues[70], call.transform, call);
                while (MainManager.instance.message)
                {
                    yield return null;
                }
                MainManager.instance.flags[629] = true;
            }
            else
            {
                if(MainManager.instance.partylevel == 1)
                {
                    // A party still at level 1 has maxbp set to 4 on every visit, before the price
                    // is shown.
                    MainManager.instance.maxbp = 4;
                }
                // The price is 30 plus 10 for each level above 1, times 1.05 when flag 656 is set,
                // rounded down. Level 3 gives 50, or floor(52.5) = 52 with the flag. The value is
                // kept in flagvar[1] for the check and the charge below.
                MainManager.instance.flagvar[1] = Mathf.FloorToInt((30 + ((MainManager.instance.partylevel - 1) * 10)) * (MainManager.instance.flags[656] ? 1.05f : 1f));
                MainManager.DialogueText(MainManager.map.dialogues[71] + "|showmoney||prompt,yesno,-11,72|", call.transform, call);
                while (MainManager.instance.message)
                {
                    yield return null;
                }
                // The prompt's answer arrives in option. Only 0 goes on to the purchase; any other
                // value falls through to the final wait.
                if (MainManager.instance.option == 0)
                {
                    // Money is only compared here. The deduction happens through the |money,-N|
                    // command inside the next dialogue string, not in this code.
                    if (MainManager.instance.money < MainManager.instance.flagvar[1])
                    {
                        MainManager.DialogueText(MainManager.map.dialogues[131], call.transform, call);
                    }
                    else
                    {
                        // partylevel goes up before the data lookup, so LevelData rows are matched
                        // against the new level; flagvar[2] keeps that new level.
                        MainManager.instance.partylevel++;
                        MainManager.instance.flagvar[2] = MainManager.instance.partylevel;
                        MainManager.DialogueText("|money,-" + MainManager.instance.flagvar[1] + "||showmoney|" + MainManager.map.dialogues[132], call.transform, call);
                        while(MainManager.instance.message)
                        {
                            yield return null;
                        }
                        string[] leveldata = Resources.Load<TextAsset>("Data/LevelData").ToString().Split('\n');
                        bool upgrade = false;
                        for(int i = 0; i < leveldata.Length; i++)
                        {
                            string[] ld = leveldata[i].Split(',');
                            if(Convert.ToInt32(ld[0]) == MainManager.instance.partylevel)
                            {
                                switch(Convert.ToInt32(ld[1]))
                                {
                                    case 0:
                                        MainManager.instance.flagstring[0] = MainManager.skilldata[Convert.ToInt32(ld[3]), 0];
                                        //Skill
                                        MainManager.DialogueText(MainManager.map.dialogues[133], call.transform, call);
                                        while (MainManager.instance.message)
                                        {
                                            yield return null;
                                        }
                                        upgrade = true;
                                        break;
                                    case 3:
                                        MainManager.instance.maxitems += Convert.ToInt32(ld[2]);
                                        MainManager.instance.flagstring[0] = "" + MainManager.instance.maxitems;
                                        //B Size
                                        MainManager.DialogueText(MainManager.map.dialogues[134], call.transform, call);
                                        while (MainManager.instance.message)
                                        {
                                            yield return null;
                                        }
                                        upgrade = true;
                                        break;
                                }
                            }
                        }
                        // When no type 0 or type 3 line matches the new level, the fallback adds 2
                        // to both bp and maxbp.
                        if(!upgrade)
                        {
                            MainManager.DialogueText(MainManager.map.dialogues[139], call.transform, call);
                            while (MainManager.instance.message)
                            {
                                yield return null;
                            }
                            MainManager.instance.bp += 2;
                            MainManager.instance.maxbp += 2;
                        }
                        // A different closing line plays once the new level reaches levelcap. Its
                        // message, and the not-enough-money line, are both awaited by the shared
                        // loop below.
                        if(MainManager.instance.partylevel >= MainManager.levelcap)
                        {
                            MainManager.DialogueText(MainManager.map.dialogues[135], call.transform, call);
                        }
                        else
                        {
                            MainManager.DialogueText(MainManager.map.dialogues[138], call.transform, call);
                        }
                    }
                    while (MainManager.instance.message)
                    {
                        yield return null;
                    }
                }
            }
        }
        yield return null;
        EndEvent();
    }

    /// <summary>
    /// The party and entities 18, 19 and 1000 gather at fixed spots, and the caller's dialogue
    /// hands over an item. The group then walks off under a fade, and the map is reloaded with
    /// follower 380 removed and flag 640 set.
    /// </summary>
    IEnumerator Event209()
    {
        //Pose guy falls part 1
        while (MainManager.instance.message)
        {
            yield return null;
        }
        RemoveMapLimits();
        EntityControl[] guys = MainManager.GetEntities(new int[] { 18, 19, 1000});
        EntityControl[] players = MainManager.GetPartyEntities(true);
        MainManager.SetCamera(new Vector3(20, 0, 10.45f));
        guys[0].flip = false;
        guys[1].flip = false;
        MoveParty(new Vector3[] { new Vector3(18.25f, 0, 8.5f), new Vector3(17.1f, 0, 7.9f), new Vector3(16.3f, 0, 7.3f), new Vector3(16.15f, 0, 6.6f) }, true);
        guys[2].MoveTowards(new Vector3(19.65f, 0, 8.1f), 1, 1, 6);
        // The loop waits for both the party and guys[2] to stop before anyone turns.
        while(!MainManager.PartyIsNotMoving() || guys[2].forcemove)
        {
            yield return null;
        }
        for(int i = 0; i < players.Length; i++)
        {
            players[i].flip = true;
        }
        guys[2].flip = true;
        yield return null;
        // Flag 555 picks dialogue 4 over 3 for the second part; the same giveitem command follows
        // either way.
        MainManager.DialogueText(MainManager.map.dialogues[2] + "|next|" + MainManager.map.dialogues[MainManager.instance.flags[555] ? 4 : 3] + "|break||giveitem,2,1,5|", call.transform, call);
        while (MainManager.instance.message)
        {
            yield return null;
        }
        // All three walk to the same point (16.65, 0, 4.3) while the screen fades. They are not
        // destroyed here; LoadMap follows after two sec waits.
        for (int i = 0; i < guys.Length; i++)
        {
            guys[i].gameObject.layer = 9;
            guys[i].alwaysactive = true;
            guys[i].MoveTowards(new Vector3(16.65f, 0, 4.3f), 0.35f);
        }
        MainManager.FadeIn(0.05f);
        yield return sec;
        yield return sec;
        // Follower 380 and flag 640 are changed before LoadMap runs, so the reload happens with
        // the new state in place.
        MainManager.instance.extrafollowers.Remove(380);
        MainManager.instance.flags[640] = true;
        MainManager.LoadMap();
        yield return null;
        MainManager.ResetCamera(true);
        yield return null;
        MainManager.FadeOut();
        yield return sec;
        MainManager.CompleteQuest(57);
        yield return null;
        EndEvent();
    }

    /// <summary>
    /// Up to three card-game rounds. The entity in e[0] (id -6) faces opponents taken from a
    /// shuffled order, and a bracket GUI slides in between rounds. A loss ends the rounds at once,
    /// and three wins give rewards before the map is reloaded.
    /// </summary>
    IEnumerator Event210()//The caller
    {
        MainManager.FadeMusic(0.05f);
        MainManager.FadeIn(0.05f);
        yield return sec;
        yield return sec;
        // The code waits for the music fade to finish, then builds the bracket while the screen is
        // faded.
        while(MainManager.musiccoroutine != null)
        {
            yield return null;
        }

        //--------------------------------[ INITIALIZATION ]--------------------------------
        int[] cid = new int[] { 3, 138, 389, 388, 397, 387, 363, 32 };
        int[] order;
        {
            List<int> shuffledorder = new List<int>();
            // Values 1 to 7 are shuffled and 0 is put back in front, so order[0] is always 0 and
            // order[1..7] is a random permutation, for example {0, 4, 1, 7, 2, 6, 3, 5}.
            shuffledorder.AddRange(new int[] { 1, 2, 3, 4, 5, 6, 7 });
            MainManager.RandomSort(ref shuffledorder);
            shuffledorder.Insert(0, 0);
            order = shuffledorder.ToArray();
        }
        Vector3 cam = new Vector3(0, -1, 24), bp = new Vector3(-20, 0);
        SetPartyPos(Vector3.zero);
        RemoveMapLimits();
        MainManager.SetCameraInstant(cam);
        call.transform.position += Vector3.forward * 2f;
        // e lines up with cid by position: e[0] is entity -6, e[1] is entity 13, and so on.
        EntityControl[] e = MainManager.GetEntities(new int[] { -6, 13, 7, 10, 9, 8, 12, 11 });
        Transform[] brackets = new Transform[9];
        brackets[0] = ((GameObject)Instantiate(Resources.Load("Prefabs/bracket"))).transform;
        MainManager.SetParenting(brackets[0], MainManager.GUICamera.transform);
        // Child 2+i of the bracket prefab becomes slot i+1 and shows guisprites[173 + order[i]].
        // Since order[0] is 0, slot 1 always shows sprite 173.
        for (int i = 0; i < 8; i++)
        {
            brackets[i + 1] = brackets[0].GetChild(2 + i);
            brackets[i + 1].GetComponent<SpriteRenderer>().sprite = MainManager.guisprites[173 + order[i]];
        }
        // Each of the slot pairs (3,4), (5,6) and (7,8) swaps positions with a chance of 5 in 10,
        // because the integer Random.Range(0, 10) returns 0 to 9.
        for (int i = 0; i < 3; i++)
        {
            if (UnityEngine.Random.Range(0, 10) >= 5)
            {
                int a = 3 + (i * 2);
                Vector3 p = brackets[a].localPosition;
                brackets[a].localPosition = brackets[a + 1].localPosition;
                brackets[a + 1].localPosition = p;
            }
        }
        // The bracket starts parked at bp, (-20, 0). Later it slides to the origin to show itself
        // and back to bp to hide.
        brackets[0].transform.localPosition = bp;

        //--------------------------------[ INTRO ]--------------------------------
        yield return null;
        MainManager.FadeOut(0.05f);
        MainManager.PlaySound("CrowdClap");
        yield return sec;
        yield return sec;
        MainManager.DialogueText(MainManager.map.dialogues[13], call.transform, call);
        while (MainManager.instance.message)
        {
            yield return null;
        }

        MainManager.PlaySound("SlideDoorEnter");
        StartCoroutine(MainManager.MoveTowards(brackets[0], Vector3.zero, 30, true, true));
        yield return halfsec;
        yield return sec;
        yield return sec;
        yield return sec;
        StartCoroutine(MainManager.MoveTowards(brackets[0], bp, 30, true, true));
        MainManager.PlaySound("SlideDoorExit");
        yield return halfsec;
        // next is an index into order, not an opponent id. Round one uses order[1], and that
        // opponent's bracket sprite is brackets[1 + next].
        int next = 1;
        Vector3[] bracketpos = new Vector3[]
        {
            new Vector3(-4.6f, 0.45f, 5),
            new Vector3(-1.5f, 0.45f, 5),
            new Vector3(1.5f, 0.45f, 5),
            new Vector3(4.6f, 0.45f, 5)
        },
        bracketlast = new Vector3[]
        {
            new Vector3(-3f, 1.5f, 5),
            new Vector3(3f, 1.5f, 5)
        };
        // Filled after the first win with the two order indices kept for the final, and drawn from
        // after the second win to pick the last opponent.
        int[] remainslast = new int[2];

        // There are at most three rounds. battleresult is cleared at the start of each so an
        // earlier win cannot carry over, and after a loss it stays false for the code after the
        // loop.
        for (int j = 0; j < 3; j++)
        {
            MainManager.battleresult = false;
            // flags[400] is set from the second round on and cleared again in the outro.
            if (j > 0)
            {
                MainManager.instance.flags[400] = true;
            }
            // Only in the first round does e[0] walk in from the left to (-2.55, -1, 22); in later
            // rounds it stays where it is.
            if (j == 0)
            {
                MainManager.DialogueText("|flip,caller,false|" + MainManager.map.dialogues[14], call.transform, call);
                while (MainManager.instance.message)
                {
                    yield return null;
                }
                e[0].transform.position = new Vector3(-8.2f, -1, 20);
                e[0].backsprite = false;
                e[0].flip = true;
                MainManager.PlaySound("CrowdCheer2");
                e[0].ForceMove(new Vector3(-2.55f, -1, 22), 75, 1, 0);
                while (e[0].forcemoving != null)
                {
                    yield return null;
                }
                yield return tenthsec;
            }
            MainManager.DialogueText("|flip,caller,true|" + MainManager.map.dialogues[14 + order[next]], call.transform, call);
            while (MainManager.instance.message)
            {
                yield return null;
            }
            e[order[next]].transform.position = new Vector3(8.2f, -1, 20);
            e[order[next]].flip = false;
            MainManager.PlaySound("CrowdCheer2");
            e[order[next]].ForceMove(new Vector3(2.55f, -1, 22), 75, 1, 0);
            while (e[order[next]].forcemoving != null)
            {
                yield return null;
            }
            yield return tenthsec;
            // The opponent's dialogue ends with a cardbattle command carrying cid[order[next]].
            // The first loop waits for cardgame to exist so finalboss can be set on it in the
            // third round, and the second loop waits until it is gone.
            MainManager.DialogueText(MainManager.map.dialogues[21 + order[next]] + "|next,caller|" + MainManager.map.dialogues[43] + "|break||cardbattle," + cid[order[next]] + "||end|", e[order[next]].transform, call);
            while (MainManager.instance.cardgame == null)
            {
                yield return null;
            }
            if(j == 2)
            {
                MainManager.instance.cardgame.finalboss = true;
            }
            while (MainManager.instance.message || MainManager.instance.cardgame != null)
            {
                yield return null;
            }
            yield return sec;
            // A loss plays the opponent's line, fades, and breaks out, skipping any later rounds
            // with battleresult still false.
            if (!MainManager.battleresult)
            {
                MainManager.PlaySound("CrowdBoo");
                e[0].animstate = EntityControl.AnimState.Hurt;
            }
            else
            {
                MainManager.PlaySound("CrowdClap");
            }
            MainManager.FadeOut();
            yield return sec;
            if (!MainManager.battleresult)
            {
                MainManager.DialogueText(MainManager.map.dialogues[28 + order[next]], e[order[next]].transform, call);
                while (MainManager.instance.message)
                {
                    yield return null;
                }
                MainManager.FadeIn(0.05f);
                yield return sec;
                yield return sec;
                break;
            }
            else
            {
                MainManager.DialogueText(MainManager.map.dialogues[35 + order[next]], e[order[next]].transform, call);
                while (MainManager.instance.message)
                {
                    yield return null;
                }
                // Beating the opponent whose cid is 32 sets flag 648, in whichever round that
                // happens.
                if(cid[order[next]] == 32)
                {
                    MainManager.instance.flags[648] = true;
                }
                e[order[next]].flip = true;
                e[order[next]].ForceMove(new Vector3(8.2f, -1, 20), 75, 1, 0);
                while (e[order[next]].forcemoving != null)
                {
                    yield return null;
                }
                // The beaten opponent walks back out to the right and is deactivated. Dialogue 44
                // + j is the caller's line after round j.
                e[order[next]].gameObject.SetActive(false);
                MainManager.DialogueText("|face,caller,-6|" + MainManager.map.dialogues[44 + j], call.transform, call);
                while (MainManager.instance.message)
                {
                    yield return null;
                }
                MainManager.PlaySound("SlideDoorEnter");
                StartCoroutine(MainManager.MoveTowards(brackets[0], Vector3.zero, 30, true, true));
                yield return halfsec;
                // After the first win, slot 1 and three other slots move to the four second-row
                // spots. next becomes the index drawn for round two, and remainslast keeps one
                // index from each of the later pairs.
                if (j == 0)
                {
                    StartCoroutine(MainManager.MoveTowards(brackets[1], bracketpos[0], 30, true, true));
                    next = (int)UnityEngine.Random.Range(2f, 3f);
                    yield return quartersec;
                    StartCoroutine(MainManager.MoveTowards(brackets[1 + next], bracketpos[1], 30, true, true));
                    yield return quartersec;
                    remainslast = new int[] { (int)UnityEngine.Random.Range(4f, 5f), (int)UnityEngine.Random.Range(6f, 7f) };
                    for (int i = 0; i < 2; i++)
                    {
                        StartCoroutine(MainManager.MoveTowards(brackets[1 + remainslast[i]], bracketpos[2 + i], 30, true, true));
                        yield return quartersec;
                    }
                }
                else if (j == 1)
                {
                    // After the second win, next is one of the two remainslast entries, since the
                    // integer Random.Range(0, 2) returns 0 or 1. Slot 1 and that opponent's slot
                    // then move to the final row.
                    next = remainslast[UnityEngine.Random.Range(0, remainslast.Length)];
                    StartCoroutine(MainManager.MoveTowards(brackets[1], bracketlast[0], 30, true, true));
                    yield return quartersec;
                    StartCoroutine(MainManager.MoveTowards(brackets[next + 1], bracketlast[1], 30, true, true));
                }
                else
                {
                    // After the third win only slot 1 moves, to the top centre, with a cheer and
                    // music 1.
                    MainManager.PlaySound("CrowdCheer");
                    MainManager.ChangeMusic(1);
                    StartCoroutine(MainManager.MoveTowards(brackets[1], new Vector3(0, 1.5f, 5), 30, true, true));
                    yield return quartersec;
                }
                yield return halfsec;
                yield return sec;
                yield return sec;
                yield return sec;
                MainManager.PlaySound("SlideDoorExit");
                StartCoroutine(MainManager.MoveTowards(brackets[0], bp, 30, true, true));
                yield return halfsec;
            }
        }

        // Rewards come only after three wins. Item 184 is given if items[1] lacks it, which also
        // removes 104 from items[1]. Crystal 11 is given if its crystalbflags entry is unset, and
        // GiveItem(-1, 150) is given every time.
        if(MainManager.battleresult)
        {
            MainManager.SetCamera(new Vector3(-1.6f, -1.5f, 25.4f));
            MainManager.DialogueText(MainManager.map.dialogues[47], call.transform, call);
            while (MainManager.instance.message)
            {
                yield return null;
            }
            if (!MainManager.instance.items[1].Contains(184))
            {
                GiveItem(1, 184, -6);
                MainManager.instance.items[1].Remove(104);
                while (MainManager.instance.message)
                {
                    yield return null;
                }
                // e[0] is set back to Idle after each of the first two rewards, with a halfsec
                // pause before the next.
                e[0].animstate = EntityControl.AnimState.Idle;
                yield return halfsec;
            }
            if (!MainManager.instance.crystalbflags[11])
            {
                GiveItem(3, 11, -6);
                while (MainManager.instance.message)
                {
                    yield return null;
                }
                e[0].animstate = EntityControl.AnimState.Idle;
                yield return halfsec;
            }
            GiveItem(-1, 150, -6);
            while (MainManager.instance.message)
            {
                yield return null;
            }
            MainManager.DialogueText(MainManager.map.dialogues[48], call.transform, call);
            while (MainManager.instance.message)
            {
                yield return null;
            }
            MainManager.PlaySound("CrowdClap");
            MainManager.FadeIn(0.05f);
            yield return sec;
            yield return sec;
        }

        //--------------------------------[ OUTRO ]--------------------------------
        int caller = call.mapid;
        MainManager.instance.flags[400] = false;
        Destroy(brackets[0].gameObject);
        MainManager.LoadMap();
        yield return halfsec;
        MainManager.ResetCamera();
        MainManager.ChangeMusic();
        call = MainManager.GetEntity(caller).npcdata;
        MainManager.player.transform.position = call.transform.position + Vector3.right;
        MainManager.TeleportFollowers();
        yield return null;
        // Both closing lines start with the same alignment and fade commands; only a win sets flag
        // 647.
        if (!MainManager.battleresult)
        {
            MainManager.DialogueText("|align,left,true||hide||fadeout||fwait,1||hide|" + MainManager.map.dialogues[49], call.transform, call);
        }
        else
        {
            MainManager.instance.flags[647] = true;
            MainManager.DialogueText("|align,left,true||hide||fadeout||fwait,1||hide|" + MainManager.map.dialogues[50], call.transform, call);
        }
        while (MainManager.instance.message)
        {
            yield return null;
        }
        yield return null;
        EndEvent();
    }
}
