/*
 * Holds a list of name and sprite pairs in an asset made from the Unity Create menu, and finds a
 * sprite by name with a linear search.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 背景スプライトの定義
/// </summary>
[CreateAssetMenu(fileName = "BackgroundData", menuName = "ScriptableObjects/BackgroundData")]
public class BackgroundData : ScriptableObject
{
    /// <summary>
    /// リストの定義：スプライトと名前の組
    /// </summary>
    public List<Parameter> Parameters = new List<Parameter>();

    /// <summary>
    /// スプライトをの情報、名前指定と画像（スプライト）
    /// </summary>
    [System.Serializable]
    public class Parameter
    {
        public Sprite Sprite;
        public string Name = "";

    }

    /// <summary>
    /// 引数指定された名前のスプライトを、リストから探して返す。
    /// 見つからなければnull。
    /// </summary>
    /// <param name="imageName"></param>
    /// <returns></returns>
    public Sprite GetSprite(string imageName)
    {
        // Entries are checked in list order, so if two share a name the earlier one wins; a name
        // with no entry gives null.
        foreach (var s in Parameters)
        {
            if (s.Name == imageName)
            {
                return s.Sprite;
            }
        }
        return null;
    }
}
