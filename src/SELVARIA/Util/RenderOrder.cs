/*
 * On Start, sets the material render queue of every renderer on this object and its children to
 * order, 3002 by default.
 */
using UnityEngine;

namespace SELVARIA.Util
{
    public class RenderOrder : MonoBehaviour
    {
        public int order = 3002;

        void Start()
        {
            foreach (Renderer renderer in GetComponentsInChildren(typeof(Renderer)))
            {
                renderer.material.renderQueue = order;
            }
        }
    }
}
