/*
 * Runs the title menu. Opening the view starts the title voice and the BGM, and a click, tap or
 * Space press while the title voice plays stops it. Each menu button records a return scene or a
 * new save in SaveManager, then calls PlayButtonVoiceAndLoadScene. That method stops the voices,
 * shows the button's character with its transition, plays the button voice, waits for both, starts
 * the BGM fade and loads the target scene. One CancellationTokenSource, replaced by StartCts and
 * released by CancelAndDispose, times whichever voice is playing.
 */
using System;
using System.Collections;
using UnityEngine;
using Cysharp.Threading.Tasks;
using System.Threading;
using UnityEngine.InputSystem; // New Input System

/// <summary>
/// タイトル画面のView
/// 1. 表示時にタイトル音声とBGMを再生
/// 2. ボタンが押されたら、キャラクター演出とボイス再生を同時に開始
/// 3. 両方が終わったらBGMをフェードアウトしてシーン遷移
/// </summary>
public class TitleView : ViewBase
{
    [Header("BGM")]
    [SerializeField] private AudioSource TitleBGM; // タイトルBGM

    [Header("Voices")]
    [SerializeField] private AudioSource titleVoiceSource;        // タイトル音声用
    [SerializeField] private AudioSource newGameVoiceSource;      // ニューゲーム用
    [SerializeField] private AudioSource loadVoiceSource;         // ロード用
    [SerializeField] private AudioSource configVoiceSource;       // 設定用
    [SerializeField] private AudioSource albumVoiceSource;        // アルバム用
    [SerializeField] private AudioSource theaterVoiceSource;      // 劇場用

    [Header("Characters")]
    [SerializeField] private GameObject newGameCharacter;
    [SerializeField] private UITransition newGameCharacterTransition;

    [SerializeField] private GameObject loadCharacter;
    [SerializeField] private UITransition loadCharacterTransition;

    [SerializeField] private GameObject configCharacter;
    [SerializeField] private UITransition configCharacterTransition;

    [SerializeField] private GameObject albumCharacter;
    [SerializeField] private UITransition albumCharacterTransition;

    [SerializeField] private GameObject theaterCharacter;
    [SerializeField] private UITransition theaterCharacterTransition;

    private CancellationTokenSource cts;
    private bool isTransitioning = false;
    private VoiceMode currentVoiceMode = VoiceMode.None;

    private enum VoiceMode
    {
        None = 0,
        Title = 1,
        Button = 2,
        Load = 3,
        NewGame = 4,
        Theater = 5,
        Config = 6,
        Album = 7
    }

    /// <summary>
    /// With playOnAwake and loop off, each voice stays silent until Play is called and stops when
    /// its clip ends. The hidden characters are shown later by ShowCharacterAsync.
    /// </summary>
    private void Start()
    {
        // AudioSource の基本設定
        SetupAudioSource(titleVoiceSource);
        SetupAudioSource(newGameVoiceSource);
        SetupAudioSource(loadVoiceSource);
        SetupAudioSource(configVoiceSource);
        SetupAudioSource(albumVoiceSource);
        SetupAudioSource(theaterVoiceSource);

        // キャラクターは初期状態で全部非表示
        InitCharacter(newGameCharacter);
        InitCharacter(loadCharacter);
        InitCharacter(configCharacter);
        InitCharacter(albumCharacter);
        InitCharacter(theaterCharacter);
    }
    void Update()
    {
        bool inputDetected = false;
        // && binds tighter than ||, so each device's null check is paired with its own press test.
        if (Mouse.current != null && Mouse.current.leftButton.wasPressedThisFrame ||
            Touchscreen.current != null && Touchscreen.current.primaryTouch.press.wasPressedThisFrame ||
            Keyboard.current != null && Keyboard.current.spaceKey.wasPressedThisFrame)
        {
            inputDetected = true;
        }

        if (!inputDetected)
            return;
        
        // タイトル音声中なら停止
        if (currentVoiceMode == VoiceMode.Title)
        {
            // Input only interrupts the title voice. During a button voice, or when no voice is
            // playing, it is ignored here.
            StopVoice();
        }
    }

    public override void OnViewOpened()
    {
        base.OnViewOpened();

        // タイトル音声の再生（再生条件を満たしていれば）
        PlayTitleVoice();
        // PlayTitleVoice returns at its first await, so the BGM starts at once and plays alongside
        // the title voice.
        if (TitleBGM != null) TitleBGM.Play();
    }

    // Viewから離れた時に音声を停止
    public override void OnViewClosed()
    {
        base.OnViewClosed();
        StopVoice();
        // Clearing the flag lets the title voice and the buttons work again if this view is
        // reopened.
        isTransitioning = false;
    }


    #region Initialize and Setup

    // ヘルパー： AudioSourceの初期化（playOnAwake = false, loop = false）
    private void SetupAudioSource(AudioSource src)
    {
        if (src == null) return;
        src.playOnAwake = false;
        src.loop = false;
    }

