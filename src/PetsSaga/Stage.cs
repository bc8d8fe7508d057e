using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using leash.core.subsystems;
using leash.game;
using leash.game.ui;
using leash.game.state;

public class Stage : MonoBehaviour
{
	public GameObject m_PlayButton;

	private List<GameObject> m_UIInstances;

	// Use this for initialization
	void Start()
	{
		StartCoroutine(crStart());
	}

	/// <summary>
	/// The list is created only after the one-second wait, so it stays null until the play button
	/// is built.
	/// </summary>
	IEnumerator crStart()
	{
		yield return new WaitForSeconds(1.0f);

		m_UIInstances = new List<GameObject>();

		m_UIInstances.Add(Prefabber.Build(m_PlayButton, transform));
	}

	void OnEnable()
	{
		ZEventSystem.AddListener<UIPrefabberEvent>(OnUIPrefabberEvent);
	}

	void OnDisable()
	{
		ZEventSystem.RemoveListener<UIPrefabberEvent>(OnUIPrefabberEvent);
	}

	private void OnUIPrefabberEvent(UIPrefabberEvent e)
	{
		switch(e.etype)
		{
		// Only a button click on the instance named "pfPlayButton" is handled; every other event
		// is ignored.
		case UIPrefabber.etypes.buttonClick:
			switch(e.instance.baseName)
			{
			// Next() is requested first, and the stage's UI is destroyed 0.1 seconds later.
			case "pfPlayButton":
				// Transition from the splash to the next stage (map/levelset)
				SubsystemContainerSingleton<GameSystems>.Get<IGameManager>().Next();

				// Clean up this stage before transitioning (delayed to prevent rapid openclose race conditions)
				m_UIInstances.ForEach(a => ZDestroy.Destroy(a, 0.1f));
				break;
			}
			break;
		}
	}
}
