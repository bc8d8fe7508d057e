using leash.core.logging;

using System.Collections;

using UnityEngine;

namespace leash.game.effects
{
    ///<summary> 
    ///Use this script to turn a gameObject on or off.
    ///The objects start turned off.
    ///Add it to your Animator gameobject, add trigger in animation graph, pass string
    ///To the EventName with (Event Type; Enable, Disable) and (Effect Names for each Gameobject) 
    ///</summary>
    public class EnableGameObjectFromMecanim : ArtTriggerFromMecanimBase
    {
        public GameObject[] ArtObjects;

        /// <summary>
        /// Runs only after Start found no null entries. It hides every object so each starts off
        /// until triggered.
        /// </summary>
        protected override void Setup()
        {
            for (int i = 0; i < ArtObjects.Length; i++)
            {
                if (ArtObjects[i] != null)
                {
                    ArtObjects[i].SetActive(false);
                }
            }
        }

        protected override IList GetArtObjects()
        {
            return ArtObjects;
        }

        protected override void ArtTriggerEvent(int i, ArtEventType eventType)
        {
            // Only Enable and Disable act; any other event type leaves the object as it is.
            if (eventType == ArtEventType.Enable)
            {
                ArtObjects[i].SetActive(true);
            }
            if (eventType == ArtEventType.Disable)
            {
                ArtObjects[i].SetActive(false);
            }
        }
    }
}
