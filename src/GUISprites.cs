// Named indexes of the guisprites sheet.
public enum GUISprites
{
	TokenFrame,
	SpiralStar,
	CBIcon,
	BoostBoard
}
