/*
 * Three scripted scenes for EventControl, each a coroutine that drives dialogue boxes, entity
 * movement, camera, music and battles, and finishes with EndEvent. Event174 runs a two-slot
 * combining appliance: the player picks up to two inventory items and confirms. The items are then
 * mixed through MainManager.MixIngredients into one result, which is animated and granted, with
 * recipe journal entries marked along the way. Event175 picks its scene by the current map and
 * stages a talk, a battle against enemies 85 and 86, and an exit that sets story flags. Event176
 * confronts the NPC with entity id 39 and ends in either battle 97 or the player being walked
 * away. Dialogue steps are started with SetText and followed by a loop that yields until
 * MainManager.instance.message clears, so the steps run strictly one after another.
 */
using System.Collections;
using UnityEngine;

public partial class EventControl : MonoBehaviour
{
    /// <summary>
    /// pieces[1] is treated as a door that swings between 0 and 90 degrees on z. pieces[0] is the
    /// container whose child sprites show the chosen items in slots 0 and 1 and the result in slot
    /// 2. If the player declines the first prompt, only the shared tail runs: the journal check and
    /// EndEvent.
    /// </summary>
    IEnumerator Event174()
    {
        // Set when a category-2 journal entry goes from unseen to seen; the journal is only
        // refreshed at the end if this is true.
        bool newrecipe = false;
        // Opening yes/no prompt; MainManager.instance.option is read only after the message loop
        // has ended.
        StartCoroutine(MainManager.SetText("|face,party,caller||boxstyle,4||spd,0|" + MainManager.map.dialogues[58] + "|prompt,yesno,-11,-11|", true, Vector3.zero, null, call));
        while (MainManager.instance.message)
        {
            yield return null;
        }
        if (MainManager.instance.option == OptionID.Yes)
        {
            // GetComponentsInChildren includes the object itself, so pieces[0] is the third child
            // of the first interior and pieces[1] is its first descendant in hierarchy order.
            Transform[] pieces = MainManager.map.insides[0].transform.GetChild(2).GetComponentsInChildren<Transform>();
            // f grows by TieFramerate each frame and fm is the length. Each loop runs while f < fm
            // + 1, so on the last frame f/fm passes 1; SmoothStep clamps it, leaving the door at
            // exactly 90 degrees.
            float f = 0f;
            float fm = 20f;
            MainManager.PlaySound("MicrowaveDoorOpen");
            do
            {
                pieces[1].transform.localEulerAngles = new Vector3(0f, 0f, Mathf.SmoothStep(0f, 90f, f / fm));
                f += MainManager.TieFramerate();
                yield return null;
            }
            while (f < fm + 1);
            // These renderers are indexed 0, 1 and 2 below, so the container needs at least three
            // sprite children; all are enlarged to 1.25 before anything is shown.
            SpriteRenderer[] items = pieces[0].GetComponentsInChildren<SpriteRenderer>();
            for (int i = 0; i < items.Length; i++)
            {
                items[i].transform.localScale = Vector3.one * 1.25f;
            }
            SpriteBounce bounc = pieces[0].GetComponent<SpriteBounce>();
            // -1 marks an empty slot; a second slot still at -1 after the loop means a single-item
            // mix.
            int[] ids = new int[] { -1, -1 };
            for (int j = 0; j < ids.Length; j++)
            {
                // Cleared before each list so a cancel from an earlier list isn't read as a cancel
                // here.
                MainManager.listcanceled = false;
                // Slot 0 uses dialogue 59 and slot 1 dialogue 60, each followed by dialogue 61 and
                // an item list; the chosen id comes back in flagvar[0].
                StartCoroutine(MainManager.SetText("|boxstyle,4||spd,0|" + MainManager.map.dialogues[59 + j] + "|line|" + MainManager.map.dialogues[61] + "|fwait,0.1||pickitem,0,-11,-11|", true, Vector3.zero, null, call));
                while (MainManager.instance.message)
                {
                    yield return null;
                }
                // Cancelling at the first slot closes the door and ends the event with nothing
                // taken. Cancelling at the second slot leaves ids[1] at -1, and the event goes on
                // with one item.
                if (MainManager.listcanceled || MainManager.instance.flagvar[0] == -1)
                {
                    yield return null;
                    if (j == 0)
                    {
                        f = 0f;
                        MainManager.PlaySound("MicrowaveDoorClose");
                        do
                        {
                            pieces[1].transform.localEulerAngles = new Vector3(0f, 0f, Mathf.SmoothStep(90f, 0f, f / fm));
                            f += MainManager.TieFramerate();
                            yield return null;
                        }
                        while (f < fm + 1);
                        EndEvent();
                        yield break;
                    }
                }
                else
                {
                    // The item is shown in slot j and removed from inventory list 0 at once, so a
                    // single copy can't fill both slots; the No branch below adds it back.
                    ids[j] = MainManager.instance.flagvar[0];
                    items[j].sprite = MainManager.itemsprites[0, ids[j]];
                    MainManager.instance.items[0].Remove(ids[j]);
                    yield return halfsec;
                }
            }
            // Confirmation text uses dialogue 63 when only one item was chosen and 62 when two
            // were. @VAR1@ becomes the first item's name in color 1, and @VAR2@ becomes the second
            // name or an empty string.
            StartCoroutine(MainManager.SetText("|boxstyle,4||spd,0|" + MainManager.map.dialogues[ids[1] == -1 ? 63 : 62].Replace("@VAR1@", "|color,1|" + MainManager.itemdata[0, ids[0], ItemDataKeys.itemname] + "|color,0|").Replace("@VAR2@", ids[1] > -1 ? "|color,1|" + MainManager.itemdata[0, ids[1], ItemDataKeys.itemname] + "|color,0|" : string.Empty) + "|prompt,yesno,-11,-11|", true, Vector3.zero, null, call));
            while (MainManager.instance.message)
            {
                yield return null;
            }
            if (MainManager.instance.option == OptionID.No)
            {
                // Refunds each chosen id and skips -1 slots, so a one-item choice adds back just
                // one item; then the door closes.
                for (int i = 0; i < ids.Length; i++)
                {
                    if (ids[i] > -1)
                    {
                        MainManager.instance.items[0].Add(ids[i]);
                    }
                    items[i].sprite = null;
                }
                f = 0f;
                MainManager.PlaySound("MicrowaveDoorClose");
                do
                {
                    pieces[1].transform.localEulerAngles = new Vector3(0f, 0f, Mathf.SmoothStep(90f, 0f, f / fm));
                    f += MainManager.TieFramerate();
                    yield return null;
                }
                while (f < fm + 1);
            }
            else
            {
                // The door's renderer is tinted translucent red over 40 steps while cooking; its
                // starting color is kept in glasscolor and faded back to later.
                Renderer glass = pieces[1].GetComponent<Renderer>();
                Color glasscolor = glass.material.color;
                StartCoroutine(MainManager.GradualColor(glass, new Color(1f, 0f, 0f, 0.5f), 40));
                // ids[1] may still be -1 here when only one item was chosen.
                int result = MainManager.MixIngredients(ids[0], ids[1]);
                // This first journal pass looks up the result before any remapping. newrecipe is
                // assigned from the entry's previous unseen state, and the entry is marked seen.
                for (int jj = 0; jj < MainManager.librarylimit[2]; jj++)
                {
                    if (MainManager.libraryorder[2, jj] == result)
                    {
                        newrecipe = !MainManager.instance.librarystuff[2, jj];
                        MainManager.instance.librarystuff[2, jj] = true;
                        break;
                    }
                }
                // Results 87, 32 and 86 are replaced by 8 from here on, so the animation choice,
                // the granted item and the second journal pass all use 8.
                if (result == 87 || result == 32 || result == 86)
                {
                    result = 8;
                }
                // The door closes over 20 steps before the cooking animation; no door sound is
                // played for this close.
                f = 0f;
                do
                {
                    pieces[1].transform.localEulerAngles = new Vector3(0f, 0f, Mathf.SmoothStep(90f, 0f, f / fm));
                    f += MainManager.TieFramerate();
                    yield return null;
                }
                while (f < fm + 1);
                yield return halfsec;
                f = 0f;
                fm = 60f;
                // ss is the container's resting scale; the squash and stretch below are measured
                // against it, and it is restored afterwards.
                Vector3 ss = pieces[0].localScale;
                // Result 8 gets a rumble sound and a 30-step shake, while any other result gets
                // half a second of SpriteBounce instead.
                if (result == 8)
                {
                    MainManager.PlaySound("MicrowaveMistakeRumble");
                    StartCoroutine(MainManager.ShakeObject(pieces[0], new Vector3(0.1f, 0.05f), 30));
                    yield return halfsec;
                }
                else
                {
                    bounc.enabled = true;
                    yield return halfsec;
                    bounc.enabled = false;
                }
                MainManager.ShakeScreen(0.05f, 0.3f);
                f = 0f;
                fm = 10f;
                // Squash: over 10 steps the container goes to 1.5 times its width and half its
                // height, e.g. a (1, 1, 1) scale ends at (1.5, 0.5, 1).
                Vector3 t = new Vector3(ss.x * 1.5f, ss.y * 0.5f, ss.z);
                do
                {
                    pieces[0].transform.localScale = Vector3.Lerp(ss, t, f / fm);
                    f += MainManager.TieFramerate();
                    yield return null;
                }
                while (f < fm + 1);
                // The stretch target is the reverse, half width and 1.5 times height, and is
                // reached from the squashed scale.
                t = new Vector3(ss.x * 0.5f, ss.y * 1.5f, ss.z);
                Vector3 oldscale = pieces[0].transform.localScale;
                Vector3 spritepos = pieces[0].transform.position;
                f = 0f;
                fm = 30f;
                MainManager.PlaySound("Spin6");
                do
                {
                    // The lerp factor is tripled, so the stretch completes by f = 10 of the 30 and
                    // then holds. Meanwhile the container follows a curve whose start and end are
                    // both spritepos, so it lands where it took off.
                    pieces[0].transform.localScale = Vector3.Lerp(oldscale, t, (f / fm) * 3f);
                    pieces[0].position = MainManager.BeizierCurve3(spritepos, spritepos, 4, f / fm);
                    f += MainManager.TieFramerate();
                    yield return null;
                }
                while (f < fm + 1);
                // At the end of the hop the ingredient sprites vanish and slot 2 shows the result.
                items[0].sprite = null;
                items[1].sprite = null;
                items[2].sprite = MainManager.itemsprites[0, result];
                MainManager.PlaySound("HugeHit3", pitch: 1.1f);
                MainManager.ShakeScreen(0.075f, 0.65f);
                f = 0f;
                fm = 10f;
                do
                {
                    // Over 10 steps the container eases from the stretched scale back to ss.
                    pieces[0].transform.localScale = Vector3.Lerp(oldscale, ss, f / fm);
                    f += MainManager.TieFramerate();
                    yield return null;
                }
                while (f < fm + 1);
                // Holds until the screen shake has fallen below 0.025 before the ding.
                while (MainManager.screenshake.magnitude > 0.025f)
                {
                    yield return null;
                }
                MainManager.PlaySound("Ding");
                // Snaps to the exact resting scale and starts fading the door tint back to its
                // saved color.
                pieces[0].localScale = ss;
                StartCoroutine(MainManager.GradualColor(glass, glasscolor, 40));
                yield return quartersec;
                f = 0f;
                fm = 20f;
                MainManager.PlaySound("MicrowaveDoorOpen");
                do
                {
                    pieces[1].transform.localEulerAngles = new Vector3(0f, 0f, Mathf.SmoothStep(0f, 90f, f / fm));
                    f += MainManager.TieFramerate();
                    yield return null;
                }
                while (f < fm + 1);
                // The shown result is cleared before GiveItem, and the event waits for the item
                // message to close before shutting the door.
                items[2].sprite = null;
                GiveItem(0, result);
                while (MainManager.instance.message)
                {
                    yield return null;
                }
                f = 0f;
                MainManager.PlaySound("MicrowaveDoorClose");
                do
                {
                    pieces[1].transform.localEulerAngles = new Vector3(0f, 0f, Mathf.SmoothStep(90f, 0f, f / fm));
                    f += MainManager.TieFramerate();
                    yield return null;
                }
                while (f < fm + 1);
                // Here the journal is looked up through libraryorder for the dish actually handed
                // out, which after the remap may be 8.
                for (int jj = 0; jj < MainManager.librarylimit[2]; jj++)
                {
                    if (MainManager.libraryorder[2, jj] == result)
                    {
                        if (!MainManager.instance.librarystuff[2, jj])
                        {
                            MainManager.instance.librarystuff[2, jj] = true;
                            newrecipe = true;
                        }
                        break;
                    }
                }
            }
            // Runs for both the refund path and the cooking path, leaving every slot empty.
            for (int i = 0; i < items.Length; i++)
            {
                items[i].sprite = null;
            }
        }
        // UpdateJounal is called at most once, and only if a journal pass marked a new entry.
        if (newrecipe)
        {
            MainManager.UpdateJounal();
        }
        yield return null;
        EndEvent();
    }

