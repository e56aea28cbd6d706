/*
 * Scripted cutscenes run as coroutines on EventControl: a boss encounter with a fake battle, an
 * interior visit gated by a flag, a flickering ghost line, a farm arrival, an ability unlock, the
 * closing credits and a follower farewell. Each one drives party entities, the camera, text boxes
 * and music through MainManager's static calls. Almost every step starts an action and then polls
 * a busy state once per frame (PartyIsNotMoving, instance.message, forcemove, temproutine or
 * battle) before the next step. The map limits are saved at the start of some events and restored
 * at the end. Every event except the credits finishes with EndEvent. Event182 sets flag 532, and
 * Event183 reads it to choose its branch.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public partial class EventControl : MonoBehaviour
{
    #region Zammoth Fight

    /// <summary>
    /// Zammoth Encounter
    /// </summary>
    private IEnumerator Event182()
    {
        // saves the mapdata and removes it for the cutscene
        Vector3[] ml = SaveMapLimits();
        // gets all party members
        EntityControl[] p = MainManager.GetPartyEntities(true);
        // The caller's mapid selects the scene. A value of 1 plays the short approach that ends
        // with Cass moved aside, and any other value plays the full encounter with the boss, the
        // battle and the closing question.
        if (call.mapid == 1)
        {
            // moves party
            MoveParty(new Vector3[]
            {
                new Vector3(-35.75f, 0, -1.65f),
                new Vector3(-37f, 0, -2.55f),
                new Vector3(-39.45f, 0.5f, -1.8f),
                new Vector3(-34.7f, 0, -2.45f)
            }, true);

            // Polls once per frame until every MoveParty target is reached, so the facing set next
            // is applied only after the walk ends.
            while (!MainManager.PartyIsNotMoving())
                yield return null;

            // faces towards cass
            p[0].FaceTowards(p[2].transform.position);
            p[1].FaceTowards(p[2].transform.position);

            // makes chompy face left
            if (MainManager.map.chompy != null)
            {
                // Chompy's forced move has to finish first, so the flip below is set after that
                // move is over.
                while (MainManager.map.chompy.forcemove)
                    yield return null;

                MainManager.map.chompy.flip = false;
            }

            yield return halfsec;

            // blinks up to Tod, acting unsure
            for (int a = 0; a < 3; a++)
            {
                // Three flips, each followed by halfsec and then quartersec, give the hesitant
                // blinking before the zoom.
                p[2].FlipSimple();
                yield return halfsec;
                yield return quartersec;
            }

            // zooms in and removes mapdata
            MainManager.SetCamera(new Vector3(-37.4f, -0.5f, 0.5f), 0.035f);
            // The limits were already saved into ml at the top. This branch never calls
            // ReturnMapLimits with them.
            RemoveMapLimits();

            yield return halfsec;

            // dialogue 1
            StartCoroutine(MainManager.SetText("|face,-6,-4||anim,-6,WeakBattleIdle|" + MainManager.map.dialogues[1], true, Vector3.zero, p[2].transform));
            // SetText runs as its own coroutine, so this loop holds the event until the text box
            // closes.
            while (MainManager.instance.message)
                yield return null;
            
            // moves Cass away
            MainManager.GetEntity(2).SetPosition(new Vector2(-2, 0));
            // Stays true after this event ends. Only the option-1 path of the other branch sets
            // cantcompass back to false.
            MainManager.map.cantcompass = true;
        }
        else
        {
            // gets the boss
            EntityControl boss = MainManager.GetEntity(4);
            // the boss should ignore being told to despawn
            boss.alwaysactive = true;
            // the boss should use the left sprite
            boss.flip = true;
            // gets rid of mapdata, and changes camera
            RemoveMapLimits();
            // The map limits are removed before the camera moves, so the new camera target is not
            // held in by them.
            MainManager.SetCamera(new Vector3(-1, -0.5f, 2.5f), 0.035f);

            // party approaches the glowing quad
            MoveParty(new Vector3[]
            {
                new Vector3(0.7f, 0),
                new Vector3(-0.9f, 0),
                new Vector3(-2.75f, 0.1f),
                new Vector3(-3.75f, 0)
            });

            // Waits for the walk to the quad to end before the summon sound plays.
            while (!MainManager.PartyIsNotMoving())
                yield return null;

            yield return halfsec;

            // player makes discover sfx and shakes the screen, everyone is startled
            MainManager.PlaySound("ZammothSummon");
            // Each member gets an exclamation and flip = true, and backsprite is cleared, before
            // the shake.
            for (int a = 0; a < p.Length; a++)
            {
                p[a].Emoticon(MainManager.Emoticons.Exclamation, 60);
                p[a].flip = true;
                p[a].backsprite = false;
            }
            // Shakes the screen in the same frame as the sound and the reactions.
            MainManager.ShakeScreen(0.1f, 0.75f);

            yield return sec;
            
            // all party members react to the creature in front of them
            for (int a = 0; a < p.Length; a++)
            {
                // One loop gives every member animation state 13 and turns them all back with flip
                // = false.
                p[a].animstate = 13;
                p[a].flip = false;
            }

            // snek exits glowing quad
            if (MainManager.map.chompy != null)
                MainManager.map.chompy.flip = false;
            // One frame passes between chompy's flip and the text.
            yield return null;

            // snek chat plus text box size change
            StartCoroutine(MainManager.SetText("|boxstyle,1|" + MainManager.map.dialogues[2], true, Vector3.zero, p[1].transform));
            while (MainManager.instance.message)
                yield return null;

            // new battle music
            MainManager.ChangeMusic(1);

            // boss moves away from center
            MainManager.SetCamera(new Vector3(-4, -0.25f, 1.75f), 0.035f);
            // The boss is teleported off to x = -11 so that the loop below can walk it in.
            boss.transform.position = new Vector3(-11f, 0, -0.5f);

            // boss inches closer
            while (boss.transform.position.x < -6.75f)
            {
                // Each pass moves the boss +1.25 on x. If each step ends before the check, x goes
                // -11 → -9.75 → -8.5 → -7.25 → -6.0, and the loop stops after four steps because
                // -6.0 is not below -6.75.
                StartCoroutine(MainManager.MoveTowards(boss.transform, boss.transform.position + new Vector3(1.25f, 0), 60, true, false));
                yield return sec;
                yield return quartersec;
            }
            // spects
            boss.animstate = 104;
            // Animation state 104 is held for quartersec before the second summon sound.
            yield return quartersec;

            // player makes "oh well, don't care" sound
            MainManager.PlaySound("ZammothSummon");
            for (int a = 0; a < p.Length; a++)
                p[a].animstate = 11;
            MainManager.ShakeScreen(0.1f, 0.75f);

            yield return sec;

            // boss dialogue
            StartCoroutine(MainManager.SetText("|boxstyle,1|" + MainManager.map.dialogues[3], true, Vector3.zero, p[2].transform));
            while (MainManager.instance.message)
                yield return null;

            // The boss is set to state 0 for one frame and then back to 104 at the third summon.
            boss.animstate = 0;
            yield return null;

            // sfx again, but the boss goes flying this time
            MainManager.PlaySound("ZammothSummon");
            boss.animstate = 104;
            for (int a = 0; a < p.Length; a++)
                p[a].animstate = 11;
            
            MainManager.ShakeScreen(0.1f, 0.75f);

            yield return sec;

            // tod's reaction plus boss's dialogue
            StartCoroutine(MainManager.SetText("|boxstyle,1||anim,-4,Flustered|" + MainManager.map.dialogues[4], true, Vector3.zero, p[0].transform));
            while (MainManager.instance.message)
                yield return null;

            // starts zammoth battle
            StartCoroutine(BattleControl.StartBattle(new[] { 96 }, -1, -1, "Battle8"));
            yield return null;
            // The battle's state is changed only once it reports halfload.
            while (!MainManager.battle.halfload)
                yield return null;

            // player gets no TP at all
            MainManager.SetCondition(MainManager.BattleCondition.EventStop, MainManager.instance.playerdata[2], 999);

            // when player loses all turns, battle is skipped
            MainManager.battle.SetLastTurns();
            // The turn index is set right after SetLastTurns, while the battle is still loading.
            MainManager.battle.currentturn = -1;
            
            // MainManager.battle becomes null when the battle is over, and only then does the
            // aftermath start.
            while (MainManager.battle != null)
                yield return null;

            // party reacts, boss is hurt
            MainManager.SetCamera(new Vector3(-4f, -0.25f, 1.75f), 1);
            // Once back on the map, the party is reset to state 13 and faces the same way it did
            // after the first summon.
            for (int a = 0; a < p.Length; a++)
            {
                p[a].animstate = 13;
                p[a].flip = false;
            }
            boss.transform.position = new Vector3(-8.2f, 0, -0.1f);
            boss.animstate = 106;
            // Called right after the boss is placed at its hurt spot and pose.
            MainManager.ResetEntitySpeed(true);
            yield return null;

            // player makes sfx and screen shakes
            MainManager.ShakeScreen(0.1f, 2);
            MainManager.PlaySound("ThudRocks");
            // The fade, the shake and the thud start in the same frame, followed by three sec
            // waits before the camera returns.
            MainManager.FadeOut();

            yield return sec;
            yield return sec;
            yield return sec;

            MainManager.SetCamera(new Vector3(-1, -0.5f, 2.5f), 0.035f);
            // Several face and anim tags run before dialogue 7, and p[2] is the speaker.
            StartCoroutine(MainManager.SetText("|face,-4,-6||anim,-4,Sad||anim,-6,Hurt||face,-5,-6|" + MainManager.map.dialogues[7], true, Vector3.zero, p[2].transform));
            while (MainManager.instance.message)
                yield return null;

            // gets Glorp and Orglo
            EntityControl[] e = MainManager.GetEntities(new[] { 5, 6 });
            // e[0] is the entity that teleports, and everything parented to it moves with it.
            e[0].flip = true;

            // Parenting e[1] at local offset (3, 0) means each later teleport of e[0] carries e[1]
            // along.
            e[1].transform.parent = e[0].transform;
            e[1].flip = false;
            e[1].transform.localPosition = new Vector3(3, 0);
            e[1].animstate = 5;

            // creates an extra Orglo to represent the blob that's "left behind"
            EntityControl extra = EntityControl.CreateNewEntity("FixedHolo", 288, Vector3.zero);
            extra.animstate = 100;
            extra.transform.parent = e[0].transform;
            extra.transform.localPosition = new Vector3(1.5f, 0, 1);
            yield return null;

            // startscale is set one frame after the entity is created and parented.
            extra.startscale = Vector3.one * 1.5f;

            yield return halfsec;

            // goop party approaches Tod
            Vector3 pos = new Vector3(-2f, 0.6f, 4.25f);
            // A y of -999 puts Orglo far below the map, so moving between pos and hiddenpos makes it
            // flicker like a hologram.
            Vector3 hiddenpos = new Vector3(0, -999);
            // The party turns toward pos and reacts before the pair first appears there.
            for (int a = 0; a < p.Length; a++)
            {
                p[a].FaceTowards(pos);
                p[a].Emoticon(MainManager.Emoticons.Exclamation, 60);
            }

            // Ten swaps of a tenth of a second each (about one second); even indices show pos, so
            // the last swap (a = 9) lands on hiddenpos, and the line after the loop sets the final
            // position on purpose.
            for (int a = 0; a < 10; a++)
            {
                e[0].transform.position = a % 2 == 0 ? pos : hiddenpos;
                yield return tenthsec;
            }
            e[0].transform.position = pos;

            yield return halfsec;

            // camera zooms out, party adjusts
            MainManager.SetCamera(new Vector3(-1.15f, 0, 5), Vector3.zero, 0.035f);
            // The party spreads out around the spot where the pair now stands.
            MoveParty(new Vector3[]
            {
                new Vector3(-3f, 0f, 2.1f),
                new Vector3(-4.25f, 0f, 1.5f),
                new Vector3(1.2f, 0f, 1.4f),
                new Vector3(-5.65f, 0f, 1.7f)
            }, true);

            // Waits for the walk to end before the party faces pos again.
            while (!MainManager.PartyIsNotMoving())
                yield return null;

            for (int a = 0; a < p.Length; a++)
                p[a].FaceTowards(pos);

            // Chompy faces left and music changes
            if (MainManager.map.chompy != null)
            {
                while (MainManager.map.chompy.forcemove)
                    yield return null;

                MainManager.map.chompy.flip = true;
            }

            // Music track 2 starts after chompy settles and one sec before Tod's line.
            MainManager.ChangeMusic(2);

            yield return sec;

            // Tod gets startled
            p[0].animstate = 6;
            // No speaker transform is passed, so the glitchy line is not tied to an entity.
            StartCoroutine(MainManager.SetText("|glitchy|" + MainManager.map.dialogues[8], true, Vector3.zero));
            while (MainManager.instance.message)
                yield return null;

            for (int a = 0; a < 10; a++)
            {
                e[0].transform.position = a % 2 == 0 ? pos : hiddenpos;
                yield return tenthsec;
            }
            // The loop ends on hiddenpos at a = 9, and this line keeps the pair hidden during
            // Muse's line.
            e[0].transform.position = hiddenpos;

            yield return halfsec;

            // Muse speaks next
            StartCoroutine(MainManager.SetText("|anim,-6,WeakBattleIdle|" + MainManager.map.dialogues[9], true, Vector3.zero, p[2].transform));

            while (MainManager.instance.message)
                yield return null;

            // sends everyone back
            // party comes back
            for (int a = 0; a < p.Length; a++)
                p[a].FaceTowards(pos);
            // e[0] takes the animation state 100 and 1.5 scale that the extra had, so destroying
            // the extra leaves e[0] showing that look.
            e[0].animstate = 100;
            e[0].startscale = Vector3.one * 1.5f;
            e[1].animstate = 101;
            Destroy(extra.gameObject);

            yield return null;

            for (int a = 0; a < 10; a++)
            {
                e[0].transform.position = a % 2 == 0 ? pos : hiddenpos;
                yield return tenthsec;
            }
            e[0].transform.position = pos;
            // After the pair reappears, e[1] is detached, so the steps below move e[0] alone.
            e[1].transform.parent = null;

            yield return halfsec;

            // Orglo and Glorp slosh towards Tod in a chain
            for (int a = 0; a < 3; a++)
            {
                // Three steps of +0.75 on x, 2.25 in total. If each step completes, e[0] goes from
                // x = -2 to x = 0.25.
                StartCoroutine(MainManager.MoveTowards(e[0].transform, e[0].transform.position + new Vector3(0.75f, 0), 50, true, false));
                yield return sec;
                yield return quartersec;
            }

            // Glorp moves back and forms the joined Orglo
            pos = new Vector3(-0.5f, 0.6f, 4.25f);
            // pos has just moved to x = -0.5. Re-parenting makes e[1] flicker with e[0], and it is
            // destroyed only once both are at hiddenpos.
            e[1].transform.parent = e[0].transform;
            for (int a = 0; a < 10; a++)
            {
                e[0].transform.position = a % 2 == 0 ? pos : hiddenpos;
                yield return tenthsec;
            }
            e[0].transform.position = hiddenpos;
            // e[1] is not used after this point, so only e[0] appears in later flickers.
            Destroy(e[1].gameObject);

            yield return halfsec;

            // Muse realizes
            StartCoroutine(MainManager.SetText("|anim,-6,WeakBattleIdle|" + MainManager.map.dialogues[10], true, Vector3.zero, p[2].transform));

            while (MainManager.instance.message)
                yield return null;

            for (int a = 0; a < 10; a++)
            {
                e[0].transform.position = a % 2 == 0 ? pos : hiddenpos;
                yield return tenthsec;
            }
            // The ten-step flicker again ends at hiddenpos, and this line places e[0] back at pos
            // for Cass's line.
            e[0].transform.position = pos;

            yield return halfsec;

            // Cass agrees
            StartCoroutine(MainManager.SetText("|anim,-6,Idle|" + MainManager.map.dialogues[11], true, Vector3.zero, p[2].transform));

            while (MainManager.instance.message)
                yield return null;

            yield return sec;

            // Orglo disappears
            for (int a = 0; a < 10; a++)
            {
                e[0].transform.position = a % 2 == 0 ? pos : hiddenpos;
                yield return tenthsec;
            }
            // After the final flicker, e[0] stays at hiddenpos for the rest of the event.
            e[0].transform.position = hiddenpos;

            yield return sec;

            // ask the player if they want to continue questing
            MainManager.instance.flags[532] = true;
            // Flag 532 is set before the question, so it stays true whatever the player picks.
            // Event183 checks this flag.
            StartCoroutine(MainManager.SetText("|anim,-6,Idle|" + MainManager.map.dialogues[12], true, Vector3.zero, p[1].transform));

            while (MainManager.instance.message)
                yield return null;

            // Option 1 keeps the party on this map. Any other option fades out and reloads the
            // party house.
            if (MainManager.instance.option == 1)
            {
                // removes the boss and returns control to the party
                Destroy(boss.gameObject);
                MainManager.FadeMusic(0.025f);
                MainManager.map.cantcompass = false;
                // PartyMover is stored in temproutine, and the loop below polls until temproutine
                // is cleared.
                temproutine = StartCoroutine(PartyMover(false));

                while (temproutine != null)
                    yield return null;

                // Restores the limits saved at the start. Only this path passes ml back.
                ReturnMapLimits(ml);
            }
            else
            {
                MainManager.FadeIn(0.05f);
                yield return sec;
                yield return sec;

                // gets sent back all the way to home
                MainManager.LoadMap((int)MainManager.Maps.PartyHouse);
                // One frame passes after LoadMap before the player is placed at the origin.
                yield return null;
                
                MainManager.player.transform.position = Vector3.zero;
                // The followers are teleported around the player's new position.
                MainManager.TeleportFollowers(MainManager.TPDir.Up, MainManager.player.transform.position);
                MainManager.ResetCamera(true);
                yield return null;

                // ChangeMusic is called with no argument once the house is loaded.
                MainManager.ChangeMusic();

                MainManager.FadeOut();
                yield return sec;
            }

            // adds red medal
            MainManager.AddPrizeMedal(20);
        }
        

        // Both branches, and both answers to the question, end here with a camera reset and
        // EndEvent.
        MainManager.ResetCamera();
        yield return null;

        EndEvent();
    }

    /// <summary>
    /// Crossover With Muse and Odd
    /// </summary>
    private IEnumerator Event183()
    {
        // If flag 532 is unset, dialogue 58 plays and the player is walked back to (3.15, 6,
        // 14.55). The event then ends without playing the scene.
        if(!MainManager.instance.flags[532])
        {
            // nah, too early
            StartCoroutine(MainManager.SetText("|tail,-6,WeakBattleIdle|" + MainManager.map.dialogues[58], true, Vector3.zero));
            while (MainManager.instance.message)
                yield return null;

            // overridefollower is cleared before the player's forced walk starts.
            MainManager.instance.overridefollower = false;
            MainManager.player.entity.MoveTowards(3.15f, 6f, 14.55f);

            // Polls until the player's forced walk finishes.
            while (MainManager.player.entity.forcemove)
                yield return null;
        }
        else
        {
            // no talky
            Destroy(call.gameObject);

            // moves camera, moves party
            MainManager.SetCamera(new Vector3(2.2f, 6f, 18.45f));

            EntityControl[] p = MainManager.GetPartyEntities(true);

            EntityControl[] e = MainManager.GetEntities(new[] { 32, 33, 34 });

            // A null list becomes a null array, and both follower loops below check for it.
            EntityControl[] en = MainManager.map.tempfollowers == null ? null : MainManager.map.tempfollowers.ToArray();
            EntityControl chompy = MainManager.map.chompy;
            string define = "|define,32,tod||define,33,muse||define,34,oldman|";

            MoveParty(new[]
            {
                new Vector3(2, 6, 17),
                new Vector3(0.3f, 6, 16),
                new Vector3(4, 6, 16.4f),
                new Vector3(-0.9f, 6, 16.7f)
            }, true);
            if (en != null)
            {
                for (int a = 0; a < en.Length; a++)
                {
                    // Chompy can also be in tempfollowers. It is skipped here because it is
                    // handled on its own below.
                    if ((chompy == null || en[a].transform != chompy.transform))
                        en[a].MoveTowards(new Vector3(-5, 6, 15.75f));
                }
            }

            // Waits until the party reaches the door spots before setting facings.
            while (!MainManager.PartyIsNotMoving())
                yield return null;

            p[0].flip = true;
            p[1].flip = true;
            p[2].flip = false;
            if (chompy != null)
            {
                while (chompy.forcemove)
                    yield return null;

                chompy.flip = true;
            }

            yield return halfsec;

            StartCoroutine(MainManager.SetText(MainManager.map.dialogues[59], true, Vector3.zero));
            while (MainManager.instance.message)
                yield return null;

            // FadeIn and the two sec waits come before the scene moves inside. The matching
            // FadeOut comes after the rearranging.
            MainManager.FadeIn(0.05f);
            yield return sec;
            yield return sec;

            // moves inside and positions the entities
            ChangeInside(1, MainManager.GetEntity((int)MainManager.Entities.PSWarrior2).npcdata);
            // The three entities from GetEntities(32, 33, 34) are placed at their spots inside.
            e[0].transform.position = new Vector3(5.45f, 6.5f, 26.14f);

            e[1].transform.position = new Vector3(8.65f, 6.5f, 27.65f);

            e[2].transform.position = new Vector3(0.85f, 6.5f, 28.47f);

            // sets up the inside entities
            for (int a = 0; a < e.Length; a++)
            {
                e[a].flip = true;
                // The layer is set to 9 together with alwaysactive for each inside entity.
                e[a].gameObject.layer = 9;
                e[a].alwaysactive = true;
            }

            // The camera jumps to the interior at once, while the screen is still faded.
            MainManager.SetCameraInstant(new Vector3(3.3f, 6, 29.45f));

            MainManager.ChangeMusic("Moth");

            yield return halfsec;

            // moves the temporary followers away
            for (int a = 0; MainManager.map.tempfollowers != null && a < MainManager.map.tempfollowers.Count; a++)
                MainManager.map.tempfollowers.ToArray()[a].transform.position = Vector3.zero;

            // The limits are saved with the argument true. This event ends with map.RestoreLimit
            // rather than ReturnMapLimits.
            Vector3[] ml = SaveMapLimits(true);

            // moves the camera closer
            MainManager.SetCamera(new Vector3(4.3f, 6, 29.45f), 0.015f);
            
            // Reveals the interior as the camera drifts closer at speed 0.015.
            MainManager.FadeOut(0.05f);

            yield return sec;
            yield return sec;

            // no flipping
            for (int a = 0; a < e.Length; a++)
                e[a].flip = false;

            // All party members are stacked at the entrance point, and MoveParty then spreads them
            // to their own spots.
            for (int a = 0; a < p.Length; a++)
                p[a].transform.position = new Vector3(-0.85f, 6.5f, 24.3f);

            // Chompy is placed on the player so that it enters with the party.
            if (chompy != null)
                chompy.transform.position = MainManager.player.entity.transform.position;

            // moves party into place
            MoveParty(new[]
            {
                new Vector3(0.95f, 6.5f, 26.45f),
                new Vector3(0.4f, 6.5f, 25.75f),
                new Vector3(2.85f, 6.5f, 25.95f),
                new Vector3(-0.7f, 6.5f, 25.2f)
            }, true, 0.5f);

            // MoveParty was given an extra 0.5 argument here, and the loop waits until every
            // member arrives.
            while (!MainManager.PartyIsNotMoving())
                yield return null;

            if (chompy != null)
            {
                while (chompy.forcemove)
                    yield return null;

                chompy.flip = true;
            }

            // backsprite is cleared for each member once they stand in place.
            for (int a = 0; a < p.Length; a++)
                p[a].backsprite = false;

            yield return halfsec;

            // dialogue
            StartCoroutine(MainManager.SetText(define + "|tail,muse|" + MainManager.map.dialogues[60], true, Vector3.zero));
            while (MainManager.instance.message)
                yield return null;

            // Flag 533 is set before the fade and the LoadMap call that follow.
            MainManager.instance.flags[533] = true;
            // fade cutscene
            MainManager.FadeIn(0.05f);

            yield return sec;
            yield return sec;

            // reloads the map

            MainManager.LoadMap();
            // LoadMap rebuilds the map, so chompy, the followers and the entities are all fetched
            // again below.
            yield return halfsec;

            // moves the temporary followers out of the way

            chompy = MainManager.map.chompy;
            // Each follower except chompy gets both position and latepos set to the same point
            // beside the door.
            en = MainManager.map.tempfollowers == null ? null : MainManager.map.tempfollowers.ToArray();
            if (en != null)
            {
                Vector3 followerpos = new Vector3(-5, 6, 15.75f);
                for (int a = 0; a < en.Length; a++)
                {
                    if ((chompy == null || en[a].transform != chompy.transform))
                    {
                        // position and latepos are given the same value.
                        en[a].transform.position = followerpos;
                        en[a].latepos = followerpos;
                    }
                }
                yield return null;
            }

            // new positions
            e = MainManager.GetEntities(new[] { 32, 36, 35 });
            // The new id order {32, 36, 35} matches the new define tags, so e[1] is the old man
            // and e[2] is Muse.
            define = "|define,32,tod||define,35,muse||define,36,oldman|";

            // The reloaded map starts outside, so the scene moves inside again.
            ChangeInside(1, MainManager.GetEntity((int)MainManager.Entities.PSWarrior2).npcdata);
            e[1].transform.position = new Vector3(1.25f, 6.5f, 29.35f);

            e[2].transform.position = new Vector3(7.55f, 6.5f, 29.4f);

            e[0].transform.position = new Vector3(7.65f, 6.5f, 27.8f);

            // e[2] gets flip = false and e[1] gets flip = true.
            e[2].flip = false;
            e[1].flip = true;

            // sets party positions
            SetPartyPos(new[]
            {
                new Vector3(5.45f, 6.5f, 26),
                new Vector3(3.13f, 6.5f, 26),
                new Vector3(1.1f, 6.5f, 27.55f),
                new Vector3(0.7f, 6.5f, 26.45f)
            }, new[] { false, true, true, true }, new int[4]);

            // removes mapdata again
            ml = SaveMapLimits(true);

            // Waits one sec after placing everyone before the screen is revealed.
            yield return sec;

            MainManager.FadeOut(0.05f);

            yield return sec;
            yield return sec;

            // Dialogue 62 uses the redefined names.
            StartCoroutine(MainManager.SetText(define + "|tail,-6|" + MainManager.map.dialogues[62], true, Vector3.zero));
            while (MainManager.instance.message)
                yield return null;

            // The screen is covered again before everything is returned outside.
            MainManager.FadeIn(0.05f);

            yield return sec;
            yield return sec;

            MainManager.ChangeMusic();

            // Each entity returns to startpos.Value, which reads startpos as a nullable value.
            for (int a = 0; a < e.Length; a++)
                e[a].transform.position = e[a].startpos.Value;

            // ChangeInside is called with -1 to leave the interior before the camera goes back
            // outside.
            ChangeInside(-1, MainManager.GetEntity((int)MainManager.Entities.PSWarrior2).npcdata);

            // The camera jumps back to the spot used at the start of this branch.
            MainManager.SetCameraInstant(new Vector3(2.2f, 6, 18.45f));

            yield return null;

            // sets party positions outside
            SetPartyPos(new[]
            {
                new Vector3(2, 6, 17),
                new Vector3(0.3f, 6, 16),
                new Vector3(4, 6, 16.4f),
                new Vector3(-0.9f, 6, 16.7f)
            }, new[] { true, true, false, true }, new int[4]);

            // The party is placed outside again, with only the third member given false in the
            // bool array.
            yield return halfsec;

            MainManager.FadeOut(0.05f);

            yield return sec;
            yield return sec;

            // last message
            StartCoroutine(MainManager.SetText("|tail,-4|" + MainManager.map.dialogues[63], true, Vector3.zero));
            while (MainManager.instance.message)
                yield return null;

            // returns control to the party
            temproutine = StartCoroutine(PartyMover(false));
            while (temproutine != null)
                yield return null;

            MainManager.ResetCamera();

            // The quest is completed after control returns to the party.
            MainManager.CompleteQuest((int)MainManager.EventFlags.Miracle);

            // The limits are restored through map.RestoreLimit(false) rather than the saved ml.
            MainManager.map.RestoreLimit(false);
        }
        yield return null;

        // Both branches end with one frame and EndEvent.
        EndEvent();
    }

    /// <summary>
    /// Drip Junir
    /// </summary>
    private IEnumerator Event184()
    {
        // messageid is 1 by default. UpperSnekMiddleRoom uses 3, and UpperSnekPlatformRoom keeps 1
        // but sets animation state 6.
        int messageid = 1;
        // The entity is picked by the caller's mapid plus one, so a caller with mapid 2 shows
        // entity 3.
        EntityControl en = MainManager.GetEntity(call.mapid + 1);
        switch (MainManager.CurrentMap())
        {
            case MainManager.Maps.UpperSnekMiddleRoom:
                messageid = 3;
                en.animstate = 5;
                break;

            case MainManager.Maps.UpperSnekPlatformRoom:
                en.animstate = 6;
                break;
        }

        Vector3 sp = en.transform.position;
        // tp keeps the entity's x and z, but its y is the caller's y + 0.6.
        Vector3 tp = new Vector3(en.transform.position.x, call.transform.position.y + 0.6f, en.transform.position.z);

        // Every playerdata entity turns toward tp before the flicker starts.
        for (int a = 0; a < MainManager.instance.playerdata.Length; a++)
            MainManager.instance.playerdata[a].entity.FaceTowards(tp);

        // The entity alternates between sp and tp, ten steps of tenthsec each. The last step (a =
        // 9) lands on tp, and the line after the loop sets tp as well.
        for (int a = 0; a < 10; a++)
        {
            en.transform.position = a % 2 == 0 ? sp : tp;
            yield return tenthsec;
        }
        en.transform.position = tp;

        // Box style 2 and the glitchy tag are used, with the entity as the speaker.
        StartCoroutine(
            MainManager.SetText("|boxstyle,2||glitchy|" + MainManager.map.dialogues[messageid], true, Vector3.zero,
                en.transform));
        while (MainManager.instance.message)
            yield return null;

        // The same alternation runs again, and the line after the loop returns the entity to sp.
        for (int a = 0; a < 10; a++)
        {
            en.transform.position = a % 2 == 0 ? sp : tp;
            yield return tenthsec;
        }
        en.transform.position = sp;

        yield return null;
        EndEvent();
    }
    #endregion

    #region Polychromed

    /// <summary>
    /// Passing Through the Farm
    /// </summary>
    private IEnumerator Event185()
    {
        // The limits are saved here and passed back near the end through ReturnMapLimits.
        Vector3[] ml = SaveMapLimits(true);

        MainManager.ChangeMusic();

        // SetCamera is given a second vector and speed 1, and the sprite is switched on before the
        // party is placed.
        MainManager.SetCamera(new Vector3(-23.4f, 75, -48.6f), new Vector3(3.825f, 22.1f), 1);
        ((SpriteRenderer)MainManager.player.entity.sprite).enabled = true;
        // Each member is placed around the origin, with every bool set to false and all four ints
        // set to zero.
        SetPartyPos(new[]
        {
            new Vector3(0, 0, 0),
            new Vector3(1.5f, 0, -0.3f),
            new Vector3(-1.5f, 0, -0.3f),
            new Vector3(-1.85f, 0, -1.3f)
        }, new[] { false, false, false, false }, new int[4]);

        // backsprite is set to true for each member.
        for (int a = 0; a < MainManager.instance.playerdata.Length; a++)
            MainManager.instance.playerdata[a].entity.backsprite = true;

        yield return null;

        // FadeOut and two sec waits come after the placement.
        MainManager.FadeOut(0.05f);
        yield return sec;
        yield return sec;

        // camspeed is lowered right after ResetCamera, and four sec waits follow before the
        // dialogue.
        MainManager.ResetCamera();
        MainManager.instance.camspeed = 0.015f;

        for (int a = 0; a < 4; a++)
            yield return sec;

        // Dialogue 1 is spoken by entity -5.
        StartCoroutine(MainManager.SetText(MainManager.map.dialogues[1], true, Vector3.zero, MainManager.GetEntity(-5).transform));
        while (MainManager.instance.message)
            yield return null;

        // PartyMover is stored in temproutine, and the loop waits until it is cleared.
        temproutine = StartCoroutine(PartyMover(false));

        while (temproutine != null)
            yield return null;

        ReturnMapLimits(ml);
        MainManager.ResetCamera();

        // lastpos is set to the player's current position once the event has moved them.
        MainManager.player.lastpos = MainManager.player.transform.position;

        yield return null;
        EndEvent();
    }
    #endregion

    #region Scab
    /// <summary>
    /// UNLOCK ABILITY (BOOMERANG) (RMS)
    /// </summary>
    private IEnumerator Event186()
    {
        // The camera moves to the unlock spot, with one sec before the sound.
        MainManager.SetCamera(new Vector3(25.65f, 1, 1.3f), new Vector3(10, 30), 0.035f);
        yield return sec;
        MainManager.PlaySound("Click3", -1, 0.4f, 1);
        // Sets the caller's own activation flag.
        MainManager.instance.flags[call.activationflag] = true;

        yield return sec;
        // The camera reset comes one sec after the flag is set.
        MainManager.ResetCamera();
        yield return null;
        EndEvent();
    }
    #endregion

    #region Credits
    /// <summary>
    /// Closing credits
    /// </summary>
    private IEnumerator Event187()
    {
        // Music fades at 0.05 while the screen fades in.
        MainManager.FadeMusic(0.05f);
        MainManager.FadeIn();

        yield return sec;

        // The transition sprite gets sortingOrder -10, while the text uses the |sort,10| tag.
        MainManager.GetTransitionSprite().sortingOrder = -10;
        StartCoroutine(MainManager.SetText(
            "|boxstyle,-1||center||line||line||line||halfline||spd,0||color,4||sort,10||fadeletter|" + MainManager.menutext[217] +
            "|fwait,2|"));

        yield return null;
        // The blinker is moved one frame after SetText starts.
        MainManager.instance.blinker.transform.localPosition = new Vector3(5.9f, -4f);

        // Waits until the credits text, which includes |fwait,2|, closes.
        while (MainManager.instance.message)
            yield return null;

        yield return halfsec;

        // Ends with MainManager.Reset rather than EndEvent.
        MainManager.Reset();
    }
    #endregion

    #region Jiggys New Year
    /// <summary>
    /// Last PP animation ever
    /// </summary>
    private IEnumerator Event188()
    {
        // Only indices 1, 3 and 4 are used below. Index 3 is entity 1000, and index 4 is
        // PrinceJiggy.
        EntityControl[] entities =
        {
            MainManager.GetEntity(-4),
            MainManager.GetEntity(-5),
            MainManager.GetEntity(-6),
            MainManager.GetEntity(1000),
            MainManager.GetEntity((int)MainManager.Entities.PrinceJiggy)
        };

        MoveParty(new Vector3[]
        {
            new Vector3(2.25f, 0, 6.66f),
            new Vector3(3.46f, 0, 6.27f),
            new Vector3(4.67f, 0, 5.88f),
            new Vector3(5.95f, 0, 6.15f)
        });

        // MoveTowards is given speed 1, two Follow values and a final true.
        entities[3].MoveTowards(new Vector3(-0.96f, 0, 4.83f), 1, (int)MainManager.Follow.Right, (int)MainManager.Follow.Left, true);

        // PrinceJiggy stays inactive until entity 1000 is destroyed, and it is then switched back
        // on.
        entities[4].gameObject.SetActive(false);
        
        // The scene waits until both entity 1000 and the party have stopped.
        while (entities[3].forcemove || !MainManager.PartyIsNotMoving())
            yield return null;

        entities[3].flip = true;

        // The text coroutine is started on MainManager.instance rather than on this component.
        MainManager.instance.StartCoroutine(MainManager.SetText(MainManager.map.dialogues[13], true, Vector3.zero, entities[1].transform));

        // One frame passes before the message flag is polled.
        yield return null;

        while (MainManager.instance.message)
            yield return null;

        // Flag 558 is set after dialogue 13 closes.
        MainManager.instance.flags[558] = true;

        entities[3].flip = false;

        yield return halfsec;

        // The entity's animid is removed from extrafollowers before its game object is destroyed.
        MainManager.instance.extrafollowers.Remove(entities[3].animid);

        Destroy(entities[3].gameObject);

        entities[4].gameObject.SetActive(true);

        // Chompy is set to follow the last playerdata entity.
        if (MainManager.map.chompy != null)
            MainManager.map.chompy.following = MainManager.instance.playerdata[MainManager.instance.playerdata.Length - 1].entity;

        // The camera reset and one frame come before EndEvent.
        MainManager.ResetCamera();

        yield return null;
        EndEvent();
    }
    #endregion
}
