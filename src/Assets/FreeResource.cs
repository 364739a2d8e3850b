/*
 * Represents a pooled loose resource lying in the world that acts as its own one-unit resource
 * provider. Init registers it with FreeResourceManager and the static freeResources list, and
 * Shutdown removes it from both. A single claim field lets only one villager target it at a time.
 * Create takes an instance from the pool and gives its mesh the configured material.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace Assets
{
	public class FreeResource : PooledObject,Assets.Code.Interface.IResourceProvider
	{
		[Serializable]
		public class FreeResourceSaveData : SaveClass<FreeResource,FreeResourceSaveData> {
			public SerializableVector3 position;
			public SerializableQuaternion rotation;
			public FreeResourceType type;

			public override FreeResourceSaveData Pack(FreeResource f)
			{
				position = f.transform.position;
				rotation = f.transform.rotation;
				type = f.type;
				return this;
			}
			public override FreeResource Unpack(FreeResource f)
			{
				f.transform.position = position;
				f.transform.rotation = rotation;
				return f;
			}
		}
	    
		public static List<FreeResource> freeResources = new List<FreeResource>();

        public Material material ;

        public Code.ResourceAmount    initAmount;
		internal Code.ResourceAmount    currAmount;

		public FreeResourceType   type;

		private Villager holder;

		private Villager claim;

        void Awake()
        {
            disableBuiltInTickable = true;
        }
		public FreeResource Create(Vector3 pos){
            
			FreeResource r = (Alloc(pos) as FreeResource);
            r.GetComponentInChildren<MeshRenderer>().material = material;
            return r;
		}
		/// <summary>
		/// The override is written after the pooled instance is created, so it replaces that
		/// instance's current amount.
		/// </summary>
		public FreeResource Create(Vector3 pos, Code.ResourceAmount resourceValueOverride){
			var f = Create(pos);
			f.currAmount = resourceValueOverride;
			return f;
		}
		public override void Init ()
		{
			currAmount = initAmount;
			FreeResourceManager.inst.AddResourceProvider (this);
			freeResources.Add (this);
			Util.SetLayers (gameObject, 0);
			holder = null;
		}
		public override void Shutdown ()
		{
			FreeResourceManager.inst.RemoveResourceProvider (this);
			freeResources.Remove (this);
		}

		public Villager Holder
		{
			get {return holder;}
			set {holder = value;}
		}
		bool HasClaim
		{
			get { return claim != null;}
		}

		#region IResourceProvider implementation
		public Vector3 Position (FreeResourceType type)
		{
			return transform.position;
		}
		public Code.ResourceAmount Amount ()
		{
			return currAmount;
		}
		/// <summary>
		/// Hands out the object itself, so a gatherer's claim of 1 picks up this very resource.
		/// </summary>
		public FreeResource ProvideResource (FreeResourceType type)
		{
			return this;
		}
		public bool ProvidesType (FreeResourceType t)
		{
			return t == type;
		}
		/// <summary>
		/// Available only while nobody holds it and nobody has claimed it.
		/// </summary>
		public bool Available (FreeResourceType type)
		{
			return Holder == null && HasClaim == false;
		}
		/// <summary>
		/// Ignores count. The first claimer gets 1 and any later claimer gets 0 until ReleaseClaim,
		/// which clears the claim whoever calls it.
		/// </summary>
		public int MakeClaim (FreeResourceType forType, int count, Villager claimer)
		{
			if (!claim)
			{
				claim = claimer;
				return 1;
			}else
				return 0;
		}
		public void ReleaseClaim (FreeResourceType forType, Villager claimer)
		{
			claim = null;
		} 
		#endregion

    }
}
