using UnityEngine;
using Vuforia;
using SELVARIA;

namespace SELVARIA.AR {
    /// <summary>
    /// Logs video background events for debugging
    /// </summary>
    public class BGEventHandler : IVideoBackgroundEventHandler {

        /// <summary>
        /// Only logs; the config change itself is not handled here.
        /// </summary>
        public void OnVideoBackgroundConfigChanged() {
            Logger.LogAR("Vuforia VIDEOBGEVENT!");
        }
    }
}
