/*
 * Shows a player unit's weapon model and its selection badges inside a UI hierarchy that the
 * parser base resolves by path. The constructor copies the asset location, icon sprite names,
 * rarity and red-star state from the weapon. ChangeRedStar can swap the asset location before Load
 * instantiates the model under UnitAttach, adds a voice controller and keeps the Animator.
 * SetButton, SetView, GetAnimationOverride and PlayVoice act on the loaded model, while the icon
 * and rarity setters fall back to the stored values. Unload releases the asset, clears UnitAttach
 * and empties the path and name.
 */
using UnityEngine;
using GameClass;

public class UIBattleUnit : UIGameObjectParser
{
    private const string PATH_UNIT_ATTACH    = "UnitAttach";
    private const string PATH_SELECT_TYPE    = "SelectType";
    private const string PATH_RARITY         = "Rarity";
    private const string PATH_SELECT_ELEMENT_TYPE = PATH_SELECT_TYPE + "/ElementIcon";
    private const string PATH_SELECT_WEAPON_TYPE  = PATH_SELECT_TYPE + "/TypeIcon";

	// メンバ.
	string	m_ab_path;
	string	m_ab_name;

    string m_element_sprite_name;
    string m_weapon_sprite_name;
    int    m_rarity;
    bool   m_red_star;

	Vector3	m_local_pos;
	WeaponParams	m_weapon;

	GameObject          m_resource;
	Animator            m_animator;
	VoiceSoundController m_voice_sound_controller;


	public UIBattleUnit(Transform _parent, WeaponParams _weapon, Vector3? _local_pos = null, bool _is_normal = false) : base(_parent)
	{
		// レスポンスで武器の中身が空になることがあった
		if (_weapon == null) {
			// With a null weapon every field keeps its default, so Unload returns early and
			// nothing is prepared.
			return;
		}

		// Prefab取得
		if (_is_normal) {
			// ノーマルはレアリティを無視してアッセットを取得する
			m_ab_path = _weapon.prefabABPath(false);
			// Passing false here selects the same asset that ChangeRedStar(false) selects.
			m_ab_name = _weapon.prefabABName(false);
		} else {
			m_ab_path = _weapon.prefabABPath();
			m_ab_name = _weapon.prefabABName();
		}
		m_local_pos = (_local_pos != null) ? _local_pos.Value : Vector3.zero;

        // 属性＆武器セットアップ
        m_element_sprite_name = _weapon.elementSpriteName;
        m_weapon_sprite_name  = _weapon.weaponTypeTelrorixSpriteName;
        // Total rarity and the red-star state are the fallbacks that SetRarity uses.
        m_rarity	          = _weapon.totalRarity;
        m_red_star	          = _weapon.red_star;

        m_weapon = _weapon;
	}
	
	public Animator animator {get{return m_animator;}}

    // レッドスター情報変更
    public void ChangeRedStar(bool _is_red_star)
    {
		// Only the asset location and the flag change here. An already loaded model stays in place
		// until Unload and Load run again.
		m_ab_path = m_weapon.prefabABPath(_is_red_star);
		m_ab_name = m_weapon.prefabABName(_is_red_star);

		m_red_star = _is_red_star;
    }

    public void	Load(bool _active_flag = true)
    {
        // Nothing is created when the hierarchy lacks a UnitAttach child, and m_resource then
        // stays null.
        Transform attach = ParseObject<Transform>(PATH_UNIT_ATTACH);
        if (attach)
        {
			// アタッチObjectが検索対象である
			// Prefabを生成-------------------------------------------------
			m_resource = GameObject.Instantiate(
				ResourceABLoadList.GetLoadObject<GameObject>(m_ab_path, m_ab_name)
			) as GameObject;
            // The active state is set before parenting, so a model loaded hidden (false) can be
            // shown later through SetView.
            m_resource.SetActive(_active_flag);
			m_resource.transform.SetParent(attach);
			// Local values are reset after SetParent so the model sits at the given offset in the
			// attach point's own space.
			m_resource.transform.localPosition = m_local_pos;
			m_resource.transform.localRotation = Quaternion.identity;
            m_resource.transform.localScale    = Vector3.one;
			m_resource.name = m_ab_name;

			// Only the model's root is searched here, so an Animator on a child object is not
			// found.
			m_animator = m_resource.GetComponent<Animator>();

            OKUtility.SetLayerRecursive(m_resource, attach.gameObject.layer);

			// 音情報を追加
			m_voice_sound_controller = m_resource.AddComponent<VoiceSoundController>();
			if (m_voice_sound_controller) {
				// Voice files are looked up under a folder named by the unit id padded to four
				// digits. For example, unit 12 gives Sounds/VOICE/Unit/0012.
				m_voice_sound_controller.Init(m_weapon.weapon_id, "Sounds/VOICE/Unit/" + m_weapon.unit_id.ToString("D4"));
			}
        }
    }

