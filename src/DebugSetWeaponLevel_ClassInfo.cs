/*
 * Shows one weapon's stats, or a placeholder for all classes, in a set of optional NGUI labels,
 * and exposes itself through a static instance set in Awake. SetWeaponData fills the descriptive
 * labels, then builds a UIParameterSimulator whose totals DrawPramSimu copies into the HP, attack,
 * defence and cost labels. SetAllWeapon clears the labels and drops the simulator, so the same
 * draw step blanks the stats. Every label write is guarded by Unity's null check, so an unassigned
 * label is skipped rather than failing.
 */
using UnityEngine;
using GameClass;

public class DebugSetWeaponLevel_ClassInfo : MonoBehaviour
{
	private const string	LABEL_VALUE_OBJECT_NAME = "LabelValue";

	//static
	private static DebugSetWeaponLevel_ClassInfo m_instance = null;
	
	// Component
	[SerializeField]
	private UILabel m_unit_name;
	[SerializeField]
	private UILabel m_class_name;
	[SerializeField]
	private UILabel m_rarity;
	[SerializeField]
	private UILabel m_hp;
	[SerializeField]
	private UILabel m_atk;
	[SerializeField]
	private UILabel m_elem_name;
	[SerializeField]
	private UILabel m_atk_elem;
	[SerializeField]
	private UILabel m_def;
	[SerializeField]
	private UILabel m_cost;
	
	private UIParameterSimulator m_simu;
	/// <summary>
	/// Indexed directly by the weapon's atk_element_type, so that value must lie in 0..7 or the
	/// lookup throws IndexOutOfRangeException.
	/// </summary>
	private readonly Color[] COLOR_TABLE = new Color[]{
		Color.white, 	// normal
		Color.white,	// PLAYER_UNIT
		Color.red,		// RED
		Color.cyan,		// BLUE
		Color.green,	// GREEN
		Color.magenta,	// PURPLE
		Color.yellow,	// YELLOW
		Color.gray,		// BLACK
	};
	
	
	//=======================================================
	//  static accessor
	//=======================================================
	
	public static DebugSetWeaponLevel_ClassInfo instance
	{
		get{ return m_instance;}
	}
	
	//=======================================================
	//  accessor
	//=======================================================
	
	public UIParameterSimulator paramSimu
	{
		get{ return m_simu;}
	}
	
	//=======================================================
	//  MonoBehavior Functions
	//=======================================================
	
	void Awake()
	{
		m_instance = this;
	}
	
	//=======================================================
	//  public Functions
	//=======================================================
	
	public void SetWeaponData( WeaponParams _weapon )
	{
		if( m_unit_name )
		{
			m_unit_name.text = _weapon.unitData.name;
			m_unit_name.color = Color.white;
		}
		if( m_class_name )
		{
			m_class_name.text = _weapon.name;
		}
		if( m_rarity )
		{
			// Builds one star per rarity point, so a totalRarity of 3 gives three stars; a
			// negative rarity makes the string constructor throw.
			m_rarity.text = new string('*', _weapon.totalRarity).Replace("*", "★");
			m_rarity.color = _weapon.red_star ? Color.red : Color.white;
		}
		if( m_elem_name )
		{
			m_elem_name.text = _weapon.elementName;
			m_elem_name.color = COLOR_TABLE[ _weapon.atk_element_type ];
		}
		if( m_atk_elem )
		{
			// Shows the rate as a percentage, so a rate of 0.25 reads as 25%.
			m_atk_elem.text = (_weapon.atk_element_rate*100f) + "%";
		}
		
		// The simulator is rebuilt for every weapon and paramSimu hands out this new one, so
		// DrawPramSimu reads this weapon's totals.
		m_simu = new UIParameterSimulator( _weapon, null, false );
		DrawPramSimu();
	}

	public void SetAllWeapon()
	{
		if( m_unit_name )
		{
			m_unit_name.text = "すべてのクラス";
			m_unit_name.color = Color.yellow;
		}
		if( m_class_name )
		{
			m_class_name.text = string.Empty;
		}
		if( m_rarity )
		{
			m_rarity.text = string.Empty;
		}
		if( m_elem_name )
		{
			m_elem_name.text = string.Empty;
		}
		if( m_atk_elem )
		{
			m_atk_elem.text = string.Empty;
		}

		// With no simulator, paramSimu returns null and DrawPramSimu takes its blanking branch.
		m_simu = null;

		DrawPramSimu();
	}

	public void DrawPramSimu() 
	{
		if( m_simu != null )
		{
			if( m_hp )	{ m_hp.text = m_simu.totalHp.ToString(); }
			if( m_atk )	{ m_atk.text = m_simu.totalAtk.ToString(); }
			if( m_def )	{ m_def.text = m_simu.totalDef.ToString(); }
			if( m_cost ){ m_cost.text = m_simu.totalAnimaCost.ToString(); }
		}
		else
		{
			if( m_hp )	{ m_hp.text = string.Empty; }
			if( m_atk )	{ m_atk.text = string.Empty; }
			if( m_def )	{ m_def.text = string.Empty; }
			if( m_cost ){ m_cost.text = string.Empty; }
		}
	}

	/// <summary>
	/// Toggles the GameObject of each assigned label and leaves the label text as it is.
	/// </summary>
	public void SetActive( bool _flag )
	{
		if( m_unit_name )
		{
			m_unit_name.gameObject.SetActive(_flag);
		}
		if( m_class_name )
		{
			m_class_name.gameObject.SetActive(_flag);
		}
		if( m_rarity )
		{
			m_rarity.gameObject.SetActive(_flag);
		}
		if( m_hp )
		{
			m_hp.gameObject.SetActive(_flag);
		}
		if( m_atk )
		{
			m_atk.gameObject.SetActive(_flag);
		}
		if( m_atk_elem )
		{
			m_atk_elem.gameObject.SetActive(_flag);
		}
		if( m_def )
		{
			m_def.gameObject.SetActive(_flag);
		}
		if( m_cost )
		{
			m_cost.gameObject.SetActive(_flag);
		}
	}
}
