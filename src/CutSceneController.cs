/*
 * Holds cut-scene settings and applies them to sibling objects. It sets a body color on every
 * sprite under the parent, rotates and fades a spawned particle effect, and shakes chosen units by
 * copying ArtsMoveTarget's movement onto them. Because it runs in edit mode, Update also runs in
 * the editor. SetArtsMoveTargets builds the shake list, which is applied every LateUpdate until a
 * null list clears it.
 */
using UnityEngine;
using System.Collections.Generic;

[ExecuteInEditMode]
public class CutSceneController : GMonoBehaviour
{
	public float zoom = 1.0f;
	public float cameraSize = 0.9f;
	public float timeScale = 1.0f;
	public Color maskColor = DEFAULT_COLOR;
	public float particleAlpha = 1.0f;

	public bool characterShadow = true;

	public static Color DEFAULT_COLOR = new Color(0, 0, 0, 0.7f);
	private static readonly Color DEFAULT_BODY_COLOR = new Color(0, 0, 0);
	
	public Color bodyColor = DEFAULT_BODY_COLOR;
	public bool useSize = false;
	public float effectRotation = 0;

	private Transform artsMoveTarget;

	#region Property
	private bool _isApplyBodyColor = false;
	private bool IsApplyBodyColor { get { return _isApplyBodyColor; } }
	#endregion
	
	private List<SpriteRenderer> mSpriteList = new List<SpriteRenderer>();
	private List<ArtsMoveTargetUnit> mArtsMoveTargetUnitList;

	public bool HasArtsMoveTargetUnit { get { return mArtsMoveTargetUnitList != null; } }
	public bool IsActiveCharacterShadow { get { return characterShadow; } }

	void Start()
	{
		InitSpriteList();
		ApplyBodyColor();
		// Looked up once in Start; without this sibling, ArtsMove does nothing.
		artsMoveTarget = transformex.transform.parent.Find("ArtsMoveTarget");
	}

	public void Update()
	{
		if (particleTransform != null) {
			particleRotation.z = effectRotation;
			particleTransform.localEulerAngles = particleRotation;
		}

		if (IsApplyBodyColor) {
			ApplyBodyColor();
		}

	}

	void LateUpdate()
	{
		// Runs in LateUpdate, so the offset reflects ArtsMoveTarget after this frame's Update
		// calls.
		if (mArtsMoveTargetUnitList != null) {
			ArtsMove();
		}
	}


	class ArtsMoveTargetUnit {
		public UnitBase unit { get; private set; }	// 対象ユニット
		public float moveScale { get; private set; }	// ゆれ率

		private Vector3 startLocalPos = Vector3.zero;

		public ArtsMoveTargetUnit(UnitBase _unit, float _moveScale) {
			unit = _unit;
			moveScale = _moveScale;

			if (unit != null) {
				// The unit's position at registration is the base that every later offset is added
				// to.
				startLocalPos = unit.transformex.localPosition;
			}
		}

		// 移動
		public void Move(Vector3 offset) {
			if (unit != null) {
				var moveOffset = offset * this.moveScale;
				unit.ArtsTargetMove(startLocalPos, moveOffset);
			}
		}
	}

	public void SetArtsMoveTargets(List<UnitBase> targets, UnitBase _unit = null, float fluctuations = 0.0f) 
	{
		if (targets != null) {
			mArtsMoveTargetUnitList = new List<ArtsMoveTargetUnit>();
			
			// ゆれ幅を％換算
			fluctuations = fluctuations * 0.01f;

			// ターゲット情報登録
			for (int i = 0, max = targets.Count; i < max; i++) {
				var unit = targets[i];
				if (unit != null) {
					// ゆれ率を乱数で求める
					float moveScale = 1.0f + UnityEngine.Random.Range(-fluctuations, fluctuations);
					var myUnit = new ArtsMoveTargetUnit(unit, moveScale);

					mArtsMoveTargetUnitList.Add(myUnit);
				}
			}

		} else {
			// 対象ユニットの位置をもとに戻す
			if (mArtsMoveTargetUnitList != null) {
				// Applies the current offset once more before the list is dropped.
				ArtsMove();
			}
			
			mArtsMoveTargetUnitList = null;
			return;
		}

		if (_unit) {
			// Mirrors the horizontal offset for units facing left. When no unit is passed, the
			// previous value stays.
			_mDirCoefficient = (_unit.moveDirection == UnitBase.eMoveDirection.RIGHT) ? 1f : -1f;
		}
		
		if (artsMoveTarget != null) {
			// The target's position at this moment becomes the zero point for offsets in ArtsMove.
			mStartTargetPos = artsMoveTarget.localPosition;
		}
	}

