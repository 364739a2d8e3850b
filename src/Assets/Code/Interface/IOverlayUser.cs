using UnityEngine;

namespace Assets.Code.Interface {
	/// <summary>
	/// Interface for structures that want to draw an overlay to show their range, contents, etc. so that the player can see it
	/// </summary>
	interface IOverlayUser {
		/// <summary>
		/// Show overlay when placing the building?
		/// </summary>
		bool OverlayWhenPlacing { get; }
		
		/// <summary>
		/// Show overlay when selecting the building?
		/// </summary>
		bool OverlayWhenSelected { get; }

		/// <summary>
		/// Called to draw the desired overlay (this should just use DrawManager)
		/// </summary>
		void DrawOverlay();
	}
}
