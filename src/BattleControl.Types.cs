/*
 * Declares the nested enums and data structs that the partial BattleControl class shares: menu
 * picks, attack properties and areas, battle positions, action-command kinds, damage-display
 * overrides, and the data carried by delayed projectiles and by battle start-up. Several enums
 * declare aliases that share the numeric value of another member, so code comparing or switching
 * on them treats the alias and its target as one case.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public partial class BattleControl : MonoBehaviour
{
    public enum Pick
    {
        BaseAction,
        SelectEnemy,
        SelectPlayer,
        SkillList,
        ItemList,
        StrategyList,
        Relay,
        Chompy,
        /// <summary>
        /// Action, MainOptions, TPMenu and NONE all equal BaseAction (0), so a Pick set to NONE
        /// compares equal to BaseAction, and a switch cannot hold separate cases for them.
        /// </summary>
        Action = BaseAction,
        MainOptions = BaseAction,
        TPMenu = BaseAction,
        NONE = BaseAction
    }

    private enum Actions
    {
        Attack,
        Skill,
        Item,
        Strategy,
        Relay
    }

    public enum BattlePosition
    {
        Ground,
        Flying,
        OutOfReach,
        Random,
        Underground,
        /// <summary>
        /// Normal is an alias of Ground with value 0, which is also the value of an unset
        /// BattlePosition field.
        /// </summary>
        Normal = Ground
    }

    public struct DelayedProjectileData
    {
        public int turns, damage, position, areadamage;
        public GameObject obj;
        public string deathparticle;
        public string deathsound;
        public string whilesound;
        public float framestep;
        public string args;
        public MainManager.BattleData calledby;
        /// <summary>
        /// Nullable so that a projectile can carry no property at all, because a plain
        /// AttackProperty field would default to Pierce (0) rather than None.
        /// </summary>
        public AttackProperty? property;
    }

    public enum AttackProperty
    {
        Pierce,
        Flip,
        Freeze,
        Poison,
        Numb,
        Sleep,
        AntiPierce,
        ToppleFirst,
        Magic,
        ToppleAirOnly,
        Atleast1,
        Atleast1pierce,
        LimitX10,
        NoExceptions,
        /// <summary>
        /// None is 14, not 0, so default(AttackProperty) is Pierce; members are numbered implicitly
        /// by order, so inserting one shifts every later value.
        /// </summary>
        None,
        HornExtraDamage,
        MinusMagic,
        DieInOneHit,
        SurviveWith10,
        FlyOnFlip,
        Fire,
        MultiHitDefense,
        DefDownOnBlock,
        DefDownOnFlyHard,
        Electric
    }

    public enum AttackArea
    {
        SingleEnemy,
        AllEnemies,
        SingleAlly,
        AllParty,
        All,
        /// <summary>
        /// AttackArea.None is 5, so an unset AttackArea field holds SingleEnemy, not None.
        /// </summary>
        None,
        User
    }

    private enum ActionCommands
    {
        None,
        PressKey,
        HoldKeyBar,
        RandomPressKeys,
        TappingKey,
        HoldKeyCountdown,
        RandomPressKeysTimer,
        RandomTappingKeys,
        RandomTappingKeysTimer,
        RandomPressBar,
        RandomTappingBar,
        RandomPressKeyTimer,
        MultiPressBar,
        LongRandomBar,
        SequentialKeys,
        Crosshairs,
        PressKeyTimer,
        /// <summary>
        /// Tap shares TappingKey's value, 4.
        /// </summary>
        Tap = TappingKey
    }

    private enum CounterSprite
    {
        Damage,
        HP,
        TP
    }

    private enum SpawnAnim
    {
        Appear,
        Seed,
        SeedMini,
        None
    }

    private enum Charm
    {
        DefenseUp,
        AttackUp,
        ExpUp,
        HealHP,
        HealTP
    }

    private enum DamageOverride
    {
        LeftMovement,
        RightMovement,
        UpMovement,
        NoMovement,
        HurtStyle,
        HealStyle,
        TPStyle,
        MAXStyle,
        ShakeLonger,
        NoShake,
        ShowCombo,
        NoSound,
        FailSound,
        NoDamageAnim,
        BlockSoundOnly,
        NoCounter,
        NoFall,
        NoIceBreak,
        FakeAnim,
        DontAwake
    }

    public struct StartUpData
    {
        public bool[] flags;
        public int[] flagvar;
        public bool[] partyitemuse;
        public int[] enemies;
        public int[] items;
        public int[] hp;
        public int[] atk;
        public int[] def;
        public int stage;
        public int tp;
        public int adv;
        public string music;
        public NPCControl called;
        public System.Collections.Generic.List<int[][]> psc;
        public System.Collections.Generic.List<int[][]> esc;
        public int[,] encounter;
        public List<AttackProperty[]> enemyweakness;
    }

    private enum StatType
    {
        AttackUp,
        DefenseUp,
        AttackDown,
        DefenseDown,
        ChargeUp,
        TurnUp
    }
}
