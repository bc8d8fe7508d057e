/*
 * Drives the loading screen. Initialize shows the logo and loading text, then asks the dialog
 * manager for a loading-screen variation prefab and a pet-intro prefab. For each one present, it
 * hides the default elements and instantiates the prefab under ChildRoot. Other code can push
 * content with an AddToLoadingScreenEvent, subscribed in Awake and removed in OnDestroy. That
 * event adds the prefab and hides both the loading text and the defaults. Each created instance is
 * tracked, so RemoveAddedChild can destroy them together.
 */
using leash.core.behaviour;
using leash.core.logging;
using leash.core.subsystems;
using UnityEngine;
using System.Collections.Generic;
using leash.game.ui;

public class LoadingScreen : BaseBehaviour
{
    public LoadingScreen() : base(LogGroups.Loading, "LoadingScreen") { }
    
    public GameObject DefaultElements;
    public GameObject ChildRoot;
    public GameObject LoadingText;
    public GameObject Logo;

    /// <summary>
    /// Holds every instance made by AddChildPrefab until RemoveAddedChild destroys them.
    /// </summary>
    private List<GameObject> m_AddedPrefabs = new List<GameObject>();
    
    //
    // Public Methods
    //
    
    public GameObject AddChildPrefab(Object prefab)
    {
        // Instantiate the prefab as a child of this object
        GameObject instance = (GameObject) Instantiate(prefab);
        m_AddedPrefabs.Add(instance);
        UIPrefabber.UpdateMaterials(instance);
        // Passing false keeps the prefab's local transform values instead of preserving its world
        // placement.
        instance.transform.SetParent(ChildRoot.transform, false);
        
        // Center within the parent
        RectTransform childTransform = instance.GetComponent<RectTransform>();
        if (childTransform != null)
        {
            // A zero sizeDelta makes a child with stretched anchors fill ChildRoot exactly.
            childTransform.anchoredPosition = Vector3.zero;            
            childTransform.sizeDelta = Vector3.zero;
        }
        else
        {
            // Non-UI instances are reset to unit scale at the root's origin instead.
            instance.transform.localScale = Vector3.one;
            instance.transform.localPosition = Vector3.zero;
        }
        
        // Activate it
        instance.SetActive(true);

        return instance;        
    }

    public void SetLoadingTextVisible(bool visible) {
        UIGlobal.setActiveSafe(LoadingText, visible);
    }

    public void RemoveAddedChild()
    {
        for (int i = 0; i < m_AddedPrefabs.Count; i++)
        {
            ZDestroy.Destroy(m_AddedPrefabs[i]);
        }
        // Cleared so a later call does not try to destroy the same objects again.
        m_AddedPrefabs.Clear();
    }
    
    //
    // Unity
    //

    public void Initialize()
    {
        // Activate common elements
        UIGlobal.setActiveSafe(Logo, true);
        UIGlobal.setActiveSafe(LoadingText, true);

        IDialogManager dlgManager = SubsystemContainerSingleton<GameSystems>.Get<IDialogManager>();

        // Without a dialog manager, only the logo and loading text are shown and the defaults stay
        // visible.
        if (dlgManager == null) return;
        
        // Instantiate any variation elements
        Object loadingScreenPrefab = dlgManager.GetLoadingScreenVariationPrefab();
        if (loadingScreenPrefab != null)
        {
            EnableVariation(loadingScreenPrefab);
        }

        // Instantiate any variation elements
        GameObject petIntroPrefab = dlgManager.GetPetIntroPrefab();
        // Both variations may apply, and each one adds another child and reruns the wipe setup.
        if (petIntroPrefab != null)
        {
            EnableVariation(petIntroPrefab);
        }
    }
    
    //
    // MonoBehavior Overrides
    //
    
    void Awake()
    {
        ZEventSystem.AddListener<AddToLoadingScreenEvent>(OnAddToLoadingScreen);
    }
    
    void OnDestroy()
    {
        ZEventSystem.RemoveListener<AddToLoadingScreenEvent>(OnAddToLoadingScreen);
    }
    
    //
    // Helper Functions
    //
    
    void EnableVariation(Object prefab)
    {
        // Disable any defaults
        UIGlobal.setActiveSafe(DefaultElements, false);
        
        // Create an instance under this GameObject
        AddChildPrefab(prefab);

        // If it has a wipe, adjust the minimum duration to cover the projected variation load time
        UIScreenWipe wipe = GetComponentInChildren<UIScreenWipe>();
        // The wipe is searched for after the child is added, from this object down through its
        // hierarchy.
        if (wipe != null)
        {
            IDialogManager dlgManager = SubsystemContainerSingleton<GameSystems>.Get<IDialogManager>();
            if (dlgManager != null)
            {
                // Stretches the wipe to the manager's minimum loading-screen time.
                wipe.SetMinimumDuration(dlgManager.GetMinimumLoadingScreenTime());    
            }
        }
        else
        {
            Log.Warning("EnableVariation", "Couldn't find UIScreenWipe in LoadingScreen");
        }
    }
    
    void OnAddToLoadingScreen(AddToLoadingScreenEvent e)
    {
        AddChildPrefab(e.PrefabToAdd);
        SetLoadingTextVisible(false);
        // Pushed content replaces both the loading text and the default elements.
        UIGlobal.setActiveSafe(DefaultElements, false);
    }
    
}
