/*
 * A job that also acts as an employer; while staffed it doubles the employee's default carry
 * capacity, and it puts back the value saved at assignment when the employee quits.
 */
using UnityEngine;
using System;

namespace Assets.Code.Jobs {
    class GuildBuilderJob : Job, IEmployer {
        /// <summary>
        /// Carry capacity saved in OnEmployeeAssigned before doubling, so OnEmployeeQuit can
        /// restore it.
        /// </summary>
        ResourceAmount originalCapacity;
        BuilderJob subJob;

        public GuildBuilderJob(IEmployer e) : base(e) {
        }

        public string GetUsedSkill() {
            return string.Empty;
        }

        public void OnAssigned(Villager p) {
            subJob.OnEmployeeAssigned();
        }

        public override void OnEmployeeAssigned() {
            base.OnEmployeeAssigned();
            this.originalCapacity = employee.defaultCarryCapacity;
            employee.defaultCarryCapacity *= 2; // Double carry capacity for guild builder
        }

        public override void OnEmployeeQuit() {
            base.OnJobRemoved();
            employee.defaultCarryCapacity = originalCapacity; // Return carry capacity to normal
        }

    }

}
