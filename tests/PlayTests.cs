/*
 * Drives the play scene the way a player would, with clicks and button presses, and checks that
 * the lines of TalkData000 are typed out, advanced, logged, saved and resumed. Every test boots a
 * fresh folder, so no save or autosave carries over between tests; a test that passes its own
 * folder back to Game.Boot is restarting the same install. Expected names, talk and sprites all
 * come from Rows rather than literals. UntilShown is the main sync point: later asserts wait on it
 * so they never read a half-typed line.
 */
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class PlayTests
{
    /// <summary>
    /// Read once from the repository's Assets, not from a test folder's copy, so writing into a
    /// folder never changes these rows.
    /// </summary>
    private static readonly System.Collections.Generic.List<StoryData> Rows = Game.Story("TalkData000");

    /// <summary>
    /// Looked up on every use, so it always finds the window built by the latest Boot or Load.
    /// </summary>
    private static TalkWindow Window => Game.Get<TalkWindow>("TalkWindow");

    /// <summary>Runs until line n of the sheet is shown in full.</summary>
    private static void UntilShown(int n, System.Collections.Generic.List<StoryData> rows = null)
    {
        // Both checks are needed because the index moves to a new line while its text is still
        // being typed out. Pass rows when the window plays another sheet.
        Game.Until(() => Window.GetCurrentLineIndex() == n && Game.Text("TalkText") == Game.Shown((rows ?? Rows)[n]));
    }

    /// <summary>A slot shows the name, then the talk cut to 15 characters and "…".</summary>
    private static string Preview(StoryData row) => row.Name + (row.Talk.Length > 15 ? row.Talk.Substring(0, 15) + "…" : row.Talk);

    [Fact]
    public void ANewGamePlaysTalkData000LineByLine()
    {
        Game.Boot("02_PlayGame");
        UntilShown(0);
        Assert.Equal("TalkData000", Window.GetCurrentSheetName());
        Assert.Equal(Rows[0].Place, Game.Get<Image>("Background").sprite.name);
        Game.Run(0.3f);
        Assert.Equal(0, Window.GetCurrentLineIndex());

        EngineHost.Click();
        Game.Until(() => Window.GetCurrentLineIndex() == 1);
        Game.Run(0.1f);
        Assert.NotEqual(Game.Shown(Rows[1]), Game.Text("TalkText"));
        EngineHost.Click();
        Game.Run(0.1f);
        Assert.Equal(Game.Shown(Rows[1]), Game.Text("TalkText"));
        Assert.Equal(1, Window.GetCurrentLineIndex());
        // The preview pair holds the raw talk with "[r]" left in, unlike the text box.
        Assert.Equal((Rows[1].Name, Rows[1].Talk), (Window.GetCurrentPreviewName(), Window.GetCurrentPreviewTalk()));
        Assert.Equal(Rows[1].Name, Game.Text("NameText"));
        Assert.Equal(Rows[1].Left, Game.Get<Image>("Left").sprite.name);
    }

    [Fact]
    public void AutoAdvancesWithoutAClick()
    {
        Game.Boot("02_PlayGame");
        UntilShown(0);
        Game.Press("Auto");
        UntilShown(1);
    }

    [Fact]
    public void TheLogGetsEachLineAndHoldsTheStoryWhileOpen()
    {
        Game.Boot("02_PlayGame");
        UntilShown(0);
        Game.Press("Log");
        Assert.Equal(Game.Shown(Rows[0]), Game.Text("LogText"));
        // While the log is open a click must not advance the story.
        EngineHost.Click();
        Game.Run(0.3f);
        Assert.Equal(0, Window.GetCurrentLineIndex());

        // Pressing Log again closes it, so the next click advances.
        Game.Press("Log");
        EngineHost.Click();
        UntilShown(1);
        Game.Press("Log");
        // Each later entry follows a blank line, with the name in 【】 on its own line and then the
        // shown talk.
        Assert.EndsWith($"\n\n【{Rows[1].Name}】\n{Game.Shown(Rows[1])}", Game.Text("LogText"));
    }

    [Fact]
    public void AMissingSheetLogsStoryLoadersErrorAndPlaysNothing()
    {
        Game.Boot("02_PlayGame");
        // Asks to load a sheet that has no JSON under StreamingAssets/Story.
        SaveManager.Instance.SetSelectedLoadData(new SaveData { CurrentSheetName = "TalkData999", SavedAt = "2026/01/01 00:00" });
        Game.Run(0.5f);
        Assert.Contains(Game.Log, l => l.StartsWith("[StoryLoader] JSON読み込み失敗"));
        Assert.Equal("", Game.Text("TalkText"));
    }

    [Fact]
    public void SavingToASlotThenLoadingItResumesAtThatLine()
    {
        string folder = Game.Boot("02_PlayGame");
        UntilShown(0);
        EngineHost.Click();
        UntilShown(1);
        Game.Press("Save");
        // The save screen appears a frame or more later, so the test waits for Slot0 before
        // reading it. In a fresh folder the slot shows EMPTY.
        Game.Until(() => Game.Find("Slot0") != null);
        Assert.Equal("EMPTY", Game.Text("Slot0Date"));

        Game.Press("Slot0");
        Assert.Contains("\"CurrentLineIndex\":1", Game.SaveFile("slot_0.json"));
        Assert.True(File.Exists(Path.Combine(folder, "SaveData", "slot_0_thumb.png")));
        Assert.Equal(256, Game.Get<RawImage>("Slot0Thumb").texture.width);
        // For example, a name with talk longer than 15 characters shows the name, the first 15
        // characters and "…".
        Assert.Equal(Preview(Rows[1]), Game.Text("Slot0Preview"));

        // Rebooting at the title with the same folder is a restart, so the slot preview has to
        // come back from disk.
        Game.Boot("00_Title", folder);
        Game.Load("01_LoadGame");
        Assert.Equal(Preview(Rows[1]), Game.Text("Slot0Preview"));
        Game.Press("Slot0");
        Game.Until(() => Game.Find("TalkWindow") != null);
        UntilShown(1);
        // The resumed line still shows row 0's Place as the background.
        Assert.Equal(Rows[0].Place, Game.Get<Image>("Background").sprite.name);
        EngineHost.Click();
        UntilShown(2);
    }

    [Fact]
    public void ADebugSaveWritesItsSlotAndLoadingItPlaysItsSheet()
    {
        Game.Boot("02_PlayGame");
        UntilShown(0);
        // The debug button writes slot 2 for TalkData003, while the story being played is
        // TalkData000.
        Game.Press("DebugSave2");
        Assert.Contains("\"CurrentSheetName\":\"TalkData003\"", Game.SaveFile("slot_2.json"));

        Game.Press("Load");
        Game.Until(() => Game.Find("Slot2") != null);
        Game.Press("Slot2");
        Game.Until(() => Game.Find("TalkWindow") != null);
        // The window now plays TalkData003 from its first line, so its rows are passed in.
        UntilShown(0, Game.Story("TalkData003"));
    }

    [Fact]
    public void LeavingThePlayScreenAutosavesAndComingBackResumes()
    {
        Game.Boot("02_PlayGame");
        UntilShown(0);
        EngineHost.Click();
        UntilShown(1);
        Game.Press("Back");
        Game.Until(() => Game.Find("TalkWindow") == null);
        // Back writes autosave.json with the sheet and the line that was showing.
        var autosave = JsonUtility.FromJson<SaveData>(Game.SaveFile("autosave.json"));
        Assert.Equal(("TalkData000", 1), (autosave.CurrentSheetName, autosave.CurrentLineIndex));

        Game.Load("02_PlayGame");
        UntilShown(1);
    }

    [Fact]
    public void ZoomCodesEnlargeOnePortraitAndNResetsThemAll()
    {
        Game.Boot("02_PlayGame");
        var zoom = Game.Get<CharacterZoomController>("Zoom");
        var left = Game.Get<RectTransform>("Left");
        var right = Game.Get<RectTransform>("Right");
        // Baseline size, taken before any zoom.
        var size = left.sizeDelta;

        void Apply(string code)
        {
            var task = zoom.ApplyZoomAsync(code);
            // The zoom task completes only as frames run, so frames are stepped until its awaiter
            // completes.
            Game.Until(() => task.GetAwaiter().IsCompleted);
        }

        // Spaces and lower case still select the left portrait: its size doubles and its anchored
        // y becomes -1000.
        Apply(" l ");
        Assert.Equal((size.x * 2f, size.y * 2f, -1000f), (left.sizeDelta.x, left.sizeDelta.y, left.anchoredPosition.y));
        // The unknown code "X" and the empty code change nothing: left stays doubled and right
        // keeps its size.
        Apply("X");
        Apply("");
        Assert.Equal(size.x * 2f, left.sizeDelta.x);
        Assert.Equal(size.x, right.sizeDelta.x);
        // "N" puts left back to its base size at y 0 and leaves its alpha at 1.
        Apply("N");
        Assert.Equal((size.x, 0f), (left.sizeDelta.x, left.anchoredPosition.y));
        Assert.Equal(1f, Game.Get<CanvasGroup>("Left").alpha);
    }
}
