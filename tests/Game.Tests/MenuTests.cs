using System;
using System.IO;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using UnityEngine;
using Xunit;
using static Game.Tests.Host;

namespace Game.Tests
{
	/// <summary>
	/// The menu, scenario and boot helpers: the texts and sounds read from the shipped data files, the
	/// scenario queue of the scene changes and a scenario file read into its commands, the tutorial
	/// flags, the server-time timers, the world map state order, the local save file, the splash
	/// logo's sound and the move-password popup.
	/// </summary>
	[Collection("Engine")]
	public class MenuTests
	{
		/// <summary>
		/// Used to reach private instance members, such as PopupMoveUserPasswordInput.Load.
		/// </summary>
		const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;

		public MenuTests()
		{
			// Runs before every test, because xUnit makes a new MenuTests for each one.
			EngineHost.Reset();
		}

		[Fact]
		public void Texts_windows_and_tips_are_read_by_key_from_the_data_files()
		{
			// The {0} placeholder comes back as it is, for the caller to format.
			Assert.Equal("Ver. {0}", StaticTextLoader.GetCommonTextByKey("VersionText"));
			Assert.Equal("Connection error", StaticTextLoader.GetLocalTextByKey("ConnectFailure_Title"));
			// An unknown key gives an empty text, which LabelTextSetter takes as "keep the label".
			Assert.Equal(string.Empty, StaticTextLoader.GetCommonTextByKey("NoSuchKey"));
			// A known key gives its stored number, and an unknown key gives 0 rather than an
			// error.
			Assert.Equal(3600, StaticTextLoader.GetReloadTime("CheckVersion"));
			Assert.Equal(0, StaticTextLoader.GetReloadTime("NoSuchKey"));

			s_window_text.Record record = StaticTextLoader.GetWindowText("ScenarioSkip");
			Assert.Equal("Skip the story?", record.contents);
			// PopupItemSellConfirmation falls back to its own text on null.
			Assert.Null(StaticTextLoader.GetWindowText("NoSuchKey"));

			// A null scene list gives every tip, and a list keeps only the records whose scene is
			// in it; 3 is the count of shipped tips for WorldMap and Town together.
			s_tips_text.Record[] all = StaticTextLoader.GetTipsTexts(null);
			s_tips_text.Record[] map = StaticTextLoader.GetTipsTexts(new string[] { "WorldMap", "Town" });
			Assert.True(all.Length > map.Length);
			Assert.Equal(3, map.Length);
			Assert.All(map, r => Assert.Contains(r.scene, new[] { "WorldMap", "Town" }));
		}

		// NameValidate is internal to the game, so it is called by name.
		private static string CheckName(string _name)
		{
			// throwOnError is true, so a missing type fails here with a clear error instead of a
			// null reference later.
			Type name_validate = Type.GetType("NameValidate, Assembly-CSharp", true);
			// IsValid is static, so the target is null; its result is compared by its ToString
			// name.
			return name_validate.GetMethod("IsValid").Invoke(null, new object[] { _name }).ToString();
		}

		[Fact]
		public void Name_check_refuses_a_name_holding_a_shipped_ng_word()
		{
			// The ng word is found inside a longer name, not only as the whole name.
			Assert.Equal("Invalid", CheckName("myadminname"));
			// A name of only spaces is reported as Empty, not Invalid.
			Assert.Equal("Empty", CheckName("   "));
			Assert.Equal("Valid", CheckName("Alisia"));
		}

		[Fact]
		public void Sound_manager_plays_a_track_once_and_fades_it_out()
		{
			GameObject go = new GameObject("SoundManager");
			SoundManager manager = go.AddComponent<SoundManager>();
			// Starts the title track with the arguments 1 and 0; the test then tells this id apart
			// from another id.
			manager.PlayBGM((int)SoundInfo.eBGMId.BGM_ID_TITLE, 1f, 0f);
			Assert.True(manager.IsBGMPlaying((int)SoundInfo.eBGMId.BGM_ID_TITLE));
			Assert.False(manager.IsBGMPlaying((int)SoundInfo.eBGMId.BGM_ID_TOWN));
			// A fading track no longer counts as playing, so the same id can start again.
			manager.StopBGM(0.5f);
			Assert.False(manager.IsBGMPlaying((int)SoundInfo.eBGMId.BGM_ID_TITLE));
			// An id with no clip in the list leaves the music as it is.
			manager.PlayBGM(999, 1f, 0f);
			// No track of id 999 counts as playing afterwards.
			Assert.False(manager.IsBGMPlaying(999));
		}

		[Fact]
		public void Lowered_effect_gets_its_normal_volume_back()
		{
			SoundManager manager = new GameObject("SoundManager").AddComponent<SoundManager>();
			// The effect volume is set to 0.5 first, so the base value and the lowered value can
			// be told apart.
			manager.SetSeVolume(0.5f);
			manager.PlaySEById((int)SoundInfo.eSeId.GACHA_GET_SSR, true);
			// One frame lets the effect start before its source is read.
			EngineHost.Step();
			// The test reads the playing effect from the manager's second AudioSource.
			AudioSource se = manager.GetComponents<AudioSource>()[1];
			Assert.Equal(0.5f, se.volume, 3);

			// As ClassLegendRareEffectManager does: down to 30 percent under a voice, then back.
			manager.ChangeSEVolume(SoundInfo.eSeId.GACHA_GET_SSR, manager.GetSeVolume() * 0.3f);
			EngineHost.Step();
			// 0.5 times 0.3 gives 0.15.
			Assert.Equal(0.15f, se.volume, 3);
			// GetSeVolume still gives 0.5 here, so the lowering changed only the playing source
			// and not the stored effect volume.
			manager.ChangeSEVolume(SoundInfo.eSeId.GACHA_GET_SSR, manager.GetSeVolume());
			EngineHost.Step();
			Assert.Equal(0.5f, se.volume, 3);
		}

