/*
 * Flies a shell from a cannon to a target point in a time equal to path length divided by speed,
 * then spawns an impact effect and optional cluster shells. SetParent and SetTarget must run
 * before Launch, because Launch builds the path from the parent and target. Run then moves the
 * shell each frame. Arrival, passing explodeAt, a qualifying trigger contact, or Destroy each end
 * in SpawnEffect and PostDestroyRequest, and PostDestroyRequest fans out the cluster shells.
 */
using System.Collections.Generic;

public class UnitShellProjectile : UnitShellBase
{
	private float m_duration;			//	所要時間
	private float m_timer;				//	計測タイマー
	private UnitBase m_parent;
	private UnityEngine.Vector2 m_startPos;			//	開始位置
	private UnityEngine.Vector2 m_bezierPos;		//	ベジェ用の中間点最高点
	private UnityEngine.Vector2 m_targetPos;		//	目標
	private UnityEngine.Vector2 m_directionPos;		//	方向
	private UnityEngine.Vector3 m_startRot;
	public float homingRatio;
	public float speed = 200f;
	public float rotation;
	public bool rotateToDirection;
	public float accuracy;
	public string explosionPath = "Eff/";
	public string soundOnTarget = string.Empty;
	public UnityEngine.Vector3 targetOffset;
	public bool ignoreCollision;
	public UnityEngine.Transform spawnOnTarget;
	public float explodeAt = 1.0f;
	public bool hitOnCollision;
	public bool useGround;
	public UnityEngine.Transform cluster;
	public int clusterCount;
	public UnityEngine.Vector2 clusterSpeed = UnityEngine.Vector2.one;
	public UnityEngine.Vector2 clusterAngle = UnityEngine.Vector3.zero;
	public bool flipCluster;
	[UnityEngine.HideInInspector]
	public bool flipped;
	public float minimumDistance;
	public bool parentDirectionOnly;
	public bool useParentZ;
	public float colliderKillTime;
	public bool isBangUnnecessary;
	public bool useBezierCurve;
	public float bezierHeight;
	public bool useMaxDistance;			//	最大射程指定
	public float maxDistance;
	bool m_launched;
	float rot;
	UnityEngine.Vector2 m_lastPos;
	public bool useMultiTargetForCluster;
	public bool useLockOnForCluster;
	public float delayTimeForCluster;
	public bool divideClusterAngleEqually;
	public float maxRangeForCluster;

	void Awake()
	{
		m_is_enemy_shell = true;
	}

	//	弾道の起点から射程距離分進んだところに目標地点を作る
	public void Launch( UnityEngine.Transform cannon, float range )
	{
		// 弾道設定が親の座標を基準に行われているため、座標がずれるのを調整。
		m_startPos = cannon.position / transformex.transform.parent.lossyScale.x;
		m_bezierPos = m_startPos + new UnityEngine.Vector2( 0f, bezierHeight );
		m_startRot = cannon.eulerAngles;

		// Target X is pulled in only when it lies beyond range plus the parent's scaled width.
		// Example: start 0, target 500, range 300 and a width term of 50 give 500 > 350, so target
		// X becomes 300.
		if( UnityEngine.Mathf.Abs( m_targetPos.x - m_startPos.x ) > range + UnityEngine.Mathf.Abs( ( m_parent.globalMaxX - m_parent.globalMinX ) ) / m_parent.transform.lossyScale.x )
		{
			UnityEngine.Debug.Log( "射程変更: " + UnityEngine.Mathf.Abs( m_targetPos.x - m_startPos.x ) + " →" + range );
			m_targetPos.x = ( m_targetPos.x < m_startPos.x ) ? m_startPos.x - range : m_startPos.x + range;
		}
		if( useMaxDistance && UnityEngine.Mathf.Abs( m_targetPos.x - m_startPos.x ) > maxDistance )
		{
			m_targetPos.x = ( m_targetPos.x < m_startPos.x ) ? m_startPos.x - maxDistance : m_startPos.x + maxDistance;
		}
	
		//	距離／速度＝所要時間で飛ばす
		float dist = ( m_targetPos - m_startPos ).magnitude;
		m_duration = dist / speed;
		m_timer = m_duration;
		//	発射点と目標点をつないで前に進んだところが向いている方向
		UnityEngine.Vector2 forward = cannon.right;
		// The direction point lies along the cannon's right axis at the path length. Lerp then
		// pulls it toward the target by accuracy, clamped to 0..1: 0 keeps the barrel line and 1
		// aims straight at the target.
		m_directionPos = m_startPos + forward.normalized * dist;
		m_directionPos = UnityEngine.Vector3.Lerp( m_directionPos, m_targetPos, accuracy );

		if( rotateToDirection )
		{
			UnityEngine.Vector3 euler = m_directionPos - (UnityEngine.Vector2)transformex.localPosition;
			m_lastPos = transformex.localPosition;
			euler.z = 0;
			float rot = UnityEngine.Vector3.Angle( flipped ? UnityEngine.Vector3.left : UnityEngine.Vector3.right, euler.normalized );
			transformex.eulerAngles = new UnityEngine.Vector3( m_startRot.x, m_startRot.y, -rot );
		}

		m_launched = true;

		if( ignoreCollision == false )
		{
			// 2D trigger callbacks need a Rigidbody2D on one side of the contact. Making it
			// kinematic keeps physics from moving the shell.
			UnityEngine.Rigidbody2D rigBody = GetComponent<UnityEngine.Rigidbody2D>();
			if( rigBody == null )
			{
				rigBody = gameObject.AddComponent<UnityEngine.Rigidbody2D>();
			}
			rigBody.isKinematic = true;
		}
	}
	
