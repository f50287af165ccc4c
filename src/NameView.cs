/*
 * Plays a voice clip when the view opens and then switches to view index 3; with no clip or no
 * source it waits two seconds instead. A CancellationTokenSource made on each open links the
 * playback wait to the click handler, OnViewClosed and OnDestroy, and any of these can end the
 * wait. While the voice plays, a click or tap skips it if canSkipVoice is set; after playback, a
 * click switches views at once.
 */
using System;
using UnityEngine;
using Cysharp.Threading.Tasks;
using System.Threading;
using UnityEngine.InputSystem;

public class NameView : ViewBase
{
    [SerializeField] private AudioSource audioSource;    // AudioSourceをInspectorで設定
    [SerializeField] private AudioClip voiceClip;        // 再生するボイスクリップをInspectorで設定

    private bool isTransitioning = false;  // 遷移中フラグ
    private CancellationTokenSource cts;  // キャンセル用トークン
    private bool isPlaying = false;       // 再生中フラグ
    [SerializeField] private bool canSkipVoice = true; // true：クリックでボイスをスキップして遷移

    /// <summary>
    /// Uses the component on this object, or adds one, when none was assigned, so the Stop call in
    /// the skip path has a source.
    /// </summary>
    private void Start()
    {
        // AudioSourceが設定されていない場合は、自動的にアタッチ
        if (audioSource == null)
        {
            audioSource = GetComponent<AudioSource>();
            if (audioSource == null)
            {
                audioSource = gameObject.AddComponent<AudioSource>();
            }
        }
    }

    public override async void OnViewOpened()
    {
        base.OnViewOpened();
        // Clearing the flag on each open lets a click skip the voice again after an earlier skip.
        isTransitioning = false;

        // 新しいCTを作成
        cts = new CancellationTokenSource();
 
        // A skip, close or destroy cancels the token. The exception that follows is logged here
        // rather than escaping the async void method.
        try
        {
            // ボイス再生後に次の画面に遷移
            await PlayVoiceAndChangeView(cts.Token);
        }
        catch (OperationCanceledException)
        {
            Debug.Log("音声再生がキャンセルされました");
        }
    }

    public override void OnViewClosed()
    {
        Debug.Log($"[{GetType().Name}] OnViewClosed called");

        base.OnViewClosed();

        // Returns when a skip or destroy has already released the source.
        if (cts == null || cts.IsCancellationRequested)
            return;

        CancelAndDispose();
    }

    void Update()
    {
        // クリック、タップを検出
        bool inputDetected = false;
        
        if (Mouse.current != null && Mouse.current.leftButton.wasPressedThisFrame)
        {
            inputDetected = true;
        }
        else if (Touchscreen.current != null && Touchscreen.current.primaryTouch.press.wasPressedThisFrame)
        {
            inputDetected = true;
        }
        
        if (inputDetected)
        {
            OnScreenClicked();
        }
    }

    // (クリック／タップで即座に遷移も可なため => void OnScreenClicked())
    private void OnScreenClicked()
    {
        // isTransitioning is set only by a skip, so every later click until the view opens again is
        // ignored.
        if (isTransitioning)
            return;
        
        // canSkipVoiceがtrue && 音声再生中(isPlaying=true)なら、即座に遷移
        if (isPlaying && canSkipVoice)
        {
            isTransitioning = true;
            isPlaying = false;
            
            // ボイス再生をキャンセル
            CancelAndDispose();
            // Cancelling ends only the timed wait. The PlayOneShot voice keeps sounding unless it
            // is stopped here.
            audioSource.Stop();
            
            // 次の画面に即座に遷移
            Scene.ChangeView(3).Forget();
        }
        else if (!isPlaying)
        {
            // 再生中でなければ、そのまま次の画面に遷移
            Scene.ChangeView(3).Forget();
        }
    }

    // ボイスを再生して次の画面に遷移
    private async UniTask PlayVoiceAndChangeView(CancellationToken token)
    {
        // isPlayingが済 => trueに。
        isPlaying = true;

        // ボイスが設定されている場合
        if (voiceClip != null && audioSource != null)
        {
            // The wait is the clip length in milliseconds, truncated: a 2.5 s clip gives 2500 ms.
            // A cancelled token throws out of the wait, so the lines after it do not run.
            audioSource.PlayOneShot(voiceClip); // ボイスを再生（重複再生可能）
            // UniTaskを使用して、ボイスが終了するまで待機
            // 引数：ミリ秒を（1ミリ秒=1/1000秒）指定
            await UniTask.Delay((int)(voiceClip.length * 1000f), cancellationToken: token);
        }
        else
        {
            // ボイスが無い場合は2秒待機
            await UniTask.Delay(2000, cancellationToken: token);
        }
        
        isPlaying = false; // 再生完了


        // キャンセルされていなければ次の画面に遷移
        if (!token.IsCancellationRequested)
        {
            // Covers a cancellation requested after the delay had already completed.
            Scene.ChangeView(3).Forget(); // 次の画面へ遷移
        }
    }

    private void CancelAndDispose()
    {
        // Cancel runs only while the source is live. Dispose and the null reset run either way, so
        // the next OnViewOpened starts with a fresh source.
        if (cts != null && !cts.IsCancellationRequested)
        {
            try
            {
                cts.Cancel();
            }
            catch (ObjectDisposedException)
            {
                // Disposeのあとでトークンが二重で呼ばれるのを防止
            }
        }
        cts?.Dispose();
        cts = null;
    }

    private void OnDestroy()
    {
        // トークンをキャンセル
        CancelAndDispose();
    }
}
