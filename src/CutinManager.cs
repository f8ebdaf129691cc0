/*
 * Shows a special-move cut-in for a battle unit. It loads a direction-specific cut-in effect from
 * an asset bundle, parents it under the Effects child of the CutinCamera-tagged object, tints it
 * by element, attaches the m_cutin_pera object and writes the move name into a label. Only one
 * cut-in is accepted at a time: PlayCutin sets m_is_cutin_playing and CutinFinish clears it. The
 * unit overload also passes the unit to the returned EventReceiverBattleEffect and plays a voice
 * and a sound effect.
 */
using UnityEngine;

public class CutinManager : GMonoBehaviour
{
    public enum eCutinRare
    {
        LOW,
        MIDDLE,
        HIGH
    }

    public enum eCutinColor
    {
        RED,
        BLUE,
        GREEN
    }

    public bool IsCutinPlaying { get { return m_is_cutin_playing; } }

    private CacheGameObject m_cutin_camera;
    private BlinderPanelCutin m_cutin_blinder;

    private GameObject m_cutin_effect;
    private GameObject m_cutin_pera;

    private bool m_is_cutin_playing;

    /// <summary>
    /// Awake expects an object tagged CutinCamera, with a BlinderPanelCutin somewhere below it and
    /// a direct child named Effects.
    /// </summary>
    void Awake()
    {
        m_cutin_camera = new CacheGameObject("CutinCamera", FindType.WithTag);
        m_cutin_blinder = m_cutin_camera.Cache.transform.GetComponentInChildren<BlinderPanelCutin>();
        m_cutin_effect = m_cutin_camera.Cache.transform.FindChild("Effects").gameObject;

        m_is_cutin_playing = false;
    }

    /// <summary>
    /// Returns early on null, so no voice or sound plays. When the cut-in is refused, SetUnit is
    /// skipped but the voice and sound still play.
    /// </summary>
    public virtual void PlayCutin(TelvaTixBase _target_unit)
    {
        if(_target_unit == null) return;
        var cutin = PlayCutin(_target_unit.elementType, _target_unit.m_player_data.data_name, _target_unit.m_player_data.special_motion_info.name + " !!", _target_unit.moveDirection);
        if(cutin)
        {
            cutin.SetUnit(_target_unit);
        }
        _target_unit.PlayVoice(SoundInfo.eBattleVoiceGroup.ARTS);

        SoundUtil.PlaySE(SoundInfo.eSeId.BATTLE_ARTS_INVOCATION);
    }

    public EventReceiverBattleEffect PlayCutin(UnitBase.eUnitElementType _atk_type, string _name, string _attack_name, UnitBase.eMoveDirection _dir = UnitBase.eMoveDirection.RIGHT)
    {
        EventReceiverBattleEffect effect = null;

        // A second request while one is running logs an error and returns null without touching
        // the running cut-in.
        if(m_is_cutin_playing)
        {
            Debug.LogError("Error: Cutin is playing already.");
            return effect;
        }

        m_cutin_pera = SpawnCutinUnit(_name);

        // A missing m_cutin_pera object only logs a warning, and the effect still plays without
        // it.
        if(m_cutin_pera == null)
        {
            Debug.LogWarning("スキルカットイン画像がないです");
        }

        m_is_cutin_playing = true;

        // m_cutin_effect is looked up again if it was destroyed after Awake.
        if(m_cutin_effect == null)
        {
            m_cutin_effect = m_cutin_camera.Cache.transform.FindChild("Effects").gameObject;
        }

        // The paths are swapped against the direction. A unit moving RIGHT gets the LEFT cut-in
        // effect, and every other direction gets the RIGHT one.
        OKUtility.PathAndFile pafCutin = OKUtility.GetPathAndFile(_dir == UnitBase.eMoveDirection.RIGHT ? OKUtility.PATH_EFFECT_SKILL_CUTIN_LEFT : OKUtility.PATH_EFFECT_SKILL_CUTIN_RIGHT);
        if(pafCutin == null)
            return null;
        if(!ResourceManager.IsOpenAB(pafCutin.path))
            ResourceManager.OpenAB(pafCutin.path);
        GameObject cutin = ResourceManager.LoadToAB<GameObject>(pafCutin.path, pafCutin.file);

        // Local position, scale and angles are saved before reparenting and written back after it.
        // Assigning parent keeps world placement, so this restores the effect's own layout
        // relative to the Effects object.
        var piv = cutin.transform.localPosition;
        var piz = cutin.transform.localScale;
        var pir = cutin.transform.localEulerAngles;
        cutin.transform.parent = m_cutin_effect.transform;
        cutin.transform.localPosition = piv;
        cutin.transform.localScale = piz;
        cutin.transform.localEulerAngles = pir;

        effect = cutin.GetComponent<EventReceiverBattleEffect>();

        Transform unit_attach = cutin.transform.FindChild("Unit_Attach");

        SetCutinUnitColor(cutin, _atk_type);

        // The m_cutin_pera object is moved under Unit_Attach the same way, but its rotation is
        // reset to identity.
        if(m_cutin_pera)
        {
            Vector3 o = m_cutin_pera.transform.localPosition;
            Vector3 s = m_cutin_pera.transform.localScale;
            m_cutin_pera.transform.parent = unit_attach;
            m_cutin_pera.transform.localPosition = o;
            m_cutin_pera.transform.localRotation = Quaternion.identity;
            m_cutin_pera.transform.localScale = s;
        }

        // The effect needs a SpecialMotionCutin/Lbl1_Text child holding a TextMesh, which receives
        // the attack name.
        var cutAttackName = cutin.transform.FindChild("SpecialMotionCutin/Lbl1_Text").GetComponent<TextMesh>();
        cutAttackName.text = _attack_name;

        return effect;
    }

