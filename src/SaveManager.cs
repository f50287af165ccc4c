/*
 * Keeps one persistent SaveManager alive across scene loads and handles game saves as JSON files
 * in a SaveData folder one level above Application.dataPath. Slot saves take two steps:
 * SetPendingSave stores a deep copy, then SaveToSlot writes it to an in-memory cache and to disk.
 * Slot loads read the cache first and fall back to disk. A separate main save file and an autosave
 * file are also handled, and the autosave holds dialogue progress. The class also passes small
 * values between scenes (selected load data, return scene, next view name) and keeps a
 * first-launch flag in PlayerPrefs.
 */
using System.IO;
using System.Text;
using UnityEngine;

public class SaveManager : MonoBehaviour
{
    private const string AutoSaveFileName = "autosave.json";

    /// <summary>
    /// このゲーム起動中にタイトル演出を表示済みかのフラグ
    /// </summary>
    public bool HasShownTitleIntroThisSession { get; private set; } = false;
    /// <summary>
    /// The flag lives only in memory, so it is false again on every new launch.
    /// </summary>
    public void MarkTitleIntroShown()
    {
        HasShownTitleIntroThisSession = true;
    }

    /// <summary>
    /// ゲームを初回起動
    /// </summary>
    public bool IsFirstLaunch
    {
        get
        {
            // A missing key reads as 1, so a fresh install counts as a first launch until
            // MarkFirstLaunchCompleted stores 0.
            return PlayerPrefs.GetInt("FirstLaunch", 1) == 1;
        }
    }

    /// <summary>
    /// 初回起動限定処理完了
    /// </summary>
    public void MarkFirstLaunchCompleted()
    {
        PlayerPrefs.SetInt("FirstLaunch", 0);
        // PlayerPrefs.Save writes the flag to storage now, instead of waiting for a normal
        // application quit.
        PlayerPrefs.Save();
    }


    public void SetReturnScene(string sceneName)
    {
        ReturnSceneName = sceneName;
    }

    /// <summary>
    /// ReturnSceneName starts as "00_Title", so defaultScene is used only after SetReturnScene has
    /// been given null or an empty string.
    /// </summary>
    public string GetReturnSceneOrDefault(string defaultScene = "00_Title")
    {
        if (!string.IsNullOrEmpty(ReturnSceneName))
        {
            return ReturnSceneName;
        }

        return defaultScene;
    }

    public static SaveManager Instance { get; private set; }
    public SaveData PendingSave { get; private set; }
    public byte[] PendingThumbnailPng { get; private set; }

    /// <summary>
    /// BeforeSceneLoad runs this before the first scene loads, so Instance exists even if no scene
    /// contains a SaveManager; AddComponent runs Awake at once, which sets Instance.
    /// </summary>
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    static void Bootstrap()
    {
        if (Instance != null) return;
        var go = new GameObject("SaveManager");
        go.AddComponent<SaveManager>();
    }

    void Awake()
    {
        // Any second SaveManager, such as one placed in a scene, destroys itself, so the first one
        // to wake stays the single instance.
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;
        // DontDestroyOnLoad works only on root GameObjects, so the parent is removed before the
        // call.
        transform.parent = null;     // シーン直下に必ず持ち上げ
        DontDestroyOnLoad(gameObject);
    }

    string GetSaveFolderPath()
    {
        // The "/.." puts the folder beside the data folder rather than inside it.
        return Application.dataPath + "/../SaveData";
    }

    string GetAutoSaveFilePath()
    {
        return GetSaveFolderPath() + "/" + AutoSaveFileName;
    }


    string GetSaveFilePath()
    {
        return GetSaveFolderPath() + "/savedata.json";
    }

    string GetSlotFilePath(int slotIndex)
    {
        return GetSaveFolderPath() + $"/slot_{slotIndex}.json";
    }

    string GetSlotThumbPath(int slotIndex)
    {
        return GetSaveFolderPath() + $"/slot_{slotIndex}_thumb.png";
    }

    /// <summary>
    /// Both arrays have 12 entries, so slot indices must be 0 to 11; any other index throws
    /// IndexOutOfRangeException in the slot methods before any file is touched.
    /// </summary>
    SaveData[] slots = new SaveData[12];
    byte[][] slotThumbs = new byte[12][];

    public void SetPendingSave(SaveData data, byte[] thumbnailPng)
    {
        // The ToJson/FromJson round trip deep-copies the serializable fields, so later edits to
        // the caller's object do not change the pending save; the thumbnail array is stored by
        // reference.
        PendingSave = JsonUtility.FromJson<SaveData>(JsonUtility.ToJson(data));
        PendingThumbnailPng = thumbnailPng;
    }

