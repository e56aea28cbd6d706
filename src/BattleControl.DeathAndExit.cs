/*
 * Provides the battle's targeting helpers, the per-frame sprite tint and animation updates, death
 * processing and the return to the overworld. CheckDead runs as a coroutine: it retires fallen
 * party members and enemies, adds up rewards, fills freed slots with queued extra enemies, and
 * then either starts AdvanceMainTurn or releases the action lock. ReturnToOverworld fades out,
 * removes the battle objects, settles the encounter's caller and finally destroys this component.
 * These methods share fields such as enemydata, alldata, action, inevent, expreward and
 * moneyreward, so the order in which they run decides what each one sees.
 */
using System.Collections.Generic;
using UnityEngine;

public partial class BattleControl : MonoBehaviour {

    /// <summary>
    /// Returns the indices into enemydata of the enemies that can be targeted. Normal enemies are
    /// always included. Flying ones need flying, plus either flyinghigh or a height under 3 with an
    /// animid other than 24. Underground ones need underground.
    /// </summary>
    int[] GetEnemies(bool flying, bool underground, bool flyinghigh){
        List<int> api = new List<int>();
        for (int i = 0; i < enemydata.Length; i++)
        {
            // && binds tighter than ||, so the last clause reads (Underground && underground).
            // Example: a Flying enemy with height 4 is included only when both flying and
            // flyinghigh are true.
            if (enemydata[i].position == BattlePosition.Normal || (enemydata[i].position == BattlePosition.Flying && flying && (flyinghigh || enemydata[i].battleentity.height < 3f && enemydata[i].animid != 24)) || enemydata[i].position == BattlePosition.Underground && underground)
            {
                api.Add(i);
            }
        }
        return api.ToArray();
    }

    /// <summary>
    /// Columns 4 to 6 of skilldata flag which party slots (0, 1, 2) the skill needs, and columns 7
    /// and 8 go to GetAvaliableTargets. The skill fails if any needed slot has no data or is
    /// stopped. Otherwise it needs at least one entry in avaliabletargets. If no slot is needed, it
    /// returns true before the target count is checked.
    /// </summary>
    public bool CanSkill(int id){
        bool[] required = new bool[] { System.Convert.ToBoolean(MainManager.skilldata[id, 4]), System.Convert.ToBoolean(MainManager.skilldata[id, 5]), System.Convert.ToBoolean(MainManager.skilldata[id, 6]) };
        // This runs before the early return, so avaliabletargets is refreshed for this skill even
        // when the method returns true without reading it.
        GetAvaliableTargets(System.Convert.ToBoolean(MainManager.skilldata[id, 7]), System.Convert.ToBoolean(MainManager.skilldata[id, 8]), id);
        int requiredcount = MainManager.HowManyTrue(required);
        if (requiredcount == 0)
            return true;
        // Turns the flags into slot numbers. Example: flags 1,0,1 give members {0,2}.
        int[] members = new int[requiredcount];
        int index = 0;
        for (int i = 0; i < required.Length; i++){
            if (required[i]){
                members[index] = i;
                index++;
            }
        }
        for (int i = 0; i < members.Length; i++){
            MainManager.BattleData? member = MainManager.GetPlayerDataNullable(members[i]);
            if (!member.HasValue || IsStopped(member.Value))
                return false;
        }
        return avaliabletargets.Length > 0;
    }

    /// <summary>
    /// Polls once per frame until the global message flag clears, then refreshes the text once.
    /// </summary>
    System.Collections.IEnumerator WaitForMessage(){
        while (MainManager.instance.message) {
            yield return null;
        }
        UpdateText();
        yield return null;
    }

    /// <summary>
    /// Sets up the cursor for the current itemarea. With overridemax, SingleEnemy keeps the
    /// maxoptions already set. The group areas fix maxoptions at 1 so the cursor cannot move:
    /// option starts at currentturn for AllParty and at 0 otherwise. All is handled on the enemy
    /// side.
    /// </summary>
    void GotoSelect(bool overridemax){
        switch (itemarea) {
            case AttackArea.SingleAlly:
                maxoptions = MainManager.instance.playerdata.Length;
                currentaction = Pick.SelectPlayer;
                break;
            case AttackArea.SingleEnemy:
                if (!overridemax)
                    maxoptions = enemydata.Length;
                currentaction = Pick.SelectEnemy;
                break;
            case AttackArea.AllEnemies:
            case AttackArea.AllParty:
            case AttackArea.All:
                option = option = itemarea == AttackArea.AllParty ? currentturn : 0;
                maxoptions = 1;
                if (itemarea == AttackArea.AllEnemies || itemarea == AttackArea.All) {
                    currentaction = Pick.SelectEnemy;
                }else{
                    currentaction = Pick.SelectPlayer;
                }
                break;
        }
    }
    /// <summary>
    /// Rebuilds alldata as all players followed by all enemies. UpdateEntities relies on this order
    /// and treats any index below playerdata.Length as a party member.
    /// </summary>
    public void RefreshAllData(){
        List<MainManager.BattleData> bb = new List<MainManager.BattleData> { };
        for (int i = 0; i < MainManager.instance.playerdata.Length; i++) {
            bb.Add(MainManager.instance.playerdata[i]);
        }
        for (int i = 0; i < enemydata.Length; i++) {
            bb.Add(enemydata[i]);
        }
        alldata = bb.ToArray();
    }

