/*
 * Warning popup that shows an integer amount on open. When it finishes closing, it runs the stored
 * yg only if the OK button was pressed; closing through OnClose skips it.
 */
using UnityEngine;

public class PopupCommonRecieveWarning : PopupController {

	[SerializeField]
	private UILabel m_sale_value;

	private bool is_sale = false;

	/// <summary>
	/// ポップアップに渡すパラメータをセットします.
	/// 汎用型のオーバーライド用.
	/// ポップアップを開く前に呼び出されます.
	/// </summary>
	/// <param name="_arg">Argument.</param>
	public override void SetData( object _arg ) {
		base.SetData( _arg );
		// The argument must be a boxed int, or the cast throws; for example 1234567 is shown as
		// "1,234,567".
		m_sale_value.text = ((int)_arg).ToString("#,0");

	}


	public void OnClose() {
		SoundUtil.PlaySE_NegativeButton ();
		Close(false, null);
	}
	
	public void OnClcikOk() {
		SoundUtil.PlaySE_PositiveButton ();
		// Setting this flag before Close lets OnPopupCloseDone tell an OK close from a plain
		// close.
		is_sale = true;
		Close(false, null);
	}

	public override void OnPopupCloseDone()
	{
		if (state != eState.CLOSE_DONE)
		{
			// yg is cleared whether or not it ran, so a later close-done call finds it null.
			if (yg != null && is_sale )
			{
				yg.Execute();
			}
			yg = null;
		}
		base.OnPopupCloseDone();
	}

}
