/*
 * Builds a browsable debug menu from slash-separated item keys. A path string selects a folder,
 * Draw rebuilds one UI row per subfolder and per item under that folder, and clicks on folder rows
 * feed their GameObject name back into ChangeDir. The current path is static, so reopening the
 * screen returns to the last folder viewed. Rows are created from prefabs chosen by item type and
 * parented under OptionList, and a DebugMenuRefreshEvent received while enabled redraws the
 * current folder.
 */
using UnityEngine;
using System.Collections.Generic;

using leash.core.logging;
using leash.core.subsystems;
using leash.core.localization.ui;
using leash.game.localization;
using leash.core.debug;

/// <summary>
/// Controls the DebugMenu screen shown on devices/editor.
/// </summary>
public class debugmenuscreen : MonoBehaviour {

    // save the currentDir between instances of this class
    static string currentDir = string.Empty;
    /// <summary>
    /// Prefabs instantiated per row; an item's value type picks which one, and subDirPrefab serves
    /// both folder rows and the back row.
    /// </summary>
    public GameObject IntsliderPrefab;
    public GameObject FloatsliderPrefab;
    public GameObject checkboxPrefab;
    public GameObject subDirPrefab;
    public GameObject actionButtonPrefab;
    public GameObject stringModifierPrefab;
    public GameObject OptionList;
    public TMPro_LocalizedLabel dirLabel;
    
    /// <summary>
    /// Folder name meaning "go up one level"; it is also the GameObject name of the back row, which
    /// is how ChangeDir recognises a click on it.
    /// </summary>
    private const string sPrevDir = "../";
    private ZEventBank m_EventBank;
    
    #region unity_functions
    
    /// <summary>
    /// Redraw is tied to the enabled lifetime: the listener is added here and removed in OnDisable,
    /// so refresh events raised while disabled are not handled.
    /// </summary>
    private void OnEnable() {
        m_EventBank = new ZEventBank (
            ZEventBank.Listener<DebugMenuRefreshEvent>(e => Draw())
        );
    }

    private void OnDisable() {
        m_EventBank.RemoveAll();
    }

    private void Start () {

        // The saved path is cleared and then reapplied through ChangeDir, which appends it to the
        // empty root; e.g. a saved "Audio/System" becomes currentDir "Audio/System" again and is
        // drawn.
        string appendDir = currentDir;
        currentDir = string.Empty;

        // have we viewed this debug menu in this session? navigate to previous directory
        ChangeDir ( appendDir );
    }
    
    #endregion

    #region directory_functions

    /// <summary>
    /// Updates the static path from one segment and redraws. "../" trims the last segment
    /// ("Audio/System" becomes "Audio", "Audio" becomes empty), a non-empty name is appended with a
    /// slash separator ("Audio" plus "Gain" gives "Audio/Gain"), and an empty string resets to the
    /// root.
    /// </summary>
    void ChangeDir ( string sAppendedDir ) {

        // did we click back to previous folder?
        if ( sAppendedDir == sPrevDir )
        {
            int lastSlash = currentDir.LastIndexOf ( '/' );

            if ( lastSlash < 0 )
                currentDir = string.Empty; // blank
            else 
                currentDir = currentDir.Substring(0, lastSlash);
        }
        // else we clicked a directory sAppendedDir and add that to the path
        else if ( sAppendedDir.Length > 0 )
        {
            // add a slash to our list
            if ( currentDir.Length > 0 )
                currentDir += "/";

            currentDir += sAppendedDir;
        }
        else
        {
            currentDir = sAppendedDir;
        }

        Draw();
    }
    
    #endregion //directory_functions

