// The episodes' content, as the inspector and the asset bundles would hold it: the episode list, the
// alerts, and per released episode a global bundle (library items, messages, icons) and a room bundle
// (rooms, music, sounds, AR content). Small on purpose; art is blank.
using System.Collections.Generic;
using SELVARIA;
using SELVARIA.AR;
using SELVARIA.Toolkit;
using SELVARIA.UI;
using UnityEngine;
using UnityEngine.UI;
using static Scenes;

static class Content
{
	static readonly string[] names = { "Archer's Office", "The Missing Heiress", "Dead Drop", "The Gallery Job", "Cold Case",
		"Double Cross", "The Vault", "Iron Painting", "Last Call" };

	public static List<EpisodeInfoItem> Episodes()
	{
		var list = new List<EpisodeInfoItem>();
		for (int n = 0; n < names.Length; n++)
			list.Add(new EpisodeInfoItem {
				epNumber = n, epName = names[n], caseName = names[n].ToUpper(), isReleased = n <= 1,
				epDescription = n == 0 ? "Archer's office|and the tutorial" : "Case " + n + "|of the season",
				globalBundle = "ep" + n + "_global", roomBundle = "ep" + n + "_rooms", airMonth = 6 + n / 4, airDay = 1 + 7 * (n % 4) });
		return list;
	}

	// Vuforia target databases (StreamingAssets/QCAR): each loaded with its case; Swans (no case's targets) always loaded.
	public static readonly List<string> PermanentDatabases = new List<string> { "Swans" };
	public static List<CaseDatabase> ARDatabases() => new List<CaseDatabase> { new CaseDatabase { caseNum = 0, databaseName = "Case0" },
		new CaseDatabase { caseNum = 1, databaseName = "Case1" } };

	// ---- alerts ------------------------------------------------------------------------------------
	public static List<AlertDefinition> Alerts() => new List<AlertDefinition> {
		Alert("LoadingAlert", false, "LOADING..."),
		ARHelp("ARHelpAlert", "Point the camera at a printed target.", "TargetHelp", "TechnicalHelp"),
		ARHelp("ARTargetHelpAlert", "Targets are printed in the case file."),
		ARHelp("ARTechnicalHelpAlert", "Allow camera access and use good light."),
		Alert("AchievementUnlockedAlert", true, ""),
		PartialAlert(),
		EpisodeAlert(),
		Alert("OpenBriefcaseAlert", true, StoreButton, "Get the briefcase from the store."),
		Alert("NoteAlert", false, NoteButton, "A note: the client lied."), WebAlert() };

	// The dimmed full-screen rect an alert sits on.
	static void Backdrop(GameObject go)
	{
		var rt = go.AddComponent<RectTransform>();
		rt.anchorMin = Vector2.zero; rt.anchorMax = Vector2.one; rt.sizeDelta = Vector2.zero;
		Panel(rt, new Color(0, 0, 0, 0.8f));
	}

	// A full-screen alert; a generic one has Panel/CloseButton and closes on back.
	static AlertDefinition Alert(string name, bool generic, params string[] texts) => Alert(name, generic, null, texts);
	static AlertDefinition Alert(string name, bool generic, System.Action<GameObject> more, params string[] texts) =>
		generic ? Alert<GenericAlert>(name, more, texts) : Alert<AlertItem>(name, more, texts);
	static AlertDefinition Alert<T>(string name, System.Action<GameObject> more, params string[] texts) where T : AlertItem => new AlertDefinition {
		name = name,
		prefab = Prefab(name, go => {
			Backdrop(go);
			var panel = Rect("Panel", go.transform, 0.1f, 0.35f, 0.9f, 0.65f);
			Panel(panel, Color.white);
			bool generic = typeof(GenericAlert).IsAssignableFrom(typeof(T));
			var item = go.AddComponent<T>();
			for (int i = 0; i < texts.Length; i++)
				item.textComponents.Add(Label(panel, "AlertText" + i, texts[i], 0, 0.6f - 0.3f * i, 1, 0.9f - 0.3f * i));
			if (generic)
			{
				go.AddComponent<Button>();
				UIButton(panel, "CloseButton", "CLOSE", 0.5f, 0.1f, new Vector2(300, 100));
			}
			more?.Invoke(go);
		}) };

	// The briefcase alert's store button (OpenURL opens the page and closes the alert).
	static void StoreButton(GameObject go)
	{
		var b = UIButton(go.transform.Find("Panel"), "StoreButton", "GET IT", 0.5f, 0.45f, new Vector2(300, 100));
		var open = b.gameObject.AddComponent<OpenURL>();
		open.alertParent = go;
		open.url = "https://store.example/briefcase";
		b.onClick.AddPersistentListener(open, "Open");
	}

	// A note that goes by itself after 3 s (AlertDismissTimer) or on OK (DismissOnTap, by the alert's name).
	static void NoteButton(GameObject go)
	{
		go.AddComponent<AlertDismissTimer>().duration = 3;
		UIButton(go.transform, "OkButton", "OK", 0.5f, 0.3f, new Vector2(300, 100)).gameObject.AddComponent<DismissOnTap>();
	}

	// An in-app page: WebviewAlert sizes its Webview ("Page") to the page's rect and loads args[0].
	static AlertDefinition WebAlert() => new AlertDefinition { name = "WebviewAlert", prefab = Prefab("WebviewAlert", go => {
		Backdrop(go);
		go.AddComponent<Button>();
		var panel = Rect("Panel", go.transform, 0.05f, 0.1f, 0.95f, 0.9f);
		UIButton(panel, "CloseButton", "CLOSE", 0.5f, 0.1f, new Vector2(300, 100));
		Set(go.AddComponent<WebviewAlert>(), "webview", Rect("Page", panel, 0, 0.2f, 1, 1).gameObject.AddComponent<Webview>()); }) };

