/*
 * Tracks the player's owned items, achievements and variables as PlayerDatum records in a static
 * list that mirrors the database, and drives case (episode) progress from them. Adding or updating
 * a record goes through AddItem and UpdateItem, which fire the change delegates unless silent and
 * then save the record. The static constructor loads saved records and wires handlers, so item
 * changes can complete a case and added items become the last item. SetCase loads default items on
 * a first visit and persists the current episode. OnStateRoomOpenRoom picks which item's room to
 * show when the game enters the Room state.
 */
using System;
using System.Collections.Generic;

namespace SELVARIA
{
	/// <summary>
	/// Per-player record for one library item: its name, a progress state and a bit set of
	/// PlayerFlagType flags, with case and type cached at construction.
	/// </summary>
	public class PlayerDatum {
		public string		name = null;

		// State of the item (integers user assigns in sequence for logic
		public int state = 0;
		
		// Extra bit flags
		public int flags = 0;

		// Constructor copies double data from LibraryItem
		// (For convenience)
		public PlayerDatum(string itemName, int itemState = 0, int flags = 0,
		                   int caseId = -1, LibraryItemType itemType = LibraryItemType.Item) {
			// Case and type come straight from the caller, so no library lookup happens here;
			// AddItem(string) passes the library's values.
			name = itemName;
			state = itemState;
			this.flags = flags;
			_caseId = caseId;
			_itemType = itemType;
		}

		/// <summary>
		/// A call with exactly three arguments resolves to this overload rather than the
		/// five-parameter one, since it needs no default values filled in; it reads case and type
		/// from the library and throws UnityException if the name is unknown.
		/// </summary>
		public PlayerDatum(string itemName, int itemState = 0, int flags = 0) {
			name = itemName;
			state = itemState;
			this.flags = flags;
			// name must already be assigned, because def looks the item up by name.
			var item = def;
			if (item == null)
			{
				throw new UnityEngine.UnityException(string.Format("Cannot construct PlayerDatum for item '{0}' because it does not exist in the library.", itemName));
			}
			_caseId = item.caseId;
			_itemType = item.type;
		}

		/// <summary>
		/// Cached at construction; GetCaseItems and ResetCase read def.caseId from the library
		/// instead.
		/// </summary>
		int _caseId;

		public int caseId
		{
			get
			{
				return _caseId;
			}
		}
		
		// Convenience - surface library item type
		LibraryItemType _itemType;

		public LibraryItemType itemType
		{
			get
			{
				return _itemType;				
			}
		}

		// And developer defined static data
		public LibraryItem def
		{
			get
			{
				// Looks the item up on every access, so this is null once the library lacks the
				// name; GetCaseItems and ItemIsViewable check for that.
				return Library.GetItem(name);
			}
		}

		public void AdvanceState()
		{
			// Goes through UpdateItem, so the change delegates fire and the new state is saved;
			// e.g. state 2 becomes 3.
			PlayerManager.UpdateItem(this, state+1);
		}
		
		public bool IsAchUnlocked()
		{
			// A maxState of zero or less counts as unlocked at any state; otherwise the state must
			// reach it, e.g. maxState 3 unlocks at state 3 but not at 2.
			return def.maxState <= 0 || state >= def.maxState;
		}
	}

	public static class PlayerManager {
		/// <summary>
		/// In-memory copy of the saved records; AddItem(PlayerDatum) replaces any entry with the
		/// same name, so lookups by name find a single record.
		/// </summary>
		public static readonly List<PlayerDatum> items;

		// "State" is a single per case var, unlike OLD case system where case
		// info was spread out, and there were 100 independent user-definable
		// globals!?
		public static readonly Dictionary<string, int> states;

		//
		// Private vars - accessed by static class methods
		//

		// contextual shit, use me!
		public static PlayerDatum lastItem;
		/// <summary>
		/// Set by SetLastItem for achievements instead of lastItem and, unlike lastItem, not
		/// written to the database.
		/// </summary>
		public static PlayerDatum lastAchievement;

		/// <summary>
		/// Cleared on every state transition and set through SetContext.
		/// </summary>
		public static string currentContext;
		
		/// <summary>
		/// -1 means no case yet; OnStateTransition then moves to case 0.
		/// </summary>
		static int _currentCase = -1;
		public static int currentCase {
			get {
				return _currentCase;
			}
		}

