/*
 * Runs one long scripted scene as a coroutine, from a fade into map 179 through up to three
 * battles. It first stages the scene, moving the party and the map's entities into place and
 * flying one entity in with three others attached to it. It then alternates camera moves, speaker
 * dialogue and crowd bubble sequences between fights. Flag 409 chooses the path: while unset, the
 * long branch runs a third battle, moves to map 178 and sets the flags that end it. Once set,
 * dialogue lines are swapped, a lost fight hands off to ColiseumEnd, and a single third battle
 * closes the scene. Each SetText call is followed by polling MainManager.instance.message, and
 * each StartBattle by polling MainManager.battle, so the steps never overlap.
 */
using UnityEngine;
using System.Collections;

public partial class EventControl : MonoBehaviour {
    private IEnumerator Event163()
    {
        MainManager.FadeMusic(0.015f);

        // The party array is taken before the map change and reused until the end, so its members
        // carry over into map 179 and map 178.
        EntityControl[] party = MainManager.GetPartyEntities();
        EntityControl[] ents = null;
        EntityControl[] enemies = null;

        // Fades the screen to the transition sprite; the loop below waits until its alpha reaches
        // 0.95, so LoadMap swaps scenes while the view is covered.
        MainManager.FadeIn(0.03f);
        yield return null;

        SpriteRenderer trans = MainManager.GetTransitionSprite();
        while (trans.color.a < 0.95f) { yield return null; }

        yield return new WaitForSeconds(0.75f);

        // Everything after this reads MainManager.map, so any lookup of map entities, dialogues or
        // children must come after the load.
        MainManager.LoadMap(179);
        yield return halfsec;

        MainManager.PlaySound("CrowdClapping");
        MainManager.PlaySound("CrowdChatter", -1, 1, 0.8f, true);

        // The second child of the loaded map holds the Audience objects; they are collected once
        // here and made to jump later. They are never refreshed, so they are only valid while map
        // 179 is loaded.
        Audience[] aud = MainManager.map.transform.GetChild(1).GetComponentsInChildren<Audience>();

        // The camera snaps to this point at speed 1, and after one frame camtargetpos and camspeed
        // are overwritten. This gives a slow pan from z 3 to z 29 while entity 1 flies in.
        MainManager.SetCamera(null, new Vector3(0, 14, 3), 1);

        // The whole party is parked at x -29.5, facing the same way, so they can later enter with
        // jumps from that side.
        for (int i = 0; i < party.Length; i++) { party[i].transform.position = new Vector3(-29.5f, -1, -2); party[i].flip = true; party[i].backsprite = false;  party[i].animstate = 0; }
        yield return null;
        MainManager.instance.camtargetpos = new Vector3(0, 14, 29);
        MainManager.instance.camspeed = 0.01f;

        // Chompy() is checked for null before each use, because the scene has to run whether or
        // not that follower exists.
        if (Chompy() != null) { Chompy().transform.position = new Vector3(-29.5f, -1, -2); Chompy().flip = true; }

        // Map entities 0 to 4 and 11 to 13 are fetched by id; every later index into ents or
        // enemies assumes these arrays come back in this order and length.
        ents = MainManager.GetEntities(new int[] { 0, 1, 2, 3, 4 });
        enemies = MainManager.GetEntities(new int[] { 11, 12, 13 });

        yield return null;
        // Layer 9 and alwaysactive keep these entities running during the scene; overrridejump is
        // set only on ents.
        for (int i = 0; i < ents.Length; i++) { ents[i].gameObject.layer = 9; ents[i].alwaysactive = true; ents[i].overrridejump = true; }
        for (int i = 0; i < enemies.Length; i++) { enemies[i].gameObject.layer = 9; enemies[i].alwaysactive = true; }

        // animid is changed before CheckSpecialID is called, the same order used whenever the
        // enemies' animid is changed later.
        enemies[0].animid = 232; enemies[1].animid = 238;
        enemies[0].CheckSpecialID(); enemies[1].CheckSpecialID();

        ents[0].animstate = 29;
        ents[1].animstate = 0;

        int amt = 0;
        // Attaches ents 2 to 4 to ents[1] so they ride along with its forced move. amt runs 0, 1,
        // 2, giving local x of Lerp(0, -2.8, 0), (1/3) and (2/3), that is 0, about -0.93 and about
        // -1.87. Local z is -0.3, -0.4 and -0.5, which layers the riders by index. amt/3 never
        // reaches 1, so x never gets to -2.8.
        for (int i = 2; i <= 4; i++) {
            ents[i].LockRigid(true); ents[i].animstate = 100; ents[i].flip = ents[1].flip; ents[i].transform.parent = ents[1].transform; ents[i].transform.localPosition = new Vector3(Mathf.Lerp(0, -2.8f, amt / 3f), -0.15f, -0.1f + -0.1f * i); amt++;
        }

        // ents[1] starts at height 1.75 with flight overridden and is force-moved from z 33.65 to
        // z 30 at the same x and y.
        ents[1].overridefly = true; ents[1].height = 1.75f;
        ents[1].transform.position = new Vector3(0.95f, 13.5f, 33.65f); ents[1].ForceMove(new Vector3(0.95f, 13.5f, 30), 300, false);
        yield return null;

        // The screen fades back in while the move is running.
        MainManager.FadeOut(0.05f);

        // Waits for the forced move to clear forcemoving before detaching the riders.
        while (ents[1].forcemoving != null) { yield return null; }

        // Riders are re-parented to the map so they stop following ents[1], then dropped to y
        // 13.35 at their current x and z.
        for (int i = 2; i <= 4; i++) {
            ents[i].animstate = 101;
            ents[i].transform.parent = MainManager.map.transform;
            ents[i].transform.position = new Vector3(ents[i].transform.position.x, 13.35f, ents[i].transform.position.z);
        }

        yield return new WaitForSeconds(0.75f);

        // Alright let's do the bird flip for dramatic effect
        float t = 0;
        float fulltime = 60;
        Vector3 pos = ents[1].transform.position;
        // The rigid body is locked so the per-frame position writes in the loop below are not
        // overridden by physics.
        ents[1].LockRigid(true);
        for (int i = 2; i <= 4; i++) { ents[i].animstate = 102; }

        MainManager.PlaySound("Turn");

        // Moves ents[1] along BeizierCurve3 from its landing spot to (3.75, 14.5, 29) while its
        // height drops from 1.75 to 0. t grows by TieFramerate(1) each frame, and the loop runs
        // until t is no longer below 61, so the final frames have t/fulltime at 1 or just past it.
        // Mathf.Lerp clamps, so the height ends at exactly 0.
        do {
            ents[1].animstate = 2;
            ents[1].transform.position = MainManager.BeizierCurve3(pos, new Vector3(3.75f, 14.5f, 29), 6, t / fulltime);
            ents[1].height = Mathf.Lerp(1.75f, 0, t / fulltime);
            t += MainManager.TieFramerate(1);
            yield return null;
        } while (t < fulltime + 1);
        // On landing, the riders are unlocked and jump off while the screen shakes.
        MainManager.PlaySound("Thud3"); ents[1].animstate = 29; ents[0].Jump(); MainManager.PlayParticle("impactsmoke", ents[1].transform.position);
        for (int i = 2; i <= 4; i++) { ents[i].LockRigid(false); ents[i].Jump(); ents[i].animstate = 0; }

        MainManager.ShakeScreen(0.2f, 0.75f, true);
        yield return new WaitForSeconds(1.25f);

        // The three riders walk to separate spots; ents[3] heads away and is destroyed once its
        // move ends, so ents[3] must not be used after this point.
        ents[2].MoveTowards(1.2f, 13.5f, 28);
        ents[3].MoveTowards(-4.45f, 13.5f, 33.5f);
        ents[4].MoveTowards(-1.2f, 13.5f, 28);

        // On the flag-409 path the event is marked as one where a loss is handled here; only the
        // first-run branch sets battlelossevent back to false.
        if (MainManager.instance.flags[409]) { MainManager.battlelossevent = true; }

        MainManager.instance.camtargetpos = new Vector3(0, 14, 30.8f);
        // The text is started as its own coroutine on MainManager and anchored to ents[0]; the
        // flag picks dialogue 49 over 1.
        MainManager.instance.StartCoroutine(MainManager.SetText("|boxstyle,1|"+MainManager.map.dialogues[MainManager.instance.flags[409] ? 49 : 1], true, Vector3.zero, ents[0].transform));
        // Dialogue and walking run in parallel: the destroy waits for the move, then the scene
        // waits for the text to close.
        while (ents[3].forcemove) { yield return null; }
        Destroy(ents[3].gameObject);
        while (MainManager.instance.message) { yield return null; }

        MainManager.SetCamera(null, new Vector3(0, 14, -12.25f), 0.025f);
        yield return new WaitForSeconds(0.75f);

        // The camera turns toward the stands and a scripted crowd sequence plays with no speaker
        // anchor.
        MainManager.instance.StartCoroutine(MainManager.SetText("|boxstyle,-1||sound,CrowdCheer3||hide||minibubble,2,7||fwait,0.5||minibubble,3,8||fwait,0.5||minibubble,4,9||fwait,0.5||minibubble,5,10||waitminibubble||end|", true, Vector3.zero));
        while (MainManager.instance.message) { yield return null; }

        // These three extra exchanges between the announcer entities and the crowd play only on
        // the first run.
        if (!MainManager.instance.flags[409]) {
            MainManager.SetCamera(null, new Vector3(0, 14, 30.8f), 1);
            MainManager.instance.StartCoroutine(MainManager.SetText("|boxstyle,1|"+MainManager.map.dialogues[6], true, Vector3.zero, ents[1].transform));
            while (MainManager.instance.message) { yield return null; }

            MainManager.SetCamera(null, new Vector3(0, 14, -12.25f), 0.025f);
            MainManager.instance.StartCoroutine(MainManager.SetText("|sound,CrowdCheer||boxstyle,-1||hide||minibubble,7,7||fwait,0.5||minibubble,8,8||fwait,0.5||minibubble,9,9||fwait,0.5||minibubble,10,10||waitminibubble||end|", true, Vector3.zero));
            while (MainManager.instance.message) { yield return null; }

            MainManager.SetCamera(null, new Vector3(0, 14, 30.8f), 1);
            MainManager.instance.StartCoroutine(MainManager.SetText("|boxstyle,1|"+MainManager.map.dialogues[11], true, Vector3.zero, ents[1].transform));
            while (MainManager.instance.message) { yield return null; }

        }

        // Pans to the party's side at x -17. The last vector is (10, -10) here and (10, 10) for
        // the x 17 shot of the other side.
        MainManager.SetCamera(null, new Vector3(-17, 1, -3), 1, MainManager.defaultcamoffset, new Vector3(10, -10));
        yield return halfsec;

        MainManager.instance.StartCoroutine(MainManager.SetText("|boxstyle,1||bleep,@0|"+MainManager.map.dialogues[12], true, Vector3.zero));
        while (MainManager.instance.message) { yield return null; }

        MainManager.PlaySound("CrowdCheer3", -1, 1.1f, 0.8f);
        MainManager.SetCamera(null, new Vector3(-7, 0, 1), 0.005f);

        // The party walks to four fixed points with forcejump set, and Chompy too if present. The
        // scene waits until no party member is still moving.
        MoveParty(new Vector3(-6, 0, -0.8f), new Vector3(-7.9f, 0, 0.45f), new Vector3(-9.5f, 0, -1), new Vector3(-11.25f, 0, 0));
        for (int i = 0; i < party.Length; i++) { party[i].forcejump = true; }
        if (Chompy() != null) { Chompy().forcejump = true; }
        while (!MainManager.PartyIsNotMoving()) { yield return null; }

        yield return halfsec;

        // Party member 2 speaks; the flag picks dialogue 54 over 13.
        MainManager.instance.StartCoroutine(MainManager.SetText(MainManager.map.dialogues[MainManager.instance.flags[409] ? 54 : 13], true, Vector3.zero, party[2].transform));
        while (MainManager.instance.message) { yield return null; }

        MainManager.SetCamera(null, new Vector3(17, 1, -3), 1, MainManager.defaultcamoffset, new Vector3(10, 10));
        yield return halfsec;
        MainManager.instance.StartCoroutine(MainManager.SetText("|boxstyle,1||bleep,@0|"+MainManager.map.dialogues[14], true, Vector3.zero));
        while (MainManager.instance.message) { yield return null; }

        MainManager.PlaySound("CrowdCheer3", -1, 1.1f, 0.8f);

        // The party is teleported to fixed spots while the camera looks at the other side, so the
        // jump is never on screen.
        for (int i = 0; i < party.Length; i++) { party[i].animstate = 13; }
        party[0].transform.position = new Vector3(-2.15f, 0, -1.8f);
        party[1].transform.position = new Vector3(-4.5f, 0, -0.55f);
        party[2].transform.position = new Vector3(-5.6f, 0, -2);
        if (Chompy() != null) { Chompy().transform.position = new Vector3(-8f, 0, -1); }

        // Only enemies 0 and 1 enter from x 29.5; enemies[2] stays off-screen until after the
        // second battle.
        for (int i = 0; i < 2; i++) { enemies[i].transform.position = new Vector3(29.5f, -1, -2); enemies[i].forcejump = true; }
        enemies[0].MoveTowards(new Vector3(2, 0, -1.65f), 1.5f);
        
        yield return new WaitForSeconds(0.75f);
        enemies[1].MoveTowards(new Vector3(5.8f, 0, -1.3f), 1.5f, 23, 13);

        yield return new WaitForSeconds(0.75f);

        MainManager.SetCamera(null, new Vector3(0, 0, -2), 0.02f);

        // EntitiesAreNotMoving checks all three enemies, including the idle enemies[2], before the
        // next pan.
        while(!MainManager.EntitiesAreNotMoving(enemies)) { yield return null; }
        yield return new WaitForSeconds(0.75f);

        // Same target as the earlier call but a faster speed, so the camera finishes settling
        // before the dialogue.
        MainManager.SetCamera(null, new Vector3(0, 0, -2), 0.05f);

        MainManager.instance.StartCoroutine(MainManager.SetText("|boxstyle,1||bleep,@0||halfline||size,1.5||shaky|"+MainManager.map.dialogues[15], true, Vector3.zero));
        while (MainManager.instance.message) { yield return null; }

        // The camera position is saved before the battle starts. The scene waits a second, then
        // polls until MainManager.battle is null again.
        MainManager.SaveCameraPosition();
        StartCoroutine(BattleControl.StartBattle(new int[] { 37, 64 }, -1, -1, "Miniboss"));
        yield return sec;

        while (MainManager.battle != null) { yield return null; }

        // Sends every enemy back off-screen. animid is (i == 0 ? 263 : 264) - 1, so enemies[0]
        // gets 262 and enemies 1 and 2 get 263.
        for (int i = 0; i < enemies.Length; i++) { // set the enemies to battle stance
            enemies[i].transform.position = new Vector3(29.5f, -1, -2); enemies[i].animid = (i == 0 ? 263 : 264)-1; enemies[i].CheckSpecialID(); enemies[i].LockRigid(false); enemies[i].forcejump = true;
        }
        for (int i = 0; i < party.Length; i++) {
            party[i].flip = true; party[i].animstate = 13;
        }

        // Entity speed is reset after each battle before the scene carries on.
        MainManager.ResetEntitySpeed();
        MainManager.SetCamera(null, new Vector3(0, 0, -2), 1);
        yield return null;

        // On the flag-409 path a lost battle ends the scene through ColiseumEnd(false); yield
        // break stops this coroutine so nothing below runs. On the first run, play continues
        // whatever the result.
        if (MainManager.instance.flags[409] && !MainManager.battleresult) { StartCoroutine(ColiseumEnd(false)); yield break; }

        MainManager.FadeOut();
        yield return sec;

        MainManager.instance.StartCoroutine(MainManager.SetText(MainManager.map.dialogues[16], true, Vector3.zero, party[2].transform));
        while (MainManager.instance.message) { yield return null; }

        MainManager.SetCamera(null, new Vector3(0, 14, -12.25f), 0.025f);
        yield return new WaitForSeconds(0.75f);

        MainManager.instance.StartCoroutine(MainManager.SetText("|boxstyle,-1||sound,CrowdCheer3||hide||minibubble,17,7||fwait,0.5||minibubble,18,8||fwait,0.5||minibubble,19,9||fwait,0.5||minibubble,20,10||fwait,0.5||minibubble,21,7||fwait,0.5||minibubble,22,8||waitminibubble||end|", true, Vector3.zero));
        while (MainManager.instance.message) { yield return null; }

        MainManager.SetCamera(null, new Vector3(0, 14, 30.8f), 1);
        yield return halfsec;

        MainManager.instance.StartCoroutine(MainManager.SetText("|boxstyle,1|"+MainManager.map.dialogues[23], true, Vector3.zero, ents[0].transform));
        while (MainManager.instance.message) { yield return null; }

        MainManager.PlaySound("CrowdCheer3", -1, 1.1f, 0.8f);
        MainManager.SetCamera(null, new Vector3(17, 1, -3), 1, MainManager.defaultcamoffset, new Vector3(10, 10));
        yield return halfsec;

        // Both enemies re-enter, 0.75 s apart, to the same spots as before the first fight.
        enemies[0].MoveTowards(new Vector3(2, 0, -1.65f), 1.5f, 1, 13);
        yield return new WaitForSeconds(0.75f);
        enemies[1].MoveTowards(new Vector3(5.8f, 0, -1.3f), 1.5f, 1, 13);
        yield return new WaitForSeconds(0.75f);
        MainManager.SetCamera(null, new Vector3(0, 0, -2), 0.02f);

        while (!MainManager.EntitiesAreNotMoving(enemies)) { yield return null; }
        yield return halfsec;

        // The define commands set up names for the speakers; the flag picks dialogue 56 over 24.
        MainManager.instance.StartCoroutine(MainManager.SetText("|define,11,cross||define,12,poi|"+MainManager.map.dialogues[MainManager.instance.flags[409] ? 56 : 24], true, Vector3.zero, enemies[0].transform));
        while (MainManager.instance.message) { yield return null; }

        StartCoroutine(BattleControl.StartBattle(new int[] { 74, 75 }, -1, -1, "Miniboss"));
        yield return sec;

        while (MainManager.battle != null) { yield return null; }

        // After the second battle both enemies are set to animstate 18; they are not moved
        // off-screen.
        enemies[0].animstate = 18; enemies[1].animstate = 18;

        for (int i = 0; i < party.Length; i++) {
            party[i].flip = true; party[i].animstate = 13;
        }

        yield return null;
        MainManager.SetCamera(null, new Vector3(0, 0, -2), 1);
        MainManager.ResetEntitySpeed();
        yield return null;

        // The same loss check as after the first battle, again only on the flag-409 path.
        if (MainManager.instance.flags[409] && !MainManager.battleresult) { StartCoroutine(ColiseumEnd(false)); yield break; }

        MainManager.FadeOut();
        yield return sec;

        MainManager.instance.StartCoroutine(MainManager.SetText("|define,11,cross||define,12,poi|"+MainManager.map.dialogues[MainManager.instance.flags[409] ? 57 : 25], true, Vector3.zero, enemies[0].transform));
        while (MainManager.instance.message) { yield return null; }

        MainManager.SetCamera(null, new Vector3(0, 14, -12.25f), 0.025f);
        yield return new WaitForSeconds(0.75f);

        MainManager.instance.StartCoroutine(MainManager.SetText("|boxstyle,-1||sound,CrowdCheer3||hide||minibubble,26,7||fwait,0.5||minibubble,27,8||fwait,0.5||minibubble,28,9||fwait,0.5||minibubble,29,10||waitminibubble||end|", true, Vector3.zero));
        while (MainManager.instance.message) { yield return null; }

        MainManager.SetCamera(null, new Vector3(0, 14, 30.8f), 1);
        yield return halfsec;

        // The animid values change again before the enemies are reset and CheckSpecialID is called
        // in the loop below.
        enemies[2].animid = 289; enemies[0].animid = 20; enemies[1].animid = 10;

        for (int i = 0; i < enemies.Length; i++) { enemies[i].transform.position = new Vector3(29.5f, -1, -2); enemies[i].animstate = 0; enemies[i].CheckSpecialID(); }

        MainManager.instance.StartCoroutine(MainManager.SetText("|boxstyle,1|"+MainManager.map.dialogues[MainManager.instance.flags[409] ? 58 : 30], true, Vector3.zero, ents[0].transform));
        while (MainManager.instance.message) { yield return null; }

        MainManager.SetCamera(null, new Vector3(17, 1, -3), 1, MainManager.defaultcamoffset, new Vector3(10, 10));

        // Music switches just before enemies[2] makes its entrance.
        MainManager.ChangeMusic(0);

        enemies[2].forcejump = true;
        enemies[2].MoveTowards(new Vector3(2, 0, -1.65f), 1.5f);

        yield return new WaitForSeconds(0.75f);
        MainManager.SetCamera(null, new Vector3(0, 1, -2), 0.025f);
        // enemies[2] walks in alone. Once forcemove clears it plays animstate 100, then 101 with a
        // roar and a screen shake.
        while (enemies[2].forcemove) { yield return null; }

        enemies[2].animstate = 100; yield return halfsec;
        MainManager.PlaySound("Roar3"); enemies[2].animstate = 101;
        MainManager.ShakeScreen(0.1f, 0.75f);
        yield return sec;

        // Flag 606 is set on both paths, before the branch.
        MainManager.instance.flags[606] = true;

        // The first-run branch: an interruption, a third battle, the move to map 178 and the flags
        // that switch later runs onto the else path.
        if (!MainManager.instance.flags[409]) {
            MainManager.instance.StartCoroutine(MainManager.SetText(MainManager.map.dialogues[31], true, Vector3.zero, party[2].transform));
            while (MainManager.instance.message) { yield return null; }

            yield return new WaitForSeconds(0.6f);
            // The music fade is started here, and the wait after the crowd sequence also checks
            // musiccoroutine, so the scene goes on only once both the text and the fade have
            // finished.
            MainManager.FadeMusic(0.02f);
            for (int i = 0; i < party.Length; i++) { party[i].Emoticon(MainManager.Emoticons.Exclamation, 100); }
            MainManager.instance.StartCoroutine(MainManager.SetText("|bleep,@12|"+MainManager.map.dialogues[32], true, Vector3.zero));
            while (MainManager.instance.message) { yield return null; }

            MainManager.SetCamera(null, new Vector3(0, 14, -12.25f), 0.025f);
            yield return new WaitForSeconds(0.75f);

            MainManager.instance.StartCoroutine(MainManager.SetText("|boxstyle,-1||sound,CrowdCheer3||hide||minibubble,33,7||fwait,0.5||minibubble,34,8||fwait,0.5||minibubble,35,9||waitminibubble||end|", true, Vector3.zero));
            while (MainManager.instance.message || MainManager.musiccoroutine != null) { yield return null; }

            MainManager.SetCamera(null, new Vector3(0, 0, -2), 1);
            enemies[2].animstate = 0;
            yield return halfsec;

            // enemies[0] is hidden and locked before ZaspWarp moves it next to enemies[2]. The
            // scene polls specialanim until it is cleared.
            enemies[0].sprite.enabled = false;
            enemies[0].LockRigid(true);

            enemies[0].specialanim = StartCoroutine(enemies[0].ZaspWarp(true, enemies[2].transform.position + new Vector3(2, 1, -0.1f)));
            while (enemies[0].specialanim != null) { yield return null; }

            yield return halfsec;
            enemies[0].animstate = 107;
            MainManager.HitPart(enemies[2].transform.position + new Vector3(1, 1, -0.1f));
            // The hit knocks enemies[2] along a second curve. t, fulltime and pos are reset for a
            // 40-unit run, which ends at t/fulltime of 1 or just past it, as with the first curve.
            enemies[2].animstate = 11; enemies[2].overrridejump = true;
            enemies[2].spin = new Vector3(0, -30);
            MainManager.PlaySound("Damage0");

            t = 0; fulltime = 40; pos = enemies[2].transform.position;

            do {
                enemies[2].transform.position = MainManager.BeizierCurve3(pos, new Vector3(-10, -1, 0), 7.5f, t / fulltime);
                t += MainManager.TieFramerate(1);
                yield return null;
            } while (t < fulltime + 1);

            // enemies[2] is destroyed once its curve ends, so from here only enemies 0 and 1 are
            // used. The unlocked enemies[0] has to land before it walks.
            Destroy(enemies[2].gameObject);
            enemies[0].LockRigid(false);
            
            while (!enemies[0].onground) { yield return null; }

            enemies[0].MoveTowards(new Vector3(2, 0, -1.65f), 0.75f, 1, 13);
            while (enemies[0].forcemove) { yield return null; }

            // enemies[1] is moved to the smoke's position after a quarter second, so it appears
            // inside the smoke.
            MothivaSmoke(new Vector3(5, 0, -2));
            yield return quartersec;

            enemies[1].transform.position = new Vector3(5, 0, -2);
            yield return new WaitForSeconds(0.75f);

            MainManager.ChangeMusic(1);

            // The camera follows enemies[1]'s position with its own offset instead of the default
            // one.
            MainManager.SetCamera(null, enemies[1].transform.position, 0.1f, new Vector3(0, 2.25f, -5));

            yield return halfsec;
            MainManager.instance.StartCoroutine(MainManager.SetText(MainManager.map.dialogues[36], true, Vector3.zero, enemies[1].transform));
            while (MainManager.instance.message) { yield return null; }

            MainManager.SetCamera(null, new Vector3(0, 14, -12.25f), 0.025f);
            yield return new WaitForSeconds(0.75f);

            MainManager.instance.StartCoroutine(MainManager.SetText("|boxstyle,-1||sound,CrowdCheer3||hide||minibubble,37,7||fwait,0.5||minibubble,37,8||fwait,0.5||minibubble,37,9||fwait,0.5||minibubble,37,10||waitminibubble||end|", true, Vector3.zero));
            while (MainManager.instance.message) { yield return null; }
            MainManager.SetCamera(null, new Vector3(0, 14, 30.8f), 1);
            yield return halfsec; enemies[0].animstate = 5;
            MainManager.instance.StartCoroutine(MainManager.SetText("|boxstyle,1|"+MainManager.map.dialogues[38], true, Vector3.zero, ents[0].transform));
            while (MainManager.instance.message) { yield return null; }

            MainManager.SetCamera(null, new Vector3(0, 0, -1.5f), 1);
            yield return halfsec;

            MainManager.instance.StartCoroutine(MainManager.SetText("|define,12,mothiva||define,11,zasp|"+MainManager.map.dialogues[39], true, Vector3.zero, enemies[0].transform));
            while (MainManager.instance.message) { yield return null; }

            MainManager.SetCamera(null, new Vector3(0, 14, -12.25f), 0.025f);
            yield return new WaitForSeconds(0.75f);

            MainManager.instance.StartCoroutine(MainManager.SetText("|boxstyle,-1||hide||sound,CrowdCheer3||minibubble,37,7||fwait,0.5||minibubble,37,8||fwait,0.5||minibubble,37,9||fwait,0.5||minibubble,40,10||waitminibubble||end|", true, Vector3.zero));
            while (MainManager.instance.message) { yield return null; }

            MainManager.SetCamera(null, new Vector3(0, 14, 30.8f), 1);
            yield return halfsec;
            MainManager.instance.StartCoroutine(MainManager.SetText(MainManager.map.dialogues[41], true, Vector3.zero, ents[0].transform));
            while (MainManager.instance.message) { yield return null; }

            // Flag 400 is set only for the duration of this battle and cleared as soon as
            // MainManager.battle is null.
            MainManager.instance.flags[400] = true;
            StartCoroutine(BattleControl.StartBattle(new int[] { 3, 15 }, -1, -1, "Mothiva")); yield return sec;
            while (MainManager.battle != null) { yield return null; }
            MainManager.instance.flags[400] = false;
            MainManager.ResetEntitySpeed();

            // This branch has no loss check after the fight; the scene goes on with fixed poses.
            enemies[0].animstate = 104; enemies[1].animstate = 108;

            for (int i = 0; i < party.Length; i++) {
                party[i].flip = true; party[i].animstate = 17;
            }

            yield return null;
            MainManager.SetCamera(null, new Vector3(0, 0, -2), 1);
            yield return null;

            MainManager.FadeOut();
            yield return sec;

            MainManager.instance.StartCoroutine(MainManager.SetText("|define,12,mothiva||define,11,zasp|"+MainManager.map.dialogues[42], true, Vector3.zero, enemies[1].transform));
            while (MainManager.instance.message) { yield return null; }

            // Both shakes start at the same time and are not waited on; the fixed 0.66 s pause
            // lines the jump up with them.
            StartCoroutine(enemies[0].ShakeSprite(new Vector3(0.1f, 0), 40));
            StartCoroutine(enemies[1].ShakeSprite(new Vector3(0.1f, 0), 40));

            yield return new WaitForSeconds(0.66f);
            MainManager.PlaySound("Jump");
            for (int i = 0; i < 2; i++) { enemies[i].Jump(); enemies[i].overrridejump = true; }
            enemies[0].animstate = 17; enemies[1].animstate = 5;
            yield return sec;

            MainManager.instance.StartCoroutine(MainManager.SetText("|define,12,mothiva||define,11,zasp|"+MainManager.map.dialogues[43], true, Vector3.zero, enemies[1].transform));
            while (MainManager.instance.message) { yield return null; }

            MainManager.SetCamera(null, new Vector3(0, 14, -12.25f), 0.025f);
            yield return new WaitForSeconds(0.75f);

            // Every Audience collected at the start jumps before the crowd bubbles.
            for (int i = 0; i < aud.Length; i++) { aud[i].Jump(); }

            MainManager.instance.StartCoroutine(MainManager.SetText("|boxstyle,-1||hide||sound,CrowdCheer3||minibubble,37,7||fwait,0.5||minibubble,18,8||fwait,0.5||minibubble,19,9||fwait,0.5||minibubble,20,10||waitminibubble||end|", true, Vector3.zero));
            while (MainManager.instance.message) { yield return null; }

            MainManager.SetCamera(null, new Vector3(0, 14, 30.8f), 1);
            yield return halfsec; enemies[0].animstate = 5; enemies[1].animstate = 0;

            for (int i = 0; i < party.Length; i++) { party[i].animstate = 0; }

            MainManager.instance.StartCoroutine(MainManager.SetText(MainManager.map.dialogues[44], true, Vector3.zero, ents[0].transform));
            while (MainManager.instance.message) { yield return null; }

            MainManager.SetCamera(null, new Vector3(0, 0, -1.5f), 1);
            yield return halfsec;

            MainManager.instance.StartCoroutine(MainManager.SetText("|define,12,mothiva||define,11,zasp|"+MainManager.map.dialogues[45], true, Vector3.zero, enemies[1].transform));
            while (MainManager.instance.message) { yield return null; }

            MainManager.SetCamera(null, new Vector3(0, 14, -12.25f), 0.025f);
            yield return new WaitForSeconds(0.75f);

            for (int i = 0; i < aud.Length; i++) { aud[i].Jump(); }

            MainManager.instance.StartCoroutine(MainManager.SetText("|sound,CrowdCheer||boxstyle,1||quarterline||size,2||center||shaky|"+MainManager.map.dialogues[46], true, Vector3.zero));
            while (MainManager.instance.message) { yield return null; }

            MainManager.SetCamera(null, new Vector3(0, 0, -1.5f), 1);
            yield return halfsec;

            MainManager.instance.StartCoroutine(MainManager.SetText("|define,12,mothiva||define,11,zasp|"+MainManager.map.dialogues[47], true, Vector3.zero, party[2].transform));
            while (MainManager.instance.message) { yield return null; }

            MainManager.SetCamera(null, new Vector3(0, 14, -12.25f), 0.025f);
            yield return new WaitForSeconds(0.75f);

            MainManager.instance.StartCoroutine(MainManager.SetText("|sound,CrowdCheer||boxstyle,-1||hide||minibubble,18,7||fwait,0.5||minibubble,19,8||fwait,0.5||minibubble,20,9||fwait,0.5||minibubble,55,10||waitminibubble||end|", true, Vector3.zero));
            while (MainManager.instance.message) { yield return null; }

            MainManager.SetCamera(null, new Vector3(0, 14, 30.8f), 1);
            yield return halfsec; enemies[0].animstate = 5;
            MainManager.instance.StartCoroutine(MainManager.SetText("|boxstyle,1|"+MainManager.map.dialogues[48], true, Vector3.zero, ents[0].transform));
            while (MainManager.instance.message) { yield return null; }

            // The same cover-then-load pattern as at the start. The crowd loop sound is stopped
            // only once the screen is covered.
            MainManager.FadeIn(0.02f);
            yield return null;
            trans = MainManager.GetTransitionSprite();
            while (trans.color.a < 0.95f) { yield return null; }
            MainManager.StopSound("CrowdChatter");

            yield return new WaitForSeconds(0.75f);
            MainManager.LoadMap(178);
            yield return null;
            // ents is reassigned to map 178's entities 9 and 10; the map 179 entities are not used
            // after this.
            ents = MainManager.GetEntities(new int[] { 9, 10 });
            MainManager.ChangeMusic();
            // SetPartyPos gets four positions, four true values and a zero-filled int array of
            // length 4, one entry per slot.
            SetPartyPos(new Vector3[] { new Vector3(-16.45f, 0, 2.65f), new Vector3(-18, 0, 2.65f), new Vector3(-19.55f, 0, 2.65f), new Vector3(-21, 0, 2.25f) }, new bool[] { true, true, true, true }, new int[4]);
            MainManager.SetCamera(null, new Vector3(-16, 0, 5), 1);
            yield return null;

            ents[0].transform.position = new Vector3(-14.25f, 0, 3); ents[1].transform.position = new Vector3(-12.9f, 0, 2.55f); ents[1].animstate = 5;

            for (int i = 0; i < ents.Length; i++) { ents[i].gameObject.layer = 9; ents[i].alwaysactive = true; }

            yield return halfsec;
            MainManager.FadeOut();
            yield return sec;

            MainManager.instance.StartCoroutine(MainManager.SetText("|define,9,zasp||define,10,mothiva|"+MainManager.map.dialogues[11], true, Vector3.zero, ents[0].transform));
            while (MainManager.instance.message) { yield return null; }
            // Both entities walk to the same point and are destroyed together once neither is
            // moving.
            for (int i = 0; i < ents.Length; i++) { ents[i].MoveTowards(-11.2f, 0, -1.5f); }
            while (!MainManager.EntitiesAreNotMoving(ents)) { yield return null; }
            for (int i = 0; i < ents.Length; i++) { Destroy(ents[i].gameObject); }

            MainManager.instance.StartCoroutine(MainManager.SetText(MainManager.map.dialogues[12], true, Vector3.zero, party[1].transform));
            while (MainManager.instance.message) { yield return null; }

            MainManager.ResetCamera();
            // Inside this branch flag 409 is still false, so the medal is added and then the flag
            // is set; later runs of the event take the else branch.
            if (!MainManager.instance.flags[409]) { MainManager.AddPrizeMedal(4); }
            MainManager.instance.flags[409] = true; MainManager.instance.flags[77] = true;
            // Clears the loss-event mark, heals, resets the HUD cooldown and, after one frame,
            // ends the event.
            MainManager.battlelossevent = false;
            MainManager.Heal(true, true);
            MainManager.instance.hudcooldown = 0;
            yield return null;
            EndEvent();
        }
        else {
            // The replay path: a single battle against one enemy id replaces the long first-run
            // sequence.
            MainManager.instance.StartCoroutine(MainManager.SetText(MainManager.map.dialogues[50], true, Vector3.zero, party[2].transform));
            while (MainManager.instance.message) { yield return null; }

            StartCoroutine(BattleControl.StartBattle(new int[] { 76 }, -1, -1, "Miniboss")); yield return sec;

            while (MainManager.battle != null) { yield return null; }
            enemies[2].animstate = 18;

            MainManager.ResetEntitySpeed();

            for (int i = 0; i < party.Length; i++) {
                party[i].flip = true; party[i].animstate = 13;
            }
            yield return null;
            MainManager.SetCamera(null, new Vector3(0, 0, -2), 1);

            // A loss on this path hands off to ColiseumEnd(false) and stops the coroutine.
            if (MainManager.instance.flags[409] && !MainManager.battleresult) { StartCoroutine(ColiseumEnd(false)); yield break; }

            yield return null;

            MainManager.FadeOut(); yield return sec;

            MainManager.instance.StartCoroutine(MainManager.SetText(MainManager.map.dialogues[52], true, Vector3.zero, party[2].transform));
            while (MainManager.instance.message) { yield return null; }

            MainManager.SetCamera(null, new Vector3(0, 14, -12.25f), 0.025f);
            yield return new WaitForSeconds(0.75f);

            for (int i = 0; i < aud.Length; i++) { aud[i].Jump(); }

            MainManager.instance.StartCoroutine(MainManager.SetText("|sound,CrowdCheer||boxstyle,-1||hide||minibubble,18,7||fwait,0.5||minibubble,19,8||fwait,0.5||minibubble,20,9||fwait,0.5||minibubble,17,10||waitminibubble||end|", true, Vector3.zero));
            while (MainManager.instance.message) { yield return null; }

            MainManager.SetCamera(null, new Vector3(0, 14, 30.8f), 1);
            yield return halfsec;

            MainManager.instance.StartCoroutine(MainManager.SetText(MainManager.map.dialogues[53], true, Vector3.zero, ents[0].transform));
            while (MainManager.instance.message) { yield return null; }

            // After the closing line the screen fades and ColiseumEnd receives battleresult. The
            // loss check above has already returned on a lost fight.
            MainManager.FadeIn();
            yield return sec;
            StartCoroutine(ColiseumEnd(MainManager.battleresult));
        }
	}
}
