/*
 * Builds and runs a scrolling menu of playlist categories. Each category is a header button with a
 * dropdown of playlist rows, and the menu is built in an English set and a French set. Start picks
 * the set to use and hooks OnBottleIdentified to playlist detection. GenerateAllPlaylistCategories
 * builds both sets once, and SetEnglish or SetFrench then switches the view and refreshes its
 * layout and unlock state. Each category's CategoryContainer holds its button, dropdown, rest
 * positions and row lists, which SetUnlockedPlaylists, ResetCategories and the Dropdown coroutine
 * all read. Clicking a header animates its dropdown; clicking a row either plays an unlocked
 * playlist or sends the user to the scan screen.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Every method that assigns categoriesList also assigns categoryAdjustTransform from the same
/// language, so the containers and the header holder they are laid out in always belong to one set.
/// </summary>
public class PlaylistCategoryController : MonoBehaviour
{

    /// <summary>
    /// Serializable, so Inspector lists of it can be filled. The badge, title and artist lists hold
    /// one entry per row built by AddPlaylistUI, and numberOfPlaylists counts those same rows.
    /// </summary>
    [Serializable]
    public class CategoryContainer
    {
        public RectTransform parentButton;
        public RectTransform dropdownParent;
        /// <summary>
        /// Rest position of the header, stored at build and again at each relayout;
        /// MoveLowerCategoriesUp and ResetCategories move the header back here.
        /// </summary>
        public Vector3 parentButtonDefaultPosition;
        /// <summary>
        /// Closed position of the dropdown. Dropdown opens it by moving down from here and closes
        /// it by moving up from here, and ResetCategories snaps it back here.
        /// </summary>
        public Vector3 dropdownParentDefaultPos;
        public Image activeArrowImage;
        public Transform spriteIcon;
        /// <summary>
        /// Shows unlocked rows over total rows, e.g. "2/5".
        /// </summary>
        public Text playlistNumSongsText;
        public int numberOfPlaylists;
        public List<Image> badgeImageList = new List<Image>();
        public List<Text> playlistTitleTextList = new List<Text>();
        public List<Text> artistTextList = new List<Text>();
        public List<Sprite> unlockedSprites = new List<Sprite>();
        /// <summary>
        /// Holds the category's internal playlist IDs; addRecentlyUnlocked appends to the list in
        /// the first category.
        /// </summary>
        public PlaylistsDataHolder.CategoryData data;
    }

    /// <summary>
    /// Cast to int to index arrowSprites: Open is 0, Closed is 1.
    /// </summary>
    private enum CategoryActive
    {
        Open,
        Closed
    }

    [SerializeField]
    private Sprite[] arrowSprites = new Sprite[2];
    public MenuController menuCont;
    public GameObject categoryPrefab;
    public GameObject playlistPrefab;
    public GameObject loadingLayer;

    public Sprite defaultUnlockedSprite;
    public Sprite defaultLockedSprite;
    public Sprite otherUnlockedSprite;
    public Sprite otherLockedSprite;

    [SerializeField]
    private RectTransform categoryAdjustTransformEnglish;

    [SerializeField]
    private RectTransform categoryAdjustTransformFrench;
    private RectTransform categoryAdjustTransform;

    /// <summary>
    /// Sizes in UI units used by all the layout arithmetic below; they are read into floats there
    /// so that halving keeps fractions.
    /// </summary>
    [SerializeField]
    private int categoryButtonHeight;
    [SerializeField]
    private int playListButtonHeight;
    [SerializeField]
    private int playListButtonWidth;
    [SerializeField]
    private int dropdownParentHeight;

    /// <summary>
    /// GeneratePlaylistCategories clears and refills whichever of these two lists categoriesList
    /// refers to, so these fields hold the built containers.
    /// </summary>
    [SerializeField]
    private List<CategoryContainer> categoriesListEnglish = new List<CategoryContainer>();

    [SerializeField]
    private List<CategoryContainer> categoriesListFrench = new List<CategoryContainer>();
    /// <summary>
    /// An alias for one of the two language lists, not a copy; adding to it or clearing it changes
    /// that language list.
    /// </summary>
    public List<CategoryContainer> categoriesList = new List<CategoryContainer>();

    /// <summary>
    /// Index of the open dropdown in categoriesList, or -1 when all are closed.
    /// </summary>
    private int activeCategory = -1;
    /// <summary>
    /// Dropdown sets this to the dropdown that was open before, so it can close that one first.
    /// </summary>
    private int prevCategory = -1;
    public GameObject englishList;
    public GameObject frenchList;
    public GameObject defaultEnglishPlaylistsElement;
    public GameObject defaultFrenchPlaylistsElement;
    public CanvasGroup playlistCanvasGroup;
    /// <summary>
    /// The most rows the recently unlocked category gets when it is built.
    /// </summary>
    private int maxRecentCount = 3;

    /// <summary>
    /// False while Dropdown is animating; a new Dropdown waits for it to turn true, so header
    /// clicks run one after another instead of overlapping.
    /// </summary>
    private bool lastTransitionDone = true;
    /// <summary>
    /// Makes GenerateAllPlaylistCategories build only once.
    /// </summary>
    private bool categoriesBuilt = false;

    // Use this for initialization
    void Start()
    {
        // Each detected playlist goes to OnBottleIdentified, which adds it to both language sets.
        CLVuforiaManager.Instance.onPlaylistDetected += OnBottleIdentified;

        // French is used when French is enabled or the scan language is forced to French;
        // CheckForGenericPlaylists and ActivateDefaultPlaylistsOnScanTimeout use the same test.
        if (CLVuforiaManager.Instance.frenchEnabled || CLVuforiaManager.Instance.overrideScanLanguage == Language.French)
        {
            categoryAdjustTransform = categoryAdjustTransformFrench;
            categoriesList = categoriesListFrench;
        }
        else
        {
            categoryAdjustTransform = categoryAdjustTransformEnglish;
            categoriesList = categoriesListEnglish;
        }

        // Hidden here; ActivateChosenUnlockedPlaylist shows it while a playlist loads.
        loadingLayer.SetActive(false);
    }

    public void CheckForGenericPlaylists()
    {
        List<int> unlockedPlaylists = SpotifyManager.Instance.getUnlockedPlaylists();

        if (CLVuforiaManager.Instance.frenchEnabled || CLVuforiaManager.Instance.overrideScanLanguage == Language.French)
        {
        }
    }

    /// <summary>
    /// Builds both sets if that hasn't happened yet. ResetCategories runs before the switch, so it
    /// closes the set categoriesList names at that moment (the French set right after a first
    /// build) and scrolls the list that is still active. It then shows the English list, records
    /// the dropdowns' rest positions and refreshes the badges.
    /// </summary>
    public void SetEnglish()
    {
        GenerateAllPlaylistCategories();

        ResetCategories();

        englishList.SetActive(true);
        frenchList.SetActive(false);

        categoriesList = categoriesListEnglish;
        categoryAdjustTransform = categoryAdjustTransformEnglish;

        CheckForGenericPlaylists();

        SetCategoryListInfoPositions();

        SetUnlockedPlaylists();
    }

    /// <summary>
    /// Works like SetEnglish, but for the French set, and also upper-cases every row title.
    /// </summary>
    public void SetFrench()
    {
        GenerateAllPlaylistCategories();

        ResetCategories();

        frenchList.SetActive(true);
        englishList.SetActive(false);

        categoriesList = categoriesListFrench;
        categoryAdjustTransform = categoryAdjustTransformFrench;

        // The titles are upper-cased in place on every switch to French; doing it again changes
        // nothing, because the text is already upper case.
        for (int i = 0; i < categoriesList.Count; i++)
        {
            for (int j = 0; j < categoriesList[i].playlistTitleTextList.Count; j++)
            {
                categoriesList[i].playlistTitleTextList[j].text = categoriesList[i].playlistTitleTextList[j].text.ToUpper();
            }
        }

        CheckForGenericPlaylists();

        SetCategoryListInfoPositions();

        SetUnlockedPlaylists();
    }

    /// <summary>
    /// Records each dropdown's current anchored position as its closed position and shows the
    /// closed arrow. It must run while every dropdown is closed, since Dropdown and ResetCategories
    /// use this position as the closed one.
    /// </summary>
    public void SetCategoryListInfoPositions()
    {

        for (int i = 0; i < categoriesList.Count; i++)
        {
            categoriesList[i].dropdownParentDefaultPos = categoriesList[i].dropdownParent.anchoredPosition;
            categoriesList[i].activeArrowImage.sprite = arrowSprites[(int)CategoryActive.Closed];
        }
    }

    /// <summary>
    /// Builds the English set and then the French set, each with its own list and header holder.
    /// French is left as the current pair until SetEnglish or SetFrench sets it again.
    /// </summary>
    public void GenerateAllPlaylistCategories()
    {
        if (categoriesBuilt)
        {
            return;
        }

        categoriesList = categoriesListEnglish;
        categoryAdjustTransform = categoryAdjustTransformEnglish;

        GeneratePlaylistCategories(true);
        SetCategoryListInfoPositions();
        SetUnlockedPlaylists();

        categoriesList = categoriesListFrench;
        categoryAdjustTransform = categoryAdjustTransformFrench;

        GeneratePlaylistCategories(false);
        SetCategoryListInfoPositions();
        SetUnlockedPlaylists();

        categoriesBuilt = true;
    }

    /// <summary>
    /// Rebuilds one language set under categoryAdjustTransform. Old headers and dropdowns are
    /// removed, then a recently unlocked category is made from the newest unlocks, followed by the
    /// fixed-order categories found in the data. Each category gets a header button, a dropdown
    /// holder with one row per playlist that has data, and a container added to categoriesList.
    /// Finally the holder's height is set to fit the visible headers.
    /// </summary>
    public void GeneratePlaylistCategories(bool isEnglish)
    {
        // Copied to floats so that halves survive, e.g. a height of 75 gives 37.5 instead of 37.
        float dropdownParentHeightTemp = dropdownParentHeight;
        float categoryButtonHeightTemp = categoryButtonHeight;
        float playListButtonHeightTemp = playListButtonHeight;

        SortedDictionary<String, PlaylistsDataHolder.CategoryData> categories = PlaylistsDataHolder.instance.getCategories(isEnglish);
        List<GameObject> toDestroy = new List<GameObject>();

        foreach (Transform child in categoryAdjustTransform)
        {
            toDestroy.Add(child.gameObject);
        }

        RectTransform playlistParent = new RectTransform();

        // Every child is destroyed except the one whose name contains "Playlists -". That one is
        // kept as playlistParent, the holder that every category's dropdown is placed under.
        toDestroy.ForEach(delegate (GameObject child)
        {
            if (!child.name.Contains("Playlists -"))
                Destroy(child);
            else
                playlistParent = (RectTransform)child.transform;
        });

        // This empties the language list that categoriesList refers to, before it is filled again
        // below.
        categoriesList.Clear();
        toDestroy.Clear();

        // Removes the old dropdowns from the kept holder.
        foreach (Transform child in playlistParent)
        {
            toDestroy.Add(child.gameObject);
        }

        toDestroy.ForEach(delegate (GameObject child)
        {
            Destroy(child);
        });

        List<KeyValuePair<String, PlaylistsDataHolder.CategoryData>> categoryArray = new List<KeyValuePair<string, PlaylistsDataHolder.CategoryData>>();

        List<int> unlockedPlaylists = SpotifyManager.Instance.getUnlockedPlaylists();

        // Used below to choose which header gets the highlighted divider.
        bool hasRecentPlaylists = unlockedPlaylists.Count > 0;

        string recentlyUnlockedName = isEnglish ? PlaylistsDataHolder.RecentlyUnlockedNameEN : PlaylistsDataHolder.RecentlyUnlockedNameFR;

        PlaylistsDataHolder.CategoryData recentlyUnlocked;
        recentlyUnlocked = new PlaylistsDataHolder.CategoryData();
        recentlyUnlocked.isEnglish = isEnglish;
        recentlyUnlocked.playlistIDs = new List<int>();
        // Takes up to maxRecentCount IDs from the end of the unlocked list, newest first. For
        // example, unlocked [10, 11, 12, 13] gives the internal IDs of 13, 12 and 11.
        for (int i = 0; i < Mathf.Min(maxRecentCount, unlockedPlaylists.Count); i++)
        {
            int internalID = PlaylistsDataHolder.instance.getInternalID(unlockedPlaylists[unlockedPlaylists.Count - i - 1]);
            recentlyUnlocked.playlistIDs.Add(internalID);
        }
        // Added before the fixed order, so it is built first and takes the top slot.
        categoryArray.Add(new KeyValuePair<string, PlaylistsDataHolder.CategoryData>(recentlyUnlockedName, recentlyUnlocked));
        String[] categoryOrder;
        if (isEnglish)
        {
            categoryOrder = new String[] { "Sun's Out", "Head Over Heels", "Dance Party", "Wild and Free", "Obey Your Thirst", "Playing For Keeps", "Squad Up", "On an Adventure", "Working It Out", "Fully Charged", "O Canada!" };
        }
        else
        {
            categoryOrder = new String[] { "Sous le soleil", "Coup de foudre", "Party de danse", "Se lâcher lousse", "Obéis à ta soif", "Vacances", "Ma brigade", "À l'aventure", "En mode relaxation", "Chargé à bloc", "Vive le Québec!" };
        }
        // Only names in categoryOrder that the data also has get a header, in this order; other
        // data categories get none.
        foreach (String category in categoryOrder)
        {
            PlaylistsDataHolder.CategoryData playlists;
            if (categories.TryGetValue(category, out playlists))
            {
                categoryArray.Add(new KeyValuePair<string, PlaylistsDataHolder.CategoryData>(category, playlists));
            }
        }

        // counter counts visible headers and sets each header's vertical slot. order counts every
        // container added, so it equals that container's index in categoriesList. For example, if
        // the recent category is empty and is followed by A and B, the recent category gets order
        // 0 and is hidden at slot 0, A gets order 1 in slot 0, and B gets order 2 in slot 1.
        int counter = 0;
        int order = 0;
        foreach (KeyValuePair<String, PlaylistsDataHolder.CategoryData> categoryInOrder in categoryArray)
        {
            if (categoryInOrder.Key.Equals(PlaylistsDataHolder.NoCategoryName))
                continue;

            PlaylistsDataHolder.CategoryData playlists = categoryInOrder.Value;
            CategoryContainer category = new CategoryContainer();
            category.data = playlists;

            // Each category's dropdown holder spans the full width and is anchored to the top edge
            // of playlistParent.
            GameObject playlistParentObject = new GameObject(categoryInOrder.Key + " Playlists", typeof(RectTransform));
            RectTransform playlistParentTemp = (RectTransform)playlistParentObject.transform;
            playlistParentTemp.sizeDelta = new Vector2(playlistParent.sizeDelta.x, playlistParent.sizeDelta.y);
            playlistParentTemp.anchorMin = new Vector2(0, 1);
            playlistParentTemp.anchorMax = new Vector2(1, 1);
            playlistParentTemp.pivot = new Vector2(0.5f, 0.5f);
            int playlistCounter = 0;
            // playlistCounter goes up only when AddPlaylistUI made a row, so row slots have no
            // gaps.
            foreach (int playlistID in playlists.playlistIDs)
            {
                bool create = AddPlaylistUI(playlistID, playlistCounter, playlistParentTemp, category);
                if (create)
                {
                    playlistCounter++;
                }
            }
            // The count is of rows made, which addRecentlyUnlocked uses as the next row's index.
            category.numberOfPlaylists = playlistCounter;

            playlistParentTemp.parent = playlistParent;
            playlistParentTemp.localScale = new Vector3(1, 1, 1);
            playlistParentTemp.offsetMax = new Vector2(0, dropdownParentHeightTemp / 2);
            playlistParentTemp.offsetMin = new Vector2(0, -dropdownParentHeightTemp / 2);
            playlistParentTemp.anchoredPosition3D = new Vector3(0, playlistCounter * playListButtonHeightTemp, 0);

            // Header slot y = -h/2 - counter·h; with h = 80 and counter 2 this is -40 - 160 =
            // -200.
            Vector3 position = new Vector3(0, -categoryButtonHeightTemp / 2 + counter * -categoryButtonHeightTemp, 0);
            GameObject newCategoryObj = Instantiate(categoryPrefab, position, Quaternion.identity);
            newCategoryObj.name = categoryInOrder.Key + " Category";
            newCategoryObj.transform.parent = categoryAdjustTransform;
            newCategoryObj.transform.localScale = new Vector3(1, 1, 1);

            // Closed dropdown y = rows·rowHeight - dropdownHeight - (counter+1)·headerHeight + 5.
            // For example, 3 rows of 60, a dropdown height of 400, headers of 80 and counter 1
            // give 180 - 400 - 160 + 5 = -375. addRecentlyUnlocked uses the same formula.
            playlistParentTemp.anchoredPosition3D = new Vector3(0, playlistCounter * playListButtonHeightTemp - dropdownParentHeightTemp - (counter + 1) * categoryButtonHeightTemp + 5, 0);

            ((RectTransform)(newCategoryObj.transform)).offsetMax = new Vector2(0, categoryButtonHeightTemp / 2);
            ((RectTransform)(newCategoryObj.transform)).offsetMin = new Vector2(0, -categoryButtonHeightTemp / 2);
            ((RectTransform)(newCategoryObj.transform)).anchoredPosition3D = position;

            category.parentButton = (RectTransform)newCategoryObj.transform;
            category.dropdownParent = (RectTransform)playlistParentObject.transform;
            // Dropdowns start hidden; Dropdown turns one on as it opens.
            category.dropdownParent.gameObject.SetActive(false);
            category.parentButtonDefaultPosition = category.parentButton.localPosition;
            Image logoTemp = null;
            // Child objects are found by name, so the prefab's children must be named like this or
            // the matching fields stay null.
            foreach (Transform child in newCategoryObj.transform)
            {
                if (child.name == "Arrow")
                {
                    category.activeArrowImage = child.GetComponent<Image>();
                }
                else if (child.name == "SpriteIcon")
                {
                    category.spriteIcon = child;
                    // The icon is shown only for the two category titles compared here, one for
                    // each language.
                    child.GetComponent<Image>().enabled = categoryInOrder.Key.Equals("Obey Your Thirst") || categoryInOrder.Key.Equals("Obéis à ta soif");
                }
                else if (child.name == "Unlocked")
                {
                    category.playlistNumSongsText = child.GetComponent<Text>();
                    // A starting value; SetUnlockedPlaylists writes the real count.
                    category.playlistNumSongsText.text = "0/" + category.numberOfPlaylists;
                }
                else if (child.name == "Title")
                {
                    Text titleTemp = child.GetComponent<Text>();
                    titleTemp.text = categoryInOrder.Key.ToUpper();
                }
                else if (child.name == "Icon")
                {
                    logoTemp = child.GetComponent<Image>();
                }
                else if (child.name == "Divider")
                {
                    // Highlights the divider of the first fixed-order header: red and three times
                    // as tall. That header is in slot 1 when the recent category has rows and in
                    // slot 0 when it does not.
                    if ((hasRecentPlaylists && counter == 1) || (!hasRecentPlaylists && counter == 0))
                    {
                        Image divider = child.GetComponent<Image>();
                        divider.color = new Color32(228, 30, 43, 255);
                        Vector2 size = divider.transform.GetComponent<RectTransform>().sizeDelta;
                        size.y *= 3;
                        divider.transform.GetComponent<RectTransform>().sizeDelta = size;
                    }
                }
            }

            Button button = newCategoryObj.GetComponent<Button>();
            // order is declared outside the loop, so the lambda needs its own copy or every button
            // would get the final value.
            int capturedIndex = order;
            button.onClick.AddListener(() => ActivateDropdown(capturedIndex));

            if (logoTemp)
            {
                // Builds a resource name from the title. For example, a title "Dance Party"
                // becomes "PAC_APP-DanceParty" once spaces, "!" and "'" are removed and the regex
                // drops what remains outside its character class. A name with no sprite falls back
                // to a fixed one.
                string proccessedName = "PAC_APP-" + categoryInOrder.Key.Replace(" ", string.Empty);

                proccessedName = proccessedName.Replace("!", string.Empty);
                proccessedName = proccessedName.Replace("'", string.Empty);

                Regex rgx = new Regex("[^a-zA-Z0-9 -_]");
                proccessedName = rgx.Replace(proccessedName, string.Empty);

                Sprite logo = Resources.Load<Sprite>(proccessedName);
                if (logo == null)
                {
                    logo = Resources.Load<Sprite>("PAC_APP-WorkingItOut");
                }
                logoTemp.sprite = logo;
            }

            // The container is kept even when the category is empty, so indices in categoriesList
            // match the order values that the buttons captured.
            categoriesList.Add(category);

            // An empty category's header is hidden and takes no slot, so the next visible header
            // reuses its counter value.
            if (playlists.playlistIDs.Count <= 0)
            {
                category.parentButton.gameObject.SetActive(false);
            }
            else
            {
                counter++;
            }
            order++;
        }

        // The header holder is made exactly tall enough for the visible headers, e.g. 5 × 80 =
        // 400.
        Vector2 amendedSizeDelta = categoryAdjustTransform.sizeDelta;
        amendedSizeDelta.y = counter * categoryButtonHeightTemp;
        categoryAdjustTransform.sizeDelta = amendedSizeDelta;
    }

    /// <summary>
    /// Makes one playlist row at slot index under parentTransform and puts its badge, title and
    /// artist into the category's lists at that index. It returns false and makes nothing when the
    /// playlist data has a negative playListID.
    /// </summary>
    private bool AddPlaylistUI(int playlistID, int index, Transform parentTransform, CategoryContainer currentCategory)
    {
        float playListButtonHeightTemp = playListButtonHeight;
        float playListButtonWidthTemp = playListButtonWidth;
        PlaylistsDataHolder.PlaylistData data = PlaylistsDataHolder.instance.getPlaylistDataFromInternalID(playlistID);
        if (data.playListID < 0)
        {
            return false;
        }

        // Row y = -index·h - h/2; with index 2 and h 60 this is -150. The offsets make the row
        // rowWidth wide, centred on its anchor.
        Vector3 playlistPosition = new Vector3(0, index * -playListButtonHeightTemp - playListButtonHeightTemp / 2, 0);
        GameObject playListObj = Instantiate(playlistPrefab, playlistPosition, Quaternion.identity);
        playListObj.name = data.name;
        playListObj.transform.parent = parentTransform;
        playListObj.transform.localScale = new Vector3(1, 1, 1);
        ((RectTransform)(playListObj.transform)).offsetMax = new Vector2(playListButtonWidthTemp * 0.5f, playListButtonHeightTemp / 2);
        ((RectTransform)(playListObj.transform)).offsetMin = new Vector2(-playListButtonWidthTemp * 0.5f, -playListButtonHeightTemp / 2);
        ((RectTransform)(playListObj.transform)).anchoredPosition3D = playlistPosition;

        foreach (Transform child in playListObj.transform)
        {
            if (child.name == "Badge")
            {
                // The badge, title and artist lists are indexed by row. SetUnlockedPlaylists and
                // ResetCategories address them by the playlist's position in data.playlistIDs,
                // passing over IDs that got no row.
                currentCategory.badgeImageList.Insert(index, child.GetComponent<Image>());

                // Sprite-type bottles, judged by the first equalizer ID, start with the locked
                // variant; other rows keep the prefab's badge. data.equalizerIDs needs at least
                // one entry here.
                if (data.bottleType(data.equalizerIDs[0]) == PlaylistsDataHolder.eBottleType.sprite)
                {
                    currentCategory.badgeImageList[index].sprite = otherLockedSprite;
                }
            }
            else if (child.name == "Title")
            {
                currentCategory.playlistTitleTextList.Insert(index, child.GetComponent<Text>());
                currentCategory.playlistTitleTextList[index].text = data.name;

                // Grey marks a locked row; SetUnlockedPlaylists turns the text black once the row
                // is unlocked.
                currentCategory.playlistTitleTextList[index].color = new Color32(182, 182, 182, 255);
            }
            else if (child.name == "Artists")
            {
                currentCategory.artistTextList.Insert(index, child.GetComponent<Text>());
                currentCategory.artistTextList[index].text = data.artists;
                currentCategory.artistTextList[index].color = new Color32(182, 182, 182, 255);
            }
        }

        Button button = playListObj.GetComponent<Button>();
        int capturedID = data.playListID;
        // A click passes the playlist's own playListID, not its internal ID, to
        // CheckIfUnlockedToPlay, and then switches the details screen to its pause button.
        button.onClick.AddListener(() =>
        {
            CheckIfUnlockedToPlay(capturedID);
            menuCont.playlistDetailsCont.SetPauseButtonActive();
        });

        return true;
    }

    /// <summary>
    /// Adds one newly detected playlist to the first category of the given set, unless that
    /// category already has it. The header is shown and a row is added, and then every header and
    /// dropdown in the set is laid out again.
    /// </summary>
    private void addRecentlyUnlocked(int equalizerID, List<CategoryContainer> categories)
    {
        float categoryButtonHeightTemp = categoryButtonHeight;
        float playListButtonHeightTemp = playListButtonHeight;
        float dropdownParentHeightTemp = dropdownParentHeight;

        int internalPlaylistID = PlaylistsDataHolder.instance.getInternalID(equalizerID);

        if (categories != null && categories.Count > 0)
        {

            CategoryContainer recentlyAdded = categories[0]; ///get recently added category
            if (!recentlyAdded.data.playlistIDs.Contains(internalPlaylistID))
            {
                recentlyAdded.parentButton.gameObject.SetActive(true);
                // Puts the header in the top slot, y = -h/2; the relayout below places it there
                // again.
                recentlyAdded.parentButton.localPosition = new Vector3(0, -categoryButtonHeightTemp / 2, 0);
                recentlyAdded.parentButtonDefaultPosition = recentlyAdded.parentButton.localPosition;
                recentlyAdded.data.playlistIDs.Add(internalPlaylistID);
                // An ID with no data gets no row, so it isn't counted.
                if (AddPlaylistUI(internalPlaylistID, recentlyAdded.numberOfPlaylists, recentlyAdded.dropdownParent, recentlyAdded))
                {
                    recentlyAdded.numberOfPlaylists++;
                }
                // The same closed-position formula as at build, with the category in slot 0.
                recentlyAdded.dropdownParent.anchoredPosition3D = new Vector3(0, recentlyAdded.numberOfPlaylists * playListButtonHeightTemp - dropdownParentHeightTemp - categoryButtonHeightTemp + 5, 0);
            }
        }

        // Every button and dropdown is laid out again; as at build, a hidden category takes no
        // slot. Their new defaults are stored for Dropdown and ResetCategories.
        int i = 0;
        ///Re-constrain all categories & playlists
        foreach (CategoryContainer category in categories)
        {
            // The i-th visible header goes to -h/2 - i·h, and its dropdown uses the build formula
            // with i. A hidden category is placed at the same slot as the next visible one,
            // because i advances only after an active header.
            category.parentButton.localPosition = new Vector3(0, -categoryButtonHeightTemp / 2 + i * -categoryButtonHeightTemp, 0);
            category.parentButtonDefaultPosition = category.parentButton.localPosition;
            category.dropdownParent.anchoredPosition = new Vector2(0, category.numberOfPlaylists * playListButtonHeightTemp - dropdownParentHeightTemp - (i + 1) * categoryButtonHeightTemp + 5);
            category.dropdownParentDefaultPos = category.dropdownParent.anchoredPosition;
            if (category.parentButton.gameObject.activeSelf)
            {
                i++;
            }
        }
    }

    /// <summary>
    /// Both language sets get the playlist so that switching language shows the same unlocks.
    /// Badges are then refreshed for the set now shown.
    /// </summary>
    private void OnBottleIdentified(int equalizerID)
    {
        addRecentlyUnlocked(equalizerID, categoriesListEnglish);
        addRecentlyUnlocked(equalizerID, categoriesListFrench);
        SetUnlockedPlaylists();
    }

    /// <summary>
    /// Adds the default playlists row to the category whose dropdown holder name contains "All
    /// Smiles" and shows that row for the current language. Raising the closed position by one row
    /// while counting one more row leaves the open position the same. For example, (d+60) -
    /// ((n+1)·60 + 10) equals d - (n·60 + 10).
    /// </summary>
    public void ActivateDefaultPlaylistsOnScanTimeout()
    {
        int allSmilesIndex = categoriesList.FindIndex(category => category.dropdownParent.name.Contains("All Smiles"));
        // With no such category there is no dropdown to grow, so nothing changes.
        if (allSmilesIndex < 0)
        {
            return;
        }

        if (CLVuforiaManager.Instance.frenchEnabled || CLVuforiaManager.Instance.overrideScanLanguage == Language.French)
        {
            categoriesList[allSmilesIndex].numberOfPlaylists++;
            categoriesList[allSmilesIndex].dropdownParentDefaultPos.y += playListButtonHeight;
            defaultFrenchPlaylistsElement.SetActive(true);
        }
        else
        {
            categoriesList[allSmilesIndex].numberOfPlaylists++;
            categoriesList[allSmilesIndex].dropdownParentDefaultPos.y += playListButtonHeight;
            defaultEnglishPlaylistsElement.SetActive(true);
        }
    }

    /// <summary>
    /// Header buttons call this with their index in categoriesList.
    /// </summary>
    public void ActivateDropdown(int index)
    {
        StartCoroutine("Dropdown", index);
    }

    /// <summary>
    /// Closes every dropdown at once with no animation. It puts headers and dropdowns back at their
    /// rest positions, sets the holder's height from the full list count (hidden headers included),
    /// rewrites the artist texts and scrolls the list to the top.
    /// </summary>
    public void ResetCategories()
    {
        activeCategory = -1;
        if (categoryAdjustTransform != null)
        {
            categoryAdjustTransform.sizeDelta = new Vector2(categoryAdjustTransform.sizeDelta.x, categoriesList.Count * categoryButtonHeight);
        }
        for (int i = 0; i < categoriesList.Count; i++)
        {
            categoriesList[i].parentButton.anchoredPosition = categoriesList[i].parentButtonDefaultPosition;
            categoriesList[i].dropdownParent.anchoredPosition = categoriesList[i].dropdownParentDefaultPos;

            categoriesList[i].dropdownParent.gameObject.SetActive(false);
            categoriesList[i].activeArrowImage.sprite = arrowSprites[(int)CategoryActive.Closed];

            int artistCounter = 0;
            foreach (int playlistID in categoriesList[i].data.playlistIDs)
            {
                PlaylistsDataHolder.PlaylistData playlistData = PlaylistsDataHolder.instance.getPlaylistDataFromInternalID(playlistID);
                // An ID with no data got no row, as in AddPlaylistUI.
                if (playlistData.playListID < 0)
                {
                    continue;
                }
                // artistCounter moves only for rows that exist, so it matches the row index even
                // when some IDs were skipped.
                categoriesList[i].artistTextList[artistCounter].text = playlistData.artists;
                artistCounter++;
            }
        }

        // Scrolls the French list if it is active, otherwise the English one; a normalizedPosition
        // y of 1 is the top of a ScrollRect.
        ScrollRect scrollRectTemp = englishList.GetComponent<ScrollRect>();

        if (frenchList.activeSelf)
        {
            scrollRectTemp = frenchList.GetComponent<ScrollRect>();
        }

        scrollRectTemp.normalizedPosition = new Vector2(0, 1);
    }

    /// <summary>
    /// For each row, looks for the first of the playlist's equalizer IDs that is in the unlocked
    /// list. A match greater than zero counts as unlocked and sets the badge and text colours. The
    /// category label becomes unlocked over rows, e.g. 2 of 5 gives "2/5".
    /// </summary>
    public void SetUnlockedPlaylists()
    {
        List<int> unlockedPlaylists = SpotifyManager.Instance.getUnlockedPlaylists();
        for (int i = 0; i < categoriesList.Count; i++)
        {
            int numUnlocked = 0;
            int badgeCounter = 0;
            foreach (int playlistID in categoriesList[i].data.playlistIDs)
            {
                // An ID with no data got no row, as in AddPlaylistUI, so it takes no badge.
                if (PlaylistsDataHolder.instance.getPlaylistDataFromInternalID(playlistID).playListID < 0)
                {
                    continue;
                }
                List<int> possibleUnlocked = PlaylistsDataHolder.instance.getEqualizerIDs(playlistID);
                int equalizer = 0;
                foreach (int possibleEqualizer in possibleUnlocked)
                {
                    if (unlockedPlaylists.Contains(possibleEqualizer))
                    {
                        equalizer = possibleEqualizer;
                        break;
                    }
                }
                if (equalizer > 0)
                {
                    numUnlocked++;
                    // The badge type comes from the matched equalizer ID, so a playlist with
                    // several bottles shows the badge of the bottle that unlocked it.
                    if (PlaylistsDataHolder.instance.getPlaylistData(equalizer).bottleType(equalizer) == PlaylistsDataHolder.eBottleType.sprite)
                    {
                        categoriesList[i].badgeImageList[badgeCounter].sprite = otherUnlockedSprite;
                    }
                    else
                    {
                        categoriesList[i].badgeImageList[badgeCounter].sprite = defaultUnlockedSprite;
                    }
                    categoriesList[i].badgeImageList[badgeCounter].color = Color.white;
                    categoriesList[i].playlistTitleTextList[badgeCounter].color = Color.black;
                    categoriesList[i].artistTextList[badgeCounter].color = Color.black;
                }
                badgeCounter++;
            }
            categoriesList[i].playlistNumSongsText.text = numUnlocked + "/" + categoriesList[i].numberOfPlaylists;
        }
    }

    /// <summary>
    /// Turns off input on the playlist panel and looks for the first equalizer ID of the playlist
    /// that is unlocked. It loads and plays that playlist if there is one, and otherwise resets the
    /// scan screen and wipes to it.
    /// </summary>
    public void CheckIfUnlockedToPlay(int playlistID)
    {
        List<int> unlockedPlaylists = SpotifyManager.Instance.getUnlockedPlaylists();
        playlistCanvasGroup.blocksRaycasts = false;

        List<int> equalizerIDs = PlaylistsDataHolder.instance.getEqualizerIDs(playlistID);

        int equalizerID = -1;

        foreach (int id in equalizerIDs)
        {
            if (unlockedPlaylists.Contains(id))
            {
                equalizerID = id;
                break;
            }
        }

        if (equalizerID >= 0)
        {
            StartCoroutine("ActivateChosenUnlockedPlaylist", equalizerID);
        }
        else
        {
            menuCont.scanSBCont.ResetScanMenuNoMusic();
            menuCont.ChangeStateAnimatedWipe((int)MenuController.MenuStates.TargetScreen);
            menuCont.scanSBCont.Animate();
        }
    }

    /// <summary>
    /// Shows the loading layer and waits for SpotifyManager's activatePlaylist coroutine. It then
    /// waits, checking once per frame, for an object named "SpotifyPlaylist" to exist, for its
    /// trackList to be set and for allRetrieved to be true. The details screen is built only after
    /// that, because its layout is based on the loaded tracks. It finishes by switching to the
    /// details state and starting the first track.
    /// </summary>
    private IEnumerator ActivateChosenUnlockedPlaylist(int equalizerID)
    {
        loadingLayer.SetActive(true);
        yield return SpotifyManager.Instance.StartCoroutine("activatePlaylist", equalizerID);

        SpotifyPlaylist playlist = null;
        while (playlist == null)
        {
            GameObject playlistLoadedGO = GameObject.Find("SpotifyPlaylist");
            if (playlistLoadedGO != null)
            {
                playlist = playlistLoadedGO.GetComponent<SpotifyPlaylist>();
            }
            else
            {
                yield return null;
            }
        }

        while (playlist.trackList == null)
        {
            yield return null;
        }

        while (!playlist.allRetrieved)
        {
            yield return null;
        }
        loadingLayer.SetActive(false);
        menuCont.playlistDetailsCont.StartCoroutine("WaitToSetSetCurrentTrackAlbumArt");
        menuCont.playlistDetailsCont.StartCoroutine("CreateSongLayoutBasedOnPlaylist");

        menuCont.playlistDetailsCont.HighlightSpecificTrack(0);
        menuCont.playlistDetailsCont.SetTrackText(0);
        menuCont.playlistDetailsCont.SetTrackDetails();


        menuCont.ChangeStateAnimatedWipe((int)MenuController.MenuStates.PlaylistDetails);
        menuCont.scanSBCont.SetAnchoredUIBasedOnUserClickedPlaylist();
        SpotifyManager.Instance.StartCoroutine("playTrack", 0);
    }

    /// <summary>
    /// Waits for any earlier transition and blocks input while it runs. Clicking a new header
    /// closes the open dropdown (if any) by moving it up rows·h + 10, moves lower headers back to
    /// rest and slides the holder so the chosen header comes to the top. It then opens the new
    /// dropdown by moving it down rows·h + 10 and pushes lower headers down rows·h + 100. Clicking
    /// the open header closes it and scrolls the holder back to zero.
    /// </summary>
    IEnumerator Dropdown(int index)
    {
        if (!lastTransitionDone)
        {
            while (!lastTransitionDone)
            {
                yield return null;
            }
        }
        playlistCanvasGroup.blocksRaycasts = false;
        lastTransitionDone = false;

        if (activeCategory != index)
        {
            prevCategory = activeCategory;
            activeCategory = index;

            Vector3 tarPos;
            if (prevCategory != -1)
            {
                categoryAdjustTransform.sizeDelta = new Vector2(categoryAdjustTransform.sizeDelta.x, categoriesList.Count * categoryButtonHeight);

                tarPos = categoriesList[prevCategory].dropdownParentDefaultPos + new Vector3(0, (categoriesList[prevCategory].numberOfPlaylists * playListButtonHeight + 10));

                StartCoroutine("MoveLowerCategoriesUp", prevCategory);

                LeanTween.cancel(categoriesList[prevCategory].dropdownParent.gameObject);

                LTDescr tween = LeanTween.move(categoriesList[prevCategory].dropdownParent, tarPos, 0.35f).setEase(LeanTweenType.easeOutExpo);

                yield return new WaitForSeconds(tween.time);

                // Moves the holder up by index header heights; e.g. index 3 with h 80 gives y 240.
                // The index counts hidden categories as well.
                tarPos = new Vector2(0, index * categoryButtonHeight);


                LeanTween.cancel(categoryAdjustTransform.gameObject);
                tween = LeanTween.move(categoryAdjustTransform, tarPos, 0.35f).setEase(LeanTweenType.easeOutExpo).setOnComplete(() =>
                {
                    categoriesList[index].activeArrowImage.sprite = arrowSprites[(int)CategoryActive.Open];
                    categoriesList[prevCategory].activeArrowImage.sprite = arrowSprites[(int)CategoryActive.Closed];
                    categoriesList[prevCategory].dropdownParent.gameObject.SetActive(false);
                });
            }

            // Grows the holder to fit the open dropdown, e.g. 10 × 80 + 4 × 60 + 100 = 1140.
            categoryAdjustTransform.sizeDelta = new Vector2(categoryAdjustTransform.sizeDelta.x, categoriesList.Count * categoryButtonHeight + (playListButtonHeight * categoriesList[index].numberOfPlaylists) + 100);
            tarPos = categoriesList[index].dropdownParentDefaultPos - new Vector3(0, (categoriesList[index].numberOfPlaylists * playListButtonHeight + 10));

            categoriesList[index].activeArrowImage.sprite = arrowSprites[(int)CategoryActive.Open];
            //Activate new category playlists
            categoriesList[index].dropdownParent.gameObject.SetActive(true);

            //Open new category playlists
            LeanTween.move(categoriesList[index].dropdownParent, tarPos, 0.35f).setEase(LeanTweenType.easeOutQuart);

            yield return StartCoroutine("MoveLowerCategoriesDown", index);
        }
        else
        {
            activeCategory = -1;
            // LerpToAnchoredPositionRectTransform takes the holder and a boxed Vector2 target in
            // this array.
            object[] parameters = new object[2];
            Vector3 tarPos = categoriesList[index].dropdownParentDefaultPos + new Vector3(0, (categoriesList[index].numberOfPlaylists * playListButtonHeight + 10));

            //Resize and reset category parent
            categoryAdjustTransform.sizeDelta = new Vector2(categoryAdjustTransform.sizeDelta.x, categoriesList.Count * categoryButtonHeight);
            categoriesList[index].activeArrowImage.sprite = arrowSprites[(int)CategoryActive.Closed];

            LeanTween.move(categoriesList[index].dropdownParent, tarPos, 0.35f).setEase(LeanTweenType.easeOutQuart);

            yield return StartCoroutine("MoveLowerCategoriesUp", index);

            parameters[0] = categoryAdjustTransform;
            parameters[1] = Vector2.zero;
            yield return StartCoroutine("LerpToAnchoredPositionRectTransform", parameters);

            categoriesList[index].dropdownParent.gameObject.SetActive(false);
        }

        lastTransitionDone = true;
        playlistCanvasGroup.blocksRaycasts = true;
    }

    /// <summary>
    /// Moves each header after index down by rows·h + 100 from where it is now. Only the last tween
    /// is waited on, since they all take 0.35 s. When index is the last category, nothing moves.
    /// </summary>
    IEnumerator MoveLowerCategoriesDown(int index)
    {
        for (int i = index + 1; i < categoriesList.Count; i++)
        {
            if (i != categoriesList.Count - 1)
            {
                LeanTween.cancel(categoriesList[i].parentButton.gameObject);
                LeanTween.move(categoriesList[i].parentButton, new Vector3(categoriesList[i].parentButton.anchoredPosition.x, categoriesList[i].parentButton.anchoredPosition.y, 0) + new Vector3(0, -playListButtonHeight * categoriesList[index].numberOfPlaylists - 100, 0), 0.35f).setEase(LeanTweenType.easeOutExpo);
            }
            else
            {
                LTDescr tween = LeanTween.move(categoriesList[i].parentButton, new Vector3(categoriesList[i].parentButton.anchoredPosition.x, categoriesList[i].parentButton.anchoredPosition.y, 0) + new Vector3(0, -playListButtonHeight * categoriesList[index].numberOfPlaylists - 100, 0), 0.35f).setEase(LeanTweenType.easeOutExpo);

                yield return new WaitForSeconds(tween.time);
            }
        }
        yield return null;
    }
    /// <summary>
    /// Sends each header after index back to its rest position, waiting only for the last one.
    /// </summary>
    IEnumerator MoveLowerCategoriesUp(int index)
    {
        for (int i = index + 1; i < categoriesList.Count; i++)
        {
            if (i != categoriesList.Count - 1)
            {
                LeanTween.cancel(categoriesList[i].parentButton.gameObject);
                LeanTween.move(categoriesList[i].parentButton, (categoriesList[i].parentButtonDefaultPosition), 0.35f).setEase(LeanTweenType.easeOutCubic);
            }
            else
            {
                LeanTween.cancel(categoriesList[i].parentButton.gameObject);
                LTDescr tween = LeanTween.move(categoriesList[i].parentButton, (categoriesList[i].parentButtonDefaultPosition), 0.35f).setEase(LeanTweenType.easeOutCubic);
                yield return new WaitForSeconds(tween.time);
            }
        }
        yield return null;
    }

    /// <summary>
    /// Moves localPosition in a straight line to the target over 0.5 s, one step per frame, then
    /// sets the target exactly. t_parameters[1] must be a boxed Vector3, because unboxing needs the
    /// exact type.
    /// </summary>
    IEnumerator LerpToLocalPositionRectTransform(object[] t_parameters)
    {
        RectTransform rectTrans = (RectTransform)t_parameters[0];
        Vector3 startPos = rectTrans.localPosition;
        Vector3 endPos = (Vector3)t_parameters[1];

        float timeToTakeLerp = 0.5f;
        float timeLerpStarted = Time.time;
        float timeSinceStarted = 0f;
        float percentComplete = timeSinceStarted / timeToTakeLerp;

        while (percentComplete <= 1.0f)
        {
            rectTrans.localPosition = Vector3.Lerp(startPos, endPos, percentComplete);
            timeSinceStarted = Time.time - timeLerpStarted;
            percentComplete = timeSinceStarted / timeToTakeLerp;
            yield return null;
        }
        rectTrans.localPosition = endPos;
    }
    /// <summary>
    /// Works like LerpToLocalPositionRectTransform, but on anchoredPosition over 0.25 s, and
    /// t_parameters[1] must be a boxed Vector2.
    /// </summary>
    IEnumerator LerpToAnchoredPositionRectTransform(object[] t_parameters)
    {
        RectTransform rectTrans = (RectTransform)t_parameters[0];
        Vector2 startPos = rectTrans.anchoredPosition;
        Vector2 endPos = (Vector2)t_parameters[1];

        float timeToTakeLerp = 0.25f;
        float timeLerpStarted = Time.time;
        float timeSinceStarted = 0f;
        float percentComplete = timeSinceStarted / timeToTakeLerp;

        while (percentComplete <= 1.0f)
        {
            rectTrans.anchoredPosition = Vector2.Lerp(startPos, endPos, percentComplete);
            timeSinceStarted = Time.time - timeLerpStarted;
            percentComplete = timeSinceStarted / timeToTakeLerp;
            yield return null;
        }
        rectTrans.anchoredPosition = endPos;
    }


}
