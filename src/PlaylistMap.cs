/*
 * Serializable wrapper holding one playlistObject, so Unity can store it.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Firebase;
using Firebase.Analytics;

[System.Serializable]
public class PlaylistMap
{
    public SpotifyPlaylist playlistObject;
}
