using Cysharp.Threading.Tasks;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// シーンの基底クラス
/// 登録されたViewのうち1つだけを表示し、Viewの切り替えとシーン遷移を行う
/// </summary>
public class SceneBase : MonoBehaviour
{
    [Header("Views")]
    [SerializeField] private List<ViewBase> views = new List<ViewBase>();

    /// <summary>
    /// 最初に開くView。派生クラスは base.Start() の前に設定する。
    /// </summary>
    protected int initialViewIndex = 0;

    // 現在開いているView（-1 = なし）
    private int currentViewIndex = -1;

    protected virtual void Start()
    {
        // 各Viewにシーンを渡し、最初のViewだけ表示
        for (int i = 0; i < views.Count; i++)
        {
            views[i].Scene = this;
            views[i].gameObject.SetActive(i == initialViewIndex);
        }

        currentViewIndex = initialViewIndex;
        views[currentViewIndex].OnViewOpened();
    }

    /// <summary>
    /// 開いているViewを閉じて、index のViewを開く
    /// </summary>
    public async UniTask ChangeView(int index)
    {
        CloseCurrentView();

        // The next view opens one frame later, so the click that closed this view is not seen
        // again by the next one in the same frame.
        await UniTask.Yield();

        currentViewIndex = index;
        views[index].gameObject.SetActive(true);
        views[index].OnViewOpened();
    }

    /// <summary>
    /// 開いているViewを閉じて、シーンを読み込む
    /// </summary>
    public UniTask ChangeScene(string sceneName)
    {
        CloseCurrentView();

        Debug.Log($"シーン遷移: {sceneName}");
        SceneManager.LoadScene(sceneName);
        return UniTask.CompletedTask;
    }

    // 現在のViewを閉じる（OnViewClosed → 非表示）
    private void CloseCurrentView()
    {
        if (currentViewIndex < 0) return;

        ViewBase view = views[currentViewIndex];
        currentViewIndex = -1;
        view.OnViewClosed();
        view.gameObject.SetActive(false);
    }
}
