/*
 * Checks alerts, in-app web pages, the main menu's breadcrumb pages, the back key, the camera
 * permission prompt and the debug displays. The job tests join a start prefix (office, desk or
 * legal page) with extra commands, run the result on a HostRun, and read the nth "screen" dump.
 * The rule tests build components by hand. They clear a singleton's private static _instance and
 * set private serialized fields by reflection, keeping the object inactive until those are set.
 * Engine.Step then runs a frame, so deferred work such as destroying objects and laying out crumbs
 * has happened before the asserts.
 */
using System.Collections.Generic;
using System.Reflection;
using SELVARIA;
using SELVARIA.UI;
using SELVARIA.Util;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Issue 13: alerts, in-app web pages, the main menu's pages, the back key, camera permission, debug displays.
public class MenuAndAlertJobTests
{
    /// <summary>
    /// Shared script starts: the office room, the desk close-up reached from it, and the legal page
    /// from the main menu; each waits for its scene to load.
    /// </summary>
    static readonly string[] Office = { "wait 5", "tap ArchersOfficeCard/OpenButton", "wait 8" };
    static readonly string[] Desk = { "wait 5", "tap ArchersOfficeCard/OpenButton", "wait 8", "tap Desk", "wait 8" };
    static readonly string[] Legal = { "wait 5", "tap LegalButton", "wait 1" };

