/*
 * Creates a ship model from an asset-bundle prefab, fills a shared name-to-sprite table from its
 * sprite sheet, and restyles the model's parts by view level. Four SpriteParser subclasses each
 * map child SpriteRenderer names under "Center" to a base sprite name. SetFigure appends a
 * two-digit level to that base name and swaps in the sprite when the sheet has one. The
 * constructor must run before any other call, since it creates the object, the sprite table and
 * the parsers. PlayAnimation turns the enum into an Animator state name, and SetActive replays the
 * last state.
 */
using UnityEngine;
using System.Collections.Generic;

public class CannonShip
{
	/// <summary>
	/// Every value needs an entry in m_anima_name, or PlayAnimation throws KeyNotFoundException.
	/// </summary>
	public enum eAnimationType
	{
		IDLE = 0,
		WALK,
		DROP,
		DAMAGE,
		AIM,
		ATK,
		TRANS,
		DEAD,
		TAKEOFF,
		FLY,
		LANDING,
		IDLE_WITH_SHADOW
	}

	private static readonly Dictionary<eAnimationType, string> m_anima_name = new Dictionary<eAnimationType, string>()
	{
		{ eAnimationType.IDLE		, "Ship_Idle" }	,
		{ eAnimationType.WALK		, "Ship_Walk" }	,
		{ eAnimationType.DROP		, "Ship_Drop" }	,
		{ eAnimationType.DAMAGE		, "Ship_Dmg" }	,
		{ eAnimationType.AIM		, "Ship_Aim" }	,
		{ eAnimationType.ATK		, "Ship_Atk" }	,
		{ eAnimationType.TRANS		, "Ship_Trans" }	,
		{ eAnimationType.DEAD		, "Ship_Dead" }	,
		{ eAnimationType.TAKEOFF	, "Ship_TakeOff" }	,
		{ eAnimationType.FLY		, "Ship_Fly" }	,
		{ eAnimationType.LANDING	, "Ship_Landing" }	,
		{ eAnimationType.IDLE_WITH_SHADOW	, "SHip_Map_Idle" }	,
	};

	GameObject m_game_object;
	/// <summary>
	/// Shared by all four parsers and keyed by sprite name. A duplicate name in the sheet makes Add
	/// throw in the constructor.
	/// </summary>
	Dictionary<string, Sprite> m_sprite_list;
	
	private Body m_body;
	private EtherTank m_ether_tank;
	private EtherApparatus m_ether_apparatus;
	private CannonUnderbody m_cannon_underbody;

	/// <summary>
	/// The last animation requested, which SetActive plays again. It defaults to IDLE.
	/// </summary>
	private eAnimationType m_anim_type;

	private class SpriteParser
	{
		/// <summary>
		/// Set by each subclass constructor, mapping a renderer's GameObject name to a base sprite
		/// name.
		/// </summary>
		protected Dictionary<string, string> parts;

		protected Transform m_center;
		Dictionary<string, Sprite> m_sprite_list;

		public SpriteParser(Transform _center , Dictionary<string, Sprite> _sprite_list)
		{
			m_center = _center;
			m_sprite_list = _sprite_list;
		}

		/// <summary>
		/// For example, _id 3 turns the "Body" renderer's base name into "Ship01_Body_R03".
		/// Inactive children are included, and a name missing from the sheet leaves the current
		/// sprite unchanged.
		/// </summary>
		public void SetFigure(int _id)
		{
			foreach (var item in m_center.GetComponentsInChildren<SpriteRenderer>( true ))
			{
				if (this.parts.ContainsKey(item.name))
				{
					string sprite_name = this.parts[item.name] + _id.ToString("00");
					if( m_sprite_list.ContainsKey(sprite_name))
					{
						item.sprite = m_sprite_list[sprite_name];
					}
				}
			}
		}

		/// <summary>
		/// Collects the part keys for which no renderer under Center exists into a message string.
		/// </summary>
		public void DumpLog_AnalyzeUnuseGameObject()
		{
			var spriteNameList = new List<string>();
			foreach (var item in m_center.GetComponentsInChildren<SpriteRenderer>( true ))
			{
				if (this.parts.ContainsKey(item.name))
				{
					spriteNameList.Add( item.name );
				}
			}

			string message = "Unuse List\n";
			foreach (var keyName in this.parts.Keys)
			{
				if( spriteNameList.Contains( keyName))
				{
					continue;
				}
				message += keyName + "\n";
			}
		}

	}

	

