/*
 * Defines a button-kind enum and a method that forwards a button's click command string as a
 * UIMessageEvent.
 */
using TMPro;
using UnityEngine;
using leash.core.behaviour;
using leash.core.logging;
using leash.core.localization.ui;

using leash.core.lifecycle;
using leash.core.subsystems;
using leash.core.localization;
using leash.game.agenda;
using leash.game.localization;
using leash.game.progress;
using MobileRecursion.UI.Tweens;
using UnityEngine.UI;
using leash.game.ui;

public class UnityUIUtility : MonoBehaviour
{
    public enum Type
    {
        Select,
        SubSelect,
        Purchase,
        Play
    }

    // Use this for initialization
    void Start()
    {
    }

    public void RunButtonCommandLegacy(string clickCommand)
    {
        // The command is sent with 0 and null as the event's other two arguments.
        ZEventSystem.Raise(new UIMessageEvent(clickCommand, 0, null));
    }
}