	public override void Run()
	{
		base.Run();
		if( isPostDestroyRequest || m_launched == false )
		{
			return;
		}
		
		//	カウントダウン
		m_timer -= m_dt;
		// On arrival the shell is snapped to the target and destroyed, and the rest of this frame
		// is skipped.
		if( m_timer <= 0f )
		{
			m_timer = 0f;
			transformex.localPosition = m_targetPos;
			
			if( spawnOnTarget != null )
			{
				SpawnEffect();
			}
			PostDestroyRequest();
			return;
		}

		//	完了度％
		float ratio = 1f - ( m_timer / m_duration );

		//	始点から方向にratio分進んだところ
		UnityEngine.Vector3 actualPos;
		// The straight mode still curves: it blends the start toward a point that slides from the
		// direction point to the target, both by ratio. At ratio 0.5 the shell is halfway to the
		// midpoint of those two points. The Bezier mode adds a control point bezierHeight above
		// the start.
		if( useBezierCurve == false )
		{
			//	直線補間
			actualPos = UnityEngine.Vector3.Lerp( m_startPos, UnityEngine.Vector3.Lerp( m_directionPos, m_targetPos, ratio ), ratio );
		}
		else
		{
			//	ベジェ補間
			actualPos = Easing.Bezier( m_startPos, m_bezierPos, m_directionPos, m_targetPos, ratio );
		}
		if( useParentZ )
		{
			actualPos.z = m_parent.unitImage.localPosition.z;
		}
		
		transformex.localPosition = actualPos;
		
		// A nonzero rotation spins the shell at that many degrees per second and takes precedence
		// over rotateToDirection.
		if( rotation != 0f )
		{
			rot += rotation * m_dt;
			transformex.localEulerAngles = new UnityEngine.Vector3( m_startRot.x, m_startRot.y, rot );
		}
		else if( rotateToDirection )
		{
			UnityEngine.Vector3 euler = UnityEngine.Vector3.zero;
			euler.x = transformex.localPositionX - m_lastPos.x;
			euler.y = transformex.localPositionY - m_lastPos.y;
			m_lastPos = transformex.localPosition;

			// Facing follows the movement since the last frame. The sign flip makes upward motion
			// a positive Z angle and downward motion a negative one.
			float rot = UnityEngine.Vector3.Angle( flipped ? UnityEngine.Vector3.left : UnityEngine.Vector3.right, euler.normalized );
			if( euler.normalized.y > 0f ) rot = -rot;
			transformex.eulerAngles = new UnityEngine.Vector3( m_startRot.x, m_startRot.y, -rot );
		}

		// ratio stays below 1 while the timer is positive, so with the default explodeAt of 1.0
		// only arrival ends the flight. Lower values end it early.
		if( ratio > explodeAt )
		{
			if( spawnOnTarget != null )
			{
				SpawnEffect();
			}

			PostDestroyRequest();
		}
	}

	public override void SetParent( UnitBase p )
	{
		m_parent = p;
	}