		//
		// Delegates
		//
		public delegate void OnCaseChanged(int caseId);
		/// <summary>
		/// Fired by SetCase unless silent; CheckCaseComplete changes the case without firing it.
		/// </summary>
		public static OnCaseChanged onCaseChanged;
		
		public delegate void OnCaseComplete(int caseId);
		public static OnCaseComplete onCaseComplete;

		public delegate void OnItemAdded(string itemName);
		/// <summary>
		/// Fired only for Item-type records added through AddItem(PlayerDatum); the static
		/// constructor subscribes SetLastItem to it.
		/// </summary>
		public static OnItemAdded onItemAdded;

		public delegate void OnAchievement(string itemName);
		public static OnAchievement onAchievement;

		public delegate void OnItemChangedFromTo(string itemName, int prevState, int newState);
		public static OnItemChangedFromTo onItemChangedFromTo;

		public delegate void OnItemChanged(string itemName, int state);
		/// <summary>
		/// Fired on both add and update; CheckCaseComplete is subscribed, so every item change is
		/// checked for an episode name.
		/// </summary>
		public static OnItemChanged onItemChanged;

		public delegate void OnItemFlagSet(string itemName, PlayerFlagType flag);
		public static OnItemFlagSet onItemFlagSet;
		
		/// <summary>
		/// Runs once before the class is first used: the list is created before LoadFromDatabase
		/// fills it, then the handlers are attached to this class's and GameManager's delegates.
		/// </summary>
		static PlayerManager() {
			Logger.LogStaticInit("PlayerManager");
			Logger.LogPlayer("Initializing player.");
			
			items = new List<PlayerDatum>();
			LoadFromDatabase();
			
			onAchievement += OnAchievementUnlocked;
			
			GameManager.onLibraryUpdated += CheckDefaultItem;
			GameManager.onStateTransition += OnStateTransition;
			onItemAdded += SetLastItem;
			GameManager.onRoomChanged += SetLastItem;
			GameManager.onRoomTransition += AutoAddItem;
			
			onItemChanged += CheckCaseComplete;

			GameManager.onStateChanged += OnStateRoomOpenRoom;
		}
		
		static void OnAchievementUnlocked(string itemName) {
			Logger.Log("Achievement {0} unlocked!", itemName);
		}
		
		//
		// ------------------
		// Context, CaseTransitions, etc
		// ------------------
		//
		
		static void OnStateTransition() {
			// Reset on each state transition so a context from the previous state does not carry
			// over.
			currentContext = null;

			// Handle brand-new games
			if (_currentCase < 0) {
				// Not silent, so onCaseChanged listeners see the first case.
				SetCase(0, false);
			}
		}
		
		public static void SetContext(string context) {
			currentContext = context;
			// Unlike OnStateTransition, this also notifies GameManager.onContextChanged when a
			// handler is attached.
			if (GameManager.onContextChanged != null) {
				GameManager.onContextChanged(context);
			}
		}
		
		public static string EpisodeItemFromCase(int caseId) {
			// Inverse of CaseFromEpisodeItem, e.g. 4 gives "episode4".
			return string.Format("episode{0}", caseId);
		}
		
		public static int CaseFromEpisodeItem(string itemName) {
			// Splits on every occurrence of the text, so "episode3" gives parts "" and "3" and
			// returns 3, while a name without it gives one part and -1.
			var parts = itemName.Split(new string[] { "episode" }, StringSplitOptions.None);
			if (parts.Length < 2) {
				return -1;
			}
			
			var caseString = parts[1];
			int id;
			try
			{
			// Non-numeric text after the first occurrence, as in "episodeX", lands in the catch
			// and returns -1.
			id = int.Parse(caseString);
			}
			catch (Exception)
			{
				return (-1);
			}
			return id;
		}

