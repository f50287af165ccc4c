using Cysharp.Threading.Tasks;
using UnityEngine;

/// <summary>
/// BGM・BGV・ボイス・SEの再生と音量
/// シーンをまたいで1つだけ存在する
/// </summary>
public class AudioManager : MonoBehaviour
{
    public static AudioManager Instance { get; private set; }

    /// <summary>
    /// ボイスのあるキャラクター（ストーリーの話者名）
    /// </summary>
    public static readonly string[] CharacterNames = { "ハルカ", "ソウタ", "ミオ" };

    // ボリュームのPrefsキー（config.cs と同じ）
    private const string PREF_BGM_VOLUME = "cfg_bgmVolume";
    private const string PREF_VOICE_VOLUME = "cfg_voiceVolume";
    private const string PREF_SE_VOLUME = "cfg_seVolume";
    private const string PREF_BGV_VOLUME = "cfg_bgvVolume";
    private const string PREF_CHAR_VOICE_PREFIX = "cfg_voice_";

    [SerializeField] private float bgmFadeTime = 1.0f; // StopBGMAsync のフェード時間（秒）

    private AudioSource bgmSource;
    private AudioSource bgvSource;
    private AudioSource voiceSource;
    private AudioSource seSource;

    private float bgmVolume = 1f;
    private float voiceVolume = 1f;
    private float seVolume = 1f;
    private float bgvVolume = 1f;

    private string currentBgmName = "";
    private float bgmLoopIn = -1f;   // ループ開始位置（秒）、-1 = 未設定
    private float bgmLoopOut = -1f;  // ループ終端（秒）、-1 = 未設定
    private string currentVoiceSpeaker = "";

    /// <summary>
    /// Runs before the first scene loads, so Instance exists even for screens that call it with no
    /// null check.
    /// </summary>
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    static void Bootstrap()
    {
        if (Instance != null) return;
        var go = new GameObject("AudioManager");
        go.AddComponent<AudioManager>();
    }

    void Awake()
    {
        // 2つ目は自分を消して、最初のものを残す
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;
        DontDestroyOnLoad(gameObject);

        // AudioSource を用意（BGMとBGVはループ）
        bgmSource = CreateSource(true);
        bgvSource = CreateSource(true);
        voiceSource = CreateSource(false);
        seSource = CreateSource(false);

        // 保存済みの音量を反映（無ければ 1）
        SetBgmVolume(PlayerPrefs.GetFloat(PREF_BGM_VOLUME, 1f));
        SetVoiceVolume(PlayerPrefs.GetFloat(PREF_VOICE_VOLUME, 1f));
        SetSeVolume(PlayerPrefs.GetFloat(PREF_SE_VOLUME, 1f));
        SetBgvVolume(PlayerPrefs.GetFloat(PREF_BGV_VOLUME, 1f));
    }

    private AudioSource CreateSource(bool loop)
    {
        AudioSource source = gameObject.AddComponent<AudioSource>();
        source.playOnAwake = false;
        source.loop = loop;
        return source;
    }

    void Update()
    {
        // ループ終端を過ぎたら、ループ開始位置へ戻す（開始位置が未設定なら先頭）
        if (bgmSource.isPlaying && bgmLoopOut > 0f && bgmSource.time >= bgmLoopOut)
        {
            bgmSource.time = Mathf.Max(0f, bgmLoopIn);
        }
    }

    #region Play

    /// <summary>
    /// BGMを再生。同じBGMが再生中なら何もしない（最初からにしない）。
    /// </summary>
    public void PlayBGM(string bgmName, float loopIn = -1f, float loopOut = -1f)
    {
        if (bgmName == currentBgmName && bgmSource.isPlaying) return;

        AudioClip clip = LoadClip("BGM/" + bgmName);
        if (clip == null) return;

        currentBgmName = bgmName;
        bgmLoopIn = loopIn;
        bgmLoopOut = loopOut;

        bgmSource.volume = bgmVolume;
        bgmSource.clip = clip;
        bgmSource.Play();
        Debug.Log($"BGM再生: {bgmName} (loop {loopIn} - {loopOut})");
    }

    public void PlaySE(string seName)
    {
        AudioClip clip = LoadClip("SE/" + seName);
        if (clip == null) return;

        seSource.volume = seVolume;
        seSource.PlayOneShot(clip);
    }

    public void PlayBGV(string bgvName)
    {
        AudioClip clip = LoadClip("BGV/" + bgvName);
        if (clip == null) return;

        bgvSource.volume = bgvVolume;
        bgvSource.clip = clip;
        bgvSource.Play();
    }

    /// <summary>
    /// ボイスを再生。音量 = ボイス音量 × 話者ごとの音量
    /// </summary>
    public void PlayVoice(string speakerName, string voiceName)
    {
        AudioClip clip = LoadClip("Voice/" + voiceName);
        if (clip == null) return;

        currentVoiceSpeaker = speakerName;
        voiceSource.volume = voiceVolume * GetCharVoiceVolumeRaw(speakerName);
        voiceSource.clip = clip;
        voiceSource.Play();
    }

    // Resources から読み込む。無ければ警告して null
    private AudioClip LoadClip(string path)
    {
        AudioClip clip = Resources.Load<AudioClip>(path);
        if (clip == null)
        {
            Debug.LogWarning($"[AudioManager] クリップが見つかりません: {path}");
        }
        return clip;
    }

    #endregion

    #region Stop

    /// <summary>
    /// BGMをフェードアウトしてから止める
    /// </summary>
    public async UniTask StopBGMAsync()
    {
        float startVolume = bgmSource.volume;
        float time = 0f;
        while (time < bgmFadeTime)
        {
            await UniTask.Yield();
            time += Time.deltaTime;
            bgmSource.volume = Mathf.Lerp(startVolume, 0f, Mathf.Clamp01(time / bgmFadeTime));
        }

        stopBgm();
    }

    /// <summary>
    /// BGMをすぐに止める
    /// </summary>
    public void stopBgm()
    {
        bgmSource.Stop();
        // Restores the set volume so the next BGM is not silent after a fade.
        bgmSource.volume = bgmVolume;
        currentBgmName = "";
    }

    #endregion

    #region Volume

    public void SetBgmVolume(float v)
    {
        bgmVolume = v;
        bgmSource.volume = v;
    }

    public void SetVoiceVolume(float v)
    {
        voiceVolume = v;
        voiceSource.volume = v * GetCharVoiceVolumeRaw(currentVoiceSpeaker);
    }

    public void SetSeVolume(float v)
    {
        seVolume = v;
        seSource.volume = v;
    }

    public void SetBgvVolume(float v)
    {
        bgvVolume = v;
        bgvSource.volume = v;
    }

    /// <summary>
    /// キャラ別ボイス音量（保存値、無ければ 1）
    /// </summary>
    public float GetCharVoiceVolumeRaw(string charName)
    {
        return PlayerPrefs.GetFloat(PREF_CHAR_VOICE_PREFIX + charName, 1f);
    }

    public void SetCharVoiceVolume(string charName, float v)
    {
        PlayerPrefs.SetFloat(PREF_CHAR_VOICE_PREFIX + charName, v);
        PlayerPrefs.Save();

        // 今のボイスの話者なら、すぐ反映
        if (charName == currentVoiceSpeaker)
        {
            voiceSource.volume = voiceVolume * v;
        }
    }

    #endregion
}
