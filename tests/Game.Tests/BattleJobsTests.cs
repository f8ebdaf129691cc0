using System.Linq;
using UnityEngine;
using Xunit;
using static Game.Tests.Host;

namespace Game.Tests
{
	/// <summary>
	/// Battle jobs on the stand-ins: a world-map battle started from the deck popup, run through the
	/// battle screen (whose prefab, art and clips' events the test gives as the host would) to a won
	/// battle's posted result or a lost battle's continue, and a weapon quest started and ended.
	/// </summary>
	[Collection("Engine")]
	public class BattleJobsTests : System.IDisposable
	{
		static void Widgets<T>(GameObject _parent, params string[] _paths) where T : Component
		{
			foreach (string path in _paths)
			{
				Child<T>(_parent, path);
			}
		}

		static GameObject Tagged(GameObject _parent, string _path, string _tag)
		{
			GameObject go = Child(_parent, _path);
			go.tag = _tag;
			return go;
		}

		/// <summary>A component on the blank placeholder the engine gives for a prefab that is not here, as the prefab holds it.</summary>
		static T Prefab<T>(string _path, System.Type _loaded_as) where T : Component
		{
			GameObject prefab = (GameObject)Resources.Load(_path, _loaded_as);
			return prefab.GetComponent<T>() ?? prefab.AddComponent<T>();
		}

		internal static T Prefab<T>(string _path) where T : Component
		{
			return Prefab<T>(_path, typeof(GameObject));
		}

		/// <summary>
		/// A unit's model as its prefab holds it: the animator, the animation events' receiver, a body
		/// that takes hits and, for a unit that strikes, the hit collider its attack clips open.
		/// </summary>
		internal static GameObject UnitModel<T>(string _path, float _radius, bool _strikes = true) where T : EventReceiverUnit
		{
			Prefab<Animator>(_path);
			GameObject model = Prefab<T>(_path).gameObject;
			Child<CircleCollider2D>(model, "DmgCannonBullet").radius = _radius;
			if (_strikes)
			{
				Child<CircleCollider2D>(model, "AtkBattleNormal").radius = _radius * 2f;
			}
			return model;
		}

		/// <summary>A hero's model and the sound list of its bundle, as their prefabs hold them.</summary>
		internal static void HeroModel(string _hero)
		{
			UnitModel<EventReceiverPlayer>("Units/" + _hero + "/" + _hero, 40f);
			Prefab<BattleSoundController>("Units/" + _hero + "/BattleSoundList");
		}

		/// <summary>A gauge's front and trailing bars.</summary>
		static T Gauge<T>(T _gauge) where T : BattleGauge
		{
			Set(_gauge, "m_sprt_gauge_front", Child<UISprite>(_gauge.gameObject, "Front"));
			Set(_gauge, "m_sprt_gauge_center", Child<UISprite>(_gauge.gameObject, "Center"));
			return _gauge;
		}

		static void HpBarPrefab(string _path)
		{
			Set(Gauge(Prefab<HpBar>(_path)), "m_gauge_sprite_name_list", new System.Collections.Generic.List<string> { "Gauge" });
		}

		/// <summary>A hero's button of the battle's footer.</summary>
		static void UnitButtonPrefab()
		{
			BattleUnitButton button = Prefab<BattleUnitButton>("Prefabs/UI/BattleUnitButton");
			GameObject b = button.gameObject;
			b.AddComponent<Animator>();
			button.obj_char = new[] { Child(b, "Pivot/Character_Standby"), Child(b, "Pivot/Character_Battle") };
			Child<UISprite>(b, "Pivot/Character_Standby/CostGauge/Gauge");
			button.spr_weapon = new[] { Child<UISprite>(b, "Pivot/Weapon0"), Child<UISprite>(b, "Pivot/Weapon1") };
			button.spr_weapon_sub = new[] { Child<UISprite>(b, "Pivot/Sub0/Weapon"), Child<UISprite>(b, "Pivot/Sub1/Weapon") };
			button.spr_weapon_white = Child<UISprite>(b, "Pivot/WeaponWhite");
			button.artsPointCount = Child<UILabel>(b, "Pivot/ArtsPoint");
			button.classLevel = Child<UILabel>(b, "Pivot/ClassLevel");
			button.elementTitle = Child<UILabel>(b, "Pivot/Element/Title");
			button.elementSprite = Child<UISprite>(b, "Pivot/Element/Icon");
			button.elementPercent = Child<UILabel>(b, "Pivot/Element/Percent");
			button.elementUp = Child(b, "Pivot/Element/Up");
			Widgets<UILabel>(b, "Pivot/Standby/Cost/Lbl1_Cost", "Pivot/Character_Standby/Unit/Lbl1_PenaltyCost");
			Widgets<UISprite>(b, "Pivot/Character_Standby/Unit/UnitButtonActive", "Pivot/Character_Battle/Unit/UnitButtonActive", "Pivot/Standby/StandbyIcon",
				"Pivot/Character_Standby/Unit/UnitFrame/Frame", "Pivot/Character_Battle/Unit/UnitFrame/Frame");
			Child<UIGrid>(b, "Pivot/NeedSkillEnergy");
			foreach (string part in new[] { "Pivot/Standby/Cost/CostupIcon", "Pivot/Standby/Cost/CostdownIcon", "Pivot/Standby/Cost/Icon", "Pivot/Standby/Friend", "Pivot/Standby/Cannon", "Pivot/Standby/Ground", "Pivot/Background/Cannon", "Pivot/Background/Ground" })
			{
				Child(b, part);
			}
		}

