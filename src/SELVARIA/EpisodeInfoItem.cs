using System;

namespace SELVARIA
{
    /// <summary>
    /// One episode: its case number, texts, release flag, asset bundles and air date.
    /// </summary>
    [Serializable]
    public class EpisodeInfoItem
    {
        public int epNumber;
        public string epName;
        public string epDescription;
        public string caseName;
        public bool isReleased;
        public string globalBundle;
        public string roomBundle;
        public int airMonth;
        public int airDay;
    }
}
