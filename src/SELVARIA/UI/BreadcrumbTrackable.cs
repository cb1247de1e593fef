/*
 * Makes a UI Button push a breadcrumb onto BreadcrumbTrail when clicked, labeled with the text of
 * the button's first child Text.
 */
using UnityEngine;
using System;
using UnityEngine.UI;

namespace SELVARIA.UI{
   public class BreadcrumbTrackable : MonoBehaviour
   {
      private Button button;
      void Awake()
      {
         button = GetComponent<UnityEngine.UI.Button>();
        Text t = button.transform.GetChild(0).GetComponent<Text>(); 
         // The lambda holds the Text component and reads its text at click time, so a label
         // changed after Awake is what gets pushed.
         button.onClick.AddListener(() => BreadcrumbTrail.Instance.PushBreadcrumb(t.text));

      }
      private string GetButtonText()
      {
         var text = "";
         try{
            Button btn = GetComponent<Button>();
            btn.onClick.AddListener(() => BreadcrumbTrail.Instance.PushBreadcrumb("test"));
            if (btn != null && btn.transform.childCount > 0) {
               var txt = btn.transform.GetChild(0).gameObject.GetComponent<Text>();
               text = txt.ToString(); 
            }
        }
        catch (Exception ex) 
        {
            Logger.LogUIError("{0}", ex);
        } 
         return text;
      }
   }
}
