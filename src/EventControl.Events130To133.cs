/*
 * Four cutscene coroutines for EventControl, each scripted step by step through MainManager calls.
 * Every dialogue goes the same way: MainManager.SetText runs as a coroutine on
 * MainManager.instance, and the event polls MainManager.instance.message each frame until it
 * clears. Animations that depend on time keep a counter a, add MainManager.TieFramerate() to it
 * each frame, and stop once it passes maxa + 1, using a / maxa as the interpolation factor. Each
 * event finishes by setting story flags or rewards, waiting one frame and calling EndEvent; 131
 * and 133 also destroy the triggering call object.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using UnityEngine.Rendering;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.UI;
using UnityEngine.Networking;

public partial class EventControl : MonoBehaviour
{

    /// <summary>
    /// Bridge-collapse cutscene: the party and en[0] are thrown off a shaking bridge, pinned down
    /// with a rope shot, and then recover below while en[1..3] leave.
    /// </summary>
    IEnumerator Event130()
    {
        MainManager.FadeMusic();
        // en[0] is the entity with id 1000 and en[1..3] are ids 3, 4 and 5, so the three-iteration
        // loops below index en[i + 1].
        EntityControl[] en = MainManager.GetEntities(new int[] { 1000, 3, 4, 5 });
        EntityControl[] p = MainManager.GetPartyEntities();
        en[0].flip = true;
        MainManager.instance.StartCoroutine(MainManager.SetText("|boxstyle,1||anim,1000,BattleIdle||flip,-4,true||flip,-5,true||flip,-6,true|" + MainManager.map.dialogues[1] + "|breakend|", true, Vector3.zero, en[0].transform));
        while (MainManager.instance.message)
        {
            yield return null;
        }
        MainManager.SetCamera(null, new Vector3(42.7f, 0), 0.1f);
        yield return halfsec;
        MainManager.ChangeMusic(1);
        yield return new WaitForSeconds(0.75f);
        // The three of en[1..3] jump one after another, 0.3s apart, each moved to layer 9 first
        // and made to frown.
        for (int i = 0; i < 3; i++)
        {
            en[i + 1].overrridejump = true;
            en[i + 1].gameObject.layer = 9;
            en[i + 1].Jump();
            MainManager.PlaySound("Jump");
            en[i + 1].animstate = (int)EntityControl.AnimStates.NPCFrown;
            yield return new WaitForSeconds(0.3f);
        }
        yield return new WaitForSeconds(0.75f);
        en[3].MoveTowards(new Vector3(42.25f, 0));
        while (en[3].forcemove)
        {
            yield return null;
        }
        en[3].animstate = 100;
        yield return halfsec;
        p[0].animstate = 9;
        p[1].animstate = 105;
        p[2].animstate = 11;
        // GetComponentsInChildren includes the root transform of mainmesh child 1, so bridge[0] is
        // the bridge parent itself and later gets wobbled and given a Rigidbody like its pieces.
        Transform[] bridge = MainManager.map.mainmesh.GetChild(1).GetComponentsInChildren<Transform>();
        MainManager.instance.StartCoroutine(MainManager.SetText("|shaky||boxstyle,1|" + MainManager.map.dialogues[2], true, Vector3.zero, p[1].transform));
        while (MainManager.instance.message)
        {
            yield return null;
        }
        // en[0], the party and chompy are placed at fixed points on the bridge before the camera
        // cuts there, so the curves below always start from the same layout.
        en[0].transform.position = new Vector3(15.85f, 0);
        p[0].transform.position = new Vector3(21.11f, 0, 0.8f);
        p[1].transform.position = new Vector3(19.65f, 0, -0.2f);
        p[2].transform.position = new Vector3(18, 0, 0.85f);
        if (MainManager.map.chompy != null)
        {
            MainManager.map.chompy.transform.position = new Vector3(14.35f, 0, 0.5f);
        }
        MainManager.SetCamera(null, new Vector3(27, 3.15f, -10), 0.03f);
        yield return new WaitForSeconds(0.75f);
        MainManager.PlaySound("BridgeBreak");
        en[3].animstate = 102;
        MainManager.PlaySound("Toss6", -1, 0.9f, 1);
        MainManager.ShakeScreen(0.2f);
        MainManager.PlaySound("Damage0", -1, 0.8f, 1);
        MainManager.HitPart(en[3].transform.position + Vector3.left);
        en[3].Invoke("ReturnToIdle", 0.65f);
        float a = 0;
        float maxa = 120;
        // Rigidbodies are locked so physics does not fight the scripted BeizierCurve3 positions
        // set each frame in the fall loop.
        en[0].LockRigid();
        for (int i = 0; i < p.Length; i++)
        {
            p[i].LockRigid();
            p[i].animstate = 11;
        }
        // Adjacent pieces sway in opposite directions (even index +, odd index -) by up to 2.5
        // degrees, following sin(Time.time * 30), for about 121 counter units.
        do
        {
            for (int i = 0; i < bridge.Length; i++)
            {
                bridge[i].localEulerAngles = new Vector3(Mathf.Sin(Time.time * 30) * 2.5f * (i % 2 == 0 ? 1 : -1), 0);
            }
            a += MainManager.TieFramerate();
            yield return null;
        } while (a < (maxa + 1));
        MainManager.ShakeScreen(0.35f, 1.25f);
        a = 0;
        maxa = 90;
        // Start positions are captured once so every frame of the curve starts from the same
        // point; slot 4 holds Vector3.zero when there is no chompy, so the indices stay aligned.
        Vector3[] pp = new Vector3[] { en[0].transform.position, p[0].transform.position, p[1].transform.position, p[2].transform.position, MainManager.map.chompy != null ? MainManager.map.chompy.transform.position : Vector3.zero };
        en[0].spin = new Vector3(0, 20);
        en[0].animstate = (int)EntityControl.AnimStates.NPCLose;
        Destroy(MainManager.map.mainmesh.GetChild(2).gameObject);
        for (int i = 0; i < p.Length; i++)
        {
            p[i].spin = new Vector3(0, 20);
        }
        // Each bridge piece gets a Rigidbody with a random torque so it tumbles, and
        // Destroy(rb.gameObject, 5) removes the piece object after five seconds.
        for (int i = 0; i < bridge.Length; i++)
        {
            Rigidbody rb = bridge[i].gameObject.AddComponent<Rigidbody>();
            rb.AddTorque(MainManager.RandomItemBounce());
            Destroy(rb.gameObject, 5);
        }
        // With a step of 1 per frame, a takes the values 0..90, so a / maxa reaches exactly 1 on
        // the last frame (a = 90) and the loop exits at a = 91.
        do
        {
            en[0].transform.position = MainManager.BeizierCurve3(pp[0], new Vector3(18.15f, -7, 10.45f), 7, a / maxa);
            p[0].transform.position = MainManager.BeizierCurve3(pp[1], new Vector3(29, 2.55f, -1.5f), 4, a / maxa);
            p[1].transform.position = MainManager.BeizierCurve3(pp[2], new Vector3(22.7f, -13, -11.3f), 7, a / maxa);
            p[2].transform.position = MainManager.BeizierCurve3(pp[3], new Vector3(20.9f, -13, -12.55f), 7, a / maxa);
            if (MainManager.map.chompy != null)
            {
                MainManager.map.chompy.transform.position = MainManager.BeizierCurve3(pp[4], new Vector3(19.1f, -13, -12), 7, a / maxa);
            }
            a += MainManager.TieFramerate();
            yield return null;
        } while (a < (maxa + 1));
        MainManager.SetCamera(null, new Vector3(37.3f, 3, -6.5f), 0.025f);
        p[0].animstate = 107;
        if (MainManager.map.chompy != null)
        {
            MainManager.map.chompy.animstate = 18;
        }
        p[1].animstate = 18;
        p[2].animstate = 18;
        en[0].animstate = 17;
        en[0].spin = Vector3.zero;
        for (int i = 0; i < p.Length; i++)
        {
            p[i].spin = Vector3.zero;
        }
        yield return new WaitForSeconds(1.5f);
        MainManager.instance.StartCoroutine(MainManager.SetText(MainManager.map.dialogues[3] + "|fwait,1.35||end|", true, Vector3.zero, p[0].transform));
        while (MainManager.instance.message)
        {
            yield return null;
        }
        en[1].MoveTowards(new Vector3(43.15f, 0, -3.35f), 1, 1, 100);
        while (en[1].forcemove)
        {
            yield return null;
        }
        MainManager.PlaySound("Rope1");
        yield return halfsec;
        // The rope sprite is created far off-screen at y = -99 and positioned on the first frame
        // of the lerp below.
        GameObject ropeshot = MainManager.NewSpriteObject(new Vector3(0, -99), null, MainManager.instance.projectilepsrites[12]).gameObject;
        ropeshot.transform.localScale = Vector3.one * 0.65f;
        ropeshot.transform.localEulerAngles = new Vector3(0, 0, 260);
        en[1].animstate = 102;
        MainManager.PlaySound("Toss6");
        a = 0;
        maxa = 30;
        // The rope flies from an offset beside en[2] to one unit above p[0] over 30 counter units.
        // Both endpoints are read each frame, so it tracks any movement.
        do
        {
            ropeshot.transform.position = Vector3.Lerp(en[2].transform.position + new Vector3(-1, 0, -0.1f), p[0].transform.position + Vector3.up, a / maxa);
            a += MainManager.TieFramerate();
            yield return null;
        } while (a < (maxa + 1));
        MainManager.HitPart(ropeshot.transform.position);
        Destroy(ropeshot.gameObject);
        a = 0;
        maxa = 90;
        MainManager.PlaySound("Damage0");
        p[0].spin = new Vector3(0, 20);
        p[0].animstate = 11;
        // The shout is started without waiting, so the text shows during p[0]'s fall. The message
        // wait only comes after the fall loop.
        MainManager.instance.StartCoroutine(MainManager.SetText("|shaky||boxstyle,1||size,1.5||line|" + MainManager.map.dialogues[4] + "|fwait,2||end|", true, Vector3.zero, p[0].transform));
        pp = new Vector3[] { p[0].transform.position };
        do
        {
            p[0].transform.position = MainManager.BeizierCurve3(pp[0], new Vector3(24.6f, -13, -13.3f), 5, a / maxa);
            a += MainManager.TieFramerate();
            yield return null;
        } while (a < (maxa + 1));
        p[0].spin = Vector3.zero;
        p[0].animstate = 18;
        while (MainManager.instance.message)
        {
            yield return null;
        }
        MainManager.SetCamera(null, new Vector3(41.85f, 0.45f, -1), 0.02f, MainManager.defaultcamoffset, new Vector3(10, 21.5f));
        for (int i = 0; i < 3; i++)
        {
            en[i + 1].animstate = 0;
        }
        yield return new WaitForSeconds(0.75f);
        // Two rounds of all three NPCs jumping in turn gives six jumps, 0.45s apart.
        for (int i = 0; i < 2; i++)
        {
            for (int j = 0; j < 3; j++)
            {
                en[j + 1].animstate = (int)EntityControl.AnimStates.NPCFrown;
                en[j + 1].Jump();
                MainManager.PlaySound("Jump");
                yield return new WaitForSeconds(0.45f);
            }
        }
        yield return new WaitForSeconds(0.75f);
        MainManager.FadeMusic(0.05f);
        for (int i = 0; i < 3; i++)
        {
            en[i + 1].MoveTowards(new Vector3(57.1f, 0, -0.2f));
        }
        // EntitiesAreNotMoving gets the whole en array, so en[0] must also be still before the
        // NPCs fade out.
        while (!MainManager.EntitiesAreNotMoving(en))
        {
            yield return null;
        }
        for (int i = 0; i < 3; i++)
        {
            StartCoroutine(en[i + 1].FadeSprite(50));
        }
        yield return sec;
        MainManager.SetCamera(null, new Vector3(22.9f, -13, -12.75f), 0.025f);
        yield return new WaitForSeconds(2.25f);
        // Party members are unlocked and shaken one at a time with 0.33s between them, then jump,
        // so they seem to come round one by one.
        for (int i = 0; i < p.Length; i++)
        {
            p[i].LockRigid(false);
            StartCoroutine(p[i].ShakeSprite(new Vector3(0.15f, 0), 20));
            yield return new WaitForSeconds(0.33f);
            p[i].Jump();
        }
        if (MainManager.map.chompy != null)
        {
            MainManager.map.chompy.LockRigid(false);
            StartCoroutine(MainManager.map.chompy.ShakeSprite(new Vector3(0.15f, 0), 20));
            yield return new WaitForSeconds(0.33f);
            MainManager.map.chompy.animstate = 0;
            MainManager.map.chompy.Jump();
        }
        // Only the three party members are waited on. chompy landing does not hold up the scene.
        while (!p[0].onground || !p[1].onground || !p[2].onground)
        {
            yield return null;
        }
        for (int i = 0; i < p.Length; i++)
        {
            p[i].animstate = 17;
            p[i].overrridejump = false;
            p[i].overrideanim = false;
        }
        yield return halfsec;
        MainManager.instance.StartCoroutine(MainManager.SetText("|flip,-6,true||flip,-4,false||flip,-5,false|" + MainManager.map.dialogues[5], true, Vector3.zero, p[2].transform));
        while (MainManager.instance.message)
        {
            yield return null;
        }
        for (int i = 0; i < 2; i++)
        {
            p[1].FlipSimple();
            yield return new WaitForSeconds(0.75f);
        }
        p[1].overrridejump = true;
        p[1].Jump();
        p[1].animstate = 105;
        yield return new WaitForSeconds(0.75f);
        MainManager.instance.StartCoroutine(MainManager.SetText("|shaky|" + MainManager.map.dialogues[6], true, Vector3.zero, p[1].transform));
        while (MainManager.instance.message)
        {
            yield return null;
        }
        yield return halfsec;
        // MiniBubble.SetUp returns the bubble object, and the loop waits until Unity reports it
        // destroyed (== null).
        MiniBubble mb = MiniBubble.SetUp(MainManager.map.dialogues[7], null, new Vector3(-1, 4, 10), 0);
        while (mb != null)
        {
            yield return null;
        }
        en[0].FlipSimple();
        for (int i = 0; i < p.Length; i++)
        {
            p[i].animstate = 0;
            p[i].flip = true;
            p[i].overrridejump = false;
        }
        MainManager.SetCamera(null, new Vector3(29.85f, -8.4f, -12.45f), 0.01f, MainManager.defaultcamoffset, new Vector3(20, -35));
        yield return new WaitForSeconds(2.5f);
        MainManager.SetCamera(null, new Vector3(17.4f, -7.3f, 11.9f), 0.01f, MainManager.defaultcamoffset, new Vector3(20, -35));
        yield return new WaitForSeconds(2f);
        MainManager.instance.StartCoroutine(MainManager.SetText(MainManager.map.dialogues[8], true, Vector3.zero, en[0].transform));
        while (MainManager.instance.message)
        {
            yield return null;
        }
        MainManager.SetCamera(null, new Vector3(23.3f, -13, -11.25f), 1, MainManager.defaultcamoffset, new Vector3(10, -20));
        yield return halfsec;
        MainManager.instance.StartCoroutine(MainManager.SetText("|boxstyle,1|" + MainManager.map.dialogues[9] + "|breakend|", true, Vector3.zero, p[1].transform));
        while (MainManager.instance.message)
        {
            yield return null;
        }
        MainManager.SetCamera(null, new Vector3(17.4f, -7.3f, 11.9f), 1, MainManager.defaultcamoffset, new Vector3(20, -35));
        yield return halfsec;
        MainManager.instance.StartCoroutine(MainManager.SetText(MainManager.map.dialogues[10], true, Vector3.zero, en[0].transform));
        while (MainManager.instance.message)
        {
            yield return null;
        }
        MainManager.SetCamera(null, new Vector3(23.3f, -13, -11.25f), 1, MainManager.defaultcamoffset, new Vector3(10, -20));
        yield return halfsec;
        MainManager.instance.StartCoroutine(MainManager.SetText(MainManager.map.dialogues[11], true, Vector3.zero, p[1].transform));
        while (MainManager.instance.message)
        {
            yield return null;
        }
        // Cleanup: en[0] stops following, temporary followers are cleared, extra follower 46 is
        // removed, and chompy is reattached to the third party member's entity before flag 336
        // marks the scene done.
        MainManager.ResetCamera();
        MainManager.ChangeMusic();
        en[0].following = null;
        MainManager.map.tempfollowers = new List<EntityControl>();
        // lastpos is reset to the current player position, which follower logic presumably uses as
        // its reference after the party was moved around by the cutscene.
        MainManager.player.lastpos = MainManager.player.transform.position;
        MainManager.instance.extrafollowers.Remove(46);
        if (MainManager.map.chompy != null)
        {
            MainManager.map.chompy.following = MainManager.instance.playerdata[2].entity;
        }
        MainManager.instance.flags[336] = true;
        yield return null;
        EndEvent();
    }

    /// <summary>
    /// Rock-breaking cutscene: the party lines up, the player presses the prompted button, and p[1]
    /// dashes into entity 0 to break it.
    /// </summary>
    IEnumerator Event131()
    {
        Destroy(call.gameObject);
        EntityControl[] p = MainManager.GetPartyEntities();
        MainManager.SetCamera(null, new Vector3(24.8f, -13, -15.9f), 0.02f);
        p[0].MoveTowards(23, -13, -15.47f);
        p[1].MoveTowards(24.35f, -13, -17.4f);
        p[2].MoveTowards(21.6f, -13, -16.5f);
        while (!MainManager.PartyIsNotMoving())
        {
            yield return null;
        }
        for (int i = 0; i < p.Length; i++)
        {
            p[i].flip = true;
            p[i].backsprite = false;
        }
        yield return new WaitForSeconds(0.75f);
        MainManager.instance.StartCoroutine(MainManager.SetText(MainManager.map.dialogues[13], true, Vector3.zero, p[2].transform));
        while (MainManager.instance.message)
        {
            yield return null;
        }
        ButtonSprite bs = new GameObject().AddComponent<ButtonSprite>();
        // The prompt is drawn on the GUI camera for input 5, and the loop below polls the same key
        // index with MainManager.GetKey(5).
        bs.SetUp(5, -1, null, new Vector3(-0.6f, 0.75f, 5), Vector3.one, 0, MainManager.GUICamera.transform);
        yield return null;
        while (!MainManager.GetKey(5))
        {
            // sin(Time.time * 5) has a period of about 1.26s, so the sprite switches between white
            // and gray roughly every 0.63s until the key is pressed.
            if (Mathf.Sin(Time.time * 5) * 10 > 0)
            {
                bs.basesprite.color = Color.white;
            }
            else
            {
                bs.basesprite.color = Color.gray;
            }
            yield return null;
        }
        Destroy(bs.gameObject);
        float a = 0;
        float maxa = 7;
        // The dust emitter is parented to p[1] so it trails the dash. Lifetime 1, rate 5 per
        // second and size 0.75 override the prefab defaults.
        ParticleSystem smoke = Instantiate((GameObject)Resources.Load("Prefabs/Particles/WalkDust")).GetComponent<ParticleSystem>();
        smoke.transform.eulerAngles = new Vector3(-90, 0, 0);
        smoke.transform.parent = p[1].transform;
        smoke.transform.localPosition = new Vector3(0, 0.25f, 0.1f);
        var em = smoke.emission;
        var main = smoke.main;
        main.startLifetime = 1f;
        em.rateOverTime = 5;
        main.startSize = 0.75f;
        MainManager.PlaySound("Spin4");
        // tenthsec is yielded first so the onground check comes after p[1] has left the ground,
        // not on the takeoff frame.
        p[1].Jump(5);
        yield return tenthsec;
        while (!p[1].onground)
        {
            yield return null;
        }
        p[1].animstate = 116;
        Vector3 tpos = p[1].transform.position;
        Vector3 tarpos = MainManager.GetEntity(0).transform.position;
        p[1].LockRigid();
        // The dash ends 2.5 units short of entity 0 on x. With a step of 1, maxa = 7 gives about 8
        // frames of movement.
        do
        {
            p[1].transform.position = Vector3.Lerp(tpos, tarpos + new Vector3(-2.5f, 0), a / maxa);
            a += MainManager.TieFramerate();
            yield return null;
        } while (a < (maxa + 1));
        // The emitter is unparented and moved to y = 999 rather than destroyed at once. That stops
        // it following p[1], and the object is removed three seconds later.
        smoke.transform.parent = null;
        smoke.transform.localPosition = new Vector3(0, 999);
        Destroy(smoke.gameObject, 3);
        p[0].animstate = 9;
        MainManager.GetEntity(0).npcdata.BreakRock();
        yield return new WaitForSeconds(1.5f);
        // Dialogue 14 plays and chains through |next| into dialogue 12 in a different box style
        // with an item-get sound and instant text speed.
        MainManager.instance.StartCoroutine(MainManager.SetText("|anim,-5,WeakBattleIdle|" + MainManager.map.dialogues[14] + "|next,null||boxstyle,4||sound,ItemGet1||spd,0|" + MainManager.map.dialogues[12]));
        while (MainManager.instance.message)
        {
            yield return null;
        }
        p[1].LockRigid(false);
        // PartyMover is tracked through temproutine, and the wait loop depends on temproutine
        // being set back to null when the party has been regrouped.
        temproutine = StartCoroutine(PartyMover(false));
        while (temproutine != null)
        {
            yield return null;
        }
        MainManager.instance.flags[39] = true;
        MainManager.ResetCamera();
        yield return null;
        EndEvent();
    }

    /// <summary>
    /// Ambush and bounty battle: entities 1–5 spot the party, a battle starts, and afterwards e[0]
    /// shrinks away while the other four scatter.
    /// </summary>
    IEnumerator Event132()
    {
        EntityControl[] e = MainManager.GetEntities(new int[] { 1, 2, 3, 4, 5 });
        EntityControl[] p = MainManager.GetPartyEntities();
        MainManager.SetCamera(null, new Vector3(0, 0, 16), 0.025f);
        p[0].MoveTowards(0, 8);
        p[1].MoveTowards(-2, 8);
        p[2].MoveTowards(2, 8);
        // e[0] gets a higher emoticon anchor (6 units) than the other four (2.25), so the
        // exclamation sits above its larger sprite.
        e[0].emoticonoffset = new Vector3(0, 6);
        for (int i = 1; i < e.Length; i++)
        {
            e[i].emoticonoffset = new Vector3(0, 2.25f);
        }
        while (!MainManager.PartyIsNotMoving() || !MainManager.EntitiesAreNotMoving(e))
        {
            yield return null;
        }
        for (int i = 0; i < p.Length; i++)
        {
            p[i].backsprite = true;
            p[i].FaceTowards(e[0].transform.position);
        }
        yield return new WaitForSeconds(0.85f);
        // All five show an exclamation. e[0] flips in place and the rest turn toward e[0].
        for (int i = 0; i < e.Length; i++)
        {
            e[i].Emoticon(MainManager.Emoticons.Exclamation);
            if (i == 0)
            {
                e[i].FlipSimple();
            }
            else
            {
                e[i].FaceTowards(e[0].transform.position);
            }
        }
        yield return new WaitForSeconds(1.25f);
        e[0].animstate = 104;
        yield return new WaitForSeconds(0.3f);
        MainManager.PlaySound("Roar", -1, 1.1f, 1);
        MainManager.ShakeScreen(0.1f);
        yield return new WaitForSeconds(1.25f);
        // The battle runs as a separate coroutine. The event waits one second and then waits until
        // MainManager.battle is cleared before going on.
        StartCoroutine(BattleControl.StartBattle(new int[] { 20, 20, 41 }, -1, -1, "Bounty"));
        yield return sec;
        while (MainManager.battle != null)
        {
            yield return null;
        }
        MainManager.ResetEntitySpeed();
        for (int i = 0; i < e.Length; i++)
        {
            e[i].animstate = 11;
            e[i].LockRigid();
        }
        MainManager.SetCamera(null, new Vector3(0, 0, 16), 1);
        yield return null;
        MainManager.FadeOut();
        yield return new WaitForSeconds(1.5f);
        float a = 0;
        float maxa = 40;
        Vector3 ss = e[0].startscale;
        // tp holds four escape points, one for each of e[1..4]; e[i] runs to tp[i - 1], so e must
        // have exactly five entries.
        Vector3[] tp = new Vector3[] { new Vector3(-10, 0, 12), new Vector3(-10, 0, 23), new Vector3(10, 0, 12), new Vector3(10, 0, 23) };
        MainManager.PlaySound("ChargeDown");
        MainManager.PlaySound("Flee");
        do
        {
            // e[0] shrinks by lerping startscale to zero. Each fleeing entity lerps from
            // startpos.Value, which must be set or the nullable access throws.
            e[0].startscale = Vector3.Lerp(ss, Vector3.zero, a / maxa);
            for (int i = 1; i < e.Length; i++)
            {
                e[i].animstate = (int)EntityControl.AnimStates.NPCSmile;
                e[i].FaceTowards(tp[i - 1]);
                e[i].transform.position = Vector3.Lerp(e[i].startpos.Value, tp[i - 1], a / maxa);
            }
            a += MainManager.TieFramerate();
            yield return null;
        } while (a < (maxa + 1));
        MainManager.PlaySound("ChargeDown2");
        MainManager.DeathSmoke(e[0].transform.position);
        yield return sec;
        for (int i = 0; i < e.Length; i++)
        {
            Destroy(e[i].gameObject);
        }
        MainManager.ResetCamera();
        MainManager.instance.camspeed = 0.025f;
        yield return new WaitForSeconds(0.75f);
        temproutine = StartCoroutine(PartyMover(false));
        while (temproutine != null)
        {
            yield return null;
        }
        MainManager.ChangeMusic();
        // Rewards: prize medal 12 and flag 339 record that this fight has been won.
        MainManager.AddPrizeMedal(12);
        MainManager.instance.flags[339] = true;
        yield return null;
        EndEvent();
    }

    /// <summary>
    /// Two variants picked by the calling object's map: on map 4 a boulder rolls away, and
    /// elsewhere entity 6 walks in, speaks and leaves.
    /// </summary>
    IEnumerator Event133()
    {
        if (call.mapid == 4)
        {
            MainManager.PlaySound("HugeHit");
            Destroy(call.gameObject);
            Transform rock = MainManager.map.mainmesh.GetChild(0);
            MainManager.SetCamera(null, new Vector3(8.7f, 5.6f, -2.3f), 0.05f);
            float a = 0;
            float maxa = 60;
            MainManager.PlaySound("Rumble", -1, 1.1f, 1, true);
            // lastsoundid is read right after the looping Rumble starts so that this exact sound
            // can be stopped once the boulder settles.
            int la = MainManager.lastsoundid;
            Vector3 p = rock.transform.position;
            MainManager.ShakeScreen(0.2f, 0.5f);
            do
            {
                // First phase: the boulder travels along a curve to a world point while its z
                // rotation falls by TieFramerate(5) each frame, so it seems to roll.
                rock.transform.position = MainManager.BeizierCurve3(p, new Vector3(6.8f, 1.3f, 5.16f), 6, a / maxa);
                rock.transform.eulerAngles += new Vector3(0, 0, -MainManager.TieFramerate(5));
                a += MainManager.TieFramerate();
                yield return null;
            } while (a < (maxa + 1));
            MainManager.PlaySound("Thump5");
            MainManager.PlayParticle("impactsmoke", rock.transform.position + new Vector3(0, -1.25f));
            MainManager.ShakeScreen(0.2f, 0.3f);
            a = 0;
            maxa = 80;
            // The second phase lerps in local space, so the start is re-read as localPosition to
            // match the local target (15, 0, 5).
            p = rock.localPosition;
            do
            {
                // A light shake is restarted whenever the previous one has ended, which keeps the
                // screen rumbling for the whole roll.
                if (MainManager.screenshake == Vector3.zero)
                {
                    MainManager.ShakeScreen(0.05f);
                }
                rock.transform.localPosition = Vector3.Lerp(p, new Vector3(15, 0, 5), a / maxa);
                rock.transform.eulerAngles += new Vector3(0, 0, -MainManager.TieFramerate(5));
                a += MainManager.TieFramerate();
                yield return null;
            } while (a < (maxa + 1));
            MainManager.StopSound(la);
            MainManager.PlaySound("ThudRocks");
            MainManager.DeathSmoke(rock.transform.position, Vector3.one * 7);
            MainManager.ShakeScreen(0.2f, 1);
            yield return new WaitForSeconds(1.75f);
            MainManager.ResetCamera();
            MainManager.instance.flags[342] = true;
        }
        else
        {
            // Map limits are saved here and put back with ReturnMapLimits(ml) at the end, so any
            // change made by SaveMapLimits(true) lasts only for this scene.
            Vector3[] ml = SaveMapLimits(true);
            EntityControl e = MainManager.GetEntity(6);
            EntityControl[] p = MainManager.GetPartyEntities();
            MainManager.SetCamera(null, new Vector3(1, 14.5f, 11), 0.025f);
            MainManager.TeleportFollowers(1, MainManager.TPDir.Away, MainManager.player.transform);
            p[0].MoveTowards(-0.2f, 14.5f, 9.6f);
            p[1].MoveTowards(-2, 14.42f, 9.95f);
            p[2].MoveTowards(-3.15f, 14.5f, 9.3f);
            yield return halfsec;
            if (MainManager.map.chompy != null)
            {
                MainManager.map.chompy.flip = true;
            }
            // Entity 6 is placed at (11, 14, 10), walks in to talk, and later returns to that same
            // point before it is destroyed.
            e.alwaysactive = true;
            e.transform.position = new Vector3(11, 14, 10);
            e.MoveTowards(2.55f, 14.5f, 10.4f);
            // The scene goes on only when entity 6 has finished its forced move and the party has
            // stopped.
            while (e.forcemove || !MainManager.PartyIsNotMoving())
            {
                yield return null;
            }
            for (int i = 0; i < p.Length; i++)
            {
                p[i].flip = true;
                p[i].backsprite = false;
            }
            yield return null;
            // e.npcdata is passed with the dialogue, tying the text to this NPC's data.
            MainManager.instance.StartCoroutine(MainManager.SetText(MainManager.map.dialogues[3], true, Vector3.zero, e.transform, e.npcdata));
            while (MainManager.instance.message)
            {
                yield return null;
            }
            e.MoveTowards(new Vector3(11, 14, 10));
            while (e.forcemove)
            {
                yield return null;
            }
            Destroy(e.gameObject);
            // Journal discovery 31 is recorded once the visitor has left.
            MainManager.UpdateJounal(MainManager.Library.Discovery, 31);
            ReturnMapLimits(ml);
            MainManager.ResetCamera();
        }
        yield return null;
        EndEvent();
    }
}
