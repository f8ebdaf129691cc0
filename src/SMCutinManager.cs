/*
 * Drives a stack of UI cut-in panels, one per unit, through slide-in, hold and slide-out phases
 * timed in frames. StartCutin loads a panel, sets the unit's icon, appends an entry and restacks
 * all panels vertically. Run must then be called once per frame to step each entry's state by its
 * counter, move panels of dead units out and destroy finished panels. m_cutin_list is the only
 * state the two share.
 */
using UnityEngine;
using System.Collections.Generic;

public class SMCutinManager : GMonoBehaviour
{
	private class SMCutin
	{
		public enum eState : int
		{
			NONE = 0,
			MOVE_IN,
			IDLE,
			MOVE_OUT,

			FINISH,
		}


		public eState state = eState.MOVE_IN;
		public int counter;
		public Transform target;
		public TelvaTixBase unit;
	}

	private const float CUTIN_START_POSITION = -220.0f;
	private const float CUTIN_HEIGHT = 100.0f;
	private const int CUTIN_COUNT_MAX = 4;
	private const string AB_PATH_NAME = "SMCutin";
	private const string AB_FILE_NAME = "SMCutin";

	List<SMCutin> m_cutin_list = new List<SMCutin>();



    /// <summary>
    /// Find walks a copy made by FindAll, so removals from m_cutin_list do not disturb the walk.
    /// The predicate always returns false, so every entry is visited.
    /// </summary>
    public void Run()
    {
		m_cutin_list.FindAll(cutin => true ).
		 					Find(cutin =>
		 	{	
				if(cutin == null){ 
					m_cutin_list.Remove(cutin);
					return false;
				}

				if(cutin.state == SMCutin.eState.FINISH){
					GameObject.Destroy(cutin.target.gameObject);
					m_cutin_list.Remove(cutin);
					cutin = null;
					return false;
				}

				// A cut-in whose unit is dead switches to MOVE_OUT once, with its counter restarted,
				// and is then stepped like any other cut-in.
				if(cutin.unit.isDeadEnd && cutin.state != SMCutin.eState.MOVE_OUT){
					cutin.state = SMCutin.eState.MOVE_OUT;
					cutin.counter = 0;
				}
			

				switch(cutin.state){
				case SMCutin.eState.MOVE_IN  : StateMoveIn(cutin);		break;
				case SMCutin.eState.IDLE     : StateIdle(cutin);		break;
				case SMCutin.eState.MOVE_OUT : StateMoveOut(cutin);		break;
				}

				// A state change resets the counter to 0 before this increment, so each new state
				// takes its first step at 1.
				cutin.counter++;
				return false;
			}
			);
		
	}

	void StateMoveIn(SMCutin _cutin)
	{
		// Number of frames in a 0.2 second slide: 60 fps gives 12. A target rate of 0 or below
		// gives 0 or less, so the first step jumps straight to IDLE.
		int animFrames = (int)Mathf.Floor (Application.targetFrameRate * 0.2f);

		if (_cutin.counter >= animFrames) {
			_cutin.counter = 0;
			_cutin.state = SMCutin.eState.IDLE;
			return;
		}

		// With 12 frames, x goes from -400 to -366.7 and on up to -33.3 at counter 11.
		float position = (((float)_cutin.counter / (float)animFrames) * 400.0f) - 400.0f;
		_cutin.target.localPosition = new Vector3(position, _cutin.target.localPosition.y, _cutin.target.localPosition.z);
	}

	void StateIdle(SMCutin _cutin)
	{
		int animFrames = Application.targetFrameRate * 3;
		if (_cutin.counter >= animFrames) {
			_cutin.counter = 0;
			_cutin.state = SMCutin.eState.MOVE_OUT;
			return;
		}

		_cutin.target.localPosition = new Vector3(0, _cutin.target.localPosition.y, _cutin.target.localPosition.z);
	}

	void StateMoveOut(SMCutin _cutin)
	{
		int animFrames = (int)Mathf.Floor (Application.targetFrameRate * 0.2f);

		if (_cutin.counter >= animFrames) {
			_cutin.counter = 0;
			_cutin.state = SMCutin.eState.FINISH;
			return;
		}

		// With 12 frames, counter 9 puts x at -300.
		float position = (((float)_cutin.counter / (float)animFrames) * -400.0f);
		_cutin.target.localPosition = new Vector3(position, _cutin.target.localPosition.y, _cutin.target.localPosition.z);
	}


	public void StartCutin(TelvaTixBase _unit)
	{
		if(!ResourceManager.IsOpenAB(AB_PATH_NAME)){
			ResourceManager.OpenAB(AB_PATH_NAME);
		}

		GameObject prefab = ResourceManager.LoadToAB<GameObject>(AB_PATH_NAME, AB_FILE_NAME, true);

		prefab.transform.parent = transformex.transform;	
		prefab.transform.localPosition = new Vector3(0.0f,CUTIN_START_POSITION,0.0f);
		prefab.transform.localScale = Vector3.one;
		prefab.transform.localEulerAngles = Vector3.zero;

		UIAtlas base_atlas = ResourceManager.LoadToAB<UIAtlas>(_unit.iconABPath, _unit.iconABName, true);
		UISprite sprite = prefab.transform.Find("Face").GetComponent<UISprite>();
		sprite.atlas = base_atlas;
		sprite.spriteName = _unit.iconABName;

		SMCutin cutin = new SMCutin();
		cutin.target = prefab.transform;
		cutin.unit = _unit;

		m_cutin_list.Add(cutin);

		//カットイン数が上限を越えている分はアウト状態に変更
		for(int i = 0; i+CUTIN_COUNT_MAX < m_cutin_list.Count; i++){
			// With six entries, i takes 0 and 1, which sends the two oldest panels out. Their
			// counters are kept, so a panel already past the slide length finishes on its next
			// step.
			m_cutin_list[i].state = SMCutin.eState.MOVE_OUT;
		}


		//カットインを上から表示
		int pos_count = 0;
		// The newest panel sits at y -220, then -320, -420 and -520. The clamp keeps every older
		// panel at -520.
		for(int i = m_cutin_list.Count-1; i >= 0; i--){
			float position = CUTIN_START_POSITION - (pos_count * CUTIN_HEIGHT);
			m_cutin_list[i].target.localPosition = new Vector3(m_cutin_list[i].target.localPosition.x,position,0.0f);
			pos_count++;

			if(pos_count >= CUTIN_COUNT_MAX){
				pos_count = CUTIN_COUNT_MAX - 1;
			}
		}
	}
}
