/*
 * Destroys the GameObject of each active WebViewObject in the loaded scenes when Destroy is
 * called.
 */
using UnityEngine;

namespace SELVARIA.UI
{
   public class DestroyAllWebViewObjects : MonoBehaviour
   {
       public void Destroy()
       {
           var objects = FindObjectsOfType<WebViewObject>();
           foreach(var obj in objects)
           {
               Destroy(obj.gameObject);
           }
       }
   }
}
