/*
 * Holds the game's shared tuning constants, resource paths and sprite-name tables, plus static
 * helpers for angles, random numbers, path strings, transforms, layers, bit masks and Unix time.
 * Every member is static; the only lazily built state is the shared System.Random behind GetRand.
 * The const members are copied into callers at compile time, while the static readonly ones are
 * set once when the type is first used, in the order they are written, which matters where one is
 * computed from another. ENABLE_TUTORIAL, DEFAULT_QUEST_ID and SPEED_UP_MODE are plain mutable
 * statics, so a change to them is seen by every reader in the process.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

/// <summary>
/// Derives from MonoBehaviour but declares no instance members of its own; every helper and value
/// is reached through the type name.
/// </summary>
public class OKUtility : MonoBehaviour
{
    /// <summary>
    /// Backing field for rand; it stays null until the first GetRand call reads rand.
    /// </summary>
    private static System.Random m_rand;
    /// <summary>
    /// Builds the generator on first read with the ?? assignment and reuses that one instance
    /// afterwards. It uses the parameterless constructor, so it is seeded by the runtime's default
    /// rather than a fixed value.
    /// </summary>
    private static System.Random rand { get { return m_rand ?? (m_rand = new System.Random()); } }
    public const string HIDE_SECRET_MISSION = "???????";
    /// <summary>
    /// These four paths share one folder and differ only in the file part; GetPathAndFile on
    /// "World0001Normal/Tutorial_01" gives path "World0001Normal" and file "Tutorial_01".
    /// </summary>
    public const string TUTORIAL_SCENARIO_1 = "World0001Normal/Tutorial_01";
    public const string TUTORIAL_SCENARIO_2 = "World0001Normal/Tutorial_02";
    public const string TUTORIAL_SCENARIO_3 = "World0001Normal/Tutorial_03";
    public const string TUTORIAL_SCENARIO_4 = "World0001Normal/Tutorial_04";


    /// <summary>
    /// Plain stage numbers. FIRST_NORMAL_STAGE_ID, 201, lies above both tutorial IDs, 101 and 102.
    /// The key-stage constants below are not in numeric order: 207 comes after 206 and before 209.
    /// </summary>
    public const int TUTORIAL_SCENARIO_STAGE_ID = 101;
    public const int TUTORIAL_BATTLE_STAGE_ID = 102;
    public const int FIRST_NORMAL_STAGE_ID = 201;
    public const int TOWN_RELEASE_KEY_STAGE_ID = 204;
    public const int QUEST_COUNTER_RELEASE_KEY_STAGE_ID = 206;
    public const int COIN_STAGE_RELEASE_KEY_STAGE_ID = 209;
    public const int DAY_STAGE_RELEASE_KEY_STAGE_ID = 207;
    
    /// <summary>
    /// Mutable, unlike the consts around it, so it can be switched while the game runs and every
    /// reader sees the new value.
    /// </summary>
    public static bool ENABLE_TUTORIAL = true;
    /// <summary>
    /// Also mutable; its initial value lives here, but any code may overwrite it for the rest of
    /// the process.
    /// </summary>
    public static int DEFAULT_QUEST_ID = 1020101;
    public const int TUTORIAL_SCENARIO_QUEST_ID_1 = 12001;
    public const int TUTORIAL_SCENARIO_QUEST_ID_2 = 12002;
    /// <summary>
    /// Held as a string, not an int, so it only matches string values, such as a number already
    /// converted to text.
    /// </summary>
    public const string TUTORIAL_CLASS_POWERUP = "48";
    public const int START_SHIORI_NUM = 0;

    public const float ASSAULT_SECONDS = 2f;
    public const float ASSAULT_MOVE_SPEED = 500;
    public const float ASSAULT_ATTACK_SPEED = 150;
    public const float ASSAULT_ATTACK_POWER = 150;
    public const float ASSAULT_MINIMUM_DISTANCE = 600f;
    public const float SHIELD_POWER = 1.5f;


    /******************** ノックバック ********************/
    public static readonly float KNOCKBACK_DISTANCE_IN_ONE_SECOND = 720.0f;

    /******************** フラッシュ ********************/
    public static readonly Color FLASH_HIT_COLOR = new Color(1.0f, 0.5f, 0.5f);


    /******************** アンブッシュ ********************/
    // 開始位置(基点)
    public static readonly int AMBUSH_BASE_DISTANCE = 150;
    // 射程有補正ランク（必要射程/味方平均射程比）
    public static readonly float ATK_RANGE_RATE_FOR_AMBUSH_DISTANCE = 0.2f;
    // 検索範囲
    public static readonly float AMBUSH_SEARCH_RANGE = 500.0f;

    /******************** ウェーブ ********************/
    public static readonly int START_WAVE_COUNT = 1;
    /// <summary>
    /// The last wave is 700 wider than the others (2000 versus 1300).
    /// </summary>
    public static readonly int STAGE_OTHER_WAVE_WIDTH = 1300;
    public static readonly int STAGE_LAST_WAVE_WIDTH = 2000;
    public static readonly float RECOVERY_HP_PER_BY_WAVECLEAR = 30f;
    /// <summary>
    /// This flag and USE_HELPER are static readonly, so unlike ENABLE_TUTORIAL they are fixed once
    /// the type is initialised.
    /// </summary>
    public static readonly bool BATTLE_CANNON_DONT_MOVE = true;
    public static readonly bool USE_HELPER = true;

    /******************** バリア ********************/
    public const int BATTLE_PLAYER_DOWN_DMG_UNDER_2 = 1;
    /// <summary>
    /// The values rise with the threshold in the name (1, 7, 60, 100), and the last one equals
    /// BATTLE_PLAYER_DOWN_HP_MAX.
    /// </summary>
    public const int BATTLE_PLAYER_DOWN_DMG_UNDER_15 = 7;
    public const int BATTLE_PLAYER_DOWN_DMG_UNDER_40 = 60;
    public const int BATTLE_PLAYER_DOWN_DMG_UNDER_100 = 100;
    public const int BATTLE_PLAYER_DOWN_HP_MAX = 100;
    public const float BATTLE_PLAYER_RECOVERY_DOWN_HP = 1.0f;

    /******************** フィニッシュ ********************/
    // フィニッシュの時のスロー効果倍率
    public const float FINISH_SLOW_TIME           = 3.0f;
    // フィニッシュ時のスケール値(出現や歪み時のサイズ計算に使用)
    public const float FINISHER_SCALE             = 1.0f;

    /******************** スタミナ ********************/
    // スタミナ回復時間(秒)
    public const int STAMINA_RECOVERY_TIME = 180;
    // スタミナ回復に必要なオーブ数
    public const int RECOVERY_STAMINA_NEED_ORB_NUM = 10;

    /// <summary>
    /// Two distinct names; giving both the same string would make the stage and quest caches share
    /// one key.
    /// </summary>
    public static readonly string STAGE_DATA_CACHE_NAME = "stageDataCache";
    public static readonly string QUEST_DATA_CACHE_NAME = "questDataCache";

    /******************** 吹き飛び ********************/
    // 怯み吹き飛びにかかる時間
    public const float FRINCH_BLOW_TIME = 0.2f;
    // 即死吹き飛びにかかる時間
    public const float DEAD_BLOW_TIME = 0.8f;
    // 即死吹き飛びで跳ぶ距離
    public const float DEAD_BLOW_RANGE = 400.0f;
    /// <summary>
    /// Paired with DEAD_BLOW_TIME and DEAD_BLOW_RANGE above. The matching down-blow coefficient
    /// below is three times larger (240 versus 80).
    /// </summary>
    public const float DEAD_MOVE_Y_COEF = 80.0f;
    // 転倒吹き飛びにかかる時間
    public const float DOWN_BLOW_TIME = 1.5f;
    // 吹転倒き飛びで跳ぶ距離
    public const float DOWN_BLOW_RANGE = 300.0f;
    public const float DOWN_MOVE_Y_COEF = 240.0f;
    // 転倒エネミーが起き上がるまでの時間
    public const float DOWN_TIME_ENEMY = 5.0f;
    // 転倒プレイヤーが起き上がるまでの時間
    public const float DOWN_TIME_PLAYER = 1.5f;
    /// <summary>
    /// CalcAngle returns degrees between -180 and 180, so this maximum equals the largest magnitude
    /// that helper can produce.
    /// </summary>
    public const float BLOW_ANGLE_MAX = 180.0f;

    /******************** エネミー_自軍後方配置 ********************/
    public const float DEFENSIVE_POSITION_OFFSET_DEFENDER = 300;
    /// <summary>
    /// The defender offset is 80 larger than the caster offset (300 versus 220).
    /// </summary>
    public const float DEFENSIVE_POSITION_OFFSET_CASTER = 220;

    /******************** 砲台 ********************/
    public static readonly float CANNON_WIDTH = 350f;
    public static readonly float HQ_WIDTH = 450.0f; // 図鑑から予備情報として作成
    public static readonly float MQ_WIDTH = 250.0f; // 図鑑から予備情報として作成
    /// <summary>
    /// The normal and siege circle modifiers are both 1.5. The influence charge (5 s) is shorter
    /// than its cooldown (8 s).
    /// </summary>
    public const float CANNON_CIRCLE_DAMAGE_MODIFIER = 1.5f;
    public const float CANNON_CIRCLE_SIEGE_DAMAGE_MODIFIER = 1.5f;
    public const float CANNON_CIRCLE_INFLUENCE_CHARGE_TIME = 5.0f;
    public const float CANNON_CIRCLE_INFLUENCE_COOLDOWN = 8.0f;

    /******************** 弱点 ********************/
    public const float WEAKPOINT_DAMAGE_MODIFIER = 2f;
    /// <summary>
    /// A weak point multiplies by 2 in the normal case and by 3 for both the down and the siege
    /// cases.
    /// </summary>
    public const float WEAKPOINT_DOWN_DAMAGE_MODIFIER = 3f;
    public const float WEAKPOINT_SIEGE_DAMAGE_MODIFIER = 3f;

    /// <summary>
    /// Far beyond every other layout value in this class (the next largest is 2070), so an object
    /// placed at this Y is well away from any other position defined here.
    /// </summary>
    static public readonly float OUT_OF_SCREEN_POSITION_Y = 100000.0f;

    /// <summary>
    /// Base local Y values per kind. Two of them, FUWA and BOSS, share 300.
    /// </summary>
    public static readonly float FUWA_BASIC_LOCAL_POSITION_Y = 300f;
    public static readonly float BUTA_BASIC_LOCAL_POSITION_Y = 280f;
    public static readonly float GHOST_BASIC_LOCAL_POSITION_Y = 230f;
    public static readonly float BOSS_BASIC_LOCAL_POSITION_Y = 300f;

    public static readonly float BOW_DEFAULT_SPEED = 85f;
    public static readonly float BOW_MULTIPLE_SHOT_DELAY = 1f;

    public static readonly float COMBO_CONTINUE_1STTIME = 10f;
    public static readonly float COMBO_CONTINUE_ADDTIME = 10.5f;
    public static readonly float COMBO_CONTINUE_MAXTIME = 8f;

    /******************** パラメータ表示 ********************/
    public const int INVALID_VALUE = -1;

    /// <summary>
    /// Half of a 640-wide panel.
    /// </summary>
    public static readonly float PANEL_WIDTH_HALF = 320;

    /******************** アニメーション ********************/
    // 死滅した時の火の粉エフェクトの時間加算
    public static readonly bool BATTLE_DEAD_EMBER_FRAME_ADD_RANDVALUE = true;
    /// <summary>
    /// The player and small-enemy ember frames are both 10, and the boss value is ten times that.
    /// The flag above marks whether a random amount is added.
    /// </summary>
    public static readonly int BATTLE_DEAD_EMBER_FRAME_PLAYER = 10;
    public static readonly int BATTLE_DEAD_EMBER_FRAME_ENEMY_ZAKO = 10;
    public static readonly int BATTLE_DEAD_EMBER_FRAME_ENEMY_BOSS = 100;
    public static readonly string PATH_EFFECT_MAGIC_EXPLOSION = "Eff/Eff_Btl/Eff_Btl_Test_Magic";

    /******************** 数値定義 ********************/
    /*** 前後の段数 ***/
    public static readonly int BATTLE_PLAYER_UNIT_LINE_COUNT = 6;
    /*** プレイヤー/エネミーの前後間の間隔 ***/
    public static readonly float UNIT_Y_DISTANCE = 30.0f;
    /*** プレイヤー/エネミーの横方向の道幅 ***/
    public static readonly float UNIT_Z_DISTANCE = 1200.0f;

    /*** 
     * 
     * ユニットニ体が横に並んだ時の、奥行き移動開始距離
     * サイズ:
     *  レイアウトのスケール: 256
     *  Virtual -> Lateralの距離x -1
     *  
     * 256 * 100 = 25,600
     * UNITY値だと 5.1m
     * 
     * ここで5.1m横に並んだら奥行きに移動開始する
     * 
     *  */
    public static readonly float SIDE_DEPTH_MOVE_START_DISTANCE = 100;

    /* 奥行き移動時の調整スケール */
    public static readonly float SIDE_DEPTH_MOVE_ADJUST_RATE = 1f;

    /*** ユニット間の横幅 ***/
    public static readonly float BATTLE_UNIT_LINE_RANGE = UNIT_Y_DISTANCE * BATTLE_PLAYER_UNIT_LINE_COUNT;

    /*** MaskにAlpha切り抜きをしたときのLayerOrder値 ***/
    public static readonly int MASK_ORDER_IN_LAYER_DEFAULT = -10;
    /// <summary>
    /// The arts mask order is lower than the default (-80 versus -10); in Unity's sorting order,
    /// lower values draw earlier, behind higher ones.
    /// </summary>
    public static readonly int MASK_ORDER_IN_LAYER_ARTS = -80;

    /*** 抜刀時のHeight方向のステップイン距離 ***/
    public static readonly float BATTLE_STEPIN_HEIGHT_RANGE = BATTLE_UNIT_LINE_RANGE / 2;

    /*** 自軍プレイヤー/敵軍プレイヤー/ビルディングを指定するタグ ***/
    public static readonly string TAG_NAME_BATTLE_BLOCK = "Block";

    /*** 砲台移動量 ***/
    public static readonly float BATTLE_CAMERA_Z            = -120.0f;
    /// <summary>
    /// The shot-start size 1.55 lies between the minimum 0.9 and the maximum 2.6.
    /// </summary>
    public static readonly float BATTLE_CAMERA_SIZE_MIN     = 0.9f;
    public static readonly float BATTLE_CAMERA_SIZE_MAX     = 2.6f;
    public static readonly float BATTLE_CAMERA_SIZE_SHOT_BGN = 1.55f;
    /// <summary>
    /// Copies BATTLE_CAMERA_SIZE_MIN when the type initialises, giving 0.9. It must stay below that
    /// field's declaration, because a static readonly field declared later would still be 0 at this
    /// point.
    /// </summary>
    public static readonly float BATTLE_CAMERA_SIZE_FINISH  = BATTLE_CAMERA_SIZE_MIN;
    public static readonly float BATTLE_CAMERA_POS_SPD_FIRE = 4000f;
    /// <summary>
    /// The resize speed is far smaller than the two position speeds (0.01 versus 4000), matching
    /// the small range of camera sizes.
    /// </summary>
    public static readonly float BATTLE_CAMERA_AUTO_RESIZE_SPD = 0.01f;
    public static readonly float BATTLE_CAMERA_AUTO_MOVE_SPD   = 4000f;
    /// <summary>
    /// The cannon entry, circle and influence effects below share the "Eff/Eff_Btl/" prefix and
    /// differ only in the file name.
    /// </summary>
    public static readonly string PATH_CANNON_ENTRY_EFFECT_PREFAB = "Eff/Eff_Btl/Eff_Btl_Cannon_Entry_Move01";
    public static readonly string PATH_CANNON_ENTRY_BGN_EFFECT_PREFAB = "Eff/Eff_Btl/Eff_Btl_Cannon_Entry_Begin01";
    public static readonly string PATH_CANNON_ENTRY_END_EFFECT_PREFAB = "Eff/Eff_Btl/Eff_Btl_Cannon_Entry_End01";
    public static readonly string PATH_CANNON_CIRCLE = "Eff/Eff_Btl/Eff_Btl_Cannon_Circle01";
    public static readonly string PATH_CANNON_INFLUENCE_CHARGE = "Eff/Eff_Btl/Eff_Btl_Cannon_influenceCharge";
    public static readonly string PATH_CANNON_INFLUENCE_START = "Eff/Eff_Btl/Eff_Btl_Cannon_influenceStart";
    public static readonly string PATH_CANNON_INFLUENCE = "Eff/Eff_Btl/Eff_Btl_Cannon_influence01";
    public static readonly string PATH_CANNON_INFLUENCE_MOVE_START = "Eff/Eff_Btl/Eff_Btl_Cannon_influenceMove_Start";
    public static readonly string PATH_CANNON_INFLUENCE_MOVE = "Eff/Eff_Btl/Eff_Btl_Cannon_influenceMove";
    /// <summary>
    /// A format string with two slots. string.Format(PATH_EFFECT_HIT_NORMALATTACK_HITXX, 1, "A")
    /// gives "Eff/Eff_Btl/Eff_Btl_Hit01_A". The literal 0 before {0} only yields two digits for a
    /// one-digit index; 12 gives "Hit012".
    /// </summary>
    public static readonly string PATH_EFFECT_HIT_NORMALATTACK_HITXX = "Eff/Eff_Btl/Eff_Btl_Hit0{0}_{1}";
    public static readonly string PATH_EFFECT_HIT_JUMPATTACK_FLYING = "Eff/Eff_Btl/Eff_Btl_Cannon_Fly01";
    public static readonly string PATH_EFFECT_HIT_JUMPATTACK_HIT = "Eff/Eff_Btl/Eff_Btl_Cannon_Hit01";

    /*** 戦闘スピードの倍率 SPEED_UP_MODE倍で動作 */
    public static float SPEED_UP_MODE = 2f;
    /// <summary>
    /// Static readonly, so fixed after initialisation, unlike SPEED_UP_MODE just above, which can
    /// change at run time.
    /// </summary>
    public static readonly float DAMAGE_BIG_FONT_COEFFICIENT = 0.25f;
    public static readonly float ENEMY_THROW_RANGE_RATE = 0.5f;

    /// <summary>
    /// This field and the three ADD_SKILL_POWER_ values below are all 0, so adding any of them
    /// changes nothing and multiplying by any of them gives 0.
    /// </summary>
    public static readonly float BATTLE_SKILL_VALUE_ADD = 0f;     // スキルゲージ増加(軍オーダー分増加)

    /*** スキルゲージ増加　ダメージを受けた ***/
    public static readonly float ADD_SKILL_POWER_BY_DAMAGED = 0f;

    /*** スキルゲージ増加　攻撃値 ***/
    public static readonly float ADD_SKILL_POWER_BY_ATTACK = 0f;

    /*** スキルゲージ増加　キル ***/
    public static readonly float ADD_SKILL_POWER_BY_KILL = 0f;

    /// <summary>
    /// Capacity is an int count, while the interval and the conversion value are floats.
    /// </summary>
    public static readonly float ADD_ENERGY_INTERVAL = 10f;
    public static readonly int ENERGY_CAPACITY_MAX = 10;
    public static readonly float CHANGE_ENERGY_TO_ANIMA_VALUE = 1f;

    /// <summary>
    /// Regeneration and poison share 3.4 s. Burn uses half of that, 1.7 s.
    /// </summary>
    public static readonly float UNIT_REGENERATE_INTAERVAL = 3.4f;
    public static readonly float UNIT_POISON_INTAERVAL = 3.4f;
    public static readonly float UNIT_BURN_INTAERVAL = 1.7f;

    /* [xxxxyyyyyyyyvv] xxxx=Stride/yyyyyyyy=StepNum/vv=MAX STRIDE= 100 */
    public static readonly int SPAWN_TIME_MODIFIER_STRIDE   = 100;
    public static readonly float SPAWN_TIME_MODIFIER_STEP   = 0.1f;
    public static readonly float SPAWN_TIME_MODIFIER_MAX   = 0.48f;            // 8 Step

    /******************** ワールドマップ ********************/
    public static readonly float WORLD_MAP_CAMERA_SIZE_MIN = 1.35f;
    /// <summary>
    /// The world-map camera range (1.35 to 6) is much wider than the town range below (0.8 to 1.4).
    /// </summary>
    public static readonly float WORLD_MAP_CAMERA_SIZE_MAX = 6f;

    /******************** 街ビュー ********************/
    public static readonly string BGM_TOWN = "MiniatureGarden";

    public static readonly float TOWN_CAMERA_SIZE_MIN = 0.8f;
    public static readonly float TOWN_CAMERA_SIZE_MAX = 1.4f;
    /// <summary>
    /// Upper count for town screenshots, which SCREEN_SHOT_NAME and
    /// PATH_TOWN_CAMERA_SCREEN_SHOT_FOLDER name further down.
    /// </summary>
    public static readonly int TOWN_CAMERA_SCREENSHOT_NUM_MAX = 300;

    /******************** 戦闘 ********************/
    // 戦場の床位置
    public static readonly float BATTLE_FIELD_Y = 14f;

    // エフェクトパーティクルのZ
    public static readonly float BATTLE_EFFECT_Z = -100f;
    /// <summary>
    /// Along Z, the values in this class run camera -120, effect -100, effect distance -60, shadow
    /// +10.
    /// </summary>
    public static readonly float BATTLE_EFFECT_DISTANCE_Z = -60f;

    // 影パーティクルのZ
    public static readonly float BATTLE_SHADOW_Z = 10f;

    /// <summary>
    /// A six-nines cap, 999999, held as an int.
    /// </summary>
    public static readonly int BATTLE_REVENGE_DAMAGE_MAX = 999999;

    // ダメージ振動秒数
    public static readonly float DAMAGE_QUAKE_SECOND = 0.3f;

    // 無限待ち防止 3秒
    public static readonly float DEAD_END_SECURITY_TIMER = 3.0f;

    public static readonly float BATTLE_BOUNDUP_UPVECTOR_MUL_COEF = 0.09f;

    public static readonly float AIM_POWER_CONVERT_COEF = 0.42f;

    // ダメージ表記の大きさエフェクト
    public static readonly float DAMAGE_COUNT_SCALE_ELEMENT_GOOD = 2.34f;
    /// <summary>
    /// The "good" scale enlarges damage text (2.34) and the "bad" scale shrinks it (0.75). The two
    /// maximums below differ: 3 for the size and 2 for the visual size.
    /// </summary>
    public static readonly float DAMAGE_COUNT_SCALE_ELEMENT_BAD = 0.75f;
    public const float MAX_DAMAGE_SIZE = 3f;
    public const float MAX_DAMAGE_VISUAL_SIZE = 2f;
    // PlayerObjImgArea Local Y座標　どこで止めるか
    public static readonly float ATTACK_STEP_IN_VALUE_DEFAULT = 75f;

    /// <summary>
    /// The wave-clear prefabs are numbered 02 to 05 under "Ui/BattleIndicator/Prefab", while the
    /// other entries here sit under "Prefabs/UI".
    /// </summary>
    public static readonly string PATH_EFFECT_WAVE = "Prefabs/UI/Wave";
    public static readonly string PATH_EFFECT_WAVE_CLEAR02 = "Ui/BattleIndicator/Prefab/WaveClear02";
    public static readonly string PATH_EFFECT_WAVE_CLEAR03 = "Ui/BattleIndicator/Prefab/WaveClear03";
    public static readonly string PATH_EFFECT_WAVE_CLEAR04 = "Ui/BattleIndicator/Prefab/WaveClear04";
    public static readonly string PATH_EFFECT_WAVE_CLEAR05 = "Ui/BattleIndicator/Prefab/WaveClear05";
    public static readonly string PATH_EFFECT_BOSS = "Prefabs/UI/StageBossStart";
    public static readonly string PATH_EFFECT_TARGET = "Prefabs/UI/WeakPointCursor";
    public static readonly string PATH_EFFECT_WEAKPOINT = "Prefabs/UI/WeakPointCannon";

    /// <summary>
    /// Small, medium and large HP bar prefabs differ only in their last letter. The cannon and boss
    /// bars follow the same folder.
    /// </summary>
    public static readonly string PATH_HP_BAR_S_PREFAB = "Prefabs/Battle/HpBarS";
    public static readonly string PATH_HP_BAR_M_PREFAB = "Prefabs/Battle/HpBarM";
    public static readonly string PATH_HP_BAR_L_PREFAB = "Prefabs/Battle/HpBarL";

    public static readonly string PATH_HP_BAR_CANNON_PREFAB = "Prefabs/Battle/HpBarCannon";
    public static readonly string PATH_HP_BAR_BOSS_PREFAB = "Prefabs/Battle/HpBarBoss";
    public static readonly string PATH_FRIEND_MARK = "Prefabs/Battle/BattleFriendMark";
    public static readonly string PATH_BATTLE_END_KIZUNA_SKILL = "Prefabs/Battle/BattleEnd_KizunaActivate";
    public static readonly string PATH_SHIP_BALLISTIC_MARK = "Prefabs/Battle/BallisticPoint";
    public static readonly string PATH_SHIP_ARROW_MARK = "Prefabs/Battle/ArrowPoint";
    public static readonly string PATH_SHIP_BATTEN_MARK = "Prefabs/Battle/BattenPoint";

    // 支援スキル使用時のヘルパークールタイム(秒)
    public static readonly float HELPER_COOL_TIME = 5.0f;
    /// <summary>
    /// An int cap of 7 marks, held apart from the mark prefab paths above.
    /// </summary>
    public static readonly int SHIP_BALLISTIC_MARK_MAX = 7;

    /// <summary>
    /// Six entries, so only indices 0 to 5 are valid and 6 or more throws IndexOutOfRangeException.
    /// Being readonly fixes only the array reference; any code can still overwrite its elements.
    /// HITSTOP_SIZE_RATIO below also has six entries and falls from 1 to 0 in quarter steps after
    /// its first two.
    /// </summary>
    public static readonly float[] CRITICAL_DEFENSE_RATIO = new float[]{
        0.3f,
        0f,
        0.3f,
        0.5f,
        0.7f,
        0.8f
    };
    public static readonly float CRITICAL_MAGICAL_RATE = 1.15f;

    // ヒットストップの大きさにより変化するダメージ表記の数
    public static readonly float[] HITSTOP_SIZE_RATIO = new float[]{
        1f,
        1f,
        0.75f,
        0.5f,
        0.25f,
        0f
    };


    // 必殺技impactを発生させるためにダメージ表記を止める秒数
    public static readonly float BATTLE_SHOT_DAMAGE_STOP_SECOND_1ST = 0.5f;
    /// <summary>
    /// The first stop is twice each later stop (0.5 s versus 0.25 s).
    /// </summary>
    public static readonly float BATTLE_SHOT_DAMAGE_STOP_SECOND_EVERY = 0.25f;

    /// <summary>
    /// These effect paths use the "Effects/" root, unlike the "Eff/..." and "Prefabs/..." paths
    /// elsewhere in this class.
    /// </summary>
    public static readonly string BATTLE_EFFECT_NORMAL_ATK = "Effects/Btl_Atk_Normal";
    public static readonly string BATTLE_EFFECT_DEAD = "Effects/Btl_Dead";
    public static readonly string BATTLE_EFFECT_BOUND = "Effects/Btl_Atk_Bound";
    public static readonly string BATTLE_EFFECT_GUARD    = "Effects/Btl_Guard";

    /******************** ダメージ計算 ********************/
    public static readonly float DAMAGE_MIN = 1.0f;
    public static readonly float DAMAGE_PHYSICS_COEF = 0.5f;
    /// <summary>
    /// The limit times the per-unit decrement gives 3 × 10 = 30 for players and 10 × 5 = 50 for
    /// enemies. Both use the same 300 distance.
    /// </summary>
    public static readonly int DAMAGE_SURROUNDED_PLAYER_DISTANCE = 300;
    public static readonly int DAMAGE_SURROUNDED_PLAYER_LIMIT = 3;
    public static readonly float DAMAGE_SURROUNDED_PLAYER_DECREMENT = 10;        // 10%/1人
    public static readonly int DAMAGE_SURROUNDED_ENEMY_DISTANCE = 300;
    public static readonly int DAMAGE_SURROUNDED_ENEMY_LIMIT = 10;
    public static readonly float DAMAGE_SURROUNDED_ENEMY_DECREMENT = 5;      // 5%/1人
    /******************** ダメージ値ヒットストップ程度 ********************/
    // 時間連続攻撃中のダメージ値のヒットストップは止まらない
    public static readonly bool HITSTOP_IGNORE_DURING_ATTACKS = false;
    // 時間連続攻撃中のIDが異なるヒットストップは止まらない(その逆は止まる)
    public static readonly bool HITSTOP_BOTH_SIDE = true;
    // ヒットストップ演出を使用
    public static readonly bool HITSTOP_EFFECT = true;
    // ヒットストップのダメージ分割を行う
    public static readonly bool HITSTOP_SPLIT_DAMAGE = true;

    /******************** ラッシュモード ********************/
    // ラッシュモードが追加される時間(秒)
    public static readonly float RUSH_ENABLE_TIME = 30;

    /******************** ほふり ********************/
    // エネミーがほふられる際にほふれる距離に調整(0.0～1.0 値が低いほどほふられる)
    public static readonly float FLINCH_DISTANCE_LIMITER_ENEMY = 0.4f;

    /******************** 軍システム ********************/
    // ランダム発動スキル自動発動までの待ち時間
    public static readonly float ACTION_DELAY_RANDOM_RANGE = 2;

    /******************** 吹っ飛び ********************/
    // モブの吹っ飛び後の硬直時間(秒)
    public static readonly float BOUND_STUN_TIME = 0.2f;
    // 味方の吹っ飛び後の硬直時間(秒)
    public static readonly float FRIEND_BOUND_STUN_TIME = 0.3f;

    /******************** アーツ ********************/
    public static readonly int ARTS_AREA_DEFAULT = 100;
    /// <summary>
    /// Player and enemy increments differ (50 versus 70) from the same default of 100.
    /// </summary>
    public static readonly int ARTS_AREA_INCREMENT_PLAYER = 50;
    public static readonly int ARTS_AREA_INCREMENT_ENEMY = 70;

    /******************** オブジェクト ********************/
    // 味方側レベル20以上
    public static readonly int HIGH_RANK_LEVEL = 21;
    // 重力値
    public static readonly float GRAVITY_DEFAULT = 0.3f;

    // 怯みに使う
    // 怯む_待ち秒数_秒
    public static readonly float WAIT_AFTER_FLINCH = 1.5f;

    /******************** 砲台 ********************/
    public static readonly float CANNON_POWER_MAX = 256;
    /// <summary>
    /// The limited maximum of 160 lies between the minimum 60 and the full maximum 256.
    /// </summary>
    public static readonly float CANNON_POWER_MIN = 60;
    public static readonly float CANNON_POWER_MAX_LIMITED = 160; // 砲台の外にタッチが出た時の制限付き最大値
    public static readonly float CANNON_POWER_COEF = 0.65f;
    public static readonly float CANNON_ANGLE_OVER = 180;  // 攻撃角度から弾道角度への差分
    /// <summary>
    /// The allowed angle spans 115 degrees, from -40 to 75.
    /// </summary>
    public static readonly float CANNON_ANGLE_MIN = -40;
    public static readonly float CANNON_ANGLE_MAX = 75;
    public static readonly float CANNON_MOVE_SPEED          = 50f;
    /// <summary>
    /// The unit distance is 370 more than the start distance (2070 versus 1700).
    /// </summary>
    public static readonly float CANNON_MOVE_START_DISTANCE = 1700f;
    public static readonly float CANNON_MOVE_UNIT_DISTANCE  = 2070f;

    /******************** 空中バウンド ********************/
    // 空中で飛ばされた時に向かう X軸上の左右の向かう値！仕様は思ってるのと違うかも
    public static readonly float AERIAL_BOUND_MIN_X = 60;
    /// <summary>
    /// The X spread is 300, from 60 to 360, covered in 0.85 s.
    /// </summary>
    public static readonly float AERIAL_BOUND_MAX_X = 360;
    public static readonly float AERIAL_BOUND_TIME = 0.85f; // バウンドにかかる時間
    /// <summary>
    /// A one-element array, so more suffixes can be added without changing its type. Loops over it
    /// see just "_NoAerial" for now.
    /// </summary>
    public static readonly string[] AERIAL_SEARCH_SKIP_SUFFIX = new string[] { "_NoAerial"};

    // 必殺スキル発動時の画面中央枠エフェクトパス
    public static readonly string PATH_EFFECT_SKILL_CUTIN_LEFT = "Eff/Eff_Btl_Skl_CutIn/Eff_Btl_Skl_CutIn";
    /// <summary>
    /// The right-hand cut-in path is the left path plus "_R".
    /// </summary>
    public static readonly string PATH_EFFECT_SKILL_CUTIN_RIGHT = "Eff/Eff_Btl_Skl_CutIn/Eff_Btl_Skl_CutIn_R";
    // 必殺スキル時のカットイン画像ベース
    public static readonly string PATH_EFFECT_SKILL_CUTIN_FRAME = "Prefabs/Battle/SkillJumpCutinFrame";

    public static readonly string PATH_BATTLE_EFFECT_DAMAGE = "Prefabs/Battle/UI_Btl_DamageCount";
    public static readonly string PATH_BATTLE_EFFECT_RECOVERY = "Prefabs/Battle/UI_Btl_RecoveryCount";
    public static readonly string PATH_BATTLE_EFFECT_PLAYER = "Prefabs/Battle/UI_Btl_DamageCount_Player";
    public static readonly string PATH_BATTLE_EFFECT_DAMAGE_GOLD = "Prefabs/Battle/UI_Btl_DamageCount_Gold";
    public static readonly string PATH_BATTLE_EFFECT_DAMAGE_CUT = "Prefabs/Battle/UI_Btl_DamageCount_Cut";
    public static readonly string PATH_BATTLE_EFFECT_MISS = "Prefabs/Battle/BattleEffectMiss";
    /// <summary>
    /// These three strings are slash-separated hierarchy paths rather than prefab names.
    /// FindDeepChild compares whole object names, so it cannot resolve them, while Unity's
    /// Transform.Find accepts this form.
    /// </summary>
    public static readonly string PATH_BATTLE_EFFECT_MISS_PLAYER = "Lateral/Depth/Vertical/Scaler/AntiZoom/Scaler/Player_Miss";
    public static readonly string PATH_BATTLE_EFFECT_DODGE_PLAYER = "Lateral/Depth/Vertical/Scaler/AntiZoom/Scaler/Player_Dodge";
    public static readonly string PATH_BATTLE_EFFECT_MISS_ENEMY = "Lateral/Depth/Vertical/Scaler/AntiZoom/Scaler/Enemy_Miss";
    public static readonly string PATH_BATTLE_EFFECT_COMBO = "Prefabs/Battle/BattleEffectCombo";
    public static readonly string PATH_BATTLE_EFFECT_WEAK_POINT = "Prefabs/Battle/BattleEffectWeakPoint";
    public static readonly string PATH_BATTLE_EFFECT_GUARD = "Prefabs/Battle/BattleEffectGuard";
    public static readonly string PATH_BATTLE_EFFECT_DODGE = "Prefabs/Battle/BattleEffectLucky";
    /// <summary>
    /// Both branch paths end in an underscore, so the rest of the file name has to be appended.
    /// </summary>
    public static readonly string PATH_BATTLE_EFFECT_BRANCH_TRUNK = "Eff/Eff_Btl/Eff_Btl_Hit01_";
    public static readonly string PATH_BATTLE_EFFECT_BRANCH_FLOWER = "Eff/Eff_Btl/Eff_Btl_Hit02_";
    public static readonly string PATH_BATTLE_EFFECT_SHIP = "Eff/Eff_Btl/Eff_Btl_Hit01_Ship";

    // 該当ロールの書く項目の側に表示されるスプライト配列 左から数えて+配列での書き方
    public static readonly string[] WEAPON_TYPE_GROUP_SPRITE_NAME_BATTLE = new string[] { null, 
        "Icon_BattleAerial_01", "Icon_BattleAttacker_01", "Icon_BattleDefender_01", "Icon_BattleCaster_01", "Icon_BattleShooter_01" };

    /// <summary>
    /// Index 0 is null and 1 to 5 follow the order Aerial, Attacker, Defender, Caster, Shooter, as
    /// in the other weapon-type arrays. This array holds the same names as
    /// WEAPON_TYPE_GROUP_SPRITE_NAME_PARTY.
    /// </summary>
    public static readonly string[] WEAPON_TYPE_GROUP_SPRITE_NAME_BATTLE_LOCAL = new string[] { null, 
        "Icon_01_BattleAerial", "Icon_01_BattleAttacker", "Icon_01_BattleDefender", "Icon_01_BattleCaster", "Icon_01_BattleShooter"};

    /// <summary>
    /// Index 0 here is string.Empty while the weapon-type arrays use null, so a check for null
    /// alone misses this entry; string.IsNullOrEmpty catches both. Index 3 reads "Ice" here but
    /// "Water" in ELEMENT_SPRITE_NAME.
    /// </summary>
    public static readonly string[] WEAPON_ELEMENT_SPRITE_NAME_BATTLE = new string[] { string.Empty, "Icon_Battle_None_01",
    "Icon_Battle_Fire_01", "Icon_Battle_Ice_01", "Icon_Battle_Wood_01",
    "Icon_Battle_Light_01", "Icon_Battle_Dark_01"};

    /******************** パーティ編成 ********************/
    // 編成できるパーティ数
    public static readonly int DECK_NUM = 6;
    // ユニット数
    public static readonly int DECK_UNIT_NUM = 9;
    // 砲兵ユニット数
    public static readonly int DECK_CANNON_UNIT_MAX = 3;
    // 歩兵ユニット数
    public static readonly int DECK_GROUND_UNIT_MAX = 6;
    // 編成画面でのパネルの数
    public static readonly float DECK_WIDTH = 850;

    // 高レア度判定　☆x以上が高レア度となる
    public static readonly int HIGH_RARITY = 3;

    // コスト減算解放分母 変数名だせーふう。
    public static readonly int COST_LIBERATION_DENOMINATOR = 11;

    /******************** パーティ情報 ********************/
    // パーティ情報のステータス等の文字色指定
    public static readonly Color COLOR_PARAM_NORMAL = (Color)new Color32(255, 255, 255, 255);
    /// <summary>
    /// The Color32 cast divides each byte by 255, so 71 becomes about 0.278 and 223 about 0.875.
    /// </summary>
    public static readonly Color COLOR_PARAM_UP = (Color)new Color32(71, 255, 223, 255);
    public static readonly Color COLOR_PARAM_DOWN = (Color)new Color32(255, 86, 86, 255);

    /// <summary>
    /// A single offset of 80 with no separate values per side.
    /// </summary>
    public static readonly float STAFF_ATTACK_POSITION_OFFSET = 80f;

    public static readonly float DOWN_HP_DAMAGE_RATE_OF_GUARD = 0.5f;
    public static readonly float GUARD_ANIMATION_SEC = 1f;

    /// <summary>
    /// The count goes up every 1 s and down every 3 s.
    /// </summary>
    public static readonly int COST_PENALTY_VALUE = 10;
    public static readonly float COST_PENALTY_COUNT_UP_SEC = 1f;
    public static readonly float COST_PENALTY_COUNT_DOWN_SEC = 3f;

    /******************** 属性スプライト ********************/
    //パーティ情報にて属性アイコン配列で指定
    public static readonly string[] ELEMENT_SPRITE_NAME = new string[]{ string.Empty, "Icon_Element_Non",
        "Icon_Element_Fire", "Icon_Element_Water", "Icon_Element_Wood", 
        "Icon_Element_Light", "Icon_Element_Dark"};
        
    /// <summary>
    /// Same Aerial-to-Shooter order as the battle arrays, with null at index 0.
    /// </summary>
    public static readonly string[] WEAPON_TYPE_GROUP_SPRITE_NAME = new string[]{ null, "Icon_Type_Aerial", "Icon_Type_Attacker",
        "Icon_Type_Defender", "Icon_Type_Caster", "Icon_Type_Shooter" };

    public static readonly string[] WEAPON_TYPE_GROUP_SPRITE_NAME_PARTY = new string[]{ null, "Icon_01_BattleAerial",
        "Icon_01_BattleAttacker", "Icon_01_BattleDefender", "Icon_01_BattleCaster", "Icon_01_BattleShooter" };

    /// <summary>
    /// A one-slot format; string.Format with 3 gives "ItemIcon_Battle_3".
    /// </summary>
    public static readonly string BATTLE_DROP_ELEMENTAL_SPRITE_NAME = "ItemIcon_Battle_{0}";


    /******************** アセットパス ********************/
    public const string PATH_ASSET_SCENARIO = "Scenario";
    /// <summary>
    /// Not the same as PATH_ASSET_UNITS below: this one is "GameDatas/Units" and that one is
    /// "Units".
    /// </summary>
    public static readonly string PATH_ASSET_UNIT = "GameDatas/Units";
    public static readonly string PATH_ASSET_BUILDING = "Building";

    // 戦闘画面でのアイコン生成
    public static readonly string PATH_ASSET_CHARACTOR_ICON = "CharactorIcon";
    public static readonly string PATH_ASSET_FLOOR = "Floor";
    public static readonly string PATH_ASSET_UNITS = "Units";
    public static readonly string PATH_ASSET_POWUP_PARTS = "PowUpParts";

    /* ヒーローアイコンプレファブ */
    public static readonly string PATH_ASSET_HERO_ICON_PATH = "IconUnit/Hero/HeroPrefab";
    /// <summary>
    /// Each *_PATH names a prefab and the matching *_OBJECT a name beside it. For example,
    /// PathCombine("IconUnit/Hero/HeroPrefab", "IconHero") would give
    /// "IconUnit/Hero/HeroPrefab/IconHero".
    /// </summary>
    public static readonly string PATH_ASSET_HERO_ICON_OBJECT = "IconHero";

    /* 武器アイコンプレファブ */
    public static readonly string PATH_ASSET_WEAPON_ICON_PATH = "IconUnit/Weapon/WeaponPrefab";
    public static readonly string PATH_ASSET_WEAPON_ICON_OBJECT = "IconWeapon";

    public static readonly string PATH_ASSET_ENEMY_ICON_PATH = "IconUnit/Enemy/EnemyPrefab";
    public static readonly string PATH_ASSET_ENEMY_ICON_OBJECT = "IconEnemy";

    public static readonly string PATH_ASSET_ITEM_ICON_PATH = "IconItem/IconItemPrefab";
    public static readonly string PATH_ASSET_ITEM_ICON_OBJECT = "IconItem";
    /// <summary>
    /// The item prefab has two object names, the icon and the count, where the other icon prefabs
    /// have one.
    /// </summary>
    public static readonly string PATH_ASSET_ITEM_COUNT_OBJECT = "ItemCount";

    /* 属性プレファブ */
    public static readonly string PATH_ASSET_ELEMENT_PATH = "IconUnit/Hero/NAtlas/ElementType";
    public static readonly string PATH_ASSET_ELEMENT_OBJECT = "ElementType";

    /// <summary>
    /// Both slots use argument 0 with D7 padding, so one ID fills both. 123 gives
    /// "Unit/HeroIllust/HeroIllust0000123/HeroIllust0000123_CutIn".
    /// </summary>
    public static readonly string PATH_SKILL_CUTIN_PERA = "Unit/HeroIllust/HeroIllust{0:D7}/HeroIllust{0:D7}_CutIn";

    #region ドロップアイテムプレハブおよびエフェクトとアイテム属性

    /// <summary>
    /// The four drop prefabs share "Prefabs/UI/". The gleam effect sits under "Eff/Eff_UI/".
    /// </summary>
    public static readonly string PATH_DROP_ITEM_CHEST_PREFAB   = "Prefabs/UI/DropItemChest";
    public static readonly string PATH_DROP_ITEM_SILVER_PREFAB  = "Prefabs/UI/DropItemSilver";
    public static readonly string PATH_DROP_ITEM_ELEMENT_PREFAB = "Prefabs/UI/DropItemMaterial";
    public static readonly string PATH_DROP_ITEM_COIN_PREFAB    = "Prefabs/UI/DropItemCoin";
    public static readonly string PATH_DROP_ITEM_EFFECT_PREFAB  = "Eff/Eff_UI/Eff_DropGleam_01";
    #endregion

    // エラーポップアップ
    public static readonly string PATH_ERROR_POPUP_PREFAB       = "Popup/PopupServerError";

    /******************** エフェクト（プレハブ） ********************/
    // アタック発射物オブジェクト
    public static readonly string PATH_ATTACK_PROJECTILE = "_Shell{0:D2}";

    /// <summary>
    /// D2 pads to at least two digits, so 5 gives "Eff_Btl_Shell05" and 123 gives
    /// "Eff_Btl_Shell123".
    /// </summary>
    public static readonly string PATH_ATTACK_OBJECT_ARROW = "Eff_Btl_Shell{0:D2}";
    public static readonly string PATH_ATTACK_OBJECT_MAGIC_BALL = "Eff_Btl_Magic01";
    public static readonly string PATH_ATTACK_OBJECT_EXPLOSION = "Eff_Btl_Atk{0:D2}_Explosion";

    /// <summary>
    /// Indices 0 and 1 are empty and 2 to 6 hold names, matching the element arrays where index 1
    /// is the "None" entry.
    /// </summary>
    public static readonly string[] PATH_ATK_OBJ_MAGIC_BALL = new string[]{string.Empty, string.Empty, "Btl_Atk_Fire",
        "Btl_Atk_Water", "Btl_Atk_Wood", "Btl_Atk_Light", "Btl_Atk_Dark"};

    //TownScreenShot
    public static readonly string SCREEN_SHOT_NAME = "Screenshot";
    public static readonly string PATH_TOWN_CAMERA_SCREEN_SHOT_FOLDER = "TownCamera";

    /******************** 世界時計 ********************/
    /// <summary>
    /// タイムオーバー判定待ち時間(秒)
    /// </summary>
    public const float TIMEOUT_SECOND = 30f;

    #region ユーティリティ関数

    /// <summary>
    /// Returns the angle of (_x, _y) from the positive X axis in degrees, between -180 and 180. (0,
    /// 1) gives 90, (-1, 0) gives 180, and (0, 0) gives 0.
    /// </summary>
    public static float CalcAngle( float _x, float _y )
    {
        // Atan2 takes y first; swapping the arguments would mirror the angle about the 45-degree
        // line.
        float theta = Mathf.Atan2(_y, _x);
        return theta * Mathf.Rad2Deg;
    }

    /// <summary>
    /// Euclidean length, the same value as Vector2.magnitude: (3, 4) gives 5. Components whose
    /// squares exceed float range make the result Infinity.
    /// </summary>
    public static float CalcScalar( Vector2 _vec )
    {
        return Mathf.Sqrt( _vec.x * _vec.x + _vec.y * _vec.y );
    }

    /// <summary>
    /// 指定した範囲内のランダム値整数を返す(最小最大値含む)
    /// </summary>
    /// <param name="_min">最小値</param>
    /// <param name="_max">最大値</param>
    public static int GetRand(int _min, int _max)
    {
        // Random.Next excludes its upper bound, so adding 1 makes _max reachable: GetRand(1, 6)
        // returns 1 to 6. Next throws ArgumentOutOfRangeException when _min is larger than _max +
        // 1. At int.MaxValue the + 1 wraps negative, so that call throws as well.
        return rand.Next(_min, _max+1);
    }

    /// <summary>
    /// Joins two path strings with '/'. A null part is skipped, and two nulls give null.
    /// PathCombine("a/b", "c") and PathCombine("a/b/", "c") both give "a/b/c". Only '/' is
    /// recognised, so a trailing backslash still gets a '/' added.
    /// </summary>
    public static string PathCombine(string _path1, string _path2)
    {
        if(_path1 == null && _path2 == null) {
            return null;
        } else if(_path1 == null) {
            return _path2;
        } else if(_path2 == null) {
            return _path1;
        } else {
            // Adds a separator only when _path1 does not already end in '/'. An empty _path1 gets
            // none, so "" and "a" give "a". _path2 is appended as given, so a leading '/' in it
            // doubles the separator.
            if(_path1.LastIndexOf('/') != _path1.Length - 1) {
                _path1 += '/';
            }
            return _path1 + _path2;
        }
    }

    /// <summary>
    /// オブジェクトのセットアップ
    /// </summary>
    /// <param name="_prefab">セットアップするオブジェクト</param>
    /// <param name="_parent">_prefabオブジェクトの親</param>
    /// <param name="_name">_prefabオブジェクトの名前。nullなら元の名前を使用する</param>
    public static GameObject SetupGameObject(GameObject _prefab, Transform _parent, string _name = null)
    {
        // Works on the passed object itself and instantiates nothing, so the returned reference is
        // _prefab. A caller that needs a copy has to instantiate it first.
        GameObject go = _prefab;
        // The local pose is saved before reparenting because assigning transform.parent keeps the
        // world pose and rewrites the local values. Restoring them afterwards keeps the same local
        // pose under the new parent.
        Vector3 pos = go.transform.localPosition;
        Vector3 localScale = go.transform.localScale;
        Vector3 localAngle = go.transform.localEulerAngles;

        // A null _parent moves the object to the scene root, where the restored local values act
        // as world values.
        go.transform.parent = _parent;
        go.transform.localScale = localScale;
        go.transform.localEulerAngles = localAngle;
        go.transform.localPosition = pos;

        // Only null keeps the current name; an empty string renames the object to "".
        if(_name != null) {
            go.name = _name;
        }

        return go;
    }

    /// <summary>
    /// Builds a sprite name from an 8-digit ID split 4/2/2: 12345678 gives "Hero1234_E56_T78", and
    /// 1020301 pads to "01020301" and gives "Hero0102_E03_T01". With nine or more digits, the
    /// characters past the eighth are dropped. A negative ID keeps its minus sign in the first
    /// group.
    /// </summary>
    public static string GetHeroIconSpriteName(int _unit_id)
    {
        string txt = _unit_id.ToString("D8");

        string id = txt.Substring(0, 4);
        string evo = txt.Substring(4, 2);
        string type = txt.Substring(6, 2);

        string path = "Hero" + id + "_E" + evo + "_T" + type;
        return path;
    }

    public static void SetLayer(GameObject _self, int _layer)
    {
        // Sets only this object; child objects keep their layers.
        _self.layer = _layer;
    }

    public static void SetLayer(GameObject _self, string _layer_name)
    {
        // An unknown name makes NameToLayer return -1, which is outside the 0 to 31 range that
        // GameObject.layer accepts.
        _self.layer = LayerMask.NameToLayer(_layer_name);
    }

    public static void SetLayerRecursive(GameObject _self, int _layer)
    {
        // Passing true includes inactive children, and the result also contains _self's own
        // Transform, so the root is relabelled as well.
        Transform[] trans = _self.GetComponentsInChildren<Transform>(true);
        for(int i = 0, length = trans.Length; i < length; ++i) {
            OKUtility.SetLayer(trans[i].gameObject, _layer);
        }
    }

    public static void SetLayerRecursive(GameObject _self, string _layer_name)
    {
        // Looks up the layer name once and then uses the int overload for the whole hierarchy.
        OKUtility.SetLayerRecursive(_self, LayerMask.NameToLayer(_layer_name));
    }

    /// <summary>
    /// Plain holder for GetPathAndFile's result. Both fields default to empty strings, not null.
    /// </summary>
    public class PathAndFile
    {
        public string path;
        public string file;
        public PathAndFile(string _path = "", string _file = "")
        {
            path = _path;
            file = _file;
        }
    }

    /// <summary>
    /// Splits at every '/' and rejoins all segments but the last. "a/b/c.txt" gives path "a/b" and
    /// file "c.txt". A string without '/' returns null, "/x" gives path "" and file "x", and "a/"
    /// gives path "a" and file "". A null argument throws NullReferenceException at Split.
    /// </summary>
    public static PathAndFile GetPathAndFile(string _fullpath)
    {
        PathAndFile pathFile = new PathAndFile();

        string[] paths = _fullpath.Split(new char[] { '/' });
        // One segment means the text held no '/', so there is no folder part to return.
        if (paths.Length <= 1)
        {
            return null;
        }

        pathFile.path = paths[0];
        // Starts from index 1 because paths[0] is already stored. Empty segments are kept, so
        // "a//b" gives path "a/".
        for (int index = 1; index < paths.Length - 1; index++)
        {
            pathFile.path += '/' + paths[index];
        }
            
        pathFile.file = paths[paths.Length - 1];

        return pathFile;
    }

    /// <summary>
    /// Returns the first Transform, in depth-first order, whose name equals _find_name exactly; it
    /// returns null if none matches. The search includes _self itself.
    /// </summary>
    public static Transform FindDeepChild(Transform _self, string _find_name)
    {
        // Passing false leaves out objects that are inactive in the hierarchy, so a child that is
        // switched off is never found.
        Transform[] childs = _self.GetComponentsInChildren<Transform>(false);
        foreach(Transform child in childs) {
            if(child.name == _find_name) {
                return child;
            }
        }

        return null;
    }

    /// <summary>
    /// Returns the 1-based positions of the set bits, lowest first. 10 (binary 1010) gives [2, 4],
    /// 0x80000000 gives [32], and 0 gives an empty array.
    /// </summary>
    public static int[] DivisionBitNumbers(uint _bits)
    {
        List<int> ret = new List<int>();

        while(0 < _bits) {

            uint bits_less_one = _bits - 1;
            // x & ~(x - 1) keeps only the lowest set bit. For 12 (1100), x - 1 is 1011, its
            // complement ends in 0100, and the AND gives 0100.
            uint the_last_bit = _bits & ~(bits_less_one);

            int bits_less = 0;

            // Counts shifts until the isolated bit is gone, which yields its 1-based position:
            // 0100 takes three shifts and gives 3.
            while(0 < the_last_bit) {
                the_last_bit >>= 1;
                ++bits_less;
            }

            ret.Add(bits_less);

            // x & (x - 1) clears the lowest set bit, 1100 & 1011 = 1000, so each pass removes one
            // bit and the loop ends at 0.
            _bits &= bits_less_one;
        }

        return ret.ToArray();
    }

    /// <summary>
    /// Converts an internal value to a display value in thousands, rounded half up. Example: 1499
    /// gives 1 and 1500 gives 2.
    /// </summary>
    public static string ChangeParamToViewString(int num) {
        // The +500 and floor round halves upward for negatives too: -1500 gives -1 and -1501 gives
        // -2. Values above int.MaxValue - 500 wrap negative before the division.
        return Mathf.FloorToInt((num + 500)/1000f).ToString();
    }

    /// <summary>
    /// Reparents _child while keeping its local position, scale and rotation, which puts it at the
    /// same local pose under _parent. The rotation is restored through Euler angles, so it may read
    /// back as different but equivalent angles.
    /// </summary>
    public static void SetParent(Transform _child, Transform _parent)
    {
        Vector3 pos = _child.localPosition;
        Vector3 scale = _child.localScale;
        Vector3 angle = _child.localEulerAngles;
        // Assigning parent keeps the world pose, so the three saved local values must be written
        // back after it.
        _child.parent = _parent;
        _child.localPosition = pos;
        _child.localScale = scale;
        _child.localEulerAngles = angle;
    }

    // 日時変更判定
    public static bool IsChangeDate(string _target_date, string str_data = "yyyy-MM-dd") {
        // Null or empty counts as a change. That returns before the server clock is read, so
        // GlobalObject.Instance is only needed for non-empty input.
        if (string.IsNullOrEmpty(_target_date)) {
            return true;
        }

        // An exact string comparison, so _target_date must be written with the same pattern as
        // str_data. The same day in another format counts as changed.
        if (_target_date != GlobalObject.Instance.serverTime.serverDateTime.ToString(str_data)) {
            return true;
        }
        return false;
    }

    // 現在のUnix時間(ミリ秒)を取得
    private static readonly DateTime UNIX_EPOCH = new DateTime (1970, 1, 1, 0, 0, 0, 0);
    public static long GetUnixTimeMilliSec(DateTime _universal_time) {
        // DateTime subtraction ignores Kind, so the argument must already be UTC for a true Unix
        // time. The cast to long drops the fractional milliseconds toward zero.
        return (long)(_universal_time - OKUtility.UNIX_EPOCH).TotalMilliseconds;
    }

    // 指定時間のUnix時間をミリ秒返す
    public static long GetUnixTimeMilliSec(string _date_text) {
        // Empty input returns 0, the same value as the epoch itself, so 0 does not tell a failure
        // from the epoch.
        if ( string.IsNullOrEmpty(_date_text) ) {
            return 0;
        }
        DateTime date;
        // TryParse follows the current culture, and unparsable text also returns 0.
        // ToUniversalTime treats text without a zone as local time.
        if (DateTime.TryParse(_date_text, out date)) {
            return GetUnixTimeMilliSec(date.ToUniversalTime());
        } else {
            return 0;
        }
    }

    // 現在のUnix時間(秒)を取得
    public static long GetUnixTimeSec(DateTime _universal_time) {
        // Same as the millisecond version but truncated to whole seconds, so 1.9 s gives 1. Times
        // before the epoch give negative values, also truncated toward zero.
        return (long)(_universal_time - OKUtility.UNIX_EPOCH).TotalSeconds;
    }

    // 指定時間のUnix時間を秒返す
    public static long GetUnixTimeSec(string _date_text) {
        // Follows the same empty, parse and UTC rules as the millisecond string overload.
        if ( string.IsNullOrEmpty(_date_text) ) {
            return 0;
        }
        DateTime date;
        if (DateTime.TryParse(_date_text, out date)) {
            return GetUnixTimeSec(date.ToUniversalTime());
        } else {
            return 0;
        }
    }

    #endregion
}
