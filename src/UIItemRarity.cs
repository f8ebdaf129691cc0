/*
 * Maps an item rarity number to a fixed label color and writes rarity numbers or colors onto NGUI
 * labels, doing nothing for a null label.
 */
using UnityEngine;

public class UIItemRarity {
	/// <summary>
	/// Rarities 1 to 10 each have their own color; any other value returns the same color as 10.
	/// </summary>
	public static Color32 GetRarityColor(int _rarity) {
		switch (_rarity) {
		case 1: return new Color32 (0x6B, 0xB3, 0xEE, 0xFF);
		case 2: return new Color32 (0xFB, 0xC8, 0x51, 0xFF);
		case 3: return new Color32 (0xF7, 0x80, 0xF7, 0xFF);
		case 4: return new Color32 (0xFE, 0xFD, 0x54, 0xFF);
		case 5: return new Color32 (0x66, 0xFF, 0xFF, 0xFF);
		case 6: return new Color32 (0xFD, 0x74, 0x74, 0xFF);
		case 7: return new Color32 (0x87, 0x7D, 0xFE, 0xFF);
		case 8: return new Color32 (0x84, 0xFD, 0x73, 0xFF);
		case 9: return new Color32 (0xD4, 0xD4, 0xD4, 0xFF);
		case 10: return new Color32 (0xFF, 0xFF, 0xFF, 0xFF);
		default: return new Color32 (0xFF, 0xFF, 0xFF, 0xFF);
		}
	}

	public static void SetRarity( UILabel _ui_rarity_label, int _rarity) {
		if( _ui_rarity_label == null) {
			return;
		}
		_ui_rarity_label.text = string.Empty + ( _rarity);
	}

	public static void SetColor( UILabel _ui_label, int _rarity) {
		if( _ui_label == null) {
			return;
		}
		_ui_label.color = GetRarityColor( _rarity);
	}
}
