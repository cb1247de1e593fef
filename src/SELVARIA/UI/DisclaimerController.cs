/*
 * Deactivates its own GameObject when Unity calls Start, hiding it until reactivated.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SELVARIA.UI
{
    public class DisclaimerController : MonoBehaviour
    {
        void Start()
        {
            // hide myself
            this.gameObject.SetActive(false);
        }
    }
}