    /// <summary>
    /// Runs each frame over alldata. Entities with cotunknown are drawn black and call RefreshCOT
    /// until refreshedcotu is set. Other entities blend their material colour toward a tint chosen
    /// in this order: grey for a party member that cannot move (only while enemy is false and no
    /// message or event is running), then a charge rainbow, then poison, then fire, then the base
    /// colour. Fire particles are added or removed on their own, outside the tint logic.
    /// </summary>
    void UpdateEntities(){
        for (int i = 0; i < alldata.Length; i++) {
            if (alldata[i].battleentity.cotunknown) {
                if (alldata[i].battleentity.sprite != null)
                    alldata[i].battleentity.sprite.color = Color.black;
                if (!alldata[i].battleentity.refreshedcotu) {
                    alldata[i].battleentity.RefreshCOT();
                }
            }else{
                if (partypointer != null && alldata[i].battleentity != null && alldata[i].battleentity.sprite != null)
                {
                    float dimalpha = 1f;
                    // Alpha drops to 0.55 for holograms, and for party members who are not the
                    // chosen player target while one is chosen. Example: with playertargetID 1,
                    // player 0 fades while player 1 keeps alpha 1.
                    if (alldata[i].battleentity.hologram || i < MainManager.instance.playerdata.Length && playertargetID > -1 && playertargetID != i && !MainManager.instance.message && !inevent && !cancelupdate)
                    {
                        dimalpha = 0.55f;
                    }
                    if (alldata[i].cantmove > 0 && !enemy && i < MainManager.instance.playerdata.Length && !cancelupdate && !inevent && !MainManager.instance.message)
                    {
                        alldata[i].battleentity.sprite.material.color = Color.Lerp(alldata[i].battleentity.sprite.material.color, new Color(0.35f, 0.35f, 0.35f, dimalpha), MainManager.TieFramerate(0.07f));
                    }else if (alldata[i].charge > 0)
                    {
                        // The second argument rises by about 1.97 for each charge point, so a
                        // charge of 3 passes 5.9.
                        alldata[i].battleentity.sprite.material.color = MainManager.RainbowColor(0, 5.9f * (alldata[i].charge / 3f), 0.5f, 1f, dimalpha);
                    }
                    else if (MainManager.HasCondition(MainManager.BattleCondition.Poison, alldata[i]) > -1)
                    {
                        alldata[i].battleentity.sprite.material.color = Color.Lerp(alldata[i].battleentity.sprite.material.color, new Color(0.85f, 0f, 0.85f, dimalpha), MainManager.TieFramerate(0.2f));
                    }else if (MainManager.HasCondition(MainManager.BattleCondition.Fire, alldata[i]) > -1)
                    {
                        alldata[i].battleentity.sprite.material.color = Color.Lerp(alldata[i].battleentity.sprite.material.color, new Color(0.75f, 0.35f, hudshakeintensity, dimalpha), MainManager.TieFramerate(0.2f));
                    }
                    else
                    {
                        alldata[i].battleentity.sprite.material.color = Color.Lerp(alldata[i].battleentity.sprite.material.color, new Color(alldata[i].battleentity.spritebasecolor.r, alldata[i].battleentity.spritebasecolor.g, alldata[i].battleentity.spritebasecolor.b, dimalpha), MainManager.framestep * 0.2f);
                    }
                }
            }
            if (MainManager.HasCondition(MainManager.BattleCondition.Fire, alldata[i]) > -1) {
                // A flame is created only once per entity, because firepart stays set until the
                // condition ends.
                if (alldata[i].battleentity.firepart == null && alldata[i].battleentity != null && alldata[i].battleentity.sprite != null) {
                    alldata[i].battleentity.firepart = (Instantiate(Resources.Load("Prefabs/Particles/Flame")) as GameObject).transform;
                    // The DelAftBtl tag lets ReturnToOverworld destroy any flame that is still
                    // alive when the battle ends.
                    alldata[i].battleentity.firepart.gameObject.tag = "DelAftBtl";
                    // Parenting to the sprite makes the flame follow the entity, one unit above
                    // its origin.
                    alldata[i].battleentity.firepart.parent = alldata[i].battleentity.sprite.transform;
                    alldata[i].battleentity.firepart.localPosition = Vector3.up;
                }
            }else if (alldata[i].battleentity.firepart != null) {
                // Removes the flame as soon as no Fire condition remains.
                Destroy(alldata[i].battleentity.firepart.gameObject);
            }
        }
    }

