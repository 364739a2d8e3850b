/*
 * Runs a bakery that turns one wheat and one charcoal per yield into loaves, shown as active
 * children of breadStack. breadCount marks how many loaves are visible, counting from index 0.
 * OnAddJobs creates two consume-on-pickup gatherer jobs, one for wheat and one for charcoal, which
 * fill the internal stocks through the IResourceStorage side. Loaves leave through the
 * IResourceProvider side under the Wheat type, and each pickup spawns a FreeResource at the top
 * loaf. Tick drives the fire effects, and CheckProductionPipeline pauses yield while the stack is
 * full.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Assets;
using Assets.Code;
using Assets.Code.Interface;
using Assets.Interface;
	
	/// <summary>
	/// Base for save records. Pack copies state out of a live object and returns the record, and
	/// Unpack writes it back onto an existing object.
	/// </summary>
	[Serializable]
	public abstract class SaveClass<T, TS> {
		public abstract TS Pack(T obj);
		public abstract T Unpack(T obj);
	}
public class Baker : Tickable,Assets.Interface.IResourceStorage, IOutputInfo, Assets.Code.Interface.IResourceProvider
{
	public Assets.FreeResource breadPrefab;
	public Transform breadStack;
	Building b;

	public ParticleSystem fire;
	public ParticleSystem fire2;
	public ParticleSystem fire3;

	bool halted =false;

	#region Interface.IResourceProvider implementation
	List<Villager> resourceClaims = new List<Villager>();
	UnityEngine.Vector3 Assets.Code.Interface.IResourceProvider.Position (FreeResourceType type)
	{
		// Targets the topmost visible loaf at index breadCount - 1, or the building center when no
		// loaves remain.
		return breadCount > 0 ? breadStack.GetChild (breadCount - 1).position : b.Center ();
	}
	bool Assets.Code.Interface.IResourceProvider.Available (FreeResourceType type)
	{
		if (type == FreeResourceType.Wheat)
			return breadCount > resourceClaims.Count;
		return false;
	}
	bool Assets.Code.Interface.IResourceProvider.ProvidesType (FreeResourceType t)
	{
		return t == FreeResourceType.Wheat;
	}
	int Assets.Code.Interface.IResourceProvider.MakeClaim (FreeResourceType forType, int count, Villager claimer)
	{
		// Adds one claim entry per granted loaf. With 5 loaves, 3 already claimed and a request
		// for 4, the grant is 2.
		int trueCount = Mathf.Min (breadCount - resourceClaims.Count, count);
		for(int i=0; i< trueCount; i++)
		{
			resourceClaims.Add (claimer);
		}
		return trueCount;
	}
	void Assets.Code.Interface.IResourceProvider.ReleaseClaim (FreeResourceType forType, Villager claimer)
	{
		// Drops every entry for that villager, matched by guid.
		this.resourceClaims.RemoveAll (x => x.guid == claimer.guid);
	}
	FreeResource Assets.Code.Interface.IResourceProvider.ProvideResource (FreeResourceType type)
	{
		var pos =((IResourceProvider)this).Position (type);
		((IResourceStorage)this).Remove (ResourceAmount.Make (FreeResourceType.Wheat, 1));
		FreeResource newBread = breadPrefab.Create (pos);
		return newBread;
	}
	#endregion

	#region Interface.IResourceStorage implementation
	void Assets.Interface.IResourceStorage.Deposit (ref Assets.Code.ResourceAmount resources)
	{
		internalWheat += resources.Get (FreeResourceType.Wheat);
		internalCharcoal += resources.Get (FreeResourceType.Charcoal);
	}
	Assets.Code.ResourceAmount Assets.Interface.IResourceStorage.SpaceAvailable ()
	{
			var res= new ResourceAmount();
			// Each input is capped at 6 units held. For example, 4 wheat held leaves space for 2.
			res.Set (FreeResourceType.Wheat,6 - internalWheat);
			res.Set (FreeResourceType.Charcoal,6 - internalCharcoal);
			return res;
	}
	Assets.Code.ResourceAmount Assets.Interface.IResourceStorage.StoredPublicResources ()
	{
		return new ResourceAmount(); //Nothing public stored here
	}
	bool Assets.Interface.IResourceStorage.AcceptsType (FreeResourceType t)
	{
		// Accepts only None, so no real resource type is advertised as storable here.
		return t == FreeResourceType.None;
	}
	UnityEngine.Vector3 Assets.Interface.IResourceStorage.DropOffLocation (FreeResourceType type)
	{
		return b.Center ();
	}
	bool Assets.Interface.IResourceStorage.HasResources (Assets.Code.ResourceAmount amount)
	{
		for(int i=0;i<7;i++)
		{
			var type = (FreeResourceType)i;
			switch (type) 
			{
			case FreeResourceType.Wheat:
				if (breadCount < amount.Get (type))
					return false;
				break;
			default:
				if (amount.Get (type) > 0)
					return false;
				break;
			}
		}
		return true;
	}

	void Assets.Interface.IResourceStorage.Remove (Assets.Code.ResourceAmount amount)
	{
		int breadToRemove = amount.Get (FreeResourceType.Wheat);
		for (int i=0;i<breadToRemove;i++) 
		{
			if (breadCount > 0) 
			{
				breadStack.GetChild (breadCount - 1).gameObject.SetActive (false);
				breadCount--;
			}
		}
	}
	#endregion

	int internalCharcoal =0;
	int internalWheat =0;

	[Serializable]
	public class BakerSaveData:SaveClass<Baker,BakerSaveData>
	{
		int internalCharcoal;
		int internalWheat;
		int stackCount;
		public override BakerSaveData Pack (Baker obj)
		{
			internalWheat = obj.internalWheat;
			internalCharcoal = obj.internalCharcoal;
			stackCount = obj.breadCount;
			return this;
		}
		public override Baker Unpack (Baker obj)
		{
			obj.internalWheat = internalWheat;
			obj.internalCharcoal = internalCharcoal;
			// Reactivates the first stackCount loaves, matching the index order used by Remove and
			// OnYieldResources.
			for(int i=0;i<stackCount;i++)
				obj.breadStack.GetChild (i).gameObject.SetActive (true);
			obj.breadCount = stackCount;
			return obj;
		}
	}


	int breadCount =0;
	#region IOutputInfo implementation
	float skillBonus;
	string IOutputInfo.GetError ()
	{
		// Missing-input messages appear only after more than 60 units of accumulated dt without
		// both inputs. Below 99% staffing, a staffing message is returned instead.
		if (timeWithNoPrereqs > 60) 
		{
			if (internalWheat <= 0) return "没有可用的小麦可用于制作面包";
			if (internalCharcoal <= 0) return "没有可用的木炭可用于制作面包";
		}
		if (b.GetWorkerPercent () < 0.99f)
			return "没有足够的员工来烘焙面包";
		return null;
	}
	string IOutputInfo.GetUnit ()
	{
		return "";
	}
	#endregion

	public string GetTitle()
	{	
		return "制作面包";
	}
	public string GetNum()
	{
		Building b = GetComponent <Building> ();
		return "";

	}
	public string GetExplanation()
	{
		return breadCount.ToString() + " loaves of bread ready to eat.";
	}


	public bool ShowStaffDeficiencyMessage()
	{
		return true;
	}

	/// <summary>
	/// Excludes Baker providers so the wheat gatherers never collect loaves, which bakers offer
	/// under the Wheat type.
	/// </summary>
	bool resourceFilter(IResourceProvider x)
	{
		return x.GetType () != typeof(Baker);
	}
	void OnAddJobs(Building b)
	{
		var job = new Assets.Code.Jobs.FreeResourceGathererJob (b, true) { 
			initialConstraintType = FreeResourceType.Wheat
		};
		job.filter = resourceFilter;
		JobSystem.inst.AddNewJob (job);
		b.jobs.Add (job);
		var job2 = new Assets.Code.Jobs.FreeResourceGathererJob (b, true) { 
			initialConstraintType = FreeResourceType.Charcoal
		};
		job2.filter = resourceFilter;
		JobSystem.inst.AddNewJob (job2);
		b.jobs.Add (job2);
	}
	/// <summary>
	/// The job save data does not hold the filter, so loaded gatherer jobs get the baker filter
	/// back here.
	/// </summary>
	void OnFinishedLoad()
	{	
		Building b = GetComponent <Building> ();
		foreach (Job j in b.jobs) 
		{
			if (j is Assets.Code.Jobs.FreeResourceGathererJob)
				(j as Assets.Code.Jobs.FreeResourceGathererJob).filter = resourceFilter;
		}
	}

	void OnInit()
	{
		b = GetComponent <Building>();

		breadCount =0;
		for (int i=0; i<breadStack.childCount; i++)
			breadStack.GetChild (i).gameObject.SetActive (false);
		timeWithNoPrereqs = 0;
	}
	float timeWithNoPrereqs = 0;
	public override void Tick(float dt)
	{	
		base.Tick (dt);
		if (b.IsBuilt () == false) 
		{
			if (fire.isPlaying)
			{
				fire.Stop (true);
				fire2.Stop (true);
				fire3.Stop (true);
			}
		} 
		else 
		{
			// The fire plays only when the building is built, open, staffed above 99.9% and
			// holding both inputs.
			if (b.IsOpen () == false || b.GetWorkerPercent () <= 0.999f || internalCharcoal <= 0 || internalWheat <= 0) 
			{
				if (fire.isPlaying) 
				{
					fire.Stop (true);
					fire2.Stop (true);
					fire3.Stop (true);
				}
			}else
			{
				if(fire.isPlaying == false)
				{
					fire.Play(true);
					fire2.Play (true);
					fire3.Play (true);
				}
			}
		}

		if (b.IsBuilt () && (internalCharcoal <= 0 || internalWheat <= 0)) {timeWithNoPrereqs += dt;} 
		else timeWithNoPrereqs = 0;

		CheckProductionPipeline ();
			
	}
	void OnYieldResources(Assets.Code.ResourceAmount Yield)
	{
		// Each yield consumes one wheat and one charcoal. With 10 slots, 8 loaves and a yield of
		// 3, only 2 loaves are added, which brings the count to 10.
		if (internalWheat > 0 && internalCharcoal>0) 
		{
			internalWheat--;
			internalCharcoal--;
			int bread = Yield.Get (FreeResourceType.Wheat);
			int stackSize= breadStack.childCount;
			if (bread > 0 &&  breadCount < stackSize) 
			{
				bread = Mathf.Min(bread,stackSize - breadCount);
				for (int i = breadCount; i < breadCount + bread; i++)
					breadStack.GetChild (i).gameObject.SetActive (true);
				breadCount += bread;
			}
		}
		CheckProductionPipeline ();
	}
	public void CheckProductionPipeline()
	{		
		bool fullQueue = breadCount >= breadStack.childCount;
		// Pauses yield once every slot holds bread and resumes it after a loaf is taken.
		b.PauseYield = halted = fullQueue;
	}
}
