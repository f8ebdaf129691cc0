/// <summary>
/// Ensures the town user data is cached before moving on. Enter sets up the footer town button,
/// then starts a server request only if town is enabled and the cached user town is missing.
/// Otherwise it advances at once. Update drives the connection controller and advances on success,
/// or immediately when no controller exists.
/// </summary>
public class WorldMapStateGetTownData : WorldMapState
{
	private ServerConnectController m_connect_ctrl;

	public override void Enter()
	{
		bool flag = false;
		_SetupComponent();
		if (TownUtility.IsTownEnable())
		{
			// A fetch is needed only when town is enabled and either the cache object or its
			// user_town is null.
			flag = GlobalObject.Instance.serverTownUserChache == null || GlobalObject.Instance.serverTownUserChache.user_town == null;
		}
		if (flag)
		{
			_StartConnect();
		}
		else
		{
			WorldMapState.SetNextState();
		}
	}

	public override void Update()
	{
		if (m_connect_ctrl != null)
		{
			m_connect_ctrl.Update();
			// Advancing requires a finished, successful request. The error dialog's retry calls
			// _StartConnect, which replaces m_connect_ctrl with a fresh request.
			if (!m_connect_ctrl.isBusy && m_connect_ctrl.isEndSuccess)
			{
				WorldMapState.SetNextState();
			}
		}
		else
		{
			WorldMapState.SetNextState();
		}
	}

	private void _StartConnect()
	{
		m_connect_ctrl = ServerManager.TownWorldMapTownUser.instance.Request(GlobalObject.Instance.user_guid);
		if (m_connect_ctrl != null)
		{
			m_connect_ctrl.errorButtonType = ServerErrorManager.eButtonType.YES_RETRY;
			m_connect_ctrl.retryFunc = delegate
			{
				_StartConnect();
			};
			// The OK handler is empty, so choosing it leaves m_connect_ctrl unchanged.
			m_connect_ctrl.okFunc = delegate
			{
			};
		}
	}

	private void _SetupComponent()
	{
		FooterTownBadgeController componentTownButton = WorldMapManager.instance.GetComponentTownButton();
		if (componentTownButton != null)
		{
			componentTownButton.Setup();
		}
	}
}
