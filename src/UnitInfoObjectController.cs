/*
 * Groups helpers that show at most one child of a fixed set of UI objects according to a rarity or
 * level number. Each constructor finds children named by index under a parent, stores them in a
 * dictionary keyed 1 to N and hides them all. Each setter hides every entry again and then
 * activates the one whose key matches, so a number outside the keys leaves everything hidden.
 * RarityStar also recolors its star sprites, and HeroCostPieChart adds a second set of Select
 * markers inside its levels.
 */
using UnityEngine;
using System.Collections.Generic;

public class UnitInfoObjectController{

	public class RarityStar {
		private const string PATH_RARE1	= "Rare1";
		private const string PATH_RARE2	= "Rare2";
		private const string PATH_RARE3	= "Rare3";
		private const string PATH_RARE4	= "Rare4";
		private const string PATH_RARE5	= "Rare5";

		private const string ICON_STAR_SILVER		= "Icon_Star_Silver";			/// <summary> レア度表示用。銀スプライト </summary>
		private const string ICON_STAR_GOLD			= "Icon_Star_Gold"; 			/// <summary> レア度表示用。金スプライト </summary>
		private const string ICON_STAR_RED			= "Icon_Star_Red"; 				/// <summary> レア度表示用。ボス用 </summary>

		/// <summary>
		/// Keys are the rarity values 1 to 5, matching the Rare1 to Rare5 child names.
		/// </summary>
		private Dictionary<int,GameObject> m_rarities	= new Dictionary<int, GameObject>(5);
		
		public RarityStar(Transform _parent) {
			m_rarities.Add( 1, _parent.FindChild( PATH_RARE1 ).gameObject );
			m_rarities.Add( 2, _parent.FindChild( PATH_RARE2 ).gameObject );
			m_rarities.Add( 3, _parent.FindChild( PATH_RARE3 ).gameObject );
			m_rarities.Add( 4, _parent.FindChild( PATH_RARE4 ).gameObject );
			m_rarities.Add( 5, _parent.FindChild( PATH_RARE5 ).gameObject );
			
			// Every star starts hidden until SetActive_Rarity is called.
			foreach( GameObject obj in m_rarities.Values ) {
				obj.SetActive( false );
			}
		}
		/// <summary>
		/// レア度に対して適切なレア度オブジェクトを有効化する。
		/// </summary>
		public void SetActive_Rarity( int _rarity , bool? _is_red_star = null ) {
			foreach( GameObject obj in m_rarities.Values ) {
				obj.SetActive( false );
			}
			
			// Rarities outside 1 to 5 skip this block, leaving all stars hidden and no sprite
			// changed.
			if( m_rarities.ContainsKey( _rarity ) ) {
				m_rarities[_rarity].SetActive( true );

				// Silver below OKUtility.HIGH_RARITY and gold at or above it; a true _is_red_star
				// overrides both with red, while null or false keeps the rarity-based choice.
				string sprite_name = ICON_STAR_SILVER;
				if( _rarity >= OKUtility.HIGH_RARITY ) {
					sprite_name = ICON_STAR_GOLD;
				}				
				if( _is_red_star != null ) if( (bool)_is_red_star ) {
					sprite_name = ICON_STAR_RED;
				}
				
				//スプライト切り替え
				foreach( UISprite spr in m_rarities[_rarity].GetComponentsInChildren<UISprite>() ) {
					spr.spriteName = sprite_name;
				}
			}
		}
	}
	///レア度に応じて背景オブジェクト
	public class RarityBackground {
		private const string PATH_RARE1	= "Rare1";
		private const string PATH_RARE2	= "Rare2";
		private const string PATH_RARE3	= "Rare3";
		private const string PATH_RARE4	= "Rare4";
		private const string PATH_RARE5	= "Rare5";
		
		private Dictionary<int,GameObject> m_rarities	= new Dictionary<int, GameObject>(5);
		
		public RarityBackground(Transform _parent) {
			m_rarities.Add( 1, _parent.FindChild( PATH_RARE1 ).gameObject );
			m_rarities.Add( 2, _parent.FindChild( PATH_RARE2 ).gameObject );
			m_rarities.Add( 3, _parent.FindChild( PATH_RARE3 ).gameObject );
			m_rarities.Add( 4, _parent.FindChild( PATH_RARE4 ).gameObject );
			m_rarities.Add( 5, _parent.FindChild( PATH_RARE5 ).gameObject );
			
			foreach( GameObject obj in m_rarities.Values ) {
				obj.SetActive( false );
			}
		}
		/// <summary>
		/// Same hide-all-then-show-one rule as RarityStar, without sprite changes.
		/// </summary>
		public void SetActive_Rarity( int _rarity ) {
			foreach( GameObject obj in m_rarities.Values ) {
				obj.SetActive( false );
			}
			
			if( m_rarities.ContainsKey( _rarity ) ) {
				m_rarities[_rarity].SetActive( true );
			}
		}
	}
	///アイテムのレア度に応じて星オブジェクト
	public class ItemRarityStar {
		private const string PATH_RARE1	= "Rare1";
		private const string PATH_RARE2	= "Rare2";
		private const string PATH_RARE3	= "Rare3";
		private const string PATH_RARE4	= "Rare4";
		private const string PATH_RARE5	= "Rare5";
		private const string PATH_RARE6	= "Rare6";
		private const string PATH_RARE7	= "Rare7";
		private const string PATH_RARE8	= "Rare8";
		private const string PATH_RARE9	= "Rare9";
		private const string PATH_RARE10 = "Rare10";

