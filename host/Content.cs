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

	// Vuforia target databases (StreamingAssets/QCAR): case 0's is always loaded, others with their case.
	public static readonly List<string> PermanentDatabases = new List<string> { "Case0" };
	public static List<CaseDatabase> ARDatabases() => new List<CaseDatabase> { new CaseDatabase { caseNum = 1, databaseName = "Case1" } };

	// ---- alerts ------------------------------------------------------------------------------------
	public static List<AlertDefinition> Alerts() => new List<AlertDefinition> {
		Alert("LoadingAlert", false, "LOADING..."),
		Alert("ARHelpAlert", true, "Point the camera at a printed target."),
		Alert("AchievementUnlockedAlert", true, ""),
		Alert("PartialAchievementUnlockedAlert", true, "", ""),
		Alert("OpenBriefcaseAlert", true, "Get the briefcase from the store.") };

	// A full-screen alert; a generic one has Panel/CloseButton and closes on back.
	static AlertDefinition Alert(string name, bool generic, params string[] texts) => new AlertDefinition {
		name = name,
		prefab = Prefab(name, go => {
			var rt = go.AddComponent<RectTransform>();
			rt.anchorMin = Vector2.zero; rt.anchorMax = Vector2.one; rt.sizeDelta = Vector2.zero;
			Panel(rt, new Color(0, 0, 0, 0.8f));
			var panel = Rect("Panel", go.transform, 0.1f, 0.35f, 0.9f, 0.65f);
			Panel(panel, Color.white);
			var item = generic ? go.AddComponent<GenericAlert>() : go.AddComponent<AlertItem>();
			for (int i = 0; i < texts.Length; i++)
				item.textComponents.Add(Label(panel, "AlertText" + i, texts[i], 0, 0.6f - 0.3f * i, 1, 0.9f - 0.3f * i));
			if (generic)
			{
				go.AddComponent<Button>();
				UIButton(panel, "CloseButton", "CLOSE", 0.5f, 0.1f, new Vector2(300, 100));
			}
		}) };

	// ---- bundles -----------------------------------------------------------------------------------
	public static void RegisterBundles()
	{
		Engine.RegisterBundle("ep0_global", Global(0,
			new[] { Room("archer_nexus", "Archer's Office", true), Room("archer_desk", "The Desk", false),
				Thing("lamp", LibraryItemType.Item, true), Thing("photo", LibraryItemType.Item, false),
				Thing("archer", LibraryItemType.Actor, true), Thing("episode0", LibraryItemType.Achievement, false) },
			Msg("enter", "archer_nexus", "Archer's office. The coffee is cold again."),
			Msg("enter", "archer_desk", "The desk. Papers everywhere."),
			Msg("tap", "lamp", "The lamp has seen better days."),
			Msg("used", "lamp", "Archer won't fix the lamp."),
			Msg("tap", null, "Nothing interesting there."),
			Msg("collect", "photo", "A photo of the client. Keep it."),
			Msg("enter", "photo", "The client, smiling. Nobody smiles like that.")));
		Engine.RegisterBundle("ep0_rooms", Rooms(0,
			Def("archer_nexus", Stage("archer_nexus", null, r => {
				Thing3D(r, "Desk", "archer_desk", new Vector3(-3, -1, 0), true, true);
				Thing3D(r, "Lamp", "lamp", new Vector3(3, 1, 0), false, false); })),
			Def("archer_desk", Stage("archer_desk", "archer_nexus", r => Thing3D(r, "Photo", "photo", Vector3.zero, true, false))),
			Def("photo", Stage("photo", "archer_desk", r => Thing3D(r, "PhotoCloseUp", null, Vector3.zero, false, false))),
			Def("archer", null)));
		Engine.RegisterBundle("ep1_global", Global(1,
			new[] { Room("heiress_lobby", "The Lobby", true), Thing("client", LibraryItemType.Actor, true),
				Thing("episode1", LibraryItemType.Achievement, false) },
			Msg("enter", "heiress_lobby", "The hotel lobby. The heiress was last seen here.")));
		Engine.RegisterBundle("ep1_rooms", Rooms(1,
			Def("heiress_lobby", Stage("heiress_lobby", null, r => Thing3D(r, "Bell", null, new Vector3(0, -2, 0), false, false))),
			Def("client", null)));
	}

	static LibraryItem Room(string name, string display, bool isDefault) =>
		new LibraryItem { name = name, displayName = display, type = LibraryItemType.Item, defaultItem = isDefault };

	static LibraryItem Thing(string name, LibraryItemType type, bool isDefault) =>
		new LibraryItem { name = name, displayName = name, type = type, defaultItem = isDefault };

	static MessageDef Msg(string action, string context, string text) =>
		new MessageDef { id = action + "_" + (context ?? "any"), action = action, context = context, text = text, type = MessageType.Monologue };

	// Global bundle: library items, messages and the speaker icons.
	static GameObject Global(int caseId, LibraryItem[] items, params MessageDef[] messages) => Prefab("ep" + caseId + "_global", go => {
		foreach (var i in items) i.caseId = caseId;
		foreach (var m in messages) m.caseId = caseId;
		go.AddComponent<LibraryLoader>().items = new List<LibraryItem>(items);
		go.AddComponent<MessagesLoader>().messages = messages;
		var icon = Obj("ArcherIcon", go.transform).AddComponent<MessageIconLoader>();
		icon.iconName = "Archer";
		icon.icon = Sprite.Create("icon_archer");
	});

	static RoomPrefabLoader.RoomPrefabDef Def(string item, GameObject prefab) =>
		new RoomPrefabLoader.RoomPrefabDef(item, prefab) { icon = Sprite.Create("icon_" + item) };

	// Room bundle: the rooms' prefabs and icons, music, sounds and AR content.
	static GameObject Rooms(int caseId, params RoomPrefabLoader.RoomPrefabDef[] defs) => Prefab("ep" + caseId + "_rooms", go => {
		go.AddComponent<RoomPrefabLoader>().defs = new List<RoomPrefabLoader.RoomPrefabDef>(defs);
		var music = go.AddComponent<MusicLoader>();
		music.caseId = caseId;
		music.allTracks = new List<MusicManager.TrackDef> { new MusicManager.TrackDef { name = "room", clip = AudioClip.Create("theme_case" + caseId, 60), caseId = caseId } };
		var sfx = go.AddComponent<SFXLoader>();
		sfx.caseId = -1;
		sfx.sfxs = new List<SFXDef>();
		foreach (var s in new[] { "got_item", "achievement", "target", "page_turn" })
			sfx.sfxs.Add(new SFXDef { name = s, clips = new[] { AudioClip.Create(s, 0.5f) } });
		var ar = go.AddComponent<ARContentLoader>();
		ar.caseId = caseId;
		ar.items = new[] { new ARContentItem { name = "ar_case" + caseId, targets = new[] { "target_case" + caseId },
			associatedItem = caseId == 0 ? "photo" : "client", prefab = Prefab("ar_case" + caseId, p => Thing3D(p.transform, "Figure", null, Vector3.zero, false, false)) } };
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
		music.actions.Add(play);
		things(go.transform);
	});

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
}
