using UnityEngine;
using System.Collections.Generic;

public class LineManager : MonoBehaviour
{
	private const int CANNON_LINE = 4;
	
	private List<UnitBase>[] m_unit_lines = new List<UnitBase>[OKUtility.BATTLE_PLAYER_UNIT_LINE_COUNT];
	private int[]	m_register_line_index_order_pc 	= new int[] { 3, 1, 4, 2, 0, 3, 1, 5 };
	

	private void Awake()
	{
		for( int i=0; i<OKUtility.BATTLE_PLAYER_UNIT_LINE_COUNT; i++ ){
			m_unit_lines[i] = new List<UnitBase>();
		}
	}

	// 奥から手前に順番に居る //
	private static float[]		m_line_offset_x = new float[]{
		0.0f,30.0f,60.0f,80.0f,100.0f,80.0f,100.0f,100.0f
	};

	
	public void	Register( UnitBase _unit, UnitBase.eComponentId _id = UnitBase.eComponentId.ENEMY_BASE_S )
	{
		List<UnitBase>[]	lines = m_unit_lines;

		if( _unit.isCoreUnit ){
			_unit.lineIndex = CANNON_LINE;
			return;
		}

		int formationSort = _unit.formationSort;
		int lineIndex =0;
		if(formationSort >= 0){
			lineIndex = m_register_line_index_order_pc[ formationSort ];
		}
		List<UnitBase> line = lines [lineIndex];			// 配置番号にあったラインを取得
		line.Add (_unit);
		_unit.lineIndex = lineIndex;
	}
	
	public void	Delete( UnitBase _unit )
	{
		List<UnitBase>[]	lines = m_unit_lines;
		lines[_unit.lineIndex].Remove( _unit );
	}
	
	public void	Reset()
	{
		foreach( List<UnitBase> units in m_unit_lines ){
			foreach( UnitBase unit in units ){
				// Each listed unit's depth is zeroed before its line is emptied.
				unit.depth = 0.0f;
			}
			units.Clear();
		}
	}
	
	static public float	getOffsetX( int _line )
	{
		// Any line index outside the table gets offset 0.
		if( _line < 0 || _line > m_line_offset_x.Length - 1 ){
			return 0.0f;
		}
		
		return m_line_offset_x[_line];
	}
}
