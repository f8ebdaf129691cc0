/// <summary>
/// Holds enums shared by the GL3 tools.
/// </summary>
public class GL3Enum
{
	
	
	/// <summary>
	/// 文字出力のパラメータ.
	/// </summary>
	public enum TextAlign{
		/// <summary>
		/// GL3SpriteValue reads this to set how digits line up.
		/// </summary>
		Center, // 中央
		Left,   // 左
		Right,  // 右
	}
	
}
