namespace SELVARIA.UI {
	/// <summary>
	/// Animated text bubble: Show starts the animation, FinishNow skips to its end.
	/// </summary>
	public interface IDialogueHandler {
		void Show(string text);
		bool IsAnimating();
		void FinishNow();
	}
}
