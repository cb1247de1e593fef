/*
 * Holds serializable settings for debug rooms: a plain record of case, room and test item names, a
 * component of debug toggles, and a room loader component whose static flag is shared by every
 * instance.
 */
using UnityEngine;

[System.Serializable]
public class DebugRoomInfo
{
    public int caseId;
    public string roomName;
    public string[] testItems;
}

namespace SELVARIA.Debugging
{
    [ExecuteInEditMode]
    public class DebugComponent : MonoBehaviour {
        public bool skipTutorial;
        public bool skipEstablishingShot;
        public bool disableVideos;
		public bool clearDatabase;
		public bool disableMessageLoaders;
        public int startCase = -1; // -1 denotes no modification to starting case
    }

    public class DebugRoomLoader : MonoBehaviour
    {
        public static bool initialized;
        public int caseId = -1;
        [ItemName]
        public string itemName;

        [ItemName]
        public string[] testItems;
    }
}