    /// <summary>
    /// Runs on a default host; the overload below takes a host configured beforehand, as the camera
    /// test does with CameraDenied.
    /// </summary>
    static string Run(string[] start, params string[] more) => Run(new HostRun(), start, more);
    /// <summary>
    /// The start commands run first and the extra ones follow in order, as a single script.
    /// </summary>
    static string Run(HostRun h, string[] start, params string[] more) => h.Run(System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Concat(start, more)));

    [Fact]
    public void RoomObjectsShowAlertsThatCloseByButtonTimerAndBackKey()
    {
        // Six screens: briefcase alert (0), its store button (1), note alert (2), note after three
        // more seconds (3), note closed by OK (4), briefcase closed by the back key (5).
        string o = Run(Desk, "tap Briefcase", "wait 1", "screen", "tap StoreButton", "wait 1", "screen",
            "tap Notepad", "wait 1", "screen", "wait 3", "screen", "tap Notepad", "wait 1", "tap OkButton", "wait 1", "screen",
            "tap Briefcase", "wait 1", "back", "wait 1", "screen");
        Assert.Contains("alert OpenBriefcaseAlert", HostRun.Screen(o, 0));
        Assert.Contains("text Panel/AlertText0: Get the briefcase from the store.", HostRun.Screen(o, 0));
        Assert.DoesNotContain("alert ", HostRun.Screen(o, 1));
        Assert.Contains("url https://store.example/briefcase", HostRun.Screen(o, 1));
        Assert.Contains("alert NoteAlert", HostRun.Screen(o, 2));
        Assert.DoesNotContain("alert ", HostRun.Screen(o, 3));
        Assert.DoesNotContain("alert ", HostRun.Screen(o, 4));
        Assert.DoesNotContain("alert ", HostRun.Screen(o, 5));
        // The back key closed only the alert: the desk close-up stays, whereas the back key test
        // below shows a bare close-up going back to the office room.
        Assert.Contains("room archer_desk", HostRun.Screen(o, 5));
    }

    [Fact]
    public void EpisodeAlertSwitchesToTheCaseInItsText()
    {
        // Four screens: alert (0), closed by CLOSE (1), closed by the back key (2), and the switch
        // button followed by the new case's load (3).
        string o = Run(Office, "tap CaseBoard", "wait 1", "screen", "tap CloseButton", "wait 1", "screen", "tap CaseBoard", "wait 1", "back", "wait 1", "screen",
            "tap CaseBoard", "wait 1", "tap SwitchButton", "wait 8", "screen");
        Assert.Contains("alert EpisodeSelectionAlert", HostRun.Screen(o, 0));
        Assert.DoesNotContain("alert ", HostRun.Screen(o, 1));   // CLOSE, as the generic alerts
        Assert.DoesNotContain("alert ", HostRun.Screen(o, 2));   // back
        Assert.Contains("case 1", HostRun.Screen(o, 3));
        Assert.DoesNotContain("alert ", HostRun.Screen(o, 3));
    }

    [Fact]
    public void WebPagesShowAndCloseWithTheirAlertOrPage()
    {
        var h = new HostRun();
        // Five screens: rules page (0), closed by its alert's button (1), closed by the back key
        // (2), the terms page after tapping the page (3), and that page closed by Done (4).
        string o = h.Run("wait 5", "tap LegalButton", "wait 1", "tap RulesButton", "wait 1", "screen", "tap WebviewAlert/Panel/CloseButton", "wait 1", "screen",
            "tap RulesButton", "wait 1", "back", "wait 1", "screen", "tap TermsButton", "wait 1", "tap PageBrowser", "screen", "tap DoneButton", "wait 1", "screen");
        Assert.Contains("web https://sweeps.example/game/rules.html", HostRun.Screen(o, 0));
        Assert.DoesNotContain("web ", HostRun.Screen(o, 1));
        Assert.DoesNotContain("web ", HostRun.Screen(o, 2));
        // The terms page is a local file under the host's data folder. The same address is shown
        // in the web view and sent as an opened URL.
        string page = "file://" + System.IO.Path.Combine(h.Data, "legal", "terms.html");
        Assert.Contains("web " + page, HostRun.Screen(o, 3));
        Assert.Contains("url " + page, HostRun.Screen(o, 3));
        Assert.True(System.IO.File.Exists(System.IO.Path.Combine(h.Data, "legal", "terms.html")));
        Assert.DoesNotContain("web ", HostRun.Screen(o, 4));
        Assert.DoesNotContain("TermsButton", HostRun.Screen(o, 4));
    }

    [Fact]
    public void MenuPagesKeepABreadcrumbTrailAndTheLoadingScreenGoes()
    {
        // The first screen is taken before any wait, while the loading screen is still up.
        string o = new HostRun().Run("screen", "wait 5", "screen", "tap LegalButton", "wait 1", "tap TermsButton", "wait 1", "screen",
            "tap Crumbs/Breadcrumb", "wait 1", "screen");
        Assert.Contains("text Loading/LoadingTitle: LOADING", HostRun.Screen(o, 0));
        Assert.DoesNotContain("LOADING", HostRun.Screen(o, 1));
        Assert.Contains("text Legal/Version: VERSION 1.0", HostRun.Screen(o, 1));
        // Separators are inserted between crumbs, so two pages pushed under MENU give five texts
        // in this order.
        Assert.Contains("text Crumbs/MenuCrumb: MENU\ntext Crumbs/Separator: >\ntext Crumbs/Breadcrumb: LEGAL\ntext Crumbs/Separator: >\ntext Crumbs/Breadcrumb: TERMS OF USE", HostRun.Screen(o, 2));
        Assert.Contains("web ", HostRun.Screen(o, 2));
        Assert.DoesNotContain("Disclaimer", HostRun.Screen(o, 2));
        // Tapping the first Breadcrumb (LEGAL) trims the trail to it and closes the terms page.
        Assert.Contains("text Crumbs/Breadcrumb: LEGAL\ntext LegalButton", HostRun.Screen(o, 3));
        Assert.DoesNotContain("web ", HostRun.Screen(o, 3));
    }

    [Fact]
    public void BackKeyRunsTheActionOfTheCarouselOrTheRoom()
    {
        // From the desk close-up the back key returns to the office room; from the case carousel
        // it goes to the main menu.
        string o = Run(Desk, "back", "wait 8", "screen");
        Assert.Contains("room archer_nexus", HostRun.Screen(o, 0));
        o = new HostRun().Run("wait 5", "back", "wait 1", "screen");
        Assert.DoesNotContain("ArchersOfficeCard", HostRun.Screen(o, 0));
        Assert.Contains("state MainMenu", HostRun.Screen(o, 0));
    }

    [Fact]
    public void CameraWithoutPermissionShowsTheAlertLateItsButtonOpensSettingsAndItComesBack()
    {
        // Four screens: half a second after the tap (0), a second later (1), after the settings
        // button (2), and back in a room with the camera tapped again (3).
        string o = Run(new HostRun { CameraDenied = true }, Office, "tap CameraButton", "wait 0.5", "screen", "wait 1", "screen", "tap SettingsButton", "wait 1", "screen",
            "tap RoomButton", "wait 8", "tap CameraButton", "wait 2", "screen");
        // The permission is queried at once, but the alert appears only later, by screen 1.
        Assert.DoesNotContain("PermissionText", HostRun.Screen(o, 0));
        Assert.Contains("android tv.belrito.lanravel.unityplugins.Permission.wasPermissionGranted", HostRun.Screen(o, 0));
        Assert.Contains("text PermissionAlert/PermissionText: Camera access is off.", HostRun.Screen(o, 1));
        Assert.DoesNotContain("openAppSettings", HostRun.Screen(o, 1));
        Assert.DoesNotContain("PermissionText", HostRun.Screen(o, 2));
        Assert.Contains("android tv.belrito.lanravel.unityplugins.Permission.openAppSettings", HostRun.Screen(o, 2));
        Assert.Contains("text PermissionAlert/PermissionText", HostRun.Screen(o, 3));   // still not granted: asked again
        // The legal page's permissions button opens the app settings directly, without an alert.
        o = Run(Legal, "tap PermissionsButton", "screen");
        Assert.Contains("android tv.belrito.lanravel.unityplugins.Permission.openAppSettings", HostRun.Screen(o, 0));
    }

    // Issue 22: on a device where the player allowed the camera (the host's default), CAMERA from a room enters AR with no alert.
    [Fact]
    public void CameraWithPermissionEntersARWithoutTheAlert()
    {
        string o = Run(Office, "tap CameraButton", "wait 2", "screen");
        Assert.Contains("state AR", HostRun.Screen(o, 0));
        Assert.Contains("android tv.belrito.lanravel.unityplugins.Permission.wasPermissionGranted", HostRun.Screen(o, 0));
        Assert.DoesNotContain("PermissionText", HostRun.Screen(o, 0));
    }

    [Fact]
    public void DebugDisplaysShowTheFrameRateAndGiveAllItems()
    {
        string o = new HostRun().Run("wait 5", "screen", "tap AllItemsButton", "tap RoomButton", "wait 8", "screen", "back", "wait 8", "screen");
        // The frame-time text at 30 fps: 1000 / 30 = 33.3 ms.
        Assert.Contains("gui 33.3 ms (30 fps)", HostRun.Screen(o, 0));
        Assert.Contains("image photo/Item: icon_photo", HostRun.Screen(o, 1));
        Assert.Contains("room briefcase", HostRun.Screen(o, 1));                 // the last item given: its close-up
        Assert.Contains("room archer_desk", HostRun.Screen(o, 2));              // back where it is found
    }
}

