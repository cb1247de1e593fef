using UnityEngine;
using UnityEngine.UI;

public class PieChart : MonoBehaviour {

	[SerializeField] private Image pieChartFill;
	
	/// <summary>
	/// Displays the given percentage in the chart
	/// </summary>
	public void Set(float pct) {
		// pct is a fraction, not a percent; 0.25 fills a quarter.
		pieChartFill.fillAmount = pct;
	}
}
