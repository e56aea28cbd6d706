/*
 * Plays one cutscene coroutine whose content depends on the current map, and provides a helper
 * that spawns a short-lived smoke effect. Event162 first waits for any open dialogue box to close,
 * then switches on MainManager.CurrentMap(). The gallery case picks one of three scenes by testing
 * story flags in order; the plaza, root and island cases each play a single scene. Each scene
 * repeats one pattern: start MainManager.SetText on the MainManager instance, poll
 * MainManager.instance.message until the box closes, move entities and wait on their forcemove
 * flags, then write a story flag. All paths end with one idle frame and EndEvent().
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Rendering;

public partial class EventControl : MonoBehaviour
{
    /// <summary>
    /// Coroutine driven by StartCoroutine. Maps not listed in the switch fall straight through to
    /// the final frame and EndEvent, so the event simply closes there. Branches index party[1] and
    /// party[2] directly, so they need at least three party entities.
    /// </summary>
    IEnumerator Event162()
    {
        // Waits until any dialogue that was already open has closed, so the first SetText below
        // does not overlap a box that is still showing.
        while (MainManager.instance.message) { yield return null; }
        EntityControl[] party = MainManager.GetPartyEntities();
        // Filled per branch from MainManager.GetEntities(1). npcs[0] is the only entry used, as
        // the speaker and actor.
        EntityControl[] npcs = null;
        // Holds a temporary item sprite that some branches create and destroy again before they
        // finish.
        SpriteRenderer spr = null;
        switch (MainManager.CurrentMap())
        {
            case MainManager.Maps.JaunesGallery: //exit the gallery
                // The gallery scenes are chosen by flags in order. The first runs while flag 437
                // is unset and sets it. The second runs while 446 is unset and sets it. Otherwise
                // the third runs and sets flag 445.
                if (!MainManager.instance.flags[437])
                {
                    MainManager.FadeMusic(0.025f);
                    MainManager.SetCamera(null, new Vector3(0f, 0f, 2.55f), 0.025f);
                    // npcs[0] is the speaker passed to SetText with its npcdata, and the target
                    // the party faces.
                    npcs = MainManager.GetEntities(1);
                    npcs[0].flip = false;
                    npcs[0].gameObject.layer = 9;

                    // MoveParty gets one waypoint list, and PartyIsNotMoving is polled until every
                    // member has stopped before anyone is turned.
                    MoveParty(new Vector3[] { new Vector3(-0.1f, 0f), new Vector3(2f, 0f, 1.3f), new Vector3(3.3f, 0f, 1.1f), new Vector3(4.65f, 0f, 1.65f)});
                    while (!MainManager.PartyIsNotMoving())
                    {
                        yield return null;
                    }
                    for (int i = 0; i < party.Length; i++)
                    {
                        party[i].FaceTowards(npcs[0].transform.position);
                    }
                    // Chompy() is checked before each use because the follower can be absent. Its
                    // forcemove is awaited so the facing is not overwritten by its own movement.
                    if (Chompy() != null)
                    {
                        while (Chompy().forcemove) { yield return null; }
                        Chompy().FaceTowards(npcs[0].transform.position);
                    }
                    yield return halfsec;
                    npcs[0].flip = true;
                    party[0].animstate = 6;
                    yield return halfsec;
                    // The command tag is prepended to the map's dialogue text. SetText runs as a
                    // coroutine on MainManager, so this event only learns it has finished through
                    // the message flag polled next.
                    MainManager.instance.StartCoroutine(MainManager.SetText("|igcolmove,caller|" + MainManager.map.dialogues[1], true, Vector3.zero, npcs[0].transform, npcs[0].npcdata));
                    while (MainManager.instance.message) { yield return null; }
                    // The fade must finish covering the screen before LoadMap(67) swaps the scene,
                    // hence the one-second wait between them.
                    MainManager.FadeIn();
                    yield return sec;
                    MainManager.LoadMap(67);
                    // Gives the freshly loaded map a frame before the party is placed at fixed
                    // coordinates on it.
                    yield return null;
                    party[0].transform.position = new Vector3(-15f, 0f, -14.15f);
                    party[1].transform.position = new Vector3(-13.4f, 0f, -14.85f);
                    party[2].transform.position = new Vector3(-13f, 0f, -16.1f);
                    party[0].FaceTowards(party[1].transform.position);
                    party[0].animstate = 5;
                    // Starts at index 1 because party[0] was already turned toward party[1]; every
                    // other member then faces the leader.
                    for (int i = 1; i < party.Length; i++)
                    {
                        party[i].FaceTowards(party[0].transform.position);
                    }
                    for (int i = 0; i < party.Length; i++)
                    {
                        party[i].FlipSimple();
                    }
                    // Places the camera on the new map; the extra vectors are offset and angle
                    // arguments that the simple SetCamera calls elsewhere omit.
                    MainManager.SetCamera(null, new Vector3(-13.5f, 0f, -13.4f), 1f, MainManager.defaultcamoffset, new Vector3(2f, 45f));
                    yield return null;
                    if (Chompy() != null)
                    {
                        Chompy().transform.position = new Vector3(-15.65f, 0f, -12.45f);
                        Chompy().FaceTowards(party[0].transform.position);
                    }
                    yield return halfsec;
                    MainManager.FadeOut(0.05f);
                    yield return sec;
                    // Spoken by party[0] with null npcdata, so no NPC speaker data is attached to
                    // this box.
                    MainManager.instance.StartCoroutine(MainManager.SetText(MainManager.map.dialogues[67], true, Vector3.zero, party[0].transform, null));
                    while (MainManager.instance.message) { yield return null; }
                    // PartyMover runs as a separate coroutine, and the loop only ends once
                    // temproutine has been set back to null, so that field must be cleared when
                    // the mover finishes.
                    temproutine = StartCoroutine(PartyMover(false));
                    while (temproutine != null) { yield return null; }
                    MainManager.ResetCamera();
                    MainManager.ChangeMusic();
                    // Set last, after camera and music are restored, so the first gallery scene
                    // only counts as seen once it has fully played.
                    MainManager.instance.flags[437] = true;
                }
                else if (!MainManager.instance.flags[446])
                {
                    // Removes the value 140 from the items[1] list; the same id 140 selects the
                    // sprite shown later from itemsprites[0, 140].
                    MainManager.instance.items[1].Remove(140);
                    npcs = MainManager.GetEntities(1);
                    npcs[0].gameObject.layer = 9;
                    MainManager.SetCamera(null, new Vector3(5f, -0.25f, 2.75f), 0.025f);
                    MoveParty(new Vector3[] { new Vector3(3.25f, 0f), new Vector3(5.65f, 0f, 0.6f), new Vector3(7.1f, 0f, 0.45f), new Vector3(8.15f, 0f) });
                    while (!MainManager.PartyIsNotMoving())
                    {
                        yield return null;
                    }
                    party[0].flip = true;
                    npcs[0].flip = false;
                    yield return null;
                    MainManager.instance.StartCoroutine(MainManager.SetText(MainManager.map.dialogues[3], true, Vector3.zero, party[0].transform, npcs[0].npcdata));
                    while (MainManager.instance.message) { yield return null; }
                    // Moves the camera target directly instead of calling SetCamera, so the
                    // current camera speed stays in effect.
                    MainManager.instance.camtargetpos = new Vector3(-1.4f, -0.25f, 2.75f);
                    party[0].MoveTowards(Vector3.zero, 0.5f);
                    // Each MoveTowards is followed by polling forcemove, which stays true while
                    // the entity is still walking to the given point.
                    while (party[0].forcemove) { yield return null; }
                    yield return sec;
                    npcs[0].flip = true;
                    yield return sec;
                    MainManager.instance.camoffset = new Vector3(0f, 2f, -7f);
                    // The text ends with inline commands for an animation, a short wait and a
                    // sound, so these run inside the same dialogue box before it closes.
                    MainManager.instance.StartCoroutine(MainManager.SetText(MainManager.map.dialogues[4] + "|anim,-4,112||fwait,0.75||sound,ItemHold||end|", true, Vector3.zero, npcs[0].transform, npcs[0].npcdata));
                    while (MainManager.instance.message) { yield return null; }
                    // The item sprite is spawned 2 units above and 0.5 to the left of party[0], as
                    // a child of the map transform.
                    spr = MainManager.NewSpriteObject(party[0].transform.position + new Vector3(-0.5f, 2f, -0.1f), MainManager.map.transform, MainManager.itemsprites[0, 140]);
                    npcs[0].animstate = 9;
                    npcs[0].Emoticon(MainManager.Emoticons.Exclamation, 60);
                    party[0].animstate = 109;
                    yield return new WaitForSeconds(1.25f);
                    MainManager.instance.StartCoroutine(MainManager.SetText(MainManager.map.dialogues[5], true, Vector3.zero, npcs[0].transform, npcs[0].npcdata));
                    while (MainManager.instance.message) { yield return null; }
                    // Parks the sprite far below the scene instead of destroying it, because the
                    // same object is shown again further on.
                    spr.transform.position = new Vector3(0f, -999f);
                    party[0].animstate = 10;
                    yield return null;
                    MainManager.instance.StartCoroutine(MainManager.SetText(MainManager.map.dialogues[6], true, Vector3.zero, party[0].transform, npcs[0].npcdata));
                    while (MainManager.instance.message) { yield return null; }
                    party[0].animstate = 6;
                    // Puts the item halfway between the two characters on x at height 0.5. For
                    // example, party[0] at x 0 and the NPC at x 2 give x 1. The two-argument
                    // Vector3 sets z to 0.
                    spr.transform.position = new Vector3(Mathf.Lerp(party[0].transform.position.x, npcs[0].transform.position.x, 0.5f), 0.5f);
                    yield return sec;
                    yield return null;
                    MainManager.instance.StartCoroutine(MainManager.SetText(MainManager.map.dialogues[7], true, Vector3.zero, party[0].transform, npcs[0].npcdata));
                    while (MainManager.instance.message) { yield return null; }
                    party[0].MoveTowards(new Vector3(1.25f, 0f), 0.3f);
                    while (party[0].forcemove) { yield return null; }
                    npcs[0].animstate = 6;
                    yield return null;
                    MainManager.instance.StartCoroutine(MainManager.SetText(MainManager.map.dialogues[8], true, Vector3.zero, npcs[0].transform, npcs[0].npcdata));

                    while (MainManager.instance.message) { yield return null; }
                    // The temporary item sprite is destroyed here, after its last use, so it does
                    // not stay on the map.
                    Destroy(spr.gameObject);
                    MainManager.instance.camtargetpos = new Vector3(-0.5f, -0.25f, 2.75f);
                    npcs[0].MoveTowards(new Vector3(-2f, 0f), 0.4f, 1, 6);
                    while (npcs[0].forcemove) { yield return null; }
                    MainManager.instance.StartCoroutine(MainManager.SetText(MainManager.map.dialogues[9], true, Vector3.zero, npcs[0].transform, npcs[0].npcdata));
                    while (MainManager.instance.message) { yield return null; }
                    npcs[0].MoveTowards(new Vector3(-0.65f, 0f), 0.4f);
                    party[0].MoveTowards(new Vector3(-0.2f, 0f), 0.4f);
                    while (npcs[0].forcemove || party[0].forcemove) { yield return null; }
                    // Hides party[0] by disabling its sprite, locking its rigidbody and dropping
                    // it 3 units. The +3 step below must match this offset to return it to the
                    // same spot.
                    party[0].sprite.enabled = false;
                    party[0].LockRigid(true);
                    party[0].transform.position += new Vector3(0f, -3f);
                    npcs[0].animstate = 100;
                    yield return sec;
                    MainManager.instance.StartCoroutine(MainManager.SetText(MainManager.map.dialogues[10], true, Vector3.zero, npcs[0].transform, npcs[0].npcdata));
                    while (MainManager.instance.message) { yield return null; }
                    npcs[0].animstate = 103;
                    yield return new WaitForSeconds(0.33f);
                    party[0].sprite.enabled = true;
                    party[0].LockRigid(false);
                    party[0].transform.position += new Vector3(0f, 3f);
                    // overrideflip is set on both actors while they walk apart, so movement does
                    // not change their facing, and cleared after the flips are set explicitly.
                    party[0].overrideflip = true;
                    npcs[0].overrideflip = true;
                    npcs[0].MoveTowards(new Vector3(-1.45f, 0f), 0.4f);
                    party[0].MoveTowards(new Vector3(0.85f, 0f), 0.4f);
                    while (npcs[0].forcemove || party[0].forcemove) { yield return null; }
                    yield return halfsec;
                    party[0].flip = false;
                    npcs[0].flip = true;
                    party[0].overrideflip = false;
                    npcs[0].overrideflip = false;
                    MainManager.instance.StartCoroutine(MainManager.SetText(MainManager.map.dialogues[11], true, Vector3.zero, npcs[0].transform, npcs[0].npcdata));
                    while (MainManager.instance.message) { yield return null; }
                    // Same exit sequence as the first gallery scene. Here party[0] is reset to
                    // animstate 0, and dialogue 68 is spoken by party[1].
                    MainManager.FadeIn();
                    yield return sec;
                    MainManager.LoadMap(67);
                    yield return null;
                    party[0].transform.position = new Vector3(-15f, 0f, -14.15f);
                    party[1].transform.position = new Vector3(-13.4f, 0f, -14.85f);
                    party[2].transform.position = new Vector3(-13f, 0f, -16.1f);
                    party[0].FaceTowards(party[1].transform.position);
                    party[0].animstate = 0;
                    for (int i = 1; i < party.Length; i++)
                    {
                        party[i].FaceTowards(party[0].transform.position);
                    }
                    for (int i = 0; i < party.Length; i++)
                    {
                        party[i].FlipSimple();
                    }
                    MainManager.SetCamera(null, new Vector3(-13.5f, 0f, -13.4f), 1f, MainManager.defaultcamoffset, new Vector3(2f, 45f));
                    yield return null;
                    if (Chompy() != null)
                    {
                        Chompy().transform.position = new Vector3(-15.65f, 0f, -12.45f);
                        Chompy().FaceTowards(party[0].transform.position);
                    }
                    yield return halfsec;
                    MainManager.FadeOut(0.05f);
                    yield return sec;
                    MainManager.instance.StartCoroutine(MainManager.SetText(MainManager.map.dialogues[68], true, Vector3.zero, party[1].transform, null));
                    while (MainManager.instance.message) { yield return null; }
                    temproutine = StartCoroutine(PartyMover(false));
                    while (temproutine != null) { yield return null; }
                    MainManager.ResetCamera();
                    MainManager.ChangeMusic();
                    // Marks the second gallery scene as played; the next visit falls through to
                    // the final branch.
                    MainManager.instance.flags[446] = true;
                }
                else //the CHOMP ROCK end event
                { 
                    // Map limits are saved before the camera moves beyond them and restored by
                    // ReturnMapLimits once the scene is over.
                    Vector3[] ml = SaveMapLimits();
                    MainManager.SetCamera(null, new Vector3(-0.8f, -0.5f, 3.5f), 0.035f);
                    npcs = MainManager.GetEntities(1);
                    MainManager.instance.StartCoroutine(MainManager.SetText("|flip,caller,true||align,right,true,2|" + MainManager.map.dialogues[12], true, Vector3.zero, npcs[0].transform, npcs[0].npcdata));
                    while (MainManager.instance.message) { yield return null; }
                    MainManager.SetCamera(null, new Vector3(-1.15f, 3.2f, 6.1f), 0.035f, MainManager.defaultcamoffset);
                    // All party members show their back sprites while watching the stage;
                    // backsprite is turned off again in the restore loop further down.
                    for (int i = 0; i < party.Length; i++) { party[i].backsprite = true; }
                    yield return new WaitForSeconds(0.75f);
                    // The two curtain transforms are the first two children of the mainmesh's
                    // second child. The tstart array keeps their starting local x so the Lerp
                    // always starts from there.
                    Transform[] curtains = new Transform[] { MainManager.map.mainmesh.GetChild(1).GetChild(0), MainManager.map.mainmesh.GetChild(1).GetChild(1) };
                    float t = 0f;
                    float tmax = 150f;
                    float[] tstart = new float[] { curtains[0].localPosition.x, curtains[1].localPosition.x };
                    MainManager.PlaySound("CurtainOpen");
                    // Each frame both curtains slide from their start x toward -2 (index 0) or
                    // 4.45 (index 1) and shrink in x scale from 1 to 0.2. At t = 75 of 150 both
                    // are halfway and the scale is 0.6. The loop runs until t reaches 151, so the
                    // last pass uses a ratio of at least 1, which Mathf.Lerp clamps to the end
                    // values.
                    do
                    {
                        for (int i = 0; i < curtains.Length; i++)
                        {
                            curtains[i].transform.localPosition = new Vector3(Mathf.Lerp(tstart[i], (i == 1 ? 4.45f : -2f), t / tmax), curtains[i].transform.localPosition.y, curtains[i].transform.localPosition.z);
                            curtains[i].localScale = new Vector3(Mathf.Lerp(1f, 0.2f, t / tmax), 1f, 1f);
                        }
                        // TieFramerate(1f) gives the per-frame step, so the animation length is
                        // measured in these ticks rather than in frames shown.
                        t += MainManager.TieFramerate(1f);
                        yield return null;
                    } 
                    while (t < tmax + 1f);
                    yield return new WaitForSeconds(1.5f);
                    MainManager.SetCamera(null, new Vector3(-0.8f, -0.5f, 3.5f), 0.035f);
                    yield return new WaitForSeconds(0.75f);
                    // Replaces the @EVENT@ marker inside dialogue 13 with a sequence of mini
                    // bubbles and waits, then appends a break-end command to the whole text.
                    MainManager.instance.StartCoroutine(MainManager.SetText(MainManager.map.dialogues[13].Replace("@EVENT@",
                        "|minibubble,14,-6||fwait,0.85||minibubble,15,-5||fwait,0.5||next|")+"|breakend|", true, Vector3.zero, npcs[0].transform, npcs[0].npcdata));
                    while (MainManager.instance.message) { yield return null; }
                    // Party positions and the NPC layer are saved here because this scene stays on
                    // the same map and must put them back afterwards.
                    Vector3[] ppos = MainManager.GetPartyPos(false);
                    int oldlayer = npcs[0].gameObject.layer;
                    npcs[0].gameObject.layer = 9;
                    // The leader walks to just right of and slightly in front of the NPC before
                    // being hidden by dropping it 3 units.
                    party[0].MoveTowards(npcs[0].transform.position + new Vector3(0.5f, 0f, -0.1f)); 
                    while (party[0].forcemove) { yield return null; }
                    party[0].LockRigid(true);
                    party[0].transform.position += new Vector3(0f, -3f);
                    npcs[0].animstate = 100;
                    yield return new WaitForSeconds(0.85f);
                    MainManager.instance.StartCoroutine(MainManager.SetText(MainManager.map.dialogues[16], true, Vector3.zero, party[0].transform, npcs[0].npcdata));
                    while (MainManager.instance.message) { yield return null; }
                    // A slower fade (0.05) than the default. The 1.5-second wait lets it finish
                    // before the item box appears.
                    MainManager.FadeIn(0.05f);
                    yield return new WaitForSeconds(1.5f);
                    // Lowers the transition sprite's sorting order before the item box text is
                    // shown.
                    MainManager.GetTransitionSprite().sortingOrder = -10;
                    // Uses no speaker transform or npcdata, with box style 4, the ItemGet0 sound
                    // and speed 0.
                    MainManager.instance.StartCoroutine(MainManager.SetText(
                            "|boxstyle,4||sound,ItemGet0||spd,0|"+MainManager.map.dialogues[17], true, Vector3.zero, null, null));
                    while (MainManager.instance.message) { yield return null; }
                    npcs[0].animstate = 0;
                    // Restores every member from the saved ppos array, which also undoes the
                    // 3-unit drop of party[0], and clears backsprite and animation.
                    for (int i = 0; i < party.Length; i++) { party[i].transform.position = ppos[i]; party[i].backsprite = false; party[i].animstate = 0; }
                    npcs[0].gameObject.layer = oldlayer;
                    yield return null;
                    ReturnMapLimits(ml);
                    // Camera reset comes after the limits are restored, so it works within the
                    // map's normal bounds.
                    MainManager.ResetCamera(true);
                    yield return halfsec;
                    MainManager.FadeOut();
                    yield return sec;
                    MainManager.ChangeMusic(1);
                    temproutine = StartCoroutine(PartyMover(false));
                    while (temproutine != null) { yield return null; }
                    // Finishes quest 30 and sets flag 445 after the party mover has returned
                    // control.
                    MainManager.CompleteQuest(30);
                    MainManager.instance.flags[445] = true;
                }
                break;
            // The plaza, root and island cases speak through call, the entity that triggered the
            // event, rather than through GetEntities.
            case MainManager.Maps.BugariaMainPlaza: //call rock
                MainManager.instance.StartCoroutine(MainManager.SetText(
                            "|align,left,true||face,caller,-1|" + MainManager.map.dialogues[158], true, Vector3.zero, call.transform, call));
                while (MainManager.instance.message) { yield return null; }
                // Shows the item above the caller for one second with animstate 4, then destroys
                // the sprite and resets the animation before the next line of dialogue.
                MainManager.PlaySound("ItemHold");
                call.entity.animstate = 4;
                // A null parent leaves the sprite outside the map hierarchy; it is destroyed
                // explicitly a second later.
                spr = MainManager.NewSpriteObject(call.transform.position + new Vector3(-0.6f, 2f, -0.1f), null, MainManager.itemsprites[0, 141]);
                yield return sec;
                call.entity.animstate = 0;
                Destroy(spr.gameObject);
                yield return null;
                MainManager.instance.StartCoroutine(MainManager.SetText(MainManager.map.dialogues[159], true, Vector3.zero, call.transform, call));
                while (MainManager.instance.message) { yield return null; }
                MainManager.instance.flags[439] = true;
                break;
            case MainManager.Maps.DefiantRoot3: //mothiva fire
                MainManager.instance.StartCoroutine(MainManager.SetText(
                            "|align,left,true||face,caller,-1|" + MainManager.map.dialogues[69], true, Vector3.zero, call.transform, call));
                while (MainManager.instance.message) { yield return null; }
                MainManager.PlaySound("ItemHold");
                call.entity.animstate = 4;
                spr = MainManager.NewSpriteObject(call.transform.position + new Vector3(-0.5f, 1.9f, -0.1f), null, MainManager.itemsprites[0, 142]);
                yield return sec;
                call.entity.animstate = 0;
                Destroy(spr.gameObject);
                yield return null;
                // Builds the rest of one dialogue from flags. With flags 347 and 379 both unset
                // the text is dialogue 70, then 71, 75 and 73. With 347 set, 71 becomes 72 and 73
                // becomes 76. With 379 set, the last part is 74 with an Idle argument, whatever
                // 347 holds.
                string end = "|next|" + MainManager.map.dialogues[71];
                if (MainManager.instance.flags[347])
                {
                    end = "|next|" + MainManager.map.dialogues[72];
                }
                end += "|next,-6|" + MainManager.map.dialogues[75];
                if (MainManager.instance.flags[379]) { end += "|next,-4,Idle|" + MainManager.map.dialogues[74]; }
                else if (MainManager.instance.flags[347]) { end += "|next,-4|" + MainManager.map.dialogues[76]; }
                else { end += "|next,-4|" + MainManager.map.dialogues[73]; }
                // The whole composed text plays in a single SetText call, so only one wait on
                // message is needed.
                MainManager.instance.StartCoroutine(MainManager.SetText(
                            MainManager.map.dialogues[70]+end, true, Vector3.zero, party[1].transform, call));
                while (MainManager.instance.message) { yield return null; }
                MainManager.instance.flags[440] = true;
                break;
            case MainManager.Maps.MetalIsland1: //salt story end
                MainManager.instance.StartCoroutine(MainManager.SetText(
                            "|align,right,true||face,caller,-1|" + MainManager.map.dialogues[21], true, Vector3.zero, call.transform, call));
                while (MainManager.instance.message) { yield return null; }
                call.entity.animstate = 4;
                MainManager.PlaySound("ItemHold");
                spr = MainManager.NewSpriteObject(call.transform.position + new Vector3(0.75f, 1.9f, -0.1f), null, MainManager.itemsprites[0, 143]);
                yield return sec;
                call.entity.animstate = 0;
                Destroy(spr.gameObject);
                yield return null;
                MainManager.instance.StartCoroutine(MainManager.SetText(
                            MainManager.map.dialogues[22], true, Vector3.zero, party[1].transform, call));
                while (MainManager.instance.message) { yield return null; }
                // Changes the leader's animation and zooms the camera onto party[0] with a close
                // offset before its shaky line.
                party[0].animstate = 9;
                MainManager.SetCamera(party[0].transform,null, 0.025f, new Vector3(0f,1.65f,-3f));
                yield return new WaitForSeconds(1.75f);
                MainManager.instance.StartCoroutine(MainManager.SetText(
                            "|shaky|" + MainManager.map.dialogues[23], true, Vector3.zero, party[0].transform, call));
                while (MainManager.instance.message) { yield return null; }
                MainManager.ResetCamera();
                // Sets camspeed right after ResetCamera, so the following camera moves use 0.035.
                MainManager.instance.camspeed = 0.035f;
                yield return sec;
                MainManager.instance.StartCoroutine(MainManager.SetText(
                            MainManager.map.dialogues[24], true, Vector3.zero, party[1].transform, call));
                while (MainManager.instance.message) { yield return null; }
                yield return new WaitForSeconds(0.75f);
                // Members from index 1 on jump with animation and jump overrides on. Both
                // overrides are cleared after the next dialogue, so their normal animation
                // resumes.
                for (int i = 1; i < party.Length; i++)
                {
                    party[i].overrideanim = true;
                    party[i].overrridejump = true;
                    party[i].animstate = 11;
                    party[i].Jump();
                }
                yield return sec;
                MainManager.instance.StartCoroutine(MainManager.SetText(
                            MainManager.map.dialogues[25] + "|break||giveitem,1," + 143 + ",26,-4|", true, Vector3.zero, party[0].transform, call));
                while (MainManager.instance.message) { yield return null; }
                for (int i = 1; i < party.Length; i++)
                {
                    party[i].overrideanim = false;
                    party[i].overrridejump = false;
                }
                MainManager.SetCamera(null, new Vector3(-8.45f, 0f, -18.3f), 0.035f);
                // Sends each of the first three members to a fixed spot and waits until all have
                // stopped before the closing line.
                party[0].MoveTowards(-6.5f, 0f, -20.8f);
                party[1].MoveTowards(-8.5f, 0f, -20.25f);
                party[2].MoveTowards(-9.7f, 0f, -20.75f);
                while (!MainManager.PartyIsNotMoving())
                {
                    yield return null;
                }
                if (Chompy() != null)
                {
                    Chompy().FaceTowards(party[0].transform.position);
                }
                yield return null;
                // Both face commands run before dialogue 27, which is spoken from party[2].
                MainManager.instance.StartCoroutine(MainManager.SetText("|face,-5,-4||face,-6,-4|" + MainManager.map.dialogues[27], true, Vector3.zero, party[2].transform, call));
                while (MainManager.instance.message) { yield return null; }
                temproutine = StartCoroutine(PartyMover(false));
                while (temproutine != null) { yield return null; }
                MainManager.ResetCamera();
                MainManager.instance.flags[441] = true;
                break;
        }
        // One idle frame separates the last branch action from EndEvent, which every path reaches.
        yield return null;
        EndEvent();
    }
    /// <summary>
    /// Spawns a deathsmoke particle one unit above pos, scaled five times, and plays a PingShot
    /// sound with its extra arguments. The object is destroyed after 5 seconds, so callers must not
    /// keep the returned reference past that.
    /// </summary>
    public GameObject MothivaSmoke(Vector3 pos)
    {
        GameObject p = MainManager.PlayParticle("deathsmoke", pos + Vector3.up);
        p.transform.localScale = Vector3.one * 5f;
        MainManager.PlaySound("PingShot", -1, 0.7f, 1f);
        // Play is called explicitly on the particle system after scaling.
        p.GetComponent<ParticleSystem>().Play();
        Destroy(p, 5f);
        return p;
    }
}