	// The case board's alert, a generic one (CLOSE, back): SwitchCaseOnClick reads the case from "ALERT EPISODE TEXT" and switches to it.
	static AlertDefinition EpisodeAlert() => Alert<GenericAlert>("EpisodeSelectionAlert", go => {
		var box = Rect("Box", go.transform.Find("Panel"), 0, 0, 1, 1);
		Label(box, "ALERT EPISODE TEXT", "Case 1 is waiting: the heiress.", 0, 0.5f, 1, 0.9f);
		UIButton(box, "SwitchButton", "GO", 0.5f, 0.4f, new Vector2(300, 100)).gameObject.AddComponent<SwitchCaseOnClick>(); });

	// AR help: a generic alert with ARHelpAlert; the top one has buttons to its pages, a page goes back to it.
	static AlertDefinition ARHelp(string name, string text, params string[] pages) => Alert<ARHelpAlert>(name, go => {
		var help = go.GetComponent<ARHelpAlert>();
		help.isParent = pages.Length > 0;
		for (int i = 0; i < pages.Length; i++)
			UIButton(go.transform.Find("Panel"), pages[i] + "Button", i == 0 ? "TARGETS" : "TECHNICAL", 0.25f + 0.5f * i, 0.4f, new Vector2(300, 100))
				.onClick.AddPersistentListener(help, i == 0 ? "TargetAlert" : "TechnicalAlert");
	}, text);

