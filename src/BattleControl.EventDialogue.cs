/*
 * Runs a scripted battle event, chosen by an integer id, as a coroutine on BattleControl, plus
 * four small helpers it uses. EventDialogue sets inevent, hides the choice vine and refreshes the
 * display, then runs one switch case of dialogue, animation, enemy changes or battle endings. Most
 * waits use the same pattern: start a coroutine such as MainManager.SetText, DoAction or
 * CheckDead, then poll a flag or stored Coroutine handle every frame until it clears. After the
 * switch it reorders enemies, clears inevent and refreshes icons and text. EndBattleWon empties
 * enemydata, so cases that call it leave an empty enemy list for that closing step.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public partial class BattleControl : MonoBehaviour
{
    private IEnumerator EventDialogue(int id)
    {
        // inevent stays true for the whole event and is only cleared after the switch, so any code
        // reading it sees the event as running across every yield below.
        inevent = true;
        caninputcooldown = 0f;
        blockcooldown = 0f;
        // The choice vine is moved far off screen rather than destroyed, so the same object can be
        // shown again later; the null check covers battles where none exists.
        if (choicevine != null)
        {
            choicevine.transform.position = new Vector3(0f, 999f);
        }
        // The display is refreshed before the switch so each case starts from current animations,
        // text and enemy HP bars.
        UpdateAnim();
        UpdateText();
        RefreshEnemyHP();
        switch (id)
        {
            case 0:
                // Player 0 turns toward player 1 while the line is spoken from player 1's
                // transform, so these cases need at least two party members.
                MainManager.instance.playerdata[0].battleentity.FaceTowards(MainManager.instance.playerdata[1].battleentity.transform.position);
                StartCoroutine(MainManager.SetText(MainManager.commondialogue[12], canskip: true, default(Vector3), MainManager.instance.playerdata[1].battleentity.transform, null));
                // Unity runs a started coroutine up to its first yield inside StartCoroutine, so
                // this wait works only if SetText has raised message by then; otherwise the loop
                // ends at once.
                while (MainManager.instance.message)
                {
                    yield return null;
                }
                // Every party entity is flipped after the line, so all of them face the same way
                // again before the demonstration.
                for (int n2 = 0; n2 < MainManager.instance.playerdata.Length; n2++)
                {
                    MainManager.instance.playerdata[n2].battleentity.flip = true;
                }
                yield return null;
                // The demonstration runs only while flagvar[11] is 0; the write of 1 after it
                // stops a second call with id 0 from repeating it.
                if (MainManager.instance.flagvar[11] == 0)
                {
                    demomode = true;
                    target = 0;
                    // avaliabletargets is pointed at the same enemydata array, not a copy, so
                    // target 0 is the first entry of the live enemy list.
                    avaliabletargets = enemydata;
                    currentturn = 1;
                    // currentturn is set to the acting player's index before each DoAction, first
                    // 1 for player 1, then 0 for player 0, and each action is awaited through the
                    // action flag.
                    StartCoroutine(DoAction(MainManager.instance.playerdata[1].battleentity, -1));
                    while (action)
                    {
                        yield return null;
                    }
                    StartCoroutine(MainManager.SetText(MainManager.commondialogue[19], canskip: true, default(Vector3), MainManager.instance.playerdata[0].battleentity.transform));
                    while (MainManager.instance.message)
                    {
                        yield return null;
                    }
                    currentturn = 0;
                    StartCoroutine(DoAction(MainManager.instance.playerdata[0].battleentity, -1));
                    while (action)
                    {
                        yield return null;
                    }
                    // After both demonstration actions, every party member gets cantmove 1 and has
                    // skills and items unlocked.
                    for (int n3 = 0; n3 < MainManager.instance.playerdata.Length; n3++)
                    {
                        MainManager.instance.playerdata[n3].cantmove = 1;
                        MainManager.instance.playerdata[n3].lockskills = false;
                        MainManager.instance.playerdata[n3].lockitems = false;
                    }
                }
                // demomode is cleared on both paths, whether or not the demonstration ran.
                demomode = false;
                MainManager.instance.flagvar[11] = 1;
                break;
            case 1:
                StartCoroutine(MainManager.SetText(MainManager.commondialogue[15], canskip: true, default(Vector3), MainManager.instance.playerdata[0].battleentity.transform));
                while (MainManager.instance.message)
                {
                    yield return null;
                }
                break;
            case 2:
                // The extra boxed line plays only when flagvar[11] is 2; the normal line follows
                // in both cases.
                if (MainManager.instance.flagvar[11] == 2)
                {
                    StartCoroutine(MainManager.SetText("|boxstyle,4|" + MainManager.commondialogue[17], canskip: true, default(Vector3)));
                    while (MainManager.instance.message)
                    {
                        yield return null;
                    }
                }
                StartCoroutine(MainManager.SetText(MainManager.commondialogue[18], canskip: true, default(Vector3), MainManager.instance.playerdata[0].battleentity.transform));
                while (MainManager.instance.message)
                {
                    yield return null;
                }
                enemydata[0].battleentity.animstate = 13;
                // Skills and items are unlocked for the whole party and flagvar[11] moves to 3, so
                // this case leaves the same flag value whichever branch ran.
                for (int n4 = 0; n4 < MainManager.instance.playerdata.Length; n4++)
                {
                    MainManager.instance.playerdata[n4].lockskills = false;
                    MainManager.instance.playerdata[n4].lockitems = false;
                }
                MainManager.instance.flagvar[11] = 3;
                break;
            case 3:
                // Players 0 and 1 turn toward player 2, who speaks, so this case needs at least
                // three party members.
                MainManager.instance.playerdata[0].battleentity.FaceTowards(MainManager.instance.playerdata[2].battleentity.transform.position);
                MainManager.instance.playerdata[1].battleentity.FaceTowards(MainManager.instance.playerdata[2].battleentity.transform.position);
                StartCoroutine(MainManager.SetText(MainManager.commondialogue[20], canskip: true, default(Vector3), MainManager.instance.playerdata[2].battleentity.transform));
                while (MainManager.instance.message)
                {
                    yield return null;
                }
                MainManager.instance.playerdata[0].battleentity.flip = true;
                MainManager.instance.playerdata[1].battleentity.flip = true;
                MainManager.instance.flags[24] = true;
                // flags[24] is set, then half a second passes before SetMaxOptions, so the menu is
                // rebuilt after the flag change.
                yield return EventControl.halfsec;
                SetMaxOptions();
                break;
            case 4:
                StartCoroutine(MainManager.SetText(MainManager.commondialogue[27], canskip: true, default(Vector3), MainManager.instance.playerdata[0].battleentity.transform));
                while (MainManager.instance.message)
                {
                    yield return null;
                }
                // The camera is sent toward enemy 0 at speed 0.03 and given half a second to
                // travel before the enemy's demonstration action starts.
                MainManager.instance.camtargetpos = enemydata[0].battleentity.transform.position;
                MainManager.instance.camspeed = 0.03f;
                yield return EventControl.halfsec;
                demomode = true;
                // Enemy 0 acts under demomode with argument 0; demomode is cleared again only
                // after the action flag drops.
                StartCoroutine(DoAction(enemydata[0].battleentity, 0));
                while (action)
                {
                    yield return null;
                }
                demomode = false;
                StartCoroutine(MainManager.SetText(MainManager.commondialogue[28], canskip: true, default(Vector3), MainManager.instance.playerdata[0].battleentity.transform));
                while (MainManager.instance.message)
                {
                    yield return null;
                }
                // Enemy 0 gets cantmove 0 and flagvar[11] goes back to 1 after the second line.
                enemydata[0].cantmove = 0;
                MainManager.instance.flagvar[11] = 1;
                break;
            case 5:
                // The line is skipped when player 1 has 0 or less HP, but flagvar[11] is set to 3
                // either way.
                if (MainManager.instance.playerdata[1].hp > 0)
                {
                    StartCoroutine(MainManager.SetText(MainManager.commondialogue[29], canskip: true, default(Vector3), MainManager.instance.playerdata[1].battleentity.transform));
                    while (MainManager.instance.message)
                    {
                        yield return null;
                    }
                }
                MainManager.instance.flagvar[11] = 3;
                break;
            case 6:
                enemydata[1].battleentity.animstate = 11;
                // GetComponentInChildren returns only the first ParticleSystem under the enemy
                // model, and this line needs one to exist.
                enemydata[1].battleentity.model.GetComponentInChildren<ParticleSystem>().Play();
                for (int n = 0; n < MainManager.instance.playerdata.Length; n++)
                {
                    MainManager.instance.playerdata[n].battleentity.animstate = 13;
                }
                // The spin loop plays on channel 9 for one second, and channel 9 is then stopped
                // before the one-shot sound.
                MainManager.PlaySound("Spin2", 9, 0.7f, 0.9f, loop: true);
                yield return EventControl.sec;
                MainManager.StopSound(9);
                MainManager.PlaySound("Spin4", -1, 1f, 1.1f);
                // The new entity is placed 3.5 units above enemy 1 and parented to the battle map,
                // and enemy 1 is moved to y = -1000 in the same frame so only the new entity is
                // seen.
                EntityControl moth = EntityControl.CreateNewEntity("tmoth", 2, enemydata[1].battleentity.transform.position + Vector3.up * 3.5f);
                moth.animstate = 11;
                moth.spin = Vector3.up * -20f;
                moth.onground = false;
                moth.transform.parent = battlemap.transform;
                moth.CreateFeet();
                enemydata[1].battleentity.transform.position = new Vector3(0f, -1000f);
                yield return null;
                moth.overrridejump = true;
                moth.animstate = 11;
                // overrridejump and animstate are written again on every frame of the fall, so
                // nothing else can change them until the entity reports onground.
                while (!moth.onground)
                {
                    moth.overrridejump = true;
                    moth.animstate = 11;
                    yield return null;
                }
                moth.spin = Vector3.zero;
                moth.animstate = 18;
                yield return EventControl.halfsec;
                StartCoroutine(MainManager.SetText(MainManager.commondialogue[30], canskip: true, default(Vector3), MainManager.instance.playerdata[0].battleentity.transform));
                while (MainManager.instance.message)
                {
                    yield return null;
                }
                yield return EventControl.quartersec;
                // ExitBattle is called after the last line; the tail of this coroutine still runs
                // after break.
                ExitBattle();
                break;
            case 7:
                // Only Freeze, Poison, Numb and Sleep are cleared from enemy 0; any other
                // condition stays.
                HealConditions(ref enemydata[0]);
                MainManager.PlaySound("Roar");
                enemydata[0].battleentity.animstate = 100;
                for (int n = 0; n < MainManager.instance.playerdata.Length; n++)
                {
                    if (MainManager.instance.playerdata[n].hp > 0)
                    {
                        MainManager.instance.playerdata[n].battleentity.animstate = 11;
                    }
                }
                yield return EventControl.sec;
                // Both new enemies are added off screen at x = 20. The single frame wait before
                // indexing is needed because the code then writes enemydata[1] and enemydata[2],
                // so the new entries must be at those indices.
                AddNewEnemy(8, new Vector3(20f, 0f));
                AddNewEnemy(1, new Vector3(20f, 0f));
                yield return null;
                enemydata[1].battlepos = new Vector3(0.85f, 0f);
                enemydata[2].battlepos = new Vector3(7.2f, 0f);
                enemydata[1].cantmove = 1;
                enemydata[2].cantmove = 1;
                // progress grows by TieFramerate(0.015) each frame; at a step of 0.015 the slide
                // takes 67 frames, because 66 steps reach 0.99 and the 67th reaches 1.005.
                for (float progress = 0f; progress < 1f; progress += MainManager.TieFramerate(0.015f))
                {
                    for (int i = 0; i < 2; i++)
                    {
                        // Gravity is off and animation overridden during the slide, so the entity
                        // follows the Lerp position exactly; only the second new enemy (i == 1)
                        // gets animstate 23.
                        enemydata[1 + i].battleentity.rigid.useGravity = false;
                        enemydata[1 + i].battleentity.overrideanim = true;
                        if (i == 1)
                        {
                            enemydata[1 + i].battleentity.animstate = 23;
                        }
                        // Each frame interpolates from the fixed start (20, 0) to the target
                        // battlepos, so the start is not read from the entity's moving position.
                        enemydata[1 + i].battleentity.transform.position = Vector3.Lerp(new Vector3(20f, 0f), enemydata[1 + i].battlepos, progress);
                    }
                    yield return null;
                }
                // The loop can stop before progress reaches exactly 1, so the last Lerp may leave
                // each enemy just short of battlepos; gravity, animstate 0 and overrideanim false
                // are restored afterward.
                for (int n = 0; n < 2; n++)
                {
                    enemydata[1 + n].battleentity.rigid.useGravity = true;
                    enemydata[1 + n].battleentity.animstate = 0;
                    enemydata[1 + n].battleentity.overrideanim = false;
                }
                UpdateAnim();
                enemydata[0].battleentity.animstate = 102;
                // The order 1, 0, 2 is passed to ReorganizeEnemies after both newcomers have
                // landed.
                ReorganizeEnemies(new int[3] { 1, 0, 2 });
                yield return new WaitForSeconds(0.75f);
                break;
            case 8:
                MainManager.PlaySound("Roar");
                enemydata[0].battleentity.animstate = 100;
                for (int n = 0; n < MainManager.instance.playerdata.Length; n++)
                {
                    if (MainManager.instance.playerdata[n].hp > 0)
                    {
                        MainManager.instance.playerdata[n].battleentity.animstate = 11;
                    }
                }
                yield return EventControl.sec;
                // StatEffect with 5 runs on enemy 0 alongside the sound, and half a second later
                // enemy 0 gets moves = 2.
                StartCoroutine(StatEffect(enemydata[0].battleentity, 5));
                MainManager.PlaySound("StatUp");
                yield return EventControl.halfsec;
                enemydata[0].battleentity.animstate = 102;
                enemydata[0].moves = 2;
                UpdateAnim();
                yield return new WaitForSeconds(0.75f);
                UpdateConditionIcons();
                break;
            case 9:
                // With a single enemy the else branch runs instead and ends only enemy 0 through
                // CheckDead.
                if (enemydata.Length > 1)
                {
                    // EnemyInField results are checked against -1 throughout, and -1 is treated as
                    // absent.
                    int vineid = EnemyInField(22);
                    int acolyteid = EnemyInField(21);
                    if (vineid > -1)
                    {
                        enemydata[vineid].battleentity.animstate = 18;
                        enemydata[vineid].battleentity.spin = new Vector3(0f, 20f);
                        // Setting hp to 0 and disabling kinematics, gravity and the collider keeps
                        // physics from moving the vine while the scripted shrink below drives it.
                        enemydata[vineid].battleentity.rotater.gameObject.AddComponent<DialogueAnim>().SetUp(Vector3.one, Vector3.zero, 0.1f);
                        enemydata[vineid].hp = 0;
                        enemydata[vineid].battleentity.shrink = true;
                        enemydata[vineid].battleentity.rigid.isKinematic = true;
                        enemydata[vineid].battleentity.rigid.useGravity = false;
                        enemydata[vineid].battleentity.ccol.enabled = false;
                        MainManager.PlaySound("Vine2");
                        // The acolyte checks are repeated before each use because its hp is
                        // re-read each time, not stored once.
                        if (acolyteid > -1 && enemydata[acolyteid].hp > 0)
                        {
                            enemydata[acolyteid].battleentity.overrideanim = true;
                            enemydata[acolyteid].battleentity.overrridejump = true;
                            enemydata[acolyteid].battleentity.animstate = 11;
                        }
                        MainManager.ShakeScreen(Vector3.one * 0.05f, 0.5f);
                        yield return new WaitForSeconds(0.6f);
                        if (acolyteid > -1 && enemydata[acolyteid].hp > 0)
                        {
                            MainManager.PlaySound("Fall");
                        }
                        // shrinktimer runs from 0 to 20 in TieFramerate(1) steps. At 10, the
                        // vine's scale is 1 − 10/20 = 0.5 and a living acolyte's height is
                        // Lerp(3.4, 0.2, 0.5) = 1.8.
                        float shrinktimer = 0f;
                        MainManager.PlaySound("ChargeDown");
                        bool sound = false;
                        do
                        {
                            if (acolyteid > -1 && enemydata[acolyteid].hp > 0)
                            {
                                enemydata[acolyteid].battleentity.height = Mathf.Lerp(3.4f, 0.2f, shrinktimer / 20f);
                            }
                            else if (!sound)
                            {
                                MainManager.PlaySound("ItemBounce0");
                                sound = true;
                            }
                            enemydata[vineid].battleentity.startscale = Vector3.one * (1f - shrinktimer / 20f);
                            enemydata[vineid].battleentity.transform.position += new Vector3(0f, 0f - MainManager.TieFramerate(0.2f));
                            shrinktimer += MainManager.TieFramerate(1f);
                            yield return null;
                        }
                        while (shrinktimer < 20f);
                        // The vine is parked at y = 9999; its GameObject is destroyed only in the
                        // living-acolyte branch below.
                        enemydata[vineid].battleentity.transform.position = new Vector3(0f, 9999f);
                        if (acolyteid > -1 && enemydata[acolyteid].hp > 0)
                        {
                            // The acolyte jumps, then waits half a second so it has left the
                            // ground before the onground poll begins.
                            enemydata[acolyteid].battleentity.Jump();
                            yield return EventControl.halfsec;
                            while (!enemydata[acolyteid].battleentity.onground)
                            {
                                yield return null;
                            }
                            yield return new WaitForSeconds(0.2f);
                            // Once landed, the acolyte becomes a ground unit: height and sprite
                            // offset are zeroed, overrides cleared, and ResetData reloads its
                            // cursor offset and resistances.
                            enemydata[acolyteid].position = BattlePosition.Ground;
                            Object.Destroy(enemydata[vineid].battleentity.gameObject);
                            enemydata[acolyteid].battleentity.height = 0f;
                            enemydata[acolyteid].battleentity.sprite.transform.localPosition = Vector3.zero;
                            enemydata[acolyteid].battleentity.overrideanim = false;
                            enemydata[acolyteid].battleentity.overrridejump = false;
                            enemydata[acolyteid].battleentity.overridefly = false;
                            enemydata[acolyteid].battleentity.basestate = 13;
                            ResetData(ref enemydata[acolyteid]);
                        }
                    }
                    // A dead acolyte has its eventondeath set to -1 before CheckDead starts, so
                    // CheckDead reads the cleared value.
                    if (acolyteid > -1 && enemydata[acolyteid].hp == 0)
                    {
                        enemydata[acolyteid].eventondeath = -1;
                        StartCoroutine(CheckDead());
                    }
                }
                else
                {
                    enemydata[0].eventondeath = -1;
                    StartCoroutine(CheckDead());
                }
                ReorganizeEnemies();
                break;
            case 10:
                {
                    // This case reads extraentities[0] and the enemy found for 24, and has no
                    // absence check for either.
                    extraentities[0].overrideanim = true;
                    extraentities[0].animstate = 11;
                    int guardianid = EnemyInField(24);
                    enemydata[guardianid].battleentity.basestate = 11;
                    enemydata[guardianid].battleentity.BreakIce();
                    // A flying enemy is dropped first, and its stored droproutine is polled until
                    // it returns to null before the camera moves.
                    if (enemydata[guardianid].position == BattlePosition.Flying)
                    {
                        enemydata[guardianid].battleentity.droproutine = enemydata[guardianid].battleentity.StartCoroutine(enemydata[guardianid].battleentity.Drop());
                        while (enemydata[guardianid].battleentity.droproutine != null)
                        {
                            yield return null;
                        }
                    }
                    MainManager.instance.camtargetpos = new Vector3(1.25f, 1.5f, 2f);
                    yield return new WaitForSeconds(0.75f);
                    // cancelupdate is set before the closing line, so the flag is already up
                    // during the dialogue and the kill that follows.
                    cancelupdate = true;
                    StartCoroutine(MainManager.SetText("|boxstyle,1||center||shaky||halfline||size,1.75|" + MainManager.commondialogue[92], canskip: true, default(Vector3), extraentities[0].transform));
                    while (MainManager.instance.message)
                    {
                        yield return null;
                    }
                    extraentities[0].animstate = 17;
                    // Every enemy gets hp 0 and eventondeath -1 before CheckDead, so the CheckDead
                    // started below finds the whole field defeated.
                    for (int n = 0; n < enemydata.Length; n++)
                    {
                        enemydata[n].hp = 0;
                        enemydata[n].eventondeath = -1;
                    }
                    SetDefaultCamera(snap: true);
                    yield return EventControl.halfsec;
                    // The handle is stored in checkingdead and polled until it returns to null;
                    // the loop depends on it being cleared when CheckDead ends.
                    checkingdead = StartCoroutine(CheckDead());
                    while (checkingdead != null)
                    {
                        yield return null;
                    }
                    break;
                }
            case 11:
                {
                    int eid = EnemyInField(31);
                    EntityControl entity = enemydata[eid].battleentity;
                    entity.overrridejump = true;
                    entity.BreakIce();
                    entity.LockRigid(state: true);
                    entity.jumpheight = 0f;
                    // HasCondition returns an index, and -1 means the condition is missing, so
                    // this BreakIce runs only while Freeze is still present.
                    if (MainManager.HasCondition(MainManager.BattleCondition.Freeze, enemydata[eid]) > -1)
                    {
                        entity.BreakIce();
                    }
                    entity.animstate = 11;
                    MainManager.PlaySound("Umbrella");
                    entity.StartCoroutine(entity.ShakeSprite(new Vector3(0.1f, 0f), 20f));
                    yield return EventControl.quartersec;
                    entity.animstate = 18;
                    yield return EventControl.quartersec;
                    // The umbrella sprite is created 2 units above the entity and slightly in
                    // front (z −0.1), using entry 18 of the loaded sheet.
                    SpriteRenderer umbrella = MainManager.NewSpriteObject(entity.transform.position + new Vector3(0f, 2f, -0.1f), null, Resources.LoadAll<Sprite>("Sprites/Entities/scarlet")[18]);
                    float timer3 = 0f;
                    float maxtimer3 = 60f;
                    entity.overrridejump = true;
                    Vector3 umbrellastart = umbrella.transform.position;
                    Vector3 oldentpos = entity.transform.position;
                    // timer3 runs to 60. The entity's curve uses timer3 / 60 × 3, clamped to 1, so
                    // it finishes by 20; at 10 it is one half. The umbrella's curve spans the full
                    // 60 while it spins 20 degrees per step.
                    do
                    {
                        entity.transform.position = MainManager.BeizierCurve3(oldentpos, oldentpos + new Vector3(0.5f, 0f), 0.25f, Mathf.Clamp01(timer3 / maxtimer3 * 3f));
                        umbrella.transform.position = MainManager.BeizierCurve3(umbrellastart, new Vector3(12f, 1f), 4f, timer3 / maxtimer3);
                        umbrella.transform.Rotate(0f, 0f, MainManager.TieFramerate(20f));
                        timer3 += MainManager.TieFramerate(1f);
                        yield return null;
                    }
                    while (timer3 < maxtimer3);
                    Object.Destroy(umbrella.gameObject);
                    yield return new WaitForSeconds(0.75f);
                    // EndBattleWon adds all enemies' exp, empties enemydata and starts
                    // AddExperience.
                    EndBattleWon(addexp: true, null);
                    break;
                }
            case 12:
                {
                    int enemyid = EnemyInField(51);
                    enemydata[enemyid].battleentity.animstate = 18;
                    // The speaker's overrides are set so its animstate 18 holds through the
                    // one-second pause and the line.
                    enemydata[enemyid].battleentity.SetOverrides(anim: true, move: true, jump: true, fly: true, rflip: true, vflip: false);
                    enemydata[enemyid].battleentity.notalk = true;
                    yield return EventControl.sec;
                    StartCoroutine(MainManager.SetText(MainManager.commondialogue[160], canskip: true, default(Vector3), enemydata[enemyid].battleentity.transform));
                    while (MainManager.instance.message)
                    {
                        yield return null;
                    }
                    yield return EventControl.halfsec;
                    // enemyid is reused for a second lookup; if 23 is present, its exp is zeroed
                    // before hp, so EndBattleWon adds nothing for it.
                    enemyid = EnemyInField(23);
                    if (enemyid > -1)
                    {
                        enemydata[enemyid].exp = 0;
                        enemydata[enemyid].battleentity.animstate = 11;
                        enemydata[enemyid].hp = 0;
                    }
                    EndBattleWon(addexp: true, null);
                    break;
                }
            case 13:
                {
                    int t = EnemyInField(99);
                    int venusid = EnemyInField(50);
                    // The whole sequence runs only when 50 is present; the entity found for 99 is
                    // then used without its own check.
                    if (venusid > -1)
                    {
                        ClearStatus(ref enemydata[venusid]);
                        // The Coroutine handle is stored in deathcoroutine so the wait further
                        // down can poll it until the death animation ends.
                        enemydata[t].battleentity.deathcoroutine = StartCoroutine(enemydata[t].battleentity.Death(hurt: true));
                        enemydata[venusid].battleentity.overrideanim = true;
                        enemydata[venusid].battleentity.animstate = 105;
                        MainManager.PlaySound("TidalDeath", -1, 1.125f);
                        yield return EventControl.sec;
                        yield return EventControl.tenthsec;
                        MainManager.DeathSmoke(enemydata[venusid].battleentity.transform.position + new Vector3(-1.5f, 0f, -0.1f));
                        MainManager.ShakeScreen(0.05f, 0.25f);
                        MainManager.PlaySound("Death3");
                        yield return EventControl.quartersec;
                        // While the other death plays, Flipped is applied with a value of 2, and
                        // size and cursoroffset are changed.
                        MainManager.SetCondition(MainManager.BattleCondition.Flipped, enemydata[venusid], 2);
                        enemydata[venusid].size = 2.75f;
                        enemydata[venusid].cursoroffset = new Vector3(-2.5f, 1.5f);
                        while (enemydata[t].battleentity.deathcoroutine != null)
                        {
                            yield return null;
                        }
                        // VenusBattle.SetUp and basestate 15 run only after the death coroutine
                        // handle clears, then ReorganizeEnemies updates positions.
                        enemydata[venusid].battleentity.GetComponent<VenusBattle>().SetUp(enemydata[venusid].battleentity);
                        enemydata[venusid].battleentity.basestate = 15;
                        ReorganizeEnemies();
                    }
                    break;
                }
            case 14:
                {
                    MainManager.ShakeScreen(0.05f, 0.85f);
                    int tail = EnemyInField(99);
                    int venusid = EnemyInField(50);
                    enemydata[venusid].battleentity.overrideanim = true;
                    MainManager.PlaySound("TidalDeath");
                    enemydata[venusid].battleentity.animstate = 18;
                    yield return EventControl.sec;
                    yield return EventControl.halfsec;
                    // eventondeath is cleared before Death starts, and the second enemy (99) is
                    // only killed when present.
                    enemydata[venusid].eventondeath = -1;
                    if (tail > -1)
                    {
                        StartCoroutine(enemydata[tail].battleentity.Death(hurt: true));
                        enemydata[tail].hp = 0;
                        enemydata[tail].eventondeath = -1;
                    }
                    enemydata[venusid].battleentity.deathcoroutine = StartCoroutine(enemydata[venusid].battleentity.Death(hurt: true));
                    // Venus's death is awaited through its stored handle, then CheckDead through
                    // checkingdead.
                    while (enemydata[venusid].battleentity.deathcoroutine != null)
                    {
                        yield return null;
                    }
                    checkingdead = StartCoroutine(CheckDead());
                    while (checkingdead != null)
                    {
                        yield return null;
                    }
                    // EndBattleWon is called only if AliveEnemies reports no enemy with hp above 0
                    // after CheckDead finishes.
                    if (AliveEnemies() == 0)
                    {
                        EndBattleWon(addexp: true, null);
                    }
                    break;
                }
            case 15:
                {
                    // The enemies found for 85 and 86 are used without a -1 check, so both must be
                    // on the field.
                    int c2 = EnemyInField(85);
                    enemydata[c2].battleentity.BreakIce();
                    int c3 = EnemyInField(86);
                    enemydata[c3].battleentity.BreakIce();
                    yield return EventControl.halfsec;
                    StartCoroutine(MainManager.SetText(MainManager.commondialogue[163], canskip: true, default(Vector3), enemydata[c2].battleentity.transform));
                    while (MainManager.instance.message)
                    {
                        yield return null;
                    }
                    StartCoroutine(MainManager.SetText(MainManager.commondialogue[164], canskip: true, default(Vector3), enemydata[c3].battleentity.transform));
                    while (MainManager.instance.message)
                    {
                        yield return null;
                    }
                    MainManager.PlaySound("Flee");
                    enemydata[c2].battleentity.flip = true;
                    enemydata[c3].battleentity.flip = true;
                    // Both flee toward x = 15 at speed 50; enemyencounter[85, 0] and [86, 0] are
                    // reset to 0 while they run.
                    enemydata[c2].battleentity.ForceMove(new Vector3(15f, 0f), 50f, check: true);
                    enemydata[c3].battleentity.ForceMove(new Vector3(15f, 0f), 50f, check: true);
                    MainManager.instance.enemyencounter[85, 0] = 0;
                    MainManager.instance.enemyencounter[86, 0] = 0;
                    // Only the first enemy's forcemoving is polled, since both start the same move
                    // in the same frame.
                    while (enemydata[c2].battleentity.forcemoving != null)
                    {
                        yield return null;
                    }
                    // CleanKill removes both at x = 15, then one frame passes before ExitBattle.
                    CleanKill(ref enemydata[c2], new Vector3(15f, 0f));
                    CleanKill(ref enemydata[c3], new Vector3(15f, 0f));
                    yield return null;
                    ExitBattle();
                    break;
                }
            case 16:
                {
                    int tank = EnemyInField(95);
                    // The tank's exp is added to expreward now, because this entry is later
                    // replaced and the case ends with RefreshEXP rather than EndBattleWon.
                    expreward += enemydata[tank].exp;
                    for (int n5 = 0; n5 < enemydata.Length; n5++)
                    {
                        enemydata[n5].battleentity.animstate = 11;
                    }
                    // The looping shake sound uses channel 9 and is stopped by name and by channel
                    // after the dialogue.
                    MainManager.PlaySound("UltimaxTankShakingDeathLoop", 9, 1f, 0.75f, loop: true);
                    MainManager.ShakeScreen(0.1f, -1f);
                    StartCoroutine(MainManager.SetText(MainManager.commondialogue[171], canskip: true, default(Vector3), enemydata[tank].battleentity.transform));
                    // smoketimer starts at 30 and drops by framestep each frame; at 0 or below a
                    // smoke puff is spawned and the timer resets to 30, so puffs repeat while the
                    // line is shown. Each puff's x offset falls between −1 and 3.
                    float smoketimer = 30f;
                    while (MainManager.instance.message)
                    {
                        if (smoketimer > 0f)
                        {
                            smoketimer -= MainManager.framestep;
                        }
                        else
                        {
                            MainManager.DeathSmoke(enemydata[tank].battleentity.transform.position + new Vector3(1f + Random.Range(-2f, 2f), 2f, -2f));
                            smoketimer = 30f;
                        }
                        yield return null;
                    }
                    MainManager.ShakeScreen(0.2f, 3f);
                    yield return EventControl.sec;
                    MainManager.StopSound("UltimaxTankShakingDeathLoop");
                    MainManager.PlaySound("UltimaxTankDeathExplosion");
                    MainManager.StopSound(9);
                    // The explosion particle is scaled to 5 and every other enemy is thrown away
                    // with ArcMovement.
                    MainManager.PlayParticle("explosion", enemydata[tank].battleentity.transform.position).transform.localScale = Vector3.one * 5f;
                    for (int n6 = 0; n6 < enemydata.Length; n6++)
                    {
                        if (n6 != tank)
                        {
                            StartCoroutine(MainManager.ArcMovement(enemydata[n6].battleentity.gameObject, MainManager.RandomVector(10f, 0f, 2f) + new Vector3(0f, 3f), 10f, 29f));
                        }
                    }
                    yield return EventControl.quartersec;
                    // A new enemy (72) is added 20 units up at the old tank's x. The old entry is
                    // parked at y = −999 with its rigidbody locked and eventondeath cleared.
                    AddNewEnemy(72, new Vector3(enemydata[tank].battleentity.transform.position.x, 20f));
                    enemydata[tank].battleentity.transform.position = new Vector3(0f, -999f);
                    enemydata[tank].battleentity.LockRigid(state: true);
                    enemydata[tank].eventondeath = -1;
                    yield return null;
                    // After a one-frame wait, tank is pointed at lastaddedid, so from here on
                    // every use of tank refers to the new enemy.
                    tank = lastaddedid;
                    yield return EventControl.quartersec;
                    // Every enemy but the new one gets CleanKill, including the parked old tank.
                    for (int n7 = 0; n7 < enemydata.Length; n7++)
                    {
                        if (n7 != tank)
                        {
                            CleanKill(ref enemydata[n7], Vector3.zero);
                        }
                    }
                    yield return EventControl.sec;
                    yield return EventControl.sec;
                    enemydata[tank].battleentity.animstate = 11;
                    enemydata[tank].battleentity.spin = new Vector3(0f, 20f);
                    // The new enemy spins and is forced down to y = 0 at its own x; forcemoving is
                    // polled until the landing ends.
                    enemydata[tank].battleentity.ForceMove(new Vector3(enemydata[tank].battleentity.transform.position.x, 0f), 30f, check: false);
                    MainManager.PlaySound("Fall", -1, 0.8f);
                    yield return null;
                    while (enemydata[tank].battleentity.forcemoving != null)
                    {
                        yield return null;
                    }
                    MainManager.PlaySound("Death3");
                    MainManager.ShakeScreen(0.1f, 0.5f);
                    // The rigidbody is unlocked only after landing, then smoke, a shake and a jump
                    // follow.
                    enemydata[tank].battleentity.LockRigid(state: false);
                    enemydata[tank].battleentity.animstate = 102;
                    enemydata[tank].battleentity.spin = Vector3.zero;
                    MainManager.DeathSmoke(enemydata[tank].battleentity.transform.position);
                    yield return EventControl.halfsec;
                    StartCoroutine(enemydata[tank].battleentity.ShakeSprite(0.1f, 30f));
                    yield return EventControl.halfsec;
                    enemydata[tank].battleentity.overrridejump = true;
                    MainManager.PlaySound("Jump");
                    enemydata[tank].battleentity.Jump();
                    enemydata[tank].battleentity.animstate = 13;
                    enemydata[tank].battleentity.basestate = 13;
                    yield return EventControl.sec;
                    MainManager.StopSound(9);
                    // Channel 9 is stopped again and screenshake is zeroed, so the shake from
                    // before the dialogue does not carry past the event.
                    MainManager.screenshake = Vector3.zero;
                    checkingdead = StartCoroutine(CheckDead());
                    while (checkingdead != null)
                    {
                        yield return null;
                    }
                    // RefreshEXP is called after CheckDead to show the exp added at the start of
                    // this case.
                    RefreshEXP();
                    break;
                }
            case 17:
                {
                    int enemyid = EnemyInField(90);
                    enemydata[enemyid].battleentity.animstate = 116;
                    // Music fades only for a non-hologram entity, and the same check later picks
                    // ExitBattle or EndBattleWon.
                    if (!enemydata[enemyid].battleentity.hologram)
                    {
                        MainManager.FadeMusic(0.03f);
                    }
                    yield return EventControl.sec;
                    yield return EventControl.halfsec;
                    enemydata[enemyid].eventondeath = -1;
                    if (!enemydata[enemyid].battleentity.hologram)
                    {
                        ExitBattle();
                    }
                    else
                    {
                        EndBattleWon(addexp: true, null);
                    }
                    break;
                }
            case 18:
                {
                    int enemyid = EnemyInField(91);
                    // A new Drop is started only if no droproutine is running and height is
                    // above 0.15. The loop below then waits for droproutine to clear.
                    if (enemydata[enemyid].battleentity.droproutine == null && enemydata[enemyid].battleentity.height > 0.15f)
                    {
                        enemydata[enemyid].battleentity.droproutine = StartCoroutine(enemydata[enemyid].battleentity.Drop());
                    }
                    // startdrop is set to true after the conditional Drop, whether or not a new
                    // Drop was started.
                    startdrop = true;
                    while (enemydata[enemyid].battleentity.droproutine != null)
                    {
                        yield return null;
                    }
                    enemydata[enemyid].battleentity.overrideanim = true;
                    enemydata[enemyid].battleentity.animstate = 18;
                    yield return EventControl.sec;
                    yield return EventControl.halfsec;
                    enemydata[enemyid].battleentity.animstate = 110;
                    yield return null;
                    enemydata[enemyid].eventondeath = -1;
                    // The closing line is shown only when the entity is not a hologram; the win
                    // follows either way.
                    if (!enemydata[enemyid].battleentity.hologram)
                    {
                        MainManager.DialogueText(MainManager.commondialogue[177], enemydata[enemyid].battleentity.transform);
                        while (MainManager.instance.message)
                        {
                            yield return null;
                        }
                    }
                    EndBattleWon(addexp: true, null);
                    break;
                }
            case 19:
                {
                    int enemyid = EnemyInField(98);
                    // SpitOut runs only when ate is set. gottaspit is cleared half a second in,
                    // then the stored spitout handle is polled until null.
                    if (enemydata[enemyid].ate != null)
                    {
                        spitout = StartCoroutine(SpitOut(enemydata[enemyid].battleentity));
                        yield return EventControl.halfsec;
                        gottaspit = false;
                        while (spitout != null)
                        {
                            yield return null;
                        }
                    }
                    enemydata[enemyid].eventondeath = -1;
                    checkingdead = StartCoroutine(CheckDead());
                    while (checkingdead != null)
                    {
                        yield return null;
                    }
                    break;
                }
        }
        // The closing steps follow the switch, so they come after ExitBattle or EndBattleWon in
        // the cases that call them; inevent is cleared only after the swap reorder.
        ReorganizeEnemies(swap: true);
        inevent = false;
        UpdateConditionIcons();
        UpdateText();
    }

    /// <summary>
    /// The condition is removed on data, which is passed by reference, so the caller's array entry
    /// is the one changed; other conditions are untouched.
    /// </summary>
    private void HealConditions(ref MainManager.BattleData data)
    {
        MainManager.RemoveCondition(MainManager.BattleCondition.Freeze, data);
        MainManager.RemoveCondition(MainManager.BattleCondition.Poison, data);
        MainManager.RemoveCondition(MainManager.BattleCondition.Numb, data);
        MainManager.RemoveCondition(MainManager.BattleCondition.Sleep, data);
    }

    /// <summary>
    /// Counts enemies with hp above 0. An empty enemydata, such as after EndBattleWon, gives 0.
    /// </summary>
    private int AliveEnemies()
    {
        int num = 0;
        for (int i = 0; i < enemydata.Length; i++)
        {
            if (enemydata[i].hp > 0)
            {
                num++;
            }
        }
        return num;
    }

    /// <summary>
    /// When addexp is true, adds every enemy's exp except indices in skipids; with exp 5, 3, 7 and
    /// skipids {1}, expreward grows by 12. A null skipids skips none. enemydata is then replaced by
    /// an empty array and AddExperience starts.
    /// </summary>
    private void EndBattleWon(bool addexp, int[] skipids)
    {
        if (addexp)
        {
            for (int i = 0; i < enemydata.Length; i++)
            {
                if (skipids == null || !skipids.Contains(i))
                {
                    expreward += enemydata[i].exp;
                }
            }
            RefreshEXP();
        }
        // Emptying the array means later loops over enemydata, such as the ones in AliveEnemies,
        // see no enemies.
        enemydata = new MainManager.BattleData[0];
        cancelupdate = true;
        StartCoroutine(AddExperience());
    }

    /// <summary>
    /// Reloads the enemy template for data.animid and copies back only the cursor offset and the
    /// four resistances; hp and other fields keep their current values.
    /// </summary>
    private void ResetData(ref MainManager.BattleData data)
    {
        MainManager.BattleData enemyData = MainManager.GetEnemyData(data.animid, false);
        data.cursoroffset = enemyData.cursoroffset;
        data.poisonres = enemyData.poisonres;
        data.numbres = enemyData.numbres;
        data.freezeres = enemyData.freezeres;
        data.sleepres = enemyData.sleepres;
    }

}
