namespace Assets.Code.Jobs {
	using UnityEngine;
	using System;
	using Assets.Code;
	using DG.Tweening;

	/// Handles setup and teardown of jobs relating to tree cutting
	public class BaseCutterJob : Job {
		/// The cell this crew is chopping
		public Cell cellToChop;
		protected Sequence fallAnimation = null;
		protected GameObject workingIcon = null;
		/// How many chops this person can do per tree
		protected int chops = 7;

		/// Creates a BaseCutterJob, which does nothing,
		/// but it comes with a work icon that can be
		/// used to show that progress has been placed
		/// at this cell.
		public BaseCutterJob(IEmployer e) : base(e) {
			// Create the icon that appears when work is being
			// done at this cell
			workingIcon = UnityEngine.Object.Instantiate(Resources.Load("scaledaxe")) as GameObject;
			workingIcon.SetActive(false);
		}

		/// Called when the job is initially staffed,
		/// Sets the employee to work on chopping the tree
		public override void OnEmployeeAssigned() {
			// Reset on every staffing so a skilled employee's lower count does not carry over to
			// the next worker.
			chops = 7; // Default chops
			// Woodcutting skill above 0.5 saves one chop: 6 chops run 6×0.6 + 5×0.5 = 6.1 s before
			// the tree falls, against 7.2 s for 7 chops.
			if (employee.FindSkill("Woodcutting") > 0.5f) {
				chops = 6; // Woodcutters chop trees in fewer chops
			}
			fallAnimation = null;
			base.OnEmployeeAssigned();
		}

		/// Called when the job is removed from the game
		public override void OnJobRemoved() {
			// The icon belongs to this job alone and is made in the constructor, so it is
			// destroyed here; after that Update would fail on the null icon.
			GameObject.Destroy(workingIcon);
			workingIcon = null;
			// Busy is cleared only when the cell is still marked, and the target is dropped only
			// then.
			if (cellToChop != null && cellToChop.Busy) {
				cellToChop.RemoveBusy(this); // Dis-mark this cell as busy with chopping work
				cellToChop = null; // Dis-target
			}
			base.OnJobRemoved();
		}

		/// Called when the employee is removed from the job,
		/// cleans up the job to make ready for the next employee
		public override void OnEmployeeQuit() {
			if (workingIcon) workingIcon.SetActive(false);
			// Stop animation, basically
			if (fallAnimation != null) {
				// Killing the sequence stops its later callbacks, so no tree is felled or
				// harvested for an employee who has left.
				fallAnimation.Kill();
				fallAnimation = null;
			}
			if (cellToChop != null && cellToChop.Busy) {
				cellToChop.RemoveBusy(this); // Dis-mark this cell as busy with chopping work
				cellToChop = null; // Dis-target
			}
			base.OnEmployeeQuit();
		}

		/// Called every frame. Wobbles the work icon and checks
		/// whether the chop cell has caught fire.
		public override void Update() {
			base.Update();
			if (this.employee == null) return;

			// Uses unscaled time so the icon keeps wobbling while the game is paused or sped up.
			this.workingIcon.transform.Rotate(0, 0, Mathf.Sin(Time.unscaledTime * 4) * 0.15f);

			if (this.cellToChop != null) {
				// Did someone set the cell on fire?  If so the employee perishes
				if (this.cellToChop.GetAssociatedData<Fire>() != null) {
					// Standing on a burning cell kills the employee; this runs every frame until
					// the employee is removed.
					Player.inst.DestroyPerson(this.employee);
				}
			}
		}

		/// Gives this job a place to work: marks the cell as busy, moves the
		/// employee next to the first tree on the cell and shows the work icon.
		/// 
		/// c = cell being cut
		public void StartChoppingAt(Cell c) {
			this.cellToChop = c;
			// Marking the cell busy lets other work see it is taken; OnEmployeeQuit and
			// OnJobRemoved clear the mark.
			this.cellToChop.AddBusy(this);

			// Move person to skirt around mid-point of tree
			var tree = TreeSystem.inst.GetTree(cellToChop.FirstTree());
			if (this.employee) {

				// Stands 0.2 units from the tree on the employee's side, so approaching from the
				// west gives tree.pos minus 0.2 on x.
				var chopPos = tree.pos + (this.employee.transform.position - tree.pos).normalized * 0.2f;
				// Clamped to 0.01..0.95 within the cell so the chop spot never leaves the cell
				// being cut.
				chopPos.x = Mathf.Clamp(chopPos.x, cellToChop.x + 0.01f, cellToChop.x + 0.95f);
				chopPos.z = Mathf.Clamp(chopPos.z, cellToChop.z + 0.01f, cellToChop.z + 0.95f);
				this.employee.MoveTo(chopPos);
			}
			this.workingIcon.transform.position = cellToChop.Center + Vector3.up; // Drop the icon on the chop cell
			this.workingIcon.SetActive(true);
		}

		protected void chopTree() {
			var idx = this.cellToChop.FirstTree();
			// An earlier sequence is killed so two chop animations never fell the same tree.
			if(fallAnimation != null) {
				fallAnimation.Kill();
			}

			// Build the animation for this guy
			fallAnimation = DOTween.Sequence();
			for(int i = 0; i < chops; i++) {
				// Copied per iteration so each callback keeps its own index for choosing the
				// final-chop sound.
				var num = i;
				fallAnimation.AppendCallback(delegate() {
					if (num == chops - 1) SfxSystem.inst.PlayFromBank("treechopfinal", employee.transform.position);
					else SfxSystem.inst.PlayFromBank("treechop", employee.transform.position);
				});

				// Shake the tree!
				fallAnimation.AppendCallback(delegate() {
					TreeSystem.inst.ShakeTree(idx, 0.5f);
				});
				// Wait a bit
				fallAnimation.AppendInterval(0.6f);

				// Axe swing time
				if (num != chops - 1) {
					// The last chop skips the swing pause and plays the fall sound straight away.
					fallAnimation.AppendInterval(0.5f);
				} else {
					fallAnimation.AppendCallback(delegate () {
						SfxSystem.inst.PlayFromBank("treefall", employee.transform.position);
					});
				}
			}

			// Remove the tree, release the cell (which should be tree-free, anyway)

			fallAnimation.AppendCallback(delegate () {
				TreeSystem.inst.FellTree(cellToChop, idx);
			});

			// Delay before next tree
			fallAnimation.AppendInterval(1.3f);

			// Start post-chop logic, which will start another choppin' eventually
			fallAnimation.AppendCallback(delegate() {
				// DoHarvest may lead to a new chop that replaces fallAnimation; only the sequence
				// that is ending may be cleared.
				var copy = this.fallAnimation;
				DoHarvest();
				if (this.fallAnimation == copy) {
					this.fallAnimation = null; // Only time when we leave it in a stopped state
				}
			});
		}

// Called when a tree has been felled; returns how much wood
// was harvested, doubled while the axe bonus is active
		protected virtual int DoHarvest() {
			// Two wood per tree, four while the voted axe bonus is active.
			var perTree = StreamerUI.inst.activeBonus == TwitchBonuses.Axe ? 2 : 1;
			var amt = 2 * perTree;
			return amt;
		}
	}
}