	// ---- bundles -----------------------------------------------------------------------------------
	public static void RegisterBundles()
	{
		Engine.RegisterBundle("ep0_global", () => Global(0,
			new[] { Room("archer_nexus", "Archer's Office", true), Room("archer_desk", "The Desk", false),
				Tracked(Thing("lamp", LibraryItemType.Item, true)), Tracked(Thing("photo", LibraryItemType.Item, false)),
				Room("puzzle_hall", "The Back Room", false), Room("gate_room", "The Gate", false), Room("vault_room", "The Vault", false), Room("painting_room", "The Painting", false),
				Thing("gate_key", LibraryItemType.Item, false, 1), Thing("coin", LibraryItemType.Item, false), Thing("medal", LibraryItemType.Item, false), Thing("vault", LibraryItemType.Item, false), Thing("iron", LibraryItemType.Item, false),
				Thing("case_file", LibraryItemType.Item, true), Thing("gate_lock", LibraryItemType.Item, false),
				Room("archer_closet", "The Closet", false), Thing("closet_key", LibraryItemType.Item, false, 2), Thing("closet_note", LibraryItemType.Item, false),
				Room("promo_ar_room", "The Promo", false), Room("intro_ext_est", "Outside", false), Thing("intro_int_est", LibraryItemType.Item, false),
				Thing("promo_rocksglass", LibraryItemType.Item, false), Thing("promo_whiskey", LibraryItemType.Item, false), Thing("briefcase", LibraryItemType.Item, false),
				Thing("archer", LibraryItemType.Item, true), Award("episode0", "Office Hours", "Finish the tutorial.", 0, null),
				new LibraryItem { name = "ach_lamp", displayName = "Bright Idea", type = LibraryItemType.Achievement, maxState = 1, extraText = "Clue {0} of {1}", icon = Sprite.Create("icon_ach_lamp"), keepIconInMemory = true } }));
		Engine.RegisterBundle("ep0_rooms", () => Rooms(0, new[] {
			Msg("enter", "archer_nexus", "Archer's office. The coffee is cold again."),
			Msg("enter", "archer_desk", "The desk. Papers everywhere."),
			Say("desk_cuckoo", "Cuckoo! The clock says Archer is late again."),
			Msg("tap", "lamp", "The lamp has seen better days."),
			Msg("used", "lamp", "Archer won't fix the lamp."),
			Msg("tap", null, "Nothing interesting there."),
			Msg("collect", "photo", "A photo of the client. Keep it."),
			Say("gate_rattle", "The gate rattles. A key falls out of the lock."), Say("gate_key_turns", "The key turns."), Say("gate_reward", "Behind the bars: a coin and a medal.", "gate_opens"),
			Say("gate_opens", "The gate swings open."), Say("use_iron_on_painting", "Let's iron out those wrinkles."), Say("finished_painting_puzzle", "Under the wrinkles: the vault's combination."),
			Msg("tap", "case_file", "The case file. Thick as a brick."),
			Say("tut_a1", "Archer: Find my rocks glass, kid."), Say("tut_c2", "Archer: Now pour me a whiskey."), Say("tut_pour", "You pour a stiff one."),
			Say("tut_d1a", "Archer: Bring me that glass."), Say("tut_d4", "Archer: Look around. Tap things."), Say("nexus_after_tutorial_1", "Archer: Good work. Now get out."),
			Say("safe_locked", "Locked. There must be a key."), Say("safe_try_key", "The key should fit the safe."), Say("closet_open", "The safe swings open."),
			Say("box_note", "A note inside the box."), Say("note_hint", "The note names a bar downtown."),
			Say("tut_d9", "Archer: One more tip: the case board lists new cases."), Say("tut_d10", "Archer: That's the tour. Go solve a case."),
			Msg("enter", "photo", "The client, smiling. Nobody smiles like that."),
			new MessageDef { id = "enter_lamp", action = "enter", context = "lamp", target = "tip_photo", text = "The lamp, up close.", type = MessageType.Monologue },
			new MessageDef { id = "used_photo_lamp", action = "used", context = "photo", target = "lamp", text = "Under the lamp: a name on the back of the photo.", type = MessageType.Monologue },
			Msg("used", null, "That doesn't go there.") },
			Def("archer_nexus", Stage("archer_nexus", null, r => {
				Thing3D(r, "Desk", "archer_desk", new Vector3(-3, -1, 0), true, true);
				CaseBoard(r, new Vector3(0, 3, 0));
				Thing3D(r, "BackDoor", "puzzle_hall", new Vector3(0, 6.5f, 0), true, true);   // to the puzzle rooms (issue 10)
				Tutorial(r);
				Thing3D(r, "TipCard", null, new Vector3(0, -2, 0), false, false);   // tapped: the tip before the sweepstakes
				On(Find(r, "TipCard"), "Tapped", "Message messageId=tut_d9").gameObject.AddComponent<InteractionEventMessenger>();
				Thing3D(r, "Lamp", "lamp", new Vector3(3, 1, 0), false, false); })),
			Def("archer_desk", Stage("archer_desk", "archer_nexus", r => { Thing3D(r, "Photo", "photo", Vector3.zero, true, false); DeskAlerts(r); DeskClock(r); })),
			Def("photo", Stage("photo", "archer_desk", r => Thing3D(r, "PhotoCloseUp", null, Vector3.zero, false, false))),
			Def("archer_closet", Closet()), Def("promo_ar_room", Promo()),
			Def("puzzle_hall", Hall()), Def("gate_room", GateRoom()), Def("vault_room", VaultRoom()), Def("painting_room", PaintingRoom()),
			Def("intro_ext_est", Stage("intro_ext_est", null, r => Thing3D(r, "OfficeDoor", "archer_nexus", Vector3.zero, true, true))),
			Def("archer", Stage("archer", "archer_nexus", r => Thing3D(r, "ArcherPortrait", null, Vector3.zero, false, false))),
			Def("lamp", Stage("lamp", "archer_nexus", r => {   // the lamp close-up: showing it the photo advances an achievement
				Thing3D(r, "LampCloseUp", "lamp", Vector3.zero, false, false);
				On(Find(r, "LampCloseUp"), "UsedWith itemName=photo", "Message messageId=used_photo_lamp", "AdvanceItemState itemName=ach_lamp"); })),
			Def("ach_lamp", null),
			CloseUp("gate_key", "gate_room"), CloseUp("coin", "gate_room"), CloseUp("medal", "gate_room"), CloseUp("gate_lock", "gate_room"), CloseUp("vault", "painting_room"),
			CloseUp("iron", "puzzle_hall"), CloseUp("case_file", "puzzle_hall"), CloseUp("closet_key", "archer_closet"), CloseUp("closet_note", "archer_closet"),
			CloseUp("promo_rocksglass", "archer_nexus"), CloseUp("promo_whiskey", "archer_nexus"), CloseUp("intro_int_est", "archer_nexus"), CloseUp("briefcase", "archer_desk")));
		Engine.RegisterBundle("ep1_global", () => Global(1,
			new[] { Thing("client", LibraryItemType.Item, true), Room("heiress_lobby", "The Lobby", true),   // the lobby last: the case opens on the last default item
				Award("episode1", "Found Her", "Solve the missing heiress.", 0, null) }));
		Engine.RegisterBundle("ep1_rooms", () => Rooms(1, new[] {
			Msg("enter", "heiress_lobby", "The hotel lobby. The heiress was last seen here."),
			Msg("ring", "bell", "Nobody comes to the desk."),
			Talk("client_thanks", "Thank you for listening, detective.", "client_more"), Talk("client_more", "She left with a man in a grey coat.") },
			Def("heiress_lobby", Stage("heiress_lobby", null, r => { Thing3D(r, "Bell", null, new Vector3(0, -2, 0), false, false);
				On(Find(r, "Bell"), "Tapped", "PlaySound name=ring", "WaitForSound", "Message messageId=ring_bell").gameObject.AddComponent<InteractionEventMessenger>();
				// The case file, gone while the lobby is at state 1 (a replay starts it at 0 again): taking it gives the award, or
				// in a replay steps it on, and that change completes case 1.
				Thing3D(r, "CaseFile", "heiress_lobby", new Vector3(3, 1, 0), false, false);
				On(Find(r, "CaseFile"), "RoomStateEnter state=1", "RendererVisibility enabled=0", "EnableCollider enabled=0");
				On(Find(r, "CaseFile"), "Tapped", "?NotHasItem itemName=episode1", "AdvanceItemState itemName=heiress_lobby", "GiveItem itemName=episode1");
				On(Find(r, "CaseFile"), "Tapped", "AdvanceItemState itemName=heiress_lobby", "AdvanceItemState itemName=episode1"); })),
			Def("client", Stage("client", "heiress_lobby", Client))));
	}

	// ---- achievements (issue 9) ----------------------------------------------------------------------
	static LibraryItem Tracked(LibraryItem item) { item.isTrackable = true; return item; }   // counts in its case's pie

	static List<LibraryItem> Awards() => new List<LibraryItem> {
		Award("achievement_allitems", "Collector", "Find every item.", 0, null), Award("first_ar_target", "First Look", "Find a target with the camera.", -1, null),
		Award("ach_swan", "Swan Song", "Find four swans.", 3, "Swan {0} of {1}"), Award("foil_swan", "Foil Swan", "The fourth swan.", -1, null),
		Award("gameover", "Partner", "Solve every case.", 0, null) };

