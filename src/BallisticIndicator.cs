/*
 * Draws a shot's predicted path as a row of marker sprites, ending in a cross sprite when the shot
 * cannot be fired, and uses the same step rule to find landing points and hits. Each step adds
 * velocity to position, then lowers vertical velocity by OKUtility.GRAVITY_DEFAULT, and x velocity
 * stops once it is zero or below. HitTarget reuses the power stored by the last ShowBallistics
 * call.
 */
using UnityEngine;
using System.Collections.Generic;

public class BallisticIndicator : GMonoBehaviour
{
	private float m_anm_deltatime;
	private int m_anm_frame;

	private static readonly int MARKER_SPRITE_DEPTH = 67;
	private static readonly int MARKER_DRAW_DISTANCE = 5;
	private static readonly int MARKER_SKIP_DISTANCE = MARKER_DRAW_DISTANCE * 0;
	private static readonly float MARKER_SCALEUP_VALUE = 1.6f;
	private static readonly float MARKER_SCALEDOWN_VALUE = 0.1f;
	private static readonly float MARKER_SCALEUP_TIMING = 0.13f;
	/// <summary>
	/// World-space distance from the parent under which a path marker stays hidden while the shot
	/// is possible.
	/// </summary>
	private static readonly float DRAW_MIN_DISTANCE = 0.42f;
	Transform m_trs_bottom;
	/// <summary>
	/// The first marker's colour at creation, restored before each redraw and on hide.
	/// </summary>
	Color m_old_color;

	List<UISprite> m_ballist_marks;
	List<UISprite> ballistMarks
	{
		get
		{
			if (m_ballist_marks == null)
			{
				m_ballist_marks = CreateBallistMarks();
			}
			return m_ballist_marks;
		}
	}

	UISprite m_batten_mark;

	Transform bottomObject
	{
		get
		{
			if (m_trs_bottom == null)
			{
				m_trs_bottom = transform.parent.FindChild("Bottom");
			}
			return m_trs_bottom;
		}
	}
	/// <summary>
	/// A prefab that fails to load or lacks a UISprite on itself or a child is skipped, so the list
	/// may hold fewer than SHIP_BALLISTIC_MARK_MAX markers.
	/// </summary>
	List<UISprite> CreateBallistMarks()
	{
		//バッテンマーク
		GameObject object_ = GL3UIUtility.LoadPrefab(OKUtility.PATH_SHIP_BATTEN_MARK, transformex.transform, null);
		m_batten_mark = object_.GetComponent<UISprite>();

		var marks = new List<UISprite>();
		for (int i = 0; i < OKUtility.SHIP_BALLISTIC_MARK_MAX; i++)
		{
			GameObject mark = GL3UIUtility.LoadPrefab(OKUtility.PATH_SHIP_BALLISTIC_MARK, transformex.transform, null);
			if (mark != null)
			{
				UISprite ballistMark = mark.GetComponent<UISprite>();
				if (ballistMark == null)
				{
					ballistMark = mark.GetComponentInChildren<UISprite>();
				}
				if (ballistMark != null)
				{
					marks.Add(ballistMark);
					ballistMark.depth = MARKER_SPRITE_DEPTH;
				}
			}
		}

		if (marks.Count > 0)
		{
			m_old_color = marks[0].color;
		}

		return marks;
	}


	Vector2 m_power;
	int m_scale_up_index;
	float m_scale_up_anm_frame;
	public Vector3 ShowBallistics(Vector2 _power, bool _can_shoot)
	{
		m_power = _power;

		Color batten_color = _can_shoot ? (Color)new Color32(26, 223, 255, 255) : Color.red;

		// Every 0.13 s the next marker in turn jumps to scale 1.6, wrapping after the last one;
		// the loop below shrinks it by 0.1 per call, about six calls back to 1, so a pulse runs
		// along the path.
		m_scale_up_anm_frame += Time.deltaTime;
		if (m_scale_up_anm_frame > MARKER_SCALEUP_TIMING)
		{
			m_scale_up_anm_frame = 0.0f;
			var scale = ballistMarks[m_scale_up_index].transform.localScale;
			scale.x = scale.y = MARKER_SCALEUP_VALUE;
			ballistMarks[m_scale_up_index].transform.localScale = scale;

			m_scale_up_index += 1;
			if (m_scale_up_index >= ballistMarks.Count)
			{
				m_scale_up_index = 0;
			}
		}

		for (int i = 0; i < ballistMarks.Count; i++)
		{
			if (ballistMarks[i].transform.localScale.x > 1.0f)
			{
				ballistMarks[i].transform.localScale -= new Vector3(MARKER_SCALEDOWN_VALUE, MARKER_SCALEDOWN_VALUE, 0.0f);
			}
		}

		//軌道を小さいものから大きいものへと書く
		int frame = m_anm_frame;
		int i_ = 0;
		bool isLanded = false;
		bool is_batten_mark = false;
		for (i_ = 0; i_ < ballistMarks.Count; i_++)
		{
			is_batten_mark = (i_ == ballistMarks.Count - 1);

			ballistMarks[i_].gameObject.SetActive(false);
			ballistMarks[i_].color = m_old_color;

			if (isLanded == true)
			{
				continue;
			}

			// With a start frame of 0, marker 0 is placed at step 5, marker 1 at step 10, and so
			// on.
			frame += MARKER_DRAW_DISTANCE;

			if (frame < MARKER_SKIP_DISTANCE)
			{
				continue;
			}

			Vector3 pos = ShottingSimulate(_power, frame);
			// The final marker ends the path in batten_color when the shot is possible; otherwise
			// the cross sprite takes its place.
			if (is_batten_mark == true)
			{
				if (_can_shoot == true)
				{
					m_batten_mark.gameObject.SetActive(false);

					ballistMarks[i_].transform.localPosition = pos;
					ballistMarks[i_].gameObject.SetActive(true);
					ballistMarks[i_].color = batten_color;
				}
				else
				{
					m_batten_mark.gameObject.SetActive(true);

					m_batten_mark.color = batten_color;
					m_batten_mark.transform.localPosition = pos;
				}
				continue;
			}

			ballistMarks[i_].transform.localPosition = pos;
			ballistMarks[i_].color = batten_color;

			if (_can_shoot) 
			{
				Vector2 magnitude = (ballistMarks[i_].transform.parent.position - ballistMarks[i_].transform.position);

				if (magnitude.magnitude > DRAW_MIN_DISTANCE)
				{
					ballistMarks[i_].gameObject.SetActive(true);
				}
				else
				{
					ballistMarks[i_].gameObject.SetActive(false);
				}
			}
			else
			{
				ballistMarks[i_].gameObject.SetActive(true);
				ballistMarks[i_].color = batten_color;
			}
		}

		return ballistMarks[i_ - 1].transform.position;
	}

