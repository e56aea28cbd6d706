/*
 * Sets up and opens a battle as a coroutine, spread over many frames. It resets global battle
 * state and reuses the BattleControl component on the main manager, or adds one. It then covers
 * the screen with the leaf transition, hides the overworld, builds the stage, spawns and places
 * the enemies with per-species and per-flag adjustments, and creates the party's battle entities
 * and the shared UI pieces. After the closing transition it may run an enemy first strike and roll
 * start-of-battle badge effects. The saveddata field splits a fresh start (EnemyCheck and
 * StartData run) from a restart of the same battle (SetStartConditions runs), and it is set at the
 * very end.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public partial class BattleControl : MonoBehaviour {

    /// <summary>
    /// Only the first four ids become on-field enemies, and the rest go to extraenemies. stageid -1
    /// means the manager's current battlestage. An adv of 3 gives the enemies the first strike, but
    /// a sadv value already stored on a reused battle overrides adv.
    /// </summary>
    public static IEnumerator StartBattle(int[] enemyids, int stageid = -1, int adv = -1, string music = null, NPCControl calledfrom = null, bool canescape = false)
    {
        MainManager.screenshake = Vector3.zero;

        // Clears the flag for an enemy fleeing in the previous battle, so this battle starts from
        // false.
        MainManager.battleenemyfled = false;

        // Ice state is read from the calling NPC's entity, and a battle with no caller is treated
        // as not icy. The value both picks the icy sand castle stage and hardens certain enemies
        // below.
        bool inice = calledfrom != null ? calledfrom.entity.inice : false;

        MainManager.instance.lastdefeated = new List<int>();

        // Destroys every object tagged Projectile that is still in the scene, so nothing from the
        // overworld lingers into the battle.
        GameObject[] temps = GameObject.FindGameObjectsWithTag("Projectile");
        for (int i = 0; i < temps.Length; i++)
        {
            Destroy(temps[i].gameObject);
        }
        MainManager.instance.inlist = false;
        MainManager.instance.camanglespeed = hudshakeintensity;
        MainManager.instance.camanglechange = false;
        MainManager.battleresult = true;
        MainManager.battlenoexp = false;
        MainManager.instance.discoveryhud = 0;
        MainManager.player.CancelAction();

        // again is true when a BattleControl already existed, as on a retried battle. It decides
        // below whether the overworld camera settings are saved.
        bool again = MainManager.battle != null;
        if (MainManager.battle == null)
        {
            MainManager.battle = MainManager.instance.gameObject.AddComponent<BattleControl>();
        }

        // On a fresh battle, EnemyCheck may rewrite the id array through ref before StartData
        // records it, and flagvar[40] counts one more battle. A restarted battle skips all three
        // and uses the data it already holds.
        if(!MainManager.battle.saveddata)
        {
            MainManager.battle.EnemyCheck(ref enemyids);
            MainManager.battle.StartData(enemyids, stageid, music, calledfrom, adv);
            MainManager.instance.flagvar[40]++;
        }

        // reservedata is emptied on every start, fresh or restarted.
        MainManager.battle.reservedata = new List<MainManager.BattleData>();

        // The overworld clip is remembered only when the map has music, a valid music id and a
        // live first music source. Its playback time is kept only if keepmusicafterbattle is set.
        // A fade runs unless the map is marked nobattlemusic or the overworld clip's name already
        // equals the requested track. A null music argument never matches a name, so the fade
        // runs.
        if (MainManager.map.music.Length > 0 && MainManager.map.musicid > -1 && MainManager.music[0] != null)
        {
            MainManager.battle.overworldmusic = MainManager.music[0].clip;
            if (MainManager.keepmusicafterbattle)
            {
                MainManager.battle.overmusic = MainManager.music[0].time;
            }
            if (MainManager.battle.overworldmusic != null && MainManager.battle.overworldmusic.name != music && !MainManager.map.nobattlemusic)
            {
                MainManager.FadeMusic(0.025f);
            }
        }
        MainManager.battle.canflee = canescape;

        // Resets the menu state so the player starts on the base action list with Attack
        // highlighted, and no action running.
        MainManager.battle.currentaction = BattleControl.Pick.BaseAction;
        MainManager.battle.currentchoice = BattleControl.Actions.Attack;
        MainManager.battle.option = 0;
        MainManager.battle.action = false;
        MainManager.battle.expreward = 0;
        MainManager.battle.moneyreward = 0;
        // partypointer starts in slot order {0, 1, 2}. The SwitchParty loop further down rotates
        // it until the front matches partyorder.
        MainManager.battle.partypointer = new int[] { 0, 1, 2 };
        MainManager.instance.pause = true;
        // longcancel is read once from input button 5. It later widens the switch icon's arrows.
        MainManager.battle.longcancel = InputIOManager.InputIO.LongButton(5);
        MainManager.map.StopMovingEntities();

        if (stageid == -1)
        {
            stageid = MainManager.instance.battlestage;
        }

        // Icy sand castle stages rely on enum order: with inice set, SandCastle or SandCastleDark
        // is bumped to the next BattleMaps value before the prefab is loaded by that value's name.
        switch((MainManager.BattleMaps)stageid)
        {
            case MainManager.BattleMaps.SandCastle:
            case MainManager.BattleMaps.SandCastleDark:
                if (inice)
                {
                    stageid += 1;
                }
                break;
        }

        // With six ids, for example, the ids at indexes 4 and 5 go into extraenemies in order, and
        // enemyids is cut to its first four. The array length from here on fixes the enemy spacing
        // and the size of enemydata.
        if (enemyids.Length > 4)
        {
            MainManager.battle.extraenemies = new List<int>();
            for (int i = 4; i < enemyids.Length; i++)
            {
                MainManager.battle.extraenemies.Add(enemyids[i]);
            }
            List<int> newEnemies = new List<int>();
            for (int i = 0; i < 4; i++)
            {
                newEnemies.Add(enemyids[i]);
            }
            enemyids = newEnemies.ToArray();
        }

        // Bee-type battle leaves use their own start sound. Every other leaf type uses the default
        // one.
        if (MainManager.map.battleleaftype == MapControl.BattleLeafType.Bee)
        {
            MainManager.PlaySound(Resources.Load<AudioClip>("Audio/Sounds/BattleStart3"), -1, 1, 0.65f);
        }
        else
        {
            MainManager.PlaySound(Resources.Load<AudioClip>("Audio/Sounds/BattleStart0"), -1, 1, 0.65f);
        }

        Color leafc = MainManager.map.battleleafcolor;

        // An adv of 3 outside events tints the transition red, plays hurt and fail sounds, and
        // puts every party entity in animation state 11, showing the ambush before the screen is
        // covered. Inside an event the normal leaf colour and sounds are kept, though the first
        // strike below still follows adv.
        if (adv == 3 && !MainManager.instance.inevent)
        {
            leafc = Color.red;
            MainManager.PlaySound("Hurt");
            MainManager.PlaySound("AtkFail");
            MainManager.HurtParticle(MainManager.player.transform.position + Vector3.up, damage: true);
            for (int i = 0; i < MainManager.instance.playerdata.Length; i++)
            {
                MainManager.instance.playerdata[i].entity.animstate = 11;
            }
        }
        // Transition 2 covers the screen. The 1.5 second wait after it lets the cover finish
        // before the overworld is swapped out.
        MainManager.PlayTransition(2, (int)MainManager.map.battleleaftype, 0.075f, leafc);

        yield return new WaitForSeconds(1.5f);

        // Other code can hold the load here by keeping haltbattleload set. The coroutine checks it
        // once a frame.
        while(MainManager.haltbattleload)
        {
            yield return null;
        }
        // On the FarGrasslands stage the current fog end distance is saved in fogdist, and the fog
        // is then pushed out to 75 for the battle.
        switch((MainManager.BattleMaps)stageid)
        {
            case MainManager.BattleMaps.FarGrasslands:
                MainManager.battle.fogdist = RenderSettings.fogEndDistance;
                RenderSettings.fogEndDistance = 75;
                break;
        }
        // showmoney -1 together with the HUD refresh updates the HUD for battle.
        MainManager.instance.showmoney = -1;
        MainManager.RefreshHUDValues();
        var npcs = FindObjectsOfType<NPCControl>();

        if (MainManager.battle.tskybox != null)
        {
            RenderSettings.skybox = MainManager.battle.tskybox;
        }

        // Stops forced behaviours on every NPC found in the scene so none keep moving under the
        // battle.
        for (int i = 0; i < npcs.Length; i++)
        {
            npcs[i].StopForceBehavior();
        }

        yield return null;

        AudioClip tune = Resources.Load<AudioClip>("Audio/Music/LevelUp");
        AudioClip gameovermusic = Resources.Load<AudioClip>("Audio/Sounds/Gameover");
        // The charm dance frames are entries 35 and 36 of this sprite sheet, so the sheet must
        // hold at least 37 sprites or the indexing throws.
        Sprite[] charmdancesheet = Resources.LoadAll<Sprite>("Sprites/Entities/defiantrootcitizens1");

        MainManager.battle.damcounters = new List<Transform>();

        MainManager.battle.charmdance = new Sprite[] { charmdancesheet[35], charmdancesheet[36] };

        MainManager.battle.scopeequipped = MainManager.BadgeIsEquipped(17);
        // A full-screen black quad is created on layer 5, scaled by 100 so it covers everything.
        // Near the end of setup it is moved under the battle map, cleared and disabled.
        MainManager.battle.dimmer = MainManager.NewSolidColor("MainDimmer", Color.black, 1, Vector3.zero, Vector2.one * 0.5f);
        MainManager.battle.dimmer.transform.localScale = Vector3.one * 100;
        MainManager.battle.dimmer.gameObject.layer = 5;
        // The overworld camera offset, rotation, target and speed are saved only when no battle
        // component existed before. A repeated start then keeps the first saved values, not the
        // battle camera it would now see.
        if (!again)
        {
            MainManager.map.RemoveLimit(true);
            MainManager.battle.oldcamoffset = MainManager.instance.camoffset;
            MainManager.battle.oldcamrotation = MainManager.instance.camangleoffset;
            MainManager.battle.oldcamtarget = MainManager.instance.camtarget;
            MainManager.battle.oldcamspeed = MainManager.instance.camspeed;
        }
        SetDefaultCamera();
        MainManager.battle.gameover = null;
        MainManager.battle.attackedally = -1;
        // camspeed 99 makes the camera snap to the default battle view during setup. It is set
        // back to hudshakeintensity once the entities exist.
        MainManager.instance.camspeed = 99;
        MainManager.MainCamera.transform.parent.eulerAngles = MainManager.instance.camangleoffset;
        MainManager.battle.caller = calledfrom;
        // When the overworld map is still active, entities are refreshed, each overworld party
        // entity is hidden and then the map itself is deactivated. A map that is already inactive
        // skips all of this.
        if (MainManager.map.gameObject.activeInHierarchy)
        {
            MainManager.RefreshEntities();
            for (int i = 0; i < MainManager.instance.playerdata.Length; i++)
            {
                if (MainManager.instance.playerdata[i].entity != null)
                {
                    MainManager.instance.playerdata[i].entity.gameObject.SetActive(false);
                }
            }
            MainManager.map.gameObject.SetActive(false);
        }
        MainManager.battle.battlemap = new GameObject("Battle");
        // The stage prefab path is built from the BattleMaps enum name of stageid, so it must
        // match a prefab name under Prefabs/BattleMaps.
        GameObject stage = Instantiate(Resources.Load("Prefabs/BattleMaps/" + (MainManager.BattleMaps)stageid)) as GameObject;
        stage.transform.parent = MainManager.battle.battlemap.transform;
        // All of the stage's own colliders are turned off. A single box collider of 100 by 1 by
        // 50, centred at y -0.5, gives a flat floor whose top is at y 0 on layer 8.
        Collider[] cols = stage.GetComponentsInChildren<Collider>();
        for (int i = 0; i < cols.Length; i++)
        {
            cols[i].enabled = false;
        }
        BoxCollider mapcol = MainManager.battle.battlemap.AddComponent<BoxCollider>();
        mapcol.center = new Vector3(0, -0.5f);
        mapcol.size = new Vector3(100, 1, 50);
        MainManager.battle.battlemap.layer = 8;
        yield return null;

        // The enemy slots and spacing depend only on the trimmed count. One enemy keeps offset 3.5
        // with no step. Two use 1.5 and a 3.5 step, three use 1 and 2.5, and four use 0.5 and 2.
        MainManager.battle.enemydata = new MainManager.BattleData[enemyids.Length];
        float offsetammount = 0;
        float offset = 3.5f;
        float zoffset = 0;

        switch (enemyids.Length)
        {
            case 2:
                offset = 1.5f;
                offsetammount = 3.5f;
                break;
            case 3:
                offset = 1f;
                offsetammount = 2.5f;
                break;
            case 4:
                offset = 0.5f;
                offsetammount = 2f;
                break;
        }

        MainManager.music[0].pitch = 1f;

        // Battle music plays unless the map has nobattlemusic set, and an active event overrides
        // that block. An explicit track wins. Otherwise the listed outdoor areas use Battle6 when
        // flag 348 is set, and everything else uses Battle0.
        if (!MainManager.map.nobattlemusic || MainManager.instance.inevent)
        {
            if(music != null)
            {
                MainManager.ChangeMusic(music, 1);
            }
            else
            {
                switch((MainManager.Areas)MainManager.instance.areaid)
                {
                    case MainManager.Areas.UpperSnakemouth:
                        MainManager.ChangeMusic("Battle0", 1);
                        break;
                    case MainManager.Areas.BarrenLands:
                    case MainManager.Areas.FarGrasslands:
                    case MainManager.Areas.WildGrasslands:
                    case MainManager.Areas.RubberPrison:
                    case MainManager.Areas.MetalLake:
                    case MainManager.Areas.StreamMountain:
                        if (MainManager.instance.flags[348])
                        {
                            MainManager.ChangeMusic("Battle6", 1);
                        }
                        else
                        {
                            MainManager.ChangeMusic("Battle0", 1);
                        }
                        break;
                    default:
                        MainManager.ChangeMusic("Battle0", 1);
                        break;
                }
            }
        }
        // Each enemy is built in turn, with a one-frame yield per enemy, and its z offset grows by
        // 0.15 each time. estimatedexp is added to here and is not reset in this method.
        for (int i = 0; i < enemyids.Length; i++)
        {
            MainManager.battle.enemydata[i] = MainManager.GetEnemyData(enemyids[i], true);
            MainManager.battle.enemydata[i].battleentity.battleid = i;
            MainManager.battle.enemydata[i].battleentity.alwaysactive = true;
            MainManager.battle.estimatedexp += MainManager.battle.enemydata[i].exp;
            // The encounter counter is bumped only when the enemy's animid fits the first
            // dimension of enemyencounter and the entity is not cotunknown.
            if (MainManager.battle.enemydata[i].animid < MainManager.instance.enemyencounter.GetLength(0) && !MainManager.battle.enemydata[i].battleentity.cotunknown)
            {
                MainManager.instance.enemyencounter[MainManager.battle.enemydata[i].animid, 0]++;
            }
            // x = offset + step * i * clamp(size / 2, 1, 1.5), using float division. For example,
            // three size-2 enemies give a factor of 1 and sit at x = 1, 3.5 and 6. Size 4 gives a
            // factor of 1.5, so the third enemy would sit at 1 + 2.5 * 2 * 1.5 = 8.5. The y value
            // is the class's hudshakeintensity.
            MainManager.battle.enemydata[i].battleentity.transform.position = new Vector3(offset + (offsetammount * i * Mathf.Clamp((float)MainManager.battle.enemydata[i].size / 2, 1, 1.5f)), hudshakeintensity, zoffset);
            MainManager.battle.enemydata[i].battleentity.transform.parent = MainManager.battle.battlemap.transform;
            MainManager.battle.enemydata[i].battleentity.hologram = MainManager.instance.flags[162];

            // battlepos is the enemy's home spot. The cases below and the fixed layouts after the
            // loop may change it, and a later pass copies it back to every transform.
            MainManager.battle.enemydata[i].battlepos = MainManager.battle.enemydata[i].battleentity.transform.position;
            switch((MainManager.Enemies)MainManager.battle.enemydata[i].animid)
            {
                // The VenusBoss battle adds a separate Venus entity at (0, 0, 4) under the battle
                // map. A VenusBattle component on it is set up with that entity and the boss's
                // entity.
                case MainManager.Enemies.VenusBoss:
                    MainManager.battle.extraentities = new EntityControl[1] { EntityControl.CreateNewEntity("Venus", 80, new Vector3(0, 0, 4)) };
                    MainManager.battle.extraentities[0].hologram = MainManager.instance.flags[162];
                    MainManager.battle.extraentities[0].transform.parent = MainManager.battle.battlemap.transform;
                    MainManager.battle.extraentities[0].alwaysactive = true;
                    MainManager.battle.extraentities[0].activeonpause = true;
                    MainManager.battle.extraentities[0].gameObject.AddComponent<VenusBattle>().SetUp(MainManager.battle.extraentities[0], MainManager.battle.enemydata[i].battleentity);
                    break;
                case MainManager.Enemies.Scarlet:
                    // basestate 5 for Scarlet is applied after this enemy's frame yield, when
                    // animstate is set from basestate.
                    MainManager.battle.enemydata[i].battleentity.basestate = 5;
                    break;
                case MainManager.Enemies.BeeBoss:
                    // BeeBoss ignores the spacing formula and is pinned at x 4.5 on the floor.
                    MainManager.battle.enemydata[i].battlepos = new Vector3(5 - 0.5f, 0, 0);
                    MainManager.battle.enemydata[i].battleentity.transform.position = MainManager.battle.enemydata[i].battlepos;
                    break;
                case MainManager.Enemies.SandWyrmTail:
                    MainManager.battle.enemydata[i].entity.height = 0;
                    MainManager.battle.enemydata[i].entity.initialheight = 0;
                    break;
                // Cenn and Pisci move one unit right of their slot. With flag 497 set, their
                // eventondeath is cleared to -1.
                case MainManager.Enemies.Cenn:
                case MainManager.Enemies.Pisci:
                    if(MainManager.instance.flags[497])
                    {
                        MainManager.battle.enemydata[i].eventondeath = -1;
                    }
                    MainManager.battle.enemydata[i].battlepos += new Vector3(1, 0);
                    MainManager.battle.enemydata[i].battleentity.transform.position = MainManager.battle.enemydata[i].battlepos;
                    break;
                // Both Spuder variants lose 15 HP and max HP only when flag 41 is clear and either
                // flag 613 or flag 614 is set.
                case MainManager.Enemies.Spuder:
                case MainManager.Enemies.SpuderReal:
                    if(!MainManager.instance.flags[41])
                    {
                        if (MainManager.instance.flags[613] || MainManager.instance.flags[614])
                        {
                            MainManager.battle.enemydata[i].hp -= 15;
                            MainManager.battle.enemydata[i].maxhp -= 15;
                        }
                    }
                    break;
                case MainManager.Enemies.Zasp:
                case MainManager.Enemies.Mothiva1:
                    // With flag 606 set, Zasp and Mothiva1 gain 15 HP and max HP, one hardatk and
                    // lockrelayreceive.
                    if(MainManager.instance.flags[606])
                    {
                        MainManager.battle.enemydata[i].hp += 15;
                        MainManager.battle.enemydata[i].maxhp += 15;
                        MainManager.battle.enemydata[i].hardatk += 1;
                        MainManager.battle.enemydata[i].lockrelayreceive = true;
                    }
                    break;
                case MainManager.Enemies.Pitcher:
                    MainManager.battle.enemydata[i].battleentity.transform.position += Vector3.right;
                    break;
                case MainManager.Enemies.Maki:
                case MainManager.Enemies.Kina:
                case MainManager.Enemies.Yin:
                    // With flag 614 set, Maki, Kina and Yin each gain 10 HP and max HP and one
                    // defence.
                    if(MainManager.instance.flags[614])
                    {
                        MainManager.battle.enemydata[i].hp += 10;
                        MainManager.battle.enemydata[i].maxhp += 10;
                        MainManager.battle.enemydata[i].def += 1;
                    }
                    break;
            }
            // Icy Krawlers and Cursed Skulls, from an icy caller or their own entity flag, add 70
            // freeze resistance, are marked inice, and have their weakness list replaced by
            // HornExtraDamage alone.
            if(inice || MainManager.battle.enemydata[i].battleentity.inice)
            {
                switch((MainManager.Enemies)MainManager.battle.enemydata[i].animid)
                {
                    case MainManager.Enemies.Krawler:
                    case MainManager.Enemies.CursedSkull:
                        MainManager.battle.enemydata[i].freezeres += 70;
                        MainManager.battle.enemydata[i].battleentity.inice = true;
                        MainManager.battle.enemydata[i].weakness = new List<BattleControl.AttackProperty>(new BattleControl.AttackProperty[1] { BattleControl.AttackProperty.HornExtraDamage});
                        break;
                }
            }

            // Fire variants apply when the entity has forcefire or the battle is in area 15
            // outside GiantLairFridgeInside. Only Krawler, CursedSkull and Cape are affected.
            // Because this runs after the ice block, an enemy matching both ends with freeze
            // resistance exactly 110 and Magic as its only weakness.
            if (MainManager.battle.enemydata[i].battleentity.forcefire || (MainManager.instance.areaid == 15 && MainManager.map.mapid != MainManager.Maps.GiantLairFridgeInside))
            {
                bool fire = false;
                switch ((MainManager.Enemies)MainManager.battle.enemydata[i].animid)
                {
                    case MainManager.Enemies.Krawler:
                    case MainManager.Enemies.CursedSkull:
                    case MainManager.Enemies.Cape:
                        // The 15 bonus EXP is given only below the party level cap and while flag
                        // 613 is clear. The stat and weakness change happens either way.
                        if(MainManager.instance.partylevel < MainManager.levelcap && !MainManager.instance.flags[613])
                        {
                            MainManager.battle.enemydata[i].exp += 15;
                        }
                        fire = true;
                        break;
                }
                if(fire)
                {
                    MainManager.battle.enemydata[i].freezeres = 110;
                    MainManager.battle.enemydata[i].hp += 3;
                    MainManager.battle.enemydata[i].maxhp += 3;
                    MainManager.battle.enemydata[i].weakness = new List<BattleControl.AttackProperty>(new BattleControl.AttackProperty[1] { BattleControl.AttackProperty.Magic });

                }
            }
            // Yields one frame per enemy before its animation state is set from basestate, so the
            // entity has had a frame to exist first.
            yield return null;
            if (i < MainManager.battle.enemydata.Length && MainManager.battle.enemydata[i].battleentity != null)
            {
                MainManager.battle.enemydata[i].battleentity.animstate = MainManager.battle.enemydata[i].battleentity.basestate;
            }
            zoffset += 0.15f;
        }

        // Special layouts overwrite battlepos after the loop. Id 41 with exactly three enemies
        // uses fixed staggered spots. Id 95 pushes the first enemy back one unit in z. Id 50 pins
        // the first two enemies at x 3 and 5.9.
        if (enemyids.Contains(41) && MainManager.battle.enemydata.Length == 3)
        {
            MainManager.battle.enemydata[0].battlepos = new Vector3(1.2f, 0, 1);
            MainManager.battle.enemydata[1].battlepos = new Vector3(2.7f, 0, -0.5f);
            MainManager.battle.enemydata[2].battlepos = new Vector3(4.6f, 0, -0.1f);
        }

        if(enemyids.Contains(95))
        {
            MainManager.battle.enemydata[0].battlepos += new Vector3(0, 0, 1);
        }

        if(enemyids.Contains(50))
        {
            MainManager.battle.enemydata[0].battlepos = new Vector3(3, 0);
            MainManager.battle.enemydata[1].battlepos = new Vector3(5.9f, 0);

            // For id 50 the first two enemies each get a VenusBattle component, set up with the
            // other enemy's entity first and their own second.
            MainManager.battle.enemydata[0].battleentity.gameObject.AddComponent<VenusBattle>().SetUp(MainManager.battle.enemydata[1].battleentity, MainManager.battle.enemydata[0].battleentity);
            MainManager.battle.enemydata[1].battleentity.gameObject.AddComponent<VenusBattle>().SetUp(MainManager.battle.enemydata[0].battleentity, MainManager.battle.enemydata[1].battleentity);
        }

        // Copies every final battlepos onto its entity's transform. This is where the post-loop
        // layout overrides take visible effect.
        for (int i = 0; i < MainManager.battle.enemydata.Length; i++)
        {
            if (MainManager.battle.enemydata[i].battleentity != null)
            {
                MainManager.battle.enemydata[i].battleentity.transform.position = MainManager.battle.enemydata[i].battlepos;
            }
        }

        yield return null;
        // These three arrays are sized to the party length and indexed by party slot i, matching
        // battleid on each party entity.
        MainManager.battle.partyentities = new EntityControl[MainManager.instance.playerdata.Length];
        MainManager.battle.tiredpart = new Transform[MainManager.instance.playerdata.Length];
        MainManager.battle.receivedrelay = new bool[MainManager.instance.playerdata.Length];
        for (int i = 0; i < MainManager.instance.playerdata.Length; i++)
        {
            // A fresh battle entity "Player" + i is made for each member. Per-battle state is
            // cleared: tired, cantmove, charge, sleep, numbness, defending, passing, weaknesses
            // and conditions. The entity stands at partypos[i], faces flipped, and sits under the
            // battle map on layer 9.
            MainManager.instance.playerdata[i].battleentity = EntityControl.CreateNewEntity("Player" + i);
            MainManager.instance.playerdata[i].tired = 0;
            MainManager.instance.playerdata[i].cantmove = 0;
            MainManager.instance.playerdata[i].charge = 0;
            MainManager.instance.playerdata[i].atkdownonloseatkup = false;
            MainManager.instance.playerdata[i].battleentity.transform.position = MainManager.battle.partypos[i];
            MainManager.instance.playerdata[i].battleentity.tag = "Player";
            MainManager.instance.playerdata[i].battleentity.animid = MainManager.instance.playerdata[i].trueid;
            MainManager.instance.playerdata[i].battleentity.flip = true;
            MainManager.instance.playerdata[i].battleentity.battle = true;
            MainManager.instance.playerdata[i].moreturnnextturn = false;
            MainManager.instance.playerdata[i].battleentity.overrridejump = true;
            MainManager.instance.playerdata[i].battleentity.alwaysactive = true;
            MainManager.instance.playerdata[i].eatenby = null;
            MainManager.instance.playerdata[i].isnumb = false;
            // plating is true only when badge 77 is equipped on this member's trueid.
            MainManager.instance.playerdata[i].plating = MainManager.BadgeIsEquipped(77, MainManager.instance.playerdata[i].trueid);
            MainManager.instance.playerdata[i].isasleep = false;
            MainManager.instance.playerdata[i].isdefending = false;
            MainManager.instance.playerdata[i].battleentity.battleid = i;
            MainManager.instance.playerdata[i].battleentity.transform.parent = MainManager.battle.battlemap.transform;
            MainManager.instance.playerdata[i].battleentity.gameObject.layer = 9;
            // The emoticon anchor rises 0.25 per slot, so the three members' emoticons sit at 1.8,
            // 2.05 and 2.3.
            MainManager.instance.playerdata[i].battleentity.emoticonoffset = new Vector3(0, 1.8f + (0.25f * i));
            MainManager.instance.playerdata[i].battleentity.destroytype = NPCControl.DeathType.PlayerDeath;
            MainManager.instance.playerdata[i].battleentity.animstate = 13;
            MainManager.instance.playerdata[i].eventondeath = -1;
            MainManager.instance.playerdata[i].cursoroffset = new Vector3(0, 2.5f, 0);
            MainManager.battle.partyentities[i] = MainManager.instance.playerdata[i].battleentity;
            MainManager.instance.playerdata[i].haspassed = false;
            MainManager.instance.playerdata[i].weakness = new List<BattleControl.AttackProperty>();
            MainManager.instance.playerdata[i].condition = new List<int[]>();

            // Each member gets a Tired particle parented to their entity, placed half a unit below
            // the cursor anchor at (0, 2, 0). It starts hidden.
            MainManager.battle.tiredpart[i] = (Instantiate(Resources.Load("Prefabs/Particles/Tired")) as GameObject).transform;
            MainManager.battle.tiredpart[i].transform.parent = MainManager.instance.playerdata[i].battleentity.transform;
            MainManager.battle.tiredpart[i].transform.localPosition = MainManager.instance.playerdata[i].cursoroffset + new Vector3(0, -0.5f);
            MainManager.battle.tiredpart[i].transform.localEulerAngles = new Vector3(-45, 270);
            MainManager.battle.tiredpart[i].gameObject.SetActive(false);

            // A member entering with 0 HP starts the battle already marked dead.
            if (MainManager.instance.playerdata[i].hp == 0)
            {
                MainManager.instance.playerdata[i].battleentity.dead = true;
            }
        }

        // With flag 402 set, an extra chompy entity (animid 169) joins at (-8.5, 0, 1) on the
        // party's layer, flipped and parented under the battle map.
        if (MainManager.instance.flags[402])
        {
            MainManager.battle.chompy = EntityControl.CreateNewEntity("chompy", 169, new Vector3(-8.5f, 0, 1));
            MainManager.battle.chompy.gameObject.layer = 9;
            MainManager.battle.chompy.flip = true;
            MainManager.battle.chompy.transform.parent = MainManager.battle.battlemap.transform;
            MainManager.battle.chompy.battle = true;
        }

        // AI helper 46 is added with value 13 on the FGClearing map, when flag 594 is set, or when
        // Maki follows and the map id is 0 or the area id is 8 or 9. Helper 72 is added with value
        // 5 when KungFuMantis follows.
        if(MainManager.map.mapid == MainManager.Maps.FGClearing || MainManager.instance.flags[594] || (MainManager.HasFollower(MainManager.AnimIDs.Maki) && ((int)MainManager.map.mapid == 0 || MainManager.instance.areaid == 8 || MainManager.instance.areaid == 9)))
        {
            MainManager.battle.AddAI(46, 13);
        }

        if (MainManager.HasFollower(MainManager.AnimIDs.KungFuMantis))
        {
            MainManager.battle.AddAI(72, 5);
        }

        yield return null;
        MainManager.RefreshEntities();
        MainManager.instance.camspeed = hudshakeintensity;

        // The action text sprite is created only once and parented to the GUI camera. Later
        // battles reuse it.
        if (MainManager.battle.actiontext == null)
        {
            MainManager.battle.actiontext = new GameObject("ActionText").AddComponent<SpriteRenderer>();
            MainManager.battle.actiontext.transform.parent = MainManager.GUICamera.transform;
            MainManager.battle.actiontext.transform.localPosition = new Vector3(-5, -4, 10);
            MainManager.battle.actiontext.transform.localScale = new Vector3(1.15f, 1.75f, 1);
            MainManager.battle.actiontext.transform.localEulerAngles = Vector3.zero;
            MainManager.battle.actiontext.sprite = MainManager.guisprites[0];
            MainManager.battle.actiontext.gameObject.layer = 5;
            MainManager.battle.actiontext.sortingOrder = -1;
            MainManager.battle.actiontext.color = new Color(1, 1, 1, 0.75f);
        }


        // The cursor is created and then, after a frame, parked at y 999 with render queue 10000
        // so it draws over other geometry when it is moved into view.
        MainManager.battle.CreateCursor();
        MainManager.battle.avaliableplayers = MainManager.GetFreePlayerAmmount();
        yield return null;
        MainManager.battle.cursor.position = new Vector3(0, 999, 0);
        MainManager.battle.cursor.GetComponent<SpriteRenderer>().material.renderQueue = 10000;
        MainManager.battle.UpdateText();
        MainManager.RefreshSkills();
        MainManager.battle.RefreshAllData();
        // The front attack icon is created once at a third of normal scale with sorting order 20,
        // and kept for later battles.
        if (MainManager.battle.fronticon == null)
        {
            MainManager.battle.fronticon = MainManager.NewUIObject("attackicon", null, Vector3.zero, Vector3.one / 3, MainManager.guisprites[63]).GetComponent<SpriteRenderer>();
            MainManager.battle.fronticon.sortingOrder = 20;
        }
        yield return null;
        // Unpausing has to come before the rotation loop, since SwitchParty runs as its own
        // coroutine. A new SwitchParty starts every frame until the front slot equals
        // partyorder[0]. Single-member parties skip this.
        MainManager.instance.pause = false;
        if (MainManager.instance.playerdata.Length > 1)
        {
            while(MainManager.battle.partypointer[0] != MainManager.instance.partyorder[0])
            {
                MainManager.battle.StartCoroutine(MainManager.battle.SwitchParty(true));
                yield return null;
            }
        }

        // A dizzy caller penalises the member whose trueid is in the front slot after rotation.
        // Their cantmove becomes -1 and receivedrelay is set. The caller's dizzytime is then
        // zeroed so the penalty cannot apply again.
        if (calledfrom != null && calledfrom.dizzytime > 0)
        {
            for (int i = 0; i < MainManager.instance.playerdata.Length; i++)
            {
                if(MainManager.instance.playerdata[i].trueid == MainManager.battle.partypointer[0])
                {
                    MainManager.instance.playerdata[i].cantmove = -1;
                    MainManager.battle.receivedrelay[i] = true;
                    break;
                }
            }
            calledfrom.dizzytime = 0;
        }

        for (int i = 0; i < MainManager.instance.playerdata.Length; i++)
        {
            // Each member with badge 23 equipped has cantmove lowered by one. This is the same
            // field the dizzy penalty and one badge 55 outcome change.
            if(MainManager.BadgeIsEquipped(23, MainManager.instance.playerdata[i].battleentity.animid))
            {
                MainManager.instance.playerdata[i].cantmove--;
            }
        }

        MainManager.battle.UpdateConditionIcons();

        // Waits for any running action, such as a party switch, before EXP and turn state are
        // refreshed.
        while (MainManager.battle.action)
        {
            yield return null;
        }

        MainManager.battle.RefreshEXP();
        MainManager.battle.SetLastTurns();
        MainManager.battle.halfload = true;
        // Party entities get gravity and are put on the ground first. Enemy gravity follows a
        // tenth of a second later.
        for (int i = 0; i < MainManager.instance.playerdata.Length; i++)
        {
            MainManager.instance.playerdata[i].battleentity.rigid.useGravity = true;
            MainManager.instance.playerdata[i].battleentity.onground = true;
            MainManager.instance.playerdata[i].battleentity.animstate = 13;
        }
        yield return EventControl.tenthsec;
        for (int i = 0; i < MainManager.battle.enemydata.Length; i++)
        {
            MainManager.battle.enemydata[i].battleentity.rigid.useGravity = true;
        }
        MainManager.battle.dimmer.transform.parent = MainManager.battle.battlemap.transform;
        MainManager.battle.dimmer.color = Color.clear;
        MainManager.battle.dimmer.GetComponent<Renderer>().enabled = false;


        // The action with code -555 runs for the first party member only while firstbattleaction
        // is false. Once it has finished, and after half a second more, the flag is set so it
        // never runs again on that manager instance.
        if (!MainManager.instance.firstbattleaction)
        {
            MainManager.battle.StartCoroutine(MainManager.battle.DoAction(MainManager.instance.playerdata[0].battleentity, -555));
            while (MainManager.battle.action)
            {
                yield return null;
            }
            yield return EventControl.halfsec;
            MainManager.instance.firstbattleaction = true;
        }
        yield return null;
        // Transition 3 with the same leaf type and colour follows the earlier transition 2. The
        // extra 0.2 second wait comes before the switch icon is built and turns begin.
        MainManager.PlayTransition(3, (int)MainManager.map.battleleaftype, 0.025f, leafc);
        yield return new WaitForSeconds(0.2f);

        // The switch icon is built once. It has two arrows at x -1 and +1, or -1.25 and +1.25 when
        // longcancel is set, with arrow 0 turned 180 degrees and a button 5 sprite between them.
        // It is parked at local y 99 under the GUI camera.
        if (MainManager.battle.switchicon == null)
        {
            MainManager.battle.switchicon = new GameObject("switchicon").transform;
            for (int i = 0; i < 2; i++)
            {
                float y = -1 + (MainManager.battle.longcancel ? -0.25f : 0);
                if(i == 1)
                {
                    y *= -1;
                }
                SpriteRenderer arrow = MainManager.NewUIObject("arrow" + i, MainManager.battle.switchicon, new Vector3(y, 0, 0), Vector3.one * 0.4f, MainManager.guisprites[92], 3).GetComponent<SpriteRenderer>();
                if(i == 0)
                {
                    arrow.transform.localEulerAngles = new Vector3(0, 0, 180);
                }
            }
            ButtonSprite b = new GameObject("button").AddComponent<ButtonSprite>().SetUp(5, -1, null, new Vector3(), Vector3.one * 0.6f, 0, MainManager.battle.switchicon);
            MainManager.battle.switchicon.parent = MainManager.GUICamera.transform;
            MainManager.battle.switchicon.localPosition = new Vector3(0, 99);
        }
        // Turn tracking starts at currentturn -1 and turns 0 with the player side active, and
        // inbattle is raised only now, once setup is complete.
        MainManager.battle.currentturn = -1;
        MainManager.battle.turns = 0;
        MainManager.battle.cancelupdate = false;
        MainManager.battle.enemy = false;
        MainManager.instance.inbattle = true;
        // A stored sadv above -1 overrides adv, and adv is then stored back. A restarted battle
        // keeps its original advantage, and a fresh one records the passed value.
        if (MainManager.battle.sadv > -1)
        {
            adv = MainManager.battle.sadv;
        }
        MainManager.battle.sadv = adv;

        // In the first strike, max is 1, so only enemydata[0] acts, after a 0.15 second pause. The
        // HUD is held and enemy HP is refreshed beforehand. action is forced true after the strike
        // so nothing else starts while CheckDead runs.
        if (adv == 3)
        {
            MainManager.battle.enemy = true;
            MainManager.battle.firststrike = true;
            MainManager.battle.UpdateAnim();
            int max = 1;
            MainManager.instance.hudcooldown = 10;
            MainManager.instance.showmoney = -1;
            MainManager.battle.action = true;
            MainManager.battle.RefreshEnemyHP();
            for (int i = 0; i < max; i++)
            {
                yield return new WaitForSeconds(0.15f);
                MainManager.battle.StartCoroutine(MainManager.battle.DoAction(MainManager.battle.enemydata[i].battleentity, i));
                while (MainManager.battle.action)
                {
                    yield return null;
                }
                MainManager.battle.enemydata[i].tired = 0;
                MainManager.battle.enemydata[i].cantmove = 0;
                MainManager.battle.action = true;
            }
            // CheckDead runs as a coroutine held in checkingdead, and this loop waits until that
            // field becomes null.
            MainManager.battle.checkingdead = MainManager.battle.StartCoroutine(MainManager.battle.CheckDead());
            while (MainManager.battle.checkingdead != null)
            {
                yield return null;
            }
            // Every enemy's cantmove and tired are cleared so the strike costs no enemy their
            // first normal turn. Turn state is then put back to the player side with firststrike
            // off.
            for (int i = 0; i < MainManager.battle.enemydata.Length; i++)
            {
                MainManager.battle.enemydata[i].cantmove = 0;
                MainManager.battle.enemydata[i].tired = 0;
            }
            MainManager.battle.currentturn = -1;
            MainManager.battle.action = false;
            MainManager.battle.firststrike = false;
            MainManager.battle.enemy = false;
            MainManager.battle.SetLastTurns();
        }

        // Each member with badge 55 draws once from a 15-entry table listing 0 and 1 three times
        // each, 4 once, and 2, 3, 5 and 6 twice each. The outcomes are, in order: attack up,
        // defence up, one charge, poison, one less cantmove, gradual HP and gradual TP. Each
        // status lasts 2.
        for (int i = 0; i < MainManager.instance.playerdata.Length; i++)
        {
            if(MainManager.BadgeIsEquipped(55, MainManager.instance.playerdata[i].trueid))
            {
                switch(GetChance(new int[] { 0, 0, 0, 1, 1, 1, 2, 2, 3, 3, 4, 5, 5, 6, 6 }))
                {
                    case 0:
                        MainManager.battle.StatusEffect(MainManager.instance.playerdata[i], MainManager.BattleCondition.AttackUp, 2, true);
                        break;
                    case 1:
                        MainManager.battle.StatusEffect(MainManager.instance.playerdata[i], MainManager.BattleCondition.DefenseUp, 2, true);
                        break;
                    case 2:
                        // A sound plays only if the same sound is not already playing, so several
                        // members rolling the same outcome in one frame do not stack it.
                        if (MainManager.SoundIsPlaying("StatUp") == -1)
                        {
                            MainManager.PlaySound("StatUp");
                        }
                        MainManager.battle.StartCoroutine(MainManager.battle.StatEffect(MainManager.instance.playerdata[i].battleentity, 4));
                        MainManager.instance.playerdata[i].charge++;
                        break;
                    case 3:
                        if (MainManager.SoundIsPlaying("Poison") == -1)
                        {
                            MainManager.PlaySound("Poison");
                        }
                        MainManager.PlayParticle("PoisonEffect", MainManager.instance.playerdata[i].battleentity.transform.position);
                        MainManager.SetCondition(MainManager.BattleCondition.Poison, MainManager.instance.playerdata[i], 2);
                        break;
                    case 4:
                        if (MainManager.SoundIsPlaying("StatUp") == -1)
                        {
                            MainManager.PlaySound("StatUp");
                        }
                        MainManager.battle.StartCoroutine(MainManager.battle.StatEffect(MainManager.instance.playerdata[i].battleentity, 5));
                        MainManager.instance.playerdata[i].cantmove--;
                        break;
                    case 5:
                        if (MainManager.SoundIsPlaying("Heal3") == -1)
                        {
                            MainManager.PlaySound("Heal3");
                        }
                        MainManager.PlayParticle("MagicUp", position: MainManager.instance.playerdata[i].battleentity.transform.position);
                        MainManager.SetCondition(MainManager.BattleCondition.GradualHP, MainManager.instance.playerdata[i], 2);
                        break;
                    case 6:
                        if (MainManager.SoundIsPlaying("Heal3") == -1)
                        {
                            MainManager.PlaySound("Heal3");
                        }
                        MainManager.PlayParticle("MagicUp", position: MainManager.instance.playerdata[i].battleentity.transform.position);
                        MainManager.SetCondition(MainManager.BattleCondition.GradualTP, MainManager.instance.playerdata[i], 2);
                        break;
                }
                MainManager.battle.UpdateConditionIcons();
            }
        }

        // turns is reset again because the first strike runs before this point.
        MainManager.battle.turns = 0;
        MainManager.SortLights();
        // On a restarted battle, saved conditions are re-applied through SetStartConditions.
        // saveddata is then set so the next StartBattle call skips EnemyCheck and StartData.
        if (MainManager.battle.saveddata)
        {
            MainManager.battle.SetStartConditions();
        }
        MainManager.battle.saveddata = true;
    }
}
