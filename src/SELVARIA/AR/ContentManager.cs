using UnityEngine;
using SELVARIA;

namespace SELVARIA.AR {
 /// <summary>
 /// Keeps one content instance on whichever trackable was found last.
 /// </summary>
 public class ContentManager : MonoBehaviour {

  public GameObject aContent;
  GameObject contentInstance;
  GameObject trackable;

  // Use this for initialization
  void Start() {
  GlobalTracker.Instance.onTrackableFound += AddContent;
  GlobalTracker.Instance.onTrackableLost += RemoveContent;
  }

  // Update is called once per frame
  void Update() {
   // Copies the pose every frame. Local scale equals world scale only while this object's scale is
   // one.
   if (contentInstance != null) {
    contentInstance.transform.position = trackable.transform.position;
    contentInstance.transform.rotation = trackable.transform.rotation;
    contentInstance.transform.localScale = trackable.transform.lossyScale;
   }
  
  }

  void AddContent(string trackableName) {
   // The content of an earlier trackable goes, so one instance is kept.
   if (contentInstance != null) {
    Destroy(contentInstance);
   }
   contentInstance = Instantiate(aContent) as GameObject;
   contentInstance.transform.parent = gameObject.transform;
   
   // The trackable must be a direct child of GlobalTracker with this name, or FindChild returns
   // null and the call throws.
   trackable = GlobalTracker.Instance.transform.FindChild(trackableName).gameObject;
   contentInstance.transform.position = trackable.transform.position;
   contentInstance.transform.rotation = trackable.transform.rotation;
   contentInstance.transform.localScale = trackable.transform.lossyScale;
   
  }

  void RemoveContent(string trackableName) {
	  // Only the loss of the trackable the content is on removes it.
	  if (contentInstance != null && trackable.name == trackableName) {
		  Destroy(contentInstance);
		  contentInstance = null;
		  trackable = null;
	  }
  }
 }
}