		[Fact]
		public void Tutorial_flags_are_bits_of_the_server_value()
		{
			Tutorial tutorial = new Tutorial();
			// Each flag is bit n of the long, where n is the enum value, so two flags are set by
			// OR-ing their shifted bits.
			tutorial.flag = (1L << (int)Tutorial.eFlags.OPENING) | (1L << (int)Tutorial.eFlags.QUEST_COUNTER_DESC);
			Assert.True(tutorial.IsOnFlag(Tutorial.eFlags.OPENING));
			Assert.True(tutorial.IsOnFlag(Tutorial.eFlags.QUEST_COUNTER_DESC));
			Assert.False(tutorial.IsOnFlag(Tutorial.eFlags.GACHA));
			// NONE is never a finished tutorial, even with every bit set.
			tutorial.flag = -1L;
			Assert.False(tutorial.IsOnFlag(Tutorial.eFlags.NONE));
		}

		[Fact]
		public void Scenario_plays_once_at_the_scene_change_of_its_timing()
		{
			ScenarioEventManager manager = new ScenarioEventManager();
			GameClass.ScenarioEvent before = new GameClass.ScenarioEvent();
			before.file_path = "World0001Normal/Quest_01";
			before.timing = GameClass.ScenarioEvent.eTiming.BATTLE_BEGIN;
			before.next_scene = "Battle";
			GameClass.ScenarioEvent empty = new GameClass.ScenarioEvent();
			empty.timing = GameClass.ScenarioEvent.eTiming.GO_WORLDMAP;
			// A scenario is queued by Set; the one with no file path is dropped there.
			manager.Set(before);
			manager.Set(empty);

			// The empty scenario was not queued, so going to the map plays nothing.
			Assert.False(manager.Play("Title", "WorldMap"));
			// The change from the map to the battle matches the queued scenario's next scene, so
			// it plays and becomes the active one.
			Assert.True(manager.Play("WorldMap", "Battle"));
			Assert.Same(before, manager.GetActiveScenario());
			// The path is the file path with "Scenario/" put in front.
			Assert.Equal("Scenario/World0001Normal/Quest_01", manager.GetScenarioPath());
			// It left the queue: the next change to the battle plays nothing.
			Assert.False(manager.Play("WorldMap", "Battle"));

			manager.SkipOn();
			manager.EndOn();
			Assert.True(manager.IsSkip() && manager.IsEnd());
			// ResetEndFlag clears the skip flag as well as the end flag.
			manager.ResetEndFlag();
			Assert.False(manager.IsSkip() || manager.IsEnd());
			manager.ClearActiveScenario();
			// With no active scenario there is no path.
			Assert.Null(manager.GetScenarioPath());
		}

		// Reads a scenario script written to a test resources folder under Scenario/Test.
		static List<ScenarioInfo> AnalyzeScenario(string _name, string _text)
		{
			// The resources path is saved here and put back in finally, so other tests read the
			// shipped resources again.
			string resources = EngineHost.ResourcesPath;
			// One fixed temp folder serves every call; each test writes its own file name.
			string dir = Path.Combine(Path.GetTempPath(), "menu-tests-resources");
			Directory.CreateDirectory(Path.Combine(dir, "Scenario", "Test"));
			File.WriteAllText(Path.Combine(dir, "Scenario", "Test", _name + ".txt"), _text);
			try
			{
				EngineHost.ResourcesPath = dir;
				// The analyzer takes the path under the resources folder with no ".txt".
				return new ScenarioAnalyzer().ScenarioAnalyze("Scenario/Test/" + _name);
			}
			finally
			{
				EngineHost.ResourcesPath = resources;
			}
		}

		[Fact]
		public void Scenario_file_is_read_into_speaker_text_pauses_and_commands()
		{
			// The comment line and the blank line give no command; the speaker line gives PREFIX,
			// the [l] between Hello and Bye splits the text with a PAUSE, the @ line gives PLAY_SE
			// and [p] gives PAGE_CHANGE.
			List<ScenarioInfo> infos = AnalyzeScenario("Quest_01",
				"; a comment\r\n#Alisia:\r\nHello[l]Bye\r\n\r\n@play_se id=\"12\" loop=\"true\"\r\n[p]\r\n");

			// The last CHANGE_SCENE has no line in the script, so the analyzer adds it after the
			// last line.
			Assert.Equal(new[] { ScenarioInfo.eCommand.PREFIX, ScenarioInfo.eCommand.SET_TEXT, ScenarioInfo.eCommand.PAUSE,
				ScenarioInfo.eCommand.SET_TEXT, ScenarioInfo.eCommand.PLAY_SE, ScenarioInfo.eCommand.PAGE_CHANGE,
				ScenarioInfo.eCommand.CHANGE_SCENE }, infos.ConvertAll(_i => _i.command));
			Assert.Equal("Alisia", infos[0].text);
			Assert.Equal("Hello", infos[1].text);
			Assert.Equal("Bye", infos[3].text);
			// The id attribute is read as the number 12 and loop="true" as the flag.
			Assert.Equal(12, infos[4].ivalue);
			Assert.True(infos[4].flag);
		}