    /// <summary>
    /// Coroutine that resolves deaths. checkingdead is cleared on the game-over exit and at the
    /// normal end. action stays true while it runs, and later steps may be held back by summoning,
    /// events or dropping enemies.
    /// </summary>
    public System.Collections.IEnumerator CheckDead(){
        // A game over is already in progress, so there is nothing to resolve.
        if (gameover != null){
            checkingdead = null;
            yield break;
        }
        // Holds the positions of removed enemies so queued extra enemies can appear in their
        // places.
        deadenemypos = new List<Vector3>();
        action = true;
        bool t = false;
        for (int i = 0; i < MainManager.instance.playerdata.Length; i++) {
            // The dead flag makes each fallen member be processed only once, even across repeated
            // calls.
            if (MainManager.instance.playerdata[i].hp <= 0 && !MainManager.instance.playerdata[i].battleentity.dead) {
                t = true;
                MainManager.instance.playerdata[i].tired = 0;
                MainManager.instance.playerdata[i].charge = 0;
                MainManager.instance.playerdata[i].battleentity.StartDeath();
                MainManager.instance.playerdata[i].condition = new List<int[]>();
                if (enemy)
                    MainManager.instance.playerdata[i].turnssincedeath = -1;
                ClearStatus(ref MainManager.instance.playerdata[i]);
                MainManager.instance.playerdata[i].battleentity.dead = true;
                // A forced attack pointing at this member's animid is cancelled.
                if (MainManager.instance.playerdata[i].battleentity.animid == forceattack) {
                    forceattack = -1;
                }
            }
        }
        // With no living member left, control passes to DeadParty. This exit does not clear
        // checkingdead or release action.
        if (MainManager.GetAlivePlayerAmmount() == 0) {
            StartCoroutine(DeadParty());
            yield break;
        }
        // SetLastTurns runs only when at least one member fell in this call.
        if (t)
            SetLastTurns();
        bool alreadyrechecked = false;
        bool recheck;
        // Loops at most twice. A second pass runs only when every remaining enemy had diebyitself,
        // so those enemies are zeroed and retired in the same call.
        do {
            recheck = false;
            t = false;
            for (int i = 0; i < enemydata.Length; i++) {
                // Fled enemies are taken in whatever their hp, and they also record a position for
                // summoning.
                if (enemydata[i].hp <= 0 && !enemydata[i].battleentity.dead || enemydata[i].fled) {
                    deadenemypos.Add(enemydata[i].battleentity.transform.position);
                    if (!enemydata[i].fled) {
                        enemydata[i].charge = 0;
                        enemydata[i].condition = new List<int[]>();
                        enemydata[i].battleentity.LockRigid(false);
                        if (enemydata[i].holditem != -1)
                            DropItem(ref enemydata[i], true);
                        // The encounter tally rises once per enemy, guarded by alreadycounted. It
                        // is skipped for animids outside the table and for cotunknown entities.
                        if (enemydata[i].animid < MainManager.instance.enemyencounter.GetLength(0) && !enemydata[i].alreadycounted && !enemydata[i].battleentity.cotunknown){
                            MainManager.instance.enemyencounter[enemydata[i].animid, 1]++;
                            enemydata[i].alreadycounted = true;
                        }
                        // Only enemies without a death event give exp and money and set t. An
                        // enemy with an event starts its dialogue once, guarded by inevent.
                        if (enemydata[i].eventondeath == -1)
                        {
                            t = true;
                            // Each kill is capped at 5 exp for holograms and at neededexp
                            // otherwise, and the running expreward is capped at neededexp as well.
                            // Example: GetEXP 12 with neededexp 10 gives 10, and an expreward of 6
                            // plus 10 becomes 10.
                            int currentexp = Mathf.Clamp(GetEXP(enemydata[i].exp, enemydata[i].fixedexp, (MainManager.Enemies)enemydata[i].animid), 0, enemydata[i].battleentity.hologram ? 5 : MainManager.instance.neededexp);
                            enemydata[i].battleentity.StartCoroutine(enemydata[i].battleentity.Death());
                            enemydata[i].condition = new List<int[]>();
                            expreward = Mathf.Clamp(expreward + currentexp, 0, MainManager.instance.neededexp);
                            moneyreward += GetMoney(enemydata[i].money);
                            enemydata[i].entity.spitexp = currentexp;
                            // Zeroing money and exp keeps the same enemy from paying out again.
                            enemydata[i].money = 0;
                            enemydata[i].exp = 0;
                        }else if (!inevent)
                        {
                            inevent = true;
                            StartCoroutine(EventDialogue(enemydata[i].eventondeath));
                        }
                        // The index is checked against the array's length again before
                        // enemydata[i] is read further.
                        if (enemydata.Length > i) {
                            // Enemies with deathtype 2 to 5 are copied into reservedata with their
                            // conditions and charge cleared.
                            if (enemydata[i].deathtype >= 2 && enemydata[i].deathtype <= 5) {
                                enemydata[i].condition = new List<int[]>();
                                enemydata[i].charge = 0;
                                reservedata.Add(enemydata[i]);
                            }
                            MainManager.instance.lastdefeated.Add(enemydata[i].animid);
                        }
                    }else{
                        t = true;
                        // A fled enemy is moved far below the stage, and is also hidden if
                        // destroyentity is set.
                        enemydata[i].battleentity.transform.position = new Vector3(0f, -1000f);
                        if (enemydata[i].destroyentity)
                            enemydata[i].battleentity.gameObject.SetActive(false);
                    }
                }
            }
            UpdateConditionIcons();
            // t marks that enemydata changed, so ReorganizeEnemies runs only then.
            if (t){
                ReorganizeEnemies();
            }
            // With an empty enemydata, diealone stays true, so one more pass runs over nothing.
            bool diealone = true;
            for (int i = 0; i < enemydata.Length; i++) {
                if (!enemydata[i].diebyitself) {
                    diealone = false;
                    break;
                }
            }
            if (diealone) {
                for (int i = 0; i < enemydata.Length; i++) {
                    enemydata[i].diebyitself = false;
                    enemydata[i].hp = 0;
                }
                if (!alreadyrechecked) {
                    alreadyrechecked = true;
                    recheck = true;
                }
            }
        } while (recheck);
        // Summons one queued extra enemy for each freed position, in order, half a second apart.
        // Example: 3 freed positions and 2 extras give 2 summons, at the first two positions.
        if (deadenemypos.Count > 0 && extraenemies != null && extraenemies.Count > 0){
            List<int> removal = new List<int>();
            for (int i = 0; i < deadenemypos.Count; i++) {
                if (i < extraenemies.Count) {
                    summonnewenemy = true;
                    removal.Add(i);
                    StartCoroutine(SummonEnemy(SummonType.Offscreen, extraenemies.ToArray()[i], deadenemypos.ToArray()[i]));
                    yield return EventControl.halfsec;
                }
            }
            // Waits until summonnewenemy is cleared. This method never clears it itself.
            while (summonnewenemy) {
                yield return null;
            }
            // Indices are removed from last to first so that earlier removals do not shift the
            // ones still to come.
            for (int i = removal.Count - 1; i >= 0; i--) {
                extraenemies.RemoveAt(removal.ToArray()[i]);
            }
            yield return null;
        }
        // An empty field with no main turn running starts AdvanceMainTurn. Otherwise, after one
        // frame, action is released unless an enemy is still dropping or a main turn is running.
        if (enemydata.Length == 0 && mainturn == null){
            mainturn = StartCoroutine(AdvanceMainTurn());
        }else{
            yield return null;
            if (!EnemyDropping() && mainturn == null)
                action = false;
        }
        if (!inevent)
            ReorganizeEnemies(true);
        checkingdead = null;
        yield break;
    }
    
