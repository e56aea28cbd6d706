/*
 * Runs cutscene coroutines that the event system starts, each driving dialogue, entity motion,
 * camera, sound and save flags in a fixed sequence before calling EndEvent as its last step.
 * Nearly every step follows the same handshake: call MainManager.DialogueText, then yield each
 * frame while MainManager.instance.message stays true, so the next action waits for the box to
 * close. Several events begin with that same wait so they never overlap a dialogue that is still
 * open. Progress lives in MainManager.instance.flags and flagvar, which later events and dialogue
 * lines read. The caller entity is taken from call, and the shared static WaitForSeconds objects
 * supply the timed pauses.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

public partial class EventControl : MonoBehaviour
{
    /// <summary>
    /// Cached wait objects are shared by every coroutine here, so a timed yield never allocates a
    /// new WaitForSeconds; they only hold a duration, so one instance can be yielded by many
    /// coroutines.
    /// </summary>
    public static readonly WaitForSeconds halfsec = new WaitForSeconds(0.5f), sec = new WaitForSeconds(1f), quartersec = new WaitForSeconds(0.25f), tenthsec = new WaitForSeconds(0.1f), thirdsec = new WaitForSeconds(0.33f);
    private static readonly int[] minibosslist = new int[11] { 21, 42, 40, 49, 31, 51, 34, 97, 85, 72, -1 }, 
    minibosscard = new int[20] { 21, 3, 15, 42, 40, 49, 31, 51, 34, 76, 72, 93, 94, 85, 97, 86, 23, 97, 74, 75 },
    bosslist = new int[17] { 2, 24, 46, 54, 69, 95, 41, 36, 35, 50, 55, 77, 98, 96, 90, 91, 92 },
    speciallist = new int[5] { 108, 109, 107, 105, 106 };
    /// <summary>
    /// Item ids that Event215 always refuses, whatever their enum names contain.
    /// </summary>
    private static readonly List<int> MistakeList = new List<int> { 8, 62, 181, 74, 171, 42, 97, 121, 35, 88, 40 };
    private static bool destroycaller = false;

    /// <summary>
    /// Shows two caller dialogue lines, with a short item-holding pose by entity -5 between them.
    /// </summary>
    private IEnumerator Event212()
    {
        while (MainManager.instance.message)
            yield return null;
        MainManager.DialogueText(MainManager.map.dialogues[19], call.transform, call);
        while (MainManager.instance.message)
            yield return null;
        var target = MainManager.GetEntity(-5);
        target.animstate = 4;
        MainManager.PlaySound("ItemHold");
        // Takes the sixth sprite in the artifacts sheet, so the sheet must hold at least six
        // sprites.
        Sprite spr = Resources.LoadAll<Sprite>("Sprites/Objects/artifacts")[5];
        // The x offset flips sign with the holder's facing: flip false puts the sprite at -0.5,
        // flip true at +0.5, always 2.75 up and 0.1 toward the camera.
        var obj = MainManager.NewSpriteObject(target.transform.position + new Vector3(-0.5f * (target.flip ? -1f : 1f), 2.75f, -0.1f), null, spr).gameObject;
        // The one-second destroy delay matches the following one-second wait, so the sprite
        // vanishes just as the pose returns to state 0.
        Destroy(obj, 1f);
        yield return sec;
        target.animstate = 0;
        yield return null;
        MainManager.DialogueText(MainManager.map.dialogues[20], call.transform, call);
        while (MainManager.instance.message)
            yield return null;
        yield return null;
        EndEvent();
    }

    private IEnumerator Event213()
    {
        // Flag 645 is set before any fading, so it is already on when the map reloads below.
        MainManager.instance.flags[645] = true;
        MainManager.FadeMusic(0.05f);
        MainManager.FadeIn(0.05f);
        yield return sec;
        yield return sec;
        // The two seconds cover the screen fade, and this loop then holds until the music fade
        // coroutine has cleared, so LoadMap never runs while the old track is still fading.
        while(MainManager.musiccoroutine != null)
            yield return null;
        MainManager.LoadMap();
        yield return null;
        MainManager.ChangeMusic("Moth");
        // Places the four party members at fixed spots before the screen fades back in.
        SetPartyPos(new Vector3[] { new Vector3(-0.55f, 0f, 39.2f), new Vector3(3.3f, 0f, 38.950f), new Vector3(-1.43f, 0f, 38.2f), new Vector3(-2.92f, 0f, 38.55f) }, new bool[] { true, true, true, true }, new int[] { 6, 6, 0, 0 });
        MainManager.SetCameraInstant(new Vector3(2f, 0f, 40f));
        // Clears backsprite on every party entity after the reload.
        for (int i = 0; i < MainManager.instance.playerdata.Length; i++)
            MainManager.instance.playerdata[i].entity.backsprite = false;
        yield return null;
        // One frame passes first so the new positions and camera are applied while the screen is
        // still dark.
        MainManager.FadeOut(0.05f);
        yield return sec;
        yield return sec;
        var moth = MainManager.GetEntity(-5);
        MainManager.DialogueText(MainManager.map.dialogues[12], null, null);
        while (MainManager.instance.message)
            yield return null;
        yield return halfsec;
        moth.animstate = 120;
        yield return sec;
        moth.flip = false;
        moth.animstate = 0;
        yield return halfsec;
        MainManager.DialogueText(MainManager.map.dialogues[13], null, null);
        while (MainManager.instance.message)
            yield return null;
        // PartyMover runs as a separate coroutine; this loop only ends once temproutine is set
        // back to null.
        temproutine = StartCoroutine(PartyMover(false));
        while (temproutine != null)
            yield return null;
        MainManager.ResetCamera();
        MainManager.ChangeMusic();
        // Quest 60 is completed only after camera and music are restored, at the very end of the
        // scene.
        MainManager.CompleteQuest(60);
        yield return null;
        EndEvent();
    }

    /// <summary>
    /// Sells three items in a fixed order; flagvar[62] counts purchases from 0 to 3 and picks the
    /// current offer.
    /// </summary>
    private IEnumerator Event214()
    {
        while (MainManager.instance.message)
            yield return null;
        string text = MainManager.map.dialogues[49];
        if (MainManager.instance.flagvar[62] < 3)
        {
            // Parallel arrays indexed by the purchase count: with flagvar[62] at 1 the offer is
            // item 2 for 19.
            int[] items = new int[] { 88, 2, 97 }, price = new int[] { 10, 19, 26 };
            // The current offer's coloured name and its price go into the shared flagstring[0] and
            // flagvar[0] slots before the dialogue is built.
            MainManager.instance.flagstring[0] = "|color,1|" + MainManager.map.dialogues[62 + MainManager.instance.flagvar[62]] + "|color,0|";
            MainManager.instance.flagvar[0] = price[MainManager.instance.flagvar[62]];
            text += " " + MainManager.map.dialogues[MainManager.instance.flagvar[62] == 0 ? 50 : 61] + "|next||showmoney|" + MainManager.map.dialogues[51] + "|prompt,map,0,2,-11,55,52,53|";
            MainManager.DialogueText(text, call.transform, call);
            while (MainManager.instance.message)
                yield return null;
            if (MainManager.instance.option == 0)
            {
                // Money is checked before inventory space, so a player short of both sees only the
                // money message.
                if (MainManager.instance.money < price[MainManager.instance.flagvar[62]])
                    text = MainManager.map.dialogues[56];
                else if (MainManager.instance.items[0].Count >= MainManager.instance.maxitems)
                    text = MainManager.map.dialogues[57];
                else
                {
                    int id = MainManager.instance.flagvar[62];
                    MainManager.instance.flagvar[62]++;
                    MainManager.instance.money -= price[id];
                    text = "|showmoney|" + MainManager.map.dialogues[54] + "|break||giveitem,0," + items[id] + "," + (MainManager.instance.flagvar[62] == 3 ? 59 : 58) + "|";
                    MainManager.DialogueText(text, call.transform, call);
                    while (MainManager.instance.message)
                        yield return null;
                    // Emptying text after a purchase stops the check below from showing a second
                    // message.
                    text = string.Empty;
                }
                if (text != string.Empty)
                {
                    MainManager.DialogueText(text, call.transform, call);
                    while (MainManager.instance.message)
                        yield return null;
                }
            }
        }
        else
        {
            // All three tiers bought: only the opening line and the sold-out line are shown.
            text += "|next|" + MainManager.map.dialogues[60];
            MainManager.DialogueText(text, call.transform, call);
            while (MainManager.instance.message)
                yield return null;
        }
        yield return null;
        EndEvent();
    }

    private IEnumerator Event215()
    {
        while (MainManager.instance.message)
            yield return null;
        // flagvar[0] holds the offered item id; its enum name is what the substring checks look
        // at.
        string s = ((MainManager.Items)MainManager.instance.flagvar[0]).ToString();
        // Refused if the id is listed or the name contains bomb, dart or needle in either case, or
        // Poison with a capital P only.
        if (MistakeList.Contains(MainManager.instance.flagvar[0]) || s.Contains("bomb") || s.Contains("Bomb") || s.Contains("Dart") || s.Contains("dart") 
        || s.Contains("Needle") || s.Contains("needle") || s.Contains("Poison"))
            MainManager.DialogueText(MainManager.map.dialogues[14], call.transform, call);
        else
        {
            // Removes one copy of the item from the first inventory list and sets flag 661 after
            // it is accepted.
            MainManager.instance.items[0].Remove(MainManager.instance.flagvar[0]);
            MainManager.DialogueText(MainManager.map.dialogues[13], call.transform, call);
            MainManager.instance.flags[661] = true;
        }
        while (MainManager.instance.message)
            yield return null;
        yield return null;
        EndEvent();
    }

    /// <summary>
    /// Chooses one of five sequences from the caller's map id; time and maxtime count frames in
    /// framestep units for the timed animations.
    /// </summary>
    private IEnumerator Event216()
    {
        float time = 0f, maxtime = 120f;
        int type = 0;
        Transform trans = null;
        // A missing or destroyed caller selects sequence 3; map ids 6, 10 and 11 also set their
        // own flag and pick a child of mainmesh child 3 to spin.
        if (!call)
            type = 3;
        else
        switch(call.mapid)
        {
            case 6:
                MainManager.instance.flags[666] = true;
                trans = MainManager.map.mainmesh.GetChild(3).GetChild(1);
                break;
            case 10:
                MainManager.instance.flags[667] = true;
                trans = MainManager.map.mainmesh.GetChild(3).GetChild(2);
                break;
            case 11:
                MainManager.instance.flags[668] = true;
                trans = MainManager.map.mainmesh.GetChild(3).GetChild(3);
                break;
            case 12:
                type = 1;
                break;
            case 23:
                type = 2;
                break;
        }
        switch (type)
        {
            case 0:
                MainManager.PlaySound("Damage0", -1, 0.65f, 1f);
                // The model animation is turned off so the loop below alone drives the rotation.
                trans.GetComponent<StaticModelAnim>().enabled = false;
                MainManager.PlaySound("SpinSwitch0", 9, 1.75f, 1f, true);
                do
                {
                    // Pitch falls from 1.75 to 0.7 across the spin, slowing the sound with the
                    // model.
                    MainManager.sounds[9].pitch = Mathf.Lerp(1.75f, 0.7f, time / maxtime);
                    // The z angle runs from 4500 to 360 degrees, linear for the first half and
                    // SmoothStep for the second; both give 2430 at the halfway point, so the
                    // switch has no jump.
                    trans.localEulerAngles = new Vector3(-90f, 0f, time / maxtime < 0.5f ? Mathf.Lerp(4500f, 360f, time / maxtime) : Mathf.SmoothStep(4500f, 360f, time / maxtime));
                    time += MainManager.framestep;
                    yield return null;
                }
                while (time < maxtime + 1f);
                MainManager.StopSound(9);
                yield return halfsec;
                switch (call.mapid)
                {
                    case 10: trans = MainManager.map.mainmesh.GetChild(1); goto default;
                    case 11: trans = MainManager.map.mainmesh.GetChild(2); goto default;
                    case 6:
                        if (MainManager.instance.flags[665])
                        {
                            var e = MainManager.GetEntity(7);
                            // Entity 7 is kept active, kept running during pauses and marked as
                            // hit while the camera looks at it.
                            e.alwaysactive = true; e.activeonpause = true; e.npcdata.hit = true;
                            MainManager.SetCamera(new Vector3(-12.3f, 1.8f, 1.6f));
                            yield return sec;
                            yield return sec;
                            yield return sec;
                            MainManager.ResetCamera();
                            yield return halfsec;
                        }
                        else
                        {
                            MainManager.DialogueText(MainManager.map.dialogues[3], null, null);
                            while (MainManager.instance.message)
                                yield return null;
                        }
                        break;
                    default:
                        MainManager.SetCamera(new Vector3(-47.5f, 4.7f, -8.7f), new Vector3(20f, 27.4f, 0f), 0.035f);
                        yield return sec;
                        // The counters are reused for a shorter 60-step shrink.
                        time = 0f;
                        maxtime = 60f;
                        Vector3 startscale = trans.localScale;
                        // Only x and z shrink to zero, so the object thins away while keeping its
                        // height.
                        Vector3 endscale = new Vector3(0f, startscale.y, 0f);
                        Color startfog = RenderSettings.fogColor;
                        Color endfog = new Color(0.2f, 0.1f, 0.1f);
                        MainManager.PlaySound("FireEnd", -1, 0.8f, 1f);
                        do
                        {
                            // The fog is tinted only when flags 667 and 668 are both set, which
                            // happens on whichever of maps 10 and 11 is done second.
                            if (MainManager.instance.flags[667] && MainManager.instance.flags[668])
                                RenderSettings.fogColor = Color.Lerp(startfog, endfog, time / maxtime);
                            trans.localScale = Vector3.Lerp(startscale, endscale, time / maxtime);
                            time += MainManager.framestep;
                            yield return null;
                        }
                        while (time < maxtime + 1f);
                        // Once fully shrunk the object is deactivated, so it does not stay as a
                        // zero-width mesh.
                        trans.gameObject.SetActive(false);
                        yield return sec;
                        MainManager.ResetCamera();
                        yield return halfsec;
                        break;
                }
                if (MainManager.instance.flags[667] && MainManager.instance.flags[668])
                {
                    MainManager.DialogueText("|tail,-5,Idle|" + MainManager.map.dialogues[19], null, null);
                    while (MainManager.instance.message)
                        yield return null;
                    // Jumps into sequence 4 in the same coroutine, so the closing scene follows
                    // directly.
                    goto case 4;
                }
                break;
            case 1:
                MainManager.DialogueText("|tail,-6|" + MainManager.map.dialogues[2], null, null);
                while (MainManager.instance.message)
                    yield return null;
                // Follower override is turned off before the player is walked two units along +x;
                // the loop waits until forcemove clears.
                MainManager.instance.overridefollower = false;
                MainManager.player.entity.MoveTowards(new Vector3(MainManager.player.transform.position.x + 2f, 0f, MainManager.player.transform.position.z));
                while (MainManager.player.entity.forcemove)
                    yield return null;
                break;
            case 2:
                // Flag 664 marks this scene as seen as soon as it starts.
                MainManager.instance.flags[664] = true;
                // The six extra entities are looked up by ids 24 to 29 and are used by index
                // below.
                EntityControl[] party = MainManager.GetPartyEntities(true), null_parties = MainManager.GetEntities(new int[] { 24, 25, 26, 27, 28, 29 });
                string define = "|define,24,roach||define,25,elizant||define,26,maki||define,27,kina||define,28,zasp||define,29,mothiva|";
                for (int i = 0; i < party.Length; i++)
                    party[i].Emoticon(MainManager.Emoticons.Exclamation, 100);
                MainManager.DialogueText("|tail,24|" + MainManager.map.dialogues[10], null, null);
                while (MainManager.instance.message)
                    yield return null;
                for (int i = 0; i < party.Length; i++)
                    party[i].emoticoncooldown = 0f;
                // Index 0 is left where it is; indices 1 to 5 are lined up at x = 46.85 + i, so
                // index 1 starts at 47.85.
                for (int i = 1; i < null_parties.Length; i++)
                {
                    null_parties[i].alwaysactive = true;
                    // The emoticon offset is read from endata at originalid + 1.
                    null_parties[i].emoticonoffset = MainManager.endata[null_parties[i].originalid + 1].freezeflipoffset;
                    null_parties[i].transform.position = new Vector3(46.85f + i, 0f, 0.5f);
                    null_parties[i].gameObject.layer = 9;
                }
                MainManager.SetCamera(new Vector3(33.2f, 0f, 2.65f));
                MoveParty(new Vector3[]{ new Vector3(30.7f, 0, .35f), new Vector3(31.95f, 0, .85f), new Vector3(33f, 0, .25f), new Vector3(31, 0, 1.6f) });
                null_parties[1].MoveTowards(34f, 1.2f);
                null_parties[2].MoveTowards(35f, 0f);
                null_parties[3].MoveTowards(36.3f, 0.7f);
                null_parties[4].MoveTowards(39.1f, 1.4f);
                null_parties[5].MoveTowards(37.45f, 0.35f);
                // Holds until both the party and the five moved entities have stopped.
                while (!MainManager.PartyIsNotMoving() || !MainManager.EntitiesAreNotMoving(null_parties))
                    yield return null;
                MainManager.DialogueText(define + MainManager.map.dialogues[11], null, null);
                while (MainManager.instance.message)
                    yield return null;
                // The values returned here are handed back to ReturnMapLimits once the camera pan
                // is done.
                Vector3[] saved = SaveMapLimits(true);
                MainManager.SetCamera(new Vector3(32f, 4f, -11.45f), new Vector3(0f, -37f), 0.035f);
                while (MainManager.instance.message)
                    yield return null;
                yield return sec;
                yield return sec;
                MainManager.DialogueText(define + MainManager.map.dialogues[12], null, null);
                while (MainManager.instance.message)
                    yield return null;
                ReturnMapLimits(saved);
                MainManager.SetCamera(new Vector3(33.2f, 0f, 2.65f));
                yield return sec;
                yield return sec;
                MainManager.DialogueText(define + MainManager.map.dialogues[13], null, null);
                while (MainManager.instance.message)
                    yield return null;
                yield return quartersec;
                MainManager.ShakeScreen(0.1f, 1f, true);
                MainManager.PlaySound("Charge13", -1, 0.8f, 1f);
                for (int i = 0; i < party.Length; i++)
                {
                    party[i].Emoticon(MainManager.Emoticons.Exclamation, 100);
                    party[i].overrideflip = true;
                }
                for (int i = 0; i < null_parties.Length; i++)
                {
                    null_parties[i].Emoticon(MainManager.Emoticons.Exclamation, 100);
                    null_parties[i].overrideflip = true;
                }
                // Every Emoticon call above uses the same duration of 100, so waiting on the first
                // party member's cooldown covers them all.
                while (party[0].emoticoncooldown > 0f)
                    yield return null;
                MainManager.SetCamera(new Vector3(30f, 0, -1.8f), new Vector3(15f, 0), 0.035f);
                null_parties[1].MoveTowards(31.7f, -0.8f);
                null_parties[2].MoveTowards(new Vector3(32.5f, 0f, -3f), 1f, 1, 13);
                null_parties[3].MoveTowards(new Vector3(33.85f, 0f, -2.35f), 1f, 1, 13);
                null_parties[4].MoveTowards(new Vector3(35.77f, 0f, -3.5f), 1f, 1, 13);
                null_parties[5].MoveTowards(35.05f, -2.6f);
                party[0].MoveTowards(new Vector3(29.25f, 0f, -3f), 1f, 1, 13);
                party[1].MoveTowards(new Vector3(30.35f, 0f, -2.25f), 1f, 1, 13);
                party[2].MoveTowards(new Vector3(31.15f, 0f, -3.35f), 1f, 1, 13);
                EntityControl[] cutscene_entity = new EntityControl[3];
                int[] ids = new int[] { 206, 207, 208 };
                for (int i = 0; i < cutscene_entity.Length; i++)
                {
                    // Three temporary entities are spawned one unit apart in x and walk to 27.25,
                    // 25.25 and 23.25; SpinSmoke is the death style used by StartDeath later.
                    cutscene_entity[i] = EntityControl.CreateNewEntity("en" + i.ToString(), ids[i] - 1, new Vector3(20.5f - i, 0, -2.5f));
                    cutscene_entity[i].alwaysactive = true;
                    cutscene_entity[i].destroytype = NPCControl.DeathType.SpinSmoke;
                    cutscene_entity[i].MoveTowards(27.25f - i * 2f, i == 1 ? -2f : -2.5f);
                    if (i == 2)
                        cutscene_entity[i].height = 1f;
                    // Parenting to the map transform ties the spawned entities to the current map
                    // object.
                    cutscene_entity[i].transform.parent = MainManager.map.transform;
                }
                while (!MainManager.EntitiesAreNotMoving(cutscene_entity) || !MainManager.PartyIsNotMoving() || !MainManager.EntitiesAreNotMoving(null_parties))
                    yield return null;
                for (int i = 0; i < party.Length; i++)
                {
                    party[i].flip = false;
                    party[i].overrideflip = false;
                }
                for (int i = 1; i < null_parties.Length; i++)
                {
                    null_parties[i].flip = false;
                    null_parties[i].overrideflip = false;
                }
                MainManager.DialogueText(define + MainManager.map.dialogues[14], null, null);
                while(MainManager.instance.message)
                    yield return null;
                // Flag 594 is on only for the length of this battle and is cleared once it ends.
                MainManager.instance.flags[594] = true;
                // The battle coroutine is not awaited; after one second keepmusic is set on the
                // running battle, and the loop then waits until MainManager.battle is null again.
                StartCoroutine(BattleControl.StartBattle(new int[] { 57, 61, 58 }, -1, -1, MainManager.map.music[0].name, null, false));
                yield return sec;
                MainManager.battle.keepmusic = true;
                while(MainManager.battle != null)
                    yield return null;
                MainManager.instance.flags[594] = false;
                for (int i = 0; i < cutscene_entity.Length; i++)
                    cutscene_entity[i].animstate = 11;
                MainManager.SetCamera(new Vector3(30f, 0, -1.8f), new Vector3(15f, 0), 1f);
                yield return null;
                MainManager.FadeOut();
                yield return sec;
                for (int i = 0; i < cutscene_entity.Length; i++)
                    cutscene_entity[i].StartDeath();
                // Only the first spawned entity is polled; the null check ends the wait once it
                // has been destroyed.
                while(cutscene_entity[0] != null && cutscene_entity[0].deathcoroutine != null)
                    yield return null;
                yield return halfsec;
                for (int i = 0; i < party.Length; i++)
                    party[i].animstate = 0;
                for (int i = 1; i < null_parties.Length; i++)
                    null_parties[i].animstate = 0;
                MainManager.DialogueText(define + MainManager.map.dialogues[15], null, null);
                while(MainManager.instance.message)
                    yield return null;
                yield return quartersec;
                MainManager.PlaySound("Charge13", -1, 0.8f, 1f);
                MainManager.ShakeScreen(0.1f, 1f, true);
                for (int i = 0; i < party.Length; i++)
                {
                    party[i].Emoticon(MainManager.Emoticons.Exclamation, 100);
                    party[i].overrideflip = true;
                }
                for (int i = 0; i < null_parties.Length; i++)
                {
                    null_parties[i].Emoticon(MainManager.Emoticons.Exclamation, 100);
                    null_parties[i].overrideflip = true;
                }
                while (party[0].emoticoncooldown > 0f)
                    yield return null;
                // The three entities are spawned again at the same spots, this time without a
                // death style.
                for (int i = 0; i < cutscene_entity.Length; i++)
                {
                    cutscene_entity[i] = EntityControl.CreateNewEntity("en" + i.ToString(), ids[i] - 1, new Vector3(20.5f - i, 0, -2.5f));
                    cutscene_entity[i].alwaysactive = true;
                    cutscene_entity[i].MoveTowards(27.25f - i * 2f, i == 1 ? -2f : -2.5f);
                    if (i == 2)
                        cutscene_entity[i].height = 1f;
                    cutscene_entity[i].transform.parent = MainManager.map.transform;
                }
                for (int i = 0; i < party.Length; i++)
                    party[i].animstate = 13;
                // Bounds 2 to Length - 1 give only indices 2, 3 and 4 with six entities.
                for (int i = 2; i < null_parties.Length - 1; i++)
                    null_parties[i].animstate = 13;
                while (!MainManager.EntitiesAreNotMoving(cutscene_entity))
                    yield return null;
                MainManager.DialogueText(define + MainManager.map.dialogues[16], null, null);
                while (MainManager.instance.message)
                    yield return null;
                // The scene ends by fading out, reloading the map and resetting party animations
                // and camera under the black screen.
                MainManager.FadeIn(0.05f);
                yield return sec;
                yield return sec;
                MainManager.LoadMap();
                for (int i = 0; i < party.Length; i++)
                    party[i].animstate = 0;
                MainManager.ResetCamera(true);
                yield return null;
                MainManager.FadeOut();
                yield return sec;
                break;
            case 3:
                if (!MainManager.instance.flags[666])
                {
                    yield return halfsec;
                    MainManager.DialogueText(MainManager.map.dialogues[3], null, null);
                    while (MainManager.instance.message)
                        yield return null;
                }
                break;
            case 4:
                // Reached only through the goto from sequence 0; define is reassigned, so the
                // first speaker name differs from sequence 2.
                MainManager.FadeIn(0.05f);
                yield return sec;
                yield return sec;
                EntityControl[] partyout = MainManager.GetPartyEntities(true), nullparties = MainManager.GetEntities(new int[] { 24, 25, 26, 27, 28, 29 });
                define = "|define,24,yin||define,25,elizant||define,26,maki||define,27,kina||define,28,zasp||define,29,mothiva|";
                SetPartyPos(new Vector3[] { new Vector3(-79.55f, 0f, -4.55f), new Vector3(-81f, 0f, -4f), new Vector3(-82f, 0f, -4.55f), new Vector3(-82.7f, 0f, -5f) }, new bool[] { true, true, true, true });
                // All six entities start at one spot; index 0 also gets its animation id and base
                // state changed.
                for (int i = 0; i < nullparties.Length; i++)
                {
                    nullparties[i].alwaysactive = true;
                    nullparties[i].gameObject.layer = 9;
                    nullparties[i].transform.position = new Vector3(-68.75f, 0f, -5.8f);
                }
                nullparties[0].animid = 230;
                nullparties[0].basestate = 0;
                // Quarter-second gaps make the entities set off one after another rather than
                // together.
                nullparties[1].MoveTowards(-78f, -4.6f);
                yield return quartersec;
                nullparties[2].MoveTowards(-76.85f, -5f);
                yield return quartersec;
                nullparties[3].MoveTowards(-75.7f, -4.9f);
                yield return quartersec;
                nullparties[0].MoveTowards(-74.4f, -4.65f);
                yield return quartersec;
                nullparties[4].MoveTowards(-73f, -5.9f);
                yield return quartersec;
                nullparties[5].MoveTowards(-73.95f, -5.55f);
                yield return quartersec;
                MainManager.SetCameraInstant(new Vector3(-76f, .25f, -3.15f));
                yield return null;
                MainManager.FadeOut();
                yield return tenthsec;
                // Moving the camera target one unit left with a low camspeed makes the view drift
                // slowly while the entities arrive.
                MainManager.instance.camtargetpos += Vector3.left;
                MainManager.instance.camspeed = 0.01f;
                while (!MainManager.EntitiesAreNotMoving(nullparties))
                    yield return null;
                yield return halfsec;
                MainManager.DialogueText(define + MainManager.map.dialogues[20], null, null);
                while (MainManager.instance.message)
                    yield return null;
                for (int i = 0; i < nullparties.Length; i++)
                {
                    // Every entity walks two units left at speed 1 while the screen fades to
                    // black.
                    nullparties[i].speed = 1f;
                    nullparties[i].MoveTowards(nullparties[i].transform.position + new Vector3(-2f, 0f));
                }
                MainManager.FadeIn(0.05f);
                yield return sec;
                yield return sec;
                // Flag 670 is set before LoadMap so the reloaded map already sees it.
                MainManager.instance.flags[670] = true;
                MainManager.LoadMap();
                yield return null;
                MainManager.ResetCamera(true);
                yield return null;
                MainManager.FadeOut();
                yield return sec;
                MainManager.Heal(true, true);
                break;
        }
        yield return null;
        EndEvent();
    }

    private IEnumerator Event217()
    {
        while (MainManager.instance.message)
            yield return null;
        // Only the HideoutCell map has a sequence; on any other map the event just ends.
        switch (MainManager.map.mapid)
        {
            case MainManager.Maps.HideoutCell:
                if (!MainManager.instance.flags[674])
                {
                    MainManager.instance.overridefollower = false;
                    var mothiva = MainManager.GetEntity(6);
                    mothiva.transform.position = MainManager.player.transform.position;
                    mothiva.overrideanim = true;
                    mothiva.overrridejump = true;
                    mothiva.animstate = 100;
                    mothiva.spin = new Vector3(0f, 0f, 15f);
                    // Both motions last 60 framestep units; the player's curve ratio is scaled by
                    // 1.1, so it reaches 1 at about 54.5 and the player lands ahead of the other
                    // entity.
                    float t = 0f, tmax = 60f;
                    MainManager.PlaySound("Turn");
                    var startpos = MainManager.player.transform.position;
                    var targetpos = startpos + new Vector3(2f, 0f, -1f);
                    var ppos = startpos + Vector3.up * .5f;
                    MainManager.player.entity.overrridejump = true;
                    MainManager.player.entity.overrideanim = true;
                    do
                    {
                        // Animation and facing are set again each frame for the whole arc.
                        MainManager.player.entity.animstate = 105;
                        MainManager.player.entity.FaceTowards(startpos);
                        MainManager.player.transform.position = MainManager.BeizierCurve3(startpos, targetpos, 5f, t / tmax * 1.1f);
                        mothiva.transform.position = MainManager.BeizierCurve3(startpos, ppos, 7f, t / tmax);
                        t += MainManager.framestep;
                        yield return null;
                    }
                    while (t < tmax + 1f);
                    // Spin and sprite rotation are cleared before the forced animation change so
                    // the entity does not stay tilted.
                    mothiva.spin = Vector3.zero;
                    mothiva.sprite.transform.localEulerAngles = Vector3.zero;
                    MainManager.DeathSmoke(startpos);
                    MainManager.PlaySound("PingUp");
                    mothiva.animstate = 14;
                    mothiva.SetAnimForce();
                    mothiva.overrideanim = false;
                    mothiva.transform.position = startpos;
                    yield return halfsec;
                    MainManager.player.entity.overrridejump = false;
                    MainManager.player.entity.overrideanim = false;
                    MainManager.instance.overridefollower = true;
                    MainManager.DialogueText(MainManager.map.dialogues[12], call.transform, call);
                    while(MainManager.instance.message)
                        yield return null;
                    // Flag 674 is set only after the dialogue, so leaving earlier would play the
                    // arc again next time.
                    MainManager.instance.flags[674] = true;
                }
                else
                {
                    MainManager.DialogueText(MainManager.map.dialogues[7].Replace("@EVENT@", "|hide||sound,Ping2||emoticon,caller,2,60||anim,caller,101||fwait,1||anim,caller,Idle||hide|"), call.transform, call);
                    while (MainManager.instance.message)
                        yield return null;
                    // crystalbflags[19] already set means the item was taken; otherwise GiveItem
                    // hands it over.
                    if (MainManager.instance.crystalbflags[19])
                        MainManager.DialogueText("|boxstyle,4||color,1||spd,0|Already have this Crystal Berry.", null, null);
                    else
                        GiveItem(3, 19);
                    while (MainManager.instance.message)
                        yield return null;
                    MainManager.DialogueText(MainManager.map.dialogues[9], call.transform, call);
                    while (MainManager.instance.message)
                        yield return null;
                    MainManager.instance.flags[682] = true;
                }
                break;
        }
        yield return null;
        EndEvent();
    }

    private IEnumerator Event218()
    {
        // Caller map 4 uses row 2 of badgedata and any other map row 17.
        int id = call.mapid == 4 ? 2 : 17;
        MainManager.DialogueText("|face,party,caller|" + (!MainManager.instance.flags[681] ? "|boxstyle,4||spd,0||color,1|" + 
            MainManager.badgedata[id, 0] + "|color,0||line|" + MainManager.badgedata[id, 1] + "|next,-4|" : "|tail,-4|") + "|boxstyle,0||spd,-1|" + MainManager.map.dialogues[81], null, call);
        while(MainManager.instance.message)
            yield return null;
        yield return null;
        EndEvent();
    }

    private IEnumerator Event219()
    {
        // Yes/no prompt; option 0 is yes.
        MainManager.DialogueText("|boxstyle,4||spd,0|" + MainManager.menutext[186] + "|prompt,yesno,-11,-11|", null, null);
        while (MainManager.instance.message)
            yield return null;
        if (MainManager.instance.option == 0)
        {
            MainManager.PlaySound("Inn", 5);
            MainManager.FadeMusic(0.1f);
            MainManager.PlayTransition(4, 9999, 0.01f, Color.black);
            // The short wait lets the transition start before its state is polled.
            yield return tenthsec;
            // Waits for both the fade to black and the sound on channel 5, so healing happens only
            // after the sound has finished.
            while (MainManager.transition != null || MainManager.sounds[5].isPlaying)
                yield return null;
            MainManager.PlayTransition(1, 0, 0.15f, Color.clear);
            yield return halfsec;
            MainManager.Heal();
            // hudcooldown is set to 150 right after healing.
            MainManager.instance.hudcooldown = 150f;
            MainManager.ChangeMusic();
        }
        yield return null;
        EndEvent();
    }
}
