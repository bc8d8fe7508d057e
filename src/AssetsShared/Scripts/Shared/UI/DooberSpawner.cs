/*
 * Defines DooberTarget, which pairs a destination transform with a flag saying whether that
 * destination is on screen.
 */
using UnityEngine;
using Assets.Scripts.Model;
using leash.core.subsystems;
using leash.game.ui;

#pragma warning disable 0109

public class DooberTarget{
	public Transform Destination;
	public bool OnScreen;

	public DooberTarget(Transform dest, bool onScreen){
		Destination = dest;
		OnScreen = onScreen;
	}
}
