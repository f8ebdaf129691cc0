/*
 * While the first UIButton under this object is held, its click handlers fire once detect_time has
 * passed and then every repeat_time. Each repeat fires ten times more often after every ten
 * repeats, up to limit. Releasing the button resets the timer and the count.
 */
using UnityEngine;

public class LongPressPatcher : MonoBehaviour
{
	[SerializeField] private float detect_time; // 検出時間
	[SerializeField] private float repeat_time; // リピート時間
	private float pressed_time;                 // ボタンを押した時間
	private int press_count;                    //	ボタンを押した回数
	private UIButton uib;
    private int limit = 100;                    // 1回あたりの連打の上限
	
	private void Awake()
	{
		try
		{
			// UIButtonを検索する
			uib = transform.GetComponentsInChildren<UIButton>(true)[0];
		}
		catch (System.Exception)
		{
			// UIButtonの検索に失敗したら消える
			Object.Destroy(this);
		}
	}
	
	private void Update()
	{
		if(uib.state == UIButtonColor.State.Pressed)
		{
			pressed_time -= Time.deltaTime;

			if(pressed_time <= 0.0f)
			{
                // ボタンのイベントを押した回数に応じて実行する
				if( uib.onClick != null )
				{
                    // press_count / 10 is integer division: repeats 0 to 9 fire once, 10 to 19
                    // fire 10 times, and from 20 on 100 times, capped at limit.
                    for( int i = 0; i < (int)Mathf.Min( limit, Mathf.Pow( 10, press_count / 10 ) ); ++i ) // 10回毎にパワーアップ
                    {
                        foreach( EventDelegate d in uib.onClick )
                        {
                            d.Execute();
                        }
                    }
                }

                // ボタンのイベントを実行する時をリピート時間後に設定する
                pressed_time += repeat_time;
				// The count grows with each repeat step and raises the multiplier.
				++press_count;
			}
		}
		else
		{
			// ポイントを離したら初期化する
			pressed_time = detect_time;
			press_count = 0;
		}
	}
}
