/*
 * Owns a PreloaderCore, built in Awake from the inspector's preloadList and container, and
 * forwards preloading, instantiation, keep-open settings and cleanup to it. Preload runs the
 * core's coroutine on this component. OnDestroy releases the core, which destroys the container.
 */
using System.Collections;
using UnityEngine;
using System;
using System.Collections.Generic;

// Used to load unity objects asynchronously
public class Preloader : MonoBehaviour
{
	[System.Serializable]
	public class PreloadItem
	{
		public string	name = string.Empty;
		public string	path = string.Empty;
		/// <summary>
		/// Sequence settings read by PreloaderCore: x is the first number, y is the last and z is
		/// the digit count, and a z above zero expands name by replacing "@" with each number.
		/// </summary>
		public Vector3	numberer = Vector3.zero;
		public PreloadItem( string _path, string _name, Vector3 _numberer ) { path = _path; name = _name; numberer = _numberer; }
	}

	public PreloadItem[]		preloadList;
	public Transform			container;

	private PreloaderCore preloader;

	/// <summary>
	/// Reads the core's flag, which goes false when a preload pass starts and true when it ends.
	/// </summary>
	public bool preloaded { get { return preloader.isPreloaded; } }

	public void Awake()
	{
		preloader = new PreloaderCore( preloadList, container ); 
	}

	public void Preload() {
		StartCoroutine( preloader.PreloadAsync() );
	}

	/**
	 * 単独で必要になったリソースをプリロードしておく
	 */
	public void PreloadSingleObject( string full_path ) {
		preloader.PreloadSingleObject( full_path );
	}
	public void PreloadSingleObject( string path, string name ) {
		preloader.PreloadSingleObject( path, name );
	}
	/**
	 * 完成済みオブジェクトをコピーしてアクセスしやすいキーで保管しておく
	 */
	public void PreloadSingleObject( GameObject src, string key ) {
		preloader.PreloadSingleObject( src, key );
	}

	public IEnumerator PreloadAsync()
	{
		yield return preloader.PreloadAsync();
	}

	public GameObject Instantiate( string key )
	{
		return preloader.Instantiate( key );
	}

	public GameObject LoadPrefab( string key, Transform p )
	{
		return preloader.LoadPrefab( key, p );
	}

	public void OnDestroy() {
		preloader.Release();
	}

	public void Clear() {
		preloader.Clear();
	}

	/**
	 * 開けっぱなしでよいABを指定する
	 */
	public void AddKeepOpen( string _path )
	{
		// Null or empty paths are dropped here before they reach the core.
		if( !string.IsNullOrEmpty(_path) ) {
			preloader.AddKeepOpen( _path );
		}
	}
	public void ClearKeepOpen()
	{
		preloader.ClearKeepOpen();
	}
}
