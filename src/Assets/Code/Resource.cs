using UnityEngine;
using System;

namespace Assets.Code {
	[Serializable]
	public struct Resource {
		/// <summary>
		/// This pairs a type with a count, with no limit on Amount.
		/// </summary>
		public FreeResourceType type; //the type of free resource this amount refers to
		public int Amount; //how much free resource is here
    }
}