    // ヘルパー：キャラクター初期化 SetActive(false)
    private void InitCharacter(GameObject target)
    {
        if (target == null) return;
        target.SetActive(false);
    }

    #endregion


    private async UniTask ShowCharacterAsync(GameObject target, UITransition transition)
    {
        // A null target completes at once, so only the voice is waited on; without a transition
        // the character appears immediately.
        if (target == null) return;

        target.SetActive(true);

        if (transition != null)
        {
            await transition.TransitionInWait();
        }
    }

    // 個別ボタンのみでキャラクター演出を表示（他のキャラには影響しない）
    private async UniTask ShowOnlyCharacterAsync(GameObject target, UITransition transition)
    {
        await ShowCharacterAsync(target, transition);
    }

    public async UniTask PlayButtonVoiceAndLoadScene(
        AudioSource source,      // 再生するボタンボイスのAudioSource
        string sceneName,        // シーン管理うように変更に伴い、この要素追加する
        GameObject character,
        UITransition transition)
    {
        //  ★ 文脈でのボタン押下のため => 有効化⇔無効化用ボタン状態管理
        ButtonGroupController.instance.DisableButtonsTemporarily(); 

        // A second button press during a transition returns here, so only the first button's scene
        // load goes ahead.
        if (isTransitioning)
            return;

        isTransitioning = true;

        // 再生中の音声を止める
        StopVoice();

        // キャラの演出とボイス再生を「まとめて」開始（WhenAllと組み合わせてフリーズ防止）
        UniTask charTask = ShowOnlyCharacterAsync(character, transition);

        // ボタンボイスの再生
        int msDuration = 0;
        // A timer is made only when the source has a clip. Otherwise msDuration stays 0 and only
        // the character transition is awaited.
        if (source != null && source.clip != null)
        {
            StartCts(); // キャンセルトークン発行

            // ボイスクリップを通して再生を定義
            source.Stop();
            source.Play();
            // A 1.8 s clip gives 1800 ms; a clip shorter than 1 ms truncates to 0 and takes the
            // transition-only path.
            msDuration = (int)(source.clip.length * 1000f);
        }

        // If the token is cancelled, for example by OnDestroy, the wait ends early and the scene
        // change below still runs.
        try
        {
            // 「指定キャラ演出」と「ボタンボイス」を同時に開始して待つ
            if (msDuration > 0)
            {
                await UniTask.WhenAll(
                    charTask,
                    UniTask.Delay(msDuration, cancellationToken: cts.Token)
                );
            }
            else
            {
                await charTask;
            }
        }
        catch (OperationCanceledException) { }

        // The fade is started but not awaited, so the scene load below begins while the BGM volume
        // is still falling.
        StopBGM(); // OnViewClosed() は処理できないので。

        // シーン変更をする
        await Scene.ChangeScene(sceneName);
    }



    #region Fadeout Timer

        /// <summary>
        /// Lowers the volume each frame by startVolume × deltaTime / duration. A volume of 0.8 over
        /// 2 s drops 0.4 per second and reaches 0 in about 2 s. A source already at 0 skips the
        /// loop. The source is then stopped and its volume restored, so a later Play starts at the
        /// original level.
        /// </summary>
        public IEnumerator FadeOut(AudioSource audioSource, float duration) {
        float startVolume = audioSource.volume;

        // フェード処理
        while (audioSource.volume > 0)
        {
        audioSource.volume -= startVolume * Time.deltaTime / duration;
        yield return null;
        }

        // 停止処理
        audioSource.Stop();
        audioSource.volume = startVolume;
        }
        public void StopBGM() {
        // 音量を徐々に0にする
        if (TitleBGM != null) StartCoroutine(FadeOut(TitleBGM, 2.0f));
        }

    #endregion


    #region Voice & Character Control

    /// <summary>
    /// シーン上の　音声停止
    /// </summary>
    public void StopVoice() {
        // Because the mode is reset first, a PlayTitleVoice that is still awaiting finds it is no
        // longer Title and leaves it alone.
        currentVoiceMode = VoiceMode.None;
        CancelAndDispose();
        
        if (titleVoiceSource   != null) titleVoiceSource.Stop();
        if (newGameVoiceSource != null) newGameVoiceSource.Stop();
        if (loadVoiceSource  != null) loadVoiceSource.Stop();
        if (configVoiceSource  != null) configVoiceSource.Stop();
        if (albumVoiceSource   != null) albumVoiceSource.Stop();
        if (theaterVoiceSource != null) theaterVoiceSource.Stop();
    }

    /// <summary>
    /// 不要なキャンセルが入らないように定義
    /// </summary>
    private void StartCts()
    {
        // Releasing any earlier source first means only one timer token is live at a time, and the
        // wait that used the old one is cancelled.
        CancelAndDispose();
        cts = new CancellationTokenSource();
    }

