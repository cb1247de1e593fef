/*
 * Shows episodes as a horizontal carousel of cards, with at most three cards alive at once: left,
 * center and right around curCase, which stays in the range 0 to 8. OnEnable seeds curCase from
 * the player's current case, builds the cards through Reset and MakeCard, and plays a bounce-in.
 * NextCase and PrevCase start slide coroutines, which animate two cards, shift the three
 * references, build one new card at the far edge and snap positions with FixCardPositions. The
 * state field blocks overlapping slides and blocks opening a case during a slide. OpenCase and
 * RestartTutorial act on the centered case and then close the panel, which destroys its own
 * GameObject after the bounce-out.
 */
using UnityEngine;
using UnityEngine.UI;
using SELVARIA;
using SELVARIA.UI;
using System.Collections;

public class NewEpisodeSelection : MonoBehaviour {

	public enum EpisodeSelectState {
		Idle,			// Allow scrolling
		Scrolling,		// Busy scrolling
	}
	/// <summary>
	/// Index of the centered episode; Reset, NextCase and PrevCase keep it between 0 and 8.
	/// </summary>
	private int curCase;
	/// <summary>
	/// Scrolling lasts from the start of a slide until positions are snapped again, and while it is
	/// set, slides and OpenCase return early.
	/// </summary>
	private EpisodeSelectState state;

	/// Keep track of the cards so we can refresh them as needed
	private GameObject[] cards;
	/// <summary>
	/// A neighbour reference is null at an end of the range (left at case 0, right at case 8),
	/// which FixCardPositions turns into a disabled button.
	/// </summary>
	private GameObject leftCard;
	private GameObject centerCard;
	private GameObject rightCard;
	public Transform cardContainer;
	public GameObject cardPrefab;
	public GameObject archerCardPrefab;

	/// <summary>
	/// A slide computes t as elapsed time divided by this value, so with 2.0, one second in gives t
	/// = 0.5, and SmoothStep places the center card at -450 when scrollDist is 900.
	/// </summary>
	public float animationDuration;			// 2.0 works
	public float scrollDist = 900.0f;

	public Button nextButton;
	public Button prevButton;


	/// <summary>
	/// Clears any cards already under the container before the carousel builds its own.
	/// </summary>
	void Awake() {
		DestroyChildren();
	}

	/// <summary>
	/// Throws for an unknown case id. Case 0 gets the archer card, wired to RestartTutorial and
	/// OpenCase, and other cases get an episode card filled from the episode data. Passing false to
	/// SetParent keeps the card's local layout values.
	/// </summary>
	private GameObject MakeCard(int caseId) {
		EpisodeInfoItem episode = ApplicationManager.Instance.Episodes.GetEpisode(caseId);
		if (episode == null) {
			throw new UnityException(string.Format("Invalid episode: {0}", caseId));
		}
		GameObject card;
		if (caseId == 0)
			card = Instantiate(archerCardPrefab);
		else
			card = Instantiate(cardPrefab);
		card.transform.SetParent(cardContainer, false);
		if (caseId != 0)
			card.GetComponent<EpisodeSelectionCard>().Refresh(episode, OpenCase);
		else
			card.GetComponent<ArchersOfficeCard>().Refresh(RestartTutorial, OpenCase);
		return card;
	}

	void OnEnable () {
		// Clamps a negative current case, for example -1, to the first card.
		curCase = Mathf.Max(0, PlayerManager.currentCase);
		// Setting Idle on every enable means a slide that never finished cannot leave the carousel
		// locked.
		state = EpisodeSelectState.Idle;
		Reset();
		StartCoroutine(OpenAnim());
		BackButton.Instance.SetAndroidOnly(this, Close);
	}

	void OnDisable() {
		DestroyChildren();
		BackButton.Instance.UnsetAction(this);
	}

	void DestroyChildren() {
		foreach (Transform child in cardContainer) {
			Destroy(child.gameObject);
		}
	}

	/// <summary>
	/// Resets the current selection, making cards idle and reachable
	/// </summary>
	void Reset() {
		// For example, case 0 gives no left card, card 0 in the center and card 1 on the right,
		// and case 8 gives cards 7 and 8 with no right card.
		DestroyChildren();
		if (curCase > 0) {
			leftCard = MakeCard(curCase - 1);
		} else {
			leftCard = null;
		}
		centerCard = MakeCard(curCase);
		if (curCase < 8) {
			rightCard = MakeCard(curCase + 1);
		} else {
			rightCard = null;
		}
		FixCardPositions();
	}

	IEnumerator AnimateSlideLeft() {
		if (state != EpisodeSelectState.Idle) {
			yield break;
		}
		state = EpisodeSelectState.Scrolling;

		// The old left card would end up two places away, so it goes first, and the old center
		// takes its place after the slide.
		Destroy(leftCard);
		float start = Time.time;
		float t = 0;
		// On the final frame t exceeds 1 and SmoothStep clamps it, so both cards land exactly at
		// their end points.
		while (t <= 1) {
			t = (Time.time - start) / animationDuration;
			// converge the moving edge to zero
			centerCard.GetComponent<RectTransform>().anchoredPosition =
				new Vector2(Mathf.SmoothStep(0, -scrollDist, t), 0);
			// right edge to center
			rightCard.GetComponent<RectTransform>().anchoredPosition =
				new Vector2(Mathf.SmoothStep(scrollDist, 0, t), 0);
			yield return null;
		}

		// Update current case 
		curCase += 1;
		// Shifts the references one slot; moving from case 7 to case 8 leaves the right slot
		// empty.
		leftCard = centerCard;
		centerCard = rightCard;
		if (curCase < 8) {
			rightCard = MakeCard(curCase + 1);
		} else {
			rightCard = null;
		}
		FixCardPositions();
		// Idle is restored only after the positions and buttons are fixed.
		state = EpisodeSelectState.Idle;
	}