	// maxState 0: a pie from its progress; -1: no pie. The badge is in the library (the page lists it before the rooms load).
	static LibraryItem Award(string name, string title, string text, int maxState, string steps) => new LibraryItem { name = name, displayName = title, description = text,
		type = LibraryItemType.Achievement, caseId = -1, maxState = System.Math.Max(0, maxState), isTrackable = maxState == 0, extraText = steps, icon = Sprite.Create("icon_" + name), keepIconInMemory = true };

	// The partial-achievement alert: PartialAchievementPopup fills its pie from args[0]; CLOSE or a tap anywhere closes it.
	static AlertDefinition PartialAlert() => new AlertDefinition { name = "PartialAchievementUnlockedAlert", prefab = Prefab("PartialAchievementUnlockedAlert", go => {
		Backdrop(go);
		go.AddComponent<Button>();
		go.AddComponent<DismissOnTap>().alertNameOverride = "PartialAchievementUnlockedAlert";
		var panel = Rect("Panel", go.transform, 0.1f, 0.35f, 0.9f, 0.65f);
		Panel(panel, Color.white);
		var item = go.AddComponent<PartialAchievementPopup>();
		for (int i = 0; i < 2; i++) item.textComponents.Add(Label(panel, "AlertText" + i, "", 0, 0.6f - 0.3f * i, 1, 0.9f - 0.3f * i));
		item.imageComponents.Add(Panel(Rect("Badge", panel, 0, 1, 0, 1, new Vector2(160, 160), new Vector2(100, -100)), Color.white, false));
		var pie = Panel(Rect("Pie", panel, 1, 1, 1, 1, new Vector2(160, 160), new Vector2(-100, -100)), Color.white, false);
		pie.type = Image.Type.Filled;
		item.imageComponents.Add(pie);
		Set(item, "pie", pie);
		UIButton(panel, "CloseButton", "CLOSE", 0.5f, 0.1f, new Vector2(300, 100)).gameObject.AddComponent<DismissOnTap>().alertNameOverride = "PartialAchievementUnlockedAlert"; }) };

	static LibraryItem Room(string name, string display, bool isDefault) =>
		new LibraryItem { name = name, displayName = display, type = LibraryItemType.Item, defaultItem = isDefault };

	static LibraryItem Thing(string name, LibraryItemType type, bool isDefault, int invisibleState = StateID.NONE) =>
		new LibraryItem { name = name, displayName = name, type = type, defaultItem = isDefault, invisibleState = invisibleState };

	static MessageDef Msg(string action, string context, string text) =>
		new MessageDef { id = action + "_" + (context ?? "any"), action = action, context = context, text = text, type = MessageType.Monologue };

	// Global bundle (loaded once, at the start): library items, and the achievements and AR content of no case.
	static GameObject Global(int caseId, LibraryItem[] items) => Prefab("ep" + caseId + "_global", go => {
		foreach (var i in items) i.caseId = caseId;
		go.AddComponent<LibraryLoader>().items = new List<LibraryItem>(items);
		if (caseId == 0) go.AddComponent<LibraryLoader>().items = Awards();   // the achievements of no case (issue 9)
		var swans = caseId == 0 ? go.AddComponent<ARContentLoader>() : null;   // four swans of no case (issue 9), loaded in every case, their targets in Swans.xml
		if (swans != null) { swans.caseId = -1; swans.items = System.Array.ConvertAll(new[] { "swan_1", "swan_2", "swan_3", "swan_4" },
			n => new ARContentItem { name = n, targets = new[] { n }, prefab = Prefab(n, p => Thing3D(p.transform, "Swan", null, Vector3.zero, false, false)) }); }
	});

	static RoomPrefabLoader.RoomPrefabDef Def(string item, GameObject prefab) =>
		new RoomPrefabLoader.RoomPrefabDef(item, prefab) { icon = Sprite.Create("icon_" + item) };

	// An item the player can own shows as a room: a bare close-up whose back goes to where it is found.
	static RoomPrefabLoader.RoomPrefabDef CloseUp(string item, string foundIn) => Def(item, Stage(item, foundIn, r => Thing3D(r, "CloseUp", null, Vector3.zero, false, false)));

	// Room bundle (loaded each time its case is set): the case's messages and the speaker icons, the rooms' prefabs and icons,
	// music, sounds and AR content.
	static GameObject Rooms(int caseId, MessageDef[] messages, params RoomPrefabLoader.RoomPrefabDef[] defs) => Prefab("ep" + caseId + "_rooms", go => {
		foreach (var m in messages) m.caseId = caseId;
		go.AddComponent<MessagesLoader>().messages = messages;
		var icon = Obj("ArcherIcon", go.transform).AddComponent<MessageIconLoader>();
		icon.iconName = "Archer";
		icon.icon = Sprite.Create("icon_archer");
		var client = Obj("ClientIcon", go.transform).AddComponent<MessageIconLoader>();
		client.iconName = "Client";
		client.icon = Sprite.Create("icon_client");
		go.AddComponent<RoomPrefabLoader>().defs = new List<RoomPrefabLoader.RoomPrefabDef>(defs);
		var music = go.AddComponent<MusicLoader>();
		music.caseId = caseId;
		music.allTracks = new List<MusicManager.TrackDef> { new MusicManager.TrackDef { name = "room", clip = AudioClip.Create("theme_case" + caseId, 60), caseId = caseId } };
		music.allTracks.Add(new MusicManager.TrackDef { name = "desk", clip = AudioClip.Create("desk_case" + caseId, 60), caseId = caseId });
		var sfx = go.AddComponent<SFXLoader>();
		sfx.caseId = -1;
		sfx.sfxs = new List<SFXDef>();
		foreach (var s in new[] { "got_item", "achievement", "target", "page_turn" })
			sfx.sfxs.Add(new SFXDef { name = s, clips = new[] { AudioClip.Create(s, 0.5f) } });
		foreach (var s in new[] { "safe_tick", "safe_locked" }) sfx.sfxs.Add(new SFXDef { name = s, clips = new[] { AudioClip.Create(s, 0.2f) } });   // the vault dial
		var caseSfx = go.AddComponent<SFXLoader>();   // the case's own sounds, dropped when another case is set
		caseSfx.caseId = caseId;
		caseSfx.sfxs = new List<SFXDef> { new SFXDef { name = "ring", clips = new[] { AudioClip.Create("ring_case" + caseId, 2) }, sfxVolume = 0.5f } };
		var ar = go.AddComponent<ARContentLoader>();
		ar.caseId = caseId;
		ar.prePool = true;
		ar.items = new[] { new ARContentItem { name = "ar_case" + caseId, targets = new[] { "target_case" + caseId, "target_case" + caseId + "b" },
			associatedItem = caseId == 0 ? "photo" : "client", prefab = Prefab("ar_case" + caseId, p => Thing3D(p.transform, "Figure" + caseId, null, Vector3.zero, false, false)) } };
	});