	//	目標地点設定
	public void SetTarget( UnitBase u )
	{
		// A target in player standby or with negative HP is replaced by the cannon unit.
		if( u.IsStatePlyStandBy() || u.lifeHp < 0f )
		{
			u = unitManager.cannonUnit;
		}

		// The target is the center of the unit's collider at index 4, divided by its X scale.
		// targetOffset X is mirrored when flipped, and useGround pins Y to the battle field line.
		m_targetPos = u.checkedColliders[4].bounds.center / u.transformex.lossyScale.x;

		m_targetPos.x += flipped ? -targetOffset.x : targetOffset.x;
		m_targetPos.y += targetOffset.y;
		if( useGround )
		{
			m_targetPos.y = OKUtility.BATTLE_FIELD_Y;
		}

		// Keeps the target at least minimumDistance from the parent, on the side where it already
		// lies. Example: parent at 100, minimum 50 and target 120 becomes 150. A target exactly at
		// the parent's X is left there.
		if( UnityEngine.Mathf.Abs( m_targetPos.x - m_parent.transform.localPosition.x ) < minimumDistance )
		{
			if( m_targetPos.x < m_parent.transform.localPosition.x )
			{
				m_targetPos.x = m_parent.transform.localPosition.x - minimumDistance;
			}
			else if( m_targetPos.x > m_parent.transform.localPosition.x )
			{
				m_targetPos.x = m_parent.transform.localPosition.x + minimumDistance;
			}
		}
		// A target behind the parent's move direction is moved minimumDistance in front of the
		// parent.
		if( parentDirectionOnly )
		{
			if( m_parent.moveDirection == UnitBase.eMoveDirection.LEFT )
			{
				if( m_targetPos.x > m_parent.transform.localPosition.x )
				{
					m_targetPos.x = m_parent.transform.localPosition.x - minimumDistance;
				}
			}
			if( m_parent.moveDirection == UnitBase.eMoveDirection.RIGHT )
			{
				if( m_targetPos.x < m_parent.transform.localPosition.x )
				{
					m_targetPos.x = m_parent.transform.localPosition.x + minimumDistance;
				}
			}
		}
	}

	/// <summary>
	/// Applies the same distance and direction rules as the unit overload, without the standby
	/// fallback or useGround.
	/// </summary>
	public void SetTarget( UnityEngine.Vector3 v )
	{
		m_targetPos.x = v.x + ( flipped ? -targetOffset.x : targetOffset.x );
		m_targetPos.y = v.y + targetOffset.y;

		if( UnityEngine.Mathf.Abs( m_targetPos.x - m_parent.transform.localPosition.x ) < minimumDistance )
		{
			if( m_targetPos.x < m_parent.transform.localPosition.x )
			{
				m_targetPos.x = m_parent.transform.localPosition.x - minimumDistance;
			}
			else if( m_targetPos.x > m_parent.transform.localPosition.x )
			{
				m_targetPos.x = m_parent.transform.localPosition.x + minimumDistance;
			}
		}
		if( parentDirectionOnly )
		{
			if( m_parent.moveDirection == UnitBase.eMoveDirection.LEFT )
			{
				if( m_targetPos.x > m_parent.transform.localPosition.x )
				{
					m_targetPos.x = m_parent.transform.localPosition.x - minimumDistance;
				}
			}
			if( m_parent.moveDirection == UnitBase.eMoveDirection.RIGHT )
			{
				if( m_targetPos.x < m_parent.transform.localPosition.x )
				{
					m_targetPos.x = m_parent.transform.localPosition.x + minimumDistance;
				}
			}
		}
	}

