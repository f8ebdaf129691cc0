/*
 * Wraps a Transform and exposes its position, rotation and scale, with extra properties for single
 * axes. Each single-axis setter reads the current vector, replaces one component and writes the
 * whole vector back, because Unity returns these vectors as struct copies whose components can't
 * be assigned in place. A null argument to any constructor leaves the target null; transform then
 * returns null and the other properties throw.
 */
using UnityEngine;

public class GL3TransformEx
{
	/// <summary>
	/// Set once by a constructor and never changed afterwards.
	/// </summary>
	private Transform targetTransform;

	public GL3TransformEx(GameObject targetGameobject)
	{
		if(targetGameobject!=null)
		{
			targetTransform = targetGameobject.transform;
		}
	}
	public GL3TransformEx(Transform targetTransform)
	{
		if(targetTransform!=null)
		{
			this.targetTransform = targetTransform;
		}
	}
	public GL3TransformEx(MonoBehaviour targetMonobehavior)
	{
		if(targetMonobehavior!=null)
		{
			targetTransform = targetMonobehavior.transform;
		}
	}
	public Transform transform{
		get{return targetTransform;}
	}
	public Vector3 localPosition{
		get{return targetTransform.localPosition;}
		set{targetTransform.localPosition=value;}
	}
	/// <summary>
	/// Setting localPositionX to 3 on (1,2,5) writes (3,2,5) back in a single assignment.
	/// </summary>
	public float localPositionX{
		get{return targetTransform.localPosition.x;}
		set{targetTransform.localPosition=new Vector3(value , targetTransform.localPosition.y ,targetTransform.localPosition.z);}
	}
	public float localPositionY{
		get{return targetTransform.localPosition.y;}
		set{targetTransform.localPosition=new Vector3(targetTransform.localPosition.x ,value  ,targetTransform.localPosition.z);}
	}
	public float localPositionZ{
		get{return targetTransform.localPosition.z;}
		set{targetTransform.localPosition=new Vector3(targetTransform.localPosition.x ,targetTransform.localPosition.y  ,value);}
	}
	
	public Vector3 position{
		get{return targetTransform.position;}
		set{targetTransform.position=value;}
	}
	/// <summary>
	/// World-space counterparts of the local properties; a parent's scale or rotation can change
	/// how a given value maps onto local values.
	/// </summary>
	public float positionX{
		get{return targetTransform.position.x;}
		set{targetTransform.position=new Vector3(value , targetTransform.position.y ,targetTransform.position.z);}
	}
	public float positionY{
		get{return targetTransform.position.y;}
		set{targetTransform.position=new Vector3(targetTransform.position.x ,value  ,targetTransform.position.z);}
	}
	public float positionZ{
		get{return targetTransform.position.z;}
		set{targetTransform.position=new Vector3(targetTransform.position.x ,targetTransform.position.y  ,value);}
	}
	
	public Vector3 eulerAngles{
		get{return targetTransform.eulerAngles;}
		set{targetTransform.eulerAngles=value;}
	}
	/// <summary>
	/// eulerAngles is read back from the stored rotation, so the untouched axes can return as
	/// equivalent but different angles, for example normalized into 0..360.
	/// </summary>
	public float eulerX{
		get{return targetTransform.eulerAngles.x;}
		set{targetTransform.eulerAngles=new Vector3(value , targetTransform.eulerAngles.y ,targetTransform.eulerAngles.z);}
	}
	public float eulerY{
		get{return targetTransform.eulerAngles.y;}
		set{targetTransform.eulerAngles=new Vector3(targetTransform.eulerAngles.x ,value  ,targetTransform.eulerAngles.z);}
	}
	public float eulerZ{
		get{return targetTransform.eulerAngles.z;}
		set{targetTransform.eulerAngles=new Vector3(targetTransform.eulerAngles.x ,targetTransform.eulerAngles.y  ,value);}
	}
	
	/// <summary>
	/// Only whole-vector access is given for local rotation; there are no single-axis helpers.
	/// </summary>
	public Vector3 localEulerAngles{
		get{return targetTransform.localEulerAngles;}
		set{targetTransform.localEulerAngles=value;}
	}
	
	public Vector3 localScale{
		get{return targetTransform.localScale;}
		set{targetTransform.localScale=value;}
	}
	public float localScaleX{
		get{return targetTransform.localScale.x;}
		set{targetTransform.localScale=new Vector3(value , targetTransform.localScale.y ,targetTransform.localScale.z);}
	}
	public float localScaleY{
		get{return targetTransform.localScale.y;}
		set{targetTransform.localScale=new Vector3(targetTransform.localScale.x ,value  ,targetTransform.localScale.z);}
	}
	public float localScaleZ{
		get{return targetTransform.localScale.z;}
		set{targetTransform.localScale=new Vector3(targetTransform.localScale.x ,targetTransform.localScale.y  ,value);}
	}
	/// <summary>
	/// The world scale has only a getter, because Unity exposes lossyScale as read-only.
	/// </summary>
	public Vector3 lossyScale{
		get{return targetTransform.lossyScale;}
	}
	
}
