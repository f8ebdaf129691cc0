using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Holds every unit on the battle field: the player units (the helper among them), the enemy
/// units and the cannon. It creates the units under its own transform, runs them each frame,
/// removes the enemies that have ended, and keeps the wave's target enemies that decide when a
/// wave is cleared. The scene gives it the tag "UnitManager".
/// </summary>
public class UnitManager : BattleBehaviour
{
	/// <summary>
	/// The units are built on a plain root with a "UnitImage" child, where UnitBase.InitInstantiate
	/// places the unit's own prefab.
	/// </summary>
	private const string UNIT_BASE_NAME = "UnitBase";
	private const string UNIT_IMAGE_NAME = "UnitImage";

	private CacheComponent<Cannon> m_cannon = new CacheComponent<Cannon>("CannonMock", FindType.Find, null);
	private EnemyPositionManager m_enemy_position_manager;

	private GameObject m_unit_base_prefab;
	private List<UnitBase> m_player_units = new List<UnitBase>();
	private List<UnitBase> m_enemy_units = new List<UnitBase>();
	private List<UnitEnemyBase> m_wave_target_enemies = new List<UnitEnemyBase>();
	private Dictionary<UnitEnemyBase, float> m_wave_target_start_pos_x = new Dictionary<UnitEnemyBase, float>();
	private List<UnitBase> m_ignore_stop_units = new List<UnitBase>();
	private List<TelvaTixBase> m_voice_buff_units = new List<TelvaTixBase>();
	private List<SoundInfo.eBattleVoiceGroup> m_voice_buff_groups = new List<SoundInfo.eBattleVoiceGroup>();

	private TelvaTixBase m_helper;
	private UnitEnemyBase m_enemy_base;
	private UnitEnemyBase m_last_target_enemy;
	private int m_loading_count = 0;

	public List<UnitBase> playerUnits { get { return m_player_units; } }
	public List<UnitBase> enemyUnits { get { return m_enemy_units; } }
	public List<UnitEnemyBase> waveTargetEnemies { get { return m_wave_target_enemies; } }
	public Cannon cannonUnit { get { return m_cannon.Cache; } }
	public TelvaTixBase helper { get { return m_helper; } }
	/// <summary>
	/// The enemy's core on the field (a branch castle or the headquarters), or null.
	/// </summary>
	public UnitEnemyBase enemyBase { get { return m_enemy_base; } }
	public EnemyHeadquarterBase enemyQuarter { get { return m_enemy_base as EnemyHeadquarterBase; } }
	/// <summary>
	/// The wave target removed last by RemoveFromTargetList.
	/// </summary>
	public UnitEnemyBase lastTargetEnemy { get { return m_last_target_enemy; } }
	public bool IsUnitsLoadEnd { get { return m_loading_count == 0; } }

	public EnemyPositionManager enemyPositionManager {
		get {
			if (m_enemy_position_manager == null) {
				m_enemy_position_manager = GetComponent<EnemyPositionManager>();
				if (m_enemy_position_manager == null) {
					m_enemy_position_manager = gameObject.AddComponent<EnemyPositionManager>();
				}
			}
			return m_enemy_position_manager;
		}
	}

	/// <summary>
	/// The player unit on the field (alive, out of the cannon) furthest to the right.
	/// </summary>
	public UnitBase forefrontPlayer {
		get {
			UnitBase ret = null;
			foreach (UnitBase unit in m_player_units) {
				if (!unit.IsAlive()) {
					continue;
				}
				if (ret == null || ret.transformex.localPositionX < unit.transformex.localPositionX) {
					ret = unit;
				}
			}
			return ret;
		}
	}

	/// <summary>
	/// The living enemy furthest to the left, the one nearest the players.
	/// </summary>
	public UnitBase forefrontEnemy {
		get {
			UnitBase ret = null;
			foreach (UnitBase unit in m_enemy_units) {
				if (!unit.IsAlive()) {
					continue;
				}
				if (ret == null || unit.transformex.localPositionX < ret.transformex.localPositionX) {
					ret = unit;
				}
			}
			return ret;
		}
	}

	/// <summary>
	/// Living enemies that can move, so the enemy core is not counted.
	/// </summary>
	public int enemyUnitAliveCnt {
		get {
			return m_enemy_units.FindAll((UnitBase unit) => !unit.isCoreUnit && unit.IsAlive()).Count;
		}
	}

