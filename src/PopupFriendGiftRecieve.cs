/*
 * Shows the result after follow presents are claimed, with a sale line only when some amount
 * overflowed; closing it calls CloseAll.
 */
using UnityEngine;
using GameClass;

/// <summary>
/// フォローしてるユーザから受け取ったプレゼントを反映するポップアップ
/// </summary>
public class PopupFriendGiftRecieve : PopupController
{
    [SerializeField]
    private UILabel m_recieve_text;

    [SerializeField]
    private GameObject m_sale_obj;
    [SerializeField]
    private UILabel m_sale_value;
	

    public override void SetData(object _arg)
    {
        base.SetData(_arg);

        // The argument must be a boxed int; zero or a negative amount shows the plain message and
        // hides the sale object, while 1500 shows the overflow message with 1,500.
        int over_flow_drop_amount = (int)_arg;
        if( over_flow_drop_amount <= 0 )
        { 
            m_recieve_text.text = StaticTextLoader.GetCommonTextByKey("RecieveRewardMessage");
            Common.GoSetActive(m_sale_obj, false);
        }
        else
        { 
            m_recieve_text.text = StaticTextLoader.GetCommonTextByKey("RecieveRewardMessage_OverFolw");
            m_sale_value.text = over_flow_drop_amount.ToString("#,0");

            Common.GoSetActive(m_sale_obj, true);
        }
    }

    public void OnPressClose()
    {
        SoundUtil.PlaySE_PositiveButton();
        CloseAll();
    }

    public override bool OnPushBackButton()
    {
        // Back acts like the close button only while the popup is open; otherwise it returns false
        // and does nothing.
        if (IsOpened())
        {
            OnPressClose();

            return true;
        }

        return false;
    }
}
