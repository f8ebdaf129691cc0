/*
 * Debug popup that lets the user swap the battle background. Load scans Resources under BtlBg for
 * prefabs whose names fit a fixed pattern and turns each one into a folder/name path. Once loading
 * finishes, Init clones a template row for each path and names the row with that path. Submitting
 * a row passes its name to Change, which replaces the current stage under the
 * StageBackgroundManager and resets the battle camera; then all popups close.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Text.RegularExpressions;

public class PopupDebugChangeBG : PopupController
{
	#region Member variables
	#region enum declaration

	#endregion
	#region enum member variables

	#endregion
	#region Coroutine parameters

	#endregion
	#region Component parameters

	#endregion
	#region Component and Source(prefab etc) variables
	private UIGrid m_grid;
	private GameObject m_original_object;
	private StageBackgroundManager m_bg_manager;
	private List<string> m_bg_prefab_path_list;

	private readonly string PATH_NAME_LABEL			= "Name";
	private readonly string PATH_m_original_object		= "TransformObject/Select/Grid/Original";
	private readonly string PATH_GRID					= "TransformObject/Select/Grid";
	private readonly string BG_PATH						= "BtlBg";
	/// <summary>
	/// Nine word characters, an underscore, a capital letter with two digits, another underscore
	/// and another capital letter with two digits; for example BtlBg0001_A01_B02 matches.
	/// </summary>
	private readonly string BG_PREFAB_NAME_FORMAT		= @"^\w{9}_[A-Z]\d{2}_[A-Z]\d{2}$";

	#endregion
	#endregion // Member variables

	protected override void Load ()
	{
		base.Load();

		GameObject[] prefabs = Resources.LoadAll<GameObject>(BG_PATH);
		Regex reg = new Regex(BG_PREFAB_NAME_FORMAT);
		m_bg_prefab_path_list = new List<string>();
	
		for(int ii0=0; ii0<prefabs.Length; ++ii0)
		{
			if(prefabs[ii0].name.Length < 9) continue;
			if(prefabs[ii0].name.StartsWith(BG_PATH) == false) continue;
			if(reg.IsMatch(prefabs[ii0].name))
			{
				// The first nine characters give the folder, so BtlBg0001_A01_B02 becomes
				// BtlBg0001/BtlBg0001_A01_B02, which Change later loads as
				// BtlBg/BtlBg0001/BtlBg0001_A01_B02.
				string path = prefabs[ii0].name.Substring(0, 9) + "/" + prefabs[ii0].name;
				m_bg_prefab_path_list.Add(path);
			}
		}
	}

	//=======================================================
	// [PopupController] mono functions
	//=======================================================

	protected override bool IsFinishLoad ()
	{
		Init();

		return true;
	}

	//=======================================================
	//  Private Function
	//=======================================================

	private void Init()
	{
		m_bg_manager = GameObject.FindGameObjectWithTag("StageBackgroundManager").GetComponent<StageBackgroundManager>();
		m_original_object  = transform.FindChild(PATH_m_original_object).gameObject;
		m_grid  = transform.FindChild(PATH_GRID).GetComponent<UIGrid>();

		foreach(var path in m_bg_prefab_path_list)
		{
			var obj = Instantiate(m_original_object) as GameObject;
			obj.transform.parent = m_original_object.transform.parent;
			obj.transform.localScale = Vector3.one;
			// The row name holds the path that Submit hands to Change.
			obj.name = path;
			obj.transform.FindChild(PATH_NAME_LABEL).GetComponent<UILabel>().text = path;
		}
		
		m_original_object.SetActive(false);
		m_grid.Reposition();
	}


  	private void Change( string _prefab_path)
  	{
		// The current stage is taken to be the manager's first child, and GetChild throws if the
		// manager has none. Destroy is deferred to the end of the frame, so the old stage still
		// exists while the new one loads.
		GameObject target = m_bg_manager.transform.GetChild(0).gameObject;
		Destroy(target);

		// bg 変更
		BattleManager battleManager = GameObject.FindWithTag("SceneRoot").GetComponent<BattleManager>();
		m_bg_manager.LoadStage(BG_PATH + "/" + _prefab_path);
		m_bg_manager.Init(battleManager.fieldWidth);

		// camera 位置戻し
		BattleCamera battleCamera = GameObject.FindWithTag("MainCamera").GetComponent<BattleCamera>();
		// The camera is re-initialised against the new field width and the scene's scroll layers,
		// inactive ones included, and is then put back into automatic mode.
		battleCamera.Init(-600f,
		                  battleManager.fieldWidth - 300f,
		                  battleManager.GetComponentsInChildren<StageLayerScroll>(true));
		battleCamera.StateChangeEeee(BattleCamera.eState.AUTO);
  	}


	//=======================================================
	//  Handler Function
	//=======================================================

	public void Submit(GameObject _target)
	{
		Change(_target.name);
		CloseAll();
	}

	//=======================================================
	//  Event Receiver Function
	//=======================================================
	

}
