/*
 * Makes an enemy blow itself up. Exec builds the explosion prefab path from the action's animation
 * index, the ground state and the enemy's asset bundle path, then opens that bundle if needed and
 * loads the prefab. It places the prefab at the cannon point, attaches a UnitBangEnemyBase
 * carrying the attack info, and then deals the enemy its own full max HP as damage. Run does
 * nothing and returns null.
 */
using UnityEngine;
using System.Collections.Generic;

///////////////////////////////////////////////////////////////////////////////
//
//  EnemyActionSuicide.cs
//
//  History:
//      2017/01/27  ver 1.27.?
//
///////////////////////////////////////////////////////////////////////////////

//--------------------------------------------------
//
//  エネミーのアクション　–　自爆　クラス
//
//--------------------------------------------------
public class EnemyActionSuicide : CommonActionBase {

	//==================================================
	//
	//  コンストラクタ
	//
	public EnemyActionSuicide() {
	}


    //-------------------------------------------------
	//  コントローラー通知実行.
	public override void Exec( UnitBase _unit,  int _atk_collisions_index = OKUtility.INVALID_VALUE ) {

		//---------------------------------------------
		//  親クラス実行
		base.SyncAttackInfo() ;

		//---------------------------------------------
		//  弾のイベントレシーバ取得.
		GameObject event_receiver = m_unit.GetComponentInChildren<EventReceiverUnit>().gameObject ;
		if ( event_receiver ) {
			Vector3 fire_pos ;
            // The explosion spawns at the "Equipment_Cannon" child when present, otherwise at the
            // event receiver with a warning.
            Transform cannon = event_receiver.transform.FindChild("Equipment_Cannon");
			if ( cannon == null ) {
				fire_pos = event_receiver.transform.position ;
				Debug.LogWarning( "Warning: firepot is null." ) ;
			}
			else {
				fire_pos = cannon.position;
			}

			//-----------------------------------------
			//  砲弾生成.
			string prefab_path ;

            prefab_path = "Btl_Atk";
            // anime_index 3 gives "Btl_Sp03". A value of 0 or below keeps "Btl_Atk".
            if (this.m_action.anime_index > 0) {
                prefab_path = string.Format("Btl_Sp{0:D2}", this.m_action.anime_index);
            }
            prefab_path += _unit.CheckGround();

            // 弾のサイズ
            prefab_path = prefab_path + "/" + string.Format(OKUtility.PATH_ATTACK_OBJECT_EXPLOSION, 1);

            prefab_path = (m_unit as UnitEnemyBase).m_enemy_data.prefab_ab_path + "/Eff/" + prefab_path;

            OKUtility.PathAndFile pf = OKUtility.GetPathAndFile(prefab_path);
            // A null split result ends Exec without the self-damage.
            if (null == pf) {
                return;
            }

            // ABが開いていなければ開く
            if (!ResourceManager.IsOpenAB(pf.path))
            {
                ResourceManager.OpenAB(pf.path);
            }
            GameObject prefab = ResourceManager.LoadToAB<GameObject>(pf.path, pf.file, true);

			// A failed load also leaves the enemy alive, since the self-damage runs only after the
			// explosion is set up.
			if ( prefab == null ) {
				Debug.Log( "Do not load " + prefab_path ) ;
				return ;
			}
			else {
                prefab.transform.parent = battleManager.effectGenerator.transformex.transform;
				prefab.transform.position = fire_pos;

				// スケールを元に戻す
				float scale = 1.0f;
				prefab.transform.localScale = new Vector3( event_receiver.transform.localScale.x * scale, event_receiver.transform.localScale.y * scale, event_receiver.transform.localScale.z ) ;
					
				UnitBangEnemyBase work = prefab.AddComponent< UnitBangEnemyBase >() ;
				work.Init( m_unit, m_attack_info, null );
                // The damage equals lifeHpMax and names the enemy as its own attacker. PostDamage
                // follows Damaged.
                UnitBase.DamageInfo d_info = new UnitBase.DamageInfo();
                d_info.main_attacker = m_unit;
                d_info.damage_hp = m_unit.lifeHpMax;
                m_unit.Damaged(d_info);
                m_unit.PostDamage();
			}
            
		}

	}

    //-------------------------------------------------
	//  ランアウェイ実行
	public override List<UnitBase> Run() {

		return null ;
	}


}
