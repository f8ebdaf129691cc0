/*
 * Shows the numbered exchange papers on an exchange building's board, one slot per order number
 * from 1 to 8. The constructor creates the slots and reads how many boxes the current town level
 * allows; that count is read again only when UpdateItemNum is called. Each Update rebinds the
 * slots to the board of the current area grade when the grade has changed, then sets every slot's
 * root, paper, check mark and torn paper from the exchange flag of its order number.
 */
using UnityEngine;

public class ExchangePaperController
{
	private const int BOARD_PAPER_NUM = 8;

	private PaperTransforms[] m_paper_trans_tbl = new PaperTransforms[BOARD_PAPER_NUM];
	private int m_exchange_item_num;
	private Transform m_cache_board_rootTrans;
	/// <summary>
	/// Starts at -1 so the first update with any other grade looks up the board objects.
	/// </summary>
	private int m_cache_area_grade = -1;
	private TownBuildingExchangeItem m_building;

	public ExchangePaperController(TownBuildingExchangeItem _building)
	{
		m_building = _building;
		for(int i = 0;i<BOARD_PAPER_NUM;++i)
		{
			m_paper_trans_tbl[i] = new PaperTransforms(i+1);
		}

		UpdateItemNum();
	}

	public void Update()
	{
		UpdatePaper();
	}

	private void UpdatePaper()
	{
		if (GlobalObject.Instance.serverTownUserChache.user_town == null)
		{
			return;
		}

		int area_grade = TownUtility.GetAreaGrade(m_building.staticBuilding.area_id);
		if (m_cache_area_grade != area_grade)
		{
			m_cache_area_grade = area_grade;
			UpdateObjectCache();
		}

		for (int order_num = 1;order_num <= BOARD_PAPER_NUM;++order_num)
		{
			// Slots beyond the town level's box count are hidden; with exchange_box_count 5,
			// Paper6 to Paper8 are switched off.
			bool isActivate = order_num <= m_exchange_item_num;
			int index = order_num - 1;
			m_paper_trans_tbl[index].AcitvateRoot(isActivate);
			if (isActivate)
			{
				TownUtility.eExchangePaperDisp disp = TownUtility.GetExchangeItemFlag(order_num);
				switch (disp)
				{
				case TownUtility.eExchangePaperDisp.None:
					m_paper_trans_tbl[index].AcitvateRoot(false);
					break;
				case TownUtility.eExchangePaperDisp.Break:
					m_paper_trans_tbl[index].ActiveBreakPaper();
					break;
				case TownUtility.eExchangePaperDisp.Active:
					// An active paper shows the check mark only when CheckNeedItem holds for its
					// order number, while an exchanging paper always shows it.
					m_paper_trans_tbl[index].ActivePaper(TownUtility.CheckNeedItem(order_num));
					break;
				case TownUtility.eExchangePaperDisp.Exchanging:
					m_paper_trans_tbl[index].ActivePaper(true);
					break;
				}
			}
		}
	}

	private void UpdateObjectCache()
	{
		// Grade 2 gives the path "Body/Grade2/Building"; if it is not found the slots keep the
		// transforms from the previous grade.
		m_cache_board_rootTrans = m_building.trans.FindChild("Body/Grade" + m_cache_area_grade + "/Building");
		if (m_cache_board_rootTrans != null)
		{
			for (int order_num = 1;order_num <= BOARD_PAPER_NUM;++order_num)
			{
				//1から始まるので-1。
				m_paper_trans_tbl[order_num-1].UpdateTrans(m_cache_board_rootTrans.FindChild("Paper" + order_num));
			}
		}
	}

	public void UpdateItemNum()
	{
		GameClass.TownParam town = TownUtility.GetTownParam(GlobalObject.Instance.serverTownUserChache.user_town.level);
		if (town != null)
		{
			// The previous count is kept when the level has no town parameters.
			m_exchange_item_num = town.exchange_box_count;
		}
	}

	/// <summary>
	/// Holds the transforms of one paper slot; it is a struct, and every call goes through the
	/// array element, so updates land in the stored value.
	/// </summary>
	private struct PaperTransforms
	{
		private int m_index;
		private Transform m_trans_root;
		private Transform m_trans_paper;
		private Transform m_trans_check;
		private Transform m_trans_break;

		public PaperTransforms(int _index) : this(_index, null) { }
		public PaperTransforms(int _index, Transform _rootTrans)
		{
			m_index = _index;
			m_trans_root = m_trans_paper = m_trans_check = m_trans_break = null;
			UpdateTrans(_rootTrans);
		}

		public void UpdateTrans(Transform _rootTrans)
		{
			m_trans_root = _rootTrans;
			if (m_trans_root != null)
			{
				// Child names use the 1-based index, so index 3 finds "_suuji_3" and "_Break_03",
				// while the check mark name is the same for every slot.
				m_trans_paper = m_trans_root.FindChild("_suuji_" + m_index);
				m_trans_check = m_trans_root.FindChild("_Check_01");
				m_trans_break = m_trans_root.FindChild("_Break_" + m_index.ToString("D2"));
			}
		}

		public void AcitvateRoot(bool activate)
		{
			if (m_trans_root != null)
			{
				m_trans_root.gameObject.SetActive(activate);
			}
		}

		public void ActivePaper(bool isCheck)
		{
			if (m_trans_paper != null) { m_trans_paper.gameObject.SetActive(true); }
			if (m_trans_check != null) { m_trans_check.gameObject.SetActive(isCheck); }
			if (m_trans_break != null) { m_trans_break.gameObject.SetActive(false); }
		}

		public void ActiveBreakPaper()
		{
			if (m_trans_paper != null) { m_trans_paper.gameObject.SetActive(false); }
			if (m_trans_check != null) { m_trans_check.gameObject.SetActive(false); }
			if (m_trans_break != null) { m_trans_break.gameObject.SetActive(true); }
		}
	}
}
