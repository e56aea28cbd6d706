/*
 * Battle helpers for enemy turns. They move enemies and party members through coroutine attacks,
 * aim the camera, pick open spots on the field, and apply damage, healing and knockback. The
 * attack coroutines BasicAttack, WingAttack, SeedlingHeadbonk, SeedlingTackle, ScreamWaves and
 * HardSeedVenus each end by setting checkingdead to null. Along the way they move or fly an enemy
 * entity, wait on its forcemove or onground flags, and call DoDamage or PartyDamage. State is
 * shared through BattleControl fields such as enemydata, playertargetID, playertargetentity and
 * actionid, and through the MainManager.instance camera fields, so each camera helper overwrites
 * whatever framing was set before. Timed loops add MainManager.TieFramerate(1) to a counter each
 * frame and compare it with frame counts rather than seconds.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public partial class BattleControl : MonoBehaviour
{
    /// <summary>
    /// Tears down an action command. It stops the running command coroutine, destroys every pip
    /// sprite and button still present, and clears doingaction, which WingAttack polls to know when
    /// the command has ended. The arrays keep their length; only their GameObjects are destroyed.
    /// </summary>
    private void FinishAction()
    {
        if (actionroutine != null)
            StopCoroutine(actionroutine);
        actionroutine = null;

        if (commandsprites != null)
            for (int i = 0; i < commandsprites.Length; i++)
                if (commandsprites[i] != null)
                    Destroy(commandsprites[i].gameObject);

        if (buttons != null)
            for (int i = 0; i < buttons.Length; i++)
                if (buttons[i] != null)
                    Destroy(buttons[i].gameObject);

        doingaction = false;
    }

    /// <summary>
    /// Points the camera at the midpoint of two positions and pulls it back along z by a ninth of
    /// their x separation, so both stay in view. For example, a separation of 9 from GetDistance
    /// sets the offset 1 unit further back than battlecampos.
    /// </summary>
    private void MiddleCamera(Vector3 a, Vector3 b, float camspeed)
    {
        MainManager.instance.camtarget = null;
        MainManager.instance.camtargetpos = Vector3.Lerp(a, b, 0.5f);
        MainManager.instance.camspeed = camspeed;
        MainManager.instance.camoffset = MainManager.battlecampos + new Vector3(0, 0, -MainManager.GetDistance(a.x, b.x) / 9);
    }
    /// <summary>
    /// Frames the acting enemy, enemydata[actionid], together with playertargetentity at the
    /// default speed of 0.1.
    /// </summary>
    private void MiddleCamera()
    {
        MiddleCamera(enemydata[actionid].battleentity.transform.position, playertargetentity.transform.position);
    }
    /// <summary>
    /// These convenience overloads use a camera speed of 0.1.
    /// </summary>
    private void MiddleCamera(Transform a, Transform b)
    {
        MiddleCamera(a.position, b.position, 0.1f);
    }
    private void MiddleCamera(Vector3 a, Vector3 b)
    {
        MiddleCamera(a, b, 0.1f);
    }

    /// <summary>
    /// Returns a random open spot and gives up after 20 tries; see GetFreeSpace(bool).
    /// </summary>
    private System.Nullable<Vector3> GetFreeSpace()
    {
        return GetFreeSpace(false);
    }
    private System.Nullable<Vector3> GetFreeSpace(Vector3[] setpoints, float radius)
    {
        return GetFreeSpace(false);
    }
    /// <summary>
    /// Replaces a rock with the CrackRockBreak prefab at the same position and scale, then destroys
    /// the rock.
    /// </summary>
    private void RockBreak(GameObject rock)
    {
        var InstantRock = Instantiate(Resources.Load("Prefabs/Objects/CrackRockBreak"), rock.transform.position, Quaternion.identity) as GameObject;
        InstantRock.transform.localScale = rock.transform.localScale;

        Destroy(rock.gameObject);
    }
    /// <summary>
    /// Returns the first setpoint that no collected entity is within radius of, or null when every
    /// point is taken or the array is empty. With anyentity, the blockers are every active
    /// EntityControl in the scene whose battle flag is set; otherwise only the enemies' battle
    /// entities count.
    /// </summary>
    private System.Nullable<Vector3> GetFreeSpace(Vector3[] setpoints, float radius, bool anyentity)
    {
        var enemypos = new List<EntityControl>();
        if (anyentity)
        {
            var entities = FindObjectsOfType<EntityControl>();
            for (int i = 0; i < entities.Length; i++)
            {
                if (entities[i].gameObject.activeInHierarchy && entities[i].battle)
                {
                    enemypos.Add(entities[i]);
                }
            }
        }
        else
        {
            for (int i = 0; i < enemydata.Length; i++)
            {
                enemypos.Add(enemydata[i].battleentity);
            }
        }
        var e = enemypos.ToArray();
        for (int i = 0; i < setpoints.Length; i++)
        {
            // Each point's x is clamped to 0..7 and written back into the caller's array, so the
            // caller sees the clamped values afterward. For example, x = 9 becomes 7 before the
            // distance test.
            setpoints[i] = new Vector3(Mathf.Clamp(setpoints[i].x, 0f, 7), setpoints[i].y, setpoints[i].z);
            bool occupied = false;
            for (int j = 0; j < e.Length; j++)
            {
                if (Vector3.Distance(setpoints[i], e[j].transform.position) < radius)
                {
                    occupied = true;
                    break;
                }
            }
            // Points are checked in array order, so earlier entries win when several are free.
            if (!occupied)
                return setpoints[i];
        }
        return null;
    }
    private System.Nullable<Vector3> GetFreeSpace(Vector3[] pos, bool inorder)
    {
        if (!inorder)
            return GetFreeSpace(pos, 0.5f);
        else
        {
            // In order, returns the first pos whose GetDistance to every enemy battle entity is at
            // least 0.5, or null if none qualifies.
            for (int i = 0; i < pos.Length; i++)
            {
                bool skippos = false;
                for (int a = 0; a < enemydata.Length; a++)
                {
                    if (MainManager.GetDistance(enemydata[a].battleentity.transform.position, pos[i]) < 0.5f)
                        skippos = true;
                }
                if (!skippos)
                    return pos[i];
            }
            return null;
        }
    }
    /// <summary>
    /// Samples random ground points with x in 0.25..7 and z in -0.75..0.75. It rejects any point
    /// closer to an enemy than 1.75 times that enemy's size, so an enemy of size 2 blocks a radius
    /// of 3.5. Without tryforever the loop stops after 20 samples and returns null; with it, a &gt;
    /// 0 || tryforever stays true, so it runs until a point is found.
    /// </summary>
    private System.Nullable<Vector3> GetFreeSpace(bool tryforever)
    {
        for (int a = 20; a > 0 || tryforever; a--)
        {
            var output = new Vector3(UnityEngine.Random.Range(0.25f, 7), 0f, UnityEngine.Random.Range(-0.75f, 0.75f));

            bool skippos = false;
            for (int i = 0; i < enemydata.Length; i++)
            {
                if (Vector3.Distance(enemydata[i].entity.transform.position, output) < enemydata[i].size * 1.75f)
                {
                    skippos = true;
                    break;
                }
            }
            if (!skippos)
                return output;
        }

        return null;
    }
    /// <summary>
    /// Builds the pips from startid to the end of commandsprites, parented to commandsprites[0], so
    /// slot 0 must already hold a sprite. Pips are spread evenly in x from 0 to 4.5: with 5 slots
    /// and startid 1 the divisor is 3, giving x = 0, 1.5, 3 and 4.5 for indices 1 to 4.
    /// </summary>
    private void CreatePips(int startid)
    {
        for (int i = startid; i < commandsprites.Length; i++)
        {
            commandsprites[i] = MainManager.NewUIObject("point" + i, commandsprites[0].transform, new Vector3(Mathf.Lerp(0f, 4.5f, ((float)i - (float)startid) / (commandsprites.Length - (startid + 1))), 0f), new Vector3(0.5f, 0.5f, 1), MainManager.guisprites[59]).GetComponent<SpriteRenderer>();
            commandsprites[i].color = Color.gray;

            // Rising sortingOrder draws later pips over earlier ones.
            commandsprites[i].sortingOrder = 1 + i;

            // The final pip gets full scale and a different GUI sprite from the rest of the row.
            if (i == commandsprites.Length - 1)
            {
                commandsprites[i].transform.localScale = Vector3.one;
                commandsprites[i].sprite = MainManager.guisprites[42];
            }
        }
    }
    /// <summary>
    /// For types 44, 45 and 46, if any party member has Freeze, Numb or Sleep, the type is replaced
    /// by a GetChance pick among 30, 31 and 172; -1 always gets that pick. Any other value, and 44
    /// to 46 when no member has those conditions, is returned unchanged.
    /// </summary>
    private int CheckBombType(int type)
    {
        switch (type)
        {
            case 44:
            case 45:
            case 46:
                for (int i = 0; i < MainManager.instance.playerdata.Length; i++)
                {
                    if (MainManager.HasCondition(MainManager.BattleCondition.Freeze, MainManager.instance.playerdata[i]) > -1
                    || MainManager.HasCondition(MainManager.BattleCondition.Numb, MainManager.instance.playerdata[i]) > -1
                    || MainManager.HasCondition(MainManager.BattleCondition.Sleep, MainManager.instance.playerdata[i]) > -1)
                    {
                        return GetChance(new int[] { 30, 31, 172 });
                    }
                }
                break;
            case -1: type = GetChance(new int[] { 30, 31, 172 }); break;
        }
        return type;
    }
    /// <summary>
    /// Sums attack power over the given party ids: atk plus charge, plus 1 with AttackUp, minus 1
    /// with AttackDown, plus badge adjustments under Poison and at 4 hp or less, minus tired. The
    /// total is clamped to 1..99. Two members with atk 3, charge 1 and no modifiers give 8, and a
    /// negative total gives 1.
    /// </summary>
    private int GetMultiDamage(int[] ids)
    {
        var ad = 0;
        for (int i = 0; i < ids.Length; i++)
        {
            var pd = MainManager.GetPlayerData(ids[i]);

            ad += pd.atk;
            ad += pd.charge;

            if (MainManager.HasCondition(MainManager.BattleCondition.AttackUp, pd) > 0)
                ad += 1;
            if (MainManager.HasCondition(MainManager.BattleCondition.AttackDown, pd) > 0)
                ad -= 1;
            if (MainManager.HasCondition(MainManager.BattleCondition.Poison, pd) > 0)
                ad += MainManager.BadgeHowManyEquipped(6, pd.trueid) - MainManager.BadgeHowManyEquipped(26, pd.trueid);
            if (pd.hp <= 4)
                ad += MainManager.BadgeHowManyEquipped(3, pd.trueid);

            ad -= pd.tired;
        }
        return Mathf.Clamp(ad, 1, 99);
    }
    /// <summary>
    /// Damages each living party member in turn with the same DoDamage call, then optionally knocks
    /// them up and spins them. Members at 0 hp are skipped entirely, including the jump and spin.
    /// </summary>
    private void PartyDamage(int caller, int damage, AttackProperty? property, bool block, float jumpheight, Vector3 spinammount, bool jumpevenonblock, DamageOverride[] overrides)
    {
        for (int i = 0; i < MainManager.instance.playerdata.Length; i++)
        {
            if (MainManager.instance.playerdata[i].hp > 0)
            {
                DoDamage(enemydata[caller], ref MainManager.instance.playerdata[i], damage, property, overrides, block);
                // A jump height of 0.1 or less means no knock-up; a blocked hit only jumps when
                // jumpevenonblock is set.
                if (jumpheight > 0.1f)
                {
                    if (jumpevenonblock || !block)
                    {
                        // overrridejump is undone by the delayed ResetOverrides call 1.25 seconds
                        // later.
                        MainManager.instance.playerdata[i].battleentity.overrridejump = true;
                        MainManager.instance.playerdata[i].battleentity.Jump(jumpheight);
                        MainManager.instance.playerdata[i].battleentity.Invoke("ResetOverrides", 1.25f);
                    }
                }
                // A spin vector shorter than 0.1 means no spin; otherwise each member gets its own
                // SlowSpinStop coroutine, so all members spin at once.
                if (spinammount.magnitude > 0.1f)
                {
                    StartCoroutine(MainManager.instance.playerdata[i].battleentity.SlowSpinStop(spinammount, 60));
                }
            }
        }
    }
    /// <summary>
    /// Short form with no jump, no spin and no damage overrides.
    /// </summary>
    void PartyDamage(int caller, int damage, AttackProperty? property, bool block)
    {
        PartyDamage(caller, damage, property, block, 0, Vector3.zero, false, null);
    }
    /// <summary>
    /// Gives the party item 23 after a blocked hit. This needs hasblocked, a non-negative player
    /// index in a, and items[0] holding fewer than maxitems. In hard mode, Random.Range(0, 100)
    /// &gt;= 25 passes for 75 of its 100 possible values, so the item comes three times in four.
    /// checkingdead is cleared whether or not the item is given.
    /// </summary>
    private System.Collections.IEnumerator HardSeedVenus(float a, bool hardmode)
    {
        if (hasblocked && (int)a > -1
        && MainManager.instance.items[0].Count < MainManager.instance.maxitems) 
        {
            if (!hardmode || UnityEngine.Random.Range(0, 100) >= 25)
            {
                yield return EventControl.halfsec;

                MainManager.instance.items[0].Add(23);
                MainManager.PlaySound("ItemHold");
                // playertargetentity is reassigned to the receiving member for the hold pose and
                // the item sprite, and it stays pointed there afterward.
                playertargetentity = MainManager.instance.playerdata[(int)a].battleentity;
                playertargetentity.overrideanim = true;
                playertargetentity.animstate = (int)NPCControl.AnimStates.Hm;
                // The item sprite floats 2.75 units above the member for 0.75 seconds before being
                // destroyed.
                var sd = MainManager.NewSpriteObject(playertargetentity.transform.position + new Vector3(0, 2.75f), null, MainManager.itemsprites[0, 23]);
                yield return new WaitForSeconds(0.75f);
                Destroy(sd.gameObject);
                playertargetentity.overrideanim = false;
            }
        }
        checkingdead = null;
    }
    /// <summary>
    /// Finds the enemydata entry whose battleentity is the same object as the input's. With no
    /// match it returns enemydata[0], which throws if enemydata is empty.
    /// </summary>
    private MainManager.BattleData GetEnemyFromAvaliable(MainManager.BattleData input)
    {
        for (int i = 0; i < enemydata.Length; i++)
            if (enemydata[i].battleentity == input.battleentity)
                return enemydata[i];

        return enemydata[0];
    }
    /// <summary>
    /// Returns id itself when some enemy's battleentity has that battleid, and -1 otherwise, so it
    /// works as an existence check rather than an index lookup.
    /// </summary>
    private int GetEnemyID(int id)
    {
        for (int i = 0; i < enemydata.Length; i++)
            if (enemydata[i].battleentity.battleid == id)
                return enemydata[i].battleentity.battleid;

        return -1;
    }
    /// <summary>
    /// Returns the enemydata index whose battleentity transform is the given one. Null input,
    /// entries without a battleentity, and no match all give -1.
    /// </summary>
    private int GetEnemyID(Transform entity)
    {
        if (entity == null)
            return -1;

        for (int i = 0; i < enemydata.Length; i++)
            if (enemydata[i].battleentity != null && enemydata[i].battleentity.transform == entity)
                return i;

        return -1;
    }

    /// <summary>
    /// Headbonk attack. Unless skipwalk is set, the enemy first walks to 2 units right of the
    /// target while the camera follows the target. It then jumps, flies in an arc over the target's
    /// head while the sprite turns upside down, deals damage, and arcs back down 2 units further
    /// right.
    /// </summary>
    private System.Collections.IEnumerator SeedlingHeadbonk(int damage, int attackerid, AttackProperty? property, bool skipwalk)
    {
        EntityControl entity = enemydata[attackerid].battleentity;
        if (!skipwalk)
        {
            MainManager.instance.camspeed = 0.07f / 2;
            MainManager.instance.camoffset = new Vector3(1, 2.3f, -6f);

            MainManager.instance.camtarget = MainManager.instance.playerdata[playertargetID].battleentity.transform;
            entity.animstate = (int)NPCControl.AnimStates.Victory;
            entity.MoveTowards(playertargetentity.transform.position + new Vector3(2, 0, -0.2f), 2);
            // Waits frame by frame until forcemove clears after the MoveTowards call.
            while (entity.forcemove) { yield return null; }
        }
        float t = 0;

        entity.PlaySound("Jump");
        entity.Jump();
        // The 0.3 second wait lets the jump leave the ground before onground is polled; otherwise
        // the poll could pass at once.
        yield return new WaitForSeconds(0.3f);
        while (!entity.onground) { yield return null; }

        MainManager.instance.camoffset = new Vector3(1, 2.3f, -6f);
        MainManager.instance.camtarget = MainManager.instance.playerdata[playertargetID].battleentity.transform;

        yield return null;

        entity.animstate = enemydata[attackerid].battleentity.originalid + 1 == 69 ? 102 : 100;
        entity.overrideflip = true;

        // Gravity is turned off and velocity zeroed so the scripted curves alone set the position
        // during both arcs.
        entity.rigid.useGravity = false;
        entity.rigid.velocity = Vector3.zero;

        var startp = entity.transform.position;

        entity.PlaySound("Turn");

        do
        {
            // The arc aims 0.25 right of and 2.8 above the target's current position each frame,
            // and the sprite rotates from 0 to 180 degrees as t runs toward 32.
            entity.transform.position = MainManager.BeizierCurve3(startp, playertargetentity.transform.position + new Vector3(0.25f, 2.8f, -0.1f), 5.5f, t / 32);
            entity.sprite.transform.localEulerAngles = new Vector3(0, 0, Mathf.LerpAngle(0, 180, t / 32));
            t += MainManager.TieFramerate(1);

            yield return null;
        }
        while (t < 35);

        // Damage lands after the upside-down arc completes, before the return arc.
        DoDamage(attackerid, playertargetID, damage, property, commandsuccess);

        yield return EventControl.tenthsec;
        t = 0;

        startp = entity.transform.position;

        entity.sprite.transform.localEulerAngles = Vector3.zero;

        entity.animstate = 1;
        entity.PlaySound("Turn2");

        // Return arc: from where the first arc ended to 2 units further right at ground level,
        // over 25 frame units.
        do
        {
            entity.transform.position = MainManager.BeizierCurve3(startp, new Vector3(startp.x + 2, 0, startp.z), 3, t / 25);
            t += MainManager.TieFramerate(1);

            yield return null;
        }
        while (t < 25);

        entity.overrideflip = false;
        checkingdead = null;
    }

    /// <summary>
    /// Uses speed 2, animation 1 while moving and 0 on stopping.
    /// </summary>
    private void MoveTowardsCamChange(EntityControl entity, Vector3 target)
    {
        MoveTowardsCamChange(entity, target, 2, 1, 0);
    }
    /// <summary>
    /// Centers the camera on the destination with a raised offset before the entity starts moving
    /// toward it.
    /// </summary>
    private void MoveTowardsCamChange(EntityControl entity, Vector3 target, float multiplier, int animation, int stopanimation)
    {
        MainManager.instance.camoffset = new Vector3(0.5f, 2.3f, -6f);
        MainManager.instance.camtargetpos = target;
        MainManager.instance.camtarget = null;

        entity.MoveTowards(target, multiplier, animation, stopanimation);
    }
    /// <summary>
    /// Aims the camera at where the targeted player stands at the moment of the call, found through
    /// playertargetID rather than playertargetentity.
    /// </summary>
    void CameraFocusTarget()
    {
        MainManager.instance.camoffset = new Vector3(1, 2.3f, -6f);
        MainManager.instance.camtarget = null;
        MainManager.instance.camtargetpos = MainManager.instance.playerdata[playertargetID].battleentity.transform.position;
    }
    /// <summary>
    /// Tackle attack: two hops in place, a run to 3 units right of the target, a short pause, a
    /// faster charge up to it, then damage, a jump and a slow recoil to 2 units right. Each
    /// MoveTowards passes the current animstate as both the move and stop animation, so the hop
    /// animation set at the start is kept throughout.
    /// </summary>
    private System.Collections.IEnumerator SeedlingTackle(int damage, int attackerid, AttackProperty? property)
    { 
        EntityControl entity = enemydata[attackerid].battleentity;

        entity.animstate = (int)NPCControl.AnimStates.Victory;
        for (int i = 0; i < 2; i++)
        {
            entity.Jump();
            entity.PlaySound("Jump", 0.75f, 1.6f);
            // The tenth-second wait lets the hop leave the ground before onground is polled.
            yield return EventControl.tenthsec;
            while (!entity.onground)
                yield return null;

            yield return null;
        }

        CameraFocusTarget();
        entity.MoveTowards(MainManager.instance.playerdata[playertargetID].battleentity.transform.position + Vector3.right * 3, 2, (int)entity.animstate, (int)entity.animstate);
        while (entity.forcemove) { yield return null; }
        yield return new WaitForSeconds(0.2f);
        MainManager.PlaySound("Spin10");

        entity.MoveTowards(MainManager.instance.playerdata[playertargetID].battleentity.transform.position + new Vector3(0.35f, 0, -0.1f), 2.5f, (int)entity.animstate, (int)entity.animstate);
        while (entity.forcemove) { yield return null; }
        DoDamage(attackerid, playertargetID, damage, property, commandsuccess);
        entity.Jump();
        // flip is pinned to false under overrideflip during the backward recoil.
        entity.overrideflip = true;
        entity.flip = false;

        entity.MoveTowards(MainManager.instance.playerdata[playertargetID].battleentity.transform.position + Vector3.right * 2, 0.75f, (int)entity.animstate, (int)entity.animstate);
        while (entity.forcemove) { yield return null; }

        entity.flip = false;

        checkingdead = null;
    }
    /// <summary>
    /// Wind attack on the whole party. It makes an optional move to a point, then starts a looping
    /// sound on channel 8 and a particle effect while a Tap action command runs. Damage reaches
    /// every living member once both the 80-unit minimum and the command have finished, and the
    /// block flag is barfill &gt;= 1.
    /// </summary>
    private System.Collections.IEnumerator WingAttack(int id, int damage, int anim, string particle, string sound, Vector3? move, AttackProperty? property)
    {
        bool hardmode = HardMode();
        EntityControl entity = enemydata[id].battleentity;
        // blockcooldown is reset so the shocked pose can apply from the first frame of the loop.
        blockcooldown = 0;

        MainManager.instance.camtarget = null;
        MainManager.instance.camtargetpos = partypos[0];
        MainManager.instance.camoffset = new Vector3(0, 2.25f, -6);
        MainManager.instance.camspeed = 0.08f;

        if (move != null)
        {
            entity.MoveTowards(move.Value);
            while (entity.forcemove)
                yield return null;
        }

        if (anim > -1)
            entity.animstate = anim;

        MainManager.PlaySound(sound, 8, 0.5f, 0.7f, true);
        GameObject part = Instantiate(Resources.Load("Prefabs/Particles/" + particle)) as GameObject;
        part.transform.position = new Vector3(-4, 0);


        StartCoroutine(DoCommand(165, ActionCommands.Tap, 4, 8, hardmode ? 1.25f : 0.8f, 1));
        float t = 0;
        // The loop runs at least 80 frame units and keeps going while doingaction is set. Spin
        // ramps to 20 over the first 40 units, and pitch is t / 80 clamped to 0.4..1. At t = 20,
        // spin is 10 and pitch is 0.4; at t = 60, spin is 20 and pitch is 0.75.
        while (t < 80 || doingaction)
        {
            for (int i = 0; i < MainManager.instance.playerdata.Length; i++)
            {
                if (MainManager.instance.playerdata[i].hp > 0)
                {
                    // Members take the shocked pose only while blockcooldown is 0 or below.
                    if (blockcooldown <= 0)
                        MainManager.instance.playerdata[i].battleentity.animstate = (int)NPCControl.AnimStates.Shocked;
                    MainManager.instance.playerdata[i].battleentity.spin = new Vector3(0, 20 * Mathf.Clamp(t / 40, 0, 1));
                }
            }
            MainManager.sounds[8].pitch = Mathf.Clamp(t / 80, 0.4f, 1);

            t += MainManager.TieFramerate(1);
            yield return null;
        }
        MainManager.DestroyTemp(ref part, 1);
        MainManager.StopSound(8, 0.02f);
        // Spin is reset on every member, including fainted ones the loop skipped.
        for (int i = 0; i < MainManager.instance.playerdata.Length; i++)
            MainManager.instance.playerdata[i].battleentity.spin = new Vector3(0, 0, 0f);
        PartyDamage(id, damage, property, barfill >= 1);

        yield return EventControl.halfsec;
        checkingdead = null;
    }

    /// <summary>
    /// Runs an enemy off the right side of the screen. It hops while a scuttle sound loops, then
    /// slides in a straight line from its landing spot to x = 15 over 50 frame units, with gravity
    /// off and the rigidbody locked. Afterward the entry is marked fled, tryenemyheal is dropped
    /// and enemyfled is set; checkingdead is not touched here.
    /// </summary>
    System.Collections.IEnumerator EnemyFlee(int walkstate, bool afterimage, int enemyid)
    {
        MainManager.PlaySound("Scuttle2", 9, 1, 1, true);

        enemydata[enemyid].battleentity.overrridejump = true;
        enemydata[enemyid].battleentity.overrideanim = true;
        enemydata[enemyid].battleentity.animstate = walkstate;
        enemydata[enemyid].battleentity.flip = true;

        enemydata[enemyid].battleentity.Jump();

        yield return new WaitForSeconds(0.4f);
        // The scuttle pitch rises while airborne, and channel 9 is stopped once the enemy lands,
        // just before the dash.
        MainManager.sounds[9].pitch = 1.25f;
        while (!enemydata[enemyid].battleentity.onground)
            yield return null;

        enemydata[enemyid].battleentity.trail = afterimage;
        enemydata[enemyid].battleentity.rigid.useGravity = false;
        enemydata[enemyid].battleentity.LockRigid(true);

        MainManager.PlaySound("Flee");
        MainManager.StopSound(9, 0.001f);

        float t = 0;
        float ltime = 50;
        var p = enemydata[enemyid].battleentity.transform.position;

        do
        {
            // walkstate is reassigned on every frame of the slide.
            enemydata[enemyid].battleentity.animstate = walkstate;
            enemydata[enemyid].battleentity.transform.position = Vector3.Lerp(p, new Vector3(15, 0), t / ltime);
            t += MainManager.TieFramerate(1);

            yield return null;
        }
        while (t < ltime);

        enemydata[enemyid].fled = true;
        tryenemyheal = null;
        enemyfled = true;

        MainManager.StopSound(9, 1);
    }

    /// <summary>
    /// Knocks an enemy into the air, then bounces it a further bounce times, each jump 1.5 times
    /// lower than the last. Launch height is clamp(10 - weight / 10, 0, 10) times multiplier.
    /// Weight 30 with multiplier 1 gives 7, then bounces of about 4.67 and 3.11; weight 100 or more
    /// gives 0.
    /// </summary>
    System.Collections.IEnumerator BounceEnemy(MainManager.BattleData target, int routineid, int bounce, float multiplier)
    {
        target.battleentity.overrideanim = true;
        var restoreanim = target.battleentity.animstate;
        var ipos = target.battleentity.transform.position;
        var isflipped = MainManager.HasCondition(MainManager.BattleCondition.Flipped, target) > -1;
        if (isflipped)
            target.battleentity.animstate = (int)NPCControl.AnimStates.Hurt;
        else
            target.battleentity.animstate = (int)NPCControl.AnimStates.Shocked;
        // The previous overrridejump value is saved so it can be restored at the end instead of
        // forced to false.
        bool oldoverridejump = target.battleentity.overrridejump;
        target.battleentity.overrridejump = true;
        float ta = Mathf.Clamp(10 - target.weight / 10, 0, 10) * multiplier;
        // Timeout of 300 framestep units for the first fall.
        float cooldown = 5 * 60;

        target.battleentity.Jump(ta);
        target.battleentity.spin = new Vector3(0, -ta * 3, 0);

        yield return new WaitForSeconds(0.1f);

        // Flipped is re-read every frame of the first fall, so the pose follows it changing
        // mid-air.
        while (!target.battleentity.onground && cooldown > 0)
        {
            isflipped = MainManager.HasCondition(MainManager.BattleCondition.Flipped, target) > -1;
            if (isflipped)
                target.battleentity.animstate = (int)NPCControl.AnimStates.Hurt;
            else
                target.battleentity.animstate = (int)NPCControl.AnimStates.Shocked;

            cooldown -= MainManager.framestep;
            yield return null;
        }

        target.battleentity.spin = Vector3.zero;

        // If the first fall does not land within the timeout, the enemy is put back at its start
        // with a smoke puff and marked grounded, and the extra bounces are skipped.
        if (cooldown <= 0)
        {
            target.battleentity.transform.position = ipos;
            MainManager.DeathSmoke(ipos);
            target.battleentity.onground = true;
            target.battleentity.rigid.velocity = Vector3.zero;
        }
        else
        {
            for (int i = 0; i < bounce; i++)
            {
                ta /= 1.5f;
                target.battleentity.Jump(ta);

                yield return new WaitForSeconds(0.1f);

                while (!target.battleentity.onground)  
                {
                    if (isflipped)
                        target.battleentity.animstate = (int)NPCControl.AnimStates.Hurt;
                    else
                        target.battleentity.animstate = (int)NPCControl.AnimStates.Shocked;

                    cooldown -= MainManager.framestep;
                    yield return null;
                }
            }
        }

        yield return null;
        
        // A flipped enemy is left on its back, and one at 0 hp or below is left in the shocked
        // pose.
        if (isflipped)
            restoreanim = (int)NPCControl.AnimStates.OnBack;
        target.battleentity.animstate = target.hp > 0 ? restoreanim : (int)NPCControl.AnimStates.Shocked;
        target.battleentity.oldstate = -1;
        target.battleentity.overrideanim = false;
        target.battleentity.overrridejump = oldoverridejump;

        // Frees this routine's slot in enemybounce; a routineid of -1 means no slot was used.
        if (routineid > -1)
            enemybounce[routineid] = null;
    }

    /// <summary>
    /// Current hp as a fraction of maxhp; for example, 5 of 20 gives 0.25. The float cast keeps
    /// integer division from rounding it down to 0.
    /// </summary>
    float HPPercent(MainManager.BattleData data)
    {
        return (float)data.hp / data.maxhp;
    }

    /// <summary>
    /// Single-target melee. It optionally picks a target, walks to it plus offset with walkstate,
    /// and switches to attackstate on arrival. It then shakes, waits delay seconds, switches to
    /// attackstate2 and deals damage. sounds is a comma list: the first entry plays before the
    /// delay if it is longer than one character, and the second plays after, so "Slash,Hit" plays
    /// both while null plays none.
    /// </summary>
    System.Collections.IEnumerator BasicAttack(int enemyid, int walkstate, int attackstate, int attackstate2, int damage, Vector3 offset, AttackProperty? property, float shake, float delay, string sounds, bool dontgettarget)
    {
        if (!dontgettarget)
            GetSingleTarget();

        string[] s = sounds == null ? null : sounds.Split(',');

        CameraFocusTarget();
        enemydata[enemyid].battleentity.MoveTowards(playertargetentity.transform.position + offset, 2, walkstate, attackstate);
        while (enemydata[enemyid].battleentity.forcemove)
            yield return null;
        // The shake length is delay converted to frames at 60 per second, so it lasts as long as
        // the wait.
        if (shake > 0)
            StartCoroutine(enemydata[enemyid].battleentity.ShakeSprite(shake, delay * 60));
        if (s != null && s[0].Length > 1)
            MainManager.PlaySound(s[0]);
        yield return new WaitForSeconds(delay);
        if (s != null && s.Length > 1)
            MainManager.PlaySound(s[1]);
        enemydata[enemyid].battleentity.animstate = attackstate2;
        DoDamage(enemyid, playertargetID, damage, property, commandsuccess);
        yield return EventControl.halfsec;
        checkingdead = null;
    }
    /// <summary>
    /// Starts the full item-heal routine aimed at other enemies below half hp and stores its handle
    /// in tryenemyheal.
    /// </summary>
    System.Collections.IEnumerator TryHealEnemyItem(int enemyid, int animstate)
    {
        tryenemyheal = StartCoroutine(TryHealEnemyItem(enemyid, animstate, false, 0.5f));
        yield return null;
    }
    /// <summary>
    /// Screaming attack on the whole party. The enemy shakes for 85 frames, gleams, and releases
    /// scream waves from its center. After a quarter second it damages every living member with
    /// commandsuccess as the block flag. nonphyscal is set to true at the start.
    /// </summary>
    System.Collections.IEnumerator ScreamWaves(int enemyid, int damage, int animid1, int animid2, Vector3 camoffset, string sound, AttackProperty? property)
    {
        EntityControl entity = enemydata[enemyid].battleentity;
        nonphyscal = true;
        MainManager.SetCamera(null, entity.transform.position, 0.035f, camoffset);
        entity.animstate = animid1;
        StartCoroutine(entity.ShakeSprite(new Vector3(0.05f, 0), 85));

        yield return new WaitForSeconds(0.85f);

        Gleam(entity, CenterPos(enemydata[enemyid]) + new Vector3(0.5f, 1, -0.1f));
        yield return EventControl.halfsec;
        MainManager.ScreamWaves(CenterPos(enemydata[enemyid], true));
        // The camera returns to its default framing as the waves start, at a faster speed of 0.15.
        SetDefaultCamera();
        MainManager.PlaySound(sound);
        MainManager.instance.camspeed = 0.15f;
        entity.animstate = animid2;
        MainManager.ShakeScreen(0.2f, 1);
        yield return EventControl.quartersec;
        PartyDamage(enemyid, damage, property, commandsuccess);
        yield return EventControl.sec;

        checkingdead = null;
    }
    /// <summary>
    /// Lets an enemy throw a held healing item at the first enemy whose hp fraction is below
    /// hppercent, skipping index actionid unless self is set. The heal amount comes from the item
    /// of enemydata[actionid]; if GetItemHeal throws, nothing is thrown or healed. At most one heal
    /// happens, after which weakenemyfound is set.
    /// </summary>
    System.Collections.IEnumerator TryHealEnemyItem(int enemyid, int animstate, bool self, float hppercent)
    {
        int? healammount;
        
        try { healammount = MainManager.GetItemHeal(enemydata[actionid].holditem); } catch { healammount = null; }

        if (healammount != null)
            for (int i = 0; i < enemydata.Length; i++)
            {
                if (HPPercent(enemydata[i]) < hppercent && (self || i != actionid))
                {
                    enemydata[enemyid].battleentity.emoticonid = 2;
                    enemydata[enemyid].battleentity.emoticoncooldown = 50;
                    yield return EventControl.halfsec;
                    enemydata[enemyid].battleentity.animstate = animstate;
                    Transform ti = enemydata[actionid].helditem.transform;
                    Vector3 its = ti.transform.position;
                    Vector3 itt = CenterPos(enemydata[i], true);
                    // The item is unparented so it can fly along its own curve to the target's
                    // center over defaultpresstime frame units.
                    ti.parent = null;
                    MainManager.PlaySound("Toss");
                    enemydata[enemyid].holditem = -1;
                    enemydata[enemyid].battleentity.UpdateAnimSpecific();


                    float t = 0;
                    while (t < defaultpresstime)
                    {
                        ti.position = MainManager.BeizierCurve3(its, itt, 7.5f, t / defaultpresstime);
                        t += MainManager.TieFramerate(1);
                        yield return null;
                    }

                    MainManager.PlaySound("Heal");
                    // A positive amount heals only the chosen enemy. Zero or a negative amount
                    // heals every enemy by its absolute value; for example, -3 gives each enemy 3
                    // hp, clamped to maxhp.
                    if (healammount.Value > 0)
                    {
                        enemydata[i].hp = Mathf.Clamp(enemydata[i].hp + (int)healammount, 0, enemydata[i].maxhp);
                        MainManager.HealParticle(enemydata[i].battleentity.transform, Vector3.one, Vector3.up + Vector3.up * enemydata[i].battleentity.height);
                        ShowDamageCounter(1, healammount.Value, enemydata[i].battleentity.transform.position + enemydata[i].cursoroffset, Vector3.up);
                    }
                    else
                    {
                        for (int a = 0; a < enemydata.Length; a++)
                        {
                            enemydata[a].hp = Mathf.Clamp(enemydata[a].hp + Mathf.Abs(healammount.Value), 0, enemydata[a].maxhp);
                            MainManager.HealParticle(enemydata[a].battleentity.transform, Vector3.one, Vector3.up + Vector3.up * enemydata[a].battleentity.height);
                            ShowDamageCounter(1, -healammount.Value, enemydata[a].battleentity.transform.position + enemydata[a].cursoroffset, Vector3.up);
                        }
                    }
                    Destroy(ti.gameObject);
                    yield return EventControl.sec;
                    weakenemyfound = true;
                    break;
                }
            }
        // Cleared on every path, including when no enemy was below the threshold.
        tryenemyheal = null;
    }
    /// <summary>
    /// Shorthand that passes false as the last StatusEffect argument.
    /// </summary>
    private void StatusEffect(MainManager.BattleData data, MainManager.BattleCondition status, int turns)
    {
        StatusEffect(data, status, turns, false);
    }
    /// <summary>
    /// Removes an enemy with no death effect and no rewards. Its shadow and sprite are hidden,
    /// startscale is zeroed, exp, hp and money are set to 0, and it is moved to startp before
    /// StartDeath runs. The enemy line-up is reorganized only when neither inevent nor
    /// selfsacrifice is set.
    /// </summary>
    private void CleanKill(ref MainManager.BattleData target, Vector3 startp)
    {
        if (target.battleentity.shadow != null)
            target.battleentity.shadow.gameObject.SetActive(false);

        target.deathtype = 0;
        target.battleentity.destroytype = NPCControl.DeathType.None;
        target.battleentity.sprite.gameObject.SetActive(false);
        target.battleentity.startscale = Vector3.zero;

        target.exp = 0;
        target.hp = 0;
        target.money = 0;
        target.battleentity.transform.position = startp;

        target.battleentity.StartDeath();
        if (!inevent && !selfsacrifice)
            ReorganizeEnemies(true);
    }
}
