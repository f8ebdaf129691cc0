/*
 * Builds a horizontally scrolling banner carousel from the cached world-map banner list. Init
 * filters each entry by its type, its event, the user's quest rank and the server time, then
 * creates an illustration plus a page marker for each entry that passes and keeps them as pairs.
 * The scroll object reports the banner now shown through ChangedID, which lights the matching page
 * marker and restarts the timer. Update calls SetLeftScroll every four seconds while more than one
 * child exists. SetBannerActive and SetBannerObjectActive run Init lazily, and if no banner
 * qualifies the object stays hidden and later calls do nothing.
 */
using UnityEngine;
using System.Collections.Generic;

public class Banner : GMonoBehaviour
{
	private const float BANNER_WIDTH_SIZE = 372.0f;		// ボーダー込みのバナー板のサイズ
	/// <summary>
	/// Measured in seconds and compared with the Time.deltaTime total in m_time_count.
	/// </summary>
	private const float BANNER_CHANGE_COUNT = 4.0f;		// バナーが変わる時間
	
	[SerializeField]
	private GameObject m_illust;
	[SerializeField]
	private GameObject m_page;
	[SerializeField]
	private ScrollObject m_parent_illust;
	[SerializeField]
	private UIGrid m_parent_page;
	/// <summary>
	/// When true, only QUEST_INFO banners for the user's current quest rank are shown, and the
	/// loaded textures are kept when a banner is destroyed.
	/// </summary>
	[SerializeField]
	private bool m_is_quest_counter;

	/// <summary>
	/// Index k pairs the k-th created illustration with the k-th page marker, which is the index
	/// ChangedID passes on.
	/// </summary>
	private List<BannerObject> m_banner_object;
	private float m_time_count;
	private bool m_is_initialized;
	/// <summary>
	/// Becomes true once at least one banner has been created, and stays false on empty or fully
	/// filtered data.
	/// </summary>
	private bool m_is_eneble;

	public void Init()
	{
		m_is_eneble = false;	
		m_banner_object	= new List<BannerObject>();
		
		GameClass.InfoBanner[] banner_data = ServerCache.cacheGameData.worldMapQuestInfo.bannerInfo;

		// On null or empty data the method returns before m_is_initialized is set, so each later
		// SetBannerActive(true) runs Init again.
		if (banner_data == null || banner_data.Length <= 0)
		{
			Common.GoSetActive(gameObject, false);
			Debug.LogError("バナー情報が一つもありません");
			return;
		}

		for (int i = 0; i < banner_data.Length; ++i)
		{
			string illust = string.Empty;

			// Quest and gacha banners show only while their event_time_id event is enabled.
			if (banner_data[i].type == GameClass.AbstractNoticeInfo.eInformationType.QUEST_INFO ||
				banner_data[i].type == GameClass.AbstractNoticeInfo.eInformationType.GACHA_INFO)
			{
				if (EventManager.IsEnableEventById(banner_data[i].event_time_id))
				{
					// In quest-counter mode GACHA_INFO entries are dropped here, and a QUEST_INFO
					// entry needs a linked quest at the user's top reachable rank and within the
					// user's level.
					if (m_is_quest_counter)
					{
						if (banner_data[i].type == GameClass.AbstractNoticeInfo.eInformationType.QUEST_INFO)
						{
							// Array.Find returns the first quest with the same event_time_id, or
							// null, which hides the banner.
							GameClass.Quest quest = System.Array.Find(ServerCache.cacheGameData.worldMapQuestInfo.quests, (q) => 
							{
								return q.event_time_id == banner_data[i].event_time_id;
							});

							if (quest != null &&
								quest.quest_rank == this.GetUserQuestRank() &&
								quest.need_user_level <= ServerCache.cacheUserData.level)
							{
								illust = banner_data[i].title_banner_path;
							}
						}
					}
					else
					{
						// On the world map an entry needs is_worldmap_visible, and an empty end
						// date counts as no end.
						if (banner_data[i].is_worldmap_visible)
						{
							if (string.IsNullOrEmpty(banner_data[i].banner_end_date)
								|| System.DateTime.Parse(banner_data[i].banner_end_date) > GlobalObject.Instance.serverTime.serverDateTime)
							{
								illust = banner_data[i].title_banner_path;
							}
						}
					}
				}
			}
			else
			{
				// Other banner types appear only outside quest-counter mode.
				if (!m_is_quest_counter)
				{
					// Other banner types need from_date to parse, because DateTime.Parse throws
					// on an empty string. An empty end date means the banner has no end. The banner
					// shows only strictly between from_date and the end date.
					System.DateTime from_date = System.DateTime.Parse(banner_data[i].from_date);
					System.DateTime end_date = string.IsNullOrEmpty(banner_data[i].banner_end_date)
						? System.DateTime.MaxValue
						: System.DateTime.Parse(banner_data[i].banner_end_date);
					
					if (from_date < GlobalObject.Instance.serverTime.serverDateTime
						&& end_date > GlobalObject.Instance.serverTime.serverDateTime)
					{
						illust = banner_data[i].title_banner_path;
					}
				}
			}
			
			// An empty illust means the entry was filtered out or has no banner path.
			if (!string.IsNullOrEmpty(illust))
			{
				GameObject obj = GameObject.Instantiate(m_illust) as GameObject;
				obj.transform.SetParent(m_parent_illust.transform);
				// Position uses the data index, not the count of created banners, so data entry 2
				// sits at x = 744.
				obj.transform.localPosition = new Vector3(BANNER_WIDTH_SIZE * i, 0.0f, 0.0f);
				obj.transform.localRotation = Quaternion.identity;
				obj.transform.localScale = m_illust.transform.localScale;
				obj.name = i.ToString();
				
				BannerIllust banner_illust = obj.GetComponent<BannerIllust>();

				// The unload flag is false in quest-counter mode, so BannerIllust keeps its
				// texture when destroyed.
				bool is_created = banner_illust.Init(banner_data[i], !m_is_quest_counter);
				
				if (!is_created)
				{
					Debug.LogError("バナーデータの生成に失敗");
					
					if (obj != null)
					{
						GameObject.Destroy(obj);
					}
				}
				else
				{
					obj.SetActive(true);
					
					// Each created illustration gets one page marker under the UIGrid, and
					// Reposition lays the markers out later.
					GameObject page_object = GameObject.Instantiate(m_page) as GameObject;
					page_object.transform.SetParent(m_parent_page.transform);
					page_object.transform.localPosition = Vector3.zero;
					page_object.transform.localRotation = Quaternion.identity;
					page_object.transform.localScale = Vector3.one;
					page_object.name = i.ToString();
					page_object.SetActive(true);
					
					BannerPage page = page_object.GetComponent<BannerPage>();
					
					BannerObject banner = new BannerObject();
					banner.illust = banner_illust;
					banner.page = page;
					
					m_banner_object.Add(banner);
					
					m_is_eneble = true;
				}
			}
		}

		// No entry qualified, so the carousel is hidden.
		if (!m_is_eneble)
		{
			Common.GoSetActive(gameObject, false);
			return;
		}

		// Removes a child named "blocker_" plus the illustration prefab name plus Unity's
		// "(Clone)" suffix.
		Transform blocker_object = m_parent_illust.transform.Find("blocker_" + m_illust.name + "(Clone)");
		if(blocker_object != null){
			GameObject.Destroy(blocker_object.gameObject);
		}
		m_time_count = 0;
		// Manual scrolling is enabled only when there is more than one child to scroll between.
		m_parent_illust.enable = m_parent_illust.transform.childCount > 1;
		// EventDelegate finds ChangedID by name, so renaming the method breaks the scroll
		// callback.
		m_parent_illust.SetScrollEndEvent(new EventDelegate(this, "ChangedID"));
		
		// Must be set before SetBannerObjectActive, which would otherwise call Init again from
		// inside Init.
		m_is_initialized = true;
		this.SetBannerObjectActive(0, true);
		
		m_parent_page.Reposition();
		m_parent_illust.ResetStatus(0);
	}
	
