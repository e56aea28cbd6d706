// Option numbers of a Yes/No prompt, compared with MainManager.instance.option.
public static class OptionID
{
	public const int Yes = 0;
	public const int No = 1;
}
