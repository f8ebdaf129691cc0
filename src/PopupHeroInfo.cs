	/*
	 * A popup shows one unit's weapon in detail: its illustration, its battle model, its
	 * parameters, skills and options, and an icon bar for switching between selectable weapons.
	 * SetData must run before Load, because SetData resolves m_weapon, the friend and default
	 * flags, the selectable list and the illustration parent, and Load reads all of them. Load
	 * then builds the icon bar, draws the illustration and fills the parameter panels. Update
	 * waits for the first Animator's layer-0 state to finish before drawing the battle model.
	 * Illustrations and battle models are cached by weapon_id in four dictionaries, with separate
	 * red-star variants, and OnDestroy unloads them outside the Gacha scene.
	 */
	using GameClass;
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Linq;
	using UnityEngine;

	public partial class PopupHeroInfo : PopupController
	{
        /// <summary>
        /// Describes which weapon to show and how to look it up. All properties are set only by the
        /// constructor, so an instance never changes after creation.
        /// </summary>
        public class ViewData
        {
            /// <summary>
            /// Tells whose unit is shown. SetWeapon turns Friend into m_is_friend_unit and
            /// DefaultParams into m_is_default_unit; Mine sets neither flag.
            /// </summary>
            public enum Mode
            {
                Mine,
                Friend,
                DefaultParams,
            }

            /// <summary>
            /// Selects which constructor field ViewDataHelper.GetWeapon uses as the lookup key.
            /// </summary>
            public enum UseMode
            {
                WeaponID,
                UserID,
                FriendData,
            }

            /// <summary>
            /// Unused keys keep their defaults of 0 or null. Only the field matching useMode is
            /// read, and only for the mode combinations GetWeapon accepts.
            /// </summary>
            public ViewData(Mode _mode, UseMode _use_mode, int _weapon_id = 0, int _user_id = 0, FriendData _friend_data = null)
            {
                this.mode = _mode;
                this.useMode = _use_mode;
                this.weaponID = _weapon_id;
                this.userID = _user_id;
                this.friendData = _friend_data;
            }

            public Mode mode { get; private set; }
            public UseMode useMode { get; private set; }
            public int weaponID { get; private set; }
            public int userID { get; private set; }
            public FriendData friendData { get; private set; }
        }

        public class ViewDataHelper
        {
            /// <summary>
            /// The lookup is picked from useMode and mode together. UserID with Mine reads
            /// ServerCache.GetHasWeapon(userID). FriendData reads friendData.leader_weapon under
            /// any mode, so friendData must be non-null there. WeaponID with Mine or DefaultParams
            /// reads ServerCache.GetWeapon(weaponID). Any other pair, such as UserID with Friend or
            /// WeaponID with Friend, returns null.
            /// </summary>
            public static WeaponParams GetWeapon(ViewData _view_data)
            {
                WeaponParams param = null;

                if (_view_data.useMode == ViewData.UseMode.UserID && _view_data.mode == ViewData.Mode.Mine)
                {
                    param = ServerCache.GetHasWeapon(_view_data.userID);
                }
                else if (_view_data.useMode == ViewData.UseMode.FriendData)
                {
                    param = _view_data.friendData.leader_weapon;
                }
                else if (_view_data.useMode == ViewData.UseMode.WeaponID && _view_data.mode != ViewData.Mode.Friend)
                {
                    param = ServerCache.GetWeapon(_view_data.weaponID);
                }

                return param;
            }
        }

        [SerializeField] Transform m_hero_illust_obj; //英雄テクスチャ
        [SerializeField] Transform m_my_unit_info_transform;
        [SerializeField] Transform m_battle_unit_obj; //戦闘モデル
		[SerializeField] Transform m_info_obj; //キャラ情報
		[SerializeField] Transform m_parameter_obj; //パラメータ情報
		[SerializeField] Transform m_sp_motion_obj; //必殺技情報
		[SerializeField] Transform m_leader_skill_obj; //リーダースキル情報
		[SerializeField] Transform m_kizuna_skill_obj; //絆スキル情報
		[SerializeField] Transform m_abirity_option_obj; //オプション情報
		[SerializeField] Transform m_option_skill_obj; //オプション技の情報
		[SerializeField] Transform m_arcana_obj; //ARCANA
		/// <summary>
		/// Icon slots for the option skills; SetUnitParam and SetUnitDefultParam hand this array to
		/// m_option_icons.DrawIcons.
		/// </summary>
		[SerializeField] Transform[] m_abiliry_icons = new Transform[0]; //オプション技
		[SerializeField] private GameObject m_grid_weapon_icon;
        /// <summary>
        /// Visibility is set in Load and again in OnPressWeaponIcon; in default mode it is always
        /// hidden.
        /// </summary>
        [SerializeField] private UIButton m_style_change_button; //神化ボタン

        //HerillustList
        private Dictionary<int, UIHeroIllust> m_hero_illust_list = new Dictionary<int, UIHeroIllust>(); //LoadされているHeroModel
        /// <summary>
        /// All four caches are keyed by weapon_id. The red-star dictionaries are used when
        /// m_weapon.red_star_use_flag is true, so one weapon can hold both a normal and a red-star
        /// entry at once.
        /// </summary>
        private Dictionary<int, UIHeroIllust> m_hero_illust_red_star_list = new Dictionary<int, UIHeroIllust>(); //LoadされているHeroModelの神化版
        private Dictionary<int, UIBattleUnit> m_battle_unit_list = new Dictionary<int, UIBattleUnit>(); //LoadされているBattleUnitのリスト
        private Dictionary<int, UIBattleUnit> m_battle_unit_red_star_list = new Dictionary<int, UIBattleUnit>(); //LoadされているBattleUnitの神化版のリスト
        /// <summary>
        /// Icons are loaded in SetUnitParam or SetUnitDefultParam and released in OnPopupCloseDone.
        /// </summary>
        private readonly UIOptionIcons m_option_icons = new UIOptionIcons();

        //UI内部変数
        private WeaponParams m_weapon; //表示するユニット
        /// <summary>
        /// The icon bar is built from this array. An icon's index is its position here, which is
        /// the value OnPressWeaponIcon receives.
        /// </summary>
        private WeaponParams[] m_selectable_weapon_list; //所持している武器
        /// <summary>
        /// LoadWeaponIcon sets this to the index whose id equals m_weapon.id. If no entry matches,
        /// it keeps its earlier value, which is 0 on a fresh popup.
        /// </summary>
        private int m_select_weapon_index; //選択しているユニット番号
        /// <summary>
        /// DrawHero sets this and DrawHeroPlayable clears it, so each DrawHero causes exactly one
        /// battle-model draw, made from Update.
        /// </summary>
        private bool m_playable_load;
        private Animator m_anim; //アニメーションコンポーネント
        [SerializeField] private Transform m_friend_info_trans = null;
        [SerializeField] private Transform m_friend_illust_trans = null;
        [SerializeField] private Transform m_select_option_trans = null;

        /// <summary>
        /// Only SetWeapon and SetData read the input to set this flag. It decides whether
        /// parameters come from m_friend_data and whether the style change is allowed.
        /// </summary>
        private bool m_is_friend_unit = false;
        private FriendData m_friend_data = null;
        /// <summary>
        /// Parent transform for new illustrations. ChangeShowObjects compares it with
        /// m_friend_illust_trans to pick the friend layout.
        /// </summary>
        private Transform m_use_illust_trans = null;

        /// <summary>
        /// SetWeapon is the only writer, and it only ever sets this to true.
        /// </summary>
        private bool m_is_default_unit = false;

        /// <summary>
        /// GetComponentsInChildren includes this object itself and inactive children. The hierarchy
        /// must hold at least one Animator, otherwise indexing [0] throws.
        /// </summary>
        protected override void Awake()
		{
			base.Awake ();

			m_anim = this.transform.GetComponentsInChildren<Animator> (true)[0]; //0番目にアタッチしてあるアニメーションコンポーネントが親
		}
			
		/// <summary>
		/// Polls every frame while a battle-model draw is pending.
		/// </summary>
		public override void Update()
		{
			if (this.m_playable_load)
			{
				if (this.m_anim != null)
				{
					// normalizedTime reaches 1 when the current state on layer 0 has played
					// through once. The battle model therefore appears only after the opening
					// animation ends.
					if (m_anim.GetCurrentAnimatorStateInfo (0).normalizedTime >= 1f) //Animationが1Pになったら描画
					{
                        this.DrawHeroPlayable();
                    }
				}
			}

			base.Update ();
		}

		/// <summary>
		/// Order matters here. SetWeapon resolves m_weapon and the flags, and only then is the
		/// selectable list chosen. A friend unit gets a single-element list and the friend
		/// illustration parent; an own unit gets every owned weapon from unitData.hasWeapons.
		/// </summary>
		public override void SetData(object _weapon_data)
        {
            base.SetData(_weapon_data);

            this.ReleaseScrollView();

            this.SetWeapon(_weapon_data);

            if (this.m_weapon != null)
            {
                if (this.m_is_friend_unit)
                {
                    this.m_selectable_weapon_list = new WeaponParams[1] { this.m_weapon };
                    this.m_use_illust_trans = this.m_friend_illust_trans;
                }
                else
                {
                    this.m_selectable_weapon_list = this.m_weapon.unitData.hasWeapons; //ユーザーが所持しているその武器を持っているユニット
                    this.m_use_illust_trans = this.m_hero_illust_obj;
                }

                // A weapon not yet seen is marked as checked both on the server and locally.
                // Friend and default units are skipped because they are not the user's own
                // weapons.
                if(this.m_weapon.is_checked == false && m_is_friend_unit == false && m_is_default_unit == false)
                {   
                    ServerManager.WeaponNewChecked.Request(m_weapon.weapon_id, ServerManager.WeaponNewChecked.eTarget.GENERAL);
                    // The local flag is set right after sending the request, without waiting for a
                    // reply, so reopening in this session does not send it again.
                    this.m_weapon.is_checked = true;
                }
            }
            else
            {
                // Fallback when no weapon was resolved. _weapon_data is treated as a boxed int
                // matched against weapon_id; any other type makes the cast throw. The friend
                // illustration parent is used, so ChangeShowObjects also switches to the friend
                // layout.
                this.m_selectable_weapon_list = new WeaponParams[1] { this.m_weapon = Array.Find(ServerCache.cacheGameData.userWeapons, (WeaponParams w) => { return w.weapon_id == (int)_weapon_data; }) };
                this.m_use_illust_trans = this.m_friend_illust_trans;
            }


            //フレンドデータの場合は右半分の表示を変更する
            this.ChangeShowObjects();
        }

        /// <summary>
        /// Accepts three input forms: a ViewData, a FriendData, or anything else, including null. A
        /// null never matches `is FriendData`, so it falls through to the last branch.
        /// </summary>
        private void SetWeapon(object _weapon_data)
        {
            ViewData _view_data = _weapon_data as ViewData;

            if(_view_data != null)
            {
                // m_weapon may be null here when GetWeapon finds no match; SetData then runs its
                // fallback.
                this.m_weapon = ViewDataHelper.GetWeapon(_view_data);

                if (_view_data.mode == ViewData.Mode.DefaultParams)
                {
                    m_is_default_unit = true;
                }else if (_view_data.mode == ViewData.Mode.Friend)
                {
                    this.m_friend_data = _view_data.friendData;
                    this.m_is_friend_unit = true;
                }
            }
            else if (_weapon_data is FriendData)
            {
                // A FriendData input always counts as a friend unit, even when the weapon cannot
                // be read.
                this.m_is_friend_unit = true;
                this.m_friend_data = (FriendData)_weapon_data;

                if (this.m_friend_data != null)
                {
                    this.m_weapon = this.m_friend_data.leader_weapon;
                }
            }
            else
            {
                this.m_is_friend_unit = false;
                // Matches on the owned-weapon id, not weapon_id, using m_arg cast to int.
                this.m_weapon = Array.Find(ServerCache.cacheGameData.userWeapons, (WeaponParams w) => { return w.id == (int)m_arg; });
            }
        }

        /// <summary>
        /// The icon bar goes first because it needs m_selectable_weapon_list. HideHeros runs before
        /// DrawHero so that only the current weapon's illustration is visible. base.Load runs last,
        /// after every panel is filled.
        /// </summary>
        protected override void Load()
        {
            //ユニットを選択するバーを読み込む
            this.LoadWeaponIcon();

            //２種類あるオプションを読み込む
            this.SetUnitOption();

            this.HideHeros();
            //描画する
            this.DrawHero();

            if (this.m_is_default_unit)
            {
                this.SetUnitDefultParam();

                this.m_style_change_button.gameObject.SetActive(false);
            }
            else
            {
                this.SetUnitParam();

                // The button shows only when rarity is at least OKUtility.HIGH_RARITY, red_star is
                // set, and the unit is not a friend's, the same test OnClickStyleChange applies.
                this.m_style_change_button.gameObject.SetActive(OKUtility.HIGH_RARITY <= m_weapon.rarity && m_weapon.red_star && !m_is_friend_unit); //神化形態のボタンをアクティブに
            }

            base.Load();
        }

        //デストロイ
        void OnDestroy()
        {
			//戦闘モデル（プレイアブル）をアンロードしていく
			if (SceneRoot.GetSceneName() != "Gacha") //ガチャシーンではガチャ演出時に使うためアンロードしない
			{
                // The cached views are unloaded in every scene except Gacha. The
                // garbage-collection request below runs in every case.
                if (this.m_hero_illust_list != null)
				{
                    foreach(UIHeroIllust hero in this.m_hero_illust_list.Values)
					{
                        hero.Unload();
					}
                    this.m_hero_illust_list.Clear();
                }

                if (this.m_battle_unit_list != null)
                {
                    foreach (UIBattleUnit playable in this.m_battle_unit_list.Values)
                    {
                        playable.Unload();
                    }
                    this.m_battle_unit_list.Clear();
                }

                if (this.m_hero_illust_red_star_list != null)
                {
                    foreach (UIHeroIllust hero in this.m_hero_illust_red_star_list.Values)
                    {
                        hero.Unload();
                    }
                    this.m_hero_illust_red_star_list.Clear();
                }

                if (this.m_battle_unit_red_star_list != null)
                {
                    foreach (UIBattleUnit playable in this.m_battle_unit_red_star_list.Values)
                    {
                        playable.Unload();
                    }
                    this.m_battle_unit_red_star_list.Clear();
                }
			}

			GlobalObject.RequestGC (); //GCプロセス処理開始
		}

		/// <summary>
		/// Previous icons are destroyed first, so calling this again rebuilds the bar. Each icon is
		/// named "WeaponIcon" plus its index, which OnPressWeaponIcon uses to find it, and the same
		/// index is passed as the button argument.
		/// </summary>
		private void LoadWeaponIcon( )
		{
			UIGrid _icon_grid = this.m_grid_weapon_icon.GetComponent <UIGrid>();
			NGUITools.DestroyChildren (_icon_grid.transform);

            foreach(var item in this.m_selectable_weapon_list.Select((WeaponParams value, int index) => new { value, index }))
			{
                var _icon = IconWeapon.Create(this.m_grid_weapon_icon.transform, "WeaponIcon" + item.index);

                _icon.SetData(item.value);
                _icon.SetButtonEvent(this, "OnPressWeaponIcon", item.index);
                // Only the icon whose id equals m_weapon.id gets the cursor.
                _icon.SetActive_SelectCursor(item.value.id == this.m_weapon.id);

                if(item.value.id == this.m_weapon.id)
                {
                    this.m_select_weapon_index = item.index;
                }

                // New icons take the popup's layer so that they render with the popup's camera.
                OKUtility.SetLayerRecursive(_icon.gameObject, this.gameObject.layer);
			}

			//親のUIScrollViewから取得し、移動をカスタムにして、中のコンポーネントがちゃんと動く様にする
			UIScrollView scroll_view = m_grid_weapon_icon.GetComponentsInParent<UIScrollView>( true )[ 0 ];
			// Custom movement with a zero vector scales drag movement to nothing.
			// disableDragIfFits false keeps drag handling on when the content fits.
			if (scroll_view != null)
			{
				scroll_view.movement = UIScrollView.Movement.Custom;
				scroll_view.customMovement = Vector2.zero;
				scroll_view.disableDragIfFits = false;
			}

			// The grid is enabled only after every icon exists, so it works on the full set.
			_icon_grid.enabled = true;
		}

        /// <summary>
        /// Shows the unit's status-up options on the option icons, as the status-up popup does.
        /// </summary>
        private void SetUnitOption()
        {
            // GetUnitData supplies the friend's leader unit for friend units and the weapon's own
            // unit otherwise.
            PopupHeroOption.SetOptionActive(this.m_select_option_trans.gameObject, this.GetUnitData());
        }

        /// <summary>
        /// Hides every view in all four caches, so that afterwards only what DrawHero shows is
        /// visible.
        /// </summary>
        private void HideHeros()
        {
            foreach (UIHeroIllust item in m_hero_illust_list.Values)
            {
                item.SetView(false);
            }

            foreach (UIHeroIllust item in m_hero_illust_red_star_list.Values)
            {
                item.SetView(false);
            }

            foreach (UIBattleUnit item in m_battle_unit_list.Values)
            {
                item.SetView(false);
            }

            foreach (UIBattleUnit item in m_battle_unit_red_star_list.Values)
            {
                item.SetView(false);
            }
        }

		/// <summary>
		/// Cache hit: the stored illustration is shown without being loaded again. Cache miss: a
		/// new one is created under m_use_illust_trans, passing the default flag, then loaded and
		/// shown. For example, weapon 12 shown, then weapon 15, then 12 again: only the first visit
		/// to each loads.
		/// </summary>
		private void DrawHero( )
		{
            //現在選択されているユニットが神化しているかどうか
            Dictionary<int, UIHeroIllust> illust_list = this.m_weapon.red_star_use_flag ? this.m_hero_illust_red_star_list : this.m_hero_illust_list;

			if ( illust_list.ContainsKey( m_weapon.weapon_id ) )
			{
                //ロード済み
                Debug.Log("DrawHero listed " + this.m_weapon.weapon_id);
                illust_list[this.m_weapon.weapon_id].SetView(true);
			}
            else
            {
                //未ロード
                Debug.Log("DrawHero load " + this.m_weapon.weapon_id);

                if(this.m_is_default_unit)
                {
                    illust_list.Add(m_weapon.weapon_id, new UIHeroIllust(this.m_use_illust_trans, m_weapon,true));
                }
                else
                {
                    illust_list.Add(m_weapon.weapon_id, new UIHeroIllust(this.m_use_illust_trans, m_weapon, false));
                }
				
				illust_list[this.m_weapon.weapon_id].Load();
                illust_list[this.m_weapon.weapon_id].SetView(true);
            }

			// Arms Update to draw the battle model once the animation has finished.
			this.m_playable_load = true;
		}

        /// <summary>
        /// Uses the same red-star cache choice as DrawHero. A cached model is shown with its rarity
        /// reset to 0 and empty element and weapon icons. A new model is loaded first; in default
        /// mode it gets the weapon's real rarity, otherwise 0.
        /// </summary>
        private void DrawHeroPlayable()
        {
            //現在選択されているユニットが神化しているかどうか
            Dictionary<int, UIBattleUnit> battle_list = this.m_weapon.red_star_use_flag ? this.m_battle_unit_red_star_list : this.m_battle_unit_list;

            if (battle_list.ContainsKey( m_weapon.weapon_id ))
			{
                battle_list[this.m_weapon.weapon_id].SetView(true);
                battle_list[this.m_weapon.weapon_id].SetRarity(0);
                battle_list[this.m_weapon.weapon_id].SetElementIcon(string.Empty);
                battle_list[this.m_weapon.weapon_id].SetWeaponIcon(string.Empty);
            }
            else
            {
                if(this.m_is_default_unit)
                {
                    battle_list.Add(m_weapon.weapon_id, new UIBattleUnit(this.m_battle_unit_obj, this.m_weapon,null, true));
                    battle_list[this.m_weapon.weapon_id].Load(true);
                    battle_list[this.m_weapon.weapon_id].SetRarity(this.m_weapon.rarity, false);
                    battle_list[this.m_weapon.weapon_id].SetElementIcon(string.Empty);
                    battle_list[this.m_weapon.weapon_id].SetWeaponIcon(string.Empty);
                    battle_list[this.m_weapon.weapon_id].SetView(true);
                }
                else
                {
                    battle_list.Add(m_weapon.weapon_id, new UIBattleUnit(this.m_battle_unit_obj, this.m_weapon, null, false));
                    battle_list[this.m_weapon.weapon_id].Load(true);
                    battle_list[this.m_weapon.weapon_id].SetRarity(0);
                    battle_list[this.m_weapon.weapon_id].SetElementIcon(string.Empty);
                    battle_list[this.m_weapon.weapon_id].SetWeaponIcon(string.Empty);
                    battle_list[this.m_weapon.weapon_id].SetView(true);
                }
			}

			// Cleared so Update does not draw again until the next DrawHero.
			this.m_playable_load = false;
		}

		/// <summary>
		/// Fills every panel from the current m_weapon. The character info comes from GetUnitData.
		/// The parameters come from m_friend_data for friend units and from the weapon otherwise.
		/// OnPressWeaponIcon calls this again after each switch.
		/// </summary>
		private void SetUnitParam()
		{
			UICharacterInfoHero ui_info_obj = new UICharacterInfoHero( this.m_info_obj, this.GetUnitData() );
			ui_info_obj.SetLabel( UICharacterInfoBase.eLabelType.NAME );
			ui_info_obj.SetLabel( UICharacterInfoBase.eLabelType.LEVEL_NOW );
			ui_info_obj.SetLabel( UICharacterInfoBase.eLabelType.LEVEL_MAX );
			ui_info_obj.SetLabel( UICharacterInfoBase.eLabelType.LEVEL_REMAIN_EXP );
			ui_info_obj.SetHeroExpGauge( );
        
            UIParameterInfoWeapon ui_param_obj = null;
            if( this.m_is_friend_unit )
            {
                ui_param_obj = new UIParameterInfoWeapon(this.m_parameter_obj, this.m_friend_data);
            }
            else
            {
                ui_param_obj = new UIParameterInfoWeapon(this.m_parameter_obj, this.m_weapon,false);
            }

            ui_param_obj.SetLabel(UIParameterInfoBase.eLabelType.NAME);
            ui_param_obj.SetLabel(UIParameterInfoBase.eLabelType.WEAPON_LEVEL_NOW);
            ui_param_obj.SetLabel(UIParameterInfoBase.eLabelType.WEAPON_LEVEL_MAX);
            ui_param_obj.SetLabel(UIParameterInfoBase.eLabelType.HP_NOW);
            ui_param_obj.SetLabel(UIParameterInfoBase.eLabelType.HP_ORIGIN);
            ui_param_obj.SetLabel(UIParameterInfoBase.eLabelType.ATK_NOW);
            ui_param_obj.SetLabel(UIParameterInfoBase.eLabelType.ATK_ORIGIN);
            ui_param_obj.SetLabel(UIParameterInfoBase.eLabelType.ATK_ELEM_NAME);
            ui_param_obj.SetLabel(UIParameterInfoBase.eLabelType.ARCANA_NAME);
            ui_param_obj.SetLabel(UIParameterInfoBase.eLabelType.ABILITY_TYPE_NAME);
            ui_param_obj.SetLabel(UIParameterInfoBase.eLabelType.ATK_ELEM_NOW);
            ui_param_obj.SetLabel(UIParameterInfoBase.eLabelType.DEF_NOW);
            ui_param_obj.SetLabel(UIParameterInfoBase.eLabelType.DEF_ORIGIN);
            ui_param_obj.SetLabel(UIParameterInfoBase.eLabelType.COST_ETHER_NOW);
            ui_param_obj.SetLabel(UIParameterInfoBase.eLabelType.GENDER);
            ui_param_obj.SetCostLib();
			ui_param_obj.SetActiveAirAttackIcon();
			
			//必殺技	
			UISpecialMotion ui_sp_motion_obj = new UISpecialMotion( this.m_sp_motion_obj );
			ui_sp_motion_obj.SetSkill( this.m_weapon );
			
			//リーダースキル	
			UIPassiveAbility ui_leader_skill_obj = new UIPassiveAbility( this.m_leader_skill_obj, this.m_weapon );
			ui_leader_skill_obj.DrawSkill( );
			
			//オプションスキル
			var option_infos = UIOptionIcons.GetOptionInfosFromServerCache(this.m_weapon.options);
			this.m_option_icons.LoadIcon(option_infos);

			this.m_option_icons.DrawIcons (option_infos, this.m_abiliry_icons, this.m_weapon.options);
			
			SkillMessage[]	ui_skill_message_skill_objs = this.m_abirity_option_obj.GetComponentsInChildren <SkillMessage>( true );
           
            // Pairs each SkillMessage with its index. Indices below options.Length get their
            // option text; the rest are hidden. For example, three messages and two options fill
            // indices 0 and 1 and hide 2. option_infos must hold at least options.Length entries.
            foreach(var option_skill_item in ui_skill_message_skill_objs.Select((SkillMessage _value, int _index) => new { value = _value, index = _index }))
            {
                if (option_skill_item.index >= this.m_weapon.options.Length)
                {
                    option_skill_item.value.gameObject.SetActive(false);
                }
                else
                {
                    option_skill_item.value.SetMessage(option_infos[option_skill_item.index]);
                    option_skill_item.value.gameObject.SetActive(true);
                }
            }
            
			//絆スキル	
			if (this.m_weapon.kizuna_skill_id > 0)
			{
				UIKizunaSkill ui_kizuna_skill_obj = new UIKizunaSkill( this.m_kizuna_skill_obj );
				ui_kizuna_skill_obj.SetSkill( m_weapon ,false);
				this.m_kizuna_skill_obj.gameObject.SetActive( true );
			}
			else
			{
				this.m_kizuna_skill_obj.gameObject.SetActive( false );
			}
			
			// The message is set even when the panel is hidden. At least one SkillMessage must
			// exist under the bond-skill object.
			SkillMessage ui_message_skill_obj = this.m_kizuna_skill_obj.GetComponentsInChildren <SkillMessage>(true)[0];
			ui_message_skill_obj.SetMessage( this.m_weapon.kizuna_skill_id, SkillMessage.SkillType.KizunaSkill );
		}

        /// <summary>
        /// Mirrors SetUnitParam for default-mode units. It never reads friend data, passes true to
        /// the parameter and bond-skill views, and tells the info view whether the player lacks
        /// this unit.
        /// </summary>
        private void SetUnitDefultParam()
        {
            UICharacterInfoHero ui_info_obj = null;

            // The third argument is true when the player's owned units do not contain this unit.
            ui_info_obj = new UICharacterInfoHero(this.m_info_obj, this.GetUnitData(), ServerCache.GetHasPlayerUnits().Contains(this.GetUnitData()) == false);

            ui_info_obj.SetLabel(UICharacterInfoBase.eLabelType.NAME);
            ui_info_obj.SetLabel(UICharacterInfoBase.eLabelType.LEVEL_NOW);
            ui_info_obj.SetLabel(UICharacterInfoBase.eLabelType.LEVEL_MAX);
            ui_info_obj.SetLabel(UICharacterInfoBase.eLabelType.LEVEL_REMAIN_EXP);
            ui_info_obj.SetHeroExpGauge();

            UIParameterInfoWeapon ui_param_obj = new UIParameterInfoWeapon(this.m_parameter_obj, this.m_weapon, true);
            ui_param_obj.SetLabel(UIParameterInfoBase.eLabelType.NAME);
            ui_param_obj.SetLabel(UIParameterInfoBase.eLabelType.WEAPON_LEVEL_NOW);
            ui_param_obj.SetLabel(UIParameterInfoBase.eLabelType.WEAPON_LEVEL_MAX);
            ui_param_obj.SetLabel(UIParameterInfoBase.eLabelType.HP_NOW);
            ui_param_obj.SetLabel(UIParameterInfoBase.eLabelType.HP_ORIGIN);
            ui_param_obj.SetLabel(UIParameterInfoBase.eLabelType.ATK_NOW);
            ui_param_obj.SetLabel(UIParameterInfoBase.eLabelType.ATK_ORIGIN);
            ui_param_obj.SetLabel(UIParameterInfoBase.eLabelType.ATK_ELEM_NAME);
            ui_param_obj.SetLabel(UIParameterInfoBase.eLabelType.ARCANA_NAME);
            ui_param_obj.SetLabel(UIParameterInfoBase.eLabelType.ABILITY_TYPE_NAME);
            ui_param_obj.SetLabel(UIParameterInfoBase.eLabelType.ATK_ELEM_NOW);
            ui_param_obj.SetLabel(UIParameterInfoBase.eLabelType.DEF_NOW);
            ui_param_obj.SetLabel(UIParameterInfoBase.eLabelType.DEF_ORIGIN);
            ui_param_obj.SetLabel(UIParameterInfoBase.eLabelType.COST_ETHER_NOW);
            ui_param_obj.SetLabel(UIParameterInfoBase.eLabelType.GENDER);
            ui_param_obj.SetCostLib();
            ui_param_obj.SetActiveAirAttackIcon();

            //必殺技	
            UISpecialMotion ui_sp_motion_obj = new UISpecialMotion(this.m_sp_motion_obj);
            ui_sp_motion_obj.SetSkill(this.m_weapon);

            //リーダースキル	
            UIPassiveAbility ui_leader_skill_obj = new UIPassiveAbility(this.m_leader_skill_obj, this.m_weapon);
            ui_leader_skill_obj.DrawSkill();


            //オプションスキル
            var option_infos = UIOptionIcons.GetOptionInfosFromServerCache(this.m_weapon.options);
            this.m_option_icons.LoadIcon(option_infos);
            this.m_option_icons.DrawIcons(option_infos, this.m_abiliry_icons, this.m_weapon.options);

            SkillMessage[] ui_skill_message_skill_objs = this.m_abirity_option_obj.GetComponentsInChildren<SkillMessage>(true);

            foreach (var option_skill_item in ui_skill_message_skill_objs.Select((SkillMessage _value, int _index) => new { value = _value, index = _index }))
            {
                if (option_skill_item.index >= this.m_weapon.options.Length)
                {
                    option_skill_item.value.gameObject.SetActive(false);
                }
                else
                {
                    option_skill_item.value.SetMessage(option_infos[option_skill_item.index]);
                    option_skill_item.value.gameObject.SetActive(true);
                }
            }

            //絆スキル	
            if (this.m_weapon.kizuna_skill_id > 0)
            {
                UIKizunaSkill ui_kizuna_skill_obj = new UIKizunaSkill(this.m_kizuna_skill_obj);
                ui_kizuna_skill_obj.SetSkill(m_weapon,true);
                this.m_kizuna_skill_obj.gameObject.SetActive(true);
            }
            else
            {
                this.m_kizuna_skill_obj.gameObject.SetActive(false);
            }

            SkillMessage ui_message_skill_obj = this.m_kizuna_skill_obj.GetComponentsInChildren<SkillMessage>(true)[0];
            ui_message_skill_obj.SetMessage(this.m_weapon.kizuna_skill_id, SkillMessage.SkillType.KizunaSkill);
        }

		//武器が変わったとき
		protected virtual void OnPressWeaponIcon( int _select_idx )
        {
            if (!PopupListManager.instance.IsActivePopupORNothingActivePopup(this) || this.state != eState.OPEN_DONE)
            {
                return;
            }

			//現在選択中のものならば抜ける
			if (this.m_select_weapon_index == _select_idx)
			{
				return;
			}
            
			//選択時のSE再生
            SoundUtil.PlaySE_PositiveButton();
				
			//現在のカーソルを全員非表示にする
			var weapon_icons = m_grid_weapon_icon.GetComponentsInChildren<IconWeapon>();
			foreach( var select_with_cursor in weapon_icons )
			{
				select_with_cursor.SetActive_SelectCursor(false);
			}

			//選択したユニットのカーソルを表示にする
			var object_unit_icon_prefab = m_grid_weapon_icon.transform.FindChild("WeaponIcon" + _select_idx);
            // Found by the "WeaponIcon" + index name that LoadWeaponIcon gives each icon.
            var weapon_icon = object_unit_icon_prefab.GetComponent<IconWeapon>();
			weapon_icon.SetActive_SelectCursor(true);
				
			//所持しているユニットテーブルから選んだユニットのデータに入れ替える
			this.m_select_weapon_index = _select_idx;
            // The new index reads the matching entry of the same list the icons were built from.
            this.m_weapon = this.m_selectable_weapon_list[this.m_select_weapon_index];

            this.HideHeros();

            //ロードしてからtexture等張り替えるのでLoaddoneの前に呼び出さないと消える(※互換のため)
			this.DrawHero( );

            this.SetUnitParam();
            // Here the button depends on red_star and not being a friend, without the rarity test
            // that Load applies.
            this.m_style_change_button.gameObject.SetActive(this.m_weapon.red_star && m_is_friend_unit == false); //神化形態の時はボタンをアクティブに
        }

		/// <summary>
		/// The guard matches the other handlers. The zoom popup receives the currently selected
		/// weapon.
		/// </summary>
		public void OnClickIllustZoom()
		{
            if (!PopupListManager.instance.IsActivePopupORNothingActivePopup(this) || this.state != eState.OPEN_DONE)
            {
                return;
            }

            SoundUtil.PlaySE_PositiveButton();
			//立絵拡大ページへ
			PopupListManager.instance.Open<PopupHeroIllust>(this.m_weapon);
		}

        /// <summary>
        /// The sound plays before the rarity and red_star test, so it also plays when no dialog
        /// opens.
        /// </summary>
        public void OnClickStyleChange()
        {
            if (!PopupListManager.instance.IsActivePopupORNothingActivePopup(this) || this.state != eState.OPEN_DONE)
            {
                return;
            }

            SoundUtil.PlaySE_PositiveButton();

			//グランディヴァ以上かつ神化形態持ちならば続行、以下ならば抜ける
			if (OKUtility.HIGH_RARITY <= m_weapon.rarity && m_weapon.red_star)
			{
				//神化の確認ダイアログを表示する
				PopupCommonWindow.CommonWindowParam window_data = new PopupCommonWindow.CommonWindowParam(PopupCommonWindow.eButtonType.OK_CANCEL, string.Empty, string.Empty);

                s_window_text.Record window_text = StaticTextLoader.GetWindowText("ConfirmChangeLegendRare");
                // When the text record is missing, the title and comment stay empty strings.
                if (window_text != null)
                {
                    window_data.title = window_text.title;
                    window_data.comment = window_text.contents;
                }

            	var popup = PopupListManager.instance.Open<PopupCommonWindow>(window_data);

				// OK calls ServerRequestStyleChange by name; cancel does nothing here.
				popup.SetOkButtonEvent(this, "ServerRequestStyleChange", null);
            }
		}

		public void OnClickClose( )
		{
            if (!PopupListManager.instance.IsActivePopupORNothingActivePopup(this) || this.state != eState.OPEN_DONE)
            {
                return;
            }

            SoundUtil.PlaySE_NegativeButton();

			//閉じる
			this.Close(false, null);
		}

        #region ServerConnects
        /// <summary>
        /// Friend units are never changed, even if this is reached.
        /// </summary>
        private void ServerRequestStyleChange()
        {
            if (m_is_friend_unit == true)
            {
                return;
            }

            //神化形態への変更
            this.StartCoroutine(_ServerRequestStyleChange());
        }

        /// <summary>
        /// Sends the request and polls once per frame until it finishes. On success, the response
        /// is applied to the cache and m_weapon is fetched again by id so it points at the updated
        /// data; then the illustration and all weapon icons are redrawn. On failure, an error popup
        /// offers retry, which restarts this coroutine and sends the request again.
        /// </summary>
        private IEnumerator _ServerRequestStyleChange()
        {
            ServerManager.WeaponStyleChange.instance.Request(GlobalObject.Instance.user_guid, this.m_weapon.id);
            while (!ServerManager.WeaponStyleChange.instance.IsFinished())
            {
                yield return null;
            }

            if (ServerManager.WeaponStyleChange.instance.isSuccess)
            {
                ServerManager.WeaponStyleChange.instance.Reflection();

                //更新後の武器データを取得する
                this.m_weapon = Array.Find(ServerCache.cacheGameData.userWeapons, (WeaponParams w) => { return w.id == this.m_weapon.id; });

                this.HideHeros();
                this.DrawHero();

                IconWeapon.RefreshDraw();
            }
            else
            {
                //エラー
                ServerErrorManager.Setup(ServerManager.WeaponStyleChange.instance.GetErrorData(),
                                              ServerErrorManager.eButtonType.RETRY,
                                              new PopupServerError.RetryMethod
                                              (
                                                  delegate() 
                                                  {
                                                      StartCoroutine(_ServerRequestStyleChange());
                                                  }
                                              ),
                                              null);
            }
        }
        #endregion

        #region PublicMethod
        /// <summary>
        /// For friend units m_friend_data must be non-null, because its leader unit is read
        /// directly.
        /// </summary>
        private UserUnit GetUnitData()
        {
            if (this.m_is_friend_unit)
            {
                return m_friend_data.leader_unit;
            }

            return this.m_weapon.unitData;
        }

        /// <summary>
        /// Releases the option icons loaded by the parameter setup.
        /// </summary>
        public override void OnPopupCloseDone()
        {
            base.OnPopupCloseDone();
            m_option_icons.UnLoadIcon();
        }

        /// <summary>
        /// フレンドデータの有無に応じて左と右の素材を切り替えます
        /// </summary>
        private void ChangeShowObjects()
        {
            // The friend layout is chosen whenever the illustration parent is the friend one,
            // which includes SetData's int fallback. Nothing in this class switches back to the
            // own-unit layout.
            if (this.m_use_illust_trans == this.m_friend_illust_trans)
            {
                // The own-unit info object is optional and is skipped when unassigned.
                if (this.m_my_unit_info_transform)
                {
                    this.m_my_unit_info_transform.gameObject.SetActive(false);
                }
                this.m_select_option_trans.gameObject.SetActive(false);
                this.m_friend_info_trans.gameObject.SetActive(true);
            }
        }
        #endregion

    }
