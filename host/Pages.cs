// More of the scenes (Scenes.cs): the main menu's legal pages with their breadcrumb trail and debug
// buttons, and in the game scene the camera-permission alert and the development displays.
using SELVARIA;
using SELVARIA.Debugging;
using SELVARIA.Networking;
using SELVARIA.UI;
using SELVARIA.Util;
using UnityEngine;
using UnityEngine.UI;
using static Scenes;

/// <summary>
/// Builds part of the main menu and game scene UI by adding components to new objects and wiring
/// button clicks as persistent listeners, naming each target method by string. Private serialized
/// fields are filled through Set's reflection, so a renamed field fails only when the scene is
/// built. Menu makes the breadcrumb trail before the legal pages because the pages' DONE button
/// needs it as a listener target. Game finds RoomHUD/CameraButton under ui and the ARCamera and
/// RoomCamera objects by name, so those must already exist when it runs.
/// </summary>
static class Pages
{
	// Main menu: a breadcrumb trail, the LEGAL button and its page (terms web page, rules alert, camera
	// settings, disclaimer, page buttons), and the debug buttons.
	public static void Menu(RectTransform canvas, Transform legal)
	{
		// The trail sits in a thin band from 0.855 to 0.89 of the canvas height.
		var trail = Rect("Trail", canvas, 0, 0.855f, 1, 0.89f).gameObject.AddComponent<BreadcrumbTrail>();
		var crumbs = Rect("Crumbs", trail.transform, 0, 0, 1, 1);
		crumbs.gameObject.AddComponent<HorizontalLayoutGroup>().spacing = 20;
		// A fixed MENU label stays as the first crumb ahead of any crumbs the trail adds into this
		// row.
		Label(crumbs, "MenuCrumb", "MENU").rectTransform.sizeDelta = new Vector2(120, 50);
		Set(trail, "container", crumbs.gameObject);
		Set(trail, "activeColor", Color.white);
		Set(trail, "inactiveColor", Color.gray);
		// Both prefabs come from Crumb: an empty crumb at full scale and a ">" separator at 0.6
		// scale.
		Set(trail, "breadcrumbPrefab", Prefab("Breadcrumb", go => Crumb(go, "", 1)));
		Set(trail, "breadcrumbSeparatorPrefab", Prefab("Separator", go => Crumb(go, ">", 0.6f)));

		// These anchors are fractions of the Legal strip, which covers 0 to 0.1 of the canvas
		// height, so 3.5 and 8.5 place the pages from 0.35 to 0.85 of the canvas height.
		var pages = Rect("LegalPages", legal, 0.05f, 3.5f, 0.95f, 8.5f);
		Panel(pages, new Color(0.1f, 0.1f, 0.1f));
		var group = pages.gameObject.AddComponent<CanvasGroup>();
		// The pages start invisible and let taps pass through until the toggle's EnableUI shows
		// them.
		group.alpha = 0; group.interactable = false; group.blocksRaycasts = false;
		var toggle = pages.gameObject.AddComponent<ToggleUIObject>();
		var open = UIButton(canvas, "LegalButton", "LEGAL", 0.5f, 0.32f, new Vector2(300, 70));
		open.gameObject.AddComponent<BreadcrumbTrackable>();
		open.onClick.AddPersistentListener(toggle, "EnableUI");

		var terms = Rect("TermsPage", pages, 0, 0.3f, 1, 0.9f).gameObject.AddComponent<Webview>();
		terms.url = "legal/terms.html";
		terms.windowSize = new Vector2(960, 900);
		var b = UIButton(pages, "TermsButton", "TERMS OF USE", 0.3f, 0.95f, new Vector2(400, 80));
		b.gameObject.AddComponent<BreadcrumbTrackable>();
		b.onClick.AddPersistentListener(terms, "Display");
		UIButton(pages, "RulesButton", "OFFICIAL RULES", 0.7f, 0.95f, new Vector2(400, 80)).onClick.AddPersistentListener(pages.gameObject.AddComponent<SweepstakesBehavior>(), "OpenRulesAlert");
		// Each Nav button goes in the row at y 0.22 and calls the named Webview method, and the
		// button is also stored in the webview's private field.
		Set(terms, "backButton", Nav(pages, "PageBack", "<", 0.15f, terms, "Back"));
		Set(terms, "forwardButton", Nav(pages, "PageForward", ">", 0.3f, terms, "Forward"));
		Set(terms, "browserButton", Nav(pages, "PageBrowser", "BROWSER", 0.5f, terms, "OpenInBrowser"));
		// DONE runs its listeners in the order added: destroy the web views, hide the pages, then
		// clear the trail.
		var done = Nav(pages, "DoneButton", "DONE", 0.8f, pages.gameObject.AddComponent<DestroyAllWebViewObjects>(), "Destroy");
		done.onClick.AddPersistentListener(toggle, "DisableUI");
		done.onClick.AddPersistentListener(trail, "ClearTrail");
		// DeepSettings gets the CAMERA ACCESS button's game object, not the Button component.
		Set(pages.gameObject.AddComponent<DeepSettings>(), "permissionsButton", UIButton(pages, "PermissionsButton", "CAMERA ACCESS", 0.5f, 0.05f, new Vector2(400, 80)).gameObject);
		Label(pages, "Disclaimer", "All characters are fictional.", 0, 0.15f, 1, 0.2f).gameObject.AddComponent<DisclaimerController>();

		var debug = UIButton(canvas, "AllItemsButton", "ALL ITEMS", 0.55f, 0.97f, new Vector2(250, 70));
		debug.onClick.AddPersistentListener(debug.gameObject.AddComponent<DebugButtons>(), "GetAllItems");
	}