	private Vector3 mStartTargetPos = Vector3.zero;
	private float _mDirCoefficient = 1.0f;
	private void ArtsMove() {
		if (artsMoveTarget == null) {
			return;
		}

		// 対象から見たオフセットを求める
		var offset = artsMoveTarget.localPosition - mStartTargetPos;
		offset.x *= _mDirCoefficient;

		for (int i = 0, max = mArtsMoveTargetUnitList.Count; i < max; i++) {
			var target = mArtsMoveTargetUnitList[i];
			target.Move(offset);
		}
	}

	private UnityEngine.Color[] startColors;
	private UnityEngine.Color[] modifiedColors;
	private Vector3 particleRotation;
	private Transform particleTransform;
	private UnityEngine.ParticleSystem[] particles;
	
	public void SetEffect(GameObject o)
	{
		particles = o.transform.GetComponentsInChildren<UnityEngine.ParticleSystem>();
		particleTransform = o.transform;
		particleRotation = particleTransform.localEulerAngles;
		
		startColors = new Color[particles.Length];
		// Copies of the start colors with alpha set to zero form the fully faded end of the blend
		// in UpdateParticleColor.
		modifiedColors = new Color[particles.Length];
		for(int i = 0; i < particles.Length; i++)
		{
			startColors[i] = particles[i].startColor;
			modifiedColors[i] = particles[i].startColor;
			modifiedColors[i].a = 0;
		}
	}

	public void StopEffect()
	{
		if (particles == null) {
			return;
		}
		
		if (particleTransform != null) {
			GameObject.Destroy(particleTransform.gameObject);
		}
		
		// With particles null, UpdateParticleColor and later StopEffect calls return at once.
		particles = null;
	}
	private UnityEngine.ParticleSystem.Particle[] tmp = new UnityEngine.ParticleSystem.Particle[100];
	public void UpdateParticleColor(float ratio)
	{
		if (particles == null) {
			return;
		}
		
		var color = UnityEngine.Color.white;
		for(int i = 0; i < particles.Length; i++)
		{
			if(particles[i] != null)
			{
				// A ratio of 0 gives transparent and 1 the original color; 0.5 keeps the hue at
				// half the original alpha.
				particles[i].startColor = color = Color.Lerp(modifiedColors[i], startColors[i], ratio);
				// Live particles are read into the shared 100-entry buffer, recolored, and written
				// back with the current particle count.
				particles[i].GetParticles(tmp);
				for(int j = 0; j < tmp.Length; j++)
				{
					tmp[j].startColor = color;
				}
				particles[i].SetParticles(tmp,particles[i].particleCount);
			}
		}
	}
	
	public void SetBodyColorize(bool active)
	{
		_isApplyBodyColor = active;
		
		if (!IsApplyBodyColor) {
			// Turning colorizing off restores black and applies it once, because Update stops
			// reapplying the color.
			bodyColor = DEFAULT_BODY_COLOR;
			ApplyBodyColor();
		}
	}
	
	private void InitSpriteList()
	{
		mSpriteList.Clear();
		
		var spriteArray = transformex.transform.parent.GetComponentsInChildren<SpriteRenderer>(true);
		
		foreach(SpriteRenderer sprite in spriteArray)
		{
			mSpriteList.Add(sprite);
		}
	}

	private void ApplyBodyColor()
	{
		foreach(SpriteRenderer sprite in mSpriteList)
		{
			if (sprite != null) {
				sprite.color = bodyColor;
			}
		}
	}
}
