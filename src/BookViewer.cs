/*
 * Shows a book as a sequence of images from streaming assets, one page at a time, on a child
 * RawImage. SetTextureSize must run after enabling: it creates the texture that each page load
 * fills and loads the current page. NextPage and PrevPage then move within the page list. While
 * enabled, the object holds the fader's black-screen lock, plus the drawer's fullscreen lock once
 * SetTextureSize has run. Any state change, content clear or room change deactivates it. OnDisable
 * releases both locks, unsubscribes the handlers and destroys the texture.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using SELVARIA;

public class BookViewer : MonoBehaviour
{
	public Texture2D targetTex = null;
	public int currentPage = 0;
	public string baseDir = "";
	public string[] pages;
	private GameObject NextPageObj, PrevPageObj;
	public GameObject h_NextPageObj, h_PrevPageObj;
    public ScrollRect scrollRect;
    private RectTransform[] allRectTrans;

	private bool transitioning = false;
	private RawImage img 		= null;

	private int buttonConfiguration = 2;

	void OnEnable()
	{
		// Every handler added here is removed in OnDisable. onStateChanged gets two handlers, and
		// both of them deactivate the object.
		GameManager.onStateChanged += DisableOnChange;
		GameManager.onClearContent += DisableOnChange;
		GameManager.onRoomChanged += DisableOnChangeRoom;

		GameManager.onStateChanged  += GameManager_OnStateChanged;

		SELVARIA.UI.Fader.Instance.BlackScreenLock.Acquire(this);

		img = GetComponentInChildren<RawImage>();
		// Reopening the book always starts again from the first page.
		currentPage = 0;
	}

    private void DisableOnChangeRoom(string roomName)
    {
        DisableOnChange();
    }

    private void DisableOnChange()
    {
        this.gameObject.SetActive(false);
    }

    private void GameManager_OnStateChanged()
	{
		gameObject.SetActive(false);
	}

	void OnDisable()
	{
		SELVARIA.UI.Fader.Instance.BlackScreenLock.Release(this);

        SELVARIA.GameManager.onRoomChanged -= DisableOnChangeRoom;
        SELVARIA.GameManager.onStateChanged  -= DisableOnChange;
        SELVARIA.GameManager.onClearContent  -= DisableOnChange;
        SELVARIA.GameManager.onStateChanged  -= GameManager_OnStateChanged;
        SELVARIA.UI.DrawerController.Instance.FullscreenLock.Release(this);

		img.texture = null;
		// The texture is owned here, so each opening creates a new one in SetTextureSize.
		Destroy(targetTex);
	}

	public void OnValueChanged(Vector2 position)
	{
	}
	public void SetTextureSize(int x, int y)
	{
		img = GetComponentInChildren<RawImage>();

		SELVARIA.Logger.LogUI("Setting book texture size to {0}x{1}", x, y);
		targetTex = new Texture2D(x, y, TextureFormat.RGBA32, false);
		img.texture = targetTex;

		if(SELVARIA.UI.DrawerController.Instance != null)
			SELVARIA.UI.DrawerController.Instance.FullscreenLock.Acquire(this);

		LoadPage();
	}
	void LoadPage()
	{
		// quick and dirty, synchronous
		string path = Application.streamingAssetsPath + "/" + baseDir + "/" + pages[currentPage];
		// For example, baseDir "book" and page "p1.png" load streamingAssetsPath/book/p1.png.
		SELVARIA.Logger.LogUI("Loading image: {0}", path);
		WWW www = new WWW(path);

		// Blocks until the request finishes, so the bytes are complete before decoding.
		while (!www.isDone) {}
		
		var imgData = www.bytes;

        targetTex.LoadImage(imgData);
		SELVARIA.Logger.LogUI("Loaded image.");

		NextPageObj = h_NextPageObj;
		PrevPageObj = h_PrevPageObj;
		buttonConfiguration = 0;

		// With 3 pages, page 2 hides Next and pages 1 and 2 show Prev.
		NextPageObj.SetActive(currentPage < (pages.Length-1));
		PrevPageObj.SetActive(currentPage > 0);
	}

	IEnumerator FadeToPage(int pageNum)
	{
		// LoadPage is synchronous, so the flag is set and cleared within one call.
		if(transitioning)
			yield break;

		SELVARIA.SFXManager.Instance.PlaySound("page_turn");
		transitioning = true;
		
		currentPage = pageNum;
		
		LoadPage();

		transitioning = false;

	}



	public void NextPage()
	{
		// Stops the index from going past the last page.
		if(currentPage >= (pages.Length-1))
			return;

		StartCoroutine(FadeToPage(currentPage+1));
	}

	public void PrevPage()
	{
		if(currentPage == 0)
			return;

		StartCoroutine(FadeToPage(currentPage-1));
	}
}
