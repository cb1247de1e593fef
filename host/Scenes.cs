// The scenes Unity would load from data, built in code: the boot scene, the game scene and the main
// menu, each the plainest set of objects with the fields the game's code reads. Art is blank.
using System;
using System.Collections.Generic;
using SELVARIA;
using SELVARIA.AR;
using SELVARIA.Core;
using SELVARIA.Networking;
using SELVARIA.UI;
using TouchScript;
using TouchScript.Gestures;
using TouchScript.Layers;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

static class Scenes
{
	public const string Boot = "boot", Game = "game", Menu = "main menu";
	static readonly Font font = new Font("blank") { lineHeight = 40 };

	public static void Register()
	{
		Engine.RegisterScene(Boot, BuildBoot);
		Engine.RegisterScene(Game, BuildGame);
		Engine.RegisterScene(Menu, BuildMenu);
		Content.RegisterBundles();
	}

	// ---- building blocks ----------------------------------------------------------------------------
	public static GameObject Obj(string name, Transform parent = null, Vector3 position = default)
	{
		var go = new GameObject(name);
		if (parent != null) go.transform.SetParent(parent, false);
		go.transform.localPosition = position;
		return go;
	}

	// A UI rectangle: anchors (x0,y0)-(x1,y1) of the parent, grown by size, moved by pos.
	public static RectTransform Rect(string name, Transform parent, float x0, float y0, float x1, float y1, Vector2 size = default, Vector2 pos = default)
	{
		var rt = (RectTransform)new GameObject(name, typeof(RectTransform)).transform;
		if (parent != null) rt.SetParent(parent, false);
		rt.anchorMin = new Vector2(x0, y0);
		rt.anchorMax = new Vector2(x1, y1);
		rt.sizeDelta = size;
		rt.anchoredPosition = pos;
		return rt;
	}

	static RectTransform UICanvas(string name, int order)
	{
		var rt = Rect(name, null, 0, 0, 1, 1);
		rt.gameObject.AddComponent<Canvas>().sortingOrder = order;
		rt.gameObject.AddComponent<CanvasScaler>().referenceResolution = new Vector2(1080, 1920);
		return rt;
	}

	public static Image Panel(RectTransform rt, Color color, bool catchTaps = true)
	{
		var img = rt.gameObject.AddComponent<Image>();
		img.color = color;
		img.raycastTarget = catchTaps;
		return img;
	}

	public static Text Label(Transform parent, string name, string text, float x0 = 0, float y0 = 0, float x1 = 1, float y1 = 1, Vector2 size = default, Vector2 pos = default)
	{
		var t = Rect(name, parent, x0, y0, x1, y1, size, pos).gameObject.AddComponent<Text>();
		t.font = font;
		t.fontSize = 40;
		t.text = text;
		t.raycastTarget = false;
		return t;
	}

	// A button of the given size at pos from the anchor point (x, y) of its parent, labelled.
	public static Button UIButton(Transform parent, string name, string label, float x, float y, Vector2 size, Vector2 pos = default)
	{
		var rt = Rect(name, parent, x, y, x, y, size, pos);
		var b = rt.gameObject.AddComponent<Button>();
		b.targetGraphic = Panel(rt, Color.gray);
		if (label != null) Label(rt, "Label", label);
		return b;
	}

	static T StateButton<T>(T b, GameState state) where T : Component
	{
		b.gameObject.AddComponent<StateButton>().state = state;
		return b;
	}

	static void StateView(GameObject view, params GameState[] states)
	{
		var v = view.transform.parent.gameObject.AddComponent<StateView>();
		v.view = view;
		v.states = states;
	}

