/*
 * Runs the load screen. On start it stops all playing audio, creates a SaveManager if there is
 * none, and refreshes each save slot view with its index. Its buttons play the exit transition,
 * then load the scene recorded in SaveManager or a fixed fallback. It also holds a view name that
 * one caller sets and a later caller consumes.
 */
using UnityEngine;
using Cysharp.Threading.Tasks;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;

public class LoadScene : MonoBehaviour {

    [SerializeField]
    private SaveSlotView[] slots;

    [SerializeField] private UITransition rootTransition;

    // ******** 次の画面を開く時に、オープンのViewを指定する為に変数
    public string NextOpenViewName { get; private set; }
    public void SetNextOpenView(string viewName) => NextOpenViewName = viewName;
    // 取得したら空に戻す
    public string ConsumeNextOpenView()
    {
        // Reading clears the value, so a second consume returns null until SetNextOpenView is
        // called again.
        string v = NextOpenViewName;
        NextOpenViewName = null;
        return v;
    }

    public void Start() {
        // 現在、再生中のオーディオをすべて停止
        StopAllAudio();

        if (SaveManager.Instance == null) {
            new GameObject("SaveManager").AddComponent<SaveManager>();
        }

        // The array index is the slot number passed to the view, so the first element shows slot
        // 0.
        for (int i = 0; i < slots.Length; i++) {
            slots[i].Refresh(i);//スロット画面の更新
        }
    }
    // 現在再生中のAudioをすべて停止
    private void StopAllAudio()
    {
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


    public async void OnBackToGameClicked()
    {
        // クリックされたら、戻る場所（シーン）を指定してそのシーンに戻る（クリックキャンセルしてロード画面を閉じる）
        string backScene = SaveManager.Instance != null ? SaveManager.Instance.GetReturnSceneOrDefault("02_PlayGame") : "02_PlayGame";

        // The transition is awaited first so it finishes before LoadScene replaces the current
        // scene.
        await rootTransition.TransitionOutWait();

        SceneManager.LoadScene(backScene);
    }

    /// <summary>
    /// 画面を閉じる演出の後、タイトルシーンに戻る
    /// </summary>
    public async void GoToTitleScene()
    {
        await rootTransition.TransitionOutWait();

        SceneManager.LoadScene("00_Title");
    }
}
