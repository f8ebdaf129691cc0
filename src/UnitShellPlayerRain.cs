/*
 * Falling shell tilted by stickRotate in Awake and moved by base Run. When its world y divided by
 * world scale drops below the field line, it becomes an after-image; if it is destroyed by ground,
 * it also plays the vanish effect and is removed. A hit effect plays after trigger handling
 * whenever the hit list is not empty.
 */
using UnityEngine;

public class UnitShellPlayerRain : UnitShellPlayerBase{
	public int shellCount = 30;
	public float moveSecond = 0.3f;
	public float rainDuration = 0.6f;
	public float stickRotate;
	public GameObject hitEffect;
	public GameObject vanishEffect;
	public string effectPath = "Eff/";
	public bool artsEffect;

	//==============================================================================
	protected override void Awake(){
		base.Awake();
		transformex.localEulerAngles = new Vector3( transformex.localEulerAngles.x , transformex.localEulerAngles.y , stickRotate );
	}

	//==============================================================================
	public override void Run(){
		if(isPostDestroyRequest){ return; }

		base.Run();

		//残像の場合は以下を実行しない
		if(m_after_image){ return; } 

		//地面の処理
		if(transformex.position.y / transformex.lossyScale.y < OKUtility.BATTLE_FIELD_Y){
			// Dividing by lossyScale compares the world height in unscaled field units.
			changeAfterImage();
			if(isDestroyByGround){
				PlayEffect(vanishEffect , 0);
				PostDestroyRequest();
			}
		}
	}

	//==============================================================================
	public override void OnTriggerEnter2D(Collider2D collider){
		base.OnTriggerEnter2D(collider);
		
		// The hit list includes units from earlier triggers, so the effect also plays on later
		// contacts.
		if(m_hit_list.Count > 0){
			PlayEffect(hitEffect , stickRotate);
		}
	}

	//==============================================================================
	private void PlayEffect(GameObject effect , float rotate){
		if(effect == null){ return; }

		GameObject go = Instantiate(effect);
		// With artsEffect set, the parent must be a TelvaTixBase.
		ABLoader.RestoreInfo(go , artsEffect ? (m_parent_unit as TelvaTixBase).GetArtsPath() : m_parent_unit.GetABPath() , effectPath+"/"+effect.name);
		go.transform.parent = effectGenerator.transformex.transform;
		go.transform.localEulerAngles = new Vector3(go.transform.localEulerAngles.x , go.transform.localEulerAngles.y , rotate );
		go.transform.position = transformex.position;
		go.transform.localScale = m_parent_unit.transformex.localScale;
	}
}
