/*
 * On Start, gives every renderer on this object and its children a material render queue of 2002.
 */
using SELVARIA.Toolkit;
using UnityEngine;

namespace SELVARIA.Util
{
    public class Obscurable : MonoBehaviour
    {
        void Start()
        {
            foreach (Renderer renderer in GetComponentsInChildren(typeof(Renderer)))
            {
                renderer.material.renderQueue = 2002;
            }
        }

        void Update()
        {
    
        }
    }
}
