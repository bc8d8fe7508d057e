using System;
using UnityEngine;
using Random = UnityEngine.Random;

namespace leash.game.ui
{
    class DisableIfCheatsDisabled : MonoBehaviour
    {
        void Awake()
        {
#if PETS_CHEATS
        bool enabled = true;
#else
            bool enabled = false;
#endif

            if (!enabled)
            {
                gameObject.SetActive(false);
            }
        }
    }
}
