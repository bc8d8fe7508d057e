/*
 * Scrolls a renderer's texture offset every frame, either wrapping at the configured bounds or
 * bouncing between them, with optional unscaled time and a periodic reset. When
 * UpdateSharedMaterial is set, only one enabled instance drives a given shared material. The
 * others disable themselves and wait in a static list keyed by that material, and they are
 * re-enabled when the driver is disabled or finds its renderer's material changed. Without that
 * flag each renderer writes to its own material copy.
 */
using System.Collections.Generic;
using UnityEngine;
using leash.core.logging;

public class scrolling_uvs : MonoBehaviour
{
    public float minScrollX = 0f;
    public float maxScrollX = 1f;

    public float minScrollY = 0f;
    public float maxScrollY = 1f;

    /// <summary>
    /// Established to replace to update the shared material.
    /// 
    /// When using sharedMaterial instead of material:
    ///     The game logs a warning when disabling a renderer component that
    ///     shared material uv offsets has been updated on. This may happen when
    ///     another renderer also updated that material's offset at some point in time.
    ///     When this happens, it is recommended that the material is instantiated for this object
    ///     and the warning will no longer be logged.
    /// </summary>
    public bool UpdateSharedMaterial = false;

    private float DirectionX = 1f ;
    private float DirectionY = 1f ;
    public float offsetx = 0f ;
    public float offsety = 0f ;
    public float scrollSpeedx = .5f ;
    public float scrollSpeedy = .5f ;
    /// <summary>
    /// Seconds between resets to zero offset; zero or negative disables looping.
    /// </summary>
    public float LoopTime = -1 ;
    private float LoopTimer = 0f ;
    /// <summary>
    /// Name of the texture property whose offset is set; the default targets the main texture.
    /// </summary>
    public string m_MaterialTextureOffsetProperty = "_MainTex" ;

    public bool IgnoreTimeScale = false;
    private float _timeAtCurrentFrame = 0f;
    private float _timeAtLastFrame = 0f;

    public ScrollMode eMode = ScrollMode.Normal;
    public enum ScrollMode : int
    {
        Normal = 0,
        PingPong,
    }

    void Start()
    {
        DirectionX = 1f;
        DirectionY = 1f;
    }

    void OnEnable()
    {
        // Starting the unscaled clock here means time spent disabled is not counted on the first
        // frame after enabling.
        _timeAtLastFrame = Time.realtimeSinceStartup;
        CheckSharedMaterialInUse();
    }

    void OnDisable()
    {
        if (bActiveSharedMaterialUpdater)
        {
            ReleaseActiveSharedMaterial();
            bActiveSharedMaterialUpdater = false;
        }
    }

    #region Shared Material Logic

    /// <summary>
    /// Materials currently claimed by an enabled scroller; created lazily on the first shared-mode
    /// enable.
    /// </summary>
    private static HashSet<Material> m_SharedMaterials;
    /// <summary>
    /// For each claimed material, the scrollers waiting on it; the list also holds the claiming
    /// scroller, which reactivation skips.
    /// </summary>
    private static Dictionary<Material, List<scrolling_uvs>> m_DisabledScrollingUvs;
    private Material activeSharedMaterial;
    private bool bActiveSharedMaterialUpdater;

    private void CheckSharedMaterialInUse()
    {
        if (UpdateSharedMaterial)
        {
            // A name containing "(Instance)" points to a per-renderer copy, so sharing it has no
            // effect on other renderers.
            if (GetComponent<Renderer>().sharedMaterial.name.Contains("(Instance)"))
            {
                StaticLogEmitter.Warning(LogGroups.Graphics, "scrolling_uvs", "CheckSharedMaterialInUse", "UpdateSharedMaterial on an instanced material");
            }

            if (m_SharedMaterials == null)
            {
                m_SharedMaterials = new HashSet<Material>();
            }

            if (m_DisabledScrollingUvs == null)
            {
                m_DisabledScrollingUvs = new Dictionary<Material, List<scrolling_uvs>>();
            }

            // If active shared material, disable all following people.
            if (m_SharedMaterials.Contains(GetComponent<Renderer>().sharedMaterial))
            {
                // Disabling here runs OnDisable, but bActiveSharedMaterialUpdater is still false,
                // so nothing is released.
                enabled = false;
                m_DisabledScrollingUvs[GetComponent<Renderer>().sharedMaterial].Add(this);
            }
            else
            {
                // Track this material as a shared material.
                AddActiveSharedMaterial();
                bActiveSharedMaterialUpdater = true;
            }
        }
    }

    private void VerifyActiveSharedMaterial()
    {
        // A different sharedMaterial means the claim is stale; releasing wakes the waiters, and
        // the re-check may claim the new material or disable this scroller.
        if (GetComponent<Renderer>().sharedMaterial != activeSharedMaterial)
        {
            StaticLogEmitter.Warning(LogGroups.Graphics, "scrolling_uvs", "VerifyActiveSharedmateria", "Scrolling_uvs shared material was changed by an outside source. This object could be leaking materials: " + gameObject.name); 

            ReleaseActiveSharedMaterial();
            bActiveSharedMaterialUpdater = false;
            CheckSharedMaterialInUse();
        }
    }

