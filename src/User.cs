/*
 * Stores the player's account GUID, sound, push and review settings, and a resumable battle
 * snapshot as JSON text files under Application.persistentDataPath, and deletes them. Each save
 * builds a string-to-string dictionary, serializes it with MiniJSON and overwrites the whole file.
 * Each load deserializes the text to an IDictionary and parses the strings back into GameClass
 * fields. The account file goes through LocalSaveData, while the config and battle files use
 * System.IO.File directly. SaveBattleData writes the battle file, SaveResumeBattleEnable switches
 * it on or off, and LoadBattleSaveData reads it back and passes the restored difficulty to
 * WorldMapManager.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using MiniJSON;

public class User : MonoBehaviour {
	private const string FILE_NAME = "account.txt";
	private const string SCREEN_SHOT_FOLDER = "TownCamera";
	private const string DATA_NAME_GUID = "guid";

	private const string CONFIG_FILE_NAME = "config.txt";
	private const string CONFIG_BGM_VOL = "BgmVolume";
	private const string CONFIG_SE_VOL = "SeVolume";
	private const string CONFIG_VOICE_VOL = "VoiceVolume";
	private const string CONFIG_PUSH_QUEST = "PushQuest";
	private const string CONFIG_PUSH_EVENT = "PushEvent";
	private const string CONFIG_PUSH_TOWN = "PushTown";
	private const string APP_VERSION = "AppVersion";
	private const string CONFIG_REVIEW = "Review";
	private const string BATTLE_FILE_NAME = "battle.txt";
	private const string BATTLE_IS_ENABLE = "IsEnable";
	private const string BATTLE_CANNON_HP = "CannonHp";
	private const string BATTLE_WAVE = "Wave";
	private const string BATTLE_HELPER_UNIT = "BattleHelperUnit";
	private const string BATTLE_DROP_ITEMS = "BattleDropItems";
	private const string BATTLE_LAST_PLAY_DIFFICULTY = "BattleLastPlayDifficulty";
	private const string BATTLE_LAST_PLAY_WORLD_ID = "BattleLastPlayWorldId";
	private const string BATTLE_LAST_PLAY_STAGE_DATA_VERSION = "BattleLastPlayStageDataVersion";
	private const string BATTLE_IS_CLEARED = "BattleIsCleared";
	private const string BATTLE_MISSION_PLAY_TIME = "MissionPlayTime";
	private const string BATTLE_MISSION_CANNON_REMAIN_HP = "MissionCannonRemainHp";
	private const string BATTLE_MISSION_ENEMY_KILL_COUNT = "MissionEnemyKillCount";
	private const string BATTLE_MISSION_ENEMY_BOUND_COUNT = "MissionEnemyBoundCount";
	private const string BATTLE_MISSION_OCCUR_STATUS_CHANGE = "MissionOccurStatusChange";
	private const string BATTLE_MISSION_PLAYER_DEAD_COUNT = "MissionPlayerDeadCount";

	private const string BATTLE_MISSION_MAX_DAMAGE = "MissionMaxDamage";
	private const string BATTLE_MISSION_HAS_CHARGE_AIR = "MissionHasChargedAir";
	private const string BATTLE_MISSION_HAS_CANNON_STEPPED_BACK = "MissionHasCannonSteppedBack";
	private const string BATTLE_MISSION_HAS_USED_ARTS = "MissionHasUsedArts";
	/// <summary>
	/// The key text ends with a space. Save and load share this constant, so changing it would make
	/// files already on disk lose this flag.
	/// </summary>
	private const string BATTLE_MISSION_HAS_CHANGED_STATE_ABNORMALLY = "MissionHasChangedStateAbnormally ";

	/// <summary>
	/// Shared base folder for all four paths. The other m_*_path fields only hold the last path
	/// their property built.
	/// </summary>
	private string m_data_path = null;
	private string m_file_path = null;
	private string m_town_camera_folder_path = null;

	private string m_config_file_path = null;

	private string m_battle_file_path = null;

	/// <summary>
	/// Reading this property also resets m_data_path to persistentDataPath, which the config and
	/// battle paths then reuse.
	/// </summary>
	private string filePath {
		get {
			m_data_path = Application.persistentDataPath;
			m_file_path = string.Format ("{0}/{1}", m_data_path, FILE_NAME);
			return m_file_path;
		}
	}

	private string townCameraFolderPath {
		get {
			m_data_path = Application.persistentDataPath;
			m_town_camera_folder_path = string.Format ("{0}/{1}", m_data_path, SCREEN_SHOT_FOLDER);
			return m_town_camera_folder_path;
		}
	}

	/// <summary>
	/// Unlike filePath, this does not refresh m_data_path. It relies on Awake or another getter
	/// having set it first; while it is still null, string.Format inserts an empty string and the
	/// result is "/config.txt".
	/// </summary>
	private string configFilePath {
		get {
			m_config_file_path = string.Format ("{0}/{1}", m_data_path, CONFIG_FILE_NAME);
			return m_config_file_path;
		}
	}

	/// <summary>
	/// Same rule as configFilePath: the result is only under persistentDataPath once m_data_path
	/// has been set.
	/// </summary>
	private string battleFilePath {
		get {
			m_battle_file_path = string.Format ("{0}/{1}", m_data_path, BATTLE_FILE_NAME);
			return m_battle_file_path;
		}
	}

	/// <summary>
	/// Runs before the config and battle path properties are normally used, so they resolve under
	/// persistentDataPath.
	/// </summary>
	private void Awake() {
		m_data_path = Application.persistentDataPath;
	}

	// GUIDファイルを生成
	public void CreateAccountFile( string guid ) {
		// 仮でjsonに含めておく
		Dictionary<string, string> saveDataDict = new Dictionary<string, string>();
		// The file then holds a single-key object, for example {"guid":"abc"} for guid "abc".
		saveDataDict[DATA_NAME_GUID] = guid;
		string json_text = Json.Serialize(saveDataDict);
		LocalSaveData.WriteFile(FILE_NAME, json_text, Application.persistentDataPath);
	}

	// GUIDファイルを取得
	public string GetGuidByAccountFile() {
		string json_text = LocalSaveData.ReadFile(FILE_NAME, Application.persistentDataPath);
		// A missing or empty account file gives null rather than an exception.
		if ( !string.IsNullOrEmpty(json_text) ) {
			var obj = (Json.Deserialize ( json_text ) as IDictionary);
			// If the key is absent the method falls through and returns null. If the key is
			// present with an empty value, it returns "".
			if ( obj.Contains(DATA_NAME_GUID) == true ) {
				return obj[ DATA_NAME_GUID ].ToString();
			}
		}
		return null;
	}

	/// <summary>
	/// Saves to disk before returning, so the returned object already matches config.txt.
	/// </summary>
	public GameClass.ConfigData CreateConfigData( float _bgm_vol, float _se_vol, float _voice_vol, bool _push_quest, bool _push_event, bool _push_town, bool _review, int _app_version = 0 ) {
		GameClass.ConfigData _create_config = new GameClass.ConfigData ();
		_create_config.bgm_volume = _bgm_vol;
		_create_config.se_volume = _se_vol;
		_create_config.voice_volume = _voice_vol;
		_create_config.push_quest_flag = _push_quest;
		_create_config.push_event_flag = _push_event;
		_create_config.push_town_flag = _push_town;
		_create_config.app_version = _app_version;
		_create_config.reviewed_flag = _review;

		SaveConfigData (_create_config);

		return _create_config;
	}

	public GameClass.ConfigData LoadConfigData() {
		GameClass.ConfigData _load_config = null;
		// Without a config file this returns null, and the caller must create the settings, for
		// example through CreateConfigData.
		if (System.IO.File.Exists(configFilePath)) {
			var _file_obj = (Json.Deserialize (System.IO.File.ReadAllText(configFilePath)) as IDictionary);
			_load_config = new GameClass.ConfigData ();
			// Each missing key falls back to a default: volumes 1.0, push flags true, app version
			// 0, reviewed true. For example, a file holding only {"BgmVolume":"0.5"} loads with
			// BGM 0.5 and every other setting at its default.
			_load_config.bgm_volume = _file_obj.Contains(CONFIG_BGM_VOL) ? float.Parse(_file_obj[CONFIG_BGM_VOL].ToString()) : 1.0f;
			_load_config.se_volume = _file_obj.Contains(CONFIG_SE_VOL) ? float.Parse(_file_obj[CONFIG_SE_VOL].ToString()) : 1.0f;
			_load_config.voice_volume = _file_obj.Contains(CONFIG_VOICE_VOL) ? float.Parse(_file_obj[CONFIG_VOICE_VOL].ToString()) : 1.0f; ;
			_load_config.push_quest_flag = _file_obj.Contains(CONFIG_PUSH_QUEST) ? bool.Parse (_file_obj[CONFIG_PUSH_QUEST].ToString()) : true;
			_load_config.push_event_flag = _file_obj.Contains(CONFIG_PUSH_EVENT) ? bool.Parse (_file_obj[CONFIG_PUSH_EVENT].ToString()) : true;
			_load_config.push_town_flag = _file_obj.Contains(CONFIG_PUSH_TOWN) ? bool.Parse (_file_obj[CONFIG_PUSH_TOWN].ToString()) : true;
			_load_config.app_version = _file_obj.Contains(APP_VERSION) ? int.Parse (_file_obj[APP_VERSION].ToString()) : 0;
			_load_config.reviewed_flag = _file_obj.Contains(CONFIG_REVIEW) ? bool.Parse (_file_obj[CONFIG_REVIEW].ToString()) : true;
		}
		return _load_config;
	}

	public void SaveConfigData(GameClass.ConfigData _set_config) {
		Dictionary<string, string> saveDataDict = new Dictionary<string, string>();
		// Every value is stored as a string. Bools become "True" or "False", which bool.Parse
		// reads back case-insensitively in LoadConfigData.
		saveDataDict[CONFIG_BGM_VOL] = _set_config.bgm_volume.ToString();
		saveDataDict[CONFIG_SE_VOL] = _set_config.se_volume.ToString();
		saveDataDict[CONFIG_VOICE_VOL] = _set_config.voice_volume.ToString();
		saveDataDict[CONFIG_PUSH_QUEST] = _set_config.push_quest_flag.ToString();
		saveDataDict[CONFIG_PUSH_EVENT] = _set_config.push_event_flag.ToString();
		saveDataDict[CONFIG_PUSH_TOWN] = _set_config.push_town_flag.ToString();
		saveDataDict[APP_VERSION] = _set_config.app_version.ToString();
		saveDataDict[CONFIG_REVIEW] = _set_config.reviewed_flag.ToString();

		string json_text = Json.Serialize(saveDataDict);


		File.WriteAllText (configFilePath, json_text);
	}
	public GameClass.BattleSaveData LoadBattleSaveData() {
		GameClass.BattleSaveData _load_battle = null;
		// Without a battle file the result is null, meaning there is no battle to resume.
		if ( File.Exists(battleFilePath) ) {
			var _file_obj = (Json.Deserialize( File.ReadAllText(battleFilePath) ) as IDictionary);

			_load_battle = new GameClass.BattleSaveData ();

			// IsEnable must be present. When it is "false", only is_battle_enable is set and every
			// other field keeps its default.
			_load_battle.is_battle_enable = bool.Parse ( _file_obj[BATTLE_IS_ENABLE].ToString() );
			
			if(_load_battle.is_battle_enable){
				// These keys are read without a null check: SaveBattleData writes them all and
				// SaveResumeBattleEnable keeps them.
				_load_battle.cannon_hp = (int)float.Parse ( _file_obj[BATTLE_CANNON_HP].ToString() );
				// Cannon HP is saved from a float and truncated on load: "37.5" loads as 37.
				_load_battle.wave = int.Parse ( _file_obj[BATTLE_WAVE].ToString() );
				// Through the non-generic IDictionary interface a missing key yields null, so
				// these checks let loading continue when an optional key is absent.
				if(_file_obj[BATTLE_HELPER_UNIT] != null){
					_load_battle.helper_unit = MiniJsonWrapper.ToObject<GameClass.BattleHelperUnit>(_file_obj[BATTLE_HELPER_UNIT].ToString());
				}
				if(_file_obj[BATTLE_DROP_ITEMS] != null){
					var _drop_item_resume_data = MiniJsonWrapper.ToObject<BattleDropItemData.ResumeData>(_file_obj[BATTLE_DROP_ITEMS].ToString());
					_load_battle.drop_item_data = new BattleDropItemData();
					_load_battle.drop_item_data.SetResumeData(_drop_item_resume_data);
				}
				_load_battle.world_id = int.Parse ( _file_obj[BATTLE_LAST_PLAY_WORLD_ID].ToString() );
				_load_battle.difficulty = int.Parse ( _file_obj[BATTLE_LAST_PLAY_DIFFICULTY].ToString() );
				_load_battle.stage_data_version = int.Parse ( _file_obj[BATTLE_LAST_PLAY_STAGE_DATA_VERSION].ToString() );
				// The cleared state is saved as 1 or 0 and loaded back as an int, not a bool.
				if(_file_obj[BATTLE_IS_CLEARED] != null){
					_load_battle.is_cleared = int.Parse ( _file_obj[BATTLE_IS_CLEARED].ToString() );
				}
				// Loading has a side effect: WorldMapManager receives the restored difficulty even
				// if the caller then discards the result.
				var _difficulty = (int)_load_battle.difficulty;
				WorldMapManager.OnLoadBattleSaveData((GameClass.Quest.eBattleDifficultyMode)_difficulty);

				//ミッションの情報を復帰させる
				_load_battle.play_time = float.Parse ( _file_obj[BATTLE_MISSION_PLAY_TIME].ToString() );
				_load_battle.enemy_kill_count = MiniJsonWrapper.ToObject<BattleActionChecker.Measurement.ResumeData>( _file_obj[BATTLE_MISSION_ENEMY_KILL_COUNT].ToString() );
				_load_battle.enemy_bound_count = MiniJsonWrapper.ToObject<BattleActionChecker.Measurement.ResumeData>( _file_obj[BATTLE_MISSION_ENEMY_BOUND_COUNT].ToString() );
				_load_battle.occur_status_change = MiniJsonWrapper.ToObject<BattleActionChecker.OccurStatusChange.ResumeData>( _file_obj[BATTLE_MISSION_OCCUR_STATUS_CHANGE].ToString() );
				if(_file_obj[BATTLE_MISSION_PLAYER_DEAD_COUNT] != null) {
					_load_battle.player_dead_count = MiniJsonWrapper.ToObject<BattleActionChecker.Measurement.ResumeData>(_file_obj[BATTLE_MISSION_PLAYER_DEAD_COUNT].ToString());
				}
				if(_file_obj[BATTLE_MISSION_MAX_DAMAGE] != null){
					_load_battle.max_damage = float.Parse ( _file_obj[BATTLE_MISSION_MAX_DAMAGE].ToString() );
				}
				if(_file_obj[BATTLE_MISSION_HAS_CHARGE_AIR] != null){
					_load_battle.has_charged_air = bool.Parse ( _file_obj[BATTLE_MISSION_HAS_CHARGE_AIR].ToString() );
				}
				if(_file_obj[BATTLE_MISSION_HAS_CANNON_STEPPED_BACK] != null){
					_load_battle.has_cannon_stepped_back = bool.Parse ( _file_obj[BATTLE_MISSION_HAS_CANNON_STEPPED_BACK].ToString() );
				}
				if(_file_obj[BATTLE_MISSION_HAS_USED_ARTS] != null){
					_load_battle.has_used_arts = bool.Parse ( _file_obj[BATTLE_MISSION_HAS_USED_ARTS].ToString() );
				}
				if(_file_obj[BATTLE_MISSION_HAS_CHANGED_STATE_ABNORMALLY] != null){
					_load_battle.has_changed_state_abnormally = bool.Parse ( _file_obj[BATTLE_MISSION_HAS_CHANGED_STATE_ABNORMALLY].ToString() );
				}
			 }
		}
		return _load_battle;
	}
	/// <summary>
	/// Rewrites the whole file and always sets IsEnable to "true". _drop_item_data must not be
	/// null, because GetResumeData is called on it. Difficulty, world (0 for a weapon quest) and stage
	/// version come from WorldMapManager, WorldMapSelectQuest and ServerCache.
	/// </summary>
	public void SaveBattleData(float _cannon_hp, int _wave,GameClass.BattleHelperUnit _help_unit, BattleDropItemData _drop_item_data, bool _is_cleared = false) {
		Dictionary<string, string> saveDataDict = new Dictionary<string, string>();
		saveDataDict[BATTLE_IS_ENABLE] = "true";
		saveDataDict[BATTLE_CANNON_HP] = _cannon_hp.ToString();
		saveDataDict[BATTLE_WAVE] = _wave.ToString();
		saveDataDict[BATTLE_HELPER_UNIT] = MiniJsonWrapper.ToJson(_help_unit);
		saveDataDict[BATTLE_DROP_ITEMS] = MiniJsonWrapper.ToJson(_drop_item_data.GetResumeData());
		saveDataDict[BATTLE_LAST_PLAY_DIFFICULTY] = ((int)WorldMapManager.difficulty).ToString();
		saveDataDict[BATTLE_LAST_PLAY_WORLD_ID] = (WorldMapSelectQuest.data != null ? WorldMapSelectQuest.data.world_id : 0).ToString();
		saveDataDict[BATTLE_LAST_PLAY_STAGE_DATA_VERSION] = ServerCache.cacheGameData.worldMapQuestInfo.stage_datas_version.ToString();
		saveDataDict[BATTLE_IS_CLEARED] = (_is_cleared?1:0).ToString();
		//ミッションの情報を保存する
		if (BattleActionManager.instance != null) {
			saveDataDict [BATTLE_MISSION_PLAY_TIME] = BattleActionManager.playTime.resumePlayTime.ToString ();
			saveDataDict [BATTLE_MISSION_MAX_DAMAGE] = BattleActionManager.maxDamage.ToString ();
			saveDataDict [BATTLE_MISSION_HAS_CHARGE_AIR] = BattleActionManager.hasChargedAir.ToString ();
			saveDataDict [BATTLE_MISSION_HAS_CANNON_STEPPED_BACK] = BattleActionManager.hasCannonSteppedBack.ToString ();
			saveDataDict [BATTLE_MISSION_HAS_USED_ARTS] = BattleActionManager.hasUsedArts.ToString ();
			saveDataDict [BATTLE_MISSION_HAS_CHANGED_STATE_ABNORMALLY] = BattleActionManager.hasChangedStateAbnormally.ToString ();

			saveDataDict [BATTLE_MISSION_ENEMY_KILL_COUNT] = MiniJsonWrapper.ToJson (BattleActionManager.enemyKillCount.resumeData);
			saveDataDict [BATTLE_MISSION_ENEMY_BOUND_COUNT] = MiniJsonWrapper.ToJson (BattleActionManager.enemyBoundCount.resumeData);
			saveDataDict [BATTLE_MISSION_OCCUR_STATUS_CHANGE] = MiniJsonWrapper.ToJson (BattleActionManager.occurStatusChange.resumeData);
			saveDataDict [BATTLE_MISSION_PLAYER_DEAD_COUNT] = MiniJsonWrapper.ToJson (BattleActionManager.playerDeadCount.resumeData);
		} else {
			saveDataDict [BATTLE_MISSION_PLAY_TIME] = "0";
			saveDataDict [BATTLE_MISSION_MAX_DAMAGE] = "0";
			saveDataDict [BATTLE_MISSION_HAS_CHARGE_AIR] = false.ToString();
			saveDataDict [BATTLE_MISSION_HAS_CANNON_STEPPED_BACK] = false.ToString();
			saveDataDict [BATTLE_MISSION_HAS_USED_ARTS] = false.ToString();
			saveDataDict [BATTLE_MISSION_HAS_CHANGED_STATE_ABNORMALLY] = false.ToString();

			saveDataDict [BATTLE_MISSION_ENEMY_KILL_COUNT] = MiniJsonWrapper.ToJson (new BattleActionChecker.EnemyKillCount().resumeData);
			saveDataDict [BATTLE_MISSION_ENEMY_BOUND_COUNT] = MiniJsonWrapper.ToJson (new BattleActionChecker.EnemyBoundCount().resumeData);
			saveDataDict [BATTLE_MISSION_OCCUR_STATUS_CHANGE] = MiniJsonWrapper.ToJson (new BattleActionChecker.OccurStatusChange().resumeData);
			saveDataDict [BATTLE_MISSION_PLAYER_DEAD_COUNT] = MiniJsonWrapper.ToJson (new BattleActionChecker.PlayerDeadCount().resumeData);
		}
		string json_text = Json.Serialize(saveDataDict);
		// Overwrites the whole file, so keys from an earlier save are never kept.
		File.WriteAllText (battleFilePath, json_text);
	}

	/// <summary>
	/// Sets only IsEnable in the battle file and keeps the battle saved in it. Passing false loads
	/// back as an inactive battle; passing true makes the saved battle resumable again.
	/// </summary>
	public void SaveResumeBattleEnable(bool _is_enable) {
		// A missing file or text that does not parse to an object falls back to an empty
		// dictionary, and the written file then holds only IsEnable. Otherwise every existing key
		// is written back unchanged, nested JSON strings included.
		IDictionary saveDataDict = Json.Deserialize(File.Exists(battleFilePath) ? File.ReadAllText(battleFilePath) : null) as IDictionary ?? new Dictionary<string, string>();
		saveDataDict[BATTLE_IS_ENABLE] = _is_enable ? "true" : "false";
		string json_text = Json.Serialize(saveDataDict);
		File.WriteAllText (battleFilePath, json_text);
	}

	public void DeleteSaveFile() {
		// The account file is overwritten with an empty GUID instead of being deleted.
		// GetGuidByAccountFile then returns "" rather than null, because the key is still present.
		CreateAccountFile (string.Empty);
		// File.Delete does nothing when the file is absent, so this step also succeeds after an
		// earlier delete.
		System.IO.File.Delete ( configFilePath );
		System.IO.File.Delete ( battleFilePath );
		// Removes the screenshot folder together with everything inside it.
		if ( System.IO.Directory.Exists (townCameraFolderPath) ) {
			System.IO.Directory.Delete (townCameraFolderPath, true);
		}

		LocalSaveData.CleanCacheFolder (null);
	}
	public void DeleteBattleSaveFile() {
		// After this, LoadBattleSaveData returns null until SaveBattleData or
		// SaveResumeBattleEnable writes the file again.
		System.IO.File.Delete ( battleFilePath );
	}
}
