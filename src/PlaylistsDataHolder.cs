/*
 * Builds an in-memory catalog of playlists from comma-separated rows. It loads first from the
 * bundled Playlists_Data text asset, then from a download that only refreshes artist text. Awake
 * registers the component as the static instance and loads. Loading fills playlistDictionary,
 * keyed by a sequential internal ID, and categoryDictionary, keyed by category name, then starts
 * the download coroutine. Each playlist keeps bottle types and equalizer IDs as two parallel lists
 * appended in pairs, and lookups by equalizer ID scan playlists in ascending internal-ID order and
 * take the first match.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PlaylistsDataHolder : MonoBehaviour
{
	private static PlaylistsDataHolder 			sInstance;

	private SortedDictionary<int, PlaylistData> playlistDictionary = new SortedDictionary<int, PlaylistData>();
	private SortedDictionary<String, CategoryData>		categoryDictionary = new SortedDictionary<string, CategoryData>();
	/// <summary>
	/// Static and incremented before use, so internal IDs start at 1; loadPlaylistsFromFile resets
	/// it to 0.
	/// </summary>
	private static int							playlistIDCounter;

	public static PlaylistsDataHolder			instance { get { return sInstance; }}


	public static String NoCategoryName  = "no category set";
	public static String RecentlyUnlockedNameEN  = "Recently Unlocked";
	public static String RecentlyUnlockedNameFR  = "Récemment Révélées";


	public struct PlaylistData
	{
		public int 					playListID;
		public List<eBottleType> 	typeArray;
		public String 				name;
		public String 				urlAddress;
		public String 				artists;
		public List<int>			equalizerIDs;


		/// <summary>
		/// typeArray and equalizerIDs are appended together, so the index of equalizerID in one
		/// list gives its bottle type in the other. An ID not in the list gives index -1, and the
		/// indexer then throws.
		/// </summary>
		public eBottleType bottleType(int equalizerID)
		{
			return (typeArray[equalizerIDs.IndexOf(equalizerID)]);
		}
	}

	public struct CategoryData
	{
		public Boolean 		isEnglish;
		public List<int>	playlistIDs;
	}


	public enum eBottleType
	{
		none = 0,
		redCokeEN = 1,
		lifeCokeEN,
		zeroCokeEN,
		zeroCokeFR,
		dietCokeEN,
		dietCokeFR,
		sprite,
		macBox,
		coaster,
		landmarkCup,
		landmarkCupDiet,
		recipe,
		card,
		cinemaGuzzoCard,
		carrier,
		fountainCup,
		cherryCoke,
		vanillaCoke,
		redCokeFR,
		lifeCokeFR
	}

	// mapping of column name to column index
	// just used internally to determine ignored columns due to additions
	private enum eColumnMapping
	{
		/// <summary>
		/// A row holds language, name, category, bottle type, equalizer ID, URL and artists at
		/// indexes 0 to 6. The largest value here sets how many cells a row needs (see
		/// maxIndexesPresent).
		/// </summary>
		idColumnIndex			= 4,

		bottleTypeColumnIndex	= 3,
		languageColumnIndex		= 0,
		nameColumnIndex			= 1,
		urlColumnIndex			= 5,
        categoryColumnIndex     = 2,
		artistColumnIndex		= 6,
	}


	void Awake()
	{
		// A second holder destroys the earlier component and takes its place, so instance refers
		// to the holder that awoke last.
		if (sInstance != null && sInstance != this)
		{
			Destroy(sInstance);
		}

		sInstance = this;

		loadPlaylistsFromFile();
	}




	////////////////////////////////
	// method for getting playlist data
	public PlaylistData getPlaylistData(int equalizerID) {
		// On a miss the caller gets playListID -1 and an empty equalizerIDs list, while typeArray,
		// name and URL keep their defaults.
		PlaylistData ret	  	= new PlaylistData();
		ret.equalizerIDs		= new List<int>();
		ret.playListID			= -1;


		// If two playlists held the same equalizer ID, the one with the lower internal ID would be
		// returned.
		foreach (KeyValuePair<int, PlaylistData> kvp in playlistDictionary)
		{
			PlaylistData data = kvp.Value;
			if (data.equalizerIDs.Contains(equalizerID))
			{
				ret = data;
				break;
			}
		}

		return(ret);
	}


	public PlaylistData getPlaylistDataFromInternalID(int playlistID)
	{
		PlaylistData ret;
		if (playlistDictionary.ContainsKey(playlistID))
		{
			ret = playlistDictionary[playlistID];
		}
		else
		{
			Debug.Log("invalid playlist id: " + playlistID.ToString());
			// Same -1 sentinel as getPlaylistData, so callers can test playListID after either
			// lookup.
			ret = new PlaylistData();
			ret.playListID = -1;
		}

		return (ret);
	}

	////////////////////////////////
	// internal functions
	private PlaylistData createPlaylistData(string[] playlistValues, Boolean useArtists)
	{
		// Rows sharing a URL belong to one playlist, so this row's bottle type and equalizer ID
		// are appended to the existing playlist's lists. data is a struct copy, but its lists are
		// the same objects held in the dictionary, so the stored playlist changes too. The
		// existing playListID is returned, which the loader detects with ContainsKey. This branch
		// indexes cells without checking row length, so callers must pass at least
		// maxIndexesPresent()+1 values.
		foreach (KeyValuePair<int, PlaylistData> kvp in playlistDictionary)
		{
			PlaylistData data = kvp.Value;
			if (String.Equals(data.urlAddress, playlistValues[(int)eColumnMapping.urlColumnIndex]))
			{
				eBottleType bottleType	= getBottleTypeFromNameAndLanguage(playlistValues[(int)eColumnMapping.bottleTypeColumnIndex], playlistValues[(int)eColumnMapping.languageColumnIndex]);
				int equalizerId			= 0;

				// Unknown bottle names and non-numeric IDs add nothing, which keeps both lists the
				// same length.
				if (bottleType != eBottleType.none)
				{
					if (int.TryParse(playlistValues[(int)eColumnMapping.idColumnIndex], out equalizerId))
					{
						data.typeArray.Add(bottleType);
						data.equalizerIDs.Add(equalizerId);
					}
				}

				return(data);
			}
		}

		PlaylistData ret	= new PlaylistData();
		ret.equalizerIDs	= new List<int>();
		ret.typeArray		= new List<eBottleType>();
		// Each row with a new URL takes the next ID, even if it ends up with no bottle or name.
		playlistIDCounter	++;
		ret.playListID		= playlistIDCounter;

		// make sure we can parse the ID field properly
		if (playlistValues.GetLength(0) > maxIndexesPresent())
		{
			eBottleType bottleType = getBottleTypeFromNameAndLanguage(playlistValues[(int)eColumnMapping.bottleTypeColumnIndex], playlistValues[(int)eColumnMapping.languageColumnIndex]);
			if (bottleType != eBottleType.none)
			{
				int equalizerId;
				if (int.TryParse(playlistValues[(int)eColumnMapping.idColumnIndex], out equalizerId))
				{
					ret.typeArray.Add(bottleType);
					ret.equalizerIDs.Add(equalizerId);
				}

				ret.name       = playlistValues[(int)eColumnMapping.nameColumnIndex];
				ret.urlAddress = playlistValues[(int)eColumnMapping.urlColumnIndex];

				// set_artist
				String artists					= String.Empty;
				// The local load passes false, so artists stay empty until updatePlaylistsFromURL
				// fills them from downloaded rows.
				if (useArtists)
				{
					artists						= playlistValues[(int)eColumnMapping.artistColumnIndex];
					// Decodes HTML entities. "&amp;" goes last so a literal "&amp;quot;" turns
					// into "&quot;", not a quote mark. Semicolons become commas because commas
					// already split the columns.
					artists						= artists.Replace("&quot;", "\"");
					artists						= artists.Replace("&#039;", "'");
					artists						= artists.Replace("&amp;", "&");
					artists						= artists.Replace(";", ",");
				}
				ret.artists						= artists;
			}
		}

		return(ret);
	}

	private eBottleType getBottleTypeFromNameAndLanguage(string bottleTypeAsString, string language)
	{
		// Only the exact string "EN" counts as English. "FR", an empty cell or any other value
		// selects the FR variant for the four names that have language variants.
		Boolean isEnglish		= language == "EN";
		eBottleType bottleType	= eBottleType.none;
		if (bottleTypeAsString == "Coke Red")
		{
			if (isEnglish)
				bottleType = eBottleType.redCokeEN;
			else
				bottleType = eBottleType.redCokeFR;
		}
		else if (bottleTypeAsString == "Coke Life")
		{
			if (isEnglish)
				bottleType = eBottleType.lifeCokeEN;
			else
				bottleType = eBottleType.lifeCokeFR;
		}
		else if (bottleTypeAsString == "Coke Zero")
		{
			if (isEnglish)
				bottleType = eBottleType.zeroCokeEN;
			else
				bottleType = eBottleType.zeroCokeFR;
		}
		else if (bottleTypeAsString == "Diet Coke")
		{
			if (isEnglish)
				bottleType = eBottleType.dietCokeEN;
			else
				bottleType = eBottleType.dietCokeFR;
		}
		else if (bottleTypeAsString == "Sprite")
		{
			bottleType = eBottleType.sprite;
		}
		else if (bottleTypeAsString == "Coaster")
		{
			bottleType = eBottleType.coaster;
		}
		else if (bottleTypeAsString == "Recipe")
		{
			bottleType = eBottleType.recipe;
		}
		else if (bottleTypeAsString == "Card")
		{
			bottleType = eBottleType.card;
		}
		else if (bottleTypeAsString == "Carrier")
		{
			bottleType = eBottleType.carrier;
		}
		else if (bottleTypeAsString == "Fountain Cup")
		{
			bottleType = eBottleType.fountainCup;
		}
		else if (bottleTypeAsString == "Landmark Cup")
		{
			bottleType = eBottleType.landmarkCup;
		}
		else if (bottleTypeAsString == "Landmark Cup Diet")
		{
			bottleType = eBottleType.landmarkCupDiet;
		}
		else if (bottleTypeAsString == "Cinema Guzzo Card")
		{
			bottleType = eBottleType.cinemaGuzzoCard;
		}
		else if (bottleTypeAsString == "Cherry Coke")
		{
			bottleType = eBottleType.cherryCoke;
		}
		else if (bottleTypeAsString == "Vanilla Coke")
		{
			bottleType = eBottleType.vanillaCoke;
		}

		// Matching is exact and case-sensitive, so any other string, including one with stray
		// spaces, gives none, and no string yields macBox.
		return(bottleType);
	}

	/// <summary>
	/// Both language variants share one display name, and so do landmarkCup and landmarkCupDiet.
	/// Several returned names differ from the strings getBottleTypeFromNameAndLanguage accepts, so
	/// this is not its inverse.
	/// </summary>
	public String convertBottleTypeToActualName(eBottleType bottleType)
	{
		String ret;
		if (bottleType == eBottleType.redCokeEN)
		{
			ret = "Coke Red";
		}
		else if (bottleType == eBottleType.redCokeFR)
		{
			ret = "Coke Red";
		}
		else if (bottleType == eBottleType.sprite)
		{
			ret = "Sprite";
		}
		else if (bottleType == eBottleType.dietCokeEN)
		{
			ret = "Diet Coke";
		}
		else if (bottleType == eBottleType.dietCokeFR)
		{
			ret = "Diet Coke";
		}
		else if (bottleType == eBottleType.zeroCokeEN)
		{
			ret = "Coke Zero";
		}
		else if (bottleType == eBottleType.zeroCokeFR)
		{
			ret = "Coke Zero";
		}
		else if (bottleType == eBottleType.lifeCokeEN)
		{
			ret = "Coke Life";
		}
		else if (bottleType == eBottleType.lifeCokeFR)
		{
			ret = "Coke Life";
		}
		else if (bottleType == eBottleType.landmarkCup)
		{
			ret = "Landmark Cup";
		}
		else if (bottleType == eBottleType.landmarkCupDiet)
		{
			ret = "Landmark Cup";
		}
		else if (bottleType == eBottleType.card)
		{
			ret = "A&W Card";
		}
		else if (bottleType == eBottleType.recipe)
		{
			ret = "Loblaw's Tear Pad";
		}
		else if (bottleType == eBottleType.coaster)
		{
			ret = "FSOP Coaster";
		}
		else if (bottleType == eBottleType.carrier)
		{
			ret = "Domino's Carrier";
		}
		else if (bottleType == eBottleType.fountainCup)
		{
			ret = "FSOP Cup";
		} 
		else if (bottleType == eBottleType.cinemaGuzzoCard)
		{
			ret = "Cinema Guzzo Card";
		}
		else if (bottleType == eBottleType.cherryCoke)
		{
			ret = "Cherry Coke";
		}
		else if (bottleType == eBottleType.vanillaCoke)
		{
			ret = "Vanilla Coke";
		}
		else
		{
			ret = "none";
		}

		return ret;
	}




	/// <summary>
	/// Returns equalizer IDs, not internal IDs. They come flattened in ascending internal-ID order,
	/// then in row order within each playlist.
	/// </summary>
	public List<int> getAllPlaylistIDs()
    {
		List<int> ret = new List<int>();
		foreach (KeyValuePair<int, PlaylistData> kvp in playlistDictionary)
		{
			ret.AddRange(kvp.Value.equalizerIDs);
		}

		return(ret);
    }


	public int getInternalID(int equalizerID)
	{
		foreach (KeyValuePair<int, PlaylistData> kvp in playlistDictionary)
		{
			if (kvp.Value.equalizerIDs.Contains(equalizerID))
			{
				PlaylistData data = kvp.Value;
				return data.playListID;
			}
		}

		return(-1);
	}

	public List<int> getEqualizerIDs(int internalID)
	{
		// Returns a copy, so callers can't change the stored list; an unknown internalID throws
		// KeyNotFoundException from the indexer.
		return(new List<int>(playlistDictionary[internalID].equalizerIDs));
	}

	public SortedDictionary<String, CategoryData> getCategories(Boolean isEnglish)
	{
		// The returned dictionary is new, but each CategoryData still shares its playlistIDs list
		// with the stored entry.
		SortedDictionary<String, CategoryData> ret = new SortedDictionary<string, CategoryData>();
		foreach (String name in categoryDictionary.Keys)
		{
			CategoryData categoryData = categoryDictionary[name];
			if (categoryData.isEnglish == isEnglish)
			{
				ret.Add(name, categoryData);
			}
		}

		return (ret);
	}

	private void loadPlaylistsFromFile()
	{
		// Everything is rebuilt, so internal IDs restart at 1 on every load.
		playlistIDCounter = 0;

		playlistDictionary.Clear();
		categoryDictionary.Clear();

		int maxColumnIndex = maxIndexesPresent();

		// load local data here
		TextAsset localPlaylistFile	= Resources.Load("Playlists_Data") as TextAsset;
		String fullData				= localPlaylistFile.text;

		// Trimming each line after splitting on '\n' also drops a trailing '\r'. Cells are then
		// split on every comma.
		string[] lines				= fullData.Split("\n"[0]);
		for (int i=0; i<lines.GetLength(0); i++)
		{
			string[] playlistValues = lines[i].Trim().Split(","[0]);
			int equalizerId;
			// Rows with fewer than 7 cells, or with a non-numeric ID cell such as a header row,
			// are ignored.
			if (playlistValues.GetLength(0) > maxColumnIndex && int.TryParse(playlistValues[(int)eColumnMapping.idColumnIndex], out equalizerId))
			{
				PlaylistData playlist = createPlaylistData(playlistValues, false);

				// if the number of sets is greater than one, do not allow it to be added, due to no delineation existing between songs
				// A row merged into an existing playlist is skipped too when its bottle name is
				// unknown and it added no pair.
				if (playlist.equalizerIDs.Count > 1 || playlistDictionary.ContainsKey(playlist.playListID))
				{
					continue;
				}

				playlistDictionary.Add(playlist.playListID, playlist);

				String categoryName = playlistValues[(int)eColumnMapping.categoryColumnIndex];
				// An empty category cell files the playlist under NoCategoryName.
				if (categoryName.Length < 1)
				{
					categoryName = NoCategoryName;
				}

				if (categoryDictionary.ContainsKey(categoryName))
				{
					// CategoryData is a struct, but playlistIDs is a shared list, so adding
					// through this copy updates the stored entry without writing the struct back.
					CategoryData categoryData = categoryDictionary[categoryName];
					List<int>    playlists = categoryData.playlistIDs;
					playlists.Add(playlist.playListID);
				}
				else
				{
					CategoryData categoryData = new CategoryData();
					List<int>    playlists = new List<int>();
					playlists.Add(playlist.playListID);
					categoryData.playlistIDs = playlists;
					// A category's language is fixed by its first row, and later rows don't change
					// it. Any value other than "FR" counts as English here, unlike
					// getBottleTypeFromNameAndLanguage, which needs exactly "EN".
					categoryData.isEnglish = playlistValues[0] != "FR";

					categoryDictionary.Add(categoryName, categoryData);
				}
			}
		}

		// Started by name, so renaming updatePlaylistsFromURL breaks this call without a compile
		// error. It runs after the local load so that remote rows have playlists to match.
		StartCoroutine("updatePlaylistsFromURL");
	}

	IEnumerator updatePlaylistsFromURL()
	{
		WWW www = new WWW("http://www.playlists.example/data/Playlists_Data.csv");
		yield return www;

		string[] lines;
		// On a download error no rows are processed, and the local data stays as loaded.
		if (String.IsNullOrEmpty(www.error))
		{
			lines = www.text.Split("\n"[0]);
		}
		else
		{
			Debug.Log(www.error);
			lines = new string[0];
		}
		www.Dispose();

		int maxColumnIndex = maxIndexesPresent();

		for (int i=0; i<lines.GetLength(0); i++)
		{
			string[] playlistValues = lines[i].Trim().Split(","[0]);
			int equalizerId;
			if (playlistValues.GetLength(0) > maxColumnIndex && int.TryParse(playlistValues[(int)eColumnMapping.idColumnIndex], out equalizerId))
			{
				// Remote rows only update playlists that already hold the row's equalizer ID. New
				// rows are not added, and only artists change.
				foreach (KeyValuePair<int, PlaylistData> kvp in playlistDictionary)
				{
					PlaylistData data = kvp.Value;
					if (data.equalizerIDs.Contains(equalizerId))
					{
						// Decoded the same way as createPlaylistData does when useArtists is true.
						String artists					= playlistValues[(int)eColumnMapping.artistColumnIndex];
						artists							= artists.Replace("&quot;", "\"");
						artists							= artists.Replace("&#039;", "'");
						artists							= artists.Replace("&amp;", "&");
						artists							= artists.Replace(";", ",");
						data.artists					= artists;

						// data is a copy of the struct, so the new artists only take effect once
						// written back under the same key. The break ends the loop right after
						// that write, so only the first matching playlist is updated.
						playlistDictionary[kvp.Key]		= data;
						break;
					}
				}
			}
		}

		yield return null;
	}

	/// <summary>
	/// Largest value in eColumnMapping, which is 6 with the values above. A higher index added
	/// there raises the minimum row width for both loaders and createPlaylistData.
	/// </summary>
	int maxIndexesPresent()
	{
		int ret = -1;
		foreach (eColumnMapping val in Enum.GetValues(typeof(eColumnMapping)))
		{
			ret = Math.Max(ret, (int)val);
		}

		return ret;
	}
}
