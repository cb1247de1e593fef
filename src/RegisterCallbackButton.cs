using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Base for a button whose callback belongs to one controller at a time; it stays hidden and
/// non-interactable until SetAction.
/// </summary>
public abstract class RegisterCallbackButton : MonoBehaviour 
{
	public delegate void OnButtonDisabled();

	public delegate void OnButtonActivated();

	public OnButtonDisabled onButtonDisabled;
	public OnButtonActivated onButtonActivated;

	protected Button button;
	protected Image image;

	public System.Object controllerId;
	protected System.Action action;
	
	/// <summary>
	/// Throws if no Image is found here or in children, or no Button is on this object; leaves the
	/// button hidden and disabled.
	/// </summary>
	protected virtual void Init()
	{
		//search this object for image
		this.image = gameObject.GetComponent<Image>();

		//search all children for image
		if (image == null)
		{
			image = gameObject.GetComponentInChildren<Image>();
		}

		if (image == null)
		{
			throw new UnityException(string.Format("{0} has no image for button!", gameObject));
		}

		//search this object for button
		button = gameObject.GetComponent<Button>();

		if (this.button == null)
		{
			throw new UnityException(string.Format("{0} has no button!", gameObject));
		}
		
		SetImageEnabled(false);
		this.button.interactable = false;
	}
	
	public virtual void Hit()
	{	
		if (action != null)
		{
			SELVARIA.Logger.Log("Running {0} button action set by {1}.", this, controllerId);
			action();	
		}
		else
		{
			SELVARIA.Logger.LogError("No action for button but button is enabled!");
		}
	}

	//use this if you need additional/custom effects for button enabling
	protected virtual void SetImageEnabled(bool en)
	{
		// Covers this object as well as its children; inactive children are skipped.
		Image[] imgs = gameObject.GetComponentsInChildren<Image>();

		foreach (Image img in imgs)
		{
			img.enabled = en;
		}
	}
	
	/// <summary>
	/// A later caller takes over the button, replacing the previous controller's action without
	/// notifying it.
	/// </summary>
	public virtual void SetAction(object identifier, System.Action action)
	{
		if (onButtonActivated != null)
		{
			onButtonActivated();
		}
		
		this.controllerId = identifier; //register who is controlling the button	
		this.action = action; //save the callback
		SetImageEnabled(true); //enable button
		this.button.interactable = true; //enable all scripts to detect button being hit
	}
	
	public virtual void UnsetAction(object identifier)
	{
		//this may have been unset by another object,
		//only dissociate button action if WE originally set the button.
		if (controllerId == identifier)
		{
			if (onButtonDisabled != null)
			{
				onButtonDisabled();
			}

			action = null; //remove callback
			SetImageEnabled(false); //disable button			
			this.button.interactable = false; //disable button	
		}
	}
}
