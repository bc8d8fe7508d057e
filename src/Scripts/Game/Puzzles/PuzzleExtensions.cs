using UnityEngine;

/// <summary>
/// Small helpers of the puzzle board: the component-wise inverse and division of vectors (board spacing to
/// cells), and the element of an array at an index clamped to the array.
/// </summary>
public static class PuzzleExtensions
{
	public static Vector3 Inverse(this Vector3 v)
	{
		return new Vector3(v.x != 0f ? 1f / v.x : 0f, v.y != 0f ? 1f / v.y : 0f, v.z != 0f ? 1f / v.z : 0f);
	}

	public static Vector2 DividedBy(this Vector2 v, Vector2 vDivisor)
	{
		return new Vector2(v.x / vDivisor.x, v.y / vDivisor.y);
	}

	/// <summary>
	/// The element at nIndex clamped to the array's range; default when the array is null or empty.
	/// </summary>
	public static T Clamp<T>(this T[] array, int nIndex)
	{
		if (array == null || array.Length == 0)
		{
			return default(T);
		}
		return array[Mathf.Clamp(nIndex, 0, array.Length - 1)];
	}
}
