/*
 * Fills a text field from a debug menu item's string and writes the field back to the item on
 * submit.
 */
using leash.core.debug;
using UnityEngine;

public class debugmenuinput : debugmenucomponent
{
	public UnityEngine.UI.InputField Input;
	
	public override void SetupComponent()
	{
		base.SetupComponent();
		Input.text = oItem.GetString();
	}
	
	public void OnInputSubmit()
	{
		oItem.UpdateStringValue(Input.text);
	}
}
