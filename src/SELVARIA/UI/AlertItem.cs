/*
 * Holds an alert's text, image and argument lists, with an empty overridable Load. A serializable
 * definition pairs an alert name with its prefab and type.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace SELVARIA.UI
{
  public class AlertItem : MonoBehaviour
  {
    public List<Text> textComponents = new List<Text>();
    public List<Image> imageComponents = new List<Image>();
    public List<object> args = new List<object>();

    public virtual void Load()
    {
    }
  }

  [Serializable]
  public class AlertDefinition
  {
    public string name;
    public GameObject prefab;
    public AlertType type;
  }
}
