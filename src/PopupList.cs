using UnityEngine;
using System.Collections.Generic;

public class PopupList {
	public enum ePopup {
		STANDBY,            //待機
		
		//デッキ編集系
		SELECT_DECK,
		
		EDIT_DECK_SELECT,
		EDIT_DECK,
		EDIT_DECK_SOUL_SKILL,
		
		DECK_CONFIRMATION_HERO,     //武器　or 防具 
		DECK_CONFIRMATION_BEAST,    //相棒
		DECK_LEADER_SELECT,
		
		//情報
		INFO_HERO,                  //武器 or 防具
		INFO_FRIEND_HERO,           //フレンドの武器 or 防具
		INFO_BEAST,                 //相棒
		
		INFO_ITEM,
		INFO_ENEMY,
		INFO_BOSS,
		
		
		//アイテム
		ITEM_SALE,      //売却選択画面
		ITEM_WARNING,   //警告
		ITEM_SELL_CONFIRM,   //売却決定確認
		
		
		//変更確認
		CONTENTS_CHANGE,//コンテンツ変更
		
		//ソート
		SORT_WEAPON,//武器ソート
		SORT_BEAST,//相棒ソート
		SORT_HERO,//防具ソート
		
		SORT_ITEM,//アイテムソート
		
		
		//指定
		DESIGNATION_CANNON_HERO,//砲台指定
		DESIGNATION_GROUND_HERO,//地上指定
		DESIGNATION_HERO,//空上指定
		
		
		//強化
		HERO_REINFORCE_SELECT,  //強化ベース武器/防具選択
		REINFORCE_ITEM_SELECT,  //強化素材選択
		REINFORCE_CONFIRM,      //強化確認
		REINFORCE_EFFECT,       //強化演出
		REINFORCE_COMPLETE,     //強化完了
		
		REINFORCE_QUEST_LIST,	//クエスト一覧
		
		
		//進化
		EVOLUTION_CONFIRM, //進化確認
		EVOLUTION_EFFECT, //進化演出
		EVOLUTION_COMPLETE, //進化完了

		
		//コスト・パラメータ強化確認
		COST_PARAM_SELECT, //コスト・パラメータ選択
		COST_CONFIRM, //コスト・パラメータ確認
		COST_EFFECT,    //演出
		COST_COMPLETE, //コスト・パラメータ完了
		
		
		//オプション
		OPTION_INFO,        //オプション情報
		OPTION_CONFIRM,     //オプション強化確認
		OPTION_WARNING,    //警告[強化素材が足りない]
		OPTION_EFFECT,      //オプション演出
		OPTION_COMPLETE,    //オプション完了
		
		OPTION_LIST,    //オプション一覧
		
		
		//相棒強化完了
		BEAST_REINFORCE_CONFIRM,
		BEAST_REINFORCE_EFECT,
		BEAST_REINFORCE_COMPLETE,
		
		
		//砲台強化
		CANNON_REINFORCE_CONFIRM,
		CANNON_REINFORCE_EFFECT,
		CANNON_REINFORCE_COMPLETE,



		
		//ホーム
		HOME_GAME_INFORMATION,//ゲーム内お知らせ
		
		HOME_MISSION_LIST, //ミッション
		

		//プレゼントボックス
		HOME_PRESENT_BOX,
		HOME_PRESENT_CONFIRMATION,//受取確認
		HOME_PRESENT_ALL_ACCEPT,//全て受け取る
		
		//ガチャ
		CAPSULE_SHOP_CONFIRM,
		CAPSULE_SHOP_COMPLETE,
		

		//プロフィール
		PROFILE_CHANGE_ICON,//アイコン変更
		PROFILE_CHANGE_LEADER,//リーダー変更
		PROFILE_CHANGE_NAME,//名前変更
		PROFILE_PURCHASE_HISTORY,//購入履歴
		
		
		//フレンド
		FRIEND_FOLLOW,
		FRIEND_FOLLOW_REMOVE,
		FRIEND_FOLLOWER_REMOVE,
		FRIEND_FOLLOW_MUTUAL,
		
		
		//ヘルプ
		HELP_TOP,
		HELP_CONTENT,
		HELP_INQUIRY,//問い合わせ
		HELP_TEXT_LIST,//テキストリスト
		
