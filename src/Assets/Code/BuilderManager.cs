/*
 * Holds a private job list, and each construction stores the new instance in the static inst
 * field, replacing any earlier one.
 */
using System.Collections.Generic;
using Assets.Code.Jobs;
using UnityEngine;
using UnityEngine.UI;
using System.Linq.Expressions;


namespace Assets.Code
{
    internal class BuilderManager
    {

        private System.Collections.Generic.List<Job> jobs;

        public static BuilderManager inst;

        public BuilderManager()
        {
            inst = this;
        }
    }
}