    /// <summary>
    /// The scene is chosen by the current map; on any other map the switch does nothing and the
    /// event just ends. p is the party and c is the entity from Chompy(), which may be null. Waits
    /// on party movement also wait for c to finish its forced move when c exists.
    /// </summary>
    IEnumerator Event175()
    {
        EntityControl[] p = MainManager.GetPartyEntities(true);
        EntityControl[] e = null;
        EntityControl c = Chompy();
        switch (MainManager.CurrentMap())
        {
            case MainManager.Maps.BugariaCommercial:
                // Heals and resets hudcooldown before the scene.
                MainManager.Heal(true, true);
                MainManager.instance.hudcooldown = 0;
                e = MainManager.GetEntities(12, 37, 38, 39, 40);
                // The define tags give short names to the entity ids so dialogue strings can
                // address them; the same string is prefixed to each later line that refers to
                // them.
                string define = "|define,12,amber||define,39,e1||define,40,e2||define,37,gen||define,38,eri|";
                for (int i = 0; i < p.Length; i++)
                {
                    p[i].Emoticon(MainManager.Emoticons.Exclamation, 60);
                }
                // The wait below also holds until musiccoroutine is null, so the fade finishes
                // before ChangeMusic(1) replaces the track.
                MainManager.FadeMusic(0.05f);
                StartCoroutine(MainManager.SetText("|shaky||boxstyle,1|" + MainManager.map.dialogues[131], true, Vector3.zero, e[0].transform));
                while (MainManager.instance.message || MainManager.musiccoroutine != null)
                {
                    yield return null;
                }
                e[0].animstate = 6;
                e[1].animstate = 9;
                e[2].animstate = 9;
                MainManager.ChangeMusic(1);
                MainManager.SetCamera(new Vector3(9.7f, 0, -0.3f));
                yield return sec;
                // The side is read before the teleport. With the player at x > 0, the party is
                // placed at x = 21 and walks left into place; otherwise it starts at x = -3.5 and
                // walks right. The same flag later mirrors the held item's offset.
                bool right = MainManager.player.transform.position.x > 0;
                StartCoroutine(MainManager.SetText(define + MainManager.map.dialogues[132], true, Vector3.zero, e[3].transform));
                while (MainManager.instance.message)
                {
                    yield return null;
                }
                if (right)
                {
                    MainManager.SetCamera(new Vector3(11.65f, 0.5f, -1.1f));
                    MainManager.player.transform.position = new Vector3(21, 0, -3.2f);
                    MainManager.TeleportFollowers();
                    MoveParty(new Vector3(15, 0, -2.2f), new Vector3(16.3f, 0, -2.1f), new Vector3(17.635f, 0, -1.93f), new Vector3(17.65f, 0, -2.75f)); 
                }
                else
                {
                    MainManager.SetCamera(new Vector3(6.93f, 0.5f, -1.1f));
                    MainManager.player.transform.position = new Vector3(-3.5f, 0, -3.2f);
                    MainManager.TeleportFollowers();
                    MoveParty(new Vector3(4.67f, 0, -2.88f), new Vector3(3.4f, 0, -2.78f), new Vector3(1.88f, 0, -2.6f), new Vector3(0.9f, 0, -2.77f));
                }
                for (int i = 0; i < e.Length; i++)
                {
                    e[i].FaceTowards(p[0].transform.position);
                }
                // Proceeds only when the party is stopped and, if c exists, c has stopped its
                // forced move.
                while (!MainManager.PartyIsNotMoving() || c != null && c.forcemove)
                {
                    yield return null;
                }
                // backsprite is cleared on every party entity before the talk.
                for (int i = 0; i < p.Length; i++)
                {
                    p[i].backsprite = false;
                }
                yield return halfsec;
                StartCoroutine(MainManager.SetText(define + MainManager.map.dialogues[133], true, Vector3.zero, e[1].transform));
                while (MainManager.instance.message)
                {
                    yield return null;
                }
                e[4].animstate = 4;
                MainManager.PlaySound("ItemHold");
                // A gui sprite is placed above e[4], 0.4 to the right or left depending on the
                // side, scaled to 1.2, and destroyed once dialogue 134 closes.
                SpriteRenderer it = MainManager.NewSpriteObject(e[4].transform.position + new Vector3(right ? 0.4f : -0.4f, 2.15f, -0.1f), null, MainManager.guisprites[149]);
                it.transform.localScale = Vector3.one * 1.2f;
                yield return sec;
                StartCoroutine(MainManager.SetText(define + MainManager.map.dialogues[134], true, Vector3.zero, e[4].transform));
                while (MainManager.instance.message)
                {
                    yield return null;
                }
                Destroy(it.gameObject);
                e[4].animstate = 0;
                yield return null;
                StartCoroutine(MainManager.SetText(define + MainManager.map.dialogues[135], true, Vector3.zero, e[3].transform));
                while (MainManager.instance.message)
                {
                    yield return null;
                }
                // The camera target is saved before the battle and restored with SetCamera
                // afterwards.
                Vector3 campos = MainManager.instance.camtargetpos.Value;
                // The event yields for a second, then loops until MainManager.battle is null again
                // before going on.
                StartCoroutine(BattleControl.StartBattle(new int[] {85, 86}));
                yield return sec;
                while (MainManager.battle != null)
                {
                    yield return null;
                }
                MainManager.ResetEntitySpeed(true);
                MainManager.SetCamera(campos, 1f);
                yield return null;
                for (int i = 0; i < p.Length; i++)
                {
                    p[i].FaceTowards(e[4].transform.position);
                }
                // e[3] and e[4] leave the scene, and the first three entities reset to animstate
                // 0.
                Destroy(e[4].gameObject);
                Destroy(e[3].gameObject);
                for(int i = 0; i < 3; i++)
                {
                    e[i].animstate = 0;
                }
                MainManager.GetTransitionSprite().sortingOrder = -20;
                StartCoroutine(MainManager.SetText(MainManager.map.dialogues[136], true, Vector3.zero, p[2].transform));
                while (MainManager.instance.message)
                {
                    yield return null;
                }
                MainManager.FadeOut();
                yield return sec;
                StartCoroutine(MainManager.SetText(define + "|anim,amber,Happy||face,party,amber|" + MainManager.map.dialogues[137], true, Vector3.zero, e[0].transform));
                while (MainManager.instance.message)
                {
                    yield return null;
                }
                // e[1] and e[2] are moved to layer 9, marked alwaysactive and walked to the exit
                // point, then destroyed once EntitiesAreNotMoving reports the group stopped.
                for (int i = 0; i < 2; i++)
                {
                    e[1 + i].gameObject.layer = 9;
                    e[1 + i].alwaysactive = true;
                    e[1 + i].MoveTowards(new Vector3(23.345f, 0, -1.4f));
                }
                while (!MainManager.EntitiesAreNotMoving(e))
                {
                    yield return null;
                }
                Destroy(e[1].gameObject);
                Destroy(e[2].gameObject);
                // PartyMover runs as temproutine, and the loop depends on temproutine becoming
                // null when it finishes.
                temproutine = StartCoroutine(PartyMover(false));
                while (temproutine != null)
                {
                    yield return null;
                }
                MainManager.ResetCamera();
                MainManager.ChangeMusic();
                // flags[497] records that this map's version of the scene has played.
                MainManager.instance.flags[497] = true;
                break;
            case MainManager.Maps.BugariaOutskirtsOutsideCity:
                // The Tent object's Fader is switched off for the whole scene and switched back on
                // just before the break.
                Fader f = GameObject.FindGameObjectWithTag("Tent").GetComponent<Fader>();
                f.enabled = false;
                e = MainManager.GetEntities(59, 60, 61, 62); //General, Erika, E1, E2
                for (int i = 0; i < e.Length; i++)
                {
                    e[i].gameObject.layer = 9;
                }
                define = "|define,59,gen||define,60,eri||define,61,e1||define,62,e2|";
                MainManager.ChangeMusic(1);
                MainManager.SetCamera(new Vector3(7.2f, 0f, -20.6f));
                // After the party walks into place and stops, c and every party entity are set to
                // flipped.
                MoveParty(new Vector3(4.47f, 0, -22), new Vector3(2.88f, 0, -21.85f), new Vector3(1.73f, 0, -22.12f), new Vector3(2.15f, 0, -23.3f));
                while(!MainManager.PartyIsNotMoving() || c != null && c.forcemove)
                {
                    yield return null;
                }
                if (c != null)
                {
                    c.flip = true;
                }
                for (int i = 0; i < p.Length; i++)
                {
                    p[i].animstate = 13;
                    p[i].flip = true;
                }
                yield return halfsec;
                StartCoroutine(MainManager.SetText(define + MainManager.map.dialogues[120], true, Vector3.zero, e[0].transform));
                while (MainManager.instance.message)
                {
                    yield return null;
                }
                campos = MainManager.instance.camtargetpos.Value;
                StartCoroutine(BattleControl.StartBattle(new int[] { 85, 86 }));
                yield return sec;
                while (MainManager.battle != null)
                {
                    yield return null;
                }
                // After the battle, e[2] and e[3] take animstate 18, and the party goes back to
                // animstate 13 and flipped.
                MainManager.ResetEntitySpeed(true);
                MainManager.SetCamera(campos, 1f);
                e[2].animstate = 18;
                e[3].animstate = 18;
                for (int i = 0; i < p.Length; i++)
                {
                    p[i].animstate = 13;
                    p[i].flip = true;
                }
                // Temporary followers other than c are lined up at x = 2.45, 0.05 apart in z by
                // index: index 0 at z = -19.9, index 1 at z = -19.85.
                if(MainManager.map.tempfollowers != null && MainManager.map.tempfollowers.Count > 0)
                {
                    for(int i = 0; i < MainManager.map.tempfollowers.Count; i++)
                    {
                        EntityControl follower = MainManager.map.tempfollowers.ToArray()[i];
                        if (c == null || follower.transform != c.transform)
                        {
                            follower.transform.position = new Vector3(2.45f, 0f, -19.9f + i * 0.05f);
                            follower.flip = true;
                        }
                    }
                }
                yield return quartersec;
                MainManager.ChangeMusic(1);
                MainManager.FadeOut();
                yield return sec;
                StartCoroutine(MainManager.SetText(define + MainManager.map.dialogues[121], true, Vector3.zero, p[0].transform));
                while (MainManager.instance.message)
                {
                    yield return null;
                }
                // e[2] and e[3] shake, then are unlocked and jump; the scene waits for e[2] to
                // land.
                StartCoroutine(e[2].ShakeSprite(0.1f, 30));
                StartCoroutine(e[3].ShakeSprite(0.1f, 30));
                yield return halfsec;
                MainManager.PlaySound("Jump");
                for(int i = 0; i < 2; i++)
                {
                    e[2 + i].LockRigid(false);
                    e[2 + i].Jump();
                    e[2 + i].animstate = 0;
                }
                yield return halfsec;
                while (!e[2].onground)
                {
                    yield return null;
                }
                yield return quartersec;
                StartCoroutine(MainManager.SetText(define + "|boxstyle,1|" + MainManager.map.dialogues[122], true, Vector3.zero, e[2].transform));
                while(MainManager.instance.message)
                {
                    yield return null;
                }
                // Map limits are saved before this camera change and restored by ReturnMapLimits
                // during the closing fade.
                Vector3[] ml = SaveMapLimits();
                MainManager.SetCamera(new Vector3(6.1f, 0f, -22.23f), new Vector3(10f, -22.625f));
                e[2].MoveTowards(new Vector3(3.4f, 0, -24.87f), 2f);
                e[3].MoveTowards(new Vector3(5.65f, 0, -24.82f), 2f);
                // While e[2] and e[3] walk off, the party and e[0] and e[1] turn each frame to
                // keep facing e[2].
                while (!MainManager.EntitiesAreNotMoving(e))
                {
                    for (int i = 0; i < p.Length; i++)
                    {
                        p[i].FaceTowards(e[2].transform.position);
                    }
                    e[0].FaceTowards(e[2].transform.position);
                    e[1].FaceTowards(e[2].transform.position);
                    yield return null;
                }
                // An item sprite is placed at a fixed point, set to billboard toward the camera,
                // and announced with smoke; it is destroyed after dialogue 123.
                SpriteRenderer sp = MainManager.NewSpriteObject(new Vector3(2.5f, 0.6f, -25.4f), null, MainManager.itemsprites[0, 46]);
                sp.gameObject.AddComponent<FaceCamera>().billboard = true;
                MainManager.DeathSmoke(sp.transform.position);
                MainManager.PlaySound("ChargeDown2");
                e[2].Emoticon(MainManager.Emoticons.Exclamation, 60);
                e[3].Emoticon(MainManager.Emoticons.Exclamation, 60);
                e[2].animstate = 11;
                e[3].animstate = 11;
                yield return sec;
                StartCoroutine(MainManager.SetText("|shaky||boxstyle,1|" + MainManager.map.dialogues[123], true, Vector3.zero, e[2].transform));
                while (MainManager.instance.message)
                {
                    yield return null;
                }
                MothivaSmoke(e[2].transform.position);
                Destroy(sp.gameObject);
                MainManager.FadeMusic(0.035f);
                yield return quartersec;
                e[2].animstate = 6;
                e[3].animstate = 6;
                yield return halfsec;
                e[0].animstate = 0;
                e[1].animstate = 0;
                for(int i = 0; i < p.Length; i++)
                {
                    p[i].animstate = 0;
                }
                yield return halfsec;
                // Dialogue 124 ends with a giveitem tag, so the item is handed over through the
                // text system rather than a direct call.
                StartCoroutine(MainManager.SetText(define + MainManager.map.dialogues[124] + "|break||giveitem,1," + 52 + ",125|", true, Vector3.zero, e[2].transform));
                while (MainManager.instance.message)
                {
                    yield return null;
                }
                // Between FadeIn and FadeOut, the map limits are restored, the camera is reset and
                // all four scene entities are destroyed.
                MainManager.FadeIn();
                yield return sec;
                ReturnMapLimits(ml);
                MainManager.ResetCamera(true);
                for (int i = 0; i < e.Length; i++)
                {
                    Destroy(e[i].gameObject);
                }
                yield return halfsec;
                MainManager.FadeOut();
                yield return sec;
                MainManager.ChangeMusic();
                // Completes quest 40, sets flag 498, clears flag 423 and awards prize medal 16.
                MainManager.CompleteQuest(40);
                MainManager.instance.flags[498] = true;
                MainManager.instance.flags[423] = false;
                MainManager.AddPrizeMedal(16);
                f.enabled = true;
                break;
        }
        yield return null;
        EndEvent();
    }