		/// <summary>
		/// The capacity 5 is only a starting size; the dictionary grows to hold all ten entries.
		/// </summary>
		private Dictionary<int,GameObject> m_rarities	= new Dictionary<int, GameObject>(5);
		
		public ItemRarityStar(Transform _parent) {
			m_rarities.Add( 1, _parent.FindChild( PATH_RARE1 ).gameObject );
			m_rarities.Add( 2, _parent.FindChild( PATH_RARE2 ).gameObject );
			m_rarities.Add( 3, _parent.FindChild( PATH_RARE3 ).gameObject );
			m_rarities.Add( 4, _parent.FindChild( PATH_RARE4 ).gameObject );
			m_rarities.Add( 5, _parent.FindChild( PATH_RARE5 ).gameObject );
			m_rarities.Add( 6, _parent.FindChild( PATH_RARE6 ).gameObject );
			m_rarities.Add( 7, _parent.FindChild( PATH_RARE7 ).gameObject );
			m_rarities.Add( 8, _parent.FindChild( PATH_RARE8 ).gameObject );
			m_rarities.Add( 9, _parent.FindChild( PATH_RARE9 ).gameObject );
			m_rarities.Add( 10, _parent.FindChild( PATH_RARE10 ).gameObject );
			
			foreach( GameObject obj in m_rarities.Values ) {
				obj.SetActive( false );
			}
		}
		
		public void SetActive_Rarity( int _rarity , bool? _is_red_star = null ) {
			
			foreach( GameObject obj in m_rarities.Values ) {
				obj.SetActive( false );
			}
			
			if( m_rarities.ContainsKey( _rarity ) ) {
				m_rarities[_rarity].SetActive( true );
			}
		}
	}

	public class HeroCostPieChart {
		private const string PATH_LEVEL1 = "Level1";
		private const string PATH_LEVEL2 = "Level2";
		private const string PATH_LEVEL3 = "Level3";

		/// <summary>
		/// Appended to a level path to reach that level's Select child, for example
		/// "Level2/Select".
		/// </summary>
		private const string PATH_SELECT = "/Select";

		private Dictionary<int, GameObject>		m_levels		= new Dictionary<int, GameObject>( 3 );
		private Dictionary<int, GameObject>		m_req_levels = new Dictionary<int, GameObject>( 3 );

		public HeroCostPieChart( Transform _parent ) {
			m_levels.Add( 1, _parent.FindChild( PATH_LEVEL1 ).gameObject );
			m_levels.Add( 2, _parent.FindChild( PATH_LEVEL2 ).gameObject );
			m_levels.Add( 3, _parent.FindChild( PATH_LEVEL3 ).gameObject );

			Transform req_level1 = _parent.FindChild( PATH_LEVEL1 + PATH_SELECT );
			Transform req_level2 = _parent.FindChild( PATH_LEVEL2 + PATH_SELECT );
			Transform req_level3 = _parent.FindChild( PATH_LEVEL3 + PATH_SELECT );

			// Markers are registered only when all three exist; otherwise m_req_levels stays empty
			// and SetActive_ReqestLevel only switches the level.
			if( req_level1 != null && req_level2 != null && req_level3 != null ) {
				m_req_levels.Add( 1, req_level1.gameObject );
				m_req_levels.Add( 2, req_level2.gameObject );
				m_req_levels.Add( 3, req_level3.gameObject );
			}

			foreach( GameObject obj in m_levels.Values ) {
				obj.SetActive( false );
			}

			foreach( GameObject obj in m_req_levels.Values ) {
				obj.SetActive( false );
			}
		}

		/// <summary>
		/// Levels outside 1 to 3 leave all levels hidden.
		/// </summary>
		public void SetActive_Level( int _level ) {
			foreach( GameObject obj in m_levels.Values ) {
				obj.SetActive( false );
			}

			if( m_levels.ContainsKey( _level ) ) {
				m_levels[_level].SetActive( true );
			}
		}

		public void SetActive_ReqestLevel( int _req_level ) {
			// Level first, then marker: for 2, Level2 and Level2/Select end up active and every
			// other level and marker hidden. The marker sits inside its level, so enabling the
			// level first lets it show.
			SetActive_Level( _req_level );

			foreach( GameObject obj in m_req_levels.Values ) {
				obj.SetActive( false );
			}

			if( m_req_levels.ContainsKey( _req_level ) ) {
				m_req_levels[_req_level].SetActive( true );
			}
		}
	}

}
