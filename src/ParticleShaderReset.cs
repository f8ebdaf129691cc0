/*
 * On Awake, finds the shader named by shaderStr and assigns it to the shared material of this
 * ParticleSystem's renderer, which affects every renderer using that material; if the shader is
 * not found, it logs a warning.
 */
using UnityEngine;

/// <summary>
/// パーティクルの重さ軽減用スクリプト<br></br>
/// パーティクルシステムにアタッチして使用しましょう<br></br>
/// </summary>
public class ParticleShaderReset : MonoBehaviour
{
    private void Awake()
    {
        ParticleSystem particle = GetComponent<ParticleSystem>();
        Shader reset_shader = Shader.Find(shaderStr);

        if(reset_shader != null){
            particle.GetComponent<Renderer>().sharedMaterial.shader = reset_shader;
        } else {
            Debug.LogWarning( shaderStr + " シェーダーが見つかりません。" );
        }
    }
    //　指定するシェーダー
    [SerializeField]
    private string shaderStr;
}