	IEnumerator AnimateSlideRight() {
		if (state != EpisodeSelectState.Idle) {
			yield break;
		}
		state = EpisodeSelectState.Scrolling;

		// Mirror of the left slide: the right card goes, the center moves to +scrollDist, and the
		// left card moves to the center.
		Destroy(rightCard);
		float start = Time.time;
		float t = 0;
		while (t <= 1) {
			t = (Time.time - start) / animationDuration;
			centerCard.GetComponent<RectTransform>().anchoredPosition =
				new Vector2(Mathf.SmoothStep(0, scrollDist, t), 0);
			// PrevCase only starts this when curCase is above 0, where a left card was built.
			leftCard.GetComponent<RectTransform>().anchoredPosition =
				new Vector2(Mathf.SmoothStep(-scrollDist, 0, t), 0);
			yield return null;
		}
		// Update current case
		curCase -= 1;
		rightCard = centerCard;
		centerCard = leftCard;
		if (curCase > 0) {
			leftCard = MakeCard(curCase - 1);
		} else {
			leftCard = null;
		}
		FixCardPositions();
		state = EpisodeSelectState.Idle;
	}

	/// <summary>
	/// Move cards to be idly arranged horizontally.
	/// </summary>
	void FixCardPositions () {

		// Disable prev/next buttons and move items to edge
		if (leftCard != null) {
			// Each arrow button is interactive exactly when a card exists on that side.
			leftCard.GetComponent<RectTransform>().anchoredPosition = new Vector2(-scrollDist, 0);
			prevButton.interactable = true;
		} else {
			prevButton.interactable = false;
		}
		if (centerCard != null) {
			centerCard.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
		}
		if (rightCard != null) {
			rightCard.GetComponent<RectTransform>().anchoredPosition = new Vector2(scrollDist, 0);
			nextButton.interactable = true;
		} else {
			nextButton.interactable = false;
		}
	}

	public void NextCase() {
		if (curCase < 8) {
			StartCoroutine(AnimateSlideLeft());
		}
	}

	public void PrevCase() {
		if (curCase > 0) {
			StartCoroutine(AnimateSlideRight());
		}
	}

	/// <summary>
	/// Closes the panel, restarts the tutorial and sets the case to the centered one. It enters the
	/// Room state only when that leaves the current case at 0, which is the archer card that wires
	/// this callback.
	/// </summary>
	public void RestartTutorial() {
		Close();
		Archer_Nexus.RestartTutorial();
		PlayerManager.SetCase(curCase, false);
		if (PlayerManager.currentCase == 0) {
			GameManager.changeState(GameState.Room, true);
		}
	}


	/* Open/Close functionality */

	public void Close() {
		// CloseAnim destroys the GameObject after the bounce-out, which runs OnDisable and clears
		// the cards and the back-button action.
		StartCoroutine(CloseAnim());
	}

	IEnumerator OpenAnim() {
		yield return SELVARIA.Toolkit.Util.BounceAnim(gameObject, 0.1f, 1.1f);
	}
	IEnumerator CloseAnim() {
		yield return SELVARIA.Toolkit.Util.BounceOutAnim(gameObject);
		Destroy(gameObject);
	}

	/// <summary>
	/// Ignored mid-slide or for unreleased episodes. Choosing the case already loaded while in the
	/// Room state skips everything and only closes.
	/// </summary>
	public void OpenCase() {
		if (state != EpisodeSelectState.Idle) {
			return;
		}
		EpisodeInfoItem episode = ApplicationManager.Instance.Episodes.GetEpisode(curCase);
		if (!episode.isReleased) {
			return;
		}
		
		// clear window if selecting case we're in
		if (curCase == 0 || PlayerManager.currentCase != curCase || GameManager.state != GameState.Room) {

			// A case that was completed but is not marked as started is reset and marked as
			// started, so it replays from scratch; case 0 is never reset.
			if (PlayerManager.HasCompletedCase(curCase) && curCase != 0 && !PlayerManager.HasStartedCase(curCase)) {
				SELVARIA.Logger.LogUI("Resetting case {0} via UI button.", curCase);
				PlayerManager.ResetCase(curCase);
				PlayerManager.SetStartedCase(curCase, true);
			}
			
			// Case 0 maps to the archer_nexus room. Outside the Room state the case is set and the
			// room stored as the last item for the state change to use.
			if (curCase == 0) {
				if (GameManager.state == GameState.Room) {
					RoomManager.Instance.showRoom("archer_nexus");
				} else {
					PlayerManager.SetCase(curCase, false);
					PlayerManager.SetLastItem("archer_nexus");
					GameManager.changeState(GameState.Room, false);
				}
			} else {
				// Other cases leave the AR state for the Room state, and in any other state they
				// only set the case.
				PlayerManager.SetCase(curCase, false);
				if (GameManager.state == GameState.AR) 
					GameManager.changeState(GameState.Room, false);
			}
		}
		Close();
	}
}
