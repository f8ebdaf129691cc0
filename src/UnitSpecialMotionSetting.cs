/*
 * Holds inspector-edited settings for a unit's step-in and step-out motion as an array of entries.
 * Each entry has a start value, an area value, step-in and step-out times, and a Y offset. Code
 * can replace the array and set an entry's step-in value and X-offset flag. The other entry values
 * are read-only outside serialization.
 */
using System;
using UnityEngine;

public class UnitSpecialMotionSetting : MonoBehaviour
{
	/// <summary> ステップイン対象開始値 </summary>
	[SerializeField]
	private SpecialMotionSettingParam[] m_sm_setting_params = null;
	
	/// <summary>
	/// Returns the serialized array itself, so changing its entries changes this component's data.
	/// </summary>
	public SpecialMotionSettingParam[] smSettingParams{
		get{ return m_sm_setting_params;}
		set{ m_sm_setting_params = value;}
	}

	/// <summary>
	/// Serializable so that Unity stores each entry's private fields in the component.
	/// </summary>
	[System.Serializable]
	public class SpecialMotionSettingParam
	{
		/// <summary> ステップイン開始値 </summary>
		[SerializeField]
		private float m_sm_stepin_value;

		/// <summary> エリア内有効値 </summary>
		[SerializeField]
		private float m_sm_area_value;

		/// <summary> ステップインにかかる時間 </summary>
		[SerializeField]
		private float m_sm_stepin_second;
		
		/// <summary> ステップアウトにかかる時間 </summary>
		[SerializeField]
		private float m_sm_stepout_second;

		/// <summary> ステップインでYにオフセットをかけるか </summary>
		[SerializeField]
		private bool m_use_stepin_offset_y;

		/// <summary> ステップインでYにかけるオフセット値 </summary>
		[SerializeField]
		private float m_sm_stepin_offset_y;

		/// <summary> ステップインでXにオフセットをかけるか </summary>
		[SerializeField]
		private bool m_use_stepin_offset_x;

		public float smStepinValue{
			get{ return m_sm_stepin_value;}
			set{ m_sm_stepin_value = value;}
		}

		public float smAreaValue{
			get{ return m_sm_area_value;}
		}

		public float smStepinSecond{
			get{ return m_sm_stepin_second;}
		}

		public float smStepoutSecond{
			get{ return m_sm_stepout_second;}
		}

		public bool smUseStepinOffsetY{
			get{ return m_use_stepin_offset_y;}
		}

		public float smStepinOffsetY{
			get{ return m_sm_stepin_offset_y;}
		}

		public bool smUseStepinOffsetX{
			get{ return m_use_stepin_offset_x;}
			set{ m_use_stepin_offset_x = value;}
		}
	}
}
