using UnityEngine;

/// <summary>
/// Base for touchable town objects. Defaults are no type, always loaded, icon shown and no icon
/// sprite name; subclasses override them.
/// </summary>
public class TownObjectBase : TouchController
{
    /// <summary>
    /// 種別.
    /// </summary>
    public enum eType
    {
        None = 0,       // 未設定
        Unit,           // ユニット
        MemoriesHouse,  // 思い出の家
        Billboard,      // かんばん
        Building,       // 建物
    }
 
    private Transform m_cache_trans = null;

    /// <summary>
    /// 種別を取得.
    /// </summary>
    public virtual eType objType
    {
        get
        {
            return eType.None;
        }
    }

    /// <summary>
    /// Transform.
    /// </summary>
    public Transform trans
    {
        get
        {
            return m_cache_trans;
        }
    }

    /// <summary>
    /// ロード完了が完了したか.
    /// </summary>
    public virtual bool isLoaded
    {
        get
        {
            return true;
        }
    }

    /// <summary>
    /// アイコンを表示するか.
    /// </summary>
    /// <returns></returns>
    public virtual bool IsIconDisp()
    {
        return true;
    }

    /// <summary>
    /// アイコンのスプライト名を取得.
    /// </summary>
    /// <returns></returns>
    public virtual string GetIconSpriteName()
    {
        return string.Empty;
    }

    /// <summary>
    /// Awake.
    /// </summary>
    protected virtual void Awake()
    {
        // Transform is cached in Awake; trans returns null if read before Awake runs or if a
        // subclass skips base.Awake.
        m_cache_trans = this.transform;
    }
}
