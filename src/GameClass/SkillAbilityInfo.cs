using System;
using System.Collections.Generic;

namespace GameClass
{
	/// <summary>
	/// 能力 ( きずなスキル、オプション ) : 効果、発動条件、効果量
	/// param_min / param_max come in thousandths; Init turns them into paramMin / paramMax / paramValue.
	/// </summary>
	[Serializable]
	public class SkillAbilityInfo
	{
		/// <summary>
		/// 発動条件 1件
		/// </summary>
		[Serializable]
		public class Condition
		{
			public SkillManager.eConditionType condition;
			public int compare;
			public int counter;

			public Condition()
			{
			}

			public Condition( SkillManager.eConditionType _condition, int _compare, int _counter )
			{
				condition = _condition;
				compare = _compare;
				counter = _counter;
			}
		}

		public int id;
		public string name = string.Empty;
		public string desc = string.Empty;
		public int icon_id;
		public int icon_atlas_id;
		public int effect_type;
		public int effect_type_value;
		public SkillManager.eStatusType status_type;
		public SkillManager.eConditionType condition;
		public List<Condition> conditions = new List<Condition>();
		public SkillManager.eAbilityScope scope;
		public int scope_param;
		public int param_min;
		public int param_max;

		[NonSerialized]
		public float paramMin;
		[NonSerialized]
		public float paramMax;
		[NonSerialized]
		public float paramValue;

		/// <summary>
		/// 段階の無い能力 ( オプション ) : 効果量は最大値
		/// </summary>
		public void Init()
		{
			paramMin = param_min / 1000f;
			paramMax = param_max / 1000f;
			paramValue = paramMax;
		}

		/// <summary>
		/// きずなレベルで効果量が決まる能力: level 1 gives param_min, the highest kizuna level gives param_max,
		/// the levels between are spread evenly.
		/// </summary>
		public void Init( int _level )
		{
			Init();
			int level_max = ( ServerCache.cacheGameData != null ) ? ServerCache.cacheGameData.unitKizunaLevelMax : 0;
			if( level_max <= 1 )
			{
				return;
			}
			float rate = Math.Max( 0f, Math.Min( 1f, ( _level - 1 ) / (float)( level_max - 1 ) ) );
			paramValue = paramMin + ( paramMax - paramMin ) * rate;
		}

		/// <summary>
		/// 条件を持っているか
		/// </summary>
		public bool HasCondition( SkillManager.eConditionType _type )
		{
			return conditions.Exists( _cond => _cond.condition == _type );
		}

		/// <summary>
		/// 条件を指定の値で持っているか
		/// </summary>
		public bool HasConditionValue( SkillManager.eConditionType _type, int _value )
		{
			return conditions.Exists( _cond => _cond.condition == _type && _cond.compare == _value );
		}

		/// <summary>
		/// The copy gets its own condition list, so conditions added to it stay off this one.
		/// </summary>
		public SkillAbilityInfo Clone()
		{
			SkillAbilityInfo clone = (SkillAbilityInfo)MemberwiseClone();
			clone.conditions = new List<Condition>( conditions );
			return clone;
		}
	}
}
