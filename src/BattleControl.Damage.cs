/*
 * Resolves one hit in battle. DoDamage takes an optional attacker, the target by ref, an amount,
 * an optional property and override list, and a block flag. It gets the amount from
 * CalculateBaseDamage unless the target is Invulnerable, then handles block and combo feedback,
 * counterattacks, enemy reactions, the HP clamp, death and weakness effects and attacker healing,
 * and finally starts DoDamageAnim. The methods share battle state: wordroutine and commandword
 * hold the single on-screen success word, combo grows with each hit, and the coroutines clear
 * checkingdead when they finish. The remaining helpers test whether an entity is stopped, spawn
 * projectiles, show damage counters and move enemies between ground and air.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using static MainManager;

public partial class BattleControl : MonoBehaviour
{
    void DefaultDamageCalc(BattleData target, ref int basevalue, bool pierce, bool blocked, int def)
    {
        if (pierce)
        {
            def = 0;
        }
        // A Flipped target ignores def completely. HasCondition returns -1 when the condition is
        // absent.
        if (HasCondition(BattleCondition.Flipped, target) == -1) {
            basevalue = basevalue - def;
        }
        // These reductions only apply to player targets, and each one depends on how many copies
        // of a badge are equipped.
        if (target.battleentity.CompareTag("Player")) {
            if (!pierce && HasCondition(BattleCondition.Poison, target) > -1) {
                basevalue -= (BadgeHowManyEquipped(9, target.trueid) + BadgeHowManyEquipped(26, target.trueid));
            }
            if (!pierce && partypointer[instance.playerdata.Length - 1] == target.battleentity.animid) {
                basevalue -= BadgeHowManyEquipped(36);
            }
            if (!pierce && partypointer[0] == target.battleentity.animid) {
                basevalue -= BadgeHowManyEquipped(35);
            }
            // At 4 HP or less, each copy of badge 4 takes off 2 points, so two copies reduce the
            // damage by 4.
            if (!pierce && target.hp <= 4) {
                basevalue = basevalue - BadgeHowManyEquipped(4, target.trueid) * 2;
            }
            // Integer halving is done after the earlier subtractions and ignores pierce, so 5
            // becomes 2.
            if (BadgeIsEquipped(47, target.trueid) && HasCondition(BattleCondition.Sleep, target) > -1) {
                basevalue /= 2;
            }
        }
        // Defending is subtracted last, after any halving.
        if (target.isdefending && !pierce) {
            basevalue = basevalue - target.defenseonhit;
        }
    }

    /// <summary>
    /// Keeps only one success word on screen. A running word coroutine is stopped and its sprite
    /// destroyed before a new one starts.
    /// </summary>
    void ShowComboMessage(EntityControl entity, bool block) {
        if (wordroutine != null) {
            StopCoroutine(wordroutine);
            Destroy(commandword.gameObject);
        }
        wordroutine = StartCoroutine(ShowSuccessWord(entity, block));
    }

    // check if the target can take damage
    bool Invulnerable(BattleData target) {
        bool plyr = target.battleentity.CompareTag("Player");
        // True for plating, Shield, or a Numb player wearing badge 34. DoDamage skips the base
        // damage calculation when this holds.
        return target.plating || HasCondition(BattleCondition.Shield, target) > -1 || (plyr && (HasCondition(BattleCondition.Numb, target) > -1 && BadgeIsEquipped(34, target.trueid)));
    }

    #region Main Damage stuff
    /// <summary>
    /// Sinks the sprite 2 units while spinning it, using framerate-tied steps. The override flags
    /// stay set after the coroutine ends, and checkingdead is cleared once it finishes.
    /// </summary>
    IEnumerator KabbuDig(EntityControl entity) {
        entity.animstate = 101;
        PlaySound("Dig", -1, 1, 0.7f);
        entity.overrideanim = true;
        entity.overrideflip = true;
        entity.overrideheight = true;
        GameObject p = Instantiate(Resources.Load("Prefabs/Particles/DirtFlying"), entity.transform.position, Quaternion.Euler(new Vector3(-90, 0))) as GameObject;
        float count = 0;
        float countmax = 40f;
        // The loop runs until count passes 41, so the last lerp reaches at least t = 1.
        // Vector3.Lerp clamps t, so the sprite stops at -2.
        while (count < countmax + 1) {
            float framestep = TieFramerate(1);
            entity.sprite.transform.localPosition = Vector3.Lerp(Vector3.zero, new Vector3(0, -2), count / countmax);
            // 360 / 18 is integer division, giving 20 degrees per step.
            entity.sprite.transform.localEulerAngles += new Vector3(0, 360 / 18 *framestep);
            count += framestep;
            yield return null;
        }
        // The particle object is moved to y 999 and destroyed one second later.
        p.transform.position = new Vector3(0,999);
        Destroy(p,1f);
        checkingdead = null;
    }

    /// <summary>
    /// Returns the amount subtracted from HP. This stays the same when DieInOneHit later forces HP
    /// to 0. Block is cancelled before the amount is computed, because CalculateBaseDamage receives
    /// the final block value. It also sets flip and tntsound by ref, and both are used later.
    /// </summary>
    int DoDamage(BattleData? attacker, ref BattleData target, int damageammount, AttackProperty? property, DamageOverride[] overrides, bool block) {
        bool flip = false;
        bool sleep = HasCondition(BattleCondition.Sleep, target) > -1;
        bool numb = HasCondition(BattleCondition.Numb, target) > -1;
        bool nosound = false;
        bool fail = false;
        bool tntsound = false;
        bool noanim = false;
        bool freeze = HasCondition(BattleCondition.Freeze, target) > -1;
        bool nocount = false;
        // used to check if the player is the target; for ease of access
        bool targetisplayer = target.battleentity.CompareTag("Player");
        bool fakeanim = false;
        // don't do it early
        bool dontawake = false;
        bool uberthrow = false;
        // A target that is frozen, asleep, numb, or is a player wearing badge 8 can never block.
        if (freeze || sleep || numb || (targetisplayer && BadgeIsEquipped(8, target.trueid))) {
            block = false;
        }
        // SBZ  mode don't block
        if (block && instance.flags[15] && instance.flags[615] && !overridechallengeblock && !GetSuperBlock(target.battleentity.animid)) {
            block = false;
        }
        // uninternal, get property
        int internalammount = 0;
        if (property.HasValue) {
            if (property.Value == AttackProperty.NoExceptions) {
                internalammount = damageammount;
            }
            else if (property.Value == AttackProperty.None) {
                // None becomes null so that later HasValue checks treat it as having no property.
                property = null;
            } 
        }
        // check if you are invulnerable
        if (!Invulnerable(target)) {
            // add base damage
            internalammount = CalculateBaseDamage(attacker, ref target, damageammount, block, property, ref tntsound, ref flip, overrides);
        }
        // if protected, remove it
        target.plating = false;
        Vector3 textcol = target.battleentity.transform.position + defaultcounteroffset + Vector3.up * target.battleentity.height;
        Vector3 textdir = new Vector3(1, 1, 0);
        // Overrides are read in array order, and the last one wins for nosound. For example,
        // [NoSound, BlockSoundOnly] with block true leaves nosound false.
        if (overrides != null && overrides.Length > 0) {
            for (int i = 0; i < overrides.Length; i++) {
                switch (overrides[i]) {
                    // Combo message showing
                    case DamageOverride.ShowCombo:
                        ShowComboMessage(target.battleentity, block);
                        break;
                    case DamageOverride.NoSound:
                        nosound = true;
                        break;
                    case DamageOverride.BlockSoundOnly:
                        nosound = !block;
                        break;
                    case DamageOverride.FailSound:
                        fail = true;
                        break;
                    case DamageOverride.NoDamageAnim:
                        noanim = true;
                        break;
                    case DamageOverride.NoCounter:
                        nocount = true;
                        break;
                    case DamageOverride.FakeAnim:
                        fakeanim = true;
                        break;
                    case DamageOverride.DontAwake:
                        dontawake = true;
                        break;
                }
            }
        }

        // bastards
        if (targetisplayer) {
            // Player counters start at the feet, without height, and drift up-left.
            textcol = target.battleentity.transform.position + defaultcounteroffset;
            textdir = new Vector3(-1, 1, 0);
            // if bastard can block
            if (commandsuccess) {
                // if blocking
                if (block || instance.flags[615]) {
                    hasblocked = true;
                    // if hitting
                    if (flip) {
                        combo = 2;
                        int soundis = SoundIsPlaying("AtkSuccess");
                        // The sound only restarts if it isn't playing or has already run past 0.1
                        // s, so rapid hits don't stack it.
                        if (soundis == -1 || sounds[soundis].time > 0.1f) {
                            PlaySound("AtkSuccess", -1, 1.1f, 0.6f);
                        }
                        ShowComboMessage(target.battleentity, false);
                        if (BadgeIsEquipped(58, target.trueid)) {
                            for (int i = 0; i < instance.playerdata.Length; i++) {
                                if (instance.playerdata[i].battleentity.transform == target.battleentity.transform) {
                                    uberthrow = true;
                                    break;
                                }
                            }
                        }
                    }
                    // if you did not hit, show a different message
                    else if (!instance.flags[615] || overridechallengeblock) {
                        ShowComboMessage(target.battleentity, true);
                    }
                }
            }
            // retaliate against the attacker
            if (targetisplayer && attacker.HasValue && !nonphyscal && target.trueid == 1 && block) {
                if (BadgeIsEquipped(14)) {
                    PlaySound("Damage0", -1, 0.8f, 0.5f);
                    // Damage is 1, plus the count of badge 19 on member 1 if flip is set. The
                    // clamp to a minimum of 1 means it can't kill: an enemy at 3 HP taking 2 ends
                    // at 1. The counter is shown even if the attacker isn't found in enemydata.
                    int damage = 1;
                    for (int i = 0; i < enemydata.Length; i++) {
                        if (attacker.Value.battleentity == enemydata[i].battleentity) {
                            if (flip) {
                                damage += BadgeHowManyEquipped(19, 1);
                            }
                            enemydata[i].hp = Mathf.Clamp(enemydata[i].hp - damage, 1, enemydata[i].maxhp);
                            break;
                        }
                    }
                    Vector3 position = attacker.Value.battleentity.transform.position + attacker.Value.cursoroffset;
                    ShowDamageCounter(0, damage, position, Vector3.up + Vector3.right);
                }
            }
            // poison badge damage
            if (attacker.HasValue && BadgeIsEquipped(44, target.trueid) && HasCondition(BattleCondition.Poison, target) > -1 && !nonphyscal) {
                if (attacker.Value.poisonres < 100) {
                    SetCondition(BattleCondition.Poison, enemydata[GetEnemyID(attacker.Value.battleentity.transform)], 2);
                }
            }
            if (BadgeIsEquipped(20, target.trueid)) {
                attackedally = target.trueid;
            }
            StartCoroutine(ShakeGUI(target.battleentity.animid, new Vector2(0.1f, 0.1f), 15f));
        }
        else {
            // register the corresponding movement actions on the entity
            bool targetfrozen = IsStopped(target);
            // An enemy with positive defenseonhit that takes damage from anything but Flip starts
            // defending, unless it is stopped. defenseonhit -1 flags hitaction instead, except
            // underground. The second case is only checked when the first fails.
            if (((property.HasValue && property.Value != AttackProperty.Flip) || (!property.HasValue)) && target.defenseonhit > 0 && internalammount > 0) {
                target.isdefending = !targetfrozen;
            }
            else if (target.defenseonhit == -1 && target.position != BattlePosition.Underground) {
                target.hitaction = true;
            }
            if (!targetfrozen) {
                // onhitaction 1 reacts to any hit, 2 only while flying, and 3 only on the ground.
                if (target.onhitaction == 1 || (target.onhitaction == 2 && target.position == BattlePosition.Flying) || (target.onhitaction == 3 && target.position == BattlePosition.Ground)) {
                    target.hitaction = true;
                }
            }
            // update other enemies, even dead ones
            for (int i = 0; i < enemydata.Length; i++) {
                if (enemydata[i].battleentity.transform != target.battleentity.transform) {
                    for (int o = 0; o < enemydata[i].chargeonotherenemy.Length; o++) {
                        if (enemydata[i].chargeonotherenemy[o] == target.animid) {
                            enemydata[i].hitaction = true;
                            break;
                        }
                    }
                }
            }
            // check if the target is underground
            // if it is, bring the bastard up
            if (internalammount > 0 && target.position == BattlePosition.Underground && mainturn == null) {
                target.battleentity.digging = false;
                target.battleentity.overrridejump = true;
                target.battleentity.Jump(15f);
                target.position = BattlePosition.Ground;
            }
        }
        // show the success word
        if (commandsuccess && attacker.HasValue && attacker.Value.battleentity.CompareTag("Player")) {
            if (wordroutine != null) {
                StopCoroutine(wordroutine);
                Destroy(commandword.gameObject);
            }
            wordroutine = StartCoroutine(ShowSuccessWord(target.battleentity, false, tntsound));
        }
        // The SurviveWith10 weakness raises the HP floor to 10, so 15 HP taking 12 ends at 10.
        target.hp = Mathf.Clamp(target.hp - internalammount, HasWeakness(target, AttackProperty.SurviveWith10) ? 10 : 0, target.maxhp);
        // show the damage counter if the showting  hasn't been overriden
        if (!nocount) {
            // The counter is also shown for 0 damage.
            ShowDamageCounter(0, internalammount, textcol, textdir);
        }
        // deathtype 12 launches the entity to x 15 with a spin and marks it for destruction with
        // DeathType.None.
        if (target.deathtype == 12 && target.hp <= 0) {
            target.battleentity.inice = true;
            target.battleentity.spin = new Vector3(0, 0, 30);
            PlaySound("EverLastingKingArtifactDestroy");
            StartCoroutine(ArcMovement(target.battleentity.gameObject, new Vector3(15, 0), 5, 30));
            target.battlepos = new Vector3(15, 0);
            target.battleentity.destroytype = NPCControl.DeathType.None;
            target.destroyentity = true;
        }
        // if the enemy is on the ground, can fly and got flipped, set it to flying
        if (HasWeakness(target, AttackProperty.FlyOnFlip) && property.HasValue && property.Value == AttackProperty.Flip && target.position == BattlePosition.Ground && target.hp > 0) {
            target.battleentity.bobspeed = target.battleentity.startbs;
            target.battleentity.bobrange = target.battleentity.startbf;
            target.lockposition = true;
            target.position = BattlePosition.Flying;
            StartCoroutine(target.battleentity.GradualHeight(30f));
        }
        // if dying in one hit, kill the entity
        if (HasWeakness(target, AttackProperty.DieInOneHit)) {
            target.hp = 0;
        }
        // set last turns 
        if (target.battleentity.CompareTag("Player") && target.hp == 0) {
            SetLastTurns();
        }
        // remove sleep status if waking up using any other method than sleep
        if (sleep && property != AttackProperty.Sleep && target.hp > 0 && internalammount > 0 && !(dontawake)) {
            if (!targetisplayer || !BadgeIsEquipped(47, target.trueid)) {
                RemoveCondition(BattleCondition.Sleep, target);
            }
            target.isasleep = false;
            target.cantmove = 1;
            UpdateAnim(true);
        }
        if (attacker.HasValue) {
            if (attacker.Value.battleentity.CompareTag("Player")) {
                // charmember stays 0 when the attacker isn't found among the party.
                int charmember = 0;
                // heal with victory 
                for (int i = 0; i < instance.playerdata.Length; i++) {
                    if (attacker.Value.battleentity.transform == instance.playerdata[i].battleentity.transform) {
                        charmember = i;
                        break;
                    }
                }
                if (BadgeIsEquipped(32, instance.playerdata[charmember].battleentity.animid)) {
                    PlaySound("Heal");
                    // The heal is half the damage, or a quarter with badge 72, clamped to 1-99 and
                    // then floored. For example, 7 damage heals 3, or 1 with badge 72. A 0-damage
                    // hit still heals 1.
                    int number = Mathf.FloorToInt(Mathf.Clamp(internalammount / (BadgeIsEquipped(72, instance.playerdata[charmember].battleentity.animid) ? 4f : 2f), 1, 99));
                    instance.playerdata[charmember].hp = Mathf.Clamp(instance.playerdata[charmember].hp + number, 0, instance.playerdata[charmember].maxhp);
                    ShowDamageCounter(1, number, instance.playerdata[charmember].battleentity.transform.position + new Vector3(0, 1.75f), Vector3.up * 3);
                }
            }
        }
        // apply additonal statusses
        if (target.hp > 0 && property.HasValue) {
            switch (property.Value) {
                case AttackProperty.DefDownOnBlock:
                    // Duration is 1 when blocked and 2 otherwise, plus 1 for players. A player who
                    // didn't block gets 3.
                    StatusEffect(target, BattleCondition.DefenseDown, (block ? 1 : 2) + (targetisplayer ? 1 : 0), true);
                    break;
            }
        }
        if (uberthrow) {
            // Heals by the number of badge 58 copies the target has equipped.
            Heal(ref target, BadgeHowManyEquipped(58, target.trueid));
        }
        // do the anim if it hasn't been overriden
        if (!noanim) {
            StartCoroutine(DoDamageAnim(target, internalammount, block, nosound, fail, noanim, fakeanim));
        }
        // combo increases on every call, whatever the outcome. ShowSuccessWord clamps it to 3 when
        // picking a sprite.
        combo++;
        RefreshMusic();
        lastdamage = internalammount;
        if (!targetisplayer) {
            // damagethisturn only totals damage dealt to non-players.
            damagethisturn += internalammount;
        }
        return internalammount;
    }

    /// <summary>
    /// Returns every party index except exclude. An out-of-range exclude returns all of them.
    /// </summary>
    int[] GetOtherPlayers(int exclude) {
        List<int> other = new List<int>();
        for (int i = 0; i < instance.playerdata.Length; i++) {
            if (i != exclude) {
                other.Add(i);
            }
        }
        return other.ToArray();
    }

    bool IsStopped(BattleData entity) {
        // Same as IsStopped(entity, false), so actimmobile entities count as not stopped.
        return IsStopped(entity, false);
    }

    bool IsStoppedLite(BattleData entity) {
        // Unlike IsStopped, this ignores Flipped and actimmobile. Dead entities (HP 0 or less)
        // count as stopped.
        return HasCondition(BattleCondition.Freeze, entity) > -1 ||
        HasCondition(BattleCondition.Numb, entity) > -1 ||
        HasCondition(BattleCondition.Sleep, entity) > -1 || HasCondition(BattleCondition.Eaten, entity) > -1 ||
        HasCondition(BattleCondition.EventStop, entity) > -1 ||
        entity.isnumb ||
        entity.isasleep ||
        !(entity.hp > 0);
    }

    bool IsStopped(BattleData entity, bool skipimmobile) {
        // actimmobile makes the result false unless skipimmobile is set.
        if (!skipimmobile && entity.actimmobile) {
            return false;
        }
        return HasCondition(BattleCondition.Freeze, entity) > -1 ||
        HasCondition(BattleCondition.Numb, entity) > -1 || HasCondition(BattleCondition.Flipped, entity) > -1 ||
        HasCondition(BattleCondition.Sleep, entity) > -1 || HasCondition(BattleCondition.Eaten, entity) > -1 ||
        HasCondition(BattleCondition.EventStop, entity) > -1 ||
        entity.isnumb ||
        entity.isasleep ||
        !(entity.hp > 0);
    }
    #endregion

    IEnumerator ShowSuccessWord(EntityControl t, bool block = false, bool super = false) {
        // The word sprite starts at zero scale above the entity, at its height, and is pushed
        // forward 10 on z.
        commandword = NewUIObject("word", battlemap.transform, t.transform.position + new Vector3(1f, 3.5f) + Vector3.up * t.height + Vector3.forward * 10).AddComponent<SpriteRenderer>();
        commandword.material.renderQueue = 50000;
        commandword.transform.localScale = Vector3.zero;
        var d = commandword.gameObject.AddComponent<DialogueAnim>();
        bool luck = BadgeIsEquipped(76);
        // Sprite priority is block first, then badge 76, then super, then combo clamped to 0-3.
        // With badge 76, blocking uses index 3, otherwise 4.
        if (block) {
            commandword.sprite = battlemessage[luck ? 3 : 4];
            // Block words are repositioned right of the entity, ignoring its height.
            commandword.transform.localPosition = t.transform.position + new Vector3(2, 2) + Vector3.forward * 10;
        }
        else if (luck) {
            commandword.sprite = battlemessage[3];
        }
        else if (super) {
            commandword.sprite = battlemessage[5];
        }
        else {
            commandword.sprite = battlemessage[Mathf.Clamp(combo, 0, 3)];
        }
        // After one EventControl.sec the word shrinks and is destroyed a second later. wordroutine
        // is cleared so ShowComboMessage knows no word is running.
        yield return EventControl.sec;
        d.targetscale = new Vector3(1, 0, 1);
        d.shrink = true;
        Destroy(commandword.gameObject, 1);
        wordroutine = null;
    }

    IEnumerator DoDamageAnim(BattleData entity, int damage, bool block) {
        // Launches the full version with every flag false and returns after one frame, without
        // waiting for the animation.
        StartCoroutine(DoDamageAnim(entity, damage, block, false, false, false, false));
        yield return null;
    }

    #region Projectile inits
    //initialize a surface
    Transform ProjectileObject(Vector3 pos, Vector3 angle, Vector3 size, Sprite sprite) {
        // Delegates with prefab set to null, so the object is a new empty GameObject.
        return ProjectileObject(pos, angle, size, sprite, null);
    }

    // somone over here prefers prefabs
    Transform ProjectileObject(Vector3 pos, Vector3 angle, Vector3 size, string prefab) {
        // Delegates with sprite set to null, so only the prefab's own renderers show.
        return ProjectileObject(pos, angle, size, null, prefab);
    }

    // this is the actual hard part
    Transform ProjectileObject(Vector3 pos, Vector3 angle, Vector3 size, Sprite sprite, string prefab) {
        Transform spriteobj = null;
        // instanciate the prefab of the desired thingy
        if (prefab == null) {
            spriteobj = new GameObject().transform;
        }
        else {
            spriteobj = (Instantiate(Resources.Load("Prefabs/Objects/" + prefab)) as GameObject).transform;
        }
        // set it to the position
        spriteobj.position = pos;
        // bring the sprite if you want it to display it
        if (sprite != null) {
            SpriteRenderer mainimg = spriteobj.gameObject.AddComponent<SpriteRenderer>();
            mainimg.sprite = sprite;
            mainimg.material = spritemat;
        }
        spriteobj.gameObject.layer = 14; // the wonders of UI
        spriteobj.localScale = size;
        spriteobj.eulerAngles = angle;
        // Parenting comes last. Unity's parent setter keeps the world position and rotation
        // already set.
        spriteobj.parent = battlemap.transform;
        return spriteobj;
    }
    #endregion

    IEnumerator LateDamage(int enemyid, int damage, float delay) {
        yield return new WaitForSeconds(delay);
        // Waits delay seconds, then damages enemydata[enemyid] by ref through the short DoDamage
        // overload.
        DoDamage(ref enemydata[enemyid], damage);
    }

    IEnumerator DoDamageAnim(BattleData entity, int damage, bool block, bool nosound, bool fail, bool noanim, bool fakeanim) {
        // Remembers the current state so it can be restored after the hit. States 31 and 32 are
        // swapped for basestate instead.
        int oldstate = entity.battleentity.animstate;
        // if getting hit while jumping
        // fix frame
        if (entity.battleentity.animstate == 31 || entity.battleentity.animstate == 32) {
            oldstate = entity.battleentity.basestate;
        }
        // if the anim is overriden, stuff can be broken
        bool overrideanim = entity.battleentity.overrideanim || noanim;
        if (!overrideanim) {
            entity.battleentity.overrideanim = true;
        }
        if (!nosound) {
            int soundis = -1;
            // player fail sound
            if (fail) {
                // AtkFail plays in addition to the normal hit sound.
                PlaySound("AtkFail");
            }
            // do the sound
            if (damage > 0) {
                if (!nosound) {
                    if (block) {
                        soundis = SoundIsPlaying("Block");
                        if (soundis == -1 || sounds[soundis].time > 0.1f) {
                            PlaySound("Block");
                        }
                    }
                    else {
                        soundis = SoundIsPlaying("Damage0");
                        if (soundis == -1 || sounds[soundis].time > 0.1f) {
                            // Pitch-like arguments are 0.7 and 0.6 on fail. Otherwise the third
                            // argument is 1 + combo*0.125, so combo 2 gives 1.25.
                            PlaySound("Damage0", -1, fail ? 0.7f : 1 + combo * 0.125f, fail ? 0.6f : 1);
                        }
                    }
                }
            }
            else if (!nosound) {
                if (block) {
                    soundis = SoundIsPlaying("Block");
                    if (soundis == -1 || sounds[soundis].time > 0.1f) {
                        PlaySound("Block");
                    }
                }
                else {
                    soundis = SoundIsPlaying("WoodHit");
                    if (soundis == -1 || sounds[soundis].time > 0.1f) {
                        PlaySound("WoodHit", -1, 1, 0.8f);
                    }
                }
            }
        }
        if (damage > 0) {
            // The hit particle appears at half the cursor offset plus the entity height. The shake
            // only starts if the current screenshake is small.
            HitPart(entity.battleentity.transform.position + new Vector3(0, entity.cursoroffset.y / 2 + entity.battleentity.height));
            if (screenshake.magnitude < 0.05f) {
                ShakeScreen(Vector3.one * 0.1f,0.15f,true);
            }
        }
        // do hit anim
        if (!overrideanim) {
            // Topple and Flipped states take priority. A zero-damage hit shakes the sprite instead
            // of using a hurt state.
            if (HasCondition(BattleCondition.Topple, entity) > -1) {
                entity.battleentity.animstate = 21;
            }
            else if (HasCondition(BattleCondition.Flipped, entity) > -1) {
                entity.battleentity.animstate = 16;
            }
            else {
                if (damage > 0) {
                    if (block) {
                        entity.battleentity.animstate = 24;
                    }
                    else {
                        entity.battleentity.animstate = fakeanim ? 30 : 11;
                    }
                }
                else {
                    if (block) {
                        entity.battleentity.animstate = 24;
                    }
                    entity.battleentity.StartCoroutine(entity.battleentity.ShakeSprite(new Vector3(0.1f, 0), 20));
                }
            }
            // After 0.35 s, Topple and Flipped also set basestate. A dead entity keeps
            // overrideanim set and its hit state.
            yield return new WaitForSeconds(0.35f);
            // do base anim
            if (HasCondition(BattleCondition.Topple, entity) > -1) {
                entity.battleentity.basestate = 21;
                entity.battleentity.overrideanim = false;
                entity.battleentity.animstate = entity.battleentity.basestate;
            }
            else if (HasCondition(BattleCondition.Flipped, entity) > -1) {
                entity.battleentity.basestate = 15;
                entity.battleentity.overrideanim = false;
                entity.battleentity.animstate = entity.battleentity.basestate;
            }
            else if (entity.hp > 0) {
                entity.battleentity.overrideanim = false;
                if (HasCondition(BattleCondition.Sleep, entity) > -1) {
                    entity.battleentity.animstate = 14;
                }
                else if (entity.battleentity.CompareTag("Player") && entity.hp <= 4) {
                    entity.battleentity.animstate = 17;
                }
                else {
                    entity.battleentity.animstate = oldstate;
                }
            }
        }
    }

    /// <summary>
    /// Each badge tries its condition for 2. Sleep is skipped if the target is Numb, including from
    /// the Numb attempt just made.
    /// </summary>
    void PincerStatus(ref BattleData data) {
        if (BadgeIsEquipped(22))
            TryCondition(ref data, BattleCondition.Poison, 2);
        if (BadgeIsEquipped(57))
            TryCondition(ref data, BattleCondition.Numb, 2);
        if (BadgeIsEquipped(41) && HasCondition(BattleCondition.Numb, data) == -1)
            TryCondition(ref data, BattleCondition.Sleep, 2);
    }

    /// <summary>
    /// Each id is matched to a party slot by transform through GetPlayerData, then gets cantmove
    /// +1, charge 0 and tired +1. A duplicate id applies this twice.
    /// </summary>
    void MultiSkillMove(int[] ids) {
        for (int o = 0; o < ids.Length; o++) {
            for (int i = 0; i < instance.playerdata.Length; i++) {
                if (instance.playerdata[i].battleentity.transform == GetPlayerData(ids[o], true).battleentity.transform) {
                    instance.playerdata[i].cantmove++;
                    instance.playerdata[i].charge = 0;
                    instance.playerdata[i].tired++;
                    break;
                }
            }
        }
        // The current member gets one cantmove back, so if it is in ids its net cantmove change is
        // zero.
        instance.playerdata[currentturn].cantmove--;
    }
    /// <summary>
    /// type selects the counter sprite through counterspriteindex. The object starts at zero scale,
    /// and CounterAnimation moves it toward end.
    /// </summary>
    void ShowDamageCounter(int type, int ammount, Vector3 start, Vector3 end) {
        GameObject g = new GameObject(ammount + " counter");
        GameObject t = new GameObject("sprite");
        SpriteRenderer sp = t.AddComponent<SpriteRenderer>();
        sp.sprite = guisprites[counterspriteindex[type]];
        sp.transform.parent = g.transform;
        sp.gameObject.layer = 15;
        g.transform.localScale = Vector3.zero;
        Transform[] counters = damcounters.ToArray();
        // Each existing counter within 1.5 units in 2D pushes start up 1.25. Checks use the
        // already shifted start, so two counters at the same spot move it up 2.5.
        for (int i = 0; i < counters.Length; i++) {
            if (Vector2.Distance(start, counters[i].position) < 1.5f) {
                start += Vector3.up * 1.25f; // arbitrary
            }
        }

        g.transform.position = start;
        sp.transform.localScale = Vector3.one / 1.5f;
        // The number is drawn twice with different sort orders, offsets and colour tags.
        StartCoroutine(SetText("|triui||halfline||center||sort,2||color,4|" + ammount, 1, 9999f, false, false, new Vector3(0, 0.2f), Vector3.zero, Vector2.one * 1.75f, g.transform));
        StartCoroutine(SetText("|triui||halfline||center||sort,1|" + ammount, 1, 9999f, false, false, new Vector3(8 / 100f, 8 / 100f), Vector3.zero, Vector2.one * 1.75f, g.transform));
        StartCoroutine(CounterAnimation(g, type, end));
    }

    IEnumerator GotoPos(int enemyid, BattlePosition pos) {
        // Height changes over 20 framerate-tied steps. Flying goes from 0 to initialheight,
        // landing goes from the current height to 0. Bob values are then set to match.
        if (enemydata[enemyid].position != pos) {
            // do it
            float prog = 0;
            float intialheigh = enemydata[enemyid].battleentity.height;
            bool fly = pos == BattlePosition.Flying;
            while (prog < 20) {
                enemydata[enemyid].battleentity.height = Mathf.Lerp(fly ? 0 : intialheigh, fly ? enemydata[enemyid].battleentity.initialheight : 0, prog / 20);
                prog += TieFramerate(1);
                yield return null;
            }
            // after is done
            if (fly) {
                enemydata[enemyid].battleentity.bobrange = enemydata[enemyid].battleentity.startbf;
                enemydata[enemyid].battleentity.bobspeed = enemydata[enemyid].battleentity.startbs;
                enemydata[enemyid].battleentity.height = enemydata[enemyid].battleentity.initialheight;
            }
            else {
                enemydata[enemyid].battleentity.bobrange = 0;
                enemydata[enemyid].battleentity.bobspeed = 0;
                enemydata[enemyid].battleentity.height = 0;
            }
            enemydata[enemyid].position = pos;
        }
        // checkingdead is cleared even when the enemy was already at pos.
        checkingdead = null;
    }

    bool EnemyActingOutOfOrder() {
        // True if any enemy, dead or alive, has hitaction set.
        for (int i = 0; i < enemydata.Length; i++) {
            if (enemydata[i].hitaction) {
                return true;
            }
        }
        return false;
    }

}