public class MenuAndAlertRuleTests
{
    /// <summary>
    /// Clears a singleton's private static _instance, so a component created next does not find one
    /// left over from an earlier test. Reflection's GetField returns null for a wrong name, so a
    /// typo fails here with a NullReferenceException.
    /// </summary>
    static void NoInstance<T>() => typeof(T).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
    /// <summary>
    /// Writes a private instance field, such as a serialized inspector reference, that the test
    /// cannot set otherwise.
    /// </summary>
    static void Set(object o, string field, object v) => o.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(o, v);

    /// <summary>
    /// Writes GameManager's private static _state directly instead of going through a state change.
    /// </summary>
    static void State(GameState s) => typeof(GameManager).GetField("_state", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, s);

    /// <summary>
    /// A named Text object holding the given text, optionally placed under parent with its local
    /// layout kept.
    /// </summary>
    static Text Crumb(string name, string text, Transform parent = null)
    {
        var go = new GameObject(name, typeof(RectTransform));
        if (parent != null) go.transform.SetParent(parent, false);
        var t = go.AddComponent<Text>();
        t.text = text;
        return t;
    }

    [Fact]
    public void TrailGreysThePreviousCrumbPopsPairsAndTheLegalCrumbTrimsToIt()
    {
        Engine.Reset();
        NoInstance<BreadcrumbTrail>();
        NoInstance<LegalContainerController>();
        var legal = new GameObject("Legal").AddComponent<LegalContainerController>();
        var closed = new List<string>();
        var page = new GameObject("Page").AddComponent<Webview>();
        page.transform.SetParent(legal.transform);
        page.onClosed = () => closed.Add("page");
        var container = new GameObject("Crumbs");
        Crumb("Root", "MENU", container.transform);
        var trailGo = new GameObject("Trail");
        // Kept inactive until the private fields below are set, so Awake and OnEnable see them.
        trailGo.SetActive(false);
        var trail = trailGo.AddComponent<BreadcrumbTrail>();
        Set(trail, "container", container);
        Set(trail, "activeColor", Color.white);
        Set(trail, "inactiveColor", Color.gray);
        Set(trail, "breadcrumbPrefab", Engine.CreatePrefab("Crumb", go => { go.AddComponent<Text>(); go.AddComponent<Button>(); }));
        Set(trail, "breadcrumbSeparatorPrefab", Engine.CreatePrefab("Sep", go => { go.AddComponent<Text>().text = ">"; go.transform.localScale = Vector3.one * 0.5f; }));
        trailGo.SetActive(true);

        // Pushing LEGAL and TERMS after the MENU root gives MENU > LEGAL > TERMS: the previous
        // crumb turns gray, the last is white, and separators keep their prefab's 0.5 scale.
        trail.PushBreadcrumb("LEGAL");
        trail.PushBreadcrumb("TERMS");
        Engine.Step();
        var texts = new List<string>();
        foreach (Transform c in container.transform) texts.Add(c.GetComponent<Text>().text);
        Assert.Equal(new[] { "MENU", ">", "LEGAL", ">", "TERMS" }, texts);
        Assert.Equal(Color.gray, container.transform.GetChild(2).GetComponent<Text>().color);
        Assert.Equal(Color.white, container.transform.GetChild(4).GetComponent<Text>().color);
        Assert.Equal(Vector3.one * 0.5f, container.transform.GetChild(1).localScale);

        // Trail is MENU > LEGAL > TERMS > MORE (7 children). Clicking LEGAL pops separator and
        // crumb pairs back to MENU > LEGAL (3 children), and LEGAL turns active.
        trail.PushBreadcrumb("MORE");
        container.transform.GetChild(2).GetComponent<Button>().onClick.Invoke();   // the LEGAL crumb
        Engine.Step();
        Assert.Equal(3, container.transform.childCount);
        Assert.Equal(Color.white, container.transform.GetChild(2).GetComponent<Text>().color);
        Assert.Empty(closed);   // its page was never shown: nothing to close
        // Clearing removes every pushed crumb and separator, leaving only the root.
        trail.ClearTrail();
        Engine.Step();
        Assert.Equal(1, container.transform.childCount);
    }

