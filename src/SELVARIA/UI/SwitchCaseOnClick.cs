/*
 * Switches to a case whose number is read from the sibling text "ALERT EPISODE TEXT", then
 * destroys the alert three levels up.
 */
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace SELVARIA.UI {
    public class SwitchCaseOnClick : MonoBehaviour {
        private Button btn;
        private int caseId;

        private void Awake() {
            btn = GetComponent<Button>();
        }

        private void Start() {
            string incompleteAlert = transform.parent.Find("ALERT EPISODE TEXT").GetComponent<Text>().text;
            // Takes the first run of digits, so "Finish episode 3 first" gives 3. Text with no
            // digits gives an empty match, and int.Parse throws.
            string numberAsString = Regex.Match(incompleteAlert, @"\d+").Value;

            caseId = int.Parse(numberAsString);
        }

        private void OnEnable() {
            if (btn != null) {
                btn.onClick.AddListener(SwitchCase);
            }
        }

        private void OnDisable() {
            if (btn != null) {
                btn.onClick.RemoveListener(SwitchCase);
            }
        }

        private void SwitchCase() {
            PlayerManager.SetCase(caseId);
            Destroy(gameObject.transform.parent.parent.parent.gameObject);
        }
    }
}
