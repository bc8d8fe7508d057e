/*
 * Debug menu folder button; a click passes its own GameObject, whose name is the target folder, to
 * the enclosing screen.
 */
using UnityEngine;
using UnityEngine.UI;

public class debugmenusubdirbutton: debugmenucomponent {
    
    public Button changeDirButton;
    
	void Start () {
	}
	
	void Update () {
	
	}

    
    public void OnClick() {
        
        // call debug menu component
        GetComponentInParent<debugmenuscreen>().OnChangeDirButtonClicked ( this.gameObject );
    }
}
