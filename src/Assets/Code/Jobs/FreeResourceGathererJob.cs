/*
 * Drives a villager who fetches loose resources for the employer's storage through a three-state
 * machine in Update: Searching picks a provider, GoingToResource walks there and picks up the
 * claimed units, and TakingToDropoff carries them back and deposits them. SearchForResource
 * chooses the type and the provider. MakeClaim and ReleaseClaim on the provider keep two gatherers
 * from fetching the same units. OnEmployeeAssigned registers the job in the static transporters
 * list and saves the carry capacity. OnEmployeeQuit restores that capacity and unregisters the
 * job.
 */
using System.Collections.Generic;
using System;
using System.Runtime.Serialization;
using UnityEngine;
using Assets;
using Assets.Code.Interface;
using Assets.Interface;

namespace Assets.Code.Jobs {
    
   	internal class FreeResourceGathererJob : Job
    {

		/// <summary>
		/// Holds every job that has an assigned employee. Entries are added on assignment and
		/// removed on quit, and Reset empties the list.
		/// </summary>
		public static List<FreeResourceGathererJob> transporters = new List<FreeResourceGathererJob> ();
		
		[Serializable]
		public class FreeResourceGathererJobSaveData:JobSaveData<FreeResourceGathererJob,FreeResourceGathererJobSaveData>
		{
			bool hasResource = false;

            FreeResourceType claimedType;
            FreeResourceType constraint;

			/// <summary>
			/// Saves written without this field deserialize it as false.
			/// </summary>
			[OptionalField(VersionAdded = 2)]
			bool consumeOnPickup = false;

			public override FreeResourceGathererJobSaveData Pack(FreeResourceGathererJob j)
			{
				// Only the carrying state is saved. A job that was searching or walking to a
				// provider resumes from Searching after loading.
				hasResource = j.status == Status.TakingToDropoff;
				claimedType = j.seekingType;
                constraint = j.initialConstraintType;
                consumeOnPickup = j.consumeOnPickup;
                return base.Pack(j);
			}

			public override FreeResourceGathererJob Unpack(FreeResourceGathererJob j)
			{
				base.Unpack(j);
                j.initialConstraintType = constraint;

                if (hasResource) {
					// Expiring the position timer makes the first Update after loading choose the
					// dropoff target and issue a move at once.
					j.posUpdate.ForceExpire ();
					j.status = Status.TakingToDropoff;
					j.seekingType = claimedType;
				}
                j.consumeOnPickup = consumeOnPickup;
                return j;
			}
		}
		enum Status
		{
			Searching,
			GoingToResource,
			TakingToDropoff
		}

        FreeResourceType seekingType;
		IResourceProvider resourceProvider;
		int claimed;
		IResourceStorage dropoffTarget;
		Vector3 dropoffPosition;
		Status status = Status.Searching;
        internal FreeResourceType initialConstraintType = FreeResourceType.None;
		Timer searchUpdate = new Timer (3f);
		Timer posUpdate = new Timer(1f);

		public float bonusCarryCapacity = 1.0f;

		ResourceAmount oldCarryCapcity;
		bool consumeOnPickup = false;

		public FreeResourceManager.providerFilter filter;
		public FreeResourceGathererJob(IEmployer e, bool _consumeOnPickup = false) :base(e) 
		{
            consumeOnPickup = _consumeOnPickup;
			filter = defaultFilter;

		}
		public FreeResourceType ClaimedType{ get { return seekingType;}}
		public int Claimed
		{
			get { return claimed;}
		}
		List<FreeResource> resources = new List<FreeResource> (4);
       
		public override void OnEmployeeAssigned()
		{
			status = Status.Searching;
			transporters.Add (this);
			// The previous capacity is kept so OnEmployeeQuit can restore it. With the default
			// bonus of 1.0 the capacity does not change.
			oldCarryCapcity = employee.defaultCarryCapacity;
			employee.defaultCarryCapacity *= bonusCarryCapacity;
		}
        public bool ConsumeOnPickup
        {
            get { return consumeOnPickup; }
        }
        bool defaultFilter(IResourceProvider x){
			// Compares exact runtime types, so subclasses of these three are not excluded.
			return x.GetType() != typeof(Stockpile) && x.GetType() != typeof(Keep) &&x.GetType() != typeof(Market);
		}


        List<IResourceProvider> scratchProviders = new List<IResourceProvider>();
        List<FreeResourceType> scratchTypes = new List<FreeResourceType>();
		/// <summary>
		/// Builds one candidate for each type that passes the constraint and has space in the
		/// employer's storage, using the closest provider for that type. It then picks one
		/// candidate at random. count receives the free space for the chosen type and is left
		/// untouched when nothing is found, while typeFound becomes None. The employer must be a
		/// MonoBehaviour with an IResourceStorage component.
		/// </summary>
		public IResourceProvider SearchForResource(FreeResourceType constraint, ref FreeResourceType typeFound, ref int count)
		{
			var pool = ((MonoBehaviour)employer).GetComponent <IResourceStorage>();
			ResourceAmount available = pool.SpaceAvailable ();

            scratchProviders.Clear();
            scratchTypes.Clear();
			for(int i=0;i<7;i++)
			{
				var type = (FreeResourceType)i;
                if (constraint != FreeResourceType.None && type != constraint) continue; 
                // With consume-on-pickup, a type is skipped while the player's stock of it is zero
                // or less.
                if (consumeOnPickup && Player.inst.Resources.Get(type) <= 0) continue;
                if (available.Get (type) > 0)
				{
					var found = FreeResourceManager.inst.FindClosestResourceProviderFor (type, employee, filter);
					if (found != null) 
					{
                        scratchProviders.Add( found);
                        scratchTypes.Add(type);
                    }
				}
			}
            typeFound = FreeResourceType.None;

            IResourceProvider result = null;
            int randIndex = -1;
            // Each candidate type has an equal chance. For example, with wheat and charcoal both
            // found, Range(0, 2) returns 0 or 1.
            if (scratchProviders.Count > 0) randIndex = UnityEngine.Random.Range(0, scratchProviders.Count);
            if (randIndex != -1) {
                result = scratchProviders[randIndex];
                typeFound = scratchTypes[randIndex];
                count = available.Get(typeFound);
            }
            return result;
        }

