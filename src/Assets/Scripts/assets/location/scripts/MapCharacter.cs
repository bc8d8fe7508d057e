/*
 * Loads a character prefab from an asset bundle onto the map and shows a speech popup when that
 * character is touched. SetupCharacter starts the load. CharacterLoadComplete then creates the
 * event bank, picks the speech node nearest the screen's horizontal centre and builds the
 * character under it. A touch event for this character swaps the touch listener for a gesture
 * listener, builds the text popup and slides the camera to it, and the next gesture closes the
 * popup and swaps the listeners back. DestroyCharacter clears the listeners, destroys the
 * character and any open popup, and releases the bundle reference.
 */
using UnityEngine;
using System.Collections.Generic;
using eInput;
using leash.core.localization.ui;

public class MapCharacter: MonoBehaviour
{
	public GameObject m_TextPopup;
	
	public ZAssetBundleObjectDefinition m_BundledCharacterPrefab = null;
	
	private GameObject m_InstantiatedScene;
	private MapCharacterSpeech m_SpeechNode;
	
	private GameObject m_CharacterTextObject;
	
	private ZEventBank m_EventBank;
	
	/// <summary>
	/// Case-insensitive substring match on the bundle object name, so "abc" matches "XaBcY";
	/// returns false when no bundle definition is set.
	/// </summary>
	public bool IsCharacter(string sCharacter)
	{
		if (m_BundledCharacterPrefab == null || m_BundledCharacterPrefab.m_AssetBundleObject.ToLower().Contains(sCharacter.ToLower()) != true)
		{
			return false;
		}
		return true;
	}
	
	//this is also responsible for closing the text box if it was left on screen
	void OnInputMoveEvent(InputGestureEvent e)
	{
		if (m_CharacterTextObject != null)
		{
			CloseTextPopup();
		}
	}
	
	/// <summary>
	/// Clears m_CharacterTextObject only when a UIPopupAnimator is found, then restores the touch
	/// listener and drops the gesture listener so the character can be touched again.
	/// </summary>
	void CloseTextPopup()
	{
		UIPopupAnimator animator = m_CharacterTextObject.GetComponentInChildren<UIPopupAnimator>();
		
		if (animator)
		{
			animator.DismissAndDestroyPopup();
			m_CharacterTextObject = null;
		}
		
		//close out popup and re-activate touch events
		m_EventBank.Add(
			ZEventBank.Listener<CharacterTouchEvent>(OnCharacterTouchEvent)
			);
		
		m_EventBank.Remove(ZEventBank.Listener<InputGestureEvent>(OnInputMoveEvent));
	}
	
	void OnCharacterTouchEvent(CharacterTouchEvent e)
	{
		if (IsCharacter(e.Character) == false)
		{
			return;
		}
		else if (m_InstantiatedScene != null)
		{
			Location.PullPlayerAnalyics();
			
			//Switch events to move touch events
			m_EventBank.Remove(
				ZEventBank.Listener<CharacterTouchEvent>(OnCharacterTouchEvent)
				);
			
			// While the popup is open the touch listener stays removed, so repeated touches cannot
			// build further popups; the gesture listener added here is what closes it.
			m_EventBank.Add(ZEventBank.Listener<InputGestureEvent>(OnInputMoveEvent));
			
			//bring up character text
			m_CharacterTextObject = Prefabber.Build(m_TextPopup, m_InstantiatedScene.transform.parent, true);
			
			ZText popupText = m_CharacterTextObject.GetComponentInChildren<ZText>();

            if (popupText != null)
            {
                popupText.text = m_SpeechNode.m_CharacterSpeech;
            }
			
			Vector3 pos = m_CharacterTextObject.transform.position;
			
			//Center camera on Character
			SagaMap.Get.SlideCameraToPosition(pos);
		}
	}
	
	//setup to load prefab with character
	public void SetupCharacter()
	{
		if (string.IsNullOrEmpty(m_BundledCharacterPrefab.m_AssetBundleObject) == false)
		{
			StartCoroutine(m_BundledCharacterPrefab.Load(CharacterLoadComplete));
		}
	}
	
	void CharacterLoadComplete(UnityEngine.Object obj)
	{
		// The bank, and with it all touch handling, exists only after loading finishes, which is
		// why DestroyCharacter checks it for null.
		m_EventBank = new ZEventBank(
		new ZEventBank.ListenerSet[]
		{
			ZEventBank.Listener<CharacterTouchEvent>(this.OnCharacterTouchEvent)
		});
		
		MapCharacterSpeech[] nodes = GetComponentsInChildren<MapCharacterSpeech>();
		
		if (nodes.Length == 0)
		{
			return;
		}
		
		int useNode = 0;
		
		// Viewport x runs from 0 to 1 across the screen, so the distance from 0.5 picks the most
		// horizontally centred node: nodes at x 0.2 and 0.6 give 0.3 and 0.1, and the second wins.
		// Node 0 is kept if no distance is under 100.
		float closestDistFromCenter = 100.0f;
		
		for (int i = 0; i < nodes.Length; i++)
		{
			Vector3 vOut = SagaMap.Get.Camera.WorldToViewportPoint(nodes[i].gameObject.transform.position);
			float distFromCeneter = Mathf.Abs(.5f - vOut.x);
			
			if (distFromCeneter < closestDistFromCenter)
			{
				useNode = i;
				closestDistFromCenter = distFromCeneter;
			}
		}
		
		
		m_InstantiatedScene = Prefabber.Build(obj as GameObject, nodes[useNode].gameObject.transform, true);
		//set current speech based on distance for node
		m_SpeechNode = nodes[useNode];
	}
	
	
	public void DestroyCharacter()
	{
		//mark listener for destroy on next queue run
		if (m_EventBank != null)
		{
			m_EventBank.RemoveAll();
		}
		
		//Remove Character from scene
		if (m_InstantiatedScene != null)
		{
			Destroy(m_InstantiatedScene);
		}
		
		//Remove Text box if open
		if (m_CharacterTextObject != null)
		{
			Destroy(m_CharacterTextObject);
		}
		
		// Unloads under the same non-empty name check that SetupCharacter used before loading.
		if (string.IsNullOrEmpty(m_BundledCharacterPrefab.m_AssetBundleObject) == false)
		{
			m_BundledCharacterPrefab.UnloadReference();
		}
	} //end of DestroyCharacter()
}