		public static void SetCase(int caseId, bool silent = false) {
			
			Logger.LogHeaderChannel("Player", "Setting case from {0} to {1}", _currentCase, caseId);

			// Returns before the lock or the database are touched when the case is unchanged.
			if (caseId == _currentCase) {
				Logger.LogPlayerWarning(
					"Cannot set case to {0}, already on case {0}", caseId,
					caseId);
				return;
			}

			// Throwaway GameObject that serves as the owner for acquiring and releasing
			// GameManager.AssetLock around the switch; it is destroyed at the end.
			UnityEngine.GameObject go = new UnityEngine.GameObject("PlayerManager");
			
			GameManager.AssetLock.Acquire(go);

			// Set before LoadDefaults and the delegate, so they see the new case.
			_currentCase = caseId;

			// A first visit is decided by the intro_episode_ key; LoadDefaults adds records to the
			// list only, without events or saving.
			if (!HasStartedCase(caseId)) {
				Logger.LogPlayer("Player has not yet started case {0}, giving default items.", caseId);
				LoadDefaults(caseId);
			}
			else {
				Logger.LogPlayer("Player has already started case {0}.", caseId);
			}

			// Drops a last item belonging to another case so OnStateRoomOpenRoom picks a room from
			// this one.
			if (lastItem != null && lastItem.def != null && lastItem.def.caseId != caseId)
			{
				Logger.LogPlayer("Last item was from a different case: {0}", lastItem.name);
				lastItem = null;
			}

			// silent suppresses only this notification; the episode key is still written.
			if (onCaseChanged != null && !silent) {
				Logger.LogHeaderChannel("Player", "Firing OnCaseChanged for {0}", caseId);
				onCaseChanged(caseId);
				Logger.LogPlayer("After firing onCaseChanged delegate");
			}
			
			// Write current episode to the db
			DB.DataService.SetKeyVal( "currentEpisode", caseId.ToString() );

			GameManager.AssetLock.Release(go);
			UnityEngine.Object.DestroyImmediate(go);
		}
		
		public static void ResetCase(int caseId) {
			Logger.LogPlayer("Clearing items for case {0}", caseId);

			// Remove all items associated with the "caseId"
			for (int i = items.Count - 1; i >= 0; --i)
			{
				// Walks backwards because RemoveItem takes entries out of the list during the
				// loop; achievements are kept across a reset.
				var item = items[i];
				if (item.def != null && item.itemType != LibraryItemType.Achievement
				    && item.def.caseId == caseId)
				{
					Logger.LogPlayer("Removing item {0}", item.name);
					RemoveItem(item);
				}
			}

			// Clearing the started flag lets a later SetCase treat the case as new.
			SetStartedCase(caseId, false);
			LoadDefaults(caseId);
			// Saved too: a replay is marked started and then never given its defaults again.
			items.FindAll(i => i.def != null && i.def.defaultItem && i.def.caseId == caseId).ForEach(DB.DataService.SetPlayerDatum);
			lastItem = null;
		}

		static void CheckDefaultItem(LibraryItem newItem) {
			// Runs on each library update; a default item is added, with events, only if its case
			// has not been started and the player lacks it.
			if (!HasStartedCase( newItem.caseId ) && !HasItem(newItem.name)) {
				if (newItem.defaultItem)
				{
					Logger.LogPlayer("Adding default item for {0}: {1}", newItem.caseId, newItem.name);
					AddItem(newItem);
				}
			}
		}

		public static void AddAllItems() {
			var all = Library.GetAll();
			foreach (var def in all) {
				// Only Item-type entries; AddItem(string) with state 0 also sets an owned item at
				// a nonzero state back to 0.
				if (def.type == LibraryItemType.Item) {
					AddItem(def.name);
				}
			}
		}
		
		public static PlayerDatum[] GetAllItems() {
			return items.ToArray();
		}
		
		public static void ClearItems() {
			// Clears memory only; nothing here removes stored records or keys, and _currentCase
			// returns to -1 so the next state transition sets case 0.
			items.Clear();
			lastItem = null;
			lastAchievement = null;
			currentContext = string.Empty;
			_currentCase = -1;
		}

		public static PlayerDatum AddItem(LibraryItem itemData, int state = 0) {
			string itemName = itemData.name;
			
			return AddItem(itemName, state, false);
		}

		public static void RemoveItem(PlayerDatum item) {
			Logger.LogPlayer("Removing item from player: {0}", item.name);
			// Deletes the stored record before dropping the list entry; no delegate fires.
			DB.DataService.RemovePlayerDatum(item);
			items.Remove(item);
			Logger.LogPlayer("Removed item from player: {0}", item.name);
		}
		