	// ---- boot scene: the application object and the loading screen ---------------------------------
	static void BuildBoot()
	{
		var app = Obj("ApplicationManager");
		app.AddComponent<EpisodeInfo>().episodes = Content.Episodes();
		app.AddComponent<ArcherAnalytics>();
		var am = app.AddComponent<ApplicationManager>();
		Set(am, "settingsName", Menu);
		Set(am, "gameScenes", new List<string> { Game });
		Obj("PushNotifications").AddComponent<PushNotifications>();

		var canvas = UICanvas("LoadingCanvas", 100);
		var loading = Rect("Loading", canvas, 0, 0, 1, 1);
		Panel(loading, Color.black, false);
		Label(loading, "LoadingTitle", "LOADING", 0, 0.5f, 1, 0.6f);
		loading.gameObject.AddComponent<LoadingIndicator>();
		var output = Rect("LoadingOutput", canvas, 0, 0, 1, 0.1f).gameObject.AddComponent<MainMenuLoadingOutput>();
		output.consoleText = Label(output.transform, "LoadingConsole", "");
		output.progressBar = Panel(Rect("LoadingProgress", output.transform, 0, 0, 1, 0.1f), Color.white, false);
		output.progressBar.type = Image.Type.Filled;
	}

	// ---- game scene: cameras, stage, managers, in-game UI -------------------------------------------
	static void BuildGame()
	{
		var touch = Obj("TouchManager").AddComponent<TouchManager>();
		Obj("EventSystem").AddComponent<EventSystem>();
		touch.layers.Add(Obj("UILayer").AddComponent<UILayer>());

		// room camera rig: controller, pivot, "RoomCamera" with the fullscreen layer and gestures
		var rig = Obj("RoomCameraRig");
		var roomCam = Obj("RoomCamera", Obj("Pivot", rig.transform).transform, new Vector3(0, 0, -17));
		roomCam.tag = "MainCamera";
		var cam = roomCam.AddComponent<Camera>();
		var roomLayer = roomCam.AddComponent<FullscreenLayer>();
		roomLayer.Camera = cam;
		touch.layers.Add(roomLayer);
		var rc = rig.AddComponent<AdvancedRoomCameraController>();
		rc.tapGesture = roomCam.AddComponent<TapGesture>();
		rc.TwoFingerMoveGesture = roomCam.AddComponent<ScreenTransformGesture>();
		rc.ManipulationGesture = roomCam.AddComponent<ScreenTransformGesture>();
		rc.fullscreenLayer = roomLayer;

		// AR camera: Vuforia's background plane, the video and AR cameras, its own fullscreen layer
		var arCam = Obj("ARCamera");
		var ar = arCam.AddComponent<ARCameraController>();
		(ar.ARCamera = arCam.AddComponent<Camera>()).enabled = false;
		(ar.VideoCamera = Obj("VideoCamera", arCam.transform).AddComponent<Camera>()).enabled = false;
		ar.fullscreenLayer = arCam.AddComponent<FullscreenLayer>();
		ar.fullscreenLayer.Camera = ar.ARCamera;
		ar.fullscreenLayer.enabled = false;   // off with the AR camera until AR turns both on (else it takes touches meant for layers behind the room's)
		touch.layers.Add(ar.fullscreenLayer);
		ar.backgroundObj = Obj("BackgroundPlane", arCam.transform, new Vector3(0, 0, 50));
		ar.backgroundObj.AddComponent<Vuforia.BackgroundPlaneBehaviour>();
		ar.backgroundObj.AddComponent<MeshRenderer>().enabled = false;
		var arTap = arCam.AddComponent<TapGesture>();
		Obj("TouchDisabler").AddComponent<TouchDisabler>();

		// stage, rooms, content pool, background
		Obj("Stage").AddComponent<StageManager>();
		Obj("RoomManager").AddComponent<RoomManager>();
		Obj("ContentPool").AddComponent<ContentPool>();
		var bg = Obj("Background").AddComponent<BackgroundManager>();
		bg.background = Obj("BG", bg.transform, new Vector3(0, 0, 10)).AddComponent<SpriteRenderer>();
		bg.defaultBG = Sprite.Create("default_bg");
		Obj("LibraryDefaults").AddComponent<LibraryDefaults>().defaultIcon = Sprite.Create("default_icon");
		Obj("ARContentManager").AddComponent<ARContentManager>().tapGesture = arTap;
		var tracker = Obj("GlobalTracker").AddComponent<GlobalTracker>();
		tracker.permanentDatabases = new List<string>(Content.PermanentDatabases);
		tracker.caseDatabases = Content.ARDatabases();
		Obj("TouchFocus").AddComponent<TouchFocus>();   // stays only on a device with trigger (tap) focus

		// audio
		Obj("Music").AddComponent<MusicManager>();
		Obj("SFX").AddComponent<AudioSource>().gameObject.AddComponent<SFXManager>();

		BuildGameUI();
	}