		public void DropOff()
		{
			status = Status.TakingToDropoff;
			posUpdate.ForceExpire ();
		}

        public override void Update ()
		{
            base.Update();
			if (employee == null)
				return;
			switch (status) 
			{
			case Status.Searching:
				{
					if (searchUpdate.Update (Time.deltaTime, true)) 
					{
                        FreeResourceType typeFound = FreeResourceType.None;
						int foundCount=0;
						IResourceProvider found;
						// While the villager is already carrying, the search is locked to the
						// carried type so the load never mixes types.
						if (employee.CarryingCount () > 0)
							found = SearchForResource (seekingType, ref typeFound, ref foundCount);
						else
							found = SearchForResource (initialConstraintType, ref typeFound, ref foundCount);
						// && binds before ||. The job drops off when nothing is found but
						// something is carried, or when the carried count already meets the free
						// space, for example carrying 4 with space 4.
						if (found == null && employee.CarryingCount () > 0 || found != null && employee.CarryingCount () >= foundCount) 
						{
							DropOff ();
						} 
						else if (found != null) 
						{
							seekingType = typeFound;
							// If the next provider is farther away than the workplace, the current
							// load is delivered first.
							if (employee.CarryingCount () > 0 && Vector3.Distance (employee.transform.position, found.Position (seekingType)) >
								Vector3.Distance (employee.transform.position, employer.GetPositionForPerson (employee))) 
							{
								DropOff ();
							}
							else{
								// Claims no more than the smaller of the free space and the
								// remaining capacity, so space 5 and capacity 3 asks for 3. A
								// provider may grant fewer, and a grant of 0 leaves the job
								// searching.
								claimed = found.MakeClaim (seekingType, Mathf.Min (foundCount, employee.GetRemainingCapacity (seekingType)), employee);
								if (claimed > 0) 
								{
									status = Status.GoingToResource;
									resourceProvider = found;
								} else
									resourceProvider = null;
							}
						}
					}
					break;
				}
			case Status.GoingToResource:
				{
					// Equals(null) also catches a provider whose Unity object was destroyed while
					// the C# reference remains.
					if (resourceProvider == null|| resourceProvider.Equals(null)) 
					{
						status = Status.Searching;
						searchUpdate.ForceExpire ();
					} 
					else 
					{
						if (Vector3.Distance (employee.transform.position, resourceProvider.Position (seekingType)) < 0.1f) 
						{
							for (int i = 0; i < claimed; i++) 
							{
								FreeResource f = resourceProvider.ProvideResource (seekingType);
								employee.PickupResource (f);
							}
							// Releasing the claim after pickup frees the provider for other
							// gatherers. Clearing dropoffTarget makes the dropoff location be
							// looked up again for the new type.
							resourceProvider.ReleaseClaim (seekingType, employee);
							resourceProvider = null;
							claimed = 0;
							dropoffTarget = null;
							if (employee.GetRemainingCapacity (seekingType) > 0) {
								status = Status.Searching;
								searchUpdate.ForceExpire ();
							} else
								DropOff ();
						} else
						if (posUpdate.Update (Time.deltaTime, true)) 
						{
							employee.MoveTo (resourceProvider.Position (seekingType));
						}
					}
					break;
				}
			case Status.TakingToDropoff:
				{
					if (dropoffTarget != null && Vector3.Distance (employee.transform.position, dropoffPosition) < 0.1f) 
					{
						employee.DropResources (ref resources);
						for (int i = 0; i < resources.Count; i++) 
						{
							ResourceAmount a = resources[i].currAmount;
							dropoffTarget.Deposit (ref a);
							resources[i].Release ();
						}
						resources.Clear ();
						searchUpdate.ForceExpire ();
						status = Status.Searching;
						employee.MoveTo (employer.GetPositionForPerson (employee));
					}	
					if (posUpdate.Update (Time.deltaTime, true)) 
					{
						if (dropoffTarget == null) 
						{
							// The target is looked up lazily on the first timer expiry. DropOff
							// forces that expiry, so the lookup happens on the next Update.
							dropoffTarget = ((MonoBehaviour)employer).GetComponent<IResourceStorage> ();
							dropoffPosition = dropoffTarget.DropOffLocation (seekingType);
							employee.MoveTo (dropoffPosition);
						} else {
							employee.MoveTo (dropoffPosition);
						}
					}
					break;
				}
			}
        }

		public override void OnEmployeeQuit ()
		{
			base.OnEmployeeQuit ();
			transporters.Remove (this);
			// Restores the capacity saved in OnEmployeeAssigned. Then it drops any carried
			// resources and frees a pending claim so the provider can be claimed again.
			employee.defaultCarryCapacity = oldCarryCapcity;
			employee.DropResources (ref resources);
			resources.Clear ();
			if (resourceProvider != null)
            {
				resourceProvider.ReleaseClaim (seekingType, employee);
				resourceProvider = null;
			}
			claimed = 0;
		}
		public static void Reset()
		{
			transporters.Clear ();
		}
    }
}
