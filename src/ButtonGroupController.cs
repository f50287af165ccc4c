using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// ボタンのまとめて無効化・有効化
/// 演出中にボタンが二重に押されないよう、一定時間だけ押せなくする
/// </summary>
public class ButtonGroupController : MonoBehaviour
{
    public static ButtonGroupController instance;

    [SerializeField] private Button[] buttons;          // 対象のボタン
    [SerializeField] private float disableTime = 1.0f;  // 無効にしておく時間（秒）

    private void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }
    }

    /// <summary>
    /// ボタンを一時的に押せなくする（disableTime 秒後に戻す）
    /// </summary>
    public async void DisableButtonsTemporarily()
    {
        SetInteractable(false);

        await UniTask.Delay((int)(disableTime * 1000f));

        SetInteractable(true);
    }

    private void SetInteractable(bool value)
    {
        foreach (Button button in buttons)
        {
            // The scene may have been unloaded during the wait; destroyed buttons compare equal to
            // null and are skipped.
            if (button != null) button.interactable = value;
        }
    }
}