		public static void RemoveItem(string itemName) {
			var item = GetItem(itemName);
			if (item == null) {
				Logger.LogPlayerWarning("Cannot remove item {0}, player does not have it.", itemName);
				return;
			}
			
			RemoveItem(item);
		}
		
		public static PlayerDatum SetVar(string varName, int state = 0) {
			return AddItem(varName, state, false);
		}

		public static PlayerDatum AddAchievement(string itemName, int state = 0)
		{
			// Same path as AddItem(string), so an existing achievement is updated rather than
			// duplicated.
			return AddItem(itemName, state, false);
		}

		public static PlayerDatum AddItem(PlayerDatum item, bool silent = false) {
			var existing = GetItem(item.name);
			// The replaced entry is removed silently and the new record takes its place at the end
			// of the list.
			if (existing != null) {
				Logger.LogWarning("Item {0} already existed, removing it first.", existing);
				items.Remove(existing);
			}
			
			items.Add(item);
			Logger.LogPlayer("Added new item " + item.name);

			// With silent set, only the delegates are skipped; the record is still saved below.
			if (!silent) {
				if (onItemChanged != null) {
					onItemChanged(item.name, item.state);
				}

				if (item.itemType == LibraryItemType.Item) {
					if (onItemAdded != null) {
						onItemAdded(item.name);
					}
				}
				else if (item.itemType == LibraryItemType.Achievement) {
					// An achievement added below its maxState is stored but fires no unlock.
					if (onAchievement != null && item.IsAchUnlocked()) {
						onAchievement(item.name);
					}
				}
			}

			DB.DataService.SetPlayerDatum(item);

			return item;
		}
		
		public static PlayerDatum AddItem(string itemName, int state = 0, bool silent = false) {
			
			Logger.LogPlayer(
				string.Format("Attempting to add item '{0}' of state '{1}'",
					              itemName, state));

			// If the player already has this item, update it
			var item = GetItem(itemName);
			if (item != null) {
				// Same state: nothing changes, nothing is saved, and the existing record is
				// returned.
				if (item.state != state) {     // don't let it update to the same value
					UpdateItem(item, state, silent);
				}
				else {
					Logger.LogCoreWarning(
						string.Format("Player already has item '{0}' of state '{1}'",
							              itemName, state));
				}
				return item;
			}

			// Otherwise slog through creating a player datum
			var libItem = Library.GetItem(itemName);
			// Unknown names throw instead of creating a record.
			if (libItem == null) {
				throw new UnityEngine.UnityException(
					string.Format("Item '{0}' is unknown at this time and cannot be loaded.",
						              itemName));
			}

			// Uses the five-argument constructor with the library's case and type, so no second
			// lookup happens.
			item = new PlayerDatum(
				itemName,
				state,
				0,
				libItem.caseId,
				libItem.type);

			AddItem(item, silent);
			return item;
		}
		
		/// <summary>
		/// Assigns the state even when equal to the old one, which AddItem(string) avoids;
		/// onItemAdded is never fired from here.
		/// </summary>
		public static void UpdateItem(PlayerDatum item, int state, bool silent = false) {
			int prev = item.state;
			Logger.LogPlayer(
				"Changed state of existing item '{0}' from {1} to {2} ",
				item.name, item.state, state);
			item.state = state;
			
			if (!silent) {
				if (onItemChangedFromTo != null) {
					// Receives the state captured before the assignment, e.g. 1 then 2.
					onItemChangedFromTo(item.name, prev, item.state);
				}

				if (onItemChanged != null) {
					onItemChanged(item.name, state);
				}

				if (item.itemType == LibraryItemType.Achievement) {
					if (onAchievement != null && item.IsAchUnlocked()) {
						onAchievement(item.name);
					}
				}
			}

			DB.DataService.SetPlayerDatum(item);
		}

		public static PlayerDatum GetItem(string itemName) {
			// Linear search; returns the first record whose name matches exactly (case-sensitive),
			// or null.
			foreach (var item in items) {
				if (item.name == itemName) {
					return item;
				}
			}
			
			return null;
		}
		
		/// <summary>
		/// Check if player has an inventory item by the name "itemName"
		/// </summary>
		public static bool HasItem(string itemName) {
			var item = GetItem(itemName);
			return item != null;
		}