	//--------------------------------------------------------
	// 初期化
	//--------------------------------------------------------
	/// <summary>
	/// Sets the enemy lines from the body sizes of every enemy in the battle and, with
	/// _is_create_units, creates the player units and the helper over the next frames;
	/// IsUnitsLoadEnd turns true when they are all made.
	/// </summary>
	public void Init(bool _is_create_units)
	{
		GameClass.BattleData battle_data = BattleManager.battleData;
		Dictionary<int, int> body_size_list = new Dictionary<int, int>();
		if (battle_data.enemyGroups != null) {
			foreach (GameClass.EnemyGroup group in battle_data.enemyGroups) {
				if (group.stage_enemies == null) {
					continue;
				}
				foreach (GameClass.StageEnemy stage_enemy in group.stage_enemies) {
					if (stage_enemy.enemy != null && !body_size_list.ContainsKey(stage_enemy.enemy.unit_id)) {
						body_size_list.Add(stage_enemy.enemy.unit_id, stage_enemy.enemy.body_size);
					}
				}
			}
		}
		enemyPositionManager.Init(body_size_list);

		LoadUnitBasePrefab();
		if (_is_create_units) {
			m_loading_count++;
			StartCoroutine(CreatePlayerUnitsCoroutine(battle_data));
		}
	}

	private IEnumerator CreatePlayerUnitsCoroutine(GameClass.BattleData _battle_data)
	{
		foreach (GameClass.BattlePlayerUnit data in _battle_data.playerUnits) {
			CreatePlayerUnit(data, false);
			yield return null;
		}
		// A helper with no weapon means no friend came along.
		if (_battle_data.helperUnit != null && _battle_data.helperUnit.weapon_id != 0) {
			CreatePlayerUnit(_battle_data.helperUnit, false);
			yield return null;
		}
		m_loading_count--;
	}

	public void LoadUnitBasePrefab()
	{
		if (m_unit_base_prefab != null) {
			return;
		}
		m_unit_base_prefab = new GameObject(UNIT_BASE_NAME);
		m_unit_base_prefab.SetActive(false);
		m_unit_base_prefab.transform.parent = transformex.transform;
		GameObject unit_image = new GameObject(UNIT_IMAGE_NAME);
		unit_image.transform.parent = m_unit_base_prefab.transform;
	}

	/// <summary>
	/// Opens the asset bundles of every unit prefab of the battle.
	/// </summary>
	public void LoadUnitPrefabs(GameClass.BattleData _battle_data)
	{
		foreach (OKUtility.PathAndFile path_file in GetUnitPrefabPaths(_battle_data)) {
			if (!ResourceManager.IsOpenAB(path_file.path)) {
				ResourceManager.OpenAB(path_file.path);
			}
		}
	}

	/// <summary>
	/// A unit prefab is ready when its asset bundle is open or, as ABLoader.Load looks there first,
	/// when Resources holds it.
	/// </summary>
	public bool IsFinishLoadUnitPreafabs(GameClass.BattleData _battle_data)
	{
		foreach (OKUtility.PathAndFile path_file in GetUnitPrefabPaths(_battle_data)) {
			if (!ResourceManager.IsOpenAB(path_file.path) && Resources.Load(ABLoader.pathCombine(path_file.path, path_file.file), typeof(GameObject)) == null) {
				return false;
			}
		}
		return true;
	}

	private List<OKUtility.PathAndFile> GetUnitPrefabPaths(GameClass.BattleData _battle_data)
	{
		List<OKUtility.PathAndFile> paths = new List<OKUtility.PathAndFile>();
		List<string> prefab_paths = new List<string>();
		foreach (GameClass.BattlePlayerUnit data in _battle_data.playerUnits) {
			prefab_paths.Add(data.weaponPrefabPath);
		}
		if (_battle_data.helperUnit != null && _battle_data.helperUnit.weapon_id != 0) {
			prefab_paths.Add(_battle_data.helperUnit.weaponPrefabPath);
		}
		if (_battle_data.enemyGroups != null) {
			foreach (GameClass.EnemyGroup group in _battle_data.enemyGroups) {
				if (group.stage_enemies == null) {
					continue;
				}
				foreach (GameClass.StageEnemy stage_enemy in group.stage_enemies) {
					if (stage_enemy.enemy != null) {
						prefab_paths.Add(stage_enemy.enemy.prefab_path);
					}
				}
			}
		}
		foreach (string prefab_path in prefab_paths) {
			OKUtility.PathAndFile path_file = OKUtility.GetPathAndFile(prefab_path);
			if (path_file != null) {
				paths.Add(path_file);
			}
		}
		return paths;
	}