	/// <summary>
	/// Builds one breadcrumb prefab that is 400 by 50 and scaled uniformly, with a clickable Text
	/// whose width TextSizeFitterMax caps at 400.
	/// </summary>
	static void Crumb(GameObject go, string text, float scale)
	{
		go.AddComponent<RectTransform>().sizeDelta = new Vector2(400, 50);
		go.transform.localScale = Vector3.one * scale;
		var t = go.AddComponent<Text>();
		t.font = new Font("blank") { lineHeight = 40 };
		t.fontSize = 40;
		t.text = text;
		go.AddComponent<Button>();
		go.AddComponent<TextSizeFitterMax>().maxWidth = 400;
	}

	/// <summary>
	/// Places a 200 by 80 button on the page's nav row and makes a click call method on target.
	/// </summary>
	static Button Nav(Transform page, string name, string label, float x, Object target, string method)
	{
		var b = UIButton(page, name, label, x, 0.22f, new Vector2(200, 80));
		b.onClick.AddPersistentListener(target, method);
		return b;
	}

	// Game scene: the camera-permission alert (asked when the camera button is tapped) and the
	// development displays and utilities.
	public static void Game(RectTransform ui)
	{
		// The full-screen permission holder goes under ui, and the alert inside it is handed to
		// the check through alertObj.
		var check = Rect("CameraPermission", ui, 0, 0, 1, 1).gameObject.AddComponent<PermissionValidation>();
		var alert = Rect("PermissionAlert", check.transform, 0.1f, 0.4f, 0.9f, 0.6f);
		Panel(alert, Color.white);
		Label(alert, "PermissionText", "Camera access is off. Allow it in Settings.", 0, 0.5f, 1, 0.9f);
		Set(check, "alertObj", alert.gameObject);
		Set(check, "alertBtn", UIButton(alert, "SettingsButton", "SETTINGS", 0.5f, 0.25f, new Vector2(300, 100)));
		Set(check, "alertDelay", 1f);
		// Tapping the room HUD's camera button calls the check's Show method.
		ui.Find("RoomHUD/CameraButton").GetComponent<Button>().onClick.AddPersistentListener(check, "Show");

		// DevDisplays is created at the scene root, not under the UI canvas.
		var dev = Obj("DevDisplays");
		Obj("FPS", dev.transform).AddComponent<FPSDisplay>();
		// The debug room loader is a child of the DebugRooms object, which holds the loader
		// manager, and the loader is given the item name archer_desk.
		Obj("DebugRoomLoader", Obj("DebugRooms", dev.transform).AddComponent<DebugRoomLoaderManager>().transform).AddComponent<DebugRoomLoader>().itemName = "archer_desk";
		var link = Obj("OverlayCamera", dev.transform);
		// The overlay camera starts disabled.
		link.AddComponent<Camera>().enabled = false;
		var follow = link.AddComponent<AGLinkCamera>();
		follow.linkFOV = true;
		follow.matchCamera = GameObject.Find("ARCamera").GetComponent<Camera>();   // Camera.main is the room camera, off in AR
		// The billboard sits 40 units along z from DevDisplays, its sprite hidden and turned
		// toward the room camera.
		var sign = Obj("Billboard", dev.transform, new Vector3(0, 0, 40));
		sign.AddComponent<SpriteRenderer>().enabled = false;
		sign.AddComponent<FaceCamera>().theCamera = GameObject.Find("RoomCamera").GetComponent<Camera>();
		sign.AddComponent<AlignByPx>();
		sign.AddComponent<Obscurable>();
		Obj("Overlay", dev.transform).AddComponent<MeshRenderer>().gameObject.AddComponent<RenderOrder>();
		Obj("Light", dev.transform).AddComponent<Light>().gameObject.AddComponent<PulseLight>();
		// AudioManagers is created at the scene root, outside DevDisplays.
		Obj("AudioManagers").AddComponent<AudioManagers>();
	}
}