	static void BuildGameUI()
	{
		var ui = UICanvas("UICanvas", 0);

		// views shown by state: the room's buttons, the camera's, the achievements page
		var hud = Rect("RoomHUD", ui, 0, 0, 1, 1).gameObject;
		StateView(hud, GameState.Room);
		StateButton(UIButton(hud.transform, "MenuButton", "MENU", 0, 1, new Vector2(200, 120), new Vector2(120, -80)), GameState.MainMenu);
		StateButton(UIButton(hud.transform, "CameraButton", "CAMERA", 1, 1, new Vector2(200, 120), new Vector2(-120, -80)), GameState.AR);
		var achButton = StateButton(UIButton(hud.transform, "AchievementsButton", "AWARDS", 1, 1, new Vector2(200, 120), new Vector2(-340, -80)), GameState.Achievements);
		var arView = Rect("ARHUD", ui, 0, 0, 1, 1).gameObject;
		StateView(arView, GameState.AR);
		Label(arView.transform, "ARTitle", "POINT THE CAMERA AT A TARGET", 0, 0.9f, 1, 0.95f);
		StateButton(UIButton(arView.transform, "RoomButton", "CASE FILE", 0, 1, new Vector2(200, 120), new Vector2(120, -80)), GameState.Room);
		var achView = Rect("AchievementsView", ui, 0, 0, 1, 1).gameObject;
		StateView(achView, GameState.Achievements);
		Panel((RectTransform)achView.transform, Color.black);
		Label(achView.transform, "AchievementsTitle", "ACHIEVEMENTS", 0, 0.9f, 1, 0.95f);
		StateButton(UIButton(achView.transform, "RoomButton", "CASE FILE", 0, 1, new Vector2(200, 120), new Vector2(120, -80)), GameState.Room);
		AchievementsPage(ui, achButton.gameObject);

		// the inventory drawer at the bottom, shown in Room
		var dc = ui.gameObject.AddComponent<DrawerController>();
		dc.canvas = ui;
		dc.drawer = Rect("Drawer", ui, 0, 0, 1, 0, new Vector2(0, 288));
		dc.drawer.pivot = new Vector2(0.5f, 0);
		StateView(dc.drawer.gameObject, GameState.Room);
		Panel(dc.drawer, Color.white);
		var inv = Rect("Inventory", dc.drawer, 0, 0, 1, 1);
		dc.inventoryMenu = inv.gameObject;
		var menu = inv.gameObject.AddComponent<InventoryMenu>();
		inv.gameObject.AddComponent<ScreenTransformGesture>();
		menu.caseName = Label(inv, "CaseName", "", 0, 0.75f, 1, 1);
		var view = Rect("Viewport", inv, 0, 0, 1, 0.75f);
		menu.grid = Rect("Grid", view, 0, 0, 0, 1).gameObject;
		((RectTransform)menu.grid.transform).pivot = new Vector2(0, 0.5f);   // grows to the right from the viewport's left edge
		menu.grid.AddComponent<HorizontalLayoutGroup>().spacing = 20;   // slots in a row, as the grid's layout group does
		menu.grid.AddComponent<ContentSizeFitter>().horizontalFit = ContentSizeFitter.FitMode.PreferredSize;   // as wide as its slots: the drawer scrolls
		menu.scrollView = inv.gameObject.AddComponent<ScrollRect>();
		menu.scrollView.viewport = view;
		menu.scrollView.content = (RectTransform)menu.grid.transform;
		menu.inventorySlot = Prefab("InventorySlot", go => {
			go.AddComponent<RectTransform>().sizeDelta = new Vector2(180, 180);
			Panel((RectTransform)go.transform, Color.white);
			go.AddComponent<TapGesture>();
			go.AddComponent<InventorySlot>();
			Panel(Rect("Item", go.transform, 0.5f, 0.5f, 0.5f, 0.5f, new Vector2(180, 180)), Color.white, false);   // icon-sized, also while dragged
			Panel(Rect("Highlight", go.transform, 0, 0, 1, 1), Color.yellow, false).sprite = Sprite.Create("slot_highlight");
			go.AddComponent<HorizontalLayoutGroup>();   // places the item image back in the slot after a drag (InventorySlot.Reset keeps its canvas offsets)
			go.transform.Find("Highlight").gameObject.AddComponent<LayoutElement>().ignoreLayout = true;
		});
		menu.dragThreshold = 0.2f;
		menu.angleThreshold = 60;

		// messages: the dialogue bubbles over the room
		var msgs = Rect("Messages", ui, 0, 0, 1, 1);
		Panel(msgs, Color.clear);
		var mdm = msgs.gameObject.AddComponent<MessageDisplayManager>();
		var popup = Prefab("MessagePopup", BuildPopup);
		mdm.definitions = new[] {
			new MessageDisplayManager.PopupDef { type = MessageType.Monologue, prefab = popup },
			new MessageDisplayManager.PopupDef { type = MessageType.Dialogue, prefab = popup },
			new MessageDisplayManager.PopupDef { type = MessageType.Debug, prefab = popup } };

		var tips = Rect("Tooltips", ui, 0, 0, 1, 1).gameObject.AddComponent<ToolTip>();
		tips.tooltipItems = new List<TooltipItem> {   // tutorial tips: over a slot (gone when it is dragged), over a room object
			new TooltipItem { name = "tip_photo", inventoryItem = "photo", message = "Drag the photo onto the lamp.", highlight = true, clearOnInteraction = true },
			new TooltipItem { name = "tip_client", sceneItem = "client", message = "Tap her again." },
			new TooltipItem { name = "tip_gate", sceneItem = "gate", message = "The gate will open now." } };   // the gate puzzle's (issue 10)
		tips.highlight = Prefab("TooltipHighlight", go => {
			go.AddComponent<RectTransform>().sizeDelta = new Vector2(200, 200);
			Panel((RectTransform)go.transform, Color.yellow, false).sprite = Sprite.Create("tooltip_ring"); });
		Set(tips, "fadeInDuration", 0.2f);
		tips.popup = Prefab("TooltipPopup", go => {
			go.AddComponent<RectTransform>().sizeDelta = new Vector2(500, 120);
			go.AddComponent<CanvasGroup>();
			go.AddComponent<TooltipBehavior>();
			var wrap = Rect("Wrapper", go.transform, 0, 0, 1, 1);
			Panel(wrap, Color.white, false).sprite = Sprite.Create("tooltip_bubble");
			Label(wrap, "Text", "");
		});

		var pops = Rect("ItemPopups", ui, 0, 0, 1, 1).gameObject.AddComponent<ItemPopupEffectManager>();
		pops.zeldaEffectPrefab = Prefab("GotItem", go => {
			go.AddComponent<RectTransform>();
			var anim = go.AddComponent<GetItemAnimation>();
			anim.icon = Panel(Rect("Icon", go.transform, 0.5f, 0.5f, 0.5f, 0.5f, new Vector2(300, 300)), Color.white, false);
		});
		pops.invIcon = dc.drawer.gameObject.AddComponent<InventoryIcon>();
		pops.achIcon = achButton.gameObject.AddComponent<InventoryIcon>();

		// back and help buttons (Image + Button, wired as a scene would)
		var back = UIButton(ui, "BackButton", null, 0, 0, new Vector2(160, 120), new Vector2(100, 360));
		back.onClick.AddPersistentListener(back.gameObject.AddComponent<BackButton>(), "Hit");
		back.gameObject.AddComponent<AndroidBackButton>();
		var help = UIButton(ui, "HelpButton", null, 1, 0, new Vector2(120, 120), new Vector2(-100, 360));   // room (the guide) and AR help
		help.onClick.AddPersistentListener(help.gameObject.AddComponent<HelpButton>(), "Hit");
		// the sweepstakes button: its child(0) image shows only inside the promotion window (ended 2017-06-01)
		var sweeps = Rect("SweepstakesButton", ui, 0, 1, 0, 1, new Vector2(160, 160), new Vector2(120, -240)).gameObject;
		var sweepsIcon = Panel(Rect("Icon", sweeps.transform, 0, 0, 1, 1), Color.white);
		sweepsIcon.sprite = Sprite.Create("sweepstakes");
		sweeps.AddComponent<Button>().targetGraphic = sweepsIcon;
		sweeps.AddComponent<Animator>();
		var sweepsButton = sweeps.AddComponent<SweepstakesButton>();
		Set(sweepsButton, "enabledButton", sweepsIcon.sprite);
		Set(sweepsButton, "disabledButton", Sprite.Create("sweepstakes_off"));
		sweeps.GetComponent<Button>().onClick.AddPersistentListener(sweepsButton, "ButtonPressed");

		// alerts and the fader on top
		var alerts = UICanvas("AlertCanvas", 10).gameObject.AddComponent<AlertManager>();
		alerts.alerts = Content.Alerts();
		var fader = UICanvas("FaderCanvas", 20).gameObject.AddComponent<Fader>();
		fader.image = Panel(Rect("Black", fader.transform, 0, 0, 1, 1), Color.black);
		Pages.Game(ui);
		BuildBook();
	}

