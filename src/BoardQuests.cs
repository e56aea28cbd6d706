// Board quest ids, one row of boardquestdata each. Row 0 (None) is the empty board entry that a
// list holding only 0 shows.
public enum BoardQuests
{
	None,
	FindDuskMaw,
	FindLostContract,
	MachoBeeIdol,
	Spilled,
	TheStranger,
	Miracle
}
