/*
 * KillSelf runs the overridable onKill hook, then destroys this GameObject with zero delay.
 */
using UnityEngine;

public class Kill : MonoBehaviour
{
    protected virtual void onKill()
    {
    }

    public void KillSelf()
    {
        onKill();
        ZDestroy.Destroy( gameObject, 0f, ZDestroy.Flags.Default );
    }
}
