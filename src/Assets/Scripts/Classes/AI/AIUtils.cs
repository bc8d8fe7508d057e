using System;
using System.Collections.Generic;
using leash.core.logging;
using UnityEngine;

/// <summary>
/// Small helpers the game shares: lists, random picks, ratios, enums, layers, transforms and
/// Catmull-Rom splines. Random picks use the given RandomNumberSequence (the puzzle's seeded one),
/// or UnityEngine.Random when none is given.
/// </summary>
public static class AIUtils
{
	private static readonly LogEmitter s_Log = new LogEmitter(LogGroups.Util, "AIUtils");

	#region Resources

	public static T LoadRes<T>(string sPath, bool bRequired) where T : UnityEngine.Object
	{
		T res = Resources.Load<T>(sPath);
		if (res == null && bRequired)
		{
			s_Log.Error("LoadRes", "Resources/{0} ({1}) not found", sPath, typeof(T).Name);
		}
		return res;
	}

	#endregion

	#region Lists

	public static T RandomElement<T>(this IList<T> list, RandomNumberSequence rng = null)
	{
		if (list == null || list.Count == 0)
		{
			return default(T);
		}
		return list[RandomIndex(list.Count, rng)];
	}

	public static IList<T> Shuffle<T>(IList<T> list, RandomNumberSequence rng)
	{
		if (list == null)
		{
			return null;
		}

		for (int i = list.Count - 1; i > 0; i--)
		{
			int j = RandomIndex(i + 1, rng);
			T temp = list[i];
			list[i] = list[j];
			list[j] = temp;
		}
		return list;
	}

	public static int RandomWeightedIndex(IList<float> weights)
	{
		if (weights == null || weights.Count == 0)
		{
			return -1;
		}

		float fTotal = 0f;
		foreach (float fWeight in weights)
		{
			fTotal += Mathf.Max(0f, fWeight);
		}

		float fPick = UnityEngine.Random.Range(0f, fTotal);
		for (int i = 0; i < weights.Count; i++)
		{
			float fWeight = Mathf.Max(0f, weights[i]);
			if (fPick < fWeight)
			{
				return i;
			}
			fPick -= fWeight;
		}
		return weights.Count - 1;
	}

	/// <summary>
	/// The element at nIndex, wrapped around both ends of the list.
	/// </summary>
	public static T Wrap<T>(IList<T> list, int nIndex)
	{
		int nCount = list.Count;
		return list[((nIndex % nCount) + nCount) % nCount];
	}

	/// <summary>
	/// The element nFromEnd places before the last one (0: the last); default when out of range.
	/// </summary>
	public static T Last<T>(this IList<T> list, int nFromEnd = 0)
	{
		if (list == null)
		{
			return default(T);
		}
		int nIndex = list.Count - 1 - nFromEnd;
		return (nIndex >= 0 && nIndex < list.Count) ? list[nIndex] : default(T);
	}

	public static T PopFirst<T>(this List<T> list)
	{
		if (list == null || list.Count == 0)
		{
			return default(T);
		}
		T first = list[0];
		list.RemoveAt(0);
		return first;
	}

	public static T PopLast<T>(this List<T> list)
	{
		if (list == null || list.Count == 0)
		{
			return default(T);
		}
		int nLast = list.Count - 1;
		T last = list[nLast];
		list.RemoveAt(nLast);
		return last;
	}

	public static IEnumerable<T> Add<T>(IEnumerable<T> items, T item)
	{
		foreach (T each in items)
		{
			yield return each;
		}
		yield return item;
	}

	#endregion

	#region Numbers and enums

	/// <summary>
	/// Where fValue is between fStart (0) and fEnd (1), clamped to [0,1].
	/// </summary>
	public static float Ratio(float fValue, float fStart, float fEnd)
	{
		if (fEnd == fStart)
		{
			return 1f;
		}
		return Mathf.Clamp01((fValue - fStart) / (fEnd - fStart));
	}

	/// <summary>
	/// Inclusive range check.
	/// </summary>
	public static bool InRange(this int nValue, int nMin, int nMax)
	{
		return nValue >= nMin && nValue <= nMax;
	}

	/// <summary>
	/// Linear interpolation that does not clamp t.
	/// </summary>
	public static Vector3 LerpExtended(Vector3 vFrom, Vector3 vTo, float t)
	{
		return vFrom + (vTo - vFrom) * t;
	}

	public static Vector2 Rotate(Vector2 v, float fRadians)
	{
		float fSin = Mathf.Sin(fRadians);
		float fCos = Mathf.Cos(fRadians);
		return new Vector2(v.x * fCos - v.y * fSin, v.x * fSin + v.y * fCos);
	}

	public static T[] GetEnumValues<T>()
	{
		return (T[])Enum.GetValues(typeof(T));
	}

