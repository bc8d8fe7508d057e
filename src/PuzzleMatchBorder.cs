/*
 * Builds one outline mesh around the cells of a match block and tints it. Setup stores the puzzle
 * and sizes the transform. BuildFromMatch then gives each cell an 8-bit mask of the neighbours
 * outside the block and, for each quadrant, picks at most one edge or corner template from
 * m_pCornerTests, mirroring and offsetting it into shared vertex, UV and triangle buffers.
 * Generated meshes are tracked and destroyed on rebuild and in OnDestroy. Awake must run first,
 * because it creates the buffers.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class PuzzleMatchBorder : MonoBehaviour
{
	/// <summary>
	/// A scale value of -1 mirrors the template on that axis. Translate values are negated and
	/// multiplied by piece spacing before the shift.
	/// </summary>
	struct SBorderPiece
	{
		public int m_nFlags;
		public EMeshType m_eMeshType;
		public float m_fTranslateX;
		public float m_fTranslateY;
		public float m_fScaleX;
		public float m_fScaleY;
		public float m_fRotate;

		public SBorderPiece (int nFlags, EMeshType eMeshType, float fTX, float fTY, float fSX, float fSY, float fRot)
		{
			m_nFlags = nFlags;
			m_eMeshType = eMeshType;
			m_fTranslateX = fTX;
			m_fTranslateY = fTY;
			m_fScaleX = fSX;
			m_fScaleY = fSY;
			m_fRotate = fRot;
		}
	}
	
	/// <summary>
	/// Pieces are tried in array order, and the first whose m_nFlags equals the masked bits is
	/// drawn.
	/// </summary>
	struct SBorderCornerTest
	{
		public int m_nMask;
		public SBorderPiece[] m_pPotentialPieces;

		public SBorderCornerTest (int nMask, SBorderPiece[] pPotentialPieces)
		{
			m_nMask = nMask;
			m_pPotentialPieces = pPotentialPieces;
		}
	}

	/// <summary>
	/// Bit n marks the n-th CRPair.m_Relatives neighbour as missing or outside the block, so T..TL
	/// must follow that list's order. Each quadrant mask joins two sides and a diagonal, e.g.
	/// TopRightMask 7 = T 1 + TR 2 + R 4.
	/// </summary>
	enum EBits
	{
		//raw values
		T = 1,
		TR = 2,
		R = 4,
		BR = 8,
		B = 16,
		BL = 32,
		L = 64,
		TL = 128,
		
		//corner checks
		TopRightOuterCorner = 7,
		BottomRightOuterCorner = 28,
		BottomLeftOuterCorner = 112,
		TopLeftOuterCorner = 193,

		//line checks
		TopStraight = 3,
		RightStraight = 6,
		BottomStraight = 48,
		LeftStraight = 96,

		//inside corner checks
		TopRightInnerCorner = 2,
		BottomRightInnerCorner = 8,
		BottomLeftInnerCorner = 32,
		TopLeftInnerCorner = 128,

		//combined bits of each quadrant
		TopRightMask = 7,
		BottomRightMask = 28,
		BottomLeftMask = 112,
		TopLeftMask = 193,
	}
	
	/// <summary>
	/// In the top-right test, masked bits 7 give an outside corner, 3 a horizontal edge, 6 a
	/// vertical edge and 2 (only TR outside) an inside corner; any other value draws nothing. Only
	/// the top-right and bottom-left tests hold straight edges.
	/// </summary>
	SBorderCornerTest[] m_pCornerTests =
	{
		new SBorderCornerTest( (int)EBits.TopRightOuterCorner, new SBorderPiece[]
							   {
									new SBorderPiece((int)EBits.TopRightOuterCorner, EMeshType.outside_corner, 1, -1, -1, 1, 0),
									new SBorderPiece((int)EBits.TopStraight, EMeshType.horizontal_edge, 1, -1, 1, 1, 0),
									new SBorderPiece((int)EBits.RightStraight, EMeshType.vertical_edge, 1, -1, -1, 1, 0),
									new SBorderPiece((int)EBits.TopRightInnerCorner, EMeshType.inside_corner, 1, -1, -1, 1, 0),
								}),

		new SBorderCornerTest( (int)EBits.BottomRightOuterCorner, new SBorderPiece[]
							   {
									new SBorderPiece((int)EBits.BottomRightOuterCorner, EMeshType.outside_corner, 1, 1, -1, -1, 0),
									new SBorderPiece((int)EBits.BottomRightInnerCorner, EMeshType.inside_corner, 1, 1, -1, -1, 0),
								}),

		new SBorderCornerTest( (int)EBits.BottomLeftOuterCorner, new SBorderPiece[]
							   {
									new SBorderPiece((int)EBits.BottomLeftOuterCorner, EMeshType.outside_corner, -1, 1, 1, -1, 0),
									new SBorderPiece((int)EBits.BottomStraight, EMeshType.horizontal_edge, -1, 1, 1, -1, 0),
									new SBorderPiece((int)EBits.LeftStraight, EMeshType.vertical_edge, -1, 1, 1, 1, 0),
									new SBorderPiece((int)EBits.BottomLeftInnerCorner, EMeshType.inside_corner, -1, 1, 1, -1, 0),
								}),

		new SBorderCornerTest( (int)EBits.TopLeftOuterCorner, new SBorderPiece[]
							   {
									new SBorderPiece((int)EBits.TopLeftOuterCorner, EMeshType.outside_corner, -1, -1, 1, 1, 0),
									new SBorderPiece((int)EBits.TopLeftInnerCorner, EMeshType.inside_corner, -1, -1, 1, 1, 0),
								}),

	};

	
	/// <summary>
	/// These values index m_pTypeMeshes, so this order must match the list built in Awake.
	/// </summary>
	enum EMeshType
	{
		horizontal_edge,
		vertical_edge,
		outside_corner,
		inside_corner,
	}
	
	public Mesh		m_HorizontalEdgeMesh;
	public Mesh		m_VerticalEdgeMesh;
	public Mesh		m_InsideCornerMesh;
	public Mesh		m_OutsideCornerMesh;
	
	MeshFilter		m_pBorder;
	
	/// <summary>
	/// Meshes made with new Mesh() persist until destroyed, so each generated mesh is kept here for
	/// DestroyMeshes.
	/// </summary>
	List<Mesh>		m_pMeshes { get; set; }
	List<Mesh>		m_pTypeMeshes;
	
	Puzzle								m_pPuzzle;
	List<Vector3>						m_pVerts;
	List<Vector2>						m_pUVs;
	List<int>							m_pTris;
	
	public void Awake()
	{
		m_pVerts = new List<Vector3>( 4096 );
		m_pUVs = new List<Vector2>( 4096 );
		m_pTris = new List<int>( 6144 );
		
		m_pBorder = GetComponent<MeshFilter>();
		m_pTypeMeshes = new List<Mesh> { m_HorizontalEdgeMesh, m_VerticalEdgeMesh, m_OutsideCornerMesh, m_InsideCornerMesh };
		
		m_pMeshes = new List<Mesh>();
	}
	
	/// <summary>
	/// m_pPuzzle is set first because SetupTransform and BuildFromMatch both read it.
	/// Renderer.material gives this renderer its own material copy for the tint.
	/// </summary>
	public void Setup( Puzzle pPuzzle, MatchThree.CBoardAnalyzer.CMatchBlock pBlock, Color color )
	{
		m_pPuzzle = pPuzzle;
		
		SetupTransform( m_pBorder );
		BuildFromMatch( pBlock );

		Renderer uiRenderer = GetComponent<Renderer>();
		uiRenderer.material.SetColor( "_TintColor", color );
	}
	
	public void Destroy()
	{
		ZDestroy.Destroy(gameObject);
	}
	
	void OnDestroy()
	{
		DestroyMeshes();
	}
	
	void DestroyMeshes()
	{
		if ( m_pMeshes != null )
		{
			foreach ( Mesh pMesh in m_pMeshes )
			{
				Destroy( pMesh );
			}
			
			m_pMeshes.Clear();
		}
	}
	
	void BuildFromMatch( MatchThree.CBoardAnalyzer.CMatchBlock pBlock )
	{
		DestroyMeshes();

		List<Vector3> verts = m_pVerts;
		List<Vector2> uvs = m_pUVs;
		List<int> tris = m_pTris;
		verts.Clear();
		uvs.Clear();
		tris.Clear();

		HashSet<BoardSpot> pPopMatchBlock = pBlock.ToHashSet( m_pPuzzle );
		
		foreach (BoardSpot bs in pPopMatchBlock)
		{
			// Example: a cell with no block neighbours has all eight bits set, so nFlags is 255.
			// Each quadrant then masks to its outer-corner value, giving four outside corners.
			int nFlags = 0;
			int nFlag = 1;
			foreach (CRPair cr in CRPair.m_Relatives)
			{
				// An off-board neighbour (null) counts as outside, just like a neighbour that is
				// not in the block.
				BoardSpot bsNeighbor = m_pPuzzle.GetBoardSpot(bs.coordinates + cr);
				if ( bsNeighbor == null || !pPopMatchBlock.Contains(bsNeighbor))
				{
					nFlags |= nFlag;
				}
				nFlag <<= 1;
			}
			
			float fPuzzlePieceSpacingW = m_pPuzzle.m_PieceSpacing.x;
			float fPuzzlePieceSpacingH = m_pPuzzle.m_PieceSpacing.y;
			
			foreach (SBorderCornerTest pCornerTest in m_pCornerTests)
			{
				int nCornerFlags = nFlags & pCornerTest.m_nMask;
				
				foreach ( SBorderPiece pPotentialPiece in pCornerTest.m_pPotentialPieces )
				{
					if ( pPotentialPiece.m_nFlags == nCornerFlags )
					{
						Mesh pMesh = m_pTypeMeshes[(int)pPotentialPiece.m_eMeshType];
						
						Vector3 vTilePosition = CalcPos(bs.coordinates);
						
						uvs.AddRange( pMesh.uv );
						
						// Template triangle indices start at 0, so they are shifted by the vertex
						// count taken before this piece's vertices are added.
						int nStartCount = verts.Count;
						
						foreach ( int nTri in pMesh.triangles )
						{
							tris.Add( nTri + nStartCount );
						}
						
						foreach ( Vector3 vVert in pMesh.vertices )
						{
							// With spacing (1,1), zero vOffset and cell col 2 row 3, a top-right
							// outer corner vertex (a,b) becomes (-a,b), then (-a-1,b+1), then
							// (-a-3,b-2).
							Vector3 vConvertedVert = vVert;
							vConvertedVert.x *= pPotentialPiece.m_fScaleX;
							vConvertedVert.y *= pPotentialPiece.m_fScaleY;
							
							vConvertedVert.x += -pPotentialPiece.m_fTranslateX * fPuzzlePieceSpacingW;
							vConvertedVert.y += -pPotentialPiece.m_fTranslateY * fPuzzlePieceSpacingH;
							
							verts.Add( vTilePosition + vConvertedVert );
						}
						
						// Only one piece is drawn per quadrant, so each cell adds at most four.
						break;
					}
				}
			}
		}
		
		m_pBorder.mesh = MakeMesh( verts, tris, uvs );
	}

	void SetupTransform( MeshFilter mf )
	{
		if ( mf == null )
			return;
		Transform myTransform = mf.transform;
		myTransform.localPosition = Vector3.zero;
		// CalcPos spaces cells one unit apart, and this scale multiplies the whole mesh by the
		// piece spacing.
		myTransform.localScale = m_pPuzzle.m_PieceSpacing;
	}

	Mesh MakeMesh(List<Vector3> verts, List<int> tris, List<Vector2> uvs, List<Vector2> uvs2=null)
	{
		Mesh pMesh = new Mesh();
		pMesh.name = "Puzzle_Mesh";
		pMesh.vertices = verts.ToArray();
		pMesh.triangles = tris.ToArray();
		pMesh.uv = uvs.ToArray();
		if ( uvs2 != null )
			pMesh.uv2 = uvs2.ToArray();
		pMesh.RecalculateNormals();
		pMesh.Optimize();
		
		m_pMeshes.Add( pMesh );
		return pMesh;
	}
	
	Vector3 CalcPos( CRPair cr )
	{
		// Negating col and row puts higher columns toward -x and higher rows toward -y.
		return new Vector3(-(float)cr.col, -(float)cr.row, 0) + m_pPuzzle.vOffset;
	}
}