    /// <summary>
    /// Works out one enemy's exp before CheckDead's own caps. Flag 613 or the level cap gives 0.
    /// Badge 11 or flag 614 adds 15% and badge 42 adds 25%, each rounded up and applied one after
    /// the other. Example: 10 becomes 12, then 15.
    /// </summary>
    int GetEXP(int ammount, bool fixedexp, MainManager.Enemies enemyid){
        if (MainManager.instance.flags[613] || MainManager.instance.partylevel == MainManager.levelcap)
            return 0;
        if (MainManager.BadgeIsEquipped(11) || MainManager.instance.flags[614])
            ammount += Mathf.CeilToInt(ammount * 0.15f);
        if (MainManager.BadgeIsEquipped(42))
            ammount += Mathf.CeilToInt(ammount * 0.25f);
        // Flag 166 caps every enemy at 5, including enemies with fixed exp.
        if (MainManager.instance.flags[166])
            return Mathf.Clamp(ammount, 0, 5);
        // Fixed exp skips the per-enemy caps below.
        if (fixedexp)
            return ammount;
        switch (enemyid) {
            default:
                // Most enemies cap at 15. The five listed below cap at 20.
                return Mathf.Clamp(ammount, 0, 15);
            case MainManager.Enemies.DeadLanderA:
            case MainManager.Enemies.DeadLanderB:
            case MainManager.Enemies.DeadLanderG:
            case MainManager.Enemies.ChomperBrute:
            case MainManager.Enemies.ToeBiter:
                return Mathf.Clamp(ammount, 0, 20);
        }
    }
    /// <summary>
    /// The integer Random.Range excludes its upper bound, so the result runs from 0 to ammount
    /// inclusive. An ammount of 0 always yields 0.
    /// </summary>
    int GetMoney(int ammount){
        return Random.Range(0, ammount + 1);
    }

