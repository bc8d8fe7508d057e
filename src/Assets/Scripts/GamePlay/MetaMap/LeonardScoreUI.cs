/*
 * Moves a beat marker from its starting local position toward m_FinalLocalPosition as Leonard
 * progress events report a percentage, and switches on one Animator bool for each newly reached
 * state. OnEnable subscribes to the progress event and OnDisable removes the subscription. Start
 * records the position each event interpolates from, and Update eases the marker toward the latest
 * target every frame.
 */
using UnityEngine;

public class LeonardScoreUI : MonoBehaviour
{
    public GameObject m_BeatObject;
    public Animator m_BeatAnimator;
    public Vector3 m_FinalLocalPosition = Vector3.zero;
    public float m_InterpFactor = 0.05f;

    private Vector3 m_vStartingLocalPosition;
    private Vector3 m_vTargetLocalPosition;

    void OnEnable()
    {
        m_EventBank = new ZEventBank(
        ZEventBank.Listener<Puzzle_Character_Leonard.LeonardProgressEvent>(OnLeonardProgressEvent)
        );
    }

    void OnDisable()
    {
        m_EventBank.RemoveAll();
        m_EventBank = null;
    }

    void OnLeonardProgressEvent(Puzzle_Character_Leonard.LeonardProgressEvent e)
    {
        // Lerp clamps the percent to 0..1, so 0.5 puts the target halfway between the start and
        // the final position.
        m_vTargetLocalPosition = Vector3.Lerp(m_vStartingLocalPosition, m_FinalLocalPosition, e.m_Percent);

        // Walks every state after the last one handled up to the reported one, so a jump from
        // state 1 to 3 still sets the bools for 2 and 3; an equal or earlier state sets nothing.
        for (int i = ((int)(m_eState)) + 1; i <= (int)e.m_State; ++i)
        {
            Puzzle_Character_Leonard.States eState = (Puzzle_Character_Leonard.States)i;
            m_BeatAnimator.SetBool(eState.ToString(), true);
            m_eState = eState;
        }
    }

    Puzzle_Character_Leonard.States m_eState = Puzzle_Character_Leonard.States.Invalid;
    ZEventBank m_EventBank;

    // Use this for initialization
    void Start()
    {
        m_vStartingLocalPosition = m_BeatObject.transform.localPosition;
        m_vTargetLocalPosition = m_vStartingLocalPosition;
    }

    // Update is called once per frame
    void Update()
    {
        if (!transform.localPosition.Equals(m_vTargetLocalPosition))
        {
            // Each frame covers m_InterpFactor of the remaining gap: with 0.05, a 100-unit gap
            // closes by 5, then 4.75, easing in without landing exactly.
            m_BeatObject.transform.localPosition = Vector3.Lerp(m_BeatObject.transform.localPosition, m_vTargetLocalPosition, m_InterpFactor);
        }
    }
}