		/// <summary>
		/// Check if player has an inventory item by the name "itemName" and at state "state"
		/// </summary>
		public static bool HasItem(string itemName, int state) {
			var item = GetItem(itemName);

			return item != null && item.state == state;
		}
		
		public static string[] getItemNames() {
			var strings = new string[items.Count];
			
			for (int i = 0; i < items.Count; ++i) {
				strings[i] = items[i].name;
			}
			return strings;
		}
		
		//
		// DATABASE
		//
		static void LoadFromDatabase() {
			// The local variable hides the static field, hence PlayerManager.items below; loaded
			// records are appended without a check for duplicate names.
			var items = DB.DataService.GetPlayerDatums();
			foreach (PlayerDatum loadedItem in items) {
				Logger.LogPlayer(loadedItem.name);
				PlayerManager.items.Add( loadedItem );
			}
		}
		
		// Load default items for the given case from the Library
		public static void LoadDefaults(int caseId)
		{
			// This local also hides the static field; defaults the player already owns are
			// skipped.
			var items = Library.GetAll();
			
			foreach(var item in items)
			{
				if (item.caseId == caseId && item.defaultItem)
				{
					Logger.LogPlayer("Adding default item for {0}: {1}", item.caseId, item.name);
					// The three-argument call resolves to the constructor that reads case and type
					// from the library.
					if (!HasItem(item.name))
						PlayerManager.items.Add( new PlayerDatum( item.name, 0, 0 ) );
				}
			}
		}
		
		public static void SetLastItemState(string itemName, int state) {
			SetLastItem(itemName);
		}

		public static string GetLastItem() {
			// Reads the name persisted by SetLastItem; an empty value becomes null.
			string last = DB.DataService.GetKeyVal("lastItem");
			if (string.IsNullOrEmpty(last)) {
				return null;
			}
			
			return last;
		}

		public static void SetLastItem(string itemName) {
			
			// Also receives every room change and every added item through the delegates wired in
			// the static constructor.
			if (string.IsNullOrEmpty(itemName)) {
				return;
			}
			
			if (!HasItem(itemName)) {
				Logger.LogPlayerWarning("Cannot set last item to {0}, player does not have it.", itemName);
				return;
			}

			var item = GetItem(itemName);
			var libItem = Library.GetItem(itemName);

			if (libItem == null) {
				Logger.LogError("Unknown item: {0}", itemName);
				return;
			}			

			// Example: invisibleState 2 with item state 2 is rejected; an invisibleState of 0 or
			// less never blocks.
			if (libItem.invisibleState > 0 && item.state == libItem.invisibleState) {
				Logger.Log("Can't set last item to {0}: its state is invisible.", itemName);
				return;
			}
			
			// Achievements go to lastAchievement and are not persisted.
			if (libItem == null || libItem.type != LibraryItemType.Achievement) {
				Logger.LogHeaderChannel("Player", "Changing last item from {0} to {1}", lastItem != null ? lastItem.name : "null", item.name);
				
				lastItem = item;
				
				DB.DataService.SetKeyVal("lastItem", itemName);
			}
			else {
				lastAchievement = item;
			}
		}

		// Ensure item events (ex. setting to a room) can only occur for an item
		// that exists
		public static void AutoAddItem(string itemName) {
			// Subscribed to room transitions; the new record has state 0 and fires the usual add
			// delegates.
			if (!HasItem(itemName)) {
				Logger.LogPlayerWarning("Room was changed to {0}, and player did not have that item.  Item added automatically.", itemName);
				AddItem(itemName);
			}
		}
		
		/// <summary>
		/// Gets the first visible item with a prefab from the case specified.
		/// </summary>
		/// <returns>The best item for case.</returns>
		public static PlayerDatum GetBestItemForCase(int caseId) {
			LibraryItem libItem;
			PlayerDatum best = null;

			// List order decides: the first matching record wins.
			foreach (var p in items) {
				Logger.LogPlayer("Looking for best item for case {0}: {1}?", caseId, p.name);

				libItem = Library.GetItem(p.name);
				
				if (
					libItem != null && libItem.caseId == caseId 
					&& libItem.prefab != null
					) {
					// StateID.NONE means the item has no invisible state.
					if (libItem.invisibleState == StateID.NONE || p.state != libItem.invisibleState) {
						best = p;
						Logger.LogPlayer(
							"Found best item for case {0}: {1}!", caseId, p.name);
						break;
					}
				}
			}
			
			if (best == null) {
				Logger.LogPlayerWarning("Case {0} does not have any rooms!.", caseId);
				return null;
			}
			
			Logger.LogPlayer("Best item for case {0} is {1}", caseId, best.name);
			return best;
		}
		
