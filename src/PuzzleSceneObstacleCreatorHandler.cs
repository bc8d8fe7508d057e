/*
 * Drives a character that places evil walls for the wall manager. Awake loads the character prefab
 * and animator controller from Resources, using the names in m_ResourceInfo, and spawns the
 * character under m_StartingTransform or this object. Start hands wall creation to this handler.
 * Each RequestCreationEvent starts crCreateWall, which starts the event's m_pPNE and waits until
 * potential moves are rebuilt. It then asks the manager for the best spot, flies the character
 * there in an arc, creates the wall, flies back and finishes m_pPNE.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;

using leash.core.logging;

public class PuzzleSceneObstacleCreatorHandler : MonoBehaviour {

	#region Private Classes
	private class ObstacleCreator {
		public GameObject m_pGameObject;
		public Animator m_pAnimator;
	}
	#endregion

	#region Public Member Variables

	public Transform m_StartingTransform = null;
	public ResourceInfo m_ResourceInfo;
	#endregion

	#region Private Member Variables
	private ObstacleCreator m_pObstacleCreator;
	private GameObject m_pPrefab;
	private RuntimeAnimatorController m_pController;
	private ZEventBank m_EventBank;
	private Vector3 m_vTempStartingTransformCachedPos;

	private static readonly LogEmitter s_Log = new LogEmitter(LogGroups.Game, "PuzzleSceneObstacleCreatorHandler");
	#endregion


	#region Private Member Functions
	void Awake() {
		// Paths are relative to Resources folders; if the prefab fails to load, the controller is
		// not loaded and no creator is spawned.
		this.m_pPrefab = (GameObject) Resources.Load("Characters/"+m_ResourceInfo.m_ResourceName);
		if (this.m_pPrefab != null) {
			this.m_pController = (RuntimeAnimatorController)Resources.Load ("Controllers/" + m_ResourceInfo.m_ControllerResourceName);
			this.m_pObstacleCreator = this.CreateObstacleCreator();
			this.m_pObstacleCreator.m_pAnimator.applyRootMotion = true;
		}
	}

	void Start() {
		// Sets the wall manager's externally-handled flag so wall creation goes through this
		// handler.
		Puzzle.get.m_pEvilWallManager.SetExternallyHandled(true);
	}
	
	void OnEnable() {
		m_EventBank = new ZEventBank(
			ZEventBank.Listener<EvilWallManager.RequestCreationEvent>(OnRequestCreationEvent)
			);
	}

	void OnDisable() {
		m_EventBank.RemoveAll();
	}
	
	ObstacleCreator CreateObstacleCreator() {
		Transform myTransform = this.m_StartingTransform;
		if (myTransform == null)
			myTransform = gameObject.transform;
		GameObject creatorObject = Prefabber.Build(this.m_pPrefab, myTransform, true);
		Animator anim = creatorObject.GetComponent<Animator>();
		if (anim != null) {
			anim.runtimeAnimatorController = this.m_pController;
		} else {
			s_Log.Error("CreateObstacleCreator", "Object with prefab: {0} does not have an Animator component.", ((UnityEngine.Object)this.m_pPrefab).name);
		}
		var result = new ObstacleCreator();
		result.m_pGameObject = creatorObject;
		result.m_pAnimator = anim;
		return result;
	}


	void OnRequestCreationEvent (EvilWallManager.RequestCreationEvent e) {
		StartCoroutine(crCreateWall(e));
	}

	IEnumerator crCreateWall (EvilWallManager.RequestCreationEvent e) {
		e.m_pPNE.Start();
		yield return new WaitForSeconds(0.2f);

		StartCoroutine(Puzzle.get.MatchThree_crBuildPotentialMoves(100));

		// Waits for move building to finish so CalcBestWallSpot chooses from fresh moves.
		while (Puzzle.get.IsBuildingPotentialMoves() == true) {
			yield return null;
		}

		BoardSpot pBS = Puzzle.get.m_pEvilWallManager.CalcBestWallSpot(null);
		if (pBS != null) {
			// Move Up
			this.m_vTempStartingTransformCachedPos = this.m_pObstacleCreator.m_pGameObject.transform.position;
			Vector3 vStart = this.m_pObstacleCreator.m_pGameObject.transform.position;
			float fMoveTime = 0.5f;
			for (float fStartTime = Time.time; ; ) {
				float fRatio = AIUtils.Ratio(Time.time, fStartTime, fStartTime + fMoveTime);
				if (fRatio >= 1.0f) {
					break;
				}
				Vector3 vTarget = pBS.localPosition;
				vTarget.z = vStart.z;
				// Linear move plus a Z offset of sin(ratio times pi) times 0.5, which is 0 at both
				// ends and 0.5 halfway, giving an arc.
				this.m_pObstacleCreator.m_pGameObject.transform.position = 
					Vector3.Lerp(vStart, vTarget, fRatio) + Vector3.forward*Mathf.Sin (fRatio*Mathf.PI)*fMoveTime;
				yield return null;
			}
			Puzzle.get.m_pEvilWallManager.CreateEvilWallAt(pBS);
			yield return new WaitForSeconds(0.25f);
			// Move Back
			vStart = this.m_pObstacleCreator.m_pGameObject.transform.position;
			fMoveTime = 0.5f;
			for (float fStartTime = Time.time; ; ) {
				float fRatio = AIUtils.Ratio(Time.time, fStartTime, fStartTime + fMoveTime);
				if (fRatio >= 1.0f) {
					break;
				}
				Vector3 vTarget = this.m_vTempStartingTransformCachedPos;
				vTarget.z = vStart.z;
				this.m_pObstacleCreator.m_pGameObject.transform.position = 
					Vector3.Lerp(vStart, vTarget, fRatio) + Vector3.forward*Mathf.Sin (fRatio*Mathf.PI)*fMoveTime;
				yield return null;
			}
		}
			
		// Reached whether or not a spot was found, so the m_pPNE started above is always finished.
		e.m_pPNE.Finish();
	}




	[System.Serializable]
	public class ResourceInfo {
		public string m_ResourceName;
		public string m_ControllerResourceName;
	}

	#endregion
}
