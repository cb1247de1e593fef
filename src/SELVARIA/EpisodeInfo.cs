using System.Collections.Generic;
using UnityEngine;

namespace SELVARIA
{
    /// <summary>
    /// The season's episodes (cases), set in the inspector; sits beside ApplicationManager.
    /// </summary>
    public class EpisodeInfo : MonoBehaviour
    {
        public List<EpisodeInfoItem> episodes;

        /// <summary>
        /// Null when no episode has that number.
        /// </summary>
        public EpisodeInfoItem GetEpisode(int caseNum)
        {
            return episodes.Find(ep => ep.epNumber == caseNum);
        }

        public List<EpisodeInfoItem> GetEpisodes()
        {
            return episodes;
        }

        public int NumberOfReleasedEpisodes()
        {
            return episodes.FindAll(ep => ep.isReleased).Count;
        }
    }
}
