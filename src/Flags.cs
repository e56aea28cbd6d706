// Indexes into MainManager.instance.flags that the code names. They sit at indexes that no code
// uses by number; BadgeShopGold + 1 is the flag of the second badge shop.
public enum Flags
{
	BadgeShopGold = 690,
	ExpGetsBadges = 692,
	LWcomplete = 693,
	PowerhouseComplete = 694,
	TowerofUltraCheck = 695
}