	// The achievements page (issue 9), over the achievements view: it stays active all game (the listener counts and the
	// menu and badge follow unlocks and the reset in every state), only its overview and scroll view show in Achievements.
	// AchievementListener first (it hears the menu's first onInitialized), AchievementsMenu, one listing per achievement;
	// AchievementsBadge + BadgeBehavior here too, their badge on the AWARDS button (that button hides outside Room).
	static void AchievementsPage(Transform parent, GameObject awards)
	{
		var page = Rect("AchievementsPage", parent, 0, 0, 1, 0.88f).gameObject;
		page.AddComponent<AchievementListener>();
		var menu = page.AddComponent<AchievementsMenu>();
		var overview = Rect("Overview", page.transform, 0, 0.9f, 1, 1);
		StateView(overview.gameObject, GameState.Achievements);
		var bar = Rect("ProgressBar", overview, 0.1f, 0, 0.9f, 0.3f);
		Panel(bar, Color.gray, false);
		Panel(Rect("Foreground", bar, 0, 0, 0, 1), Color.green, false);
		Label(overview, "AchievementsUnlockedText", "", 0, 0.4f, 1, 1);
		var scroll = Rect("Achievement Scroll View", page.transform, 0, 0, 1, 0.9f);
		StateView(scroll.gameObject, GameState.Achievements);
		Rect("Content", Rect("Viewport", scroll, 0, 0, 1, 1), 0, 0, 1, 1);
		menu.achievementListingPrefab = Prefab("AchievementListing", go => {
			go.AddComponent<RectTransform>().sizeDelta = new Vector2(1000, 180);
			var h = go.AddComponent<AchievementListingHelper>();
			Set(h, "badgeImageComp", Panel(Rect("Badge", go.transform, 0, 0.5f, 0, 0.5f, new Vector2(160, 160), new Vector2(90, 0)), Color.white, false));
			var pie = Panel(Rect("Pie", go.transform, 1, 0.5f, 1, 0.5f, new Vector2(120, 120), new Vector2(-70, 0)), Color.white, false);
			pie.type = Image.Type.Filled;
			Set(h, "pieChart", pie.gameObject);
			Set(h, "titleTextComp", Label(go.transform, "Title", "", 0.2f, 0.5f, 0.85f, 1));
			Set(h, "subtitleTextComp", Label(go.transform, "Subtitle", "", 0.2f, 0, 0.85f, 0.5f));
		});
		var badge = Panel(Rect("Badge", awards.transform, 1, 1, 1, 1, new Vector2(50, 50)), Color.red, false);
		badge.sprite = Sprite.Create("badge_new");
		badge.gameObject.SetActive(false);
		page.AddComponent<BadgeBehavior>().badge = badge.gameObject;
		page.AddComponent<AchievementsBadge>();
	}

