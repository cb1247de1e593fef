using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace SELVARIA.UI {
    public class AnimatedDialogueBubble : MonoBehaviour, IDialogueHandler {
        public Text txt;
        public Text testText;
        public RectTransform textRect;
        private string fullText;
        private float maxTextWidth;
        private float totalTextWidth;
        private bool animating = false;
        private bool dismissed = false;
        private RectTransform rt;
        private CanvasGroup innerCanvas;

        private float secPerChar = 0.05f;
        private float secPerPeriod = 0.3f;
        private float secPerComma = 0.15f;

        public static readonly char[] pauseChars = new char[] { '.', '!', '?' };
        public static readonly char[] halfPauseChars = new char[] { ',', ';', '-', ':' };
        private float topMargin = 30.0f;
        private float bottomMargin = 21.0f;
        #region Handlers
        void Awake() {
            // testText is only a measuring tool for single characters, so it is made invisible.
            testText.color = Color.clear;
            rt = GetComponent<RectTransform>();
            innerCanvas = GetComponentInChildren<CanvasGroup>();
        }

        void OnEnable() {
            // The width of the text rect when enabled sets the wrap limit for line breaking.
            maxTextWidth = textRect.rect.width;
            innerCanvas.alpha = 1.0f;
            rt.sizeDelta = Vector3.zero;
            textRect.anchoredPosition = new Vector2(bottomMargin, -topMargin);
        }

        void OnDisable() {
            txt.text = string.Empty;
        }

        public void Show(string text) {
            fullText = text.Trim();
            Logger.Log("Showing dialogue: '{0}'", fullText);
            StartCoroutine(AnimateText());
        }

        public bool IsAnimating() {
            return animating;
        }

        /// <summary>
        /// Doesn't stop the coroutine; it ends the line growth animation and the typing pauses, so
        /// the rest of the text appears at once.
        /// </summary>
        public void FinishNow() {
            dismissed = true;
        }
        #endregion

        #region Color to Hex

        static byte ToByte(float f) {
            f = Mathf.Clamp01(f);
            return (byte)(f * 255);
        }

        public static string ToRGBHex(Color c) {
            return string.Format("#{0:X2}{1:X2}{2:X2}", ToByte(c.r), ToByte(c.g), ToByte(c.b));
        }
        #endregion

        #region  Visible Px Measurements
        /// <summary>
        /// Measures each character alone, so kerning between characters is ignored and line widths
        /// are only approximate.
        /// </summary>
        float GetCharWidth(char chr) {
            testText.text = chr.ToString();
            return testText.preferredWidth;
        }

        float GetCharHeight(char chr) {
            testText.text = chr.ToString();
            return testText.preferredHeight;
        }
        #endregion

        #region Coroutines
        public IEnumerator AnimateText() {
            dismissed = false;
            animating = true;
            txt.text = fullText;
            float duration = 0.5f;
            float lastY = 0.0f;

            float t = 0.0f;
            float mod = 0.0f;
            float start = Time.time;

            // Start out layed out empty so we can calculate the line breaks.
            var lines = new List<string>();

            // Start out with a single line
            var curLine = string.Empty;
            var curPx = 0f;
            var wordPx = 0f;
            var curWord = string.Empty;
            float totalTextHeight = 0f;
            float lineHeight = 0f;

            // Allow some padding above and below.
            float totalVerticalMargins = topMargin + bottomMargin;
            // Allow padding to the left and right of the text.
            var totalHorizontalMargins = 60f;

            // Wraps words by hand so the bubble can grow one line at a time. A word is only ended
            // by a space, so the last word is handled after the loop.
            foreach (var chr in fullText) {
                // Calculate preferred width and height of a single character, and sum up the preferred width of the current word.
                wordPx += GetCharWidth(chr);

                // The line height is the tallest single character in the whole text.
                lineHeight = Mathf.Max(lineHeight, GetCharHeight(chr));

                if (chr == ' ') {
                    // If we're at the end of a word, check if the current line + new word width extend beyond the max allowable width.
                    if (curPx + wordPx > maxTextWidth) {
                        // If so, kick this all to a new line and add an empty line in the UI
                        Logger.LogUI("New line {1}: {0}", curLine, curPx);
                        lines.Add(curLine);

                        // Assign the stored words to the new line
                        curLine = curWord;

                        // The total text bubble width is the max of the current px width, but we should make it at least as long as a single word.
                        totalTextWidth = Mathf.Max(totalTextWidth, curPx + totalHorizontalMargins);

                        // The current pixel width is now just the pixel count of the current word--this will be the beginning of a new line.
                        curPx = wordPx;
                    }
                    else {
                        // Otherwise update line px
                        curPx += wordPx;

                        // Append the new word to the line
                        if (curLine.Length > 0) {
                            // wordPx includes the trailing space, but the string adds one back
                            // only between words, so measured width runs slightly ahead of the
                            // text.
                            curLine = string.Format("{0} {1}", curLine, curWord);
                        }
                        else {
                            curLine = curWord;
                        }
                    }

                    // Either way, we're done with this word.
                    // Also only use up one space on the next line we need to wrap to--so we don't have trailing spaces on this one.
                    curWord = string.Empty;
                    wordPx = 0f;
                }
                else {
                    // If this character isn't whitespace, store it.
                    curWord += chr;
                }
            }

            // There may be additional chars left on the last line. If so, add a line.
            if (!string.IsNullOrEmpty(curLine) || !string.IsNullOrEmpty(curWord)) {
                // Repeats the wrap test for the last word, which no trailing space ended.
                if (curPx + wordPx > maxTextWidth) {
                    // If so, kick this all to a new line and add an empty line in the UI
                    Logger.LogUI("New line {1}: {0}", curLine, curPx);
                    lines.Add(curLine);

                    // Assign the stored words to the new line
                    curLine = curWord;

                    // The total text bubble width is the max of the current px width, but we should make it at least as long as a single word.
                    totalTextWidth = Mathf.Max(totalTextWidth, curPx + totalHorizontalMargins);

                    // The current pixel width is now just the pixel count of the current word--this will be the beginning of a new line.
                    curPx = wordPx;
                }
                else {
                    curLine = curLine.Length > 0 ? string.Format("{0} {1}", curLine, curWord) : curWord;
                    curPx += wordPx;
                }

                totalTextWidth = Mathf.Max(totalTextWidth, curPx + totalHorizontalMargins);
                lines.Add(curLine);
            }

            // Clear the UI.
            txt.text = string.Empty;

            // The bubble starts one line tall; each later line grows it as it is typed.
            totalTextHeight = lineHeight + (txt.font.lineHeight * txt.lineSpacing);

            rt.sizeDelta = new Vector2(totalTextWidth, totalTextHeight + totalVerticalMargins);

            for (var lni = 0; lni < lines.Count; lni++) {
                var line = lines[lni];

                if (lni > 0) {
                    // Each new line grows the bubble from its current height over 0.2 seconds with
                    // a bounce.
                    lastY = rt.sizeDelta.y;

                    t = 0f;
                    start = Time.time;
                    duration = 0.2f;
                    while (!dismissed && t <= 1.0f) {
                        t = (Time.time - start) / duration;
                        mod = BouncyTime(Mathf.Min(1.0f, t));
                        rt.sizeDelta = new Vector2(totalTextWidth,
                            Mathf.Max(lastY, lastY + lineHeight + (mod * txt.font.lineHeight * txt.lineSpacing))
                        );
                        yield return null;
                    }

                    // Settles the height exactly once the growth ends, e.g. the third line gives 3
                    // × (lineHeight + font line height × spacing).
                    totalTextHeight = (lni + 1) * (lineHeight + (txt.font.lineHeight * txt.lineSpacing));

                    rt.sizeDelta = new Vector2(totalTextWidth, Mathf.Max(lastY, totalTextHeight + totalVerticalMargins));
                }

                // Delays add up per character and only yield once they exceed a frame, so fast
                // text can show several characters in one frame.
                var waitTime = 0.0f;

                foreach (var chr in line) {
                    txt.text += chr;

                    if (!dismissed) {
                        if (pauseChars.Contains(chr)) {
                            waitTime += secPerPeriod;
                        }
                        else if (halfPauseChars.Contains(chr)) {
                            waitTime += secPerComma;
                        }
                        else {
                            waitTime += secPerChar;
                        }

                        if (waitTime > Time.deltaTime) {
                            // Subtracts this frame's time, which the yield itself also uses up.
                            yield return new WaitForSeconds(waitTime - Time.deltaTime);
                            waitTime = 0.0f;
                        }
                    }
                }

                // Each computed line ends in an explicit break, so txt shows the same breaks that
                // were measured.
                txt.text += "\n";
            }

            Logger.LogUI("Finished building text bubble words.");
            animating = false;
            dismissed = false;
        }
        #endregion
        #region Helpers

        /// <summary>
        /// Same easing as the notice's BouncyTime: reaches 1.05 at t = 0.8, then ends at 1.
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
        #endregion
    }
}
