/*
 * Animates a collected-item notice that slides in from the right, holds for three seconds, slides
 * back out and destroys itself. A state machine, created lazily on first use, steps through SETUP,
 * MOVE, WAIT, PREV, DELETE and END with one state update per frame from Update. Setup fills in the
 * icon and labels and is separate from the animation.
 */
using UnityEngine;
using System;

public class TownCollectItem : MonoBehaviour
{
    public enum eState
    {
        SETUP=0,
        MOVE,
        WAIT,
        PREV,
        DELETE,
        END,
    }
	private const string PATH_SPRITE		= "Icon/Sprite";
	private const string PATH_LABEL_NAME	= "Text/Lbl1_Name";
    private const string PATH_LABEL_COUNT	= "Text/Lbl1_Count";

	private const float INIT_POS = 240.0f;
	private const float WAIT_SEC = 3.0f;
	private const float MOVE_POS = 30.0f;

    private StateMachine<eState>      m_sm;

    private float m_count_sec;

    private StateMachine<eState> stateMachine
    {
        get
        {
            if (m_sm == null)
            {
                // Every state shares the same empty entry callback.
                m_sm = this.CreateStateMachineCollectItem();
            }
            return m_sm;
        }
    }

    // Use this for initialization
	void Start()
    {
        // Start forces the machine into existence; before that, Update skips because m_sm is still
        // null.
        stateMachine.ChangeStateImmediate(eState.SETUP);
    }
	
	// Update is called once per frame
	void Update()
    {
        if (m_sm != null)
        {
            m_sm.ExecUpdate();
        }
    }

    private StateMachine<eState> CreateStateMachineCollectItem()
    {
        StateMachine<eState> machine = new StateMachine<eState>(eState.SETUP);

        machine.Add(eState.SETUP, this.StmBaseCollectItemSetup, null, null, new StateMachineContext.StateMethod(this.StmBaseCollectItemEntry), null);
        machine.Add(eState.MOVE, this.StmBaseCollectItemMove, null, null, new StateMachineContext.StateMethod(this.StmBaseCollectItemEntry), null);
        machine.Add(eState.WAIT, this.StmBaseCollectItemWait, null, null, new StateMachineContext.StateMethod(this.StmBaseCollectItemEntry), null);
        machine.Add(eState.PREV, this.StmBaseCollectItemPrev, null, null, new StateMachineContext.StateMethod(this.StmBaseCollectItemEntry), null);
        machine.Add(eState.DELETE, this.StmBaseCollectItemDelete, null, null, new StateMachineContext.StateMethod(this.StmBaseCollectItemEntry), null);
        machine.Add(eState.END, this.StmBaseCollectItemEnd, null, null, new StateMachineContext.StateMethod(this.StmBaseCollectItemEntry), null);

        return machine;
    }

    private void StmBaseCollectItemSetup()
    {
		transform.localPosition = new UnityEngine.Vector3(INIT_POS, 0, 0);
        stateMachine.ChangeStateImmediate(eState.MOVE);
    }

    private void StmBaseCollectItemMove()
    {
		UnityEngine.Vector3 pos = transform.localPosition;
		// From x = 240 the steps go 210, 180, ... 0 over eight frames; the next frame sees x <= 0,
		// snaps to 0 and starts waiting.
		float move_pos = pos.x - MOVE_POS;

		if (pos.x <= 0)
		{
			transform.localPosition = new UnityEngine.Vector3(0, 0, 0);
            stateMachine.ChangeStateImmediate(eState.WAIT);
        }
		else
		{
			transform.localPosition = new UnityEngine.Vector3(move_pos, 0, 0);
		}
    }

    private void StmBaseCollectItemWait()
    {
        // Accumulates real frame time from 0, and the counter is not reset anywhere.
        m_count_sec += UnityEngine.Time.deltaTime;
        if (m_count_sec >= WAIT_SEC)
        {
            stateMachine.ChangeStateImmediate(eState.PREV);
        }
    }

    private void StmBaseCollectItemPrev()
    {
		UnityEngine.Vector3 pos = transform.localPosition;
		float move_pos = pos.x + MOVE_POS;

		// Moving out from 0 in steps of 30 reaches 240 after eight frames; the check runs before
		// the move, so one more frame passes before DELETE.
		if (pos.x >= INIT_POS)
		{
            stateMachine.ChangeStateImmediate(eState.DELETE);
        }
		else
		{
			transform.localPosition = new UnityEngine.Vector3(move_pos, 0, 0);
		}
    }

    private void StmBaseCollectItemDelete()
    {
        // Destroy takes effect at the end of the frame, so the switch to END still runs on this
        // component.
        UnityEngine.Object.Destroy(gameObject);
        stateMachine.ChangeStateImmediate(eState.END);
    }

    private void StmBaseCollectItemEnd()
    {
    }

    private void StmBaseCollectItemEntry()
    {
    }

    public void Setup(string _item_name, string _splite_name, int _get_num)
    {
		// Each path must exist and carry the named component, or the lookup or the property set
		// throws.
		UISprite sp_icon = transform.FindChild(PATH_SPRITE).GetComponent<UISprite>();
		sp_icon.spriteName = _splite_name;
		UILabel lbl_item = transform.FindChild(PATH_LABEL_NAME).GetComponent<UILabel>();
		lbl_item.text = _item_name;
		UILabel lbl_count = transform.FindChild(PATH_LABEL_COUNT).GetComponent<UILabel>();
		lbl_count.text = _get_num.ToString();
    }
}
