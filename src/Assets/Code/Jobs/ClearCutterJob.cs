namespace Assets.Code.Jobs {
	using UnityEngine;
	using System;
	using Assets.Code;

	/// The job to cut down all the trees with the axe
	public class ClearCutterJob : BaseCutterJob {
		/// <summary>
		/// Starts as Traveling so a job restored from a save, which never passes through
		/// OnEmployeeAssigned, still walks to the cell first.
		/// </summary>
		Status status = Status.Traveling;

		/// Used to initialize the job with its employer
		public ClearCutterJob(IEmployer e) : base(e) {
		}

		/// Called when the job is initially staffed
		public override void OnEmployeeAssigned() {
			status = Status.Traveling;
			base.OnEmployeeAssigned();
		}

		/// Called every frame. Switches the state to the next work state
		/// if the current state is ready
		public override void Update() {
			// Call base.Update()
			base.Update();

			if (this.cellToChop == null) {// No target selected
				// Remove the job from the game and free the employee for another job.
				JobSystem.inst.RemoveJob(this);
				return;
			}
			if (this.employee == null) return; // No employee - do nothing
			switch (status) {
			// Am I there yet? Move to chop if so
			case Status.Traveling:
				// Squared distance under 1 means within one unit of the cell centre, and it skips
				// a square root every frame.
				if ((this.employee.transform.position - this.cellToChop.Center).sqrMagnitude < 1.0f) {
					// Time to chop!
					status = Status.StartChop;
				}
				break;
			case Status.StartChop:
				// TreeAmount is checked again after every harvest, so the crew keeps felling until
				// the cell is empty and then removes itself.
				if (this.cellToChop.TreeAmount > 0) {
					status = Status.Chopping;
					chopTree();
				} else {
					// No more trees - done!
					JobSystem.inst.RemoveJob(this);
				}
				break;
			// Chopping waits on the fall animation; only DoHarvest moves the state back to
			// StartChop.
			case Status.Chopping: break;
			}
		}

		/// Called when the employee has finished chopping a tree.
		/// Spills out the harvested wood and goes back to chopping
		/// the next tree on the cell.
		protected override int DoHarvest() {
			var amt = base.DoHarvest();
			// Reads employee.transform directly, so an employee must still be present when the
			// animation's last callback runs.
			ResourceTextStackManager.inst.ShowResourceAmount(this, this.employee.transform.position, FreeResourceType.Tree, amt);

			// Create some trees to represent what was chopped, and throw them to spill out!
			var employeeRotation = this.employee ? this.employee.transform.rotation : Quaternion.identity;
			var startPos = this.employee.transform.position;
			for(int i = 0; i < amt; i++) {
				var tree = FreeResourceManager.inst.GetPrefabFor(FreeResourceType.Tree).Create(startPos);
				tree.transform.rotation = employeeRotation;
				// Each log is offset 0.1 units along the employee's right, so 4 logs sit at 0,
				// 0.1, 0.2 and 0.3 instead of stacking.
				tree.transform.position += tree.transform.right * 0.1f * i;
			}
			
			// Return to choppin'
			status = Status.StartChop;
			return amt;
		}

		/// <summary>
		/// HarvestWood is never assigned in this class; the switch in Update has no case for it.
		/// </summary>
		private enum Status {
			Traveling,
			StartChop,
			Chopping,
			HarvestWood
		}

		[System.Serializable]
		public class ClearCutterJobSaveData : JobSaveData<ClearCutterJob, ClearCutterJobSaveData> {
			public int x;
			public int z;

			///// Pack the current game state into a new Job.
			public override ClearCutterJobSaveData Pack(ClearCutterJob j) {
				// Cell position is truncated to whole grid coordinates, so Unpack can look the
				// same cell up again through GetCellData.
				x = (int)j.cellToChop.Position.x;
				z = (int)j.cellToChop.Position.z;

				return base.Pack(j);
			}

			///// Unpack the data to the prototyped job, j.
			public override ClearCutterJob Unpack(ClearCutterJob j) {
				base.Unpack(j);

				 // Restoring goes through StartChoppingAt so the cell is marked busy again and the
				 // work icon reappears.
				 j.StartChoppingAt(World.inst.GetCellData(x, z));
				 return j;
			}
		}
	}
}
