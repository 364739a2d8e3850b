/*
 * Saves and loads the game world with BinaryFormatter, one folder per save under the persistent
 * data path. Each folder holds a "world" file packed from LoadSaveContainer, a "summary" file with
 * town stats and a "cover" screenshot. Load picks a folder by id, or otherwise the most recently
 * written folder, and unpacks it through LoadAtPath. Failures are appended to a local error log
 * and reported through KingdomLog.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using Assets.Code;
using UnityEngine;

public class LoadSave
{
    /// <summary>
    /// True while Load runs; the finally block in Load resets it even if loading throws.
    /// </summary>
    public static bool Loading;

    private static string GetSaveDir()
    {
        string Dir = Application.persistentDataPath + "/Saves";
        return Dir;
    }

    private static string GetErrorLog()
    {
        string logPath = Application.persistentDataPath + "/errorlog.txt";
        return logPath;
    }

    public static void AppendToLocalErrorLog(string str)
    {
        // The second argument opens the log in append mode, so each entry is added after the
        // earlier ones.
        StreamWriter sw = new StreamWriter(GetErrorLog(), true);
        sw.WriteLine("");
        sw.WriteLine("====================[" + DateTime.Now.ToShortTimeString() + " " + DateTime.Now.ToShortDateString() + "]====================");
        sw.WriteLine(str);
        sw.WriteLine("");
        sw.WriteLine("");
        sw.Close();
        sw.Dispose();
    }

    private static void ErrorToKingdomLog(Exception e)
    {

        AppendToLocalErrorLog("Problem during save" + Environment.NewLine + e.Message + Environment.NewLine + e.StackTrace);
        KingdomLog.TryLog("saveerror", "There was a problem saving the level. Log located at " + GetErrorLog(), KingdomLog.LogStatus.Warning);
    }

    public static void Save(string pathOverride = "")
    {
        Directory.CreateDirectory(GetSaveDir());

        Guid guid = Guid.NewGuid();

        // Without an override, each save goes into a new folder named by a fresh GUID, so saves
        // never overwrite each other.
        string path = pathOverride != "" ? pathOverride : GetSaveDir() + "/" + guid;

        Directory.CreateDirectory(path);

        BinaryFormatter bf = new BinaryFormatter();
        Stream stream = null;
        try
        {
            stream = new FileStream(path + "/world", FileMode.Create, FileAccess.Write);
            bf.Serialize(stream, new LoadSaveContainer().Pack(null));
        }
        catch (Exception e)
        {
            // A failed world write is only logged; the summary and screenshot are still written
            // afterwards.
            ErrorToKingdomLog(e);
        }
        finally
        {
            if (stream != null)
            {
                stream.Close();
                stream.Dispose();
            }
        }

        SaveWorldSummaryData(path);
        try
        {
            World.inst.TakeScreenshot(path + "/cover");
        }
        catch (Exception ce)
        {
            // Screenshot failures go only to the Unity console, not to the error log.
            Debug.LogError(ce.Message);
        }
    }

    [Serializable]
    public class WorldSummaryData
    {
        public ResourceAmount Resources;
        public int Population;
        public DateTime Date;
        public string CityName;
        public int Year;
    }

    public static void SaveWorldSummaryData(string path)
    {
        WorldSummaryData Summary = new WorldSummaryData();
        Summary.CityName = TownNameUI.inst.townName;
        Summary.Date = DateTime.UtcNow;
        Summary.Population = Player.inst.TotalWorkers();
        Summary.Resources = Player.inst.Resources;
        Summary.Year = Player.inst.CurrYear;

        BinaryFormatter bf = new BinaryFormatter();
        Stream stream = null;
        try
        {
            stream = new FileStream(path + "/summary", FileMode.Create, FileAccess.Write);
            bf.Serialize(stream, Summary);
        }
        catch (Exception e)
        {
            ErrorToKingdomLog(e);
        }
        finally
        {
            if (stream != null)
            {
                stream.Close();
                stream.Dispose();
            }
        }
    }

    /// <summary>
    /// Always returns an object: a missing file or a failed read yields a placeholder whose
    /// CityName is the error text and whose other fields are defaults.
    /// </summary>
    public static WorldSummaryData LoadWorldSummaryData(string path)
    {
        WorldSummaryData data = null;

        if (File.Exists(path + "/summary"))
        {
            BinaryFormatter bf = new BinaryFormatter();
            Stream stream = null;
            try
            {
                stream = new FileStream(path + "/summary", FileMode.Open, FileAccess.Read, FileShare.Read);
                data = bf.Deserialize(stream) as WorldSummaryData;
            }
            catch (Exception ce)
            {
                ErrorToKingdomLog(ce);
            }
            finally
            {
                if (stream != null)
                {
                    stream.Close();
                    stream.Dispose();
                }
            }
        }

        // In case of this error:
        if (data == null)
        {
            data = new WorldSummaryData();
            data.CityName = "Problem loading city stats";
        }

        return data;
    }

    // Load the last saved level
    public static void Load(string guid = "")
    {
        Loading = true;
        try
        {
            string[] saves = GetSavePaths();
            if (saves.Length > 0)
            {
                DateTime bestdate = DateTime.MinValue;
                string bestsave = "";

                foreach (string saveentry in saves)
                {
                    Debug.Log(saveentry);
                    // The substring starts at the last '/', so saveid keeps that slash. A match
                    // loads that save and returns at once, skipping the remaining entries.
                    string saveid = saveentry.Substring(saveentry.LastIndexOf("/", StringComparison.Ordinal));
                    if (saveid == guid)
                    {
                        LoadAtPath(saveentry + "/world");
                        return;
                    }

                    // When nothing matches, the folder with the latest last-write time is kept as
                    // the fallback.
                    DateTime cdate = Directory.GetLastWriteTime(saveentry);
                    if (cdate > bestdate)
                    {
                        bestdate = cdate;
                        bestsave = saveentry;
                    }
                }

                // If no save matched the id, the newest save is loaded. An empty save folder loads
                // nothing.
                LoadAtPath(bestsave + "/world");
            }
        }
        finally
        {
            Loading = false;
        }

        // Skipped on the early return for a matching id, because that return leaves the method
        // first.
        GC.Collect();
    }

    public static void Delete(string path)
    {
        Directory.Delete(path, true);
    }

    public static string[] GetSavePaths()
    {
        if (!Directory.Exists(GetSaveDir()))
            Directory.CreateDirectory(GetSaveDir());
        // Creating the folder first means a first run returns an empty array instead of throwing.
        return Directory.GetDirectories(GetSaveDir());
    }

    private static void LoadAtPath(string path)
    {
        // A save folder with no world file is ignored silently.
        if (!File.Exists(path))
        {
            return;
        }

        BinaryFormatter bf = new BinaryFormatter();
        // The stream is opened before the try, so an error while opening it is not logged here and
        // propagates to the caller.
        Stream stream = new FileStream(path, FileMode.Open);
        try
        {
            LoadSaveContainer Container = (LoadSaveContainer)bf.Deserialize(stream);
            Container.Unpack(null);
        }
        catch (Exception e)
        {
            AppendToLocalErrorLog("Problem during level load" + Environment.NewLine + e.Message + Environment.NewLine + e.StackTrace);
            KingdomLog.TryLog("loaderror", "There was a problem loading the level. Log located at " + GetErrorLog(), KingdomLog.LogStatus.Warning);
        }
        finally
        {
            if (stream != null)
            {
                stream.Close();
                stream.Dispose();
            }
        }

    }
}
