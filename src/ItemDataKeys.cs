// Column numbers of MainManager.itemdata.
public static class ItemDataKeys
{
	public const int itemname = 0;
}
