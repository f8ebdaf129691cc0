/*
 * Debug popup that lists every bad-status alteration as a button and applies the chosen one to one
 * side of the current battle. The list is built when loading reports finished: a template row is
 * cloned for each alteration, and each clone is named with the alteration's id. The submit
 * handlers parse that name back into the id, apply the alteration, and close all popups.
 */
using UnityEngine;

public class PopupDebugAlteration : PopupController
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
	private BattleManager m_battle_manager;

	private readonly string PATH_NAME_LABEL		 = "Name";
	private readonly string PATH_m_original_object		= "TransformObject/Select/Grid/Original";
	private readonly string PATH_GRID					= "TransformObject/Select/Grid";

	#endregion
	#endregion // Member variables

	//=======================================================
	// [PopupController] mono functions
	//=======================================================

	protected override bool IsFinishLoad()
	{
		Init();

		return true;
	}

	//=======================================================
	//  Private Function
	//=======================================================

	private void Init()
	{
		m_battle_manager = GameObject.FindGameObjectWithTag("SceneRoot").GetComponent<BattleManager>();
		m_original_object  = transform.FindChild(PATH_m_original_object).gameObject;
		m_grid  = transform.FindChild(PATH_GRID).GetComponent<UIGrid>();

		foreach(var alteration_data in StaticTextLoader.AlterationSettings.badStatusList)
		{
			// Clones are taken while the template is still active, so they start active; the
			// template is hidden only after the loop.
			var obj = Instantiate(m_original_object) as GameObject;
			obj.transform.parent = m_original_object.transform.parent;
			obj.transform.localScale = Vector3.one;
			// The name carries the id that SubmitEnemy and SubmitChara read back with int.Parse.
			obj.name = "" + alteration_data.id;
			
			obj.transform.FindChild(PATH_NAME_LABEL).GetComponent<UILabel>().text = alteration_data.name;
		}

		m_original_object.SetActive(false);
		m_grid.Reposition();
	}


  	private void Apply( bool _enemy, int _id)
  	{
		var target_units = _enemy ? m_battle_manager.unitManager.enemyUnits : m_battle_manager.unitManager.playerUnits;
		// The source of the alteration is the second player unit when enemies are targeted, and
		// the first enemy otherwise. The player list therefore needs at least two entries, and the
		// enemy list at least one.
		var attacker = _enemy ? m_battle_manager.unitManager.playerUnits[1] : m_battle_manager.unitManager.enemyUnits[0];
		
		for(int ii0=0; ii0< target_units.Count; ++ii0)
		{
			UnitBase unit = target_units[ii0];
			// Only ordinary living units are affected; core units, bosses, units at zero HP and
			// units standing by are left out.
			if(unit.isCoreUnit || unit.isBoss) continue;
			if(!unit.IsStateLiving() || unit.lifeHp<=0 || unit.IsStatePlyStandBy()) continue;
			
			unit.ApplyAlteration( _id, attacker );
		}
  	}


	//=======================================================
	//  Handler Function
	//=======================================================

	public void SubmitEnemy(GameObject _target)
	{
		Apply(true, int.Parse(_target.name));
		CloseAll();
	}
	
	public void SubmitChara(GameObject _target)
	{
		Apply(false, int.Parse(_target.name));
		CloseAll();
	}

	//=======================================================
	//  Event Receiver Function
	//=======================================================
	

}
