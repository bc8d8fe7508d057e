/*
 * Builds a flat ribbon mesh that follows a spline through a set of Transforms, then animates and
 * recolors it. Build must run first, because it fills the spline control points, segment count,
 * base vertices, triangles and special-section indices that every other method reads. Vertices
 * come in pairs, two per sample along the spline, and each segment between neighbouring pairs is
 * two triangles (six indices). That lets the triangle array be trimmed in blocks of six to show or
 * hide whole segments. The jiggle methods offset vertex heights over time from a start position,
 * DoAppearAnimation reveals segments step by step as a coroutine, and the color methods rewrite
 * the mesh's vertex colors.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;

using leash.core;
using leash.core.logging;
using leash.core.subsystems;
using leash.core.shutdown;

public class SplineMesh {
    public enum SplineType {
        Horizontal = 0,
        Vertical = 1
    };

    private static LogEmitter s_LogEmitter = new LogEmitter(LogGroups.Map, "SplineMesh");


    Mesh m_Mesh;
    public Mesh ConstructedMesh
    {
        get
        {
            return m_Mesh;
        }
    }
    SplineType m_Type;
    Vector3[] m_SplineControlPoints;
    Vector3 m_SplineStartPoint;
    Vector3 m_SplineEndPoint;
    int m_SegmentCount;
    /// <summary>
    /// Vertex indices that Build colors as the special section, kept so SetSpecialSectionColor can
    /// recolor just those vertices later.
    /// </summary>
    List<int> m_SpecialSectionIndices;
    Vector3[] m_BaseVertices;
    /// <summary>
    /// Working copy of m_BaseVertices that the jiggle writes into, so the base shape stays intact
    /// between animations.
    /// </summary>
    Vector3[] m_AnimatedVertices;
    int[] m_BaseTriangles;
    /// <summary>
    /// Length of each segment between neighbouring centre samples, used to lay out the u texture
    /// coordinate by distance.
    /// </summary>
    float[] m_SegmentLengths;
    bool m_IsAnimating;
    /// <summary>
    /// Time the jiggle began and the spline parameter it spreads out from.
    /// </summary>
    float m_JiggleStartTime;
    float m_JiggleStartT;

    // - Mesh Methods - //
    public void Build(SplineType type, Vector3 rootPosition, Transform[] controlPoints, float vertSpacing, float width, float uvMultiplier, Color firstColor, Color secondColor, float specialSectionPercent, float colorChangePercent, bool useSecondColorForSpecialSection) {
        // With fewer than two transforms nothing is built and m_Mesh keeps its previous value,
        // which is null on the first call.
        if (controlPoints == null || controlPoints.Length < 2) {
            s_LogEmitter.Error("Build", "Invalid control points, cannot build SplineMesh");
            return;
        }

        m_Type = type;
        m_Mesh = new Mesh();

        // compute spline control points
        m_SplineStartPoint = controlPoints[0].position;
        m_SplineEndPoint = controlPoints[controlPoints.Length-1].position;

        // Horizontal splines use world positions and Vertical ones local positions, while the
        // start and end points are always taken in world space.
        Vector3[] points = new Vector3[controlPoints.Length];
        for(int i = 0; i < controlPoints.Length; i++)
        {
            if (m_Type == SplineType.Horizontal)
            {
                points[i] = controlPoints[i].position;
            }
            else
            {
                points[i] = controlPoints[i].localPosition;
            }
        }

        m_SplineControlPoints = AIUtils.SplineEnds(points);

        // calculate segment count that will fit in control points
        Vector3 deltaPosition = m_SplineEndPoint - m_SplineStartPoint;
        if (m_Type == SplineType.Horizontal)
        {
            // The floor is taken before the absolute value, so negative spans round away from
            // zero: a span of 10 with spacing 3 gives 3 segments, but a span of -10 gives
            // floor(-3.33) = -4, so 4 segments.
            m_SegmentCount = Mathf.Abs(Mathf.FloorToInt(deltaPosition.x / (float)vertSpacing));
        }
        else if (m_Type == SplineType.Vertical)
        {
            m_SegmentCount = Mathf.Abs(Mathf.FloorToInt(deltaPosition.y / (float)vertSpacing));
        }

        // There are m_SegmentCount+1 samples with two vertices each, so 4 segments give 10
        // vertices and 4 * 2 * 3 = 24 triangle indices.
        m_BaseVertices = new Vector3[(m_SegmentCount+1) * 2];
        m_AnimatedVertices = new Vector3[m_BaseVertices.Length];
        m_SegmentLengths = new float[m_SegmentCount];
        Vector2[] uv = new Vector2[m_BaseVertices.Length];
        Color32[] colors = new Color32[m_BaseVertices.Length];
        m_BaseTriangles = new int[m_SegmentCount * 2 * 3];

        float uvLength = 0.0f;

        m_SpecialSectionIndices = new List<int>();

        // contruct mesh from spline definition.
        CalculateVerticesFromSpline(rootPosition, vertSpacing, width, ref m_BaseVertices, ref m_SegmentLengths);

        // set uv coordinates
        for (int i = 0; i <= m_SegmentCount; ++i)
        {
            if (i > 0)
            {
                // u accumulates spline distance times uvMultiplier, so the texture repeats by
                // length, while v runs from 0 on one edge to 1 on the other.
                uvLength += m_SegmentLengths[i - 1] * uvMultiplier;
            }
            
            uv[i * 2] = new Vector2(uvLength, 0);
            uv[i * 2 + 1] = new Vector2(uvLength, 1);

            // With 4 segments, sample 3 is at 0.75. Samples below colorChangePercent get
            // firstColor, and those also above specialSectionPercent are recorded as special and
            // may take secondColor instead. Samples at or past colorChangePercent get secondColor
            // and are not recorded.
            float segmentPercent = (float)i / (float)m_SegmentCount;

            if (segmentPercent < colorChangePercent) {
                colors[i * 2] = firstColor;
                colors[i * 2 + 1] = firstColor;

                // Check if vertex is near the end of the spline
                if (segmentPercent > specialSectionPercent) {
                    m_SpecialSectionIndices.Add(i * 2);
                    m_SpecialSectionIndices.Add(i * 2 + 1);
                    if (useSecondColorForSpecialSection)
                    {
                        colors[i * 2] = secondColor;
                        colors[i * 2 + 1] = secondColor;
                    }
                }
            } else {
                colors[i * 2] = secondColor;
                colors[i * 2 + 1] = secondColor;
            }
        }

        // set triangles
        for(int i = 0; i < m_BaseTriangles.Length; i += 6) {
            // Block k of six indices uses vertices 2k to 2k+3. The two spline types list these
            // same four vertices in opposite winding order, which decides which face is
            // front-facing.
            int triNum = i / 6 * 2;
            if (m_Type == SplineType.Horizontal)
            {
                m_BaseTriangles[i] = triNum;
                m_BaseTriangles[i + 1] = triNum + 1;
                m_BaseTriangles[i + 2] = triNum + 2;
                m_BaseTriangles[i + 3] = triNum + 1;
                m_BaseTriangles[i + 4] = triNum + 3;
                m_BaseTriangles[i + 5] = triNum + 2;
            }
            else
            {
                m_BaseTriangles[i] = triNum;
                m_BaseTriangles[i + 1] = triNum + 2;
                m_BaseTriangles[i + 2] = triNum + 1;
                m_BaseTriangles[i + 3] = triNum + 1;
                m_BaseTriangles[i + 4] = triNum + 2;
                m_BaseTriangles[i + 5] = triNum + 3;
            }
        }

        // contruct mesh object
        m_Mesh.vertices = m_BaseVertices;
        m_Mesh.uv = uv;
        m_Mesh.colors32 = colors;
        m_Mesh.triangles = m_BaseTriangles;
    }

    /// <summary>
    /// Samples the spline at evenly spaced parameters i / m_SegmentCount and pushes each sample out
    /// by plus and minus normal * width, so the ribbon is twice width across.
    /// </summary>
    void CalculateVerticesFromSpline(Vector3 rootPosition, float vertSpacing, float width, ref Vector3[] vertices, ref float[] segmentLengths) {
	    // calculate spline vertices for spline thickness and mesh vertex
	    Vector3 lastPoint, point, normal;
	    lastPoint = AIUtils.SplineCR(0, m_SplineControlPoints);
	    for(int i = 0; i <= m_SegmentCount; i++) {
		    point = AIUtils.SplineCR((1f / (float)m_SegmentCount) * i, m_SplineControlPoints);
		    normal = AIUtils.SplineCRNormal((1f / (float)m_SegmentCount) * i, m_SplineControlPoints);
		    vertices[i * 2] = point - (normal * (width));

            // find actual depth position
            if (m_Type == SplineType.Horizontal)
            {
                // Horizontal vertices have x and z negated before the root offset is added, while
                // Vertical vertices are only offset.
                vertices[i * 2] = new Vector3(vertices[i * 2].x * -1f, vertices[i * 2].y, vertices[i * 2].z * -1f) + rootPosition;
            }
            else
            {
                vertices[i * 2] = vertices[i * 2] + rootPosition;
            }

            vertices[i * 2 + 1] = point + (normal * (width));

            // find actual depth position
            if (m_Type == SplineType.Horizontal)
            {
                vertices[i * 2 + 1] = new Vector3(vertices[i * 2 + 1].x * -1f, vertices[i * 2 + 1].y, vertices[i * 2 + 1].z * -1f) + rootPosition;
            }
            else
            {
                vertices[i * 2 + 1] = vertices[i * 2 + 1] + rootPosition;
            }

            if (i > 0)
            {
                // The length is the straight chord between neighbouring centre samples, not
                // between the offset edge vertices.
                segmentLengths[i - 1] = (point - lastPoint).magnitude;
            }

            lastPoint = point;
	    }
    }

    /// <summary>
    /// Recopies the base vertices so every jiggle starts from the undeformed shape. Build must have
    /// run before this is called.
    /// </summary>
    public void StartJiggleAnimation(float jiggleStartT)
    {
        m_IsAnimating = true;
        m_JiggleStartTime = Time.time;
        m_JiggleStartT = jiggleStartT;

        m_AnimatedVertices = new Vector3[m_BaseVertices.Length];
        System.Array.Copy(m_BaseVertices, m_AnimatedVertices, m_BaseVertices.Length);
    }

    /// <summary>
    /// Returns true once every sample has finished. Samples farther from m_JiggleStartT start
    /// later. Example: jiggleTime 1, propagation speed 2, Horizontal x span 10 and start T 0 give
    /// the sample at t 0.5 a delay of 0.5 / 2 * 10 = 2.5. It stays at curve value 0 until 2.5 s
    /// have passed and finishes at 3.5 s.
    /// </summary>
    public bool UpdateJiggleAnimation(float jiggleTime, float jigglePropagationSpeed, AnimationCurve jiggleAnimation)
    {
        // The flag is cleared here and set again if any sample is still below 1;
        // GetSplinePositionAtT also reads it.
        m_IsAnimating = false;

        float t = 0;

        for (int i = 0; i <= m_SegmentCount; i++ )
        {
            t = (float)i / (float)m_SegmentCount;
            float timeDiff;

            if (m_Type == SplineType.Horizontal)
            {
                timeDiff = ((Time.time - m_JiggleStartTime) / jiggleTime) - ((Mathf.Abs(t - m_JiggleStartT) / jigglePropagationSpeed) * (m_SplineEndPoint.x - m_SplineStartPoint.x));
            }
            else
            {
                timeDiff = ((Time.time - m_JiggleStartTime) / jiggleTime) - (Mathf.Abs(t - m_JiggleStartT) / jigglePropagationSpeed);
            }
            
            // determine if animation has finished
            if (timeDiff < 1)
            {
                m_IsAnimating = true;
            }
          
            float clampedTimeDiff = Mathf.Clamp01(timeDiff);

            // Only y moves, and both vertices of a pair get the same offset, so the ribbon bobs
            // without twisting.
            m_AnimatedVertices[i * 2].y = m_BaseVertices[i * 2].y + jiggleAnimation.Evaluate(clampedTimeDiff);
            m_AnimatedVertices[i * 2 + 1].y = m_BaseVertices[i * 2 + 1].y + jiggleAnimation.Evaluate(clampedTimeDiff);
        }

        m_Mesh.vertices = m_AnimatedVertices;

        return !m_IsAnimating;
    }

    /// <summary>
    /// Clears all triangles and waits one frame. Each step then shows the first i segments and
    /// waits 1 / appearSpeed seconds, and the callback runs after the last segment appears. With
    /// zero segments the loop is skipped and the callback runs after the single frame.
    /// </summary>
    public IEnumerator DoAppearAnimation(float appearSpeed, Action callback)
    {
        m_Mesh.triangles = new int[0];
        yield return null;

        for (int i = 1; i <= m_SegmentCount; i++)
        {
            int[] currentTris = new int[i * 6];

            for (int j = 0; j < i; j++)
            {
                int baseIndex = (j) * 6;

                currentTris[baseIndex] = m_BaseTriangles[baseIndex];
                currentTris[baseIndex + 1] = m_BaseTriangles[baseIndex + 1];
                currentTris[baseIndex + 2] = m_BaseTriangles[baseIndex + 2];
                currentTris[baseIndex + 3] = m_BaseTriangles[baseIndex + 3];
                currentTris[baseIndex + 4] = m_BaseTriangles[baseIndex + 4];
                currentTris[baseIndex + 5] = m_BaseTriangles[baseIndex + 5];
            }
            m_Mesh.triangles = currentTris;
            yield return new WaitForSeconds(1 / appearSpeed);
        }

        if (callback != null)
        {
            callback();
        }
    }

    public void SetVisibleOneToT(float t)
    {
        // Hides the first round(m_SegmentCount * t) segments and keeps the rest, packed from index
        // 0. Example: 10 segments with t 0.34 hides 3, so segments 3 to 9 fill 42 indices. A t of
        // 0 or below keeps every segment.
        int numSegments = Mathf.Max(Mathf.RoundToInt(m_SegmentCount * t), 0);
        int[] newTris = new int[(m_SegmentCount - numSegments) * 6];

        for (int i = m_SegmentCount - 1; i >= numSegments; i--)
        {
            int curTriIndex = i * 6;
            int newArrayIndex = (i - numSegments) * 6;

            newTris[newArrayIndex] = m_BaseTriangles[curTriIndex];
            newTris[newArrayIndex + 1] = m_BaseTriangles[curTriIndex + 1];
            newTris[newArrayIndex + 2] = m_BaseTriangles[curTriIndex + 2];
            newTris[newArrayIndex + 3] = m_BaseTriangles[curTriIndex + 3];
            newTris[newArrayIndex + 4] = m_BaseTriangles[curTriIndex + 4];
            newTris[newArrayIndex + 5] = m_BaseTriangles[curTriIndex + 5];
        }

        m_Mesh.triangles = newTris;
    }

    public Vector3 GetSplinePositionAtT(float t)
    {
        return GetSplinePositionAtT(t, 0, 0, null);
    }
    
    /// <summary>
    /// When a jiggle is running and a curve is given, adds the same height offset as the Horizontal
    /// form in UpdateJiggleAnimation, which scales the delay by the x span.
    /// </summary>
    public Vector3 GetSplinePositionAtT(float t, float jiggleTime, float jigglePropagationSpeed, AnimationCurve jiggleAnimation)
    {
        Vector3 position;

        // catch out of bounds inputs
        if (t <= 0)
        {
            position = m_SplineStartPoint;
        }
        else if (t >= 1)
        {
            position = m_SplineEndPoint;
        }

        position = AIUtils.SplineCR(t, m_SplineControlPoints);
        
        // check if we should animate position
        if (m_IsAnimating && jiggleAnimation != null)
        {
            float timeDiff = ((Time.time - m_JiggleStartTime) / jiggleTime) - ((Mathf.Abs(t - m_JiggleStartT) / jigglePropagationSpeed) * (m_SplineEndPoint.x - m_SplineStartPoint.x));
            timeDiff = Mathf.Clamp01(timeDiff);

            position.y += jiggleAnimation.Evaluate(timeDiff);
        }

        return position;
    }

    public void SetAlpha(float alpha) {
        // Colors should be within 0-255 instead of standard 0-1 range
        int byteAlpha = Mathf.RoundToInt(alpha * 255f);

        byte clampedAlpha = 0;
        if (byteAlpha > 255) {
            clampedAlpha = 255;
        } else if (byteAlpha < 0) {
            clampedAlpha = 0;
        } else {
            clampedAlpha = (byte)byteAlpha;
        }

        // The mesh hands out a copy of its colors, so change that copy and then assign it back
        Color32[] colors = m_Mesh.colors32;

        // Keeps each vertex's RGB and replaces alpha on every vertex, including the special
        // section.
        for(int i = 0; i < colors.Length; i++) {
            Color32 curColor = colors[i];
            colors[i] = new Color32(curColor.r, curColor.g, curColor.b, clampedAlpha);
        }

        m_Mesh.colors32 = colors;
    }

    public void SetSpecialSectionColor(Color32 newColor) {
        // Again, we get a copy of the colors array and copy it back to the mesh before finishing
        Color32[] colors = m_Mesh.colors32;

        // Only the recorded special-section vertices change, and their alpha is replaced by
        // newColor's alpha as well.
        for (int i = 0; i < m_SpecialSectionIndices.Count; i++) {
            colors[m_SpecialSectionIndices[i]] = newColor;
        }

        m_Mesh.colors32 = colors;
    }
}
