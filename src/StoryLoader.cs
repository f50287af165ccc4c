/*
 * Loads a story sheet as a list of lines from a JSON file under StreamingAssets/Story, named after
 * the sheet. The file is read through a UnityWebRequest on a file URL. Each StoryData entry
 * carries one line's speaker, text, background, three portrait slots, zoom code, audio and still
 * image. The JSON must be an object whose items array matches these fields.
 */
using Cysharp.Threading.Tasks;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

[System.Serializable]
public class StoryData
{
    public string Name = "";
    [Multiline(3)]
    public string Talk = "";
    public string Place = "";
    public string Left = "";
    public string Center = "";
    public string Right = "";
    public string Voice = "";

    public string Zoom = "";
    public string BGM = "";
    public float BgmLoopOut = -1f;
    public float BgmLoopIn = -1f;
    public string SE = "";
    public string BGV = "";
    public string Still = "";
}
[System.Serializable]
public class StoryDataListWrapper
{
    public List<StoryData> items;
}
public class StoryLoader : MonoBehaviour
{
    [SerializeField] private SpreadSheetReader spreadSheetReader;
    [SerializeField] private string spreadSheetId = "YOUR_SPREADSHEET_ID";

    public async UniTask<List<StoryData>> LoadStory(string sheetName)
    {
        // For sheet TalkData000 the path is the StreamingAssets folder, then Story, then
        // TalkData000.json.
        string path = System.IO.Path.Combine(Application.streamingAssetsPath, "Story", sheetName + ".json");
        string url = "file://" + path;

        Debug.Log($"[StoryLoader] JSON読み込み開始: {url}");

        using UnityWebRequest www = UnityWebRequest.Get(url);
        try
        {
            await www.SendWebRequest();
        }
        // The await throws on a failed request; www.result then takes the error branch below.
        catch (UnityWebRequestException) { }

        if (www.result == UnityWebRequest.Result.Success)
        {
            Debug.Log($"[StoryLoader] JSON取得成功: {sheetName}");
            // The parsed list is returned even when empty; GameView's callers treat null and empty
            // alike as a load failure.
            List<StoryData> list = ParseJson(www.downloadHandler.text);
            if (list == null || list.Count == 0)
            {
                Debug.LogError($"[StoryLoader] JSONのパース失敗またはデータ0件: {sheetName}");
            }
            return list;
        }
        else
        {
            Debug.LogError($"[StoryLoader] JSON読み込み失敗: {url}\n{www.error}");
            return null;
        }
    }

    /// <summary>
    /// JsonUtility cannot parse a top-level array, hence the wrapper with an items field. If the
    /// items key is missing or misnamed, items is null.
    /// </summary>
    private List<StoryData> ParseJson(string json)
    {
        StoryDataListWrapper wrapper = JsonUtility.FromJson<StoryDataListWrapper>(json);
        return wrapper?.items;
    }
}
