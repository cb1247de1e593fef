/*
 * Tests achievement unlocking in two ways. The first way runs the host as a separate process with
 * scripted AR and office sessions, then reads the printed screens and the saved SQLite data. The
 * second way registers library items and fires PlayerManager, menu and AR events directly while an
 * AchievementListener is enabled, recording each progress and unlock callback. Each host session
 * runs lazily once and is shared by the facts that read it, so a fact picks a screen by its index.
 * Every rule test starts from a reset engine and an empty item list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SELVARIA;
using SELVARIA.AR;
using SELVARIA.DB;
using SELVARIA.UI;
using SQLite;
using TouchScript.Gestures;
using UnityEngine;
using Xunit;

/// <summary>Issue 9's jobs through the host: an AR session (swans, first target) and an office session (the page, the badge, the partial alert).</summary>
public class AchievementJobTests
{
    /// <summary>
    /// The AR session runs on first access and keeps its HostRun, so a fact can open that run's
    /// data folder afterwards. Screen 0 is taken after the first swan. Screen 1 comes after swan_1
    /// is seen again, a case target is seen, and swans 2 to 4 are seen.
    /// </summary>
    static readonly Lazy<(HostRun run, string output)> ar = new Lazy<(HostRun, string)>(() => {
        var run = new HostRun();
        // swan_1 is seen a second time, with a case target in between, so the saved state at 3
        // shows that repeats and case targets do not advance the swans.
        return (run, run.Run("wait 5", "tap CameraButton", "wait 3", "see swan_1", "wait 1", "screen",            // 0: first target, first swan
            "lose swan_1", "see swan_1", "lose swan_1", "see target_case0", "lose target_case0", "see swan_2", "lose swan_2",
            "see swan_3", "lose swan_3", "see swan_4", "lose swan_4", "wait 1", "screen"));                    // 1: four swans
    });

    /// <summary>
    /// The office session's screens are indexed in the trailing comments. The look commands print
    /// lines that facts search for in the whole output.
    /// </summary>
    static readonly Lazy<string> office = new Lazy<string>(() => new HostRun().Run("wait 5", "tap ArchersOfficeCard/OpenButton", "wait 8",
        "tap AchievementsButton", "wait 3", "screen", "look AchievementListing/Title", "look AchievementListing/Pie",   // 0: all locked
        "tap AchievementsView/RoomButton", "wait 8", "tap Desk", "wait 8", "tap Photo", "wait 3", "tap Grid/lamp", "wait 10",
        "drag photo LampCloseUp", "wait 0.5", "screen", "look Panel/Pie",                                                // 1: partial alert
        "wait 8", "tap CloseButton", "wait 1", "tap CloseButton", "wait 1", "screen",                                    // 2: badge
        "drag photo LampCloseUp", "wait 8", "tap CloseButton", "wait 1",                                                 // unlocked again
        "tap AchievementsButton", "wait 3", "screen", "look AchievementListing/Pie", "look ProgressBar/Foreground",      // 3: 1 of 8
        "tap AchievementsView/RoomButton", "wait 10", "screen",                                                           // 4: badge gone
        "tap MenuButton", "wait 3", "tap ResetButton", "wait 1", "tap AchievementsButton", "wait 3", "screen"));          // 5: reset

    /// <summary>
    /// Returns the text after the n-th screen marker of the shared office run. A screen that was
    /// never printed gives an empty string, so Contains assertions on it fail.
    /// </summary>
    static string Office(int n) => HostRun.Screen(office.Value, n);

    [Fact]
    public void AFirstTargetAndFourDistinctSwansUnlockOnceEachAndAreSaved()
    {
        string first = HostRun.Screen(ar.Value.output, 0), all = HostRun.Screen(ar.Value.output, 1);
        Assert.Contains("text Panel/AlertText0: First Look", first);
        Assert.Contains("text Panel/AlertText1: Swan 1 of 4", first);
        foreach (var ach in new[] { "first_ar_target", "ach_swan", "foil_swan" })
            Assert.Single(all.Split('\n'), l => l.EndsWith("page.achievement=" + ach + "}"));
        // The save database is the file "archerpi" in the run's own data folder, which is still on
        // disk after the process has exited.
        using var db = new SQLiteConnection(Path.Combine(ar.Value.run.Data, "archerpi"));
        Assert.Equal(3, db.ExecuteScalar<int>("SELECT State FROM PlayerDataEntry WHERE Name = ?", "ach_swan"));
        Assert.Equal(1, db.ExecuteScalar<int>("SELECT COUNT(*) FROM PlayerDataEntry WHERE Name = ?", "foil_swan"));
        // Each found AR target is stored as a KeyValEntry "found_ar_<target>" with the string
        // "true".
        Assert.Equal("true", db.ExecuteScalar<string>("SELECT val FROM KeyValEntry WHERE key = ?", "found_ar_swan_4"));
    }

    // Issue 19: Swan Song unlocked and one more swan seen (its listener is dropped), then RESET GAME: a swan counts again.
    [Fact]
    public void AfterAResetTheSwansCountAgain()
    {
        // Both Run calls use the same HostRun and so the same data folder. The second session
        // therefore starts with four swans found and Swan Song unlocked.
        var run = new HostRun();
        run.Run("wait 5", "tap CameraButton", "wait 3", "see swan_1", "lose swan_1", "see swan_2", "lose swan_2", "see swan_3", "lose swan_3", "see swan_4", "lose swan_4", "wait 1");
        string output = run.Run("wait 5", "tap CameraButton", "wait 3", "see swan_1", "wait 1", "tap RoomButton", "wait 8", "tap MenuButton", "wait 3",
            "tap ResetButton", "wait 1", "tap CameraButton", "wait 3", "see swan_3", "wait 1", "screen");
        // swan_3 was already found before the reset, so "1 of 4" here shows that the reset cleared
        // the found-swan record.
        Assert.Contains("text Panel/AlertText1: Swan 1 of 4", HostRun.Screen(output, 0));
    }

    [Fact]
    public void ThePageListsEveryAchievementCountsUnlocksOnceFollowsProgressAndResets()
    {
        Assert.Contains("text Overview/AchievementsUnlockedText: Achievements 0/8", Office(0));
        Assert.Contains("image AchievementListing/Badge: icon_ach_lamp", Office(0));
        Assert.Contains("text AchievementListing/Title: Swan Song", Office(0));
        Assert.Contains("text AchievementListing/Subtitle: Find four swans.", Office(0));
        // Locked entries are drawn with alpha 0.4.
        Assert.Contains("look AchievementListing/Title: at (565.0, 805.3, 0.0) scale (1.0, 1.0, 1.0) alpha 0.4", office.Value);
        // The trailing space after "fill 0" keeps it from matching "fill 0.5" or "fill 0.67".
        Assert.Contains("look AchievementListing/Pie: at (970.0, 760.3, 0.0) scale (1.0, 1.0, 1.0) alpha 1 fill 0 ", office.Value);
        Assert.Contains("text Overview/AchievementsUnlockedText: Achievements 1/8", Office(3));           // used twice, counted once
        Assert.DoesNotContain("image AchievementListing/Pie: icon_ach_lamp", Office(3));
        Assert.Contains("alpha 1 fill 0.67 ", office.Value);                                             // episode0: lamp and photo of 3
        // The right anchor of 0.1 agrees with one of eight unlocked: 0.125 printed to one decimal.
        Assert.Contains("look ProgressBar/Foreground: at (108.0, 1546.0, 0.0) scale (1.0, 1.0, 1.0) alpha 1 anchors (0.0, 0.0)-(0.1, 1.0)", office.Value);
        Assert.Contains("image AchievementsButton/Badge: badge_new", Office(2));
        // Visiting the room after the unlock clears the new badge on the achievements button.
        Assert.DoesNotContain("Badge: badge_new", Office(4));
        Assert.Contains("text Overview/AchievementsUnlockedText: Achievements 0/8", Office(5));
        // After RESET GAME the lamp icon is back on the pie, where screen 3 had no icon.
        Assert.Contains("image AchievementListing/Pie: icon_ach_lamp", Office(5));
    }

    [Fact]
    public void ThePartialAlertFillsItsPieFromItsArgument()
    {
        Assert.Contains("alert PartialAchievementUnlockedAlert", Office(1));
        Assert.Contains("image Panel/Pie: icon_ach_lamp", Office(1));
        // Takes the rest of the line after the first "look Panel/Pie:". The spaces around 0.5 stop
        // a longer number from matching.
        Assert.Contains(" fill 0.5 ", office.Value.Split("look Panel/Pie:")[1].Split('\n')[0]);   // state 0 of 0..1
    }
}

/// <summary>The unlock rules of AchievementListener, driven through the events it listens to.</summary>
public class AchievementRuleTests
{
    /// <summary>
    /// Registers a library item whose display name is its name. maxState defaults to 0 and
    /// trackability to false.
    /// </summary>
    static void Lib(string name, LibraryItemType type, int caseId, int maxState = 0, bool tracked = false) =>
        Library.AddItem(new LibraryItem { name = name, displayName = name, type = type, caseId = caseId, maxState = maxState, isTrackable = tracked });

    // Progress updates ("id pct") and unlocks ("unlocked id") while a listener is enabled.
    static List<string> Listen(Action act, string only = null)
    {
        // Each call starts from a reset engine. It creates the persistent data folder so saves can
        // be written, and clears owned items so earlier tests add nothing.
        Engine.Reset();
        Directory.CreateDirectory(Engine.PersistentDataPath);
        PlayerManager.ClearItems();
        var log = new List<string>();
        // Percentages use "0.##" in the invariant culture, so 1/3 logs as 0.33, one half as 0.5
        // and a full bar as 1.
        AchievementListener.OnProgressUpdate p = (id, pct) => log.Add(id + " " + pct.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture));
        PlayerManager.OnAchievement a = id => log.Add("unlocked " + id);
        var go = new GameObject("Listener");
        go.AddComponent<AchievementListener>();
        AchievementListener.onProgressUpdate += p;
        PlayerManager.onAchievement += a;
        // The finally block disables the listener and removes both static handlers even when act
        // throws. Without it, later tests in this process would receive these callbacks.
        try { act(); }
        finally { go.SetActive(false); AchievementListener.onProgressUpdate -= p; PlayerManager.onAchievement -= a; }
        // The filter keeps both kinds of line, "id pct" and "unlocked id", because both contain
        // the id.
        return only == null ? log : log.Where(l => l.Contains(only)).ToList();
    }

    [Fact]
    public void AllItemsIsOwnedItemsOverFiftyFiveFromTheMenusInitAndUnlocksOnceAtAll()
    {
        Lib("achievement_allitems", LibraryItemType.Achievement, -1, 0, true);
        // 56 items against a divisor of 55, so one item is left over after the unlock.
        for (int i = 0; i < 56; i++) Lib("j9_item" + i, LibraryItemType.Item, 7);
        var log = Listen(() => {
            PlayerManager.AddItem("j9_item0");                  // before the menu is initialized: not counted yet
            AchievementsMenu.onInitialized();
            for (int i = 1; i < 56; i++) PlayerManager.AddItem("j9_item" + i);
            PlayerManager.ClearItems();                         // a reset game counts again
            GameManager.onGameReset();
            PlayerManager.AddItem("j9_item0");
        }, "allitems");
        // After initialization the listener counts j9_item0, which was added beforehand: 1/55 ≈
        // 0.018, logged as 0.02. The next item gives 2/55 ≈ 0.036, logged as 0.04.
        Assert.Equal("achievement_allitems 0.02", log[0]);
        Assert.Equal("achievement_allitems 0.04", log[1]);
        // Entry k (for k ≥ 1) follows item k and shows (k+1)/55. Item 54 makes 55/55, so index 54
        // is 1, and the unlock follows at index 55.
        Assert.Equal(new[] { "achievement_allitems 1", "unlocked achievement_allitems" }, log.Skip(54).Take(2));
        Assert.Equal(new[] { "achievement_allitems 0", "achievement_allitems 0.02" }, log.Skip(56));   // the 56th item was not heard
    }

    [Fact]
    public void AnEpisodePieSumsTrackableItemsStatesOfItsCaseUntilTheCaseIsComplete()
    {
        // Case 5 has two trackable items with max states 2 and 0, one untracked item with max
        // state 3, and the case's own achievement episode5.
        Lib("j9_a", LibraryItemType.Item, 5, 2, true);
        Lib("j9_b", LibraryItemType.Item, 5, 0, true);
        Lib("j9_c", LibraryItemType.Item, 5, 3);
        Lib("episode5", LibraryItemType.Achievement, 5);
        var log = Listen(() => {
            PlayerManager.AddItem("j9_a", 0);
            PlayerManager.AddItem("j9_c", 0);                  // not trackable: no share
            PlayerManager.AddItem("j9_a", 2);
            PlayerManager.AddItem("j9_b");
            PlayerManager.AddItem("episode5");
            PlayerManager.AddItem("j9_c", 1);                  // case complete: no more updates
        }, "episode5");
        // The sequence is compared whole, repeats included, so an extra or a missing update fails
        // the test.
        Assert.Equal(new[] { "episode5 0.25", "episode5 0.25", "episode5 0.25", "episode5 0.25", "episode5 0.75", "episode5 1", "episode5 1",
            "unlocked episode5" }, log);
    }

    [Fact]
    public void AQuantityAchievementShowsStateOverMaxAndUnlocksAndSavesAtMax()
    {
        // A case id of -1 with maxState 4 makes a quantity achievement: state 1 gives 1/4 = 0.25,
        // state 3 gives 3/4 = 0.75, and state 4 gives 1 and the unlock. State 0 logs nothing.
        Lib("j9_quant", LibraryItemType.Achievement, -1, 4);
        var log = Listen(() => {
            PlayerManager.AddItem("j9_quant", 0);
            PlayerManager.AddItem("j9_quant", 1);
            PlayerManager.AddItem("j9_quant", 3);
            PlayerManager.AddItem("j9_quant", 4);
        }, "j9_quant");
        Assert.Equal(new[] { "j9_quant 0.25", "j9_quant 0.75", "j9_quant 1", "unlocked j9_quant" }, log);
        // The unlock also writes the item at state 4 into the saved player data.
        Assert.Equal(4, DataService.GetPlayerDatums().Single(d => d.name == "j9_quant").state);
    }

    [Fact]
    public void GameOverCountsEpisodeAchievementsOverNine()
    {
        // Each episodeN gets case N, so nine episode achievements are counted: 1/9 = 0.11, 2/9 =
        // 0.22, 8/9 = 0.89, 9/9 = 1.
        Lib("gameover", LibraryItemType.Achievement, -1, 0, true);
        for (int n = 0; n < 9; n++) Lib("episode" + n, LibraryItemType.Achievement, n);
        var log = Listen(() => { for (int n = 0; n < 9; n++) PlayerManager.AddItem("episode" + n); }, "gameover");
        Assert.Equal(new[] { "gameover 0.11", "gameover 0.22" }, log.Take(2));
        // Skipping 7 starts at the eighth episode: indexes 7, 8 and 9 are 8/9, 9/9 and the unlock.
        Assert.Equal(new[] { "gameover 0.89", "gameover 1", "unlocked gameover" }, log.Skip(7));
    }

    [Fact]
    public void TargetsGiveFirstLookOnlyInARAndDistinctNoCaseTargetsAdvanceTheSwanToTheFoilAtFour()
    {
        // The save is shared between tests, so unique swan names stop found_ar_ keys from earlier
        // runs from marking these swans as already found.
        string tag = Guid.NewGuid().ToString("N").Substring(0, 6);    // fresh found_ar_ keys in the shared save
        string[] swans = Enumerable.Range(1, 4).Select(i => "j9swan" + i + tag).ToArray();
        Lib("first_ar_target", LibraryItemType.Achievement, -1);
        Lib("ach_swan", LibraryItemType.Achievement, -1, 3);
        Lib("foil_swan", LibraryItemType.Achievement, -1);
        GameState before = GameManager.state;
        var log = Listen(() => {
            var go = new GameObject("AR");
            // The object stays inactive until tapGesture is assigned, so the gesture is set before
            // the manager becomes active.
            go.SetActive(false);
            go.AddComponent<ARContentManager>().tapGesture = go.AddComponent<TapGesture>();
            go.SetActive(true);
            ARContentManager.Instance.AddARContentItem(new ARContentItem { name = "j9_case", targets = new[] { "j9_case" }, caseId = 0 });
            foreach (var s in swans) ARContentManager.Instance.AddARContentItem(new ARContentItem { name = s, targets = new[] { s }, caseId = -1 });
            GameManager.state = GameState.MainMenu;
            // Two frames let the state change finish its transition before any target is reported.
            Engine.Step(); Engine.Step();
            ARContentManager.onTargetFound("j9_case");
            // A target found outside the AR state does not unlock first_ar_target.
            Assert.False(PlayerManager.HasItem("first_ar_target"));
            GameManager.state = GameState.AR;
            Engine.Step(); Engine.Step();
            // In AR, the case target unlocks first_ar_target. Four distinct swans against maxState
            // 3 give 1/3, 2/3 and 3/3, logged as 0.33, 0.67 and 1. The repeated swans[0] adds
            // nothing.
            foreach (var t in new[] { "j9_case", swans[0], swans[0], swans[1], swans[2], swans[3] }) ARContentManager.onTargetFound(t);
            // Restores the state read before the test and steps through its transition before the
            // AR object is destroyed.
            GameManager.state = before;
            Engine.Step(); Engine.Step();
            UnityEngine.Object.DestroyImmediate(go);
        });
        // achievement_allitems lines are left out so that only the first-look and swan results are
        // compared.
        Assert.Equal(new[] { "unlocked first_ar_target", "ach_swan 0.33", "ach_swan 0.67", "ach_swan 1", "unlocked ach_swan", "unlocked foil_swan" },
            log.Where(l => !l.StartsWith("achievement_allitems")));
        Assert.Equal(3, PlayerManager.GetItem("ach_swan").state);
        Assert.Equal("true", DataService.GetKeyVal("found_ar_" + swans[3]));
    }
}