    public void SaveToSlot(int slotIndex)
    {
        // Without a pending save, neither the cache nor the files change.
        if (PendingSave == null) return;

        // メモリにキャッシュ
        slots[slotIndex] = JsonUtility.FromJson<SaveData>(JsonUtility.ToJson(PendingSave));
        // The cache keeps its own copy, so later changes to the PendingSave object do not alter
        // this slot.
        slotThumbs[slotIndex] = PendingThumbnailPng;

        // フォルダと保存先
        string folderPath = GetSaveFolderPath();
        string filePath = GetSlotFilePath(slotIndex);

        // フォルダが無ければ作る
        if (!Directory.Exists(folderPath))
        {
            Directory.CreateDirectory(folderPath);
        }

        // Json書き込み
        string json = JsonUtility.ToJson(PendingSave);
        File.WriteAllText(filePath, json, Encoding.UTF8);

        Debug.Log($"スロット{slotIndex}に保存: {filePath}");

        // サムネ書き込み
        if (PendingThumbnailPng != null && PendingThumbnailPng.Length > 0)
        {
            string thumbPath = GetSlotThumbPath(slotIndex);
            File.WriteAllBytes(thumbPath, PendingThumbnailPng);
            Debug.Log($"サムネイル保存: {thumbPath}");
        }
    }

    /// <summary>
    /// Returns the cached object itself, not a copy, so a caller's edits change the cache until the
    /// next SaveToSlot for this slot.
    /// </summary>
    public SaveData LoadFromSlot(int slotIndex)
    {
        // メモリ優先
        if (slots[slotIndex] != null)
        {
            return slots[slotIndex];
        }

        // 無ければファイルから
        string filePath = GetSlotFilePath(slotIndex);
        if (File.Exists(filePath))
        {
            string json = File.ReadAllText(filePath, Encoding.UTF8);
            // The file is parsed once and then cached, so later changes to the file are not seen
            // in this session.
            slots[slotIndex] = JsonUtility.FromJson<SaveData>(json);
            Debug.Log($"スロット{slotIndex}をロード: {filePath}");
            return slots[slotIndex];
        }

        return null;
    }

    public byte[] LoadThumbFromSlot(int slotIndex)
    {
        if (slotThumbs[slotIndex] != null)
        {
            return slotThumbs[slotIndex];
        }

        string thumbPath = GetSlotThumbPath(slotIndex);
        if (File.Exists(thumbPath))
        {
            slotThumbs[slotIndex] = File.ReadAllBytes(thumbPath);
            Debug.Log($"サムネイルをロード: {thumbPath}");
            return slotThumbs[slotIndex];
        }

        return null;
    }

    /// <summary>
    /// Only the JSON data is checked; a slot can count as filled with no thumbnail.
    /// </summary>
    public bool HasSlotData(int slotIndex)
    {
        if (slots[slotIndex] != null) return true;
        return File.Exists(GetSlotFilePath(slotIndex));
    }

    /// <summary>
    /// データを保存
    /// </summary>
    /// <param name="data"></param>
    public void Save(SaveData data)
    {
        // もらったデータをjsonにシリアライズ
        string json = JsonUtility.ToJson(data);
        Debug.Log($"SaveData \n{json}");

        // フォルダが存在するか確認
        string folderPath = GetSaveFolderPath();
        string filePath = GetSaveFilePath();

        // Check creates the folder, plus a file holding an empty SaveData if none exists; that
        // file is then overwritten below.
        Check(folderPath, filePath);

        Debug.Log($"セーブ先: {filePath}");
        // false truncates any existing content, so the file holds only the new JSON.
        bool append = false;

        using (StreamWriter sw = new StreamWriter(filePath, append, Encoding.GetEncoding("UTF-8")))
        {
            sw.Write(json);
        }

        Debug.Log("セーブ完了");
    }

    // === オートセーブ・台詞進行 ===
    public bool HasAutoSave()
    {
        return File.Exists(GetAutoSaveFilePath());
    }

    /// <summary>
    /// オートセーブを削除。
    /// </summary>
    public void ClearAutoSave()
    {
        string path = GetAutoSaveFilePath();
        if (File.Exists(path))
        {
            File.Delete(path);
            Debug.Log($"オートセーブ削除: {path}");
        }
    }

    /// <summary>
    /// オートセーブを保存する。
    /// </summary>
    public void SaveAuto(SaveData data)
    {
        // A null argument leaves any existing autosave untouched.
        if (data == null)
        {
            return;
        }

        string folderPath = GetSaveFolderPath();
        string filePath = GetAutoSaveFilePath();

        if (!Directory.Exists(folderPath))
        {
            Directory.CreateDirectory(folderPath);
            Debug.Log($"フォルダを作成しました: {folderPath}");
        }

        string json = JsonUtility.ToJson(data);
        using (StreamWriter sw = new StreamWriter(filePath, false, Encoding.GetEncoding("UTF-8")))
        {
            sw.Write(json);
        }
    }

