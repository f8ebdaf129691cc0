/*
 * Plays the collection animation after a town object is tapped and reports through endGetAction
 * when it has finished. Start builds a state machine that Update runs each frame. If
 * goCreateMaterialList holds objects, copies of them fly along random splines to the material
 * grid's Item1; otherwise one "itemMove" effect flies there from the tapped object, so
 * goTapMaterial must be set before the first update in that case. Both paths also launch an
 * experience effect toward the header's town status, then wait and end. The copies and effects
 * belong to this object and are ended or destroyed in OnDestroy.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class GetMaterialAction : GMonoBehaviour
{
	public enum eGetMaterialActionState
	{
		INIT,
		GET_ETHER_ACTION_SETUP,
		ETHER_MOVE,
		GET_CREATE_MATERIAL_ACTION_SETUP,
		CREATE_MATERIAL_MOVE,
		WAITING,
		END,
	}

	private const float WAIT_TIME = 0.3f;
	/// <summary>
	/// Weight added to the single effect's spline each frame, so the move passes 1.0 after 13
	/// frames (0.08 × 13 = 1.04).
	/// </summary>
	private const float SPLINE_ELAPSE_TIME = 0.08f;

	private float m_wait_time = 0.0f;
	private Spline m_item_spline = null;
	private float m_item_spline_weight = 0.0f;
	private TownEffect m_item_effect = null;
	private float m_exp_spline_weight = 0.0f;
	private TownEffectSpline m_exp_effect = null;

	private Transform m_trans_tap_material;
	private StateMachine<eGetMaterialActionState> m_sm_bm;
	private Transform m_trans_target = null;
	private List<GameObject> m_go_create_material_list = new List<GameObject>();
	private List<CopyCreateMaterial> m_copy_create_material_list = new List<CopyCreateMaterial>();
	private TownStatus m_cache_town_status = null;

	private Transform targetTrans
	{
		get
		{
			if (m_trans_target == null)
			{
				// Found on first use and then cached.
				m_trans_target = TownManager.instance.townMaterial.FindChild("Grid/Item1");
			}

			return m_trans_target;
		}
	}
	public GameObject	goTapMaterial	{ set { m_trans_tap_material = value.transform; } }
	public List<GameObject>	goCreateMaterialList	{ get { return m_go_create_material_list; } }
	private bool isMaterial
	{
		get { return (m_go_create_material_list.Count > 0);}
	}

	public bool	endGetAction	{ get { return m_sm_bm.stateCur == eGetMaterialActionState.END ? true : false; } }

	void Start()
	{
		m_sm_bm = CreateStateMachine();
		m_sm_bm.ChangeState(eGetMaterialActionState.INIT);
		m_cache_town_status = HeaderMenuController.instance.townStatus;
	}

	void Update()
	{
		if (m_sm_bm != null)
		{
			m_sm_bm.ExecUpdate();
		}
	}

	/// <summary>
	/// Also runs from the waiting state before END; nulling the effects and clearing the list leave
	/// the later destroy call with nothing to end again.
	/// </summary>
	void OnDestroy()
	{
		if (m_item_effect != null)
		{
			m_item_effect.RequestEndForce();
			m_item_effect = null;
		}
		if (m_exp_effect != null)
		{
			m_exp_effect.RequestEndForce();
			m_exp_effect = null;
		}
		if (m_copy_create_material_list.Count > 0)
		{
			foreach (CopyCreateMaterial ccm in m_copy_create_material_list)
			{
				Destroy(ccm.go_copy);
			}
		}
		m_copy_create_material_list.Clear();
		GlobalObject.RequestGC();
	}

	private StateMachine<eGetMaterialActionState> CreateStateMachine()
	{
		StateMachine<eGetMaterialActionState> sm = new StateMachine<eGetMaterialActionState>(eGetMaterialActionState.INIT);

		sm.Add(eGetMaterialActionState.INIT, StmBaseInit);
		sm.Add(eGetMaterialActionState.GET_ETHER_ACTION_SETUP, StmBaseGetEtherActionSetup);
		sm.Add(eGetMaterialActionState.ETHER_MOVE, StmBaseEtherMove);
		sm.Add(eGetMaterialActionState.GET_CREATE_MATERIAL_ACTION_SETUP, StmBaseCreateMaterialActionSetup);
		sm.Add(eGetMaterialActionState.CREATE_MATERIAL_MOVE, StmBaseCreateMaterialMove);
		sm.Add(eGetMaterialActionState.WAITING, StmBaseWaitingUpdate, null, null, StmBaseWaitingEnter, null);
		sm.Add(eGetMaterialActionState.END, StmBaseEnd);

		return sm;
	}

	private void StmBaseInit()
	{
		if (isMaterial)
		{
			m_sm_bm.ChangeState(eGetMaterialActionState.GET_CREATE_MATERIAL_ACTION_SETUP);
		}
		else
		{
			m_sm_bm.ChangeState(eGetMaterialActionState.GET_ETHER_ACTION_SETUP);
		}
	}

	private void StmBaseGetEtherActionSetup()
	{
		Camera backCam = TownManager.instance.backCamera;
		// Maps the tapped object from the main camera through screen space into the back camera's
		// world, then into the target's local space, so the effect and the target share
		// coordinates.
		Vector3 uiPos = Camera.main.WorldToScreenPoint(m_trans_tap_material.position);
		Vector3 wPos = backCam.ScreenToWorldPoint(uiPos);
		Vector3 localPos = targetTrans.InverseTransformPoint(wPos);
		// The start point is raised by 150 units and flattened to z 0.
		localPos.y += 150.0f;
		localPos.z = 0.0f;
		m_item_effect = TownEffectManager.instance.CreateEffect<TownEffect>("itemMove");
		if (m_item_effect != null)
		{
			m_item_effect.noCheckEnd = true;
			m_item_effect.SetParent(targetTrans);
			m_item_effect.SetLocalPos(localPos);
			m_item_effect.RequestStart();
		}

		Vector2 startV = new Vector2(localPos.x, localPos.y);
		Vector2 endV = new Vector2(targetTrans.localPosition.x, targetTrans.localPosition.y + 30.0f);
		m_item_spline = new Spline(startV, endV);
		m_item_spline.CalcSelect(WAIT_TIME, -150.0f, 250.0f);
		CreateExpEffect(ref wPos);
		m_exp_effect.SetUpdateOuter();
		m_sm_bm.ChangeState(eGetMaterialActionState.ETHER_MOVE);
	}

	private void StmBaseEtherMove()
	{
		m_item_spline_weight += SPLINE_ELAPSE_TIME;
		// The state changes here, but this frame still moves the effect with a weight above 1.0.
		if (m_item_spline_weight > 1.0f)
		{
			m_sm_bm.ChangeState(eGetMaterialActionState.WAITING);
		}
		m_exp_spline_weight += SPLINE_ELAPSE_TIME;

		if (m_item_effect != null)
		{
			Vector2 pos = m_item_spline.GetBSplineDataPlane(m_item_spline_weight);
			m_item_effect.SetLocalPos(new Vector3(pos.x, pos.y, 0.0f));
		}

		if (m_exp_effect != null)
		{
			m_exp_effect.UpdateOuter(m_exp_spline_weight);
		}
	}

	private void StmBaseCreateMaterialActionSetup()
	{
		Camera backCam = TownManager.instance.backCamera;
		Vector3 uiPos = Vector3.zero;
		Vector3 wPos = Vector3.zero;
		Vector3 localPos = Vector3.zero;
		Vector2 startV = Vector2.zero;
		Vector2 endV = Vector2.zero;
		float randomMin = 0.0f;
		float randomMax = 0.0f;
		Vector2 firstV = Vector2.zero;
		// Every copy starts at weight 0.1 rather than 0, so it appears a little way along its
		// path.
		m_item_spline_weight = 0.1f;
		float addWeight = 0.0f;

		int offsetPosIdx = 0;
		GameObject go_copy = null;
		foreach (GameObject goSrc in m_go_create_material_list)
		{
			//コピー作成
			go_copy = Instantiate(goSrc);
			go_copy.SetActive(true);
			TownEffect tEff = go_copy.GetComponentInChildren<TownEffect>();
			if (tEff != null)
			{
				// The copy's own TownEffect child is removed so only the shared itemMove effect
				// plays.
				Destroy(tEff.gameObject);
			}
			OKUtility.SetLayerRecursive(go_copy, "Main2D");

			// The start position comes from the source's grandparent, not from the source object
			// itself.
			Transform trans = goSrc.transform.parent.parent;
			uiPos = Camera.main.WorldToScreenPoint(trans.position);
			wPos = backCam.ScreenToWorldPoint(uiPos);
			localPos = targetTrans.InverseTransformPoint(wPos);

			go_copy.transform.parent = targetTrans;
			localPos.z = -700.0f;
			go_copy.transform.localPosition = localPos;
			go_copy.transform.localScale = Vector3.one;

			startV = new Vector2(localPos.x, localPos.y);
			endV = new Vector2(targetTrans.localPosition.x, targetTrans.localPosition.y + 30.0f);
			Spline spline = new Spline(startV, endV);

			randomMin = UnityEngine.Random.Range(-400.0f, -100.0f);
			randomMax = UnityEngine.Random.Range(150.0f, 250.0f);
			spline.CalcSelect(WAIT_TIME, randomMin, randomMax);

			firstV = spline.GetBSplineDataPlane(m_item_spline_weight);
			localPos.x = firstV.x;
			localPos.y = firstV.y;
			go_copy.transform.localPosition = localPos;

			// Each copy gets a different tiny starting acceleration, so copies arrive at different
			// times.
			addWeight = UnityEngine.Random.Range(0.00000005f, 0.000001f);

			m_copy_create_material_list.Add(new CopyCreateMaterial(go_copy, spline, m_item_spline_weight, addWeight));

			++offsetPosIdx;
		}

		// This state is entered only when the list is non-empty, so index 0 exists; the experience
		// effect below starts from the last copy's world position.
		Vector3 pos = m_copy_create_material_list[0].go_copy.transform.localPosition;
		pos.z = 0.0f;
		m_item_effect = TownEffectManager.instance.CreateEffect<TownEffect>("itemMove");
		if (m_item_effect != null)
		{
			m_item_effect.noCheckEnd = true;
			m_item_effect.SetParent(targetTrans);
			m_item_effect.SetLocalPos(pos);
			m_item_effect.RequestStart();
		}
		CreateExpEffect(ref wPos);
		SoundUtil.PlaySE(SoundInfo.eSeId.TOWN_RECOVERY_PRODUCT);
		m_sm_bm.ChangeState(eGetMaterialActionState.CREATE_MATERIAL_MOVE);
	}

	private void StmBaseCreateMaterialMove()
	{
		Vector2 v = Vector2.zero;
		bool isNoneMaterial = true;
		m_exp_spline_weight = float.MaxValue;
		foreach (CopyCreateMaterial ccm in m_copy_create_material_list)
		{
			// Weight rises from 0.1 by 0.02 per frame until it passes 0.2, then by 0.005 plus
			// add_weight, which grows by half each frame (1e-6, 1.5e-6, 2.25e-6…), so later frames
			// speed up.
			if (ccm.spline_weight <= 0.2f)
			{
				ccm.spline_weight += 0.02f;
			}
			else
			{
				ccm.spline_weight += 0.005f + ccm.add_weight;
				ccm.add_weight += ccm.add_weight * 0.5f;
			}
			if (ccm.spline_weight > 1.0f)
			{
				// A copy past 1.0 is hidden but stays in the list until OnDestroy.
				ccm.go_copy.SetActive(false);
			}
			else
			{
				isNoneMaterial = false;
				// The experience effect follows the slowest copy still moving.
				m_exp_spline_weight = Mathf.Min(m_exp_spline_weight, ccm.spline_weight);
				v = ccm.spline.GetBSplineDataPlane(ccm.spline_weight);
				ccm.go_copy.transform.localPosition = new Vector3(v.x, v.y, 0.0f);
			}
		}

		if (isNoneMaterial == true)
		{
			m_sm_bm.ChangeState(eGetMaterialActionState.WAITING);
			// With m_wait_time already at WAIT_TIME the waiting state ends on its first frame with
			// a positive deltaTime, whereas after the single-effect move it starts from 0 and
			// waits just over 0.3 seconds.
			m_wait_time = WAIT_TIME;
			return;
		}

		// The item effect tracks the first copy, which keeps its last position once hidden.
		Vector3 pos = m_copy_create_material_list[0].go_copy.transform.localPosition;
		m_item_effect.transform.localPosition = new Vector3(pos.x, pos.y, 0.0f);
		if (m_exp_effect != null)
		{
			m_exp_effect.UpdateOuter(m_exp_spline_weight);
		}
	}

	private void StmBaseWaitingEnter()
	{
		if (m_item_effect != null)
		{
			m_item_effect.RequestEndForce();
		}
	}

	private void StmBaseWaitingUpdate()
	{
		m_wait_time += Time.deltaTime;
		if (m_wait_time > WAIT_TIME)
		{
			OnDestroy();
			m_sm_bm.ChangeState(eGetMaterialActionState.END);
		}
	}

	private void StmBaseEnd()
	{

	}

	private void CreateExpEffect(ref Vector3 worldPos)
	{
		TownStatus townStatus = HeaderMenuController.instance.townStatus;
		// The same world point is mapped into the header's town status space and raised by 150
		// units.
		Vector3 localPos = townStatus.hakoniwaTrans.InverseTransformPoint(worldPos);
		localPos.y += 150.0f;
		localPos.z = 0.0f;

		Vector2 startPos = new Vector2(localPos.x, localPos.y);
		Vector2 endPos = Vector2.zero;
		endPos = townStatus.hakoniwaTrans.localPosition;

		m_exp_effect = TownUtility.CreateExpEffect();
		if (m_exp_effect != null)
		{
			m_exp_effect.SetParent(HeaderMenuController.instance.townStatus.hakoniwaTrans);
			m_exp_effect.SetSplineParam(startPos, endPos, new Vector3(WAIT_TIME, -10.0f, 50.0f), 0.6f);
			// The experience gain is played on the status cached at Start, not on the one looked
			// up above.
			m_exp_effect.endFunc = () =>
			{
				if (m_cache_town_status != null)
				{
					m_cache_town_status.PlayGetHakoniwaExp(TownUtility.GetAddTownExp());
				}
			};

			m_exp_effect.RequestStart();
		}
	}

	private class CopyCreateMaterial
	{
		public GameObject go_copy;
		public Spline spline;
		public float spline_weight;
		public float add_weight;

		public CopyCreateMaterial(GameObject _go, Spline _spline, float _spline_weight, float _add_weight)
		{
			go_copy = _go;
			spline = _spline;
			spline_weight = _spline_weight;
			add_weight = _add_weight;
		}
	}
}
