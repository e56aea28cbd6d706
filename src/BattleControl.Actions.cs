using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public partial class BattleControl : MonoBehaviour
{
    /// <summary>
    /// Runs one action to its end. For a party member's entity, id is the basic attack (-1), a
    /// skill id (a row of skilldata), or the follow-up of a battle item (9 thrown item, -2 the
    /// summon, 33 sturdy); -555 is the first-battle opening. For any other entity, id is the
    /// enemy slot whose move runs. action stays true until the turn loop in Update may go on.
    /// </summary>
    IEnumerator DoAction(EntityControl entity, int id = -1)
    {
        action = true;
        int slot = -1;
        for (int i = 0; i < MainManager.instance.playerdata.Length; i++)
        {
            if (MainManager.instance.playerdata[i].battleentity == entity)
            {
                slot = i;
                break;
            }
        }
        if (slot > -1)
        {
            yield return PartyAction(slot, id);
        }
        else
        {
            yield return EnemyAction(id);
        }
    }

    #region Party actions
    IEnumerator PartyAction(int slot, int id)
    {
        EntityControl entity = MainManager.instance.playerdata[slot].battleentity;
        DestroyHelpBox();
        // The opening of the first battle is no turn: it only shows the party ready to fight.
        if (id == -555)
        {
            entity.Jump();
            entity.PlaySound("Jump");
            yield return EventControl.tenthsec;
            while (!entity.onground)
            {
                yield return null;
            }
            yield return EventControl.halfsec;
            action = false;
            yield break;
        }
        actionid = id;
        actedthisturn = true;
        commandsuccess = false;
        combo = 0;
        Vector3 startp = entity.transform.position;
        bool fromitem = currentchoice == Actions.Item;
        if (id == -1)
        {
            yield return PartyStrike(slot, new int[] { slot }, null);
        }
        else if (fromitem && (id == 9 || id == -2))
        {
            // Thrown items (9) and the summoner (-2) both bring the used item down on the foes.
            yield return ThrowItem(slot);
        }
        else if (fromitem && id == 33)
        {
            // Sturdy keeps its turns in flagvar[0] (set by the item use before this action).
            MainManager.PlaySound("StatUp");
            StartCoroutine(StatEffect(MainManager.instance.playerdata[option].battleentity, 1));
            MainManager.SetCondition(MainManager.BattleCondition.Sturdy, MainManager.instance.playerdata[option], Mathf.Max(MainManager.instance.flagvar[0], 1));
            UpdateAnim();
            yield return EventControl.halfsec;
        }
        else
        {
            yield return PartySkill(slot, id, fromitem);
        }
        entity.overrideflip = false;
        yield return WalkBack(entity, startp);
        entity.flip = true;
        SetDefaultCamera();
        CancelList();
        UpdateAnim();
        EndPlayerTurn();
        checkingdead = StartCoroutine(CheckDead());
        while (checkingdead != null)
        {
            yield return null;
        }
        UpdateText();
    }

    /// <summary>
    /// Pays the skill as the menu prices it (GetTPCost): a positive cost takes TP, a negative one
    /// takes HP from the user. A skill started by an item is free.
    /// </summary>
    void PaySkill(int slot, int id)
    {
        int cost = MainManager.GetTPCost(slot, id, true);
        if (cost > 0)
        {
            MainManager.instance.tp = Mathf.Clamp(MainManager.instance.tp - cost, 0, MainManager.instance.maxtp);
        }
        else if (cost < 0)
        {
            MainManager.instance.playerdata[slot].hp = Mathf.Clamp(MainManager.instance.playerdata[slot].hp + cost, 1, MainManager.instance.playerdata[slot].maxhp);
        }
    }

    /// <summary>
    /// A skill, read from its skilldata row: column 3 gives the area and columns 4 to 6 the party
    /// members that take part (a team skill adds up their attack and uses up their turns).
    /// </summary>
    IEnumerator PartySkill(int slot, int id, bool free)
    {
        EntityControl entity = MainManager.instance.playerdata[slot].battleentity;
        lastskill = id;
        if (!free)
        {
            PaySkill(slot, id);
        }
        List<int> members = new List<int>();
        for (int i = 0; i < 3; i++)
        {
            if (System.Convert.ToBoolean(MainManager.skilldata[id, 4 + i]))
            {
                for (int j = 0; j < MainManager.instance.playerdata.Length; j++)
                {
                    if (MainManager.instance.playerdata[j].trueid == i && !members.Contains(j))
                    {
                        members.Add(j);
                    }
                }
            }
        }
        if (!members.Contains(slot))
        {
            members.Insert(0, slot);
        }
        AttackArea area = (AttackArea)System.Enum.Parse(typeof(AttackArea), MainManager.skilldata[id, 3]);
        switch (area)
        {
            case AttackArea.SingleEnemy:
                // Skills that reach underground foes go under the ground first.
                if (UndergroundCheck(BattlePosition.Underground, id) && MainManager.instance.playerdata[slot].battleentity.animid == 1)
                {
                    checkingdead = StartCoroutine(KabbuDig(entity));
                    while (checkingdead != null)
                    {
                        yield return null;
                    }
                    entity.sprite.transform.localPosition = Vector3.zero;
                    entity.sprite.transform.localEulerAngles = Vector3.zero;
                    entity.overrideanim = false;
                    entity.overrideheight = false;
                }
                yield return PartyStrike(slot, members.ToArray(), null);
                break;
            case AttackArea.AllEnemies:
            case AttackArea.All:
            case AttackArea.None:
                yield return PartyAreaSkill(slot, members.ToArray());
                break;
            case AttackArea.SingleAlly:
            case AttackArea.AllParty:
                yield return PartySupport(slot, area == AttackArea.AllParty);
                break;
            case AttackArea.User:
                // A self skill stores a charge (at most 3), which the next hit adds to its damage.
                entity.animstate = 4;
                MainManager.PlaySound("StatUp", -1, 1.25f, 1f);
                StartCoroutine(StatEffect(entity, 4));
                MainManager.instance.playerdata[slot].charge = Mathf.Clamp(MainManager.instance.playerdata[slot].charge + 1, 0, 3);
                yield return EventControl.halfsec;
                entity.animstate = 0;
                break;
        }
        // The other members of a team skill use up their turn too (the user's own is ended by
        // EndPlayerTurn).
        if (members.Count > 1)
        {
            int[] trueids = new int[members.Count];
            for (int i = 0; i < members.Count; i++)
            {
                trueids[i] = MainManager.instance.playerdata[members[i]].trueid;
            }
            MultiSkillMove(trueids);
        }
    }

    /// <summary>
    /// Opens a press window for the confirm key (the PressKey command has no timer of its own)
    /// and waits until it is pressed or the window passes. commandsuccess tells the result.
    /// </summary>
    IEnumerator PressCommand(float window)
    {
        killinput = false;
        caninputcooldown = 0;
        StartCoroutine(DoCommand(0, ActionCommands.PressKey, 4));
        yield return null;
        caninputcooldown = window;
        while (doingaction && caninputcooldown > 0)
        {
            yield return null;
        }
        killinput = true;
        while (doingaction)
        {
            yield return null;
        }
    }

    /// <summary>
    /// Walks up to the chosen target, times the press, hits it and comes back. With several
    /// members (a team skill) the damage is their added attack; one member uses DoDamage's
    /// player attack, 1 on a failed command.
    /// </summary>
    IEnumerator PartyStrike(int slot, int[] members, AttackProperty? property)
    {
        EntityControl entity = MainManager.instance.playerdata[slot].battleentity;
        if (avaliabletargets == null || avaliabletargets.Length == 0 || target >= avaliabletargets.Length)
        {
            yield break;
        }
        int enemyid = GetEnemyID(avaliabletargets[target].battleentity.transform);
        if (enemyid < 0)
        {
            yield break;
        }
        EntityControl foe = enemydata[enemyid].battleentity;
        entity.overrideflip = true;
        MoveTowardsCamChange(entity, foe.transform.position + new Vector3(-1.25f * Mathf.Max(enemydata[enemyid].size, 1f), 0f, -0.1f));
        while (entity.forcemove)
        {
            yield return null;
        }
        entity.animstate = 100;
        yield return PressCommand(defaultpresstime);
        entity.animstate = 101;
        if (members.Length > 1)
        {
            DoDamage(MainManager.instance.playerdata[slot], ref enemydata[enemyid], commandsuccess ? GetMultiDamage(members) : 1, property, commandsuccess ? null : new DamageOverride[] { DamageOverride.FailSound }, false);
        }
        else
        {
            DoDamage(slot, property);
        }
        MainManager.instance.playerdata[slot].charge = 0;
        yield return EventControl.halfsec;
        entity.animstate = 1;
    }

    /// <summary>
    /// Hits every enemy in reach with the members' added attack. The member with animid 2 drops
    /// ice on each foe (IceRain) instead.
    /// </summary>
    IEnumerator PartyAreaSkill(int slot, int[] members)
    {
        EntityControl entity = MainManager.instance.playerdata[slot].battleentity;
        entity.animstate = 100;
        SetDefaultCamera(true);
        yield return PressCommand(defaultpresstime);
        entity.animstate = 101;
        int damage = commandsuccess ? GetMultiDamage(members) : 1;
        if (entity.animid == 2)
        {
            List<Transform> shards = new List<Transform>();
            for (int i = 0; i < enemydata.Length; i++)
            {
                if (enemydata[i].position == BattlePosition.OutOfReach || enemydata[i].position == BattlePosition.Underground)
                {
                    continue;
                }
                Vector3 center = CenterPos(enemydata[i], true);
                Transform icicle = ProjectileObject(new Vector3(center.x, center.y + 8f, center.z), Vector3.zero, Vector3.one, MainManager.instance.projectilepsrites[0]);
                shards.Add(icicle);
                StartCoroutine(IceRain(center.x, icicle));
            }
            while (!MainManager.ArrayIsEmpty(shards.ToArray()))
            {
                yield return null;
            }
        }
        else
        {
            MainManager.ShakeScreen(0.15f, 0.3f);
            for (int i = 0; i < enemydata.Length; i++)
            {
                if (enemydata[i].position != BattlePosition.OutOfReach && UndergroundCheck(enemydata[i].position, lastskill))
                {
                    DoDamage(MainManager.instance.playerdata[slot], ref enemydata[i], damage, null, commandsuccess ? null : new DamageOverride[] { DamageOverride.FailSound }, false);
                }
            }
            yield return EventControl.halfsec;
        }
        MainManager.instance.playerdata[slot].charge = 0;
        entity.animstate = 0;
    }

    /// <summary>
    /// A skill on allies (option is the chosen member): a downed member is revived, a standing
    /// one healed by the user's attack. The whole party when allparty.
    /// </summary>
    IEnumerator PartySupport(int slot, bool allparty)
    {
        EntityControl entity = MainManager.instance.playerdata[slot].battleentity;
        entity.animstate = 4;
        int ammount = Mathf.Max(MainManager.instance.playerdata[slot].atk, 1);
        for (int i = 0; i < MainManager.instance.playerdata.Length; i++)
        {
            if (!allparty && i != option)
            {
                continue;
            }
            if (MainManager.instance.playerdata[i].eatenby != null)
            {
                continue;
            }
            if (MainManager.instance.playerdata[i].hp <= 0)
            {
                RevivePlayer(i, ammount, true);
            }
            else
            {
                Heal(ref MainManager.instance.playerdata[i], ammount);
                ShowDamageCounter(1, ammount, MainManager.instance.playerdata[i].battleentity.transform.position + MainManager.instance.playerdata[i].cursoroffset, Vector3.up);
            }
            MainManager.HealParticle(MainManager.instance.playerdata[i].battleentity.transform, Vector3.one, Vector3.up);
        }
        yield return EventControl.sec;
        entity.animstate = 0;
    }

    /// <summary>
    /// Throws the used battle item (selecteditem) at the target, or at every enemy for an area
    /// item. The damage is the item's first use value; bombs and darts carry their condition.
    /// </summary>
    IEnumerator ThrowItem(int slot)
    {
        EntityControl entity = MainManager.instance.playerdata[slot].battleentity;
        MainManager.ItemUse use = MainManager.GetItemUse(selecteditem, 0);
        int damage = use.values != null && use.values.Length > 0 ? use.values[0] : MainManager.instance.playerdata[slot].atk;
        AttackProperty? property = null;
        switch ((MainManager.Items)selecteditem)
        {
            case MainManager.Items.Ice:
            case MainManager.Items.FrostBomb:
                property = AttackProperty.Freeze;
                break;
            case MainManager.Items.NumbDart:
            case MainManager.Items.NumbBomb:
                property = AttackProperty.Numb;
                break;
            case MainManager.Items.SleepBomb:
                property = AttackProperty.Sleep;
                break;
            case MainManager.Items.PoisonBomb:
            case MainManager.Items.PoisonDart:
                property = AttackProperty.Poison;
                break;
            case MainManager.Items.SpicyBomb:
            case MainManager.Items.FlameRock:
                property = AttackProperty.Fire;
                break;
        }
        List<int> hit = new List<int>();
        if (itemarea == AttackArea.SingleEnemy)
        {
            if (avaliabletargets != null && target < avaliabletargets.Length)
            {
                hit.Add(GetEnemyID(avaliabletargets[target].battleentity.transform));
            }
        }
        else
        {
            for (int i = 0; i < enemydata.Length; i++)
            {
                if (enemydata[i].position != BattlePosition.OutOfReach && enemydata[i].position != BattlePosition.Underground)
                {
                    hit.Add(i);
                }
            }
        }
        entity.animstate = 4;
        MainManager.PlaySound("Toss");
        for (int h = 0; h < hit.Count; h++)
        {
            if (hit[h] < 0)
            {
                continue;
            }
            Transform obj = ProjectileObject(entity.transform.position + Vector3.up, Vector3.zero, Vector3.one, MainManager.itemsprites[0, selecteditem]);
            yield return MainManager.ArcMovement(obj.gameObject, obj.position, CenterPos(enemydata[hit[h]], true), Vector3.zero, 5f, defaultpresstime, true);
            DoDamage(MainManager.instance.playerdata[slot], ref enemydata[hit[h]], damage, property, null, false);
        }
        yield return EventControl.halfsec;
        entity.animstate = 0;
    }
    #endregion

    #region Enemy actions
    /// <summary>
    /// The move of enemy slot id, chosen by what the enemy is, through the enemy helpers; any
    /// other enemy walks up and strikes (BasicAttack). An enemy has no attack stat of its own (its
    /// data gives only the hard-mode bonus, hardatk, which CalculateBaseDamage adds): the damage is
    /// the move's own. The helpers clear checkingdead when they are done.
    /// </summary>
    IEnumerator EnemyAction(int id)
    {
        if (id < 0 || id >= enemydata.Length)
        {
            action = false;
            yield break;
        }
        actionid = id;
        // A hit action, or a move shown while the party holds the field, gives the field back to
        // the party afterwards; meanwhile enemy is set so the party can guard.
        bool giveback = enemydata[id].hitaction || !enemy;
        enemy = true;
        EntityControl entity = enemydata[id].battleentity;
        Vector3 startp = entity.transform.position;
        int damage = 2;
        bool hardmode = HardMode();
        commandsuccess = false;
        blockcooldown = 0;
        yield return EventControl.tenthsec;
        if (MainManager.GetAlivePlayerAmmount() > 0)
        {
            switch ((MainManager.Enemies)enemydata[id].animid)
            {
                case MainManager.Enemies.Snail:
                    checkingdead = StartCoroutine(SnailBeam(hardmode ? 2 : 1, entity, damage, 0.5f, new Vector3(-0.5f, 1f, -0.1f)));
                    break;
                case MainManager.Enemies.VenusBoss:
                    checkingdead = StartCoroutine(SpitSeed(id, damage, 100, 101, new Vector3(-0.5f, 2f, -0.1f), null));
                    while (checkingdead != null)
                    {
                        yield return null;
                    }
                    checkingdead = StartCoroutine(HardSeedVenus(playertargetID, hardmode));
                    break;
                case MainManager.Enemies.Zombeetle:
                    checkingdead = StartCoroutine(BeetleDash(id, damage, 100, 101, startp, 40));
                    break;
                case MainManager.Enemies.Hornet:
                case MainManager.Enemies.WaspTrooper:
                    checkingdead = StartCoroutine(WingAttack(id, damage, 100, "Wind", "Woosh", null, null));
                    break;
                case MainManager.Enemies.FireCape:
                case MainManager.Enemies.OrangeCape:
                case MainManager.Enemies.FireWarden:
                    SetData(id, 1);
                    checkingdead = StartCoroutine(FirePillar(false, damage, id));
                    break;
                case MainManager.Enemies.Spuder:
                case MainManager.Enemies.SpuderReal:
                    checkingdead = StartCoroutine(HeavyJump(id, damage, 40f));
                    break;
                case MainManager.Enemies.CursedSkull:
                    checkingdead = StartCoroutine(ScreamWaves(id, damage, 100, 101, new Vector3(0f, 2.5f, -7f), "Scream", null));
                    break;
                case MainManager.Enemies.PitcherFlytrap:
                    checkingdead = StartCoroutine(VineAttack(damage, id, true));
                    break;
                default:
                    switch ((MainManager.AnimIDs)(entity.originalid + 1))
                    {
                        case MainManager.AnimIDs.Seedling:
                            GetSingleTarget();
                            if (Random.Range(0, 2) == 0)
                            {
                                checkingdead = StartCoroutine(SeedlingHeadbonk(damage, id, null, false));
                            }
                            else
                            {
                                checkingdead = StartCoroutine(SeedlingTackle(damage, id, null));
                            }
                            break;
                        case MainManager.AnimIDs.Underling:
                        case MainManager.AnimIDs.Pseudoscorp:
                            // Digs in on one turn and strikes from below on the next.
                            if (enemydata[id].position == BattlePosition.Underground)
                            {
                                GetSingleTarget();
                                checkingdead = StartCoroutine(UndergroundStrike(damage, id, null, false));
                            }
                            else
                            {
                                checkingdead = StartCoroutine(Dig(id, 1));
                            }
                            break;
                        default:
                            checkingdead = StartCoroutine(BasicAttack(id, 1, 100, 101, damage, new Vector3(1.25f * Mathf.Max(enemydata[id].size, 1f), 0f, -0.1f), null, 0f, 0.25f, null, false));
                            break;
                    }
                    break;
            }
            while (checkingdead != null)
            {
                yield return null;
            }
        }
        if (id < enemydata.Length && enemydata[id].battleentity == entity && enemydata[id].hp > 0 && !enemydata[id].fled && enemydata[id].position != BattlePosition.Underground)
        {
            yield return WalkBack(entity, startp);
            entity.flip = false;
        }
        SetDefaultCamera();
        playertargetID = -1;
        if (id < enemydata.Length && enemydata[id].battleentity == entity)
        {
            EndEnemyTurn(id);
        }
        checkingdead = StartCoroutine(CheckDead());
        while (checkingdead != null)
        {
            yield return null;
        }
        if (giveback)
        {
            enemy = false;
        }
        UpdateAnim();
    }
    #endregion

    // Walks an actor back to where its action started, unless it is there already.
    IEnumerator WalkBack(EntityControl entity, Vector3 startp)
    {
        if (Vector3.Distance(entity.transform.position, startp) > 0.1f)
        {
            entity.MoveTowards(startp, 2f);
            while (entity.forcemove)
            {
                yield return null;
            }
            entity.transform.position = startp;
        }
    }
}