    /// <summary>
    /// Coroutine that ends the battle. It fades to black, tears down the battle scene, settles the
    /// caller, restores music and camera, sets any member at exactly 0 hp to 1, and then destroys
    /// this component. flee selects the caller handling and is stored in battlefled.
    /// </summary>
    public System.Collections.IEnumerator ReturnToOverworld(bool flee = false){
        MainManager.instance.minipause = true;
        MainManager.battlenoexp = expreward == 0;
        action = true;
        if (switchicon != null)
            Destroy(switchicon.gameObject);
        if (cancelb != null)
            Destroy(cancelb.gameObject);
        if (hexpcounter != null)
            Destroy(hexpcounter.gameObject);
        MainManager.PlayTransition(0, 0, 0.075f, Color.black);
        yield return null;
        SpriteRenderer transition = MainManager.instance.transitionobj[0].GetComponent<SpriteRenderer>();
        // Waits for the fade to be nearly opaque and for any music coroutine to finish, then
        // forces full opacity.
        while (transition.color.a < 0.95f || MainManager.musiccoroutine != null)
            yield return null;
        yield return EventControl.quartersec;
        transition.color = new Color(transition.color.r, transition.color.g, transition.color.b, 1f);
        yield return null;
        if (fogdist > 0)
            RenderSettings.fogEndDistance = fogdist;
        // The battle map is removed only after the screen is fully black, and the overworld map is
        // shown a frame later.
        Destroy(battlemap.gameObject);
        MainManager.instance.globalcooldown = defaultpresstime;
        yield return null;
        MainManager.map.gameObject.SetActive(true);
        yield return null;
        for (int i = 0; i < MainManager.instance.playerdata.Length; i++)
        {
            // Party entities are shown again unless the player is in the submarine. In that case
            // only the player object is re-enabled.
            if (MainManager.instance.playerdata[i].entity != null && !MainManager.player.submarine)
                MainManager.instance.playerdata[i].entity.gameObject.SetActive(true);
            if (MainManager.instance.hud[i] != null)
                MainManager.instance.hud[i].GetChild(0).localPosition = Vector3.zero;
        }
        if (MainManager.player.submarine)
            MainManager.player.gameObject.SetActive(true);
        // Camera settings saved before the battle are restored only when no overworld event is
        // running.
        if (!MainManager.instance.inevent){
            MainManager.ResetCamera(true);
            MainManager.instance.camoffset = oldcamoffset;
            MainManager.instance.camangleoffset = oldcamrotation;
        }
        MainManager.map.RestoreLimit(true);
        MainManager.SetEntityLastPos(false);
        yield return null;
        if (fronticon != null)
            Destroy(fronticon.gameObject);
        if (expholder != null)
            Destroy(expholder.gameObject);
        yield return EventControl.tenthsec;
        MainManager.instance.camspeed = oldcamspeed;
        yield return null;
        MainManager.battlefled = flee;
        MainManager.player.entity.onground = false;
        // After a flee, the player gets a 120 cooldown against retriggering. The caller is
        // stopped, its regional and activation flags are cleared if set, and collision between it
        // and the player is turned off.
        if (flee) {
            MainManager.player.entity.icooldown = 120f;
            if (caller != null){
                caller.STOP();
                caller.entity.overrideanim = false;
                caller.entity.overrideflip = false;
                caller.entity.onground = false;
                if (caller.regionalflag > -1){
                    MainManager.instance.regionalflags[caller.regionalflag] = false;
                }
                if (caller.activationflag > -1){
                    MainManager.instance.flags[caller.activationflag] = false;
                }
                Physics.IgnoreCollision(caller.entity.ccol, MainManager.player.entity.ccol);
            }
        }else if (caller != null){
            // After a win, the caller is put back at its last position. If no exp was earned and
            // the enemy fled, it is hidden. Otherwise its death is started once, guarded by
            // deathcoroutine.
            MainManager.player.entity.icooldown = 60f;
            caller.entity.onground = false;
            caller.entity.rigid.velocity = Vector3.zero;
            caller.transform.position = caller.entity.lastpos;
            caller.attacking = false;
            if (expreward == 0 && enemyfled){
                MainManager.battleenemyfled = enemyfled;
                caller.gameObject.SetActive(false);
            }else if (caller.entity.deathcoroutine == null){
                caller.entity.deathcoroutine = caller.entity.StartCoroutine(caller.entity.Death(true));
                int soundindex = MainManager.SoundIsPlaying("Death0");
                // Plays Death0 unless that sound is already playing and has run no more than half
                // a second.
                if (soundindex == -1 || MainManager.sounds[soundindex].time > 0.5f)
                    MainManager.PlaySound("Death0", 0.6f);
                // The money dropped is moneyreward times 2 for badge 30, 2 for flag 613 and 1.25
                // for badge 79, rounded down. Example: 10 with badges 30 and 79 gives 25.
                caller.entity.spitmoney = Mathf.FloorToInt(moneyreward * (MainManager.BadgeIsEquipped(30) ? 2 : 1) * (MainManager.instance.flags[613] ? 2 : 1) * (MainManager.BadgeIsEquipped(79) ? 1.25f : 1f));
            }
        }else if (expreward == 0 && enemyfled){
            MainManager.battleenemyfled = enemyfled;
        }
        yield return null;
        MainManager.instance.inbattle = false;
        MainManager.listredirect = -1;
        MainManager.player.entity.hitwall = false;
        MainManager.player.CancelAction();
        MainManager.RefreshEntities(true, true);
        MainManager.instance.showmoney = 0;
        MainManager.instance.hudcooldown = 0;
        // Clears everything tagged DelAftBtl, such as the fire particles from UpdateEntities.
        GameObject[] del = GameObject.FindGameObjectsWithTag("DelAftBtl");
        if (del != null && del.Length > 0){
            for (int i = 0; i < del.Length; i++) {
                Destroy(del[i]);
            }
        }
        if (dimmer != null)
            Destroy(dimmer.gameObject);
        yield return null;
        // Outside events, the current track is silenced if it differs from the overworld clip,
        // music changes, assets are unloaded, the screen fades back in and minipause is lifted.
        // During events, music stops unless keepmusic is set.
        if (!MainManager.instance.inevent){
            if (overworldmusic != null && MainManager.music[0].clip != null && overworldmusic.name != MainManager.music[0].clip.name)
                MainManager.music[0].volume = 0f;
            yield return null;
            if (MainManager.keepmusicafterbattle)
                MainManager.musicresume = overmusic;
            MainManager.ChangeMusic(overworldmusic);
            Resources.UnloadUnusedAssets();
            MainManager.MainCamera.transform.parent.eulerAngles = MainManager.instance.camangleoffset;
            yield return null;
            MainManager.PlayTransition(1, 0, 0.05f, Color.black);
            MainManager.instance.minipause = false;
        }else{
            if (!keepmusic)
                MainManager.ChangeMusic((AudioClip)null, 0.075f);
            MainManager.ResetEntitySpeed(true);
        }
        Destroy(actiontext.gameObject);
        MainManager.player.entity.Invoke("ForceHitWall", 0.2f);
        for (int i = 0; i < MainManager.instance.playerdata.Length; i++) {
            // Only members at exactly 0 hp are set to 1.
            if (MainManager.instance.playerdata[i].hp == 0) {
                MainManager.instance.playerdata[i].hp = 1;
            }
        }
        MainManager.instance.Invoke("CheckAchievement", 0.5f);
        // Removes this component, so battle updates stop after this point.
        Destroy(this);
        yield break;
    }

