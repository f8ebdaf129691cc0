/// <summary>
/// Reward-received popup that adds town experience: both setup methods store the item's experience,
/// show it in a label and register a close event that spawns an experience effect at the normal
/// button. SetDataTown also shows the overflow button instead of the normal one when the reward has
/// overflow, writes that amount with group separators, and sends a received-confirm request.
/// </summary>
public class PopupTownRewardRecieve : PopupCommonRewardRecieve
{
	public const string PREFAB_PATH = "Popup/PopupTownRewardRecieve";
	[UnityEngine.SerializeField] private UILabel m_exp_label;

	private int m_add_town_exp;
	
	public override void _SetData(GameClass.UserTownExchangeItem item)
	{
		base._SetData(item);//親呼び

		if (item != null)
		{
			m_add_town_exp = item.add_town_exp;
		}

		if (m_exp_label != null)
		{
			m_exp_label.text = item.add_town_exp.ToString();
		}
			
		// The lambda reads the field when the popup closes, so it uses the latest stored amount.
		SetCloseEvent(new EventDelegate(() =>
		{
			TownUtility.CreateExpEffect(m_normal_btn.transform.position, m_add_town_exp);
		}));
	}


	public void SetDataTown(GameClass.ReceiveReward _reward, GameClass.UserTownExchangeItem _item)
	{
		base._SetData(_item);//親呼び
		
		if (_item != null)
		{
			m_add_town_exp = _item.add_town_exp;
		}
		
		if (m_exp_label != null)
		{
			m_exp_label.text = _item.add_town_exp.ToString();
		}

		SetCloseEvent(new EventDelegate(() =>
		{
			TownUtility.CreateExpEffect(m_normal_btn.transform.position, m_add_town_exp);
		}));

		Common.GoSetActive(normal_button, (_reward.getOverFlowValue <= 0));
		Common.GoSetActive(overflow_button, (_reward.getOverFlowValue > 0));

		if(_reward.getOverFlowValue > 0)
		{
			overflow_sale_value.text = _reward.getOverFlowValue.ToString("#,0");
		}

		ServerManager.RewardReceivedConfirm.Request();//お知らせ
	}

}
