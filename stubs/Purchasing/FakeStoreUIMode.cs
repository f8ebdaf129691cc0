// Stand-in for Unity IAP (UnityEngine.Purchasing): how the editor's test store asks the user.
namespace UnityEngine.Purchasing
{
	public enum FakeStoreUIMode
	{
		StandardUser,
	}
}
