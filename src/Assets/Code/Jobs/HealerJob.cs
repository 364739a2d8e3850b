/*
 * Sends a villager to heal sick workers. It picks the nearest worker who is sick, not paralyzed
 * and not targeted by any healer, follows them until close, heals them, and returns to its post. A
 * static list of all healer jobs, filled in the constructor and emptied in OnJobRemoved, lets
 * AlreadyTargeted stop two healers from choosing the same patient. The save data stores nothing.
 */
using System;
using Assets.Interface;
using UnityEngine;
using System.Collections.Generic;

namespace Assets.Code.Jobs
{
	class HealerJob : Job
	{
		[Serializable]
		public class HealerJobSaveData : SaveClass<HealerJob, HealerJobSaveData>
		{
			public HealerJobSaveData() : base() { }

			public override HealerJobSaveData Pack(HealerJob obj)
			{
				var data = this;
				return data;
			}

			public override HealerJob Unpack(HealerJob obj)
			{
				var data = obj;
				return data;
			}
		};

		private static List<HealerJob> healers = new List<HealerJob>();
		enum Status
		{
			FindSicko,
			Travel,
			Heal
		}

		Status status = Status.FindSicko;
		Villager sicko = null;

		public HealerJob( IEmployer e ) : base(e)
		{
			healers.Add(this);
		}

		public override void OnJobRemoved()
		{
			healers.Remove(this);
			base.OnJobRemoved();
		}

		bool AlreadyTargeted(Villager v)
		{
			for (int i = 0; i < healers.Count; i++)
			{
				// This job's own sicko is null during FindSicko, so the scan only skips patients
				// claimed by other healers.
				if (healers[i].sicko == v)
					return true;
			}

			return false;
		}

		public override void OnEmployeeQuit()
		{
			employee.DoctorOutfit.SetActive(false);
			base.OnEmployeeQuit();
		}

		public override void Update()
		{
			base.Update();

			if (employee == null) return;

			// The outfit is switched on every frame while employed and switched off in
			// OnEmployeeQuit.
			employee.DoctorOutfit.SetActive(true);

			switch (status)
			{
				case Status.FindSicko:
				{
					Player pl = Player.inst;
					float bestDist = float.MaxValue;
					for (int i = 0; i < pl.Workers.Count; ++i)
					{
						Villager v = pl.Workers[i];

						if (!v.sick) continue;
						if (v.paralyzed) continue;
						if (AlreadyTargeted(v)) continue;

						var dist = (employee.transform.position - v.transform.position).sqrMagnitude;
						if (dist < bestDist)
						{
							bestDist = dist;
							sicko = v;
						}
					}

					// found one.
					if (sicko != null)
					{
						status = Status.Travel;
					}

					break;
				}

				case Status.Travel:
				{
					if (sicko == null || !sicko.gameObject.activeSelf || sicko.paralyzed)
					{
						TransitionToFindSick();
					}
					else
					{
						// MoveTo is reissued every frame with the patient's current position,
						// because the patient can move.
						employee.MoveTo(sicko.transform.position);

						// A squared distance of 0.15 is about 0.39 units.
						if ((employee.transform.position - sicko.transform.position).sqrMagnitude < 0.15f)
						{
							// healed.
							sicko.HealSickness();
							TransitionToFindSick();
						}
					}
					break;
				}
			}
		}

		void TransitionToFindSick()
		{
			sicko = null;
			status = Status.FindSicko;
			employee.MoveTo(employer.GetPositionForPerson(employee));
		}

	}
}
