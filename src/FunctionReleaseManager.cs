/*
 * Tracks which game features are unlocked, as one flag per eFunction value held in a shared
 * instance. Refresh rebuilds every flag from a GameDatas snapshot. It first resets all flags to
 * false, then turns some on unconditionally and others when a given world-map stage is cleared on
 * NORMAL. The menu header, menu footer and friend-select flags come on when a tutorial flag is
 * set. IsEnable only reads these flags, so before the first Refresh every query returns false.
 */
using System.Collections.Generic;
using GameClass;

public class FunctionReleaseManager
{
	//メンバ変数
	private static FunctionReleaseManager m_instance = null;			//シングルトンのため実体保存用
	/// <summary>
	/// After Refresh this holds exactly one entry per eFunction value below MAX.
	/// </summary>
	private Dictionary<eFunction, bool> m_flags = new Dictionary<eFunction, bool>();

	//enum
	public enum eFunction
	{
		MENU_HEADER = 0,			//メニューヘッダ;
		MENU_FOOTER,				//メニューフッタ;
		PATRY,						//パーティ;
		GACHA,						//ガチャ;
		TOWN,						//街;
		OTHER,						//その他;
		BATTLE_SELECT_FRIEND,		//クエストバトル選択の時の「フレンド呼文選択画面へ」;
		CANNON,						//大砲;
		QUEST_COUNTER,				//クエストカウンター;
		COIN,						//召喚ショップ;
		DAY,						//日替わり;
		/// <summary>
		/// MAX is a count, not a feature. Refresh loops up to it, so new features must be added
		/// above it.
		/// </summary>
		MAX
	};

	/// <summary>
	/// コンストラクタ。
	/// </summary>
	public FunctionReleaseManager()
	{
	}
	
	/// <summary>
	/// Instance
	/// </summary>
	public static FunctionReleaseManager Instance
	{
		get
		{
			if (m_instance == null)
			{
				// The instance is created on first access. The public constructor can still make
				// separate instances that do not share these flags.
				m_instance = new FunctionReleaseManager();
			}
			return m_instance;
		}
	}

	/// <summary>
	/// 最新のゲームデータを元にフラグを更新する
	/// </summary>
	public void Refresh(GameDatas _game_data)
	{
		//初期化
		m_flags.Clear();
		// Clear must come first, because Add throws on a duplicate key when Refresh is called
		// again.
		for(int i = 0; i < (int)eFunction.MAX; i++)
		{
			m_flags.Add((eFunction)i, false);
		}

		//==================================================
		//メニュー関連
		//==================================================
		//最初は表示させる
		m_flags[eFunction.GACHA] = true;
		m_flags[eFunction.PATRY] = true;
		m_flags[eFunction.OTHER] = true;

		//==================================================
		//クエスト関連
		//==================================================
		//クエストカウンター
		if(_game_data.worldMapQuestInfo.stages != null)
		{
			// Array.Find returns null when no stage has this id, and the check below treats that
			// as locked. If stage 206 is absent or uncleared on NORMAL, QUEST_COUNTER stays false.
			Stage stage = System.Array.Find(_game_data.worldMapQuestInfo.stages, (Stage s) => { return(s.id == 206); });

			if(stage != null && stage.IsCleared(Quest.eBattleDifficultyMode.NORMAL) == true)
			{
				m_flags[eFunction.QUEST_COUNTER] = true;
			}
		}

		//==================================================
		//大砲関連
		//==================================================
		//召喚ショップ
		if(_game_data.worldMapQuestInfo.stages != null)
		{
			Stage stage = System.Array.Find(_game_data.worldMapQuestInfo.stages, (Stage s) => { return(s.id == 209); });

			if(stage != null && stage.IsCleared(Quest.eBattleDifficultyMode.NORMAL) == true)
			{
				m_flags[eFunction.COIN] = true;
			}
		}

		//日替わり
		if(_game_data.worldMapQuestInfo.stages != null)
		{
			Stage stage = System.Array.Find(_game_data.worldMapQuestInfo.stages, (Stage s) => { return(s.id == 207); });

			if(stage != null && stage.IsCleared(Quest.eBattleDifficultyMode.NORMAL) == true)
			{
				m_flags[eFunction.DAY] = true;
			}
		}

		//==================================================
		//街関連
		//==================================================
		//宿屋
		if(_game_data.worldMapQuestInfo.stages != null)
		{
			Stage stage = System.Array.Find(_game_data.worldMapQuestInfo.stages, (Stage s) => { return(s.id == 204); });

			if(stage != null && stage.IsCleared(Quest.eBattleDifficultyMode.NORMAL) == true)
			{
				m_flags[eFunction.TOWN] = true;
			}
		}

		//==================================================
		//その他
		//==================================================
		//大砲をアンロック
		m_flags[eFunction.CANNON] = true;

		//==================================================
		//TUTORIAL
		//==================================================
		//フレンドを呪文から探す
		if(_game_data.tutorial.IsOnFlag(Tutorial.eFlags.BATTLE_DESC1) == true)
		{
			// All three tutorial-gated features use the same BATTLE_DESC1 flag, so they unlock
			// together.
			m_flags[eFunction.BATTLE_SELECT_FRIEND] = true;
		}
		//メニューヘッダ
		if(_game_data.tutorial.IsOnFlag(Tutorial.eFlags.BATTLE_DESC1) == true)
		{
			m_flags[eFunction.MENU_HEADER] = true;
		}
		//メニューフッタ
		if(_game_data.tutorial.IsOnFlag(Tutorial.eFlags.BATTLE_DESC1) == true)
		{
			m_flags[eFunction.MENU_FOOTER] = true;
		}
	}

	/// <summary>
	/// 機能が動く状態かを返す
	/// </summary>
	public bool IsEnable(eFunction _function)
	{
		//念のため
		if(m_flags.ContainsKey(_function) == false)
		{
			// This happens before the first Refresh, or for MAX itself, which the loop never adds.
			return(false);
		}

		return(m_flags[_function]);
	}	
}
