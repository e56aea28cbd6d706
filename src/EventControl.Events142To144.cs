/*
 * Scripts four cutscenes and a door animation as coroutines on the partial EventControl
 * MonoBehaviour. Each cutscene works the same way: it fetches party and map entities, moves them,
 * and yields until movement, dialogue or music state read from MainManager settles. It shows text
 * from the current map's dialogue list, then writes flags and calls EndEvent. Event142 fades out,
 * loads map 32, stages a long scene, and at the end restores the saved map limits and edits shop
 * and quest lists. Event143 and Event144 run on the current map and wait on temproutine after
 * starting PartyMover. SlideDoorOpen sets temproutine to null when it finishes, which is the same
 * field those events poll.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Rendering;
public partial class EventControl : MonoBehaviour
{
    /// <summary>
    /// The order matters: fade, load and stage the map, play the scene, then apply map-limit,
    /// camera, music and flag changes only after the chapter title coroutine has finished.
    /// </summary>
    IEnumerator Event142()
    {
        MainManager.FadeIn();
        MainManager.FadeMusic(0.035f);
        yield return null;
        SpriteRenderer fade = MainManager.GetTransitionSprite();
        MainManager.player.entity.MoveTowards(0f, 36.5f);
        // overridefollower is cleared while the player walks. The loop below then waits until the
        // player stops, the transition sprite is at least 95% opaque and musiccoroutine is null,
        // so the map loads behind a full fade.
        MainManager.instance.overridefollower = false;
        while (MainManager.player.entity.forcemove || fade.color.a < 0.95f || MainManager.musiccoroutine != null) yield return null;
        yield return halfsec;
        // The single yielded frame after LoadMap comes before any of the new map's limits, camera
        // or entities are touched.
        MainManager.LoadMap(32);
        yield return null;
        // The returned limits are handed back to ReturnMapLimits near the end, so every path
        // through this event must reach that call.
        Vector3[] ml = SaveMapLimits(true);
        MainManager.SetCamera(null, new Vector3(-4.4f, 0f, -0.3f), 1f);
        EntityControl[] p = MainManager.GetPartyEntities(true), e = MainManager.GetEntities(8, 9, 2, 1, 22, 21, 24, 23, 14);
        // Every fetched entity gets layer 9 and alwaysactive. e[6] and e[7] are never moved or
        // animated afterwards in this event.
        for (int a = 0; a < e.Length; a++)
        {
            e[a].gameObject.layer = 9;
            e[a].alwaysactive = true;
        }
        // This prefix goes in front of every SetText call below so that |tail,tag| commands can
        // name an entity by tag. Ids 24 and 23 get no tag.
        string define = "|define,8,maki||define,9,kina||define,2,antq||define,1,zaryant||define,22,waspq||define,21,waspk||define,14,neo|";
        MainManager.instance.overridefollower = true;
        // overridefollower is set again before the whole party is stacked on one point off to the
        // left.
        for (int a = 0; a < p.Length; a++)p[a].transform.position = new Vector3(-17.85f, 0f);
        yield return null;
        // A chompy exists on only some maps, so it is repositioned to the leader only when
        // present.
        if(MainManager.map.chompy != null)MainManager.map.chompy.DelayedPosition(p[0].transform.position);
        e[4].transform.position = new Vector3(-5.5f, 0f, -1.2f);
        e[4].flip = true;
        e[4].animstate = 6;
        e[5].transform.position = new Vector3(3f, 0f);
        e[5].flip = true;
        e[5].animstate = 102;
        e[8].animstate = 15;
        e[8].flip = false;
        e[1].transform.position = new Vector3(8.65f, 0f);
        e[1].flip = false;
        e[1].animstate = 13;
        e[0].transform.position = new Vector3(11.9f, 0f, 0.5f);
        e[0].flip = false;
        e[0].animstate = 17;
        e[2].transform.position = new Vector3(12.5f, 0f, -0.65f);
        e[2].animstate = 18;
        e[3].transform.position = new Vector3(13.55f, 0f, -2.65f);
        e[3].animstate = 18;
        SpriteRenderer[] art = new SpriteRenderer[3];
        // Sprites 0, 1 and 2 of the artifacts sheet are parked at y = -10, out of view. Each is
        // later flown from e[2] to e[5] and destroyed.
        for (int a = 0; a < art.Length; a++)art[a] = MainManager.NewSpriteObject(new Vector3(0f, -10f), null, Resources.LoadAll<Sprite>("Sprites/Objects/artifacts")[a]);
        yield return halfsec;
        MainManager.ChangeMusic(1);
        MainManager.FadeOut();
        MainManager.SetCamera(null, new Vector3(7.3f, 0f, -0.3f), 0.015f);
        yield return new WaitForSeconds(1.75f);
        // j is a frame counter scaled by TieFramerate, and speed is the frame length of the move.
        // With speed 80, the lerp factor reaches 1 at j = 80 and the loop exits once j reaches 81.
        // For example, j = 40 places e[5] at x = 4.425, halfway from 3 to 5.85.
        float j = 0, speed = 80;
        Vector3 ip = e[5].transform.position;
        do
        {
            // Vector3.Lerp clamps its factor to 0..1, so any overshoot of j on the last frame just
            // holds the end point.
            e[5].transform.position = Vector3.Lerp(ip, new Vector3(5.85f, 0f), j / speed);
            j += MainManager.TieFramerate(1);
            yield return null;
        } while (j < speed + 1);
        yield return halfsec;
        MainManager.instance.camtargetpos = new Vector3(5.5f, 0f, -0.3f);
        for (int a = 0; a < p.Length; a++)
        {
            p[a].transform.position = new Vector3(-6.5f, 0f, 0f);
            // Entry targets are spaced 1.5 apart. Index 0 stops at x = 1.8, index 1 at 0.3 and
            // index 2 at -1.2, each 0.1 further back in z.
            p[a].MoveTowards(new Vector3(1.8f - a * 1.5f, 0f, a * -0.1f), 1f, 1, 13);
        }
        while (!MainManager.PartyIsNotMoving()) yield return null;
        // SetText runs as a separate coroutine on MainManager.instance. The loop after it waits
        // until message clears, and the same pair repeats for every line of dialogue.
        MainManager.instance.StartCoroutine(MainManager.SetText(define + MainManager.map.dialogues[92], true, Vector3.zero, p[1].transform));
        while (MainManager.instance.message) yield return null;
        e[5].animstate = 103;
        yield return new WaitForSeconds(0.75f);
        e[5].flip = false;
        e[5].animstate = 0;
        e[4].MoveTowards(new Vector3(-1.15f, 0f, 0.6f), 1f, 1, 5);
        while (e[4].forcemove) yield return null;
        MainManager.instance.StartCoroutine(MainManager.SetText(define + MainManager.map.dialogues[93], true, Vector3.zero, e[4].transform));
        while (MainManager.instance.message) yield return null;
        MainManager.SetCamera(null, new Vector3(2.5f, 0f, 1.8f), 0.05f);
        p[2].animstate = 116;
        yield return halfsec;
        e[5].trail = true;
        j = 0;
        speed = 30;
        ip = e[5].transform.position;
        MainManager.PlayParticle("mothicenormal", e[5].transform.position + Vector3.up);
        MainManager.PlaySound("OverworldIce");
        // The pillar prefab is spawned below and beside e[5] and rotated -90 degrees on X. A
        // DialogueAnim is added so its scale can be animated through SetUp, shrink and
        // shrinkspeed.
        DialogueAnim ice = (Instantiate(Resources.Load("Prefabs/Objects/icepillar"), e[5].transform.position + new Vector3(0.75f, -5f), Quaternion.Euler(-90f, 0f, 0f)) as GameObject).AddComponent<DialogueAnim>();
        ice.SetUp(e[5].transform.position, 0.3f);
        ice.shrinkspeed = 1f;
        ice.transform.localScale = Vector3.one * 1.5f;
        do
        {
            // The factor is doubled, so the dash ends at j = 15 of 30. Lerp clamps the remaining
            // frames at the end point, leaving e[5] still while the pillar plays.
            e[5].transform.position = Vector3.Lerp(ip, new Vector3(6.7f, 0f, -1.15f), j / speed * 2f);
            j += MainManager.TieFramerate(1);
            yield return null;
        } while (j < speed + 1);
        e[5].trail = false;
        yield return new WaitForSeconds(0.75f);
        // The pillar shrinks slowly but is destroyed after 3 seconds whatever its scale.
        ice.shrinkspeed = 0.075f;
        ice.shrink = true;
        Destroy(ice.gameObject, 3f);
        // ip still holds the position from before the dash, so e[5] walks back to where it
        // started.
        e[5].MoveTowards(ip, 0.5f);
        p[2].animstate = 13;
        while (e[5].forcemove) yield return null;
        MainManager.instance.StartCoroutine(MainManager.SetText(define + MainManager.map.dialogues[96], true, Vector3.zero, e[5].transform));
        while (MainManager.instance.message) yield return null;
        e[5].animstate = 105;
        MainManager.PlaySound("FirePillar", -1, 1.2f);
        // ice is reused for the fire pillar. It starts with zero X and Z scale and grows toward a
        // targetscale of 0.5 at the set shrinkspeed.
        ice = (Instantiate(Resources.Load("Prefabs/Objects/FirePillar 1"), new Vector3(0.25f, 0f), Quaternion.identity) as GameObject).AddComponent<DialogueAnim>();
        ice.transform.localScale = new Vector3(0f, 1f, 0f);
        ice.targetscale = new Vector3(0.5f, 1f, 0.5f);
        ice.shrink = false;
        ice.shrinkspeed = 0.015f;
        yield return halfsec;
        e[1].animstate = 11;
        j = 0;
        speed = 30;
        ip = e[4].transform.position;
        ice.shrinkspeed = 0.2f;
        e[4].spin = new Vector3(0f, 30f);
        MainManager.PlaySound("Damage0");
        // Each party member gets its animation and jump overridden, starts spinning, and is thrown
        // on its own ArcMovement coroutine. All three are in the air at once.
        for (int a = 0; a < p.Length; a++)
        {
            p[a].overrideanim = true;
            p[a].overrridejump = true;
            p[a].animstate = 11;
            p[a].spin = new Vector3(0f, 20f);
            StartCoroutine(MainManager.ArcMovement(p[a].gameObject, p[a].transform.position, 5f, 60f));
        }
        MainManager.HitPart(e[4].transform.position + Vector3.up);
        MainManager.ShakeScreen(0.2f, 1f);
        // j can pass speed by a fraction on the final frame, for example j = 30.5 gives a factor
        // of about 1.017. BeizierCurve3 receives that value as it is.
        do
        {
            e[4].transform.position = MainManager.BeizierCurve3(ip, new Vector3(-6.7f, 0f, 0.4f), 3f, j / speed);
            j += MainManager.TieFramerate(1);
            yield return null;
        } while (j < speed + 1);
        // Collapsing targetscale to zero width and stopping every child particle system ends the
        // pillar's effect before the 3-second Destroy.
        ice.shrinkspeed = 0.05f;
        ice.targetscale = new Vector3(0f, 1f, 0f);
        ParticleSystem[] pp = ice.GetComponentsInChildren<ParticleSystem>();
        for (int a = 0; a < pp.Length; a++)pp[a].Stop();
        Destroy(ice.gameObject, 3f);
        while (!p[0].onground) yield return null;
        MainManager.PlaySound("Death3");
        for (int a = 0; a < p.Length; a++)
        {
            p[a].overrideanim = true;
            p[a].overrridejump = true;
            p[a].animstate = 18;
            // SetAnimForce is called right after animstate 18 is set, while the override is still
            // on and the spin is cleared.
            p[a].SetAnimForce();
            p[a].spin = Vector3.zero;
            MainManager.DeathSmoke(p[a].transform.position);
        }
        yield return new WaitForSeconds(0.75f);
        e[1].animstate = 13;
        MainManager.instance.camtargetpos = new Vector3(10f, 0f, 1.8f);
        MainManager.instance.camspeed = 0.035f;
        yield return new WaitForSeconds(0.75f);
        // A null transform with |tail,kina| and |boxstyle,1| anchors this box through the tag
        // rather than a passed transform.
        MainManager.instance.StartCoroutine(MainManager.SetText(define + "|tail,kina||boxstyle,1|" + MainManager.map.dialogues[97], true, Vector3.zero, null));
        while (MainManager.instance.message) yield return null;
        e[5].MoveTowards(new Vector3(7.4f, 0f, -0.3f), 1f, 100, 101);
        while (e[5].forcemove) yield return null;
        MainManager.ShakeScreen(0.1f, 0.75f);
        MainManager.HitPart(e[1].transform.position + Vector3.up);
        j = 0;
        // Same timing scheme as above, now 50 frames along a higher curve (third argument 5) that
        // ends behind the rest of the scene.
        speed = 50;
        ip = e[1].transform.position;
        e[1].spin = new Vector3(0f, 30f);
        e[1].animstate = 11;
        MainManager.PlaySound("BigHit");
        MainManager.PlaySound("Slash2");
        do
        {
            e[1].transform.position = MainManager.BeizierCurve3(ip, new Vector3(15.65f, 1f, 2f), 5f, j / speed);
            j += MainManager.TieFramerate(1);
            yield return null;
        } while (j < speed + 1);
        MainManager.PlaySound("Death3", -1, 1.1f, 1f);
        e[1].animstate = 100;
        e[1].spin = Vector3.zero;
        MainManager.DeathSmoke(e[1].transform.position);
        yield return halfsec;
        MainManager.instance.StartCoroutine(MainManager.SetText(define + "|tail,maki||boxstyle,1|" + MainManager.map.dialogues[98], true, Vector3.zero, null));
        while (MainManager.instance.message) yield return null;
        e[2].animstate = 101;
        yield return sec;
        e[2].MoveTowards(new Vector3(10.7f, 0f, -0.4f), 1f, 1, 13);
        while (e[2].forcemove) yield return null;
        yield return halfsec;
        MainManager.instance.StartCoroutine(MainManager.SetText(define + "|tail,waspk|" + MainManager.map.dialogues[99], true, Vector3.zero, null));
        while (MainManager.instance.message) yield return null;
        yield return halfsec;
        e[2].overrideflip = true;
        e[2].MoveTowards(e[2].transform.position + new Vector3(1f, 0f), 0.5f);
        while (e[2].forcemove) yield return null;
        yield return halfsec;
        e[2].animstate = 102;
        yield return sec;
        e[2].flip = false;
        e[2].overrideflip = false;
        // The three artifacts travel one after another. Start and end are recomputed every frame
        // from the current positions of e[2] and e[5], so the arc follows them if either moves.
        for (int a = 0; a < 3; a++)
        {
            j = 0;
            speed = 50;
            MainManager.PlaySound("GiveArtifact");
            do
            {
                art[a].transform.position = MainManager.BeizierCurve3(e[2].transform.position + new Vector3(0f, 1f, -0.1f), e[5].transform.position + new Vector3(0f, 1.5f, 0.1f), 4f, j / speed);
                j += MainManager.TieFramerate(1);
                yield return null;
            } while (j < speed + 1);
            Destroy(art[a].gameObject);
        }
        yield return halfsec;
        e[5].animstate = 103;
        yield return new WaitForSeconds(0.65f);
        e[5].animstate = 0;
        yield return null;
        MainManager.instance.StartCoroutine(MainManager.SetText(define + "|tail,waspk|" + MainManager.map.dialogues[102], true, Vector3.zero, null));
        while (MainManager.instance.message) yield return null;
        e[5].MoveTowards(4f, 0f, 2.5f);
        MainManager.SetCamera(null, new Vector3(3.5f, 0f, 4.7f), 0.05f);
        while (e[5].forcemove) yield return null;
        yield return new WaitForSeconds(0.15f);
        j = 0;
        speed = 60;
        ip = e[5].transform.position;
        MainManager.PlaySound("Jump");
        // The drill is located by hierarchy as child 0 of the map's child 1, so map 32's object
        // order must keep that layout.
        Transform drill = MainManager.map.transform.GetChild(1).GetChild(0);
        // The drill sinks exactly 3 units over the 60-frame loop while spinning.
        Vector3 drillp = drill.position, drillt = drillp + new Vector3(0f, -3f);
        MainManager.PlaySound("WaspDrill", -1, 1f, 1f, true);
        // speed is a float, so speed / 60 is 1 and the shake lasts as long as the jump.
        MainManager.ShakeScreen(0.05f, speed / 60);
        do
        {
            // Animation 2 plays for the first half of the jump and 3 for the second. With speed 60
            // the switch comes at j = 30.
            if (j / speed < 0.5f) e[5].animstate = 2;
            else e[5].animstate = 3;
            e[5].transform.position = MainManager.BeizierCurve3(ip, new Vector3(2.5f, 0f, 11.5f), 4f, j / speed);
            // Rotation uses framestep rather than the scaled j, at 10 times framestep per frame.
            drill.Rotate(0f, 0f, MainManager.framestep * 10);
            drill.position = Vector3.Lerp(drillp, drillt, j / speed);
            j += MainManager.TieFramerate(1);
            yield return null;
        } while (j < speed + 1);
        MainManager.StopSound("WaspDrill");
        // e[5] is parked far below the map instead of being destroyed, so later references to it
        // stay valid.
        e[5].transform.position = new Vector3(0f, -999f);
        MainManager.FadeMusic(0.02f);
        yield return halfsec;
        e[2].animstate = 0;
        MainManager.SetCamera(null, new Vector3(9f, 0f, 1.75f), 0.025f, MainManager.defaultcamoffset, new Vector3(10f, 15f));
        yield return sec;
        MainManager.instance.StartCoroutine(MainManager.SetText(define + "|tail,antq|" + MainManager.map.dialogues[103], true, Vector3.zero, null));
        while (MainManager.instance.message) yield return null;
        // This releases the animation and jump overrides set during the knockdown so the following
        // MoveTowards calls animate normally.
        for (int a = 0; a < p.Length; a++)
        {
            p[a].overrideanim = false;
            p[a].overrridejump = false;
        }
        e[8].animstate = 100;
        // These moves start together. Only the 2-second wait and the later forcemove checks keep
        // the following steps in order.
        e[3].MoveTowards(new Vector3(12.5f, 0f, -1.65f));
        e[0].MoveTowards(new Vector3(16f, 1f, 1.85f));
        e[0].forcejump = true;
        e[4].spin = Vector3.zero;
        e[4].MoveTowards(3f, 0f, 2.3f);
        p[0].MoveTowards(7.55f, 0f, -0.85f);
        p[1].MoveTowards(6.1f, 0f, -0.15f);
        p[2].MoveTowards(4.75f, 0f, 0.4f);
        yield return new WaitForSeconds(2f);
        e[8].MoveTowards(8.95f, 0f, 1.5f);
        while (e[8].forcemove) yield return null;
        e[8].flip = true;
        e[8].animstate = 6;
        while (e[0].forcemove) yield return null;
        e[0].animstate = 17;
        e[0].flip = false;
        yield return halfsec;
        e[1].flip = true;
        e[1].animstate = 6;
        e[1].overrridejump = true;
        e[1].overrideanim = true;
        e[1].Jump();
        yield return halfsec;
        while (!MainManager.PartyIsNotMoving() || !e[1].onground) yield return null;
        e[1].overrideanim = false;
        e[1].MoveTowards(new Vector3(7.3f, 0f, 2f), 1f, 1, 6);
        yield return halfsec;
        e[0].MoveTowards(10.7f, 0f, 1.4f);
        while (e[0].forcemove || e[1].forcemove) yield return null;
        e[0].flip = true;
        e[1].flip = true;
        yield return null;
        MainManager.instance.StartCoroutine(MainManager.SetText(define + "|tail,-6|" + MainManager.map.dialogues[104], true, Vector3.zero, null));
        while (MainManager.instance.message) yield return null;
        yield return halfsec;
        e[2].animstate = 100;
        yield return new WaitForSeconds(2f);
        for (int a = 0; a < p.Length; a++) 
        {
            p[a].animstate = 0;
            p[a].Emoticon(MainManager.Emoticons.Exclamation, 60);
        }
        yield return new WaitForSeconds(1.5f);
        MainManager.ChangeMusic(2);
        e[2].animstate = 5;
        yield return halfsec;
        MainManager.instance.StartCoroutine(MainManager.SetText(define + "|tail,antq|" + MainManager.map.dialogues[105], true, Vector3.zero, null));
        while (MainManager.instance.message) yield return null;
        MainManager.FadeMusic(0.025f);
        while (MainManager.musiccoroutine != null) yield return null;
        MainManager.instance.StartCoroutine(MainManager.SetText(define + "|tail,antq|" + MainManager.map.dialogues[106], true, Vector3.zero, null));
        while (MainManager.instance.message) yield return null;
        for (int a = 0; a < p.Length; a++)p[a].Emoticon(MainManager.Emoticons.Exclamation, 60);
        e[0].Emoticon(MainManager.Emoticons.Exclamation, 60);
        e[1].Emoticon(MainManager.Emoticons.Exclamation, 60);
        e[8].Emoticon(MainManager.Emoticons.Exclamation, 60);
        e[4].Emoticon(MainManager.Emoticons.Exclamation, 60);
        yield return sec;
        MainManager.ChangeMusic(3);
        MainManager.instance.StartCoroutine(MainManager.SetText(define + "|tail,antq|" + MainManager.map.dialogues[107], true, Vector3.zero, null));
        while (MainManager.instance.message) yield return null;
        MainManager.FadeMusic(0.025f);
        for (int a = 0; a < p.Length; a++)p[a].Emoticon(MainManager.Emoticons.Exclamation, 60);
        p[0].animstate = 9;
        p[1].animstate = 11;
        p[2].animstate = 11;
        yield return sec;
        MainManager.instance.StartCoroutine(MainManager.SetText(define + "|tail,-4|" + MainManager.map.dialogues[108], true, Vector3.zero, null));
        while (MainManager.instance.message) yield return null;
        // The camera lifts while the emoticon shows, and the loop below waits for its cooldown to
        // run out.
        e[4].Emoticon(MainManager.Emoticons.DotsLong, 100);
        MainManager.instance.camtargetpos = new Vector3(9f, 2.75f, 1.75f);
        while (e[4].emoticoncooldown > 0f) yield return null;
        yield return halfsec;
        yield return sec;
        MainManager.instance.camtargetpos = new Vector3(9f, 0f, 1.75f);
        yield return new WaitForSeconds(0.85f);
        for (int a = 0; a < p.Length; a++) p[a].animstate = 0;
        yield return null;
        MainManager.instance.StartCoroutine(MainManager.SetText(define + "|tail,waspq|" + MainManager.map.dialogues[109], true, Vector3.zero, null));
        while (MainManager.instance.message) yield return null;
        e[2].animstate = 104;
        yield return sec;
        e[2].animstate = 0;
        yield return null;
        MainManager.instance.StartCoroutine(MainManager.SetText(define + "|tail,antq|" + MainManager.map.dialogues[110], true, Vector3.zero, null));
        while (MainManager.instance.message) yield return null;
        // Four entities walk to the origin. EntitiesAreNotMoving is given the whole array, so
        // every fetched entity must be still.
        e[2].MoveTowards(0f, 0f);
        e[0].MoveTowards(0f, 0f);
        e[1].MoveTowards(0f, 0f);
        e[4].MoveTowards(0f, 0f);
        while (!MainManager.EntitiesAreNotMoving(e)) yield return null;
        MainManager.instance.StartCoroutine(MainManager.SetText(define + "|tail,zaryant|" + MainManager.map.dialogues[111], true, Vector3.zero, null));
        while (MainManager.instance.message) yield return null;
        // Only the four that walked off are destroyed. e[3], e[5], e[8] and the two untagged
        // entities stay on the map.
        Destroy(e[2].gameObject);
        Destroy(e[0].gameObject);
        Destroy(e[1].gameObject);
        Destroy(e[4].gameObject);
        // The chapter title coroutine is stored in MainManager.chaptername and polled until it
        // becomes null.
        MainManager.chaptername = StartCoroutine(MainManager.ChapterName(4));
        while (MainManager.chaptername != null) yield return null;
        // The limits, camera and music are restored only after the title has finished.
        ReturnMapLimits(ml);
        MainManager.ResetCamera();
        MainManager.ChangeMusic();
        MainManager.instance.flags[401] = false;
        // Two entries are added to each of the first two badge shop lists.
        MainManager.instance.badgeshops[0].Add(62);
        MainManager.instance.badgeshops[0].Add(41);
        MainManager.instance.badgeshops[1].Add(57);
        MainManager.instance.badgeshops[1].Add(35);
        // Entry 15 moves from board list 1 to index 4 of list 2. Insert needs list 2 to already
        // hold at least four entries, or it throws. Entry 16 is then put at the front of list 1.
        MainManager.instance.boardquests[1].Remove(15);
        MainManager.instance.boardquests[2].Insert(4, 15);
        MainManager.instance.boardquests[1].Insert(0, 16);
        MainManager.instance.flags[80] = true;
        MainManager.instance.flags[347] = true;
        yield return null;
        EndEvent();
    }

    /// <summary>
    /// Runs on the current map with five entities. The party gathers, three entities leave to the
    /// left and two to the right, all five are destroyed, and then PartyMover hands control back.
    /// </summary>
    IEnumerator Event143()
    {
        EntityControl[] p = MainManager.GetPartyEntities(true), e = MainManager.GetEntities(24, 25, 26, 27, 28);
        string define = "|define,24,yin||define,25,zasp||define,26,maki||define,27,kina||define,28,mothiva|";
        // e[2] and e[4] keep whatever animstate they already had.
        e[0].animstate = 0;
        e[1].animstate = 5;
        e[3].animstate = 6;
        for (int a = 0; a < e.Length; a++)
        {
            e[a].gameObject.layer = 9;
            e[a].alwaysactive = true;
        }
        MainManager.SetCamera(null, new Vector3(0f, 0f, 20.5f), 0.035f);
        p[0].MoveTowards(-0.75f, 21f);
        p[1].MoveTowards(-2.15f, 21.65f);
        p[2].MoveTowards(0.45f, 21.5f);
        // The chompy is moved only on maps that have one, and it is not included in
        // PartyIsNotMoving.
        if(MainManager.map.chompy != null)
        {
            MainManager.map.chompy.MoveTowards(1.65f, 0f, 22.65f);
        }
        while (!MainManager.PartyIsNotMoving()) yield return null;
        yield return halfsec;
        // The @EVENT@ marker inside dialogue 26 is replaced by a block of inline text commands, so
        // the inserted sequence plays partway through that line.
        MainManager.instance.StartCoroutine(MainManager.SetText(define + "|face,party,mothiva||tail,mothiva|" + MainManager.map.dialogues[26].Replace("@EVENT@", "|break||minibubble,@......,-5||hide||waitminibubble||fwait,0.5||blank||tail,zasp|") + "|face,party,27||breakend|" , true, Vector3.zero));
        while (MainManager.instance.message) yield return null;
        // Three entities head to the same left-hand exit, while e[1] stops its animation and stays
        // behind for the next line.
        e[0].MoveTowards(new Vector3(-7.2f, 0f, 15.35f), 0.75f);
        e[2].MoveTowards(new Vector3(-7.2f, 0f, 15.35f), 0.75f);
        e[3].MoveTowards(new Vector3(-7.2f, 0f, 15.35f), 0.75f);
        e[1].animstate = 0;
        while (!MainManager.EntitiesAreNotMoving(e)) yield return null;
        yield return halfsec;
        MainManager.SetCamera(null, new Vector3(0.95f, 0f, 21.5f), 0.025f);
        MainManager.instance.StartCoroutine(MainManager.SetText(define + "|face,party,mothiva||tail,-5|" + MainManager.map.dialogues[28] + "|breakend|", true, Vector3.zero));
        while (MainManager.instance.message) yield return null;
        e[1].MoveTowards(new Vector3(7.2f, 0f, 15.35f), 0.75f);
        e[4].MoveTowards(new Vector3(7.2f, 0f, 15.35f), 0.75f);
        while (!MainManager.EntitiesAreNotMoving(e)) yield return null;
        MainManager.SetCamera(null, new Vector3(0f, 0f, 23.5f), 0.025f);
        // The departed entities are destroyed before the next line. For that reason it has no
        // define prefix and anchors to p[1] instead.
        for (int i = 0; i < e.Length; i++) Destroy(e[i].gameObject);
        MainManager.instance.StartCoroutine(MainManager.SetText("|anim,-4,Angry|" + MainManager.map.dialogues[30], true, Vector3.zero, p[1].transform));
        while (MainManager.instance.message) yield return null;
        // PartyMover's coroutine is stored in temproutine, and the loop waits for that field to
        // become null before the camera is reset.
        temproutine = StartCoroutine(PartyMover(false));
        while (temproutine != null) yield return null;
        MainManager.ResetCamera();
        MainManager.instance.flags[374] = true;
        yield return null;
        EndEvent();
    }

    /// <summary>
    /// Two entities are put on layer 9, the party lines up and talks, e[0] joins as a follower, and
    /// e[1] gets its layer back and now faces the player.
    /// </summary>
    IEnumerator Event144()
    {
        EntityControl[] p = MainManager.GetPartyEntities(true), e = MainManager.GetEntities(17, 18);
        string define = "|define,17,antq||define,18,ants|";
        MainManager.SetCamera(null, new Vector3(-8.95f, 0f, 7f), 0.035f);
        // Only e[1]'s original layer is saved, because e[0] leaves with the party as a follower
        // and keeps layer 9.
        int g = e[1].gameObject.layer;
        for (int a = 0; a < e.Length; a++)
        {
            e[a].gameObject.layer = 9;
        }
        for (int a = 0; a < p.Length; a++)
        {
           // Party targets are 2 apart: x = -8.4, -6.4 and -4.4, all at z = 4.5.
           p[a].MoveTowards(-8.4f + a * 2, 0f, 4.5f);
        }
        while (!MainManager.PartyIsNotMoving()) yield return null;
        for (int a = 0; a < p.Length; a++) p[a].backsprite = false;
        yield return null;
        // Two dialogue entries play as one message, joined by |next,null| and switched to box
        // style 4 for the second.
        MainManager.instance.StartCoroutine(MainManager.SetText(define + "|tail,ants||face,party,antq|" + MainManager.map.dialogues[17] + "|next,null||boxstyle,4|" + MainManager.map.dialogues[18], true, Vector3.zero));
        while (MainManager.instance.message) yield return null;
        MainManager.AddFollower(e[0]);
        yield return null;
        temproutine = StartCoroutine(PartyMover(false));
        while (temproutine != null)yield return null;
        MainManager.ResetCamera();
        MainManager.instance.flags[376] = true;
        e[1].gameObject.layer = g;
        // The first behavior slot of e[1] is overwritten, so its npcdata must already hold at
        // least one behavior.
        e[1].npcdata.behaviors[0] = NPCControl.ActionBehaviors.FacePlayer;
        yield return null;
        EndEvent();
    }

    /// <summary>
    /// doorparent must have at least two children. Child 0 slides to negative local X and child 1
    /// to positive X, keeping their own Y and Z.
    /// </summary>
    IEnumerator SlideDoorOpen(Transform doorparent, bool open, float multiplier, bool destroy)
    {
        Transform[] door = new Transform[] { doorparent.GetChild(0), doorparent.GetChild(1) };
        Vector3[] ip = new Vector3[] { door[0].localPosition, door[1].localPosition };
        MainManager.PlaySound(open ? "Door2" : "Door3", -1, 1.1f);
        // Open sends each half to 6 units from centre and close to 0.45, so closed halves still
        // keep a small gap.
        float target = open ? 6f : 0.45f;
        for(int a = 0; a < door.Length; a++) 
        {
            // isStatic is cleared on each door before it is moved.
            door[a].gameObject.isStatic = false;
            // The move speed is 40 times multiplier and the wait below is 0.75 times multiplier
            // seconds. With multiplier 2 that gives speed 80 and a 1.5-second wait.
            StartCoroutine(MainManager.MoveTowards(door[a], new Vector3(a == 0 ? -target : target, ip[a].y, ip[a].z), 40f * multiplier, true));
        }
        yield return new WaitForSeconds(0.75f * multiplier);
        // With destroy set, both doors are removed once the wait ends, whether or not their moves
        // have finished.
        if (destroy)
        {
            for (int a = 0; a < door.Length; a++) Destroy(door[a].gameObject);
        }
        // Clearing temproutine releases any caller polling it.
        temproutine = null;
    }
}
