/*
 * Each frame, moves the object between two transforms using animator floats as lerp factors:
 * interp_x for x, and interp_y_up or interp_y_down by direction, keeping z. For example, x from 0
 * to 4 at 0.25 gives 1.
 */
using UnityEngine;

public class FrogForwardTest : MonoBehaviour {

    public Animator m_Animator;
    public Transform m_StartPos;
    public Transform m_EndPos;



	
    void Update()
    {

        Vector3 vPos = transform.position;
        float fInterpValue = m_Animator.GetFloat("interp_x");

        bool isGoingUp = m_EndPos.position.y > m_StartPos.position.y;
        float fInterpYValue = m_Animator.GetFloat( isGoingUp == false ? "interp_y_down" : "interp_y_up" );
        
        vPos.x = Mathf.Lerp(m_StartPos.position.x, m_EndPos.position.x, fInterpValue);
        vPos.y = Mathf.Lerp( m_StartPos.position.y, m_EndPos.position.y, fInterpYValue );
        transform.position = vPos;
    }
}
