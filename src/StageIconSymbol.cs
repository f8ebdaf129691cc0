/*
 * Holds per-prefab layout settings for a stage icon set in the inspector: a label flag, two
 * foundation sprite renderers, position offsets for the attached markers, and a collider center
 * and size. Every value is exposed through a read-only property, so the class itself never changes
 * or applies them.
 */
using UnityEngine;

public class StageIconSymbol : MonoBehaviour
{
	/// <summary>
	/// Read through labelDrawFlag. Nothing in this class acts on it.
	/// </summary>
	[SerializeField]
	private bool m_label_draw_flag;

	[SerializeField]
	private SpriteRenderer m_foundation_on;

	[SerializeField]
	private SpriteRenderer m_foundation_off;

	[SerializeField]
	private Vector3 m_new_icon_pos_offset;

	[SerializeField]
	private Vector3 m_flag_icon_pos_offset;

	/// <summary>
	/// A field initializer only applies when no value is serialized, so a value saved on the prefab
	/// overrides it. By default the stage name sits 33 units below the icon origin and 50 toward
	/// negative z.
	/// </summary>
	[SerializeField]
	private Vector3 m_stage_name_pos_offset = new Vector3(0f, -33f, -50f);

	[SerializeField]
	private Vector3 m_event_parent_pos_offset;

	/// <summary>
	/// An alternative to m_event_parent_pos_offset, exposed through eventParentCouflictedPosOffset.
	/// </summary>
	[SerializeField]
	private Vector3 m_event_parent_conflicted_pos_offset;

	[SerializeField]
	private Vector3 m_event_quest_icon_pos_offset;

	/// <summary>
	/// Defaults to 86 right, 62 up and 10 toward negative z of the icon origin.
	/// </summary>
	[SerializeField]
	private Vector3 m_event_enemy_icon_pos_offset = new Vector3(86f, 62f, -10f);

	/// <summary>
	/// Exposed as completeIconPosOffset, whose name differs from the field's.
	/// </summary>
	[SerializeField]
	private Vector3 m_complete_icon_offset;

	[SerializeField]
	private Vector3 m_event_time_remain_to_start_offset;

	[SerializeField]
	private Vector3 m_prepare_icon_pos_offset;

	/// <summary>
	/// colliderCenter and colliderSize together describe a box. With the defaults it spans x from
	/// -75 to 75 and y from -25 to 125 around the icon origin.
	/// </summary>
	[SerializeField]
	private Vector3 m_collider_center = new Vector3(0f, 50f, 0f);

	[SerializeField]
	private Vector3 m_collider_size = new Vector3(150f, 150f, 1f);

	public bool labelDrawFlag
	{
		get
		{
			return m_label_draw_flag;
		}
	}

	public SpriteRenderer foundationOn
	{
		get
		{
			return m_foundation_on;
		}
	}

	public SpriteRenderer foundationOff
	{
		get
		{
			return m_foundation_off;
		}
	}

	public Vector3 newIconPosOffset
	{
		get
		{
			return m_new_icon_pos_offset;
		}
	}

	public Vector3 flagIconPosOffset
	{
		get
		{
			return m_flag_icon_pos_offset;
		}
	}

	public Vector3 eventParentPosOffset
	{
		get
		{
			return m_event_parent_pos_offset;
		}
	}

	public Vector3 eventParentCouflictedPosOffset
	{
		get
		{
			return m_event_parent_conflicted_pos_offset;
		}
	}

	public Vector3 eventQuestIconPosOffset
	{
		get
		{
			return m_event_quest_icon_pos_offset;
		}
	}

	public Vector3 stageNamePosOffset
	{
		get
		{
			return m_stage_name_pos_offset;
		}
	}

	public Vector3 eventEnemyIconPosOffset
	{
		get
		{
			return m_event_enemy_icon_pos_offset;
		}
	}

	public Vector3 completeIconPosOffset
	{
		get
		{
			return m_complete_icon_offset;
		}
	}

	public Vector3 eventTimeRemainToStartOffset
	{
		get
		{
			return m_event_time_remain_to_start_offset;
		}
	}

	public Vector3 prepareIconPosOffset
	{
		get
		{
			return m_prepare_icon_pos_offset;
		}
	}

	public Vector3 colliderCenter
	{
		get
		{
			return m_collider_center;
		}
	}

	public Vector3 colliderSize
	{
		get
		{
			return m_collider_size;
		}
	}
}