	/// <summary>
	/// Turns on only the page marker at _id and turns off all the others. Indexes past the created
	/// banners are ignored by SetBannerObjectActive.
	/// </summary>
	private void ChangedID(int _id)
	{
		for (int i = 0; i < m_parent_illust.transform.childCount; ++i)
		{
			SetBannerObjectActive(i, i == _id);
		}
		
		// Resetting the timer gives a manually chosen banner the full four seconds before it
		// auto-scrolls.
		m_time_count = 0.0f;
	}

	private void Update()
	{
		// With zero or one child there is nothing to rotate, so the timer never runs.
		if (m_parent_illust.transform.childCount <= 1)
		{
			return;
		}

		m_time_count += Time.deltaTime;
		
		if (m_time_count >= BANNER_CHANGE_COUNT)
		{
			m_time_count = 0.0f;
			m_parent_illust.SetLeftScroll();
		}
	}

	public void ResetBannerPos()
	{
		m_parent_page.Reposition();
		m_parent_illust.ResetStatus(0);
	}

	/// <summary>
	/// Only enabling triggers Init. If no banner qualified, the call returns without changing the
	/// object's active state.
	/// </summary>
	public void SetBannerActive(bool is_enable)
	{
		if (is_enable && !m_is_initialized)
		{
			this.Init();
		}
		
		if (!m_is_eneble)
		{
			return;
		}
		
		Common.GoSetActive(this.gameObject, is_enable);
	}

	/// <summary>
	/// Calls Init lazily only when selecting (_flag true), and returns silently for out-of-range
	/// indexes.
	/// </summary>
	private void SetBannerObjectActive(int _id, bool _flag)
	{
		if (_flag && !m_is_initialized)
		{
			this.Init();
		}

		if (!m_is_eneble)
		{
			return;
		}
		
		if (_id < 0 || _id >= m_banner_object.Count)
		{
			return;
		}

		m_banner_object[_id].page.SetSelectFlag(_flag);
	}
	
	/// <summary>
	/// Returns the highest quest_rank among enabled quests whose level requirement the user meets,
	/// or 0 if none qualify. For example, with rank 1 needing level 5, rank 3 needing level 20 and
	/// the user at level 10, the result is 1.
	/// </summary>
	private int GetUserQuestRank()
	{
		int user_quest_rank = 0;

		foreach (GameClass.Quest q in ServerCache.cacheGameData.worldMapQuestInfo.quests)
		{
			if (q.quest_rank > user_quest_rank &&
				q.isEnableEvent &&
				q.need_user_level <= ServerCache.cacheUserData.level)
			{
				user_quest_rank = q.quest_rank;
			}
		}

		return user_quest_rank;
	}

	private class BannerObject
	{
		public BannerIllust illust;
		public BannerPage page;
	}
}