		/// <summary>The art the battle loads, as its prefabs hold it (the art itself is not here).</summary>
		static void BuildBattlePrefabs()
		{
			UnitButtonPrefab();
			Prefab<TutorialSerif>("Ui/Tutorial/Prefab/TutorialSerif");
			Prefab<BattleCannonEntryEffect>(OKUtility.PATH_CANNON_ENTRY_EFFECT_PREFAB);
			GameObject energy = Prefab<JobEnergy>("Prefabs/Battle/JobEnergy").gameObject;
			energy.AddComponent<TweenScale>();
			Widgets<UISprite>(energy, "Sprite", "SpriteBlack", "SpriteWhite");
			Child<TweenAlpha>(energy, "SpriteWhite");
			GameObject ship = UnitModel<EventReceiverCannon>("Ship/Ship_0001/Ship_0001", 150f, false);
			foreach (string part in new[] { "Center/Body/Damage_Lv1", "Center/Body/Damage_Lv2", "Center/Body/Damage_Lv3", "Center/FirePoint" })
			{
				Child(ship, part);
			}
			foreach (string hero in new[] { "Weapon_1011", "Weapon_1021", "Weapon_1031" })
			{
				HeroModel(hero);
			}
			UnitModel<EventReceiverEnemyZako>("Enemies/Enemy_0501/Enemy_0501", 40f);
			UnitModel<EventReceiverEnemyZako>("Enemies/Enemy_0601/Enemy_0601", 80f);
			Child(Prefab<Transform>("BtlBg/Stage_0101/Stage_0101").gameObject, "PanelStageNear");
			Child(Prefab<Transform>("Eff/Eff_Shadow01").gameObject, "Shadow").AddComponent<SpriteRenderer>();
			CannonControl control = Prefab<CannonControl>("Prefabs/Battle/CannonControl", typeof(Object));
			control.activated = Child(control.gameObject, "Activated");
			control.deactivatedLeft = Child(control.gameObject, "DeactivatedLeft");
			control.deactivatedRight = Child(control.gameObject, "DeactivatedRight");
			control.overall = Child(control.gameObject, "Overall");
			control.m_direction = Child(control.gameObject, "Direction").transform;
			// A skill's area (over enemies, over friends) and range bar, and the skill's cut-in.
			foreach (string range in new[] { "ArtsRange_AirGround", "ArtsRange_AirGround2" })
			{
				LSHitArea area = Prefab<LSHitArea>("Prefabs/Battle/" + range);
				area.mLeftLine = Child(area.gameObject, "Left").transform;
				area.mRightLine = Child(area.gameObject, "Right").transform;
			}
			Prefab<LSEnableRangeArea>("Prefabs/Battle/LSFSEnableRangeBar");
			foreach (string side in new[] { OKUtility.PATH_EFFECT_SKILL_CUTIN_LEFT, OKUtility.PATH_EFFECT_SKILL_CUTIN_RIGHT })
			{
				GameObject cutin = Prefab<EventReceiverBattleEffect>(side).gameObject;
				Child(cutin, "Unit_Attach");
				Child<TextMesh>(cutin, "SpecialMotionCutin/Lbl1_Text");
				foreach (string part in new[] { "Back_Plane/Eff_CutIn_Gradation01", "Shock01_root/Eff_CutIn_Shock01_01", "Shock01_root/Eff_CutIn_Shock01_02", "Shock01_root/Eff_CutIn_Shock01_03" })
				{
					Child<SpriteRenderer>(cutin, "Eff_CutIn_Back/Eff_CutIn_" + part);
				}
			}
			foreach (string bar in new[] { OKUtility.PATH_HP_BAR_S_PREFAB, OKUtility.PATH_HP_BAR_M_PREFAB, OKUtility.PATH_HP_BAR_BOSS_PREFAB, OKUtility.PATH_HP_BAR_CANNON_PREFAB })
			{
				HpBarPrefab(bar);
			}
		}

		/// <summary>The result screen, as its prefab holds it: the win and the loss parts and the result's sender.</summary>
		static void BuildResultScreen(GameObject _result)
		{
			_result.SetActive(false);
			_result.AddComponent<BattleResultServerControl>();
			BattleResultManager manager = _result.AddComponent<BattleResultManager>();
			BattleResultWin win = Set(manager, "m_result_win", Child<BattleResultWin>(_result, "Win"));
			GameObject w = win.gameObject;
			Set(win, "m_anm_logo", Child<Animator>(w, "Logo"));
			Set(win, "m_obj_get_result", Child(w, "GetResult"));
			Set(win, "m_next_button", Child<UIButton>(w, "NextButton"));
			Set(win, "m_label_quest_title", Child<UILabel>(w, "QuestTitle"));
			Set(win, "m_unit_level_up", Child<BattleResultUnitLevelUp>(w, "LevelUp"));
			Set(win, "m_mission", Child<BattleResultWinMission>(w, "GetResult/Mission"));
			Set(win, "m_get_gold", Child<BattleResultWinGetGold>(w, "GetResult/Gold"));
			Set(win, "m_get_treasure", Child<BattleResultWinGetTreasure>(w, "GetResult/Treasure"));
			Set(win, "m_result_title", Child(w, "Title").transform);
			Set(win, "m_play_time", Child<UILabel>(w, "PlayTime"));
			BattleResultLose lose = Set(manager, "m_result_lose", Child<BattleResultLose>(_result, "Lose"));
			Set(lose, "m_anm_logo", Child<Animator>(lose.gameObject, "Logo"));
			Set(lose, "m_next_button", Child<UIButton>(lose.gameObject, "NextButton"));
		}

