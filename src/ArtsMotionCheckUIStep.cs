/*
 * Reads and sets a step number through toggles under the "Step" child, each identified by its
 * parent object's name parsed as an integer.
 */
using UnityEngine;

public class ArtsMotionCheckUIStep : MonoBehaviour
{
	public ArtsMotionCheckUIStep ()
	{
	}

	public int GetStep()
	{
		int result = 0;
		UIToggle[] toggles = transform.FindChild("Step").GetComponentsInChildren<UIToggle>();
			
		foreach (UIToggle t in toggles)
		{
			if (!t.value) continue;
			
			// Later checked toggles overwrite earlier ones; with none checked, the result stays 0.
			result = int.Parse(t.transform.parent.name);
		}

		return result;
	}

	public void SetStep(int step)
	{
		UIToggle[] toggles = transform.FindChild("Step").GetComponentsInChildren<UIToggle>();
		
		foreach (UIToggle t in toggles)
		{
			t.value = int.Parse(t.transform.parent.name) == step;
		}
	}
}