    /// <summary>
    /// A time above -1 sets the input cooldown directly. Any time of -1 or below uses
    /// defaultpresstime instead.
    /// </summary>
    public void CanInput(float time){
        if (time > -1)
            caninputcooldown = time;
        else
            caninputcooldown = defaultpresstime;
    }

    void UpdateAnim(){
        UpdateAnim(false);
    }
    /// <summary>
    /// Chooses animstate each frame. Party members with overrideanim are left alone. For the
    /// others, the checks run in this order: hp at or below 0, then EventStop, Freeze or Numb, then
    /// the member whose turn it is with no pick open, then idle states, which apply only while
    /// blockcooldown is at or below 0. With onlyplayer set, enemies are skipped.
    /// </summary>
    void UpdateAnim(bool onlyplayer){
        for (int i = 0; i < MainManager.instance.playerdata.Length; i++) {
            // The tired particles show only for members who received a relay, are alive and have
            // tired above 0.
            tiredpart[i].gameObject.SetActive(receivedrelay[i] && MainManager.instance.playerdata[i].hp > 0 && MainManager.instance.playerdata[i].tired > 0);
            if (!MainManager.instance.playerdata[i].battleentity.overrideanim) {
                if (MainManager.instance.playerdata[i].hp <= 0)
                    MainManager.instance.playerdata[i].battleentity.animstate = 18;
                else if (MainManager.HasCondition(MainManager.BattleCondition.EventStop, MainManager.instance.playerdata[i]) > -1 || MainManager.HasCondition(MainManager.BattleCondition.Freeze, MainManager.instance.playerdata[i]) > -1 || MainManager.HasCondition(MainManager.BattleCondition.Numb, MainManager.instance.playerdata[i]) > -1)
                    MainManager.instance.playerdata[i].battleentity.animstate = 11;
                else if (i == currentturn && currentaction == Pick.NONE) {
                    // A member counts as healthy here with hp above 4 and neither Poison nor Fire,
                    // which picks 19 rather than 20.
                    if (MainManager.instance.playerdata[i].hp > 4 && MainManager.HasCondition(MainManager.BattleCondition.Poison, MainManager.instance.playerdata[i]) == -1 && MainManager.HasCondition(MainManager.BattleCondition.Fire, MainManager.instance.playerdata[i]) == -1)
                        MainManager.instance.playerdata[i].battleentity.animstate = 19;
                    else
                        MainManager.instance.playerdata[i].battleentity.animstate = 20;
                }else if (blockcooldown <= 0) {
                    if (MainManager.HasCondition(MainManager.BattleCondition.Sturdy, MainManager.instance.playerdata[i]) > -1)
                        MainManager.instance.playerdata[i].battleentity.animstate = 24;
                    else if (MainManager.HasCondition(MainManager.BattleCondition.Sleep, MainManager.instance.playerdata[i]) > -1)
                        MainManager.instance.playerdata[i].battleentity.animstate = 14;
                    else if (MainManager.instance.playerdata[i].hp > 4 && MainManager.HasCondition(MainManager.BattleCondition.Poison, MainManager.instance.playerdata[i]) == -1 && MainManager.HasCondition(MainManager.BattleCondition.Fire, MainManager.instance.playerdata[i]) == -1)
                    {
                        // Badge 8 on this member or Taunted switches to AngryAnim. Only animids 0,
                        // 1 and 2 get a new state there.
                        if (MainManager.BadgeIsEquipped(8, MainManager.instance.playerdata[i].battleentity.animid) || MainManager.HasCondition(MainManager.BattleCondition.Taunted, MainManager.instance.playerdata[i]) > -1)
                            AngryAnim(i);
                        else
                            MainManager.instance.playerdata[i].battleentity.animstate = 13;
                    }
                    else
                        MainManager.instance.playerdata[i].battleentity.animstate = 17;
                }
            }
        }
        if (!onlyplayer) {
            for (int i = 0; i < enemydata.Length; i++) {
                // Only living enemies that are not dropping are updated. Flipped comes first, then
                // Freeze or Numb, Sleep, a held item, defending and finally basestate.
                if (enemydata[i].hp > 0 && enemydata[i].entity.droproutine == null)
                {
                    if (MainManager.HasCondition(MainManager.BattleCondition.Flipped, enemydata[i]) > -1) {
                        if (MainManager.HasCondition(MainManager.BattleCondition.Sleep, enemydata[i]) > -1)
                            enemydata[i].battleentity.animstate = 25;
                        else
                            enemydata[i].battleentity.animstate = 15;
                    }else if (MainManager.HasCondition(MainManager.BattleCondition.Freeze, enemydata[i]) > -1 || MainManager.HasCondition(MainManager.BattleCondition.Numb, enemydata[i]) > -1)
                        enemydata[i].battleentity.animstate = 11;
                    else if (MainManager.HasCondition(MainManager.BattleCondition.Sleep, enemydata[i]) > -1)
                        enemydata[i].battleentity.animstate = 14;
                    else if (enemydata[i].holditem != -1)
                        enemydata[i].battleentity.animstate = 4;
                    else if (enemydata[i].isdefending)
                        enemydata[i].battleentity.animstate = 24;
                    else
                        enemydata[i].battleentity.animstate = enemydata[i].battleentity.basestate;
                }
            }
        }
    }

