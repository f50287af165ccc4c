using Cysharp.Threading.Tasks;
using UnityEngine;

/// <summary>
/// UIのフェードイン・フェードアウト演出
/// CanvasGroup の alpha を毎フレーム変えて、終わるまで待てる
/// </summary>
public class UITransition : MonoBehaviour
{
    [SerializeField] private float duration = 0.3f; // フェード時間（秒）

    private CanvasGroup canvasGroup;

    /// <summary>
    /// フェードイン（alpha 0 → 1）。終わったら戻る。
    /// </summary>
    public async UniTask TransitionInWait()
    {
        await Fade(0f, 1f);
    }

    /// <summary>
    /// フェードアウト（今の alpha → 0）。終わったら戻る。
    /// </summary>
    public async UniTask TransitionOutWait()
    {
        await Fade(GetCanvasGroup().alpha, 0f);
    }

    private async UniTask Fade(float from, float to)
    {
        CanvasGroup group = GetCanvasGroup();
        group.alpha = from;

        float time = 0f;
        while (time < duration)
        {
            await UniTask.Yield();
            time += Time.deltaTime;
            group.alpha = Mathf.Lerp(from, to, Mathf.Clamp01(time / duration));
        }

        group.alpha = to;
    }

    // The CanvasGroup is looked up on first use rather than in Awake, because a transition can be
    // started on an object that was inactive until just now.
    private CanvasGroup GetCanvasGroup()
    {
        if (canvasGroup == null)
        {
            canvasGroup = GetComponent<CanvasGroup>();
            if (canvasGroup == null)
            {
                canvasGroup = gameObject.AddComponent<CanvasGroup>();
            }
        }
        return canvasGroup;
    }
}
