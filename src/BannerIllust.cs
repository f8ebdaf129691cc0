/*
 * Downloads a banner image from the banner base URL plus the banner path and shows it through a
 * new material on the required UITexture, and routes clicks by banner type. Init stores the path,
 * binds the click handler and finds the enclosing popup, then starts the download if the object is
 * active. OnEnable starts it later if the texture is not loaded yet. OnDestroy frees the texture
 * only when the unload flag is set.
 */
using UnityEngine;
using System.Collections;

[RequireComponent(typeof(UITexture))]
public class BannerIllust : GMonoBehaviour {
	private GameClass.InfoBanner m_banner_info;
	private string m_texture_path;
	private Texture2D m_loaded_texture;
	/// <summary>
	/// When true, OnDestroy destroys the downloaded texture and requests garbage collection.
	/// </summary>
	private bool m_unloadFlag = true;
	private SceneManager m_scene_mangaer;
	// 親のポップアップ
	private PopupController m_parent_popup;

	/// <summary>
	/// Keeps the banner info that OnClickBanner needs. The string overload alone leaves it null, so
	/// clicks then do nothing.
	/// </summary>
	public bool Init(GameClass.InfoBanner _banner_info, bool _unloadFlag = true)
	{
		m_banner_info = _banner_info;
		return Init(m_banner_info.title_banner_path, _unloadFlag);
	}

	public bool Init(string _banner_path, bool _unloadFlag = true)
	{
		m_unloadFlag = _unloadFlag;
		m_texture_path = GlobalObject.Instance.banner_url + _banner_path;
		Common.GoSetCallBackButtonOnClickEvent(this.gameObject, this, "OnClickBanner");

		// 親のポップアップ探す
		m_parent_popup = PopupListManager.FindParentPopup(this.transform);

		// A coroutine cannot start on an inactive object, so loading waits for OnEnable in that
		// case.
		if (this.gameObject.activeInHierarchy && (m_texture_path != null))
		{
			StartCoroutine(LoadImageCoroutine());
		}

		return true;
	}
	
	void OnEnable()
	{
		// Also retries a download after an earlier load failed, because the texture is still null.
		if ((m_texture_path != null) && (m_loaded_texture == null))
		{
			StartCoroutine(LoadImageCoroutine());
		}
	}
	
	IEnumerator LoadImageCoroutine()
	{
		WWW www = new WWW(m_texture_path);
		// Yielding the WWW object suspends the coroutine until the request finishes.
		yield return www;
		
		if (!string.IsNullOrEmpty(www.error))
		{
			Debug.LogError(www.error);
		}
		else
		{
			UITexture uiTexture = this.GetComponent<UITexture>();
			m_loaded_texture = www.textureNonReadable;

			if(uiTexture == null)
			{
				Debug.LogError("バナーイラストにUITextureがありません。");
			}

			// A new material per banner keeps each banner's mainTexture separate from the others.
			Material mt = new Material(uiTexture.shader);

			uiTexture.material = mt;
			uiTexture.material.mainTexture = m_loaded_texture;
		}

		// On a failed load the banner hides itself.
		if (m_loaded_texture == null)
		{
			Debug.LogError("バナーの読み込みに失敗しました。path:"+m_texture_path);
			this.gameObject.SetActive(false);
		}
	}
	
	void OnDestroy()
	{
		if (m_unloadFlag)
		{
			if (m_loaded_texture != null)
			{
				GameObject.Destroy(m_loaded_texture);
			}
			
			GlobalObject.RequestGC();
		}
	}
	
	public void OnClickBanner()
	{
		if (m_banner_info == null)
		{
			return;
		}

		// 親のウィンドウが開いているかチェック
		if( !PopupListManager.instance.IsActivePopupORNothingActivePopup( m_parent_popup )){
			return;
		}
		
		if (m_scene_mangaer == null)
		{
			m_scene_mangaer = SceneManager.Search();
			if( m_scene_mangaer == null)
			{
				return;
			}
		}

		switch (m_banner_info.type)
		{
			case GameClass.AbstractNoticeInfo.eInformationType.QUEST_INFO:
			SoundUtil.PlaySE_PositiveButton();
				// With a popup list open, quest banners show event information. Otherwise they go
				// to the quest counter, or show the "QuestCounterNotOpen" message while that
				// function is locked.
				if (PopupListManager.instance.isOpen)
				{
					PopupListManager.instance.Open <PopupEventInformation>(m_banner_info.information_id, null);
				}
				else
				{
					if (FunctionReleaseManager.Instance.IsEnable(FunctionReleaseManager.eFunction.QUEST_COUNTER)) {
						WorldMapManager.instance.OnPressQuestCounter();
					}
					else
					{
						var results = new  PopupCommonWindow.CommonWindowParam(PopupCommonWindow.eButtonType.OK_ONLY, string.Empty, string.Empty);
						var record = StaticTextLoader.GetWindowText("QuestCounterNotOpen");
						if( record != null)
						{
							results.title   = record.title;
							results.comment = record.contents;
						}
						PopupListManager.instance.Open <PopupCommonWindow>(results);
					}
				}
				break;
			
			
			case GameClass.AbstractNoticeInfo.eInformationType.GACHA_INFO:
			SoundUtil.PlaySE_PositiveButton();
				m_scene_mangaer.ChangeSceneWithAnimation("Gacha", BlinderPanel.eBlindType.BLIND);
				break;
			
			case GameClass.AbstractNoticeInfo.eInformationType.INFO:
				SoundUtil.PlaySE_PositiveButton();
				PopupListManager.instance.Open <PopupEventInformation>(m_banner_info.information_id, null);
				break;
			
			// Other banner types ignore clicks.
			default:
				break;
		}
	}
}
