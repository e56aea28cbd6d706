/*
 * Battle helpers for status rolls, healing, camera framing, item theft and held items, plus
 * coroutines for two ally attacks, spawning extra enemies and a seed-spitting enemy attack. They
 * share the `enemydata` array, the `aiparty` entity and battle flags such as `aiattacked`,
 * `startdrop`, `nonphyscal` and `checkingdead`. `StatusEffect` rolls resistance, sets the
 * condition and can start the `StatEffect` arrow animation. `AIAttack` picks a target, walks or
 * jumps `aiparty` to it, deals damage, drops a flying target that can fall, then sets `aiattacked`
 * and starts `CheckDead`. `SummonMothfly` and `SpitSeed` finish by nulling `checkingdead`.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

public partial class BattleControl : MonoBehaviour {

    /// <summary>
    /// Only Poison, Sleep, Numb and Freeze roll against resistance; every other condition is
    /// applied outright. A resistance of 100 or more always blocks. Otherwise `Random.Range(0,
    /// 100)` gives 0 to 99 and must exceed the resistance, so a resistance of 30 succeeds on 31 to
    /// 99, which is 69 chances in 100, and a resistance of 0 succeeds 99 times in 100.
    /// </summary>
    void StatusEffect(MainManager.BattleData data, MainManager.BattleCondition status, int turns, bool effect) {
        bool success = true;
        switch (status) {
            case MainManager.BattleCondition.Poison: success = data.poisonres < 100 && UnityEngine.Random.Range(0, 100) > data.poisonres; break;
            case MainManager.BattleCondition.Sleep: success = data.sleepres < 100 && UnityEngine.Random.Range(0, 100) > data.sleepres; break;
            case MainManager.BattleCondition.Numb: success = data.numbres < 100 && UnityEngine.Random.Range(0, 100) > data.numbres; break;
            case MainManager.BattleCondition.Freeze: success = data.freezeres < 100 && UnityEngine.Random.Range(0, 100) > data.freezeres; break;
        }
        if (success) {
            // With `effect` true, only the four attack and defense up/down conditions get a
            // visual. Types 0 and 1 rise (attack, defense) and 2 and 3 fall, matching the colour
            // and flip rules in `StatEffect`.
            MainManager.SetCondition(status, data, turns);
            if (effect) {
                switch (status) {
                    // The sound plays only when `SoundIsPlaying` returns -1, so a call made while
                    // the same sound is running doesn't start it again.
                    case MainManager.BattleCondition.AttackUp: StartCoroutine(StatEffect(data.battleentity, 0)); if (MainManager.SoundIsPlaying("StatUp") == -1) { MainManager.PlaySound("StatUp"); } break;
                    case MainManager.BattleCondition.AttackDown: StartCoroutine(StatEffect(data.battleentity, 2)); if (MainManager.SoundIsPlaying("StatDown") == -1) { MainManager.PlaySound("StatDown"); } break;
                    case MainManager.BattleCondition.DefenseUp: StartCoroutine(StatEffect(data.battleentity, 1)); if (MainManager.SoundIsPlaying("StatUp") == -1) { MainManager.PlaySound("StatUp"); } break;
                    case MainManager.BattleCondition.DefenseDown: StartCoroutine(StatEffect(data.battleentity, 3)); if (MainManager.SoundIsPlaying("StatDown") == -1) { MainManager.PlaySound("StatDown"); } break;
                }
            }
        }
    }

    /// <summary>
    /// Builds a new sprite object parented to the enemy's sprite at its `itemoffset`, on layer 14
    /// and facing the camera. A negative `itemid` leaves the sprite empty but is still stored in
    /// `holditem`.
    /// </summary>
    void CreateHeldItem(int itemid, int enemyid) {
        enemydata[enemyid].helditem = new GameObject().AddComponent<SpriteRenderer>();
        if (itemid >= 0) {
            enemydata[enemyid].helditem.sprite = MainManager.itemsprites[0, itemid];
        }
        enemydata[enemyid].holditem = itemid;
        enemydata[enemyid].helditem.transform.parent = enemydata[enemyid].battleentity.sprite.transform;
        enemydata[enemyid].helditem.transform.localPosition = enemydata[enemyid].itemoffset;
        enemydata[enemyid].helditem.material = MainManager.spritemat;
        enemydata[enemyid].helditem.gameObject.layer = 14;
        enemydata[enemyid].helditem.gameObject.AddComponent<FaceCamera>();
    }

    /// <summary>
    /// Sets the condition directly, with no resistance roll, visual or sound, unlike
    /// `StatusEffect`.
    /// </summary>
    void AddBuff(ref MainManager.BattleData entity, MainManager.BattleCondition condition, int turns) {
        MainManager.SetCondition(condition, entity, turns);
    }

    int EnemyInField(int[] targets) {
        return EnemyInField(-1, targets);
    }
    int EnemyInField(int targetid) {
        return EnemyInField(-1, new int[] { targetid });
    }
    /// <summary>
    /// Returns the index of the first enemy, in array order, whose `animid` matches any id in
    /// `targets`, skipping index `ignore`; returns -1 if there is no match. The overloads pass -1
    /// as `ignore`, which matches no index, so nothing is skipped.
    /// </summary>
    int EnemyInField(int ignore, int[] targets) {
        for (int i = 0; i < enemydata.Length; i++) {
            if (i != ignore) {
                for (int t = 0; t < targets.Length; t++) {
                    if (targets[t] == enemydata[i].animid) {
                        return i;
                    }
                }
            }
        }
        return -1;
    }

    void Heal(ref MainManager.BattleData entity, int? ammount) {
        Heal(ref entity, ammount, false);
    }
    /// <summary>
    /// A null amount means a full heal: 999 is added and the result clamped to `maxhp`, and the
    /// counter shows `maxhp`. The counter shows the requested amount, not the amount actually
    /// restored: with hp 8 of 10 and an amount of 5, hp becomes 10 but the counter reads 5.
    /// </summary>
    void Heal(ref MainManager.BattleData entity, int? ammount, bool nosound) {
        MainManager.HealParticle(entity.battleentity.transform, Vector3.one, Vector3.up * entity.battleentity.height);
        if (!nosound) {
            MainManager.PlaySound("Heal");
        }
        entity.hp = Mathf.Clamp(entity.hp + (ammount.HasValue ? ammount.Value : 999),0,entity.maxhp);
        ShowDamageCounter(1, ammount.HasValue ? ammount.Value : entity.maxhp, entity.battleentity.sprite.transform.position + Vector3.up * 2f, Vector3.up * 5f);
    }

    /// <summary>
    /// Distance between two points, clamped to the range [`min`, `max`].
    /// </summary>
    float GetDistance(float min, float max, Vector3 a, Vector3 b) {
        return Mathf.Clamp(Vector3.Distance(a,b),min,max);
    }

    /// <summary>
    /// 110 is above the cutoff of 100 in `StatusEffect`, so Poison, Freeze, Numb and Sleep can no
    /// longer be applied to this entity through that method.
    /// </summary>
    void FullResistance(ref MainManager.BattleData data) {
        data.poisonres = 110;
        data.freezeres = 110;
        data.numbres = 110;
        data.sleepres = 110;
    }

    /// <summary>
    /// The ally is chosen by casting `aiparty.originalid + 1` to `AnimIDs`. `targetid` starts at 0,
    /// so for an id with no case the drop check below runs on enemy 0. `sp` keeps the start
    /// position so the ally can walk back.
    /// </summary>
    IEnumerator AIAttack() {
        this.action = true;
        int targetid = 0;
        ReorganizeEnemies(true);
        Vector3 sp = aiparty.transform.position;

        switch ((MainManager.AnimIDs)(aiparty.originalid + 1)) {
            case MainManager.AnimIDs.KungFuMantis:
                // The mantis stops to the left of the target at a distance scaled by its `size`.
                // It deals 1 damage only if the target is on the ground once the approach
                // finishes.
                targetid = GetNextGrounded(false, true);
                aiparty.overrideflip = true;

                CameraFocus(enemydata[targetid].battleentity.transform.position);

                aiparty.MoveTowards(enemydata[targetid].battleentity.transform.position + new Vector3(-1.25f * enemydata[targetid].size, 0f, -0.1f),2f,1,100);
                // `MoveTowards` runs on its own; `forcemove` stays true until the walk ends, so
                // this loop waits for arrival.
                while (aiparty.forcemove) {
                    yield return null;
                }
                yield return EventControl.quartersec;

                if (enemydata[targetid].position == BattlePosition.Ground) {
                    DoDamage(null, ref enemydata[targetid], 1, null, false);
                }

                yield return EventControl.halfsec;
                SetDefaultCamera();
                aiparty.MoveTowards(sp, 2f, 1, 5);
                while (aiparty.forcemove) {
                    yield return null;
                }
                // Snaps exactly onto the saved start point, since the walk may stop close to it
                // but not on it.
                aiparty.transform.position = sp;
                break;
            case MainManager.AnimIDs.Maki:
                aiparty.overrideflip = true;
                aiparty.overrridejump = true;

                // Maki lands 2.5 units left of the target, then jumps up and comes down on it.
                targetid = GetNextGrounded(true,true);
                
                MainManager.SetCamera(null, enemydata[targetid].battleentity.transform.position, 0.03f, new Vector3(0,2.85f,-7.5f));

                aiparty.MoveTowards(enemydata[targetid].battleentity.transform.position + new Vector3(-2.5f, 0f, -0.1f), 2.5f);
                while (aiparty.forcemove) {
                    yield return null;
                }

                aiparty.overrideanim = true;
                aiparty.LockRigid(true);

                // Each arc runs while `l` < 11, in steps scaled by `TieFramerate`. `Vector3.Lerp`
                // clamps `l/lf` to 1, so the rise always ends 1 unit right and 4 units up. The
                // fall then drops 4 units from wherever the rise ended.
                Vector3 jumpstart = aiparty.transform.position;
                MainManager.PlaySound("MakiJump1");
                aiparty.animstate = 114;
                yield return new WaitForSeconds(0.45f);
                aiparty.animstate = 112;
                MainManager.PlaySound("MakiJump2");
                // The camera is sped up and lifted to follow the jump; `SetDefaultCamera` is
                // called after landing.
                MainManager.instance.camspeed = hudshakeintensity;
                MainManager.instance.camoffset += new Vector3(0f, 1.25f, -1.25f);
                for (float l = 0f, lf = 10f; l < lf + 1f; l += MainManager.TieFramerate(1f)) {
                    aiparty.transform.position = Vector3.Lerp(jumpstart, jumpstart + new Vector3(1f, 4f), l / lf);
                    yield return null;
                }
                aiparty.animstate = 106;
                yield return EventControl.tenthsec;
                MainManager.PlaySound("MakiJump3");
                jumpstart = aiparty.transform.position;
                for (float l = 0f, lf = 10f; l < lf + 1f; l += MainManager.TieFramerate(1f)) {
                    aiparty.transform.position = Vector3.Lerp(jumpstart, jumpstart + new Vector3(0f, -4f), l / lf);
                    yield return null;
                }

                MainManager.DeathSmoke(enemydata[targetid].battleentity.transform.position, Vector3.one * 2f);
                MainManager.ShakeScreen(0.2f,0.5f);
                // Maki's 6 damage with `NoExceptions` hits any target not underground, including
                // flying ones. The mantis strike above only hits grounded targets.
                if (enemydata[targetid].position != BattlePosition.Underground) {
                    DoDamage(null, ref enemydata[targetid], 6, AttackProperty.NoExceptions, false);
                }

                aiparty.animstate = 107;
                yield return new WaitForSeconds(0.65f);
                aiparty.overrideanim = false;
                aiparty.LockRigid(false);

                SetDefaultCamera();
                
                aiparty.MoveTowards(sp, 2f, 1, 13);
                while (aiparty.forcemove) {
                    yield return null;
                }

                aiparty.transform.position = sp;

                yield return null;
                aiparty.flip = true;
                aiparty.overrideflip = false;


                break;
        }
        // A flying target that can fall is brought down unless it is weak to `ToppleAirOnly` and
        // not yet toppled. `startdrop` stays true while this runs. The loop waits until the
        // entity's `droproutine` is null again, and only then is the position set to `Ground`.
        if (enemydata[targetid].position == BattlePosition.Flying && !enemydata[targetid].cantfall) {
            startdrop = true;
            if (!HasWeakness(enemydata[targetid], AttackProperty.ToppleAirOnly) || MainManager.HasCondition(MainManager.BattleCondition.Topple,enemydata[targetid]) > -1) {
                enemydata[targetid].battleentity.StopAllCoroutines();
                enemydata[targetid].battleentity.droproutine = enemydata[targetid].battleentity.StartCoroutine(enemydata[targetid].battleentity.Drop());
                while (enemydata[targetid].battleentity.droproutine != null) {
                    yield return null;
                }
                enemydata[targetid].position = BattlePosition.Ground;
            }
            startdrop = false;
        }
        // Marks the ally's action done and starts the death check, so defeated enemies are handled
        // after the attack.
        aiattacked = true;
        StartCoroutine(CheckDead());
        yield break;
    }
    /// <summary>
    /// Plays the bomb's effects at `partymiddle`, then damages the party with the matching
    /// property. `SpicyBomb` has no property, and a bomb type with no case sends null. Item id 30
    /// deals 4 damage and every other id deals 2, using the current `actionid` and
    /// `commandsuccess`.
    /// </summary>
    void PartyExplosionDamage(int bombtype) {
        AttackProperty? prop = null;
        
        MainManager.PlaySound("Explosion");
        switch ((MainManager.Items)bombtype) {
            case MainManager.Items.NumbBomb:
                prop = AttackProperty.Numb;
                MainManager.ShakeScreen(hudshakeintensity, 0.75f);
                MainManager.PlayParticle("ElecFast", partymiddle).transform.localScale = Vector3.one * 2f;
                MainManager.PlayParticle("impactsmoke", partymiddle);
                break;
            case MainManager.Items.FrostBomb:
                MainManager.ShakeScreen(hudshakeintensity, 0.75f);
                prop = AttackProperty.Freeze;
                MainManager.PlayParticle("mothicenormal", partymiddle).transform.localScale = Vector3.one * 3f;
                break;
            case MainManager.Items.SpicyBomb:
                MainManager.ShakeScreen(0.2f, 0.75f, true);
                MainManager.PlayParticle("explosion", partymiddle);
                break;
            case MainManager.Items.SleepBomb:
                prop = AttackProperty.Sleep;
                MainManager.ShakeScreen(hudshakeintensity, 0.75f);
                MainManager.DeathSmoke(partymiddle, Vector3.one * 3f);
                break;
            case MainManager.Items.PoisonBomb:
                MainManager.ShakeScreen(hudshakeintensity, 0.75f);
                prop = AttackProperty.Poison;
                MainManager.PlayParticle("PoisonEffect", partymiddle).transform.localScale = Vector3.one * 2f;
                break;
        }

        PartyDamage(actionid,bombtype == 30 ? 4 : 2, prop, commandsuccess);
    }

    /// <summary>
    /// Frames an entity through `SetCamera` with offset (0, 3, `distance`); the two-argument
    /// overload uses a distance of -9.
    /// </summary>
    void CameraFocus(EntityControl entity,float distance, float speed) {
        MainManager.SetCamera(null,entity.transform.position, speed, new Vector3(0,3f,distance));
    }

    void CameraFocus(EntityControl entity, float speed) {
        CameraFocus(entity, -9f, speed);
    }

    /// <summary>
    /// Uses a one-time copy of the entity's position, so the camera won't follow it if it moves.
    /// </summary>
    void CameraFocus(EntityControl entity) {
        CameraFocus(entity.transform.position);
    }
    /// <summary>
    /// Writes the camera fields directly: a closer offset of (0, 2.3, -6) and a null `camtarget`,
    /// so the camera holds on a fixed point.
    /// </summary>
    void CameraFocus(Vector3 pos) {
        MainManager.instance.camoffset = new Vector3(0f, 2.3f, -6f);
        MainManager.instance.camtarget = null;
        MainManager.instance.camtargetpos = pos;
    }

    /// <summary>
    /// Spawns one enemy of id 78 for each value in `pos` and flings each along a Bezier arc to x =
    /// `pos[i]` on the ground line. The new enemies have half max HP, full HP and no exp or money.
    /// While they fly their bodies are locked and spinning; both are undone when they land.
    /// </summary>
    IEnumerator SummonMothfly(EntityControl entity, float[] pos, bool bounce, int summonanim, float animdelay) {
        MainManager.SetCamera(null,entity.transform.position, 0.05f, new Vector3(0f, 3f, -9f));

        entity.animstate = summonanim;
        if (animdelay > 0f) {
            yield return new WaitForSeconds(animdelay);
        }
        Vector3 p = entity.rotater.localScale;
        SpriteBounce ss = null;
        if (bounce) {
            ss = entity.rotater.gameObject.AddComponent<SpriteBounce>();
            ss.frequency = 0f;
            ss.speed = 20f;
            // The optional wind-up ramps the bounce frequency from 0 to `hudshakeintensity` over
            // `defaultpresstime` frames, holds for half a second, then removes the component.
            for (float n = 0, f = defaultpresstime; n < f + 1f; n += MainManager.TieFramerate(1f)) {
                ss.frequency = Mathf.Lerp(0f, hudshakeintensity, n / f);
                yield return null;
            }
            yield return EventControl.halfsec;
            Destroy(ss);
        }
        entity.rotater.localScale = p * 1.3f;
        EntityControl[] ne = new EntityControl[pos.Length];
        if (entity.originalid-1 == 304) {
            MainManager.PlaySound("PingDown");
        }
        for (int i = 0; i < ne.Length; i++) {
            // The stats are read through `lastaddedid` one frame after the spawn, so they are
            // edited on whichever enemy `AddNewEnemy` last recorded.
            Transform t = AddNewEnemy(78, entity.transform.position + new Vector3(0f, entity.height, hudshakeintensity));
            yield return null;
            enemydata[lastaddedid].maxhp /= 2;
            enemydata[lastaddedid].hp = enemydata[lastaddedid].maxhp;
            enemydata[lastaddedid].exp = 0;
            enemydata[lastaddedid].money = 0;
            ne[i] = t.GetComponent<EntityControl>();
            ne[i].LockRigid(true);
            ne[i].spin = new Vector3(0,20);
        }

        for (float n = 0f, f = defaultpresstime; n < f + 1f; n += MainManager.TieFramerate(1f)) {
            // Multiplying `n/f` by 2 makes the 1.3x pulse shrink back to normal scale halfway
            // through the flight; `Lerp` clamps the rest.
            entity.rotater.localScale = Vector3.Lerp(p * 1.3f, p, n / f * 2);
            for (int i = 0; i < ne.Length; i++) {
                ne[i].transform.position = MainManager.BeizierCurve3(entity.transform.position, new Vector3(pos[i], 0f, -0.1f), 4f, n/f);
            }
            yield return null;
        }
        entity.rotater.localScale = p;
        for (int i = 0; i < ne.Length; i++) {
            ne[i].spin = Vector3.zero;
            ne[i].LockRigid(false);
        }
        checkingdead = null;
        yield break;
    }

    /// <summary>
    /// Fires 1 to 3 seeds, or 2 to 3 in hard mode, because `Random.Range` with ints excludes its
    /// upper bound. Each shot picks a new random available player. If none is left (-1), the volley
    /// stops early. Poison swaps the seed sprite and adds a half-second charge before the first
    /// shot.
    /// </summary>
    IEnumerator SpitSeed(int enemyid, int damage, int anim1, int anim2, Vector3 offset, AttackProperty? property) {
        nonphyscal = true;
        EntityControl entity = enemydata[enemyid].battleentity;
        bool hardmode = HardMode();

        entity.animstate = anim1;
        
        MainManager.SetCamera(null, Vector3.Lerp(entity.transform.position, partymiddle, 0.5f), 0.04f, MainManager.defaultcamoffset + new Vector3(0,1f));
        MainManager.PlaySound("Clomp");
        yield return EventControl.quartersec;

        Sprite s = MainManager.itemsprites[0, 23];

        switch (property) {
            case AttackProperty.Poison:
                MainManager.PlayParticle("PoisonEffect", "Charge", entity.transform.position + Vector3.up);
                s = MainManager.itemsprites[0, 64];
                yield return EventControl.halfsec;
                break;
        }

        // One seed object is reused for every shot. It is parked at y = 999 while it isn't flying.
        SpriteRenderer seed = MainManager.NewSpriteObject(new Vector3(0,999f),null,s);
        seed.gameObject.AddComponent<SpinAround>().itself = new Vector3(0, 0, 20);
        int times = UnityEngine.Random.Range(hardmode ? 2 : 1, 4);
        for (int i = 0; i < times; i++) {
            playertargetID = GetRandomAvaliablePlayer(true);
            if (playertargetID > -1) {
                playertargetentity = MainManager.instance.playerdata[playertargetID].battleentity;
                entity.animstate = anim1;
                yield return new WaitForSeconds(0.35f);
                entity.animstate = anim2;
                yield return new WaitForSeconds(0.2f);
                seed.transform.position = entity.transform.position + offset;
                Vector3 ssp = seed.transform.position;
                // A shot flies for 41 frames, or 35 in hard mode, so it reaches the target sooner
                // there.
                float spittime = 41f;
                if (hardmode) {
                    spittime = 35;
                }
                MainManager.PlaySound("Spit");
                for (float s1 = 0f; s1 < spittime; s1 += MainManager.TieFramerate(1f)) {
                    // Past the midpoint of a flight, the enemy switches to anim 101, but only if
                    // more shots remain.
                    if (s1 / spittime > 0.5f && i < times - 1) {
                        entity.animstate = 101;
                    }
                    seed.transform.position = Vector3.Lerp(ssp, playertargetentity.transform.position + new Vector3(0f, 1f, -0.1f), s1 / spittime);
                    yield return null;
                }
                seed.transform.position = new Vector3(0, 999f);
                DoDamage(actionid, playertargetID, damage, property, commandsuccess);
            } else {
                break;
            }
        }

        Destroy(seed.gameObject);
        yield return EventControl.halfsec;
        checkingdead = null;
        yield break;
    }

    /// <summary>
    /// Thaws a frozen target, clears numb, sleep and defend flags, and rebuilds the condition list.
    /// An entry stays if its first element isn't 1 and its second is above 99. `EventStop`,
    /// `Eaten`, `Flipped` and `Taunted` are added back with the value `HasCondition` returned. The
    /// shield is switched off and charge is reset to 0.
    /// </summary>
    void ClearStatus(ref MainManager.BattleData target) {
        if (MainManager.HasCondition(MainManager.BattleCondition.Freeze, target) > -1) {
            target.battleentity.BreakIce();
        }
        target.isnumb = false;
        target.isasleep = false;
        target.isdefending = false;
        List<int[]> fakecondition;
        MainManager.BattleCondition[] nostats = new MainManager.BattleCondition[] { MainManager.BattleCondition.EventStop, MainManager.BattleCondition.Eaten, MainManager.BattleCondition.Flipped, MainManager.BattleCondition.Taunted };
        fakecondition = new List<int[]>();
        int[][] conds = target.condition.ToArray();
        for (int i = 0; i < conds.Length; i++) {
            if (conds[i][0] != 1 && conds[i][1] > 99) {
                fakecondition.Add(conds[i]);
            }
        }

        for (int i = 0; i < nostats.Length; i++) {
            int a = MainManager.HasCondition(nostats[i], target);
            if (a > -1) {
                fakecondition.Add(new int[] { (int)nostats[i], a });
            }
        }
        target.condition = fakecondition.Count > 0 ? new List<int[]> (fakecondition.ToArray()) : new List<int[]>();
        target.battleentity.shieldenabled = false;
        target.charge = 0;
    }

    /// <summary>
    /// Only the `Fungi` tribe is checked, against a fixed list of enemies; every other tribe
    /// returns false.
    /// </summary>
    bool EnemyIsType(int id, CardGame.Tribe type) {
        switch (type) {
            case CardGame.Tribe.Fungi:
                switch ((MainManager.Enemies)enemydata[id].animid) {
                    case MainManager.Enemies.Zombee:
                    case MainManager.Enemies.Zombeetle:
                    case MainManager.Enemies.Bloatshroom:
                    case MainManager.Enemies.CordycepsAnt:
                    case MainManager.Enemies.Mushroom:
                    case MainManager.Enemies.Zommoth:
                        return true;
                }
                break;
        }
        return false;
    }

    /// <summary>
    /// Sets each enemy's position from its entity. Height above 1.5 means `Flying`, and this is
    /// checked before `digging`, so a raised digger still counts as flying. `MothWeb` and enemies
    /// marked `OutOfReach` keep their current position.
    /// </summary>
    void RefreshPositions() {
        for (int i = 0; i < enemydata.Length; i++) {
            switch ((MainManager.Enemies)enemydata[i].animid) {
                case MainManager.Enemies.MothWeb:
                    continue;
            }
            if (enemydata[i].position != BattlePosition.OutOfReach) {
                if (enemydata[i].battleentity.height > 1.5f) {
                    enemydata[i].position = BattlePosition.Flying;
                } else if (enemydata[i].battleentity.digging) {
                    enemydata[i].position = BattlePosition.Underground;
                } else {
                    enemydata[i].position = BattlePosition.Ground;
                }
            }
        }
    }

    /// <summary>
    /// An underground entity's center is one unit above its base. Otherwise it is `cursoroffset`
    /// plus height minus 1: with a zero offset and height 2.5 the local result is (0, 1.5, 0).
    /// `world` adds the entity's position.
    /// </summary>
    Vector3 CenterPos(MainManager.BattleData entity, bool world) {
        if (entity.position == BattlePosition.Underground) {
            return world ? entity.battleentity.transform.position + Vector3.up : Vector3.up;
        }
        if (world) {
            return entity.cursoroffset + new Vector3(0f, entity.battleentity.height - 1f) + entity.battleentity.transform.position;
        } else {
            return entity.cursoroffset + new Vector3(0f, entity.battleentity.height - 1f);
        }
    }

    Vector3 CenterPos(MainManager.BattleData entity) {
        return CenterPos(entity, false);
    }

    bool StealItem(int enemyid) {
        return StealItem(enemyid, false, false);
    }

    bool StealItem(int enemyid, bool always) {
        return StealItem(enemyid, always, false);
    }
    /// <summary>
    /// Equipping badge 48 stops every steal. Otherwise a steal happens only when `always` is set or
    /// the player's command failed, the first item list isn't empty, and the enemy holds nothing
    /// (`holditem` -1). A random item is moved to the enemy. `List.Remove` takes the first copy of
    /// that id.
    /// </summary>
    bool StealItem (int enemyid, bool always, bool noanim) {
        if (MainManager.BadgeIsEquipped(48)) {
            return false;
        }
        int[] stealable = MainManager.instance.items[0].ToArray();
        if (always || !commandsuccess) {
            if (stealable.Length > 0 && enemydata[enemyid].holditem == -1) {
                EntityControl entity = enemydata[enemyid].battleentity;
                if (!noanim) {
                    entity.animstate = 27;
                }
                int itemstolen = stealable[UnityEngine.Random.Range(0, stealable.Length)];
                CreateHeldItem(itemstolen,enemyid);
                MainManager.instance.items[0].Remove(itemstolen);
                MainManager.PlaySound("ItemStolen");
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Shows a stat arrow over the target. Even types are red and odd types blue, with 4 green and
    /// 5 yellow. Types 2 and 3 are turned 180 degrees and set 2 units higher. The arrow stretches
    /// from flat to tall to normal over about 10 frames each, bounces for half a second, then
    /// fades.
    /// </summary>
    IEnumerator StatEffect(EntityControl target, int type) {
        SpriteRenderer t = new GameObject(target.name + " " + type).AddComponent<SpriteRenderer>();
        SpriteBounce b = t.gameObject.AddComponent<SpriteBounce>();
        t.gameObject.layer = 15;
        b.speed = 10f;
        b.frequency = hudshakeintensity;
        b.enabled = false;
        t.transform.parent = target.transform;
        t.sprite = MainManager.guisprites[104];
        t.color = type % 2 == 0 ? new Color(0.8f, 0f, 0f, 0.5f) : new Color(0f, 0f, 0.8f, 0.5f);
        if (type == 4) {
            t.color = new Color(0f, 0.8f, 0f, 0.5f);
        } else if (type == 5) {
            t.color = new Color(1f, 0.8f, 0f, 0.5f);
        }
        if (type >= 2 && type < 4) {
            t.transform.localEulerAngles = new Vector3(0f, 0f, 180f);
            t.transform.localPosition = new Vector3(0f, 2f + target.height, -0.2f);
        } else {
            t.transform.localPosition = new Vector3(0f, target.height, -0.2f);
        }
        t.transform.localScale = new Vector3(3f, 0.1f, 1f);
        Vector3 sc = t.transform.localScale;
        for (float ts = 0f; ts < 10f; ts+=MainManager.TieFramerate(1f)) {
            t.transform.localScale = Vector3.Lerp(sc, new Vector3(0.5f, 2.5f, 1f), ts/10f);
            yield return null;
        }
        sc = t.transform.localScale;
        for (float ts = 0f; ts < 10f; ts+= MainManager.TieFramerate(1f)) {
            t.transform.localScale = Vector3.Lerp(sc, Vector3.one, ts/10f);
            yield return null;
        }
        b.enabled = true;
        yield return EventControl.halfsec;
        Color c = t.color;
        // The fade loop runs 30 steps but divides by 60, so alpha only falls to about half its
        // start, from 0.5 to about 0.25, before the object is destroyed.
        for (float ts = 0f; ts < 30f; ts+=MainManager.TieFramerate(1f)) {
            t.color = Color.Lerp(c, Color.clear, ts/60f);
            yield return null;
        }
        Destroy(t.gameObject);
        yield return null;
    }

    /// <summary>
    /// Starts the full `Projectile` overload with an extra `0f` argument and returns at once. A
    /// caller that yields on this one resumes without waiting for the projectile to land.
    /// </summary>
    IEnumerator Projectile(int damage, AttackProperty? property, MainManager.BattleData attacker, int playertarget, Transform obj, float speed, string extraargs, string destroyparticle, string audioonhit, string audiomoving, Vector3 spin, bool nosound) {
        StartCoroutine(Projectile(damage,property,attacker,playertarget,obj,speed,0f, extraargs, destroyparticle, audioonhit, audiomoving, spin, nosound));
        yield break;
    }
}
