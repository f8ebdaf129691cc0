/*
 * Drives a one-shot effect on its own GameObject through a state machine. The object rises 60
 * units in local space, pauses for half a second, fades its first child SpriteRenderer out, and
 * then destroys itself. Start builds the machine through the lazy property and enters SETUP.
 * Update ticks the machine only once it exists. Each state method moves its own fields forward and
 * passes control on with ChangeState.
 */
using UnityEngine;

public class MoveCreateMaterial : GMonoBehaviour {
	
	private const int MOVE_COUNT = 6;
	private const float WAIT_COUNT = 0.5f;
	
	float m_move_x = 0;
	float m_move_y = 0;
	
	StateMachine<eState> m_state_machine;
	
	public enum eState{
		SETUP,
		MOVE,
		WAIT,
		FADE_OUT,
		DELETE,
		}

	float m_wait_count = 0;
	
	float m_alpha = 0;
	
	StateMachine<eState> stateMachine
	{
		get{
			if(m_state_machine == null){
				m_state_machine = CreateStateMoveCreateMaterial();
			}
			return m_state_machine;
		}
	}
	
	void Start (){
		stateMachine.ChangeStateImmediate(eState.SETUP);
	}
	
	void Update (){
		if(m_state_machine != null)
		{
			m_state_machine.ExecUpdate();
		}
	}
	
	StateMachine<eState> CreateStateMoveCreateMaterial(){
		StateMachine<eState> sm = new StateMachine<eState>(eState.SETUP);
		sm.Add(eState.SETUP, StmBaseMoveCreateMaterialSetup,null, null, StmBaseTownObjEntry, null);
		sm.Add(eState.MOVE,  StmBaseMoveCreateMaterialMove, null, null, StmBaseTownObjEntry, null);
		sm.Add(eState.WAIT,  StmBaseMoveCreateMaterialWait, null, null, StmBaseTownObjEntry, null);
		sm.Add(eState.FADE_OUT,  StmBaseMoveCreateMaterialFadeOut, null, null, StmBaseTownObjEntry, null);
		sm.Add(eState.DELETE,  StmBaseMoveCreateMaterialDelete, null, null, StmBaseTownObjEntry, null);
		return sm;
	}
	
	void StmBaseMoveCreateMaterialSetup(){
		m_move_x = gameObject.transform.localPosition.x;
		// The target is 60 units above the starting point. x keeps its current value, so only the
		// vertical leg actually moves.
		m_move_y = gameObject.transform.localPosition.y + 60;
		m_wait_count = WAIT_COUNT;
		m_alpha = 1;
		stateMachine.ChangeState( eState.MOVE );
	}
	
	void StmBaseMoveCreateMaterialMove(){
		float add_x = m_move_x - gameObject.transform.localPosition.x;
		float add_y = m_move_y - gameObject.transform.localPosition.y;
		
		// Each update covers half of the remaining distance. From a 60 unit gap the steps are 30,
		// 15, 7.5, 3.75, 1.875, 0.9375 and 0.46875. On the seventh update both steps are at most
		// 0.5, so the object is snapped onto the target and z is forced to 0.
		add_x = add_x * 0.5f ;
		add_y = add_y * 0.5f ;
		
		float pos_x = gameObject.transform.localPosition.x + add_x;
		float pos_y = gameObject.transform.localPosition.y + add_y;
		gameObject.transform.localPosition = new Vector3(pos_x, pos_y, 0);
			
		if(add_x <= WAIT_COUNT && add_y <= WAIT_COUNT){
			gameObject.transform.localPosition = new Vector3(m_move_x, m_move_y, 0);
			stateMachine.ChangeState(eState.WAIT);
		}
	}
	
	void StmBaseMoveCreateMaterialWait(){
		
		// The wait is counted in seconds of frame time, so it lasts half a second at any frame
		// rate.
		m_wait_count = m_wait_count - Time.deltaTime;
		if(m_wait_count <= 0){
			stateMachine.ChangeState( eState.FADE_OUT );
		}
	}
	
	void StmBaseMoveCreateMaterialFadeOut(){
		SpriteRenderer render = gameObject.GetComponentInChildren<SpriteRenderer>();
		// Without a sprite there is nothing to fade, so the object goes straight to DELETE.
		if(render == null){
			stateMachine.ChangeState( eState.DELETE );
			return;
		}
		
		// Alpha drops by a fixed 0.1 per update, not per second. From 1 the fade takes roughly ten
		// frames whatever the frame rate.
		m_alpha = m_alpha -0.1f;
		
		Color color = render.color;
		render.color = new Vector4(color.r, color.g, color.b, m_alpha);
		
		if(m_alpha <= 0f){
			stateMachine.ChangeState( eState.DELETE );
		}
	}
	
	void StmBaseMoveCreateMaterialDelete(){
		Destroy(gameObject);
	}
	
	void StmBaseTownObjEntry(){
	}
}