	private GameObject CreateUnitObject(string _name)
	{
		LoadUnitBasePrefab();
		GameObject obj = Instantiate(m_unit_base_prefab);
		obj.name = _name;
		obj.transform.parent = transformex.transform;
		obj.transform.localPosition = Vector3.zero;
		obj.transform.localScale = Vector3.one;
		obj.SetActive(true);
		return obj;
	}

	/// <summary>
	/// A player unit starts in the cannon (stand-by). PLAYER_SCRIPTED units get the scripted
	/// class; a BattleHelperUnit becomes the helper.
	/// </summary>
	public TelvaTixBase CreatePlayerUnit(GameClass.BattlePlayerUnit _unit_data, bool _is_enemy)
	{
		GameObject obj = CreateUnitObject(UNIT_BASE_NAME + "_" + _unit_data.unit_id.ToString("D4"));
		TelvaTixBase unit;
		if (_unit_data.component_id == (int)UnitBase.eComponentId.PLAYER_SCRIPTED) {
			unit = obj.AddComponent<TelvaTixScripted>();
		}
		else {
			unit = obj.AddComponent<TelvaTixBase>();
		}
		unit.Init(_is_enemy, _unit_data);
		m_player_units.Add(unit);
		if (_unit_data is GameClass.BattleHelperUnit) {
			m_helper = unit;
		}
		return unit;
	}

	/// <summary>
	/// The class follows the component id: scripted, branch castle, headquarters, the flying and
	/// magic minor enemies, or a minor enemy. The unit takes its line in the enemy lines.
	/// </summary>
	public UnitBase CreateEnemyUnit(GameClass.BattleEnemyUnit _unit_data, bool _is_boss, GameClass.EnemyGroup.eAiType _ai_type)
	{
		GameObject obj = CreateUnitObject(UNIT_BASE_NAME + "_" + _unit_data.data_name);
		UnitBase.eComponentId component_id = (UnitBase.eComponentId)_unit_data.component_id;
		UnitEnemyBase unit;
		if (component_id == UnitBase.eComponentId.ENEMY_SCRIPTED) {
			unit = obj.AddComponent<UnitScriptedBase>();
		}
		else if (UnitBase.eComponentId.ENEMY_HEADQUARTER <= component_id && component_id <= UnitBase.eComponentId.ENEMY_HEADQUARTER_LAST) {
			unit = obj.AddComponent<EnemyHeadquarterBase>();
		}
		else if (UnitBase.eComponentId.ENEMY_BRANCH <= component_id && component_id <= UnitBase.eComponentId.ENEMY_BRANCH_LAST) {
			unit = obj.AddComponent<EnemyBranchBase>();
		}
		else if (component_id == UnitBase.eComponentId.ENEMY_FLY_S || component_id == UnitBase.eComponentId.ENEMY_FLY) {
			unit = obj.AddComponent<UnitEnemyZakoFuwa>();
		}
		else if (component_id == UnitBase.eComponentId.ENEMY_MAGICIAN) {
			unit = obj.AddComponent<UnitEnemyZakoMagic>();
		}
		else {
			unit = obj.AddComponent<UnitEnemyZako>();
		}
		unit.Init(true, _unit_data, _is_boss, _ai_type);
		unit.SetComponentID(component_id);
		m_enemy_units.Add(unit);
		enemyPositionManager.Register(unit, component_id);
		if (unit.isCoreUnit) {
			m_enemy_base = unit;
		}
		return unit;
	}

	/// <summary>
	/// On a revival the units that were on the field stay where they are and the others go back
	/// into the cannon; otherwise every unit is reset to stand-by with full HP. The ship, which
	/// Cannon.Init adds to the player units, is set up again without a new model.
	/// </summary>
	public void InitPlayerUnits(bool _is_revival)
	{
		foreach (UnitBase unit in m_player_units) {
			TelvaTixBase player = unit as TelvaTixBase;
			if (player == null) {
				((Cannon)unit).Init(false);
				continue;
			}
			if (_is_revival) {
				player.OnContinue(player.IsStateLiving() && !player.IsStatePlyStandBy());
			}
			else {
				player.ResetParam();
			}
		}
	}

