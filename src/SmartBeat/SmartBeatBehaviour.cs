/*
 * Starts the SmartBeat SDK when the component wakes, enables screenshots and logs, and tags
 * reports with the user's ID, name and code, the app version and a release build label.
 */
using UnityEngine;
using SmartBeat;
namespace SmartBeat
{
	public class SmartBeatBehaviour:MonoBehaviour
	{
		const string APP_KEY= "YOUR_SMARTBEAT_APP_KEY";
		void Awake()
		{
			SmartBeat.init(APP_KEY,_enabled());
			init();
		}
		void init()
		{
			SmartBeat.enableScreenshot();
			SmartBeat.enableLog();
			// GlobalObject.Instance and ServerCache.cacheUserData must already be set when Awake
			// runs.
			SmartBeat.setUserId(GlobalObject.Instance.user_guid);
			SmartBeat.addExtraData("USER_NAME",ServerCache.cacheUserData.nickname);
			SmartBeat.addExtraData("USER_CODE",ServerCache.cacheUserData.user_code.ToString());
			SmartBeat.addExtraData("APP_LOCAL_VERSION",Constants.APP_VERSION.ToString());
			SmartBeat.addExtraData("APP_BUILD_ENV","RELEASE");
		}
		private bool _enabled()
		{
			bool result=true;
			return result;
		}
		void OnApplicationPause(bool pauseStatus)
		{
			SmartBeat.onPause(pauseStatus);

		}
	}
}
