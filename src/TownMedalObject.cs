/*
 * Makes a town medal object that sends a server request after being held down for TAP_TIME
 * seconds, then hides itself on success.
 */
using UnityEngine;

public class TownMedalObject : GMonoBehaviour
{
	private const float TAP_TIME = 1.0f;
	
	public enum eState
	{
		TAP_WAIT = 0,//タップ待ち
		REQ_SERVER,	 //サーバに要求を投げる
		WAIT_REQ_SERVER,//要求待ち
	}

	private eState m_state;
	private float m_tap_wait;

	GameClass.UserTownObject m_user_town_object;

	public int id{ get { return m_user_town_object.object_id; } }

	public void Init( GameClass.UserTownObject _user_town_object )
	{
		m_user_town_object = _user_town_object;

		//フラグが有効か
		this.gameObject.SetActive(m_user_town_object.object_set_flag);
	}

	void Update()
	{
		switch(m_state)
		{
		case eState.TAP_WAIT:
			CheckTap();
			break;
		case eState.WAIT_REQ_SERVER:
			WaitReqServer();
			break;
		}
	}

	void CheckTap()
	{
		if(CheckTouchMedalObject() == true)
		{
			m_tap_wait += Time.deltaTime;

			// The hold time adds up across frames only while the pointer keeps hitting this
			// object; a single miss resets it to zero.
			if(m_tap_wait >= TAP_TIME)
			{
				//送信
				RequestConnect();

				m_tap_wait = 0.0f;
			}
		}
		else
		{
			m_tap_wait = 0.0f;
		}
	}

	ServerConnectController m_connect_ctrl = null;
	void RequestConnect()
	{
		// The trailing 0 is passed unchanged with the user guid and this object's id.
		m_connect_ctrl = ServerManager.SetTownMedalObjectData.instance.Request(GlobalObject.Instance.user_guid,this.id,0);
		m_connect_ctrl.errorButtonType = ServerErrorManager.eButtonType.YES_RETRY;
		// On an error, OK returns the object to TAP_WAIT so it can be held again, while retry
		// sends the same request again.
		m_connect_ctrl.okFunc = () =>
		{
			//エラー時処理
			ErrorSetMedalObject();
		};

		m_connect_ctrl.retryFunc = () =>
		{
			//リトライ
			RequestConnect();
		};

		m_state = eState.WAIT_REQ_SERVER;
	}

	void WaitReqServer()
	{
		m_connect_ctrl.Update();
		
		if( m_connect_ctrl.isBusy == true )
		{
			return;
		}

		if (m_connect_ctrl.isEndSuccess)
		{
			// Hiding the object stops Update, so a successful medal cannot be requested twice.
			this.gameObject.SetActive(false);

			m_state = eState.TAP_WAIT;

			ServerConnectControllerUtil.ReleaseSafe(m_connect_ctrl);
		}
	}

	void ErrorSetMedalObject()
	{
		m_state = eState.TAP_WAIT;
	}

	bool CheckTouchMedalObject()
	{
		if( Input.GetMouseButton(0) == true )
		{
			Ray inRay = TownCamera.ScreenPointToRay(Input.mousePosition);
			RaycastHit hit = new RaycastHit();

			// Only the first collider hit is checked, so anything in front of this object blocks
			// the tap.
			if (Physics.Raycast(inRay, out hit))
			{
				if (hit.collider.gameObject == this.gameObject)
				{
					return true; 
				}
			}
		}

		return false; 
	}

}
