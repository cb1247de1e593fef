/*
 * Tests the networking client against a one-test HTTP listener on the loopback address, the
 * analytics events that player actions and case changes send, and when the sweepstakes button and
 * episode reminders appear. Each networking test resets the engine and gives it a fresh temporary
 * data folder. The client's coroutines run on a throwaway component, and requests are stepped
 * frame by frame until they end. The cache test runs its second round of requests after closing
 * the server, so only files saved under the data folder can answer it. The other tests either play
 * whole scripted sessions through HostRun and search its printed screens, or call the components
 * directly, setting private fields by reflection where needed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using SELVARIA.Networking;
using UnityEngine;
using Xunit;

/// <summary>
/// The tests share the static errors list, so each one relies on Client() clearing it before
/// anything is recorded.
/// </summary>
public class NetworkingClientTests
{
    // A server on 127.0.0.1 for one test: records each request as "METHOD path body | auth | accept".
    sealed class LocalServer : IDisposable
    {
        readonly HttpListener listener = new HttpListener();
        /// <summary>
        /// The serving thread appends under a lock on the list. Tests read it only after Run
        /// returns, once the request has ended.
        /// </summary>
        public readonly List<string> Seen = new List<string>();
        public readonly string Url;
        /// <summary>
        /// The body served for /files/pack.zip. If it is left null, that path answers 404 like any
        /// unknown path.
        /// </summary>
        public byte[] Zip;

        public LocalServer()
        {
            // Binding to port 0 lets the system pick a free port. The probe is stopped again so
            // HttpListener can register that port in its prefix.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
            probe.Stop();
            listener.Prefixes.Add(Url);
            listener.Start();
            // A background thread, so a server left open does not keep the test process alive;
            // GetContext blocks there between requests.
            new Thread(Serve) { IsBackground = true }.Start();
        }

        void Serve()
        {
            try
            {
                while (true)
                {
                    var ctx = listener.GetContext();
                    // The whole body is read before the record is built, so a form body such as
                    // appid=7 appears in it.
                    string body = new StreamReader(ctx.Request.InputStream).ReadToEnd();
                    // A header that is absent adds nothing, so a GET without Accept leaves its
                    // record ending in " | ".
                    lock (Seen) Seen.Add(ctx.Request.HttpMethod + " " + ctx.Request.Url.AbsolutePath + " " + body + " | " + ctx.Request.Headers["Authorization"] + " | " + ctx.Request.Headers["Accept"]);
                    byte[] reply = ctx.Request.Url.AbsolutePath switch {
                        "/api/data" => Encoding.UTF8.GetBytes("{\"result\": {\"ok\": 1}}"),
                        "/files/ar_pack" => new byte[] { 1, 2, 3 },
                        "/files/pack.zip" => Zip,
                        _ => null };
                    // Only the status is set, giving an empty 404 reply. FailuresEndInOnErrorAlone
                    // expects the client to report this as "404 Not Found".
                    if (reply == null) ctx.Response.StatusCode = 404;
                    else ctx.Response.OutputStream.Write(reply);
                    ctx.Response.Close();
                }
            }
            catch (Exception) { }   // stopped
        }

        /// <summary>
        /// Closing the listener makes the blocked GetContext throw, which ends the serve loop
        /// through its catch.
        /// </summary>
        public void Dispose() => listener.Close();
    }

    /// <summary>
    /// An empty component that only hosts the client's coroutines.
    /// </summary>
    class Runner : MonoBehaviour { }

    static readonly List<string> errors = new List<string>();

    // A fresh engine with its own data folder and the client as ApplicationManager makes it.
    static NetworkingClient Client()
    {
        Engine.Reset();
        errors.Clear();
        // A Guid-named folder keeps runs from finding each other's cached Bundles and Archives. It
        // is set after Reset so the reset does not undo it.
        Engine.PersistentDataPath = Path.Combine(Path.GetTempPath(), "net-test-" + Guid.NewGuid().ToString("N"));
        // The client gets StartCoroutine of a new component, so its coroutines advance only when
        // Engine.Step runs.
        return new NetworkingClient(new GameObject("Net").AddComponent<Runner>().StartCoroutine);
    }

    // Frames until the request has ended (the http part runs in the background).
    static T Run<T>(T request) where T : AbstractRequest
    {
        request.Start();
        // Each pass steps one frame and sleeps a millisecond so the background HTTP work can
        // progress. The loop ends when state reaches Success or any later value (the failing cases
        // stop at Error), or after ten seconds; on a timeout the caller's assertions see the
        // unfinished state.
        for (var end = DateTime.Now.AddSeconds(10); request.state < RequestState.Success && DateTime.Now < end; Thread.Sleep(1))
            Engine.Step();
        return request;
    }

    static byte[] MakeZip(params string[] entries)
    {
        var ms = new MemoryStream();
        // leaveOpen is true so the stream can still be read after the archive is disposed, which
        // writes its central directory. Each entry holds "in " plus its name; readme.txt, for
        // example, holds "in readme.txt".
        using (var zip = new ZipArchive(ms, ZipArchiveMode.Create, true))
            foreach (var name in entries)
                using (var w = new StreamWriter(zip.CreateEntry(name).Open())) w.Write("in " + name);
        return ms.ToArray();
    }

    [Fact]
    public void PostsWithAuthParsesJsonAndServesBundlesAndZipsFromTheCacheNextTime()
    {
        // This server is not in a using block because the loop closes it after the first round.
        var server = new LocalServer { Zip = MakeZip("readme.txt") };
        var client = Client();
        SimpleJSON.JSONNode data = null;
        Run(client.PostRequest<JSONRequest>(server.Url + "api/data", "appid=7", r => data = ((JSONRequest)r).data, errors.Add, new Credentials("p", "t")));
        // The record holds the POST form body, the Basic header built from the credentials and the
        // JSON Accept header.
        Assert.Equal("POST /api/data appid=7 | Basic cDp0 | application/json", server.Seen[0]);
        Assert.Equal(1, data["result"]["ok"].AsInt);

        // Registering ar_pack lets an AssetRequest for that file yield the ArPack prefab. In
        // FailuresEndInOnErrorAlone nothing is registered, and the same bytes end in an error.
        Engine.RegisterBundle("ar_pack", () => Engine.CreatePrefab("ArPack", go => { }));
        var caught = new List<string>();
        string outDir = Path.Combine(Engine.PersistentDataPath, "out");
        // Round 0 downloads and caches. Round 1 can only be served from the Bundles and Archives
        // folders under the data path.
        for (int call = 0; call < 2; call++)
        {
            var asset = client.GetRequest<AssetRequest>(server.Url + "files/ar_pack", null, errors.Add);
            asset.onPrefabLoaded = go => caught.Add(go.name);
            Run(asset);
            var zip = client.GetRequest<ZipRequest>(server.Url + "files/pack.zip", null, errors.Add);
            // Each round extracts to its own folder (out0, out1), so the readme checked later can
            // only come from the cache-served second round.
            zip.outputDirectory = outDir + call;
            Run(zip);
            if (call == 0) server.Dispose();   // the second round finds no server: only the cache can answer
        }
        Assert.Equal(new[] { "ArPack", "ArPack" }, caught);
        Assert.Equal("in readme.txt", File.ReadAllText(Path.Combine(outDir + "1", "readme.txt")));
        Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(Path.Combine(Engine.PersistentDataPath, "Bundles", "ar_pack")));
        Assert.True(File.Exists(Path.Combine(Engine.PersistentDataPath, "Archives", "pack.zip")));
        // Three requests reached the server: the JSON POST and the two downloads of round 0.
        Assert.Equal(3, server.Seen.Count);
        Assert.Empty(errors);
    }

    [Fact]
    public void ZipEntriesInSubFoldersAreExtractedAndOnesLeavingTheFolderAreSkipped()
    {
        // Only a reset engine and a data folder are needed, because ExtractZipFile is called
        // directly with no HTTP.
        Client();
        string outDir = Path.Combine(Engine.PersistentDataPath, "out");
        Directory.CreateDirectory(outDir);
        bool done = false;
        // No client is passed because nothing is downloaded. The callbacks are set to see how the
        // extraction ends.
        var zip = new ZipRequest(null, new Uri("http://127.0.0.1/pack.zip")) { onSuccess = r => done = true, onError = errors.Add };
        zip.ExtractZipFile(MakeZip("top.txt", "sub/dir/deep.txt", "../escape.txt"), outDir);
        Assert.Empty(errors);
        Assert.True(done);
        Assert.Equal("in sub/dir/deep.txt", File.ReadAllText(Path.Combine(outDir, "sub", "dir", "deep.txt")));
        Assert.True(File.Exists(Path.Combine(outDir, "top.txt")));
        // "../escape.txt" would resolve one level above out, into the data folder itself, so its
        // absence there shows the entry was skipped.
        Assert.False(File.Exists(Path.Combine(Engine.PersistentDataPath, "escape.txt")));
    }

    [Fact]
    public void FailuresEndInOnErrorAlone()
    {
        // No Zip is set and /api/missing matches no path, so that request gets a 404.
        // /files/ar_pack still answers its three bytes.
        using var server = new LocalServer();
        var client = Client();
        bool succeeded = false;
        var missing = Run(client.GetRequest<JSONRequest>(server.Url + "api/missing", r => succeeded = true, errors.Add));
        Assert.Equal(RequestState.Error, missing.state);
        Assert.Equal("404 Not Found", Assert.Single(errors));

        errors.Clear();   // bytes no bundle was built from
        Assert.Equal(RequestState.Error, Run(client.GetRequest<AssetRequest>(server.Url + "files/ar_pack", r => succeeded = true, errors.Add)).state);
        Assert.Single(errors);

        errors.Clear();
        // A malformed URL and an empty one make the request methods return null and report through
        // onError rather than throw, which gives two errors and no success.
        Assert.Null(client.PostRequest<JSONRequest>("not a url", "{}", r => succeeded = true, errors.Add));
        Assert.Null(client.GetRequest<ZipRequest>("", r => succeeded = true, errors.Add));
        Assert.Equal(2, errors.Count);
        Assert.False(succeeded);
    }
}

public class AnalyticsTests
{
    [Fact]
    public void PageViewsAndActionsFollowThePlayerWithVersionAndTimeOfDay()
    {
        // Each HostRun is a separate scripted session, and Screen(output, 0) picks its first
        // printed screen. Both scripts end on a screen so the analytics lines printed before it
        // are in the output.
        string office = HostRun.Screen(new HostRun().Run("wait 5", "tap ArchersOfficeCard/OpenButton", "wait 8", "tap CaseBoard", "wait 2", "back", "wait 1",
            "tap CameraButton", "wait 4", "see target_case0", "wait 2", "screen"), 0);
        string case1 = HostRun.Screen(new HostRun().Run("wait 5", "tap NextButton", "wait 2", "tap EpisodeCard/OpenButton", "wait 3",
            "tap RoomButton", "wait 8", "tap CaseFile", "wait 8", "tap AchievementsButton", "wait 3", "screen"), 0);
        // Built at test time from the lower-case day name, so the check holds on any day.
        string day = "page.timePartingDay=" + DateTime.Now.DayOfWeek.ToString().ToLower();
        // Each page view starts with the build version followed by the page name.
        foreach (var page in new[] { "main menu", "episodes list", "episodes:0:camera" })
            Assert.Contains("analytics archerpi:" + page + " {page.buildVersion=archerpi|v1.0 (1), page.name=archerpi:" + page, office);
        Assert.Contains("analytics target acquired {page.action=target acquired, page.buildVersion=archerpi|v1.0 (1), page.targetname=target_case0, page.episodenumber=0}", office);
        Assert.Contains("analytics archerpi:episodes:1:file {", case1);
        Assert.Contains("analytics archerpi:achievements {", case1);
        Assert.Contains("analytics achievement complete {page.action=achievement complete, page.buildVersion=archerpi|v1.0 (1), page.achievement=episode1}", case1);
        Assert.Contains(day, office);
    }

    [Fact]
    public void CaseChangesNameTheOfficeOrTheEpisodeFileAndStopWhenDisabled()
    {
        Engine.Reset();
        Engine.PersistentDataPath = Directory.CreateTempSubdirectory("analytics-test").FullName;   // PlayerManager opens the saves
        var go = new GameObject("App");
        go.AddComponent<ArcherAnalytics>();
        // Case 0 names the office page and any other case its episode file page. Case 3, for
        // example, gives archerpi:episodes:3:file with four content levels.
        SELVARIA.PlayerManager.onCaseChanged(0);
        SELVARIA.PlayerManager.onCaseChanged(3);
        // Deactivating the object must stop its handling. The later call uses ?. because the
        // delegate may have no listener left by then.
        go.SetActive(false);
        SELVARIA.PlayerManager.onCaseChanged?.Invoke(2);
        // Only two events, so the call after deactivation added nothing.
        Assert.Equal(2, Engine.AnalyticsEvents.Count);
        Assert.StartsWith("archerpi:archer office {", Engine.AnalyticsEvents[0]);
        Assert.Contains("page.type=archer-office", Engine.AnalyticsEvents[0]);
        Assert.Contains("page.name=archerpi:episodes:3:file, page.contentLevel1=archerpi:episodes, page.contentLevel2=archerpi:episodes:3, "
            + "page.contentLevel3=archerpi:episodes:3:file, page.contentLevel4=archerpi:episodes, page.type=file, page.timePartingDay=", Engine.AnalyticsEvents[1]);
    }
}

public class SweepstakesAndReminderTests
{
    /// <summary>
    /// Reads one saved key-value setting straight from the session's save file; the tests expect
    /// null for a key that was never written.
    /// </summary>
    static string KeyVal(HostRun run, string key)
    {
        using var db = new SQLite.SQLiteConnection(Path.Combine(run.Data, "archerpi"));
        return db.ExecuteScalar<string>("select val from KeyValEntry where key = ?", key);
    }

    [Fact]
    public void OutsideThePromotionWindowTheButtonStaysHiddenAndTheTipGoesStraightOnToTheNext()
    {
        // This test depends on the current date lying outside the promotion window.
        Assert.False(SweepstakesBehavior.IsWithinPromotionWindow());
        var run = new HostRun();
        // Two screens eight seconds apart show the tip and then the closing message, with no
        // sweepstakes step between them.
        string output = run.Run("wait 5", "tap ArchersOfficeCard/OpenButton", "wait 8", "tap TipCard", "wait 1", "screen", "wait 8", "screen", "wait 10");
        Assert.Contains("text Bubble/MessageText: Archer: One more tip", HostRun.Screen(output, 0));
        Assert.Contains("text Bubble/MessageText: Archer: That's the tour. Go solve a case.", HostRun.Screen(output, 1));
        Assert.DoesNotContain("SweepstakesButton", output);
        Assert.Null(KeyVal(run, "has_seen_sweepstakes"));
        Assert.Equal("true", KeyVal(run, "scheduled_notifications"));   // dismissing tut_d10 ran the reminders
    }

    [Fact]
    public void EnteringARRunsTheRemindersOnceAndThe2017AirDatesScheduleNothing()
    {
        var run = new HostRun();
        run.Run("wait 5", "tap ArchersOfficeCard/OpenButton", "wait 8");
        // Entering the office alone has not yet run the reminders.
        Assert.Equal("false", KeyVal(run, "scheduled_notifications"));
        string output = run.Run("wait 5", "screen", "tap CameraButton", "wait 3", "screen");
        Assert.Contains("state AR", HostRun.Screen(output, 1));
        Assert.Equal("true", KeyVal(run, "scheduled_notifications"));
        // No notification lines at all: the flag flips to true, yet none of the air dates yields a
        // reminder.
        Assert.DoesNotContain("\nnotification ", output);
    }
}

/// <summary>
/// Disposing restores TZ after each test, because InZone changes the process environment.
/// </summary>
public class ReminderRuleTests : IDisposable
{
    /// <summary>
    /// Captured when the class is first used, before any test changes the zone.
    /// </summary>
    static readonly string tzBefore = Environment.GetEnvironmentVariable("TZ");
    public void Dispose() => TimeConverterTests.InZone(tzBefore);

    [Fact]
    public void RemindersComeThreeDaysAndHalfAnHourAheadAndOnlyWhileStillAhead()
    {
        TimeConverterTests.InZone("America/New_York");
        Engine.Reset();
        UTNotifications.Manager.Notifications.Clear();
        var go = new GameObject("Push");
        go.SetActive(false);   // no Awake: the saves stay closed
        var push = go.AddComponent<SELVARIA.Core.PushNotifications>();
        var flags = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance;
        // The private manager field is set by reflection because Awake never runs on this object,
        // and ScheduleEpisodeNotification adds through it.
        typeof(SELVARIA.Core.PushNotifications).GetField("manager", flags).SetValue(push, UTNotifications.Manager.Instance);
        var schedule = typeof(SELVARIA.Core.PushNotifications).GetMethod("ScheduleEpisodeNotification", flags);
        // far is 9 PM ten days out, so both reminders lie ahead. For near, a day out, three days
        // ahead is already past and only the half-hour reminder is kept. past is twenty minutes
        // ago, so it gets neither.
        DateTime far = DateTime.Today.AddDays(10).AddHours(21), near = DateTime.Now.AddDays(1), past = DateTime.Now.AddMinutes(-20);
        foreach (var air in new[] { far, near, past })
            schedule.Invoke(push, new object[] { "Dead Drop", air });
        var got = UTNotifications.Manager.Notifications;
        // Three notifications: two for far, one for near and none for past.
        Assert.Equal(3, got.Count);
        // The first reminder comes three days before 9 PM on day ten, at 9 PM on day seven. Its
        // text gives the air date in "MMM d yyyy" form.
        Assert.Equal((far.AddDays(-3), "'Dead Drop' airs on " + far.ToString("MMM d yyyy") + " at 9PM Eastern on ZENSATRO"), (got[0].TriggerTime.Value, got[0].Text));
        Assert.Equal((far.AddMinutes(-30), "'Dead Drop' airs in 30 minutes on ZENSATRO"), (got[1].TriggerTime.Value, got[1].Text));
        Assert.Equal(near.AddMinutes(-30), got[2].TriggerTime);
    }
}
