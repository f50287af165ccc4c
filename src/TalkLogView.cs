/*
 * Keeps a rolling backlog of spoken lines and shows it as one text block in a scrollable panel.
 * AddLog formats and appends each line, dropping the oldest once maxLogCount is exceeded. GetLogs
 * and SetLogs copy the list out and back in, and every change rebuilds the text. The panel starts
 * hidden; Open shows it and scrolls to the newest entry.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class TalkLogView : MonoBehaviour
{
    [Header("Root")]
    [SerializeField] private GameObject logRoot;

    [Header("UI")]
    [SerializeField] private TextMeshProUGUI logText;
    [SerializeField] private ScrollRect scrollRect;

    [Header("Config")]
    [SerializeField] private int maxLogCount = 200;

    private readonly List<string> logs = new List<string>();

    public bool IsOpen => logRoot != null && logRoot.activeSelf;
    private void Awake()
    {
        if (logRoot != null)
        {
            logRoot.SetActive(false);
        }
        RefreshView();
    }
    public void AddLog(string speakerName, string talk)
    {
        if (string.IsNullOrWhiteSpace(talk))
            return;

        // Talk "Hi[r]there" from speaker "Guide" becomes "【Guide】", a newline, "Hi", a newline and
        // "there"; with no speaker only the text is kept. Blank talk is dropped entirely, even
        // when it has a speaker.
        string safeSpeaker = string.IsNullOrWhiteSpace(speakerName) ? "" : speakerName.Trim();
        string safeTalk = talk.Replace("[r]", "\n").Trim();

        string line = string.IsNullOrEmpty(safeSpeaker)
            ? safeTalk
            : $"【{safeSpeaker}】\n{safeTalk}";

        logs.Add(line);

        // Drops the oldest line, one per add.
        if (logs.Count > maxLogCount)
        {
            logs.RemoveAt(0);
        }

        RefreshView();
    }

    public void ClearLog()
    {
        logs.Clear();
        RefreshView();
    }

    public void Open()
    {
        if (logRoot != null)
            logRoot.SetActive(true);

        RefreshView();
        ScrollToBottom();
    }

    public void Close()
    {
        if (logRoot != null)
            logRoot.SetActive(false);
    }

    public void Toggle()
    {
        if (IsOpen)
            Close();
        else
            Open();
    }

    public List<string> GetLogs()
    {
        // Returns a copy, so callers cannot alter the backlog without going through SetLogs.
        return new List<string>(logs);
    }

    public void SetLogs(List<string> newLogs)
    {
        logs.Clear();

        if (newLogs != null)
        {
            logs.AddRange(newLogs);
        }

        // Keeps the newest entries: 250 incoming lines with a cap of 200 removes the first 50.
        if (logs.Count > maxLogCount)
        {
            int removeCount = logs.Count - maxLogCount;
            logs.RemoveRange(0, removeCount);
        }

        RefreshView();
    }

    private void RefreshView()
    {
        if (logText == null)
            return;

        // Entries are separated by a blank line.
        logText.text = string.Join("\n\n", logs);
    }

    private void ScrollToBottom()
    {
        if (scrollRect == null)
            return;

        // Forces a layout pass so the content height includes the new text before scrolling; in a
        // ScrollRect, a vertical normalized position of 0 is the bottom.
        Canvas.ForceUpdateCanvases();
        scrollRect.verticalNormalizedPosition = 0f;
    }
}
