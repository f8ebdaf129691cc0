/*
 * Decides whether a battle's mission condition was met. The constructor stores a mission id and an
 * integer parameter and builds a table of check delegates indexed by eMissionType values. Judge
 * range-checks the id and calls the matching check. The checks read party makeup from
 * BattleManager.battleData and ServerCache, and battle statistics from BattleActionManager's
 * static accessors. Judge must therefore run while that manager's instance exists and after the
 * battle's actions have been recorded. Depending on the mission type, the parameter is a minimum,
 * a maximum, a count, a time in seconds, or an enum value to match.
 */
using System;
using UnityEngine;

/// <summary>
/// ミッション成功/失敗判定クラス.
/// </summary>
public class BattleMissionJudgement
{
    /// <summary>
    /// Each check takes no arguments, reads the stored parameter and shared battle state, and
    /// returns true when the mission is achieved.
    /// </summary>
    private delegate bool MissionCheckFunc();
    /// <summary>
    /// These values are the mission ids Judge accepts and the indices into check_func_tbl; MAX (25)
    /// is the exclusive upper bound.
    /// </summary>
    public enum eMissionType
    {
        UNKNOWN = 0, // 0を不正値とする
        CLASS_RANK = 1, // クラスランク
        CHARACTER_RANK = 2, // キャラクターランク
        CANNON_RANK = 3, // 主砲ランク
        GUARD_RANK = 4, // 加護ランク
        ELEMENT_LIMIT = 5, // 属性制限
        CLASS_LIMIT = 6, // クラス制限
        CLASS_BAN = 7, // クラス特攻
        CHARACTER_SEX = 8, // キャラ性別
        RED_STAR_LIMIT = 9, // 赤レアのみ
        STAR_LIMIT = 10, // 星NG
        DEATH_LIMIT = 11, // 死亡撤退
        CANNON_DAMAGE_LIMIT = 12, // 主砲ノーダメージ
        ARTS_LIMIT = 13, // アーツNG
        DAMAGE_TOTAL_CONDITIONAL = 14, // コンボダメージ条件
        STATE_CHANGE_LIMIT = 15, // 状態異常NG
        CHARACTER_LIMIT = 16, // 出撃人数制限
        ARTS_FINISH = 17, // アーツフィニッシュ勝利
        BOUND_FINISH = 18, // バウンドフィニッシュ勝利
        TIME_LIMIT_CEILING = 19, // 制限時間内クリア
        TIME_LIMIT_FLOOR = 20, // 制限時間以上クリア
        ENERGY_CHARGE_LIMIT = 21, // エナジーチャージバインド禁止
        CANNON_REVERSE_LIMIT = 22, // 主砲バウンド禁止
        ENERGY_TYPE_LIMIT_2 = 23, // 属性エナジーチャージ系等が2召喚以上
        ENERGY_TYPE_LIMIT_4 = 24, // 属性エナジーチャージ系等が4召喚以上
        MAX
    }
	
    private MissionCheckFunc[] check_func_tbl;

    private int m_mission_id;
    private int m_mission_param;
	/// <summary>
	/// Only the two energy-count checks use this; the other checks read static state.
	/// </summary>
	private BattleManager battleManager;

