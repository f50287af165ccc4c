/*
 * Stores a single auto-save position in PlayerPrefs under fixed keys: a sheet name, a line index
 * and an optional spreadsheet id. Helpers check for it, write it, read it back and delete it.
 */
using UnityEngine;

public static class TalkProgressAutoSave
{
    // キー定義
    public const string KeySheetName = "autosave_talk_sheet";
    public const string KeyLineIndex = "autosave_talk_line";
    public const string KeySpreadsheetId = "autosave_talk_spreadsheet";

    /// <summary>
    /// オートセーブがあるか
    /// </summary>
    public static bool HasSave()
    {
        // Requires both the sheet and line keys; the spreadsheet id is optional.
        return PlayerPrefs.HasKey(KeySheetName)
            && PlayerPrefs.HasKey(KeyLineIndex);
    }

    /// <summary>
    /// 保存
    /// </summary>
    public static void Save(string spreadsheetId, string sheetName, int lineIndex)
    {
        // An empty sheet name writes nothing, and a negative index is stored as 0. An empty
        // spreadsheet id leaves any previously stored id in place.
        if (string.IsNullOrEmpty(sheetName))
            return;

        if (lineIndex < 0)
            lineIndex = 0;

        if (!string.IsNullOrEmpty(spreadsheetId))
            PlayerPrefs.SetString(KeySpreadsheetId, spreadsheetId);

        PlayerPrefs.SetString(KeySheetName, sheetName);
        PlayerPrefs.SetInt(KeyLineIndex, lineIndex);

        // Flushes the values to disk immediately rather than waiting for the application to exit.
        PlayerPrefs.Save();
    }

    /// <summary>
    /// 読み込み
    /// </summary>
    public static bool TryLoad(
        out string spreadsheetId,
        out string sheetName,
        out int lineIndex)
    {
        sheetName = PlayerPrefs.GetString(KeySheetName, "");
        lineIndex = PlayerPrefs.GetInt(KeyLineIndex, 0);
        spreadsheetId = PlayerPrefs.GetString(KeySpreadsheetId, "");

        return !string.IsNullOrEmpty(sheetName);
    }

    /// <summary>
    /// オートセーブを削除したいとき用
    /// </summary>
    public static void Clear()
    {
        PlayerPrefs.DeleteKey(KeySheetName);
        PlayerPrefs.DeleteKey(KeyLineIndex);
        PlayerPrefs.DeleteKey(KeySpreadsheetId);
        PlayerPrefs.Save();
    }
}
