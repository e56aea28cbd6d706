/*
 * Runs three scripted event coroutines of the partial EventControl class. They share the
 * MainManager state and wait on dialogue by polling instance.message. Event204 plays the credits:
 * it hides the map and party, loads the credits prefab and the text, then runs a frame loop that
 * advances one counter, time. That counter drives the scenery pan, the background changes and the
 * text scroll, and the player can toggle fast-forward during it. Afterwards Event204 either loads
 * map 9 for an epilogue or restores the map it hid. Event205 asks a yes/no question and on one
 * answer stages a crowd ceremony that hands over to Event204. Event206 resets the party's
 * animation state and shows one dialogue line.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public partial class EventControl : MonoBehaviour
{

    private IEnumerator Event204()
    {
        // The event fades the screen and waits one second itself only when call is set.
        if (call != null)
        {
            MainManager.FadeIn();
            yield return sec;
        }

        // Saves the current map limits so that the call branch near the end can hand them back to
        // ReturnMapLimits.
        Vector3[] ml = SaveMapLimits(true);

        MainManager.SetCamera(new Vector3(0f, -1.25f));
        yield return null;

        // Frees garbage and unused assets before the large credits prefab and textures are loaded.
        GC.Collect();
        Resources.UnloadUnusedAssets();

        Transform[] credits = null;
        // credits[0] is the prefab root and credits[k] is its child k-1 in order, so the code
        // below needs the root to have at least seven direct children.
        var main = (Instantiate(Resources.Load("Prefabs/CreditsModels")) as GameObject).transform;
        List<Transform> t = new List<Transform> {main};
        for (int i = 0; i < main.childCount; i++)
        {
            t.Add(main.GetChild(i));
        }
        credits = t.ToArray();

        Sprite[] bspr = Resources.LoadAll<Sprite>("Sprites/GUI/title"+MainManager.languageid);
        // Falls back to the language-0 title sprites when none exist for the current language.
        if (bspr == null || bspr.Length == 0) bspr = Resources.LoadAll<Sprite>("Sprites/GUI/title0");
        GameObject.FindGameObjectWithTag("Tent").GetComponent<SpriteRenderer>().sprite = bspr[0];
        yield return null;

        float time = 0f;
        // time counts from 0 up to 3 * max (27000); the progress ratio time / max therefore runs
        // from 0 to 3 and drives every stage of the loop.
        float max = 9000f;

        var back = new[] {credits[3].GetComponent<Renderer>(), credits[4].GetComponent<Renderer>()};
        // The stage changes below use textures 0 to 5, so this folder must hold at least six
        // textures.
        Texture[] groundtex = Resources.LoadAll<Texture>("Sprites/Objects/creditground/");
        back[0].material.mainTexture = groundtex[0];
        back[1].material.mainTexture = groundtex[1];
        var clouds = credits[5].GetComponentsInChildren<Renderer>();


        // The map and the party entities stay hidden for the whole sequence and are re-enabled
        // after the loop.
        MainManager.map.gameObject.SetActive(false);
        var animmods = main.GetComponentsInChildren<StaticModelAnim>();
        for (int i = 0; i < MainManager.instance.playerdata.Length; i++)
        {
            MainManager.instance.playerdata[i].entity.gameObject.SetActive(false);
        }

        // Remembers the player's outline setting so it can be restored once the credits finish.
        int outline = MainManager.enableoutline;
        MainManager.enableoutline = 1;
        MainManager.UpdateOutlines();
        var charactersmodels = credits[6].GetChild(0).GetComponentsInChildren<SpriteRenderer>();
        List<SpriteRenderer> sortedmodels = new List<SpriteRenderer>();
        sortedmodels.AddRange(charactersmodels);
        // Keeps the first four renderers at the front in their original order and sorts only the
        // rest by world x. Removing four and then inserting indexes 3, 2, 1, 0 each at position 0
        // gives back the order 0, 1, 2, 3. This needs at least four renderers.
        for (int i = 0; i < 4; i++)
        {
            sortedmodels.RemoveAt(0);
        }
        sortedmodels = sortedmodels.OrderBy(x => x.transform.position.x).ToList();
        for (int i = 0; i < 4; i++)
        {
            sortedmodels.Insert(0, charactersmodels[3-i]);
        }
        charactersmodels = sortedmodels.ToArray();


        Vector3[] modelstartpos = new Vector3[charactersmodels.Length];
        // Moves the party object up to the parent of credits[6], so later changes to
        // credits[6].localPosition no longer carry it along.
        var party = credits[6].GetChild(0).GetChild(0);
        party.parent = credits[6].parent;
        // Model 3 is shown only when the current map has a chompy.
        charactersmodels[3].gameObject.SetActive(MainManager.map.chompy != null);
        for (int i = 0; i < charactersmodels.Length; i++)
        {
            modelstartpos[i] = charactersmodels[i].transform.localPosition;
            // Models after the first four are tinted 90% of the way from black to white, which
            // darkens them slightly.
            if (i > 3)
            {
                charactersmodels[i].color = Color.Lerp(Color.black, Color.white, 0.9f);
            }
        }


        String[] lines = Resources.Load<TextAsset>("Data/Dialogues" + MainManager.languageid + "/Credits").ToString()
            .Split('\n');
        Material fm = Resources.Load<Material>("Materials/CreditFont");
        // Splits the credits into text meshes of 35 lines each. For example, 80 lines give
        // CeilToInt(80 / 35) = 3 meshes, and the third holds 10 lines. Each mesh sits 36.5 units
        // below the previous one.
        for (int i = 0; i < Mathf.CeilToInt(lines.Length / 35f); i++)
        {


            TextMesh m = MainManager.GetEmptyLetter();
            m.transform.parent = credits[7];
            m.font = MainManager.fonts[0];
            m.color = Color.white;
            m.anchor = TextAnchor.UpperLeft;
            m.richText = true;
            m.transform.localEulerAngles = Vector3.zero;
            var r = m.GetComponent<MeshRenderer>();
            r.material = fm;
            r.material.color = Color.white;
            r.sortingOrder = 20;
            m.transform.localScale = new Vector3(0.075f, 0.09f);
            m.transform.localPosition = new Vector3(-4.5f, -8f + i * -36.5f);

            for (int e = 0; e < 35; e++)
            {
                // This guard stops the last, partial chunk from reading past the end of lines.
                if (e + 35 * i < lines.Length)
                {
                    m.text += lines[e + 35 * i] + "\n";
                }
            }
        }

        Sprite[] logosprites = Resources.LoadAll<Sprite>("Sprites/GUI/logo");
        // The logo sprites are stacked below the text, starting at y -870 and each 7.5 units lower
        // than the last.
        for (int i = 0; i < logosprites.Length; i++)
        {
            MainManager.NewUIObject("logo" + i, credits[7], new Vector3(0f, -870f - i * 7.5f), Vector3.one * 0.9f,
                logosprites[i], 20);
        }

        // multi slows both the model animations and the advance of time. speed is the fast-forward
        // factor, which is either 1 or 50.
        float multi = 0.6f;
        float speed = 1f;

        for (int i = 0; i < animmods.Length; i++)
        {
            animmods[i].speed *= multi;
        }

        yield return null;
        MainManager.ChangeMusic("Credits");
        yield return null;
        MainManager.music[0].loop = false;
        MainManager.FadeOut(0.01f);

        Vector3 startpos = credits[6].localPosition;
        // tpos is startpos with its x multiplied by 6. Because the loop uses LerpUnclamped with a
        // ratio up to 3, x keeps growing past tpos: for a start x of s, it reaches s + 3 * (6s -
        // s) = 16s.
        Vector3 tpos = MainManager.MultiplyVector(startpos, new Vector3(6, 1, 1));
        // bendangle holds a 180 degree yaw that models passed by the leader turn toward.
        Vector3 bendangle = new Vector3(0f, 180);

        int area = 0;
        // Creates two button prompts parked 999 units up, out of view. Prompt 0 shows menutext 258
        // and prompt 1 shows menutext 259. Only one of them is ever moved to hpos[0].
        ButtonSprite[] helpprompts = {new GameObject().AddComponent<ButtonSprite>(), new GameObject().AddComponent<ButtonSprite>()};
        Vector3[] hpos = {new Vector3(-8f, 5.15f), 999f*Vector3.up};
        for (int i = 0; i < helpprompts.Length; i++)
        {
            helpprompts[i].SetUp(8, -1, "|color,4||dropshadow,-0.075|"+MainManager.menutext[258+i], hpos[1], Vector3.one * 0.4f, 9999999, credits[0]);
            helpprompts[i].transform.parent = credits[0].transform;
        }
        bool button = false;
        bool speeded = false;
        
        float overallspeed = 1.275f;
        do
        {
            for (int i = 0; i < charactersmodels.Length; i++)
            {
                // The first four models always bob; the others bob only while visible. Even
                // indexes use a cosine and odd ones a sine, so neighbours bob out of phase, and
                // Abs keeps the offset between 0 and 0.25.
                if (i < 4 || charactersmodels[i].isVisible)
                {
                    if (i % 2 == 0)
                    {
                        charactersmodels[i].transform.localPosition = modelstartpos[i] + new Vector3(0f,
                                                                          Mathf.Abs(Mathf.Cos(Time.time * 5f) * 0.25f));
                    }
                    else
                    {
                        charactersmodels[i].transform.localPosition = modelstartpos[i] + new Vector3(0f,
                                                                          Mathf.Abs(Mathf.Sin(Time.time * 5f) * 0.25f));
                    }
                }

                if (i >= 4 && charactersmodels[i].isVisible)
                {
                    // Once a background model falls behind model 0 on x, it eases toward bendangle
                    // a little each frame.
                    if (charactersmodels[i].transform.position.x < charactersmodels[0].transform.position.x)
                    {
                        charactersmodels[i].transform.localEulerAngles = Vector3.Lerp(
                            charactersmodels[i].transform.localEulerAngles,
                            bendangle,
                            MainManager.framestep * 0.075f);
                    }
                    
                }
            }

            credits[6].localPosition = Vector3.LerpUnclamped(startpos, tpos, time / max);
            // Text scrolling and the first prompt start once 1% of max (time 90) has passed. The
            // button flag makes prompt 0 appear only on the first such frame, so a later toggle is
            // not overwritten.
            if (time / max >= 0.01f)
            {
                credits[7].transform.position += Vector3.up * MainManager.framestep * 0.015f * speed*overallspeed;
                
                if (!button)
                {
                    helpprompts[0].transform.localPosition = hpos[0];
                }

                
                button = true;
            }

            // Each scenery stage fires once and in order, because area must match before it is
            // incremented. The thresholds are 0.4, 1, 1.65, 2, 2.3 and 2.7. back[0] alternately
            // fades out and in over 30 GradualColor steps while its texture or the texture of
            // back[1] is changed, and one cloud layer fades out at each stage. The last stage
            // restores texture 0 and cloud 0, so clouds needs at least five renderers.
            if (area == 0 && time / max >= 0.4f)
            {
                area++;
                StartCoroutine(MainManager.GradualColor(back[0], Color.clear, 30f));
                StartCoroutine(MainManager.GradualColor(clouds[0], Color.clear, 30f));
            }
            if (area == 1 && time / max > 1f)
            {
                area++;
                back[0].material.mainTexture = groundtex[2];
                StartCoroutine(MainManager.GradualColor(back[0], Color.white, 30f));
                StartCoroutine(MainManager.GradualColor(clouds[1], Color.clear, 30f));
            }
            if (area == 2 && time / max >= 1.65f)
            {
                area++;
                back[1].material.mainTexture = groundtex[3];
                StartCoroutine(MainManager.GradualColor(back[0], Color.clear, 30f));
                StartCoroutine(MainManager.GradualColor(clouds[2], Color.clear, 30f));
            }
            if (area == 3 && time / max > 2f)
            {
                area++;
                back[0].material.mainTexture = groundtex[4];
                StartCoroutine(MainManager.GradualColor(back[0], Color.white, 30f));
                StartCoroutine(MainManager.GradualColor(clouds[3], Color.clear, 30f));
            }
            if (area == 4 && time / max >= 2.3f)
            {
                area++;
                back[1].material.mainTexture = groundtex[5];
                StartCoroutine(MainManager.GradualColor(back[0], Color.clear, 30f));
                StartCoroutine(MainManager.GradualColor(clouds[4], Color.clear, 30f));
            }
            if (area == 5 && time / max > 2.7f)
            {
                area++;
                back[0].material.mainTexture = groundtex[0];
                StartCoroutine(MainManager.GradualColor(back[0], Color.white, 30f));
                StartCoroutine(MainManager.GradualColor(clouds[0], Color.white, 30f));
            }
            
            // Every frame that GetKey(8) reports true flips speed between 1 and 50 and swaps which
            // prompt is on screen. speeded records that fast-forward was used, so the music is
            // faded at the end.
            if (time / max >= 0.01f && MainManager.GetKey(8))
            {
                speeded = true;
                speed = (int) speed == 1 ? 50 : 1;
                helpprompts[0].transform.localPosition = (int)speed == 1 ? hpos[0] : hpos[1];
                helpprompts[1].transform.localPosition = (int)speed == 1 ? hpos[1] : hpos[0];
            }


            // At speed 1 time grows by 0.6 * 1.275 = 0.765 per unit of framestep; at speed 50 it
            // grows by 38.25. The loop ends when time reaches 27000.
            time += MainManager.framestep * multi * speed*overallspeed;
            yield return null;
        } while (time < max * 3f);

        for (int i = 0; i < helpprompts.Length; i++)
        {
            Destroy(helpprompts[i].gameObject);
        }

        // Disabling StaticModelAnim freezes the model animations while the party walks off.
        for (int i = 0; i < animmods.Length; i++)
        {
            animmods[i].enabled = false;
        }
        
        // Starts moving the party 10 units to the right while the screen fades out.
        var walkoff = StartCoroutine(MainManager.MoveTowards(party, party.position + new Vector3(10f, 0), 600f));
        yield return null;
        MainManager.FadeIn(0.025f);
        if (speeded) MainManager.FadeMusic(0.025f);
        yield return sec;
        yield return sec;
        yield return sec;
        // Stops the walk first, because the party now sits under the parent of credits[6], which
        // is main, and main is destroyed next.
        StopCoroutine(walkoff);
        yield return null;
        Destroy(main.gameObject);
        // Puts the transition sprite behind the closing message, which is drawn with fade-in
        // letters and a fwait of 5.
        var shadow = MainManager.GetTransitionSprite();
        shadow.sortingOrder = -10;
        MainManager.DialogueText(
            "|boxstyle,-1||color,4||fadeletter||sort,10||line||line||line||line||line||size,2.5||center|" +
            MainManager.menutext[243] + "|fwait,5|");

        yield return null;

        // bendangle is reused as a fixed spot for the blinker. It is pinned there each frame until
        // the message closes and any music fade has finished.
        bendangle = new Vector3(0f, -1f, -1.75f);
        while (MainManager.instance.message || MainManager.musiccoroutine != null)
        {
            MainManager.instance.blinker.transform.position = bendangle;
            yield return null;
        }

        MainManager.FadeMusic(0.15f);
        yield return sec;
        MainManager.music[0].loop = true;
        // With call null the game moves on to map 9; otherwise the hidden map and its saved limits
        // are restored.
        if (call == null)
        {
            MainManager.LoadMap(9);
        }
        else
        {
            MainManager.map.gameObject.SetActive(true);
            ReturnMapLimits(ml);
        }


        for (int i = 0; i < MainManager.instance.playerdata.Length; i++)
        {
            MainManager.instance.playerdata[i].entity.gameObject.SetActive(true);
        }

        // Restores the player's outline setting that was forced to 1 for the credits.
        MainManager.enableoutline = outline;
        MainManager.UpdateOutlines();
        yield return null;
        MainManager.ChangeMusic();
        yield return null;

        // The epilogue runs only when call is null. It places the party, fades in, plays dialogue
        // 85 and the save interaction, then waits for PartyMover to clear temproutine.
        if (call == null)
        {
            MainManager.SetCameraInstant(new Vector3(0f, 15f, 15f));
            SetPartyPos(
                new[]
                {
                    new Vector3(1.5f, 0, -8), new Vector3(0, 0, -7), new Vector3(-1.5f, 0, -8),
                    new Vector3(-2.8f, 0, -7)
                }, new[] {false, true, true, true});
            yield return null;
            MainManager.FadeOut(0.025f);
            yield return sec;
            yield return sec;
            yield return sec;
            yield return sec;
            MainManager.SetCamera(new Vector3(0f, 0f, -6f), 0.025f);
            yield return sec;
            yield return sec;

            MainManager.DialogueText(MainManager.map.dialogues[85]);
            while (MainManager.instance.message)
            {
                yield return null;
            }

            yield return halfsec;
            MainManager.GetEntity(6).npcdata.Interact("save");
            while (MainManager.instance.message)
                yield return null;
            temproutine = StartCoroutine(PartyMover(false));
            while (temproutine != null)
                yield return null;

            MainManager.ResetCamera();
            // Adds entry 60 to boardquests[1], heals everyone and clears the HUD cooldown.
            MainManager.instance.boardquests[1].Add(60);
            MainManager.Heal(true, true);
            MainManager.instance.hudcooldown = 0f;
        }
        else
        {
            MainManager.ResetCamera(true);
            yield return null;
            MainManager.FadeOut();
            yield return sec;
        }
        yield return null;
        EndEvent();
    }

    private IEnumerator Event205()
    {
        // Shows dialogue 1 as a centred yes/no prompt; the choice is read from instance.option
        // after the message closes.
        MainManager.DialogueText("|spd,0||boxstyle,4||center|" + MainManager.map.dialogues[1] +
                                 "|prompt,yesno,-11,-11|");
        while (MainManager.instance.message)
        {
            yield return null;
        }

        // Follower override is off for both branches; the ceremony branch turns it back on after
        // loading map 242.
        MainManager.instance.overridefollower = false;
        if (MainManager.instance.option == 1)
        {
            // Option 1 only walks the player 30.75 along z and ends the event normally.
            MainManager.player.entity.MoveTowards(0f, 1f, 30.75f);
            while (MainManager.player.entity.forcemove)
            {
                yield return null;
            }
        }
        else
        {
            MainManager.FadeMusic(0.05f);
            MainManager.FadeIn(0.05f);
            MainManager.player.entity.MoveTowards(0f, 1f, 40f);
            yield return sec;
            yield return sec;
            // Waits until the player has stopped moving and the music fade is done before loading
            // map 242.
            while (MainManager.player.entity.forcemove || MainManager.musiccoroutine != null)
            {
                yield return null;
            }

            MainManager.LoadMap(242);
            yield return null;
            yield return halfsec;
            RemoveMapLimits();
            MainManager.instance.overridefollower = true;
            // Clears the flip of every non-null map entity so all of them start facing the same
            // way.
            for (int i = 0; i < MainManager.map.entities.Length; i++)
            {
                if (MainManager.map.entities[i] != null)
                {
                    MainManager.map.entities[i].flip = false;
                }
            }

            var p = MainManager.GetPartyEntities(true);
            var e = MainManager.GetEntity(0);
            MainManager.PlaySound("CrowdChatter", -1, 1f, 0.5f, true);
            e.alwaysactive = true;
            // Locks the party's rigidbodies and parks them at y -10, out of sight, during the long
            // camera pan.
            for (int i = 0; i < p.Length; i++)
            {
                p[i].LockRigid(true);
                p[i].transform.position = new Vector3(0f, -10f);
            }

            MainManager.SetCameraInstant(new Vector3(-7.5f, 0));
            yield return null;
            MainManager.FadeOut(0.025f);
            Vector3 pos = new Vector3(16f, 3f, -1.5f);
            Vector3 pos2 = new Vector3(10.65f, 2.6f, -2.15f);
            MainManager.SetCamera(pos,0.003f);
            yield return sec;
            yield return sec;
            yield return sec;
            yield return sec;
            yield return sec;
            yield return sec;
            yield return sec;
            // Unlocks the party and places member i at x = -10 - 2i (-10, -12, -14 ...), then
            // walks the first three to x 12.75, 10.75 and 8.75.
            for (int i = 0; i < p.Length; i++)
            {
                p[i].LockRigid(false);
                p[i].transform.position = new Vector3(-10f + i * -2, 0f);
            }

            p[0].MoveTowards(new Vector3(12.75f, 0));
            p[1].MoveTowards(new Vector3(10.75f, 0));
            p[2].MoveTowards(new Vector3(8.75f, 0));
            if (MainManager.map.chompy != null)
            {
                MainManager.map.chompy.transform.position = new Vector3(-18f, 0f);
                MainManager.map.chompy.MoveTowards(new Vector3(7.75f, 0, -0.5f));
            }

            // Until the party stops moving, every crowd entity turns to face the leader.
            while (!MainManager.PartyIsNotMoving())
            {
                for (int i = 0; i < MainManager.map.entities.Length; i++)
                {
                    if (MainManager.map.entities[i] != null)
                    {
                        MainManager.map.entities[i].FaceTowards(p[0].transform.position);
                    }
                }

                yield return null;
            }

            yield return sec;
            yield return sec;
            yield return sec;
            // Entity 0 steps 2 units left before delivering its lines, with crowd chatter stopped
            // first.
            e.MoveTowards(e.transform.position + new Vector3(-2, 0), 0.5f);
            while (e.forcemove)
            {
                yield return null;
            }

            yield return sec;
            MainManager.StopSound("CrowdChatter");
            MainManager.DialogueText(MainManager.map.dialogues[1], e.transform, e.npcdata);
            while (MainManager.instance.message)
            {
                yield return null;
            }

            MainManager.SetCamera(pos2);
            yield return halfsec;
            MainManager.DialogueText(
                "|sound,CrowdCheer2||boxstyle,1||size,1.5||line||quarterline||shaky|" +
                MainManager.map.dialogues[2]);
            // Crowd members left of the leader jump at random. Range(0, 100) returns 0 to 99, so
            // "<= 50" gives a 51% chance here and "<= 30" gives 31% at the second cheer, while at
            // the third cheer every one of them jumps.
            for (int i = 0; i < MainManager.map.entities.Length; i++)
            {
                if (MainManager.map.entities[i] != null)
                {
                    if (MainManager.map.entities[i].transform.position.x < p[0].transform.position.x &&
                        UnityEngine.Random.Range(0, 100) <= 50)
                    {
                        MainManager.map.entities[i].Jump();
                    }
                }
            }

            while (MainManager.instance.message)
            {
                yield return null;
            }

            MainManager.SetCameraInstant(pos);
            yield return halfsec;
            MainManager.DialogueText(MainManager.map.dialogues[3] + "|breakend|",
                e.transform, e.npcdata);
            while (MainManager.instance.message)
            {
                yield return null;
            }


            MainManager.FadeMusic(0.025f);

            while (MainManager.musiccoroutine != null)
            {
                yield return null;
            }

            yield return halfsec;
            MainManager.DialogueText(MainManager.map.dialogues[4],
                e.transform, e.npcdata);
            while (MainManager.instance.message)
            {
                yield return null;
            }

            MainManager.SetCameraInstant(pos2);
            MainManager.ShakeScreen(0.1f, 1f);
            MainManager.DialogueText(
                "|sound,CrowdCheer2||boxstyle,1||size,1.5||line||quarterline||shaky|" +
                MainManager.map.dialogues[6]);
            for (int i = 0; i < MainManager.map.entities.Length; i++)
            {
                if (MainManager.map.entities[i] != null)
                {
                    if (MainManager.map.entities[i].transform.position.x < p[0].transform.position.x &&
                        UnityEngine.Random.Range(0, 100) <= 30)
                    {
                        MainManager.map.entities[i].Jump();
                    }
                }
            }

            yield return sec;
            while (MainManager.instance.message)
            {
                yield return null;
            }

            MainManager.SetCameraInstant(pos);
            yield return halfsec;
            MainManager.ChangeMusic(1);
            MainManager.DialogueText(MainManager.map.dialogues[7],
                 e.transform, e.npcdata);
            while (MainManager.instance.message)
            {
                yield return null;
            }
            
            MainManager.SetCameraInstant(pos2);
            MainManager.ShakeScreen(0.1f, 1f);
            MainManager.map.GetComponentInChildren<ParticleSystem>().Play();
            MainManager.DialogueText(
                "|sound,CrowdCheer3||sound,CrowdClap||boxstyle,1||size,1.5||line||quarterline||shaky|" +
                MainManager.map.dialogues[8]);
            for (int i = 0; i < MainManager.map.entities.Length; i++)
            {
                if (MainManager.map.entities[i] != null)
                {
                    if (MainManager.map.entities[i].transform.position.x < p[0].transform.position.x)
                    {
                        MainManager.map.entities[i].Jump();
                    }
                }
            }

            yield return sec;
            while (MainManager.instance.message)
            {
                yield return null;
            }

            yield return sec;
            MainManager.SetCamera(new Vector3(11.25f, -0.5f, 3f));
            yield return halfsec;
            p[0].flip = false;
            yield return null;
            MainManager.DialogueText(MainManager.map.dialogues[9],
                p[2].transform);
            while (MainManager.instance.message)
            {
                yield return null;
            }

            // Pulls the camera back slowly while the music and the white fade run, then darkens
            // the transition sprite to black over 45 steps.
            MainManager.instance.camoffset += new Vector3(0f, 0f, -2.5f);
            MainManager.instance.camspeed = 0.002f;
            MainManager.FadeMusic(0.025f);
            MainManager.FadeIn(0.025f, Color.white);
            yield return sec;
            yield return sec;
            yield return sec;
            StartCoroutine(MainManager.GradualColor(MainManager.GetTransitionSprite(), Color.black, 45f));
            yield return sec;
            while (MainManager.musiccoroutine != null)
            {
                yield return null;
            }

            // Hands over to Event204 and leaves without calling EndEvent.
            StartEvent(204);
            yield break;
        }

        yield return null;
        EndEvent();
    }

    private IEnumerator Event206()
    {
        // Waits for any open message before starting.
        while (MainManager.instance.message)
        {
            yield return null;
        }

        // Sets animstate to 0 on every party member before dialogue 18 is shown.
        for (int i = 0; i < MainManager.instance.playerdata.Length; i++)
        {
            MainManager.instance.playerdata[i].entity.animstate = 0;
        }

        yield return null;
        MainManager.DialogueText(MainManager.map.dialogues[18]);
        while (MainManager.instance.message)
        {
            yield return null;
        }

        yield return null;
        EndEvent();
    }
}