    private void ReleaseActiveSharedMaterial()
    {
        m_SharedMaterials.Remove(activeSharedMaterial);
        ReactivateDisabledScrollers(activeSharedMaterial);
        activeSharedMaterial = null;
    }

    private void AddActiveSharedMaterial()
    {
        activeSharedMaterial = GetComponent<Renderer>().sharedMaterial;
        m_SharedMaterials.Add(activeSharedMaterial);

        // add list of disabled scrollers.
        List<scrolling_uvs> list = new List<scrolling_uvs>();
        list.Add(this);
        m_DisabledScrollingUvs[activeSharedMaterial] = list;
    }

    private void ReactivateDisabledScrollers(Material mat)
    {
        // Copied and removed before re-enabling, because each re-enabled scroller's OnEnable
        // re-runs the claim check; the first one claims the material and the rest queue again.
        scrolling_uvs[] reactivationList = m_DisabledScrollingUvs[mat].ToArray();
        m_DisabledScrollingUvs[mat].Clear();
        m_DisabledScrollingUvs.Remove(mat);

        foreach (scrolling_uvs scrollingUv in reactivationList)
        {
            // Destroyed Unity objects compare equal to null, so scrollers destroyed while waiting
            // are skipped.
            if (scrollingUv != null && scrollingUv != this)
            {
                scrollingUv.enabled = true;
            }
        }
    }

    #endregion

    // Update is called once per frame
    void Update()
    {
        float foot	= Time.deltaTime;
        if(IgnoreTimeScale)
        {
            _timeAtCurrentFrame = Time.realtimeSinceStartup;
            foot				= _timeAtCurrentFrame - _timeAtLastFrame;		
            _timeAtLastFrame    = Time.realtimeSinceStartup;
        }
        
        if(LoopTime > 0)
        {
            // Reset runs before this frame's step is added, so after a loop the offset starts from
            // one frame's movement, not exactly zero.
            LoopTimer += foot ;
            if(LoopTimer >= LoopTime)
                Reset();
        }
        
        // Speeds are divided by ten: a speed of 0.5 moves 0.05 texture units per second.
        offsetx += foot * DirectionX * scrollSpeedx/10f ;
        offsety += foot * DirectionY * scrollSpeedy/10f ;
        
        if(eMode == ScrollMode.PingPong)
        {
            
            //PingPong Max scroll
            if(DirectionX > 0)
            {
                if(offsetx > maxScrollX)
                {
                    DirectionX *= -1f ;
                    // Reflects the overshoot back inside: with max 1 and offset 1.03, the offset
                    // becomes 0.97 and the direction reverses.
                    float dist = offsetx - maxScrollX ;
                    offsetx = maxScrollX - dist ;
                }
            }
            //-----------------
            //PingPong Min scroll
            else if(offsetx < minScrollX)
            {
                DirectionX *= -1f ;
                offsetx = minScrollX + (minScrollX - offsetx);
            }
            
            
            
            if(DirectionY > 0)
            {
                if(offsety > maxScrollY)
                {
                    DirectionY *= -1f ;
                    float dist = offsety - maxScrollY ;
                    offsety = maxScrollY - dist ;
                }
            }
            //-----------------
            //PingPong Min scroll
            else if(offsety < minScrollY)
            {
                DirectionY *= -1f ;
                offsety = minScrollY + (minScrollY - offsety);
            }
            
            
        }
        else if(eMode == ScrollMode.Normal)
        {
            // Each bound is skipped when it is zero, and a value past a bound has that bound
            // subtracted: with max 1, an offset of 1.02 becomes 0.02.
            if(minScrollX != 0 && offsetx < minScrollX)
                    offsetx -= minScrollX;
            
            if(maxScrollX != 0 && offsetx > maxScrollX)
                    offsetx -= maxScrollX;
            
            if(minScrollY != 0 && offsety < minScrollY)
                    offsety -= minScrollY;
            
            if(maxScrollY != 0 && offsety > maxScrollY)
                    offsety -= maxScrollY;
        }
        
        if (UpdateSharedMaterial)
        {
            VerifyActiveSharedMaterial();
            // Writes to the material asset shared by every renderer using it, which is why only
            // one scroller per material may run.
            GetComponent<Renderer>().sharedMaterial.SetTextureOffset(m_MaterialTextureOffsetProperty, new Vector2(offsetx, offsety));
        }
        else
        {
            // Renderer.material gives this renderer its own material instance, so the offset does
            // not affect others.
            GetComponent<Renderer>().material.SetTextureOffset(m_MaterialTextureOffsetProperty, new Vector2(offsetx, offsety));
        }
    }
    
    void Reset()
    {
        LoopTimer = 0f ;
        offsetx = 0f ;
        offsety = 0f ;
    }

    public void StopScrolling( bool bReset )
    {
        if ( bReset )
        {
            offsetx = 0;
            offsety = 0;
        }
        // Only the speeds are zeroed; Update keeps running and rewriting the offset.
        StartScrolling( 0, 0 );
    }

    public void StartScrolling( float fSpeedX, float fSpeedy )
    {
        scrollSpeedx = fSpeedX;
        scrollSpeedy = fSpeedy;
    }
}
