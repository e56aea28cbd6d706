/*
 * Four scripted cutscenes (Event138 to Event141) and a set of party-movement helpers. Each event
 * is a coroutine that places or animates entities, starts a dialogue with MainManager.SetText on
 * MainManager.instance, polls MainManager.instance.message until it clears, and finally calls
 * EndEvent. Shared state lives in MainManager (player, map, flags, items, transition, battle) and
 * in the class fields call, temproutine and the sec/halfsec/quartersec waits. Events are linked by
 * flags and items: Event139's dialogue grants item 119 into list 1, which Event138 can take back,
 * and Event140's second branch sets flag 371, which picks Event141's branch. The MoveParty
 * overloads send party slot i to pos[i] and chompy to the last pos entry.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public partial class EventControl : MonoBehaviour
{
    IEnumerator Event138()
    {
        MainManager.StopEntitiesMove();
        // The NPC that reacts is chosen by the player's x position on WaspKingdomOutside: entity
        // 12 when x < 0, entity 13 otherwise. On any other map, `call` keeps whatever value it
        // already held.
        if (MainManager.CurrentMap() == MainManager.Maps.WaspKingdomOutside)
        {
            if (MainManager.player.transform.position.x < 0)
            {
                call = MainManager.GetEntity(12).npcdata;
            }
            else
            {
                call = MainManager.GetEntity(13).npcdata;
            }
        }

        // Clears digging and spin on every party member so that none of them is still digging or
        // spinning while the scene plays.
        for (int i = 0; i < MainManager.instance.playerdata.Length; i++)
        {
            MainManager.instance.playerdata[i].entity.digging = false;
            MainManager.instance.playerdata[i].entity.spin = Vector3.zero;
        }

        call.entity.animstate = 0;
        MainManager.SetCamera(call.transform, null, 0.075f);
        MainManager.PlaySound("Wam");
        call.entity.Emoticon(MainManager.Emoticons.Exclamation,50);
        call.entity.FaceTowards(MainManager.player.transform.position);
        // overrideanim plus animstate 11 hold this pose on every member until the loop after the
        // transition sets overrideanim back to false.
        for (int i = 0; i < MainManager.instance.playerdata.Length; i++)
        {
            MainManager.instance.playerdata[i].entity.overrideanim = true;
            MainManager.instance.playerdata[i].entity.animstate = 11;
            MainManager.instance.playerdata[i].entity.FaceTowards(call.transform.position);
        }
        yield return sec;
        MainManager.PlayTransition(4, 9999, 0.075f, Color.black);
        // Blocks the event until MainManager.transition becomes null, which means transition 4 has
        // finished before the party is moved.
        while(MainManager.transition != null){yield return null;}
        MainManager.PlaySound("AtkFail");
        // xoffsets is indexed by member id, not by slot, so it has three entries and member ids
        // must stay in 0..2. Only the second slot gets a z of -0.1. Example: with partyorder
        // {2,0,1}, member 2 lands at lastpos + (1,0,0), member 0 at lastpos + (0,0,-0.1), and
        // member 1 at lastpos + (-1,0,0).
        float[] xoffsets = { 0, -1, 1 };
        for (int i = 0; i < MainManager.instance.playerdata.Length; i++)
        {
            MainManager.instance.playerdata[MainManager.instance.partyorder[i]].entity.overrideanim = false;
            MainManager.instance.playerdata[MainManager.instance.partyorder[i]].entity.animstate = 0;
            MainManager.instance.playerdata[MainManager.instance.partyorder[i]].entity.transform.position = MainManager.player.lastpos +new Vector3(xoffsets[MainManager.instance.partyorder[i]],0,(i == 1) ? -0.1f : 0);
            MainManager.instance.playerdata[MainManager.instance.partyorder[i]].entity.backsprite = false;
        }
        // chompy is optional on a map. When it is present, it is put half a unit diagonally from
        // the player.
        if(MainManager.map.chompy != null)
        {
            MainManager.map.chompy.transform.position = MainManager.player.transform.position + new Vector3(0.5f, 0, 0.5f);
        }
        MainManager.ResetCamera(true);
        yield return null;
        MainManager.GetEntity(-5).FaceTowards(MainManager.GetEntity(-4).transform.position);
        MainManager.GetEntity(-4).FaceTowards(MainManager.GetEntity(-5).transform.position);
        MainManager.GetEntity(-6).FaceTowards(MainManager.GetEntity(-5).transform.position);
        // On WaspKingdom3, unless flag 657 is set, flag 364 is cleared and item 119 is removed
        // from items list 1 before the reload. This undoes the giveitem,1,119 grant made in
        // Event139.
        if (MainManager.map.mapid == MainManager.Maps.WaspKingdom3 && !MainManager.instance.flags[657])
        {
            MainManager.instance.flags[364] = false;
            MainManager.instance.items[1].Remove(119);
        }
        // The reload and the 0.75 s wait both run between transition 4 and transition 5.
        MainManager.LoadMap();
        yield return null;
        yield return new WaitForSeconds(0.75f);
        MainManager.PlayTransition(5, 9999, 0.08f, Color.black);
        yield return halfsec;
        // The text is anchored to playerdata[1]'s transform, and the tail tag prefix names entity
        // -5.
        MainManager.instance.StartCoroutine(MainManager.SetText("|tail,-5|" + MainManager.commondialogue[138], true, Vector3.zero, MainManager.instance.playerdata[1].entity.transform, null));
        // This polling loop is how every event here waits: the next step only starts once
        // MainManager.instance.message is false again after SetText was started.
        while (MainManager.instance.message)
        {
            yield return null;
        }
        yield return null;
        EndEvent();
    }

    /// <summary>
    /// Shorthand that moves the party at a speed multiplier of 1.
    /// </summary>
    void MoveParty(Vector3[] pos, bool order)
    {
        MoveParty(pos, order, 1);
    }
    /// <summary>
    /// Slot i of GetPartyEntities(order) walks to pos[i], so pos needs at least one entry per party
    /// entity. The last entry of pos is also chompy's target. With three members and four points,
    /// the fourth point goes to chompy alone.
    /// </summary>
    void MoveParty(Vector3[] pos, bool order, float speedmult)
    {
        EntityControl[] ps = MainManager.GetPartyEntities(order);
        for (int i = 0; i < ps.Length; i++)
        {
            ps[i].MoveTowards(pos[i],speedmult);
        }
        MoveChompy(pos[pos.Length-1]);
    }
    /// <summary>
    /// The params form always uses order = false.
    /// </summary>
    void MoveParty(params Vector3[] pos)
    {
        MoveParty(pos,false);
    }
    IEnumerator Event139()
    {
        yield return halfsec;
        EntityControl sky = MainManager.GetEntity(0);
        EntityControl[] ps = MainManager.GetPartyEntities(true);
        sky.flip = false;
        for (int i = 0; i < ps.Length; i++)
        {
            ps[i].FaceTowards(sky.transform.position);
        }

        sky.Emoticon(MainManager.Emoticons.Exclamation, 70);
        // Dialogue waits until sky's emoticoncooldown has run down to zero, so the exclamation
        // finishes first.
        while (sky.emoticoncooldown > 0) { yield return null; }
        MainManager.SetCamera(null, new Vector3(2.4f, 0, 2.6f), 0.035f);
        MainManager.instance.StartCoroutine(MainManager.SetText(MainManager.map.dialogues[1], true, Vector3.zero, sky.transform, sky.npcdata));
        while (MainManager.instance.message)
        {
            yield return null;
        }

        // Through the params overload (order = false), the first three points go to the party
        // slots and the fourth goes to chompy.
        MoveParty(new Vector3[4] { new Vector3(2.25f, 0, 0.75f), new Vector3(0.8f, 0, 0.95f), new Vector3(-0.8f, 0, 1.4f), new Vector3(-1.4f, 0, 0.25f) });
        // Loops until PartyIsNotMoving reports true, so the facing reset below happens after the
        // walk ends.
        while (!MainManager.PartyIsNotMoving())
        {
            yield return null;
        }

        // Facing is set again after the walk, and backsprite is cleared so every member shows its
        // front toward sky.
        for (int i = 0; i < ps.Length; i++)
        {
            ps[i].FaceTowards(sky.transform.position);
            ps[i].backsprite = false;
        }
        yield return quartersec;
        MainManager.instance.StartCoroutine(MainManager.SetText(MainManager.map.dialogues[2], true, Vector3.zero, ps[2].transform, sky.npcdata));
        while (MainManager.instance.message)
        {
            yield return null;
        }

        sky.FlipSimple();
        // The camera angle offset, its speed and the camera offset are written directly on
        // MainManager.instance here instead of through SetCamera.
        MainManager.instance.camangleoffset = new Vector3(10, 30);
        MainManager.instance.camanglespeed = 0.025f;
        MainManager.instance.camoffset = new Vector3(1.5f, 2.4f, -7.35f);
        yield return new WaitForSeconds(0.85f);
        // After a break tag, the giveitem tag hands over item 119 into list 1; this is the item
        // Event138 may remove.
        MainManager.instance.StartCoroutine(MainManager.SetText(MainManager.map.dialogues[3] + "|break||giveitem,1," + 119 + ",4|", true, Vector3.zero, sky.transform, sky.npcdata));
        while (MainManager.instance.message)
        {
            yield return null;
        }

        // Flag 366 is set behind the FadeIn, before LoadMap rebuilds the map. Followers are then
        // teleported once the camera has been reset.
        MainManager.FadeIn();
        yield return sec;
        MainManager.instance.flags[366] = true;
        MainManager.LoadMap();
        yield return halfsec;
        MainManager.ResetCamera(true);
        MainManager.TeleportFollowers();
        for (int i = 0; i < ps.Length; i++)
        {
            ps[i].animstate = 0;
        }
        yield return null;
        MainManager.FadeOut();
        yield return sec;
        yield return null;
        EndEvent();
    }
    IEnumerator Event140()
    {
        // On WaspKingdomThrone, the event plays the throne confrontation and battle. On any other
        // map, it plays the scene where entity 1 joins as a follower.
        if (MainManager.CurrentMap() == MainManager.Maps.WaspKingdomThrone)
        {
            EntityControl[] ps = MainManager.GetPartyEntities(true);
            // wasps[0], wasps[1] and wasps[2] are entities 1, 2 and 5, in that order. alwaysactive
            // is set on all three.
            EntityControl[] wasps = MainManager.GetEntities(new int[] { 1, 2, 5 });
            MainManager.instance.flags[370] = true;
            for (int i = 0; i < wasps.Length; i++)
            {
                wasps[i].alwaysactive = true;
            }
            for (int i = 0; i < ps.Length; i++)
            {
                ps[i].Emoticon(MainManager.Emoticons.Exclamation, 60);
            }
            yield return null;
            // GetBleep(wasps[0]) is prefixed to the text, and both the anchor and npcdata are
            // null.
            MainManager.instance.StartCoroutine(MainManager.SetText(MainManager.GetBleep(wasps[0]) + MainManager.map.dialogues[1], true, Vector3.zero, null, null));
            while (MainManager.instance.message)
            {
                yield return null;
            }

            MainManager.ChangeMusic(1);
            MainManager.SetCamera(null, new Vector3(0,1.5f,22), 1);
            // With the camera moved to (0,1.5,22), the three party members and chompy (if any) are
            // placed at fixed spots. Each is flipped and set to animstate 13.
            ps[0].transform.position = new Vector3(-3.25f, 0, 7.85f);
            ps[1].transform.position = new Vector3(-5.1f, 0, 8.65f);
            ps[2].transform.position = new Vector3(-5.45f, 0, 7.35f);
            if (MainManager.map.chompy != null)
            {
                MainManager.map.chompy.transform.position = new Vector3(-7.65f, 0, 8.15f);
                MainManager.map.chompy.flip = true;
            }
            for (int i = 0; i < ps.Length; i++)
            {
                ps[i].flip = true;
                ps[i].animstate = 13;
            }
            wasps[0].transform.position = new Vector3(0, 2, 21);
            yield return null;
            // wasps[0] starts at (0,2,21) and walks to (3,2,19.15). The loop waits until its
            // forcemove clears.
            wasps[0].MoveTowards(3, 2, 19.15f);
            while (wasps[0].forcemove) { yield return null; }
            wasps[0].flip = false;
            yield return halfsec;
            MainManager.SetCamera(null, new Vector3(3.6f, 1.75f, 22.65f), 0.025f, MainManager.defaultcamoffset, new Vector3(10,10));
            MainManager.instance.StartCoroutine(MainManager.SetText(MainManager.map.dialogues[2], true,Vector3.zero, wasps[0].transform, wasps[0].npcdata));
            while (MainManager.instance.message)
            {
                yield return null;
            }
            // Jump arc: t runs from 0 in TieFramerate(1) steps, and the loop continues while t <
            // t2 + 1. With steps of exactly 1, positions are written at t = 0..40, so the last
            // frame uses t/t2 = 40/40 = 1 and lands on (3.25,0,8.15).
            float t = 0;
            float t2 = 40;
            MainManager.SetCamera(null, new Vector3(0,0,8.7f), 0.075f);
            // LockRigid(true) is applied before positions are written directly every frame in the
            // curve loop.
            wasps[0].LockRigid(true);
            Vector3 waspstart = wasps[0].transform.position;
            MainManager.PlaySound("Jump");
            do
            {
                wasps[0].transform.position = MainManager.BeizierCurve3(waspstart, new Vector3(3.25f, 0, 8.15f), 4, t / t2);
                t += MainManager.TieFramerate(1);
                yield return null;
            }
            while (t < t2 + 1);
            yield return halfsec;
            MainManager.instance.StartCoroutine(MainManager.SetText(MainManager.map.dialogues[3], true, Vector3.zero, wasps[0].transform, wasps[0].npcdata));
            while (MainManager.instance.message)
            {
                yield return null;
            }

            MainManager.SetCamera(null, new Vector3(3.15f,0,11.15f), 0.075f);
            yield return halfsec;
            MainManager.instance.StartCoroutine(MainManager.SetText("|boxstyle,1||shaky||size,1.5||halfline|" + MainManager.map.dialogues[4], true, Vector3.zero, wasps[0].transform, wasps[0].npcdata));
            while (MainManager.instance.message)
            {
                yield return null;
            }
            wasps[1].transform.position = new Vector3(11, 0, 9);
            // wasps[1] and wasps[2] both start off to the side at x = 11 and are force-moved in.
            // The loop waits until both forcemoving values are null.
            wasps[1].ForceMove(new Vector3(1.75f, 0, 9.25f), 50, true);
            wasps[2].transform.position = new Vector3(11, 0, 7.25f);
            wasps[2].ForceMove(new Vector3(6.15f, 0, 7.9f), 50, false);
            while (wasps[1].forcemoving != null || wasps[2].forcemoving != null) { yield return null; }
            yield return halfsec;
            MainManager.SetCamera(null, new Vector3(0, 0, 8.7f),0.05f);
            yield return halfsec;
            MainManager.instance.StartCoroutine(MainManager.SetText(MainManager.map.dialogues[5], true, Vector3.zero, ps[1].transform, wasps[0].npcdata));
            while (MainManager.instance.message)
            {
                yield return null;
            }

            // The battle uses enemy ids 27, 26 and 72 on the "Battle3" stage. The one-second wait
            // comes before MainManager.battle is polled, so checking only starts after the battle
            // has had that long to begin.
            StartCoroutine(BattleControl.StartBattle(new int[] { 27, 26, 72 }, -1, -1, "Battle3", null, false));
            yield return sec;
            while (MainManager.battle != null)
            {
                yield return null;
            }
            // After the battle the map is reloaded. ps is reused, while wasps is fetched again as
            // a single-element array holding entity 3.
            MainManager.LoadMap();
            yield return null;
            MainManager.SetCamera(null, new Vector3(0, 0, 8.7f), 1);
            yield return null;
            MainManager.ResetEntitySpeed(true);
            for (int i = 0; i < ps.Length; i++)
            {
                ps[i].animstate = 13;
                ps[i].flip = true;
            }
            wasps = MainManager.GetEntities(new int[]{ 3});
            wasps[0].animstate = 13;
            wasps[0].transform.position = new Vector3(2.25f, 0, 8.15f);
            MainManager.FadeOut();
            yield return sec;
            MainManager.instance.StartCoroutine(MainManager.SetText(MainManager.map.dialogues[6], true, Vector3.zero, wasps[0].transform, wasps[0].npcdata));
            while (MainManager.instance.message)
            {
                yield return null;
            }
            // memberstart records member 1's spot before the dash, so the knock-back can bring it
            // back there.
            Vector3 memberstart = ps[1].transform.position;
            MainManager.PlaySound("Spin4");
            // Member 1 dashes to half a unit left of the wasp. That same offset (-0.5,0,-0.1) is
            // the starting point of its return curve below.
            ps[1].ForceMove(wasps[0].transform.position + new Vector3(-0.5f, 0, -0.1f),35,116,116);
            while(ps[1].forcemoving != null) { yield return null; }
            MainManager.HitPart(wasps[0].transform.position);
            MainManager.ShakeScreen(0.1f,0.5f);
            // Knock-back lasts t2 = 50 units. Member 1 arcs back to memberstart, where it stood before the
            // dash, while the wasp flies to its startpos.
            t = 0;
            t2 = 50;
            wasps[0].LockRigid(true);
            wasps[0].animstate = 11;
            wasps[0].overrideanim = true;
            wasps[0].overrridejump = true;
            wasps[0].spin = new Vector3(0, 30, 0);
            // The knock-back sends wasps[0] to startpos.Value, so this entity must have a startpos
            // set, or .Value throws.
            waspstart = wasps[0].transform.position;
            MainManager.PlaySound("Death3");
            do
            {
                ps[1].transform.position = MainManager.BeizierCurve3(waspstart + new Vector3(-0.5f, 0, -0.1f), memberstart, 2, t / t2);
                wasps[0].transform.position = MainManager.BeizierCurve3(waspstart, wasps[0].startpos.Value, 5, t / t2);
                t += MainManager.TieFramerate(1);
                yield return null;
            }
            while (t < t2 + 1);
            ps[1].animstate = 13;
            wasps[0].spin = Vector3.zero;
            // After landing, the spin stops, the wasp switches to animstate 102, and death smoke
            // plus a screen shake play at its position.
            wasps[0].animstate = 102;
            MainManager.PlaySound("Thump5");
            MainManager.DeathSmoke(wasps[0].transform.position, Vector3.one * 1.75f);
            MainManager.ShakeScreen(0.1f, 0.75f);
            yield return sec;
            MainManager.instance.StartCoroutine(MainManager.SetText("|anim,-4,Idle||minibubble,13,3|" + MainManager.map.dialogues[7] + "|breakend|", true, Vector3.zero, ps[0].transform, wasps[0].npcdata));
            while (MainManager.instance.message)
            {
                yield return null;
            }
            // The loop below depends on temproutine being set back to null once PartyMover
            // finishes.
            temproutine = StartCoroutine(PartyMover(false));
            while(temproutine != null) { yield return null; }
            MainManager.ResetCamera();
        }
        else
        {
            EntityControl[] ps = MainManager.GetPartyEntities(true);
            // In this branch entity 1 is held as eve, and it ends up added as a follower.
            EntityControl eve = MainManager.GetEntity(1);
            eve.flip = false;
            eve.Emoticon(MainManager.Emoticons.Exclamation, 40);
            yield return sec;
            MainManager.SetCamera(null, new Vector3(10, 0, 0),0.05f,new Vector3(-1,2.65f,-5.5f));
            MainManager.instance.StartCoroutine(MainManager.SetText("|align,left,true|"+MainManager.map.dialogues[1], true, Vector3.zero, eve.transform, eve.npcdata));
            while (MainManager.instance.message)
            {
                yield return null;
            }
            yield return quartersec;
            ps[1].Emoticon(MainManager.Emoticons.DotsLong, 100);
            ps[2].Emoticon(MainManager.Emoticons.DotsLong, 100);
            // Only ps[1]'s cooldown is polled. ps[2] got the same 100-frame emoticon at the same
            // time.
            while(ps[1].emoticoncooldown > 0) { yield return null; }
            yield return quartersec;
            MainManager.ChangeMusic("Tension");
            // Only slots 1 and 2 jump and take animstate 11. Slot 0 keeps its state.
            for (int i = 1; i < 3; i++)
            {
                ps[i].overrideanim = true;
                ps[i].overrridejump = true;
                ps[i].Jump();
                ps[i].animstate = 11;
            }
            yield return new WaitForSeconds(0.85f);
            MainManager.instance.StartCoroutine(MainManager.SetText(MainManager.map.dialogues[2],true,Vector3.zero, ps[1].transform, eve.npcdata));
            while (MainManager.instance.message)
            {
                yield return null;
            }
            // eve joins as a follower with -1. The overrides on every member are then cleared
            // before PartyMover runs.
            MainManager.AddFollower(eve,-1);
            for (int i = 0; i < ps.Length; i++)
            {
                ps[i].overrideanim = false;
                ps[i].overrridejump = false;
            }
            yield return null;
            temproutine = StartCoroutine(PartyMover(false));
            while (temproutine != null) { yield return null; }
            // cantcompass is set on the map, and flag 371 is set. Event141 reads flag 371 to
            // choose its long branch.
            MainManager.map.cantcompass = true;
            MainManager.ResetCamera();
            MainManager.instance.flags[371] = true;
        }
        yield return null;
        EndEvent();
    }
    IEnumerator Event141()
    {
        // Without flag 371, the event only plays a line from entity -5 and walks the player back
        // to (-1,0). overridefollower is cleared before the wait.
        if (!MainManager.instance.flags[371])
        {
            MainManager.instance.StartCoroutine(MainManager.SetText(MainManager.map.dialogues[4], true, Vector3.zero, MainManager.GetEntity(-5).transform, null));
            while (MainManager.instance.message)
            {
                yield return null;
            }
            MainManager.player.entity.MoveTowards(new Vector3(-1, 0));
            MainManager.instance.overridefollower = false;
            while (MainManager.player.entity.forcemove) { yield return null; }
        }
        else
        {
            MainManager.FadeIn();
            yield return null;
            MainManager.instance.overridefollower = false;
            MainManager.player.entity.MoveTowards(-6, 0);
            SpriteRenderer s = MainManager.GetTransitionSprite();
            // The loop waits for whichever finishes last: the transition sprite reaching alpha
            // 0.95, or the player's walk toward x = -6 ending.
            while (s.color.a < 0.95f || MainManager.player.entity.forcemove)
            {
                yield return null;
            }
            yield return halfsec;
            // Map 171 is loaded. overridefollower is turned back on, and every party member is
            // stacked at (0,1,32).
            MainManager.LoadMap(171);
            yield return null;
            MainManager.instance.overridefollower = true;
            EntityControl[] ps = MainManager.GetPartyEntities(true);
            // others[0] is entity 3 and others[1] is entity 1000. Both are used through the rest
            // of this branch until others is reassigned.
            EntityControl[] others = MainManager.GetEntities(new int[] {3,1000});
            for(int i = 0; i < ps.Length; i++)
            {
                ps[i].transform.position = new Vector3(0, 1, 32);
            }
            // others[1] and chompy receive DelayedPosition just behind slot 0, at z + 0.1.
            others[1].DelayedPosition(ps[0].transform.position + new Vector3(0,0,0.1f));
            if(MainManager.map.chompy != null)
            {
                MainManager.map.chompy.DelayedPosition(ps[0].transform.position + new Vector3(0, 0, 0.1f));
            }
            MainManager.ResetCamera(true);
            // The MeshCollider on mainmesh child 1 is swapped for a capsule of height 5 and radius
            // 1, centred 1.5 units along z. direction 2 makes Unity align the capsule with the Z
            // axis.
            MainManager.map.mainmesh.GetChild(1).GetComponent<MeshCollider>().enabled = false;
            CapsuleCollider cc = MainManager.map.mainmesh.GetChild(1).gameObject.AddComponent<CapsuleCollider>();
            cc.height = 5;
            cc.radius = 1;
            cc.center = new Vector3(0, 0, 1.5f);
            cc.direction = 2;
            yield return new WaitForSeconds(0.15f);
            MainManager.FadeOut();
            MainManager.player.entity.MoveTowards(new Vector3(0, 1, 28));
            while (MainManager.player.entity.forcemove) { yield return null; }
            // The bleep comes from others[0], but the line has no anchor transform, so it plays
            // without a speaker position.
            MainManager.instance.StartCoroutine(MainManager.SetText(MainManager.GetBleep(others[0]) + "|size,1.5||halfline||shaky||boxstyle,1|" + MainManager.map.dialogues[10], true, Vector3.zero, null, null));
            while (MainManager.instance.message)
            {
                yield return null;
            }
            others[0].alwaysactive = true;
            others[0].transform.position = new Vector3(-2.7f,0, 3.6f);
            others[0].flip = true;
            others[0].overrideanim = true;
            others[0].animstate = 0;
            MainManager.SetCamera(null, new Vector3(-1.1f, 0, 8.2f), 0.05f, new Vector3(-4.15f,2.25f,-7.55f), new Vector3(10,-45));
            yield return new WaitForSeconds(0.75f);
            MainManager.instance.StartCoroutine(MainManager.SetText(MainManager.map.dialogues[15], true,Vector3.zero, others[0].transform, others[0].npcdata));
            while (MainManager.instance.message)
            {
                yield return null;
            }
            // others[1] and all three slots walk at speed 2 with forcejump on.
            // DetectDirection(forcetarget) then turns each slot toward the destination MoveTowards
            // just set.
            others[1].MoveTowards(new Vector3(1.4f, 1, 14.71f),2);
            others[1].forcejump = true;
            ps[0].MoveTowards(new Vector3(-2.75f,1,12.4f), 2);
            ps[1].MoveTowards(new Vector3(-1.35f, 1, 13.3f), 2);
            ps[2].MoveTowards(new Vector3(0.45f, 1, 13.1f), 2);
            for (int i = 0; i < ps.Length; i++)
            {
                ps[i].flip = false;
                ps[i].forcejump = true;
                ps[i].DetectDirection(ps[i].forcetarget);
            } 
            others[1].flip = false;
            MainManager.SetCamera(null, new Vector3(-2.15f, 0.5f, 8.5f), 0.015f, MainManager.defaultcamoffset, new Vector3(5, -45));
            // The loop waits both for the party to stop and for others[1]'s forcemove to end.
            while (!MainManager.PartyIsNotMoving() || others[1].forcemove)
            {
                yield return null;
            }
            // The text is anchored on others[1] but uses others[0]'s npcdata, and an anim tag sets
            // entity 1000 to Angry.
            MainManager.instance.StartCoroutine(MainManager.SetText("|anim,1000,Angry|" + MainManager.map.dialogues[11], true, Vector3.zero, others[1].transform, others[0].npcdata));
            while (MainManager.instance.message)
            {
                yield return null;
            }

            others[0].MoveTowards(new Vector3(0, 0, -4f), 2);
            others[0].flip = true;
            others[0].overrideonlyflip = true;
            others[0].animstate = 1;
            yield return halfsec;
            // The loop also waits on others[0]'s forcemove, so the walk to (0,0,-4) must finish
            // even if the two dialogue lines end first.
            MainManager.instance.StartCoroutine(MainManager.SetText("|size,1.5||halfline||shaky||boxstyle,1|" + MainManager.map.dialogues[10] + "|next,-5,Idle||size,1||shaky||boxstyle,0||camtarget,-2.15,1,15|" + MainManager.map.dialogues[12], true, Vector3.zero, others[0].transform, null));
            while (MainManager.instance.message || others[0].forcemove)
            {
                yield return null;
            }
            MainManager.PlayTransition(4, -10, 0.075f, Color.black);
            while (MainManager.transition != null) { yield return null; }
            yield return halfsec;
            // The entity created from id 46 is held as papa and parented to the map transform. Ids
            // 251 and 46 are removed from extrafollowers.
            EntityControl papa = EntityControl.CreateNewEntity("t", 46, Vector3.zero);
            MainManager.instance.extrafollowers.Remove(251);
            MainManager.instance.extrafollowers.Remove(46);
            papa.transform.parent = MainManager.map.transform;
            yield return null;
            // The @EVENT@ marker in dialogues[16] is replaced by tags plus ps[1]'s bleep, so a
            // second voice is inserted partway through papa's line.
            MainManager.instance.StartCoroutine(MainManager.SetText(MainManager.GetBleep(papa) + MainManager.map.dialogues[16].Replace("@EVENT@","|next||shaky||hide||fwait,0.2||boxstyle,1||hide|" + MainManager.GetBleep(ps[1])), true, Vector3.zero, null, null));
            while (MainManager.instance.message)
            {
                yield return null;
            }
            MainManager.FadeMusic(0.05f);
            yield return halfsec;
            // Map 9 is loaded, and the party is placed facing away from the camera (backsprite on)
            // in a row at z of about -10.
            MainManager.LoadMap(9);
            yield return null;
            MainManager.SetCamera(null,new Vector3(1,0,-9),1);
            for(int i = 0; i < ps.Length; i++)
            {
                ps[i].animstate = 0;
                ps[i].backsprite = true;
            }
            ps[0].transform.position = new Vector3(0, 0, -10);
            ps[1].transform.position = new Vector3(-1.35f,0, -10.75f);
            ps[2].transform.position = new Vector3(1.35f,0, -10.75f);
            yield return new WaitForSeconds(0.75f);
            MainManager.PlayTransition(5, -1, 0.05f, Color.black);
            while (MainManager.transition != null) { yield return null; }
            for (int i = 0; i < ps.Length; i++)
            {
                ps[i].Emoticon(MainManager.Emoticons.DotsLong, 100);
            }
            yield return new WaitForSeconds(1.5f);
            MainManager.instance.StartCoroutine(MainManager.SetText(MainManager.map.dialogues[65], true, Vector3.zero, ps[0].transform, null));
            while (MainManager.instance.message)
            {
                yield return null;
            }
            // others now holds entities 38 to 41. The first pair walks to (1,0,2) and the second
            // pair to (-1,0,2) under a FadeIn. Flag 372 is then set and all four are destroyed
            // before the fade out.
            others = MainManager.GetEntities(new int[] { 38,39,40,41});
            others[0].MoveTowards(new Vector3(1,0,2));
            others[1].MoveTowards(new Vector3(1,0,2));
            others[2].MoveTowards(new Vector3(-1,0,2));
            others[3].MoveTowards(new Vector3(-1,0,2));
            MainManager.FadeIn(0.05f);
            yield return new WaitForSeconds(1.5f);
            MainManager.instance.flags[372] = true;
            for(int i = 0; i < others.Length; i++)
            {
                Destroy(others[i].gameObject);
            }
            MainManager.ResetCamera(true);
            yield return halfsec;
            MainManager.FadeOut();
            // ChangeMusic is called with no argument after the fade out.
            MainManager.ChangeMusic();
        }
        yield return null;
        EndEvent();
    }
}
