using UnityEngine;

/// <summary>
/// スプレッドシート読み込み用（現在はStreamingAssetsのJSONを使うため中身なし）
/// </summary>
public class SpreadSheetReader : MonoBehaviour
{
}