	public static T ParseEnum<T>(string sValue, T defaultValue) where T : struct
	{
		T result;
		if (!string.IsNullOrEmpty(sValue) && Enum.TryParse<T>(sValue.Trim(), true, out result))
		{
			return result;
		}
		return defaultValue;
	}

	public static bool IsLandscape(ScreenOrientation orientation)
	{
		return orientation == ScreenOrientation.LandscapeLeft || orientation == ScreenOrientation.LandscapeRight;
	}

	#endregion

	#region GameObjects and transforms

	public static void SetLayerRecursive(GameObject go, int nLayer)
	{
		if (go == null)
		{
			return;
		}

		go.layer = nLayer;
		foreach (Transform child in go.transform)
		{
			SetLayerRecursive(child.gameObject, nLayer);
		}
	}

	/// <summary>
	/// The first component of type T on go or on one of its parents.
	/// </summary>
	public static T FirstAncestorOfType<T>(GameObject go) where T : Component
	{
		Transform t = (go != null) ? go.transform : null;
		while (t != null)
		{
			T component = t.GetComponent<T>();
			if (component != null)
			{
				return component;
			}
			t = t.parent;
		}
		return null;
	}

	public static void ResetLocal(this Transform t)
	{
		t.localPosition = Vector3.zero;
		t.localRotation = Quaternion.identity;
		t.localScale = Vector3.one;
	}

	/// <summary>
	/// Moves t under tParent, keeping its local position, rotation and scale.
	/// </summary>
	public static void SetNewParentPreserveLocal(this Transform t, Transform tParent)
	{
		Vector3 vLocalPosition = t.localPosition;
		Quaternion qLocalRotation = t.localRotation;
		Vector3 vLocalScale = t.localScale;

		t.parent = tParent;

		t.localPosition = vLocalPosition;
		t.localRotation = qLocalRotation;
		t.localScale = vLocalScale;
	}

	#endregion

	#region Splines

	/// <summary>
	/// The control points of a Catmull-Rom spline through the given points: the points with an
	/// extrapolated point added at each end.
	/// </summary>
	public static Vector3[] SplineEnds(Vector3[] points)
	{
		Vector3[] controlPoints = new Vector3[points.Length + 2];
		Array.Copy(points, 0, controlPoints, 1, points.Length);

		if (points.Length >= 2)
		{
			int nLast = controlPoints.Length - 1;
			controlPoints[0] = controlPoints[1] + (controlPoints[1] - controlPoints[2]);
			controlPoints[nLast] = controlPoints[nLast - 1] + (controlPoints[nLast - 1] - controlPoints[nLast - 2]);
		}
		else if (points.Length == 1)
		{
			controlPoints[0] = points[0];
			controlPoints[2] = points[0];
		}
		return controlPoints;
	}

	/// <summary>
	/// The point at t (0..1) along the Catmull-Rom spline of the control points (see SplineEnds).
	/// </summary>
	public static Vector3 SplineCR(float t, Vector3[] controlPoints)
	{
		float u;
		int nSection = SplineSection(t, controlPoints, out u);
		Vector3 a = controlPoints[nSection];
		Vector3 b = controlPoints[nSection + 1];
		Vector3 c = controlPoints[nSection + 2];
		Vector3 d = controlPoints[nSection + 3];

		return 0.5f * ((-a + 3f * b - 3f * c + d) * (u * u * u)
			+ (2f * a - 5f * b + 4f * c - d) * (u * u)
			+ (-a + c) * u
			+ 2f * b);
	}

	/// <summary>
	/// The unit normal of the spline at t: its tangent turned a quarter in the xy plane.
	/// </summary>
	public static Vector3 SplineCRNormal(float t, Vector3[] controlPoints)
	{
		float u;
		int nSection = SplineSection(t, controlPoints, out u);
		Vector3 a = controlPoints[nSection];
		Vector3 b = controlPoints[nSection + 1];
		Vector3 c = controlPoints[nSection + 2];
		Vector3 d = controlPoints[nSection + 3];

		Vector3 vTangent = 0.5f * (3f * (-a + 3f * b - 3f * c + d) * (u * u)
			+ 2f * (2f * a - 5f * b + 4f * c - d) * u
			+ (-a + c));

		return Vector3.Cross(vTangent, Vector3.forward).normalized;
	}

	#endregion

	#region Private

	private static int RandomIndex(int nCount, RandomNumberSequence rng)
	{
		return (rng != null) ? rng.Range(0, nCount) : UnityEngine.Random.Range(0, nCount);
	}

	private static int SplineSection(float t, Vector3[] controlPoints, out float u)
	{
		int nSections = Mathf.Max(1, controlPoints.Length - 3);
		t = Mathf.Clamp01(t);
		int nSection = Mathf.Min(Mathf.FloorToInt(t * nSections), nSections - 1);
		u = t * nSections - nSection;
		return nSection;
	}

	#endregion
}
