/*
 * Writes a weapon's display name into one label, either as given or as the unit name and the
 * weapon name formatted into a shared template.
 */
using UnityEngine;

public class UIUnitName : UIGameObjectParser {
	private const string PATH_NAME			= "Lbl1_Name";
	public UIUnitName( Transform _parent ) : base( _parent ) {
	}

	private static string m_template_text = string.Empty;

	public void SetName( GameClass.WeaponParams _weapon ) {
		if( _weapon == null ) {
			return;
		}

		var obj = ParseObject<UILabel>( PATH_NAME );
		if(!obj) { return; }

		// Cached statically for all instances; an empty template is reloaded on each call.
		if (string.IsNullOrEmpty(m_template_text))
		{
			m_template_text = StaticTextLoader.GetCommonTextByKey("WeaponFullNameTemplate");
		}
		obj.text = string.Format(m_template_text, _weapon.unitData.name, _weapon.name);
	}

	public void SetName(string _name)
	{
		var obj = ParseObject<UILabel>( PATH_NAME );
		if(!obj) { return; }
		obj.text = _name;
	}

}