    #region drawing_functions
    /// <summary>
    /// Rebuilds the whole list for currentDir: old rows are destroyed, then the back row (except at
    /// the root), the sorted folder rows and the sorted item rows are created in that order.
    /// </summary>
    void Draw () {

        // The path itself is used as the localization key for the folder label.
        dirLabel.LocalizedString = PetsLocalization.CreateLocString("strings", currentDir);
        
        // create a directory listing and sort it
        Dictionary<string, string> subDirectories = new Dictionary<string, string>();
        List<DebugMenuItem> debugItems = new List<DebugMenuItem>();

        // Both collections are passed by ref for DebugMenu to fill for currentDir; the
        // dictionary's values later become folder row names.
        DebugMenu.GetDebugMenuItems(currentDir, ref debugItems, ref subDirectories);

        // Items sort by ordinal, case-sensitive key, while folders below sort by key ignoring
        // case.
        debugItems.Sort((p1, p2) => string.CompareOrdinal(p1.Key, p2.Key));
        
        // destroy the old list of instantiated options
        UIGlobal.DestroyChildren ( OptionList );
        
        // create previous dir button if this is not the root folder
        if ( currentDir.Length > 0 ) {
            GameObject newPrevOption = CreateOption ( OptionList, subDirPrefab );
            newPrevOption.name = sPrevDir;
            
            // A row whose prefab lacks the button component is still shown but gets no name text
            // or setup.
            debugmenusubdirbutton oSubDirButton = newPrevOption.GetComponent<debugmenusubdirbutton>();
            if ( oSubDirButton != null ) {
                oSubDirButton.NameString = sPrevDir;
                oSubDirButton.changeDirButton.gameObject.name = sPrevDir;
                oSubDirButton.SetupComponent ();
            }
        }
        
        // create sub directory links
        List<string> sortedDirectoryListNames = new List<string> ( subDirectories.Keys );
        sortedDirectoryListNames.Sort ( System.StringComparer.OrdinalIgnoreCase );
        foreach (var subDirName in sortedDirectoryListNames) {
            // The dictionary value, not the key, becomes the GameObject name, so it is what
            // ChangeDir receives when the row is clicked.
            string directoryComponentName = subDirectories[subDirName];
            GameObject directoryComponent = CreateOption ( OptionList, subDirPrefab );
            directoryComponent.name = directoryComponentName;
            
            debugmenusubdirbutton directoryComponentObject = directoryComponent.GetComponent<debugmenusubdirbutton>();
            if ( directoryComponentObject != null ) {
                directoryComponentObject.NameString = directoryComponentName;
                directoryComponentObject.changeDirButton.gameObject.name = directoryComponentName;
                directoryComponentObject.SetupComponent ();
            }
        }
        
        // create debug items
        foreach ( DebugMenuItem item in debugItems ) {
            
            GameObject optionComponent = null;
            // Item types without a case here leave optionComponent null and produce no row.
            switch ( item.ValueType ) {
                case DebugMenuItem.Type.Bool:
                    optionComponent = CreateOption ( OptionList, checkboxPrefab );
                    break;
                case DebugMenuItem.Type.Float:
                    optionComponent = CreateOption ( OptionList, FloatsliderPrefab );
                    break;
                case DebugMenuItem.Type.Int:
                    optionComponent = CreateOption ( OptionList, IntsliderPrefab );
                    break;
                case DebugMenuItem.Type.Action:
                    optionComponent = CreateOption ( OptionList, actionButtonPrefab );
                    break;
                case DebugMenuItem.Type.String:
                    optionComponent = CreateOption ( OptionList, stringModifierPrefab );
                    break;
            }
                
            if ( optionComponent != null ) {
                debugmenucomponent componentObject = optionComponent.GetComponent<debugmenucomponent>();
                if ( componentObject ) {
                    
                    componentObject.oItem = item;
                    // get the directory name - set it to the name
                    string [] splitArray = item.Key.Split ( '/' );
                    // Only the last key segment is displayed; e.g. "Audio/System Gain" shows as
                    // "System Gain".
                    string itemName = splitArray[ splitArray.Length - 1 ];
                    
                    componentObject.NameString = itemName;
                    componentObject.SetupComponent ();
                }
            }
        }
    }
    #endregion
    
    #region option_functions
    
    /// <summary>
    /// Instantiates a prefab under parent with zero local position, identity rotation and unit
    /// scale, and copies the parent's layer so the row renders alongside it; with a null parent the
    /// instance is returned unparented and unchanged.
    /// </summary>
    public GameObject CreateOption ( GameObject parent, GameObject prefab ) {
        GameObject newObj = (GameObject)Instantiate ( prefab );
        
        if ( newObj != null && parent != null ) {
            Transform transform = newObj.transform;
            transform.SetParent ( parent.transform );
            transform.localPosition = Vector3.zero;
            transform.localRotation = Quaternion.identity;
            transform.localScale = Vector3.one;
            
            newObj.layer = parent.layer;
        }
        
        return newObj;
    }
    
    #endregion

    #region input_handling
    /// <summary>
    /// Called by folder buttons with their own GameObject; its name is the segment or "../" passed
    /// to ChangeDir.
    /// </summary>
    public void OnChangeDirButtonClicked ( GameObject button ) {

        ChangeDir ( button.name );    
    }
    #endregion 
}
