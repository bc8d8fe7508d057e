/*
 * Places an object just outside one edge of the main camera's view, once, on its first Update.
 * OnEnable measures the combined renderer bounds of all descendants and hashes the animator
 * parameter name. Position picks a side from the orientation, optionally at random, and pushes the
 * object past that edge by the bounds' half-diagonal. For right or up it also flips the mirror
 * object's scale and sets the animator bool.
 */
using UnityEngine;

using leash;
using leash.core.config;
using leash.core.logging;
using leash.core.network;

public class PositionObjectOffScreen : MonoBehaviour 
{
    public enum Orientation
    {
        Invalid = -1,
        Horizontal,
        Vertical
    };

    private enum Direction
    {
        Invalid = -1,
        Up,
        Down,
        Left,

        Right
    };

    public GameObject       m_Object;
    /// <summary>
    /// new Orientation() is the enum's zero value, Horizontal.
    /// </summary>
    public Orientation      m_Orientation           = new Orientation();
    public bool             m_RandomizeDirection    = true;
    public GameObject       m_ObjectToMirror;
    public Animator         m_AnimatorToMirror;
    [Header("Mirror On Opposite Direction")]
    public bool             m_MirrorScaleWhenRightOrUp = true;
    public string           m_AnimatorMirrorBoolParamName;

    /// <summary>
    /// False until the first renderer bounds arrive, so those bounds replace the default empty box
    /// at the origin instead of being merged with it.
    /// </summary>
    private bool                        m_bBoundsInitialized;
    private Bounds                      m_pBounds = new Bounds();
    private bool                        m_bFirstUpdate = true;
    private int                         m_nAnimatorMirrorBoolParamNameHash;

    void Update()
    {
        // If we apply this in Awake, the scene camera is not yet properly configured for Unity.
        if (m_bFirstUpdate)
        {
            // Cleared before positioning and never reset, so positioning happens once per
            // component lifetime, even across re-enables.
            m_bFirstUpdate = false;
            Position();
        }
    }

    void OnEnable()
    {
        ComputeBounds();
        // Cached here; OnEnable runs before the first Update, so Position can use the id.
        m_nAnimatorMirrorBoolParamNameHash = Animator.StringToHash(m_AnimatorMirrorBoolParamName);
    }

    Direction GetDirection()
    {
        // Fallback without randomization: Left for Horizontal, Down for anything else, including
        // Invalid.
        Direction eReturnDirection = (m_Orientation == Orientation.Horizontal) ? (Direction.Left) : (Direction.Down);

        if (m_RandomizeDirection)
        {
            switch (m_Orientation)
            {
                case Orientation.Horizontal:
                {
                    // Even odds: a roll above 0.5 picks Left, anything else Right.
                    eReturnDirection = (Random.Range(0.0f, 1.0f) > 0.5f) ? Direction.Left : Direction.Right;
                    break;
                }
                case Orientation.Vertical:
                {
                    eReturnDirection = (Random.Range(0.0f, 1.0f) > 0.5f) ? Direction.Up : Direction.Down;
                    break;
                }
            }
        }

        return eReturnDirection;
    }

    void ComputeBounds()
    {
        // Only descendants are walked; a renderer on this object itself is not included.
        AddChildrenToBounds(gameObject.transform);
    }

    void AddChildrenToBounds(Transform txObject)
    {
        foreach (Transform txChild in txObject)
        {
            Renderer pRenderer                      = txChild.gameObject.GetComponent<Renderer>();
            if (pRenderer) ExpandBounds(pRenderer.bounds);

            // Recurses so that grandchildren at any depth count too.
            AddChildrenToBounds(txChild);
        }
    }

    void ExpandBounds(Bounds pBounds)
    {
        if (!m_bBoundsInitialized)
        {
            m_bBoundsInitialized    = true;
            m_pBounds               = pBounds;
        }
        else
        {
            m_pBounds.Encapsulate(pBounds);
        }
    }

    void Position()
    {
        Direction eDirection = GetDirection();

        Ray pBottomLeft = Camera.main.ViewportPointToRay(new Vector3(0.0f, 0.0f));
        // The same z gap is used for both corner rays, so both points lie at one depth.
        float pZDistance = (Camera.main.transform.position.z - gameObject.transform.position.z);
        Vector3 vBottomLeft = pBottomLeft.GetPoint(pZDistance);

        Ray pTopRight = Camera.main.ViewportPointToRay(new Vector3(1.0f, 1.0f));
        Vector3 vTopRight = pTopRight.GetPoint(Camera.main.transform.position.z - gameObject.transform.position.z);

        Vector3 vOriginalPosition = gameObject.transform.position;
        Vector3 vNewPosition = vOriginalPosition;
        Vector3 vCenterOffset = -m_pBounds.center;
        vCenterOffset.z = 0; // This should not offser the obj on the z axis


        // Half-diagonal of the bounds, the largest distance from the centre to any corner, so
        // pushing by it clears the edge whatever the box's shape: extents (1, 1, 0) give about
        // 1.414 units past the edge.
        float fObjectExtent = m_pBounds.extents.magnitude;

        switch (eDirection)
        {

            case Direction.Left:
            {
                // e.g. a left edge at x = -5 puts the object at about -6.414 before the centre
                // offset.
                vNewPosition.x = vBottomLeft.x - fObjectExtent;
                break;
            }

            case Direction.Right:
            {
                vNewPosition.x = vTopRight.x + fObjectExtent;
                break;
            }

            case Direction.Down:
            {
                vNewPosition.y = vBottomLeft.y - fObjectExtent;
                break;
            }

            case Direction.Up:
            {
                vNewPosition.y = vTopRight.y + fObjectExtent;
                break;
            }
        }

        // Adds the negated x and y of the bounds centre after the edge push.
        vNewPosition += vCenterOffset;
        gameObject.transform.position = vNewPosition;

        if (m_MirrorScaleWhenRightOrUp && (eDirection == Direction.Right || eDirection == Direction.Up))
        {
            if(m_ObjectToMirror != null)
            {
                Vector3 v = m_ObjectToMirror.transform.localScale;
                switch (eDirection)
                {
                    // Multiplies the current scale, so a scale of 2 becomes -2 and keeps its size.
                    case Direction.Right: v.Scale(new Vector3(-1.0f, 1.0f, 1.0f)); break;
                    case Direction.Up: v.Scale(new Vector3(1.0f, -1.0f, 1.0f)); break;
                }
                m_ObjectToMirror.transform.localScale = v;
            }

            if(m_AnimatorToMirror != null && m_AnimatorMirrorBoolParamName != null)
            {
                // Only ever set to true; nothing here sets it back.
                m_AnimatorToMirror.SetBool(m_nAnimatorMirrorBoolParamNameHash, true);
            }
        }
    }
}