		public static void OnStateRoomOpenRoom() {
			// Called on every state change; acts only when entering the Room state with nothing on
			// stage.
			if (GameManager.state != GameState.Room) {
				return; // not our job
			}
			
			if (!String.IsNullOrEmpty(RoomManager.Instance.currentRoom))
			{
				Logger.LogPlayerWarning("There is already content on stage ({0}): Not setting default content",
				                        RoomManager.Instance.currentRoom);
				return;
			}
			
			if (lastItem != null) {
				Logger.LogPlayer("Last item was {0}", lastItem.name);
				var item = Library.GetItem(lastItem.name);
				// The last item must still exist in the library, not be an achievement, and belong
				// to the current case.
				if (item == null ||  item.type == LibraryItemType.Achievement) {
					Logger.LogPlayer("Last item doesn't exist anymore. Setting to null.");
					lastItem = null;
				}
				else if (item.caseId != _currentCase) {
					Logger.LogPlayer("Last item was of a differnt case.  Setting to null.");
					lastItem = null;
				}
			}
			
			if (lastItem == null) {
				lastItem = GetBestItemForCase(_currentCase);
				
				if (lastItem != null) {
					Logger.LogPlayer("Best item for case {0} was {1}", _currentCase, lastItem.name);
				}
			}
			
			if (lastItem == null) {
				// Reached when the current case has no owned item with a prefab in a visible
				// state.
				throw new UnityEngine.UnityException("No room to show on state change to room!");
			}
			
			Logger.LogPlayer(
				"State changed to Room, showing last item {0}",
				lastItem.name);

			// A failed show is only logged; lastItem keeps the chosen record.
			if (!RoomManager.Instance.tryShowRoom(lastItem.name)) {
				Logger.LogPlayer("Tried to change room to {0}, but failed.", lastItem.name);
			}
		}

		// Returns the [PlayerDatum]s for memory map based on case
		public static PlayerDatum[] GetCaseItems(int caseId) {
			// Filters on the library's caseId, skipping records whose name the library no longer
			// has.
			var caseItems = new List<PlayerDatum>();

			foreach (var item in items) {
				var def = item.def;
				if (def == null) {
					continue;
				}
				if (def.caseId != caseId) {
					continue;
				}
				
				caseItems.Add(item);
			}

			return caseItems.ToArray();
		}

		// Flags
		public static void SetItemFlag(string itemName, PlayerFlagType flag) {
			var item = GetItem(itemName);
			
			SetItemFlag(item, flag);
		}
		
		public static void SetItemFlag(PlayerDatum item, PlayerFlagType flag) {
			// Only changes and saves when a bit is missing, so repeated calls fire onItemFlagSet
			// once.
			if (!ItemHasFlag(item, flag)) {
				var f = (PlayerFlagType) item.flags;
				// e.g. flags 1 with flag 2 become 3.
				f |= flag;
				item.flags = (int)f;

				DB.DataService.SetPlayerDatum(item);
				
				if (onItemFlagSet != null) {
					onItemFlagSet(item.name, flag);
				}
			}
		}
		
		public static bool ItemHasFlag(PlayerDatum item, PlayerFlagType flag) {
			var itemFlags = (PlayerFlagType)item.flags;
			
			// All bits of flag must be set; a flag value of 0 always matches.
			return ((itemFlags & flag) == flag);
		}
		
		// True if we should show this item in the room (i.e. not one of the faded out earlier-state items in unlocking series)
		public static bool ItemIsViewable(PlayerDatum item) {
			
			// Skip missing defs
			if ((item.def == null) || (item.itemType != LibraryItemType.Item)) {
				// Only Item-type records with a library entry can be viewable.
				return false;
			}
			
			// Skip invisible items
			if (item.state == item.def.invisibleState && item.state != 0) {
				// State 0 is always viewable, even when invisibleState is 0.
				return false;
			}
			
			return true;
		}
		
