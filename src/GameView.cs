/*
 * Runs a play session: when the view opens it chooses where the story starts and plays it through
 * the talk window. It records progress whenever the view closes, the object is disabled, the app
 * is paused or the app quits. The start point is chosen in priority order: first a slot picked on
 * the load screen, then the auto-save, and otherwise a new game from the first sheet. The save,
 * load and config buttons each record progress and the return scene before switching scenes. The
 * save path also captures a thumbnail and hands a pending SaveData to SaveManager.
 */
using Cysharp.Threading.Tasks;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
public class GameView : ViewBase
{
    [SerializeField] private string spreadSheetId = "";
    [SerializeField] private TalkWindow talkWindow;
    [SerializeField] private SpreadSheetReader spreadSheetReader;
    private SaveData currentSave;
    /// <summary>
    /// Only the first GameView to wake assigns this; later instances leave it pointing at the
    /// first.
    /// </summary>
    public static GameView instance;
    /// <summary>
    /// Eight fixed entries built in Awake; DebugSave indexes this array directly, so its slot must
    /// be 0 to 7.
    /// </summary>
    private SaveData[] debugDataList;
    [SerializeField] private StoryLoader storyLoader;
    public void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }
        CreateDebugSave();
        Debug.Log("Save0=" + (SaveManager.Instance != null ? SaveManager.Instance.Load() : null));
    }
    private void Start()
    {

    }
    /// <summary>
    /// Each timestamp is taken here, so every debug entry carries the time the view woke, in the
    /// same format GoToSaveScene uses.
    /// </summary>
    private void CreateDebugSave()
    {
        debugDataList = new SaveData[]
        {
            new SaveData
            {
                CurrentSheetName = "TalkData001",
                CurrentLineIndex = 0,
                PreviewName = "",
                PreviewTalk = "デバッグ1",
                SavedAt = System.DateTime.Now.ToString("yyyy/MM/dd HH:mm")
            },
            new SaveData
            {
                CurrentSheetName = "TalkData002",
                CurrentLineIndex = 0,
                PreviewName = "",
                PreviewTalk = "デバッグ2",
                SavedAt = System.DateTime.Now.ToString("yyyy/MM/dd HH:mm")
            },
            new SaveData
            {
                CurrentSheetName = "TalkData003",
                CurrentLineIndex = 0,
                PreviewName = "",
                PreviewTalk = "デバッグ3",
                SavedAt = System.DateTime.Now.ToString("yyyy/MM/dd HH:mm")
            },
            new SaveData
            {
                CurrentSheetName = "TalkData004",
                CurrentLineIndex = 0,
                PreviewName = "",
                PreviewTalk = "デバッグ4",
                SavedAt = System.DateTime.Now.ToString("yyyy/MM/dd HH:mm")
            },
            new SaveData
            {
                CurrentSheetName = "TalkData005",
                CurrentLineIndex = 0,
                PreviewName = "",
                PreviewTalk = "デバッグ5",
                SavedAt = System.DateTime.Now.ToString("yyyy/MM/dd HH:mm")
            },
            new SaveData
            {
                CurrentSheetName = "TalkData006",
                CurrentLineIndex = 0,
                PreviewName = "",
                PreviewTalk = "デバッグ6",
                SavedAt = System.DateTime.Now.ToString("yyyy/MM/dd HH:mm")
            },
            new SaveData
            {
                CurrentSheetName = "TalkData007",
                CurrentLineIndex = 0,
                PreviewName = "",
                PreviewTalk = "デバッグ7",
                SavedAt = System.DateTime.Now.ToString("yyyy/MM/dd HH:mm")
            },
                new SaveData
            {
                CurrentSheetName = "TalkData000",
                CurrentLineIndex = 0,
                PreviewName = "",
                PreviewTalk = "デバッグ8",
                SavedAt = System.DateTime.Now.ToString("yyyy/MM/dd HH:mm")
            },
        };
    }
    /// <summary>
    /// セーブスロットにセーブ
    /// </summary>
    /// <param name="slot"></param>
    public void DebugSave(int slot)
    {
        // Stages the entry with a null thumbnail, then asks the manager to write slot number slot.
        SaveData data = debugDataList[slot];
        SaveManager.Instance.SetPendingSave(data, null);
        SaveManager.Instance.SaveToSlot(slot);
    }

    /// <summary>
    /// 開始されたら 続きから か 最初から か判定する
    /// </summary>
    public override void OnViewOpened()
    {
        base.OnViewOpened();

        SaveData loadData =
            SaveManager.Instance != null
            ? SaveManager.Instance.SelectedLoadData
            : null;
        if (loadData != null)
        {
            Debug.Log("ロードデータから再開");
            // The selection is cleared before playback so that later opens of this view fall
            // through to the auto-save instead of reloading the same slot.
            SaveManager.Instance.ClearSelectedLoadData();
            // Forget lets OnViewOpened return immediately while playback continues on its own.
            LoadGameState(loadData).Forget();
            return;
        }

   
        if (SaveManager.Instance != null)
        {
            SaveData autoData = SaveManager.Instance.LoadAuto();
            // An auto-save with an empty sheet name counts as absent, because loading a story
            // needs a sheet name.
            if (autoData != null && !string.IsNullOrEmpty(autoData.CurrentSheetName))
            {
                Debug.Log("オートセーブから再開");
                LoadGameState(autoData).Forget();
                return;
            }
        }

        Debug.Log("新規ゲーム開始");
        StartNewGame().Forget();
    }

    public override void OnViewClosed()
    {
        base.OnViewClosed();
        // Progress is written from several lifecycle hooks. Each call records the talk window's
        // current position at that moment, so a repeat writes the same position again.
        AutoSaveNow();
    }
    private void OnDisable()
    {
        AutoSaveNow();
    }

    private void OnApplicationPause(bool pause)
    {
        // Writes only when going into the background; resuming writes nothing.
        if (pause)
        {
            AutoSaveNow();
        }
    }

    private void OnApplicationQuit()
    {
        AutoSaveNow();
    }

    /// <summary>
    /// 新規ゲーム開始
    /// </summary>
    /// <returns></returns>
    public async UniTask StartNewGame()
    {
        // The same sheet name is also used by the eighth debug entry.
        string firstSheet = "TalkData000";

        List<StoryData> data = await storyLoader.LoadStory(firstSheet);
        if (data == null || data.Count == 0)
        {
            Debug.LogError("初期シートが読み込めませんでした");
            return;
        }

        talkWindow.SetCurrentSheetName(firstSheet);
        // Sets the sheet and a resume index of 0, the same calls LoadGameState makes with its
        // clamped index.
        talkWindow.SetResumeContext(firstSheet, 0);

        // Open, playback and Close are each awaited, so the window closes only after the whole
        // sequence finishes.
        await talkWindow.Open("", "");
        await talkWindow.TalkStart(data, 0.03f, 0.1f);
        await talkWindow.Close();
    }


    /// <summary>
    /// ロードデータから再開
    /// </summary>
    /// <param name="data"></param>
    /// <returns></returns>
    public async UniTask LoadGameState(SaveData data)
    {
        Debug.Log($"LoadGameState: sheet='{data.CurrentSheetName}', line={data.CurrentLineIndex}");

        currentSave = data;

        // 1️⃣ 保存されたシートを読み込み
        List<StoryData> allData = await storyLoader.LoadStory(data.CurrentSheetName);
        if (allData == null || allData.Count == 0)
        {
            Debug.LogError("ロード対象シートが読み込めませんでした");
            return;
        }

        // 2️⃣ 範囲外対策
        int startIndex = Mathf.Clamp(data.CurrentLineIndex, 0, allData.Count - 1);

        // 3️⃣ その行以降を再生
        List<StoryData> subList = allData.GetRange(startIndex, allData.Count - startIndex);

         string currentPlace = "";
        for (int i = 0; i <= startIndex; i++)
        {
            if (!string.IsNullOrEmpty(allData[i].Place))
            {
                currentPlace = allData[i].Place;
            }
        }

        // The talk window's sheet name and background are set only when a place was found, but
        // SetResumeContext below receives the sheet in either case.
        if (!string.IsNullOrEmpty(currentPlace))
        {
            talkWindow.SetCurrentSheetName(data.CurrentSheetName);
            talkWindow.SetBackground(currentPlace);
        }
        // startIndex is passed separately because subList numbers its lines from 0 again.
        talkWindow.SetResumeContext(data.CurrentSheetName, startIndex);
        await talkWindow.Open("", "");
        await talkWindow.TalkStart(subList, 0.03f, 0.1f);
        await talkWindow.Close();
    }


    /// <summary>
    /// オートセーブ
    /// </summary>
    private void AutoSaveNow()
    {

        // Returns without writing when there is no manager or window, or when the window has no
        // sheet yet, such as before any story has started.
        if (SaveManager.Instance == null || talkWindow == null)
            return;

        string sheet = talkWindow.GetCurrentSheetName();
        if (string.IsNullOrEmpty(sheet))
            return;

        int line = talkWindow.GetCurrentLineIndex();

        // Records the same four fields that a slot save stores.
        SaveManager.Instance.SetTalkProgress(
            sheet,
            line,
            talkWindow.GetCurrentPreviewName(),
            talkWindow.GetCurrentPreviewTalk()
        );
    }


    /// <summary>
    /// セーブ
    /// </summary>
    public async void GoToSaveScene()
    {
        // 今のTalkLogを保存
       AutoSaveNow();
        

        // Set before leaving so the next scene knows where to return.
        SaveManager.Instance.SetReturnScene("02_PlayGame");

        // ScreenCapture.CaptureScreenshotAsTexture must run after the frame has finished
        // rendering, hence the wait.
        await UniTask.WaitForEndOfFrame();

        // 現在画面のスクリーンショット取得
        Texture2D fullTex = ScreenCapture.CaptureScreenshotAsTexture();

        // サムネ用に縮小
        byte[] thumbnailPng = MakeThumbnailPng(fullTex, 256, 144);

        // Only the PNG bytes are needed from here on, so the full-size capture is destroyed to
        // free its memory.
        Destroy(fullTex);

        // セーブスロット一時情報を作る
        var data = new SaveData
        {
            CurrentSheetName = talkWindow.GetCurrentSheetName(),
            CurrentLineIndex = talkWindow.GetCurrentLineIndex(),
            SavedAt = System.DateTime.Now.ToString("yyyy/MM/dd HH:mm"),

            PreviewName = talkWindow.GetCurrentPreviewName(),
            PreviewTalk = talkWindow.GetCurrentPreviewTalk()
        };

        SaveManager.Instance.SetPendingSave(data, thumbnailPng);

        // セーブ画面へ
        Scene.ChangeScene("03_SaveScene").Forget();
    }

    /// <summary>
    /// Blit stretches the source to w by h on the GPU: a 1920x1080 capture becomes 256x144 at the
    /// same 16:9 ratio, while other screen ratios are squashed. ReadPixels reads from the active
    /// RenderTexture, so the temporary one is made active and the previous one restored afterwards.
    /// The temporary texture is released and the small texture destroyed, so only the byte array
    /// survives.
    /// </summary>
    private byte[] MakeThumbnailPng(Texture2D src, int w, int h)
    {
        RenderTexture rt = RenderTexture.GetTemporary(w, h, 0, RenderTextureFormat.ARGB32);

        Graphics.Blit(src, rt);

        RenderTexture prev = RenderTexture.active;
        RenderTexture.active = rt;

        Texture2D small = new Texture2D(w, h, TextureFormat.RGBA32, false);
        small.ReadPixels(new Rect(0, 0, w, h), 0, 0);
        small.Apply();

        RenderTexture.active = prev;

        RenderTexture.ReleaseTemporary(rt);

        byte[] png = small.EncodeToPNG();

        Destroy(small);

        return png;
    }

    /// <summary>
    /// ロードシーンへ
    /// </summary>
    public void GoToLoadScene()
    {
        // 今のTalkLogを保存
        AutoSaveNow();
        
        SaveManager.Instance.SetReturnScene("02_PlayGame");
        // Unlike the save path, this records only progress and the return scene, with no pending
        // save or thumbnail.
        Scene.ChangeScene("01_LoadGame").Forget();
    }

    /// <summary>
    /// ボタンのOnClick
    /// </summary>
    public void OnBackToGameClicked()
    {
       
        // Loads directly with no transition, and falls back to a fixed scene name when there is no
        // manager.
        SceneManager.LoadScene(
            SaveManager.Instance != null ? SaveManager.Instance.ReturnSceneName : "02_PlayGame"
        );
    }

    /// <summary>
    /// コンフィグへ
    /// </summary>
    public void GoToConfigScene()
    {
        // 今のTalkLogを保存
       AutoSaveNow();

        SaveManager.Instance.SetReturnScene("02_PlayGame");
        Scene.ChangeScene("06_Config").Forget();
    }
}
