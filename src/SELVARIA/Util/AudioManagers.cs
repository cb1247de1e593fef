/*
 * Keeps one persistent AudioManagers: the first instance to wake becomes Instance and survives
 * scene loads, and any later duplicate destroys its own GameObject.
 */
using UnityEngine;

namespace SELVARIA.Util
{
    public class AudioManagers : MonoBehaviour
    {
        static AudioManagers _instance;

        public static AudioManagers Instance
        {
            get { return _instance; }
        }

        private void Awake()
        {
            if (_instance != null && _instance != this)
            {
                Destroy(gameObject);
                return;
            }

            _instance = this;

            // don't destroy us, ever.
            DontDestroyOnLoad(gameObject);
        }
    }
}
