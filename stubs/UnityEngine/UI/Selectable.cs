// Stand-in for the Unity engine (UnityEngine.UI): plain replacement so the game's code can run; not Unity's code.
// Selectable, Button and Slider: pointer events arrive from the EventSystem.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	[Serializable]
	public struct ColorBlock
	{
		public Color pressedColor { get; set; }
	}

	[Serializable]
	public struct SpriteState
	{
		public Sprite highlightedSprite { get; set; }
		public Sprite pressedSprite { get; set; }
	}

	public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler
	{
		public enum Transition { None = 0, ColorTint = 1, SpriteSwap = 2, Animation = 3 }

		[SerializeField] bool m_Interactable = true;
		[SerializeField] Graphic m_TargetGraphic;
		[SerializeField] Transition m_Transition = Transition.ColorTint;
		[SerializeField] ColorBlock m_Colors = new ColorBlock { pressedColor = new Color(200 / 255f, 200 / 255f, 200 / 255f, 1) };
		[SerializeField] SpriteState m_SpriteState;

		public bool interactable { get => m_Interactable; set => m_Interactable = value; }
		public Graphic targetGraphic { get => m_TargetGraphic; set => m_TargetGraphic = value; }
		public Transition transition { get => m_Transition; set => m_Transition = value; }
		public ColorBlock colors { get => m_Colors; set => m_Colors = value; }
		public SpriteState spriteState { get => m_SpriteState; set => m_SpriteState = value; }

		// Interactable itself and every CanvasGroup above allowing interaction.
		public virtual bool IsInteractable() => m_Interactable && CanvasGroup.Allow(transform, g => g.interactable);

		/// <summary>
		/// Both bodies are empty here, so a press changes no state and applies no transition; in
		/// Unity, pressing and releasing a Selectable updates its pressed state and applies its
		/// color tint or sprite swap.
		/// </summary>
		public virtual void OnPointerDown(PointerEventData eventData) { }
		public virtual void OnPointerUp(PointerEventData eventData) { }
	}

	public class Button : Selectable, IPointerClickHandler
	{
		[Serializable] public class ButtonClickedEvent : UnityEvent { }

		[SerializeField] ButtonClickedEvent m_OnClick = new ButtonClickedEvent();
		public ButtonClickedEvent onClick { get => m_OnClick; set => m_OnClick = value; }

		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (!IsActive() || !IsInteractable()) return;
			m_OnClick.Invoke();
		}
	}

	public class Slider : Selectable
	{
		[Serializable] public class SliderEvent : UnityEvent<float> { }

		/// <summary>
		/// The range is fixed to 0 to 1 here; Unity's Slider has minValue, maxValue and
		/// wholeNumbers, which set the range and rounding.
		/// </summary>
		[SerializeField] float m_Value;   // 0 to 1
		[SerializeField] SliderEvent m_OnValueChanged = new SliderEvent();

		public SliderEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }

		public virtual float value { get => m_Value; set => Set(value, true); }

		protected virtual void Set(float input, bool sendCallback)
		{
			float v = Mathf.Clamp01(input);
			if (m_Value == v) return;
			m_Value = v;
			if (sendCallback) m_OnValueChanged.Invoke(v);
		}

		// A press sets the value from where it lands along the slider (left to right).
		public override void OnPointerDown(PointerEventData eventData)
		{
			// Only the press sets the value here; Unity's Slider also follows the pointer while it
			// is dragged.
			if (!IsActive() || !IsInteractable() || !(transform is RectTransform rt)) return;
			Rect r = rt.GetScreenRect();
			if (r.width > 0) value = (eventData.position.x - r.x) / r.width;
		}
	}
}
