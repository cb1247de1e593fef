/*
 * Keeps a navigation trail as a stack of GameObjects under container, alternating labels and
 * separators, with the top label in activeColor and earlier ones in inactiveColor. Awake claims
 * the singleton and seeds the stack from the container's existing children, so the last child is
 * on top. PushBreadcrumb adds a separator and a label; PopBreadcrumb destroys the top two.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

namespace SELVARIA.UI
{
   public class BreadcrumbTrail : MonoBehaviour
   {
      [SerializeField] private GameObject breadcrumbPrefab;
      [SerializeField] private GameObject breadcrumbSeparatorPrefab;
      [SerializeField] private GameObject container;
      [SerializeField] private Color activeColor;
      [SerializeField] private Color inactiveColor;
      private Stack<GameObject> trail = new Stack<GameObject>();
      private static BreadcrumbTrail _instance;

      public static BreadcrumbTrail Instance
      {
         get
         {
            return _instance;
         }
      }

      void Awake()
      {
         if(_instance != null && _instance != this) {
            Destroy(gameObject);
         } else {
            _instance = this;
         }
         for(int i = 0; i < container.transform.childCount; i++) {
            trail.Push(container.transform.GetChild(i).gameObject);

         }
      }

      public delegate void MenuButtonClicked(object sender, System.EventArgs e);
      private void UpdateTextColor()
      {
         GameObject currentBreadcrumb = trail.Peek();
         currentBreadcrumb.GetComponent<Text>().color = activeColor;
      }

      public void PopBreadcrumb()
      {
         // Entries go in separator-label pairs, so with one entry left nothing is destroyed and
         // only the remaining top is recolored.
         if(trail.Count >= 2) {
            Destroy(trail.Pop()); //pop button
            Destroy(trail.Pop()); // pop separator
         }
         GameObject currentBreadcrumb = trail.Peek();
         if(currentBreadcrumb != null) {
            currentBreadcrumb.GetComponent<Text>().color = activeColor;
         }
      }

      public void ClearTrail()
      {
         // Pops pairs down to the root label, for example 5 entries to 3 to 1.
         while (trail.Count > 1)
         {
            PopBreadcrumb();
         }
      }

      public void PushBreadcrumb(string text)
      {

         trail.Peek().GetComponent<Text>().color = inactiveColor;
         var separator = Instantiate(breadcrumbSeparatorPrefab, container.transform);
         separator.transform.localScale = breadcrumbSeparatorPrefab.transform.localScale;
         trail.Push(separator);
         var breadcrumb = Instantiate(breadcrumbPrefab, container.transform);
         breadcrumb.transform.localScale = breadcrumbPrefab.transform.localScale;
         if(breadcrumb != null) {
            var breadcrumbText = breadcrumb.GetComponent<Text>();
            if(breadcrumbText != null) {
               breadcrumbText.text = text;
               breadcrumbText.color = activeColor;
            }
         }
         trail.Push(breadcrumb);

         // Exact match on the label; that crumb's Button gets a listener that dismisses the legal
         // web views and trims the trail.
         if(text.Equals("LEGAL")) {
            trail.Peek().GetComponent<Button>().onClick.AddListener(CloseLegalSectionWebViews);
         }
      }

      void CloseLegalSectionWebViews()
      {
         SELVARIA.UI.LegalContainerController.Instance.DismissAllWebViews();
         // Keeps three entries, such as root, separator and LEGAL crumb; seven entries trim to
         // five, then three.
         while(trail.Count > 3) {
            PopBreadcrumb();
         } 
      }
   }
}