		/// <summary>
		/// The host's part: the battle screen's objects, as its prefab ("Scenes/Battle", not here) holds
		/// them, built under the blank root that SceneManager loaded.
		/// </summary>
		internal static void BuildBattleScene(SceneManager _scene_manager)
		{
			BuildBattleScene<BattleManager, BattleUI>(_scene_manager);
		}

		/// <summary>A battle screen with the manager and the UI of its kind (the flashback's prefab holds its own).</summary>
		static void BuildBattleScene<TManager, TUI>(SceneManager _scene_manager) where TManager : BattleManager where TUI : BattleUI
		{
			// Parts of the global scene the battle uses: the tap effect and the cut-in camera.
			Tagged(_scene_manager.gameObject, "TapEffect", "TapEffect").AddComponent<TapEffect>();
			Child(Tagged(_scene_manager.gameObject, "CutinCamera", "CutinCamera"), "Effects");
			_scene_manager.gameObject.AddComponent<ResourceABLoadList>();
			_scene_manager.gameObject.AddComponent<PopupListManager>();
			BuildBattlePrefabs();

			// Built inactive and then woken together, as a prefab's objects are.
			GameObject root = _scene_manager.sceneRootObject;
			root.SetActive(false);
			root.tag = "SceneRoot";
			_scene_manager.sceneRoot = SceneRootOn(root);
			root.AddComponent<Preloader>().preloadList = new Preloader.PreloadItem[0];
			root.AddComponent<AnimaManager>();
			root.AddComponent<CutinManager>();
			root.AddComponent<EntryEnemyManager>();
			root.AddComponent<BattleLoader>();
			GameObject camera = Tagged(root, "CameraRoot/MainCamera", "MainCamera");
			camera.AddComponent<Camera>();
			camera.AddComponent<Animator>();
			camera.AddComponent<BattleCamera>();
			GameObject field = Child(root, "BattleField");
			Tagged(field, "UnitManager", "UnitManager").AddComponent<UnitManager>();
			Tagged(field, "StageBackgroundManager", "StageBackgroundManager").AddComponent<StageBackgroundManager>();
			Tagged(field, "BattleEffects", "BattleEffects").AddComponent<BattleEffectGenerator>();
			Tagged(field, "BattleShells", "BattleShells").AddComponent<UnitShellManager>();
			Child(field, "CannonMock/UnitImage");
			Child(field, "CannonMock/Bottom");
			Child<BallisticIndicator>(field, "CannonMock/BallisticIndicator");
			Child(field, "CannonMock").AddComponent<Cannon>();
			Child(root, "SMCutinArea").AddComponent<SMCutinManager>();
			Child<Camera>(root, "Camera(10)UI");
			GameObject ui = Tagged(root, "Camera(10)UI/BattleUI", "BattleUI");
			ui.AddComponent<TUI>();
			ui.AddComponent<BattleUIEffect>();
			BuildResultScreen(Child(ui, "BattleResult"));
			GameObject talk = Child(ui, "BattleScenario");
			foreach (string side in new[] { "Right/ScenarioFrame", "Left/ScenarioFrame" })
			{
				Child<Animator>(talk, side);
				Widgets<UILabel>(talk, side + "/Pivot/Lbl1_Name", side + "/Pivot/Lbl1_Text");
				Child<UISprite>(talk, side + "/Pivot/Attach/Icon/Sprite");
			}
			talk.AddComponent<BattleTalkController>();
			talk.AddComponent<BattleTalkManager>();
			Child(ui, "BattleCall").AddComponent<Animator>();
			Child(ui, "HeaderUI");
			Child(ui, "FooterTopUI");
			Child(ui, "FooterUI/UnitButtons/Attach");
			Child(ui, "FooterUI/CannonUnitButtons/Attach");
			Child(ui, "Induction/InductionPos");
			Child(ui, "Induction/InductionPos_2");
			Child<DragNavigation>(ui, "Induction");
			Child(ui, "ButtonPause");
			Child(ui, "ButtonSpeedUpVisual");
			Set(ui.GetComponent<BattleUI>(), "m_mask", Child<SpriteRenderer>(ui, "Mask"));
			DropItemCounter counter = Child<DropItemCounter>(ui, "HeaderUI/CollectItems/Items");
			Set(counter, "m_label_gold", Child<UILabel>(counter.gameObject, "Gold"));
			Set(counter, "m_label_treasure", Child<UILabel>(counter.gameObject, "Treasure"));
			Set(counter, "m_label_item", Child<UILabel>(counter.gameObject, "Item"));
			SoulSkillButton soul = Child<SoulSkillButton>(ui, "FooterUI/SoulButton");
			Set(soul, "m_buttonObj", Child(soul.gameObject, "Button"));
			Set(soul, "m_attachObj", Child(soul.gameObject, "Attach"));
			GameObject navi = Child(ui, "UseSkillNavigation");
			Child<UILabel>(navi, "Transform/Button/YesButton/Lbl1_Title");
			Child<UIButton>(navi, "Transform/Button/YesButton");
			Child<UISprite>(navi, "Transform/BackGround/BackGround");
			navi.AddComponent<UseSkillNavigation>();
			Child<UIButton>(navi, "Transform/Button/YesButton").onClick.Add(new EventDelegate(navi.GetComponent<UseSkillNavigation>().OnExecLS));
			Child<LSFSDescription>(ui, "LSFSDescription");
			GameObject cannon_mode = Child(ui, "CannonMode");
			Child<UISprite>(cannon_mode, "Transform/BarFront");
			foreach (string part in new[] { "Transform/BarBack", "Transform/Frame", "Transform/Button" })
			{
				Child(cannon_mode, part);
			}
			cannon_mode.AddComponent<UICannonMode>();
			CallCharacter call = Child<CallCharacter>(ui, "CallCharacter");
			Set(call, "m_animatior", call.gameObject.AddComponent<Animator>());
			Set(call, "m_main", Child(call.gameObject, "Main").transform);
			Anima anima = Child<Anima>(ui, "FooterUI/Anima");
			Set(root.GetComponent<AnimaManager>(), "m_anima_disp_object", anima);
			Child<UILabel>(anima.gameObject, "Count");
			Child<UILabel>(anima.gameObject, "Label");
			Gauge(Child<AnimaBar>(anima.gameObject, "AnimaGage"));
			Child<UISprite>(anima.gameObject, "AnimaGage/GageFore");
			Child(anima.gameObject, "Effect/GenerationEther");
			Child(anima.gameObject, "Effect/ConsumptionEther");
			GameObject pool = Tagged(ui, "FooterTopUI/JobEnergyPool", "BattleJobEnergyPool");
			JobEnergyPool energy = pool.AddComponent<JobEnergyPool>();
			Set(energy, "m_anima_tank_obj", Child(pool, "Transform/Anima"));
			Child<Animator>(pool, "Transform/Anima");
			Child<UISprite>(pool, "Transform/Anima/Background/Button/Sprite");
			Child<UISprite>(pool, "Transform/Generator");
			Child(pool, "Transform/Grid");
			Child(pool, "Transform/Background/FullCountEffect");
			Child(pool, "Transform/PoolFull");
			root.AddComponent<TManager>();
			root.SetActive(true);
		}

