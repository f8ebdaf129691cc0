/*
 * Moves each configured background layer horizontally to follow the camera. Initialize must run
 * first. After that, a caller passes camera positions to UpdateLayerPosition, and each layer
 * copies a scaled share of the camera's x.
 */
using UnityEngine;
using System.Collections.Generic;


/// <summary>
/// バトルステージレイヤスクロール
/// </summary>
public class BattleStageLayerScroll : MonoBehaviour
{
	// ========================================

	// スクロールタイプ
	public enum ScrollType
	{
		SKY     = 0,
		FAR,
		CUSTOM,
	}

	/// <summary>
	/// ステージレイヤ
	/// </summary>
	[System.Serializable]
	public class StageLayer
	{
		public ScrollType type;
		public Transform target;
		[Range( 0f, 1f )]
		public float followRate = 1f;

		public void SetPosition( Vector3 camPos )
		{
			Vector3 pos = target.localPosition;
			// Only x changes; y and z keep their current values. For example, a camera x of 10
			// with followRate 0.5 puts the layer at local x 5.
			pos.x = camPos.x * followRate;
			target.localPosition = pos;
		}
	}

	// ========================================

	Transform m_trans;
	[SerializeField]
	List<StageLayer> m_stage_layer = new List<StageLayer>();

	// ========================================

	public Transform Trans
	{
		get{ return m_trans; }
	}


	public void Initialize()
	{
		m_trans = transform;
	}

	public void UpdateLayerPosition( Vector3 camPos, Vector3 camLocalPos )
	{
		// m_trans is set only by Initialize, so until that runs no layer moves.
		if( m_trans == null ) return;

		for( int i=0, max=m_stage_layer.Count; i<max; i++ )
		{
			StageLayer layer = m_stage_layer[i];
			switch( layer.type )
			{
			// SKY layers follow the camera's local position rather than its world position.
			case ScrollType.SKY:
				layer.SetPosition( camLocalPos );
				break;

			// Any unlisted type falls through to the world-position behaviour shared by FAR and
			// CUSTOM.
			default:
			case ScrollType.FAR:
			case ScrollType.CUSTOM:
				layer.SetPosition( camPos );
				break;
			}
		}
	}
}
