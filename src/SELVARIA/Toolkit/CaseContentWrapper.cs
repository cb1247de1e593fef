/*
 * Pushes caseId to every ICaseRelated component on its object and all descendants whenever it is
 * enabled, in the editor too. On reset it makes caseId PlayerManager's current case.
 */
using UnityEngine;
using SELVARIA;

namespace SELVARIA.Toolkit
{
	[ExecuteInEditMode]
	public class CaseContentWrapper : MonoBehaviour, IResetable
	{
		public int caseId;

		private void OnEnable()
		{
			SetCaseIdOnGameObject(gameObject);
			SetCaseIdInChildren(transform);
		}

		private void SetCaseIdOnGameObject(GameObject obj)
		{
			ICaseRelated[] casers = obj.GetComponents<ICaseRelated>();
			foreach (ICaseRelated r in casers)
			{
				r.SetCaseId(caseId);
			}
		}

		private void SetCaseIdInChildren(Transform t)
		{
			// Recurses depth-first, so children at any nesting depth receive the id.
			foreach (Transform child in t)
			{
				SetCaseIdOnGameObject(child.gameObject);
				SetCaseIdInChildren(child.transform);
			}
		}

		public void ResetContent()
		{
			Logger.LogPlayer("{0} setting case to {1}", gameObject.name, caseId);
			PlayerManager.SetCase(caseId);
		}
	}
}
