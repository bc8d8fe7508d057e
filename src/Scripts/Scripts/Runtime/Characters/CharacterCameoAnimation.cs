/*
 * Component whose two methods raise the cameo trigger and cameo complete events that
 * CharacterCameoController waits on.
 */
using UnityEngine;

namespace leash.game.characterCameo
{
    public class CharacterCameoAnimation : MonoBehaviour
    {
        public void SendCameoTriggerEvent()
        {
            ZEventSystem.Raise(new CharacterCameoTriggerEvent());
        }

        public void SendCameoCompleteEvent()
        {
            ZEventSystem.Raise(new CharacterCameoCompleteEvent());
        }
    }
}

public class CharacterCameoTriggerEvent : ZGameEvent
{
}

public class CharacterCameoCompleteEvent : ZGameEvent
{
}
