/*
 * Runs the settings screen. Awake makes sure an AudioManager exists. Start ensures a SaveManager
 * exists, then loads each slider's stored value from PlayerPrefs (keeping the slider's current
 * value when nothing is stored) and attaches its change handler. It then builds one voice slider
 * per character and refreshes all labels. Each change handler writes its value to PlayerPrefs,
 * saves immediately, forwards volumes to AudioManager and redraws the labels. The remaining
 * handlers switch the screen resolution, or fade out and change scene.
 */
using Cysharp.Threading.Tasks;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class config : MonoBehaviour
{
    [Header("Text Speed / Auto")]
    [SerializeField] private Slider charIntervalSlider;      // 1文字あたりの間隔（小さいほど速い）
    [SerializeField] private TextMeshProUGUI charIntervalLabel;          // 表示用（任意）
    [SerializeField] private Slider autoAdvanceDelaySlider;  // Auto時の待ち時間
    [SerializeField] private TextMeshProUGUI autoAdvanceDelayLabel;      // 表示用（任意）
    [SerializeField] private UITransition rootTransition;

    [Header("Audio")]
    [SerializeField] private Slider bgmVolumeSlider;
    [SerializeField] private TextMeshProUGUI bgmVolumeLabel;

    [SerializeField] private Slider voiceVolumeSlider;
    [SerializeField] private TextMeshProUGUI voiceVolumeLabel;

    [SerializeField] private Slider seVolumeSlider;
    [SerializeField] private TextMeshProUGUI seVolumeLabel;

    [SerializeField] private Slider bgvVolumeSlider;
    [SerializeField] private TextMeshProUGUI bgvVolumeLabel;

    [Header("キャラクター別ボイス音量")]
    [SerializeField] private Transform charVoiceSliderParent;
    [SerializeField] private GameObject charVoiceSliderPrefab;
    /// <summary>
    /// Stores each generated character slider together with its name and label, so RefreshLabels
    /// can redraw them. BuildCharVoiceSliders refills it.
    /// </summary>
    private readonly List<(string name, Slider slider, TextMeshProUGUI label)> charVoiceSliders
        = new List<(string, Slider, TextMeshProUGUI)>();

    // 簡単なPrefsキー
    private const string PREF_CHAR_INTERVAL = "cfg_charInterval";
    /// <summary>
    /// Renaming any of these keys makes Start ignore values already stored under the old name.
    /// </summary>
    private const string PREF_AUTO_ADVANCE_DELAY = "cfg_autoAdvanceDelay";
    // ボリュームのPrefsキー
    private const string PREF_BGM_VOLUME = "cfg_bgmVolume";
    private const string PREF_VOICE_VOLUME = "cfg_voiceVolume";
    private const string PREF_SE_VOLUME = "cfg_seVolume";
    private const string PREF_BGV_VOLUME = "cfg_bgvVolume";


    public AudioManager audioManager;

    public void Awake()
    {
        // AudioManager がまだ無ければ生成される
        if (AudioManager.Instance == null)
        {
            Debug.Log("AudioManager が無いので生成します");
            // This runs in Awake, so the AudioManager exists before this component's Start runs.
            new GameObject("AudioManager").AddComponent<AudioManager>();
        }
    }


    public void Start()
    {

        // SaveManagerが無ければ生やす
        if (SaveManager.Instance == null)
        {
            var go = new GameObject("SaveManager");
            go.AddComponent<SaveManager>();
        }

        // ---- 保存済みの値を反映 ----
        if (charIntervalSlider != null)
        {
            // The stored value is loaded before AddListener is called, so loading does not trigger
            // OnCharIntervalChanged and write the same value straight back. Slider.value also
            // clamps a stored number to the slider's range.
            charIntervalSlider.value = PlayerPrefs.GetFloat(PREF_CHAR_INTERVAL, charIntervalSlider.value);
            charIntervalSlider.onValueChanged.AddListener(OnCharIntervalChanged);
        }

        if (autoAdvanceDelaySlider != null)
        {
            autoAdvanceDelaySlider.value = PlayerPrefs.GetFloat(PREF_AUTO_ADVANCE_DELAY, autoAdvanceDelaySlider.value);
            autoAdvanceDelaySlider.onValueChanged.AddListener(OnAutoAdvanceDelayChanged);
        }

        // ---- ボリューム ----
        if (bgmVolumeSlider != null)
        {
            bgmVolumeSlider.value = PlayerPrefs.GetFloat(PREF_BGM_VOLUME, bgmVolumeSlider.value);
            bgmVolumeSlider.onValueChanged.AddListener(OnBgmVolumeChanged);
        }

        if (voiceVolumeSlider != null)
        {
            voiceVolumeSlider.value = PlayerPrefs.GetFloat(PREF_VOICE_VOLUME, voiceVolumeSlider.value);
            voiceVolumeSlider.onValueChanged.AddListener(OnVoiceVolumeChanged);
        }

        if (seVolumeSlider != null)
        {
            seVolumeSlider.value = PlayerPrefs.GetFloat(PREF_SE_VOLUME, seVolumeSlider.value);
            seVolumeSlider.onValueChanged.AddListener(OnSeVolumeChanged);
        }

        if (bgvVolumeSlider != null)
        {
            bgvVolumeSlider.value = PlayerPrefs.GetFloat(PREF_BGV_VOLUME, bgvVolumeSlider.value);
            bgvVolumeSlider.onValueChanged.AddListener(OnBgvVolumeChanged);
        }

        // ---- キャラ別ボイス ----
        BuildCharVoiceSliders();

        // This single call is needed because loading the values ran before the listeners were
        // attached, so no handler updated the labels.
        RefreshLabels();

    }

    // キャラ別ボイス音量スライダーを生成する
    private void BuildCharVoiceSliders()
    {
        // If either reference is missing, no character sliders are built.
        if (charVoiceSliderParent == null || charVoiceSliderPrefab == null) return;
        // 既存を削除（再構築対応）
        foreach (Transform child in charVoiceSliderParent)
            Destroy(child.gameObject);
        // Destroy takes effect at the end of the frame, so the list is cleared right away to keep
        // RefreshLabels away from the old sliders.
        charVoiceSliders.Clear();

        foreach (string name in AudioManager.CharacterNames)
        {
            var go = Instantiate(charVoiceSliderPrefab, charVoiceSliderParent);
            var slider = go.GetComponentInChildren<Slider>();
            var label = go.GetComponentInChildren<TextMeshProUGUI>();
            // An instance with no Slider stays in the hierarchy but is not tracked.
            if (slider == null) continue;

            // The value comes from AudioManager when one exists. Otherwise it is read from
            // PlayerPrefs under "cfg_voice_" plus the name, defaulting to 1, which is full volume.
            float saved = AudioManager.Instance != null
                ? AudioManager.Instance.GetCharVoiceVolumeRaw(name)
                : PlayerPrefs.GetFloat("cfg_voice_" + name, 1f);
            // The value is set before the listener is added, so loading does not call
            // SetCharVoiceVolume.
            slider.value = saved;

            // The lambda captures this copy, so each slider reports its own character's name and
            // updates its own label.
            string capturedName = name;
            slider.onValueChanged.AddListener(v => {
                AudioManager.Instance?.SetCharVoiceVolume(capturedName, v);
                RefreshCharVoiceLabel(capturedName, v, label);
            });

            charVoiceSliders.Add((name, slider, label));
            RefreshCharVoiceLabel(name, saved, label);
        }
    }

    private void RefreshCharVoiceLabel(string charName, float value, TextMeshProUGUI label)
    {
        // For example, name "A" at 0.75 shows "A: 75%". The 0 format rounds to a whole percent.
        if (label != null) label.text = $"{charName}: {value * 100f:0}%";
    }

    private void OnCharIntervalChanged(float v)
    {
        PlayerPrefs.SetFloat(PREF_CHAR_INTERVAL, v);
        // PlayerPrefs.Save runs on every slider step, so a drag writes many times instead of
        // waiting for quit.
        PlayerPrefs.Save();
        RefreshLabels();
    }

    private void OnAutoAdvanceDelayChanged(float v)
    {
        PlayerPrefs.SetFloat(PREF_AUTO_ADVANCE_DELAY, v);
        PlayerPrefs.Save();
        RefreshLabels();
    }

    // Slider(0~1) → AudioSource で使いやすいように 0~1 のまま保存
    private void OnBgmVolumeChanged(float v)
    {
        PlayerPrefs.SetFloat(PREF_BGM_VOLUME, v);
        PlayerPrefs.Save();
        // Without an AudioManager the call is skipped, but the value is still stored in
        // PlayerPrefs.
        AudioManager.Instance?.SetBgmVolume(v);
        RefreshLabels();
    }

    private void OnVoiceVolumeChanged(float v)
    {
        PlayerPrefs.SetFloat(PREF_VOICE_VOLUME, v);
        PlayerPrefs.Save();
        AudioManager.Instance?.SetVoiceVolume(v);
        RefreshLabels();
        Debug.Log($"Voice Save = {v}");
    }

    private void OnSeVolumeChanged(float v)
    {
        PlayerPrefs.SetFloat(PREF_SE_VOLUME, v);
        PlayerPrefs.Save();
        AudioManager.Instance?.SetSeVolume(v);
        RefreshLabels();
    }

    private void OnBgvVolumeChanged(float v)
    {
        PlayerPrefs.SetFloat(PREF_BGV_VOLUME, v);
        PlayerPrefs.Save();
        AudioManager.Instance?.SetBgvVolume(v);
        RefreshLabels();
    }

    private void RefreshLabels()
    {
        // テキスト速度
        if (charIntervalLabel != null && charIntervalSlider != null)
            charIntervalLabel.text = $"文字速度: {charIntervalSlider.value:0.000}s/char";

        // AUTO待ち時間
        if (autoAdvanceDelayLabel != null && autoAdvanceDelaySlider != null)
            autoAdvanceDelayLabel.text = $"AUTO待ち: {autoAdvanceDelaySlider.value:0.0}s";

        // BGM
        if (bgmVolumeLabel != null && bgmVolumeSlider != null)
            bgmVolumeLabel.text = $"BGM音量: {bgmVolumeSlider.value * 100f:0}%";

        // Voice
        if (voiceVolumeLabel != null && voiceVolumeSlider != null)
            voiceVolumeLabel.text = $"Voice音量: {voiceVolumeSlider.value * 100f:0}%";

        // SE
        if (seVolumeLabel != null && seVolumeSlider != null)
            seVolumeLabel.text = $"SE音量: {seVolumeSlider.value * 100f:0}%";

        // BGV
        if (bgvVolumeLabel != null && bgvVolumeSlider != null)
            bgvVolumeLabel.text = $"BGV音量: {bgvVolumeSlider.value * 100f:0}%";

        // キャラ別ボイス
        foreach (var (name, slider, label) in charVoiceSliders)
        {
            // Character labels are redrawn from the current slider values.
            RefreshCharVoiceLabel(name, slider.value, label);
        }

    }



    //ボタンで解像度変える　確認用
    public void OnFullScreenButtonClicked()
    {
        // The third argument requests fullscreen. The next handler uses a 1440x810 window instead.
        Screen.SetResolution(1920, 1080, true);
    }

    //ボタンで解像度変える　確認用
    public void OnMiddleScreenButtonClicked()
    {
        Screen.SetResolution(1440, 810, false);
    }

    /// <summary>
    /// ボタンで戻り先シーンへ移動する（記憶シーンが無ければデフォルトへ）
    /// </summary>
    public async void OnBackToGameClicked()
    {
        // When no SaveManager exists, the fallback here is the title scene rather than
        // "02_PlayGame".
        string backScene = SaveManager.Instance != null ? SaveManager.Instance.GetReturnSceneOrDefault("02_PlayGame") : "00_Title";

        //フェードイン＆アウト
        await rootTransition.TransitionOutWait();
        SceneManager.LoadScene(backScene);
    }

    /// <summary>
    /// Unity Buttonから呼ばれる：Back Titleボタン　LoadScene
    /// </summary>
    public async void GoToTitleScene()
    {
        //フェードイン＆アウト。
        await AudioManager.Instance.StopBGMAsync();
        // The BGM stop is awaited first, so the music ends before the fade starts.
        await rootTransition.TransitionOutWait();
        SceneManager.LoadScene("00_Title");
    }

}
