/*
 * Runs parts of the player's and enemies' battle turns for a partial BattleControl: the prompt
 * text and cancel button, item use, revives, an enemy spitting out an eaten party member, an
 * enemy's jump attack, enemy end-of-turn bookkeeping, and setup of the option vine and cursor.
 * CheckItemUse checks a party target and then starts the UseItem coroutine. UseItem sets action to
 * true, calls UpdateText to hide the prompt, plays the item, and then either ends the turn or
 * hands off to DoAction with a follow-up action id. Shared state such as option, currentturn,
 * itemarea, action and the MainManager party and flag arrays decide what each method does.
 * Coroutines like SpitOut and HeavyJump hold action or other flags while they animate, then
 * release them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public partial class BattleControl : MonoBehaviour
{
    /// <summary>
    /// Redraws the prompt under the battle menu from currentaction, option and itemarea. Chompy is
    /// checked first. The menu branch runs only when it is not the enemy's turn, no action or
    /// message is in progress, and no event is running. In every other case the text and cancel
    /// button are moved off-screen to y 999.
    /// </summary>
    private void UpdateText()
    {
        // Chompy prompts always reset and redraw the box, even while an action or event is
        // running, because this check comes before the menu-state check.
        if (this.currentaction == BattleControl.Pick.Chompy)
        {
            // fix position & reset text
            this.actiontext.transform.localPosition = new Vector3(-5f, -4f, 10f);
            MainManager.DestroyText(this.actiontext.transform);

            // describe attack
            int id = this.option == 0 ? 60 : 65;
            // Option 0 shows entry 60 and any other option shows entry 65. Option 2 swaps in 234,
            // 235 or 236 when flagvar[56] holds 168, 169 or 170. For example, option 2 with
            // flagvar[56] at 169 shows entry 235, while any other flag value keeps 65.
            if (this.option == 2)
            {
                switch (MainManager.instance.flagvar[56])
                {
                    case 168: id = 234; break;
                    case 169: id = 235; break;
                    case 170: id = 236; break;
                }
            }

            // write on text box
            base.StartCoroutine(MainManager.SetText("|center|" + MainManager.menutext[id], 0, new float?(9999f), false, 
                false, new Vector3(0f, -0.1f), Vector3.zero, new Vector2(0.85f, 0.7f), this.actiontext.transform, null));
        }
        else if (!this.enemy && !this.action && !MainManager.instance.message && !this.inevent)
        {
            // create cancel button
            if (this.cancelb == null)
            {
                // The cancel button is built once and then reused. Later calls only move it, so
                // cancelb stays set for the rest of the battle. Asian languages get a size tag in
                // front of the label.
                this.cancelb = new GameObject("cancelhelp").AddComponent<ButtonSprite>()
                    .SetUp(5, -1, 
                        (MainManager.AsianLang() ? "|size,1,1.5|" : string.Empty) + MainManager.menutext[43], 
                        Vector3.zero, Vector3.one * 0.5f, 1, MainManager.GUICamera.transform);
                // DelayCancelBox is started only when the button is first created.
                base.StartCoroutine(this.DelayCancelBox());
            }

            // move cancel button into screen
            if (this.currentaction == BattleControl.Pick.MainOptions)
            {
                // On the main options the button is parked at y 999, out of view, rather than
                // destroyed.
                this.cancelb.transform.position = new Vector3(0f, 999f, 0f);
            }
            else
            {
                // longcancel moves the button further right, to x 2.5 instead of 2.1.
                this.cancelb.transform.localPosition = 
                    new Vector3(this.longcancel ? 2.5f : 2.1f, 4.2f, 10f); 
            }

            switch (this.currentaction)
            {
                // This label is reached for any Pick value without its own case and through goto
                // default from the two single-target cases. In the goto path the box has already
                // been moved up and cleared. Only the three area types add a line of text. Other
                // areas draw just the center tag.
                default: // select target text
                    string text = "|center|";
                    switch (this.itemarea)
                    {
                        case BattleControl.AttackArea.All:
                            text += MainManager.menutext[77]; break;
                        case BattleControl.AttackArea.AllEnemies:
                            text += MainManager.menutext[75]; break;
                        case BattleControl.AttackArea.AllParty:
                            text += MainManager.menutext[76]; break;
                    }
                    base.StartCoroutine(MainManager.SetText(text, 0, new float?(9999f), false, 
                        false, new Vector3(0f, -0.1f), Vector3.zero, new Vector2(0.85f, 0.7f), this.actiontext.transform, null));
                    break;

                // The prompt shows the menu text entry at 60 plus the highlighted option. For
                // example, option 2 shows entry 62.
                case BattleControl.Pick.BaseAction: // action name
                    // fix position and reset text
                    this.actiontext.transform.localPosition = new Vector3(-5f, -4f, 10f);
                    MainManager.DestroyText(this.actiontext.transform);

                    // write on text box
                    base.StartCoroutine(MainManager.SetText("|center|" + MainManager.menutext[60 + this.option], 0, 
                        new float?(9999f), false, false, new Vector3(0f, -0.1f), Vector3.zero, new Vector2(0.85f, 0.7f), this.actiontext.transform, null));
                    break;

                case BattleControl.Pick.SelectEnemy: // single target enemy
                    // Target prompts sit higher, at y 2.5, than action prompts at y -4, so they do
                    // not overlap the lower menu.
                    this.actiontext.transform.localPosition = new Vector3(-5f, 2.5f, 10f);
                    MainManager.DestroyText(this.actiontext.transform);

                    // Here option indexes avaliabletargets, not enemydata. The stars icon appears
                    // only while choosing a Strategy target whose animid is marked in librarystuff
                    // row 1. Badge 63 is checked on the acting party member's trueid.
                    if (this.itemarea == BattleControl.AttackArea.SingleEnemy)
                    {
                        // give strategy icon and name
                        string icon = (this.currentchoice == BattleControl.Actions.Strategy &&
                                       MainManager.instance.librarystuff[1, this.avaliabletargets[this.option].animid]) 
                                      ? " |stars,1|" : string.Empty;

                        // show san condition
                        if (this.currentchoice == BattleControl.Actions.Attack 
                            && MainManager.BadgeIsEquipped(63,
                                MainManager.instance.playerdata[this.currentturn].trueid))
                        {
                            // The name-size tag is added only for Asian languages with names
                            // longer than 5 characters. The scale is 1 minus 0.05 per extra
                            // character, clamped to 0.5–0.8. For example, 7 characters gives 0.9,
                            // capped to 0.8; 10 gives 0.75; 16 gives 0.45, raised to 0.5. Names of
                            // 6 to 9 characters therefore all land on 0.8.
                            icon += " |size,1,0.6||icon,183|"; // san icon
                        }

                        // show name
                        string mod = (MainManager.AsianLang() && this.avaliabletargets[this.option].entityname.Length > 5) ?
                            "|size," + Mathf.Clamp(1f - 0.05f * (this.avaliabletargets[this.option].entityname.Length - 5), 0.5f, 0.8f) + ",0.7|" :
                            string.Empty;
                            //name gets smaller the longer it is
                            //reduced by 5% for every extra character over 5, between 50% and 80%

                        base.StartCoroutine(MainManager.SetText("|center|" + mod + this.avaliabletargets[this.option].entityname + icon, 0, new float?(9999f), false, 
                            false, new Vector3(0f, -0.1f), Vector3.zero, new Vector2(0.85f, 0.7f), this.actiontext.transform, null));
                    }
                    else goto default;
                    // Any single-enemy prompt that is not a SingleEnemy item area falls back to
                    // the area text in default.
                    break;

                case BattleControl.Pick.SelectPlayer: // single target ally
                    this.actiontext.transform.localPosition = new Vector3(-5f, 2.5f, 10f);
                    MainManager.DestroyText(this.actiontext.transform);

                    // Here option indexes playerdata directly. Badge 24 is checked on the target's
                    // trueid, not the user's, and only while choosing an item target.
                    if (this.itemarea == BattleControl.AttackArea.SingleAlly)
                    {
                        // show san condition
                        string icon = (this.currentchoice == BattleControl.Actions.Item && MainManager.BadgeIsEquipped(
                            24, MainManager.instance.playerdata[this.option].trueid)) ?
                                                  " |size,1,0.6||icon,184|" : string.Empty;

                        base.StartCoroutine(MainManager.SetText("|center|" + MainManager.instance.playerdata[this.option].entityname + icon, 0, new float?(9999f), false, 
                            false, new Vector3(0f, -0.1f), Vector3.zero, new Vector2(0.85f, 0.7f), this.actiontext.transform, null));
                    }
                    else goto default;
                    break;

                // While a skill, item or strategy list is open, the list has the screen, so the
                // prompt box is moved out of view.
                case BattleControl.Pick.SkillList:
                case BattleControl.Pick.ItemList:
                case BattleControl.Pick.StrategyList:
                    //Switch for skill, item, and strategy
                    this.actiontext.transform.localPosition = new Vector3(0f, 999f, 0f);
                    break;

            }
        }
        else // in an event, enemy turn, or prompting the player
        {
            // This branch also covers an action in progress. UseItem calls UpdateText right after
            // setting action to true, which hides the prompt and cancel button for the whole item
            // animation.
            this.actiontext.transform.localPosition = new Vector3(0f, 999f, 0f);
            this.cancelb.transform.localPosition = new Vector3(0f, 999f, 0f);
        }
    }

    // Puts out an eaten party member once they've built up enough turns between eaten
    private IEnumerator SpitOut(EntityControl eater)
    {
        // lock actions until the eater spits the party member out
        bool actionstate = this.action;
        // The caller's action value is saved so that only a lock set here is released at the end.
        // An action that was already running keeps action true.
        if (actionstate == false) this.action = true;
        // gottaspit is raised here and then waited on below. The spit begins only once other code
        // clears it again.
        this.gottaspit = true;

        int enemyid = this.GetEnemyID(eater.transform);
        // If no party member's battle entity matches the eaten one, playerid stays 0.
        int playerid = 0;

        for (int i = 0; i < MainManager.instance.playerdata.Length; i++)
        {
            if (MainManager.instance.playerdata[i].battleentity.transform == this.enemydata[enemyid].ate.transform)
            {
                playerid = i;
                break;
            }
        }

        // This polls once per frame until gottaspit is false.
        while (this.gottaspit)
        {
            yield return null;
        }
        // Eaten is removed here and removed again after the spit animation.
        MainManager.RemoveCondition(MainManager.BattleCondition.Eaten, MainManager.instance.playerdata[playerid]);

        // Only the Pitcher case sets spitfrom. For any other eater it stays at the world origin,
        // and the Lerp below starts from there.
        Vector3 spitfrom = Vector3.zero;
        Vector3 ppos = this.enemydata[enemyid].ate.transform.position;
        Vector3 offset = new Vector3(2f, 0f);

        switch ((MainManager.Enemies)this.enemydata[enemyid].animid)
        {
            case MainManager.Enemies.Pitcher:
                base.StartCoroutine(this.enemydata[enemyid].battleentity.ShakeSprite(0.2f, 45f));
                this.enemydata[enemyid].battleentity.overrideanimspeed = true;

                // pitcher gets ready to spit you out
                MainManager.PlaySound("PitcherGurgle");
                // The sequence is gurgle with a shake for half a second, then double animation
                // speed for a quarter second, then the spit sound. After that the animation speed
                // returns to normal and the enemy switches to state 101.
                this.enemydata[enemyid].battleentity.animstate = 100;
                yield return EventControl.halfsec;

                // PITCHER SPIT
                this.enemydata[enemyid].battleentity.anim.speed = 2f;
                yield return EventControl.quartersec;
                MainManager.PlaySound("PitcherSpit", -1, 0.9f, 1f);
                this.enemydata[enemyid].battleentity.anim.speed = 1f;

                // end spit
                this.enemydata[enemyid].battleentity.overrideanimspeed = false;
                this.enemydata[enemyid].battleentity.animstate = 101;
                yield return null;
                // The spit starts from a point 4 units left of and 1.8 units above the pitcher.
                spitfrom = this.enemydata[enemyid].battleentity.transform.position + new Vector3(-4f, 1.8f, -0.1f);
                break;
        }

        // set spit party member position
        SetDefaultCamera();
        // The eaten member's sprite and shadow are switched back on. Jump and animation overrides
        // are set so the scripted path below is not overwritten by the entity's own movement.
        MainManager.instance.playerdata[playerid].battleentity.spin = new Vector3(0f, 20f);
        MainManager.instance.playerdata[playerid].battleentity.sprite.gameObject.SetActive(true);
        MainManager.instance.playerdata[playerid].battleentity.shadow.gameObject.SetActive(true);
        MainManager.instance.playerdata[playerid].battleentity.overrridejump = true;
        MainManager.instance.playerdata[playerid].battleentity.overrideanim = true;
        MainManager.instance.playerdata[playerid].battleentity.animstate = 11;

        // spit them out
        float timer = 0f;
        float end = 20f;
        // timer/end runs from 0 up past 1, and Lerp clamps t at 1, so the last frame leaves the
        // member exactly 2 units right of where it was eaten. With a framestep of 1 this takes 21
        // frames.
        do
        {
            MainManager.instance.playerdata[playerid].battleentity.transform.position = Vector3.Lerp(spitfrom, ppos + offset, timer / end);
            timer += MainManager.framestep;
            yield return null;
        }
        while (timer < end + 1f);

        // tricky maneuver
        timer = 0f;
        // The second pass curves from that landing point back to the original spot over the same
        // 20-step length, with an arc height argument of 3.
        do
        {
            MainManager.instance.playerdata[playerid].battleentity.transform.position = 
                MainManager.BeizierCurve3(ppos + offset, ppos, 3f, timer / end);
            timer += MainManager.framestep;
            yield return null;
        }
        while (timer < end + 1f);

        // spat out
        MainManager.instance.playerdata[playerid].cantmove = 1;
        MainManager.instance.playerdata[playerid].battleentity.spin = Vector3.zero;
        MainManager.instance.playerdata[playerid].battleentity.overrridejump = false;
        MainManager.instance.playerdata[playerid].battleentity.overrideanim = false;
        yield return EventControl.halfsec;

        // release the eaten party member
        MainManager.RemoveCondition(MainManager.BattleCondition.Eaten, MainManager.instance.playerdata[playerid]);
        // Both sides of the link are cleared, eatenby on the party member and ate on the enemy, so
        // neither still points at the other.
        MainManager.instance.playerdata[playerid].eatenby = null;
        this.enemydata[enemyid].ate = null;
        yield return null;

        if (actionstate == false) this.action = false;
        // spitout is cleared as the very last step, after the action lock has been restored.
        this.spitout = null;
    }

    // checks if the selected item can be used on the target, then uses it
    private bool CheckItemUse(int id)
    {
        // The usage list is looked up from id, but the coroutine started below is given
        // selecteditem.
        MainManager.ItemUse useable = MainManager.GetItemUse(id);

        // Enemy targets skip every check and always start the item. Party targets are indexed by
        // option.
        if (this.currentaction != BattleControl.Pick.SelectEnemy)
        {
            if (MainManager.instance.playerdata[this.option].hp == 0)
            {
                bool revive = false;
                for (int i = 0; i < useable.usetype.Length; i++)
                {
                    // A downed target passes if the item has Revive and the target is not eaten,
                    // or if it has ReviveAll in any case.
                    if (MainManager.instance.playerdata[this.option].eatenby == null && useable.usetype[i] == MainManager.ItemUsage.Revive ||
                        useable.usetype[i] == MainManager.ItemUsage.ReviveAll)
                    {
                        revive = true;
                        break;
                    }
                }

                // A downed target with no revive usage makes this return false, and nothing is
                // started.
                if (!revive) return false;
            }
            // This runs after the revive check, so an eaten target is rejected even by a ReviveAll
            // item.
            if (MainManager.instance.playerdata[this.option].eatenby != null) return false; // eaten player cannot be healed
        }

        // Returning true tells the caller the item coroutine has begun.
        base.StartCoroutine(UseItem(this.selecteditem));
        return true;
    }

    // Full health revive
    private void RevivePlayer(int id)
    {
        // This fully revives to maxhp and shows the healing counter through Heal.
        this.RevivePlayer(id, MainManager.instance.playerdata[id].maxhp, true);
    }

    // hp restoring revive
    private void RevivePlayer(int id, int hp, bool showcounter)
    {
        // The dead and kill flags, rigidbody lock and shadow are cleared, and turnssincedeath is
        // reset to 0, before any healing.
        MainManager.instance.playerdata[id].battleentity.dead = false;
        MainManager.instance.playerdata[id].battleentity.iskill = false;
        MainManager.instance.playerdata[id].battleentity.LockRigid(false);
        MainManager.instance.playerdata[id].battleentity.shadow.enabled = true;
        MainManager.instance.playerdata[id].turnssincedeath = 0;

        // This is checked before HP is added. A downed member revived during the enemy's turn gets
        // cantmove 1, and during the player's turn gets 0.
        if (MainManager.instance.playerdata[id].hp <= 0) MainManager.instance.playerdata[id].cantmove = (this.enemy) ? 1 : 0;
        this.ClearStatus(ref MainManager.instance.playerdata[id]);

        // healing
        if (hp > -1)
        {
            // An hp of -1 or less skips healing, which is how UseItem revives without adding HP
            // here. With no counter, HP is clamped to 0–maxhp. For example, 0 HP plus 15 with
            // maxhp 10 gives 10. With a counter, Heal is used instead.
            if (!showcounter) MainManager.instance.playerdata[id].hp = 
                    Mathf.Clamp(MainManager.instance.playerdata[id].hp + hp, 0, MainManager.instance.playerdata[id].maxhp);
            else Heal(ref MainManager.instance.playerdata[id], hp);
        }

        // back to blocking anim
        MainManager.instance.playerdata[id].battleentity.animstate = 13;
        // A running death animation is stopped so it cannot replay over the revived entity's
        // state-13 animation.
        if (MainManager.instance.playerdata[id].battleentity.deathcoroutine != null)
        {
            MainManager.instance.playerdata[id].battleentity.StopCoroutine(MainManager.instance.playerdata[id].battleentity.deathcoroutine);
        }
        MainManager.instance.playerdata[id].battleentity.deathcoroutine = null;

        this.UpdateAnim();
    }

    /// <summary>
    /// Plays the Gleam particle at the entity's sprite position plus offset, rotated -90 on X.
    /// </summary>
    private void Gleam(EntityControl entity, Vector3 offset)
    {
        MainManager.PlayParticle("Gleam", "Gleam",
            entity.sprite.transform.position + offset, new Vector3(-90f, 0f), 0.5f);
    }

    // uses item on player
    private IEnumerator UseItem(int id)
    {
        // Setting action before UpdateText makes UpdateText take its hidden branch, so the prompt
        // and cancel button leave the screen for the whole item animation.
        this.action = true;
        this.UpdateText();

        // A temporary sprite shows the item over the current user's cursor point, shifted along z
        // by hudshakeintensity. It is destroyed after the hold wait.
        SpriteRenderer temp = new GameObject().AddComponent<SpriteRenderer>();
        MainManager.PlaySound("ItemHold");
        MainManager.lastitemuser = MainManager.instance.playerdata[this.currentturn].trueid;
        temp.transform.position = MainManager.instance.playerdata[this.currentturn].battleentity.transform.position
            + MainManager.instance.playerdata[this.currentturn].cursoroffset - Vector3.forward * hudshakeintensity;
        temp.sprite = MainManager.itemsprites[0, id];
        temp.material = MainManager.spritemat;
        // Reading .material gives this renderer its own material instance, so raising its render
        // queue does not change the shared spritemat.
        temp.material.renderQueue = 50000;
        temp.gameObject.layer = 14;
        MainManager.instance.playerdata[this.currentturn].battleentity.animstate = 4;

        // A slot of -1 means no enemy with animid 40 is on the field.
        int thiefslot = this.EnemyInField(new int[] { 40 });

        // an enemy in the field steals the item
        if (thiefslot > -1)
        {
            yield return EventControl.quartersec;
            // The thief's current animation state is saved so it can be restored after the steal
            // sequence.
            int stateholder = this.enemydata[thiefslot].battleentity.animstate;
            switch (this.enemydata[thiefslot].animid)
            {
                case 40: // steals the item and heals its conditions
                    HealConditions(ref this.enemydata[thiefslot]);
                    this.enemydata[thiefslot].battleentity.animstate = 103; // steal anim
                    MainManager.PlaySound("Slash2");
                    yield return EventControl.halfsec;

                    this.Gleam(this.enemydata[thiefslot].battleentity, new Vector3(-0.4f, 2.35f, -0.1f));
                    yield return EventControl.halfsec;
                    MainManager.PlaySound("Slash");
                    this.enemydata[thiefslot].battleentity.animstate = 107; // used item consume anim
                    MainManager.FadeIn(1f);
                    yield return EventControl.quartersec;
                    ItemDrop(temp.transform);
                    MainManager.instance.playerdata[this.currentturn].battleentity.animstate = 11;
                    MainManager.FadeOut(1f);
                    break;
            }

            MainManager.PlaySound("ItemStolen");
            yield return new WaitForSeconds(0.65f);

            // On a steal the item is still removed and the turn ends. None of the item's usages
            // are applied.
            this.enemydata[thiefslot].battleentity.animstate = stateholder;
            MainManager.instance.items[0].Remove(id);
            this.CancelList();
            this.UpdateAnim();
            this.UpdateText();
            this.EndPlayerTurn();
            this.action = false;
            yield break;
        }

        // The item is held for 1.3 seconds before any effect plays.
        yield return new WaitForSeconds(1.3f);
        Destroy(temp.gameObject);

        MainManager.ItemUse itemuse = MainManager.GetItemUse(id, 0);
        MainManager.instance.playerdata[this.currentturn].battleentity.animstate = 0;

        // chainaction -1 means no follow-up and the turn ends. Any other value is handed to
        // DoAction at the end. LonglegSummoner passes -2.
        int chainaction = -1;

        switch (this.itemarea)
        {
            case BattleControl.AttackArea.SingleAlly:
            case BattleControl.AttackArea.AllParty:
                // DoItemEffect is called first for each usage, with option as the target, and its
                // return value feeds the counters and stat calls. The switch then adds animations,
                // revives, follow-up actions and some direct state changes.
                for (int i = 0; i < itemuse.usetype.Length; i++)
                {
                    int value = MainManager.DoItemEffect(itemuse.usetype[i], itemuse.values[i], this.option);
                    bool wait = false;

                    switch (itemuse.usetype[i])
                    {
                        case MainManager.ItemUsage.HPRecover:
                        case MainManager.ItemUsage.HPRecoverFull:

                        case MainManager.ItemUsage.Revive:
                            // HP recovery falls into this block too, but only a Revive usage on a
                            // dead target calls RevivePlayer. The -1 passed there adds no HP
                            // inside RevivePlayer.
                            if (itemuse.usetype[i] == MainManager.ItemUsage.Revive && MainManager.instance.playerdata[this.option].battleentity.dead)
                            {
                                this.RevivePlayer(this.option, -1, false);
                            }

                            // healing anim
                            MainManager.HealParticle(MainManager.instance.playerdata[this.option].battleentity.transform,
                                Vector3.one, Vector3.up);
                            this.ShowDamageCounter(1, value, // damage counter
                                MainManager.instance.playerdata[this.option].battleentity.transform.position + MainManager.instance.playerdata[this.option].cursoroffset,
                                Vector3.up);
                            wait = true; // extra wait when increasing multi effect healing items
                            break;

                        case MainManager.ItemUsage.TPRecover:
                        case MainManager.ItemUsage.TPRecoverFull:

                            this.ShowDamageCounter(2, value, // damage counter
                                MainManager.instance.playerdata[this.option].battleentity.transform.position + MainManager.instance.playerdata[this.option].cursoroffset,
                                Vector3.up);
                            wait = true;
                            break;

                        case MainManager.ItemUsage.HPRecoverAll:
                        case MainManager.ItemUsage.ReviveAll:

                            // hit everyone
                            for (int j = 0; j < MainManager.instance.playerdata.Length; j++)
                            {
                                // Eaten members are always skipped. Downed members are included
                                // only for ReviveAll. Each member shows the same value in its
                                // counter.
                                if (MainManager.instance.playerdata[j].eatenby == null &&
                                    (MainManager.instance.playerdata[j].hp > 0 || itemuse.usetype[i] == MainManager.ItemUsage.ReviveAll))
                                {
                                    if (itemuse.usetype[i] == MainManager.ItemUsage.ReviveAll && MainManager.instance.playerdata[j].battleentity.dead)
                                    {
                                        this.RevivePlayer(j, -1, false);
                                    }

                                    MainManager.HealParticle(MainManager.instance.playerdata[j].battleentity.transform,
                                        Vector3.one, Vector3.up);
                                    this.ShowDamageCounter(1, value,
                                        MainManager.instance.playerdata[j].battleentity.transform.position + MainManager.instance.playerdata[j].cursoroffset,
                                        Vector3.up);
                                    wait = true;
                                }
                            }

                            break;

                        case MainManager.ItemUsage.HPorDamage:

                            if (UnityEngine.Random.Range(0, 100) > 40) // 60% chance to heal
                                Heal(ref MainManager.instance.playerdata[this.option], value);
                            else DoDamage(null, ref MainManager.instance.playerdata[this.option],
                                    value, BattleControl.AttackProperty.NoExceptions, false);

                            // Whether it healed or hurt, the result is clamped to at least 1 HP,
                            // so this item never knocks the target out.
                            MainManager.instance.playerdata[this.option].hp =
                                Mathf.Clamp(MainManager.instance.playerdata[this.option].hp, 1, MainManager.instance.playerdata[this.option].maxhp);
                            wait = true;
                            break;

                        case MainManager.ItemUsage.Battle:
                            // Only items 2, 3 and 97 chain into a follow-up action. Any other
                            // Battle item leaves chainaction at -1.
                            switch (id)
                            {
                                case 2:
                                    chainaction = 14;
                                    break;
                                case 3:
                                    chainaction = 15;
                                    break;
                                case 97:
                                    chainaction = 33;
                                    break;
                            }
                            break;

                        case MainManager.ItemUsage.AddPoison:
                            MainManager.PlayParticle("PoisonEffect", null,
                                MainManager.instance.playerdata[this.option].battleentity.transform.position);
                            break;

                        case MainManager.ItemUsage.AddNumb:
                            MainManager.PlayParticle("ElecFast", null,
                                MainManager.instance.playerdata[this.option].battleentity.transform.position);
                            break;

                        case MainManager.ItemUsage.AddFreeze:
                            MainManager.PlayParticle("mothicenormal", null,
                                MainManager.instance.playerdata[this.option].battleentity.transform.position + Vector3.up).transform.localScale =
                                Vector3.one * 1.5f;

                            // Freeze is called only if the condition was actually applied.
                            // HasCondition returns -1 when it is absent.
                            if (MainManager.HasCondition(MainManager.BattleCondition.Freeze,
                                    MainManager.instance.playerdata[this.option]) > -1)
                                MainManager.instance.playerdata[this.option].battleentity.Freeze();
                            break;

                        case MainManager.ItemUsage.AddSleep:
                            MainManager.DeathSmoke(MainManager.instance.playerdata[this.option].battleentity.transform.position);
                            break;

                        case MainManager.ItemUsage.TurnNextTurn:
                            base.StartCoroutine(StatEffect(MainManager.instance.playerdata[this.option].battleentity, 5));
                            wait = true;
                            break;

                        case MainManager.ItemUsage.CureNumb:
                            MainManager.instance.playerdata[this.option].isnumb = false;
                            // Each single cure clears its own flag, then jumps to CurePoison to
                            // share its MagicUp particle and wait.
                            goto case MainManager.ItemUsage.CurePoison;

                        case MainManager.ItemUsage.CureFreeze:
                            MainManager.instance.playerdata[this.option].battleentity.BreakIce();
                            goto case MainManager.ItemUsage.CurePoison;

                        case MainManager.ItemUsage.CureSleep:
                            MainManager.instance.playerdata[this.option].isasleep = false;
                            goto case MainManager.ItemUsage.CurePoison;

                        // This clears numbness, ice and sleep on every living, uneaten member,
                        // then jumps to CurePoisonAll for the party-wide particles.
                        case MainManager.ItemUsage.CureParty:

                            // cure everyone
                            for (int j = 0; j < MainManager.instance.playerdata.Length; j++)
                            {
                                if (MainManager.instance.playerdata[j].hp > 0 && MainManager.instance.playerdata[j].eatenby == null)
                                {
                                    MainManager.instance.playerdata[j].isnumb = false;
                                    MainManager.instance.playerdata[j].battleentity.BreakIce();
                                    MainManager.instance.playerdata[j].isasleep = false;
                                }
                            }

                            goto case MainManager.ItemUsage.CurePoisonAll;

                        case MainManager.ItemUsage.CurePoison:
                        case MainManager.ItemUsage.GradualHP:
                        case MainManager.ItemUsage.GradualTP:
                        case MainManager.ItemUsage.CureFire:
                        case MainManager.ItemUsage.CureAll:
                            MainManager.PlayParticle("MagicUp", null,
                                MainManager.instance.playerdata[this.option].battleentity.transform.position);
                            wait = true;
                            break;

                        case MainManager.ItemUsage.CurePoisonAll:

                            // heal everyone
                            for (int j = 0; j < MainManager.instance.playerdata.Length; j++)
                            {
                                if (MainManager.instance.playerdata[j].hp > 0 && MainManager.instance.playerdata[j].eatenby == null)
                                {
                                    MainManager.PlayParticle("MagicUp", null,
                                        MainManager.instance.playerdata[j].battleentity.transform.position);
                                }
                            }

                            wait = true;
                            break;

                        case MainManager.ItemUsage.ChargeUp:
                            MainManager.PlaySound("StatUp");
                            base.StartCoroutine(StatEffect(MainManager.instance.playerdata[this.option].battleentity, 4));
                            wait = true;
                            break;

                        // This shows the same per-member particles as CurePoisonAll but does not
                        // set wait, so it never adds the half-second pause.
                        case MainManager.ItemUsage.GradualHPParty:
                            for (int j = 0; j < MainManager.instance.playerdata.Length; j++)
                            {
                                if (MainManager.instance.playerdata[j].hp > 0 && MainManager.instance.playerdata[j].eatenby == null)
                                {
                                    MainManager.PlayParticle("MagicUp", null,
                                        MainManager.instance.playerdata[j].battleentity.transform.position);
                                }
                            }
                            break;

                        // The counter always shows maxhp - 1, whatever the current HP. For
                        // example, maxhp 20 shows 19. DoDamageAnim is given the same amount.
                        case MainManager.ItemUsage.HPto1:
                            this.ShowDamageCounter(0, MainManager.instance.playerdata[this.option].maxhp - 1,
                                MainManager.instance.playerdata[this.option].battleentity.transform.position,
                                new Vector3(-1f, 2f));
                            base.StartCoroutine(DoDamageAnim(MainManager.instance.playerdata[this.option],
                                MainManager.instance.playerdata[this.option].maxhp - 1, false));
                            wait = true;
                            break;

                        case MainManager.ItemUsage.AtkUpStat:
                            StatusEffect(MainManager.instance.playerdata[this.option],
                                MainManager.BattleCondition.AttackUp, value, true);
                            wait = true;
                            break;

                        case MainManager.ItemUsage.DefUpStat:
                            StatusEffect(MainManager.instance.playerdata[this.option],
                                MainManager.BattleCondition.DefenseUp, value, true);
                            wait = true;
                            break;

                        // The returned value is stored in flagvar[0], and the turn chains into
                        // action 33, the same follow-up as item 97.
                        case MainManager.ItemUsage.Sturdy:
                            MainManager.instance.flagvar[0] = value;
                            // The half-second pause below runs only for items with more than one
                            // usage, after a usage that set wait.
                            chainaction = 33;
                            break;
                    }

                    // lasting effect wait
                    if (itemuse.usetype.Length > 1 && wait) yield return EventControl.halfsec;
                }
                break;

            case BattleControl.AttackArea.SingleEnemy:
            case BattleControl.AttackArea.AllEnemies:
            case BattleControl.AttackArea.All:
                // Items aimed at enemies or everyone are only recognized here. The thrown ones
                // chain into action 9. Any other item leaves chainaction at -1, so it is consumed
                // and the turn ends.
                switch ((MainManager.Items)this.selecteditem)
                {
                    case MainManager.Items.NumbDart: // thrown items
                    case MainManager.Items.Ice:
                    case MainManager.Items.FrostBomb:
                    case MainManager.Items.NumbBomb:
                    case MainManager.Items.SleepBomb:
                    case MainManager.Items.SpicyBomb:
                    case MainManager.Items.PoisonBomb:
                    case MainManager.Items.HardSeed:
                    case MainManager.Items.ClearBomb:
                    case MainManager.Items.Abombhoney:
                    case MainManager.Items.PoisonDart:
                    case MainManager.Items.CherryBomb:
                    case MainManager.Items.BurlyBomb:
                    case MainManager.Items.FlameRock:
                        chainaction = 9;
                        break;

                    case MainManager.Items.LonglegSummoner: // summon longleg
                        chainaction = -2;
                        break;
                }
                break;
        }

        // The item leaves inventory list 0 only after its effects, on both the normal and chained
        // paths.
        MainManager.instance.items[0].Remove(id);
        this.CancelList();
        this.UpdateAnim();
        this.UpdateText();

        // good to go
        if (chainaction == -1)
        {
            yield return EventControl.halfsec;
            this.EndPlayerTurn();
            this.action = false;
        }

        // do extra action as a result of the action
        else
        {
            // When chaining, the turn does not end here and action stays true. currentaction is
            // set back to ItemList before DoAction runs the follow-up from the user's entity.
            this.currentaction = BattleControl.Pick.ItemList;
            base.StartCoroutine(DoAction(MainManager.instance.playerdata[this.currentturn].battleentity, chainaction));
        }
    }

    // enemy jumps toward player and body splashes on it
    private IEnumerator HeavyJump(int enemyid, int damage, float speed)
    {
        // The enemy walks up to the target, arcs toward it, deals damage at 85% of the jump, then
        // finishes the fall. On a block it lands beside the target instead. checkingdead is
        // cleared at the end.
        EntityControl entity = this.enemydata[enemyid].battleentity;

        // The target must be picked before the camera focus and the approach, which both read
        // playertargetentity.
        this.GetSingleTarget(); // focus
        this.CameraFocusTarget(); // focus on target

        // move in front
        MainManager.PlayMoveSound(entity);
        // The enemy stops 3 units to the right of the target. MoveTowards sets forcemove, and the
        // loop below polls it until the walk ends.
        entity.MoveTowards(this.playertargetentity.transform.position + new Vector3(3f, 0f, -0.1f));
        while (entity.forcemove)
        {
            yield return null;
        }
        MainManager.StopSound(9);
        yield return new WaitForSeconds(0.3f);

        // jump!
        entity.LockRigid(true);
        // The rigidbody is locked and jumping is overridden so the scripted curve controls the
        // position.
        entity.overrridejump = true;
        float timer = 0f;
        // speed is the jump length in frame steps. TieFramerate(1f) advances the timer each frame.
        float end = speed;
        Vector3 pp = entity.transform.position;

        MainManager.PlaySound("Jump", -1, 0.8f, 1f);
        MainManager.PlaySound("Turn", -1, 0.7f, 1f);

        // The pose is 2 for the first half of the arc and 3 after. The loop stops once timer/end
        // reaches 0.85. For example, with speed 40 it stops at 34, and DoDamage then runs with
        // commandsuccess as the block result, before the landing.
        do
        {
            entity.animstate = (timer / end < 0.5f) ? 2 : 3;
            entity.transform.position = MainManager.BeizierCurve3(pp,
                this.playertargetentity.transform.position + new Vector3(0f, 0f, -0.1f), 5.5f, timer / end);
            timer += MainManager.TieFramerate(1f);
            yield return null;
        }
        while (timer / end < 0.85f);

        // deal damage before landing
        this.DoDamage(enemyid, this.playertargetID, damage,
            BattleControl.AttackProperty.Flip, // attack property
            new BattleControl.DamageOverride[]{BattleControl.DamageOverride.BlockSoundOnly}, // override attack collision sound
            this.commandsuccess);
        // Unblocked, the jump continues on the same curve from the same timer until it passes end
        // + 1, then plays the impact.
        if (this.commandsuccess == false)
        {
            do
            {
                entity.animstate = (timer / end < 0.5f) ? 2 : 3;
                entity.transform.position = MainManager.BeizierCurve3(pp,
                    this.playertargetentity.transform.position + new Vector3(0f, 0f, -0.1f), 5.5f, timer / end);
                timer += MainManager.TieFramerate(1f);
                yield return null;
            }
            while (timer < end + 1f);

            MainManager.PlayParticle("impactsmoke", this.playertargetentity.transform.position);
            MainManager.PlaySound("Thud4");
            MainManager.PlaySound("HugeHit3");
            MainManager.ShakeScreen(new Vector3(0.2f, 0f), 0.75f, true);
        }
        else
        {
            // on stance, enemy still drops down on player but player doesn't take damage
            timer = 0f;
            // Blocked, a new 40-step curve starts from the current position and lands 2 units
            // right of the target with a lower arc height of 3.
            end = 40f;
            pp = entity.transform.position;

            do
            {
                entity.animstate = 3;
                entity.transform.position = MainManager.BeizierCurve3(pp,
                    this.playertargetentity.transform.position + new Vector3(2f, 0f, -0.1f), 3f, timer / end);
                timer += MainManager.TieFramerate(1f);
                yield return null;
            }
            while (timer < end + 1f);

            MainManager.PlaySound("Thud4");
            MainManager.ShakeScreen(new Vector3(hudshakeintensity, 0f), 0.5f, true);
            entity.animstate = 0;
        }

        // The rigidbody is unlocked only after the landing and a half-second pause.
        yield return EventControl.halfsec;
        entity.LockRigid(false);
        this.checkingdead = null;
    }

    /// <summary>
    /// Runs an enemy's end-of-turn bookkeeping: tired, cantmove and charge. A turn that hit with
    /// hitaction adds no tired or cantmove. tired is also skipped while badge 11 is equipped or the
    /// enemy has notired.
    /// </summary>
    private void EndEnemyTurn(int id)
    {
        if (!MainManager.BadgeIsEquipped(11) && !this.enemydata[id].hitaction && !this.enemydata[id].notired) this.enemydata[id].tired++;
        if (!this.enemydata[id].hitaction) this.enemydata[id].cantmove++;
        this.enemydata[id].hitaction = false;
        // Charge is kept only while dontusecharge is set.
        if (!this.dontusecharge) this.enemydata[id].charge = 0;

        this.RefreshAllData(); // "ui" refresh
        // Reordering is skipped during events, though RefreshAllData still runs.
        if (!this.inevent) this.ReorganizeEnemies(true); // organize in case someone died
    }

    // Initializes options, doesn't need to be done twice
    private void CreateVine()
    {
        // Builds maxoptions vines under vinebase, which sits under choicevine.
        this.choicevine = new GameObject("Vine").transform;
        this.vineicons = new SpriteRenderer[this.maxoptions];
        this.vinebase = new GameObject("Base").transform;
        this.vinebase.transform.parent = this.choicevine;

        for (int i = 0; i < this.maxoptions; i++)
        {
            GameObject newvine = (UnityEngine.Object.Instantiate(Resources.Load("Prefabs/Objects/Vine")) as GameObject);
            // Each vine is placed 1.6 units in front of choicevine along z with a fixed rotation,
            // and then parented.
            newvine.transform.position = this.choicevine.transform.position + new Vector3(0f, 0f, -1.6f);
            newvine.transform.eulerAngles = new Vector3(-180f, 275f);
            newvine.transform.localScale = Vector3.one * 2.5f;
            newvine.transform.parent = this.vinebase;

            this.vineicons[i] = newvine.GetComponentInChildren<SpriteRenderer>();
            // choicevine turns by 360/maxoptions degrees (integer division) after each vine. That
            // carries the vines already attached around the circle, spacing them evenly. For
            // example, 4 options gives 90-degree steps and a full turn in total.
            this.choicevine.transform.eulerAngles -= new Vector3(0f, 360 / this.maxoptions);
            this.vineicons[i].sprite = MainManager.guisprites[35 + i]; // battle button icons start at 35
            this.vineicons[i].flipX = true;
        }

        this.choicevine.parent = this.battlemap.transform;
    }

    // Creates the cursor after options, first one instant
    private void CreateCursor()
    {
        // Creates the menu cursor as a bouncing sprite under the battle map, rotated 270 degrees
        // on Z, on layer 15 with sorting order -20.
        this.cursor = new GameObject("cursor").transform;
        this.cursor.gameObject.AddComponent<SpriteRenderer>().sprite = MainManager.cursorsprite[0];
        this.cursor.gameObject.AddComponent<SpriteBounce>().MessageBounce();
        this.cursor.transform.parent = this.battlemap.transform;
        this.cursor.gameObject.layer = 15;
        this.cursor.GetComponent<SpriteRenderer>().sortingOrder = -20;
        this.cursor.transform.eulerAngles = new Vector3(0f, 0f, 270f);
    }

    // Clears the passed flag of every party member
    private void NextTurn()
    {
        // Clears haspassed on every party member.
        for (int i = 0; i < MainManager.instance.playerdata.Length; i++)
        {
            MainManager.instance.playerdata[i].haspassed = false;
        }
    }
}
