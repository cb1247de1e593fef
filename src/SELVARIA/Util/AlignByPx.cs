using UnityEngine;

namespace SELVARIA.Util
{
	public class AlignByPx : MonoBehaviour
	{
		public float x;
		public float y;
		public int pixelsPerUnit = 666;
		public float width = 1024, height = 1024;
		// Use this for initialization
		void Start()
		{
		}

		// Update is called once per frame
		void Update()
		{
		}

		/// <summary>
		/// Converts pixel coordinates to local units around the canvas centre; y is also halved.
		/// With defaults, x=1024 gives (1024-512)/666 ≈ 0.77.
		/// </summary>
		public void Realign()
		{
			gameObject.transform.localPosition = new Vector3((x - width / 2) / pixelsPerUnit, (y - height / 2) / pixelsPerUnit / 2, 0);
		}
	}
}
