/*
 * Gathers the sprites and colliders that make up one damageable part so hits can be matched to it
 * and its colliders switched together. Gathering waits until the third Update, so GetSprites and
 * GetColliders return empty lists before then. GroupedParts treats several parts as one, reporting
 * a hit if any part owns the collider.
 */
using UnityEngine;
using System.Collections.Generic;

public class DamagePart : MonoBehaviour
{
	[SerializeField]
	private int targeting_priority;
	public int targetingPriority{ get {return targeting_priority;} }

	public int groupId;

	[System.Serializable]
	public class DamagePartDescriptor
	{
		public Transform source;
		public bool recursive;
	}
	public DamagePartDescriptor[] sources;

	private List<Collider2D> colliders;
	private List<SpriteRenderer> sprites;

	
	private void Awake()
	{
		if( colliders == null ) colliders = new List<Collider2D>();
		if( sprites == null ) sprites = new List<SpriteRenderer>();
	}

	/// <summary>
	/// Counts down once per Update; Init runs on the call that reaches zero and never again.
	/// </summary>
	private int waitBeforeInit = 3;
	private void Update()
	{
		if( waitBeforeInit > 0 )
		{
			--waitBeforeInit;
			if( waitBeforeInit == 0 ) Init();
		}
	}

	private void Init()
	{
		foreach( var desc in sources )
		{
			// Recursive sources take every descendant, inactive ones included; otherwise only the
			// source itself and its direct children, skipping children that carry their own
			// DamagePart.
			if( desc.recursive )
			{
				SpriteRenderer[] sprs = desc.source.GetComponentsInChildren<SpriteRenderer>(true);
				Collider2D[] cols = desc.source.GetComponentsInChildren<Collider2D>(true);

				foreach( var spr in sprs ) if( spr != null ) sprites.Add( spr );
				foreach( var col in cols ) if( col != null ) colliders.Add( col );
			}
			else
			{
				SpriteRenderer[] sprs = desc.source.GetComponents<SpriteRenderer>();
				Collider2D[] cols = desc.source.GetComponents<Collider2D>();

				foreach( var spr in sprs ) if( spr != null ) sprites.Add( spr );
				foreach( var col in cols ) if( col != null ) colliders.Add( col );

				for( int i=0; i<desc.source.childCount; i++ )
				{
					DamagePart child_part = desc.source.GetChild(i).GetComponent<DamagePart>();
					if( child_part == null )
					{
						sprs = desc.source.GetChild(i).GetComponents<SpriteRenderer>();
						cols = desc.source.GetChild(i).GetComponents<Collider2D>();

						foreach( var spr in sprs ) if( spr != null ) sprites.Add( spr );
						foreach( var col in cols ) if( col != null ) colliders.Add( col );
					}
				}
			}
		}
	}


	public bool IsColliding( Collider2D col )
	{
		foreach( var c in colliders )
		{
			// Null entries in the list are skipped.
			if( c != null && col.Equals( c ) ) return true;
		}

		return false;
	}

	public List<SpriteRenderer> GetSprites() { return sprites; }
	public List<Collider2D> GetColliders() { return colliders; }

	public void EnableCollider( bool on )
	{
		for(int i=0;i<colliders.Count;i++)
		{
			colliders[i].enabled = on;
		}
	}

	public class GroupedParts
	{
		List<DamagePart> parts;
		private List<SpriteRenderer> sprites;

		public GroupedParts()
		{
			parts = new List<DamagePart>();
			sprites = new List<SpriteRenderer>();
		}

		public void Add( DamagePart p ){ parts.Add( p ); }

		public bool IsColliding( Collider2D col )
		{
			var b = false;
			for( int i=0;i<parts.Count;++i ){
				if( parts[i].IsColliding( col ) ){ 
					b = true; 
					break; 
				}
			}

			return b;
		}

		public List<SpriteRenderer> GetSprites()
		{
			// Filled from the parts on the first call that finds the cache empty; sprites the
			// parts gather later aren't picked up once it holds any.
			if( sprites.Count == 0 )
			{
				for( int i=0;i<parts.Count;++i ) sprites.AddRange( parts[i].GetSprites() );
			}

			return sprites;
		}

		public void EnableCollider( bool on )
		{
			for( int i=0;i<parts.Count;++i ) parts[i].EnableCollider( on );
		}
	}
}
