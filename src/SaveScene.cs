/*
 * Runs the save/load slot screen. Start makes sure a SaveManager exists, then RefreshAll has each
 * SaveSlotView reload its slot, using its index in the slots array as the slot number. RefreshAll
 * is public, so a button can redraw every slot again later. Each of the three navigation handlers
 * awaits the rootTransition exit before it loads its scene.
 */
using Cysharp.Threading.Tasks;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;



//////////////////////////////////////////////////
// セーブシーン管理：スロット一覧を監理する
// 各スロットのSaveDataを取得しSaveSlotViewに渡す
//////////////////////////////////////////////////

public class SaveScene : MonoBehaviour
{
    // スロット表示用UI（Inspectorで3つ名亜場）
    [SerializeField] SaveSlotView[] slots;
    [SerializeField] private UITransition rootTransition;//フェードイン＆アウト

    void Start()
    {
        // SaveManagerが無ければ生やす
        if (SaveManager.Instance == null)
        {
            // This has to happen before RefreshAll, because each slot's Refresh reads
            // SaveManager.Instance.
            var go = new GameObject("SaveManager");
            go.AddComponent<SaveManager>();
        }
        // 全スロット分更新
        RefreshAll();
    }

    // Unity Buttonから呼ばれる：Save/Loadボタン　全体を更新する
    public void RefreshAll()
    {
        for (int i = 0; i < slots.Length; i++)
        {
            // The array position is passed as the slot number, so slots[0] shows slot 0, slots[1]
            // shows slot 1, and so on.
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
        // With no SaveManager present, "02_PlayGame" is used directly.
        string backScene = SaveManager.Instance != null
            ? SaveManager.Instance.GetReturnSceneOrDefault("02_PlayGame") : "02_PlayGame";
        //フェードイン＆アウト
        await rootTransition.TransitionOutWait();
        SceneManager.LoadScene(backScene);
    }

    /// <summary>
    /// Unity Buttonから呼ばれる：Back Loadボタン　LoadScene
    /// </summary>
    public async void GoToLoadScene()
    {
        //フェードイン＆アウト。
        await rootTransition.TransitionOutWait();
        // The scene change waits until the exit transition has finished.
        SceneManager.LoadScene("01_LoadGame");
    }

    /// <summary>
    /// Unity Buttonから呼ばれる：Back Titleボタン　LoadScene
    /// </summary>
    public async void GoToTitleScene()
    {
        //フェードイン＆アウト。
        await rootTransition.TransitionOutWait();
        SceneManager.LoadScene("00_Title");
    }

}
