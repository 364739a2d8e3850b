using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Sdcb.SimdCodecs.Gif;
using UnityEngine;

/// <summary>
/// Records frames into an animated GIF at GifPath. Frames are gathered while the GIF is open;
/// CloseGif encodes them on a worker thread, and AddingFrames and FramesRemaining report that work
/// until the file is written.
/// </summary>
public class TimelapseGif : MonoBehaviour
{
    public string fileName = "timelapse.gif";

    int width, height;
    int delay = 100;
    bool open;
    List<byte[]> frames = new List<byte[]>();
    Task encoding;
    int encodingCount;

    public string GifPath
    {
        get { return Path.Combine(Application.persistentDataPath, fileName); }
    }

    public bool AddingFrames
    {
        get { return encoding != null && !encoding.IsCompleted; }
    }

    public int FramesRemaining
    {
        get { return AddingFrames ? encodingCount : 0; }
    }

    /// <summary>
    /// Delay is the time each frame shows, in milliseconds. A GIF still open is closed first.
    /// </summary>
    public void OpenGif(int width, int height, int delay)
    {
        CloseGif();
        this.width = width;
        this.height = height;
        this.delay = delay;
        open = true;
    }

    /// <summary>
    /// Frames are RGB, 3 bytes a pixel, rows from the top. Without an open GIF, one is opened at
    /// the frame's size.
    /// </summary>
    public void AddFrame(ImageData data)
    {
        if (!open)
            OpenGif(data.width, data.height, delay);
        if (data.width != width || data.height != height)
        {
            Debug.LogWarning("GIF frame of " + data.width + "x" + data.height + " skipped; the GIF is " + width + "x" + height);
            return;
        }
        frames.Add(data.pixelData);
    }

    /// <summary>
    /// Does nothing when no GIF is open; a GIF with no frames leaves the last file as it was.
    /// </summary>
    public void CloseGif()
    {
        if (!open)
            return;
        open = false;
        if (frames.Count == 0)
            return;

        var gifFrames = new List<GifAnimationFrame>();
        foreach (var pixels in frames)
            gifFrames.Add(new GifAnimationFrame(pixels, TimeSpan.FromMilliseconds(delay)));
        frames = new List<byte[]>();
        int w = width, h = height;
        string path = GifPath;
        if (encoding != null)
            encoding.Wait();
        encodingCount = gifFrames.Count;
        encoding = Task.Run(() => File.WriteAllBytes(path, GifEncoder.EncodeAnimation(gifFrames, w, h, 3, new GifEncodeOptions { LoopCount = 0 })));
    }

    /// <summary>
    /// Size of the GIF file in bytes, once any encoding under way has finished.
    /// </summary>
    public long GifSize()
    {
        if (encoding != null)
            encoding.Wait();
        return File.Exists(GifPath) ? new FileInfo(GifPath).Length : 0;
    }
}
