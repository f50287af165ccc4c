/*
 * Shows and operates one save slot. Awake fills in any unassigned button and text fields, then
 * attaches OnClick to the button. Refresh(index) remembers the slot number and fills the date,
 * preview and thumbnail from SaveManager. OnClick uses that remembered number: it saves and
 * redraws in Save mode, and in Load mode it hands the data to SaveManager and opens the game
 * scene.
 */
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;



//////////////////////////////////////////////////
// SaveSceneの１スロット表示　
// SaveDataを受け取って、文字列にして表示
// セーブの保存とロード　セーブデータの有無は別スクリプトで行う
//////////////////////////////////////////////////

public class SaveSlotView : MonoBehaviour
{
    //ボタン
    [SerializeField] private Button button;
    [SerializeField] private TextMeshProUGUI dateText;
    [SerializeField] private TextMeshProUGUI previewText;
    [SerializeField] private RawImage thumbnail;

    /// <summary>
    /// Only Refresh sets this, so a click before the first Refresh acts on slot 0.
    /// </summary>
    private int slotIndex;//0、1、2 の3固定
    private Texture2D thumbTexCache;

    // savemode 設定用
    public enum SlotMode { Save, Load }
    [SerializeField] private SlotMode mode;

    private void Awake()
    {
        if (button == null) button = GetComponent<Button>();

        if (dateText == null || previewText == null)
        {
            // Takes the first two TextMeshProUGUI components found among the children, inactive
            // ones included, as date and then preview, so hierarchy order matters. If fewer than
            // two are found, neither field is filled.
            var texts = GetComponentsInChildren<TextMeshProUGUI>(true);
            if (texts.Length >= 2)
            {
                if (dateText == null) dateText = texts[0];
                if (previewText == null) previewText = texts[1];
            }
        }

        // ★ここでリスナーを張る（Inspector操作を忘れても確実に呼ばれる）
        if (button != null)
            button.onClick.AddListener(OnClick);
        else
            Debug.LogError($"{name}: Button が見つかりません");
    }

    /// <summary>
    /// SaveSceneから呼ぶ：スロット番号を渡して表示更新
    /// </summary>
    // index を受け取りそのslotにセーブした情報からスロット表示を更新
    public void Refresh(int index)
    {
        //スロットを代入
        slotIndex = index;
        //セーブした時の情報をロード　
        var data = SaveManager.Instance.LoadFromSlot(slotIndex);

        // データがない場合：空
        if (data == null || string.IsNullOrEmpty(data.SavedAt))
        {
            // Null data and an empty SavedAt both count as empty. The thumbnail is cleared as
            // well, so an image from an earlier Refresh does not remain.
            dateText.text = $"EMPTY";
            previewText.text = "";
            SetThumbnail(null);
            return;
        }

        // データがある場合：発言・保存日時を表示
        dateText.text = data.SavedAt;
        // The talk text goes through FormatPreview before it is appended directly after the name.
        previewText.text = data.PreviewName + FormatPreview(data.PreviewTalk);

        // サムネ画像があれば更新する
        byte[] png = SaveManager.Instance.LoadThumbFromSlot(slotIndex);
        SetThumbnail(png);
    }

    /// <summary>
    /// Buttonがクリックされたら呼びだされる
    /// モードを確認してセーブorロード処理
    /// </summary>
    public void OnClick()
    {
        //セーブモード
        if (mode == SlotMode.Save)
        {
            SaveManager.Instance.SaveToSlot(slotIndex);
            Refresh(slotIndex);//セーブしたらスロット表示内容を更新
        }
        //ロードモード
        else
        {
            SaveData data = SaveManager.Instance.LoadFromSlot(slotIndex);
            // A null result only logs and returns, so the scene stays as it is.
            if (data == null)
            {
                Debug.Log("空スロットなのでロードできません");
                return;
            }

            AudioManager.Instance.stopBgm();
            // The chosen data is stored on SaveManager before LoadScene replaces the current
            // scene.
            SaveManager.Instance.SetSelectedLoadData(data);
            SceneManager.LoadScene("02_PlayGame");

        }


    }

    private void SetThumbnail(byte[] png)
    {
        if (thumbnail == null) return;

        if (png == null || png.Length == 0)
        {
            thumbnail.texture = null;
            // 空のときは透明にしておく（Inspector固定色を使いたいならここは不要）
            thumbnail.color = new Color(1f, 1f, 1f, 0f);
            return;
        }

        // The texture is created once and reused on later Refresh calls instead of being allocated
        // each time. OnDestroy releases it.
        if (thumbTexCache == null)
            thumbTexCache = new Texture2D(2, 2, TextureFormat.RGBA32, false);

        ImageConversion.LoadImage(thumbTexCache, png); // PNG幅/高さに合わせてResizeされる
        thumbnail.texture = thumbTexCache;
        thumbnail.color = Color.white;
    }

    //文字列が15文字を超えたら切り詰める、15文字以下だったらそのまま
    private string FormatPreview(string text)
    {
        if (string.IsNullOrEmpty(text))
        {
            return "";
        }

        // For example, a 20-character line keeps its first 15 characters plus "…", giving 16
        // characters. A line of exactly 15 characters is left unchanged.
        if (text.Length > 15)
        {
            text = text.Substring(0, 15) + "…";
        }

        return text;
    }
    private void OnDestroy()
    {
        // A texture created with new Texture2D is not freed along with the GameObject, so the
        // cached texture is destroyed here.
        if (thumbTexCache != null)
            Object.Destroy(thumbTexCache);
    }
}
