// Effect names of badgedata column 4 ("Name,value;Name,value"), parsed by name in ApplyBadges.
// None is the effect of a badge that changes no stat.
public enum BadgeEffects
{
	None,
	HPUP,
	AttackMultiply,
	AttackUp,
	DefenseUp,
	LockItems,
	LockSkills,
	LockRelayPass,
	LockRelay,
	SleepRes,
	PoisonRes,
	NumbRes,
	FreezeRes,
	TPUP,
	SpeedUp
}
