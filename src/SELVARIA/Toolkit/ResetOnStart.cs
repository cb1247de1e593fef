/*
 * On Start, calls ResetContent on each IResetable component of this GameObject.
 */
using UnityEngine;

namespace SELVARIA.Toolkit
{
    public class ResetOnStart : MonoBehaviour
    {
        void Start()
        {
            IResetable[] resettables = gameObject.GetComponents<IResetable>();
            foreach (IResetable r in resettables) { r.ResetContent(); }
        }
    }
}
