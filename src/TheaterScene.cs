/*
 * Runs the theater screen. Start ensures a SaveManager exists and refreshes every SaveSlotView,
 * passing each view its array position as the slot number. The navigation handlers await the
 * rootTransition exit before they load a scene. A single pending view name is kept until
 * ConsumeNextOpenView reads and clears it.
 */
using Cysharp.Threading.Tasks;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;



//////////////////////////////////////////////////
// セーブシーン管理：スロット一覧を監理する
// 各スロットのSaveDataを取得しSaveSlotViewに渡す
//////////////////////////////////////////////////

public class TheaterScene : MonoBehaviour
{
    // スロット表示用UI（Inspectorで3つ名亜場）
    [SerializeField] SaveSlotView[] slots;
    [SerializeField] private UITransition rootTransition;//フェードイン＆アウト

    void Start()
    {
        // SaveManagerが無ければ生やす
        if (SaveManager.Instance == null)
        {
            // Refresh reaches slot data through SaveManager.Instance, so a manager is created
            // before the loop if none exists.
            var go = new GameObject("SaveManager");
            go.AddComponent<SaveManager>();
        }
        // 全スロット分更新
        for (int i = 0; i < slots.Length; i++)
        {
            // For example, the third element in slots refreshes as slot 2.
            slots[i].Refresh(i);
        }
    }


    /// <summary>
    /// Unity Buttonから呼ばれる：Back To Game ボタン
    /// 記憶しておいた戻り先シーンへ行く（単純な遷移なので、ボタン直結でもOK
    /// ただしボタンから呼ぶなら「遷移処理は敵外で十分」）
    /// </summary>
    public async void OnBackToGameClicked()
    {
        // "02_PlayGame" is both the fallback when no manager exists and the default given to
        // GetReturnSceneOrDefault.
        string backScene = SaveManager.Instance != null
            ? SaveManager.Instance.GetReturnSceneOrDefault("02_PlayGame") : "02_PlayGame";
        //フェードイン＆アウト
        await rootTransition.TransitionOutWait();
        SceneManager.LoadScene(backScene);
    }

    public string NextOpenViewName { get; private set; }

    public void SetNextOpenView(string viewName)
    {
        NextOpenViewName = viewName;
    }

    public string ConsumeNextOpenView()
    {
        string v = NextOpenViewName;
        // After one read the name is null, so the same view is not opened twice.
        NextOpenViewName = null;
        return v;
    }

    /// <summary>
    /// Unity Buttonから呼ばれる：Back Titleボタン　LoadScene
    /// </summary>
    public async void GoToTitleScene()
    {
        //フェードイン＆アウト。
        await rootTransition.TransitionOutWait();
        // The load runs only after TransitionOutWait completes.
        SceneManager.LoadScene("00_Title");
    }

}