	/// <summary>
	/// Units waiting in the cannon stand at the cannon's place.
	/// </summary>
	public void InitPlayerUnitPosition()
	{
		Vector3 cannon_pos = cannonUnit.transformex.localPosition;
		foreach (UnitBase unit in m_player_units) {
			if (unit.IsStatePlyStandBy()) {
				unit.transformex.localPosition = new Vector3(cannon_pos.x, unit.transformex.localPosition.y, unit.transformex.localPosition.z);
			}
		}
	}

	//--------------------------------------------------------
	// 更新
	//--------------------------------------------------------
	public void Run()
	{
		for (int i = 0; i < m_player_units.Count; i++) {
			UnitBase unit = m_player_units[i];
			unit.Run();
			if (unit.IsStateDying()) {
				unit.PrepareDeadCheck();
			}
		}
		// Enemies may be added while running (births), so the count is read on every step.
		for (int i = 0; i < m_enemy_units.Count; i++) {
			UnitBase unit = m_enemy_units[i];
			unit.Run();
			if (unit.IsStateDying()) {
				unit.PrepareDeadCheck();
			}
		}
		for (int i = m_enemy_units.Count - 1; 0 <= i; i--) {
			UnitEnemyBase unit = m_enemy_units[i] as UnitEnemyBase;
			if (unit.isDeadEnd && unit.IsStateDying()) {
				RemoveEnemy(unit);
			}
		}
		// Of the units that took a buff or debuff this frame, one says so.
		if (m_voice_buff_units.Count > 0) {
			int index = Random.Range(0, m_voice_buff_units.Count);
			m_voice_buff_units[index].PlayVoiceBuff(m_voice_buff_groups[index] == SoundInfo.eBattleVoiceGroup.BUFF);
			m_voice_buff_units.Clear();
			m_voice_buff_groups.Clear();
		}
	}

	private void RemoveEnemy(UnitEnemyBase _unit)
	{
		m_enemy_units.Remove(_unit);
		m_wave_target_enemies.Remove(_unit);
		m_ignore_stop_units.Remove(_unit);
		enemyPositionManager.Delete(_unit);
		if (m_enemy_base == _unit) {
			m_enemy_base = null;
		}
		// Destroy gives false for a unit that stays on the field (a medium-size body).
		if (_unit.Destroy()) {
			Destroy(_unit.gameObject);
		}
	}

	/// <summary>
	/// The given enemies become the targets of the new wave; each one's start position is kept
	/// for ResetWaveTargetEnemyPos.
	/// </summary>
	public void StandbyNextWave(List<UnitEnemyBase> _target_enemies)
	{
		m_wave_target_enemies.Clear();
		m_wave_target_start_pos_x.Clear();
		m_last_target_enemy = null;
		if (_target_enemies == null) {
			return;
		}
		foreach (UnitEnemyBase enemy in _target_enemies) {
			m_wave_target_enemies.Add(enemy);
			m_wave_target_start_pos_x[enemy] = enemy.transformex.localPositionX;
			m_last_target_enemy = enemy;
		}
	}

	/// <summary>
	/// Gives the unit when it was one of the wave targets, else null.
	/// </summary>
	public UnitEnemyBase RemoveFromTargetList(UnitBase _unit)
	{
		UnitEnemyBase enemy = _unit as UnitEnemyBase;
		if (enemy == null || !m_wave_target_enemies.Remove(enemy)) {
			return null;
		}
		m_last_target_enemy = enemy;
		return enemy;
	}

	public void ResetWaveTargetEnemyPos()
	{
		foreach (UnitEnemyBase enemy in m_wave_target_enemies) {
			float pos_x;
			if (m_wave_target_start_pos_x.TryGetValue(enemy, out pos_x)) {
				enemy.transformex.localPositionX = pos_x;
			}
		}
	}

	public UnitBase GetCoreUnit()
	{
		return m_enemy_units.Find((UnitBase unit) => unit.isCoreUnit && !unit.isDeadEnd);
	}

