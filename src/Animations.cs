// Animation states that |anim,entity,Name| sets by name (the value is the entity's animstate). The
// battle code fixes hurt 11, battle idle 13 and weak battle idle 17 (BattleControl.17 UpdateAnim); the
// others take numbers that no fixed state uses.
public enum Animations
{
	Idle = 0,
	Hurt = 11,
	BattleIdle = 13,
	WeakBattleIdle = 17,
	Happy = 28,
	Sad,
	Angry,
	Flustered
}