		//バトル
		BATTLE_SELECT_QUEST,    //クエスト情報Detail
		BATTLE_SELECT_FRIEND,   //フレンド選択Detail
		BATTLE_RESULT_CONTINUE, //コンテニュー
		BATTLE_RESULT_USER_RANK_UP,         //ユーザーランクアップ
		BATTLE_RESULT_FIRST_CLEAR,          //初回クリア報酬
		BATTLE_RESULT_FOLLOW,           //リザルトでのフォロー
		
		//共通
		COMMON_OVERFLOW_WANING,         //所持数超過警告ポップアップ
		COMMON_REWARD_RECIEVE,          //受け取りポップアップ
		
		//その他
		OTHER_CONFIG,//コンフィグ
		TERMS_OF_SERVICE,//利用規約
		
		//ショップなど
		SHOP_ORB,
		
		//汎用
		COMMON_WINDOW,
		COMMON_SCROLL_WINDOW,

		COMMON_RECOVER_STAMINA,

		SERVER_ERROR_WINDOW,
		}

	/// <summary>
	/// A pending request; STANDBY means nothing waits to be opened.
	/// </summary>
	private ePopup m_popup = ePopup.STANDBY;	//開くポップアップ指定
	/// <summary>
	/// Cleared after opening, so a later Open(popup, event) call does not reuse the last argument
	/// passed through the three-argument overload.
	/// </summary>
	private object m_arg = null;			//開くポップアップにセットする物
	private EventDelegate m_event = null;	//開くポップアップにセットするイベント

	private GameObject m_active_popup = null;					//現在開いているポップアップ
	private Dictionary<ePopup, PopupController> m_list = null;	//ポップアップリスト

	public PopupList(Dictionary<ePopup, PopupController> _list){
		this.m_list = _list;
	}

	//ポップアップ取得
	public PopupController popup{
		get{
			// Throws when no popup is open, since m_active_popup is then null; check isOpen first.
			return this.m_active_popup.GetComponent<PopupController>();
		}
	}

	//ポップアップ開閉状態
	public bool isOpen{
		get{
			return this.m_active_popup != null;
		}
	}

	//ポップアップ開放
	//_popup : 開きたいポップアップ
	//_arg   : インスタンス化したポップアップにセットする情報
	//_event : ポップアップが消える時に発動するイベント
	public void Open(ePopup _popup, object _arg = null, EventDelegate _event = null){
		Debug.Log("Open Popup " + _popup + " " + _arg + " " + _event + "\n" + System.Environment.StackTrace);

		this.m_arg = _arg;
		this.Open(_popup, _event);
	}
	
	//ポップアップ開放
	//_popup : 開きたいポップアップ
	//_event : ポップアップが消える時に発動するイベント
	public void Open(ePopup _popup, EventDelegate _event){
		this.m_popup = _popup;
		this.m_event = _event;
		// An unregistered popup is only logged; the request stays set, and Update skips it until a
		// registered one replaces it.
		if(!this.m_list.ContainsKey(this.m_popup)){
			Debug.LogError(this.m_popup + "はポップアップリストに登録されていません");
		}
		this.Update();		//ここでポップアップを開放するのは、何かしらの原因でシーンの外で
		//ポップアップの開放処理を呼び出した際に開放できなかったことがあればUpdateからの開放
		//予約が出来ちゃう
	}

	/// <summary>
	/// Opens the pending popup only when none is active, so a request made while another popup is
	/// open waits until m_active_popup becomes null.
	/// </summary>
	public void Update(){
		if(this.m_popup != ePopup.STANDBY &&			//ポップアップ開放リクエストがある
			this.m_active_popup == null &&				//かつ、ポップアップが開かれていないとき
			this.m_list.ContainsKey(this.m_popup)){		//かつ、ポップアップリストに登録されているとき

			//ポップアップ全部インスタンスを作っちゃよくないので、
			//選ばれたものだけ普段は非アクティブな子供に(コンポーネントは非アクティブ状態でも取得できる状態)インスタンス化する

			
			//ポップアップを開く
			this.m_active_popup = this.m_list[this.m_popup].OpenByChildAndGetInstance();
			
			if(this.m_arg != null){
				this.m_active_popup.GetComponent<PopupController>().SetData(this.m_arg);
			}
			
			if(this.m_event != null){
				this.m_active_popup.GetComponent<PopupController>().SetEvent(this.m_event);
			}
			
			// Resetting the request here keeps later Update calls from opening the same popup
			// again.
			this.m_popup = ePopup.STANDBY;		//ポップアップ開放リクエスト終了
			this.m_arg = null;
		}
	}
}
