/*
 * Shows or hides the sale button each frame from GlobalObject's sale info and server time, and
 * tells the server once that the sale has opened. While Id is positive and the sale's end time is
 * ahead of server time, the button is shown and SaleOpenSale starts the request. The open flag
 * stops that request from repeating. Otherwise the button is hidden, open is reset, and ReOpenSale
 * is called once repTime is reached.
 */
using System.Collections;
using UnityEngine;

public class SaleManager : GMonoBehaviour
{
	private GameObject m_button = null;
	private GlobalObject.SaleInfo m_sale_info;

	/// <summary>
	/// Resetting this whenever the sale is inactive lets the next active period send the open
	/// request again.
	/// </summary>
	private bool open = false;

	void Awake()
	{
		try
		{
			m_button = transform.Find("SaleShop").gameObject;
		}
		finally
		{
		}
	}

	// Use this for initialization
	void Start()
	{
	}

	// Update is called once per frame
	void Update()
	{
		//時間を見に行く
		if((m_sale_info = GlobalObject.Instance.GetSaleInfo()) != null)
		{
			if(m_sale_info.Id > 0)
			{
				//サーバーの時間の方が小さかったら開催中
				if(m_sale_info.Time > GlobalObject.Instance.serverTime.serverDateTime)
				{
					//開催中
					m_button.SetActive(true);
					SaleOpenSale();
				}
				else
				{
					//ボタン非表示
					m_button.SetActive(false);	
					open = false;

					//サーバーの時間が大きかったら次受付時間になっているか
					if(m_sale_info.repTime <= GlobalObject.Instance.serverTime.serverDateTime)
					{
						GlobalObject.Instance.ReOpenSale();
					}
				}
			}
			else
			{
				//ボタン非表示
				m_button.SetActive(false);
				open = false;

				//サーバーの時間が大きかったら受付時間になっているか
				if(m_sale_info.repTime <= GlobalObject.Instance.serverTime.serverDateTime)
				{
					GlobalObject.Instance.ReOpenSale();
				}
			}
		}
		else
		{
			m_button.SetActive(false);
			open = false;
		}
	}

	/// <summary>
	/// 特別販売を開く
	/// </summary>
	private void SaleOpenSale()
	{
		if(m_sale_info != null && 
		   m_sale_info.Id > 0 &&
		   open == false)
		{
			Debug.Log("Open sale");
			StartCoroutine(ServerAccessOpen());

			//一度だけ
			open = true;
		}
	}

	private IEnumerator ServerAccessOpen()
	{
		ServerManagerSingleton<ServerManager.OpenSale>.instance.RequestDontAnim(GlobalObject.Instance.user_guid, m_sale_info.Id);

		//待機
		while(!ServerManagerSingleton<ServerManager.OpenSale>.instance.IsFinished()) { yield return null; }

		if(ServerManagerSingleton<ServerManager.OpenSale>.instance.isSuccess) {

		}
		else
		{
			// The retry clears the guard and then calls SaleOpenSale, so the request is sent again.
			ServerErrorManager.Setup(ServerManagerSingleton<ServerManager.OpenSale>.instance.GetErrorData(), 
			                         ServerErrorManager.eButtonType.RETRY, 
			                         new PopupServerError.RetryMethod(RetryOpenSale), null);
		}
	}

	private void RetryOpenSale()
	{
		open = false;
		SaleOpenSale();
	}

	public void OnPressSale()
	{
		SoundUtil.PlaySE_PositiveButton();
		// PopupSaleShop reads the sale info itself in its Load.
		PopupListManager.instance.Open<PopupSaleShop>();
	}
}