    [Fact]
    public void AlertsShowByNameFillTheirTextsAndDismissEveryCopy()
    {
        Engine.Reset();
        NoInstance<AlertManager>();
        var manager = new GameObject("Alerts").AddComponent<AlertManager>();
        manager.alerts.Add(new AlertDefinition { name = "Note", prefab = Engine.CreatePrefab("NotePrefab", go => {
            var item = go.AddComponent<AlertItem>();
            item.textComponents.Add(Crumb("Title", "title", go.transform));
        }) });
        var shown = new List<string>();
        AlertManager.OnAlertDisplayed seen = n => shown.Add(n);
        AlertManager.onAlertDisplayed += seen;
        try
        {
            // An unknown alert name shows nothing and raises no event, so only the two "Note"
            // calls are recorded.
            manager.DisplayAlert("Missing");
            // There are more strings than text components; the first fills the only one and the
            // extra one is not shown. The args list goes to the alert unchanged.
            manager.DisplayAlert("Note", new List<string> { "first", "extra" }, null, new List<object> { 7 });
            manager.DisplayAlert("Note");
            Assert.Equal(new[] { "Note", "Note" }, shown);
            Assert.Equal(2, manager.transform.childCount);
            var first = manager.transform.GetChild(0);
            Assert.Equal("Note", first.name);
            Assert.Equal("first", first.GetComponentInChildren<Text>().text);
            Assert.Equal(7, first.GetComponent<AlertItem>().args[0]);
            // One dismiss by name removes both copies; the destruction is deferred, so the child
            // count is checked after a step.
            manager.DismissAlert("Note");
            Engine.Step();
            Assert.Equal(0, manager.transform.childCount);
        }
        finally { AlertManager.onAlertDisplayed -= seen; }
    }

