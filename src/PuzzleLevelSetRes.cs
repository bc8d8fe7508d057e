/*
 * Ties a level set's piece sets to three weakly referenced prefabs. Build loads each reference
 * into its matching property, and Cleanup unloads the same three.
 */
using UnityEngine;
using leash.game.resourcemanager;

public class PuzzleLevelSetRes : ScriptableObject
{
	public PuzzlePieceSet[]				m_Sets;

	[WeakAssetReference]
	public WeakAssetReference			m_BackgroundRef;
	public GameObject					Background	{ get; private set;}

	[WeakAssetReference]
	public WeakAssetReference			m_FTUEFingerRef;
	public GameObject					FTUEFinger	{ get; private set;}
	
	[WeakAssetReference]
	public WeakAssetReference			m_FTUEInstructionsRef;
	public GameObject					FTUEInstructions	{ get; private set;}
	
	public void Build()
	{
		Background = m_BackgroundRef.LoadAsset<GameObject>();
		FTUEFinger = m_FTUEFingerRef.LoadAsset<GameObject>();
		FTUEInstructions = m_FTUEInstructionsRef.LoadAsset<GameObject>();
	}

	/// <summary>
	/// The Background, FTUEFinger and FTUEInstructions properties are not reset here, so they still
	/// hold what Build assigned.
	/// </summary>
	public void Cleanup()
	{
		m_BackgroundRef.UnloadAsset();
		m_FTUEFingerRef.UnloadAsset();
		m_FTUEInstructionsRef.UnloadAsset();
	}
}