	public BattleMissionJudgement( int _mission_id, int _mission_param, BattleManager _battleManager )
    {
        m_mission_id = _mission_id;
        m_mission_param = _mission_param;

        // Entry order must follow the eMissionType values exactly. Index 0 stays null for UNKNOWN,
        // and each later entry sits at its enum's number, giving 25 entries in all. An entry
        // inserted out of place shifts every check after it.
        check_func_tbl = new MissionCheckFunc[] {
            null,                            // UNDEFINED
            new MissionCheckFunc(CheckClasRank),          // CLASS_RANK
            new MissionCheckFunc(CheckCharacterRank),     // CHARACTER_RANK
            new MissionCheckFunc(CheckCannonRank),        // CANNON_RANK
            new MissionCheckFunc(CheckGuardRank),         // GUARD_RANK
            new MissionCheckFunc(CheckElementLimit),      // ELEMENT_LIMIT
            new MissionCheckFunc(CheckClassLimit),        // CLASS_LIMIT
            new MissionCheckFunc(CheckClassBan),          // CLASS_BAN
            new MissionCheckFunc(CheckCharacterSex),      // CHARACTER_SEX
            new MissionCheckFunc(CheckRedStarLimit),      // RED_STAR_LIMIT
            new MissionCheckFunc(CheckStarLimit),         // STAR_LIMIT
            new MissionCheckFunc(CheckDeathLimit),        // DEATH_LIMIT
            new MissionCheckFunc(CheckCannonDamageLimit), // CANNON_DAMAGE_LIMIT
            new MissionCheckFunc(CheckArtsLimit),         // ARTS_LIMIT
            new MissionCheckFunc(CheckDamageTotalConditional), // DAMAGE_TOTAL_CONDITIONAL
            new MissionCheckFunc(CheckStateChangeLimit),  // STATE_CHANGE_LIMIT
            new MissionCheckFunc(CheckCharacterLimit),    // CHARACTER_LIMIT
            new MissionCheckFunc(CheckArtsFinish),        // ARTS_FINISH
            new MissionCheckFunc(CheckBoundFinish),       // BOUND_FINISH
			new MissionCheckFunc(CheckTimeLimitCeling),   // TIME_LIMIT_CEILING
			new MissionCheckFunc(CheckTimeLimitFloor),    // TIME_LIMIT_FLOOR
			new MissionCheckFunc(CheckEnergyChargeLimit), // ENERGY_CHARGE_LIMIT
			new MissionCheckFunc(CheckCannonReverseLimit),// CANNON_REVERSE_LIMIT,
			new MissionCheckFunc(CheckEnergyTypeLimit2),  // ENERGY_TYPE_LIMIT_2
			new MissionCheckFunc(CheckCannonReverseLimit4),// ENERGY_TYPE_LIMIT_4,
		};

		battleManager = _battleManager;
	}

    /// <summary>
    /// ミッション判定
    /// </summary>
    public bool Judge()
    {
        // Ids outside 1 to 24 log an error and count as failure instead of indexing past the
        // table.
        if (m_mission_id <= 0 || m_mission_id >= (int)eMissionType.MAX) {
            Debug.LogError("不正なmission_idです。:" + m_mission_id);
            return false;
        }

        if (check_func_tbl == null || check_func_tbl[m_mission_id] == null)
        {
            return false;
        }
        return check_func_tbl[m_mission_id]();
    }

    /// <summary>
    /// クラスランクチェック
    /// </summary>
    private bool CheckClasRank()
    {
        // Passes only when every player unit's weapon level is at least the parameter. An empty
        // party passes, and the helper is not examined.
        foreach (GameClass.BattlePlayerUnit b in BattleManager.battleData.playerUnits) {
			if ( b.weapon_level < m_mission_param )
                return false;
        }
        return true;
    }

    /// <summary>
    /// キャラクターランクチェック
    /// </summary>
    private bool CheckCharacterRank()
    {
        foreach (GameClass.BattlePlayerUnit b in BattleManager.battleData.playerUnits ) {
			if ( b.level < m_mission_param )
                return false;
        }
        return true;
    }

    /// <summary>
    /// 主砲ランクチェック
    /// </summary>
    private bool CheckCannonRank()
    {
        // Compares the selected cannon ship's level against the parameter.
        if (ServerCache.cacheGameData.userCannonList.selectCannonShip.level < m_mission_param)
            return false;
        return true;
    }

    /// <summary>
    /// 加護ランク
    /// </summary>
    private bool CheckGuardRank()
    {
        // Compares the user's own level against the parameter.
        if (ServerCache.cacheUserData.level < m_mission_param)
            return false;
        return true;
    }

