/*
 * RawImage whose texture is looked up by a stored image name through the localization subsystem,
 * once on Awake and again whenever SetLocalizedImage is called.
 */
using UnityEngine;
using leash.core.localization.ui;
using UnityEngine.UI;
using leash.core.all.platform;
using leash.game.localization;
using leash.core.subsystems;

public class LocalizedImage : RawImage
{
    [HideInInspector][SerializeField]
	private string m_ImageName;
    
    public string ImageName
    {
        get
        {
            return this.m_ImageName;
        }
    }
    
    protected override void Awake()
    {
        SetLocalizedImage(this.m_ImageName);
        
        base.Awake();
    }
	
	/// <summary>
	/// The name is always stored, but the texture is swapped only in play mode and only when one is
	/// found; otherwise the current texture stays.
	/// </summary>
	public void SetLocalizedImage(string name)
	{ 
		this.m_ImageName = name;
		
		if (Application.isPlaying)
		{
			IPetsLocalization localization = SubsystemContainerSingleton<GameSystems>.Get<IPetsLocalization>();
			
			if (localization != null)
			{
				Texture tex = localization.GetLocalizedImageTexture(name);
				
				if (tex != null)
				{
					this.texture = tex;
				}
			}
		}
		
	}
}