	/// <summary>
	/// With power (2, 3) and gravity g, one step gives (2, 3) and two steps give (4, 6 - g).
	/// </summary>
	public Vector3 ShottingSimulate(Vector2 _power, int _frame_count)
	{
		var pos = Vector3.zero;
		var gravity = OKUtility.GRAVITY_DEFAULT;
		for (int i = 0; i < _frame_count; i++)
		{
			pos.x += _power.x;
			if (_power.x <= 0)
			{
				_power.x = 0;
			}
			pos.y += _power.y;
			_power.y -= gravity;
		}
		return pos;
	}

	public Vector3 GetLandingPoint(Vector2 _power)
	{
		var pos = transformex.localPosition;
		var gravity = OKUtility.GRAVITY_DEFAULT;
		while (true)
		{
			pos.x += _power.x;
			if (_power.x <= 0)
			{
				_power.x = 0;
			}
			pos.y += _power.y;
			_power.y -= gravity;

			// Stops when the scaled y reaches the world y of the sibling named Bottom; the result
			// is then scaled by lossyScale.
			if (pos.y * transformex.lossyScale.y <= bottomObject.position.y)
			{
				break;
			}
		}
		pos.Scale(transformex.lossyScale);
		return pos;
	}

	/// <summary>
	/// Returns true only if the path enters the unit's collider box, its upper corner pulled in by
	/// 40% of the extents, before y falls to 0.
	/// </summary>
	public bool HitTarget(UnitBase _unit)
	{
		//透過コライダーを除く
		int unitColliderIndex = (int)UnitBase.eCollider.RIGHT;

		//衝突判定を行うユニットの座標
		Vector3 unit_pos_min = _unit.transformex.transform.parent.InverseTransformPoint(_unit.checkedColliders[unitColliderIndex].bounds.min);
		Vector3 unit_pos_max = _unit.transformex.transform.parent.InverseTransformPoint(_unit.checkedColliders[unitColliderIndex].bounds.max - (_unit.checkedColliders[unitColliderIndex].bounds.extents * 0.4f));

		//ボールの位置
		var pos = transformex.transform.parent.parent.InverseTransformPoint(transformex.position);
		var power = Vector2.zero;
		power.x = m_power.x;
		power.y = m_power.y;
		var gravity = OKUtility.GRAVITY_DEFAULT;

		//胴体の位置に到達する前に地面にたたきつけられる道
		while (pos.x < unit_pos_min.x)
		{
			pos.x += power.x;
			if (power.x <= 0)
			{
				power.x = 0;
			}
			pos.y += power.y;
			power.y -= gravity;

			if (pos.y <= 0)
			{
				return false;
			}
		}

		//胴体付近から先に行く
		while (pos.x < unit_pos_max.x)
		{
			pos.x += power.x;
			if (power.x <= 0)
			{
				power.x = 0;
			}
			pos.y += power.y;
			power.y -= gravity;

			if ((unit_pos_min.y <= pos.y) && (pos.y <= unit_pos_max.y))
			{
				return true;
			}

			if (pos.y <= 0)
			{
				return false;
			}
		}

		return false;
	}

	/// <summary>
	/// Reading ballistMarks builds the markers if this is the first call.
	/// </summary>
	public void HideBallistics()
	{
		ballistMarks.ForEach(x =>
		{
			x.gameObject.SetActive(false);
			x.color = m_old_color;
		});

		if (m_batten_mark)
		{
			m_batten_mark.gameObject.SetActive(false);
		}
	}
}
