/*
 * Sets up one entry in an episode-select menu and acts on its clicks. A regular button is filled
 * in by Init from an EpisodeInfoItem and the menu object; a promo button, flagged in the editor,
 * configures itself in Awake as case 0. Each of the three states maps to a styling method through
 * the SetStyle dictionary, which ChangeState looks up. Clicks select, resume or replay the case
 * through PlayerManager and then destroy the menu object. A case-complete event restyles the
 * matching button.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace SELVARIA.UI {
    /// <summary>
    /// Attach to a button so that when clicked, it will set the selected case.
    /// </summary>
    public class EpisodeButton : MonoBehaviour {
        [SerializeField]
        private Sprite completedButton;
        [SerializeField]
        private Sprite completedButtonPress;

        [SerializeField]
        private bool isPromo = false;

        public Sprite CompletedButton { get { return completedButton; } }
        public Sprite CompletedButtonPress { get { return completedButtonPress; } }

        private EpisodeButtonState currentState;

        public enum EpisodeButtonState {
            Disabled = 0,
            Incomplete = 1,
            Complete = 2
        }

        private Button button;

        private GameObject episodeSelectObj;
        private GameObject completedBadgeObj;
        private GameObject playAgainObj;
        private Text episodeNumber;
        private Text episodeTitle;
        private Text episodeDescription;

        /// <summary>
        /// Stays -1 until InitPromo or Init assigns a case.
        /// </summary>
        private int caseNumber = -1;

        private Dictionary<EpisodeButtonState, Action> SetStyle;

        #region Initializers

        private void Awake() {
            button = GetComponent<Button>();

            // Built before InitPromo below runs, because that call to ChangeState looks the state
            // up here.
            SetStyle = new Dictionary<EpisodeButtonState, Action>() {
                {EpisodeButtonState.Disabled, SetStyleDisabled},
                {EpisodeButtonState.Incomplete, SetStyleIncomplete},
                {EpisodeButtonState.Complete, SetStyleComplete }
            };

            if (isPromo) {
                InitPromo();
            }
        }

        private void InitPromo() {
            // The menu root is taken as the fifth ancestor, so the promo button must sit exactly
            // that deep. HandleClick destroys this object.
            episodeSelectObj = transform.parent.parent.parent.parent.parent.gameObject;

            caseNumber = 0;
            completedBadgeObj = transform.Find("CompletedBadge").gameObject;
            playAgainObj = transform.Find("PlayAgainText").gameObject;

            // A missing icon or Image is logged as a warning, and the badge keeps whatever sprite
            // it already had.
            try {
                completedBadgeObj.GetComponent<Image>().sprite = Library.GetIcon("episode" + caseNumber);
            }
            catch (Exception e) {
                Logger.LogCoreWarning("Mising icon for case {0}. Exception: {1}", caseNumber, e.Message);
            }

            episodeTitle = transform.Find("Text").GetComponent<Text>();
            
            if (isPromo) {
                ChangeState(EpisodeButtonState.Incomplete);
            }
            else if (PlayerManager.HasItem("episode" + caseNumber)) {
                ChangeState(EpisodeButtonState.Complete);
            }
            else {
                ChangeState(EpisodeButtonState.Incomplete);
            }
        }

        /// <summary>
        /// Fills a regular button from episode data. The instigator is the menu object that a click
        /// later destroys. Promo buttons refuse this call and keep their editor setup.
        /// </summary>
        public void Init(EpisodeInfoItem info, GameObject instigator) {
            if (isPromo) {
                Logger.LogUIWarning("Cannot initialize a promo case dynamically. It should be set up in the editor. Uncheck isPromo if this was set by mistake.");
                return;
            }

            episodeSelectObj = instigator;

            caseNumber = info.epNumber;
            var titleTransform = transform.Find("Title");
            // In this layout the badge and the play-again text sit under the Title child, while in
            // the promo layout they are direct children.
            completedBadgeObj = titleTransform.Find("CompletedBadge").gameObject;
            playAgainObj = titleTransform.Find("PlayAgainText").gameObject;

            try {
                completedBadgeObj.GetComponent<Image>().sprite = Library.GetIcon("episode" + info.epNumber);
            }
            catch (Exception e) {
                Logger.LogCoreWarning("Mising episode icon (achievement badge) for case {0}. Exception: {1}", info.epNumber, e.Message);
            }

            episodeTitle = transform.Find("Title/TitleText").GetComponent<Text>();
            episodeNumber = transform.Find("Title/EpisodeNumber").GetComponent<Text>();
            episodeNumber.text = info.epNumber + ".";
            episodeTitle.text = info.epName.ToUpper();

            episodeDescription = transform.Find("Description/DescriptionText").GetComponent<Text>();
            // A '|' in the description marks a line break. For example, "A|B" shows A and B on
            // separate lines.
            episodeDescription.text = info.epDescription.Replace("|", Environment.NewLine);

            // Unreleased episodes are disabled regardless of progress. A released episode is shown
            // as Complete when the player holds the item "episode" plus its number.
            if (!info.isReleased) {
                ChangeState(EpisodeButtonState.Disabled);
            }
            else if (PlayerManager.HasItem("episode" + caseNumber)) {
                ChangeState(EpisodeButtonState.Complete);
            }
            else {
                ChangeState(EpisodeButtonState.Incomplete);
            }
        }
        #endregion

        /// <summary>
        /// The state is recorded before styling. Any exception from the style method is logged as a
        /// warning instead of propagating, so styling can stop partway through.
        /// </summary>
        public void ChangeState(EpisodeButtonState state) {
            try {
                currentState = state;
                SetStyle[currentState].Invoke();
            } catch (Exception e) {
                Logger.LogUIWarning("Failed to set episode button style. " + e.Message);
            }
        }

        #region Styling
        private void SetStyleDisabled() {
            SetAlpha(0.25f);
            completedBadgeObj.SetActive(false);
            playAgainObj.SetActive(false);
            button.interactable = false;
        }

        private void SetStyleIncomplete() {
            SetAlpha(1f);
            completedBadgeObj.SetActive(false);
            playAgainObj.SetActive(false);
            button.interactable = true;
        }

        private void SetStyleComplete() {
            // Gold tint, 155/125/25 on the 0–255 scale, for the number of a completed regular
            // episode.
            var yellow = new Color(155.0f / 255.0f, 125.0f / 255.0f, 25.0f / 255.0f);

            playAgainObj.SetActive(false);

            // ColorBlock is a struct, so it is copied, edited and assigned back for the change to
            // take effect.
            var colorBlock = button.colors;
            colorBlock.pressedColor = Color.white;
            button.colors = colorBlock;
            // Sprite swap makes the highlighted and pressed states show the completed sprites set
            // below, instead of color tints.
            button.transition = Selectable.Transition.SpriteSwap;

            var img = button.targetGraphic.GetComponent<Image>();
            if (img != null) {
                img.color = Color.white;
                img.sprite = completedButton;
            } else {
                Logger.LogUIWarning("Target image not found for completed button in episode selection.");
            }

            var state = new SpriteState();
            state.highlightedSprite = completedButton;
            state.pressedSprite = completedButtonPress;
            button.spriteState = state;
            
            // A promo button has no episode number.
            if (!isPromo) {
                episodeNumber.GetComponent<Text>().color = yellow;
            }

            completedBadgeObj.SetActive(true);
        }
        #endregion

        #region Event Handlers
        /// <summary>
        /// Subscribes to the static case-complete event. The matching unsubscribe in OnDisable
        /// stops a disabled or destroyed button from being called.
        /// </summary>
        private void OnEnable() {
            button.onClick.AddListener(HandleClick);
            PlayerManager.onCaseComplete += MarkAsComplete;
        }

        private void OnDisable() {
            button.onClick.RemoveListener(HandleClick);
            PlayerManager.onCaseComplete -= MarkAsComplete;
        }

        /// <summary>
        /// Decision order: the current case only closes the menu. For a completed regular case, a
        /// started case resumes; otherwise the first click shows the play-again prompt and a second
        /// click resets and restarts the case. Anything else, including the promo, simply selects
        /// the case.
        /// </summary>
        private void HandleClick() {
            if (PlayerManager.currentCase == caseNumber) {
                Destroy(episodeSelectObj);
                return;
            }

            if (PlayerManager.HasCompletedCase(caseNumber) && !isPromo) {
                // Resume path: a completed case that is marked as started is selected again
                // without a reset.
                if (PlayerManager.HasStartedCase(caseNumber)) {
                    PlayerManager.SetCase(caseNumber, false);
                    Destroy(episodeSelectObj);
                }
                else if (!playAgainObj.activeInHierarchy) {
                    if (!isPromo) {
                        episodeNumber.gameObject.SetActive(false);
                    }

                    completedBadgeObj.SetActive(false);
                    episodeTitle.gameObject.SetActive(false);
                    playAgainObj.SetActive(true);

                    Logger.LogUI("Play again activated for {0}", gameObject.name);
                }
                else {
                    // Second click: clears the case's progress, selects it, and marks it as
                    // started, so later clicks take the resume path above.
                    Logger.LogUI("Resetting case {0} via UI button.", caseNumber);
                    PlayerManager.ResetCase(caseNumber);
                    PlayerManager.SetCase(caseNumber, false);
                    PlayerManager.SetStartedCase(caseNumber, true);
                    Destroy(episodeSelectObj);
                }
            }
            else {
                PlayerManager.SetCase(caseNumber, false);
                Destroy(episodeSelectObj);
            }
        }

        /// <summary>
        /// Every enabled button receives every completion event. Only the button whose caseNumber
        /// matches restyles itself.
        /// </summary>
        private void MarkAsComplete(int num) {
            if (num != caseNumber) {
                return;
            }

            ChangeState(EpisodeButtonState.Complete);
        }
        #endregion

        #region Helpers
        /// <summary>
        /// Sets the title's alpha. For regular buttons it also sets the alpha of the Title and
        /// Description images and the number and description texts.
        /// </summary>
        private void SetAlpha(float alpha) {
            Color newColor;
            newColor = episodeTitle.color;
            newColor.a = alpha;
            episodeTitle.color = newColor;

            if (!isPromo) {
                var img = transform.Find("Title").GetComponent<Image>();
                newColor = img.color;
                newColor.a = alpha;
                img.color = newColor;

                newColor = episodeNumber.color;
                newColor.a = alpha;
                episodeNumber.color = newColor;

                img = transform.Find("Description").GetComponent<Image>();
                newColor = img.color;
                newColor.a = alpha;
                img.color = newColor;

                newColor = episodeDescription.color;
                newColor.a = alpha;
                episodeDescription.color = newColor;
            }
        }
        #endregion
    }
}
