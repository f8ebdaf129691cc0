/*
 * Serializable description of one enemy action. A trigger type and its value decide when it fires,
 * and a component id picks what it does, with an animation index, attack collisions and a line of
 * speech.
 */
using System;
using System.Collections.Generic;

namespace GameClass
{
	/// <summary>
	/// 敵の行動 1つ: 何を契機に ( trigger ) 何をするか ( component )
	/// </summary>
	[Serializable]
	public class CommonAction
	{
		/// <summary>
		/// 発動の契機
		/// </summary>
		public enum eTrigger
		{
			NONE = 0,
			NORMAL_ATK,
			GAUGE,
			HP,
			DOWN,
		}

		/// <summary>
		/// 行動の処理の種類
		/// </summary>
		public enum eComponentId
		{
			NONE = 0,
			ENEMY_COLLISIONS_ATTACK,
			ENEMY_THROW_ATTACK,
			ENEMY_SUICIDE,
			BEAST_COLLISIONS_ATTACK,
			BEAST_THROW_ATTACK,
		}

		public eTrigger trigger_type;
		public float trigger_value;
		public string name = string.Empty;
		public eComponentId component_id;
		public int anime_index;
		public UnitAttackCollision[] collisions;
		public string serif = string.Empty;

		public CommonAction()
		{
		}

		/// <summary>
		/// The collisions are copied into a new array, so later changes to the source sequence do
		/// not reach this action, though the collision objects themselves are shared. A null
		/// sequence leaves collisions null.
		/// </summary>
		public CommonAction( eTrigger _trigger_type, float _trigger_value, string _name, eComponentId _component_id, int _anime_index, IEnumerable<UnitAttackCollision> _collisions, string _serif = "" )
		{
			trigger_type = _trigger_type;
			trigger_value = _trigger_value;
			name = _name;
			component_id = _component_id;
			anime_index = _anime_index;
			collisions = ( _collisions != null ) ? new List<UnitAttackCollision>( _collisions ).ToArray() : null;
			serif = _serif;
		}
	}
}