	//	当たり判定からの反応として
	void OnTriggerEnter2D( UnityEngine.Collider2D collider )
	{
		if( isPostDestroyRequest || m_launched == false || ignoreCollision )
		{
			return;
		}

		// Only contacts whose name starts with DmgCannonBullet or whose tag is WeakPoint count.
		// Any other contact leaves the shell flying.
		if( collider.name.StartsWith( "DmgCannonBullet" ) == false && collider.tag.Equals( "WeakPoint" ) == false )
		{
			return;
		}

		// Hit units are the TelvaTixBase components up the collider's hierarchy, or else the
		// Cannon components. If there are neither, the contact is ignored.
		List<UnitBase> units = new List<UnitBase>( collider.gameObject.GetComponentsInParent<TelvaTixBase>() );
		if( units == null || units.Count <= 0 )
		{
			units = new List<UnitBase>( collider.gameObject.GetComponentsInParent<Cannon>() );
			if( units == null || units.Count <= 0 )
			{
				return;
			}
		}

		if( hitOnCollision )
		{
			m_is_hit = true;
			foreach( UnitBase unit in units )
			{
				if( m_parent != null )
				{
					// A unit in a no-damage state returns from the whole handler. The remaining
					// units, PostDamage, the effect and destruction are then all skipped for this
					// contact.
					if( unit.IsStateNoDamage() ) return;
					UnitBase.DamageInfo damage = m_parent.CalcDamageValue( m_attack_info, unit, false );
					damage.main_attacker = m_parent;
					damage.hit_position = transformex.position;
					unit.Damaged( damage );
					if( m_battle_sound_controller )
					{
						m_battle_sound_controller.PlayBattleSEAll();
					}
				}
			}
			foreach( UnitBase unit in units )
			{
				unit.PostDamage();
			}
		}

		if( spawnOnTarget != null )
		{
			SpawnEffect();
		}
		PostDestroyRequest();
	}

	public void Destroy()
	{
		if( spawnOnTarget != null )
		{
			SpawnEffect();
		}
		PostDestroyRequest();
	}

	void SpawnEffect()
	{
		UnityEngine.Transform trans = UnityEngine.Object.Instantiate<UnityEngine.Transform>( spawnOnTarget ).transform;
		ABLoader.RestoreInfo( trans.gameObject, m_parent.GetABPath(), explosionPath + spawnOnTarget.name );
		trans.parent = shellManager.transformex.transform;
		trans.transform.position = transformex.position;
		trans.localScale = UnityEngine.Vector3.one;
		// An AIElement gets the parent cast to IAIApi, which is null if the parent does not
		// implement it. Otherwise, unless isBangUnnecessary is set, an added UnitBangEnemyBase
		// carries the attack, with colliderKillTime passed only when it is nonzero.
		AIElement element = trans.GetComponent<AIElement>();
		if( element != null )
		{
			element.Init( m_parent as AIBrain.IAIApi );
		}
		else if( isBangUnnecessary == false )
		{
			UnitBangEnemyBase bang = trans.gameObject.AddComponent<UnitBangEnemyBase>();
			if( colliderKillTime != 0f )
			{
				bang.Init( m_parent, m_attack_info, colliderKillTime );
			}
			else
			{
				bang.Init( m_parent, m_attack_info );
			}
		}
		if( soundOnTarget != string.Empty )
		{
			if( m_parent.soundController != null )
			{
				m_parent.soundController.PlayBattleSE( soundOnTarget );
			}
		}
	}

	//	クラスターをターゲットにかけるためのターゲット(パーティ)選定
	List<UnitBase> GetMultiTargetForCluster()
	{
		List<UnitBase> found = new List<UnitBase>();
		List<UnitBase> original = unitManager.playerUnits;
		for( int i = 0; i < original.Count; i++ )
		{
			if( original[i].IsStateLiving() == false || original[i].IsStatePlyStandBy() || original[i].IsStateShot() )
			{
				continue;
			}
			found.Add( original[i] );
		}

		if( maxRangeForCluster > 0 )
		{
			float parentX = m_parent.checkedColliders[4].bounds.center.x / m_parent.transformex.lossyScale.x;
			List<UnitBase> selected = new List<UnitBase>();
			for( int i = 0; i < found.Count; i++ )
			{
				float x2 = found[i].checkedColliders[4].bounds.center.x / found[i].transformex.lossyScale.x;
				if( UnityEngine.Mathf.Abs( parentX - x2 ) <= maxRangeForCluster )
				{
					selected.Add( found[i] );
				}
			}

			// If no candidate is within maxRangeForCluster, the range filter is dropped and all
			// candidates stay.
			if( selected.Count > 0 )
			{
				found = selected;
			}
		}

		// The cannon unit is removed only when there are more candidates than cluster shells.
		if( found.Count > clusterCount && found.IndexOf( unitManager.cannonUnit ) >= 0 )
		{
			//	撃たれ役を削除
			found.RemoveAt( found.IndexOf( unitManager.cannonUnit ) );
		}

		//	シャッフル
		for( int i = 0; i < found.Count; i++ )
		{
			// Swaps each slot with a random slot anywhere in the list. The int overload of
			// Random.Range excludes the upper bound.
			UnitBase u = found[i];
			int r = UnityEngine.Random.Range( 0, found.Count );
			found[i] = found[r];
			found[r] = u;
		}

		return found;
	}

