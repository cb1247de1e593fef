/*
 * Holds the app's local SQLite store, which has a key/value table and a table of player items. The
 * static constructor opens one shared connection at persistentDataPath/dbName and checks a schema
 * version kept in the key/value table. If the table or version is missing or stale, it wipes and
 * rebuilds the tables, then makes sure both tables exist. Player items are matched by name when
 * saved or removed.
 */
using SQLite;
using System.Linq;
using System.Collections.Generic;
using System;
using UnityEngine;

namespace SELVARIA.DB {
    public static class DataService {

        static readonly SQLiteConnection _connection;
        const string schemaKey = "schemaver";
        /// <summary>
        /// CheckVersion clears all tables when the value stored under schemaKey is anything else,
        /// including no value at all.
        /// </summary>
        const string schemaVer = "3";

        /// <summary>
        /// This is read only when the static constructor opens the connection, so a later change
        /// does not move the open database.
        /// </summary>
        public static string dbName = "archerpi";

        static DataService() {
            Logger.LogStaticInit("DataService");
            Logger.Log("SQLITE Loading.");

            string dbPath = GetDatabasePath();
            // Create makes the file when it is absent, so a fresh install starts empty and
            // CheckVersion rebuilds it.
            _connection = new SQLiteConnection(dbPath, SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create);

            Logger.Log("Final PATH: " + dbPath);

            CheckVersion();

            SyncDB();
            Logger.Log("SQLITE Load Complete.");
        }

        static void CheckVersion () {
            // Without the key/value table there is nowhere a version could be stored, so the data
            // is treated as an older layout.
            if (!TableExists<KeyValEntry>()) {
                Logger.Log("Key val table doesnt exist.  Must be old version.");
                ClearDatabase();
            }

            string ver = GetKeyVal(schemaKey);
            // After the rebuild above, the version key already holds schemaVer, so this second
            // check does not clear again.
            if (ver != schemaVer) {
                Logger.Log("Schema was {0}, should be {1}.  Rebuilding", ver, schemaVer);
                ClearDatabase();
            }
        }

        static bool TableExists<T> () {
            // Looks for a table named after the class in sqlite_master; ExecuteScalar yields null
            // when no row matches.
            SQLiteCommand c = _connection.CreateCommand("SELECT name FROM sqlite_master WHERE type='table' AND name=?", typeof(T).Name);
            return c.ExecuteScalar<string>() != null;
        }

        static void SyncDB() {
            _connection.CreateTable<KeyValEntry>();
            _connection.CreateTable<PlayerDataEntry>();
            SetKeyVal(schemaKey, schemaVer);
        }

        public static void SetPlayerDatum(PlayerDatum playerItem) {
            // Name has no unique constraint, so reusing the row found here keeps its Id and turns
            // InsertOrReplace into an update. A new entry has a null Id and goes in as a fresh
            // row.
            var playerData = _connection.Table<PlayerDataEntry>().Where(x => x.Name == playerItem.name).FirstOrDefault();
            if (playerData == null) {
                playerData = new PlayerDataEntry { Name = playerItem.name };
            }
            playerData.State = playerItem.state;
            playerData.CaseID = playerItem.caseId;
            playerData.Flags = playerItem.flags;
            playerData.ItemType = (int)playerItem.itemType;
            Logger.Log(string.Format("Updating item in DB: {0}", playerData.Name));
            _connection.InsertOrReplace(playerData);
        }

        public static void RemovePlayerDatum(PlayerDatum playerItem) {
            var playerData = _connection.Table<PlayerDataEntry>().Where(x => x.Name == playerItem.name).FirstOrDefault();
            if (playerData == null) {
                Logger.LogCoreError("SQLITE was asked to remove player item {0} but it does not exist!", playerItem.name);
                return;
            }

            // Deletes by primary key, so only the first row found with this name is removed.
            _connection.Delete<PlayerDataEntry>(playerData.Id);
            Logger.LogCore("Deleted SQLITE entry for item {0}", playerItem.name);
        }

		/// <summary>
		/// This is an iterator, so the count log and the query run only when the caller enumerates
		/// the result. Each row is converted as it is yielded.
		/// </summary>
		public static IEnumerable<PlayerDatum> GetPlayerDatums () {
            Logger.Log(string.Format("{0} items in database.", _connection.Table<PlayerDataEntry>().Count()));
			foreach (var playerData in _connection.Table<PlayerDataEntry>()) {
				Logger.Log(string.Format("Getting item from DB: {0}", playerData.Name));
                yield return PlayerDatumFromPlayerEntry(playerData);
			}
		}

        public static PlayerDatum PlayerDatumFromPlayerEntry(PlayerDataEntry playerData) {
            return new PlayerDatum(playerData.Name, playerData.State, playerData.Flags, playerData.CaseID, (LibraryItemType)playerData.ItemType);
        }

        public static string DumpDateTime (DateTime datetime) {
            // Writes a year-first layout down to milliseconds, the text form that LoadDateTime
            // parses back.
            return datetime.ToString("yyyy-MM-dd HH:mm:ss.fff");
        }

        public static DateTime LoadDateTime (string dateString) {
            return DateTime.Parse(dateString);
        }

        public static string GetDatabasePath () {
            return string.Format("{0}/{1}", Application.persistentDataPath, dbName);
        }

        public static bool DatabaseExists () {
            return System.IO.File.Exists(GetDatabasePath());
        }

        public static void ClearDatabase () {
            // When the file is absent, nothing is dropped and only the log line runs.
            if (DatabaseExists()) {
                string userId = null;
                try {
                    // The user id is carried across the wipe. Reading it may throw when the
                    // key/value table is missing, so any failure just leaves it null.
                    userId = GetKeyVal("user_id");
                }
                catch (Exception) { }

                _connection.DropTable<PlayerDataEntry>();
                _connection.DropTable<KeyValEntry>();

                SyncDB();

                if (!string.IsNullOrEmpty(userId)) {
                    SetKeyVal("user_id", userId);
                }
            }
            Logger.Log("Database cleared");
        }

        public static void SetKeyVal(string key, string val) {
            Logger.LogCore("Setting key/val in database: {0} - {1}", key, val);
            // The unique constraint on key makes SQLite's replace delete an older row with the
            // same key, so each key keeps one value.
            KeyValEntry entry = new KeyValEntry { key = key, val = val };
            _connection.InsertOrReplace(entry);
        }

        public static string GetKeyVal(string key) {
            // An unknown key gives null, which CheckVersion counts as a mismatch.
            var entry = _connection.Table<KeyValEntry>().Where(x => x.key == key).FirstOrDefault();
            if (entry == null)
                return null;
            return entry.val;
        }
    }

    public class KeyValEntry {
        [PrimaryKey, AutoIncrement]
        public int? Id { get; set; }
        [Unique]
        public string key { get; set; }
        public string val { get; set; }
    }

    public class MessageEntry {
        [PrimaryKey, AutoIncrement]
        public int? Id { get; set; }
        public string messageId { get; set; }
        public string args { get; set; }
        public string date { get; set; }
    }

    public class PlayerDataEntry {
        [PrimaryKey, AutoIncrement]
        public int? Id { get; set; }
        public string Name { get; set; }
        public int State { get; set; }
        public int Flags { get; set; }
        public int Type { get; set; }
        public int CaseID { get; set; }
        /// <summary>
        /// Holds the LibraryItemType value cast to int.
        /// </summary>
        public int ItemType { get; set; }

        public override string ToString () {
            return string.Format("[DBPlayerDatumData: Id={0}, Name={1}, State={2}, Flags={3}]", Id, Name, State, Flags);
        }
    }
}
