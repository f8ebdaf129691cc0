/*
 * Debug popup that lists the resources ResourceManager currently holds. Load clones a template
 * label under the grid to build the list. It adds a red header and one row per local resource
 * path, then a blue header and one row per asset-bundle entry, shown as bundle name => key.
 * Afterwards the template is hidden and the grid repositioned.
 */
using UnityEngine;
using System.Collections.Generic;

public class PopupDebugViewResource : PopupController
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
	private GameObject m_original;
	#endregion
	#endregion // Member variables

	protected override void Load ()
	{
		m_grid = this.transform.FindChild("TransformObject/Resources/Grid").GetComponent<UIGrid>();
		m_original = m_grid.transform.FindChild("Original").gameObject;

		SetLocalResourceParams();
		SetABResourceParams();

		// Hidden only after cloning, so every clone starts active.
		m_original.SetActive(false);
		m_grid.Reposition();
	}

	private void SetLocalResourceParams ()
	{
		// The section header reuses the template label and gets its own colour to mark where the
		// section starts.
		var obj = Instantiate(m_original) as GameObject;
		obj.transform.parent = m_grid.transform;
		obj.transform.localScale = Vector3.one;
		obj.GetComponent<UILabel>().color = Color.red;
		obj.GetComponent<UILabel>().text = "＜----------LocalResources----------＞";
		
		foreach(ResourceManager.ResourceData resource in ResourceManager.localResources)
		{
			obj = Instantiate(m_original) as GameObject;
			obj.transform.parent = m_grid.transform;
			obj.transform.localScale = Vector3.one;
			obj.GetComponent<UILabel>().text = resource.m_data_path;
		}
	}
	
	private void SetABResourceParams ()
	{
		var obj = Instantiate(m_original) as GameObject;
		obj.transform.parent = m_grid.transform;
		obj.transform.localScale = Vector3.one;
		obj.GetComponent<UILabel>().color = Color.blue;
		obj.GetComponent<UILabel>().text = "＜----------ABResources----------＞";

		foreach(string key in ResourceManager.ABResources.Keys)
		{
			ABLoader.OpenedAB ab = ResourceManager.ABResources[key];
			// Each opened bundle adds one row per entry in m_ab_datas, so a bundle with three
			// entries adds three rows.
			foreach(KeyValuePair<string, object> pair in ab.m_ab_datas)
			{
				obj = Instantiate(m_original) as GameObject;
				obj.transform.parent = m_grid.transform;
				obj.transform.localScale = Vector3.one;
				obj.GetComponent<UILabel>().text = ab.mAbName + " => " + pair.Key;
			}
		}
	}
}