	// A room: its context, camera configuration, music and objects; with a parent room, back goes there.
	static GameObject Stage(string name, string parentRoom, System.Action<Transform> things) => Prefab(name, go => {
		go.AddComponent<ContentWrapper>().name = name;
		Set(go.AddComponent<RoomCameraConfiguration>(), "config", new RoomCameraConfig());
		if (parentRoom != null) go.AddComponent<GoBackToRoom>().parentRoom = parentRoom;
		var music = go.AddComponent<GameEventListener>();   // on entering the room, its music
		music.evt = new GameEventEntry(GameEventType.EnterRoom) { args = new GamePropertyArg[0] };
		var play = new GameActionEntry();
		play.SetTypeName(GameActionType.PlayTrack);
		play.SetArg("name", "room");
		if (name == "archer_desk") play.SetArg("name", "desk");   // the desk has its own track
		music.actions.Add(play);
		things(go.transform);
	});

	// A board whose tap shows EpisodeSelectionAlert (ShowAlertAction's default alert).
	static void CaseBoard(Transform room, Vector3 at)
	{
		var go = Obj("CaseBoard", room, at);
		go.AddComponent<BoxCollider>().size = new Vector3(2, 2, 1);
		go.AddComponent<SpriteRenderer>().sprite = Sprite.Create("caseboard");
		go.AddComponent<InteractionEventMessenger>();
		var show = go.AddComponent<GameEventListener>();
		show.evt = new GameEventEntry(GameEventType.Tapped) { args = new GamePropertyArg[0] };
		show.actions.Add(new GameActionEntry(GameActionType.Alert));
	}

	// A cuckoo clock: a tap swaps its door for the cuckoo (TappedToggleObjects; the Log stops the default tap message), whose
	// Animator plays its default clip on enable; the clip's event calls Trigger("cuckoo") (UnityAnimEventHandler): a Custom event.
	static void DeskClock(Transform r)
	{
		Thing3D(r, "Clock", null, new Vector3(-3, -3, 0), false, false);
		var clock = Find(r, "Clock");
		clock.AddComponent<InteractionEventMessenger>();
		var toggle = clock.AddComponent<TappedToggleObjects>();
		On(clock, "Tapped", "Log message=clock");
		toggle.object1 = Obj("ClockDoor", clock.transform, new Vector3(0, 0, -0.1f));
		toggle.object1.AddComponent<SpriteRenderer>().sprite = Sprite.Create("clock_door");
		var bird = toggle.object2 = Obj("Cuckoo", clock.transform, new Vector3(0, 0, -0.1f));
		bird.AddComponent<SpriteRenderer>().sprite = Sprite.Create("cuckoo");
		var clip = new AnimationClip { name = "cuckoo", length = 1.5f };
		clip.AddEvent(new AnimationEvent { time = 0.5f, functionName = "Trigger", stringParameter = "cuckoo" });
		bird.AddComponent<Animator>().clips.Add(clip);
		bird.AddComponent<UnityAnimEventHandler>();
		On(bird, "Custom name=cuckoo", "Message messageId=desk_cuckoo");
		bird.SetActive(false);
	}

	// The desk's briefcase (ShowDownloadAlert: the store alert) and notepad (ShowAlertAction: a note alert).
	static void DeskAlerts(Transform r)
	{
		Thing3D(r, "Briefcase", "briefcase", new Vector3(3, -3, 0), false, false);
		r.Find("Briefcase").gameObject.AddComponent<ShowDownloadAlert>();
		Thing3D(r, "Notepad", null, new Vector3(-3, 3, 0), false, false);
		r.Find("Notepad").gameObject.AddComponent<InteractionEventMessenger>();
		On(r.Find("Notepad").gameObject, "Tapped", "Alert alert=NoteAlert");
	}

	// A tappable object in a room: collider, blank sprite, Interactable for its item.
	static void Thing3D(Transform room, string objName, string item, Vector3 at, bool collectable, bool goToRoom)
	{
		var go = Obj(objName, room, at);
		go.AddComponent<BoxCollider>().size = new Vector3(2, 2, 1);
		go.AddComponent<SpriteRenderer>().sprite = Sprite.Create(objName.ToLower());
		if (item == null) return;
		var it = go.AddComponent<Interactable>();
		it.itemName = item;
		it.collectable = collectable;
		it.goToRoom = goToRoom;
		it.hideWhenCollected = !goToRoom;
	}

