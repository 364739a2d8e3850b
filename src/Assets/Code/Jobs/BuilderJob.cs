/*
 * Runs one villager at a construction site through a loop of four states. It picks a resource the
 * building still needs, claims units from the closest provider and promises them to the building.
 * It then walks to the provider, picks the units up, carries them to the building, adds them as
 * build resources and ends the promise. Once the building has enough it waits in Building and
 * rechecks every five seconds. Claims on the provider reserve stock for this villager, and
 * promises on the building mark deliveries as under way. The save data keeps what a carrying
 * villager holds so a reload can finish the delivery.
 */
using System;
using System.Collections.Generic;
using Assets.Interface;
using Assets.Code.Interface;
using UnityEngine;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

namespace Assets.Code.Jobs
{
	class BuilderJob : Job
	{
		/// <summary>
		/// Shared by every builder job: a villager is added on assignment and removed on quit.
		/// </summary>
		public static List<Villager> builders = new List<Villager>();

		enum Status
		{
			Searching,
			GoingToResource,
			TakingToDropoff,
			Building
		}
		[Serializable]
		public class BuilderJobSaveData : Job.JobSaveData<BuilderJob, BuilderJobSaveData>
		{
			int claimed = 0;
			FreeResourceType claimedType;
			bool hasResource = false;

			public BuilderJobSaveData() : base() { }

			public override BuilderJobSaveData Pack(BuilderJob j)
			{
				// Only the TakingToDropoff state counts as carrying; in any other state the reload
				// restores no claim or promise from this data.
				hasResource = j.status == Status.TakingToDropoff;
				claimed = j.claimed;
				claimedType = j.seekingType;
				return base.Pack(j);
			}

			public override BuilderJob Unpack(BuilderJob j)
			{
				base.Unpack(j);

				if (j.employee == null) return j;

				if (hasResource)
				{
					// Forcing the timer makes the first Update recompute dropoffPosition and issue
					// a MoveTo, instead of waiting up to one second.
					j.posUpdate.ForceExpire();
					j.status = Status.TakingToDropoff;
					j.claimed = claimed;
					j.seekingType = claimedType;

					var b = (j.employer as MonoBehaviour).GetComponent<Building>();
					// The promise is registered again on the building because the save data does
					// not hold promises.
					b.PromiseResources(claimedType, j.claimed, j.employee);
				}

				return j;
			}
		};

		FreeResourceType seekingType;
		IResourceProvider resourceProvider;
		int claimed = 0;
		Vector3 dropoffPosition;

		List<FreeResource> resources = new List<FreeResource>(4);

		Status status = Status.Searching;
		
		Timer searchUpdate = new Timer(3);
		Timer posUpdate = new Timer(1);
		Timer finalCheckUpdate = new Timer(5);

		public BuilderJob(IEmployer e) : base(e) { }

		public override void OnEmployeeAssigned()
		{
			status = Status.Searching;
			searchUpdate.ForceExpire();
			builders.Add(employee);
		}

