/*
 * Holds inspector settings for bundle platform and a simulated load time.
 */
namespace SELVARIA.Toolkit {
	public class PrefabLoader : UnityEngine.MonoBehaviour {
		public string useBundlePlatform;
		public bool fakeLoad = false;
		public float fakeLoadTime = 5.0f;
	}
}