	// ---- rooms of the designer's events (issue 7) -------------------------------------------------
	static MessageDef Say(string id, string text, params string[] chain) =>
		new MessageDef { id = id, action = "say", text = text, type = MessageType.Monologue, chain = chain.Length > 0 ? chain : null };

	// A GameEventListener as the inspector holds it: "Type arg=value ...", conditions start with '?'.
	static GameEventListener On(GameObject go, string evt, params string[] steps)
	{
		var l = go.AddComponent<GameEventListener>();
		l.evt = Args(new GameEventEntry(evt.Split(' ')[0]), evt);
		foreach (var s in steps)
			if (s[0] == '?') l.conditions.Add(Args(new GameConditionEntry(s.Substring(1).Split(' ')[0]), s));
			else l.actions.Add(Args(new GameActionEntry(s.Split(' ')[0]), s));
		return l;
	}

	static T Args<T>(T p, string spec) where T : GameProperty
	{
		p.args = System.Array.ConvertAll(p.args ?? new GamePropertyArg[0], a => new GamePropertyArg(a.name, a.value, a.className));   // own copy, as serialized
		foreach (var kv in spec.Split(' ')[1..]) p.SetArg(kv.Split('=')[0], kv.Split('=')[1]);
		return p;
	}

	static GameObject Find(Transform room, string name) => room.Find(name).gameObject;

	// The office's guide: first entry, help, tutorial steps (glass, whiskey), then random talk; a door to the closet.
	static void Tutorial(Transform r)
	{
		Thing3D(r, "Archer", "archer", new Vector3(-3, 3, 0), false, false);
		On(Find(r, "Archer"), "Tapped", "?HasItemState itemName=promo_rocksglass itemState=1", "?HasItemState itemName=archer_nexus itemState=0",
			"AdvanceItemState itemName=archer_nexus", "Message messageId=tut_d4");
		Find(r, "Archer").AddComponent<Archer_Nexus>();
		On(Find(r, "Archer"), "Custom name=first_entry", "Message messageId=tut_a1");
		Thing3D(r, "Glass", "promo_rocksglass", new Vector3(3, 4, 0), true, false);
		Thing3D(r, "Whiskey", "promo_whiskey", new Vector3(3, -2.5f, 0), false, false);
		On(Find(r, "Whiskey"), "Tapped", "?HasItemState itemName=promo_rocksglass itemState=0", "AdvanceItemState itemName=promo_rocksglass", "Message messageId=tut_pour");
		Thing3D(r, "Closet", "archer_closet", new Vector3(0, -3, 0), false, false);   // a door by actions: the room keeps its state
		On(Find(r, "Closet"), "Tapped", "?NotHasItem itemName=archer_closet", "GiveItem itemName=archer_closet", "GoToRoom roomName=archer_closet");
		On(Find(r, "Closet"), "Tapped", "?HasItem itemName=archer_closet", "GoToRoom roomName=archer_closet");
	}

	// A room of two stages on its state: a locked safe (key, use the key), then an open box (a spine
	// animation with an event, a note) and a poster to the promo room. Its camera keeps the default origin.
	static GameObject Closet() => Prefab("archer_closet", go => {
		var tr = go.AddComponent<TransitionRoom>();
		tr.name = "archer_closet";
		go.AddComponent<InteractionEventMessenger>().itemName = "archer_closet";
		Set(go.AddComponent<RoomCameraConfiguration>(), "config", new RoomCameraConfig { defaultOrigin = true, origin = new Vector3(0, 0, -12) });
		go.AddComponent<GoBackToRoom>().parentRoom = "archer_nexus";
		On(go, "EnterRoom", "PlayTrack name=room");
		On(go, "RoomStateExit state=0", "PlaySound name=page_turn");
		On(go, "RoomStateEnter state=1", "?RoomIsState state=1", "Message messageId=closet_open");
		On(go, "Custom name=open_closet", "AdvanceState");
		Transform shut = Obj("Shut", go.transform).transform, open = Obj("Open", go.transform).transform;
		tr.stages = new[] { shut.gameObject, open.gameObject };
		Thing3D(shut, "Key", "closet_key", new Vector3(2, -2, 0), true, false);
		Thing3D(shut, "Safe", "archer_closet", new Vector3(-2, 1, 0), false, false);
		On(Find(shut, "Safe"), "Tapped", "?NotHasItem itemName=closet_key", "Message messageId=safe_locked");
		On(Find(shut, "Safe"), "Tapped", "?HasItemState itemName=closet_key itemState=0", "Message messageId=safe_try_key",
			"PlaySound name=got_item", "WaitForSound", "AdvanceItemState itemName=closet_key", "Trigger name=open_closet");
		On(Find(shut, "Safe"), "UsedWith itemName=closet_key", "PlaySound name=got_item", "WaitForSound", "AdvanceItemState itemName=closet_key", "Trigger name=open_closet");
		Thing3D(open, "Box", "archer_closet", new Vector3(-2, 1, 0), false, false);
		var box = Find(open, "Box");
		var anims = new Spine.SkeletonData();
		anims.animations.Add(new Spine.Animation("open", 1).AddEvent(0.5f, new Spine.EventData("sparkle")));
		anims.animations.Add(new Spine.Animation("idle", 1));
		var spine = box.AddComponent<Spine.Unity.SkeletonAnimation>();
		spine.skeletonDataAsset = new Spine.Unity.SkeletonDataAsset();
		spine.skeletonDataAsset.skeletonData = anims;
		On(box, "Tapped", "?RoomIsState state=1", "?NotHasItem itemName=closet_note", "?GameIsState state=2", "Fullscreen enabled=1", "PlaySpine animName=open",
			"WaitForSpine", "QueueSpine animName=idle loop=1", "Message messageId=box_note", "WaitForMessage", "GiveItem itemName=closet_note", "Reset", "QueueMessage messageId=note_hint");
		On(box, "Reset", "?HasItem itemName=closet_note", "RendererVisibility enabled=0", "EnableCollider enabled=0");
		On(box, "SpineEvent name=sparkle", "PlaySound name=target", "Log message=sparkle");
		Thing3D(open, "Poster", "promo_ar_room", new Vector3(2, 1, 0), true, true);
	});

