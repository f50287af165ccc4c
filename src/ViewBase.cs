using UnityEngine;

/// <summary>
/// 画面（View）の基底クラス
/// SceneBase が開閉を管理し、Scene に自分を持っているシーンを渡す
/// </summary>
public class ViewBase : MonoBehaviour
{
    /// <summary>
    /// このViewを持っているシーン。SceneBase.Start で渡される。
    /// </summary>
    public SceneBase Scene { get; set; }

    // Viewが開かれた時
    public virtual void OnViewOpened()
    {
    }

    // Viewが閉じられる時
    public virtual void OnViewClosed()
    {
    }
}
