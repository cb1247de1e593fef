using System;
using System.Collections;
using System.Collections.Generic;
using TouchScript.Gestures;
using UnityEngine;
using UnityEngine.UI;

namespace SELVARIA.Proto
{
    /// <summary>
    /// Iron puzzle: dragging the eraser clears pixels from a copy of the painting's texture until
    /// enough of it is transparent, then rewards are granted.
    /// </summary>
    public class AG803_Iron_Painting : MonoBehaviour, SELVARIA.Toolkit.IResetable
    {
		[SerializeField] private Sprite wrinkledPaintingSprite;
		public GameObject wrinkledPainting;
		public GameObject eraserObj;
		public GameObject usedWithColliderObj;

		/// <summary>
		/// Puzzle completes once 70.6% of the sprite's pixels have alpha below 1.
		/// </summary>
		private const float requiredCompletionPercent = 0.706f;
		/// <summary>
		/// Brush radius in texture pixels, so one stamp covers a square of up to 168 x 168 pixels.
		/// </summary>
		private const int brushRadius = 84;
		private const float eraserAnimScaleMult = 3.5f;
		private const float eraserAnimDuration = 1.5f;

		private TouchScript.Gestures.PressGesture press;
		private TouchScript.Gestures.ReleaseGesture release;

		private Texture2D copyTex;
		private Vector3 previousPos;

		private bool isComplete;

		private bool isCheckDeltaMovementRunning;
		private bool isCheckForCompletionRunning;

		public List<PaintingReward> rewards = new List<PaintingReward>();

		[Serializable]
		public class PaintingReward
		{
			public string reawrdName;
			public int rewardState;
		}

		private void Awake()
		{
			ResetContent();
		}

		private void StartPuzzle(string itemUsed)
		{
			// Iron used with the painting to start puzzle
			if (itemUsed == "iron")
			{
				eraserObj.SetActive(true);
			}
		}

		private void OnEnable()
		{
			// These can run alongside the ones started in ResetContent. Passing a new enumerator
			// to StopCoroutine in OnDisable matches no running coroutine.
			StartCoroutine(CheckDeltaMovement());
			StartCoroutine(CheckForCompletion());
			Toolkit.Interactable.itemUsedWith += StartPuzzle;
		}

		private void OnDisable()
		{
			Toolkit.Interactable.itemUsedWith -= StartPuzzle;
			StopCoroutine(CheckForCompletion());
			StopCoroutine(CheckDeltaMovement());
		}

		/// <summary>
		/// Continuously check whether or not the eraser was moved. If it was moved, increment the puzzle.
		/// </summary>
		private IEnumerator CheckDeltaMovement()
		{
			isCheckDeltaMovementRunning = true;
			previousPos = eraserObj.transform.position;

			while (!isComplete)
			{
				// When ever there is a differnece between the eraser's current and previous positions, start erasing.
				if (Mathf.Abs((eraserObj.transform.position - previousPos).magnitude) > 0.1f)
				{
					// Erase a 2D section from the 3D plane gameobject.
					EraseBlock();
					// Points the eraser's up vector along the direction of travel.
					eraserObj.transform.up = (eraserObj.transform.position - previousPos).normalized;
					previousPos = eraserObj.transform.position;
				}
				yield return new WaitForSeconds(0.025f);
			}

			isCheckDeltaMovementRunning = false;
			yield break;
		}

		/// <summary>
		/// Continuously check if we have completed the puzzle.
		/// </summary>
		private IEnumerator CheckForCompletion()
		{
			isCheckForCompletionRunning = true;

			// Once the threshold is reached, this loop exits the same frame, so rewards are added
			// only once per reset.
			while (!isComplete)
			{
				// Not complete if we the percentage is below what's required to finish the puzzle.
				if (PercentComplete() < requiredCompletionPercent)
				{
					yield return new WaitForSeconds(1.0f);  // Don't check again for 1 second.
				}
				else 
				{
					Logger.LogRoom("Completed painting on ground room");
					isComplete = true;
					MessageManager.InvokeMessage("finished_painting_puzzle", true);

					foreach(var reward in rewards)
					{
						PlayerManager.AddItem(reward.reawrdName, reward.rewardState);
					}

					StartCoroutine(EraserDestroyAnimation(eraserObj.transform.localScale, eraserObj.transform.localScale * eraserAnimScaleMult, eraserAnimDuration));
				}
			}

			isCheckForCompletionRunning = false;
			yield break;
		}