    [Fact]
    public void BackButtonKeepsTheActionOfItsLastControllerOnly()
    {
        Engine.Reset();
        NoInstance<BackButton>();
        var go = new GameObject("Back", typeof(RectTransform));
        var image = go.AddComponent<Image>();
        go.AddComponent<Button>();
        var back = go.AddComponent<BackButton>();
        var ran = new List<string>();
        object room = new object(), alert = new object();

        // Trace: the room's action shows the button. Unsetting by alert, which does not own the
        // action, is ignored, so the hit runs "room". The Android-only action replaces it and
        // hides the image and button. Unsetting by room is now ignored, so the hit runs "alert".
        // The alert's own unset clears the action, so the last hit runs nothing.
        back.SetAction(room, () => ran.Add("room"));
        Assert.True(image.enabled);
        back.UnsetAction(alert);
        back.Hit();
        back.SetAndroidOnly(alert, () => ran.Add("alert"));
        Assert.False(image.enabled);
        Assert.False(go.GetComponent<Button>().interactable);
        back.UnsetAction(room);
        back.Hit();
        back.UnsetAction(alert);
        back.Hit();
        Assert.Equal(new[] { "room", "alert" }, ran);
    }

    [Fact]
    public void WebviewPlacesItsWindowAndFollowsThePagesHistory()
    {
        Engine.Reset();
        Engine.ScreenWidth = 1440;
        try
        {
            var canvas = new GameObject("Canvas", typeof(RectTransform));
            canvas.AddComponent<CanvasScaler>().referenceResolution = new Vector2(1080, 1920);
            // Because Awake never runs, the singleton is set below by reflection instead.
            canvas.SetActive(false);   // no Awake: only the canvas lookup is used
            var drawer = canvas.AddComponent<DrawerController>();
            drawer.canvas = (RectTransform)canvas.transform;
            typeof(DrawerController).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, drawer);
            var go = new GameObject("Page");
            var back = new GameObject("Back").AddComponent<Button>();
            var forward = new GameObject("Forward").AddComponent<Button>();
            var web = go.AddComponent<Webview>();
            Set(web, "backButton", back);
            Set(web, "forwardButton", forward);
            web.url = "https://example.com/a b";
            // With a 900×1000 window on the 1080×1920 reference, (1920 − 1000) / 2 = 460 is moved
            // by the 100 offset to 410 at the top and 510 at the bottom.
            web.windowSize = new Vector2(900, 1000);
            web.centerOffset = new Vector2(0, 100);
            web.Display();
            var view = (WebViewObject)Object.FindObjectOfType(typeof(WebViewObject));
            // left/right: 90 each plus half of the 360 extra width; top 410, bottom 510
            Assert.Equal(new[] { 270, 410, 270, 510 }, view.Margins);
            // The space in the address is escaped as %20 before loading.
            Assert.Equal("https://example.com/a%20b", view.Url);
            Assert.True(view.Visible);

            // A second load stands for following a link and enables the back button. Back returns
            // to the first page: back is disabled and forward enabled, and the browser opens that
            // first page.
            view.LoadURL("https://example.com/next");   // the player follows a link
            Assert.True(back.interactable);
            web.Back();
            Assert.False(back.interactable);
            Assert.True(forward.interactable);
            web.OpenInBrowser();
            Assert.Equal(new[] { "https://example.com/a%20b" }, Engine.OpenedUrls);
        }
        finally { Engine.ScreenWidth = 1080; NoInstance<DrawerController>(); }
    }

    [Fact]
    public void TextFitsItsWidthUpToTheMaximumAndTogglesHideAndShow()
    {
        Engine.Reset();
        var canvas = new GameObject("Canvas", typeof(RectTransform)).transform;
        Text Fitted(string text)
        {
            var t = Crumb(text, text, canvas);
            t.font = new Font("blank") { lineHeight = 40 };
            t.fontSize = 40;
            t.gameObject.AddComponent<TextSizeFitterMax>().maxWidth = 400;
            return t;
        }
        // The fitter sets the width to the text's preferred width but no more than 400. "LEGAL" is
        // narrower and keeps its own width; 200 W's are wider and are held at 400.
        Text small = Fitted("LEGAL"), wide = Fitted(new string('W', 200));
        Engine.Step();
        Assert.InRange(small.rectTransform.sizeDelta.x, 1, 399);
        Assert.Equal(small.preferredWidth, small.rectTransform.sizeDelta.x);
        Assert.Equal(400, wide.rectTransform.sizeDelta.x);

        var page = new GameObject("Page", typeof(CanvasGroup)).AddComponent<ToggleUIObject>();
        // The first toggle hides the page (alpha 0, no raycasts); the second shows it again and
        // makes it interactable.
        page.ToggleUI();
        var group = page.GetComponent<CanvasGroup>();
        Assert.Equal(0, group.alpha);
        Assert.False(group.blocksRaycasts);
        page.ToggleUI();
        Assert.Equal(1, group.alpha);
        Assert.True(group.interactable);
    }

    [Fact]
    public void UtilScriptsFollowTheCameraAndPlaceAndOrderRenderers()
    {
        Engine.Reset();
        var ar = new GameObject("AR").AddComponent<Camera>();
        ar.transform.position = new Vector3(1, 2, 3);
        ar.transform.rotation = Quaternion.Euler(0, 90, 0);
        ar.fieldOfView = 40;
        var overlay = new GameObject("Overlay").AddComponent<Camera>();
        var link = overlay.gameObject.AddComponent<AGLinkCamera>();
        link.matchCamera = ar;
        link.linkFOV = true;
        var sign = new GameObject("Sign");
        sign.AddComponent<FaceCamera>().theCamera = ar;
        var align = sign.AddComponent<AlignByPx>();
        align.x = 1024; align.y = 1024;
        sign.AddComponent<MeshRenderer>();
        sign.AddComponent<Obscurable>();
        var order = new GameObject("Order");
        new GameObject("Child").transform.SetParent(order.transform);
        var childRenderer = order.transform.GetChild(0).gameObject.AddComponent<MeshRenderer>();
        order.AddComponent<RenderOrder>().order = 3100;
        // Saved so finally can restore the state for later tests.
        GameState before = GameManager.state;
        try
        {
            // In AR the overlay camera copies the AR camera's position and field of view on each
            // step; in Room it stops, so the move to Vector3.one is not followed.
            State(GameState.AR);
            Engine.Step();
            Assert.Equal(ar.transform.position, overlay.transform.position);
            Assert.Equal(40, overlay.fieldOfView);
            State(GameState.Room);
            ar.transform.position = Vector3.one;
            Engine.Step();
            Assert.Equal(new Vector3(1, 2, 3), overlay.transform.position);   // follows in AR only
            // FaceCamera turns the sign to the AR camera's rotation, within a hundredth of a
            // degree.
            Assert.True(Quaternion.Angle(ar.transform.rotation, sign.transform.rotation) < 0.01f);
            // Realign with x = y = 1024 gives the local position checked next, whose y is half its
            // x.
            align.Realign();
            Assert.Equal(new Vector3(512f / 666, 512f / 666 / 2, 0), sign.transform.localPosition);
            // Obscurable puts the sign's renderer in queue 2002; RenderOrder gives each child
            // renderer its order value, 3100.
            Assert.Equal(2002, sign.GetComponent<MeshRenderer>().material.renderQueue);
            Assert.Equal(3100, childRenderer.material.renderQueue);
        }
        finally { State(before); Object.DestroyImmediate(link); }   // its OnDisable leaves GameManager.onStateChanged
    }
}