    /// <summary>
    /// トークンはUniTask内で「すでにキャンセルされたトークンをキャンセル」しないよう処理
    /// </summary>
    private void CancelAndDispose()
    {
        // A source is cancelled at most once. Dispose and the null reset run regardless, so this
        // can be called repeatedly.
        if (cts != null && !cts.IsCancellationRequested)
        {
            try
            {
                cts.Cancel();
            }
            catch (ObjectDisposedException) { }
        }
        cts?.Dispose();
        cts = null;
    }

    #endregion

    // タイトルボイスを再生
    public async void PlayTitleVoice()
    {
        // Does nothing once a button has started a scene change, or when no title clip is
        // assigned.
        if (isTransitioning ||
            titleVoiceSource == null ||
            titleVoiceSource.clip == null)
        {
            return;
        }

        // ★他のボタン音声や、連続再生などをキャンセルしたい場合はStopする => StopVoice(). (キャラ演出は alive のままでもOK)
        StopVoice(); 
        currentVoiceMode = VoiceMode.Title;
        
        // 新しいCTS
        StartCts();
        
        titleVoiceSource.Stop();
        titleVoiceSource.Play();

        try
        {
            // Waits the clip length, so a 3.2 s clip gives 3200 ms. A click in Update calls
            // StopVoice, which cancels the wait early.
            await UniTask.Delay(
                (int)(titleVoiceSource.clip.length * 1000f),
                cancellationToken: cts.Token
            );
        }
        catch (OperationCanceledException) { }

        // 正常終了＆cancelされていない場合
        if (currentVoiceMode == VoiceMode.Title)
        {
            // The mode is cleared only if it is still Title, so a value set by a later call is not
            // overwritten.
            currentVoiceMode = VoiceMode.None;
        }
    }


    #region ButtonEventを線形処理（順番に実行されるようにする）
    public async void NewGameButtonClicked() {
        SaveData data = new SaveData
        {
            sheetName = "TalkData001",
            lineIndex = 0
        };

        // ★以前の進行をリセットして開始
        SaveManager.Instance.Save(data);
        currentVoiceMode = VoiceMode.NewGame;
        SaveManager.Instance.ClearTalkProgress();

        await PlayButtonVoiceAndLoadScene(
            newGameVoiceSource,
            "02_PlayGame",
            newGameCharacter,
            newGameCharacterTransition
        );
        
    }

    public async void OnGoToLoadGameClicked()
    {   
        // ロード画面へ
        if (SaveManager.Instance != null)
        {
            // Records the title scene as the return target. The load screen reads it through
            // GetReturnSceneOrDefault when backing out.
            SaveManager.Instance.SetReturnScene("00_Title");
        }

        currentVoiceMode = VoiceMode.Load;
        
        await PlayButtonVoiceAndLoadScene(
            loadVoiceSource,
            "01_LoadGame",
            loadCharacter,
            loadCharacterTransition
        );
    }

    public async void OnConfigClicked()
    {
        // Config画面へ（背景復元用）
        if (SaveManager.Instance != null)
        {
            SaveManager.Instance.SetReturnScene("00_Title");
        }

        currentVoiceMode = VoiceMode.Config;

        await PlayButtonVoiceAndLoadScene(
            configVoiceSource,
            "06_Config",
            configCharacter,
            configCharacterTransition
        );
    }

    public async void AlbumClicked()
    {
        // アルバム画面へ（背景復元用）
        if (SaveManager.Instance != null)
        {
            SaveManager.Instance.SetReturnScene("00_Title");
        }

        currentVoiceMode = VoiceMode.Album;
        await PlayButtonVoiceAndLoadScene(
            albumVoiceSource,
            "04_Album",
            albumCharacter,
            albumCharacterTransition
        );
    }

    public async void TheaterClicked()
    {
        // シアター画面へ（背景復元用）
        if (SaveManager.Instance != null)
        {
            SaveManager.Instance.SetReturnScene("00_Title");
        }

        currentVoiceMode = VoiceMode.Theater;
        await PlayButtonVoiceAndLoadScene(
            theaterVoiceSource,
            "05_Theater",
            theaterCharacter,
            theaterCharacterTransition
        );
    }
    #endregion

    #region Quit
    /// <summary>
    /// 音声とBGMを止めてゲーム終了
    /// </summary>
    public void OnQuitButtonClicked()
    {
        // Application.Quit does not wait for the two-second fade started just before it, and it
        // has no effect in the Editor.
        StopVoice();
        StopBGM();
        Application.Quit();
    }
    #endregion

    /// <summary>
    /// Cancels and releases any token still held, so a pending voice wait ends with the object.
    /// </summary>
    private void OnDestroy()
    {
        // トークンをキャンセル
        CancelAndDispose();
    }
}