	public override void PostDestroyRequest()
	{
		if( cluster != null && clusterCount > 0 )
		{
			List<UnitBase> targets = null;
			int targetNo = 0;
			if( useMultiTargetForCluster )
			{
				targets = GetMultiTargetForCluster();
			}
			for( int n = 0; n < clusterCount; n++ )
			{
				UnityEngine.Transform trans = UnityEngine.Object.Instantiate<UnityEngine.Transform>( cluster ).transform;
				ABLoader.RestoreInfo( trans.gameObject, m_parent.GetABPath(), explosionPath + cluster.name );
				trans.parent = shellManager.transformex.transform;
				trans.transform.position = transformex.position;
				trans.localScale = UnityEngine.Vector3.one;
				// A cluster copy without a UnitShellEnemyCluster in its children is spawned but
				// left unconfigured.
				UnitShellEnemyCluster shell = trans.GetComponentInChildren<UnitShellEnemyCluster>();
				if( shell != null )
				{
					shellManager.AddUnitShell( shell );
					shell.SetParentUnit( m_parent );
					shell.SetDirection( m_parent.moveDirection );
					shell.SetRange( m_parent.attackRange );
					shell.Init( m_attack_info, m_parent.isNoneAtkEffect );
					// Targets are handed out round-robin: 5 clusters over 2 targets go to 0, 1, 0,
					// 1, 0. SetTarget overwrites this shell's m_targetPos, which is then passed
					// on.
					if( targets != null && targets.Count > 0 )
					{
						if( useLockOnForCluster )
						{
							shell.SetLockOnTarget( targets[targetNo] );
						}
						SetTarget( targets[targetNo] );
						targetNo++;
						if( targetNo >= targets.Count )
						{
							targetNo = 0;
						}
					}
					shell.SetOriginalMoveVector( m_targetPos );

					// A zero range is widened to -180..180 on the field itself, so the change
					// persists.
					if( clusterAngle.x == 0 && clusterAngle.y == 0 )
					{
						clusterAngle.x = -180f;
						clusterAngle.y = 180f;
					}
					float toAngle = UnityEngine.Random.Range( clusterAngle.x, clusterAngle.y );
					if( divideClusterAngleEqually && clusterCount > 1 )
					{
						// The step is truncated to whole degrees. For -180..180 over 4 clusters it
						// is 120, giving -180, -60, 60 and 180. For 100 degrees over 7 clusters it
						// is 16, so the last cluster lands at the start plus 96.
						int diff = (int)( clusterAngle.y - clusterAngle.x ) / ( clusterCount - 1 );
						toAngle = clusterAngle.x + ( diff * n );
					}
					UnityEngine.Vector2 vec = UnityEngine.Quaternion.AngleAxis( toAngle, UnityEngine.Vector3.forward ) * UnityEngine.Vector3.right;
					// Only the move vector is mirrored; the rotation keeps the unmirrored angle.
					if( flipCluster && m_parent.moveDirection == UnitBase.eMoveDirection.LEFT )
					{
						vec.x = -vec.x;
					}
					trans.eulerAngles = new UnityEngine.Vector3( 0f, 0f, toAngle );
					shell.SetMoveVector( vec );
					// Each later cluster adds delayTimeForCluster to slowDownDuration, staggering
					// them. Speed is 30 times a random value in clusterSpeed.
					shell.slowDownDuration += delayTimeForCluster * n;
					shell.SetSpeed( 30f * UnityEngine.Random.Range( clusterSpeed.x, clusterSpeed.y ) );
				}
			}
		}

		if( shellManager.ContainsUnitShell( this ) )
		{
			//	UnitShell.shellListがshellManager.RemoveUnitShellで破棄するから
			base.PostDestroyRequest();
		}
		else
		{
			// バウンドオブジェクトが、UnitShellManagerより先に破棄された場合はバウンド効果出現時に破棄する。
			UnityEngine.Object.Destroy( gameObject );
		}
	}
}
