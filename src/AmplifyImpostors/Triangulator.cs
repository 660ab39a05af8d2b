namespace AmplifyImpostors
{
	using System.Collections.Generic;
	using UnityEngine;
	using UnityEngine.Rendering;

	/// <summary>
	/// Triangulator
	/// Object forms a polygon from the supplied Vector2 array and then creates a
	/// triangle list from it.The list is returns as an array of indices that give the
	/// order that the points of a triangle should be linked.
	///
	/// Example
	/// --------
	/// Triangulator tr = new Triangulator (arrayOfVector2);
	/// int[] indices = tr.Triangulate ();
	///
	/// // Create the new triangles
	/// Vector3[] vertices = new Vector3[indices.Length];
	/// for (int i=0; i<indices.Length; i+=3)
	/// {
	///    vertices[i] = new Vector3(m_points[indices[i]].x,0,m_points[indices[i]].y);
	///    vertices[i+1] = new Vector3(m_points[indices[i+1]].x,0,m_points[indices[i+1]].y);
	///    vertices[i+2] = new Vector3(m_points[indices[i+2]].x,0,m_points[indices[i+2]].y);
	/// }
	///
	/// //Create the mesh
	/// Mesh msh = new Mesh ();
	/// msh.vertices = vertices;
	/// msh.triangles = indices;
	/// msh.RecalculateNormals();
	/// msh.RecalculateBounds ();
	///
	/// // Set up game object with mesh;
	/// gameObject.AddComponent(MeshRenderer);
	/// MeshFilter filter = gameObject.AddComponent(MeshFilter);
	/// filter.mesh = msh;
	/// </summary>
	public class Triangulator
	{
		private List<Vector2> m_points = new List<Vector2>();

		public List<Vector2> Points { get { return m_points; } }

		public Triangulator( Vector2[] points )
		{
			m_points = new List<Vector2>( points );
		}

		/// <summary>
		/// A call with only the array binds to the one-argument constructor, so Y is flipped only
		/// when invertY is passed as true.
		/// </summary>
		public Triangulator( Vector2[] points, bool invertY = true )
		{
			if( invertY )
			{
				m_points = new List<Vector2>();
				for( int i = 0 ; i < points.Length; i++ )
				{
					// Each y becomes 1 - y, so 0.25 maps to 0.75.
					m_points.Add( new Vector2( points[ i ].x, 1 - points[ i ].y ) );
				}
			}
			else
			{
				m_points = new List<Vector2>( points );
			}
		}

		public int[] Triangulate()
		{
			List<int> indices = new List<int>();

			int n = m_points.Count;
			// Fewer than three points yield an empty index array.
			if( n < 3 )
				return indices.ToArray();

			int[] V = new int[ n ];
			// Positive signed area means counter-clockwise order; otherwise the indices are walked
			// backwards so clipping always sees the same winding.
			if( Area() > 0 )
			{
				for( int v = 0; v < n; v++ )
					V[ v ] = v;
			}
			else
			{
				for( int v = 0; v < n; v++ )
					V[ v ] = ( n - 1 ) - v;
			}

			int nv = n;
			// After 2 * nv tries without finding an ear, the triangles found so far are returned,
			// so a self-intersecting polygon cannot loop forever.
			int count = 2 * nv;
			int m = 0;
			int v2 = nv - 1;
			while( nv > 2 )
			{
				if( ( count-- ) <= 0 )
					return indices.ToArray();

				int u = v2;
				if( nv <= u ) u = 0;

				v2 = u + 1;
				if( nv <= v2 ) v2 = 0;

				int w = v2 + 1;
				if( nv <= w ) w = 0;

				if( Snip( u, v2, w, nv, V ) )
				{
					int is0 = V[ u ];
					int is1 = V[ v2 ];
					int is2 = V[ w ];
					indices.Add( is0 );
					indices.Add( is1 );
					indices.Add( is2 );
					m++;
					// Drops the clipped middle vertex by shifting the rest down.
					for( int s = v2, t = v2 + 1; t < nv; s++, t++ )
						V[ s ] = V[ t ];

					nv--;
					count = 2 * nv;
				}
			}

			// Reversing the whole list flips the winding of every triangle.
			indices.Reverse();
			return indices.ToArray();
		}

		private float Area()
		{
			int n = m_points.Count;
			float A = 0;
			for( int p = n - 1, q = 0; q < n; p = q++ )
			{
				Vector2 pval = m_points[ p ];
				Vector2 qval = m_points[ q ];
				A += pval.x * qval.y - qval.x * pval.y;
			}
			// Shoelace formula: the unit square (0,0),(1,0),(1,1),(0,1) gives +1.
			return A * 0.5f;
		}

		private bool Snip( int u, int v, int w, int n, int[] V )
		{
			int p;
			float Ax, Ay, Bx, By, Cx, Cy, Px, Py;
			Vector2 p1 = m_points[ V[ u ] ];
			Vector2 p2 = m_points[ V[ v ] ];
			Vector2 p3 = m_points[ V[ w ] ];

			Ax = p1.x;
			Ay = p1.y;
			Bx = p2.x;
			By = p2.y;
			Cx = p3.x;
			Cy = p3.y;

			// Reflex and collinear corners are not ears.
			if( Mathf.Epsilon > ( ( Bx - Ax ) * ( Cy - Ay ) ) - ( ( By - Ay ) * ( Cx - Ax ) ) )
				return false;

			for( p = 0; p < n; p++ )
			{
				if( ( p == u ) || ( p == v ) || ( p == w ) )
					continue;

				var pval = m_points[ V[ p ] ];
				Px = pval.x;
				Py = pval.y;

				// Any other remaining vertex inside the candidate triangle disqualifies it.
				if( InsideTriangle( pval, p1, p2, p3 ) )
					return false;
			}
			return true;
		}

		private bool InsideTriangle( Vector2 pt, Vector2 v1, Vector2 v2, Vector2 v3 )
		{
			bool b1, b2, b3;
			b1 = ( ( Vector2Ex.Cross( pt, v1, v2 ) < 0.0f ) );
			b2 = ( ( Vector2Ex.Cross( pt, v2, v3 ) < 0.0f ) );
			b3 = ( ( Vector2Ex.Cross( pt, v3, v1 ) < 0.0f ) );

			// Inside when all three edge tests give the same sign.
			return ( ( b1 == b2 ) && ( b2 == b3 ) );
		}
	}
}