		[Fact]
		public void Named_line_with_an_inline_command_keeps_its_text_around_the_command()
		{
			// Speaker, text, pause, text and page change all sit on one line here and still give
			// the same commands as when on separate lines.
			List<ScenarioInfo> infos = AnalyzeScenario("Quest_02", "#Alisia:Hello[l]Bye[p]\r\n");

			Assert.Equal(new[] { ScenarioInfo.eCommand.PREFIX, ScenarioInfo.eCommand.SET_TEXT, ScenarioInfo.eCommand.PAUSE,
				ScenarioInfo.eCommand.SET_TEXT, ScenarioInfo.eCommand.PAGE_CHANGE, ScenarioInfo.eCommand.CHANGE_SCENE }, infos.ConvertAll(_i => _i.command));
			Assert.Equal("Alisia", infos[0].text);
			Assert.Equal("Hello", infos[1].text);
			Assert.Equal("Bye", infos[3].text);
		}

		[Fact]
		public void Scenario_line_that_cannot_be_read_is_reported()
		{
			// Console.Error is swapped for a StringWriter to catch the analyzer's report and is
			// put back in finally, even if the analysis throws.
			TextWriter error = Console.Error;
			StringWriter log = new StringWriter();
			try
			{
				Console.SetError(log);
				// A speaker line without its colon.
				AnalyzeScenario("Quest_04", "#Alisia Hello\r\n");
			}
			finally
			{
				Console.SetError(error);
			}

			// The report quotes the line it could not read.
			Assert.Contains("#Alisia Hello", log.ToString());
		}

		[Fact]
		public void Scenario_times_and_positions_read_alike_where_the_decimal_mark_is_a_comma()
		{
			System.Globalization.CultureInfo culture = System.Globalization.CultureInfo.CurrentCulture;
			List<ScenarioInfo> infos;
			try
			{
				// In de-DE the decimal mark is a comma, so culture-dependent parsing would misread
				// "0.5" and "1.5".
				System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
				// pos holds three numbers separated by commas, which is why a comma decimal mark
				// would clash with it.
				infos = AnalyzeScenario("Quest_03", "[set_bg storage=\"bg\" time=\"0.5\"]\r\n[move_image anim=\"in\" pos=\"1.5,2,0\"]\r\n");
			}
			finally
			{
				System.Globalization.CultureInfo.CurrentCulture = culture;
			}

			Assert.Equal(0.5f, infos[0].time);
			// 1.5 read as the x part of the position shows the comma is kept as the separator and
			// the dot as the decimal mark.
			Assert.Equal(1.5f, infos[1].pos.x);
		}

		[Fact]
		public void Scenario_choice_waits_for_its_appear_animation_to_play_through()
		{
			GameObject go = new GameObject("Select");
			// The button plays its appear animation on this Animator.
			go.AddComponent<Animator>();
			ScenarioSelectButton button = go.AddComponent<ScenarioSelectButton>();
			button.Init(0, "Yes", 0.1f, null, "yes");

			// The delay has passed and the appear animation has started, but not played through.
			EngineHost.Step(10);
			Assert.False(button.IsOpenAnimationFinished());
			// Within 60 more frames the animation plays through and the check turns true.
			Assert.True(EngineHost.RunUntil(() => button.IsOpenAnimationFinished(), 60));
		}

