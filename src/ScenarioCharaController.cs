/*
 * Drives one scenario character on screen. LoadImage instantiates a character prefab under this
 * object's "TransformObject" and collects its face sprites. It can also create a speech (serif)
 * window and an emotion icon. The public Set* methods only record a start value, a target value
 * and a duration. CharacterUpdate, called every frame, advances the color, face crossfade,
 * position, scale and animation tweens and reports when all of them have finished. The body color
 * in m_curr_color is shared state: every face sprite takes its alpha from it. Init must run before
 * LoadImage because it creates the face list. RemoveCharacter marks the character for removal, and
 * the color tween completes the removal once the fade reaches its end.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The public methods that check m_character_prefab do nothing until LoadImage succeeds. Most of
/// the others still need m_transform_object, which LoadImage assigns.
/// </summary>
public class ScenarioCharaController : MonoBehaviour
{
    /// <summary>
    /// Easing curve evaluated on each 0..1 progress rate: position, scale, body color and face
    /// crossfade.
    /// </summary>
    [SerializeField]
    private AnimationCurve m_curve;

    /// <summary>
    /// Set by Init and overwritten with -99 by RemoveCharacter, so a removed character no longer
    /// matches its old index.
    /// </summary>
    [SerializeField]
    private int m_index;

    [SerializeField]
    private string m_name;

    /// <summary>
    /// Target of every position and scale write; LoadImage assigns it.
    /// </summary>
    private Transform m_transform_object = null;

    private GameObject m_character_prefab = null;

    private SpriteRenderer m_character_sprite = null;

    /// <summary>
    /// Visible face; during a crossfade it fades out while m_next_face_sprite fades in, and
    /// UpdateFaceColor then promotes the next sprite to this slot.
    /// </summary>
    private SpriteRenderer m_curr_face_sprite = null;

    private SpriteRenderer m_next_face_sprite = null;

    /// <summary>
    /// SetFace updates this when a crossfade starts, not when it ends, so it already names the
    /// incoming face.
    /// </summary>
    private eFaceId m_e_current_face = eFaceId.INVALID;

    private Vector2 m_start_move_position = Vector2.zero;

    private Vector2 m_target_move_position = Vector2.zero;

    private float m_target_move_time = 0.0f;

    /// <summary>
    /// Progress from 0 to 1; each frame adds deltaTime / m_target_move_time.
    /// </summary>
    private float m_target_move_rate = 0.0f;

    /// <summary>
    /// Unsigned scale; SetScale applies the mirror sign from m_reverse.
    /// </summary>
    private float m_start_scale;

    private float m_target_scale;

    private float m_target_scale_time = 0.0f;

    private float m_target_scale_rate = 0.0f;

    private bool m_reverse = false;

    /// <summary>
    /// Snapshot of m_curr_color taken by SetTargetColor; it is the start point of the color lerp.
    /// </summary>
    [SerializeField]
    private Color m_start_color;

    private Color m_target_color;

    private float m_target_color_time = 0.0f;

    private float m_curr_color_rate = 0.0f;

    /// <summary>
    /// Last color applied to the body sprite; face sprites reuse its rgb and multiply their alpha
    /// by its alpha.
    /// </summary>
    private Color m_curr_color;

    private float m_face_fade_time = 0.0f;

    /// <summary>
    /// Crossfade progress: 0 means a face change has just started, 1 means no crossfade is pending.
    /// </summary>
    private float m_curr_face_alpha = 0.0f;

    private ScenarioViewer m_parent_viewer = null;

    private Animator m_animator = null;

    private string m_playing_anim = null;

    private bool m_anim_playing = false;

    /// <summary>
    /// Set when a looping animation is started with time &lt;= 0; UpdateAnimTime then never stops
    /// it, and only StopAnim clears it.
    /// </summary>
    private bool m_anim_infinit = false;

    private float m_anim_time = 0.0f;

    private bool m_anim_loop = false;

    /// <summary>
    /// Remaining plays of a non-looping animation.
    /// </summary>
    private int m_anim_count = 0;

    private List<Face> m_face_lists = null;

    private ScenarioSerifWindow m_serif_window = null;

    private eCharaStatus m_e_chara_status = eCharaStatus.IDLE;

    private Camera m_character_camera = null;

    private Animator m_animator_emo;

    /// <summary>
    /// Stays -1 from Init until SetPriority succeeds.
    /// </summary>
    private int m_priority;

    private bool m_is_up_view = false;

    private ScenarioSerifWindow.eTalkType m_e_talk_type;

    public enum eFaceId
    {
        INVALID = 0,
        NORMAL,
        ENJOY,
        HAPPY,
        ANGRY,
        WORRY,
        SMILE,
        SURPRISE,
        ENJOY02,
        SMILE02,
    }

    private enum eCharaStatus
    {
        IDLE = 0,
        REMOVE,
    }

    /// <summary>
    /// Links a face id to the sprite found for it in the prefab.
    /// </summary>
    private class Face
    {
        public eFaceId id = eFaceId.INVALID;
        public SpriteRenderer sprite = null;

        public Face(eFaceId _face_id, SpriteRenderer _sprite)
        {
            id = _face_id;
            sprite = _sprite;
        }
    }

    /// <summary>
    /// Must run before LoadImage, which clears and refills the list created here.
    /// </summary>
    public void Init(ScenarioViewer viewer, int index, string name, string talk_name)
    {
        m_parent_viewer = viewer;
        m_index = index;
        m_character_prefab = null;
        m_character_sprite = null;
        m_e_chara_status = eCharaStatus.IDLE;
        m_animator = null;
        m_priority = -1;

        m_face_lists = new List<Face>();

        SetBasicParam(name, talk_name);
    }

    public void SetBasicParam(string name, string talk_name)
    {
        m_name = name;
        // SetTalkType stores the same value again and also forwards it to the serif window once
        // one exists.
        m_e_talk_type = GetTalkTypeByTalkName(talk_name);
        SetTalkType(GetTalkTypeByTalkName(talk_name));
    }

    public void SetTalkType(ScenarioSerifWindow.eTalkType talk_type)
    {
        m_e_talk_type = talk_type;
        if (m_serif_window != null)
        {
            m_serif_window.SetTalkType(m_e_talk_type);
        }
    }

    /// <summary>
    /// Maps a talk name to a window type; for example "heart" gives IMAGE, while null, empty or
    /// unknown names fall back to NORMAL.
    /// </summary>
    private ScenarioSerifWindow.eTalkType GetTalkTypeByTalkName(string talk_name)
    {
        ScenarioSerifWindow.eTalkType talk_type = ScenarioSerifWindow.eTalkType.NORMAL;
        if (!String.IsNullOrEmpty(talk_name))
        {
            if (talk_name == "talk") talk_type = ScenarioSerifWindow.eTalkType.NORMAL;
            else if (talk_name == "heart") talk_type = ScenarioSerifWindow.eTalkType.IMAGE;
            else if (talk_name == "angry") talk_type = ScenarioSerifWindow.eTalkType.SCREAM;
            else if (talk_name == "full") talk_type = ScenarioSerifWindow.eTalkType.FULL_SCREEN;
        }
        return talk_type;
    }

    /// <summary>
    /// Returns false on an empty path, a failed prefab load, or a prefab without a
    /// "Center/Character" sprite; that last case also tears down via RemoveImage. On success the
    /// character is left hidden until SetActive(true).
    /// </summary>
    public bool LoadImage(GameObject serif_parent, Camera character_camera, Camera serif_camera, Vector2 position, float scale, bool is_up_view, float rotation = 0.0f, string load_prefab_path = null, bool reverse = false, eFaceId _faceStatus = eFaceId.NORMAL)
    {
        if (String.IsNullOrEmpty(load_prefab_path)) return false;
        m_is_up_view = is_up_view;
        m_reverse = reverse;

        m_transform_object = Common.ComponentFindChild<Transform>(gameObject, "TransformObject");
        m_character_camera = character_camera;

        if (load_prefab_path != null)
        {
            GameObject load_prefab = ScenarioViewer.Load<GameObject>(load_prefab_path); ;
            if (load_prefab == null)
            {
                return false;
            }

            GameObject attach = null;
            // The up view attaches the prefab to a different anchor node.
            if (m_is_up_view)
            {
                attach = Common.GoFindChild(gameObject, "TransformObject/Anim/AnimTransform/AttachUp");
            }
            else
            {
                attach = Common.GoFindChild(gameObject, "TransformObject/Anim/AnimTransform/Attach");
            }

            Debug.Log("load_prefab : " + load_prefab.name);
            m_character_prefab = GameObject.Instantiate(load_prefab) as GameObject;
            OKUtility.SetParent(m_character_prefab.transform, attach.transform);

            Animator animator = m_character_prefab.GetComponent<Animator>();
            // The prefab's own Animator is switched off; animations run on the Animator under
            // "TransformObject/Anim" found later.
            if (animator != null) animator.enabled = false;

            m_character_prefab.SetActive(true);
        }

        string shader_name = "Unlit/Transparent Colored";
        Shader shader = Shader.Find(shader_name);

        if (m_character_prefab != null)
        {
            m_character_sprite = Common.ComponentFindChild<SpriteRenderer>(m_character_prefab, "Center/Character");
            if (m_character_sprite != null)
            {
                if (shader != null)
                {
                    m_character_sprite.material.shader = shader;
                }
            }
            else
            {
                RemoveImage();
                return false;
            }

            // The body starts fully transparent black, so nothing shows until a color tween raises
            // its alpha.
            m_curr_color = new Color(0.0f, 0.0f, 0.0f, 0.0f);
            m_character_sprite.color = m_curr_color;

            m_face_lists.Clear();
            CreateFaceSpriteList(shader);
            // With face alpha 1 there is no crossfade, and ForceSetFace gives the face alpha 1 *
            // m_curr_color.a = 0, so the face stays invisible with the body.
            m_curr_face_alpha = 1.0f;
            ForceSetFace(_faceStatus, Color.white);

            SetPosition(position);
            SetScale(scale);
            SetRotation(rotation);
        }

        // Start and target are equal, so a pending scale tween leaves the scale unchanged.
        m_start_scale = scale;
        m_target_scale = scale;

        // The move endpoints are reset to zero, not to the loaded position. m_target_move_time is
        // still 0 at this point, so UpdatePosition treats movement as finished and never lerps
        // toward zero.
        position = Vector3.zero;
        m_start_move_position = position;
        m_target_move_position = position;
        m_e_chara_status = eCharaStatus.IDLE;

        m_animator = Common.ComponentFindChild<Animator>(gameObject, "TransformObject/Anim");
        m_anim_playing = false;
        m_anim_time = 0.0f;

        // Without a serif parent no window or emotion icon is created, and every talk method then
        // does nothing.
        if (serif_parent != null)
        {
            ScenarioSerifWindow prefab = Resources.Load<ScenarioSerifWindow>("Ui/Scenario/Prefab/SerifFrame");
            m_serif_window = Instantiate(prefab) as ScenarioSerifWindow;

            Common.GoSetParent(m_serif_window.gameObject, serif_parent);

            // Falls back to "Center/Face" when the prefab has no FacePivot node.
            Transform tfface_pivot = Common.ComponentFindChild<Transform>(m_character_prefab, "Center/Face/FacePivot");
            if (tfface_pivot == null)
            {
                tfface_pivot = Common.ComponentFindChild<Transform>(m_character_prefab, "Center/Face");
            }

            if (serif_camera != null)
            {
                // Angle brackets in the name become square brackets; for example "<A>" becomes
                // "[A]".
                m_serif_window.Init(m_name.Replace('<', '[').Replace('>', ']'), serif_camera, tfface_pivot, m_character_camera, m_e_talk_type);

                // Negating the pivot's x scale when reversed cancels the mirror SetScale applies
                // to TransformObject for the pivot's children: -1 * -1 = 1.
                Vector3 scale_vector = tfface_pivot.localScale;
                scale_vector.x = m_reverse ? -scale_vector.x : scale_vector.x;
                tfface_pivot.localScale = scale_vector;

                // Only created with a serif camera; otherwise m_animator_emo stays null and
                // PlayEmotion returns early.
                Animator animeParent = ScenarioViewer.Load<Animator>("Emotion/ScenarioEmotion/Prefab/ScenarioEmotionIcon");
                m_animator_emo = Instantiate(animeParent) as Animator;
                Common.GoSetParent(m_animator_emo.gameObject, Common.GoFindChild(m_character_prefab, "Center/Face/FacePivot"));
                m_animator_emo.gameObject.SetActive(true);
            }
        }

        Active(false);

        return true;
    }

    public bool IsHaveImage()
    {
        return m_character_prefab != null;
    }

    /// <summary>
    /// Destroys the prefab and window and empties the face list. After this, IsHaveImage is false
    /// and the prefab-guarded methods do nothing.
    /// </summary>
    public void RemoveImage()
    {
        if (m_character_prefab != null)
        {
            Destroy(m_character_prefab);
            m_character_prefab = null;
        }
        if (m_serif_window != null)
        {
            Destroy(m_serif_window);
            m_serif_window = null;
        }

        m_face_lists.Clear();
    }

    private ScenarioSerifWindow.eTalkType GetSerifType()
    {
        return m_e_talk_type;
    }

    /// <summary>
    /// Returns the current face sprite's pivot, which Unity gives in pixels, or zero when no face
    /// is shown.
    /// </summary>
    public Vector2 GetCurrentFacePivot()
    {
        if (m_curr_face_sprite == null) return Vector2.zero;

        return m_curr_face_sprite.sprite.pivot;
    }

    /// <summary>
    /// 汗とか
    /// </summary>
    public void PlayEmotion(int emo_id)
    {
        if (m_animator_emo == null) return;

        // emo_id is zero-padded to two digits: 3 plays "emo_03", while 123 plays "emo_123".
        m_animator_emo.Play("emo_" + emo_id.ToString("D2"), 0, 0.0f);
    }


    /// <summary>
    /// Registers each face whose sprite exists in the prefab. HAPPY has no path here, so SetFace
    /// for HAPPY finds nothing and returns.
    /// </summary>
    private void CreateFaceSpriteList(Shader shader)
    {
        if (m_character_prefab == null) return;

        SpriteRenderer sprite = GetFaceSprite("Center/Face/Normal/Sprite", shader);
        if (sprite != null)
        {
            eFaceId id = eFaceId.NORMAL;
            m_face_lists.Add(new Face(id, sprite));
        }

        sprite = GetFaceSprite("Center/Face/Enjoy/Sprite", shader);
        if (sprite != null)
        {
            eFaceId id = eFaceId.ENJOY;
            m_face_lists.Add(new Face(id, sprite));
        }

        sprite = GetFaceSprite("Center/Face/Angry/Sprite", shader);
        if (sprite != null)
        {
            eFaceId id = eFaceId.ANGRY;
            m_face_lists.Add(new Face(id, sprite));
        }

        sprite = GetFaceSprite("Center/Face/Worry/Sprite", shader);
        if (sprite != null)
        {
            eFaceId id = eFaceId.WORRY;
            m_face_lists.Add(new Face(id, sprite));
        }

        sprite = GetFaceSprite("Center/Face/Smile/Sprite", shader);
        if (sprite != null)
        {
            eFaceId id = eFaceId.SMILE;
            m_face_lists.Add(new Face(id, sprite));
        }

        sprite = GetFaceSprite("Center/Face/Surprise/Sprite", shader);
        if (sprite != null)
        {
            eFaceId id = eFaceId.SURPRISE;
            m_face_lists.Add(new Face(id, sprite));
        }

        sprite = GetFaceSprite("Center/Face/Enjoy02/Sprite", shader);
        if (sprite != null)
        {
            eFaceId id = eFaceId.ENJOY02;
            m_face_lists.Add(new Face(id, sprite));
        }

        sprite = GetFaceSprite("Center/Face/Smile02/Sprite", shader);
        if (sprite != null)
        {
            eFaceId id = eFaceId.SMILE02;
            m_face_lists.Add(new Face(id, sprite));
        }

        // Each face's parent node is enabled while the sprite itself stays hidden; ForceSetFace
        // and SetFace enable single sprites later.
        foreach (Face data in m_face_lists)
        {
            data.sprite.transform.parent.gameObject.SetActive(true);
            data.sprite.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Found sprites start transparent and inactive so that they show only through the face logic.
    /// </summary>
    private SpriteRenderer GetFaceSprite(string object_path, Shader shader)
    {
        SpriteRenderer sprite = Common.ComponentFindChild<SpriteRenderer>(m_character_prefab, object_path);
        if (sprite != null)
        {
            sprite.material.shader = shader;
            sprite.color = new Color(0.0f, 0.0f, 0.0f, 0.0f);
            sprite.gameObject.SetActive(false);
        }
        return sprite;
    }

    /// <summary>
    /// Faces sort one above the body so they draw on top of it. Before a body exists this returns
    /// without updating m_priority.
    /// </summary>
    public void SetPriority(int priority)
    {
        if (m_character_sprite == null) return;
        foreach (Face face in m_face_lists)
        {
            face.sprite.sortingOrder = (priority + 1);
        }
        m_character_sprite.sortingOrder = priority;
        m_priority = priority;
    }

    public int GetPriority()
    {
        return m_priority;
    }

    /// <summary>
    /// Switches faces instantly, without a crossfade. An id missing from the list leaves all face
    /// state unchanged.
    /// </summary>
    private void ForceSetFace(eFaceId face_id, Color color)
    {
        if (m_character_prefab == null) return;

        Face face = m_face_lists.Find((data) => { return data.id == face_id; });
        if (face == null) return;
        face.sprite.color = color;

        face.sprite.color = new Color(color.r, color.g, color.b, m_curr_face_alpha * m_curr_color.a);
        face.sprite.gameObject.SetActive(true);

        m_curr_face_sprite = face.sprite;
        m_e_current_face = face_id;
        // Clears any pending crossfade target.
        m_next_face_sprite = null;
    }

    /// <summary>
    /// Unlike the public SetActive, this toggles the GameObject itself and also ends an open talk
    /// when hiding.
    /// </summary>
    private void Active(bool flag)
    {
        if (m_character_prefab == null) return;
        gameObject.SetActive(flag);

        if (!flag && m_serif_window != null && m_serif_window.IsTalking())
        {
            TalkEnd();
        }
    }

    private void SetPosition(Vector2 position)
    {
        if (m_character_prefab == null) return;
        
        m_transform_object.localPosition = position;
    }

    public void SetWorldPosition(Vector2 position)
    {
        if (m_character_prefab == null) return;

        // Keeps the current z so that only the on-screen x/y change.
        m_transform_object.position = new Vector3(position.x, position.y, m_transform_object.position.z);
    }

    private void SetScale(float scale)
    {
        if (m_character_prefab == null) return;
        // Mirroring affects x only; for example scale 0.8 with reverse set gives (-0.8, 0.8).
        m_transform_object.localScale = new Vector2(m_reverse ? -scale : scale, scale);
    }

    private void SetRotation(float rotation)
    {
        if (m_character_prefab == null) return;
        // カメラ設定が合ってなくてここではまだ制御できない
    }

    public bool IsFullScreenTalk()
    {
        return (m_e_talk_type == ScenarioSerifWindow.eTalkType.FULL_SCREEN);
    }

    public int GetIndex()
    {
        return m_index;
    }

    public string GetName()
    {
        return m_name;
    }

    /// <summary>
    /// Only stores the flag; the mirror appears at the next SetScale, which only UpdateScale calls
    /// after loading.
    /// </summary>
    public void Reverse(bool _flag)
    {
        if (m_character_prefab == null) return;
        m_reverse = _flag;
    }

    /// <summary>
    /// Fades the character to gray or to transparent. Hiding does not deactivate the GameObject; it
    /// only fades it out. A request matching the current state (hidden, or shown and not fading out)
    /// is ignored.
    /// </summary>
    public void SetActive(bool flag, float fade_time = 0.5f)
    {
        if (m_character_prefab == null)
        {
            return;
        }

        // Showing is skipped when the object is active and the target alpha is above 0. Hiding is
        // skipped when the object is inactive. Because hiding only fades, a hidden character stays
        // active with target alpha 0, so a later show still goes through.
        if (gameObject.activeSelf == flag && (!flag || m_target_color.a > 0.0f))
        {
            return;
        }

        if (flag)
        {
            // Shown characters settle at Color.gray, not white.
            SetTargetColor(Color.gray, fade_time);
            SetFace((int) m_e_current_face, fade_time);
            Active(true);
        }
        else
        {
            SetTargetColor(new Color(0.0f, 0.0f, 0.0f, 0.0f), fade_time);
            SetFace((int) m_e_current_face, fade_time);

            if (m_serif_window != null && m_serif_window.IsTalking())
            {
                TalkEnd();
            }
        }
    }

    /// <summary>
    /// Starts a crossfade to another face. A request for the current face or for a face missing
    /// from the list is ignored.
    /// </summary>
    public void SetFace(int face_id, float fade_time = 0.3f)
    {
        if (m_character_prefab == null) return;

        if ((eFaceId) face_id == m_e_current_face)
        {
            return;
        }

        Face face = m_face_lists.Find((data) => { return (int)data.id == face_id; });
        if (face == null) return;
        
        m_face_fade_time = fade_time;
        m_next_face_sprite = face.sprite;

        // Alpha 0 restarts the crossfade; UpdateFaceColor raises it back to 1.
        m_curr_face_alpha = 0.0f;

        m_next_face_sprite.gameObject.SetActive(true);

        m_e_current_face = (eFaceId) face_id;
    }

    /// <summary>
    /// Keeps the current local y and moves only along x.
    /// </summary>
    public void SetTargetPosition(float target_x, float target_time = 0.5f)
    {
        SetTargetPosition(new Vector2(target_x, m_transform_object.localPosition.y), target_time);
    }

    /// <summary>
    /// Sets the local position to the target for a moment to read its world x, then restores it.
    /// All of this happens inside one call, so no frame renders the jump.
    /// </summary>
    public void SetTargetPosition(Vector2 target_position, float target_time = 0.5f)
    {
        if (m_character_prefab == null) return;

        m_start_move_position = m_transform_object.localPosition;
        m_target_move_position = target_position;
        m_target_move_time = target_time;
        m_target_move_rate = 0.0f;

        // 会話ウィンドウの目標位置計算
        float world_position_x = m_transform_object.position.x;
        m_transform_object.localPosition = target_position;
        float target_world_position_x = m_transform_object.position.x;
        m_transform_object.localPosition = m_start_move_position;
        if (m_serif_window != null)
        {
            // The window moves in half the character's time; for example 0.5 s gives 0.25 s.
            m_serif_window.SetTargetPosition(target_time * 0.5f, world_position_x, target_world_position_x);
        }
    }

    public Vector3 GetWorldPosition()
    {
        return m_transform_object.position;
    }

    /// <summary>
    /// Converts a world target to local space by assigning position and reading localPosition back,
    /// then restores the start position.
    /// </summary>
    public void SetTargetPositionFromWorld(Vector2 target_position, float target_time = 0.5f)
    {
        if (m_character_prefab == null) return;

        m_start_move_position = m_transform_object.localPosition;
        float world_position_x = m_transform_object.position.x;
        m_transform_object.position = target_position;
        m_target_move_position = m_transform_object.localPosition;
        m_target_move_time = target_time;
        m_target_move_rate = 0.0f;
        
        // 会話ウィンドウの目標位置計算
        float target_world_position_x = m_transform_object.position.x;
        m_transform_object.localPosition = m_start_move_position;
        if (m_serif_window != null)
        {
            m_serif_window.SetTargetPosition(target_time * 0.5f, world_position_x, target_world_position_x);
        }
    }

    /// <summary>
    /// Removes the mirror sign from the current x scale; a reversed x of -0.8 yields a start of
    /// 0.8.
    /// </summary>
    public void SetTargetScale(float target_scale, float target_time = 0.5f)
    {
        if (m_character_prefab == null) return;

        m_start_scale = m_transform_object.localScale.x * (m_reverse ? -1 : 1);
        m_target_scale = target_scale;
        m_target_scale_time = target_time;
        m_target_scale_rate = 0.0f;
    }

    /// <summary>
    /// Restarts the tween from the current color. With the default time 0, deltaTime / 0 is
    /// +infinity, so the next update completes it.
    /// </summary>
    public void SetTargetColor(Color color, float target_time = 0.0f)
    {
        if (m_character_prefab == null) return;

        m_curr_color_rate = 0.0f;
        m_target_color = color;
        m_target_color_time = target_time;
        m_start_color = m_curr_color;
    }

    public void TalkStart(string text)
    {
        if (m_serif_window == null) return;

        m_serif_window.SetWindowSize(text);
        m_serif_window.Active(true, false);
    }

    public void TalkEnd()
    {
        if (m_serif_window != null && m_serif_window.IsTalking())
        {
            m_serif_window.ActivePeriod(false);
            m_serif_window.Active(false, false);
        }
    }

    // タップはマストなので会話ウィンドウ側に任せている
    public bool IsActivePeriod()
    {
        if (m_serif_window != null) return m_serif_window.IsActivePeriod();

        return false;
    }

    public void ActiveSerifPeriod(bool flag)
    {
        if (m_serif_window == null) return;

        m_serif_window.ActivePeriod(flag);
    }

    public void SetText(string text)
    {
        if (m_serif_window == null) return;
        m_serif_window.SetText(text);
    }

    /// <summary>
    /// Without a body the viewer removes this at once. Otherwise the window closes, the body fades
    /// to transparent, and UpdateCharacterColor finishes the removal when the fade ends.
    /// </summary>
    public void RemoveCharacter(float fade_time = 0.2f)
    {
        if (m_character_prefab == null)
        {
            if (m_parent_viewer != null)
            {
                m_parent_viewer.RemoveCharacter(this);
            }
            return;
        }

        if (m_serif_window != null)
        {
            m_serif_window.Close();
            m_serif_window = null;
        }

        m_e_chara_status = eCharaStatus.REMOVE;
        SetTargetColor(new Color(0.0f, 0.0f, 0.0f, 0.0f), fade_time);
        m_index = -99;
        m_name = string.Empty;
    }

    /// <summary>
    /// Snaps straight to gray without a tween. Gray has alpha 1, so the face alphas keep their
    /// values; a running color tween is not cancelled and continues from its own rate.
    /// </summary>
    public void StepBack()
    {
        if (m_character_prefab == null) return;

        m_curr_color = Color.gray;
        m_character_sprite.color = Color.gray;

        if (m_curr_face_sprite != null) m_curr_face_sprite.color = new Color(m_curr_color.r, m_curr_color.g, m_curr_color.b, m_curr_face_sprite.color.a * m_curr_color.a);
        if (m_next_face_sprite != null) m_next_face_sprite.color = new Color(m_curr_color.r, m_curr_color.g, m_curr_color.b, m_next_face_sprite.color.a * m_curr_color.a);

        if (m_serif_window != null)
        {
            m_serif_window.StepBack();
        }
    }

    /// <summary>
    /// Looping plays "&lt;name&gt;_loop" for time seconds, or indefinitely when time &lt;= 0.
    /// Non-looping plays the clip a count of times truncated from time; for example 2.7 plays it
    /// twice.
    /// </summary>
    public void PlayAnim(string anim_name, float time, bool is_loop)
    {
        if (m_animator != null)
        {
            m_anim_loop = is_loop;
            if (m_anim_loop)
            {
                m_playing_anim = anim_name + "_loop";
                if (time <= 0)
                {
                    m_anim_infinit = true;
                }

                m_anim_time = time;
            }
            else
            {
                m_anim_count = (int) time;
                m_playing_anim = anim_name;
            }

            m_animator.Play(m_playing_anim, 0, 0.0f);
            m_anim_playing = true;
        }
    }

    /// <summary>
    /// Returns the animator to "idle" and clears the playback state, even when there is no
    /// animator.
    /// </summary>
    public void StopAnim()
    {
        if (m_animator != null)
        {
            m_animator.Play("idle");
        }

        m_anim_infinit = false;
        m_anim_time = 0.0f;
        m_anim_playing = false;
        m_playing_anim = string.Empty;
    }

    /// <summary>
    /// Each updater runs every frame with no short-circuit, so all tweens advance together. The
    /// result is true only when every one reports finished, and it is also true when there is no
    /// body.
    /// </summary>
    public bool CharacterUpdate(float _deltaTime)
    {
        if (m_character_prefab == null) return true;
        bool is_finish = true;

        if (!UpdateCharacterColor(_deltaTime))
        {
            is_finish = false;
        }
        if (!UpdateFaceColor(_deltaTime))
        {
            is_finish = false;
        }
        if (!UpdatePosition(_deltaTime))
        {
            is_finish = false;
        }
        if (!UpdateScale(_deltaTime))
        {
            is_finish = false;
        }
        if (!UpdateAnimTime(_deltaTime))
        {
            is_finish = false;
        }

        // The window is updated every frame, but its progress does not affect the result.
        UpdateSerifWindow(_deltaTime);

        return is_finish;
    }

    private void UpdateSerifWindow(float _deltaTime)
    {
        if (m_serif_window != null)
        {
            m_serif_window.UpdatePosition(_deltaTime);
            m_serif_window.UpdateTailRotation();
        }
    }

    private bool UpdatePosition(float _deltaTime)
    {
        // A zero, negative or NaN duration counts as no movement, so a freshly loaded character
        // never lerps.
        if (m_target_move_rate >= 1.0f || m_target_move_time <= 0.0f || Single.IsNaN(m_target_move_time))
        {
            return true;
        }
        float delta = 1.0f;
        delta = (_deltaTime / m_target_move_time);
        m_target_move_rate += delta;

        bool is_finish = false;
        if (m_target_move_rate >= 1.0f)
        {
            m_target_move_rate = 1.0f;
            is_finish = true;
        }

        SetPosition(Vector2.Lerp(m_start_move_position, m_target_move_position, m_curve.Evaluate(m_target_move_rate)));
        return is_finish;
    }

    /// <summary>
    /// Has no zero-time guard; with m_target_scale_time 0, deltaTime / 0 is +infinity and the tween
    /// finishes on its first step.
    /// </summary>
    private bool UpdateScale(float _deltaTime)
    {
        if (m_target_scale_rate >= 1.0f)
        {
            return true;
        }

        m_target_scale_rate += _deltaTime / m_target_scale_time;
        bool is_finish = false;

        if (m_target_scale_rate >= 1.0f)
        {
            m_target_scale_rate = 1.0f;
            is_finish = true;
        }

        SetScale(Mathf.Lerp(m_start_scale, m_target_scale, m_curve.Evaluate(m_target_scale_rate)));
        return is_finish;
    }

    private bool UpdateCharacterColor(float _deltaTime)
    {
        if (m_character_sprite == null) return true;
        if (m_curr_color_rate >= 1.0f)
        {
            return true;
        }

        bool is_finish = false;

        // A NaN duration falls back to a step of 1, which finishes the tween at once. With time
        // 0.5 and deltaTime 0.1, each frame adds 0.2, so the tween ends after 5 frames.
        float alpha = 1.0f;
        // NaNだとそもそもfalseすら返ってくるーーー！？ｗ＿＿
        if (!Single.IsNaN(m_target_color_time))
        {
            alpha = (_deltaTime / m_target_color_time);
        }
        m_curr_color_rate += alpha;

        if (m_curr_color_rate >= 1.0f)
        {
            m_curr_color_rate = 1.0f;
            is_finish = true;
        }

        Color new_color = Color.Lerp(m_start_color, m_target_color, m_curve.Evaluate(m_curr_color_rate));

        m_character_sprite.color = new_color;
        m_curr_color = new_color;

        // Faces take the body rgb, and their alpha is scaled by the body alpha, so fading the body
        // fades the faces with it.
        if (m_next_face_sprite != null) m_next_face_sprite.color = new Color(m_curr_color.r, m_curr_color.g, m_curr_color.b, (1.0f - m_curr_face_alpha) * m_curr_color.a);
        if (m_curr_face_sprite != null) m_curr_face_sprite.color = new Color(m_curr_color.r, m_curr_color.g, m_curr_color.b, m_curr_face_alpha * m_curr_color.a);

        // Removal waits for this fade to finish; the viewer removes this character, or, without a
        // viewer, it destroys itself.
        if (m_e_chara_status == eCharaStatus.REMOVE && is_finish)
        {
            if (m_parent_viewer != null)
            {
                m_parent_viewer.RemoveCharacter(this);
            }
            else
            {
                Destroy();
            }
        }

        return is_finish;
    }

    /// <summary>
    /// Advances a pending crossfade; for example a 0.3 s fade at deltaTime 0.1 ends after 3 frames.
    /// Both faces are scaled by the body alpha so that a hidden body hides them.
    /// </summary>
    private bool UpdateFaceColor(float _deltaTime)
    {
        if (m_next_face_sprite == null) return true;
        if (m_curr_face_alpha >= 1.0f) return true;

        float alpha = 1.0f;
        bool is_finish = false;
        // NaNだとそもそもfalseすら返ってくるーーー！？ｗ＿＿
        if (!Single.IsNaN(m_face_fade_time))
        {
            alpha = (_deltaTime / m_face_fade_time);
        }
        m_curr_face_alpha += alpha;

        if (m_curr_face_alpha >= 1.0f)
        {
            m_curr_face_alpha = 1.0f;
            is_finish = true;
        }

        if (m_curr_face_sprite != null) m_curr_face_sprite.color = new Color(m_curr_color.r, m_curr_color.g, m_curr_color.b, m_curve.Evaluate(1.0f - m_curr_face_alpha) * m_character_sprite.color.a);
        m_next_face_sprite.color = new Color(m_curr_color.r, m_curr_color.g, m_curr_color.b, m_curve.Evaluate(m_curr_face_alpha) * m_character_sprite.color.a);

        // At the end the old face is hidden and the incoming sprite becomes the current one.
        if (m_curr_face_alpha >= 1.0f)
        {
            if (m_curr_face_sprite != null) m_curr_face_sprite.gameObject.SetActive(false);
            m_curr_face_sprite = m_next_face_sprite;
            m_next_face_sprite = null;
            m_curr_face_sprite.gameObject.SetActive(true);
        }

        return is_finish;
    }

    /// <summary>
    /// Non-looping clips count finished plays on layer 0, where normalizedTime &gt;= 1 marks the
    /// end of one play, and restart from 0 until the count runs out. Looping clips count down
    /// seconds. Indefinite playback reports finished so that CharacterUpdate does not wait on it.
    /// </summary>
    private bool UpdateAnimTime(float _deltaTime)
    {
        if (!m_anim_playing || m_anim_infinit || m_animator == null)
        {
            return true;
        }

        if (!m_anim_loop)
        {
            AnimatorStateInfo state = m_animator.GetCurrentAnimatorStateInfo(0);
            if (state.IsName(m_playing_anim) && state.normalizedTime >= 1.0f)
            {
                m_anim_count--;
                if (m_anim_count <= 0)
                {
                    StopAnim();
                    return true;
                }

                m_animator.Play(m_playing_anim, 0, 0.0f);
            }
        }
        else
        {
            m_anim_time -= _deltaTime;
            if (m_anim_time <= 0.0f)
            {
                StopAnim();
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Destroys this controller's GameObject; UpdateCharacterColor calls it when there is no parent
    /// viewer.
    /// </summary>
    public void Destroy()
    {
        Destroy(gameObject);
    }
}
