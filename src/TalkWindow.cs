using Cysharp.Threading.Tasks;
using System.Collections.Generic;
using System.Threading;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

/// <summary>
/// 会話ウィンドウ（ストーリー再生）
/// StoryData を1行ずつ、背景・立ち絵・ズーム・サウンドを反映しながら表示する
/// </summary>
public class TalkWindow : MonoBehaviour
{
    [Header("Window")]
    [SerializeField] private GameObject windowRoot;
    [SerializeField] private UITransition windowTransition; // 任意

    [Header("Text")]
    [SerializeField] private TextMeshProUGUI nameText;
    [SerializeField] private TextMeshProUGUI talkText;

    [Header("Images")]
    [SerializeField] private Image backgroundImage;
    [SerializeField] private Image stillImage;
    [SerializeField] private Image leftCharacterImage;
    [SerializeField] private Image centerCharacterImage;
    [SerializeField] private Image rightCharacterImage;

    [Header("Data")]
    [SerializeField] private BackgroundData placeData;      // 背景
    [SerializeField] private BackgroundData characterData;  // 立ち絵
    [SerializeField] private BackgroundData stillData;      // スチル

    [Header("Others")]
    [SerializeField] private CharacterZoomController zoomController;
    [SerializeField] private TalkLogView talkLogView;

    // Prefsキー（config.cs と同じ）
    private const string PREF_CHAR_INTERVAL = "cfg_charInterval";
    private const string PREF_AUTO_ADVANCE_DELAY = "cfg_autoAdvanceDelay";

    private string currentSheetName = "";
    private int resumeOffset = 0;      // 再開した行（シート内の位置）
    private int currentRowIndex = 0;   // TalkStart に渡されたリスト内の位置
    private string currentName = "";
    private string currentTalk = "";
    private bool isAuto = false;

    private CancellationTokenSource cts = new CancellationTokenSource();

    private void Awake()
    {
        // スチルは指定されるまで非表示
        stillImage.gameObject.SetActive(false);
    }

    #region Open / Close

    /// <summary>
    /// ウィンドウを表示して、名前と台詞をセット
    /// </summary>
    public async UniTask Open(string name, string talk)
    {
        windowRoot.SetActive(true);
        nameText.text = name;
        talkText.text = talk;

        if (windowTransition != null)
        {
            await windowTransition.TransitionInWait();
        }
    }

    /// <summary>
    /// ウィンドウを閉じる
    /// </summary>
    public async UniTask Close()
    {
        if (windowTransition != null)
        {
            await windowTransition.TransitionOutWait();
        }

        windowRoot.SetActive(false);
    }

    #endregion

    #region Talk

    /// <summary>
    /// 渡された行を順番に再生し、最後の行が終わったら戻る。
    /// config で設定された文字速度・AUTO待ち時間があれば、引数よりそちらを使う。
    /// </summary>
    public async UniTask TalkStart(List<StoryData> list, float charInterval, float autoAdvanceDelay)
    {
        if (PlayerPrefs.HasKey(PREF_CHAR_INTERVAL))
            charInterval = PlayerPrefs.GetFloat(PREF_CHAR_INTERVAL, charInterval);
        if (PlayerPrefs.HasKey(PREF_AUTO_ADVANCE_DELAY))
            autoAdvanceDelay = PlayerPrefs.GetFloat(PREF_AUTO_ADVANCE_DELAY, autoAdvanceDelay);

        // Destroying the window (a scene change) cancels this token, so playback ends with
        // OperationCanceledException instead of running on in the next scene.
        CancellationToken token = cts.Token;

        for (int i = 0; i < list.Count; i++)
        {
            currentRowIndex = i;
            StoryData row = list[i];

            await ApplyRow(row, token);

            // 名前と台詞
            currentName = row.Name;
            currentTalk = row.Talk;
            nameText.text = row.Name;
            talkLogView.AddLog(row.Name, row.Talk);

            await TypeTalk(row.Talk, charInterval, token);
            await WaitForNext(autoAdvanceDelay, token);
        }
    }