    public void SetButton(MonoBehaviour _target, string _methodName)
    {
        // Requires Load to have created m_resource and the model to carry a BoxCollider2D. A click
        // calls _methodName on _target.
        UIButton btn = m_resource.AddComponent<UIButton>();
        btn.onClick.Add( new EventDelegate( _target, _methodName ) );

        BoxCollider2D b2d = m_resource.GetComponent<BoxCollider2D>();
        // The 2D collider's size and offset become a 3D BoxCollider with zero depth. For example,
        // size (2,3) and offset (0,1) become size (2,3,0) and center (0,1,0).
        Vector3 box_size = new Vector3(b2d.size.x, b2d.size.y);
        Vector3 offset = new Vector3(b2d.offset.x, b2d.offset.y);

        // The 2D collider is removed immediately, before the replacement collider is added to the
        // same object.
        GameObject.DestroyImmediate( b2d );
        BoxCollider b3d = m_resource.AddComponent<BoxCollider>();
        b3d.size = box_size;
        b3d.center = offset;
    }

    public AnimationOverride GetAnimationOverride()
    {
        // Returns null when no model is loaded or the model has no AnimationOverride.
        AnimationOverride anmation = null;
        if( m_resource )
        {
            anmation = m_resource.GetComponent<AnimationOverride>();
        }
        return anmation;
    }

    public void	Unload()
    {
		// empty の時はアンロードする必要はない
		if (string.IsNullOrEmpty(m_ab_path) || string.IsNullOrEmpty(m_ab_name)) {
			return;
		}

        // Asset解放
        ResourceABLoadList.UnloadObject(m_ab_path, m_ab_name);

		// 子要素および生成物の削除
		Transform attach = ParseObject<Transform>(PATH_UNIT_ATTACH);
		if (attach)
        {
			// AssetBundleを解放してからでないと
			// このメソッドは反映されない
			NGUITools.DestroyChildren(attach);
		}

		// 念のためempty
        m_ab_path = null;
        m_ab_name = null;
    }

    public void SetView(bool _flag)
    {
        // unity object active
        if (m_resource)
        {
            m_resource.SetActive(_flag);
        }
    }

    public void SetElementIcon(string _sprite_name = "")
    {
        UISprite img = ParseObject<UISprite>(PATH_SELECT_ELEMENT_TYPE);
        if (img)
        {
            // A null or empty argument falls back to the element sprite name copied from the
            // weapon.
            img.spriteName = string.IsNullOrEmpty(_sprite_name) ? m_element_sprite_name : _sprite_name;
        }
    }

    public void SetWeaponIcon(string _sprite_name = "")
    {
        UISprite img = ParseObject<UISprite>(PATH_SELECT_WEAPON_TYPE);
        if (img)
        {
            img.spriteName = string.IsNullOrEmpty(_sprite_name) ? m_weapon_sprite_name : _sprite_name;
        }
    }

    public void SetRarity(int _rarity = 0, bool? _is_red_star = null)
    {
        Transform rarity = ParseObject<Transform>(PATH_RARITY);
        if( rarity )
        {
            UnitInfoObjectController.RarityStar star = new UnitInfoObjectController.RarityStar(rarity);
            // A rarity of zero or less, and a null red-star flag, each fall back to the stored
            // weapon values. For example, SetRarity(0, true) shows the weapon's own rarity with
            // red stars.
            star.SetActive_Rarity( (0 < _rarity)? _rarity : m_rarity, (_is_red_star != null ? _is_red_star.Value : m_red_star) );
        }
    }

	//Voice切り替え用
	public void PlayVoice(VoiceSoundController.VoiceId voiceId) {
		// This does nothing before Load has attached the voice controller.
		if(m_voice_sound_controller != null) {
			m_voice_sound_controller.PlayVoice(voiceId, true);
		}
	}
}