	private class Body : SpriteParser
	{
		public Body(Transform _center , Dictionary<string, Sprite> _sprite_list) : base(_center, _sprite_list)
		{
			this.parts = new Dictionary<string, string>()
			{
				{ "Body", "Ship01_Body_R" },
				{ "Wing", "Ship01_Wing_R" },
			};
		}
	}

	
	// 対エーテルタンク
	private class EtherTank : SpriteParser
	{
		public EtherTank(Transform _center , Dictionary<string, Sprite> _sprite_list) : base(_center, _sprite_list)
		{
			this.parts = new Dictionary<string, string>()
			{
				{ "Ether_Tank", "Ship01_Ether_Tank_R" },
				{ "Ether_TankFixation", "Ship01_Ether_TankFixation_R" },
			};
		}
	}
	

	
	// 対エーテル装置
	private class EtherApparatus : SpriteParser
	{
		/// <summary>
		/// The front and back apparatus renderers share one base sprite, so they always change
		/// together.
		/// </summary>
		public EtherApparatus(Transform _center , Dictionary<string, Sprite> _sprite_list) : base(_center, _sprite_list)
		{
			this.parts = new Dictionary<string, string>()
			{
				{ "Ether_Apparatus_Front", "Ship01_Ether_Apparatus_R" },
				{ "Ether_Apparatus_Back" , "Ship01_Ether_Apparatus_R" },
			};
		}
	}
	
	// 飛行船 下半身
	private class CannonUnderbody : SpriteParser
	{
		/// <summary>
		/// Several shaft-top renderers share one base sprite and show the same level.
		/// </summary>
		public CannonUnderbody(Transform _center , Dictionary<string, Sprite> _sprite_list) : base(_center, _sprite_list)
		{
			this.parts = new Dictionary<string, string>()
			{
				{ "Head"					, "Ship01_Head_R" },
				{ "Barrel"					, "Ship01_Barrel_R" },
				{ "Cannon"					, "Ship01_Cannon_R" },
				{ "Bridge"					, "Ship01_Bridge_R" },
				{ "CannonPull"				, "Ship01_Pull_R" },
				{ "Shaft_Top"				, "Ship01_Shaft_Top_R" },
				{ "Shaft_Front_Top"			, "Ship01_Shaft_Top_R" },
				{ "Shaft_Back_Top"			, "Ship01_Shaft_Top_R" },
				{ "Shaft_Middle"			, "Ship01_Shaft_Middle_R" },
				{ "Shaft_Bottom"			, "Ship01_Shaft_Bottom_R" },
				{ "MainRotor"				, "Ship01_MainRotor_R" },
				{ "Hatch_Close"				, "Ship01_Hatch_Close_R" },
				{ "Hatch_Open"				, "Ship01_Hatch_Open_R" },
				{ "Hatch"					, "Ship01_Hatch_R" },
				{ "Leg_Front"				, "Ship01_Leg_Front_R" },
				{ "Leg_Front_Rear"			, "Ship01_Leg_Front_Rear_R" },
				{ "Leg_Front_Shield"		, "Ship01_Leg_Front_Shield_R" },
				{ "Leg_Front_Shield_Rear"	, "Ship01_Leg_Front_Shield_Rear_R" },
				{ "Foot_Front"				, "Ship01_Foot_Front_R" },
				{ "Foot_Front_Rear"			, "Ship01_Foot_Front_Rear_R" },
				{ "Leg_Back"				, "Ship01_Leg_Back_R" },
				{ "Leg_Back_Rear"			, "Ship01_Leg_Back_Rear_R" },
				{ "Leg_Back_Shield"			, "Ship01_Leg_Back_Shield_R" },
				{ "Leg_Back_Shield_Rear"	, "Ship01_Leg_Back_Shield_Rear_R" },
				{ "Foot_Back"				, "Ship01_Foot_Back_R" },
				{ "Foot_Back_Rear"			, "Ship01_Foot_Back_Rear_R" },
			};
		}
	}

	public GameObject gameObject
	{
		get
		{
			return m_game_object;
		}
	}
	
	/// <summary>
	/// Looks up each of the four view levels by item_id in the CannonShipView records and uses the
	/// record's battle_sprite_name as the sprite number. A missing record falls back to 1, which
	/// gives suffix "01".
	/// </summary>
	public void SetFigure_Battle(GameClass.CannonShipLevel _cannon_level)
	{
		var body			= StaticTextLoader.CannonShipView.records.Find((s_cannon_ship_view.Record a) => { return a.item_id == _cannon_level.view_level_body;  });
		var ether_tank		= StaticTextLoader.CannonShipView.records.Find((s_cannon_ship_view.Record a) => { return a.item_id == _cannon_level.view_level_air_tank;  });
		var ether_apparatus	= StaticTextLoader.CannonShipView.records.Find((s_cannon_ship_view.Record a) => { return a.item_id == _cannon_level.view_level_air_generator;  });
		var cannon			= StaticTextLoader.CannonShipView.records.Find((s_cannon_ship_view.Record a) => { return a.item_id == _cannon_level.view_level_cannon;  });
		
		m_body.SetFigure( body != null ? body.battle_sprite_name : 1 );
		m_ether_tank.SetFigure( ether_tank != null ? ether_tank.battle_sprite_name : 1 );
		m_ether_apparatus.SetFigure( ether_apparatus != null ? ether_apparatus.battle_sprite_name : 1 );
		m_cannon_underbody.SetFigure( cannon != null ? cannon.battle_sprite_name : 1 );
	}

