/*
 * Builds a checkerboard backing mesh of m_rows by m_columns unit quads, centred on the origin, and
 * assigns it to m_Backing; because of ExecuteInEditMode this also runs in the editor. Start
 * records the grid size that CalcPos and the UV code read, then RevealMesh emits four vertices,
 * four UVs, four UV2s and two triangles per cell. The first UV channel spreads one texture across
 * the whole grid. The second marks alternate cells with (1,1) or (0,0). MakeMesh rounds positions,
 * and every mesh it makes is kept in m_Meshes so OnDestroy can free it.
 */
using System.Collections.Generic;
using UnityEngine;

[ExecuteInEditMode]
public class FakePuzzleBacking : MonoBehaviour
{
	public int m_rows;
	public int m_columns;
	public MeshFilter m_Backing;
	/// <summary>
	/// Offsets subtracted from a cell's coordinate to get its corners: (col+1,row+1), (col,row+1),
	/// (col+1,row), (col,row), in the vertex order the UVs and triangles rely on.
	/// </summary>
	readonly List<CRPair> m_Points = new List<CRPair>{
		new CRPair(-1, -1),
		new CRPair(0, -1),
		new CRPair(-1, 0),
		new CRPair(0, 0)
	};
	int maxCols;
	int maxRows;
	List<Vector3> m_VertsFore { get; set; }
	List<int> m_TrisFore { get; set; }
	List<Mesh> m_Meshes { get; set; }

	void Start()
	{
		m_Meshes = new List<Mesh>();
		if (m_Backing != null)
		{
			// maxCols and maxRows must be set before RevealMesh, because CalcPos and
			// GetBackingUvsForPosition divide by or centre on them.
			maxCols = m_columns;
			maxRows = m_rows;
			RevealMesh(maxCols, maxRows);
		}
	}

	void OnDestroy()
	{
		if (m_Meshes != null)
		{
			foreach (Mesh mesh in m_Meshes)
			{
				// DestroyImmediate also works in edit mode, where Destroy cannot run.
				DestroyImmediate(mesh);
			}
		}
	}

	private void RevealMesh(int nCellCountCols, int nCellCountRows)
	{
		const int nCapacity = 24;
		var verts = new List<Vector3>(nCapacity * 4);
		var tris = new List<int>(nCapacity * 6);
		var uvs = new List<Vector2>(nCapacity * 4);
		var uvs2 = new List<Vector2>(nCapacity * 4);

		int nW = nCellCountCols;
		int nH = nCellCountRows;

		var cornerPoints = new List<Vector3>(nCapacity * 4){
			CalcPos(new CRPair(0, 0)),
			CalcPos(new CRPair(nW, 0)),
			CalcPos(new CRPair(0, nH)),
			CalcPos(new CRPair(nW, nH))
		};
		m_VertsFore = cornerPoints;

		// Initialise tris.
		List<int> cornerTrianglesIndividual = new List<int>(nCapacity * 6) {
			0, 1, 4,		//TL
			1, 5, 4,		//BR
			1, 3, 5,		//TR
			3, 7, 5,		//BR
			3, 2, 7, 		//TR
			2, 6, 7,		//TL
			2, 0, 6,		//BL
			0, 4, 6			//BL
		};
		m_TrisFore = cornerTrianglesIndividual;

		List<int> cornerTriangles = new List<int> {
			0, 1, 2, 1, 3, 2
		};

        var uvPos = new Vector2(1f,1f);
        var uvNeg = new Vector2(0f,0f);
		var uvBaseCheck = new List<Vector2> {
			uvPos, uvPos, uvPos, uvPos
		};
		var uvBaseCross = new List<Vector2> {
			uvNeg, uvNeg, uvNeg, uvNeg
		};

		// Create mesh.
		for (var gcr = new CRPair(); gcr.row < nCellCountRows; ++gcr.row)
		{
			for (gcr.col = 0; gcr.col < nCellCountCols; ++gcr.col)
			{
				uvs.AddRange(GetBackingUvsForPosition(gcr));

				// Cells where column plus row is odd get (0,0) and the rest get (1,1), e.g. (0,0)
				// gives 1 and (0,1) gives 0.
				uvs2.AddRange((gcr.col + gcr.row) % 2 != 0 ? uvBaseCross : uvBaseCheck);

				int nTrisStartIndex = verts.Count;
				foreach (var nTri in cornerTriangles)
				{
					tris.Add(nTrisStartIndex + nTri);
				}

				foreach (var point in m_Points)
				{
					verts.Add(CalcPos(gcr - point));
				}
			}
		}

		m_Backing.mesh = MakeMesh(verts, tris, uvs, uvs2);
	}

	private Vector2[] GetBackingUvsForPosition(CRPair cr)
	{
		Vector2[] arrUVs = new Vector2[4];
		float nCW = (float)maxCols;
		float nCH = (float)maxRows;

		// Example: with 4 columns, column 1 spans U 0.25 to 0.5. V is flipped so that row 0 maps
		// to the top of the texture.
		float nUl = cr.col / nCW;
		float nUr = (cr.col + 1) / nCW;
		float nVu = 1.0f - cr.row / nCH;
		float nVd = 1.0f - ((cr.row + 1) / nCH);

		// Matches the m_Points vertex order: the first vertex is (col+1,row+1), so it takes the
		// right U and lower V.
		arrUVs[0] = new Vector2(nUr, nVd);
		arrUVs[1] = new Vector2(nUl, nVd);
		arrUVs[2] = new Vector2(nUr, nVu);
		arrUVs[3] = new Vector2(nUl, nVu);

		return arrUVs;
	}

	float Quantize(float fValue, float fQuantum = 0.1f, float fInvQuantum = 10f)
	{
		// Rounds to the nearest tenth, e.g. 1.26 times 10 gives 12.6, which rounds to 13 and
		// becomes 1.3.
		return Mathf.RoundToInt(fValue * fInvQuantum) * fQuantum;
	}

	void QuantizePositions(ref List<Vector3> verts)
	{
		for (int i = 0; i < verts.Count; i++)
		{
			var v = verts[i];
			verts[i] = new Vector3(Quantize(v.x), Quantize(v.y), Quantize(v.z));
		}
	}

	private Mesh MakeMesh(List<Vector3> verts, List<int> tris, List<Vector2> uvs, List<Vector2> uvs2 = null)
	{
		QuantizePositions(ref verts);

		var mesh = new Mesh();
		mesh.name = "Reveal_Mesh";
		mesh.vertices = verts.ToArray();
		mesh.triangles = tris.ToArray();
		mesh.uv = uvs.ToArray();

		if (uvs2 != null) { mesh.uv2 = uvs2.ToArray(); }
		mesh.Optimize();

		// Tracked so that OnDestroy can release the mesh.
		m_Meshes.Add(mesh);
		return mesh;
	}

	private Vector3 CalcPos(CRPair gcr)
	{
		// x is half the width minus col, e.g. with 4 columns col 0 gives 2 and col 4 gives -2, so
		// higher columns and rows move toward negative x and y.
		return new Vector3(
			(maxCols * 0.5f) - gcr.col,
			(maxRows * 0.5f) - gcr.row,
			0);
	}
}
