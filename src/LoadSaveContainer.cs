/*
 * Collects the save state of nine game subsystems into one serializable object and later pushes it
 * back into them. Pack ignores its argument, builds a fresh save-data object from each subsystem's
 * static inst and keeps them in fields. Unpack hands each stored block to the matching live
 * instance, in its own fixed order rather than Pack's.
 */
using System;

using UnityEngine;

using Assets.Code;

[Serializable]
public class LoadSaveContainer : SaveClass<object, LoadSaveContainer>
{
    public Cam.CamSaveData CameraSaveData;
    public Player.PlayerSaveData PlayerSaveData;
    public World.WorldSaveData WorldSaveData;
    public JobSystem.JobSystemSaveData JobSystemSaveData;
    public FreeResourceManager.FreeResourceManagerSaveData FreeResourceManagerSaveData;
    public Weather.WeatherSaveData WeatherSaveData;
    public FireManager.FireManagerSaveData FireManagerSaveData;
    public DragonSpawn.DragonSpawnSaveData DragonSpawnSaveData;
    public TownNameUI.TownNameSaveData TownNameSaveData;

    /// <summary>
    /// Every subsystem's inst must already exist here, because each nested Pack reads from it
    /// directly; returning this lets the caller serialize the filled container at once.
    /// </summary>
    public override LoadSaveContainer Pack(object obj)
    {
        CameraSaveData = new Cam.CamSaveData().Pack(Cam.inst);
        PlayerSaveData = new Player.PlayerSaveData().Pack(Player.inst);
        WorldSaveData = new World.WorldSaveData().Pack(World.inst);
        JobSystemSaveData = new JobSystem.JobSystemSaveData().Pack(JobSystem.inst);
        FreeResourceManagerSaveData = new FreeResourceManager.FreeResourceManagerSaveData().Pack(FreeResourceManager.inst);
        WeatherSaveData = new Weather.WeatherSaveData().Pack(Weather.inst);
        FireManagerSaveData = new FireManager.FireManagerSaveData().Pack(FireManager.inst);
        DragonSpawnSaveData = new DragonSpawn.DragonSpawnSaveData().Pack(DragonSpawn.inst);
        TownNameSaveData = new TownNameUI.TownNameSaveData().Pack(TownNameUI.inst);

        return this;
    }

    /// <summary>
    /// Needs every field filled by Pack or by deserialization first. Camera, world and
    /// free-resource data are restored before player, job and the rest, so any later Unpack that
    /// reads those systems sees loaded values. The argument comes back unchanged.
    /// </summary>
    public override object Unpack(object obj)
    {
        CameraSaveData.Unpack(Cam.inst);
        WorldSaveData.Unpack(World.inst);
        FreeResourceManagerSaveData.Unpack(FreeResourceManager.inst);
        PlayerSaveData.Unpack(Player.inst);
        JobSystemSaveData.Unpack(JobSystem.inst);
        WeatherSaveData.Unpack(Weather.inst);
        FireManagerSaveData.Unpack(FireManager.inst);
        DragonSpawnSaveData.Unpack(DragonSpawn.inst);
        TownNameSaveData.Unpack(TownNameUI.inst);
        
        return obj;
    }
}
