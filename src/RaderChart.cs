/*
 * Builds a filled radar-chart mesh under a root transform and grows it from zero scale. Setup
 * places one vertex per axis by interpolating along that axis's chart points at its rate. It fans
 * triangles from a centre vertex and creates a renderer object for the mesh. StartAnimation arms
 * the growth, which the owner's per-frame Update calls advance.
 */
using UnityEngine;
using System.Collections.Generic;

public class RaderChart
{
	// 外部からセットするパラメータ
	[System.Serializable]
	public class Data
	{
		public Transform				root;
		public List<PointData>			pointDataList;
		public Color					color;
		/// <summary>
		/// Amount added to the scale factor on each Update call.
		/// </summary>
		public float					animationSpeed = 0.08f;
	}

	[System.Serializable]
	public class PointData
	{
		public List<Transform>			chartPoints;
		[System.NonSerialized]
		public float					rate;
	}


	private Data						data;
	private Mesh						mesh;
	private Vector3[]					vertices;
	private MeshRenderer				meshRenderer;

	//	アニメーション関連
	private float						animationRate;
	private bool						animationStarted;


	public MeshRenderer	Setup( Data _data )
	{
		data = _data;

		// Calling Setup again destroys the previous chart object before building a new one.
		if( meshRenderer != null )
		{
			GameObject.Destroy( meshRenderer.gameObject );
			meshRenderer	= null;
		}

		//  頂点データのリスト
		List<Vector3>	vertexs	= new List<Vector3>();
		//  3角形になってるポリゴンデータのインデックスのリスト（順序が大事）
		List<int>		polygons	= new List<int>();

		vertexs.Add( new Vector3( 0.0f, 0.0f, 0.0f ) );	//  親の座標をもとに移動したいので原点で作って、呼び出し元の親の座標を基準に移動させる
		int	data_cnt	= data.pointDataList.Count;
		for( int i = 0; i < data_cnt; ++i )
		{
			vertexs.Add( CalcPosition( data.pointDataList[i], data.pointDataList[i].rate ) );
			// Triangles fan out from the centre: with 5 axes they are (0,1,2), (0,2,3), (0,3,4),
			// (0,4,5), and the last one closes back with (0,5,1).
			if( i != data_cnt - 1 )
			{
				//  異常に割り込み型の図形だったら表示が変になる（原点の頂点（インデックス0）を考えると、直線上に外側の頂点が乗り、原点の点に隣り合った点は直線状に乗らない場合は表示が崩れる
				polygons.Add( 0 );
				polygons.Add( i + 1 );
				polygons.Add( i + 2 );
			}
			else
			{
				//  終点は最初に追加した頂点で変形する
				polygons.Add( 0 );
				polygons.Add( i + 1 );
				polygons.Add( 1 );
			}
		}

		GameObject renderObj	= new GameObject( "chart" );
		renderObj.layer			= data.root.gameObject.layer;
		renderObj.transform.parent		= data.root;
		renderObj.transform.localPosition	= new Vector3( 0.0f, 0.0f, -2.0f );
		renderObj.transform.localScale		= Vector3.one;
		renderObj.transform.localRotation	= Quaternion.identity;

		if( mesh != null )	GameObject.Destroy( mesh );

		mesh				= new Mesh();
		vertices			= vertexs.ToArray();
		mesh.vertices		= vertices;

		mesh.triangles				= polygons.ToArray();
		mesh.RecalculateNormals();
		mesh.RecalculateBounds();


		meshRenderer	= renderObj.AddComponent< MeshRenderer >();
		renderObj.AddComponent< MeshFilter >().sharedMesh	= mesh;
		renderObj.AddComponent< MeshCollider >().sharedMesh	= mesh;	// 当たり判定


		Shader	shader	= Shader.Find( "Unlit/Color" );
		meshRenderer.material.shader					= shader;
		meshRenderer.material.color						= data.color;
		meshRenderer.shadowCastingMode					= UnityEngine.Rendering.ShadowCastingMode.Off;
		meshRenderer.receiveShadows						= false;

		// 最初は移動を原点に移動する
		meshRenderer.transform.localScale				= Vector3.zero;


		//  アニメーション状態の初期化
		animationRate		= 0;
		animationStarted	= false;


		return	meshRenderer;
	}


	public void	StartAnimation()
	{
		animationStarted	= true;
	}


	public void	Update()
	{
		// Because this class is not a MonoBehaviour, Unity does not call this; the owner must call
		// it every frame.
		if( data != null && animationStarted )
		{
			//!!	徐々に大きくして終点へ向かって行く処理
			meshRenderer.transform.localScale	= new Vector3( animationRate, animationRate, animationRate );
			animationRate	+= data.animationSpeed;
			if( animationRate > 1.0f )
			{
				animationRate		= 1.0f;
				animationStarted	= false;
			}
		}
	}


	private Vector3 CalcPosition( PointData pointData, float rate )
	{
		int   	num		= pointData.chartPoints.Count;
		// With 5 points the width is 0.25; a rate of 0.6 gives n 2 and r 0.4, so the vertex lies
		// 40% of the way from point 2 to point 3. A rate of 1 or more gives the last point.
		float  	width	= 1.0f / ( num - 1 );
		int   	n		= (int)( rate / width );

		Vector3	pos		= pointData.chartPoints[num - 1].localPosition;
		if( n < num - 1 )
		{
			float r		= ( rate - width * n ) / width;
			pos			= Vector3.Lerp( pointData.chartPoints[n].localPosition, pointData.chartPoints[n + 1].localPosition, r );
		}

		return	pos;
	}
}
