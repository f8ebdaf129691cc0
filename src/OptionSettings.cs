/*
 * Holds tables of option effects and conditions as a ScriptableObject asset, looked up by their id
 * fields; Options groups the serializable record types they use.
 */
using UnityEngine;
using System;

public class Options {
	public enum CONDITION_COMPARE_TYPE {
		USE_COMPARE = 0,		// 比較値を使う.
		USE_PARAM = 1,		// それぞれのパラメータを使う.
	}

	[System.Serializable]
	public class OptionEffect {
		public string	        name = string.Empty;
		public int		        id;
		public SkillManager.eAbilityType		        type;
		public SkillManager.eStatusType		                status;

		public OptionConditionItem condition;

		public OptionEffect() {
			condition = new OptionConditionItem();
		}
	};

	[System.Serializable]
	public class OptionCondition {
		public string name = string.Empty;
		public int id;
		
		public OptionConditionItem condition;
		
	};

	[System.Serializable]
	public class OptionConditionItem {
		public SkillManager.eConditionType	type;
		public CONDITION_COMPARE_TYPE comparison;// 比較タイプ											
		public int compare;    	// 比較値(comparison == USE_COMPARE の場合使用).
        public int counter = 1;		// カウンタ.

        public OptionConditionItem() {
			type = SkillManager.eConditionType.ALWAYS;
		}
	}
}

public class OptionSettings : ScriptableObject {
	// public member.
	public Options.OptionEffect[]	effects;
	public Options.OptionCondition[]	conditions;
	
	/// <summary>
	/// スキル効果パラメータ取得.
	/// </summary>
	/// <returns>OptionEffect</returns>
	/// <param name="_idx">取得する効果.</param>
	public Options.OptionEffect	GetOptionEffect(int _idx) {
		// Linear search on the id field, not the array index; on duplicate ids the first match
		// wins, and a missing id returns a new default effect whose condition type is ALWAYS.
		for(int i = 0; i < effects.Length; i++) {
			if(effects[i].id == _idx) return effects[i];
		}
		return new Options.OptionEffect();
	}
	
	/// <summary>
	/// 効果条件パラメータ取得.
	/// </summary>
	/// <returns>条件</returns>
	/// <param name="_idx">取得する条件.</param>
	public Options.OptionCondition GetOptionCondition(int _idx) {
		for(int i = 0; i < conditions.Length; i++) {
			if(conditions[i].id == _idx) return conditions[i];
		}
		// A missing id returns a new condition whose condition field is null, since no constructor
		// fills it.
		return new Options.OptionCondition();
	}
}