		/// <summary>The world map's part: the stages of world 1 and the quests of stage 101, as a tap on it loads them.</summary>
		internal static void LoadStageQuests(LoggedInGame _game)
		{
			ServerManager.GetStageData stages = ServerManagerSingleton<ServerManager.GetStageData>.instance;
			stages.Request(GlobalObject.Instance.user_guid, 1, null);
			_game.RunUntil(stages.IsFinished, 100, "stage data");
			stages.Reflection();
			WorldMapDataGetter getter = new WorldMapDataGetter();
			getter.RequestGetQuestDataByStage(101, GameClass.Quest.eBattleDifficultyMode.NORMAL);
			_game.RunUntil(() => { getter.Update(); return !getter.IsNeedWait(); }, 100, "quest data");
		}

		/// <summary>The world map's part: the quest chosen.</summary>
		static GameClass.Quest ChooseQuest(LoggedInGame _game, int _quest_ui_id)
		{
			LoadStageQuests(_game);
			GameClass.Quest quest = GameClass.WorldMapQuestInfo.FindQuest(_quest_ui_id);
			WorldMapSelectQuest.Change(quest, true, false, true);
			ServerCache.battleDataParams.quest_type = ServerCache.BattleStartData.eType.WORLDMAP_QUEST;
			ServerCache.battleDataParams.quest_ui_id = quest.quest_ui_id;
			return quest;
		}

		/// <summary>
		/// The deck popup, shown on the world map with the first deck chosen (its deck list is the deck
		/// screen's part); the player presses its start button.
		/// </summary>
		static void PressStartBattle(SceneManager _scene_manager)
		{
			_scene_manager.sceneRootObject = new GameObject("WorldMap");
			_scene_manager.sceneRootObject.transform.parent = _scene_manager.GetComponentInChildren<UIRoot>().transform;
			_scene_manager.sceneRoot = _scene_manager.sceneRootObject.AddComponent<SceneRoot>();
			GameObject popup_object = Child(_scene_manager.sceneRootObject, "PopupSelectDeck");
			Child(popup_object, "Paint");
			popup_object.AddComponent<Animator>();
			PopupSelectDeck popup = popup_object.AddComponent<PopupSelectDeck>();
			Set(popup, "m_scroll_object", popup_object.AddComponent<ScrollObject>());
			Set(popup, "m_state", PopupController.eState.OPEN_DONE);
			popup.OnPressStartBattle();
		}

		/// <summary>
		/// The events the units' clips carry (the clips are art, not here), fired as the engine would
		/// while the game's own states play a motion: an attack opens its hit collider (collision 1) a
		/// third into the motion and closes it (0) at two thirds; a skill's setup motion starts its cut-in
		/// halfway; the ship's drop puts the hero down and then readies the ship for the next.
		/// </summary>
		internal class ClipEvents : MonoBehaviour
		{
			public UnitManager units;
			readonly System.Collections.Generic.Dictionary<Animator, float> m_times = new System.Collections.Generic.Dictionary<Animator, float>();

