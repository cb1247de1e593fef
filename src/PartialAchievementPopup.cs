using UnityEngine;
using UnityEngine.UI;

public class PartialAchievementPopup : SELVARIA.UI.AlertItem {
	[SerializeField]
	private Image pie;

	public override void Load() {
		// args[0] must be a boxed float; fillAmount clamps it to 0..1.
		pie.fillAmount = (float) args[0];
		Canvas.ForceUpdateCanvases();
		Canvas.ForceUpdateCanvases();	// Refresh it twice, else it shows the dot at max
	}
}