		[Fact]
		public void Scenario_fade_colour_is_read_from_hex_into_the_mask()
		{
			GameObject root = new GameObject("Scenario");
			// The viewer looks up its children by these paths, so they are made before the viewer
			// is added.
			Child(root, "Camera(10)UI/Panel(02)UI/BackLog/ScrollView/Lbl1_Title").AddComponent<UILabel>();
			Child(root, "Camera(10)UI/Panel(60)Mask");
			ScenarioViewer viewer = root.AddComponent<ScenarioViewer>();
			// The private character list and narration window are filled in by reflection, as
			// there is no prefab to give them.
			typeof(ScenarioViewer).GetField("m_character_list", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
				.SetValue(viewer, new List<ScenarioCharaController>());
			typeof(ScenarioViewer).GetField("m_narration_window", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
				.SetValue(viewer, new GameObject("Narration").AddComponent<ScenarioNarrationWindow>());
			// The mask already shows this pattern, so the fade only recolours its tiles.
			ScreenMask mask = root.GetComponentInChildren<ScreenMask>();
			GameObject tile = new GameObject("Tile");
			UISprite sprite = new GameObject("Sprite").AddComponent<UISprite>();
			sprite.transform.SetParent(tile.transform);
			// The pattern name "Mask" matches the name in front of the colon in the fade text, so
			// the fade only recolours.
			typeof(ScreenMask).GetField("mask_pattern", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(mask, "Mask");
			// The one tile's child sprite is what the fade colours.
			typeof(ScreenMask).GetField("objs", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(mask, new List<GameObject>() { tile });

			// The text after the colon is RRGGBB: FF gives 255/255 = 1, 80 gives 128/255 (about
			// 0.502), 00 gives 0.
			viewer.SetFade(new ScenarioInfo(0f, Vector3.zero, ScenarioInfo.eCommand.SET_FADE, "Mask:FF8000", false, 0, 40f));
			Assert.Equal(1f, sprite.color.r, 3);
			Assert.Equal(128f / 255f, sprite.color.g, 3);
			Assert.Equal(0f, sprite.color.b, 3);
		}

		[Fact]
		public void Scenario_face_cross_fade_takes_its_whole_fade_time()
		{
			ScenarioCharaController chara = new GameObject("Chara").AddComponent<ScenarioCharaController>();
			SpriteRenderer body = new GameObject("Character").AddComponent<SpriteRenderer>();
			body.color = Color.white;
			SpriteRenderer old_face = new GameObject("Normal").AddComponent<SpriteRenderer>();
			SpriteRenderer new_face = new GameObject("Smile").AddComponent<SpriteRenderer>();
			System.Reflection.BindingFlags flags = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance;
			// A straight curve from (0,0) to (1,1), so the curve's value equals the fade's
			// progress.
			typeof(ScenarioCharaController).GetField("m_curve", flags).SetValue(chara, new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f)));
			typeof(ScenarioCharaController).GetField("m_character_sprite", flags).SetValue(chara, body);
			typeof(ScenarioCharaController).GetField("m_curr_face_sprite", flags).SetValue(chara, old_face);
			// As SetFace leaves it: a one second fade to the next face, from its start.
			typeof(ScenarioCharaController).GetField("m_next_face_sprite", flags).SetValue(chara, new_face);
			typeof(ScenarioCharaController).GetField("m_face_fade_time", flags).SetValue(chara, 1f);
			System.Reflection.MethodInfo update = typeof(ScenarioCharaController).GetMethod("UpdateFaceColor", flags);

			// A quarter of the one second fade: the method gives false as the fade is not done,
			// the new face is at 0.25 alpha and the old one at 1 - 0.25 = 0.75.
			Assert.False((bool)update.Invoke(chara, new object[] { 0.25f }));
			Assert.Equal(0.25f, new_face.color.a, 3);
			Assert.Equal(0.75f, old_face.color.a, 3);
		}

		[Fact]
		public void Timers_fire_when_due_and_a_watched_key_counts_its_running_timers()
		{
			// A shared instance, so its timers and watched keys reach across calls until cleared.
			TimerManager timers = TimerManager.instance;
			int fired = 0;
			timers.setWatchKey("INQUIRY");
			timers.registerEvent("INQUIRY", DateTime.Now.AddMinutes(10), null);
			// This timer is already due, being one second in the past.
			timers.registerEvent("INQUIRY", DateTime.Now.AddSeconds(-1), new EventDelegate(() => fired++));
			timers.registerEvent("OTHER", DateTime.Now.AddMinutes(10), null);
			// Both INQUIRY timers count, whether due or not; the OTHER timer does not.
			Assert.Equal(2, timers.getWatchKey("INQUIRY"));
			// Keys not watched report nothing.
			Assert.Equal(0, timers.getWatchKey("OTHER"));

			// The due timer fires and leaves, so INQUIRY has 1 timer running.
			timers.Update();
			Assert.Equal(1, fired);
			Assert.Equal(1, timers.getWatchKey("INQUIRY"));
			// The fired timer is gone, so a second Update does not fire it again.
			timers.Update();
			Assert.Equal(1, fired);
			timers.clearWatchKey("INQUIRY");
			Assert.Equal(0, timers.getWatchKey("INQUIRY"));
		}

		/// <summary>
		/// Test states that count their Enter and Update calls in static fields.
		/// </summary>
		private class FirstState : WorldMapState
		{
			public static int entered;
			public override void Enter() { entered++; }
			public override void Update() { }
		}

		private class SecondState : WorldMapState
		{
			public static int entered, updated;
			public override void Enter() { entered++; }
			public override void Update() { updated++; }
		}

		[Fact]
		public void World_map_states_follow_the_order_they_were_added_in()
		{
			// The counters are static, so they are set back to 0 before the states are used.
			FirstState.entered = SecondState.entered = SecondState.updated = 0;
			// Sets FirstState as the GET_STAGE_DATA state; SecondState is then added for
			// GET_TOWN_DATA.
			WorldMapState.Initialize<FirstState>(null, WorldMapState.eState.GET_STAGE_DATA);
			WorldMapState.AddState<SecondState>(WorldMapState.eState.GET_TOWN_DATA);
			// Runs the current state's update; the state stays GET_STAGE_DATA.
			WorldMapState.UpdateState();
			Assert.Equal(WorldMapState.eState.GET_STAGE_DATA, WorldMapState.stateCur);

			// The change is immediate: the new state enters and runs its first update at once.
			WorldMapState.SetNextState();
			Assert.Equal(WorldMapState.eState.GET_TOWN_DATA, WorldMapState.stateCur);
			Assert.Equal(1, SecondState.entered);
			Assert.Equal(1, SecondState.updated);
			WorldMapState.UpdateState();
			Assert.Equal(2, SecondState.updated);

			// WAIT_COROUTINE has no handler, so waiting runs no state's update.
			WorldMapState.ChangeStateImmediate(WorldMapState.eState.WAIT_COROUTINE);
			WorldMapState.UpdateState();
			Assert.Equal(2, SecondState.updated);
			// FirstState was entered only once, at Initialize, through all the changes.
			Assert.Equal(1, FirstState.entered);
		}

		[Fact]
		public void Town_building_shows_the_model_of_the_grade_its_level_reaches()
		{
			GameObject global = new GameObject("Global");
			global.AddComponent<ServerTime>();
			GlobalObject global_object = global.AddComponent<GlobalObject>();
			// The building reads its level-to-grade table from this cache: building 7 is grade 1
			// at level 1 and grade 2 at level 2.
			global_object.serverTownStaticChache = new GameClass.TownStaticDatas();
			global_object.serverTownStaticChache.town_buildings_level_params = new List<GameClass.TownBuildingLevelParam>() {
				new GameClass.TownBuildingLevelParam() { building_id = 7, level = 1, grade = 1 },
				new GameClass.TownBuildingLevelParam() { building_id = 7, level = 2, grade = 2 },
			};

			// The grade models are the Body children named Grade1 and Grade2, which the building
			// shows or hides.
			GameObject go = new GameObject("MBuild007");
			GameObject body = new GameObject("Body");
			body.transform.SetParent(go.transform);
			GameObject grade1 = new GameObject("Grade1");
			GameObject grade2 = new GameObject("Grade2");
			grade1.transform.SetParent(body.transform);
			grade2.transform.SetParent(body.transform);
			TownBuildingDivination building = go.AddComponent<TownBuildingDivination>();

			GameClass.UserTownBuilding user_building = new GameClass.UserTownBuilding() { building_id = 7, level = 1 };
			GameClass.TownBuilding static_building = new GameClass.TownBuilding() { id = 7 };
			// At level 1 only the grade 1 model is shown.
			building.Init(user_building, static_building);
			Assert.Equal(7, building.buildingId);
			Assert.True(grade1.activeSelf);
			Assert.False(grade2.activeSelf);

			// A levelup to level 2 reaches grade II: the grade II model replaces the grade I one.
			building.UpdateParam(new GameClass.UserTownBuilding() { building_id = 7, level = 2 }, static_building);
			// The new level is given first by UpdateParam; the levelup event then switches the
			// model.
			building.SendEventLevelup();
			Assert.Equal(2, building.buildingGrade);
			Assert.False(grade1.activeSelf);
			Assert.True(grade2.activeSelf);
		}

		[Fact]
		public void World_stage_icons_and_roads_are_read_from_the_world_file()
		{
			StageIconDataManager manager = new StageIconDataManager();
			// World 1 has a shipped world file.
			StageIconDatas datas = manager.GetData(1);
			Assert.NotNull(datas);
			Assert.Equal(1, datas.WorldId);
			// The icon of stage 102 is labelled "1-2" and holds its position and the ship's
			// offset.
			StageIconData icon = datas.GetIconData(102);
			Assert.Equal("1-2", icon.LabelText);
			Assert.Equal(new Vector3(100f, 50f, 0f), icon.IconPosition);
			Assert.Equal(new Vector3(0f, 80f, 0f), icon.ShipPositionOffset);

			// Roads are found by their start stage; stage 101 has one road, which ends at 102.
			List<StageRoadRootData> roads = datas.GetRoadRootDataByStart(101);
			Assert.Single(roads);
			Assert.Equal(102, roads[0].EndStageId);
			// The road's dot positions come back in the file's order.
			Assert.Equal(new List<Vector3>() { new Vector3(-200f, -60f, 0f), new Vector3(-100f, -20f, 0f), new Vector3(0f, 20f, 0f) },
				new List<Vector3>(roads[0].GetRoadIconPositions()));

			// Read once: the same data until LoadData forgets it. A world with no file has none.
			Assert.Same(datas, manager.GetData(1));
			// LoadData drops the read data, so the next GetData reads the file again into a new
			// object.
			manager.LoadData();
			Assert.NotSame(datas, manager.GetData(1));
			// World 2 has no file, so GetData gives null.
			Assert.Null(manager.GetData(2));
		}

		[Fact]
		public void Stage_opening_reveals_the_road_dots_before_the_opened_stage()
		{
			// The objects are named by stage id or dot index, and the names record the order in
			// which they appear.
			StageIcon prev = new GameObject("101").AddComponent<StageIcon>();
			StageIcon opened = new GameObject("102").AddComponent<StageIcon>();
			StageIcon other = new GameObject("201").AddComponent<StageIcon>();
			StageIcon dot1 = new GameObject("1").AddComponent<StageIcon>();
			StageIcon dot2 = new GameObject("2").AddComponent<StageIcon>();
			StageIconManager icons = new StageIconManager();
			// The road's dots may be listed out of order; the effect goes by their index.
			WorldMapEffect.RoadRootData road = new WorldMapEffect.RoadRootData() { startStage = prev, endStage = opened,
				roadDatas = new List<WorldMapEffect.RoadData>() {
					new WorldMapEffect.RoadData() { index = 2, icon = dot2 },
					new WorldMapEffect.RoadData() { index = 1, icon = dot1 } } };
			// allRoadDatas is set by reflection, with the one road from stage 101 to 102.
			typeof(StageIconManager).GetProperty("allRoadDatas").SetValue(icons, new List<WorldMapEffect.RoadRootData>() { road });

			WorldMapOpenEffect effect = new WorldMapOpenEffect();
			effect.Init(icons, 1, null, null, GameClass.Quest.eBattleDifficultyMode.NORMAL, false);
			// The second list is the stages now open; the third also holds stage 201, which this
			// opening does not touch.
			effect.SetupOpenStages(prev, new List<StageIcon>() { opened }, new List<StageIcon>() { opened, other });
			// Hides the stage being opened and its road's dots, to be shown by the effect.
			effect.SetAllObjectGraphicsBeforeStage();
			Assert.False(opened.gameObject.activeSelf);
			Assert.False(dot1.gameObject.activeSelf);
			// A stage opening leaves the rest of the area as it is.
			Assert.True(other.gameObject.activeSelf);

			effect.StartStageOpenEffect();
			Assert.False(effect.IsEnd());
			List<string> revealed = new List<string>();
			// Up to 100 frames, each stepping the engine and then the effect, noting the first
			// frame each icon is shown.
			for (int i = 0; i < 100 && !effect.IsEnd(); i++)
			{
				EngineHost.Step();
				effect.Update();
				foreach (StageIcon icon in new[] { dot1, dot2, opened })
				{
					if (icon.gameObject.activeSelf && !revealed.Contains(icon.name)) revealed.Add(icon.name);
				}
			}
			Assert.True(effect.IsEnd());
			// The dots come in index order, 1 then 2, though listed 2 first, and the stage comes
			// last.
			Assert.Equal(new List<string>() { "1", "2", "102" }, revealed);
		}

		[Fact]
		public void Skipped_opening_shows_everything_at_once()
		{
			StageIcon prev = new GameObject("101").AddComponent<StageIcon>();
			StageIcon opened = new GameObject("102").AddComponent<StageIcon>();
			StageIcon area = new GameObject("201").AddComponent<StageIcon>();
			WorldMapOpenEffect effect = new WorldMapOpenEffect();
			effect.Init(new StageIconManager(), 1, null, null, GameClass.Quest.eBattleDifficultyMode.NORMAL, false);
			effect.SetupOpenStages(prev, new List<StageIcon>() { opened }, new List<StageIcon>() { area });
			// Hides the area stages ahead of the area opening.
			effect.SetAllObjectGraphicsBeforeArea();
			Assert.False(area.gameObject.activeSelf);
			effect.StartAreaOpenEffect();
			// A skip ends the effect at once, with the stage and the area shown.
			effect.SkipEffect();
			Assert.True(effect.IsEnd());
			Assert.True(opened.gameObject.activeSelf);
			Assert.True(area.gameObject.activeSelf);
		}

		[Fact]
		public void Local_save_file_reads_back_what_was_written()
		{
			string dir = Path.Combine(Path.GetTempPath(), "menu-tests-save");
			// Deleted and made again so each run starts with an empty folder.
			if (Directory.Exists(dir)) Directory.Delete(dir, true);
			Directory.CreateDirectory(dir);
			// Writes into the given folder and gives true when done.
			Assert.True(LocalSaveData.WriteFile("cache_stage_1", "{\"version\":3}", dir));
			// The file is not stored as plain text.
			Assert.DoesNotContain("version", File.ReadAllText(Path.Combine(dir, "cache_stage_1")));
			Assert.Equal("{\"version\":3}", LocalSaveData.ReadFile("cache_stage_1", dir));
			// A missing file gives null.
			Assert.Null(LocalSaveData.ReadFile("missing", dir));
		}

		[Fact]
		public void Cleaning_the_cache_keeps_the_files_outside_the_cache_folder()
		{
			// Sets up the save folders before writing to the default one and the cache one.
			LocalSaveData.SetUp();
			Assert.True(LocalSaveData.WriteFile("kept.txt", "{}"));
			Assert.True(LocalSaveData.WriteFile("cache_stage_1", "{}", LocalSaveData.CacheDataPath));
			LocalSaveData.CleanCacheFolder();
			// The cache folder's file is gone after cleaning.
			Assert.False(LocalSaveData.IsFileExists("cache_stage_1", LocalSaveData.CacheDataPath));
			// DeleteFile gives true only when the file was there, which shows it was kept; this
			// also removes it for later runs.
			Assert.True(LocalSaveData.DeleteFile("kept.txt"));
		}

		// ABLoader's storage path, cleared with its script object and instance as before the first set-up.
		static FieldInfo FreshAssetLoaderPath()
		{
			// Nulls the loader's three static fields, so the next SetUp meets the loader as before
			// any set-up.
			foreach (string name in new[] { "mScriptGo", "mInstance", "mDataStoragePath" })
			{
				typeof(ABLoader).GetField(name, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
			}
			// Given back so the test can read the storage path that SetUp stores.
			return typeof(ABLoader).GetField("mDataStoragePath", BindingFlags.NonPublic | BindingFlags.Static);
		}

		[Fact]
		public void Asset_loader_keeps_the_storage_path_it_is_set_up_with()
		{
			FieldInfo path = FreshAssetLoaderPath();
			string dir = Path.Combine(Path.GetTempPath(), "menu-tests-bundles");
			ABLoader.SetUp(new GameObject("Loader"), dir, null);
			Assert.Equal(dir, path.GetValue(null));
		}

		[Fact]
		public void Asset_loader_set_up_without_a_storage_path_uses_the_persistent_folder()
		{
			FieldInfo path = FreshAssetLoaderPath();
			ABLoader.SetUp(new GameObject("Loader"), null, null);
			// A null storage path falls back to the engine's persistent folder.
			Assert.Equal(Application.persistentDataPath, path.GetValue(null));
		}

		// A fresh asset loader on an empty storage folder, downloading folder "f" from the files of the folder returned.
		static string FreshAssetLoader(string _name)
		{
			FreshAssetLoaderPath();
			string dir = Path.Combine(Path.GetTempPath(), _name);
			// Deleted so the store folder starts empty and no earlier run's files count as
			// downloaded.
			if (Directory.Exists(dir)) Directory.Delete(dir, true);
			// The loader reads folder "f" under asset_bundles/f/android on the server; the test
			// puts its files there.
			string server = Directory.CreateDirectory(Path.Combine(dir, "server", "asset_bundles", "f", "android")).FullName;
			// The server is the local folder as a file URI; its trailing slash lets the loader add
			// its relative paths.
			ABLoader.SetUp(new GameObject("Loader"), Path.Combine(dir, "store"), new Uri(Path.Combine(dir, "server")).AbsoluteUri + "/");
			return server;
		}

		[Fact]
		public void Asset_loader_calls_back_a_pack_download_once_its_files_are_saved()
		{
			string server = FreshAssetLoader("menu-tests-pack");
			// A pack of 25 one-byte bundles p/b00 to p/b24, more than the loader saves in one frame.
			MemoryStream pack = new MemoryStream();
			BinaryWriter writer = new BinaryWriter(pack);
			// The pack starts with the entry count as a short.
			writer.Write((short)25);
			// Each entry: its name (length and 5 bytes), version, start and size, 17 bytes; the data follow.
			for (int i = 0; i < 25; i++)
			{
				writer.Write((short)5);
				writer.Write(System.Text.Encoding.ASCII.GetBytes("p/b" + i.ToString("00")));
				writer.Write((short)1);
				// Data start after the 2 byte count and 25 entries of 17 bytes (2 + 5 name bytes +
				// 2 + 4 + 4), at offset 427; entry i's byte is at 427 + i.
				writer.Write(2 + 25 * 17 + i);
				writer.Write(1);
			}
			for (int i = 0; i < 25; i++) writer.Write((byte)i);
			File.WriteAllBytes(Path.Combine(server, "p.pack"), pack.ToArray());

			bool? saved = null;
			// The callback checks the last bundle, p/b24, no longer needs an update at version 1,
			// so it proves every file was saved before the call.
			ABLoader.ReqDownload("p", 1, "f", false, ABLoader.DL_TYPE.PACK, null, _name => saved = !ABLoader.IsNeedUpdate("p/b24", 1));
			Assert.True(EngineHost.RunUntil(() => saved != null, 30));
			// Saved is true, not only set, so the check inside the callback held.
			Assert.True(saved);
		}

		[Fact]
		public void Asset_loader_downloads_what_a_finished_download_requests()
		{
			string server = FreshAssetLoader("menu-tests-chain");
			File.WriteAllBytes(Path.Combine(server, "first.unity3d"), new byte[] { 1 });
			File.WriteAllBytes(Path.Combine(server, "second.unity3d"), new byte[] { 2 });
			bool second = false;
			// The second download is requested from inside the first one's completion callback.
			ABLoader.ReqDownload("first", 1, "f", false, ABLoader.DL_TYPE.ASSET_BUNDLE, null, _name => ABLoader.ReqDownload("second", 1, "f", false, ABLoader.DL_TYPE.ASSET_BUNDLE, null, _next => second = true));
			// An exception in the frame loop now fails the test; it is set back off in finally.
			EngineHost.ThrowExceptions = true;
			try
			{
				Assert.True(EngineHost.RunUntil(() => second, 30));
			}
			finally
			{
				EngineHost.ThrowExceptions = false;
			}
		}

		[Fact]
		public void Asset_loader_opens_what_a_finished_open_requests()
		{
			string server = FreshAssetLoader("menu-tests-open");
			File.WriteAllBytes(Path.Combine(server, "a.unity3d"), new byte[] { 1 });
			File.WriteAllBytes(Path.Combine(server, "b.unity3d"), new byte[] { 2 });
			ABLoader.ReqDownload("a", 1, "f");
			ABLoader.ReqDownload("b", 1, "f");
			Assert.True(EngineHost.RunUntil(() => ABLoader.IsSuccessDownload("a") && ABLoader.IsSuccessDownload("b"), 30));
			// Refreshes the loader's index of downloaded bundles before opening them.
			ABLoader.RefreshIndexData();
			// Opening b is requested from inside a's completion callback.
			ABLoader.OpenAsync("a", _name => ABLoader.OpenAsync("b"));
			EngineHost.ThrowExceptions = true;
			try
			{
				Assert.True(EngineHost.RunUntil(() => ABLoader.IsOpen("b"), 30));
			}
			finally
			{
				EngineHost.ThrowExceptions = false;
			}
		}

		[Fact]
		public void Asset_loader_restore_skips_a_button_link_it_cannot_load()
		{
			FreshAssetLoader("menu-tests-restore");
			// The button's handler is in a bundle read only from downloads, which is not downloaded.
			System.Collections.IDictionary load_types = (System.Collections.IDictionary)typeof(ABLoader).GetField("load_type_list", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
			// Marks the test bundle as loaded only from downloads; the enum is private and nested,
			// so it is read by name.
			load_types["menu-tests-missing"] = Enum.Parse(typeof(ABLoader).GetNestedType("eLoadType", BindingFlags.NonPublic), "AB_ONLY");
			ABLinkInfo.Infos infos = new ABLinkInfo.Infos { mIsCutButton = true };
			ABLinkInfo.Info.UIButtonData handler = new ABLinkInfo.Info.UIButtonData { mLinkTo = ABLinkInfo.LINK_TO.ASSET_BUNDLE, mPath = "menu-tests-missing", mName = "Handler", mMethod = "OnTap" };
			infos.Add(new ABLinkInfo.Info("Panel", "Panel/Button", new[] { handler }));
			// An opened bundle from empty memory, carrying the link infos for the panel's button.
			ABLoader.OpendABTable["menu-tests"] = new ABLoader.OpenedAB("menu-tests") { mAssetBundle = AssetBundle.LoadFromMemory(new byte[0]), mInfos = infos };
			GameObject panel = new GameObject("Panel");
			UIButton button = Child(panel, "Button").AddComponent<UIButton>();

			// The handler's bundle cannot be loaded, so the button gets no click handler instead
			// of a failure.
			ABLoader.RestoreInfo(panel, "menu-tests", "Panel");
			Assert.Empty(button.onClick);
		}

		[Fact]
		public void Asset_loader_keeps_its_instance_when_a_second_loader_is_made()
		{
			FreshAssetLoader("menu-tests-second");
			GameObject loader = GameObject.Find("Loader");
			new GameObject("Other").AddComponent<ABLoader>();
			// Two frames let the second loader's start code run.
			EngineHost.Step(2);
			// The first loader keeps its ABLoader component.
			Assert.NotNull(loader.GetComponent<ABLoader>());
		}

		// Seeds the engine's random numbers so that the next Random.Range(0, 100) gives _value.
		static void NextRoll(int _value)
		{
			// Tries seeds from 0 upward until Range(0, 100), whose upper bound is excluded, gives
			// the wanted value.
			int seed = 0;
			while (true)
			{
				UnityEngine.Random.InitState(seed);
				if (UnityEngine.Random.Range(0, 100) == _value)
				{
					// Seeded again with the same seed, so the game's next Range(0, 100) gives that
					// same value.
					UnityEngine.Random.InitState(seed);
					return;
				}
				seed++;
			}
		}

		[Fact]
		public void Splash_plays_the_rare_logo_sound_at_its_stated_percentage()
		{
			// After the first run the rare sound plays for HAMMY_PROB (3) of 100 rolls: 0 to 2.
			PlayerPrefs.SetInt("HasPlayedGame", 1);
			// Each call makes a new splash object with the roll set up, steps one frame for it to
			// start, and gives the name of the clip it loaded.
			System.Func<int, string> splash = (_roll) =>
			{
				NextRoll(_roll);
				GameObject go = new GameObject("Splash");
				go.AddComponent<SplashSceneController>();
				EngineHost.Step();
				return go.GetComponent<AudioSource>().clip.name;
			};
			// 2 is the last roll of the rare sound and 3 the first of the normal one.
			Assert.Equal("SE_SoundLogo_Hammy", splash(2));
			Assert.Equal("SE_SoundLogo", splash(3));
		}

		[Fact]
		public void Move_password_input_warns_of_a_mismatch_and_takes_no_close_while_it_sends()
		{
			// The request's user id comes from the account file; the server address is this machine.
			EngineHost.PersistentDataPath = Path.Combine(Path.GetTempPath(), "menu-tests-account");
			// Port 0 lets the system pick a free loopback port; after Stop nothing listens there.
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			Constants.SERVER_NAME = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
			probe.Stop();
			new GameObject("SoundManager", typeof(SoundManager));
			GameObject global = new GameObject("Global", typeof(ServerTime));
			new GameObject("User", typeof(User)).transform.SetParent(global.transform);
			// The GlobalObject's user writes the account file that the popup's request reads.
			global.AddComponent<GlobalObject>().user.CreateAccountFile("guid-password");
			// One frame lets the new components start.
			EngineHost.Step();

			GameObject go = new GameObject("PopupMoveUserPasswordInput", typeof(Animator));
			PopupMoveUserPasswordInput popup = go.AddComponent<PopupMoveUserPasswordInput>();
			// Set gives back the value it stored, so each control is kept for the checks.
			UIButton export = Set(popup, "m_btn_export", new GameObject("export").AddComponent<UIButton>());
			UIInput pass = Set(popup, "m_input_label", new GameObject("pass").AddComponent<UIInput>());
			UIInput confirm = Set(popup, "m_input_confirm_label", new GameObject("confirm").AddComponent<UIInput>());
			GameObject default_label = Set(popup, "m_default_warning_label", new GameObject("default"));
			GameObject mismatch_label = Set(popup, "m_mismatch_warning_label", new GameObject("mismatch"));
			// Load is private, so it is called by reflection to ready the popup with its controls.
			typeof(PopupMoveUserPasswordInput).GetMethod("Load", Private).Invoke(popup, null);

			pass.value = "password1";
			confirm.value = "password2";
			// The two entries differ, so the mismatch warning shows in place of the default one
			// and export is off.
			Assert.True(mismatch_label.activeSelf);
			Assert.False(default_label.activeSelf);
			Assert.False(export.isEnabled);

			// Matching entries bring back the default warning and turn export on.
			confirm.value = "password1";
			Assert.False(mismatch_label.activeSelf);
			Assert.True(default_label.activeSelf);
			Assert.True(export.isEnabled);

			// While the password is being sent, the back button does not close the popup.
			popup.OnClickMovingPassInput();
			popup.OnClickClose();
			// The popup must not have begun closing.
			Assert.NotEqual(PopupController.eState.CLOSING, popup.state);
		}
	}
}
