/*
 * On Awake, keeps this object active only when the user's IsOfAge matches m_ActiveIfOfAge.
 */
using UnityEngine;

public class DisableForCOPPA : MonoBehaviour
{
    public bool m_ActiveIfOfAge = true;
	
	void Awake()
    {
        gameObject.SetActive(m_ActiveIfOfAge == zCurrentUser.instance.IsOfAge);
	}
}
