/*
 * Plays open and close animations for a popup. It uses a legacy Animation on the child named
 * m_AnimNodeName when there is one, and otherwise drives that child's Animator through its Enter
 * and Exit bools. Opening raises PresentEvent and closing raises DismissEvent. Realtime playback
 * advances the legacy clip by hand from Time.realtimeSinceStartup, so its pace does not depend on
 * the time scale. DismissAndDestroy dismisses the popup, waits half a second, destroys it and pops
 * the global popup stack.
 */
using UnityEngine;
using System.Collections;


public class UIPopupAnimator : MonoBehaviour
{
    public AnimationClip m_OpenAnim = null;
    public AnimationClip m_CloseAnim = null;
    /// <summary>
    /// When set, Start plays the open animation in real time.
    /// </summary>
    public bool m_RealTime = false;
    public string m_AnimNodeName = "AnimParent";

    /// <summary>
    /// Used only when there is no close clip: the open clip is then played backwards, starting
    /// m_ReverseAnimOffset seconds before its end at speed -m_ReverseAnimSpeed.
    /// </summary>
    public float m_ReverseAnimOffset = 0.5f;
    public float m_ReverseAnimSpeed = 1.9f;

    void Start()
    {
        if (m_RealTime)
            PresentRealtime();
    }


    public bool IsAnimating()
    {
        bool isAnimating = false;

        Animation anim = GetAnimationComponent();
        if(anim != null)
        {
		    isAnimating = anim.isPlaying;
        }

        return isAnimating;
    }

    /// <summary>
    /// Plays m_OpenAnim if it is set, after registering it under its own name; otherwise plays the
    /// Animation's default clip. Without an Animation, the Animator is switched to Enter.
    /// </summary>
    public void PresentRealtime()
    {
        Animation anim = GetAnimationComponent();
        if (anim != null)
        {
            AnimationClip clip = anim.clip;
            if (m_OpenAnim != null)
            {
                clip = m_OpenAnim;
                anim.AddClip(m_OpenAnim, m_OpenAnim.name);
            }
            StartCoroutine(crAnimateRealtime(anim, clip.name, 0.0f, true));
        }
        else
        {
            Animator mecanim = GetAnimatorComponent();
            if (mecanim != null)
            {
                mecanim.SetBool("Exit", false);
                mecanim.SetBool("Enter", true);
            }
        }
    }

    /// <summary>
    /// With a legacy Animation, the exit clip is registered as exitanim and is either m_CloseAnim
    /// or the default clip played backwards. With the default settings, a 1.0 s clip starts at time
    /// 0.5 with speed -1.9, and a clip shorter than the offset starts at 0.01. A negative
    /// m_ReverseAnimSpeed falls back to speed -1.
    /// </summary>
    public void Dismiss(bool bRealTime = false, bool bPlaySound = true)
    {
        Animation anim = GetAnimationComponent();
        if (anim != null)
        {
            UIDimmer dimmer = this.gameObject.GetComponentInChildren<UIDimmer>();
            if (dimmer != null)
            {
                dimmer.removeDimmerIfOthersActive();
            }

            if (m_CloseAnim == null)
            {
                anim.enabled = true;
                anim.AddClip(anim.clip, "exitanim");
                float fSpeed = -m_ReverseAnimSpeed;
                if (fSpeed > 0.0f)
                    fSpeed = -1.0f;
                anim["exitanim"].speed = fSpeed;
                anim["exitanim"].time = Mathf.Max(anim.clip.length - m_ReverseAnimOffset, 0.01f);
            }
            else
            {
                anim.AddClip(m_CloseAnim, "exitanim");
            }

            // Realtime playback needs an active, enabled component to run the coroutine. Otherwise
            // the clip plays on game time and the dismiss event is raised at once.
            if (bRealTime && isActiveAndEnabled)
            {
                StartCoroutine(crAnimateRealtime(anim, "exitanim", m_ReverseAnimOffset, false));
            }
            else
            {
                anim.Play("exitanim");
                ZEventSystem.Raise(new DismissEvent(this));
            }
        }
        else
        {
            Animator mecanim = GetAnimatorComponent();
            if(mecanim!= null)
            {
                mecanim.SetBool("Exit", true);
                mecanim.SetBool("Enter", false);
                ZEventSystem.Raise(new DismissEvent(this));
            }
        }
    }

