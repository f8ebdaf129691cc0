/*
 * Base menu screen of this scene. Start requests weapon level-up material data when the server
 * cache needs it; otherwise it marks the screen ready at once. LoadWait does nothing until
 * is_ready is set. Once ready, it enables the cannon button by function release, opens the option
 * button, sets the class power-up badge to the number of owned weapons with
 * canLevelUpExistMaterial, and starts the deck-edit tutorial if its flag is unset. Button handlers
 * boot scenes, and the back button returns to the world map only in STANDBY and outside a fade.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// コンテンツ選択クラス
/// タイトルでは無く、基礎となる画面
/// </summary>
public class SelectContent : AbstractUIManager
{
	[SerializeField] BoxCollider m_cannon_button_hit = null;
	[SerializeField] GameObject m_class_power_up_badge;

	/// <summary>
	/// Gate for LoadWait; it is set in Start when no request is needed, or by
	/// ReqWeaponMaterialDatas on success.
	/// </summary>
	bool is_ready = false;

	#region state ---------------------------------------------------------------

	protected override void Start()
	{
		base.Start();

		// レベルアップ素材情報が必要な場合はロード時に武器情報を更新する
		if( ServerCache.IsNeedLevelupMaterial(true) ) {
			StartCoroutine( ReqWeaponMaterialDatas() );
		}
		else {
			is_ready = true;
		}

		//SE:BGMを開始する
		SoundUtil.PlayBGM( (int)SoundInfo.eBGMId.BGM_ID_WORLD_MAP, 1.0f, 1.0f );
	}

	/** ロード待機 */
	protected override void LoadWait()
	{
		// Returns before base.LoadWait, so none of the setup below runs until the material data
		// has been applied.
		if( !is_ready )
			return;

		base.LoadWait();

		// 大砲ボタンの有効化
		m_cannon_button_hit.enabled = FunctionReleaseManager.Instance.IsEnable(FunctionReleaseManager.eFunction.CANNON);

		// CollideのON/OFF切り替え
		m_cannon_button_hit.gameObject.SetActive( false );
		// Turning the object off and on again makes its components run OnDisable and OnEnable
		// after the collider's enabled flag has been set.
		m_cannon_button_hit.gameObject.SetActive( true );

		OptionButton.StartOpen();

		//クラス強化ボタンにバッジをつける
		//クラス強化で経験値が入る武器の一覧
		int count = 0;
		// The same count as PartyFooterMenuButton.UpdateBadgeCount: a count of zero hides the
		// badge, and a missing label child leaves the text unchanged.
		GameClass.WeaponParams[] weapons = ServerCache.GetHasWeapons();
		for (int i = 0; i < weapons.Length; i++)
		{
			if (weapons[i].canLevelUpExistMaterial)
			{
				count++;
			}
		}

		if (0 < count)
		{
			//個数が0より大きい場合は、バッジに個数を表示する
			m_class_power_up_badge.SetActive(true);
			Transform lbl = m_class_power_up_badge.transform.FindChild("Lbl1_Count");
			if (lbl)
			{
				UILabel label = lbl.GetComponent<UILabel>();
				if (label)
				{
					label.text = count.ToString();
				}
			}
		}
		else
		{
			//0以下だったら表示しない
			m_class_power_up_badge.SetActive(false);
		}
		// チュートリアル 編成メニュー ボタン
		if (!ServerCache.cacheGameData.tutorial.IsOnFlag(Tutorial.eFlags.EDIT_DECK))
		{
			UITutorialManager.Setup(Tutorial.eFlags.EDIT_DECK, 0);
		}
	}

	#endregion ////////////////////////////////////////////////////////////////////

	#region Event Method

	/**
	 * ' 編成 ' ボタンを押した時に呼ばれる
	 */
	public void OnPressEdit()
	{
		// 編成シーンへ
		SoundUtil.PlaySE_PositiveButton();
		BootLoader.SceneBoot( BootLoader.Scenes.DeckEdit );
	}

	/**
	 * ' クラス強化 ' ボタンを押した時に呼ばれる
	 */
	public void OnPressClassPowerUp()
	{
		// クラス強化シーンへ
		SoundUtil.PlaySE_PositiveButton();
		BootLoader.SceneBoot( BootLoader.Scenes.ClassPowerUp );
	}
	/**
	 * ' クラス特殊強化 ' ボタンを押した時に呼ばれる
	 */
	public void OnPressClassSpecialPowerUp()
	{
		// クラス特殊強化シーンへ
		SoundUtil.PlaySE_PositiveButton();
		BootLoader.SceneBoot( BootLoader.Scenes.ClassSpecialPowerUp );
	}

	/**
	 * ' ヒーロー強化 ' ボタンを押した時に呼ばれる
	 */
	public void OnPressHeroPowerUp()
	{
		// ヒーローパワーアップシーンへ
		SoundUtil.PlaySE_PositiveButton();
		BootLoader.SceneBoot( BootLoader.Scenes.HeroPowerUp );
	}


	/**
	 * ' 大砲ドック ' ボタンを押した時に呼ばれます.
	 */
	
	public void OnPressCannonDocButton()
	{
		SoundUtil.PlaySE_PositiveButton();
		
		BootLoader.SceneBoot( BootLoader.Scenes.CannonDock );
	}

	/**
	 * ' アイテム売却 ' ボタンを押した時に呼ばれる
	 */
	public void OnPressItemSale()
	{
		// アイテム売却シーンへ
		SoundUtil.PlaySE_PositiveButton();
		BootLoader.SceneBoot( BootLoader.Scenes.ItemSale );
	}

	/** 戻るボタンを通知された */
	public override bool OnPushBackButton()
	{
		// 準備状態以外では受け付けない
		if( m_state != eState.STANDBY )
			return false;

		// フェードシーン中なら受け付けない
		if (BlinderPanel.instance != null && BlinderPanel.instance.IsFade() == true) {
			// Returning false reports the back press as not handled.
			return false;
		}

		SoundUtil.PlaySE_NegativeButton();

		// ワールドマップへ戻る
		BootLoader.SceneBoot( BootLoader.Scenes.WorldMap );

		// True tells the caller the back press was handled.
		return true;
	}

	#endregion ////////////////////////////////////////////////////////////////////

	#region Network

	private IEnumerator ReqWeaponMaterialDatas()
	{
		ServerManager.GetWeaponLevelupMaterial inst = ServerManagerSingleton<ServerManager.GetWeaponLevelupMaterial>.instance;

		inst.Request();

		// Polls once per frame until the request finishes.
		while( !inst.IsFinished() ) {
			yield return null;
		}

		if( inst.isSuccess ) {
			// Applies the response first, then sets the ready flag so LoadWait continues.
			inst.Reflection();
			is_ready = true;
		}
		else {
			// On failure is_ready stays false, so LoadWait keeps waiting; the retry button starts
			// this coroutine again, and the abort button has no action here.
			ServerErrorManager.Setup(
				inst.GetErrorData(),
				ServerErrorManager.eButtonType.RETRY,
				() => // リトライボタン
				{
					StartCoroutine( ReqWeaponMaterialDatas() );
				},
				null // 中断ボタン
			);
		}
	}

	#endregion ////////////////////////////////////////////////////////////////////
}