    /// <summary>
    /// Coroutine that raises a pillar at partymiddle and hits the whole party. A caller with animid
    /// 62 deals 99 Electric damage without command success. Any other caller deals 4 Fire damage
    /// that uses commandsuccess. The pillar widens slowly, then quickly, and damage lands after
    /// about 1.35 s in total.
    /// </summary>
    System.Collections.IEnumerator FirePillar(bool green, int damage, int caller){
        nonphyscal = true;
        bool actual = enemydata[caller].animid != 62;
        yield return EventControl.halfsec;
        MainManager.PlaySound("FirePillar");
        DialogueAnim d = ((Instantiate(Resources.Load("Prefabs/Objects/" + (green ? "FirePillar 2" : "FirePillar 1")), partymiddle, Quaternion.identity) as GameObject).AddComponent<DialogueAnim>());
        d.transform.parent = battlemap.transform;
        d.transform.localScale = new Vector3(0f, 1f, 0f);
        d.targetscale = new Vector3(0.75f, 1f, 0.75f);
        d.shrink = false;
        d.shrinkspeed = 0.015f;
        yield return new WaitForSeconds(0.65f);
        d.shrinkspeed = 0.2f;
        yield return new WaitForSeconds(0.2f);
        MainManager.ShakeScreen(0.25f, 0.75f);
        PartyDamage(caller, actual ? 4 : 99, actual ? AttackProperty.Fire : AttackProperty.Electric, actual && commandsuccess);
        yield return new WaitForSeconds(1.15f);
        // Shrinks the pillar and stops its particles, and the object is destroyed 3 s later.
        d.targetscale = new Vector3(0f, 1f, 0f);
        ParticleSystem[] p = d.GetComponentsInChildren<ParticleSystem>();
        for (int i = 0; i < p.Length; i++)
            p[i].Stop();
        d.shrinkspeed = 0.05f;
        Destroy(d.gameObject, 3f);
        // Sets the caller's data[0] to 3 unless its animid is 91.
        if (enemydata[caller].animid != 91)
            enemydata[caller].data[0] = 3;
        // Clears checkingdead when the attack ends.
        checkingdead = null;
        yield break;
    }

