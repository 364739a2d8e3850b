using System;
using Assets.Interface;
using UnityEngine;
using System.Collections.Generic;

namespace Assets.Code.Jobs
{
	/// <summary>
	/// Fells trees near its forester lodge and replants the cell it last cut before moving on to a
	/// new one.
	/// </summary>
	public class WoodCutterJob : BaseCutterJob
	{
		[Serializable]
		public class WoodCutterJobSaveData : Job.JobSaveData<WoodCutterJob, WoodCutterJobSaveData>
		{
			public WoodCutterJobSaveData() : base() { }
			public override WoodCutterJobSaveData Pack(WoodCutterJob j)
			{
				return base.Pack(j);
			}

			public override WoodCutterJob Unpack(WoodCutterJob j)
			{
				return base.Unpack(j);
			}
		};

		Forester forester = null;

		enum Status
		{
			Idle,
			Looking,
			Traveling,
			Chopping,
			HarvestWood
		};

		Status status = Status.Idle;

		List<Cell> validTreeBuffer = new List<Cell>();

		public WoodCutterJob( IEmployer e ) : base(e)
		{
			if (e is Building) forester = (e as Building).GetComponent<Forester>();
		}

		public override void OnEmployeeAssigned()
		{
			// previous target stuff is reset with employee so we can carry onwards immediately to our next target.
			cellToChop = null;
			status = Status.Idle;
			base.OnEmployeeAssigned();
		}

		public override void Update()
		{
			base.Update();

			if (employee == null) return;

			switch (status)
			{
				case Status.Idle:
					// if this check isn't here, foresters will never replant lumber yards during a Halt
					// if this check is placed in the Looking state, the aoe Cells never get removed from busy state..
					if (!forester.IsHalted())
					{
						status = Status.Looking;
					}
					break;

				case Status.Looking:
				{
					int radius = forester.Radius;
					validTreeBuffer.Clear();
					// Upper bound on the cells in the circle: radius 3 gives ceil(pi * 16) = 51,
					// so the buffer grows at most once per radius.
					var maxCellCount = Mathf.CeilToInt(Mathf.PI * (radius + 1) * (radius + 1));
					
					if (maxCellCount > validTreeBuffer.Capacity)
					{
						validTreeBuffer.Capacity = maxCellCount;
					}
					
					World.inst.GetNonBusyTreeCellInRadius(forester.GetComponent<Building>().Center(), radius, ref validTreeBuffer);
				

					// free up previous cell, so forester's Radius visualization shows us which and how many trees we have to choose from 
					// to plant.
					if (cellToChop != null)
					{
						cellToChop.RemoveBusy(this);
					}

					if (validTreeBuffer.Count > 0)
					{
						// A random pick instead of the nearest spreads felling across the whole
						// radius.
						var newCell = validTreeBuffer[UnityEngine.Random.Range(0, validTreeBuffer.Count)];
						if (newCell != null)
						{
							Debug.Assert(!newCell.Busy);

							// replant old
							if (cellToChop != null)
							{
								// The old cell is replanted only if it was not picked again and
								// the forester still accepts it.
								if (newCell != cellToChop && forester.ValidToReplant(cellToChop))
								{
									forester.ReplantAt(cellToChop);
								}
								else
								{
									Debug.Log("Not replanting..");
								}
							}

							// chop new
							status = Status.Traveling;
							StartChoppingAt(newCell);
						}
					}
					else
					{
						cellToChop = null;
					}
				}
				break;

				case Status.Traveling:
				{
					if ( (employee.transform.position - cellToChop.Center).sqrMagnitude < 1f)
					{
						// Base of 7 chops; a tool makes it 2 fewer and skill above 0.5 makes it 1
						// fewer, so 4 at best.
						chops = 7;
						if ( (forester) && forester.toolUsage > 0)
						{
							chops -= 2;
							forester.toolUsage--;
						}

						if (employee.FindSkill("Woodcutting") > 0.5f)
						{
							chops -= 1;
						}

						status = Status.Chopping;
						chopTree();
					}
					break;
				}
				case Status.Chopping:
				{
					// Leaving this state happens through DoHarvest once the chopping finishes.
					break;
				}
			}
		}
		
		protected override int DoHarvest()
		{
			var harvested = base.DoHarvest();

			workingIcon.SetActive(false);
			// Wood beyond the pile's free space is lost and is not counted in what the text popup
			// shows.
			int woodAdded = Mathf.Min(harvested, forester.woodStack.MaxCapacity() - forester.woodStack.Count());
			forester.AddToWoodPile(woodAdded);
			ResourceTextStackManager.inst.ShowResourceAmount(this, forester.GetComponent<Building>().Center(), FreeResourceType.Tree, woodAdded);
			
			status = Status.Idle;

			return harvested;		
		}
	}
}
