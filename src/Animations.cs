// Animation states that |anim,entity,Name| sets by name (the value is the entity's animstate).
public enum Animations
{
	Idle,
	Hurt,
	Happy,
	Sad,
	Angry,
	Flustered,
	BattleIdle,
	WeakBattleIdle
}
