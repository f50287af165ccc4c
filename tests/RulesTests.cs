/*
 * Calls SaveManager, TalkProgressAutoSave, the load screen, TalkLogView and StoryLoader directly
 * instead of playing through them. Most tests boot the config scene only so that
 * SaveManager.Instance is in place, then check return values and the files under SaveData.
 * Rebooting the same folder separates what is held in memory from what was written to disk.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The rules that the jobs rest on, part by part.</summary>
public class RulesTests
{
    [Fact]
    public void SaveManagerSlotsReadMemoryFirstThenTheFile()
    {
        string folder = Game.Boot("06_Config");
        var saves = SaveManager.Instance;
        saves.SaveToSlot(4);
        // With no pending save, SaveToSlot leaves slot 4 empty.
        Assert.False(saves.HasSlotData(4));

        saves.SetPendingSave(new SaveData { PreviewTalk = "a", SavedAt = "t" }, new byte[] { 1, 2, 3 });
        // The pending save goes to slot 2. Overwriting the file afterwards does not change what
        // this session reads, so "a" comes from memory.
        saves.SaveToSlot(2);
        File.WriteAllText(Path.Combine(folder, "SaveData", "slot_2.json"), "{\"PreviewTalk\":\"b\"}");
        Assert.Equal("a", saves.LoadFromSlot(2).PreviewTalk);

        // After a reboot the memory is empty, so "b" and the thumbnail bytes are read from the
        // files. Slot 3 was never written, so it gives null.
        Game.Boot("06_Config", folder);
        Assert.Equal("b", SaveManager.Instance.LoadFromSlot(2).PreviewTalk);
        Assert.Equal(new byte[] { 1, 2, 3 }, SaveManager.Instance.LoadThumbFromSlot(2));
        Assert.Null(SaveManager.Instance.LoadFromSlot(3));
    }

    [Fact]
    public void SaveManagerTalkProgressTreatsAnEmptySheetAsNoneAndStoresANegativeLineAsZero()
    {
        Game.Boot("06_Config");
        var saves = SaveManager.Instance;
        Assert.False(saves.TryGetTalkProgress(out _, out _));
        // A null sheet still creates an autosave, yet it does not count as talk progress.
        saves.SetTalkProgress(null, 5);
        Assert.True(saves.HasAutoSave());
        Assert.False(saves.TryGetTalkProgress(out _, out _));

        // The line -3 is stored as 0, and the preview name is kept.
        saves.SetTalkProgress("TalkData001", -3, "ミオ", "x");
        Assert.True(saves.TryGetTalkProgress(out string sheet, out int line));
        Assert.Equal(("TalkData001", 0, "ミオ"), (sheet, line, saves.LoadAuto().PreviewName));

        saves.ClearTalkProgress();
        Assert.False(saves.HasAutoSave());
    }

    [Fact]
    public void TalkProgressAutoSaveIgnoresAnEmptySheetAndKeepsTheLastId()
    {
        Game.Boot("06_Config");
        // An empty sheet name saves nothing at all.
        TalkProgressAutoSave.Save("id", "", 3);
        Assert.False(TalkProgressAutoSave.HasSave());

        TalkProgressAutoSave.Save("id", "TalkData000", -2);
        // An empty id keeps the earlier "id", while the sheet and line come from this later save.
        TalkProgressAutoSave.Save("", "TalkData001", 4);
        Assert.True(TalkProgressAutoSave.TryLoad(out string id, out string sheet, out int line));
        Assert.Equal(("id", "TalkData001", 4), (id, sheet, line));

        TalkProgressAutoSave.Clear();
        Assert.False(TalkProgressAutoSave.TryLoad(out _, out _, out _));
    }

    [Fact]
    public void AnEmptyLoadSlotShowsEmptyAndDoesNotLoad()
    {
        Game.Boot("01_LoadGame");
        // The extra frame lets the slots fill in before they are read.
        EngineHost.Step();
        Assert.Equal(("EMPTY", ""), (Game.Text("Slot0Date"), Game.Text("Slot0Preview")));
        Game.Press("Slot0");
        // Pressing the empty slot keeps the load scene and logs its message.
        Game.Run(0.1f);
        Assert.Equal("01_LoadGame", EngineHost.ActiveScene);
        Assert.Contains("空スロットなのでロードできません", Game.Log);
    }

    [Fact]
    public void TalkLogViewKeepsTheNewestEntriesUpToItsCap()
    {
        Game.Boot("02_PlayGame");
        var log = Game.Get<TalkLogView>("TalkLog");
        // 250 entries are cut to the newest 200, so the first one kept is x50.
        log.SetLogs(Enumerable.Range(0, 250).Select(i => "x" + i).ToList());
        Assert.Equal(("x50", 200), (log.GetLogs()[0], log.GetLogs().Count));

        // The name is trimmed and "[r]" becomes a newline. Whitespace-only talk adds no entry, so
        // the one new entry pushes x50 out.
        log.AddLog(" ミオ ", "a[r]b");
        log.AddLog("ミオ", "  ");
        Assert.Equal(("x51", "【ミオ】\na\nb", 200), (log.GetLogs()[0], log.GetLogs().Last(), log.GetLogs().Count));
    }

    [Fact]
    public void StoryLoaderGivesNullForAMissingOrAnEmptyFile()
    {
        string folder = Game.Boot("02_PlayGame");
        // A zero-byte sheet, written to the copy the game reads.
        File.WriteAllText(Path.Combine(folder, "Assets", "StreamingAssets", "Story", "Empty.json"), "");
        var loader = Game.Get<StoryLoader>("GameView");
        // Each case returns null and logs its own message: the first for the missing file, the
        // second for the empty one.
        foreach (var (sheet, error) in new[] { ("Missing", "[StoryLoader] JSON読み込み失敗"), ("Empty", "[StoryLoader] JSONのパース失敗") })
        {
            var task = loader.LoadStory(sheet);
            Game.Until(() => task.GetAwaiter().IsCompleted);
            Assert.Null(task.GetAwaiter().GetResult());
            Assert.Contains(Game.Log, l => l.StartsWith(error));
        }
    }
}
