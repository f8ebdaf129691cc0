/*
 * Passes tap events up a chain of TouchController objects. At each level it runs an overridable
 * animation hook and an optional callback, then forwards to the parent set by SetParent.
 */
using UnityEngine;

public class TouchController : GMonoBehaviour
{
    public delegate void AddOnTouchMethod();

    protected TouchController.AddOnTouchMethod  addOnTouchMethod;

    private TouchController                     m_parent;
	

	
    public void AddDelegateForOnTouchEvent( TouchController.AddOnTouchMethod _method)
    {
        // Replaces any earlier callback instead of adding to it.
        addOnTouchMethod = _method;
    }

    public void SetParent(TouchController  _parent)
    {
        m_parent = _parent;
    }

    public void OnTouch(TouchController  child)
    {
        this.OnTouch(child, true);
    }
    public virtual void OnTouch(TouchController  child, bool _isPlayAnim)
    {   // for override.do anything. 
		if( _isPlayAnim)
		{
        	this.TappedAnimation();
		}

        if (addOnTouchMethod != null)
        {
            addOnTouchMethod();
        }

        if( m_parent != null)
        {
            // Forwards through the one-argument overload, so the parent always plays its tapped
            // animation even when this call had _isPlayAnim false.
            m_parent.OnTouch(this);
        }
	}

	protected virtual void TappedAnimation()
	{
		// for override
	}

}
