/*
 * Runs scripted cutscenes as coroutines on a partial EventControl. Each Event method moves
 * entities, sets the camera and shows dialogue, and it waits on MainManager.instance.message after
 * every SetText before it goes on. ColiseumEnd and the SetPartyPos overloads are shared helpers.
 * All SetPartyPos overloads end in the three-array version, which places party entities and, when
 * Chompy() is non-null, that entity too. ShakeJump and PartyMover run through the shared
 * temproutine field, which the caller polls until it is null again. Most branches set a
 * MainManager.instance.flags entry before EndEvent, and camera-heavy branches put SaveMapLimits
 * before their camera work and ReturnMapLimits after it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Rendering;
public partial class EventControl : MonoBehaviour
{
    #region Commons
    /// <summary>
    /// On a loss it plays a gasp, stops at dialogue 51 and then continues. For both outcomes it
    /// loads map 178, lines the party up facing entity 2, fades in and shows the result dialogue.
    /// It then clears the loss state, heals and calls EndEvent.
    /// </summary>
    IEnumerator ColiseumEnd(bool win)
    {
        MainManager.StopSound("CrowdChatter");
        if (!win)
        {
            MainManager.PlaySound("CrowdGasp");
            yield return sec;
            MainManager.GetTransitionSprite().sortingOrder = -20;
            MainManager.instance.StartCoroutine(MainManager.SetText("|bleep,0||boxstyle,1|" + MainManager.map.dialogues[51], true));
            // Every SetText here is started on MainManager.instance and polled through message, so
            // the coroutine stays paused until the text box closes.
            while (MainManager.instance.message)
                yield return null;
            yield return sec;
        }
        MainManager.LoadMap(178);
        yield return null;
        MainManager.ChangeMusic();
        EntityControl recep = MainManager.GetEntity(2);
        // There are four positions, one per party slot. When Chompy() exists it also takes the
        // last entry (-4.2, 0, 2) through SetPartyPos.
        SetPartyPos(new Vector3[] { new Vector3(0, 0, 2), new Vector3(-2.45f, 0, 2), new Vector3(2, 0, 2), new Vector3(-4.2f, 0, 2) });
        // This loop walks playerdata rather than the array from GetPartyEntities, so every
        // playerdata entity gets animstate 0 and turns toward entity 2.
        for (int i = 0; i < MainManager.instance.playerdata.Length; i++)
        {
            MainManager.instance.playerdata[i].entity.animstate = 0;
            MainManager.instance.playerdata[i].entity.FaceTowards(recep.transform.position);
        }
        yield return null;
        // Chompy is only flipped here, because the FaceTowards loop above does not cover it.
        if (Chompy() != null)
            Chompy().flip = true;
        MainManager.SetCamera(null, new Vector3(0, 1, 4), 1);
        yield return null;
        MainManager.FadeOut();
        yield return sec;
        // The outcome picks the line: a win shows dialogue 26 and a loss shows dialogue 28, both
        // anchored on entity 2 with its npcdata.
        MainManager.instance.StartCoroutine(MainManager.SetText(MainManager.map.dialogues[win ? 26 : 28], true, Vector3.zero, recep.transform, recep.npcdata));
        while (MainManager.instance.message)
            yield return null;
        // Cleanup runs only after the result dialogue closes: the loss flag is cleared, the camera
        // reset, the party healed and hudcooldown zeroed before EndEvent.
        MainManager.battlelossevent = false;
        MainManager.ResetCamera();
        MainManager.Heal(true, true);
        MainManager.instance.hudcooldown = 0;
        yield return null;
        EndEvent();
    }
    /// <summary>
    /// Puts every slot, and Chompy, at the same point. Because no flips or anims arrays are passed,
    /// facing and animation stay as they were.
    /// </summary>
    void SetPartyPos(Vector3 pos) { SetPartyPos(new Vector3[] { pos, pos, pos, pos }, null, null); }
    void SetPartyPos(Vector3[] pos, int[] anims) { SetPartyPos(pos, null, anims); }
    /// <summary>
    /// Goes on to the flips overload with null flips, and that overload supplies new int[4]. A
    /// position-only call therefore also sets every animstate to 0.
    /// </summary>
    void SetPartyPos(Vector3[] pos) { SetPartyPos(pos, (bool[])null); }
    /// <summary>
    /// new int[4] is all zeros, so this overload sets animstate 0 on each party entity and on
    /// Chompy.
    /// </summary>
    void SetPartyPos(Vector3[] pos, bool[] flips) { SetPartyPos(pos, flips, new int[4]); }
    /// <summary>
    /// pos, and flips or anims when they are non-null, must have at least as many entries as there
    /// are party entities, or indexing throws. Chompy always reads the last element of each array,
    /// so a four-entry array puts it at the fourth slot's values.
    /// </summary>
    void SetPartyPos(Vector3[] pos, bool[] flips, int[] anims)
    {
        EntityControl[] party = MainManager.GetPartyEntities(true);
        for (int i = 0; i < party.Length; i++)
        {
            party[i].transform.position = pos[i];
            if (flips != null)
                party[i].flip = flips[i];
            if (anims != null)
                party[i].animstate = anims[i];
        }
        if (Chompy() != null)
        {
            Chompy().transform.position = pos[pos.Length - 1];
            if (flips != null)
                Chompy().flip = flips[flips.Length - 1];
            if (anims != null)
                Chompy().animstate = anims[anims.Length - 1];
        }
    }
    #endregion
    #region Regular events
    /// <summary>
    /// In this cutscene the party walks in and cast[2] walks up, with dialogues 18, 19, 20 and 22.
    /// cast[0] is moved with animstate 7 and later put back at its startpos with animstate 8.
    /// cast[2] then leaves toward x 25 and is destroyed, flag 379 is set, and PartyMover returns
    /// control.
    /// </summary>
    IEnumerator Event164()
    {
        MainManager.SetCamera(null, new Vector3(32.5f, 0, 2.4f), 0.025f);
        EntityControl[] party = MainManager.GetPartyEntities(true);
        EntityControl[] cast = MainManager.GetEntities(new int[] { 2, 3, 8 });
        for (int i = 0; i < cast.Length; i++)
            cast[i].alwaysactive = true;
        MoveParty(new Vector3[] { new Vector3(32.35f, 0), new Vector3(31, 0), new Vector3(29.7f, 0), new Vector3(28.6f, 0, 0.5f) });
        // MoveParty only starts the walk, so this loop holds the cutscene until PartyIsNotMoving
        // reports that all members have stopped.
        while (!MainManager.PartyIsNotMoving())
            yield return null;
        for (int i = 0; i < party.Length; i++)
        {
            party[i].flip = true;
            party[i].backsprite = false;
        }
        if (Chompy() != null)
        {
            // Chompy's forcemove is waited on separately before it is flipped, so the flip is not
            // applied while it is still walking.
            while (Chompy().forcemove)
                yield return null;
            Chompy().flip = true;
        }
        yield return new WaitForSeconds(0.6f);
        cast[2].flip = false;
        yield return new WaitForSeconds(0.85f);
        // overrideflip is held true for the walk to x 34.55 and cleared once forcemove ends. After
        // that, flip is set to false again.
        cast[2].overrideflip = true;
        cast[2].gameObject.layer = 9;
        cast[2].MoveTowards(34.55f, 0);
        while (cast[2].forcemove)
            yield return null;
        cast[2].flip = false;
        cast[2].overrideflip = false;
        yield return null;
        // This tag prefix is put in front of dialogues 18, 19, 20 and 22 so that each text box
        // gets the same entity definitions.
        string define = "|define,2,king||define,3,queen||define,8,elizant|";
        MainManager.instance.StartCoroutine(MainManager.SetText(define + MainManager.map.dialogues[18], true, Vector3.zero, cast[2].transform));
        while (MainManager.instance.message)
            yield return null;
        cast[0].animstate = 7;
        cast[0].transform.position = new Vector3(46, 2);
        MainManager.SetCamera(null, new Vector3(42, 2.8f, -2.95f), 0.035f, MainManager.defaultcamoffset, new Vector3(10, 16.3f));
        yield return new WaitForSeconds(0.75f);
        MoveParty(new Vector3[] { new Vector3(36.85f, 0, 1), new Vector3(35.5f, 0, 1), new Vector3(34.2f, 0, 1), new Vector3(32.9f, 0, 2.15f) });
        cast[2].MoveTowards(38.6f, 0);
        // Waits for both cast[2] and the party to stop, because their moves were started in the
        // same frame.
        while (cast[2].forcemove || !MainManager.PartyIsNotMoving())
            yield return null;
        for (int i = 0; i < party.Length; i++)
            party[i].flip = true;
        yield return null;
        MainManager.instance.StartCoroutine(MainManager.SetText(define + MainManager.map.dialogues[19], true, Vector3.zero, cast[0].transform));
        while (MainManager.instance.message)
            yield return null;
        cast[2].flip = false;
        for (int i = 0; i < cast.Length; i++)
            cast[i].Emoticon(MainManager.Emoticons.DotsLong, 100);
        // Only cast[0]'s cooldown is polled. All three cast members were given the same DotsLong
        // emoticon of length 100 in the same frame.
        while (cast[0].emoticoncooldown > 0)
            yield return null;
        yield return halfsec;
        MainManager.instance.StartCoroutine(MainManager.SetText(define + MainManager.map.dialogues[20], true, Vector3.zero, cast[2].transform));
        while (MainManager.instance.message)
            yield return null;
        MainManager.SetCamera(null, new Vector3(36.3f, 0, 2.4f), 0.025f);
        yield return sec;
        cast[2].flip = false;
        MainManager.instance.StartCoroutine(MainManager.SetText(define + MainManager.map.dialogues[22], true, Vector3.zero, cast[2].transform));
        while (MainManager.instance.message)
            yield return null;
        cast[2].MoveTowards(25f, 0);
        // For as long as cast[2] walks to x 25, every party member turns toward its current
        // position each frame.
        while (cast[2].forcemove)
        {
            for (int i = 0; i < party.Length; i++)
                party[i].FaceTowards(cast[2].transform.position);
            yield return null;
        }
        Destroy(cast[2].gameObject);
        // startpos is cast to Vector3, so it must hold a value here, or the conversion throws.
        cast[0].transform.position = (Vector3)cast[0].startpos;
        cast[0].animstate = 8;
        MainManager.instance.flags[379] = true;
        // PartyMover runs as its own coroutine. temproutine is the completion signal, and the loop
        // below resumes once it becomes null.
        temproutine = StartCoroutine(PartyMover(false));
        while (temproutine != null)
            yield return null;
        MainManager.ResetCamera();
        yield return null;
        EndEvent();
    }
    //Termite Pier final cutscene
    IEnumerator Event165()
    {
        // Waits for any text box that is still open, so that this cutscene's first SetText does
        // not overlap it.
        while (MainManager.instance.message)
            yield return null;
        EntityControl[] party = MainManager.GetPartyEntities(true);
        EntityControl[] cast = null;
        // The branch depends on the current map. TermitePier uses entities 9 and 10; any other map
        // uses entities 17 to 22 and restores map limits at the end.
        if (MainManager.CurrentMap() == MainManager.Maps.TermitePier)
        {
            cast = MainManager.GetEntities(new int[] { 9, 10 });
            for (int i = 0; i < cast.Length; i++)
                cast[i].flip = false;
            MainManager.SetCamera(null, new Vector3(35.65f, -3, 11.7f), 0.035f);
            MainManager.instance.StartCoroutine(MainManager.SetText("|define,10,elizant||align,left,true,3.5|" + MainManager.map.dialogues[5], true, Vector3.zero, cast[0].transform, cast[0].npcdata));
            while (MainManager.instance.message)
                yield return null;
            for (int i = 0; i < party.Length; i++)
                party[i].backsprite = true;
            // The camera moves to the second point for three seconds and then goes back toward the
            // first at the same slow speed before the next line.
            MainManager.SetCamera(null, new Vector3(35.75f, -3, 13.15f), 0.015f, MainManager.defaultcamoffset, new Vector3(25, 0));
            yield return new WaitForSeconds(3);
            MainManager.SetCamera(null, new Vector3(35.65f, -3, 11.7f), 0.015f);
            yield return new WaitForSeconds(1.25f);
            // This dialogue is anchored on party[2], so the branch expects at least three party
            // entities.
            MainManager.instance.StartCoroutine(MainManager.SetText("|define,10,elizant|" + MainManager.map.dialogues[6], true, Vector3.zero, party[2].transform, cast[0].npcdata));
            while (MainManager.instance.message)
                yield return null;
            MainManager.ResetCamera();
            MainManager.instance.flags[447] = true;
        }
        else
        {
            MainManager.ChangeMusic();
            cast = MainManager.GetEntities(new int[] { 17, 18, 19, 20, 21, 22 });
            for (int i = 0; i < cast.Length; i++)
                cast[i].gameObject.layer = 9;
            // The limits saved here are restored by ReturnMapLimits(ml) after the walk-off, so the
            // two calls bracket this branch's camera work.
            Vector3[] ml = SaveMapLimits(true);
            MainManager.player.entity.model = null;
            MainManager.player.entity.sprite.enabled = true;
            // new bool[4] and new int[4] are all false and all zero, so every member is unflipped
            // and set to animstate 0.
            SetPartyPos(new Vector3[] { new Vector3(18.45f, 0, -5.25f), new Vector3(20.25f, 0, -4.6f), new Vector3(21.75f, 0, -5), new Vector3(22.75f, 0, -4) }, new bool[4], new int[4]);
            MainManager.SetCamera(null, new Vector3(22.5f, 0, -3.7f), 1);
            for (int i = 0; i < party.Length; i++)
                party[i].backsprite = false;
            yield return null;
            // After the speed-1 SetCamera above and one frame, camspeed is lowered and the target
            // shifted 5 units to the left. The camera then drifts during the fade.
            MainManager.instance.camspeed = 0.015f;
            MainManager.instance.camtargetpos = MainManager.instance.camtargetpos + new Vector3(-5, 0);
            MainManager.FadeOut(0.02f);
            yield return null;
            SpriteRenderer blackout = MainManager.GetTransitionSprite();
            // The loop polls the transition sprite's alpha instead of waiting a fixed time, so
            // dialogue 35 starts once the fade is below 0.05.
            while (blackout.color.a > 0.05f)
                yield return null;
            yield return halfsec;
            MainManager.instance.StartCoroutine(MainManager.SetText("|define,17,elizant||define,19,scientist||define,20,owner||define,21,girl1||define,22,girl2|" + MainManager.map.dialogues[35], true, Vector3.zero, cast[1].transform));
            while (MainManager.instance.message)
                yield return null;
            // Index 2 is skipped, so that entity stays in place and is not destroyed.
            // EntitiesAreNotMoving still receives the whole array, including the entity that is
            // standing still.
            for (int i = 0; i < cast.Length; i++)
                if (i != 2)
                    cast[i].MoveTowards(6, -5);
            while (!MainManager.EntitiesAreNotMoving(cast))
                yield return null;
            for (int i = 0; i < cast.Length; i++)
                if (i != 2)
                    Destroy(cast[i].gameObject);
            MainManager.ResetCamera();
            MainManager.instance.flags[350] = true;
            ReturnMapLimits(ml);
        }
        // lastpos is set to the player's current position after either branch.
        MainManager.player.lastpos = MainManager.player.transform.position;
        yield return null;
        EndEvent();
    }
    #endregion
    #region Maps routines
    //Shake all party members in a jump, Chompy does it right after
    IEnumerator ShakeJump(bool flipafter)
    {
        // Each party member in turn starts a shake, waits, and then jumps with a sound. When
        // Chompy exists, it jumps last with a different pitch argument. With flipafter set, the
        // party flips three times, with a pause after each flip.
        EntityControl[] party = MainManager.GetPartyEntities(true);
        for (int i = 0; i < party.Length; i++)
        {
            // The shake coroutine is not awaited, so it keeps running through the wait and the
            // jump that follow.
            StartCoroutine(party[i].ShakeSprite(new Vector3(0.1f, 0), 60));
            yield return sec;
            MainManager.PlaySound("Jump");
            party[i].Jump();
        }
        if (Chompy() != null)
        {
            yield return halfsec;
            MainManager.PlaySound("Jump", -1, 1.25f, 1);
            Chompy().Jump();
        }
        if (flipafter)
        {
            yield return halfsec;
            for (int r = 0; r < 3; r++)
            {
                for (int i = 0; i < party.Length; i++)
                    party[i].FlipSimple();
                yield return halfsec;
            }
        }
        // Callers polling temproutine resume only when this line runs, so it has to stay the last
        // step.
        temproutine = null;
    }
    //Fall down in wizard tower
    IEnumerator Event166()
    {
        // Waits for an open message before the map switch. Maps other than the two cases skip
        // straight to EndEvent.
        while (MainManager.instance.message)
            yield return null;
        EntityControl[] party = MainManager.GetPartyEntities(true);
        EntityControl[] cast = null;
        switch (MainManager.CurrentMap())
        {
            case MainManager.Maps.FarGrasslandsWizard:
                MainManager.SetCamera(null, null, 0);
                MainManager.FadeMusic(0.05f);
                MainManager.TeleportFollowers();
                MainManager.PlaySound("Falling");
                yield return new WaitForSeconds(1);
                MainManager.PlaySound("FunnyCrash");
                MainManager.ShakeScreen(0.1f, 2);
                yield return new WaitForSeconds(1);
                MainManager.FadeIn();
                yield return sec;
                // Map 186 is loaded only after FadeIn and a wait, and its entities are read one
                // frame later.
                MainManager.LoadMap(186);
                yield return null;
                Vector3[] ml = SaveMapLimits(true);
                MainManager.SetCamera(null, new Vector3(-8, 0), 1);
                cast = MainManager.GetEntities(new int[] { 0 });
                yield return null;
                yield return null;
                // All four slots are flipped and given animstate 18 until ShakeJump runs.
                SetPartyPos(new Vector3[] { new Vector3(-6.85f, 0, -2.15f), new Vector3(-8.3f, 0, -1), new Vector3(-9.5f, 0, -2.6f), new Vector3(-11.75f, 0, -2.35f) }, new bool[] { true, true, true, true }, new int[] { 18, 18, 18, 18 });
                // The extra two-second pause happens only when soundvolume is above zero. With
                // sound muted, the fade-out starts straight away.
                if (MainManager.soundvolume > 0)
                    yield return new WaitForSeconds(2);
                MainManager.FadeOut();
                yield return sec;
                temproutine = StartCoroutine(ShakeJump(true));
                while (temproutine != null)
                    yield return null;
                yield return halfsec;
                MainManager.instance.StartCoroutine(MainManager.SetText(MainManager.map.dialogues[1], true, Vector3.zero, party[2].transform));
                while (MainManager.instance.message)
                    yield return null;
                yield return halfsec;
                for (int i = 0; i < party.Length; i++)
                {
                    party[i].Emoticon(MainManager.Emoticons.Exclamation, 60);
                    party[i].flip = true;
                }
                MainManager.instance.StartCoroutine(MainManager.SetText("|sound,Wam||shaky||line||size,1.5||boxstyle,1||bleep,@0|" + MainManager.map.dialogues[2], true));
                while (MainManager.instance.message)
                    yield return null;
                MainManager.SetCamera(null, new Vector3(9.55f, 4.5f, 5.45f), 0.035f, MainManager.defaultcamoffset, new Vector3(10, 30));
                yield return sec;
                MainManager.instance.StartCoroutine(MainManager.SetText("|boxstyle,1|" + MainManager.map.dialogues[3] + "|breakend|", true, Vector3.zero, cast[0].transform));
                while (MainManager.instance.message)
                    yield return null;
                // cast[0] is sent 5 units along +z without a wait for it to arrive, and it is
                // destroyed after dialogue 4.
                cast[0].MoveTowards(cast[0].transform.position + new Vector3(0, 0, 5));
                yield return halfsec;
                MainManager.SetCamera(null, new Vector3(-8, 0), 0.035f);
                yield return sec;
                for (int i = 0; i < party.Length; i++)
                    party[i].Emoticon(MainManager.Emoticons.DotsLong, 100);
                // Polls only party[0]'s cooldown, because all members were given the same DotsLong
                // emoticon together.
                while (party[0].emoticoncooldown > 0)
                    yield return null;
                MainManager.instance.StartCoroutine(MainManager.SetText(MainManager.map.dialogues[4], true, Vector3.zero, party[0].transform));
                while (MainManager.instance.message)
                    yield return null;
                Destroy(cast[0].gameObject);
                temproutine = StartCoroutine(PartyMover(false));
                while (temproutine != null)
                    yield return null;
                ReturnMapLimits(ml);
                MainManager.ResetCamera();
                MainManager.ChangeMusic();
                MainManager.instance.flags[449] = true;
                break;
            case MainManager.Maps.WizardTowerAttic:
                // Any mapid other than 1 or 2 shows nothing and ends the event.
                if (call.mapid == 1)//button
                {
                    MainManager.instance.StartCoroutine(MainManager.SetText(MainManager.map.dialogues[6], true, Vector3.zero, call.transform, call));
                    while (MainManager.instance.message)
                        yield return null;
                    // Only option 0 goes on to the item check. Any other choice ends with no
                    // dialogue.
                    if (MainManager.instance.option == 0)
                    {
                        int[] itemid = new int[] { 125, 48, 42 };
                        bool has = true;
                        // has stays true only if items[0] contains each of ids 125, 48 and 42.
                        // When one is missing, dialogue 7 is shown and nothing is taken.
                        for (int i = 0; i < itemid.Length; i++)
                            if (!MainManager.instance.items[0].Contains(itemid[i]))
                                has = false;
                        if (has)
                        {
                            MainManager.instance.StartCoroutine(MainManager.SetText(MainManager.map.dialogues[8], true, Vector3.zero, call.transform, call));
                            while (MainManager.instance.message)
                                yield return null;
                            call.entity.animstate = 102;
                            SpriteRenderer[] spr = new SpriteRenderer[itemid.Length];
                            for (int i = 0; i < itemid.Length; i++)
                            {
                                MainManager.instance.items[0].Remove(itemid[i]);
                                // The first sprite is placed above the caller. Each later sprite
                                // is parented to the one before it with an x offset that
                                // alternates: i 1 gives +0.3 and i 2 gives -0.3, each 0.5 higher.
                                // Moving spr[0] therefore carries the whole stack.
                                spr[i] = MainManager.NewSpriteObject(Vector3.zero, null, MainManager.itemsprites[0, itemid[i]]);
                                if (i == 0)
                                    spr[i].transform.position = call.entity.transform.position + new Vector3(1, 3, -0.05f);
                                else
                                {
                                    spr[i].transform.parent = spr[i - 1].transform;
                                    spr[i].transform.localPosition = new Vector3((i % 2 == 0 ? -1 : 1) * 0.3f, 0.5f, -0.05f);
                                }
                            }
                            yield return halfsec;
                            MainManager.PlaySound("Toss");
                            call.entity.animstate = 103;
                            // The cauldron is found by child index 3 of mainmesh, so this depends
                            // on the mesh hierarchy order.
                            Transform caldron = MainManager.map.mainmesh.GetChild(3);
                            float t = 0;
                            float tt = 40;
                            Vector3 spos = spr[0].transform.position;
                            Vector3 ep = caldron.position + Vector3.up;
                            // t grows by TieFramerate(1f) each frame, and the loop ends once t
                            // reaches tt+1. With steps of exactly 1 the curve is sampled from t/tt
                            // 0 to 40/40. Larger steps can make the last ratio go slightly past 1.
                            do
                            {
                                spr[0].transform.position = MainManager.BeizierCurve3(spos, ep, 4, t / tt);
                                t += MainManager.TieFramerate(1f);
                                yield return null;
                            }
                            while (t < tt + 1);
                            MainManager.PlaySound("WaterSplash2", 1, 0.9f);
                            // Destroying spr[0] also removes the child sprites parented under it.
                            Destroy(spr[0].gameObject);
                            yield return halfsec;
                            MainManager.PlaySound("Bubbling");
                            call.entity.animstate = 100;
                            yield return halfsec;
                            StartCoroutine(MainManager.ShakeObject(caldron, new Vector3(0.1f, 0), 30, true));
                            SpriteBounce sb = caldron.GetComponent<SpriteBounce>();
                            // SpriteBounce frequency and speed are saved here, raised to 10 and 20
                            // during the shake, and put back after the explosion.
                            float freq = sb.frequency;
                            float spd = sb.speed;
                            sb.frequency = 10;
                            sb.speed = 20;
                            MainManager.PlaySound("WizardPot");
                            yield return halfsec;
                            yield return quartersec;
                            MainManager.ShakeScreen(0.15f, 0.65f);
                            MainManager.PlayParticle("explosionsmall", caldron.transform.position + new Vector3(0, 2)).transform.localScale = Vector3.one * 1.5f;
                            call.entity.overrridejump = true;
                            call.entity.animstate = 9;
                            call.entity.Jump(call.entity.jumpheight * 1.5f);
                            sb.frequency = freq;
                            sb.speed = spd;
                            yield return sec;
                            yield return halfsec;
                            MainManager.instance.StartCoroutine(MainManager.SetText("|anim,caller,Idle||flip,caller|" + MainManager.map.dialogues[9], true, Vector3.zero, call.transform, call));
                            while (MainManager.instance.message)
                                yield return null;
                            MainManager.FadeIn();
                            yield return sec;
                            MainManager.GetTransitionSprite().sortingOrder = -10;
                            MainManager.instance.StartCoroutine(MainManager.SetText("|spd,0||boxstyle,4||sound,ItemGet1|" + MainManager.map.dialogues[13], true, Vector3.zero, call.transform, call));
                            while (MainManager.instance.message)
                                yield return null;
                            MainManager.FadeOut();
                            yield return sec;
                            MainManager.instance.StartCoroutine(MainManager.SetText(MainManager.map.dialogues[10] + "|call,2|", true, Vector3.zero, call.transform, call));
                            while (MainManager.instance.message)
                                yield return null;
                            // Flag 544 and quest 52 are set only after the full cauldron sequence
                            // and its last dialogue.
                            MainManager.instance.flags[544] = true;
                            MainManager.CompleteQuest(52);
                        }
                        else
                        {
                            MainManager.instance.StartCoroutine(MainManager.SetText(MainManager.map.dialogues[7], true, Vector3.zero, call.transform, call));
                            while (MainManager.instance.message)
                                yield return null;
                        }
                    }
                }
                else if (call.mapid == 2)//crank
                {
                    // A flagvar[50] below 10 means no price has been rolled yet. Random.Range with
                    // int bounds returns 10 to 19. Declining keeps the rolled price, so the next
                    // visit shows the same amount.
                    if (MainManager.instance.flagvar[50] < 10)//Create random price
                        MainManager.instance.flagvar[50] = UnityEngine.Random.Range(10, 20);
                    MainManager.instance.StartCoroutine(MainManager.SetText("|showmoney||boxstyle,2|" + MainManager.map.dialogues[15], true, Vector3.zero, call.transform, call));
                    while (MainManager.instance.message)
                        yield return null;
                    if (MainManager.instance.option == 0)
                    {
                        // Money is checked before inventory space. Too little money shows dialogue
                        // 17, and a full items[0] (Count at or above maxitems) shows dialogue 16.
                        // Nothing is charged in either case.
                        if (MainManager.instance.money < MainManager.instance.flagvar[50])
                        {
                            MainManager.instance.StartCoroutine(MainManager.SetText("|boxstyle,2|" + MainManager.map.dialogues[17], true, Vector3.zero, call.transform, call));
                            while (MainManager.instance.message)
                                yield return null;
                        }
                        else
                        {
                            if (MainManager.instance.items[0].Count >= MainManager.instance.maxitems)
                            {
                                MainManager.instance.StartCoroutine(MainManager.SetText("|boxstyle,2|" + MainManager.map.dialogues[16], true, Vector3.zero, call.transform, call));
                                while (MainManager.instance.message)
                                    yield return null;
                            }
                            else
                            {
                                MainManager.PlaySound("Spin9", 9, 1, 1, true);
                                call.entity.animstate = 100;
                                MainManager.instance.money -= MainManager.instance.flagvar[50];
                                yield return sec;
                                call.entity.animstate = 101;
                                // Looping is turned off on sounds[9], the same index passed to
                                // PlaySound above, so the spin sound ends after its current play.
                                MainManager.sounds[9].loop = false;
                                yield return halfsec;
                                MainManager.PlaySound("Select0");
                                yield return quartersec;
                                call.entity.animstate = 0;
                                GiveItem(0, 107);
                                while (MainManager.instance.message)
                                    yield return null;
                                // The price is cleared only after a purchase, so the next use
                                // rolls a new one.
                                MainManager.instance.flagvar[50] = 0;
                            }
                        }
                    }
                }
                break;
        }
        yield return null;
        EndEvent();
    }
    /// <summary>
    /// Shows dialogue 2. If flagvar[1] holds an item id, entity 0 flies over, takes that item and
    /// returns, and coin drops worth the item's value are spawned.
    /// </summary>
    IEnumerator Event167()
    {
        EntityControl sp = MainManager.GetEntity(0);
        MainManager.instance.StartCoroutine(MainManager.SetText(MainManager.map.dialogues[2], true));
        while (MainManager.instance.message)
            yield return null;
        if (MainManager.instance.flagvar[1] > -1)
        {
            float t = 0;
            float tt = 60;
            MainManager.SetCamera(null, new Vector3(-12.85f, 2, 4.85f), 0.025f);
            MainManager.instance.StartCoroutine(MainManager.SetText("|align,right,true,5||end|", true, Vector3.zero, null, call));
            while (MainManager.instance.message)
                yield return null;
            yield return halfsec;
            Vector3 ep = new Vector3(-16.45f, 2, 3.5f);
            // The item sprite appears halfway between ep and the player, 0.5 units up, and the
            // item leaves items[0] at once.
            SpriteRenderer spr = MainManager.NewSpriteObject(Vector3.Lerp(ep, MainManager.player.transform.position, 0.5f) + new Vector3(0, 0.5f), null, MainManager.itemsprites[0, MainManager.instance.flagvar[1]]);
            MainManager.PlaySound("ItemHold");
            MainManager.instance.items[0].Remove(MainManager.instance.flagvar[1]);
            sp.overrideanim = true;
            sp.overrridejump = true;
            sp.animstate = 101;
            do
            {
                // The flight uses the same frame-tied timer as the cauldron toss: 60 units out
                // from startpos to ep, 30 to the sprite, then 60 back.
                sp.transform.position = Vector3.Lerp((Vector3)sp.startpos, ep, t / tt);
                t += MainManager.TieFramerate(1f);
                yield return null;
            }
            while (t < tt + 1);
            sp.animstate = 100;
            yield return new WaitForSeconds(0.75f);
            t = 0;
            tt = 30;
            sp.animstate = 101;
            do
            {
                // The target is taken from the sprite's position each frame, one unit short in x
                // and at height 2.
                sp.transform.position = Vector3.Lerp(ep, new Vector3(spr.transform.position.x - 1, 2, spr.transform.position.z), t / tt);
                t += MainManager.TieFramerate(1f);
                yield return null;
            }
            while (t < tt + 1);
            sp.animstate = 100;
            yield return halfsec;
            Destroy(spr.gameObject);
            yield return halfsec;
            sp.animstate = 101;
            t = 0;
            tt = 60;
            ep = sp.transform.position;
            do
            {
                sp.transform.position = Vector3.Lerp(ep, (Vector3)sp.startpos, t / tt);
                t += MainManager.TieFramerate(1f);
                yield return null;
            }
            while (t < tt + 1);
            yield return halfsec;
            // The value is read from column 4 of itemdata. For the two listed berries it is halved
            // with integer division, so 7 becomes 3.
            int money = Convert.ToInt32(MainManager.itemdata[0, MainManager.instance.flagvar[1], 4]);
            switch ((MainManager.Items)MainManager.instance.flagvar[1])
            {
                case MainManager.Items.TangyBerry:
                case MainManager.Items.BlackCherry:
                    money /= 2;
                    break;
            }
            // If the remaining amount is above 5, a drop with id 7 is spawned and i skips four
            // extra steps, so it counts as five. Otherwise id 6 counts as one. Example with money
            // 12: 7 at i 0, 7 at i 5, 6 at i 10, 6 at i 11, for 5+5+1+1.
            for (int i = 0; i < money; i++)
            {
                // The id 38 drop appears at most once. It needs crystalbflags[38] to be unset, and
                // it sets mapflags[0] right after. It is inside the loop, so a value of 0 spawns
                // nothing.
                if (!MainManager.instance.crystalbflags[38] && !MainManager.map.mapflags[0])
                {
                    EntityControl.CreateItem(new Vector3(-16, 2, 3.5f), 3, 38, new Vector3(5f * UnityEngine.Random.Range(1, 1.25f), 10, UnityEngine.Random.Range(-2.5f, 2.5f)), -1);
                    MainManager.map.mapflags[0] = true;
                }
                EntityControl.CreateItem(new Vector3(-16, 2, 3.5f), 0, money - i > 5 ? 7 : 6, new Vector3(5f * UnityEngine.Random.Range(1, 1.5f), 10, UnityEngine.Random.Range(-2.5f, 2.5f)), 300);
                if (money - i > 5)
                    i += 4;
                yield return null;
                yield return null;
            }
            // Flag 451 is set only when an item was handed over. A flagvar[1] of -1 skips straight
            // to EndEvent.
            MainManager.instance.flags[451] = true;
            yield return new WaitForSeconds(0.75f);
            MainManager.ResetCamera();
        }
        yield return null;
        EndEvent();
    }
    #endregion
}
