using UnityEngine;
using UnityEngine.SceneManagement;

//adds helpful deep search extension to Transform component
public static class TransformDeepChildExtension 
{
	//Depth-first search
	public static Transform FindDeepChild(this Transform aParent, string aName)
	{
		// Direct children are matched before deeper ones; returns the first match found, or null.
		Transform result = aParent.Find(aName);
		if (result != null)
			return result;
		foreach(Transform child in aParent)
		{
			result = child.FindDeepChild(aName);
			if (result != null)
				return result;
		}
		return null;
	}
}
