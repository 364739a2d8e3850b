using System;
using System.Collections.Generic;
using UnityEngine;
using Assets.Code.Jobs;

/// <summary>
/// The job board: updates every job each frame, hands vacant jobs of open employers to the
/// nearest idle villager and sends workers of closed employers away.
/// </summary>
public class JobSystem : MonoBehaviour
{
    public static JobSystem inst;

    public List<Job> jobs = new List<Job>();
    List<Job> updating = new List<Job>();

    void Awake()
    {
        inst = this;
    }

    public void AddNewJob(Job job)
    {
        if (!job.registered)
        {
            job.registered = true;
            jobs.Add(job);
        }
    }

    /// <summary>
    /// Makes, registers and returns a plain job at the building.
    /// </summary>
    public Job AddNewJob(Building b)
    {
        Job job = new Job(b);
        AddNewJob(job);
        return job;
    }

    /// <summary>
    /// Frees the worker, then tells the job. A job not held here is left alone.
    /// </summary>
    public void RemoveJob(Job job)
    {
        if (job == null || !job.registered)
        {
            return;
        }
        job.registered = false;
        jobs.Remove(job);
        if (job.employee != null)
        {
            job.employee.QuitJob();
        }
        job.OnJobRemoved();
    }

    /// <summary>
    /// Drops every job without touching workers; Player.Reset has released them already.
    /// </summary>
    public void ClearAllJobs()
    {
        for (int i = 0; i < jobs.Count; i++)
        {
            jobs[i].registered = false;
            jobs[i].OnJobRemoved();
        }
        jobs.Clear();
    }

    /// <summary>
    /// Removes the jobs whose employer is a cell (clear-cutting), as the map is rebuilt.
    /// </summary>
    public void RemoveCellJobs()
    {
        for (int i = jobs.Count - 1; i >= 0; i--)
        {
            if (i < jobs.Count && jobs[i].employer is Cell)
            {
                RemoveJob(jobs[i]);
            }
        }
    }

    void Update()
    {
        // A copy, since jobs remove themselves or others from inside Update.
        updating.Clear();
        updating.AddRange(jobs);
        for (int i = 0; i < updating.Count; i++)
        {
            Job job = updating[i];
            if (!job.registered)
            {
                continue;
            }
            if (job.employee != null && !job.IsOpen())
            {
                job.employee.QuitJob();
            }
            job.Update();
        }
        updating.Clear();
        AssignIdleWorkers();
    }

    /// <summary>
    /// Fire fighters and manually assigned jobs staff themselves.
    /// </summary>
    void AssignIdleWorkers()
    {
        if (!Player.inst)
        {
            return;
        }
        int idle = Player.inst.AvailableWorkers();
        List<Villager> workers = Player.inst.Workers;
        for (int i = 0; i < jobs.Count && idle > 0; i++)
        {
            Job job = jobs[i];
            if (job.employee != null || job.ManualAssignment || job is FireFighter || !job.IsOpen())
            {
                continue;
            }
            Villager nearest = null;
            float dist = float.MaxValue;
            for (int w = 0; w < workers.Count; w++)
            {
                if (workers[w].job == null)
                {
                    float d = (workers[w].transform.position - job.GetPositionForPerson(workers[w])).sqrMagnitude;
                    if (d < dist)
                    {
                        dist = d;
                        nearest = workers[w];
                    }
                }
            }
            if (nearest == null)
            {
                break;
            }
            job.AssignEmployee(nearest);
            idle--;
        }
    }

    /// <summary>
    /// Keeps the clear-cut jobs; building jobs are saved with their buildings and fire jobs with
    /// their fires.
    /// </summary>
    [Serializable]
    public class JobSystemSaveData : SaveClass<JobSystem, JobSystemSaveData>
    {
        public List<ClearCutterJob.ClearCutterJobSaveData> clearCutters = new List<ClearCutterJob.ClearCutterJobSaveData>();

        public override JobSystemSaveData Pack(JobSystem s)
        {
            for (int i = 0; i < s.jobs.Count; i++)
            {
                ClearCutterJob j = s.jobs[i] as ClearCutterJob;
                if (j != null && j.cellToChop != null)
                {
                    clearCutters.Add(new ClearCutterJob.ClearCutterJobSaveData().Pack(j));
                }
            }
            return this;
        }

        public override JobSystem Unpack(JobSystem s)
        {
            for (int i = 0; i < clearCutters.Count; i++)
            {
                Cell cell = World.inst.GetCellData(clearCutters[i].x, clearCutters[i].z);
                if (cell != null)
                {
                    ClearCutterJob j = new ClearCutterJob(cell);
                    s.AddNewJob(j);
                    clearCutters[i].Unpack(j);
                }
            }
            return s;
        }
    }
}
