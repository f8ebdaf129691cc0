/*
 * Builds a row of page indicators by cloning a child named "Icon" under a UIGrid, then switches
 * which one shows its On state. CreateIcons destroys the previous clones, hides the template,
 * creates _size copies placed after it and lets the grid reposition them; ChangeId later turns on
 * only the icon at a given index.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

public class PagesIconManager : MonoBehaviour
{
	
	/// <summary>
	/// Holds only the clones; the template is never added, so ClearList never destroys it.
	/// </summary>
	private readonly List<PageIcon> m_page_icons = new List<PageIcon>();

	
	public void CreateIcons(int _size,int _first_active_number = 0)
	{
		this.ClearList();
		// Looks in the children first, then on this object. A missing grid or template leaves the
		// list empty after clearing.
		var grid = this.transform.GetComponentInChildren<UIGrid>() ?? this.transform.GetComponent<UIGrid>();
		if(grid == null)
		{
			return;
		}
		var template_object = grid.transform.FindChild("Icon");
		if(template_object == null)
		{
			return;
		}
		// Once hidden, the template itself does not show, and its clones stay inactive until they
		// are switched on below.
		template_object.gameObject.SetActive(false);


		for(int i = 0; i < _size; i++ )
		{
			var page_icon_transform = GameObject.Instantiate(template_object) as Transform;
			var page_icon = new PageIcon(page_icon_transform);
			this.m_page_icons.Add(page_icon);

			page_icon.Trans.name = "page_" +i;
			page_icon.Trans.parent = grid.transform;
			page_icon.Trans.localRotation =  template_object.localRotation;
			page_icon.Trans.localScale = template_object.localScale;
			
    		// x is the template's x plus (i+1) times the On sprite's width. For example, with the
    		// template at 0 and a width of 20, page_0 lands at 20 and page_1 at 40; y comes from
    		// the template and z is 0.
    		var position = new Vector3(template_object.localPosition.x + ((float)(i+1) * (page_icon.OnObject.GetComponent<UISprite>().localSize.x )),template_object.localPosition.y);
			page_icon.Trans.localPosition = position;
			
		    page_icon.Trans.gameObject.SetActive(true);

			// With the default of 0, page_0 is on; a number outside 0 to _size-1 leaves every icon
			// off.
			page_icon.SetOn( i == _first_active_number );
		}
		grid.Reposition();
	}
	
	private void ClearList()
	{
		foreach(var page_icon in this.m_page_icons)
		{
			UnityEngine.Object.Destroy(page_icon.Trans.gameObject);
		}
		this.m_page_icons.Clear();
	}
	
	//id指定で色の変更
	public void ChangeId(int _id)
	{
		// Pairs each icon with its index. An _id outside the range turns every icon off.
		var changed_icons = this.m_page_icons.Select((_value, _index)
		                                           => new { _value=_value,
		               											_index=_index});
		foreach(var changed_icon in changed_icons)
		{
			changed_icon._value.SetOn(changed_icon._index == _id);
		}
	}

    public class PageIcon
    {
        public Transform Trans;
        public GameObject OnObject;
        public GameObject OffObject;

        public PageIcon(Transform _pageicon_transform)
        {
            this.Trans = _pageicon_transform;
            this.OnObject = _pageicon_transform.FindChild("On").gameObject;
            this.OffObject = _pageicon_transform.FindChild("Off").gameObject;

        }

        /// <summary>
        /// On and Off are always set opposite to each other, and whichever of them is missing is
        /// skipped.
        /// </summary>
        public void SetOn(bool _on)
        {
            if (this.OnObject != null)
            {
                this.OnObject.SetActive(_on);
            }
            if (this.OffObject != null)
            {
                this.OffObject.SetActive(!_on);
            }
        }


    }
}
