/*
 * Moves a villager between its field spot, nearby resource providers and storage buildings. It
 * claims up to one carry load of freeResourceType from the closest eligible provider within 5
 * units of its field spot, picks the load up, and takes it to the closest building that accepts
 * that amount. With no provider in range it walks back to the field and waits; in winter it
 * switches to Planting and shuffles around its spot. Planting never ends by itself, and only
 * Harvest() returns the villager to PickingUpHay. The save data keeps the resource type and,
 * during a delivery, the target storage building's guid.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Assets.Interface;
using Assets.Code.Interface;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

namespace Assets.Code.Jobs
{
	public class HarvesterJob: Job
	{
		enum Status
		{
			Planting,
			PickingUpHay,
			BringToStorage,
			BackToField,
			WaitForSummer,
			GoingToResource,
			WaitForStorageToOpen,
		};

		[Serializable]
		public class HarvesterJobSaveData : Job.JobSaveData<HarvesterJob, HarvesterJobSaveData>
		{
			FreeResourceType type;
			Guid dropOff = Guid.Empty;
			public HarvesterJobSaveData() : base() { }

			public override HarvesterJobSaveData Pack(HarvesterJob j)
			{
				type = j.freeResourceType;
				
				// save where he is delivering resources to.
				if (j.status == Status.BringToStorage)
				{
					// The storage is cast to MonoBehaviour so that its Building component's guid
					// can be saved.
					dropOff = (j.targetDropoff as MonoBehaviour).GetComponent<Building>().guid;
				}
				else
				{
					dropOff = Guid.Empty;
				}

				return base.Pack(j);
			}

			public override HarvesterJob Unpack(HarvesterJob j)
			{
				base.Unpack(j);
				if (j.employee == null) return j;

				j.freeResourceType = type;
				if (dropOff != Guid.Empty)
				{
					// he was delivering resources when the game was saved, match him back up with that same storage.
					j.status = Status.BringToStorage;
					var b = Player.inst.GetBuilding(dropOff);
					// If the building is gone, targetDropoff is not set here, and the null check
					// in BringToStorage sends the job to WaitForStorageToOpen.
					if (b && b.GetComponent<IResourceStorage>() != null)
					{
						j.targetDropoff = b.GetComponent<IResourceStorage>();
						j.employee.MoveTo(j.targetDropoff.DropOffLocation(j.freeResourceType));
					}
				}
				return j; 
			}
		};

		IResourceStorage targetDropoff;
		IResourceProvider resourceProvider;

		Status status = Status.PickingUpHay;
		Vector3 workPos;
		Vector3 oldPos;
		Timer posUpdate = new Timer(1);
		float totalTime = 0;
		int claimed = 0;

		List<FreeResource> reusableResourceList = new List<FreeResource>(4);
		public FreeResourceType freeResourceType = FreeResourceType.Wheat;

		public HarvesterJob( IEmployer e ) : base(e)
		{
			// Starts each job at a random time value between 0 and 1000.
			totalTime = UnityEngine.Random.value * 1000;
		}

		public override void OnEmployeeAssigned()
		{
			status = Status.PickingUpHay;
		}

		public override void Update()
		{
			base.Update();

			if (employee == null) return;

			totalTime += Time.deltaTime;

			switch (status)
			{
				case Status.Planting:
					if (posUpdate.Update(Time.deltaTime))
					{
						// Each time the timer expires, a new wait of 0.5 to 4 seconds is drawn and
						// a new target is set, jittered by up to 0.2 on x and z.
						posUpdate.Duration = Random.Range(0.5f, 4f);
						workPos = employer.GetPositionForPerson(employee);
						workPos += new Vector3(Random.Range(-0.2f, 0.2f), 0, Random.Range(-0.2f, 0.2f));
						totalTime = 0;
						oldPos = employee.transform.position;
					}

					// t reaches 1 after about 1.5 seconds. At 0.75 seconds, t is about 0.5 and
					// SmoothStep gives 0.5, so the villager is halfway. The position is set
					// directly, without MoveTo.
					float t = Mathf.Clamp01(totalTime * 0.66f);
					employee.transform.position = Vector3.Lerp(oldPos, workPos, Mathf.SmoothStep(0, 1, t));
					break;

				case Status.PickingUpHay:
					resourceProvider = null;
					var bestDist = float.MaxValue;
					var pos = employer.GetPositionForPerson(employee);
					for (int i = 0, count = FreeResourceManager.inst.trackedResources.Count; i < count; i++)
					{
						var currProvider = FreeResourceManager.inst.trackedResources.data[i];
						if (currProvider.GetType() == typeof(Market))
						{
							continue;
						}

						if (!currProvider.ProvidesType(freeResourceType))
						{
							continue;
						}

						if (!currProvider.Available(freeResourceType))
						{
							continue;
						}
						if (currProvider is Keep || currProvider is Granary)
						{
							continue;
						}

						float dist = (currProvider.Position(freeResourceType) - pos).sqrMagnitude;
						// dist is a squared distance, so 25 means within 5 units of the field
						// spot. For example, a provider 4 units away (16) qualifies, and one 6
						// units away (36) does not.
						if (dist < 25 && dist < bestDist)
						{
							bestDist = dist;
							resourceProvider = currProvider;
						}
					}

					if (resourceProvider != null)
					{
						claimed = resourceProvider.MakeClaim(freeResourceType, employee.GetCarryCapacity(freeResourceType), employee);
						// On a zero claim the status stays PickingUpHay, so the scan repeats on
						// the next frame.
						if (claimed > 0)
						{
							employee.MoveTo(resourceProvider.Position(freeResourceType));
							status = Status.GoingToResource;
						}
					}
					else
					{
						// no resource available, return to your assigned position and wait....
						employee.MoveTo(employer.GetPositionForPerson(employee));
						status = Status.BackToField;
					}
					break;

				case Status.GoingToResource:
				{
					if (resourceProvider == null || resourceProvider.Equals(null))
					{
						status = Status.PickingUpHay;
					}
					else
					{
						if (Vector3.Distance(employee.transform.position, resourceProvider.Position(freeResourceType)) < 0.1f)
						{
							// we're there, pick up the resource
							for (int i = 0; i < claimed; i++)
							{
								FreeResource fr = resourceProvider.ProvideResource(freeResourceType);
								employee.PickupResource(fr);
							}

							// resourceProvider keeps its value after the claim is released.
							resourceProvider.ReleaseClaim(freeResourceType, employee);

							status = Status.WaitForStorageToOpen;

							posUpdate.ForceExpire();
						}
						else
						{
							if (posUpdate.Update(Time.deltaTime))
							{
								employee.MoveTo(resourceProvider.Position(freeResourceType));
							}
						}
					}

					break;
				}

				case Status.WaitForStorageToOpen:
				{
					// Looks for storage near the field spot that can take the full claimed amount.
					// This runs every frame until a building is found.
					var building = FreeResourceManager.inst.FindClosestBuilidngAccepting(freeResourceType, ResourceAmount.Make(freeResourceType, claimed), employee, employer.GetPositionForPerson(employee));
					if (building != null)
					{
						targetDropoff = building;
						employee.MoveTo(targetDropoff.DropOffLocation(freeResourceType));
						status = Status.BringToStorage;
					}
					else
					{
						// if all else fails, and it's winter just drop the goods and go back to planting
						if (Weather.inst.season == Weather.Season.Winter)
						{
							employee.DestroyResources();
							status = Status.Planting;
						}
					}
					break;
				}

				case Status.BringToStorage:
				{
					// Rechecked every frame; if the storage is destroyed or has less space than
					// the claimed amount, the job looks for another building.
					if (targetDropoff == null || targetDropoff.Equals(null) || targetDropoff.SpaceAvailable().Get(freeResourceType) < claimed)
					{
						status = Status.WaitForStorageToOpen;
						break;
					}

					var storagePos = targetDropoff.DropOffLocation(freeResourceType);
					var pos2 = employee.transform.position;

					if (Vector3.Distance(storagePos, pos2) < 0.1f)
					{
						reusableResourceList.Clear();
						employee.DropResources(ref reusableResourceList);
						for (int i = 0; i < reusableResourceList.Count; i++)
						{
							targetDropoff.Deposit(ref reusableResourceList[i].currAmount);
							reusableResourceList[i].Release();
						}

						reusableResourceList.Clear();
						targetDropoff = null;
						employee.MoveTo(employer.GetPositionForPerson(employee));
						// PickingUpHay runs its scan on the next frame, while the villager walks
						// back toward the field.
						status = Status.PickingUpHay;
					}
					break;
				}
				case Status.BackToField:
				{
					// got back to field.
					if ( Vector3.Distance(employer.GetPositionForPerson(employee), employee.transform.position) < 0.1f)
					{
						status = Status.WaitForSummer;
						posUpdate.ForceExpire();						
					}

					break;
				}
				case Status.WaitForSummer:
				{
					// The job only leaves this state once the season is Winter.
					if (Weather.inst.season == Weather.Season.Winter)
					{
						status = Status.Planting;
					}

					break;
				}
			}
		}

		/// <summary>
		/// Called from outside the job to start collecting again from any state, including
		/// Planting.
		/// </summary>
		public void Harvest()
		{
			status = Status.PickingUpHay;
		}

		public override void OnEmployeeQuit()
		{
			base.OnEmployeeQuit();

			employee.DropResources(ref reusableResourceList);
			reusableResourceList.Clear();

			// A claim is held only between a successful claim and the pickup, which is the
			// GoingToResource state.
			if (status == Status.GoingToResource)
			{
				resourceProvider.ReleaseClaim(freeResourceType, employee);
			}
		}
	}
}
