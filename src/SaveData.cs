/*
 * Holds one save slot's contents. The class is marked Serializable so its public fields can be
 * serialized. SaveSlotView treats a null or empty SavedAt as an empty slot and shows PreviewName
 * and PreviewTalk as the slot text.
 */
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;



//////////////////////////////////////////////////
// 保存するデータ
//可読性のため全部プロパティ名を明記する
//////////////////////////////////////////////////
[System.Serializable]
public class SaveData
{
    public string sheetName;
    public int lineIndex;

    public int StoryNumber;       // ShSTORY 数値
    public string SheetName;      // CurrentSheetName文字列 "ShSTORY_01" など
    public int CurrentLineIndex;  // 表示文のInd
    public string TestString = "";

    public string CurrentSheetName = "";// "ShSTORY_01" など
    public string SavedAt = "";//""2025/12/18 15:30:12"など

    public string PreviewName = "";// 保存した表示中の名前
    public string PreviewTalk = "";// 保存した表示中の発言
}