	/// <summary>
	/// Gives the player unit with this user weapon id when it is out on the field, else null.
	/// </summary>
	public UnitBase IsTherePlayerUnit(int _uid)
	{
		return m_player_units.Find((UnitBase unit) => unit.uId == _uid && unit.IsStateLiving() && !unit.IsStatePlyStandBy());
	}

	public bool IsDeadEndAllEnemies()
	{
		return m_enemy_units.TrueForAll((UnitBase unit) => unit.isDeadEnd);
	}

	/// <summary>
	/// Living enemies are killed; the wave targets only with _is_include_target, and
	/// _is_immediate ends them without their death motion.
	/// </summary>
	public void KillAllEnemy(bool _is_include_target, bool _is_immediate)
	{
		foreach (UnitBase enemy in m_enemy_units.ToArray()) {
			if (!_is_include_target && m_wave_target_enemies.Contains(enemy as UnitEnemyBase)) {
				continue;
			}
			if (enemy.IsStateDying()) {
				continue;
			}
			if (_is_immediate) {
				enemy.ForceKill();
			}
			else {
				enemy.ForceDeath();
			}
		}
	}

	public void RemoveAllEnemy()
	{
		foreach (UnitBase enemy in m_enemy_units.ToArray()) {
			RemoveEnemy(enemy as UnitEnemyBase);
		}
		m_wave_target_enemies.Clear();
	}

	public void RecoveryAllPlayerHp(bool _is_heal)
	{
		if (!_is_heal) {
			return;
		}
		foreach (UnitBase unit in m_player_units) {
			if (unit.IsStateLiving() && unit.lifeHp < unit.lifeHpMax) {
				unit.RecoverHp(Mathf.CeilToInt(unit.lifeHpMax - unit.lifeHp), false, false);
			}
		}
	}

	//--------------------------------------------------------
	// 演出
	//--------------------------------------------------------
	public void PlayIntro()
	{
		foreach (UnitEnemyBase enemy in m_wave_target_enemies) {
			enemy.PlayIntro(true);
		}
	}

	public void AllUnitsIdle()
	{
		foreach (UnitBase unit in m_player_units) {
			unit.StateIdle();
		}
		foreach (UnitBase unit in m_enemy_units) {
			if (unit.IsStateLiving()) {
				unit.StateIdle();
			}
		}
	}

	/// <summary>
	/// _is_stop also ends a shot or step in progress (StateIdleStop).
	/// </summary>
	public void AllPlayerUnitsIdle(bool _is_stop)
	{
		foreach (UnitBase unit in m_player_units) {
			if (!unit.IsStateLiving()) {
				continue;
			}
			if (_is_stop) {
				unit.StateIdleStop();
			}
			else {
				unit.StateIdle();
			}
		}
	}

	/// <summary>
	/// Units on the field that stand on the ground (idle, walking or waiting to attack) start to
	/// rejoice; with _is_force every unit on the field does.
	/// </summary>
	public void AllPlayerUnitsDelight(bool _is_force)
	{
		foreach (TelvaTixBase unit in GetFieldPlayerUnits()) {
			if (unit.IsStateDelight()) {
				continue;
			}
			if (_is_force || IsPermitTransDelight(unit)) {
				unit.StateDelight();
			}
		}
	}

	public void AllPlayerUnitsDelightForce()
	{
		AllPlayerUnitsDelight(true);
	}

	public bool IsAllPlayerUnitsPermitTransDelight()
	{
		return GetFieldPlayerUnits().TrueForAll((TelvaTixBase unit) => unit.IsStateDelight() || IsPermitTransDelight(unit));
	}

	private bool IsPermitTransDelight(TelvaTixBase _unit)
	{
		return _unit.IsActionState(TelvaTixBase.eState.IDLE)
			|| _unit.IsActionState(TelvaTixBase.eState.MOVE_WAIT)
			|| _unit.IsActionState(TelvaTixBase.eState.MOVE_EXEC)
			|| _unit.IsActionState(TelvaTixBase.eState.ATTACK_WAIT);
	}

	private List<TelvaTixBase> GetFieldPlayerUnits()
	{
		List<TelvaTixBase> units = new List<TelvaTixBase>();
		foreach (UnitBase unit in m_player_units) {
			TelvaTixBase player = unit as TelvaTixBase;
			if (player != null && player.IsStateLiving() && !player.IsStatePlyStandBy()) {
				units.Add(player);
			}
		}
		return units;
	}