	// The promo room: the drawer stays hidden while its state is below 2; the sign raises it and goes back.
	static GameObject Promo() => Stage("promo_ar_room", "archer_closet", r => {
		r.gameObject.AddComponent<ArcherPromoRoom>().roomName = "promo_ar_room";
		Thing3D(r, "PromoSign", "promo_ar_room", Vector3.zero, false, false);
		On(Find(r, "PromoSign"), "Tapped", "Alert alert=OpenBriefcaseAlert", "AdvanceState", "AdvanceState", "SetInvisible itemName=closet_key", "WaitSecs secs=3",
			"GoToRoom roomName=archer_closet");
	});

	// ---- the talking client (issue 8) --------------------------------------------------------------
	static MessageDef Talk(string id, string text, params string[] chain) =>
		new MessageDef { id = id, characterName = "Client", text = text, type = MessageType.Dialogue, chain = chain.Length > 0 ? chain : null };

	// The client in her close-up: a Spine character whose SpineController follows her item's state
	// (gates 0 and 1) and her messages; greets by her state (ConditionalMessage); a tap waves (its
	// event shows a tooltip), nods, then she thanks and her state goes up.
	static void Client(Transform r)
	{
		Thing3D(r, "Client", "client", Vector3.zero, false, false);
		var go = Find(r, "Client");
		var data = new Spine.SkeletonData();
		foreach (var a in new[] { ("idle", 2f), ("talk", 1f), ("mouth", 0.25f), ("idle_glad", 2f), ("nod", 0.5f) })
			data.animations.Add(new Spine.Animation(a.Item1, a.Item2));
		data.animations.Add(new Spine.Animation("wave", 1).AddEvent(0.5f, new Spine.EventData("tip_client") { String = "Notification" }));
		go.AddComponent<Spine.Unity.SkeletonAnimation>().skeletonDataAsset = new Spine.Unity.SkeletonDataAsset { skeletonData = data };
		var spine = go.AddComponent<SpineController>();
		spine.itemName = "client";
		spine.charName = "Client";
		spine.gates = new[] { new SpineController.Gate { idleAnim = "idle", talkAnim = "talk", talkMouthAnim = "mouth" },
			new SpineController.Gate { idleAnim = "idle_glad", talkAnim = "talk", talkMouthAnim = "mouth" } };
		On(go, "Tapped", "PlaySpine animName=wave", "QueueSpine animName=nod loop=0", "WaitForSpine", "AdvanceItemState itemName=client", "Message messageId=client_thanks");
		var greet = r.gameObject.AddComponent<ConditionalMessage>();
		greet.itemName = "client";
		greet.messages = new[] { Talk("client_none", "Who are you?"), Talk("client_0", "My daughter is missing. Please, find her."),
			Talk("client_1", "You came back. Any news?") };
	}

	// ---- puzzles, the case-file book and small room effects (issue 10) ------------------------------
	// The back room: doors to the puzzle rooms, the iron, the book (outlined), a light switch and small effects.
	static GameObject Hall() => Stage("puzzle_hall", "archer_nexus", r => {
		Thing3D(r, "GateDoor", "gate_room", new Vector3(-3.5f, 7, 0), true, true);
		Thing3D(r, "VaultDoor", "vault_room", new Vector3(0, 7, 0), true, true);
		Thing3D(r, "PaintingDoor", "painting_room", new Vector3(3.5f, 7, 0), true, true);
		Thing3D(r, "Iron", "iron", new Vector3(3.5f, -2, 0), true, false);
		Thing3D(r, "Book", "case_file", new Vector3(-3.5f, 4, 0), false, false);
		var book = Find(r, "Book").AddComponent<TapLaunchBookViewer>();
		book.roomName = "puzzle_hall"; book.baseDir = "Books/case_file"; book.pages = new[] { "page1.png", "page2.png", "page3.png" };
		book.texWidth = book.texHeight = 4;
		Find(r, "Book").AddComponent<SpriteOutline>().color = Color.yellow;
		Thing3D(r, "Switch", "switch", new Vector3(0, 4, 0), false, false);
		Thing3D(r, "LightOn", null, new Vector3(0, 1.5f, 0), false, false);
		Thing3D(r, "LightOff", null, new Vector3(0, 1.5f, 0), false, false);
		var toggle = Find(r, "Switch").AddComponent<TappedToggleObjects>();
		toggle.object1 = Find(r, "LightOn"); toggle.object2 = Find(r, "LightOff");
		Thing3D(r, "Candle", null, new Vector3(3.5f, 4, 0), false, false);
		Find(r, "Candle").AddComponent<Flicker>();
		Thing3D(r, "Frog", null, new Vector3(-3.5f, 1.5f, 0), false, false);
		Find(r, "Frog").AddComponent<SELVARIA.Proto.BounceOnAR>();
		Thing3D(r, "Dancer", null, new Vector3(3.5f, 1.5f, 0), false, false);
		var dance = new Spine.SkeletonData();
		dance.animations.Add(new Spine.Animation("dance", 2));
		var skel = Find(r, "Dancer").AddComponent<Spine.Unity.SkeletonAnimation>();
		skel.skeletonDataAsset = new Spine.Unity.SkeletonDataAsset { skeletonData = dance };
		skel.loop = true;
		Find(r, "Dancer").AddComponent<ResetSpine>();
		Thing3D(r, "Tadpole", null, new Vector3(-3.5f, -2, 0), false, false);
		var body = Find(r, "Tadpole").AddComponent<Rigidbody>();
		body.useGravity = false; body.drag = 3; body.angularDrag = 3;
		Find(r, "Tadpole").AddComponent<TadpoleController>();
	});