    /// <summary>
    /// 行の演出を反映（空欄 = 変更なし）
    /// </summary>
    private async UniTask ApplyRow(StoryData row, CancellationToken token)
    {
        // 背景
        if (!string.IsNullOrEmpty(row.Place))
            SetBackground(row.Place);

        // 立ち絵
        if (!string.IsNullOrEmpty(row.Left))
            leftCharacterImage.sprite = characterData.GetSprite(row.Left);
        if (!string.IsNullOrEmpty(row.Center))
            centerCharacterImage.sprite = characterData.GetSprite(row.Center);
        if (!string.IsNullOrEmpty(row.Right))
            rightCharacterImage.sprite = characterData.GetSprite(row.Right);

        // スチル（見つからない名前なら非表示）
        if (!string.IsNullOrEmpty(row.Still))
        {
            Sprite still = stillData.GetSprite(row.Still);
            stillImage.sprite = still;
            stillImage.gameObject.SetActive(still != null);
        }

        // サウンド
        if (!string.IsNullOrEmpty(row.BGM))
            AudioManager.Instance.PlayBGM(row.BGM, row.BgmLoopIn, row.BgmLoopOut);
        if (!string.IsNullOrEmpty(row.SE))
            AudioManager.Instance.PlaySE(row.SE);
        if (!string.IsNullOrEmpty(row.BGV))
            AudioManager.Instance.PlayBGV(row.BGV);
        if (!string.IsNullOrEmpty(row.Voice))
            AudioManager.Instance.PlayVoice(row.Name, row.Voice);

        // ズーム（"L" "C" "R"、"N" で元に戻す）
        if (!string.IsNullOrEmpty(row.Zoom))
            await zoomController.ApplyZoomAsync(row.Zoom, token);
    }

    /// <summary>
    /// 背景を場所名の画像にする（再開時にも使う）
    /// </summary>
    public void SetBackground(string place)
    {
        backgroundImage.sprite = placeData.GetSprite(place);
    }

    /// <summary>
    /// 1文字ずつ表示。"[r]" は改行。表示中のクリックで全文表示。
    /// </summary>
    private async UniTask TypeTalk(string talk, float charInterval, CancellationToken token)
    {
        string shown = talk.Replace("[r]", "\n");
        talkText.text = "";

        int count = 0;
        float timer = 0f;
        while (count < shown.Length)
        {
            await UniTask.Yield(token);

            // クリックで全文表示
            if (IsAdvanceInput()) break;

            // One character per charInterval seconds; a long frame may add several.
            timer += Time.deltaTime;
            while (timer >= charInterval && count < shown.Length)
            {
                timer -= charInterval;
                count++;
            }
            talkText.text = shown.Substring(0, count);
        }

        talkText.text = shown;
    }

    /// <summary>
    /// クリックを待つ。AUTO中は autoAdvanceDelay 秒で進む。
    /// </summary>
    private async UniTask WaitForNext(float autoAdvanceDelay, CancellationToken token)
    {
        float timer = 0f;
        while (true)
        {
            // Waits a frame before the first check, so the click that just completed the line
            // does not also advance it.
            await UniTask.Yield(token);

            if (IsAdvanceInput()) return;

            if (isAuto)
            {
                timer += Time.deltaTime;
                if (timer >= autoAdvanceDelay) return;
            }
        }
    }

    // クリック、タップ or スペースキー（ログ表示中は進めない）
    private bool IsAdvanceInput()
    {
        if (talkLogView.IsOpen) return false;

        return Mouse.current != null && Mouse.current.leftButton.wasPressedThisFrame
            || Touchscreen.current != null && Touchscreen.current.primaryTouch.press.wasPressedThisFrame
            || Keyboard.current != null && Keyboard.current.spaceKey.wasPressedThisFrame;
    }

    /// <summary>
    /// AUTOボタンから呼ぶ：AUTOの切り替え
    /// </summary>
    public void ToggleAuto()
    {
        isAuto = !isAuto;
        Debug.Log($"AUTO: {isAuto}");
    }

    #endregion

    #region Progress (オートセーブ・セーブ用)

    public void SetCurrentSheetName(string sheetName)
    {
        currentSheetName = sheetName;
    }

    /// <summary>
    /// 再開位置をセット。以降の行番号は startIndex からの位置になる。
    /// </summary>
    public void SetResumeContext(string sheetName, int startIndex)
    {
        currentSheetName = sheetName;
        resumeOffset = startIndex;
        currentRowIndex = 0;
    }

    public string GetCurrentSheetName()
    {
        return currentSheetName;
    }

    // シート内の行番号 = 再開位置 + 再生中の行
    public int GetCurrentLineIndex()
    {
        return resumeOffset + currentRowIndex;
    }

    public string GetCurrentPreviewName()
    {
        return currentName;
    }

    public string GetCurrentPreviewTalk()
    {
        return currentTalk;
    }

    #endregion

    private void OnDestroy()
    {
        // トークンをキャンセル
        cts.Cancel();
        cts.Dispose();
    }
}
