/*
 * Loads a stage background prefab and a break-effect prefab from asset bundles and keeps them as
 * inactive templates under this object. Init then clones the stage template three times, spaced
 * one background width apart. Each frame, Update moves the leftmost or rightmost copy to the other
 * end when the cannon unit crosses a border, so the three copies stay around it. LateUpdate passes
 * the camera position to each copy's layer scroll. SetTrans starts a short alpha fade of the near
 * layer, which Update animates. A template must be loaded before Init, because Init clones it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class StageBackgroundManager : BattleBehaviour
{
    /// <summary>
    /// Wraps one background copy: its transform and its optional layer-scroll component, which is
    /// initialised when the wrapper is built.
    /// </summary>
    private class StageObject
    {
        public Transform        trans;
        public BattleStageLayerScroll bgScroll;

        public StageObject( GameObject obj )
        {
            this.trans = obj.transform;
            this.bgScroll = obj.GetComponent<BattleStageLayerScroll>();
            if( bgScroll )
            {
                bgScroll.Initialize();
            }
        }

        public void SetPosition( Vector3 pos ) { this.trans.localPosition = pos; }

        public void UpdateLayerPosition( Vector3 camPos, Vector3 camLocalPos)
        {
            // Copies without a BattleStageLayerScroll are positioned only by the manager's
            // recycling.
            if( bgScroll == null ) return;
            this.bgScroll.UpdateLayerPosition( camPos, camLocalPos);
        }
    }

    //====================================================================================================
    //
    //	追加用変数
    //
    //====================================================================================================
    private const string		PATH_ASSET_STAGE = "Stages";			// ステージアセットのパス.
    /// <summary>
    /// Width of one copy. Copies are spaced by this width, and both borders move by it on each
    /// recycle.
    /// </summary>
    private const float			STAGE_BACKGROUND_WIDTH = 5000.0f;	// ステージ背景の横幅.
    private const float			HEADQUARTER_WIDTH = 400.0f; 		// 要塞の横幅.
    /// <summary>
    /// Duration in seconds of the fade started by SetTrans.
    /// </summary>
    private const float			TRANS_TIME = 0.25f;			// ステージ背景の切り替え時間.
    /// <summary>
    /// Number of copies Init creates. The start offset and the recycling distances use a literal 3,
    /// which matches this count.
    /// </summary>
    private const int			LOOP_COUNT = 3;						// ループ要素の数.

    /// <summary>
    /// Fade direction: true fades toward m_trans_alpha, false fades back to 1.
    /// </summary>
    private bool m_trans = false;
    /// <summary>
    /// Stays true from SetTrans until m_trans_timer reaches zero in Update.
    /// </summary>
    private bool m_trans_animating = false;
    private float m_trans_alpha = 0;
    private float m_trans_timer = 0.0f;
    private Transform m_trans_battle_camera = null;

    /// <summary>
    /// AlphaModifiers found under every copy's PanelStageNear. They are all faded to the same value
    /// together.
    /// </summary>
    private List<AlphaModifier> alphaModifierList = new List<AlphaModifier>();
    /// <summary>
    /// Near sprites on the Back_Ground_Front sorting layer, whose layer SetBgNearSortingLayerToBack
    /// swaps.
    /// </summary>
    private List<SpriteRenderer> nearSpriteList   = new List<SpriteRenderer>();

    /// <summary>
    /// Kept in left-to-right order. Recycling preserves that order, and LateUpdate uses the middle
    /// entry as its reference.
    /// </summary>
    private List<StageObject> m_stage_obj_list = new List<StageObject>();
    private float                                  m_prev_border = 0.0f;
    private float        m_next_border = 0.0f;
    /// <summary>
    /// Inactive templates parented under this object. OnCutSceneHide leaves them alone.
    /// </summary>
    private GameObject                             m_prefab_break_object = null;
    private GameObject                             m_prefab_stage_object = null;

    //====================================================================================================
    //
    //	ロード・初期設定関わり
    //
    //====================================================================================================
    public void LoadStage( string _stage_prefab_name )
    {
        // 必要データの削除.UIの削除.
        DeleteChildObject();

        // 必要オブジェクトのロード.
        LoadStageObject( _stage_prefab_name );
    }

    /// <summary>
    /// Always returns true, because LoadStageObject assigns the templates before it returns.
    /// </summary>
    public bool IsFinishLoadStage() { return true; }

    // 必要オブジェクトのロード.
    public void LoadStageObject( string _stage_prefab_name )
    {
         //===ステージ背景
        if (m_prefab_stage_object != null)
        {
            // Destroys the previous template first, so loading again does not leave an old one
            // under this object.
            UnityEngine.Object.Destroy(m_prefab_stage_object);
            m_prefab_stage_object = null;
        }
        // Splits the name into a path and a file for the asset-bundle loader.
        OKUtility.PathAndFile file_pathes = OKUtility.GetPathAndFile(_stage_prefab_name);
        m_prefab_stage_object = ResourceManager.LoadToAB<GameObject>(file_pathes.path, file_pathes.file, true);

        if(m_prefab_stage_object)
        {
            // The template stays inactive, so only its clones are ever shown.
            m_prefab_stage_object.SetActive( false );

            // Re-parenting keeps the world transform and changes localScale, so the original local
            // scale is saved here and restored after the parent changes.
            Vector3 scale = m_prefab_stage_object.transform.localScale;

            m_prefab_stage_object.transform.parent = transformex.transform;

            m_prefab_stage_object.transform.localScale = scale;
        }
        // 壊した時のプレファブ.

        if (m_prefab_break_object != null)
        {
            UnityEngine.Object.Destroy( m_prefab_break_object );
            m_prefab_break_object = null;
        }
    
        // The break effect uses the same load, deactivate and re-parent steps, from a fixed asset
        // path.
        OKUtility.PathAndFile file_pathes_break = OKUtility.GetPathAndFile("BtlBg/Com_Eff/Com_Eff_BtlBg_Break_01");
        m_prefab_break_object = ResourceManager.LoadToAB<GameObject>(file_pathes_break.path, file_pathes_break.file, true);

        if (m_prefab_break_object)
        {
            m_prefab_break_object.SetActive( false );

            Vector3 scale = m_prefab_break_object.transform.localScale;

            m_prefab_break_object.transform.parent = transformex.transform;

            m_prefab_break_object.transform.localScale = scale;

        }

    }

    /// <summary>
    /// Returns an active clone of the break template without a parent, or null if that template
    /// failed to load.
    /// </summary>
    public GameObject CreageBreakObject()
    {
        GameObject ret = null;
        if( m_prefab_break_object != null )
        {
            ret = GameObject.Instantiate( m_prefab_break_object );
            ret.SetActive( true );
        }
        return ret;
    }

    public void Init( int _total_stage_width )
    {
        // 背景生成.
        alphaModifierList.Clear();
        nearSpriteList.Clear();
        m_stage_obj_list.Clear();

        // Offset of the first copy: -(5000*3)/2 = -7500. The copies therefore sit at -7500, -2500
        // and 2500, each added to the template's own x.
        float start_pos_x = -((STAGE_BACKGROUND_WIDTH*3)/2);
        //---------------------------
        //	背景オブジェクト作成
        //---------------------------
        for ( int i=0; i < LOOP_COUNT; ++i )
        {
            // Each clone is parented under this object, so DeleteChildObject and OnCutSceneHide
            // reach it.
            GameObject obj	=	GL3UIUtility.CreateInstance( m_prefab_stage_object, transformex.transform, null );
            obj.SetActive(true);
            obj.transform.localPosition = new Vector3( obj.transform.localPosition.x + (STAGE_BACKGROUND_WIDTH * i) + start_pos_x,
                                                       obj.transform.localPosition.y,
                                                       obj.transform.localPosition.z );

            //オブジェクトを制御を取得・登録.
            AlphaModifier[] list = obj.transform.Find("PanelStageNear").GetComponentsInChildren<AlphaModifier>( true );
            foreach( AlphaModifier am in list ) { alphaModifierList.Add( am ); }

            SpriteRenderer[] spriteList = obj.transform.Find("PanelStageNear").GetComponentsInChildren<SpriteRenderer>(true);
            if (null != spriteList)
            {
                for (int spriteIndex = 0; spriteIndex < spriteList.Length; ++spriteIndex)
                {
                    // Only sprites on Back_Ground_Front are collected, so the sorting-layer swap
                    // affects just these.
                    if ("Back_Ground_Front" == spriteList[spriteIndex].sortingLayerName)
                    {
                        nearSpriteList.Add(spriteList[spriteIndex]);
                    }
                }
            }
            // 背景オブジェクト作成.
            StageObject bg = new StageObject( obj );
            m_stage_obj_list.Add( bg );
        }

        // 左隣・右隣の境界.
        m_prev_border = start_pos_x + STAGE_BACKGROUND_WIDTH;
        m_next_border = -start_pos_x - STAGE_BACKGROUND_WIDTH + 500;
    }

	public  void Start()
    {
        // The camera transform is found once here and read by LateUpdate every frame once copies
        // exist.
        GameObject oj = GameObject.FindGameObjectWithTag("MainCamera");
        if(oj!=null)
        {
            m_trans_battle_camera = oj.transform;
        }
    }

    //====================================================================================================
    //
    //	メイン関わり
    //
    //====================================================================================================
    public void Update()
    {
        // Nothing to recycle or fade before Init has created the copies.
        if(m_stage_obj_list.Count == 0)
        {
            return;
        }

        // ポーズしている場合は一時停止しているので更新をしない.
        if (unitManager.cannonUnit != null && battleManager.pauseActvSkill == false)
        {
            // When the cannon moves past next_border, both borders shift right by one width and
            // the leftmost copy moves 15000 to the right, becoming the rightmost. Example: cannon
            // x = 3001 > 3000, so the borders become 2500 and 8000, and the copy at -7500 moves to
            // 7500.
            if (unitManager.cannonUnit.transform.localPosition.x > m_next_border)
            {
                m_prev_border += STAGE_BACKGROUND_WIDTH;
                m_next_border += STAGE_BACKGROUND_WIDTH;

                StageObject bg0 = m_stage_obj_list[0];
                m_stage_obj_list.RemoveAt(0);
                bg0.trans.localPosition = new Vector3( bg0.trans.localPosition.x + STAGE_BACKGROUND_WIDTH * 3, bg0.trans.localPosition.y, bg0.trans.localPosition.z );
                m_stage_obj_list.Add( bg0 );

            }
            else if (m_prev_border > 0)
            {
                // Leftward recycling only happens once prev_border is positive, which requires at
                // least one earlier shift right. The layout therefore never extends left of its
                // starting position. Example: after one shift prev = 2500, so a cannon x below
                // 3000 moves the borders back to -2500 and 3000 and moves the rightmost copy 15000
                // to the left.
                if (unitManager.cannonUnit.transform.localPosition.x < (m_prev_border+500))
                {
                    m_prev_border -= STAGE_BACKGROUND_WIDTH;
                    m_next_border -= STAGE_BACKGROUND_WIDTH;

                    // Index 2 is the rightmost copy, because the list always holds exactly three
                    // entries after Init.
                    StageObject bg2 = m_stage_obj_list[2];
                    m_stage_obj_list.RemoveAt(2);
                    bg2.trans.localPosition = new Vector3( bg2.trans.localPosition.x - STAGE_BACKGROUND_WIDTH * 3, bg2.trans.localPosition.y, bg2.trans.localPosition.z );
                    m_stage_obj_list.Insert( 0, bg2 );

                }
            }
        }

        // Runs each frame from SetTrans until the timer reaches zero, so the final frame applies
        // the fade at full progress.
        if (m_trans_animating)
        {
            m_trans_timer -= Time.deltaTime;
            if (m_trans_timer <= 0)
            {
                m_trans_timer = 0;
                m_trans_animating = false;
            }

            float value = 1;

            if (m_trans)
            {
                // Progress 1 - timer/TRANS_TIME runs from 0 to 1, moving alpha from 1 toward the
                // target. Example: a timer of 0.125 with target 0.33 gives 0.665.
                value = Mathf.Lerp(1, m_trans_alpha, 1-(m_trans_timer / TRANS_TIME));
            }
            else
            {
                value = Mathf.Lerp(m_trans_alpha, 1, 1-(m_trans_timer / TRANS_TIME));

                // On the last frame of a fade back to 1, the animators that SetTrans(true)
                // disabled are switched on again.
                if (m_trans_timer < 0.01f)
                {
                    foreach (AlphaModifier  am in alphaModifierList)
                    {
                        am.SetActiveAnimator(true);
                    }
                }
            }

            // This is false only when a fade toward the target has finished and the resulting
            // alpha is zero or below.
            bool aa = m_trans_timer > 0 || !m_trans || value > 0;
            foreach (AlphaModifier am in alphaModifierList)
            {
                am.SetAlpha(value, aa );
            }
        }

    } // Update();

    public void LateUpdate()
    {
        int count = m_stage_obj_list.Count;
        
        if( count == 0 )
        {
            return;
        }

        // The camera position is expressed both in this manager's space and in the middle copy's
        // space (index (3-1)/2 = 1), and both are passed to every copy.
        Vector3 cam_pos             = transformex.transform.InverseTransformPoint(m_trans_battle_camera.position);
        Vector3 cam_pos_local       = m_stage_obj_list[(count-1)/2].trans.InverseTransformPoint(m_trans_battle_camera.position);

        for( int i=0; i < count; ++i )
        {
            StageObject bg = m_stage_obj_list[i];

            bg.UpdateLayerPosition( cam_pos, cam_pos_local );
        }
    }

    // 新規で配置した物を消していく.
    private void DeleteChildObject()
    {
        // Destroys every child, both the background copies and the templates, before new templates
        // are loaded.
        foreach( Transform child in this.transform )
        {
            Destroy( child.gameObject );
        }
    }

    //====================================================================================================
    //
    //	 取得・設定
    //
    //====================================================================================================
    public Vector3 getScale(){ return transformex.localScale; }

    /// <summary>
    /// Starts a TRANS_TIME fade of all near-layer AlphaModifiers. A true flag fades toward
    /// target_alpha (default 0.33) and disables their animators. A false flag fades back to 1, and
    /// Update re-enables the animators when it ends.
    /// </summary>
    public void SetTrans( bool _flag, float target_alpha = 0.33f )
    {
        m_trans = _flag;
        m_trans_animating = true;

        m_trans_alpha = target_alpha;
        m_trans_timer = TRANS_TIME;

        if (_flag)
        {
            foreach (AlphaModifier am in alphaModifierList)
            {
                am.SetActiveAnimator(false);
            }
        }
    }

    /// <summary>
    /// Hides every child except the inactive templates while a cut scene is shown and shows them again afterwards.
    /// </summary>
    public void OnCutSceneHide(bool on)
    {
        foreach (Transform child in this.transform)
        {
            // The templates stay inactive whatever the cut-scene flag is.
            if (child.gameObject == m_prefab_stage_object || child.gameObject == m_prefab_break_object) continue;
            child.gameObject.SetActive(!on);
        }
    }

	/// <summary>
	/// Moves every collected near sprite to the Back_Ground layer, or returns it to
	/// Back_Ground_Front.
	/// </summary>
	public void SetBgNearSortingLayerToBack(bool toBackground)
	{
        
		foreach ( SpriteRenderer sr in nearSpriteList )
		{
			if (toBackground)
			{
				sr.sortingLayerName = "Back_Ground";
			}
			else{
				sr.sortingLayerName = "Back_Ground_Front";
			}
		}
	}
}
