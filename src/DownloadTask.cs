using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Vuforia;

/// <summary>
/// Class used to manage downloading data from
/// the web server database.
///
/// Usage:
/// - Always Init(...) before calling StartDownload()
/// </summary>
public class DownloadTask : MonoBehaviour
{
    private const string DATABASE_URL = @"http://www.downloads.example/data/";

    public Action<DownloadTask> onDownloadComplete;

    public string filename;
    private byte[] bytes;

    /// <summary>
    /// Null before completion and after a failed download.
    /// </summary>
    public byte[] getBytes()
    {
        return bytes;
    }

    /// <summary>
    /// Initializes a DownloadTask object
    /// </summary>
    public DownloadTask Init(string filename, Action<DownloadTask> callback)
    {
        this.filename = filename;
        onDownloadComplete = callback;

        return this;
    }

    /// <summary>
    /// Starts the download process
    /// </summary>
    public void StartDownload()
    {
        // download the files
        StartCoroutine(DownloadAllFiles(filename));
    }

    /// <summary>
    /// Downloads data from the web server database.
    /// </summary>
    private IEnumerator DownloadAllFiles(string where)
    {
        // The filename is appended as given, so "a.dat" is fetched from the data folder as
        // "data/a.dat".
        WWW www = new WWW(DATABASE_URL + where);
        // Polls once per frame until the request finishes.
        while (!www.isDone)
        {
            yield return null;
        }

        // A failed download hands on no bytes, so the callback can tell it from a file.
        this.bytes = string.IsNullOrEmpty(www.error) ? www.bytes : null;
        www.Dispose();
        // The callback is called without a null check, so Init must supply one before
        // StartDownload.
        onDownloadComplete(this);

        yield return null;
    }

}
