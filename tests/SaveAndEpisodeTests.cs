/*
 * Drives hosted runs of the game with scripted commands and checks what they show and what they
 * leave in the SQLite save, covering start-up, episode choice, resuming, case completion and
 * reset. Each Run call on the same HostRun is a new start on the same data folder. The helpers
 * open the save for a single statement and dispose it, so what one Run wrote is visible before the
 * next. Tests that call engine types directly call Engine.Reset first and create the persistent
 * data folder before the player manager saves. Their finally blocks remove the listeners and items
 * they added.
 */
using System;
using System.IO;
using System.Linq;
using SELVARIA;
using SELVARIA.DB;
using SQLite;
using UnityEngine;
using Xunit;

/// <summary>Start, episode choice, saving and resuming, case completion and reset (issue 6).</summary>
public class SaveAndEpisodeTests
{
    /// <summary>
    /// Start-up wait used as the first step of nearly every run, so the game reaches its menu
    /// before any tap or capture.
    /// </summary>
    const string Boot = "wait 5";

    /// <summary>
    /// Opens a fresh connection to the save file named archerpi in this run's data folder; callers
    /// dispose it after one statement so it is not held open while the next Run starts.
    /// </summary>
    static SQLiteConnection Db(HostRun run) => new SQLiteConnection(Path.Combine(run.Data, "archerpi"));

    static string Key(HostRun run, string key)
    {
        using var db = Db(run);
        // A key with no row gives the default value, null for a string.
        return db.ExecuteScalar<string>("SELECT val FROM KeyValEntry WHERE key = ?", key);
    }

    static PlayerDataEntry Row(HostRun run, string name)
    {
        using var db = Db(run);
        // FirstOrDefault yields null when the player holds no item of that name; the reset test
        // relies on this.
        return db.Query<PlayerDataEntry>("SELECT * FROM PlayerDataEntry WHERE Name = ?", name).FirstOrDefault();
    }

    static void SetKey(HostRun run, string key, string val)
    {
        using var db = Db(run);
        // UPDATE changes nothing if the key was never written, so callers do a first Run to let
        // the game create its keys before overwriting one.
        db.Execute("UPDATE KeyValEntry SET val = ? WHERE key = ?", val, key);
    }

    [Fact]
    public void StartShowsTheLoadingStepsThenTheMenuAndKeepsTheUserId()
    {
        var run = new HostRun();
        // Two captures: the first after 0.1 seconds, while loading is still shown, and the second
        // after the start-up wait, at the menu.
        string output = run.Run("wait 0.1", "screen", Boot, "screen");
        Assert.Contains("text LoadingOutput/LoadingConsole: Loading", HostRun.Screen(output, 0));
        string menu = HostRun.Screen(output, 1);
        Assert.Contains("state MainMenu", menu);
        Assert.DoesNotContain("LoadingConsole", menu);
        // The id is read from the save after the first start; the second start on the same data
        // must reuse it rather than make a new one.
        string id = Key(run, "user_id");
        Assert.True(Guid.TryParse(id, out _));
        run.Run(Boot);
        Assert.Equal(id, Key(run, "user_id"));
    }

    [Theory]
    [InlineData("99")]    // no such episode
    [InlineData("3")]     // not released
    [InlineData("abc")]   // corrupt
    public void ASavedEpisodeThatCannotBeOpenedStartsInTheOffice(string saved)
    {
        var run = new HostRun();
        // This first start creates the save rows, so SetKey has a currentEpisode row to overwrite
        // before the second start reads it.
        run.Run(Boot);
        SetKey(run, "currentEpisode", saved);
        string output = run.Run(Boot, "screen", "tap RoomButton", "wait 8", "screen");
        // Capture 0 is the menu, already back at case 0; capture 1 is the room opened from
        // RoomButton.
        Assert.Contains("case 0", HostRun.Screen(output, 0));
        Assert.Contains("room archer_nexus", HostRun.Screen(output, 1));
    }

