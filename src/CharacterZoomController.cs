/*
 * Zooms one of three character portraits by moving it down and enlarging it, or puts all three
 * back, hiding each change behind that portrait's fade-out and fade-in. Awake caches the
 * RectTransforms and records their current layout as defaults. Every zoom and reset target is
 * computed from those defaults rather than from the live layout, so zooming the same portrait
 * twice does not compound. ApplyZoomAsync maps a one-letter code to either a single-portrait
 * change or a parallel reset. Both paths end in ApplyZoomWithTransitionAsync, which hides the
 * portrait, changes its layout, then shows it again.
 */
using UnityEngine;
using UnityEngine.UI;
using Cysharp.Threading.Tasks;
using System.Threading;
using System.Collections.Generic;

public class CharacterZoomController : MonoBehaviour
{
    [Header("Zoom Settings")]
    [SerializeField] private float zoomScale = 2.0f;
    /// <summary>
    /// Subtracted from the default anchored y: a default of (0, 200) with 1000 becomes (0, -800).
    /// </summary>
    [SerializeField] private float zoomPosYOffset = 1000f;

    [Header("Targets")]
    [SerializeField] private Image leftCharacterImage;
    [SerializeField] private Image centerCharacterImage;
    [SerializeField] private Image rightCharacterImage;

    /// <summary>
    /// Optional per portrait; when null, the layout change happens instantly with no fade.
    /// </summary>
    [SerializeField] private UITransition leftTransition;
    [SerializeField] private UITransition centerTransition;
    [SerializeField] private UITransition rightTransition;

    private RectTransform leftRect;
    private RectTransform centerRect;
    private RectTransform rightRect;

    /// <summary>
    /// Snapshots written by SaveDefaults. For an unassigned image they stay at zero, but that
    /// portrait's null rect is skipped before they are ever applied.
    /// </summary>
    private Vector2 leftDefaultPos;
    private Vector2 centerDefaultPos;
    private Vector2 rightDefaultPos;

    private Vector2 leftDefaultSize;
    private Vector2 centerDefaultSize;
    private Vector2 rightDefaultSize;

    private CancellationTokenSource zoomCts;

    private void Awake()
    {
        // A missing Image leaves its rect null, and every later use checks for that.
        leftRect = leftCharacterImage != null ? leftCharacterImage.GetComponent<RectTransform>() : null;
        centerRect = centerCharacterImage != null ? centerCharacterImage.GetComponent<RectTransform>() : null;
        rightRect = rightCharacterImage != null ? rightCharacterImage.GetComponent<RectTransform>() : null;

        // Runs in Awake so the defaults capture the layout as authored, before any zoom has run.
        SaveDefaults();
    }

    /// <summary>
    /// Public so the snapshot can be retaken after the base layout changes at runtime. Calling it
    /// while a portrait is zoomed would store the zoomed layout as that portrait's default.
    /// </summary>
    public void SaveDefaults()
    {
        if (leftRect != null)
        {
            leftDefaultPos = leftRect.anchoredPosition;
            leftDefaultSize = leftRect.sizeDelta;
        }

        if (centerRect != null)
        {
            centerDefaultPos = centerRect.anchoredPosition;
            centerDefaultSize = centerRect.sizeDelta;
        }

        if (rightRect != null)
        {
            rightDefaultPos = rightRect.anchoredPosition;
            rightDefaultSize = rightRect.sizeDelta;
        }
    }

    /// <summary>
    /// Codes ignore case and surrounding whitespace, so " l " acts as "L". Null, empty or
    /// whitespace input returns at once, and an unrecognised code matches no case and does nothing.
    /// A single-letter zoom leaves the other portraits untouched, so L followed by C leaves both
    /// zoomed until N is sent.
    /// </summary>
    public async UniTask ApplyZoomAsync(string zoomCode, CancellationToken ct = default)
    {
        if (string.IsNullOrWhiteSpace(zoomCode))
            return;

        zoomCode = zoomCode.Trim().ToUpper();

        switch (zoomCode)
        {
            case "L":
                await ApplyZoomWithTransitionAsync(
                    leftRect,
                    leftTransition,
                    new Vector2(leftDefaultPos.x, leftDefaultPos.y - zoomPosYOffset),
                    leftDefaultSize * zoomScale,
                    ct);
                break;

            case "C":
                await ApplyZoomWithTransitionAsync(
                    centerRect,
                    centerTransition,
                    new Vector2(centerDefaultPos.x, centerDefaultPos.y - zoomPosYOffset),
                    centerDefaultSize * zoomScale,
                    ct);
                break;

            case "R":
                await ApplyZoomWithTransitionAsync(
                    rightRect,
                    rightTransition,
                    new Vector2(rightDefaultPos.x, rightDefaultPos.y - zoomPosYOffset),
                    rightDefaultSize * zoomScale,
                    ct);
                break;

            case "N":
                await ResetAllWithTransitionAsync(ct);
                break;
        }
    }

    /// <summary>
    /// All three restores run concurrently, so the portraits fade out and back in together, and
    /// WhenAll completes when the slowest one does. Null rects are never added to the list.
    /// </summary>
    private async UniTask ResetAllWithTransitionAsync(CancellationToken ct)
    {
        var tasks = new List<UniTask>();

        if (leftRect != null)
            tasks.Add(ApplyZoomWithTransitionAsync(leftRect, leftTransition, leftDefaultPos, leftDefaultSize, ct));

        if (centerRect != null)
            tasks.Add(ApplyZoomWithTransitionAsync(centerRect, centerTransition, centerDefaultPos, centerDefaultSize, ct));

        if (rightRect != null)
            tasks.Add(ApplyZoomWithTransitionAsync(rightRect, rightTransition, rightDefaultPos, rightDefaultSize, ct));

        await UniTask.WhenAll(tasks);  // UniTask対応
    }

    /// <summary>
    /// The portrait fades out before its layout jumps, so the move itself is never seen, then fades
    /// in at the new place. Cancellation is checked before starting and again after the fade-out;
    /// if it is observed then, OperationCanceledException is thrown before the layout changes,
    /// leaving the portrait faded out at its old layout.
    /// </summary>
    private async UniTask ApplyZoomWithTransitionAsync(
        RectTransform rect,
        UITransition transition,
        Vector2 targetPos,
        Vector2 targetSize,
        CancellationToken ct)
    {
        if (rect == null)
            return;

        ct.ThrowIfCancellationRequested();

        // まず今の画像を消す
        if (transition != null)
        {
            await transition.TransitionOutWait();
            ct.ThrowIfCancellationRequested();
        }

        // 位置とサイズを切り替える
        rect.anchoredPosition = targetPos;
        rect.sizeDelta = targetSize;

        // 新しい位置・サイズで戻す
        if (transition != null)
        {
            await transition.TransitionInWait();
        }
    }
}