		// Return true of the item is original and has not been "seen" yet
		public static bool ItemIsUnseen(PlayerDatum item) {
			return (ItemIsViewable(item) && (!ItemHasFlag(item, PlayerFlagType.Seen)));
		}
		
		public static bool AllItemsHaveFlag(PlayerFlagType flag) {
			// A case with no viewable items returns true.
			foreach (var item in PlayerManager.GetCaseItems(currentCase)) {

				if (!ItemIsViewable(item)) {
					Logger.LogUI("{0} not viewable. Continue.", item.name);
					// On to the next one
					continue;
				}
				
				if (!ItemHasFlag(item, flag)) {
					Logger.LogUI("{0} has not been seen yet!.", item.name);
					return false;
				}
			}
			
			return true;
		}

		//
		// ------------------------
		// HELPER FUNCTIONS
		// ------------------------
		//
		
		#region Case Functions
		static void CheckCaseComplete(string itemName, int itemState) {
			// Any item change reaches here; only names that split into an episode number act.
			int activatedEpisode = CaseFromEpisodeItem(itemName);
			if (activatedEpisode > -1) {
				Logger.LogPlayer("Player completed case {0}", activatedEpisode);
				// Clears the started flag for that case, so a later SetCase loads its defaults
				// again.
				SetStartedCase(activatedEpisode, false);
				if (_currentCase != activatedEpisode) {
					// Changes the case without SetCase, so onCaseChanged does not fire and
					// currentEpisode is not written.
					_currentCase = activatedEpisode;
				}
				// Player has new case.  Provide more starting screen hints by forcing last item to be
				// the case's intro room
				var rooms = Library.GetAllOfType(LibraryItemType.Item);
				
				foreach (var room in rooms) {
					if (room.defaultItem && room.caseId == activatedEpisode) {
						// Picks the case's first default room not at its invisible state.
						if (room.invisibleState == StateID.NONE || !HasItem(room.name, room.invisibleState)) {
							// GetItem returns null if the player does not own that room yet.
							lastItem = GetItem(room.name);
							break;
						}
					}
				}
				
				if (onCaseComplete != null) {
					onCaseComplete(activatedEpisode);
				}
			}
		}

		public static bool HasStartedCase(int caseId)
		{
			// Only the exact string "true" counts; a missing key or "false" means not started.
			return DB.DataService.GetKeyVal(string.Format("intro_episode_{0}", caseId)) == "true";
		}
		
		public static bool HasCompletedCase(int caseId) {
			// Same name format as EpisodeItemFromCase.
			return HasItem( "episode" + caseId );
		}
		
		public static void SetStartedCase(int caseId, bool on = true) {
			Logger.LogPlayer("Setting case {0} started: {1}", caseId, on);
			// Turning off writes "false" rather than removing the key.
			if (on) {
				DB.DataService.SetKeyVal(string.Format("intro_episode_{0}", caseId), "true");
			}
			else {
				DB.DataService.SetKeyVal(string.Format("intro_episode_{0}", caseId), "false");
			}
		}
		public static void SetStartedAllCases() {
			// Covers cases 0 through 8.
			for (int i = 0; i < 9; ++i) {
				DB.DataService.SetKeyVal( string.Format("intro_episode_{0}",i), "true" );
			}
		}
		#endregion

		public static void SetInvisible(string itemName) {
			var libItem = Library.GetItem(itemName);
			if (libItem == null) {
				throw new UnityEngine.UnityException(string.Format("Item {0} does not exist!", itemName));
			}

			Logger.LogPlayer("Setting item '{0}' to 'invisible' state {1}", itemName, libItem.invisibleState);

			// A new record at the invisible state is added silently; an owned one goes through
			// AddItem(string) with events, and is left alone if already at that state.
			if (!HasItem(itemName)) {
				AddItem(itemName, libItem.invisibleState, true);
			}
			else {
				AddItem(itemName, libItem.invisibleState);
			}
		}
		
		//
		// RESTORING THE GAME
		//

		// return the episode of the current case (for restoring the game)
		//
		public static int GetSavedEpisode() {
			// Missing or non-numeric values give case 0.
			int episode = 0;
			string epString = DB.DataService.GetKeyVal( "currentEpisode" );
			if ( !String.IsNullOrEmpty( epString ) ) {
				try {
					episode = int.Parse( epString );
				} catch ( FormatException ) {}
			}
			return episode;
		}
	}
}
