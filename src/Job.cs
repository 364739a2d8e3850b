using System;
using UnityEngine;

/// <summary>
/// One work slot at an employer, held by at most one villager. A plain Job keeps its worker at
/// the employer's work position; subclasses add their own work.
/// </summary>
public class Job
{
    public IEmployer employer;
    /// <summary>
    /// Null while the job is vacant.
    /// </summary>
    public Villager employee;
    /// <summary>
    /// True when the employer staffs the job itself; JobSystem then never fills it.
    /// </summary>
    public bool ManualAssignment = false;
    /// <summary>
    /// True while JobSystem holds the job.
    /// </summary>
    internal bool registered = false;

    public Job(IEmployer e)
    {
        employer = e;
    }

    /// <summary>
    /// The mirror of Villager.QuitJob: links both ways, then tells the employer and the job.
    /// </summary>
    public void AssignEmployee(Villager v)
    {
        employee = v;
        v.job = this;
        employer.OnAssigned(v);
        OnEmployeeAssigned();
    }

    public Vector3 GetPositionForPerson(Villager p)
    {
        return employer.GetPositionForPerson(p);
    }

    public bool IsOpen()
    {
        return employer.IsOpen();
    }

    public virtual void Update()
    {
    }

    /// <summary>
    /// Sends the new worker to the work position.
    /// </summary>
    public virtual void OnEmployeeAssigned()
    {
        employee.MoveTo(GetPositionForPerson(employee));
    }

    /// <summary>
    /// Runs before Villager.QuitJob clears employee, so overrides still see it.
    /// </summary>
    public virtual void OnEmployeeQuit()
    {
    }

    public virtual void OnJobRemoved()
    {
    }

    /// <summary>
    /// Saves the worker by guid; Unpack links the loaded villager back and sends it to work.
    /// Villagers must be loaded first.
    /// </summary>
    [Serializable]
    public class JobSaveData<TJob, TSave> : SaveClass<TJob, TSave>
        where TJob : Job
        where TSave : JobSaveData<TJob, TSave>
    {
        Guid employeeGuid = Guid.Empty;
        bool manualAssignment;

        public override TSave Pack(TJob j)
        {
            employeeGuid = j.employee != null ? j.employee.guid : Guid.Empty;
            manualAssignment = j.ManualAssignment;
            return (TSave)this;
        }

        public override TJob Unpack(TJob j)
        {
            j.ManualAssignment = manualAssignment;
            Villager v = employeeGuid != Guid.Empty ? Player.inst.GetWorker(employeeGuid) : null;
            if (v != null)
            {
                j.employee = v;
                v.job = j;
                v.MoveTo(j.GetPositionForPerson(v));
            }
            return j;
        }
    }

    [Serializable]
    public class GenericJobSaveData : JobSaveData<Job, GenericJobSaveData>
    {
    }
}
