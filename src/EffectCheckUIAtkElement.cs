/*
 * Reads test settings from toggles: the element id is the numeric parent name of the active toggle
 * under "Element". The resistance table gives 0 for index 0 and half the active "Size" parent's
 * number to each of the six elements.
 */
using UnityEngine;

public class EffectCheckUIAtkElement : MonoBehaviour
{
	public int GetAtkElement(){
		int element = 0;
		var toggle_list = this.transform.FindChild("Element").GetComponentsInChildren<UIToggle>();
		// With several toggles on, the last one wins; with none, the result is 0.
		foreach( var toggle in toggle_list ){
			if( toggle.value == false ){
				continue;
			}
			
			element = int.Parse( toggle.transform.parent.name );
		}
		
		return element;
	}
	
	public float[] GetElementRegistTable(){
		float power = 1.0f;
		var toggle_list = this.transform.FindChild("Size").GetComponentsInChildren<UIToggle>();
		foreach( var toggle in toggle_list ){
			if( toggle.value == false ){
				continue;
			}
			
			// For example, a parent named "3" gives a power of 1.5.
			power = (float)( float.Parse(toggle.transform.parent.name) / 2 );
		}
		
		var enemy_luck_and_guard = new float[]
		{
			0.0f,           // none
			power,          // fiar
			power,          // water
			power,          // wind
			power,          // thunder
			power,          // light
			power           // dark
		};
		
		return enemy_luck_and_guard;
	}
}
