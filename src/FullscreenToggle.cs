/*
 * Keeps one instance alive across scene loads. Each frame it checks for an F5 press, and each
 * press switches between a window of the serialized size and a borderless full-screen window at
 * the monitor's resolution.
 */
using UnityEngine;
using UnityEngine.InputSystem; // ← New Input System のためのusing

public class FullscreenToggle : MonoBehaviour
{
    [Header("ウィンドウモード時の解像度")]
    [SerializeField] private int windowWidth = 1440;
    [SerializeField] private int windowHeight = 810;

    public static FullscreenToggle Instance { get; private set; }

    private void Awake()
    {
        // シングルトン未生成なら、このオブジェクトを生成＆DontDestroyOnLoad
        if (Instance != null && Instance != this)
        {
            // すでに登録済みのインスタンスがある場合は重複防止
            Destroy(gameObject);
            // Returning here stops a duplicate from overwriting Instance, so the first instance
            // registered stays in place.
            return;
        }

        Instance = this;
        DontDestroyOnLoad(gameObject);
    }

    /// <summary>
    /// Keyboard.current is null when no keyboard is attached, and then the guard does nothing that
    /// frame.
    /// </summary>
    void Update()
    {
        // Keyboard.current.f5Key.wasPressedThisFrame → F5キーが押された瞬間にtrue
        if (Keyboard.current != null && Keyboard.current.f5Key.wasPressedThisFrame) 
        {
            ToggleFullscreen();
        }
    }

    /// <summary>
    /// Screen.fullScreen gives the current mode, so each press moves to the other one.
    /// </summary>
    void ToggleFullscreen()
    {
        // true = 現在フルスクリーン   false = 現在ウィンドウモード
        if (Screen.fullScreen) 
        {
            // フルスクリーン → ウィンドウモードに切り替え
            Screen.SetResolution(windowWidth, windowHeight, false); 
        }
        else 
        {
            // ウィンドウモード → フルスクリーンに切り替え
            // 現在のモニターサイズを解像度にして、FullScreenMode を「.FullScreenWindow」に指定する
            Screen.SetResolution(
                Display.main.systemWidth, 
                Display.main.systemHeight, 
                FullScreenMode.FullScreenWindow
            );

            // "Display.main.systemWidth / Height" は「現在のディスプレイの解像度」を取得しています。
            // 例：24インチのモニターで1920×1080に設定している場合⇒幅1920、高さ1080がそのまま取得できます。
            // "フルスクリーンモード" を第3引数で指定しています。
        }
    }
}