    /// <summary>
    /// Maps party animids 0, 1 and 2 to states 10, 5 and 102. Any other animid keeps its current
    /// animstate.
    /// </summary>
    void AngryAnim(int i){
        switch (MainManager.instance.playerdata[i].battleentity.animid) {
            case 0:
                MainManager.instance.playerdata[i].battleentity.animstate = 10;
                break;
            case 1:
                MainManager.instance.playerdata[i].battleentity.animstate = 5;
                break;
            case 2:
                MainManager.instance.playerdata[i].battleentity.animstate = 102;
                break;
        }
    }

    /// <summary>
    /// The shorter overloads pass false for both getair and xonly.
    /// </summary>
    bool IsInRadius(Vector3 pos, MainManager.BattleData entity, float radius){
        return IsInRadius(pos, entity, radius, false, false);
    }
    bool IsInRadius(Vector3 pos, MainManager.BattleData entity, float radius, bool getair){
        return IsInRadius(pos, entity, radius, getair, false);
    }
    /// <summary>
    /// Tests pos against both the entity's centre and its transform position, and either one within
    /// radius counts. With xonly, y and z are dropped. Example: pos x 2, entity x 3, radius 1.5
    /// gives distance 1, so the result is true.
    /// </summary>
    bool IsInRadius(Vector3 pos, MainManager.BattleData entity, float radius, bool getair, bool xonly){
        Vector3 entitypos = xonly ? new Vector3(CenterPos(entity, true).x, 0) : CenterPos(entity, true), entityattackpos = xonly ? new Vector3(entity.entity.transform.position.x, 0) : entity.entity.transform.position;
        if (xonly)
            pos = new Vector3(pos.x, 0);
        // Flying enemies with animid 24 are never in range, which matches GetEnemies. With getair,
        // other flying enemies are tested against their centre only.
        if (entity.position == BattlePosition.Flying) {
            if (entity.animid == 24)
                return false;
            else if (getair){
                return Vector3.Distance(pos, entitypos) < radius;
            }
        }
        return Vector3.Distance(pos, entityattackpos) < radius || Vector3.Distance(pos, entitypos) < radius;
    }
}