			static bool Crossed(float _from, float _to, float _at) { return _from < _at && _to >= _at; }

			void LateUpdate()
			{
				foreach (UnitBase unit in units.playerUnits.Concat(units.enemyUnits))
				{
					EventReceiverUnit receiver = unit.GetComponentInChildren<EventReceiverUnit>();
					Animator animator = receiver.GetComponent<Animator>();
					AnimatorStateInfo motion = animator.GetCurrentAnimatorStateInfo(0);
					float time = motion.normalizedTime, before;
					if (!m_times.TryGetValue(animator, out before) || before > time)
					{
						before = -1f;
					}
					m_times[animator] = time;
					if (motion.IsName("Ship_Drop") && Crossed(before, time, 0.5f))
					{
						((EventReceiverCannon)receiver).OnSpawnUnit();
					}
					if (motion.IsName("Ship_Drop") && Crossed(before, time, 0.9f))
					{
						((EventReceiverCannon)receiver).OnStandbySetUnit();
					}
					if (motion.IsName("Btl_Sp01_SetUp") && Crossed(before, time, 0.5f))
					{
						receiver.OnPlayCutIn();
					}
					if (motion.IsName("Btl_Atk01_Loop") || motion.IsName("Btl_Atk"))
					{
						if (Crossed(before, time, 0.3f)) receiver.OnNormalAttackColliderEnable(new AnimationEvent { intParameter = 1 });
						if (Crossed(before, time, 0.6f)) receiver.OnNormalAttackColliderEnable(new AnimationEvent { intParameter = 0 });
					}
				}
			}
		}

		/// <summary>
		/// A player past the first battle's tutorial picks quest 1-1 and presses the deck popup's start;
		/// the blinder's closing clip ends with the change of screen (its event, fired here), the host
		/// builds the battle screen, and the battle runs until it is under way.
		/// </summary>
		static BattleManager StartBattle(LoggedInGame _game)
		{
			ServerCache.cacheGameData.tutorial.flag |= 1L << (int)Tutorial.eFlags.BATTLE_DESC1;
			ChooseQuest(_game, 10101);
			SceneManager scene_manager = SceneManager.Search();
			PressStartBattle(scene_manager);
			BlinderPanel blinder = BlinderPanel.instance;
			_game.RunUntil(() => blinder.animator.GetCurrentAnimatorStateInfo(0).IsName("Blind"), 100, "blinder closing");
			blinder.OnCloseEnd();
			_game.RunUntil(() => scene_manager.sceneRootObject != null && scene_manager.sceneRootObject.name == "Battle", 100, "battle screen");
			BuildBattleScene(scene_manager);
			BattleManager manager = scene_manager.sceneRootObject.GetComponent<BattleManager>();
			manager.gameObject.AddComponent<ClipEvents>().units = manager.unitManager;
			EngineHost.Step(2);
			EngineHost.ThrowExceptions = true;
			_game.RunUntil(() => manager.state == BattleManager.eState.BATTLE, 300, "battle under way");
			return manager;
		}

		/// <summary>Exceptions of the game are logged again, as the other tests expect.</summary>
		public void Dispose()
		{
			EngineHost.ThrowExceptions = false;
		}

		[Fact]
		public void World_map_battle_from_the_deck_popup_is_won_and_posts_its_result()
		{
			using LoggedInGame game = new LoggedInGame();
			int money = ServerCache.cacheUserData.money;
			int drops = ServerCache.cacheGameData.itemInfo.CountItem(2001);
			BattleManager manager = StartBattle(game);
			UnitManager units = manager.unitManager;
			TelvaTixBase knight = (TelvaTixBase)units.playerUnits.Find(u => u.unitId == 101);
			Assert.Equal(900f, knight.lifeHpMax, 3);
			Assert.Equal(300f, knight.attackPower, 3);
			UnitEnemyBase boss = units.waveTargetEnemies.Find(e => e.isBoss);

			// The player taps the knight's button: the ship takes him and drops him on the field.
			manager.battleUI.FindUnitButton(knight).OnClick();
			game.RunUntil(() => manager.state == BattleManager.eState.RESULT_FIX, 3000, "battle won");
			Assert.True(boss.lifeHp <= 0);
			Assert.True(knight.lifeHp < knight.lifeHpMax);

			// The result screen posts the win and reflects the answer; the weapons' soul materials stay.
			game.RunUntil(BattleResultServerControl.IsSuccess, 300, "result posted");
			Assert.NotEmpty(ServerCache.cacheGameData.weaponLevelTable.levels.weapon_materials);
			Assert.Equal(money + 100, ServerCache.cacheUserData.money);
			Assert.Equal(drops + 1, ServerCache.cacheGameData.itemInfo.CountItem(2001));
			Assert.Equal(50, System.Array.Find(ServerCache.cacheGameData.userUnits, u => u.id == knight.m_player_data.id).exp);
			Assert.True(GameClass.WorldMapQuestInfo.FindQuest(10101).isCleared);
		}

