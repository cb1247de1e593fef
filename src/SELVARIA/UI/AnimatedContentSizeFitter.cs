/*
 * Opens a notification box with a widening animation. Show puts the string into the child Text and
 * sizes the text rect to its preferred size, capped at a maximum width. It then starts a coroutine
 * that grows this object's RectTransform from zero width to the first child's width, with a slight
 * overshoot. OnEnable resets the size to zero, so each showing starts collapsed, and the animating
 * flag stays true while the coroutine runs.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace SELVARIA.UI {
    public class AnimatedContentSizeFitter : MonoBehaviour, IDialogueHandler
    {
        public Text txt;
        public bool animating;
        private RectTransform rt;

        private CanvasGroup innerCanvas;
        public RectTransform textRect;

        /// <summary>
        /// Width cap in canvas units. Wider text is clamped to this width but keeps its preferred
        /// height.
        /// </summary>
        private float maxTextWidth = 740;

        void Awake()
        {
            txt = GetComponentInChildren<Text>();
            rt = GetComponent<RectTransform>();
            innerCanvas = GetComponentInChildren<CanvasGroup>();
        }

        void OnEnable()
        {
            rt.sizeDelta = Vector2.zero;
        }

        public void Show(string text)
        {
            txt.text = text;
            UpdateTextRect();
            // Measures once, forces a canvas rebuild, then measures again, so the second pass
            // reads preferred sizes based on the newly assigned text and width.
            Canvas.ForceUpdateCanvases();
            UpdateTextRect();

            Logger.Log("Showing notification.");

            StartCoroutine(Animate());
        }

        public bool IsAnimating()
        {
            return animating;
        }

        public void FinishNow()
        {
        }

        public void UpdateTextRect()
        {
            float preferredWidth = LayoutUtility.GetPreferredWidth(textRect);
            float preferredHeight = LayoutUtility.GetPreferredHeight(textRect);

            if (preferredWidth < maxTextWidth) {
                textRect.sizeDelta = new Vector2(preferredWidth, preferredHeight);
            }
            else {
                textRect.sizeDelta = new Vector2(maxTextWidth, preferredHeight);
            }
        }

        //this animated lerps the element size to the text width
        private IEnumerator Animate() {
            Logger.Log("Animating to notification text width.");
            animating = true;
            float t = 0.0f;
            float mod = 0.0f;
            float start = Time.time;

            Rect r = GetChildRect();
            //now show the dialogue box
            innerCanvas.alpha = 1.0f;


            // Polls each frame until the child rect has a positive width and height, because
            // layout may not have produced a size yet.
            while (r.width <= 0.0f || r.height <= 0.0f) {
                r = GetChildRect();
                yield return null;
            }

            float duration = 0.5f;
            while (t <= 1.0f) {
                r = GetChildRect();
                // t runs from 0 to 1 over half a second. Min clamps the final frame so the last
                // width is exactly the child's width, since BouncyTime(1) = 1.
                t = (Time.time - start) / duration;
                mod = BouncyTime(Mathf.Min(1.0f, t));
                rt.sizeDelta = new Vector2(mod * r.width, r.height);

                yield return null;
            }

            animating = false;
        }

        Rect GetChildRect()
        {
            return transform.GetChild(0).GetComponent<RectTransform>().rect;
        }

        /// <summary>
        /// Eases 0 to 1 with an overshoot. Below t = 0.8 it smooths from 0 up to 1.05, then from
        /// 0.8 to 1 it smooths back down to 1. Example: t = 0.4 gives SmoothStep(0, 1.05, 0.5) =
        /// 0.525, and t = 0.9 gives SmoothStep(1.05, 1, 0.5) = 1.025.
        /// </summary>
        public static float BouncyTime(float t)
        {
            const float overshootAmt = 1.05f;
            const float bouncedBackPoint = .2f;
            if (t < (1 - bouncedBackPoint))
            {
                return Mathf.SmoothStep(0.0f, overshootAmt, t / (1 - bouncedBackPoint));
            }
            return Mathf.SmoothStep(overshootAmt, 1.0f, (t - (1 - bouncedBackPoint)) / bouncedBackPoint);
        }
    }
}
