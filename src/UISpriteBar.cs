using UnityEngine;

public class UISpriteBar : MonoBehaviour 
{ 	
	/// <summary>
	/// 各バー
	/// </summary>
	[SerializeField]
	UISprite bar_sprite;	
	
    public void SetValue( float _value, float _max )
    {
        // 残機バーの正円の塗りつぶし状態を変更
        bar_sprite.fillAmount = _value / _max;
 	}

	/// <summary>
	/// 現在の値、最大値の数値を渡し更新していく	
	/// </summary>
	public void SetParams( int _value, int _max )
    {
        // 残機バーの正円の塗りつぶし状態を変更
        bar_sprite.fillAmount = (float)_value / (float)_max;
    }

	/// <summary>
	/// 塗りつぶす分量を設定します
	/// </summary>
	/// <param name="_fill_amount"></param>
	public void SetFillAmount( float _fill_amount )
	{
		bar_sprite.fillAmount = _fill_amount;
	}
}
