/*
 * Sets an outline flag and colour on this object's SpriteRenderer through a property block. The
 * outline is on while enabled, refreshed each frame and in the editor, and off when disabled.
 */
using UnityEngine;

[ExecuteInEditMode]
public class SpriteOutline : MonoBehaviour 
{
	public Color color = Color.white;
	private SpriteRenderer spriteRenderer;

	void OnEnable () 
	{
		spriteRenderer = GetComponent<SpriteRenderer>();

		UpdateOutline(true);
	}

	void OnDisable () 
	{
		UpdateOutline(false);
	}

	void Update () 
	{
		UpdateOutline(true);
	}

	void UpdateOutline(bool outline) 
	{
		MaterialPropertyBlock mpb = new MaterialPropertyBlock();
		// The current block is read first so other per-renderer properties survive the update.
		spriteRenderer.GetPropertyBlock(mpb);
		mpb.SetFloat("_Outline", outline ? 1f : 0f);
		mpb.SetColor("_OutlineColor", color);
		spriteRenderer.SetPropertyBlock(mpb);
	}
}
