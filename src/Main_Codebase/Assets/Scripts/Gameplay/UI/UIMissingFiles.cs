/*
 * Missing-files notice that destroys itself on the Close button or when all asset bundles finish
 * loading, and unregisters its listener in OnDestroy.
 */
using UnityEngine;

using leash.core.assetbundles;
using leash.core.subsystems;
using leash.game.assetbundlesystem;

public class UIMissingFiles : MonoBehaviour
{
	ZEventBank m_EventBank;

	public void Start()
	{
		m_EventBank = new ZEventBank( ZEventBank.Listener< AllBundlesLoaded >(OnAllBundlesLoadedEvent) ); 
	}

	public void OnDestroy()
	{
		m_EventBank.RemoveAll();
	}

	public void Close()
	{
		Destroy( this.gameObject );
	}
	
	private void OnAllBundlesLoadedEvent( AllBundlesLoaded e )
	{
		Destroy( this.gameObject );
	}
};
