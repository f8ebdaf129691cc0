/*
 * Keeps edge-of-screen indicator icons for town objects that are scrolled out of view. Each
 * tracked object gets an IconSet, which is a pair of instances placed under a left grid and a
 * right grid. AddIcon reuses pooled sets from a queue before it creates new ones with a fresh
 * static id. Each frame, Update shows the left or right copy depending on whether the object's
 * viewport x is below 0 or above 1, and hides both when the object is on screen. It also drops
 * sets whose object is gone or hidden, and repositions a grid only when one of its icons changed.
 * Tapping an icon moves the town camera to its object.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class MedalSearch : GMonoBehaviour
{
    /// <summary>
    /// 装備アイコンセット
    /// </summary>
    public class IconSet
    {
        public uint m_id;
        public TownObjectBase m_object;
        public GameObject m_left_go;
        public GameObject m_right_go;
        private UISprite m_left_sprite;
        private UISprite m_right_sprite;

        /// <summary>
        /// Both instances are named with the id as text, and OnTapMedalIcon uses that name to find
        /// the set again. Each prefab needs a child named "Icon" with a UISprite.
        /// </summary>
        public IconSet(uint _id, TownObjectBase _obj, GameObject _leftObj, GameObject _rightObj, Transform _leftParent, Transform _rightParent)
        {
            m_id = _id;
            m_left_go = GL3UIUtility.CreateInstance(_leftObj, _leftParent, m_id.ToString());
            m_right_go = GL3UIUtility.CreateInstance(_rightObj, _rightParent, m_id.ToString());
            m_left_sprite = m_left_go.transform.Find("Icon").GetComponent<UISprite>();
            m_right_sprite = m_right_go.transform.Find("Icon").GetComponent<UISprite>();
            Activate(_obj);
        }

        /// <summary>
        /// Runs both at creation and when a pooled set is reused. It only retargets the object and
        /// sprite names and does not reactivate the GameObjects; Update turns them on through
        /// SetActivateLeft and SetActivateRight.
        /// </summary>
        public void Activate(TownObjectBase _obj)
        {
            m_object = _obj;

            //画像表示更新
            string spriteName = _obj.GetIconSpriteName();
            if (m_left_sprite != null)
            {
                m_left_sprite.spriteName = spriteName;
            }
            if (m_right_sprite != null)
            {
                m_right_sprite.spriteName = spriteName;
            }
        }

        public void Deactivate()
        {
            m_left_go.SetActive(false);
            m_right_go.SetActive(false);
        }

        /// <summary>
        /// 強制的にアクティブにするフラグを立てる
        /// </summary>
        /// <param name="_activate"></param>
        /// <returns></returns>
        public bool SetActivateLeft(bool _activate)
        {
            // Returns true only when the active state actually changes, which Update takes as the
            // cue to reposition the grid. For example, asking an already active left icon to be
            // active returns false, and no reposition follows.
            bool activate = (m_left_go.activeSelf != _activate) ? true : false;

            if (activate)
            {
                m_left_go.SetActive(_activate);
            }

            return activate;
        }

        /// <summary>
        /// 強制的にアクティブにするフラグを立てる
        /// </summary>
        /// <param name="_activate"></param>
        /// <returns></returns>
        public bool SetActivateRight(bool _activate)
        {
            // Same rule as SetActivateLeft, applied to the right instance.
            bool activate = (m_right_go.activeSelf != _activate) ? true : false;

            if (activate)
            {
                m_right_go.SetActive(_activate);
            }

            return activate;
        }
    }
    //inspecter参照

    [SerializeField]
    private UIGrid m_grid_left = null;
    [SerializeField]
    private UIGrid m_grid_right = null;
    [SerializeField]
    private GameObject m_left_originarl_go = null;
	[SerializeField]
    private GameObject m_right_originarl_go = null;

    //ローカル
    private List<IconSet> m_active_icon_list = new List<IconSet>();
    private Queue<IconSet> m_deactive_queue = new Queue<IconSet>();
    /// <summary>
    /// Static, so ids keep rising across every MedalSearch. Because of the pre-increment the first
    /// id is 1, leaving 0 as the "no icon" value that AddIcon returns and RemoveIcon ignores.
    /// </summary>
    private static uint s_id = 0;

    public List<IconSet> medalInductionList
    {
        get
        {
            return m_active_icon_list;
        }
    }

    /// <summary>
    /// アイコン追加
    /// </summary>
    /// <param name="_obj">対象オブジェクト</param>
    /// <returns></returns>
    public uint AddIcon(TownObjectBase _obj)
    {
        if (_obj == null)
        {
            return 0;
        }

        IconSet setData = null;
        // A pooled set keeps its original id and instances, so an id can come back attached to a
        // different object.
        if (m_deactive_queue.Count > 0)
        {
            setData = m_deactive_queue.Dequeue();
            setData.Activate(_obj);
        }
        else
        {
            setData = new IconSet(++s_id, _obj, m_left_originarl_go, m_right_originarl_go, m_grid_left.transform, m_grid_right.transform);
        }
        m_active_icon_list.Add(setData);
        return setData.m_id;
    }

    /// <summary>
    /// Same pooling path as AddIcon, but it returns the set itself, and null for a null object.
    /// </summary>
    public IconSet AddIconGetData(TownObjectBase _obj)
    {
        if (_obj == null)
        {
            return null;
        }

        IconSet setData = null;
        if (m_deactive_queue.Count > 0)
        {
            setData = m_deactive_queue.Dequeue();
            setData.Activate(_obj);
        }
        else
        {
            setData = new IconSet(++s_id, _obj, m_left_originarl_go, m_right_originarl_go, m_grid_left.transform, m_grid_right.transform);
        }
        m_active_icon_list.Add(setData);
        return setData;
    }

    /// <summary>
    /// アイコン削除
    /// </summary>
    /// <param name="_id"></param>
    public void RemoveIcon(uint _id)
    {
        if (_id == 0) { return; }
        if (m_active_icon_list.Count == 0) { return; }
        // If no active set has this id, Find yields null and _DeactivateIcon does nothing.
        _DeactivateIcon(m_active_icon_list.Find(o => o.m_id == _id));
    }

    /// <summary>
    /// 破壊
    /// </summary>
    /// <param name="_iconSet"></param>
    private void _DeactivateIcon(IconSet _iconSet)
    {
        // Hiding the set, removing it from the active list and queuing it for reuse happen
        // together, so a deactivated set moves straight into the pool.
        if (_iconSet != null)
        {
            _iconSet.Deactivate();
            m_active_icon_list.Remove(_iconSet);
            m_deactive_queue.Enqueue(_iconSet);
        }
    }

    private void Update()
    {
        //タウンマネージャーが読み込み完了していない
        if (!TownManager.instance.isLoaded)
        {
            return;
        }

        //データが無い
        if (m_active_icon_list == null || m_active_icon_list.Count <= 0)
        {
            return;
        }

        //更新処理
        IconSet iconSet = null;
        TownObjectBase townObj = null;
        bool dirtyL = false;
        bool dirtyR = false;
        // Iterating from the end lets _DeactivateIcon remove the current entry without skipping
        // the one after it.
        for (int i = m_active_icon_list.Count - 1; i >= 0; --i) //下から回す(途中削除対策
        {
            if (m_active_icon_list[i] == null)
            {
                continue;
            }

            iconSet = m_active_icon_list[i];
            townObj = iconSet.m_object;
            if (townObj == null || !townObj.IsIconDisp()) //対象が消えた or 表示しない
            {
                _DeactivateIcon(iconSet);
                continue;
            }

            // Viewport x runs from 0 to 1 across the screen. For example, x = -0.2 shows only the
            // left icon, x = 1.3 shows only the right one, and x = 0.5 hides both.
            Vector3 viewPort = TownCamera.WorldToViewportPoint(townObj.trans.position);
            if (viewPort.x < 0) //左側にフレームアウトしている
            {
                if (iconSet.SetActivateLeft(true))
                {
                    dirtyL = true;
                }
                if (iconSet.SetActivateRight(false))
                {
                    dirtyR = true;
                }
            }
            else if (viewPort.x > 1) //右側にフレームアウトしている
            {
                if (iconSet.SetActivateLeft(false))
                {
                    dirtyL = true;
                }
                if (iconSet.SetActivateRight(true))
                {
                    dirtyR = true;
                }
            }
            else //フレーム内
            {
                if (iconSet.SetActivateLeft(false))
                {
                    dirtyL = true;
                }
                if (iconSet.SetActivateRight(false))
                {
                    dirtyR = true;
                }
            }
        }

        //整列
        if (dirtyL)
        {
            m_grid_left.Reposition();
        }
        if (dirtyR)
        {
            m_grid_right.Reposition();
        }
    }

    /// <summary>
    /// メダルアイコンタップ
    /// </summary>
    public void OnTapMedalIcon()
    {
        SoundUtil.PlaySE_PositiveButton();

        //オブジェクトを特定
        int id = int.Parse(UIButton.current.gameObject.name);
        var iconSet = m_active_icon_list.Find(unit => unit.m_id == id);
        if (iconSet != null && iconSet.m_object)
        {
            // Units are centred using only their local x; other objects are centred on their world
            // position.
            if (iconSet.m_object.objType == TownObjectBase.eType.Unit)
            {
                TownCamera.instance.SetCameraPos(iconSet.m_object.trans.localPosition.x);
            }
            else
            {
                TownCamera.instance.SetCameraWPos(iconSet.m_object.trans.position);
            }
        }
    }

    /// <summary>
    /// 全部を消す
    /// </summary>
    public void RemoveAll()
    {
        if (m_active_icon_list.Count == 0) { return; }
        int loop = m_active_icon_list.Count;
        // Deactivates and pools every set first, then empties the list in a single Clear instead
        // of removing entries inside the loop.
        for (int i = 0; i < loop; ++i)
        {
            if (m_active_icon_list[i] == null)
            {
                continue;
            }
            m_active_icon_list[i].Deactivate();
            m_deactive_queue.Enqueue(m_active_icon_list[i]);
        }

        m_active_icon_list.Clear();
    }
}