	/// <summary>
	/// Freezes every unit except the ones taking part in a cut scene (AddIgnoreStopUnit).
	/// </summary>
	public void StopUnitsAnimation()
	{
		foreach (UnitBase unit in GetAllUnits()) {
			if (!m_ignore_stop_units.Contains(unit)) {
				unit.StopAnimation();
			}
		}
	}

	public void ResumeUnitsAnimation()
	{
		foreach (UnitBase unit in GetAllUnits()) {
			unit.ResumeAnimation();
		}
	}

	public void AddIgnoreStopUnit(UnitBase _unit)
	{
		if (!m_ignore_stop_units.Contains(_unit)) {
			m_ignore_stop_units.Add(_unit);
		}
	}

	public void ClearIgnoreStopUnits()
	{
		m_ignore_stop_units.Clear();
	}

	/// <summary>
	/// With on, the effects of every unit outside the cut scene go under the arts mask; with off
	/// the effect generator puts them all back.
	/// </summary>
	public void OnCutSceneHide(bool _on)
	{
		if (_on) {
			foreach (UnitBase unit in GetAllUnits()) {
				if (!m_ignore_stop_units.Contains(unit)) {
					unit.AddEffectsCutSceneHide();
				}
			}
		}
		else {
			effectGenerator.OnCutSceneHide(false);
		}
	}

	public void ClearUnitEffects()
	{
		foreach (UnitBase unit in GetAllUnits()) {
			unit.ClearEffects();
		}
	}

	public void ForceDisplayHpBar(bool _disp)
	{
		foreach (UnitBase unit in GetAllUnits()) {
			unit.ForceDisplayHpBar(_disp);
		}
	}

	public void SetArtsMode(bool _is_arts)
	{
		foreach (UnitBase unit in GetAllUnits()) {
			unit.SetArtsMode(_is_arts);
		}
	}

	public void UpdateArtsJobTypes()
	{
		foreach (UnitBase unit in m_player_units) {
			unit.UpdateJobTypes();
		}
	}

	/// <summary>
	/// Units higher on the field stand further back, so they are drawn first.
	/// </summary>
	public void SortDepth()
	{
		List<UnitBase> units = GetAllUnits();
		units.Sort((UnitBase a, UnitBase b) => b.unitImage.position.y.CompareTo(a.unitImage.position.y));
		for (int i = 0; i < units.Count; i++) {
			units[i].SetDefaultOrderInLayer(i);
			units[i].ResetOrderInLayer();
		}
	}

	/// <summary>
	/// The player units and the enemies. The ship is among the player units once it is set up
	/// (Cannon.Init adds it); the flashback's ship never is.
	/// </summary>
	private List<UnitBase> GetAllUnits()
	{
		List<UnitBase> units = new List<UnitBase>(m_player_units);
		units.AddRange(m_enemy_units);
		return units;
	}

	//--------------------------------------------------------
	// ボイス
	//--------------------------------------------------------
	public TelvaTixBase PlayRandomUnitVoice(SoundInfo.eBattleVoiceGroup _group)
	{
		VoiceSoundController.VoiceId voice_id;
		return PlayRandomUnitVoice(_group, out voice_id);
	}

	/// <summary>
	/// A random hero (not the ship) speaks a line of the group; _voice_id tells which one (NONE when it
	/// stayed silent).
	/// </summary>
	public TelvaTixBase PlayRandomUnitVoice(SoundInfo.eBattleVoiceGroup _group, out VoiceSoundController.VoiceId _voice_id)
	{
		_voice_id = VoiceSoundController.VoiceId.NONE;
		List<UnitBase> heroes = m_player_units.FindAll((UnitBase unit) => unit is TelvaTixBase);
		if (heroes.Count == 0) {
			return null;
		}
		TelvaTixBase unit = heroes[Random.Range(0, heroes.Count)] as TelvaTixBase;
		_voice_id = unit.PlayVoice(_group);
		return unit;
	}

	/// <summary>
	/// Queues the unit for the buff or debuff line; Run lets one of this frame's units speak.
	/// </summary>
	public void AddRandomVoiceBuff(TelvaTixBase _unit, SoundInfo.eBattleVoiceGroup _group)
	{
		m_voice_buff_units.Add(_unit);
		m_voice_buff_groups.Add(_group);
	}
}