	// A message bubble: NotificationBox on the root, the animated text in "Bubble", the speaker's icon in "Image".
	static void BuildPopup(GameObject go)
	{
		var rt = go.AddComponent<RectTransform>();
		rt.sizeDelta = new Vector2(900, 200);
		rt.pivot = new Vector2(0, 0.5f);   // placed by its left edge (MessageDisplayManager puts it at the left margin)
		go.AddComponent<NotificationBox>();
		var bubble = Rect("Bubble", go.transform, 0, 0, 1, 1);
		Panel(bubble, Color.white, false);
		bubble.gameObject.AddComponent<CanvasGroup>();
		var b = bubble.gameObject.AddComponent<AnimatedDialogueBubble>();
		b.txt = Label(bubble, "MessageText", "");
		b.textRect = (RectTransform)b.txt.transform;
		b.testText = Label(bubble, "MeasureText", "");
		Panel(Rect("Image", go.transform, 0, 1, 0, 1, new Vector2(120, 120)), Color.white, false);
	}

	// ---- main menu: episode selection, case file / camera / awards, audio settings, legal -----------
	static void BuildMenu()
	{
		var canvas = UICanvas("MenuCanvas", 5);
		Panel(canvas, Color.black);
		Label(canvas, "MenuTitle", "MAIN MENU", 0, 0.9f, 1, 0.95f);

		var sel = Rect("EpisodeSelection", canvas, 0, 0.35f, 1, 0.85f);
		var cards = Rect("Cards", sel, 0.5f, 0.5f, 0.5f, 0.5f, new Vector2(0, 0));
		var nes = sel.gameObject.AddComponent<NewEpisodeSelection>();
		nes.cardContainer = cards;
		nes.animationDuration = 0.5f;
		nes.scrollDist = 900;
		nes.prevButton = UIButton(sel, "PrevButton", "<", 0, 0.5f, new Vector2(100, 200), new Vector2(60, 0));
		nes.prevButton.onClick.AddPersistentListener(nes, "PrevCase");
		nes.nextButton = UIButton(sel, "NextButton", ">", 1, 0.5f, new Vector2(100, 200), new Vector2(-60, 0));
		nes.nextButton.onClick.AddPersistentListener(nes, "NextCase");
		nes.archerCardPrefab = Prefab("ArchersOfficeCard", go => {
			var card = CardBase(go).AddComponent<ArchersOfficeCard>();
			Label(go.transform, "CardTitle", "ARCHER'S OFFICE", 0, 0.8f, 1, 0.95f);
			card.openButton = UIButton(go.transform, "OpenButton", "OPEN", 0.5f, 0.3f, new Vector2(500, 140));
			card.restartTutorialButton = UIButton(go.transform, "RestartTutorialButton", "RESTART TUTORIAL", 0.5f, 0.1f, new Vector2(500, 100));
			UIButton(go.transform, "SkipTutorialButton", "SKIP TUTORIAL", 0.5f, 0.19f, new Vector2(500, 50)).onClick.AddPersistentListener(go.AddComponent<SkipTutorialButton>(), "SkipTutorial");
		});
		nes.cardPrefab = Prefab("EpisodeCard", go => {
			var card = CardBase(go).AddComponent<EpisodeSelectionCard>();
			card.epNumber = Label(go.transform, "EpisodeNumber", "", 0, 0.85f, 1, 0.95f);
			card.epName = Label(go.transform, "EpisodeName", "", 0, 0.7f, 1, 0.85f);
			card.epDescription = Label(go.transform, "EpisodeDescription", "", 0, 0.45f, 1, 0.7f);
			card.openButton = UIButton(go.transform, "OpenButton", "OPEN", 0.5f, 0.3f, new Vector2(500, 140));
		});

		StateButton(UIButton(canvas, "RoomButton", "CASE FILE", 0.2f, 0.25f, new Vector2(300, 140)), GameState.Room);
		StateButton(UIButton(canvas, "CameraButton", "CAMERA", 0.5f, 0.25f, new Vector2(300, 140)), GameState.AR);
		StateButton(UIButton(canvas, "AchievementsButton", "AWARDS", 0.8f, 0.25f, new Vector2(300, 140)), GameState.Achievements);
		UIButton(canvas, "ResetButton", "RESET GAME", 0.85f, 0.97f, new Vector2(250, 70)).onClick.AddPersistentListener(canvas.gameObject.AddComponent<SELVARIA.Debugging.DebugButtons>(), "ResetGame");

		var audio = Rect("AudioSettings", canvas, 0, 0.1f, 1, 0.2f);
		Label(audio, "MusicLabel", "MUSIC", 0, 0.5f, 0.3f, 1);
		Label(audio, "SoundLabel", "SOUND", 0, 0, 0.3f, 0.5f);
		var settings = audio.gameObject.AddComponent<AudioSettingsListener>();
		Set(settings, "musicVolSlider", UISlider(audio, "MusicSlider", 0.5f));
		Set(settings, "sfxVolSlider", UISlider(audio, "SoundSlider", 0));

		var legal = Rect("Legal", canvas, 0, 0, 1, 0.1f);
		legal.gameObject.AddComponent<LegalContainerController>();
		var web = Rect("PrivacyPage", legal, 0, 0, 1, 1).gameObject.AddComponent<Webview>();
		web.url = "https://www.example.com/privacy";
		UIButton(legal, "PrivacyButton", "PRIVACY POLICY", 0.3f, 0.5f, new Vector2(400, 100)).onClick.AddPersistentListener(web, "Display");
		Label(legal, "Version", "", 0.6f, 0, 1, 1).gameObject.AddComponent<DisplayVersion>().buildNumber = "1";
		Pages.Menu(canvas, legal);
	}

