/*
 * Calls MarkAsChanged on this GameObject's UIWidget every frame so NGUI rebuilds it, for example
 * after its localized text changes. RequireComponent makes sure the widget is present when the
 * component is added.
 */
using UnityEngine;

/// <summary>
/// ローカライズテキストを使用するUIWidgetに使用するスクリプト
/// </summary>
[RequireComponent(typeof(UIWidget))]
public class UIWidgetUpdater : MonoBehaviour 
{
    /// <summary>
    /// 制御するウィジット
    /// </summary>
    UIWidget m_target_widget = null;
    
    void Awake()
    {
        m_target_widget = GetComponent<UIWidget>();	
    }
    
    void Update()
    {
        // 毎フレームUIWidgetを更新
        if(m_target_widget != null)
        {
            m_target_widget.MarkAsChanged();
        }
    }
}
