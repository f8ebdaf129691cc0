/*
 * Builds the option menu's command buttons once the town has loaded, using a three-state machine
 * ticked from Update. The machine starts in IDLE and polls TownManager.instance.isLoaded each
 * frame. Once that is true it moves to LOAD_PREFAB, which spawns every button in a single frame
 * and then switches to STANDBY, where nothing further happens. Other code can poll isStandby to
 * learn when the buttons exist.
 */
using UnityEngine;

public class OptionUI : GMonoBehaviour
{
	// ===========================================================
	// Constants
	// ===========================================================
	private const string PATH_UNIT_BUTTON_PREFAB = "Prefabs/UI/OptionButtonEntryUnit";
	
	private enum eState
	{
		IDLE = 0,
		LOAD_PREFAB,
		STANDBY,
	}
	/// <summary>
	/// Vertical spacing between stacked buttons, in the local units of the CommandButtons parent.
	/// </summary>
	private const float ICON_DISTANCE = 120;
	
	// ===========================================================
	// Fields
	// ===========================================================
	private StateMachine<eState> m_state_optui;
	
	private TownManager m_town_manager;
	private GameObject m_command_buttons;
	
	// ===========================================================
	// Getter & Setter
	// ===========================================================
	private GameObject commandButtons 
	{
		get{
			// Looked up on first access and cached; if no child named CommandButtons exists,
			// FindChild yields null and the .gameObject access throws.
			if(m_command_buttons == null)
			{
				m_command_buttons = transform.FindChild("CommandButtons").gameObject;
			}
			return m_command_buttons;
		}
	}
	
	public bool isStandby 
	{ 
		get
		{
			return m_state_optui.stateCur == eState.STANDBY; 
		}
	}
	
	// ===========================================================
	// Methods for/from SuperClass/Interfaces
	// ===========================================================
	private void Awake()
	{
		m_state_optui = new StateMachine<eState>(eState.IDLE);
		
		m_state_optui.Add(eState.IDLE, StmUpdateIdle, null, null, null, null);
		m_state_optui.Add(eState.LOAD_PREFAB, StmUpdateLoadPrefab, null, null, null, null);
        m_state_optui.Add(eState.STANDBY, StmUpdateStandBy, null, null, null, null);
	}
	
	private void Update()
	{
		m_state_optui.ExecUpdate();
	}
	
	// ===========================================================
	// Methods
	// ===========================================================
	private void StmUpdateIdle()
    {
        if(TownManager.instance.isLoaded)
        {
            m_state_optui.ChangeState(eState.LOAD_PREFAB, false);
        }
    }
	
	private void StmUpdateLoadPrefab()
    {
		// Each value is passed to one spawned button's Init, and the array order fixes the
		// stacking order.
		int[] load_type = {2, 3, 101, 102};
		for(int i=0; i<load_type.Length; i++)
		{
			int type = load_type[i];
        	GameObject obj = GL3UIUtility.LoadPrefab( PATH_UNIT_BUTTON_PREFAB, commandButtons.transform, null);
			// Button i sits at y = ICON_DISTANCE * i, so the four buttons land at 0, 120, 240 and
			// 360.
			obj.transform.localPosition = new Vector3(0, ICON_DISTANCE * i ,0);
			obj.GetComponent<OptionButtonEntryUnit>().Init(type);
		}
		
        m_state_optui.ChangeState(eState.STANDBY, false);
    }

    private void StmUpdateStandBy()
    {
	}
}