		[Fact]
		public void Hero_skill_is_used_when_its_energy_is_there_and_plays_its_cut_in()
		{
			using LoggedInGame game = new LoggedInGame();
			BattleManager manager = StartBattle(game);
			TelvaTixBase knight = OpenKnightsSkillArea(game, manager);
			JobEnergyPool pool = manager.jobEnergyPool;
			int need = knight.m_player_data.special_motion_info.need_energy;

			// Once the skill's area shows, the player confirms the skill.
			UICamera.Click(manager.battleUI.transform.Find("UseSkillNavigation/Transform/Button/YesButton").gameObject);

			// His skill's motion plays its cut-in, whose clip ends it; the skill ends having spent the energy.
			game.RunUntil(() => manager.cutinManager.IsCutinPlaying, 300, "cut-in");
			EventReceiverBattleEffect cutin = GameObject.FindWithTag("CutinCamera").GetComponentInChildren<EventReceiverBattleEffect>();
			Assert.Equal("Burst !!", cutin.GetComponentInChildren<TextMesh>().text);
			cutin.SendMessage("OnCutinFinish");
			game.RunUntil(() => manager.battleUI.IsCanPushUnitButton() && !manager.pauseActvSkill, 300, "skill's end");
			Assert.False(pool.IsHasEnergy(knight.jobTypes, need));
			// The battle's opening talk was shown in its first wave.
			Assert.Equal(1, manager.currentWave);
			Assert.Equal("Slimes ahead. Stay close to the ship!", manager.battleUI.transform.Find("BattleScenario/Left/ScenarioFrame/Pivot/Lbl1_Text").GetComponent<UILabel>().text);
		}

		[Fact]
		public void Skill_area_held_over_enemies_marks_them_as_its_targets()
		{
			using LoggedInGame game = new LoggedInGame();
			BattleManager manager = StartBattle(game);
			OpenKnightsSkillArea(game, manager);

			// The player holds the area over the enemies ahead: each enemy in it shows the target mark.
			UnitBase enemy = manager.unitManager.enemyUnits.Find(e => !e.isCoreUnit && e.lifeHp > 0);
			float x = manager.battleCamera.mainCamera.WorldToScreenPoint(enemy.transform.position).x;
			game.RunUntil(() => { EngineHost.SetMouse(new Vector3(x, Screen.height * 0.6f, 0f), 0, true); return manager.battleUI.isExistSkillTargetInArea; }, 100, "enemies in the area");
			EngineHost.Step();
			EngineHost.SetMouse(new Vector3(x, Screen.height * 0.6f, 0f), 0, false);
			var targets = Get<LSHitArea>(manager.battleUI, "m_skill_area").GetOverlapUnits();
			Assert.NotEmpty(targets);
			Assert.All(targets, target => Assert.True(Get<GameObject[]>(target.unitSkillTarget, "m_icons")[0].activeSelf));
		}

		/// <summary>
		/// The pool's next energies are of the knight's job (set as the first battle's tutorial sets them).
		/// The player waits until the pool holds his skill's energy, sends him out and taps his button
		/// again until the skill's area shows.
		/// </summary>
		static TelvaTixBase OpenKnightsSkillArea(LoggedInGame game, BattleManager manager)
		{
			TelvaTixBase knight = (TelvaTixBase)manager.unitManager.playerUnits.Find(u => u.unitId == 101);
			BattleUnitButton button = manager.battleUI.FindUnitButton(knight);
			JobEnergyPool pool = manager.jobEnergyPool;
			int need = knight.m_player_data.special_motion_info.need_energy;
			game.RunUntil(() => { pool.SetNextEnergyType(GameClass.WeaponParams.eJobType.ATTACKER); return pool.IsHasEnergy(knight.jobTypes, need); }, 1200, "knight's energy");
			game.RunUntil(() => { if (manager.battleUI.IsCanPushUnitButton() && Time.frameCount % 20 == 0) button.OnClick(); return manager.battleUI.StateSelectArea(); }, 600, "skill's area");
			return knight;
		}

		/// <summary>
		/// The flashback's screen, as its prefab ("Scenes/Flashback") holds it: the battle screen's parts
		/// with the flashback's manager and UI, its scenes' animator (whose clips' events reach the manager),
		/// its choice button and no energy pool; and the art its heroes, enemies and stage load.
		/// </summary>
		static FlashbackManager BuildFlashbackScene(SceneManager _scene_manager)
		{
			Child(Prefab<Transform>("BtlBg/Stage_0001/Stage_0001").gameObject, "PanelStageNear");
			foreach (string hero in new[] { "Weapon_1012", "Weapon_1041", "Weapon_4601", "Weapon_4701" })
			{
				HeroModel(hero);
			}
			AnimationOverride atlas_motion = Prefab<AnimationOverride>("Units/Weapon_1021/Weapon_1021");
			atlas_motion.motionPath = "Units/Weapon_1021";
			GameObject atlas = atlas_motion.gameObject;
			atlas.AddComponent<UnitSpecialMotionSetting>().smSettingParams = new[] { new UnitSpecialMotionSetting.SpecialMotionSettingParam() };
			foreach (string enemy in new[] { "Ene0017_Msize/Ene0017_Msize", "Ene0018/Ene0018", "Ene0017/Ene0017", "Ene9999/Ene9999" })
			{
				UnitModel<EventReceiverEnemyZako>("Ene/" + enemy, 40f);
			}
			BuildBattleScene<FlashbackManager, FlashbackUI>(_scene_manager);
			FlashbackManager manager = _scene_manager.sceneRootObject.GetComponent<FlashbackManager>();
			manager.animHandle = Child<Animator>(manager.gameObject, "Flashback");
			manager.animHandle.gameObject.AddComponent<EventReceiverAi>();
			FlashbackUI ui = (FlashbackUI)manager.battleUI;
			ui.scenarioButton = Child<ScenarioSelectButton>(ui.gameObject, "ScenarioSelectButton");
			ui.scenarioButton.gameObject.AddComponent<Animator>();
			Child<UILabel>(ui.scenarioButton.gameObject, "Pivot/BackGround/Sprite/Lbl1_Title");
			ui.scenarioButton.gameObject.SetActive(false);
			Object.Destroy(ui.transform.Find("FooterTopUI/JobEnergyPool").gameObject);
			return manager;
		}

