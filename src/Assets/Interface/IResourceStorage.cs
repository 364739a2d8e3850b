using UnityEngine;
using Assets.Code;

namespace Assets.Interface {
	public interface IResourceCarrier {
		/// <summary>
		/// The list is passed by ref, so the implementation may change or replace the caller's
		/// list.
		/// </summary>
		void DropResources(ref System.Collections.Generic.List<FreeResource> droppedResources);
		void PickupResource(FreeResource resource);
	}

	public interface IResourceStorage 
	{
		/// <summary>
		/// Deposit some resources into storage
		/// </summary>
		void Deposit(ref ResourceAmount resources);


		/// <summary>
		/// How much space is there left in this storage to store resources (not considering max storage)
		/// </summary>
		/// <returns></returns>
		ResourceAmount SpaceAvailable();

		/// <summary>
		/// Resources that are public and can be used to satisfy requests
		/// (all of them if storage is public only)
		/// </summary>
		/// <returns></returns>
		ResourceAmount StoredPublicResources();

		/// <summary>
		/// Callers should check this before asking for a DropOffLocation of that type.
		/// </summary>
		bool AcceptsType(FreeResourceType t);

		Vector3 DropOffLocation(FreeResourceType type);

		/// <summary>
		/// Check this before Remove, so that only amounts the storage holds are taken out.
		/// </summary>
		bool HasResources(ResourceAmount amount);

		void Remove(ResourceAmount amount);
	}

}
