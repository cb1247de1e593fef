/*
 * Registers icon under iconName with MessageDisplayManager once that manager exists, checking each
 * frame, then removes itself. Nothing happens if either field is unset. caseId defaults to -1 and
 * can be set through ICaseRelated, for example by CaseContentWrapper.
 */
using UnityEngine;
using System.Collections;
using SELVARIA.UI;

namespace SELVARIA.Toolkit
{
	public class MessageIconLoader : MonoBehaviour, ICaseRelated
	{
		public string iconName;
		public Sprite icon;

		public int caseId = -1;

		private void Awake()
		{
			if (icon == null || string.IsNullOrEmpty(iconName))
			{
				return;
			}
			StartCoroutine(WaitStart());
		}

		private IEnumerator WaitStart()
		{
			while (MessageDisplayManager.Instance == null)
			{
				yield return null;
			}
            Logger.LogLoader("Loading message icon {0}", iconName);
            MessageDisplayManager.Instance.AddIcon(iconName, icon, caseId);
			Destroy(this);
		}

		public void SetCaseId(int caseId)
		{
			this.caseId = caseId;
		}
	}
}