		[Fact]
		public void Opening_flashback_loads_its_enemies_and_runs_to_its_end()
		{
			using LoggedInGame game = new LoggedInGame();
			// Once the splash has gone on, the title sends a player without the opening's flag to the
			// flashback (TitleManager.NextScene); the blinder's clips end with the change of screen and its opening.
			SceneManager scene_manager = SceneManager.Search();
			BlinderPanel blinder = BlinderPanel.instance;
			game.RunUntil(() => blinder.animator.GetCurrentAnimatorStateInfo(0).IsName("FadeIn"), 300, "splash's end");
			scene_manager.ChangeSceneWithAnimation("Flashback", BlinderPanel.eBlindType.BLIND);
			game.RunUntil(() => blinder.animator.GetCurrentAnimatorStateInfo(0).IsName("Blind"), 100, "blinder closing");
			blinder.OnCloseEnd();
			game.RunUntil(() => scene_manager.sceneRootObject != null && scene_manager.sceneRootObject.name == "Flashback", 100, "flashback screen");
			FlashbackManager manager = BuildFlashbackScene(scene_manager);
			EngineHost.Step(2);
			EngineHost.ThrowExceptions = true;
			game.RunUntil(() => blinder.animator.GetCurrentAnimatorStateInfo(0).IsName("ToScene"), 100, "blinder opening");
			blinder.OnOpenEnd();

			// Its four enemies and its last boss are loaded with their models.
			game.RunUntil(() => manager.unitManager.enemyUnits.Count == 5, 300, "flashback's enemies");
			Assert.All(manager.unitManager.enemyUnits, enemy => Assert.NotNull(enemy.unitImage.GetComponentInChildren<EventReceiverEnemyZako>()));

			// Its scenes end with their clips' notifications (the clips are art, not here), fired as the
			// engine would while the flashback waits on a scene rather than on a talk; the player takes the
			// choice it offers; at its end the blinder closes on the way to the world map.
			EventReceiverAi clips = manager.animHandle.GetComponent<EventReceiverAi>();
			FlashbackManager.FLASHBACK_PHASE[] talks = { FlashbackManager.FLASHBACK_PHASE.FIRST_TALK, FlashbackManager.FLASHBACK_PHASE.SECOND_TALK, FlashbackManager.FLASHBACK_PHASE.THIRD_TALK, FlashbackManager.FLASHBACK_PHASE.FIFTH_TALK, FlashbackManager.FLASHBACK_PHASE.AFTER_ATTACK };
			game.RunUntil(() =>
			{
				UICamera.Click(((FlashbackUI)manager.battleUI).scenarioButton.gameObject);
				if (Time.frameCount % 30 == 0 && System.Array.IndexOf(talks, Get<FlashbackManager.FLASHBACK_PHASE>(manager, "m_current_phase")) < 0)
				{
					clips.OnNotify(BattleManager.BATTLE_NOTIFICATION.ANIM_OVER);
				}
				return blinder.animator.GetCurrentAnimatorStateInfo(0).IsName("Blind");
			}, 3000, "flashback's end");
			Assert.Equal("Hold on. I will not leave you behind!", manager.battleUI.transform.Find("BattleScenario/Left/ScenarioFrame/Pivot/Lbl1_Text").GetComponent<UILabel>().text);
			blinder.OnCloseEnd();
			game.RunUntil(() => scene_manager.sceneRootObject != null && scene_manager.sceneRootObject.name == "WorldMap", 100, "world map");
		}

		/// <summary>The continue popup's prefab (Popup/PopupBattleContinue): its buttons, counts and drop list.</summary>
		static void ContinuePopupPrefab()
		{
			PopupBattleContinue popup = Prefab<PopupBattleContinue>("Popup/PopupBattleContinue");
			GameObject p = popup.gameObject;
			p.AddComponent<UIPanel>();
			p.AddComponent<Animator>();
			Set(popup, "m_button_yes", Child<UIButton>(p, "TransformObject/Yes"));
			Child<UILabel>(p, "TransformObject/Yes/Lbl1_Count");
			Set(popup, "m_button_no", Child<UIButton>(p, "TransformObject/No"));
			Set(popup, "m_parent_item", Child<UIGrid>(p, "TransformObject/Items"));
			Widgets<UILabel>(p, "TransformObject/Coin/Lbl1_Coin", "TransformObject/Orb/Lbl1_Orb");
		}

