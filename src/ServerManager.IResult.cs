/// <summary>
/// サーバーマネージャー
/// </summary>
public partial class ServerManager
{
	/// <summary>
	/// ServerConnectControllerで受け取る通信結果
	/// Results that a request hands back through its Reflection, kept by ServerConnectController and
	/// read again with GetResult<T>().
	/// </summary>
	public interface IResult
	{
	}
}