    /// <summary>
    /// box is the caller's entity, while call is switched to riz's npcdata so that "caller" in the
    /// text tags addresses entity 39. With Maki following, the scene is a talk only. With the
    /// player left of riz, a prompt's Yes starts the fight; otherwise riz jumps and the fight is
    /// forced.
    /// </summary>
    IEnumerator Event176()
    {
        EntityControl riz = MainManager.GetEntity(39);
        EntityControl box = call.entity;
        call = riz.npcdata;
        MainManager.SetCamera(riz.transform.position);
        bool fight = false;
        MainManager.ChangeMusic(1);
        // The player stops 2 units left of riz before the exchange; fight stays false, so this
        // case ends in the walk-away branch.
        if (MainManager.HasFollower(MainManager.AnimIDs.Maki))
        {
            MainManager.player.entity.MoveTowards(riz.transform.position + new Vector3(-2f, 0f));
            while (MainManager.player.entity.forcemove)
            {
                yield return null;
            }
            StartCoroutine(MainManager.SetText("|move,1000,68.3,0,-19,1,1,0||align,left,true,2.25||face,1000,caller||anim,caller,BattleIdle|" + MainManager.map.dialogues[2] + "|next,1000|" + MainManager.map.dialogues[3], true, Vector3.zero, call.transform, call));
            while (MainManager.instance.message)
            {
                yield return null;
            }
        }
        else if (MainManager.player.transform.position.x < riz.transform.position.x)
        {
            // The player is left of riz here, e.g. x = 60 against 70, and OptionID.Yes from the
            // prompt sets fight.
            StartCoroutine(MainManager.SetText("|align,left,true,2.25||anim,caller,BattleIdle|" + MainManager.map.dialogues[2] + "|next,-6|" + MainManager.map.dialogues[4] + "|prompt,map,0,2,7,-11,5,6|", true, Vector3.zero, call.transform, call));
            while (MainManager.instance.message)
            {
                yield return null;
            }
            if (MainManager.instance.option == OptionID.Yes)
            {
                fight = true;
            }
        }
        else
        {
            // The player is at or right of riz, so the fight is set without a prompt. After the
            // |end| box closes, riz jumps with overrideanim held for one second and then cleared
            // before the next line.
            fight = true;
            StartCoroutine(MainManager.SetText("|align,right,true,2.25||end|", true, Vector3.zero, call.transform, call));
            while (MainManager.instance.message)
            {
                yield return null;
            }
            MainManager.PlaySound("Wam");
            riz.overrideanim = true;
            riz.overrridejump = true;
            riz.FaceTowards(MainManager.player.transform.position);
            riz.Jump();
            riz.animstate = 11;
            riz.Emoticon(MainManager.Emoticons.Exclamation);
            yield return sec;
            riz.overrideanim = false;
            StartCoroutine(MainManager.SetText(MainManager.map.dialogues[10], true, Vector3.zero, call.transform, call));
            while (MainManager.instance.message)
            {
                yield return null;
            }
        }
        if (fight)
        {
            StartCoroutine(BattleControl.StartBattle(new int[] { 97 }));
            yield return halfsec;
            while (MainManager.battle != null)
            {
                yield return null;
            }
            // flip is set for each party entity standing right of riz: x = 75 against 70 sets
            // true, and x = 65 sets false.
            for (int i = 0; i < MainManager.instance.playerdata.Length; i++)
            {
                MainManager.instance.playerdata[i].entity.flip = MainManager.instance.playerdata[i].entity.transform.position.x > riz.transform.position.x;
            }
            riz.animstate = 11;
            MainManager.ResetEntitySpeed(true);
            MainManager.SetCamera(riz.transform.position, 1f);
            yield return halfsec;
            MainManager.FadeOut();
            yield return sec;
            StartCoroutine(MainManager.SetText("|face,party,caller|" + MainManager.map.dialogues[9], true, Vector3.zero, call.transform, call));
            while (MainManager.instance.message)
            {
                yield return null;
            }
            // riz goes to layer 9, is marked alwaysactive and walks to (86, 0, -16). On arrival it
            // is destroyed along with the caller's box entity.
            riz.alwaysactive = true;
            riz.gameObject.layer = 9;
            riz.MoveTowards(new Vector3(86f, 0f, -16f));
            while (riz.forcemove)
            {
                yield return null;
            }
            Destroy(riz.gameObject);
            Destroy(box.gameObject);
            MainManager.ResetCamera();
            // Prize medal 19 and flags[509] record the win.
            MainManager.AddPrizeMedal(19);
            MainManager.instance.flags[509] = true;
        }
        else
        {
            // No fight: overridefollower is cleared, the camera is reset and the player is walked
            // to x = 66.5 before riz returns to animstate 0.
            MainManager.instance.overridefollower = false;
            MainManager.ResetCamera();
            MainManager.player.entity.MoveTowards(new Vector3(66.5f, 0f, -18f));
            while (MainManager.player.entity.forcemove)
            {
                yield return null;
            }
            riz.animstate = 0;
        }
        // The music reverts after either outcome.
        MainManager.ChangeMusic();
        yield return null;
        EndEvent();
    }
}
