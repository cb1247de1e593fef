/*
 * Destroys its GameObject duration seconds after Awake. The wait is set at Awake, so changing
 * duration later has no effect.
 */
using System.Collections;
using UnityEngine;

namespace SELVARIA.UI
{
  public class AlertDismissTimer : MonoBehaviour
  {
    public float duration = 4.5f;

    private void Awake()
    {
      StartCoroutine(StartTimer());
    }

    private IEnumerator StartTimer()
    {
      yield return new WaitForSeconds(duration);
      Destroy(gameObject);
    }
  }
}
