/*
 * Plays a boss name banner, restarts a paused boss animator near the banner's end and destroys the
 * banner when its animation finishes; SetName must run before the first Update, which reads the
 * boss animator.
 */
using UnityEngine;

public class BattleBossName : MonoBehaviour
{
	[SerializeField] UILabel boss_name = null;
	[SerializeField] UILabel boss_japanese_name = null;

	Animator boss_anim;
	Animator name_anim;

	// Use this for initialization
	void Start () {

		name_anim = GetComponent<Animator>();

	}
	
	// Update is called once per frame
	void Update () {

		// 現在のアニメーションの再生位置
		float animationTime = name_anim.GetCurrentAnimatorStateInfo(0).normalizedTime;

		// At 80% of the banner's current state, a boss animator held at speed 0 is set to 1.
		if ( animationTime >= 0.8f && boss_anim.speed == 0 )
		{
			boss_anim.speed = 1;
		}

		if (animationTime >= 1)
		{
			Destroy(gameObject);
		}
	}

	/// <summary>
	/// ボス名セット
	/// </summary>
	/// <param name="name">名前</param>
	/// <param name="japanese_name">日本語名</param>
	/// <param name="_anim">対象</param>
	public void SetName(string name,string japanese_name,Animator _anim)
	{
		boss_name.text = name;
		boss_japanese_name.text = japanese_name;

		boss_anim = _anim;

		ActiveName(true);
	}

	/// <summary>
	/// ボス名表示更新
	/// </summary>
	/// <param name="_is_active">表示フラグ</param>
	private void ActiveName(bool _is_active)
	{
		boss_name.gameObject.SetActive(_is_active);

		// With no Japanese name, that label is hidden and the main name moves to y = 0.
		if (string.IsNullOrEmpty(boss_japanese_name.text))
		{
			boss_japanese_name.transform.gameObject.SetActive(false);

			boss_name.transform.localPosition = new Vector3(boss_name.transform.localPosition.x, 0, boss_name.transform.localPosition.z);
		}
		else
		{
			boss_japanese_name.gameObject.SetActive(_is_active);
		}
	}

}