    [Fact]
    public void ARoomBundleThatFailsToLoadFallsBackToTheOffice()
    {
        // The run gets its own copy of the streaming assets in a new temp folder, so deleting a
        // bundle below leaves the shared copy intact.
        var run = new HostRun { Assets = Path.Combine(Path.GetTempPath(), "assets-" + Guid.NewGuid().ToString("N")) };
        string from = Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
        foreach (string f in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
        {
            string to = Path.Combine(run.Assets, Path.GetRelativePath(from, f));
            Directory.CreateDirectory(Path.GetDirectoryName(to));
            File.Copy(f, to);
        }
        // With the episode 1 room bundle gone, loading that case fails both from the saved episode
        // and from the case board switch.
        File.Delete(Path.Combine(run.Assets, "Bundles", "Android", "ep1_rooms"));
        run.Run(Boot);
        SetKey(run, "currentEpisode", "1");
        string output = run.Run(Boot, "screen", "tap RoomButton", "wait 8", "screen",
            "tap CaseBoard", "wait 1", "tap SwitchButton", "wait 8", "tap MenuButton", "wait 5", "screen");
        Assert.Contains("case 0", HostRun.Screen(output, 0));
        string room = HostRun.Screen(output, 1);
        Assert.Contains("room archer_nexus", room);
        Assert.Contains("thing Lamp", room);
        Assert.Contains("state MainMenu", HostRun.Screen(output, 2));   // a failed case change frees the transition and the loading alert
        Assert.DoesNotContain("LoadingAlert", HostRun.Screen(output, 2));
    }

    [Fact]
    public void TheCaseBoardSwitchesToCaseOneAnUnreleasedCaseDoesNotOpenAndTheOfficeOpensFromTheMenu()
    {
        // Four captures, in order: after tapping the case board, after switching to case 1, the
        // menu after opening the card reached with NextButton, and the office after two PrevButton
        // taps and a tap on the lamp.
        string output = new HostRun().Run(Boot, "tap ArchersOfficeCard/OpenButton", "wait 8", "tap CaseBoard", "wait 1", "screen",
            "tap SwitchButton", "wait 8", "screen", "wait 8", "tap MenuButton", "wait 3", "tap NextButton", "wait 1",
            "tap EpisodeCard/OpenButton", "wait 3", "screen", "tap PrevButton", "wait 1", "tap PrevButton", "wait 1",
            "tap ArchersOfficeCard/OpenButton", "wait 8", "tap Lamp", "wait 1", "screen");
        Assert.Contains("text Box/ALERT EPISODE TEXT: Case 1 is waiting", HostRun.Screen(output, 0));
        string lobby = HostRun.Screen(output, 1);
        Assert.Contains("case 1", lobby);
        Assert.Contains("music theme_case1", lobby);
        string menu = HostRun.Screen(output, 2);
        Assert.Contains("state MainMenu", menu);
        // The menu still shows case 1 after the card's open button was tapped, so the card's
        // unreleased case did not open.
        Assert.Contains("case 1", menu);
        Assert.Contains("text EpisodeCard/EpisodeName: DEAD DROP", menu);
        string office = HostRun.Screen(output, 3);
        Assert.Contains("case 0", office);
        Assert.Contains("room archer_nexus", office);
        Assert.Contains("text Bubble/MessageText: The lamp has seen better days.", office);   // the case's messages came back with it
    }

    [Fact]
    public void ItemsCaseAndLastRoomAreRestoredOnTheNextStart()
    {
        var run = new HostRun();
        // The first start opens the office and taps the desk; the second start resumes from
        // RoomButton in the room last entered.
        run.Run(Boot, "tap ArchersOfficeCard/OpenButton", "wait 8", "tap Desk", "wait 1");
        string output = run.Run(Boot, "tap RoomButton", "wait 8", "screen");
        string room = HostRun.Screen(output, 0);
        Assert.Contains("case 0", room);
        Assert.Contains("room archer_desk", room);
        Assert.Equal(1, Row(run, "archer_desk").Flags);   // seen
    }

    // After a restart a completed case opened from the menu is reset, but its episode item stays; left before a room is
    // entered, the replay has its default rooms on the next start, and its case file completes it again.
    // (`back` leads from a room of case 1 to its lobby.)
    [Fact]
    public void GettingTheEpisodeItemCompletesTheCaseAndReopeningItResetsIt()
    {
        var run = new HostRun();
        // The 0.2 second wait catches the loading alert while the case loads; then the run enters
        // a room, goes back to the lobby and takes the case file, which gives the case's
        // achievement item.
        string output = run.Run(Boot, "tap NextButton", "wait 1", "tap EpisodeCard/OpenButton", "wait 0.2", "screen", "wait 3",
            "tap RoomButton", "wait 8", "back", "wait 8", "tap CaseFile", "wait 1", "screen");
        Assert.Contains("alert LoadingAlert", HostRun.Screen(output, 0));
        Assert.Contains("achievement complete {page.action=achievement complete, page.buildVersion=archerpi|v1.0 (1), page.achievement=episode1}", HostRun.Screen(output, 1));
        Assert.Equal("false", Key(run, "intro_episode_1"));
        Assert.Equal("heiress_lobby", Key(run, "lastItem"));

        // The stored row keeps the item type as its integer value.
        Assert.Equal((int)LibraryItemType.Achievement, Row(run, "episode1").ItemType);

        // The second start reopens the completed case from the menu, which resets it, and ends
        // before any room is entered.
        run.Run(Boot, "tap EpisodeCard/OpenButton", "wait 3");
        // The third start enters the replay's default room and takes the case file again; capture
        // 1 is the achievements screen.
        output = run.Run(Boot, "tap RoomButton", "wait 8", "screen", "tap CaseFile", "wait 3", "tap AchievementsButton", "wait 2", "screen");
        Assert.Contains("case 1", HostRun.Screen(output, 0));
        Assert.Contains("room heiress_lobby", HostRun.Screen(output, 0));
        Assert.Contains("thing CaseFile", HostRun.Screen(output, 0));   // the replay's end is there again
        Assert.Contains("Achievements 1/8", HostRun.Screen(output, 1)); // taking it completed the case again; the award is counted once
        Assert.Equal("false", Key(run, "intro_episode_1"));
        Assert.Equal("heiress_lobby", Key(run, "lastItem"));
        Assert.Equal(1, Row(run, "episode1").State);
    }

    [Fact]
    public void ResetGameStartsOverInTheOfficeAndKeepsTheUserId()
    {
        var run = new HostRun();
        run.Run(Boot);
        string id = Key(run, "user_id");
        // Opens the case 1 card from the menu and taps ResetButton before any room is entered,
        // then reopens from RoomButton.
        string output = run.Run(Boot, "tap NextButton", "wait 1", "tap EpisodeCard/OpenButton", "wait 3", "tap ResetButton", "wait 3",
            "tap RoomButton", "wait 8", "screen");
        string room = HostRun.Screen(output, 0);
        Assert.Contains("case 0", room);
        Assert.Contains("room archer_nexus", room);
        Assert.Contains("thing Lamp", room);
        Assert.Equal(id, Key(run, "user_id"));
        Assert.Equal("0", Key(run, "currentEpisode"));
        // No item for the case 1 lobby is left in the save after the reset.
        Assert.Null(Row(run, "heiress_lobby"));
    }

    // Issue 30: the restart button stays to be used; only a second one in the scene goes.
    [Fact]
    public void TheRestartButtonStaysAndASecondOneGoes()
    {
        // Builds two restart buttons with the same name in a fresh scene; Engine.Step runs the
        // scene once before the checks.
        Engine.Reset();
        var first = new GameObject("Restart").AddComponent<SELVARIA.UI.RestartGameButton>();
        var second = new GameObject("Restart").AddComponent<SELVARIA.UI.RestartGameButton>();
        Engine.Step();
        // Unity's overloaded equality treats a destroyed component as null, so these checks tell
        // which button survived.
        Assert.True(first != null);
        Assert.True(second == null);
    }

    // Issue 30: case 0 completed while the promo button shows: it takes the completed look with its badge.
    [Fact]
    public void ThePromoButtonShowsItsBadgeWhenCaseZeroCompletes()
    {
        Engine.Reset();
        Directory.CreateDirectory(Engine.PersistentDataPath);   // PlayerManager opens its save there
        var screen = new GameObject("EpisodeSelect");
        var parent = screen.transform;
        // Nests four Level objects under EpisodeSelect and puts the promo at the bottom.
        for (int i = 0; i < 4; i++) { var level = new GameObject("Level").transform; level.SetParent(parent); parent = level; }
        var go = new GameObject("Promo");
        // The promo stays inactive until isPromo is set, and is enabled only afterwards.
        go.SetActive(false);
        go.transform.SetParent(parent);
        foreach (var n in new[] { "CompletedBadge", "PlayAgainText", "Text" }) new GameObject(n).transform.SetParent(go.transform);
        go.transform.Find("CompletedBadge").gameObject.AddComponent<UnityEngine.UI.Image>();
        go.transform.Find("Text").gameObject.AddComponent<UnityEngine.UI.Text>();
        go.AddComponent<UnityEngine.UI.Button>().targetGraphic = go.AddComponent<UnityEngine.UI.Image>();
        var button = go.AddComponent<SELVARIA.UI.EpisodeButton>();
        // isPromo is a private instance field, so it is set through reflection.
        typeof(SELVARIA.UI.EpisodeButton).GetField("isPromo", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(button, true);
        go.SetActive(true);
        try
        {
            // Raises the completion delegate for case 0 directly, with the promo button enabled.
            PlayerManager.onCaseComplete(0);
            Assert.True(go.transform.Find("CompletedBadge").gameObject.activeSelf);
        }
        finally { UnityEngine.Object.DestroyImmediate(screen); }   // OnDisable drops its completion listener
    }

    // The case's first default room is skipped when the player holds that room at its invisible state.
    [Fact]
    public void CompletingACaseSetsTheLastItemToItsFirstDefaultRoomNotInvisible()
    {
        Engine.Reset();
        Directory.CreateDirectory(Engine.PersistentDataPath);   // the saves of direct calls
        // Case 7 has two default rooms and an achievement; the first room has invisibleState 2.
        string[] names = { "j6_hidden_room", "j6_open_room", "episode7" };
        // Clears any items with these names left from an earlier run in the same data folder.
        foreach (var n in names) PlayerManager.RemoveItem(n);
        Library.AddItem(new LibraryItem { name = names[0], caseId = 7, defaultItem = true, invisibleState = 2 });
        Library.AddItem(new LibraryItem { name = names[1], caseId = 7, defaultItem = true });
        Library.AddItem(new LibraryItem { name = names[2], caseId = 7, type = LibraryItemType.Achievement });
        // The hidden room is held at state 2, which equals its invisibleState, so completion must
        // skip it.
        PlayerManager.AddItem(names[0], 2, true);
        PlayerManager.AddItem(names[1], 0, true);
        // -1 stands for no completion seen; the listener records the case id it is given.
        int completed = -1;
        PlayerManager.OnCaseComplete onComplete = c => completed = c;
        PlayerManager.onCaseComplete += onComplete;
        try
        {
            // Adding the achievement item completes case 7, which fires the delegate and sets the
            // last item to the first default room not held at its invisible state.
            PlayerManager.AddItem(names[2]);
            Assert.Equal(7, completed);
            Assert.Equal(names[1], PlayerManager.lastItem.name);
        }
        finally
        {
            PlayerManager.onCaseComplete -= onComplete;
            foreach (var n in names) PlayerManager.RemoveItem(n);
        }
    }
}

/// <summary>A case's bundles loaded again after another case's: fresh assets, not the ones the case change destroyed.</summary>
public class BundleReloadTests
{
    [Fact]
    public void ACaseOpenedAgainAfterAnotherShowsItsARContent()
    {
        // Opens a case 1 room, switches to the office (case 0), returns to case 1 and scans its AR
        // target with the camera.
        string output = new HostRun().Run("wait 5", "tap NextButton", "wait 1", "tap EpisodeCard/OpenButton", "wait 3", "tap RoomButton", "wait 8",
            "tap MenuButton", "wait 3", "tap PrevButton", "wait 1", "tap ArchersOfficeCard/OpenButton", "wait 8",
            "tap MenuButton", "wait 3", "tap NextButton", "wait 1", "tap EpisodeCard/OpenButton", "wait 3",
            "tap CameraButton", "wait 8", "see target_case1", "wait 1", "screen");
        string screen = HostRun.Screen(output, 0);
        Assert.Contains("case 1", screen);
        Assert.Contains("thing Figure1", screen);
        // The whole output is checked, so an exception anywhere during the three case changes
        // fails the test.
        Assert.DoesNotContain("Exception", output);
    }
}