		/// <summary>
		/// After completing the puzzle, play an animation of the eraser growing and fading out.
		/// </summary>
		/// <param name="value"> The duration of the animation</param>
		public IEnumerator EraserDestroyAnimation(Vector3 startSize, Vector3 endSize, float value)
		{
			eraserObj.GetComponent<DragObject>().enabled = false;

			SpriteRenderer eraserRend = eraserObj.GetComponent<SpriteRenderer>();
			Color eraserCol = eraserRend.color;

			SpriteRenderer wrinkledPaintingRend = wrinkledPainting.GetComponent<SpriteRenderer>();
			Color paintingCol = wrinkledPaintingRend.color;

			// value is the duration in seconds; t goes from 0 to 1 over that time, so 1.5 s gives
			// a rate of about 0.667 per second.
			float rate = 1.0f / value;
			float t = 0.0f;

			while (t < 1.0f)
			{
				t += Time.deltaTime * rate;
				eraserObj.transform.localScale = Vector3.Lerp(startSize, endSize, Mathf.SmoothStep(0.0f, 1.0f, t));
				eraserRend.color = new Color(eraserCol.r, eraserCol.g, eraserCol.b, Mathf.SmoothStep(eraserCol.a, 0.0f, t));
				wrinkledPaintingRend.color = new Color(paintingCol.r, paintingCol.g, paintingCol.b, Mathf.SmoothStep(paintingCol.a, 0.0f, t));

				yield return null;
			}

			eraserObj.SetActive(false);
			wrinkledPainting.SetActive(false);

			yield return null;
		}

		/// <summary>
		/// Erases a 2D section the texture of the 3D plane that the texture resides on.
		/// </summary>
		private void EraseBlock()
		{
			RaycastHit hit;
			// Casts along world +Z from the eraser, so the painting must lie in front of it in
			// that direction with a MeshCollider carrying UVs.
			if (!Physics.Raycast(eraserObj.transform.position, Vector3.forward, out hit))
				return;

			MeshCollider meshCollider = hit.collider as MeshCollider;
			SpriteRenderer rend = meshCollider.transform.GetComponentInParent<SpriteRenderer>();
			Vector2 pixelUV = hit.textureCoord;

			// Converts UVs to sprite-rect pixels and offsets by the rect origin, which supports
			// sprites packed in an atlas.
			Rect origRect = rend.sprite.rect;
			pixelUV.x *= origRect.width;
			pixelUV.y *= origRect.height;

			int pixelUVx = (int)(pixelUV.x + origRect.x);
			int pixelUVy = (int)(pixelUV.y + origRect.y);

			var maxWidth = (int)(origRect.x + origRect.width) - 1;
			var maxHeight = (int)(origRect.y + origRect.height) - 1;

			for (int i = -brushRadius; i < brushRadius; i++)
			{
				for (int j = -brushRadius; j < brushRadius; j++)
				{
					// Circle brush shape. Anything with i^2 + j^2 < r^2 is inside the circle.
					if (i * i + j * j < brushRadius * brushRadius)
					{
						// Clamping to the rect's last row and column stacks off-edge brush pixels
						// onto its border, so painting at an edge never reaches neighbouring atlas content.
						copyTex.SetPixel(Mathf.Clamp(pixelUVx + j, (int)origRect.x, maxWidth), Mathf.Clamp(pixelUVy + i, (int)origRect.y, maxHeight), Color.clear);
					}
				}
			}

			// Uploads the whole texture to the GPU on every erase, which costs more on large
			// textures.
			copyTex.Apply();
		}

		/// <summary>
		/// Returns what percentage of the texture was complete 
		/// </summary>
		private float PercentComplete()
		{
			SpriteRenderer rend = wrinkledPainting.GetComponent<SpriteRenderer>();

			Rect origRect = rend.sprite.rect;
			Color[] pixels = copyTex.GetPixels((int)origRect.x, (int)origRect.y, (int)origRect.width, (int)origRect.height);

			int count = pixels.Length;
			int numErasedPixels = 0;

			for (int i = 0; i < count; i++)
			{
				// If the pixels at this index are transparent, then it was erased.
				if (pixels[i].a < 1.0f)
				{
					numErasedPixels += 1;
				}
			}

			return numErasedPixels / (float)count;
		}

		public void ResetContent()
		{
			SpriteRenderer wrinkledPaintingRend = wrinkledPainting.GetComponent<SpriteRenderer>();

			// Reset the eraser.
			eraserObj.SetActive(false);
			eraserObj.GetComponent<SpriteRenderer>().color = Color.white;
			eraserObj.transform.position = new Vector3(0, 0, -0.5f);
			eraserObj.transform.rotation = Quaternion.identity;
			eraserObj.transform.localScale = new Vector3(0.2f, 0.2f, 0.2f);
			eraserObj.GetComponent<DragObject>().enabled = true;

			// Reset the initial value of the puzzle.
			wrinkledPainting.GetComponent<SpriteRenderer>().color = Color.white;
			wrinkledPainting.SetActive(true);
			usedWithColliderObj.SetActive(true);

			// Make a copy of the painting's texture so we can erase it; the last reset's copy goes.
			if (copyTex != null)
				Destroy(copyTex);
			copyTex = Instantiate(wrinkledPaintingSprite.texture);
			var props = new MaterialPropertyBlock();
			props.SetTexture("_MainTex", copyTex);
			wrinkledPaintingRend.SetPropertyBlock(props);
			wrinkledPaintingRend.sprite = wrinkledPaintingSprite;

			isComplete = false;

			// The flags stop a reset from starting a second copy of either loop while one is still
			// running.
			if (!isCheckDeltaMovementRunning)
			{
				StartCoroutine(CheckDeltaMovement());
			}

			if (!isCheckForCompletionRunning)
			{
				StartCoroutine(CheckForCompletion());
			}	
		}
    }
}