	// The gate: tap it (a key falls out), give it the key (a coin and a medal, a tooltip), then it opens by itself back to the hall.
	static GameObject GateRoom() => Stage("gate_room", "puzzle_hall", r => {
		Thing3D(r, "Gate", "gate", new Vector3(0, 2, 0), false, false);
		var gp = Find(r, "Gate").AddComponent<GatePuzzle>();
		gp.itemName = "gate_lock";   // not the room item: the collectable door resets that to 0 on every visit
		gp.gates = new[] {
			new GatePuzzle.Gate { gateType = GatePuzzle.GateType.Tap, exitMessage = "gate_rattle", actionGiveItem = "gate_key" },
			new GatePuzzle.Gate { gateType = GatePuzzle.GateType.GiveItem, condGiveItem = "gate_key", giveItemDestroy = true, exitMessage = "gate_key_turns",
				actionGiveItem = "coin,medal:2", actionMessage = "gate_reward", actionNotification = "tip_gate" },
			new GatePuzzle.Gate { gateType = GatePuzzle.GateType.Auto, actionGoToRoom = "puzzle_hall" },   // holds for the reward and its chained "gate_opens"
			new GatePuzzle.Gate { gateType = GatePuzzle.GateType.Stop } };
	});

	// The vault: its dial (own touch layer, reached while the closed camera turns room touches off), points
	// around the dial to drag between, and the strongbox behind it.
	static GameObject VaultRoom() => Stage("vault_room", "puzzle_hall", r => {
		var dial = Obj("Dial", r);
		dial.AddComponent<BoxCollider>().size = new Vector3(4, 4, 1);
		dial.AddComponent<SpriteRenderer>().sprite = Sprite.Create("dial");
		dial.AddComponent<Rigidbody>().useGravity = false;
		dial.AddComponent<TouchScript.Gestures.PinnedTransformGesture>();
		dial.AddComponent<TouchScript.Gestures.TapGesture>();
		dial.AddComponent<SELVARIA.Proto.AG801_Vault_SpinnerController>().dialDivisions = 40;
		dial.AddComponent<TouchScript.Layers.CameraLayer>();
		Obj("DialN", r, new Vector3(0, 1.5f, -1)); Obj("DialE", r, new Vector3(1.5f, 0, -1));
		Thing3D(r, "Strongbox", null, new Vector3(0, 0, 2), false, false);
		var vault = r.gameObject.AddComponent<SELVARIA.Proto.AG801_VaultRoom>();
		vault.puzzleStage = dial;
		vault.configClosed = new RoomCameraConfig { enableTouches = false, origin = new Vector3(0, 0, -10) };
		vault.configOpen = new RoomCameraConfig();
	});

	// The wrinkled painting: use the iron on its frame, drag the eraser over it (points at its corners); the
	// rewards open the vault and give the medal.
	static GameObject PaintingRoom() => Stage("painting_room", "puzzle_hall", r => {
		Set(r.GetComponent<RoomCameraConfiguration>(), "config", new RoomCameraConfig { isOrthographic = true, panEnabled = false, zoomEnabled = false });
		var painting = Obj("Painting", r, new Vector3(0, 1, 0));
		painting.transform.localScale = new Vector3(6, 6, 1);
		painting.AddComponent<SpriteRenderer>();
		painting.AddComponent<MeshCollider>();
		Thing3D(r, "Frame", "painting_room", new Vector3(0, 1, -0.2f), false, false);
		Find(r, "Frame").GetComponent<BoxCollider>().size = new Vector3(6, 6, 0.1f);
		Find(r, "Frame").AddComponent<SELVARIA.Proto.PaintingStartEvent>();
		Thing3D(r, "Eraser", null, Vector3.zero, false, false);
		var drag = Find(r, "Eraser").AddComponent<DragObject>();
		drag.gameObjectToDrag = Find(r, "Eraser");
		drag.minX = -3; drag.maxX = 3; drag.minY = -2; drag.maxY = 4;
		foreach (var (n, x, y) in new[] { ("NW", -2.5f, 3.5f), ("NE", 2.5f, 3.5f), ("SE", 2.5f, -1.5f), ("SW", -2.5f, -1.5f) }) Obj(n, r, new Vector3(x, y, -1));
		var iron = r.gameObject.AddComponent<SELVARIA.Proto.AG803_Iron_Painting>();
		Set(iron, "wrinkledPaintingSprite", Sprite.Create("wrinkled_painting", 256, 256));
		iron.wrinkledPainting = painting; iron.eraserObj = Find(r, "Eraser"); iron.usedWithColliderObj = Find(r, "Frame");
		iron.rewards.Add(new SELVARIA.Proto.AG803_Iron_Painting.PaintingReward { reawrdName = "vault", rewardState = 1 });
		iron.rewards.Add(new SELVARIA.Proto.AG803_Iron_Painting.PaintingReward { reawrdName = "medal", rewardState = 1 });
	});
}
