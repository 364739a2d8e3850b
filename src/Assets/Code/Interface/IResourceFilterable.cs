using UnityEngine;

namespace Assets.Code.Interface {
	//This denotes a warehouse that can be filtered (and has a resource filter)
	public interface IResourceFilterable     {
		/// <summary>
		/// The filter is a settable ResourceAmount, so it can be replaced as a whole.
		/// </summary>
		ResourceAmount ResourceFilter { get; set; }
	}
}