		[Fact]
		public void Lost_battle_offers_continue_and_the_continue_revives_the_units()
		{
			using LoggedInGame game = new LoggedInGame();
			ContinuePopupPrefab();
			int jewels = ServerCache.cacheUserData.jewel;
			BattleManager manager = StartBattle(game);
			UnitManager units = manager.unitManager;

			// No hero is sent: the enemies reach the ship and sink it.
			game.RunUntil(() => manager.state == BattleManager.eState.RESULT_FIX, 3000, "battle lost");
			Assert.True(units.cannonUnit.isDeadEnd);
			PopupBattleContinue popup = null;
			game.RunUntil(() => (popup = PopupListManager.instance.activePopup as PopupBattleContinue) != null && popup.state == PopupController.eState.OPEN_DONE, 300, "continue offered");

			// The player continues: the jewels are spent and the battle goes on with the ship revived.
			UICamera.Click(popup.transform.Find("TransformObject/Yes").gameObject);
			game.RunUntil(() => manager.state == BattleManager.eState.BATTLE, 300, "battle resumed");
			Assert.Equal(jewels - ServerCache.battleStartData.continue_cost, ServerCache.cacheUserData.jewel);
			Assert.False(units.cannonUnit.isDeadEnd);
			Assert.Equal(units.cannonUnit.lifeHpMax, units.cannonUnit.lifeHp);
			Assert.True(units.cannonUnit.IsCanSpwanUnit());
		}

		[Fact]
		public void Weapon_quest_starts_from_the_deck_popup_and_posts_its_result()
		{
			using LoggedInGame game = new LoggedInGame();
			ServerManager.GetWeaponQuest quests = ServerManager.GetWeaponQuest.instance;
			quests.Request(new[] { 1011 });
			game.RunUntil(quests.IsFinished, 100, "weapon quests");
			quests.Reflection();
			// Chosen on the class-up screen, as PopupSelectQuestEvolution does.
			GameClass.WeaponQuestInfo.WeaponQuest quest = ServerCache.cacheGameData.weaponQuestInfo.FindQuest(101101);
			WorldMapSelectQuest.Change(quest, true);
			ServerCache.battleDataParams.quest_type = ServerCache.BattleStartData.eType.WEAPON_QUEST;
			ServerCache.battleDataParams.weapon_quest_id = quest.weapon_quest_id;
			int genki = ServerCache.cacheUserData.genki_point;
			SceneManager scene_manager = SceneManager.Search();
			PressStartBattle(scene_manager);
			game.RunUntil(() => BlinderPanel.instance.animator.GetCurrentAnimatorStateInfo(0).IsName("Blind"), 100, "blinder closing");
			Assert.Equal(genki - 5, ServerCache.cacheUserData.genki_point);
			Assert.Equal(ServerCache.BattleStartData.eType.WEAPON_QUEST, ServerCache.battleStartData.quest_type);
			Assert.Equal(3, ServerCache.battleStartData.battle_data.playerUnits.Length);

			int money = ServerCache.cacheUserData.money;
			BattleResultManager.BattleResultNeedData won = new BattleResultManager.BattleResultNeedData(GlobalObject.Instance.user_guid, true, null, 0, ServerCache.cacheGameData.decks[0].userUnitIds, 1, 1, true, true, true);
			ServerManager.WeaponQuestBattleResult result = ServerManager.WeaponQuestBattleResult.instance;
			result.RequestDontAnim(GlobalObject.Instance.user_guid, ServerCache.battleStartData.weapon_quest_id, won);
			game.RunUntil(result.IsFinished, 100, "weapon quest result");
			Assert.True(result.isSuccess);
			result.Reflection();
			Assert.Equal(money + 80, ServerCache.cacheUserData.money);
			Assert.True(ServerCache.cacheGameData.weaponQuestInfo.FindQuest(101101).isCleared);
		}

		[Fact]
		public void Battle_talk_shows_a_line_of_the_same_hero_that_comes_while_his_bubble_closes()
		{
			using LoggedInGame game = new LoggedInGame();
			// The battle screen's talk bubbles, as its prefab holds them.
			GameObject talk = new GameObject("BattleScenario");
			foreach (string side in new[] { "Right/ScenarioFrame", "Left/ScenarioFrame" })
			{
				Child<Animator>(talk, side);
				Widgets<UILabel>(talk, side + "/Pivot/Lbl1_Name", side + "/Pivot/Lbl1_Text");
				Child<UISprite>(talk, side + "/Pivot/Attach/Icon/Sprite");
			}
			BattleTalkController controller = talk.AddComponent<BattleTalkController>();
			controller.Init();
			BattleTalk bubble = talk.transform.Find("Right/ScenarioFrame").GetComponent<BattleTalk>();
			GameClass.BattleTalkInfo first = new GameClass.BattleTalkInfo() { unit_id = 101, side = BattleTalk.eType.RIGHT, text = "Go!" };
			GameClass.BattleTalkInfo next = new GameClass.BattleTalkInfo() { unit_id = 101, side = BattleTalk.eType.RIGHT, text = "Again!" };

			// A talk's line is shown and the talk ends, as BattleTalkManager runs them; while the bubble
			// closes, the next talk starts with a line of the same hero.
			controller.StartTalk(new[] { first });
			game.RunUntil(() => { controller.Run(); return bubble.IsTalkOpen(); }, 100, "first line");
			controller.EndTalk();
			game.RunUntil(() => { controller.Run(); return bubble.IsTalkClose(); }, 100, "bubble closing");
			controller.StartTalk(new[] { next });

			game.RunUntil(() => { controller.Run(); return bubble.IsTalkOpen(); }, 200, "next line shown");
			Assert.Equal("Again!", talk.transform.Find("Right/ScenarioFrame/Pivot/Lbl1_Text").GetComponent<UILabel>().text);
		}
	}
}
