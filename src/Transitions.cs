// Screen transitions started by the |fadein| and |fadeout| commands, parsed from the command name.
public enum Transitions
{
	FadeIn,
	FadeOut
}
