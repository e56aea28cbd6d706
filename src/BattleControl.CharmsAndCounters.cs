/*
 * Runs three battle coroutines and a set of damage-routing helpers that share this class's state.
 * UseCharm may trigger a random charm effect: it dims the scene lights, shows a dancer sprite,
 * applies a buff, then restores the lights and updates the charm counters. CounterAnimation moves
 * a spawned damage counter through squash, hold and shrink phases while it is listed in
 * damcounters. BeetleDash plays an enemy wind-up, dash and return, and deals one party hit. Both
 * UseCharm and BeetleDash end by clearing checkingdead. The DoDamage overloads resolve ids and
 * attack values, then forward to the full DoDamage overload.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public partial class BattleControl : MonoBehaviour
{
    /// <summary>
    /// The nested checks must all pass: someone alive, no out-of-order enemy action, not cancelled
    /// unless the charm is ExpUp, cooldown at zero and flagvar[22] positive. If any check fails,
    /// the coroutine skips straight to clearing checkingdead.
    /// </summary>
    IEnumerator UseCharm(Charm type)
    {
        if (MainManager.GetAlivePlayerAmmount() > 0 && !EnemyActingOutOfOrder())
        {
            if (!cancelupdate || type == Charm.ExpUp)
            {
                if (charmcooldown == 0)
                {
                    if (MainManager.instance.flagvar[22] > 0)
                    {
                        // Random.Range with int bounds returns 0 to 99, so only rolls 0 through 5
                        // pass, a 6 in 100 chance.
                        if (UnityEngine.Random.Range(0, 100) <= 5.5f)
                        {
                            // HasCondition returns -1 when the condition is absent, so AttackUp is
                            // skipped if the current player already has it.
                            if (!(type == Charm.AttackUp && MainManager.HasCondition(MainManager.BattleCondition.AttackUp, MainManager.instance.playerdata[currentturn]) != -1))
                            {
                                MainManager.PlaySound("Magic");
                                SpriteRenderer dancer = new GameObject().AddComponent<SpriteRenderer>();
                                dancer.transform.position = new Vector3(0, 0, -0.5f);
                                dancer.sprite = charmdance[0];
                                // The dancer is put on layer 15, the same layer CounterAnimation
                                // uses for counters.
                                dancer.gameObject.layer = 15;
                                SpinAround s = dancer.gameObject.AddComponent<SpinAround>();
                                dancer.color = new Color(1, 1, 1, 0);
                                // Every light's starting intensity is saved, because the fades
                                // lerp from these values and the end of the routine writes them
                                // back.
                                Light[] light = FindObjectsOfType<Light>();
                                float[] intensity = new float[light.Length];
                                for (int a = 0; a < light.Length; a++)
                                {
                                    intensity[a] = light[a].intensity;
                                }
                                float fadetimer = 0;
                                float fadeframes = 40;
                                // The alpha rises to 0.6, the spin rises to 15, and enabled lights
                                // fall to half over 40 frame-units scaled by TieFramerate.
                                do
                                {
                                    dancer.color = new Color(1, 1, 1, Mathf.Lerp(0, 0.6f, fadetimer / fadeframes));
                                    s.itself = new Vector3(0, Mathf.Lerp(0, 15, fadetimer / fadeframes));
                                    for (int a = 0; a < light.Length; a++)
                                    {
                                        if (light[a].enabled)
                                        {
                                            light[a].intensity = Mathf.Lerp(intensity[a], intensity[a] / 2, fadetimer / fadeframes);
                                        }
                                    }
                                    fadetimer += MainManager.TieFramerate(1);
                                    yield return null;
                                } while (fadetimer < fadeframes);
                                yield return EventControl.halfsec;
                                dancer.sprite = charmdance[1];
                                Destroy(s);
                                // SpinAround has just been removed, so this fixed 180 degree turn
                                // sets the second dance frame's final facing.
                                dancer.transform.eulerAngles = new Vector3(0, 180, 0);
                                switch (type)
                                {
                                    case Charm.AttackUp:
                                        StartCoroutine(StatEffect(MainManager.instance.playerdata[currentturn].battleentity, 0));
                                        MainManager.SetCondition(MainManager.BattleCondition.AttackUp, MainManager.instance.playerdata[currentturn], 1);
                                        MainManager.PlaySound("StatUp");
                                        break;
                                    case Charm.DefenseUp:
                                        for (int a = 0; a < MainManager.instance.playerdata.Length; a++)
                                        {
                                            if (MainManager.instance.playerdata[a].hp > 0 && MainManager.instance.playerdata[a].eatenby == null)
                                            {
                                                StartCoroutine(StatEffect(MainManager.instance.playerdata[a].battleentity, 1));
                                                MainManager.SetCondition(MainManager.BattleCondition.DefenseUp, MainManager.instance.playerdata[a], 1);
                                            }
                                        }
                                        MainManager.PlaySound("StatUp");
                                        break;
                                    case Charm.ExpUp:
                                        // For example, 25 EXP becomes floor(37.5) = 37, and the
                                        // result is capped at neededexp.
                                        expreward = Mathf.Clamp(Mathf.FloorToInt(expreward * 1.5f), 0, MainManager.instance.neededexp);
                                        RefreshEXP();
                                        break;
                                    case Charm.HealHP:
                                        for (int a = 0; a < MainManager.instance.playerdata.Length; a++)
                                        {
                                            if (MainManager.instance.playerdata[a].hp > 0 && MainManager.instance.playerdata[a].eatenby == null)
                                            {
                                                // The heal is 20% of max HP rounded down, but at
                                                // least 1. With maxhp 7, 1.4 floors to 1; with maxhp
                                                // 30, it is 6. The new HP is then capped at maxhp.
                                                int heal = Mathf.Clamp(Mathf.FloorToInt(MainManager.instance.playerdata[a].maxhp * 0.2f),1,MainManager.instance.playerdata[a].maxhp);
                                                MainManager.instance.playerdata[a].hp = Mathf.Clamp(MainManager.instance.playerdata[a].hp + heal, 0, MainManager.instance.playerdata[a].maxhp);
                                                ShowDamageCounter(1, heal, MainManager.instance.playerdata[a].battleentity.transform.position + Vector3.one, Vector3.one * 2);
                                            }
                                        }
                                        MainManager.PlaySound("Heal");
                                        break;
                                    case Charm.HealTP:
                                        ShowDamageCounter(2, MainManager.instance.flagvar[1], MainManager.instance.playerdata[currentturn].battleentity.transform.position + Vector3.one, Vector3.one * 2);
                                        // TP gains the amount in flagvar[1], capped at maxtp.
                                        MainManager.instance.tp = Mathf.Clamp(MainManager.instance.tp + MainManager.instance.flagvar[1], 0, MainManager.instance.maxtp);
                                        MainManager.PlaySound("Heal2");
                                        break;
                                }
                                yield return EventControl.sec;
                                fadetimer = 0;
                                // This mirrors the fade-in. The loop exits once fadetimer reaches
                                // 40, before a lerp at exactly t = 1, so lights may stop short of
                                // their saved values.
                                do
                                {
                                    dancer.color = new Color(1, 1, 1, Mathf.Lerp(0.6f, 0, fadetimer / fadeframes));
                                    for (int a = 0; a < light.Length; a++)
                                    {
                                        if (light[a].enabled)
                                        {
                                            light[a].intensity = Mathf.Lerp(intensity[a] / 2, intensity[a], fadetimer / fadeframes);
                                        }
                                    }
                                    fadetimer += MainManager.TieFramerate(1);
                                    yield return null;
                                } while (fadetimer < fadeframes);
                                // Writing the saved intensities back ends each enabled light at
                                // its exact original value.
                                for (int a = 0; a < light.Length; a++)
                                {
                                    if (light[a].enabled)
                                    {
                                        light[a].intensity = intensity[a];
                                    }
                                }
                                Destroy(dancer.gameObject);
                                // One use is taken from flagvar[22], and the cooldown becomes an
                                // int from 3 to 7, because the upper bound of Random.Range is
                                // exclusive.
                                MainManager.instance.flagvar[22]--;
                                charmcooldown = UnityEngine.Random.Range(3, 8);
                                // When the counter reaches zero, a message is shown, and the
                                // coroutine waits until MainManager reports that no message is
                                // open.
                                if (MainManager.instance.flagvar[22] == 0)
                                {
                                    StartCoroutine(MainManager.SetText("|boxstyle,4||center||halfline||spd,0|" + MainManager.menutext[184], true, Vector3.zero, null, null));
                                    while (MainManager.instance.message)
                                    {
                                        yield return null;
                                    }
                                }
                                yield return null;
                            }
                        }
                    }
                }
            }
        }
        // This runs on every path, whether or not a charm fired.
        checkingdead = null;
    }
    /// <summary>
    /// The counter stays in damcounters through its growing phases. It is removed just before the
    /// final shrink, and the object is destroyed at the end.
    /// </summary>
    IEnumerator CounterAnimation(GameObject counter, int type, Vector3 end)
    {
        damcounters.Add(counter.transform);
        SpriteRenderer render = counter.GetComponentInChildren<SpriteRenderer>();
        render.gameObject.layer = 15;
        counter.gameObject.layer = 15;
        float temp = 0;
        // Clamping the start height to 4.5 keeps counters spawned high from drifting further up.
        Vector3 start = new Vector3(counter.transform.position.x, Mathf.Clamp(counter.transform.position.y, -50, 4.5f), counter.transform.position.z);
        switch (type)
        {
            // Type 0 gets a random starting tilt. Three 10-unit phases squash it tall, then wide,
            // then back to normal while it eases toward start + end. It then holds for 0.3 s and
            // spends 20 units shrinking and rising one more unit.
            case 0:
                render.transform.localEulerAngles = new Vector3(0, 0, UnityEngine.Random.Range(0, 360));
                while (temp < 10)
                {
                    counter.transform.localScale = Vector3.Lerp(counter.transform.localScale, new Vector3(0.85f, 1.15f,1), MainManager.TieFramerate(0.2f));
                    counter.transform.position = Vector3.Lerp(counter.transform.position, start + end, MainManager.TieFramerate(0.3f));
                    render.transform.Rotate(new Vector3(0, 0, -0.7f));
                    temp += MainManager.TieFramerate(1);
                    yield return null;
                }
                temp = 0;
                while (temp < 10)
                {
                    counter.transform.localScale = Vector3.Lerp(counter.transform.localScale, new Vector3(1.15f, 0.85f), MainManager.TieFramerate(0.2f));
                    counter.transform.position = Vector3.Lerp(counter.transform.position, start + end, MainManager.TieFramerate(0.3f));
                    render.transform.Rotate(new Vector3(0, 0, -0.6f));
                    temp += MainManager.TieFramerate(1);
                    yield return null;
                }
                temp = 0;
                while (temp < 10)
                {
                    counter.transform.localScale = Vector3.Lerp(counter.transform.localScale, Vector3.one, MainManager.TieFramerate(0.2f));
                    counter.transform.position = Vector3.Lerp(counter.transform.position, start + end, MainManager.TieFramerate(0.3f));
                    render.transform.Rotate(new Vector3(0, 0, -0.5f));
                    temp += MainManager.TieFramerate(1);
                    yield return null;
                }
                yield return new WaitForSeconds(0.3f);
                damcounters.Remove(counter.transform);
                temp = 0;
                while (temp < 20)
                {
                    counter.transform.localScale = Vector3.Lerp(counter.transform.localScale, Vector3.zero, MainManager.TieFramerate(0.2f));
                    counter.transform.position = Vector3.Lerp(counter.transform.position, start + end + (Vector3.up), MainManager.TieFramerate(0.3f));
                    render.transform.Rotate(new Vector3(0, 0, -5));
                    temp += MainManager.TieFramerate(1);
                    yield return null;
                }
                break;
            case 1:
            case 2:
                // Types 1 and 2 ignore the end argument and always rise one unit.
                end = Vector3.up;
                Transform wheel = null;
                if (type == 2)
                {
                    // Type 2 adds a child sprite one sorting order behind the counter. It spins 15
                    // degrees per frame-unit during the first three phases.
                    wheel = MainManager.NewUIObject("insidewheel", counter.GetComponentInChildren<SpriteRenderer>().transform, new Vector3(0, 0, 0.1f), Vector3.one, MainManager.guisprites[102], counter.GetComponentInChildren<SpriteRenderer>().sortingOrder - 1).transform;
                    wheel.gameObject.layer = 15;
                }
                while (temp < 10)
                {
                    if (wheel != null)
                    {
                        wheel.transform.localEulerAngles += new Vector3(0, 0, MainManager.TieFramerate(15));
                    }
                    counter.transform.localScale = Vector3.Lerp(counter.transform.localScale, new Vector3(0.65f, 1.5f, 1), MainManager.TieFramerate(0.2f));
                    counter.transform.position = Vector3.Lerp(counter.transform.position, start + end, 0.3f);
                    temp += MainManager.TieFramerate(1);
                    yield return null;
                }
                temp = 0;
                while (temp < 10)
                {
                    if (wheel != null)
                    {
                        wheel.transform.localEulerAngles += new Vector3(0, 0, MainManager.TieFramerate(15));
                    }
                    counter.transform.localScale = Vector3.Lerp(counter.transform.localScale, new Vector3(1.2f, 0.9f,1), MainManager.TieFramerate(0.2f));
                    counter.transform.position = Vector3.Lerp(counter.transform.position, start + end, 0.3f);
                    temp += MainManager.TieFramerate(1);
                    yield return null;
                }
                temp = 0;
                while (temp < 10)
                {
                    if (wheel != null)
                    {
                        wheel.transform.localEulerAngles += new Vector3(0, 0, MainManager.TieFramerate(15));
                    }
                    counter.transform.localScale = Vector3.Lerp(counter.transform.localScale, new Vector3(1, 1, 1), MainManager.TieFramerate(0.2f));
                    counter.transform.position = Vector3.Lerp(counter.transform.position, start + end, 0.3f);
                    temp += MainManager.TieFramerate(1);
                    yield return null;
                }
                temp = 0;
                // After a 0.12 s hold, the counter shrinks, rises two more units and spins on Y
                // while fading out.
                yield return new WaitForSeconds(0.12f);
                damcounters.Remove(counter.transform);
                while (temp < 20)
                {
                    counter.transform.localScale = Vector3.Lerp(counter.transform.localScale, Vector3.zero, MainManager.TieFramerate(0.1f));
                    counter.transform.position = Vector3.Lerp(counter.transform.position, start + end + (Vector3.up * 2), MainManager.TieFramerate(0.2f));
                    counter.transform.Rotate(new Vector3(0, 10, 0));
                    temp += MainManager.TieFramerate(1);
                    yield return null;
                }
                break;
        }
        yield return null;
        Destroy(counter.gameObject);
    }
    IEnumerator BeetleDash(int enemyid, int damage, int animprepare, int animdash, Vector3 startp,float speed)
    {
        // Resetting playertargetID to -1 clears any prior party target before the dash.
        playertargetID = -1;
        EntityControl entity = enemydata[enemyid].battleentity;
        MainManager.SetCamera(null, new Vector3(-1, 0), 0.03f, new Vector3(0, 2.75f, -7.5f));
        entity.MoveTowards(new Vector3(-0.5f, 0), 2);
        // Waits until MoveTowards releases forcemove before the wind-up starts.
        while (entity.forcemove)
        {
            yield return null;
        }
        // The charge sound is played on channel 9, which StopSound(9) ends when the wind-up
        // finishes.
        MainManager.PlaySound("Charge3",9,1.2f,1);
        entity.animstate = animprepare;
        StartCoroutine(entity.ShakeSprite(new Vector3(0.25f, 0), 60));
        Vector3 p = entity.transform.position;
        Vector3 t = entity.transform.position + new Vector3(2, 0);
        float a = 0;
        float b = 80;
        // The wind-up slides the enemy 2 units right over 80 frame-units while its sprite shakes.
        // Because the loop runs while a < b + 1, the final frames use t ≥ 1, which Lerp clamps to
        // the end point.
        do
        {
            entity.transform.position = Vector3.Lerp(p, t, a / b);
            a += MainManager.TieFramerate(1);
            yield return null;
        } while (a < b + 1);
        MainManager.StopSound(9);
        entity.animstate = animdash;
        entity.trail = true;
        p = entity.transform.position;
        t = new Vector3(-15, 0);
        a = 0;
        // speed is the dash length in frame-units, so smaller values give a faster dash from the
        // wind-up position to x = -15.
        b = speed;
        bool hitdone = false;
        MainManager.PlaySound("FastWoosh");
        do
        {
            entity.transform.position = Vector3.Lerp(p, t, a / b);
            if (!hitdone)
            {
                // Damage fires on the first frame past x = -4.5, and hitdone keeps it from firing
                // again during the rest of the dash.
                if (entity.transform.position.x < -4.5f)
                {
                    MainManager.ShakeScreen(new Vector3(0.25f, 0), 0.65f, true);
                    MainManager.PlaySound("HugeHit");
                    PartyDamage(actionid, damage,AttackProperty.Flip,commandsuccess);
                    hitdone = true;
                }
            }
            a += MainManager.TieFramerate(1);
            yield return null;
        } while (a < b + 1);
        // The rigidbody is locked while the enemy is placed at x = 15 and brought back to startp
        // from the right over 60 frame-units.
        entity.LockRigid(true);
        entity.transform.position = new Vector3(15, 0);
        entity.trail = false;
        SetDefaultCamera();
        p = entity.transform.position;
        entity.animstate = 1;
        a = 0;
        b = 60;
        do
        {
            // animstate is set again on every frame so nothing else can override it during the
            // return walk.
            entity.animstate = 1;
            entity.transform.position = Vector3.Lerp(p, startp, a / b);
            a += MainManager.TieFramerate(1);
            yield return null;
        } while (a < b + 1);
        entity.LockRigid(false);
        checkingdead = null;
    }
    // attack funcs
    int GetPlayerAttack(int playerid,bool actionsuccessful)
    {
        // A failed action command always deals a base of 1 instead of the player's attack.
        if (actionsuccessful)
        {
            return MainManager.GetPlayerData(playerid).atk;
        }
        else
        {
            return 1;
        }
    }
    /// <summary>
    /// Returns the enemydata index whose battleentity matches data. If no entry matches, it returns
    /// 0, which is the same as a real first-slot match.
    /// </summary>
    int GetTargetFromAvaliable(MainManager.BattleData data)
    {
        for (int a = 0; a < enemydata.Length; a++)
        {
            if (data.battleentity == enemydata[a].battleentity)
            {
                return a;
            }
        }
        return 0;
    }
    int DoDamage(ref MainManager.BattleData target, int ammount,bool block)
    {
        // These ref overloads pass null as the attacker and null overrides, so the damage has no
        // attacking entity.
        return DoDamage(null, ref target, ammount, null, null, block);
    }
    int DoDamage(ref MainManager.BattleData target, int ammount)
    {
        return DoDamage(null, ref target, ammount, null, null, false);
    }
    /// <summary>
    /// Uses the class field target as the index into avaliabletargets.
    /// </summary>
    int DoDamage(int playerid,AttackProperty? property)
    {
        return DoDamage(playerid, target,property);
    }

    int DoDamage(int playerid, int enemytarget,AttackProperty? property)
    {
        MainManager.BattleData hitenemy = avaliabletargets[enemytarget]; //the enemy that function will be dealing damage too
        // Maps the chosen available target to its enemydata slot through GetEnemyID. It uses the
        // player's attack, or 1 on a failed command, and adds the FailSound override only when the
        // command failed.
        return DoDamage(MainManager.GetPlayerData(playerid), ref enemydata[GetEnemyID(hitenemy.battleentity.transform)],GetPlayerAttack(playerid,commandsuccess),property,commandsuccess ? null : new DamageOverride[] {DamageOverride.FailSound} ,false);
    }
    int DoDamage(int enemyid, int playertarget, int damage, AttackProperty? property,bool block)
    {
        // Enemy-to-player overloads index the party array directly by playertarget and pass the
        // enemy's data as the attacker.
        return DoDamage(enemydata[enemyid], ref MainManager.instance.playerdata[playertarget], damage,property,null, block);
    }
    int DoDamage(ref MainManager.BattleData target, int damage, AttackProperty? property)
    {
        return DoDamage(null, ref target, damage,property, false);
    }
    int DoDamage(int enemyid, int playertarget, int damage, AttackProperty? property,DamageOverride[] overrides, bool block)
    {
        return DoDamage(enemydata[enemyid], ref MainManager.instance.playerdata[playertarget], damage, property, overrides,block);
    }
    /// <summary>
    /// Clears commandsuccess, so later player hits use base damage 1 and the FailSound override.
    /// </summary>
    void SetCommandToFalse()
    {
        commandsuccess = false;
    }
}
