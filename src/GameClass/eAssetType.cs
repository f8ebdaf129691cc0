namespace GameClass
{
	public enum eAssetType
	{
	}
}
