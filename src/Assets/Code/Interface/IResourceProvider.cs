using UnityEngine;
using Assets.Code;

namespace Assets.Code.Interface
{
	public interface IResourceProvider
	{
		/// <summary>
		/// Position that someone can go to get to a resource
		/// </summary>
		Vector3 Position(FreeResourceType forType);

		/// <summary>
		/// Is there a free resource available to the claimer right now (doesn't say anything about how much resources there are to take)
		/// </summary>
		bool Available(FreeResourceType forType);

		/// <summary>
		/// Get the actual resource
		/// </summary>
		FreeResource ProvideResource(FreeResourceType type);

		/// <summary>
		/// Does this provider ever provide this resource type? (For claim -1)?
		/// </summary>
		bool ProvidesType(FreeResourceType type);

		/// <summary>
		/// Claim a specific number of resources.
		/// Returns the number of items reserved from the total count.
		/// i.e.: claimed 30 with a total count of 100 -> claimed 30 (30 are reserved leaving 70)
		/// claimed 30 with total count of 20 -> claimed 10 (the tree runs out -> count = 0)
		/// </summary>
		/// <returns>How many could actually be claimed (could be lower than requested)</returns>
		int MakeClaim(FreeResourceType forType, int count, Villager claimer);

		/// <summary>
		/// Drops the reservation that MakeClaim made for this claimer and type.
		/// </summary>
		void ReleaseClaim(FreeResourceType forType, Villager claimer);


	}
}
