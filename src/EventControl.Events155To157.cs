/*
 * Three EventControl coroutines that wait out each dialogue box by polling
 * MainManager.instance.message, read the player's choice from MainManager.instance.option, and
 * record progress in MainManager.instance.flags and flagvar before calling EndEvent. Event155
 * sells up to six items in a fixed order, one per talk, charging money before appending a giveitem
 * tag. Event156 does one of three things: plays a one-off map 1 cutscene that sinks and slides map
 * pieces, plays first-talk dialogue, or runs a multi-round hologram battle trial with checkpoints,
 * heals, rewards and payouts. Event157 is a short camera-and-party scene. MoveChompy and Chompy
 * wrap the map's optional chompy entity, which may be null.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using System;
public partial class EventControl : MonoBehaviour
{
    /// <summary>
    /// Shop coroutine on the calling entity call. The first talk only plays dialogue 53 and sets
    /// flag 152. Later talks offer the first item not yet bought, or close with a sold-out line.
    /// </summary>
    IEnumerator Event155()
    {
        // Waits for any dialogue already open to close, so the new SetText does not overlap it.
        while (MainManager.instance.message)
        {
            yield return null;
        }
        if (!MainManager.instance.flags[152])
        {
            MainManager.instance.StartCoroutine(MainManager.SetText(MainManager.map.dialogues[53], true, Vector3.zero, call.transform, call));
            MainManager.instance.flags[152] = true;
        }
        else
        {
            // Shared suffix for every offer line. It shows money and opens the map prompt, and
            // option 0 of that prompt is treated as the purchase below.
            string prompt = "|showmoney||prompt,map,2.5,2,-11,56,148,149|";
            // available counts the offers still open, checked in the same order as the sale
            // branches. Example: flags 153 and 154 unset and nothing else open gives 2.
            int available = 0;
            if (MainManager.instance.flags[406])
            {
                // Once flag 406 is set, the count is forced to -2 so the closing branch picks
                // dialogue 62 instead of 60.
                available = -2;
            }
            else
            {
                if (!MainManager.instance.flags[153])
                {
                    available += 1;
                }
                if (!MainManager.instance.flags[154])
                {
                    available += 1;
                }
                // Offers three and four need unlock flags 347 and 346. Without them they neither
                // count nor appear.
                if (!MainManager.instance.flags[155] && MainManager.instance.flags[347])
                {
                    available += 1;
                }
                if (!MainManager.instance.flags[156] && MainManager.instance.flags[346])
                {
                    available += 1;
                }
                if (!MainManager.instance.flags[399] && MainManager.instance.flags[349])
                {
                    available += 1;
                }
                if (!MainManager.instance.flags[406] && MainManager.instance.flags[349])
                {
                    available += 1;
                }
            }
            if (available > 0)
            {
                // afterline is the final giveitem field: 58 while more keys remain after this purchase,
                // 60 when this is the last one on offer.
                int afterline = available > 1 ? 58 : 60;
                // Only the first unbought offer in this chain is shown per talk. Each branch
                // checks money before deducting, so money never drops below zero here, and the
                // bought flag is set before the giveitem text runs.
                if (!MainManager.instance.flags[153])
                {
                    MainManager.instance.StartCoroutine(MainManager.SetText(MainManager.map.dialogues[54] + prompt, true, Vector3.zero, call.transform, call));
                    while (MainManager.instance.message)
                    {
                        yield return null;
                    }
                    // Any option other than 0 leaves flags and money untouched and falls through
                    // to the shared wait at the end.
                    if (MainManager.instance.option == 0)
                    {
                        if (MainManager.instance.money >= 100)
                        {
                            MainManager.instance.flags[153] = true;
                            MainManager.instance.money -= 100;
                            // The line is dialogue 55, a break, then giveitem with type 1, the
                            // item id and afterline. Example: buying the first offer with two open
                            // builds |giveitem,1,83,58|.
                            MainManager.instance.StartCoroutine(MainManager.SetText(MainManager.map.dialogues[55] + "|break||giveitem,1," + 83 + "," + (afterline) + "|", true, Vector3.zero, call.transform, call));
                        }
                        else
                        {
                            // Not enough money: only dialogue 57 plays, and the offer stays open
                            // for the next talk.
                            MainManager.instance.StartCoroutine(MainManager.SetText(MainManager.map.dialogues[57], true, Vector3.zero, call.transform, call));
                        }
                    }
                }
                else if (!MainManager.instance.flags[154])
                {
                    MainManager.instance.StartCoroutine(MainManager.SetText(MainManager.map.dialogues[59] + prompt, true, Vector3.zero, call.transform, call));
                    while (MainManager.instance.message)
                    {
                        yield return null;
                    }
                    if (MainManager.instance.option == 0)
                    {
                        if (MainManager.instance.money >= 100)
                        {
                            MainManager.instance.flags[154] = true;
                            MainManager.instance.money -= 100;
                            MainManager.instance.StartCoroutine(MainManager.SetText(MainManager.map.dialogues[55] + "|break||giveitem,1," + 84 + "," + (afterline) + "|", true, Vector3.zero, call.transform, call));
                        }
                        else
                        {
                            MainManager.instance.StartCoroutine(MainManager.SetText(MainManager.map.dialogues[57], true, Vector3.zero, call.transform, call));
                        }
                    }
                }
                else if (!MainManager.instance.flags[155] && MainManager.instance.flags[347])
                {
                    MainManager.instance.StartCoroutine(MainManager.SetText(MainManager.map.dialogues[61] + prompt, true, Vector3.zero, call.transform, call));
                    while (MainManager.instance.message)
                    {
                        yield return null;
                    }
                    if (MainManager.instance.option == 0)
                    {
                        // Prices are 150 here, 180 for the next offer, and 100 for the rest.
                        if (MainManager.instance.money >= 150)
                        {
                            MainManager.instance.flags[155] = true;
                            MainManager.instance.money -= 150;
                            MainManager.instance.StartCoroutine(MainManager.SetText(MainManager.map.dialogues[55] + "|break||giveitem,1,4," + (afterline) + "|", true, Vector3.zero, call.transform, call));
                        }
                        else
                        {
                            MainManager.instance.StartCoroutine(MainManager.SetText(MainManager.map.dialogues[57], true, Vector3.zero, call.transform, call));
                        }
                    }
                }
                else if (!MainManager.instance.flags[156] && MainManager.instance.flags[346])
                {
                    MainManager.instance.StartCoroutine(MainManager.SetText(MainManager.map.dialogues[63] + prompt, true, Vector3.zero, call.transform, call));
                    while (MainManager.instance.message)
                    {
                        yield return null;
                    }
                    if (MainManager.instance.option == 0)
                    {
                        if (MainManager.instance.money >= 180)
                        {
                            MainManager.instance.flags[156] = true;
                            MainManager.instance.money -= 180;
                            MainManager.instance.StartCoroutine(MainManager.SetText(MainManager.map.dialogues[55] + "|break||giveitem,1,5," + (afterline) + "|", true, Vector3.zero, call.transform, call));
                        }
                        else
                        {
                            MainManager.instance.StartCoroutine(MainManager.SetText(MainManager.map.dialogues[57], true, Vector3.zero, call.transform, call));
                        }
                    }
                }
                else if (!MainManager.instance.flags[399])
                {
                    // The fifth and sixth offers reuse the texts and item ids of the first two,
                    // but record the purchase in flags 399 and 406.
                    MainManager.instance.StartCoroutine(MainManager.SetText(MainManager.map.dialogues[54] + prompt, true, Vector3.zero, call.transform, call));
                    while (MainManager.instance.message)
                    {
                        yield return null;
                    }
                    if (MainManager.instance.option == 0)
                    {
                        if (MainManager.instance.money >= 100)
                        {
                            MainManager.instance.flags[399] = true;
                            MainManager.instance.money -= 100;
                            MainManager.instance.StartCoroutine(MainManager.SetText(MainManager.map.dialogues[55] + "|break||giveitem,1," + 83 + "," + (afterline) + "|", true, Vector3.zero, call.transform, call));
                        }
                        else
                        {
                            MainManager.instance.StartCoroutine(MainManager.SetText(MainManager.map.dialogues[57], true, Vector3.zero, call.transform, call));
                        }
                    }
                }
                else if (!MainManager.instance.flags[406])
                {
                    MainManager.instance.StartCoroutine(MainManager.SetText(MainManager.map.dialogues[59] + prompt, true, Vector3.zero, call.transform, call));
                    while (MainManager.instance.message)
                    {
                        yield return null;
                    }
                    if (MainManager.instance.option == 0)
                    {
                        if (MainManager.instance.money >= 100)
                        {
                            MainManager.instance.flags[406] = true;
                            MainManager.instance.money -= 100;
                            MainManager.instance.StartCoroutine(MainManager.SetText(MainManager.map.dialogues[55] + "|break||giveitem,1," + 84 + "," + (afterline) + "|", true, Vector3.zero, call.transform, call));
                        }
                        else
                        {
                            MainManager.instance.StartCoroutine(MainManager.SetText(MainManager.map.dialogues[57], true, Vector3.zero, call.transform, call));
                        }
                    }
                }
            }
            else
            {
                // Reached when no offer is open: -2 (flag 406 set) shows dialogue 62, and 0 shows
                // 60.
                MainManager.instance.StartCoroutine(MainManager.SetText(MainManager.map.dialogues[available == -2 ? 62 : 60], true, Vector3.zero, call.transform, call));
            }
        }
        // Shared tail: waits for whichever line the chosen branch opened, then one more frame
        // before EndEvent.
        while (MainManager.instance.message)
        {
            yield return null;
        }
        yield return null;
        EndEvent();
    }
    /// <summary>
    /// Picks one of three paths. On map id 1 it plays a one-off cutscene. Otherwise it plays
    /// first-talk dialogue guarded by flag 412, and after that the trial.
    /// </summary>
    IEnumerator Event156()
    {
        // Party entities are fetched once and reused by every path. The cutscene reads p[0], so it
        // expects at least one member.
        EntityControl[] p = MainManager.GetPartyEntities();
        while (MainManager.instance.message)
        {
            yield return null;
        }
        if (call.mapid == 1)
        {
            // Children 1, 2 and 3 of the map. pieces[0] sinks first, then pieces[1] and pieces[2]
            // slide together.
            Transform[] pieces = MainManager.map.GetChilds(1, 2, 3);
            MainManager.instance.camtarget = null;
            MainManager.instance.camtargetpos = null;
            ParticleSystem[] part = new ParticleSystem[] { pieces[0].GetChild(0).GetComponent<ParticleSystem>(), pieces[1].GetChild(0).GetComponent<ParticleSystem>(), pieces[2].GetChild(0).GetComponent<ParticleSystem>() };
            // Each piece's first child particle system is unparented, so it stays in place while
            // the pieces move and is not destroyed along with pieces[0]. Each is later passed to
            // DestroyTemp with 2.
            for (int a = 0; a < part.Length; a++)
            {
                part[a].transform.parent = null;
            }
            // The sprite is parented to pieces[0], so it sinks with it and is destroyed with it.
            SpriteRenderer s = MainManager.NewSpriteObject("key", new Vector3(0, 0, 2.35f), new Vector3(90, 0), pieces[0], MainManager.itemsprites[0, 109], MainManager.spritemat);
            s.transform.localScale = Vector3.one * 1.5f;
            MainManager.PlaySound("Click2");
            yield return new WaitForSeconds(1.5f);
            MainManager.ShakeScreen(0.1f, -1);
            MainManager.PlaySound("Rumble", -1, 1, 1, true);
            part[0].Play();
            // The looping rumble's id is taken right after PlaySound, so StopSound ends exactly
            // that sound once the piece has sunk.
            int la = MainManager.lastsoundid;
            MainManager.FadeMusic(0.035f);
            for (int a = 0; a < p.Length; a++)
            {
                p[a].Emoticon(MainManager.Emoticons.Exclamation);
                p[a].backsprite = false;
            }
            // Waits for the first member's emoticon to finish, then every member (and the chompy
            // if present) steps 4 units back on z.
            while (p[0].emoticoncooldown > 0)
            {
                yield return null;
            }
            for (int a = 0; a < p.Length; a++)
            {
                p[a].MoveTowards(0, -4);
            }
            if (MainManager.map.chompy != null)
            {
                MainManager.map.chompy.MoveTowards(0, -4);
            }
            while (!MainManager.PartyIsNotMoving())
            {
                yield return null;
            }
            // time starts at 0 and grows by TieFramerate(1) per frame. The loop runs while time is
            // below max + 1, so the last pass has time / max of at least 1 and Mathf.Lerp leaves
            // the piece at y = -5.
            float time = 0;
            float max = 120;
            MainManager.SetCamera(null, new Vector3(0, 0.5f, 3), 0.015f);
            do
            {
                pieces[0].transform.position = new Vector3(pieces[0].transform.position.x, Mathf.Lerp(0, -5, time / max), pieces[0].transform.position.z);
                time += MainManager.TieFramerate(1);
                yield return null;
            }
            while (time < max + 1);
            MainManager.DestroyTemp(part[0].gameObject, 2);
            MainManager.screenshake = Vector3.zero;
            MainManager.StopSound(la);
            yield return new WaitForSeconds(0.85f);
            Destroy(pieces[0].gameObject);
            MainManager.ShakeScreen(0.3f, -1);
            MainManager.PlaySound("Rumble", -1, 1.1f, 1, true);
            la = MainManager.lastsoundid;
            part[1].Play();
            part[2].Play();
            yield return new WaitForSeconds(0.35f);
            MainManager.ShakeScreen(0.1f, -1);
            time = 0;
            // Second slide over 280 ticks at the same rate: pieces[1] moves local z from 16.4 to
            // 10.4, and pieces[2] from -4 to 0.
            max = 280;
            do
            {
                for (int a = 1; a <= 2; a++)
                {
                    pieces[a].transform.localPosition = new Vector3(pieces[a].transform.localPosition.x, pieces[a].transform.localPosition.y, Mathf.Lerp(a == 1 ? 16.4f : -4, a == 1 ? 10.4f : 0, time / max));
                }
                time += MainManager.TieFramerate(1);
                yield return null;
            }
            while (time < max + 1);
            MainManager.DestroyTemp(part[1].gameObject, 2);
            MainManager.DestroyTemp(part[2].gameObject, 2);
            MainManager.StopSound(la);
            MainManager.PlaySound("ThudRocks");
            MainManager.ShakeScreen(0.2f, 0.85f);
            yield return new WaitForSeconds(1.5f);
            // Entities 4, 8 and 9. e[0] blinks: passes a = 0 and 2 put it at y 1.5, and a = 1 and
            // 3 at y -5, each for 0.2 s. Afterwards it is left at 1.5.
            EntityControl[] e = MainManager.GetEntities(4, 8, 9);
            for (int a = 0; a < 4; a++)
            {
                e[0].transform.position = new Vector3(e[0].transform.position.x, a % 2 == 0 ? 1.5f : -5, e[0].transform.position.z);
                yield return new WaitForSeconds(0.2f);
            }
            e[0].transform.position = new Vector3(e[0].transform.position.x, 1.5f, e[0].transform.position.z);
            // e[1] and e[2] are activated, kept always active and dropped to y 0.
            for (int a = 1; a <= 2; a++)
            {
                e[a].gameObject.SetActive(true);
                e[a].alwaysactive = true;
                e[a].SetPosition(new Vector3(e[a].transform.position.x, 0, e[a].transform.position.z));
            }
            yield return new WaitForSeconds(0.6f);
            MainManager.ResetCamera();
            MainManager.ChangeMusic();
            for (int a = 0; a < p.Length; a++)
            {
                // Members step to z offsets -0.2, -0.3, -0.4 and so on, by index.
                p[a].MoveTowards(new Vector3(0, 0, -0.2f - (a * 0.1f)));
            }
            while (!MainManager.PartyIsNotMoving())
            {
                yield return null;
            }
            // The two colliders under pieces[2] are enabled only after the slide and the party's
            // step. Then the caller object is destroyed and flags[0x19B] is set.
            pieces[2].GetChild(1).GetComponent<BoxCollider>().enabled = true;
            pieces[2].GetChild(2).GetComponent<BoxCollider>().enabled = true;
            Destroy(call.gameObject);
            MainManager.instance.flags[0x19B] = true;
        }
        else if (!MainManager.instance.flags[412])
        {
            // First talk off map 1: dialogue 7 plays once, then flag 412 routes later talks to the
            // trial.
            MainManager.instance.StartCoroutine(MainManager.SetText(MainManager.map.dialogues[7], true, Vector3.zero, call.transform, call));
            while (MainManager.instance.message)
            {
                yield return null;
            }
            MainManager.instance.flags[412] = true;
        }
        else
        {
            // Trial entry prompt. Option 0 starts the run, and any other option goes straight to
            // EndEvent.
            MainManager.instance.StartCoroutine(MainManager.SetText("|call,9|" + MainManager.map.dialogues[17] + "|prompt,map,2.5,4,26,22,23,24,18,20,21,19|", true, Vector3.zero, call.transform, call));
            while (MainManager.instance.message)
            {
                yield return null;
            }
            if (MainManager.instance.option == 0)
            {
                bool randommode = false;
                // flagvar[38] counts full clears and is raised in case 3 below. Only after at
                // least one clear does a mode prompt appear, where option 1 selects random
                // enemies.
                if (MainManager.instance.flagvar[38] > 0)
                {
                    MainManager.instance.StartCoroutine(MainManager.SetText("|call,9|" + MainManager.map.dialogues[44] + "|prompt,map,0,2,-11,-11,45,46,none|", true, Vector3.zero, call.transform, call));
                    while (MainManager.instance.message)
                    {
                        yield return null;
                    }
                    randommode = MainManager.instance.option == 1;
                }
                // flagvar[43] counts trial starts. flags[162] stays true for the whole run and is
                // cleared at the end.
                MainManager.instance.flagvar[43]++;
                MainManager.instance.flags[162] = true;
                // Each line of the Data/Trials text is one round, a comma-separated list of enemy
                // ids. The line count fixes the number of rounds in both modes.
                string[] tdata = Resources.Load<TextAsset>("Data/Trials").ToString().Split('\n');
                // In fixed mode, slot a reads line order[a], so GradualFill decides which line is
                // played in which slot.
                int[] order = MainManager.GradualFill(tdata.Length);
                int[][] data = new int[tdata.Length][];
                if (!randommode)
                {
                    for (int a = 0; a < tdata.Length; a++)
                    {
                        string[] dt = tdata[order[a]].Split(',');
                        data[a] = new int[dt.Length];
                        for (int b = 0; b < data[a].Length; b++)
                        {
                            data[a][b] = Convert.ToInt32(dt[b]);
                        }
                    }
                }
                else
                {
                    for (int a = 0; a < tdata.Length; a++)
                    {
                        // Random mode keeps only the round count. The group size grows with
                        // progress: the last round has 4; otherwise a fraction a / length above
                        // 0.66 gives 4, above 0.33 gives 3, and anything else gives 2. With 30
                        // lines, slots 0 to 9 get 2 enemies, 10 to 19 get 3 (10/30 is 0.333), and
                        // 20 to 29 get 4.
                        data[a] = new int[a == tdata.Length - 1 ? 4 : (a / (float)tdata.Length) > 0.33f ? ((a / (float)tdata.Length) > 0.66f ? 4 : 3) : 2];
                        for (int b = 0; b < data[a].Length; b++)
                        {
                            data[a][b] = GetRandomEnemy();
                        }
                    }
                }
                call.entity.ForceMove(new Vector3(0, 1.5f, 14), 30);
                call.entity.flip = true;
                EntityControl c = Chompy();
                // The inventory string is taken before any battle and passed back to
                // InventoryFromString when the run ends.
                string it = MainManager.GetItemString();
                MainManager.SetCamera(new Vector3(0, 1f, 10), 0.035f);
                MoveParty(new Vector3[] { new Vector3(-2.7f, 1.5f, 9), new Vector3(-4, 1.5f, 9.5f), new Vector3(-4.85f, 1.5f, 9.15f), new Vector3(-5.45f, 1.5f, 8.4f) });
                for (int a = 0; a < p.Length; a++)
                {
                    p[a].forcejump = true;
                }
                if (c != null)
                {
                    c.forcejump = true;
                }
                // Waits for the party, the chompy if present, and the caller's forced move all to
                // finish.
                while (!(MainManager.PartyIsNotMoving() && (c != null ? !c.forcemove : true) && call.entity.forcemoving == null))
                {
                    yield return null;
                }
                for (int a = 0; a < p.Length; a++)
                {
                    p[a].flip = true;
                    p[a].animstate = 13;
                }
                if (c != null)
                {
                    c.flip = true;
                }
                yield return halfsec;
                // Run state. stop is the exit reason (-1 none, 1 quit, 2 lost, 3 cleared). streak
                // is the current round index, heal the heals left, and checkpoint the index into
                // the three reward tables.
                int stop = -1;
                int streak = 0;
                int heal = 2;
                int checkpoint = 0;
                // rewards, rewardflags and itemtype line up by checkpoint, so checkpoint 0 uses
                // rewards[0], rewardflags[0] and itemtype[0]. Entries with type 0 reveal an NPC
                // instead of calling GiveItem.
                int[] rewards = new int[] { 0x4d, 0x79, 0x32, 0x19, 0xb9 };
                int[] rewardflags = new int[] { 0x1f7, 0x1f8, 0x1f9, 0x1fa, 0x2a1 };
                int[] itemtype = new int[] { 0, 0, 2, 2, 1 };
                for (streak = 0; streak < data.Length; streak++)
                {
                    // icemap is true only for round index 20 and is reset on every other round.
                    MainManager.map.icemap = streak == 20;
                    EntityControl[] en = new EntityControl[data[streak].Length];
                    MainManager.PlaySound("CoTHolo1");
                    for (int a = 0; a < data[streak].Length; a++)
                    {
                        // Holograms of the round's enemies are built from their battle entities,
                        // parked at y 999 and kept out of battle. Unknown ones are painted black,
                        // and RefreshCOT is invoked on them after 0.1 s.
                        en[a] = MainManager.GetEnemyData(data[streak][a], true).battleentity;
                        en[a].transform.position = new Vector3(0, 999);
                        en[a].hologram = true;
                        en[a].battle = false;
                        if (en[a].cotunknown)
                        {
                            en[a].sprite.color = Color.black;
                            en[a].Invoke("RefreshCOT", 0.1f);
                        }
                        // Extra enemies are parented to en[0], so moving en[0] moves the group.
                        // Member a sits 1.25a to the right, with z at +0.5 for odd a and -0.5 for
                        // even a.
                        if (a > 0)
                        {
                            en[a].transform.parent = en[0].transform;
                            en[a].transform.localPosition = new Vector3(1 * (a * 1.25f), 0, 0.5f * (a % 2 == 0 ? -1 : 1));
                        }
                        else
                        {
                            en[a].transform.parent = MainManager.map.transform;
                        }
                    }
                    yield return null;
                    for (int a = 0; a < en.Length; a++)
                    {
                        Destroy(en[a].hpbar.gameObject);
                    }
                    // Blink in: even passes park the group at y 999, and odd passes show it at
                    // (1.2, 1.5, 9). Six passes end on a shown frame.
                    for (int a = 0; a < 6; a++)
                    {
                        en[0].transform.position = new Vector3(a % 2 == 0 ? 0 : 1.2f, a % 2 == 0 ? 999 : 1.5f, a % 2 == 0 ? 0 : 9);
                        yield return quartersec;
                    }
                    yield return quartersec;
                    // Round banner. streak + 1 + "" adds before concatenating, so streak 0 shows
                    // 1. @VAR2@ is the total round count.
                    MainManager.instance.StartCoroutine(MainManager.SetText("|call,9|" + MainManager.map.dialogues[27].Replace("@VAR@", streak + 1 + "").Replace("@VAR2@", data.Length + ""), true, Vector3.zero, call.transform, call));
                    while (MainManager.instance.message)
                    {
                        yield return null;
                    }
                    MainManager.battlelossevent = true;
                    // battlelossevent is set before each battle and cleared only after the walk
                    // back. Rounds with an index above half the count use Battle6; with 30 rounds
                    // that is index 16 onward.
                    StartCoroutine(BattleControl.StartBattle(data[streak], -1, -1, streak > data.Length / 2 ? "Battle6" : "Battle0"));
                    yield return sec;
                    while (MainManager.battle != null)
                    {
                        yield return null;
                    }
                    MainManager.ResetEntitySpeed(true);
                    MainManager.SetCamera(new Vector3(0, 1, 10), 1);
                    for (int a = 0; a < p.Length; a++)
                    {
                        p[a].flip = true;
                        // Party pose after the battle: animstate 13 on a win, 17 on a loss.
                        p[a].animstate = MainManager.battleresult ? 13 : 17;
                    }
                    yield return null;
                    MainManager.FadeOut();
                    yield return sec;
                    MainManager.PlaySound("CoTHolo2");
                    // Blink out: five passes end on a hidden frame. Then en[0] is destroyed,
                    // taking its parented members with it.
                    for (int a = 0; a < 5; a++)
                    {
                        en[0].transform.position = new Vector3(a % 2 == 0 ? 0 : 1.2f, a % 2 == 0 ? 999 : 1.5f, a % 2 == 0 ? 0 : 9);
                        yield return quartersec;
                    }
                    yield return quartersec;
                    Destroy(en[0].gameObject);
                    // A won round whose number is a multiple of 10 (index 9, 19, 29) is a
                    // checkpoint. A loss always falls to the else branch, so it ends the run with
                    // stop 2 even on a checkpoint round.
                    if (MainManager.battleresult && (streak + 1) % 10 == 0)
                    {
                        // Checkpoint on the second-to-last round: no reward, only the rest prompt,
                        // which has a trailing none entry.
                        if (streak + 2 == data.Length)
                        {
                            // flagvar[0] carries the heals left into the prompt. With heals left,
                            // option 1 heals and option 2 quits; with none, the prompt is yes/no
                            // and option 1 quits. Any other choice continues.
                            MainManager.instance.flagvar[0] = heal;
                            MainManager.instance.StartCoroutine(MainManager.SetText("|call,9|" + MainManager.map.dialogues[48] + (heal > 0 ? "|prompt,map,0,3,-11,36,-11,37,38,39,0,none|" : "|prompt,yesno,-11,-11,none|"), true, Vector3.zero, call.transform, call));
                            while (MainManager.instance.message)
                            {
                                yield return null;
                            }
                            if (heal > 0 && MainManager.instance.option == 2 || heal == 0 && MainManager.instance.option == 1)
                            {
                                stop = 1;
                                break;
                            }
                            else if (heal > 0 && MainManager.instance.option == 1)
                            {
                                heal--;
                                MainManager.Heal();
                                yield return sec;
                            }
                        }
                        else if (streak + 1 == data.Length)
                        {
                            // Reached only when the last round is itself a checkpoint, so the
                            // round count is a multiple of 10.
                            stop = 3;
                            break;
                        }
                        else
                        {
                            // Remaining rounds are data.Length - streak - 1; with 30 rounds, after
                            // index 9 it shows 20.
                            MainManager.instance.StartCoroutine(MainManager.SetText("|call,9|" + MainManager.map.dialogues[28].Replace("@VAR@", (data.Length - streak - 1) + ""), true, Vector3.zero, call.transform, call));
                            while (MainManager.instance.message)
                            {
                                yield return null;
                            }
                            // First time at this checkpoint: type 0 shows dialogue 40 and drops
                            // entity 10 + checkpoint to y 0, while other types show dialogue 31
                            // and call GiveItem with the listed reward. The flag then blocks
                            // repeats.
                            if (!MainManager.instance.flags[rewardflags[checkpoint]])
                            {
                                MainManager.instance.StartCoroutine(MainManager.SetText("|call,9|" + MainManager.map.dialogues[itemtype[checkpoint] == 0 ? 40 : 31], true, Vector3.zero, call.transform, call));
                                while (MainManager.instance.message)
                                {
                                    yield return null;
                                }
                                if (itemtype[checkpoint] == 0)
                                {
                                    EntityControl rewardnpc = MainManager.GetEntity(10 + checkpoint);
                                    rewardnpc.SetPosition(new Vector3(rewardnpc.transform.position.x, 0, rewardnpc.transform.position.z));
                                }
                                else
                                {
                                    GiveItem(itemtype[checkpoint], rewards[checkpoint]);
                                }
                                MainManager.instance.flags[rewardflags[checkpoint]] = true;
                            }
                            else
                            {
                                // Repeat visit: dialogue 31 plus a type -1 giveitem of 10 ×
                                // (checkpoint + 1), so 10 at the first checkpoint and 20 at the
                                // second.
                                MainManager.instance.StartCoroutine(MainManager.SetText("|call,9|" + MainManager.map.dialogues[31] + "|break||giveitem,-1,"+(10*(checkpoint+1))+",-11|", true, Vector3.zero, call.transform, call));
                            }
                            while (MainManager.instance.message)
                            {
                                yield return null;
                            }
                            MainManager.instance.flagvar[0] = heal;
                            MainManager.instance.StartCoroutine(MainManager.SetText("|call,9|" + MainManager.map.dialogues[29] + (heal > 0 ? "|prompt,map,0,3,-11,36,-11,37,38,39,0|" : "|prompt,yesno,-11,-11|"), true, Vector3.zero, call.transform, call));
                            while (MainManager.instance.message)
                            {
                                yield return null;
                            }
                            if (heal > 0 && MainManager.instance.option == 2 || heal == 0 && MainManager.instance.option == 1)
                            {
                                stop = 1;
                                break;
                            }
                            else if (heal > 0 && MainManager.instance.option == 1)
                            {
                                heal--;
                                MainManager.Heal();
                                yield return sec;
                            }
                        }
                        // checkpoint rises after every checkpoint round that does not end the run,
                        // including the second-to-last one.
                        checkpoint++;
                    }
                    else
                    {
                        // Non-checkpoint round: a loss sets stop 2 and leaves the loop, and a win
                        // plays dialogue 35 and goes on.
                        if (!MainManager.battleresult)
                        {
                            stop = 2;
                            break;
                        }
                        MainManager.instance.StartCoroutine(MainManager.SetText("|call,9|" + MainManager.map.dialogues[35], true, Vector3.zero, call.transform, call));
                        while (MainManager.instance.message)
                        {
                            yield return null;
                        }
                    }
                }
                switch (stop)
                {
                    case 0:
                        MainManager.instance.StartCoroutine(MainManager.SetText("|call,9|" + MainManager.map.dialogues[30], true, Vector3.zero, call.transform, call));
                        while (MainManager.instance.message)
                        {
                            yield return null;
                        }
                        break;
                    case 1:
                    case 2:
                        // Quitting or losing resets flagvar[39], which case 3 raises by one per
                        // full clear.
                        MainManager.instance.flagvar[39] = 0;
                        MainManager.instance.StartCoroutine(MainManager.SetText("|call,9|" + MainManager.map.dialogues[33], true, Vector3.zero, call.transform, call));
                        while (MainManager.instance.message)
                        {
                            yield return null;
                        }
                        break;
                    case 3:
                        // If this checkpoint's flag is unset, dialogue 41 gives
                        // rewards[checkpoint] with the type taken from the last itemtype entry.
                        // Otherwise dialogue 43 gives a type -1 amount of floor(streak × 6.5); for
                        // example, streak 29 gives 188.
                        if (!MainManager.instance.flags[rewardflags[checkpoint]])
                        {
                            MainManager.instance.StartCoroutine(MainManager.SetText("|call,9|" + MainManager.map.dialogues[41] + "|break||giveitem," + itemtype[itemtype.Length - 1] + "," + rewards[checkpoint] + ",42|", true, Vector3.zero, call.transform, call));
                        }
                        else
                        {
                            MainManager.instance.StartCoroutine(MainManager.SetText("|call,9|" + MainManager.map.dialogues[43] + "|break||giveitem,-1," + Mathf.FloorToInt(streak * 6.5f) + ",32|", true, Vector3.zero, call.transform, call));
                        }
                        while (MainManager.instance.message)
                        {
                            yield return null;
                        }
                        // Dialogue 47 plays only on the first full clear, before flagvar[38] is
                        // raised.
                        if (MainManager.instance.flagvar[38] == 0)
                        {
                            MainManager.instance.StartCoroutine(MainManager.SetText("|call,9|" + MainManager.map.dialogues[47], true, Vector3.zero, call.transform, call));
                            while (MainManager.instance.message)
                            {
                                yield return null;
                            }
                        }
                        MainManager.instance.flagvar[39]++;
                        MainManager.instance.flagvar[38]++;
                        MainManager.instance.flags[rewardflags[checkpoint]] = true;
                        break;
                }
                // Cleared runs (stop 3) skip this. Others show dialogue 32 below index 10 and 34
                // from index 10 on. A payout follows only above index 10: floor(streak × 5.5)
                // after quitting, streak × 4 otherwise. Quitting at index 19 gives 104, and losing
                // at index 15 gives 60.
                if (stop == 0 || stop == 1 || stop == 2 || stop == 500)
                {
                    MainManager.instance.StartCoroutine(MainManager.SetText("|call,9|" + MainManager.map.dialogues[streak < 10 ? 32 : 34] + (streak > 10 ? "|break||giveitem,-1," + Mathf.FloorToInt(stop == 1 ? streak * 5.5f : streak * 4) + ",32|" : string.Empty), true, Vector3.zero, call.transform, call));
                    while (MainManager.instance.message)
                    {
                        yield return null;
                    }
                }
                // PartyMover walks the party back in temproutine while the caller is locked and
                // forced to its start position. The loop waits until temproutine is null and the
                // caller has stopped.
                temproutine = StartCoroutine(PartyMover(false));
                call.entity.LockRigid();
                call.entity.ForceMove(call.entity.startpos.Value, 30);
                while (temproutine != null || call.entity.forcemoving != null)
                {
                    yield return null;
                }
                // Cleanup after the walk: the loss flag is cleared, camera and music are reset,
                // flag 162 is cleared, and the inventory is rebuilt from the saved string.
                MainManager.battlelossevent = false;
                MainManager.ResetCamera();
                MainManager.ChangeMusic();
                MainManager.instance.flags[162] = false;
                MainManager.InventoryFromString(it, 0, false);
            }
        }
        yield return null;
        EndEvent();
    }
    /// <summary>
    /// Moves the map's chompy toward pos, and does nothing on maps without one.
    /// </summary>
    void MoveChompy(Vector3 pos)
    {
        if (MainManager.map.chompy != null)
        {
            MainManager.map.chompy.MoveTowards(pos);
        }
    }
    /// <summary>
    /// Returns the map's chompy, which is null on maps without one, so callers here check it first.
    /// </summary>
    EntityControl Chompy()
    {
        return MainManager.map.chompy;
    }
    /// <summary>
    /// Pans the camera to (9, 0, -2), walks the party to four fixed spots, and turns everyone the
    /// same way before dialogue 1.
    /// </summary>
    IEnumerator Event157()
    {
        EntityControl[] p = MainManager.GetPartyEntities();
        MainManager.SetCamera(null, new Vector3(9, 0, -2), 0.03f);
        yield return new WaitForSeconds(0.65f);
        MoveParty(new Vector3[]
        {
           new Vector3(6, 0, -2),
           new Vector3(4.7f, 0, -1.55f),
           new Vector3(7.2f, 0, -1.25f),
           new Vector3(3.8f, 0, -2.25f),
        });
        while (!MainManager.PartyIsNotMoving())
        {
            yield return null;
        }
        // The chompy's forced move is waited on as its own step before it is flipped.
        if (Chompy() != null)
        {
            while (Chompy().forcemove)
            {
                yield return null;
            }
            Chompy().flip = true;
        }
        for (int a = 0; a < p.Length; a++)
        {
            p[a].flip = true;
            p[a].backsprite = false;
        }
        yield return new WaitForSeconds(0.75f);
        // Passes no transform and no caller, unlike the other SetText calls in this document.
        MainManager.instance.StartCoroutine(MainManager.SetText(MainManager.map.dialogues[1], true, Vector3.zero, null, null));
        while (MainManager.instance.message)
        {
            yield return null;
        }
        MainManager.ResetCamera();
        // Flag 416 is set only after the dialogue closes and the camera is reset.
        MainManager.instance.flags[416] = true;
        yield return null;
        EndEvent();
    }
}
