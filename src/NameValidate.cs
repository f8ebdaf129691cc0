/*
 * Checks a player-entered name and fills a popup explaining why it was rejected. IsValid trims the
 * name, returns Empty when nothing is left (for example "   ") and returns Invalid when it
 * contains any word from the loaded NG word list. SetupInvalidName turns that result into the
 * matching caution text.
 */
using UnityEngine;

internal static class NameValidate
{
    public enum Result { Valid = 0, Empty, Invalid }
    public static NameValidate.Result IsValid(string _name)
    {
        _name = _name.Trim();
        if (string.IsNullOrEmpty(_name))
        {
            return Result.Empty;
        }

        var list = StaticTextLoader.s_mNgWord.records;
        // When no list is loaded, every non-empty name passes.
        if (list != null)
        {
            foreach (var record in list)
            {
                // This is an ordinal substring match, and one hit anywhere ends the scan.
                if (_name.Contains(record.ng_word))
                {
                    return Result.Invalid;
                }
            }
        }

        return Result.Valid;
    }

    public static void SetupInvalidName(PopupCommonWindow _popup, Result _result)
    {
        _popup.Init(PopupCommonWindow.eButtonType.OK_ONLY);
        var windowTextKey = "CautionInvalidName";
        if(_result == Result.Empty)
        {
            windowTextKey = "CautionEmptyName";
        }
        // If the key has no window text, the popup keeps its OK-only layout and no title or
        // comment is set here.
        var data = StaticTextLoader.GetWindowText(windowTextKey);
        if(data != null)
        {
            _popup.SetTitle(data.title);
            _popup.SetComment(data.contents);
        }
    }
}