		public override void Update()
		{
			base.Update();

			if (employee == null) return;

			switch (status)
			{
				case Status.Searching:
				{
					if (searchUpdate.Update(Time.deltaTime))
					{
						Building b = (employer as MonoBehaviour).GetComponent<Building>();
						ResourceAmount rNeed = b.ResourcesNeededToFinishConstruction();
						int amountNeeded = 0;
						// Scans resource type values 0 to 6, and a later match overwrites an
						// earlier one, so the highest-valued needed type other than Gold wins. For
						// example, if types 1 and 3 are both needed, seekingType ends as 3.
						for (int i = 0; i < 7; i++)
						{
							FreeResourceType t = (FreeResourceType)i;
							if (rNeed.Get(t) > 0 && t != FreeResourceType.Gold)
							{
								seekingType = t;
								amountNeeded = rNeed.Get(t);
							}
						}

						if (amountNeeded > 0)
						{
							resourceProvider = FreeResourceManager.inst.FindClosestResourceProviderFor(seekingType, employee, null);

							if (resourceProvider != null)
							{
								// For example, a need of 10 with a carry capacity of 4 asks for 4,
								// and the provider may grant fewer.
								int maxPickupAmount = Mathf.Min(amountNeeded, employee.GetCarryCapacity(seekingType));
								claimed = resourceProvider.MakeClaim(seekingType, maxPickupAmount, employee);
								// A zero claim keeps the job in Searching, and the next try waits
								// for the 3-second search timer.
								if (claimed > 0)
								{
									b.PromiseResources(seekingType, claimed, employee);
									status = Status.GoingToResource;
								}
								else
								{
									resourceProvider = null;
								}
							}
						}
						else
						{
							status = Status.Building;
						}
					}
					break;
				}

				case Status.GoingToResource:
				{
					// Equals(null) also catches a destroyed Unity object behind the interface
					// reference, which a plain == null on an interface does not.
					if (resourceProvider == null || resourceProvider.Equals(null))
					{
						var b = (employer as MonoBehaviour).GetComponent<Building>();
						// The promised load will never arrive, so the promise is dropped before
						// searching again.
						b.EndPromise(employee);
						status = Status.Searching;
					}
					else
					{
						if (Vector3.Distance(Vector3Extensions.xz(employee.transform.position), Vector3Extensions.xz(resourceProvider.Position(seekingType))) < 0.1f)
						{
							// we're there, pick up the resource
							for (int i = 0; i < claimed; i++)
							{
								FreeResource fr = resourceProvider.ProvideResource(seekingType);
								employee.PickupResource(fr);
							}

							// The claim is released only after all claimed units have been taken
							// from the provider.
							resourceProvider.ReleaseClaim(seekingType, employee);
							resourceProvider = null;

							status = Status.TakingToDropoff;

							posUpdate.ForceExpire();
						}
						else
						{
							if (posUpdate.Update(Time.deltaTime))
							{
								employee.MoveTo(Vector3Extensions.xz(resourceProvider.Position(seekingType)));
							}
						}
					}
				}
				break;

				case Status.TakingToDropoff:
				{
					Building b = (employer as MonoBehaviour).GetComponent<Building>();
					// dropoffPosition is refreshed only when posUpdate expires, so arrival is
					// tested against the spot chosen at the last refresh.
					if (Vector3.Distance(Vector3Extensions.xz(employee.transform.position), Vector3Extensions.xz(dropoffPosition)) < 0.1f)
					{
						employee.DropResources(ref resources);
						for (int i = 0; i < resources.Count; i++)
						{
							b.AddBuildResource(resources[i].Amount());  // Amount copied into place..
							resources[i].Release();
						}

						resources.Clear();
						// The promise ends only after the resources have actually been added to
						// the building.
						b.EndPromise(employee);
						if (b.HasEnoughToBuild())
						{
							status = Status.Building;
						}
						else
						{
							// Forcing the timer makes the next search run on the next frame
							// instead of after three seconds.
							searchUpdate.ForceExpire();
							status = Status.Searching;
						}
					}
					else
					{
						if (posUpdate.Update(Time.deltaTime))
						{
							dropoffPosition = b.GetPositionForPerson(employee);
							employee.MoveTo(Vector3Extensions.xz(dropoffPosition));
						}
					}

				}
				break;

				case Status.Building:
				{
					if (finalCheckUpdate.Update(Time.deltaTime))
					{
						var b = (employer as MonoBehaviour).GetComponent<Building>();
						var n = b.ResourcesNeededToFinishConstruction();

						// If the building still reports needed resources, the job goes back to
						// gathering.
						if (n > 0)
						{
							status = Status.Searching;
						}
					}

					break;
				}
			}
		}


		/// <summary>
		/// Undoes every reservation the job may hold: the villager drops what it carries, the
		/// building promise ends, any provider claim is released, and the villager is removed from
		/// builders.
		/// </summary>
		public override void OnEmployeeQuit()
		{
			base.OnEmployeeQuit();
			employee.DropResources(ref resources);
			resources.Clear();

			var b = (employer as MonoBehaviour).GetComponent<Building>();
			b.EndPromise(employee);

			if (resourceProvider != null)
			{
				resourceProvider.ReleaseClaim(seekingType, employee);
				resourceProvider = null;
			}
			builders.Remove(employee);
		}
	}
}