	static GameObject CardBase(GameObject go)
	{
		var rt = go.AddComponent<RectTransform>();
		rt.sizeDelta = new Vector2(800, 900);
		Panel(rt, Color.white, false);
		return go;
	}

	static Slider UISlider(Transform parent, string name, float y)
	{
		var rt = Rect(name, parent, 0.35f, y, 0.95f, y + 0.5f);
		Panel(rt, Color.gray);
		return rt.gameObject.AddComponent<Slider>();
	}

	// The book viewer (issue 10): a launcher whose first child is the viewer, on a canvas over the fader (the
	// viewer keeps the screen black behind it); the page in a scroll view that pinches to zoom, next and prev.
	static void BuildBook()
	{
		var launcher = Rect("BookLauncher", UICanvas("BookCanvas", 30), 0, 0, 1, 1);
		launcher.gameObject.AddComponent<BookViewerLauncher>();
		var viewer = Rect("BookViewer", launcher, 0, 0, 1, 1);
		viewer.gameObject.SetActive(false);
		Panel(viewer, Color.black);
		var book = viewer.gameObject.AddComponent<BookViewer>();
		var page = Rect("Page", Rect("PageView", viewer, 0, 0.15f, 1, 0.9f), 0, 0, 1, 1);
		page.gameObject.AddComponent<RawImage>();
		book.scrollRect = viewer.gameObject.AddComponent<ScrollRect>();
		book.scrollRect.viewport = (RectTransform)page.parent;
		book.scrollRect.content = page;
		(book.h_NextPageObj = UIButton(viewer, "NextPage", "NEXT", 0.8f, 0.07f, new Vector2(300, 120)).gameObject).GetComponent<Button>().onClick.AddPersistentListener(book, "NextPage");
		(book.h_PrevPageObj = UIButton(viewer, "PrevPage", "PREV", 0.2f, 0.07f, new Vector2(300, 120)).gameObject).GetComponent<Button>().onClick.AddPersistentListener(book, "PrevPage");
		var zoom = viewer.gameObject.AddComponent<PinchZoomUI>();
		zoom.scrollRect = book.scrollRect;
		zoom.target = page.gameObject;
		zoom.gest = viewer.gameObject.AddComponent<ScreenTransformGesture>();
		zoom.maxZoom = 2;
	}

	public static GameObject Prefab(string name, Action<GameObject> build) => Engine.CreatePrefab(name, build);

	// An inspector value of a private [SerializeField].
	public static void Set(object target, string field, object value)
	{
		var f = target.GetType().GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public);
		f.SetValue(target, value);
	}
}

// The case-0 card's SKIP TUTORIAL button: Archer_Nexus.SkipTutorial has no caller in the code (a scene wired it); this carries the static call.
class SkipTutorialButton : MonoBehaviour
{
	void SkipTutorial() => Archer_Nexus.SkipTutorial();
}
