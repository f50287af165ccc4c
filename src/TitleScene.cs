/*
 * Sets up the title scene. It forces a 1440×810 window in Awake, stops any audio already playing,
 * and passes the serialized title view index to SceneBase as the starting view.
 */
using UnityEngine;
using UnityEngine.InputSystem; // New Input System利用時


public class TitleScene : SceneBase
{
    [Header("View Index")]
    [SerializeField] private int titleIndex;

    private void Awake()
    {
        // ゲームウィンドウを1440×810 のゲーム画面サイズに固定＆ウィンドウモードへ
        Screen.SetResolution(1440, 810, false);
    }

    protected override void Start()
    {
        // 最初に、以下を呼んで、「現在、再生中のオーディオをすべて停止」して、無駄に音がなり続けないようにここで定義
        StopAllAudio();

        // Set before base.Start is called, so the value is in place when the base start-up runs.
        initialViewIndex = titleIndex;
        base.Start();
    }

    // 現在再生中のAudioをすべて停止
    private void StopAllAudio()
    {
        // The search covers all loaded scenes, including objects kept with DontDestroyOnLoad, so
        // sound carried over from an earlier scene stops too. The logged count also includes
        // sources that were silent.
        AudioSource[] audioSources = FindObjectsByType<AudioSource>(FindObjectsSortMode.None);
        foreach (var source in audioSources)
        {
            if (source != null && source.isPlaying)
            {
                source.Stop();
            }
        }
        Debug.Log($"全てのAudioを停止しました（{audioSources.Length}個）");
    }

    void Update()
    {
        // New Input System：クリック、タップ or スペースキー
        if (Mouse.current != null && Mouse.current.leftButton.wasPressedThisFrame 
            || Touchscreen.current != null && Touchscreen.current.primaryTouch.press.wasPressedThisFrame
            || Keyboard.current != null && Keyboard.current.spaceKey.wasPressedThisFrame)
        {
        }
    }
}
