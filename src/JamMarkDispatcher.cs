using UnityEngine;
using System.IO;
using System;

// =========================
// This class encapsulates the entire camera capture -> axis extraction -> playlist scan
// process. It then calls other classes with the components to move onto the next part of
// the task.
//
// --- JamMarkDispatcher
//		- JamMarkAxesExtractor - gets edges and row values of table
//		- JamMarkInterpreter	- gets marker values from amount of pixels in 'True' positions and returns playlist


public class JamMarkDispatcher
{
	/// <summary>
	/// Single shared dispatcher; the constructor is private so every scan goes through this one
	/// instance.
	/// </summary>
	public static JamMarkDispatcher instance
	{
		get
		{
			return sInstance;
		}
	}
	
	private JamMarkDispatcher()
	{
		
	}
	
	
	/// <summary>
	/// Accepts a frame only when more than 2,500,000 ticks (0.25 s) have passed since the last
	/// accepted one; other frames are dropped, not queued. texture is not used.
	/// </summary>
	public void startAnalysis(byte[,] rawData, PlaylistsDataHolder.eBottleType bottleType, Texture2D texture, GameObject targetQuad)
	{
		long timeDiff = DateTime.Now.Ticks - mLatestTimeStamp;
		
		if (timeDiff > 2500000)
		{
			mRawData = rawData;
			mLatestTimeStamp = DateTime.Now.Ticks;
			mAxesExtractor.startAnalysis(mRawData, mLatestTimeStamp, postAxesExtraction, bottleType, targetQuad);
		}
	}
	
	/// <summary>
	/// A result carrying an older timestamp is dropped, because mRawData now belongs to a newer
	/// frame.
	/// </summary>
	private void postAxesExtraction(long timeStamp, Vector2 distortedRectOrigin, Vector2 distortedRectXAxisEnd, Vector2 distortedRectYAxisEnd, PlaylistsDataHolder.eBottleType bottleType, GameObject targetQuad)
	{
		// Check we're analysing the latest timestamp
		if (timeStamp == mLatestTimeStamp)
		{
			// Update pixel radial factor values
			mDataHolder.setData(mRawData, distortedRectOrigin, distortedRectXAxisEnd, distortedRectYAxisEnd, bottleType);
			
			// Start marker interpretion with updated pixel/distance ratios
			mInterpreter.startAnalysis(mDataHolder, mLatestTimeStamp, postMarkInterpretion, bottleType, targetQuad);
		}
	}
	
	
	///  ---------------------------------------- Post Marker Interpretation & PlayList detect ------------------------------
	private void postMarkInterpretion(long timeStamp, int playListID, GameObject targetQuad)
	{
		string playListName = string.Empty;
		
		// Checks for time difference since the last detected playlist
		if (timeStamp == mLatestTimeStamp && playListID > 0 && (timeStamp - prevPlaylistTimeStamp) > playlistScanTimeThreshold)
		{
			// Only accept the playlist if it is the same as the one detected
			// previously, because we aren't sure of the accuracy of the marker.
			if (playListID == prevPlaylistID)
			{
				// Load data for the playlist.
				PlaylistsDataHolder.PlaylistData playListData = PlaylistsDataHolder.instance.getPlaylistData(playListID);
					
				// An ID with no playlist entry leaves the pending ID in place, so the next
				// matching scan tries again.
				if (playListData.playListID > 0)
				{	
					// Resetting playlist IDs makes also sure the song does not repeat immediately
					prevPlaylistID = 0;
					prevPlaylistTimeStamp = 0;
					
					// If the playlist data is valid, report the detected playlist
					playListName = playListData.name;
					if(playListName.Length > 0)
					{
						CLVuforiaManager.instance.postPlayListDetection(playListID, targetQuad);
					}
				}
			}
			else
			{
				// A first read or a different read becomes the candidate and restarts the timing
				// from this scan.
				prevPlaylistID = playListID;
				prevPlaylistTimeStamp = timeStamp;
			}
		}
	}
	
	//------------------------UTIL FUNCTIONS FOR DEBUGGING VALUES ON PC---------------------------------------
	
	
	public void showRectanglesOnTestFile()
	{
		mRawData = loadDebugImage("equalizerTestImage");
		mLatestTimeStamp = DateTime.Now.Ticks;
	}
	
	
	private void postAxesExtraction_debug(long timeStamp, Vector2 distortedRectOrigin, Vector2 distortedRectXAxisEnd, Vector2 distortedRectYAxisEnd, PlaylistsDataHolder.eBottleType bottleType)
	{
		if(timeStamp == mLatestTimeStamp)
		{
		}
	}
	
	/// <summary>
	/// Writes the resource to persistent storage as PNG and reloads it, then turns each pixel into
	/// a 0..255 grayscale byte indexed [x, y], the same layout the camera path uses.
	/// </summary>
	private byte[,] loadDebugImage(string imageName)
	{
		Texture2D sourceTex = (Resources.Load(imageName) as Texture2D);
		string destination = Application.persistentDataPath+"/" + imageName;
		
		
		File.WriteAllBytes (destination, sourceTex.EncodeToPNG() );
		debugTexture =  new Texture2D(sourceTex.width, sourceTex.height);
		debugTexture.LoadImage(File.ReadAllBytes(destination), false);
		
		byte[,] res = new byte[debugTexture.width, debugTexture.height];
		
		for (int x = 0; x < debugTexture.width; x++)
		{
			for (int y = 0; y < debugTexture.height; y++)
			{
				res[x, y] = (byte)(255f*debugTexture.GetPixel(x, y).grayscale);
			}
		}
		
		return res;
	}
	
	private void postMarkInterpretion_debug(long timeStamp, int playListID)
	{
	}
	
	static JamMarkDispatcher sInstance = new JamMarkDispatcher();
	
	// Threshold for how long to wait before scanning for another playlist after the last one
	long playlistScanTimeThreshold = 5000000;

	JamMarkAxesExtractor mAxesExtractor = new JamMarkAxesExtractor();
	JamMarkDataHolder mDataHolder = new JamMarkDataHolder();
	JamMarkInterpreter mInterpreter = new JamMarkInterpreter();
	
	byte[,] mRawData;
	long mLatestTimeStamp;
	int prevPlaylistID;
	long prevPlaylistTimeStamp;
	
	
	// -- DEBUG TEXTURES
	public Texture2D debugTexture;
}
