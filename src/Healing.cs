// What Heal restores. All comes first: Heal() passes a one-element array that holds the first value.
public enum Healing
{
	All,
	TPOnly,
	FullHPOnly
}
