/*
 * Builds the quest counter popup's rank buttons for one stage. SetData takes the stage as its
 * argument and rejects any stage whose category is not the quest counter. Otherwise it clears both
 * grids and asks WorldMapQuestCounterDataGetter for the enabled quests of each configured rank,
 * dropping ranks that have none. The number of surviving ranks selects the compact or regular grid
 * and button template. Each clone gets its guard rank range written into its label, and a
 * QuestCouterItem is initialised with the stage, its quests and its background sprites. Update
 * keeps the banner positioned while the popup is opening.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// クエストカウンターターポップアップ
/// </summary>
public class PopupQuestCounter : PopupController
{
	// クエストカウンターターボタンアイテム用のデータ
	[System.Serializable]
	private struct QuestCounterItemData
	{
		[Tooltip("そのアイテムに入れるクエストランク")]
		public int questRank;

		[Tooltip("ガードランクの開始表記")]
		public int beginGuardRank;

		[Tooltip("ガードランクの終了表記")]
		public int endGuardRank;

		[Tooltip("背景として表示するスプライト名(左)")]
		public string bgSpriteNameL;

		[Tooltip("背景として表示するスプライト名(右)")]
		public string bgSpriteNameR;
	}

	// 要素グリッド情報
	[SerializeField]
	private UIGrid grid;

	// 要素グリッド情報(要素数5以下で使用する)
	[SerializeField]
	private UIGrid gridUnder5;

	// 要素の元にするボタン
	[SerializeField]
	private GameObject srcButton;

	// 要素の元にするボタン(要素数5以下で使用する)
	[SerializeField]
	private GameObject srcButtonUnder5;

	// 要素を作る為のデータ
	[SerializeField]
	private List<QuestCounterItemData> questCounterItemData;

	[SerializeField]
	private Banner banner;

	// 選択したステージ情報
	private GameClass.Stage stage;

	// 生成した要素のリスト
	private List<QuestCouterItem> questCounterItemList;

	protected override void Awake()
	{
		base.Awake();

		// The banner is initialised in Awake so that it is ready before Update first calls
		// ResetBannerPos.
		banner.Init();
	}

	public override void SetData(object _arg)
	{
		base.SetData(_arg);

		this.stage = (GameClass.Stage)_arg;

		// On a wrong category the method logs and returns, leaving any buttons from an earlier
		// call in place.
		if (this.stage.category != GameClass.Stage.eCategory.QUEST_COUNTER)
		{
			Debug.LogError("指定されたステージのカテゴリがクエストカウンターではありません。id:" + this.stage.id);

			return;
		}

		// Old buttons are removed so that a repeated SetData does not stack them; Unity defers
		// Destroy until the end of the frame.
		foreach (var child in this.gridUnder5.GetChildList())
		{
			Destroy(child.gameObject);
		}

		foreach (var child in this.grid.GetChildList())
		{
			Destroy(child.gameObject);
		}

		// The list is replaced on every successful call and holds only the buttons built by that
		// call.
		this.questCounterItemList = new List<QuestCouterItem>();

		// 表示する要素と対応するクエストを作る
		var itemDatas = new Dictionary<PopupQuestCounter.QuestCounterItemData, List<GameClass.Quest>>();
		foreach (var data in this.questCounterItemData)
		{
			var quests = WorldMapQuestCounterDataGetter.GetEnableQuestByRank(data.questRank, this.stage);

			// A rank with no enabled quest gets no button and does not count toward the threshold
			// of five.
			if (quests.Count == 0)
			{
				continue;
			}

			// Configured entries must differ in at least one field, because the struct is the
			// dictionary key and Add throws on an equal key.
			itemDatas.Add(data, quests);
		}

		// 要素数に応じて使うグリッドやボタンの元を切り替える
		// ボタンの数が５個以下の場合は、レイアウトを調整したものを採用する
		UIGrid targetgrid;
		GameObject dimension;

		// For example, five ranks with quests use gridUnder5 and srcButtonUnder5, while six use
		// grid and srcButton. Only the unused grid's parent is deactivated here.
		if (itemDatas.Count <= 5)
		{
			targetgrid = this.gridUnder5;
			dimension = this.srcButtonUnder5;
			this.grid.transform.parent.gameObject.SetActive(false);
		}
		else
		{
			targetgrid = this.grid;
			dimension = this.srcButton;
			this.gridUnder5.transform.parent.gameObject.SetActive(false);
		}

		foreach(var itemData in itemDatas)
		{
			// 初期化
			GameObject go = Instantiate(dimension) as GameObject;
			// The clone takes the template's active state, so it is switched on explicitly.
			go.SetActive(true);
			go.transform.parent = targetgrid.transform;

            UIButton button = go.GetComponent<UIButton>();
            UILabel uilabel = button.gameObject.GetComponentInChildren<UILabel>();
            // The template's label text serves as the format string: {0} receives the begin guard
            // rank and {1} the end guard rank, for example 1 and 10.
            uilabel.text = string.Format(uilabel.text, itemData.Key.beginGuardRank, itemData.Key.endGuardRank);

			QuestCouterItem item = go.GetComponent<QuestCouterItem>();

			item.Init(this, stage, itemData.Value, itemData.Key.bgSpriteNameL, itemData.Key.bgSpriteNameR);

			this.questCounterItemList.Add(item);
		}
	}

	public override void Update()
	{
		// オープン中はバナーの位置を更新
		if ( state == eState.OPENNNG ) {
			// The banner is repositioned every frame, but only while the state is OPENNNG, and
			// before the base Update runs.
			banner.ResetBannerPos();
		}
		 
		base.Update();
	}
}
