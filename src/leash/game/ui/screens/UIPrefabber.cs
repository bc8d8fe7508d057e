/*
 * Instantiates UI prefabs through the object pool and places them. A UIPrefabber component spawns
 * its m_Prefab on Awake under a new sibling anchor, copying its own local transform. It announces
 * awake, destroy and button-click moments through UIPrefabberEvent, and destroys the anchor, with
 * the spawned copy under it, when it goes away. The static Build helpers put a pooled copy under a
 * given object, under the UI root, or onto a Canvas at a screen position matching another
 * transform. CamToCam moves one transform to match another across two cameras.
 */
using UnityEngine;
using System;
using leash.game.ui;
using leash.core.subsystems;
using leash.core.assets;
using leash.core.platform;

public class UIPrefabberEvent : ZGameEvent
{
    public UIPrefabberEvent(UIPrefabber.etypes e, UIPrefabber p)
    {
        etype = e;
        instance = p;
    }

    public UIPrefabber.etypes etype {get; private set;}
    public UIPrefabber instance { get; private set; }
}

public class UIPrefabber : MonoBehaviour
{
    public enum etypes
    {
        awake,
        destroy,
        buttonClick,
        inputSubmit
    }

    public GameObject m_Prefab;
    public GameObject anchor { get; private set; }
    public GameObject instance { get; private set; }
    public string baseName { get; private set; }

    public static void UpdateMaterials(GameObject inst)
    {
    }

    void Awake()
    {
        // Stripping "(Clone)" gives the anchor the same name whether this component was placed in
        // the scene or instantiated.
        baseName = name.Replace("(Clone)", string.Empty);

        anchor = new GameObject(baseName);
        // The anchor is a sibling of this object, so the spawned copy sits outside this object's
        // hierarchy and is removed through the anchor in OnDestroy.
        anchor.transform.SetParent(transform.parent, false);

        instance = ObjectPoolController.Instantiate(m_Prefab);
        instance.transform.parent = anchor.transform;
        instance.transform.localPosition = transform.localPosition;
        instance.transform.localRotation = transform.localRotation;
        instance.transform.localScale = transform.localScale;
        instance.layer = m_Prefab.layer;

        ZEventSystem.Raise(new UIPrefabberEvent(UIPrefabber.etypes.awake, this));

        UpdateMaterials(instance);
    }

    void OnDestroy()
    {
        ZEventSystem.Raise(new UIPrefabberEvent(UIPrefabber.etypes.destroy, this));
        ZDestroy.Destroy(anchor);
    }

    void OnButtonClick(GameObject g)
    {
        ZEventSystem.Raise(new UIPrefabberEvent(UIPrefabber.etypes.buttonClick, this));
    }

    // Generic, so that Build(prefab, null) means the parent overload below.
    public static GameObject Build<T>(GameObject prefab, T tTarget) where T : Transform
    {
        if (prefab == null)
        {
            return null;
        }

        // Each camera is found by layer. The target is projected to viewport coordinates with its
        // own camera, then back into world space with the prefab layer's camera, and z is forced
        // to 0.
        Camera cToCam = SceneUtilities.FindCameraForLayer(prefab.layer);
        Camera cFromCam = SceneUtilities.FindCameraForLayer(tTarget.gameObject.layer);

        Vector3 vViewport = cFromCam.WorldToViewportPoint(tTarget.TransformPoint(Vector3.zero));
        Vector3 vNewPos = cToCam.ViewportToWorldPoint(vViewport);
        vNewPos.z = 0;

        GameObject obj = ObjectPoolController.Instantiate(prefab);

        Canvas canvas = cToCam.GetComponentInChildren<Canvas>();
        // worldPositionStays is false here. Rotation, scale and world position are then set
        // explicitly, with position last so the copy lands on the projected point.
        obj.transform.SetParent(canvas.transform, false);

        obj.transform.rotation = prefab.transform.rotation;
        obj.transform.localScale = prefab.transform.localScale;
        obj.transform.position = vNewPos;

        UpdateMaterials(obj);

        return obj;
    }

    public static GameObject Build(GameObject prefab, GameObject parent = null)
    {
        if (prefab == null)
        {
            return null;
        }

        GameObject inst = ObjectPoolController.Instantiate(prefab);

        if (parent != null)
        {
            inst.transform.SetParent(parent.transform, false);
        }
        else
        {
            // Without a parent, the copy is handed to the UI subsystem's AddUI. If that subsystem
            // is missing, the copy stays at the scene root.
            IUIGlobal ui = SubsystemContainerSingleton<GameSystems>.Get<IUIGlobal>();
            if (ui != null)
            {
                ui.AddUI(inst.transform);
            }
        }

        UpdateMaterials(inst);

        return inst;
    }

	public static GameObject BuildWithParent(GameObject prefab, Transform parent)
	{
		if (prefab == null)
		{
			return null;
		}
		
		GameObject inst = ObjectPoolController.Instantiate(prefab);
		
		if (parent != null)
		{
			inst.transform.SetParent(parent, false);
		}

		UpdateMaterials(inst);
		
		return inst;
	}

    public static void CamToCam(Transform tFrom, Transform tTo)
    {
        Camera cFrom = SceneUtilities.FindCameraForLayer(tFrom.gameObject.layer);
        Camera cTo = SceneUtilities.FindCameraForLayer(tTo.gameObject.layer);
        // Casting to Vector2 drops z, so tTo ends up at z 0 in world space.
        tTo.position = (Vector2)cTo.ViewportToWorldPoint(cFrom.WorldToViewportPoint(tFrom.position));
    }
}
