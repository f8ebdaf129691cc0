using UnityEngine;

public class SkillManager : MonoBehaviour
{
	/// <summary>
	/// The values are implicit, so SELF is 0 and inserting a member renumbers those after it.
	/// </summary>
	public enum eAbilityScope
	{
		SELF,
		PARTY,
		GENDER,
		JOBTYPE,
		TYPE,
	}

	/// <summary>
	/// MAX is the slot count, currently 1. New slots go before it.
	/// </summary>
	public enum eAbilitySlot
	{
		MAIN_KIZUNA,

		MAX
	}

	/// <summary>
	/// The values are implicit and follow declaration order. Inserting or reordering a member
	/// shifts every later value.
	/// </summary>
	public enum eConditionType
	{
		NEVER,
		ALWAYS,
		FREQUENCY,						//	指定回数目だけ
		PROBABILITY,					//	確率が成功したら
		ELEMENT,						//	指定属性の武器で攻撃を食らったら	( inner_param = 指定属性 )
		SPECIES,						//	指定種族の武器で攻撃を食らったら	( inner_param = 指定種族 )
		/// <summary>
		/// A single kind can use both param and inner_param. Keep both in mind when adding
		/// handling.
		/// </summary>
		HP,								//	HPが一定以下になったら	（ param = 発動確率(%) / inner_param = HP割合[% or 実数] ）
		TIME_LIMITED,					//	発動されたら最低60秒は維持する	(param = 維持時間）
		DELAYED,						//	一定時間経過したら	（param = 経過時間（秒））
		PLAYER_FLYING,					//	自分が飛んでいるとき	（param = 発動確率 ? 100）
		TARGET_FLYING,					//	敵が飛んでいるとき	（param = 発動確率 ? 100）
		FIRST_SHOT,						//	敵に最初に弾が当たるとき
		LINKED_ELEMENT,					//	所属するきずなグループの武装属性が指定属性であるとき
		LINKED_ARCANA,					//	所属するきずなグループの武装系統が指定系統であるとき
		LINKED_JOBTYPE,					//	所属するきずなグループの職種が指定職種であるとき
		LINKED_UNIT,					//	所属するきずなグループの武器IDが指定IDであるとき
		LINKED_GENDER,					//	所属するきずなグループの性別が指定性別であるとき
		LINKED_TYPE,					//	所属するきずなグループのタイプが指定タイプであるとき
		CIRCLE_INFLUENCE,				//	円形の影響下にいるとき
		INSIDE_CIRCLE,					//	指定円形の中にいるとき
		ALONE,							//  パーティ内にて単独（キャノン含め1体）
		PARTY_ELEMENT,					//	パーティメンバーの武装属性が指定属性であるとき
		PARTY_ARCANA,					//	パーティメンバーの武装系統が指定系統であるとき
		PARTY_JOBTYPE,					//	パーティメンバーの職種が指定職種であるとき
		PARTY_UNIT,						//	パーティメンバーの武器IDが指定IDであるとき
		PARTY_GENDER,					//	パーティメンバーの性別が指定性別であるとき
		PARTY_TYPE,						//	パーティメンバーのタイプが指定タイプであるとき
		STAGE,							//	指定したステージのとき
		SIZE,							//	指定したサイズの敵のとき
		NORMAL_ATTACK,					//	最優先攻撃一撃目の時
		FIRST_ATTACK,					//	敵と戦闘に入った時
		DISTANCE,						//	敵ユニットとの距離が一定値より離れている時
		ATTACK_STATE,					//	味方1体が敵にロックオンされた（攻撃されそうな or 攻撃された）時、もしくは味方1体以上が攻撃した時
		LIVING_UNIT_COUNT,				//  生存している敵ユニットの数が指定値以下になった時
	}

