/*
 * Base class for game behaviours. It adds a reflection check that logs serialized references left
 * unassigned, and lazily created accessors for the Sns component on the Global object and for a
 * GL3TransformEx wrapper around this transform.
 */
using UnityEngine;
using System.Reflection;

public class GMonoBehaviour : MonoBehaviour
{
    Sns m_sns;
    GL3TransformEx m_transformex;

    /// <summary>
    /// SerializeFieldにアタッチーだけで、Inspector上で編集できないGameObjectがないかをチェック
    /// 抜けているオブジェクトのパスをLOGにエラー表示します
    /// Awake ～ Updateの間(Start以前)に実行
    /// </summary>
    protected void AttachFieldCheck()
    {
        FieldInfo[] infos = this.GetType().GetFields(BindingFlags.NonPublic | BindingFlags.Instance);

        foreach (FieldInfo info in infos)
        {
            foreach (object obj in info.GetCustomAttributes(false))
            {
                if (obj.GetType() == typeof(UnityEngine.SerializeField))
                {
                    // Equals(null) also catches Unity objects that are missing or destroyed, which
                    // compare equal to null even though the reference is set.
                    if (info.GetValue(this) == null || info.GetValue(this).Equals(null))
                    {
                        Debug.LogError(
                            "【GameObjectのリンク切れ】\n"
                            + "GameObject\t[ " + this.gameObject.name + " ]\n"
                            + "Component\t[ " + this.GetType().Name + " ]\n"
                            + "Field\t\t[ " + info.Name + " ]\n"
                            , this.gameObject);

                        // The break leaves only the attribute loop, so one error is logged per
                        // field and the scan goes on with the next field.
                        break;
                    }
                }
            }
        }
    }

    protected Sns sns {
        get {
            if( m_sns == null ){
                // When Global is absent, null is returned and nothing is cached, so the search
                // runs again on the next access.
                if( GameObject.Find( "Global" ) == null )
                    return null;

                m_sns = GameObject.Find( "Global" ).GetComponent<Sns>();
            }
            return m_sns;
        }
    }

    public GL3TransformEx transformex {
        get {
            if( m_transformex == null ){
                m_transformex = new GL3TransformEx( transform );
            }
            return m_transformex;
        }
    }
}
