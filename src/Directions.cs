// Menu directions; the value is the GetKey id of the direction key (0 up, 1 down, 2 left, 3 right).
public enum Directions
{
	Up,
	Down,
	Left,
	Right
}
