/*
 * Records a raid landing as four world positions, the centres of the boat, crew and two side
 * cells, kept in serializable form. CrewLandingCell turns the stored crew position back into a
 * cell through World.
 */
using System;
using UnityEngine;

[Serializable]
public class RaiderBoatLanding
{
	/// <summary>
	/// Only each cell's Center is kept, not the cell itself.
	/// </summary>
	public RaiderBoatLanding(Cell boatLanding, Cell crewLanding, Cell side1, Cell side2)
	{
		this.boatLanding = boatLanding.Center;
		this.crewLanding = crewLanding.Center;
		this.side1 = side1.Center;
		this.side2 = side2.Center;
	}

	public Vector3 BoatLanding
	{
		get
		{
			return this.boatLanding;
		}
		set
		{
			this.boatLanding = value;
		}
	}

	public Vector3 CrewLanding
	{
		get
		{
			return this.crewLanding;
		}
		set
		{
			this.crewLanding = value;
		}
	}

	public Vector3 Side1
	{
		get
		{
			return this.side1;
		}
		set
		{
			this.side1 = value;
		}
	}

	public Vector3 Side2
	{
		get
		{
			return this.side2;
		}
		set
		{
			this.side2 = value;
		}
	}

	/// <summary>
	/// Reading looks the cell up again from the stored centre; assigning stores the new cell's
	/// centre.
	/// </summary>
	public Cell CrewLandingCell
	{
		get
		{
			return World.inst.GetCellData(this.crewLanding);
		}
		set
		{
			this.crewLanding = value.Center;
		}
	}

	private SerializableVector3 boatLanding;

	private SerializableVector3 crewLanding;

	private SerializableVector3 side1;

	private SerializableVector3 side2;
}
