/*
 * Animates a cell's stacked buildings sinking into the ground and exploding. Collapse records the
 * cell and explodes its bottom structure at once. After that, each Update speeds up the fall,
 * kills villagers and lowers every building still at or above y 0, shifting its shader's
 * _BreakOffset by the same amount. A building that drops below 0 slows the fall and explodes; once
 * none is left above ground, the bottom structure is wrecked and the component removes itself.
 */
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace Assets.Code
{
	class BuildingStackCollapse : MonoBehaviour
	{
		Cell c;
		private string nameOfTopBuilding;
		bool collapse = false;

		float downVelocity = 0;

		float gravity = 1.2f;

		public void Collapse(Cell c)
		{
			this.c = c;
			collapse = true;
			downVelocity = 0;

			if(c.TopStructure)
			{
				this.nameOfTopBuilding = c.TopStructure.FriendlyName;
			}
			
			if(c.BottomStructure)
			{
				BuildingExplode(c.BottomStructure);
			}
		}

		// Update is called once per frame
		void Update()
		{
			if(collapse)
			{
				downVelocity += gravity * Time.deltaTime;

				var stack = c.OccupyingStructure;

				bool done = true;

				for(int i = 0; i < stack.Count; ++i)
				{
					stack[i].GruesomeVillagerDeath();

					// Only buildings at or above ground are moved, so done stays true only when
					// every building in the stack is below 0.
					if(stack[i].transform.position.y >= 0)
					{
						done = false;
						var deltaPos = new Vector3(0, downVelocity * Time.deltaTime, 0);
						stack[i].transform.position -= deltaPos;

						var myvector4 = stack[i].GetComponentInChildren<MeshRenderer>().material.GetVector("_BreakOffset");
						myvector4 += new Vector4(0, deltaPos.y, 0, 0);

						stack[i].GetComponentInChildren<MeshRenderer>().material.SetVector("_BreakOffset", myvector4);
						if(stack[i].transform.position.y < 0)
						{
							// The slowdown gets smaller as the fall gets faster: with gravity 1.2
							// and velocity 0.6, Clamp01(0.5) leaves 0.5 to subtract, giving 0.1,
							// while at 1.2 or more nothing is subtracted.
							downVelocity -= (1.0f - Mathf.Clamp01(downVelocity / gravity));
							BuildingExplode(stack[i]);
						}
					}
				}
				
				if(done)
				{
					if(c.BottomStructure != null)
						World.inst.WreckBuilding(c.BottomStructure);

					collapse = false;
					Destroy(this);
				}
			}
		}

		public void BuildingExplode(Building b)
		{

			OneOffEffect oop = EffectsMan.inst.BuildingCollapseExplode.CreateAndPlay(b.Center());
			SfxSystem.inst.PlayFromBank("buildingcollapse", b.Center());

			// little bit ugly. Resets the pos
			b.transform.position = b.transform.position.xz() + new Vector3(0, -20, 0);

		}

	}
}
