// Stand-in for the Adjust SDK (com.adjust.sdk): the settings Adjust.start is given.
namespace com.adjust.sdk
{
	public class AdjustConfig
	{
		string m_app_token;
		AdjustEnvironment m_environment;

		public AdjustConfig(string appToken, AdjustEnvironment environment)
		{
			m_app_token = appToken;
			m_environment = environment;
		}
	}
}