    /// <summary>
    /// オートセーブを読み込む。
    /// </summary>
    public SaveData LoadAuto()
    {
        string filePath = GetAutoSaveFilePath();
        if (!File.Exists(filePath))
        {
            return null;
        }

        using (StreamReader sr = new StreamReader(filePath, Encoding.GetEncoding("UTF-8")))
        {
            string json = sr.ReadToEnd();
            // Returns null only when the file is missing; otherwise it returns whatever FromJson
            // parses.
            return JsonUtility.FromJson<SaveData>(json);
        }
    }

    /// <summary>
    /// 最後に実行した台詞テーブルと行番号を取り出す。
    /// </summary>
    public bool TryGetTalkProgress(out string sheetName, out int lineIndex)
    {
        // The out values are set before any return, so a false result always comes with "" and 0.
        sheetName = "";
        lineIndex = 0;

        SaveData data = LoadAuto();
        if (data == null)
        {
            return false;
        }

        // An autosave with no sheet name counts as having no dialogue progress.
        if (string.IsNullOrEmpty(data.CurrentSheetName))
        {
            return false;
        }

        sheetName = data.CurrentSheetName;
        lineIndex = data.CurrentLineIndex;
        return true;
    }

    /// <summary>
    /// 台詞の進行状態をオートセーブへ保存する。
    /// </summary>
    public void SetTalkProgress(string sheetName, int lineIndex, string previewName = "", string previewTalk = "")
    {
        // Read, change, write: fields of an existing autosave other than these five are kept.
        SaveData data = LoadAuto() ?? new SaveData();
        data.CurrentSheetName = sheetName ?? "";
        // Negative indices are clamped, so -3 is stored as 0.
        data.CurrentLineIndex = Mathf.Max(0, lineIndex);
        data.PreviewName = previewName ?? "";
        data.PreviewTalk = previewTalk ?? "";
        // Local time, to the minute, in year/month/day hour:minute form.
        data.SavedAt = System.DateTime.Now.ToString("yyyy/MM/dd HH:mm");
        SaveAuto(data);
    }

    public void ClearTalkProgress()
    {
        ClearAutoSave();
    }


    public SaveData SelectedLoadData { get; private set; }
    public void SetSelectedLoadData(SaveData data)
    {
        // Null is ignored and keeps the earlier selection; use ClearSelectedLoadData to reset it.
        if (data == null) return;

        SelectedLoadData = JsonUtility.FromJson<SaveData>(JsonUtility.ToJson(data));
    }
    public void ClearSelectedLoadData()
    {
        SelectedLoadData = null;
    }

    /// <summary>
    /// データを読み込む
    /// </summary>
    /// <returns></returns>
    public SaveData Load()
    {
        string folderPath = GetSaveFolderPath();
        string filePath = GetSaveFilePath();

        // Check writes an empty SaveData file when none exists, so a first Load parses and returns
        // that new empty data.
        Check(folderPath, filePath);

        if (File.Exists(filePath))
        {
            using (StreamReader sr = new StreamReader(filePath, System.Text.Encoding.GetEncoding("UTF-8")))
            {
                string json = sr.ReadToEnd();

                SaveData data = JsonUtility.FromJson<SaveData>(json);

                Debug.Log($"ロード完了: {json}");

                return data;
            }
        }
        else
        {
            Debug.Log("セーブファイルが見つかりません。新規作成します。");

            return new SaveData();
        }
    }

    /// <summary>
    /// セーブデータが存在しているかを確認
    /// </summary>
    /// <returns></returns>
    public bool HasSaveData()
    {
        // Save and Load both create the file through Check, so this is true after either has been
        // called.
        return File.Exists(GetSaveFilePath());
    }

    private void Check(string folderPath, string filePath)
    {
        if (!Directory.Exists(folderPath))
        {
            Directory.CreateDirectory(folderPath);

            Debug.Log($"フォルダを作成しました: {folderPath}");
        }

        if (!File.Exists(filePath))
        {
            // 空のSaveDataをJsonにして保存
            string json = JsonUtility.ToJson(new SaveData());
            File.WriteAllText(filePath, json, Encoding.UTF8);

            Debug.Log($"セーブファイルを作成しました: {filePath}");
        }
    }


    // 一時保存データをロード用データとして複製する
    public void UsePendingAsLoadData()
    {
        // Works like SetSelectedLoadData, but copies from the pending save; with no pending save,
        // the current selection stays.
        if (PendingSave == null) return;
        SelectedLoadData = JsonUtility.FromJson<SaveData>(JsonUtility.ToJson(PendingSave));
    }

    // Exploreへ入る先をView名で指定する
    public string NextOpenViewName { get; private set; }
    public void SetNextOpenView(string viewName) { NextOpenViewName = viewName; }
    /// <summary>
    /// A one-time read: it returns the stored view name, or null if none was set, and clears it so
    /// the next call gets null.
    /// </summary>
    public string ConsumeNextOpenView()
    {
        string v = NextOpenViewName;
        NextOpenViewName = null;
        return v;
    }

    /// <summary>
    /// 戻り先のシーン名。
    /// </summary>
    public string ReturnSceneName { get; private set; } = "00_Title";

}