	/// <summary>
	/// Same lookup as SetFigure_Battle, using the view levels stored on a user's cannon.
	/// </summary>
	public void SetFigure(GameClass.UserCannon _cannon)
	{
		var body			= StaticTextLoader.CannonShipView.records.Find((s_cannon_ship_view.Record a) => { return a.item_id == _cannon.view_level_body;  });
		var ether_tank		= StaticTextLoader.CannonShipView.records.Find((s_cannon_ship_view.Record a) => { return a.item_id == _cannon.view_level_air_tank;  });
		var ether_apparatus	= StaticTextLoader.CannonShipView.records.Find((s_cannon_ship_view.Record a) => { return a.item_id == _cannon.view_level_air_generator;  });
		var cannon			= StaticTextLoader.CannonShipView.records.Find((s_cannon_ship_view.Record a) => { return a.item_id == _cannon.view_level_cannon;  });
		
		m_body.SetFigure( body != null ? body.battle_sprite_name : 1 );
		m_ether_tank.SetFigure( ether_tank != null ? ether_tank.battle_sprite_name : 1 );
		m_ether_apparatus.SetFigure( ether_apparatus != null ? ether_apparatus.battle_sprite_name : 1 );
		m_cannon_underbody.SetFigure( cannon != null ? cannon.battle_sprite_name : 1 );
	}

	public CannonShip (Transform _parent, GameClass.CannonShip _cannon_data, bool _use_low_sprite = false)
	{
		// The prefab is loaded from bundle "Ship/" plus data_name, using an asset with the same
		// name.
		m_game_object = GameObject.Instantiate(ResourceABLoadList.GetLoadObject<GameObject>("Ship/" + _cannon_data.data_name, _cannon_data.data_name)) as GameObject;

		m_game_object.transform.SetParent(_parent);
		m_game_object.transform.localPosition = Vector3.zero;
		m_game_object.transform.localRotation = Quaternion.identity;
		m_game_object.transform.localScale = Vector3.one;
		m_game_object.SetActive(true);
		// Copies the parent's layer to every child so the ship renders with the camera that draws
		// its parent.
		OKUtility.SetLayerRecursive(m_game_object, _parent.gameObject.layer);

		m_sprite_list = new Dictionary<string, Sprite>();
		string sprite_sheet_name = _cannon_data.data_name;

		if (_use_low_sprite)
		{
			// The low-resolution sheet comes from the same bundle under the name data_name plus
			// "_Low".
			sprite_sheet_name = _cannon_data.data_name + "_Low";
		}

		var sprites = ABLoader.LoadWithSubAssets<Sprite>("Ship/" + _cannon_data.data_name, sprite_sheet_name, true);
		// With no sprites loaded, the table stays empty and SetFigure changes nothing.
		if( sprites != null )
		{
			foreach( var item in sprites)
			{
				m_sprite_list.Add( item.name, item );
			}
		}

		// All parsers search the descendants of this "Center" child.
		var center = m_game_object.transform.FindChild("Center");
		m_body 					= new Body(center, m_sprite_list);
		m_ether_tank 			= new EtherTank(center, m_sprite_list);	
		m_ether_apparatus		= new EtherApparatus(center, m_sprite_list);
		m_cannon_underbody		= new CannonUnderbody(center, m_sprite_list);
	}

	public void PlayAnimation(eAnimationType _anim_type)
	{
		m_anim_type = _anim_type;
		var animator = m_game_object.GetComponent<Animator>();
		// Models without an Animator simply skip playback, but m_anim_type is still recorded.
		if( animator != null)
		{
			animator.Play(m_anima_name[m_anim_type]);
		}
	}

	public void SetAnimationSpeed(float speed)
	{
		var animator = m_game_object.GetComponent<Animator>();
		if (animator != null)
		{
			animator.speed = speed;
		}
	}
	
	/// <summary>
	/// Plays m_anim_type again after toggling, so the model shows the same animation when it is
	/// re-enabled.
	/// </summary>
	public void SetActive(bool set)
	{
		m_game_object.SetActive( set );
		PlayAnimation( m_anim_type );
	}
}