    /// <summary>
    /// Subclasses may override this. By default it looks only at the direct child named
    /// m_AnimNodeName and returns null when that child is missing; GetAnimatorComponent does the
    /// same for an Animator.
    /// </summary>
    public virtual Animation GetAnimationComponent()
    {
        Animation anim = null;
        Transform animNode = this.gameObject.transform.Find(m_AnimNodeName);
        if (animNode != null)
        {
            anim = animNode.GetComponent<Animation>();
        }

        return anim;
    }

    public virtual Animator GetAnimatorComponent()
    {
        Animator anim = null;
        Transform animNode = this.gameObject.transform.Find(m_AnimNodeName);
        if (animNode != null)
        {
            anim = animNode.GetComponent<Animator>();
        }

        return anim;
    }

    /// <summary>
    /// Plays the clip, raises the present or dismiss event, and then each frame sets normalizedTime
    /// from real elapsed time multiplied by the absolute speed, plus fTimeOffset, and samples the
    /// clip. For negative speeds it counts down from 1. Example with length 1, speed -1.9 and
    /// offset 0.5: after 0.1 s progress is 0.19, so normalizedTime is 1 - 0.69 = 0.31. The loop
    /// ends once progress reaches the clip length, or at once if the state is missing.
    /// </summary>
    private IEnumerator crAnimateRealtime(Animation animation, string clipName, float fTimeOffset, bool bPresenting)
    {
        animation.enabled = true;

        AnimationState animState = animation[clipName];
        animation.Play(clipName);

        if (bPresenting)
        {
            ZEventSystem.Raise(new PresentEvent(this));
        }
        else
        {
            ZEventSystem.Raise(new DismissEvent(this));
        }

        float timeStart = Time.realtimeSinceStartup;
        float progressTime = 0.0f;

        while (animState != null && progressTime < animState.length)
        {
            progressTime = (Time.realtimeSinceStartup - timeStart) * Mathf.Abs(animState.speed);

            if (animState.speed > 0.0f)
            {
                animState.normalizedTime =
                    (progressTime + fTimeOffset) / animState.length;
            }
            else
            {
                animState.normalizedTime = 1.0f -
                    (progressTime + fTimeOffset) / animState.length;
            }
            animation.Sample();

            yield return null;
        }
    }

    public class PresentEvent : ZGameEvent
    {
        public UIPopupAnimator m_pPopupAnimator;

        public PresentEvent(UIPopupAnimator pPopupAnimator)
        {
            m_pPopupAnimator = pPopupAnimator;
        }
    }

    public class DismissEvent : ZGameEvent
    {
        public UIPopupAnimator m_pPopupAnimator;

        public DismissEvent(UIPopupAnimator pPopupAnimator)
        {
            m_pPopupAnimator = pPopupAnimator;
        }
    }

    /// <summary>
    /// Instance form of DismissAndDestroy, running the coroutine on this component.
    /// </summary>
    public void DismissAndDestroyPopup()
    {
        StartCoroutine(crDismissAndDestroy(this));
    }

    /// <summary>
    /// When the object is active in the hierarchy, runs the dismiss-then-destroy coroutine on the
    /// first UIPopupAnimator found on it or its children. Otherwise it destroys the object right
    /// away through ZDestroy.
    /// </summary>
    public static void DismissAndDestroy(GameObject popupObject)
    {
        if (popupObject != null)
        {
            if(popupObject.activeInHierarchy)
            {
                UIPopupAnimator pop = popupObject.GetComponentInChildren<UIPopupAnimator>();
                if (pop != null)
                {
                    pop.StartCoroutine(crDismissAndDestroy(pop));

                    return;
                }   
            }
        }

        ZDestroy.Destroy(popupObject);
    }

    /// <summary>
    /// Dismisses with the default arguments, waits 0.5 s of scaled time, destroys the popup's
    /// object, and then pops the global popup stack.
    /// </summary>
    static System.Collections.IEnumerator crDismissAndDestroy(UIPopupAnimator popup)
    {
        if (popup != null)
        {
            popup.Dismiss();

            yield return new WaitForSeconds(0.5f);

            ZDestroy.Destroy(popup.gameObject);

            leash.game.ui.IUIGlobal ui = leash.core.subsystems.SubsystemContainerSingleton<leash.core.subsystems.GameSystems>.Get<leash.game.ui.IUIGlobal>();
            ui.popPopup();
        }
        else
        {
            ZDestroy.Destroy(popup.gameObject);
        }
    }
}
