/*
 * Static access point that creates the Android plugin implementation on first use of Instance and
 * returns that same object afterwards.
 */
using UnityEngine;
using leash.renrobexplugin;

public class RenrobexPlugin
{
    public enum EAudioState {
        Invaild = -1,
        Unplugged = 0,
        Plugged = 1,
    };
    
    private static IRenrobexPlugin s_Instance;
    public static IRenrobexPlugin Instance { get {
        if (s_Instance == null)
        {
            s_Instance = new AndroidRenrobexPlugin();
        }
        
        // must be initialized by now...
        return s_Instance;
    }}
}
