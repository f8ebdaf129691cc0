/*
 * Runs a character illustration viewer. Init builds one reusable ScenarioCharaController and a
 * scrollable grid of buttons, first for a fixed NPC list and then for every unit in the server
 * cache, and wires up the face, rarity, zoom, centre, voice and list-jump controls. Choosing a
 * character goes from OnClickCharaButton to LoadCharacter, which clears the current image and
 * starts LoadImageCoroutine to build a resource path from the type, ID and rarity button. Update
 * only animates and drags the character once m_is_initialized and m_is_image_loaded are both true.
 * Loaded paths are collected in m_chara_image_lists and closed together once more than ten are
 * held.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using GameClass;
using System;

public class SceneCharaIllustCheck : AbstractUIManager
{
    bool m_is_initialized = false;
    /// <summary>
    /// Ties one list button to what it shows: unit_type 0 marks an NPC and 1 marks a player unit,
    /// and that value picks the voice call, the illustration path and whether rarity buttons are
    /// enabled.
    /// </summary>
    private class CharaData
    {
        public GameObject button;
        public int unit_type;
        public int unit_id;
        public string name;

        public CharaData(GameObject _button, int _unit_type, int _unit_id, string _name)
        {
            button = _button;
            unit_type = _unit_type;
            unit_id = _unit_id;
            name = _name;
        }
    }
    /// <summary>
    /// Holds all NPC entries first and all unit entries after them. OnClickUnitButton counts the
    /// leading type-0 entries, so it depends on this order.
    /// </summary>
    List<CharaData> m_charabutton_list;

    //--------------------
    CharaData m_current_chara_data;
    ScenarioCharaController m_current_character;
    /// <summary>
    /// Current zoom, kept between scale_min and scale_max by the slider mapping, and reapplied
    /// after each load and rarity switch.
    /// </summary>
    float m_curr_scale;
    float scale_min = 1.5f;
    float scale_max = 5.0f;

    /// <summary>
    /// Number of the next voice line to play. It runs from 1 to 60 and wraps back to 1 in
    /// PlayVoice.
    /// </summary>
    int m_curr_voice = 1;
    //--------------------

    private UISlider m_slider;

    /// <summary>
    /// While true, Update moves the character by the pointer's offset from m_start_mouce_pos,
    /// measured from m_start_world_pos.
    /// </summary>
    private bool m_is_chara_dragging;
    private Camera m_chara_camera;
    private Vector2 m_start_world_pos;

    private CharaIllustCheckScroll m_chara_scroll;
    private UILabel m_label_curr_name;
    private UILabel m_label_curr_rarity;
    private UILabel m_label_curr_face;

    /// <summary>
    /// Set only one frame after a successful load and cleared at the start of every load, so Update
    /// never touches a character whose image is missing or half loaded.
    /// </summary>
    private bool m_is_image_loaded = false;

    private ScenarioCharaController.eFaceId m_curr_face_id = ScenarioCharaController.eFaceId.NORMAL;

    /// <summary>
    /// Resource paths loaded so far, without duplicates. LoadCharacter closes every one of them
    /// through ScenarioViewer once the count goes above ten.
    /// </summary>
    private List<string> m_chara_image_lists;
    
    [SerializeField]
    private WeaponParams[] m_weapons;
    int m_current_unit_id = 0;
    int m_current_unit_type = 0;

    Vector3 m_start_mouce_pos;


    UIButton m_default_rarity_button;
    UIButton[] m_rarity_buttons;

    /// <summary>
    /// Puts the drag state and the zoom into a known state before Init runs.
    /// </summary>
    void Awake()
    {
        m_is_initialized = false;

        m_is_chara_dragging = false;

        m_curr_scale = scale_min;
    }

    protected override void Start()
    {
        base.Start();

    }

    /// <summary>
    /// Init runs from this base-class hook, not from Start, so the whole UI is wired inside
    /// LoadWait.
    /// </summary>
    protected override void LoadWait()
    {
        base.LoadWait();

        Init();
    }

    /// <summary>
    /// Resets the voice counter and its label, finds the entry whose button was clicked, resets
    /// zoom, face and labels, and loads the character using the default rarity button. If no entry
    /// matches, it returns after the voice reset and nothing is loaded.
    /// </summary>
    public void OnClickCharaButton(UIButton clicked)
    {
        m_curr_voice = 1;
        Common.GoSetLabelText(Common.GoFindChild(gameObject, "CameraRoot_Characters/Camera(00)Main/Panel(10)UI/CharaVoice/Label"), "Voice : " + m_curr_voice.ToString("D4"));
        // Matches by GameObject reference, so two entries with the same ID still resolve to their
        // own buttons.
        m_current_chara_data = m_charabutton_list.Find((CharaData data) => { return data.button == clicked.gameObject; });
        if (m_current_chara_data == null)
        {
            return;
        }

        // パラメータ初期化
        m_slider.value = 0f;
        m_slider.ForceUpdate();
        m_curr_scale = scale_min;
        m_label_curr_face.text = "普通";
        m_curr_face_id = ScenarioCharaController.eFaceId.NORMAL;

        m_current_unit_id = m_current_chara_data.unit_id;
        m_current_unit_type = m_current_chara_data.unit_type;
        m_label_curr_name.text = m_current_chara_data.name;

        // Only units (type 1) have rarity variants, so the rarity buttons are disabled for NPCs.
        EnableRarityButton(m_current_unit_type == 1);

        // Passing Button_1 means its Num_01 label decides which rarity variant is loaded first.
        LoadCharacter(m_current_unit_type, m_current_unit_id, m_default_rarity_button);
    }

    /// <summary>
    /// Sets or clears the drag flag. The starting character position and pointer world position are
    /// captured only when a drag begins and an image is present. Update then turns later pointer
    /// moves into a target position.
    /// </summary>
    public void OnCharaDragging(bool flag)
    {
        m_is_chara_dragging = flag;

        // Without an image, the flag is still set but no start points are recorded.
        if( m_current_character.IsHaveImage() == true )
        {
            if( flag == true )
            {
                m_start_world_pos = m_current_character.GetWorldPosition();
                m_start_mouce_pos = m_chara_camera.ScreenToWorldPoint( Input.mousePosition );
                m_is_chara_dragging = true;
            }
        }
    }

    /// <summary>
    /// Returns the text of the button's Label_01, or an empty string if there is none. It is shown
    /// as the current face name.
    /// </summary>
    string GetFaceButtonLabel(GameObject button_object)
    {
        UILabel label = Common.ComponentFindChild<UILabel>(button_object, "Label_01");
        if (label == null)
        {
            return string.Empty;
        }
        return label.text;
    }
    /// <summary>
    /// Returns the button's Label_01 text wrapped in an NGUI colour tag built from the label's
    /// colour. For example, colour (1, 0.5, 0) becomes bytes 255, 127, 0 and gives
    /// "[FF7F00]text[-]", because 0.5 × 255 = 127.5 is truncated by the cast.
    /// </summary>
    string GetRarityLabel(UIButton button_object)
    {
        UILabel label = Common.ComponentFindChild<UILabel>(button_object.gameObject, "Label_01");
        if (label == null)
        {
            return string.Empty;
        }
        Color color = label.color;
        byte[] color_byte = new byte[] { (byte)(color.r * 255), (byte)(color.g * 255), (byte)(color.b * 255) };
        // BitConverter joins the bytes as "FF-7F-00". Removing the dashes gives the six hex digits
        // that the tag expects.
        return "[" + BitConverter.ToString(color_byte).Replace("-", string.Empty) + "]" + label.text + "[-]";
    }

    /// <summary>
    /// Builds the whole screen in one pass: character object, face buttons, rarity buttons,
    /// character list, zoom slider, drag handler, labels, and the centre, voice and jump buttons.
    /// m_is_initialized is set only at the very end, so Update does nothing until this has
    /// finished.
    /// </summary>
    void Init()
    {
        m_is_image_loaded = false;
        GameObject attach = Common.GoFindChild(gameObject, "CameraRoot_Characters/Camera(99)_CharacterStand/CharaAttach");

        // The character object is created only once and then reused. Each later load only swaps
        // its image.
        if( m_current_character == null )
        {
            ScenarioCharaController prefab = Resources.Load<ScenarioCharaController>("Ui/Scenario/Prefab/ScenarioCharaObject");
            m_current_character = Instantiate<ScenarioCharaController>(prefab);
            m_current_character.Init(null, 0, "てすと", "てすと");
            
            Common.GoSetParent(m_current_character.gameObject, attach);
        }

        // Both lists are rebuilt here. Button entries from an earlier Init are dropped from the
        // list, while the character object is kept.
        m_chara_image_lists = new List<string>();

        m_current_chara_data = null;
        m_charabutton_list = new List<CharaData>();
        HeaderMenuController.instance.SetActive(false);

        //----------------------------------------------
        UIButton button = null;
        // Every face button handler follows one pattern: it shows the clicked button's own label
        // via UIButton.current, stores the face id so later loads keep it, and blends the face in
        // over 0.3 seconds.
        button = Common.ComponentFindChild<UIButton>( gameObject, "CameraRoot_Characters/Camera(00)Main/Panel(10)UI/FaceChange/Pivot/Button_Normal");
        button.onClick.Clear();
        button.onClick.Add(new EventDelegate(() =>
        {
            if (m_current_character != null)
            {
                m_label_curr_face.text = GetFaceButtonLabel(UIButton.current.gameObject);
                m_curr_face_id = ScenarioCharaController.eFaceId.NORMAL;
                m_current_character.SetFace((int)m_curr_face_id, 0.3f);
            }
        }));

        button = Common.ComponentFindChild<UIButton>(gameObject, "CameraRoot_Characters/Camera(00)Main/Panel(10)UI/FaceChange/Pivot/Button_Smile");
        button.onClick.Clear();
        button.onClick.Add(new EventDelegate(() =>
        {
            if (m_current_character != null)
            {
                m_label_curr_face.text = GetFaceButtonLabel(UIButton.current.gameObject);
                m_curr_face_id = ScenarioCharaController.eFaceId.SMILE;
                m_current_character.SetFace((int)m_curr_face_id, 0.3f);
            }
        }));

        button = Common.ComponentFindChild<UIButton>(gameObject, "CameraRoot_Characters/Camera(00)Main/Panel(10)UI/FaceChange/Pivot/Button_Angry");
        button.onClick.Clear();
        button.onClick.Add(new EventDelegate(() =>
        {
            if (m_current_character != null)
            {
                m_label_curr_face.text = GetFaceButtonLabel(UIButton.current.gameObject);
                m_curr_face_id = ScenarioCharaController.eFaceId.ANGRY;
                m_current_character.SetFace((int)m_curr_face_id, 0.3f);
            }
        }));

        button = Common.ComponentFindChild<UIButton>(gameObject, "CameraRoot_Characters/Camera(00)Main/Panel(10)UI/FaceChange/Pivot/Button_Worry");
        button.onClick.Clear();
        button.onClick.Add(new EventDelegate(() =>
        {
            if (m_current_character != null)
            {
                m_label_curr_face.text = GetFaceButtonLabel(UIButton.current.gameObject);
                m_curr_face_id = ScenarioCharaController.eFaceId.WORRY;
                m_current_character.SetFace((int)m_curr_face_id, 0.3f);
            }
        }));
        button = Common.ComponentFindChild<UIButton>(gameObject, "CameraRoot_Characters/Camera(00)Main/Panel(10)UI/FaceChange/Pivot/Button_Enjoy");
        button.onClick.Clear();
        button.onClick.Add(new EventDelegate(() =>
        {
            if (m_current_character != null)
            {
                m_label_curr_face.text = GetFaceButtonLabel(UIButton.current.gameObject);
                m_curr_face_id = ScenarioCharaController.eFaceId.ENJOY;
                m_current_character.SetFace((int)m_curr_face_id, 0.3f);
            }
        }));

        m_slider = Common.ComponentFindChild<UISlider>(gameObject, "CameraRoot_Characters/Camera(00)Main/Panel(10)UI/CharaZoom/Pivot/Slider");

        GameObject rarity_root = Common.GoFindChild(gameObject, "CameraRoot_Characters/Camera(00)Main/Panel(10)UI/RarityChange/Pivot");
        // Collects every UIButton under the rarity pivot. All of them share the same handler, and
        // each one's Num_01 label decides which rarity loads.
        m_rarity_buttons = rarity_root.GetComponentsInChildren<UIButton>();
        m_default_rarity_button = Common.ComponentFindChild<UIButton>(gameObject, "CameraRoot_Characters/Camera(00)Main/Panel(10)UI/RarityChange/Pivot/Button_1");
        foreach( UIButton rarity_button in m_rarity_buttons)
        {
            rarity_button.onClick.Clear();
            // Switching rarity keeps the character where it was. The position is read before the
            // reload and put back afterwards together with the current zoom.
            rarity_button.onClick.Add(new EventDelegate(() =>
            {
                if (m_current_chara_data != null)
                {
                    Vector3 pos = Vector3.zero;
                    if( m_current_character != null )
                    {
                        pos = m_current_character.GetWorldPosition();
                    }

                    // NPCs have no rarity variants, so only type-1 entries reload here.
                    if (m_current_chara_data.unit_type != 0)
                    {
                        LoadCharacter(m_current_chara_data.unit_type, m_current_chara_data.unit_id, UIButton.current);
                    }

                    // StartCoroutine runs LoadImageCoroutine up to its first yield right away, so
                    // LoadImage has already placed the new image at the origin. These calls move
                    // it back to the saved spot.
                    if( m_current_character != null )
                    {
                        m_current_character.SetWorldPosition(pos);
                        m_current_character.SetTargetPositionFromWorld(pos, 0.5f);
                        m_current_character.SetTargetScale(m_curr_scale, 0.5f);
                    }
                }
            }));
        }

        //----------------------------------------------
        GameObject chara_button = Common.GoFindChild(gameObject, "CameraRoot_Characters/Camera(00)Main/Panel(10)UI/CharacterList/Pivot/ScrollView/Grid/Content");
        UIGrid grid = Common.ComponentFindChild<UIGrid>(gameObject, "CameraRoot_Characters/Camera(00)Main/Panel(10)UI/CharacterList/Pivot/ScrollView/Grid");
        // The list entry in the scene acts only as a template. It is hidden, and each button below
        // is an active clone of it.
        chara_button.SetActive(false);

        //NPCボタン作成
        m_charabutton_list.Add(new CharaData(null, 0, 1, "ティア"));
        m_charabutton_list.Add(new CharaData(null, 0, 2, "アリシア(光)"));
        m_charabutton_list.Add(new CharaData(null, 0, 10, "アリシア(闇)"));
        m_charabutton_list.Add(new CharaData(null, 0, 3, "ドラクシャ(光)"));
        m_charabutton_list.Add(new CharaData(null, 0, 4, "ドラクシャ(闇)"));
        m_charabutton_list.Add(new CharaData(null, 0, 5, "アルベルト"));
        m_charabutton_list.Add(new CharaData(null, 0, 6, "ディバイ"));
        m_charabutton_list.Add(new CharaData(null, 0, 7, "メルギル"));
        m_charabutton_list.Add(new CharaData(null, 0, 8, "シマーダ"));

        m_charabutton_list.Add(new CharaData(null, 0, 500, "ハミィ"));
        m_charabutton_list.Add(new CharaData(null, 0, 501, "トミィ"));
        m_charabutton_list.Add(new CharaData(null, 0, 502, "ビビアン"));

        m_charabutton_list.Add(new CharaData(null, 0, 9, "知らん"));
        m_charabutton_list.Add(new CharaData(null, 0, 10, "知らん"));
        m_charabutton_list.Add(new CharaData(null, 0, 11, "知らん"));
        m_charabutton_list.Add(new CharaData(null, 0, 12, "知らん"));
        m_charabutton_list.Add(new CharaData(null, 0, 13, "知らん"));

        m_charabutton_list.Add(new CharaData(null, 0, 1000, "知らん"));
        m_charabutton_list.Add(new CharaData(null, 0, 1001, "知らん"));
        m_charabutton_list.Add(new CharaData(null, 0, 1002, "知らん"));
        m_charabutton_list.Add(new CharaData(null, 0, 1003, "知らん"));

        m_charabutton_list.Add(new CharaData(null, 0, 2001, "知らん"));
        m_charabutton_list.Add(new CharaData(null, 0, 2002, "知らん"));
        m_charabutton_list.Add(new CharaData(null, 0, 2003, "知らん"));
        m_charabutton_list.Add(new CharaData(null, 0, 2004, "知らん"));
        
        // Each NPC entry gets a cloned button here, with a label showing the zero-padded ID and
        // the name. The clone is stored back into the entry so OnClickCharaButton can find it.
        foreach (CharaData data in m_charabutton_list)
        {
            GameObject instance = (GameObject)GameObject.Instantiate(chara_button);
            UILabel label = Common.ComponentFindChild<UILabel>(instance, "Label_01");
            label.text = "NPC ID:" + data.unit_id.ToString("D4") + "\n" + data.name;
            Common.GoSetParent(instance, grid.gameObject);
            // The name is type_id, for example "0_0012". The alphabetic sort below then puts every
            // NPC ("0_") before every unit ("1_") and orders each group by its zero-padded ID.
            instance.name = data.unit_type.ToString()+"_"+ data.unit_id.ToString("D4");
            data.button = instance;
            UIButton button_component = instance.GetComponent<UIButton>();
            button_component.onClick.Clear();
            // button_component is declared inside the loop, so each closure captures its own
            // button.
            button_component.onClick.Add(new EventDelegate(() =>
            {
                OnClickCharaButton(button_component);
            }));
            instance.SetActive(true);
        }

        //ユニットボタン作成
        foreach( UserUnit unit in ServerCache.cacheGameData.userUnits )
        {
            GameObject instance = (GameObject)GameObject.Instantiate(chara_button);
            UILabel label = Common.ComponentFindChild<UILabel>(instance, "Label_01");
            label.text = "UNIT ID:" + unit.unit_id.ToString("D4") + "\n" + unit.name;
            Common.GoSetParent(instance,grid.gameObject);
            instance.name = unit.unit_id.ToString("D4");
            // This second assignment replaces the name set on the line above, which gives units
            // the same "1_" prefix used by the sort.
            instance.name = 1 + "_" + unit.unit_id.ToString("D4");
            UIButton button_component = instance.GetComponent<UIButton>();
            button_component.onClick.Clear();
            button_component.onClick.Add(new EventDelegate(() =>
            {
                OnClickCharaButton(button_component);
            }));
            instance.SetActive(true);
            // Unit entries are added after every NPC entry, which keeps the order that
            // OnClickUnitButton relies on.
            m_charabutton_list.Add(new CharaData(instance,1,unit.unit_id,unit.name));
        }
        // Sorting by name turns the insertion order into the type-then-ID order described above.
        grid.sorting = UIGrid.Sorting.Alphabetic;
        grid.Reposition();

        m_chara_camera = Common.ComponentFindChild<Camera>(gameObject, "CameraRoot_Characters/Camera(99)_CharacterStand");
        // Maps the slider from 0 to 1 onto the zoom range. If no character exists, the slider is
        // forced back to 0.
        m_slider.onChange.Add(new EventDelegate(() =>
        {
            if (m_current_character == null)
            {
                m_slider.value = 0f;
                m_slider.ForceUpdate();
                return;
            }
            float value = m_slider.value;
            // Example: a value of 0.5 gives 1.5 + 3.5 × 0.5 = 3.25, and a value of 1 gives 5.0.
            m_curr_scale = scale_min + (scale_max - scale_min) * value;
            m_current_character.SetTargetScale(m_curr_scale, 0.5f);
        }));

        //-----------
        GameObject drag_event_object = Common.GoFindChild(gameObject, "CameraRoot_Characters/Camera(00)Main/Panel(10)UI/CharacterDrag/Button");
        // The drag handler is added at runtime to the drag button and given this scene through
        // Init.
        m_chara_scroll = drag_event_object.AddComponent<CharaIllustCheckScroll>();
        m_chara_scroll.Init(this);

        m_is_chara_dragging = false;

        m_label_curr_name = Common.ComponentFindChild<UILabel>( gameObject, "CameraRoot_Characters/Camera(00)Main/Panel(10)UI/CharaParam/Pivot/Label_01_Name");
        m_label_curr_face = Common.ComponentFindChild<UILabel>(gameObject, "CameraRoot_Characters/Camera(00)Main/Panel(10)UI/CharaParam/Pivot/Label_01_Face");
        m_label_curr_rarity = Common.ComponentFindChild<UILabel>(gameObject, "CameraRoot_Characters/Camera(00)Main/Panel(10)UI/CharaParam/Pivot/Label_01_Rare");

        UIButton center_button = Common.ComponentFindChild<UIButton>( gameObject, "CameraRoot_Characters/Camera(00)Main/Panel(10)UI/CharaCenter/Pivot/Button_Center");
        // Re-centres the character and resets the zoom to its minimum.
        center_button.onClick.Add(new EventDelegate(() =>
        {
            PositionReset();
        }));

        m_curr_voice = 1;
        UIButton voice_button = Common.ComponentFindChild<UIButton>(gameObject, "CameraRoot_Characters/Camera(00)Main/Panel(10)UI/CharaVoice/Pivot/Button_Center");
        voice_button.onClick.Clear();
        voice_button.onClick.Add(new EventDelegate(() =>
        {
            if (m_current_character != null)
            {
                PlayVoice();
            }
        }));
        Common.GoSetLabelText(Common.GoFindChild(gameObject, "CameraRoot_Characters/Camera(00)Main/Panel(10)UI/CharaVoice/Label"), "Voice : " + m_curr_voice.ToString("D4"));

        UIButton unit_jump_button = Common.ComponentFindChild<UIButton>(gameObject, "CameraRoot_Characters/Camera(00)Main/Panel(10)UI/ButtonListJump/Pivot/Button_Unit");
        unit_jump_button.onClick.Clear();
        unit_jump_button.onClick.Add(new EventDelegate(() =>
        {
            OnClickUnitButton();
        }));
        UIButton npc_jump_button = Common.ComponentFindChild<UIButton>(gameObject, "CameraRoot_Characters/Camera(00)Main/Panel(10)UI/ButtonListJump/Pivot/Button_Npc");
        npc_jump_button.onClick.Clear();
        npc_jump_button.onClick.Add(new EventDelegate(() =>
        {
            // A scroll-bar value of 0 is the top of the list, where the NPC buttons sit after
            // sorting.
            UIScrollBar scroll_bar =Common.ComponentFindChild<UIScrollBar>(gameObject, "CameraRoot_Characters/Camera(00)Main/Panel(10)UI/CharacterList/Pivot/ScrollBar");
            scroll_bar.value = 0;
        }));

        GlobalObject.Instance.soundManager.StopBGM(1);

        // From here on, Update may run its per-frame logic.
        m_is_initialized = true;
    }

    /// <summary>
    /// Plays voice m_curr_voice for the current entry through the NPC or the unit sound path,
    /// chosen by unit_type. It then shows the number it just played and moves to the next one.
    /// </summary>
    void PlayVoice()
    {
        if (m_current_chara_data == null)
        {
            return;
        }
        // The wrap happens before playback, so the numbers go 1 to 60 and the 61st press plays 1
        // again.
        if(m_curr_voice > 60)
        {
            m_curr_voice = 1;
        }
        if( m_current_chara_data.unit_type == 0 )
        {
            SoundUtil.PlayNpcVoiceById(m_current_chara_data.unit_id, m_curr_voice,true);
        }
        else
        {
            SoundUtil.PlayUnitVoiceById(m_current_chara_data.unit_id, m_curr_voice,true);
        }

        // The label shows the number just played, because the increment comes after it.
        Common.GoSetLabelText(Common.GoFindChild(gameObject, "CameraRoot_Characters/Camera(00)Main/Panel(10)UI/CharaVoice/Label"), "Voice : "+ m_curr_voice.ToString("D4"));
        m_curr_voice++;
    }

    /// <summary>
    /// Sets every rarity button to the same enabled state.
    /// </summary>
    void EnableRarityButton(bool flag)
    {
        foreach (UIButton rarity_button in m_rarity_buttons)
        {
            rarity_button.isEnabled = flag;
        }
    }

    /// <summary>
    /// Scrolls the list to where the unit buttons start. It counts the NPC entries at the front of
    /// the list and turns that row into a scroll-bar fraction of the full list height.
    /// </summary>
    void OnClickUnitButton()
    {
        int count = 0;
        // Counting stops at the first non-NPC entry. With the fixed list above this gives 25,
        // since duplicate IDs are counted too.
        foreach( CharaData data in m_charabutton_list )
        {
            if( data.unit_type == 0 )
            {
                count++;
            }
            else
            {
                break;
            }
        }

        UIGrid grid = Common.ComponentFindChild<UIGrid>(gameObject, "CameraRoot_Characters/Camera(00)Main/Panel(10)UI/CharacterList/Pivot/ScrollView/Grid");
        UISprite sprite =Common.ComponentFindChild<UISprite>(gameObject, "CameraRoot_Characters/Camera(00)Main/Panel(10)UI/CharacterList/Pivot/ScrollView/Grid/Content/Sprite");
        // Example: with cellHeight 100, a sprite height of 90 and count 25, pos_y = 100 × 26 + 50
        // + 10 = 2660.
        float pos_y = (grid.cellHeight * (count + 1)) + (grid.cellHeight * 0.5f) + (grid.cellHeight - sprite.height);
        // Assumes every entry occupies one cell. With 25 NPCs and 15 units, max_height = 4000, so
        // the scroll value is 2660 / 4000 = 0.665.
        float max_height = grid.cellHeight * m_charabutton_list.Count;
        UIScrollBar scroll_bar = Common.ComponentFindChild<UIScrollBar>(gameObject, "CameraRoot_Characters/Camera(00)Main/Panel(10)UI/CharacterList/Pivot/ScrollBar");
        scroll_bar.value = pos_y / max_height;


    }

    /// <summary>
    /// Each frame, once ready, advances the character's animation and, during a drag, moves it
    /// toward the start position plus the pointer's world-space offset.
    /// </summary>
    protected override void Update()
    {
        base.Update();

        // After both checks pass, m_current_character exists, because Init creates it before
        // setting m_is_initialized.
        if (m_is_initialized == false)
        {
            return;
        }

        if( m_is_image_loaded == false )
        {
            return;
        }

        if( m_current_character.IsHaveImage() == true )
        {
            m_current_character.CharacterUpdate(Time.deltaTime);

            if( m_is_chara_dragging == true )
            {
                if( m_chara_scroll != null )
                {
                    Vector3 current_mouse_pos = m_chara_camera.ScreenToWorldPoint(Input.mousePosition);
                    Vector3 delta = current_mouse_pos - m_start_mouce_pos;
                    // The target is always measured from the positions captured when the drag
                    // began, not from the last frame, so the offset does not build up. The 0.3
                    // second blend smooths the movement.
                    m_current_character.SetTargetPositionFromWorld(new Vector2(m_start_world_pos.x + delta.x, m_start_world_pos.y + delta.y), 0.3f);
                }
            }

        }

    }

    /// <summary>
    /// Smoothly moves the character back to the origin at minimum zoom and puts the slider back to
    /// 0 to match.
    /// </summary>
    void PositionReset()
    {
        if (m_current_character != null)
        {
            m_current_character.SetTargetScale(scale_min, 0.5f);
            m_current_character.SetTargetPosition(new Vector2(0f, 0f), 0.5f);
            m_slider.value = 0f;
            m_slider.ForceUpdate();
        }
    }

    /// <summary>
    /// Hides the "not found" panel, builds the illustration path, and loads it into the shared
    /// character object. On success it reapplies priority, visibility, colour, zoom, the rarity
    /// label and the current face. On failure it shows an error panel with the prefab name. It then
    /// waits one frame before recording the result in m_is_image_loaded.
    /// </summary>
    IEnumerator LoadImageCoroutine( int unit_type, int character_id, UIButton button = null )
    {
        Common.GoSetActive( Common.GoFindChild(gameObject, "CameraRoot_Characters/Camera(00)Main/Panel(10)UI/CharacterNone"), false );

        // Without a button, 100 is used as the rarity. The only call without a button would be a
        // direct LoadCharacter call.
        int rarity_id = 100;
        if (button != null)
        {
            UILabel rarity_label = Common.ComponentFindChild<UILabel>(button.gameObject, "Num_01");
            string text = rarity_label.text;
            int id = 0;
            // If Num_01 does not parse, the rarity becomes 0, because TryParse sets id to 0 on
            // failure.
            int.TryParse(text, out id);
            rarity_id = id;
        }

        string prefab_name = string.Empty;
        string load_name = string.Empty;
        // Unit example: ID 12 with rarity 5 gives "HeroIllust0012005", loaded from
        // "Unit/HeroIllust/HeroIllust0012005/HeroIllust0012005".
        if (unit_type == 1)
        {
            prefab_name = "HeroIllust" + character_id.ToString("D4") + rarity_id.ToString("D3");
            load_name = "Unit/HeroIllust/" + prefab_name + "/" + prefab_name;
        }
        else
        {
            // NPC paths ignore rarity. For example, ID 12 gives "NpcIllust0012" under the same
            // HeroIllust folder.
            prefab_name = "NpcIllust" + character_id.ToString("D4");
            load_name = "Unit/HeroIllust/" + prefab_name + "/" + prefab_name;
        }

        bool success = false;
        // The image is placed at the origin with the current zoom. The rarity handler moves it
        // afterwards if needed.
        if( m_current_character.LoadImage( null, null, null, new Vector2(0f,0f), m_curr_scale, false, 0f, load_name, false, ScenarioCharaController.eFaceId.NORMAL ) == true )
        {
            // The path is recorded once only, so reloading the same illustration does not add to
            // the cache count.
            if( m_chara_image_lists.Contains( load_name ) == false )
            {
                m_chara_image_lists.Add( load_name );
            }
            m_current_character.SetPriority( 99 );
            m_current_character.SetActive( true, 0.3f );
            m_current_character.SetTargetColor( Color.white, 0.3f );
            m_current_character.SetTargetScale( m_curr_scale, 0.3f );

            // NPCs show a placeholder rarity in black. Units show the clicked button's coloured
            // label.
            if (unit_type == 0)
            {
                m_label_curr_rarity.text = "[000000]-[-]";
            }
            else if (button != null)
            {
                m_label_curr_rarity.text = GetRarityLabel(button);
            }
            m_current_character.SetFace((int)m_curr_face_id, 0.3f);
            success = true;
        }
        else
        {
            // The error label names the prefab that failed, and m_is_image_loaded stays false,
            // which keeps Update idle.
            Common.GoSetLabelText( Common.GoFindChild(gameObject, "CameraRoot_Characters/Camera(00)Main/Panel(10)UI/CharacterNone/Label"), "読み込みエラー！\n" + prefab_name );
            Common.GoSetActive( Common.GoFindChild(gameObject, "CameraRoot_Characters/Camera(00)Main/Panel(10)UI/CharacterNone"), true );
            success = false;
        }
        // The attempted prefab name is shown whether the load succeeded or failed.
        Common.GoSetLabelText( Common.GoFindChild(gameObject, "CameraRoot_Characters/Camera(00)Main/Panel(10)UI/CharaPath/Pivot/Label_01"), prefab_name );

        // Waiting one frame before setting the flag means Update never runs on the same frame the
        // image was set up.
        yield return null;
        m_is_image_loaded = success;
    }

    /// <summary>
    /// Starts a fresh load. It marks the image as not loaded, removes the current image, ends any
    /// drag, closes all cached paths once more than ten are held, and then runs LoadImageCoroutine.
    /// </summary>
    public void LoadCharacter(int unit_type, int character_id, UIButton button = null)
    {
        m_is_image_loaded = false;
        m_current_character.RemoveImage();
        m_is_chara_dragging = false;

        // The cache is checked before the new load, so it is cleared on the load after the
        // eleventh distinct path has been recorded.
        if( m_chara_image_lists.Count > 10 )
        {
            foreach( string image_path in m_chara_image_lists )
            {
                ScenarioViewer.Close( image_path );
            }
            
            m_chara_image_lists.Clear();
        }

        // Because StartCoroutine runs up to the first yield right away, the new image is already
        // loaded when this call returns, but m_is_image_loaded turns true only on the next frame.
        StartCoroutine(LoadImageCoroutine(unit_type, character_id, button));
    }
}