    /// <summary>
    /// 属性制限チェック
    /// </summary>
    private bool CheckElementLimit()
    {
        foreach( GameClass.BattlePlayerUnit b in BattleManager.battleData.playerUnits ) {
            // Every player unit must attack with exactly the element given by the parameter.
            if ((int)b.atk_element_type != m_mission_param)
                return false;
        }
        // A helper whose element value is 0 or less is skipped; any other helper element must also
        // match.
        if ((int)BattleManager.battleData.helperUnit.atk_element_type > 0 && (int)BattleManager.battleData.helperUnit.atk_element_type != m_mission_param)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// クラス制限チェック
    /// </summary>
    private bool CheckClassLimit()
    {
        foreach (GameClass.BattlePlayerUnit b in BattleManager.battleData.playerUnits ) {
            // Units of job ARIAL pass whatever the parameter is. With parameter 2, a party of job
            // 2 and ARIAL passes, while jobs 2 and 3 fail.
            if (b.job_type != GameClass.WeaponParams.eJobType.ARIAL && (int)b.job_type != m_mission_param)
                return false;
        }
        // The helper counts only when its weapon id is nonzero, and ARIAL is exempt here too.
        if (BattleManager.battleData.helperUnit.weapon_id != 0 && (int)BattleManager.battleData.helperUnit.job_type != m_mission_param && BattleManager.battleData.helperUnit.job_type != GameClass.WeaponParams.eJobType.ARIAL)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// クラス特攻(指定以外のクラスだけ戦闘出撃)
    /// </summary>
    private bool CheckClassBan()
    {
        foreach (GameClass.BattlePlayerUnit b in BattleManager.battleData.playerUnits ) {
            if ((int)b.job_type == m_mission_param)
                return false;
        }
        // Unlike the class limit, this compares the helper's job without checking its weapon id.
        if ((int)BattleManager.battleData.helperUnit.job_type == m_mission_param)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// キャラクター性別チェック
    /// </summary>
    private bool CheckCharacterSex()
    {
        foreach (GameClass.BattlePlayerUnit b in BattleManager.battleData.playerUnits ) {
            if (b.gender != m_mission_param)
                return false;
        }
        // A helper with weapon id 0 is skipped; any other helper must match the gender as well.
        if (BattleManager.battleData.helperUnit.weapon_id != 0 && BattleManager.battleData.helperUnit.gender != m_mission_param)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// 赤レアのみ (指定数以上赤レアならクリア)
    /// </summary>
    private bool CheckRedStarLimit()
    {
        int red_star_num = 0;
        for( int i = 0; i < BattleManager.battleData.playerUnits.Length; i++ ) {
			GameClass.BattlePlayerUnit _param = BattleManager.battleData.playerUnits[i];
			// A unit's red-star status comes from the user's own weapon list, matched by weapon
			// id. The helper uses its own is_red_star flag instead.
			GameClass.WeaponParams userWeapon = Array.Find( ServerCache.cacheGameData.userWeapons, w => w.weapon_id == _param.weapon_id );
            if ( userWeapon.red_star )
                red_star_num ++;
        }
        if (BattleManager.battleData.helperUnit.is_red_star)
        {
            red_star_num++;
        }
        // Example: two red-star units plus a red-star helper give 3, which passes a parameter of 3
        // and fails 4.
        if (red_star_num < m_mission_param)
            return false;
        return true;
    }

    /// <summary>
    /// 星OK(指定星数が1人でも混じったら失敗)
    /// </summary>
    private bool CheckStarLimit()
    {
        for( int i = 0; i < BattleManager.battleData.playerUnits.Length; i++ ) {
			GameClass.BattlePlayerUnit _param = BattleManager.battleData.playerUnits[i];
			GameClass.WeaponParams userWeapon = Array.Find( ServerCache.cacheGameData.userWeapons, w => w.weapon_id == _param.weapon_id );
            // Fails as soon as any unit's weapon rarity is below the parameter.
            if (userWeapon.rarity < m_mission_param)
                return false;
        }
        if (BattleManager.battleData.helperUnit.weapon_id != 0) {
			// The helper's rarity is also looked up in the user's weapon list by its weapon id.
			GameClass.WeaponParams userHelperWeapon = Array.Find( ServerCache.cacheGameData.userWeapons, w => w.weapon_id == BattleManager.battleData.helperUnit.weapon_id );
            if (userHelperWeapon.rarity < m_mission_param)
                return false;
        }

        return true;
    }

    /// <summary>
    /// 死亡撤退(指定回数を超えて死んだら失敗)
    /// </summary>
    private bool CheckDeathLimit()
    {
        int dead_num = BattleActionManager.playerDeadCount.GetDeadCount(0);
        // A count equal to the limit still passes: with parameter 2, two deaths pass and three
        // fail.
        if (dead_num > m_mission_param)
            return false;
        return true;
    }

    /// <summary>
    /// 主砲ノーダメージ(巡航主砲のHPが減っていたら失敗)
    /// </summary>
    private bool CheckCannonDamageLimit()
    {
        float cannon_damage = BattleActionManager.cannonRemainHp.GetRemainHp();
        // The stored value is a floored percentage, so even a small loss fails: 999 of 1000 HP
        // gives 99.9, floored to 99.
        if (cannon_damage != 100)
            return false;
        return true;
    }

    /// <summary>
    /// アーツNG(アーツを使用したら失敗)
    /// </summary>
    private bool CheckArtsLimit()
    {
		return ( ! BattleActionManager.hasUsedArts );
    }

    /// <summary>
    /// コンボダメージ条件(指定ダメージを超えたらクリア)
    /// </summary>
    private bool CheckDamageTotalConditional()
    {
        float max_damage = BattleActionManager.maxDamage;
        // Reaching the threshold exactly passes. The comparison uses the single largest damage
        // recorded, not a sum.
        if (max_damage < m_mission_param)
            return false;
        return true;
    }

    /// <summary>
    /// 状態異常NG(状態異常が発生したら失敗)
    /// </summary>
    private bool CheckStateChangeLimit()
    {
        return (!BattleActionManager.hasChangedStateAbnormally);
    }

    /// <summary>
    /// キャラクター制限数(指定制限数以下の戦闘出撃でクリア)
	/// ヘルパー含む
    /// </summary>
    private bool CheckCharacterLimit()
    {
        int helperCount = 0;
        // A nonzero helper weapon id counts the helper as one more member.
        if (BattleManager.battleData.helperUnit.weapon_id != 0)
        {
            helperCount = 1;
        }
        // Example: three units plus a helper make 4, which fails a parameter of 3.
        if (BattleManager.battleData.playerUnits.Length + helperCount > m_mission_param)
            return false;
        return true;
    }
    /// <summary>
    /// アーツフィニッシュ勝利
    /// </summary>
    private bool CheckArtsFinish()
    {
        return BattleActionManager.hasFinishedByArts;
    }
    /// <summary>
    /// バウンドフィニッシュ勝利
    /// </summary>
    private bool CheckBoundFinish()
    {
        return BattleActionManager.hasFinishedByBound;
    }

    /// <summary>
    /// 制限時間内クリア
    /// </summary>
    private bool CheckTimeLimitCeling()
    {
		int time = BattleActionManager.playTime.GetTime();
        // Uses rounded seconds: with parameter 180, a time of 180 passes and 181 fails.
        if (time > m_mission_param)
            return false;
        return true;
    }
    /// <summary>
    /// 制限時間以上クリア
    /// </summary>
    private bool CheckTimeLimitFloor()
    {
		int time = BattleActionManager.playTime.GetTime();
        // The mirror of the ceiling check: the rounded time must be at least the parameter.
        if (time < m_mission_param)
            return false;
        return true;
    }

    /// <summary>
    /// エナジーチャージバインド禁止
    /// </summary>
    private bool CheckEnergyChargeLimit()
    {
        return (!BattleActionManager.hasChargedAir);
    }

    /// <summary>
    /// 主砲バウンドが禁止
    /// </summary>
    private bool CheckCannonReverseLimit()
    {
        return (!BattleActionManager.hasCannonSteppedBack);
    }

    /// <summary>
    /// 属性エナジーチャージ系等が2召喚以上でクリア
    /// </summary>
    private bool CheckEnergyTypeLimit2()
    {
        // The parameter is read as a job type, and the count comes from the battle manager passed
        // to the constructor.
        int count = battleManager.jobEnergyPool.GetEnergyCountByJobType((GameClass.WeaponParams.eJobType)m_mission_param);
        if(count < 2)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// 属性エナジーチャージ系等が4召喚以上でクリア
    /// </summary>
    private bool CheckCannonReverseLimit4()
    {
        // Same lookup as the previous check, with a threshold of 4.
        int count = battleManager.jobEnergyPool.GetEnergyCountByJobType((GameClass.WeaponParams.eJobType)m_mission_param);
        if (count < 4)
        {
            return false;
        }
        return true;
    }
}
