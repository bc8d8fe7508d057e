using System;
using System.Collections;
using leash.core.assetbundles;
using leash.core.subsystems;
using UnityEngine;

/// <summary>
/// An object (a prefab) in a downloadable asset bundle, named in the inspector: Load keeps the bundle loaded and
/// calls back with the object (null when the bundle is not on the device), UnloadReference lets the bundle go.
/// </summary>
[Serializable]
public class ZAssetBundleObjectDefinition
{
	public string m_AssetBundleName;
	public string m_AssetBundleObject;

	[NonSerialized]
	private bool m_Loaded;

	public IEnumerator Load( Action<UnityEngine.Object> callback )
	{
		IAssetBundleSystem bundleSystem = SubsystemContainerSingleton<GameSystems>.Get<IAssetBundleSystem>();
		string bundleName = m_AssetBundleName;
		if ( bundleSystem == null || !bundleSystem.GetVariation( ref bundleName, true ) || !bundleSystem.IsBundleAvailable( bundleName ) )
		{
			callback( null );
			yield break;
		}

		bundleSystem.SetLoad( bundleName, true );
		m_AssetBundleName = bundleName;
		m_Loaded = true;

		bool done = false;
		UnityEngine.Object loaded = null;
		bundleSystem.GetAsync( bundleName, m_AssetBundleObject, obj =>
		{
			loaded = obj;
			done = true;
		} );
		while ( !done )
		{
			yield return null;
		}
		callback( loaded );
	}

	public void UnloadReference()
	{
		IAssetBundleSystem bundleSystem = SubsystemContainerSingleton<GameSystems>.Get<IAssetBundleSystem>();
		if ( m_Loaded && bundleSystem != null )
		{
			bundleSystem.SetLoad( m_AssetBundleName, false );
		}
		m_Loaded = false;
	}
}