    /// <summary>
    /// Until this runs, every later PlayCutin is refused. It destroys neither the effect nor the
    /// m_cutin_pera object.
    /// </summary>
    public void CutinFinish()
    {
        m_is_cutin_playing = false;
        m_cutin_pera = null;
    }

    public void CutinFadeBlackIn()
    {
        m_cutin_blinder.FadeBlackIn();
    }

    public void CutinFrameArrive()
    {
    }

    /// <summary>
    /// Converts 0–255 channels to Unity's 0–1 range. For example, (255, 64, 0, 255) becomes (1,
    /// about 0.25, 0, 1).
    /// </summary>
    private Color GetCutinColor(byte r, byte g, byte b, byte a)
    {
        return new Color(r / 255f, g / 255f, b / 255f, a / 255f);
    }

    /// <summary>
    /// Tints one gradation sprite and three shock sprites, and the three shocks always share one
    /// colour. All four paths must resolve. No colour changes unless all four have a
    /// SpriteRenderer, and an element without a case keeps the prefab colours.
    /// </summary>
    private void SetCutinUnitColor(GameObject _cutin_effect, UnitBase.eUnitElementType _element)
    {
        Transform target0 = _cutin_effect.transform.FindChild("Eff_CutIn_Back/Eff_CutIn_Back_Plane/Eff_CutIn_Gradation01");
        Transform target1 = _cutin_effect.transform.FindChild("Eff_CutIn_Back/Eff_CutIn_Shock01_root/Eff_CutIn_Shock01_01");
        Transform target2 = _cutin_effect.transform.FindChild("Eff_CutIn_Back/Eff_CutIn_Shock01_root/Eff_CutIn_Shock01_02");
        Transform target3 = _cutin_effect.transform.FindChild("Eff_CutIn_Back/Eff_CutIn_Shock01_root/Eff_CutIn_Shock01_03");

        SpriteRenderer sprite0 = target0.GetComponent<SpriteRenderer>();
        SpriteRenderer sprite1 = target1.GetComponent<SpriteRenderer>();
        SpriteRenderer sprite2 = target2.GetComponent<SpriteRenderer>();
        SpriteRenderer sprite3 = target3.GetComponent<SpriteRenderer>();

        if(sprite0 && sprite1 && sprite2 && sprite3)
        {
            switch(_element)
            {
                case UnitBase.eUnitElementType.NONE:
                    sprite0.color = GetCutinColor(160, 160, 160, 255);
                    sprite1.color = GetCutinColor(192, 192, 192, 255);
                    sprite2.color = GetCutinColor(192, 192, 192, 255);
                    sprite3.color = GetCutinColor(192, 192, 192, 255);
                    break;
                case UnitBase.eUnitElementType.FIRE:
                    sprite0.color = GetCutinColor(255, 64, 0, 255);
                    sprite1.color = GetCutinColor(255, 0, 0, 255);
                    sprite2.color = GetCutinColor(255, 0, 0, 255);
                    sprite3.color = GetCutinColor(255, 0, 0, 255);
                    break;
                case UnitBase.eUnitElementType.WATER:
                    sprite0.color = GetCutinColor(0, 64, 255, 255);
                    sprite1.color = GetCutinColor(0, 0, 255, 255);
                    sprite2.color = GetCutinColor(0, 0, 255, 255);
                    sprite3.color = GetCutinColor(0, 0, 255, 255);
                    break;
                case UnitBase.eUnitElementType.WOOD:
                    sprite0.color = GetCutinColor(0, 192, 0, 255);
                    sprite1.color = GetCutinColor(0, 255, 0, 255);
                    sprite2.color = GetCutinColor(0, 255, 0, 255);
                    sprite3.color = GetCutinColor(0, 255, 0, 255);
                    break;
                case UnitBase.eUnitElementType.LIGHT:
                    sprite0.color = GetCutinColor(255, 192, 0, 255);
                    sprite1.color = GetCutinColor(255, 255, 0, 255);
                    sprite2.color = GetCutinColor(255, 255, 0, 255);
                    sprite3.color = GetCutinColor(255, 255, 0, 255);
                    break;
                // DARK pairs a purple gradation with the same yellow shocks that LIGHT uses.
                case UnitBase.eUnitElementType.DARK:
                    sprite0.color = GetCutinColor(78, 0, 86, 255);
                    sprite1.color = GetCutinColor(255, 255, 0, 255);
                    sprite2.color = GetCutinColor(255, 255, 0, 255);
                    sprite3.color = GetCutinColor(255, 255, 0, 255);
                    break;
            }
        }
    }

    /// <summary>
    /// Fills both format slots with the data name, opens that asset bundle if it is not open yet
    /// and loads the GameObject. It returns null when the path lookup or the load fails.
    /// </summary>
    private GameObject SpawnCutinUnit(string _data_name)
    {
        GameObject pera = null;
        string path = string.Format(OKUtility.PATH_SKILL_CUTIN_PERA, _data_name, _data_name);
        OKUtility.PathAndFile paf = OKUtility.GetPathAndFile(path);
        if(paf == null)
            return null;
        if(!ResourceManager.IsOpenAB(paf.path))
            ResourceManager.OpenAB(paf.path);
        pera = ResourceManager.LoadToAB<GameObject>(paf.path, paf.file);

        if(pera == null) return null;

        return pera;
    }
}