	/// <summary>
	/// The values are implicit, so order matters. MAX equals the number of members before it,
	/// SKILL_NONE included.
	/// </summary>
	public enum eAbilityType
	{
		SKILL_NONE,
		CONDITIONAL_STATUS,				// 指定の条件を満たすと、指定のステータスが上昇する
		BAD_STATUS_RESIST,				// 痺れ，気絶，眠り，暗闇，ＤＯＴといったバッド・ステータス時のダウン値(減少量)を指定値にカットする
		ALTERATION,
		SPREAD_RANGE_UP,				// ストラッシュ射程アップ
		DOUBLE_CAST,					// 指定のターンに2回目行動を取る
		RANGE_PENETRATION,				// 当てられても、弾の消滅を行わない(※ドバタ属性同様、発動時に天候液体オブジェは対象外)
		RANGE_UP,						// 単体に対する射撃の射程アップ(※円形やストラッシュは効果対象外)
		IGNORE_DEFENSE,					// 対象チーム（ALL)の特定ダウン値を無視する
		GUTS,							// 一撃受けてもHPが1以上残るように調整する
		REGENERATE,						// 再生(指定値はHP・EN・SP、対象属性の指定が可能)
		REGENERATE_HEAL,				// 指定値はHP・EN・SPフィールドに対し、再生特殊演出を伴うHP回復（対象は自分の操作キャラのみ）
		ALONE,
		DODGE,							// 攻撃を回避し、一回だけ無敵になる
		ENERGY_DIVERSION,
		DRAIN,
		IMPERIAL_WRATH,					// 前、後ろとを同時に攻撃する
		COUNTER,						// 相手から攻撃されたら、反撃する(武器の攻撃力となり、専用エフェクトなど)
		MIN_DAMAGE_LIMITER,				// 最低ダメージを指定した値に補正
		FIRST_SHOT,						// 敵一体目に対する最初の射撃攻撃時、ダメージ大幅アップ
		ATTACK_STEP,					// 一度のクリックで、二回攻撃する（※前提条件攻撃対象2体以上の場合）
		CLIMATE_INFLUENCE,				// 指定した天候の敵の影響を受けているとき、攻撃力アップ
		GUARD_RATE_UP,					// 天候影響下の敵のガードを指定値上げ
		ENERGY_DROP,
		COIN_BONUS,						// コインボーナス
		TREASURE_BONUS,					// 宝箱ボーナス
		ELEMENTAL_BONUS,				// 元素ボーナス
		CANNON_INFLUENCE,				// キャノンの効果UP
		SPEED_DOWN,						// 敵の移動速度をダウンさせる
		ANIMA_COST,						// アニマ消費量をアップさせる(マイナスなら減少、対象は「敵」「味方」「両方」が指定可能)
		ANTI_SPECIES,					// 指定種族に対して、ダメージアップ
		ANTI_SIZE,						// 指定サイズに対して、ダメージアップ
		TARGET_PRIORITY,				// ターゲッティング率を上昇する(※サポートの割合の使い方を想定)
		HEALER,							// 回復の効果をアップする
		ANTI_SURROUND,
		ANTI_DRAIN,
		BOUND_DISTANCE,
		CLASS_UP,						// クラスアップ
		MAX
	}

	/// <summary>
	/// The values are explicit, so reordering members does not change them.
	/// </summary>
	public enum eSkillType
	{
		UNKNOWN = 0,

		ABILITY = 1,

		KIZUNA = 2,
	}

	/// <summary>
	/// This starts at 1, so 0 is not a defined drop type.
	/// </summary>
	public enum eEnergyDropType
	{
		ENEMY_BASE = 1,
		FRIENDLY_BOUND = 2,

		BATTLE_START = 3,
	}

	/// <summary>
	/// ステータス種別の名称
	/// </summary>
	public enum eStatusType {
		 NONE = 0,                  // なし
		 DAMAGE_UP = 1,             // 被ダメージ上昇
		 PHYSICAL_UP = 2,           // 物理耐性下降
		 ELEMENT_UP = 3,           // 属性耐性下降
		 DOWN_UP = 4,               // 被状態異常時間上昇
		 DAMAGE_CUT = 5,            // 被ダメージ減少
		 PHYSICAL_CUT = 6,          // 物理耐性上昇
		 ELEMENT_CUT = 7,          // 属性耐性上昇
		 DOWN_CUT = 8,              // 被状態異常時間減少
		 MOVE_SPEED_UP = 9,         // 移動速度上昇
		 CRITICAL_RATE = 10,         // クリティカル率上昇
		 HEAL_UP = 11,              // HP回復効果上昇
		 ATTACK_UP = 12,            // 攻撃力上昇
		 DEFENSE_UP = 13,           // 防御力上昇
		 ATTACK_SPEED_UP = 14,      // 攻撃速度上昇
		 RANGE_UP = 15,           // 射程上昇
         DODGE_RATE = 16,			// 回避率上昇
		 MISS_RATE = 17,			// 命中率上昇
		 HP_MAX_UP = 18,			// 最大HP上昇
    }

}
