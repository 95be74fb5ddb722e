/*
 * Cuts the screen area covered by a tracked quad out of Vuforia's grayscale camera frame as a byte
 * matrix, binarizes it and hands it to JamMarkDispatcher for analysis. Awake hooks Vuforia's start
 * and pause callbacks so the frame format is requested while running and released on pause.
 * mFormatRegistered records whether that request succeeded and gates every frame read.
 * debugRenderMatrix is the entry point: it filters by bottle type, scans only when the quad has
 * moved at most kMovementThreshold since the previous call, then runs getScanArea, cleanupImage
 * and setRawTextureFromPixels in that order. OnGUI draws the dispatcher's debug texture over the
 * whole screen while the static flag is set.
 */
using UnityEngine;

public class CameraAccess : MonoBehaviour
{
    /// <summary>
    /// Static, so one flag switches the OnGUI overlay for every instance.
    /// </summary>
    public static bool shouldShowTexture = false;
    private Texture2D rawTexture;
    /// <summary>
    /// Screen position of the quad at the previous matching debugRenderMatrix call; it starts at
    /// Vector3.zero, so the first call measures against the screen origin.
    /// </summary>
    private Vector3 lastKnownQuadPos;

    void Start()
    {
    }

    /// <summary>
    /// Grayscale frames carry one byte per pixel, which is what the flat index img.Pixels[yp +
    /// pixelWidth * xp] in getScanArea relies on.
    /// </summary>
    const Vuforia.Image.PIXEL_FORMAT kPixelFormat = Vuforia.Image.PIXEL_FORMAT.GRAYSCALE;

    void Awake()
    {
        Vuforia.VuforiaARController.Instance.RegisterVuforiaStartedCallback(OnVuforiaStarted);
        Vuforia.VuforiaARController.Instance.RegisterOnPauseCallback(OnPause);
    }

    /// <summary>
    /// True only after SetFrameFormat reported success; while false, getScanArea returns the empty
    /// matrix without touching the camera.
    /// </summary>
    private bool mFormatRegistered = false;

    void OnGUI()
    {
        if (shouldShowTexture)
        {
            GUI.DrawTexture(new Rect(0, 0, Screen.width, Screen.height), JamMarkDispatcher.instance.debugTexture, ScaleMode.ScaleToFit);
        }
    }

    public void OnVuforiaStarted()
    {
        RegisterFormat();
    }

    /// <summary>
    /// Releases the frame format on pause and requests it again on resume, keeping
    /// mFormatRegistered in step.
    /// </summary>
    public void OnPause(bool paused)
    {
        if (paused)
        {
            UnregisterFormat();
        }
        else
        {
            RegisterFormat();
        }
    }

    /// <summary>
    /// Unregisters the current format.
    /// </summary>
    void UnregisterFormat()
    {
        Vuforia.CameraDevice.Instance.SetFrameFormat(kPixelFormat, false);
        mFormatRegistered = false;
    }

    void RegisterFormat()
    {
        if (Vuforia.CameraDevice.Instance.SetFrameFormat(kPixelFormat, true))
        {
            mFormatRegistered = true;
        }
        else
        {
            mFormatRegistered = false;
        }
    }

    public void onEqualizerDetected(string playlistName, string displayPlaylistName)
    {
    }

    public byte[,] getScanArea(GameObject targetQuad, PlaylistsDataHolder.eBottleType bottleType)
    {
        // The 0x0 matrix is returned when no format is registered, no image is available, or the
        // box's lower-left corner is off screen; callers test both lengths before use.
        byte[,] roi = new byte[0, 0];

        if (mFormatRegistered)
        {
            Vuforia.Image img = Vuforia.CameraDevice.Instance.GetCameraImage(kPixelFormat);

            if (img != null)
            {
                Renderer quadRenderer = targetQuad.GetComponent<Renderer>();
                Vector2 v1 = Camera.main.WorldToScreenPoint(quadRenderer.bounds.min);
                Vector2 v2 = Camera.main.WorldToScreenPoint(quadRenderer.bounds.max);
                // A camera facing the quad from another side swaps the corners on screen, so they
                // are put back in order before the box is cut.
                Vector2 screenMin = Vector2.Min(v1, v2);
                v2 = Vector2.Max(v1, v2);
                v1 = screenMin;
                if (v1.x < 0 || v1.y < 0)
                {
                    return roi;
                }
                // Rounding inward keeps only whole pixels inside the box, e.g. v1.x = 10.3 and
                // v2.x = 60.7 give xmin 11, xmax 60 and a width of 49.
                int xmin = Mathf.CeilToInt(v1.x);
                int ymin = Mathf.CeilToInt(v1.y);
                int xmax = Mathf.FloorToInt(v2.x);
                int ymax = Mathf.FloorToInt(v2.y);
                int matWidth = xmax - xmin;
                int matHeight = ymax - ymin;

                roi = new byte[matWidth, matHeight];

                float xslack = 0.0f;
                float yslack = 0.0f;
                float multiplier_width = 0.0f;
                int pixelHeight = img.Height;
                int pixelWidth = img.Width;
                // The frame is treated as rotated against the screen, so image height is matched
                // with screen width. For a 1280x720 frame on a 1080x1920 resolution both ratios
                // are 0.5625, the else branch runs, multiplier_width = 1280/1920 ≈ 0.667 and
                // xslack = round(0.5 * (720 - 0.667 * 1080)) = 0.
                if ((float)pixelHeight / (float)pixelWidth < (float)Screen.currentResolution.width / (float)Screen.currentResolution.height)
                {
                    // width is scaled
                    multiplier_width = (float)pixelHeight / (float)Screen.currentResolution.width;
                    yslack = Mathf.Round(0.5f * (pixelWidth - (multiplier_width * Screen.currentResolution.height)));
                }
                else
                {
                    // height is scaled
                    multiplier_width = (float)pixelWidth / (float)Screen.currentResolution.height;
                    xslack = Mathf.Round(0.5f * (pixelHeight - (multiplier_width * Screen.currentResolution.width)));
                }

                for (int y = ymin; y < ymax; y++)
                {
                    for (int x = xmin; x < xmax; x++)
                    {
                        // Screen x becomes image row xp and screen y becomes image column yp, each
                        // counted back from the far edge. Min keeps both from going below zero. An
                        // index past the end of Pixels throws, and the catch leaves the rest of
                        // that row at 0 before moving to the next y.
                        int xp = pixelHeight - Mathf.Min(Mathf.CeilToInt(xslack + (multiplier_width * x)), pixelHeight);
                        int yp = pixelWidth - Mathf.Min(Mathf.CeilToInt(yslack + (multiplier_width * y)), pixelWidth);
                        int yp_total_x_pixelWidth = yp + pixelWidth * xp;
                        byte pixel = 0;
                        try
                        {
                            pixel = convertPixelIfNeeded(img.Pixels[yp_total_x_pixelWidth],bottleType);
                            roi[x - xmin, y - ymin] = pixel;
                        }
                        catch (System.SystemException)
                        {
                            // do nothing, just stop loop
                            break;
                        }
                    }
                }
            }
        }

        return roi;
    }
    
    byte convertPixelIfNeeded(byte pixel, PlaylistsDataHolder.eBottleType bottleType){
        // These three types have their gray values inverted, so 40 becomes 215; all other types
        // pass through unchanged.
        if (bottleType == PlaylistsDataHolder.eBottleType.dietCokeEN || 
            bottleType == PlaylistsDataHolder.eBottleType.dietCokeFR ||
            bottleType == PlaylistsDataHolder.eBottleType.landmarkCupDiet)
        {
            return (byte)(255-pixel);
        }
        return pixel;
    }
    
    void cleanupImage(byte[,] data){
        // Binarizes in 20 bands along the first dimension, each with its own threshold capped at
        // 210. A 100-wide matrix gives bands of 5 columns, e.g. step 3 covers u = 15 to 19.
        int interpolationSteps = 20;
        for(int step = 0; step < interpolationSteps; step++){
            int beginOfStep = (step * data.GetLength(0)) / interpolationSteps;
            int endOfStep = ((step + 1) * data.GetLength(0)) / interpolationSteps;
            byte colorThreshold = (byte)Mathf.Min((int)JamMarkDataHolder.getWhiteColorThreshold(data,beginOfStep, endOfStep),210);
            
            for (int u = beginOfStep; u < endOfStep; u++){
                for (int v = 0; v < data.GetLength(1); v++){
                    if ((data[u, v]) < colorThreshold && colorThreshold != 255)
                    {
                        data[u, v] = 0;
                    }else{
                        data[u, v] = 255;
                    }
                }
            }

            
        }
        // After binarization every value is 0 or 255, so anything above 127 counts as white.
        byte bottomEdgeBlackness = 127;
        
        for (int v = 0; v < data.GetLength(1); v++)
        {
            int whitePixels = 0;
            for (int u = 0; u < data.GetLength(0); u++)
            {
                if ((data[u, v]) > bottomEdgeBlackness)
                {
                    whitePixels++;
                }
            }
            // Rows are walked from v = 0 and the walk stops at the first row with more than 12
            // white pixels. Rows before it that hold 1 to 12 white pixels are blackened, which
            // clears sparse specks at that edge.
            if (whitePixels > 12)
            {
                break;
            }else if (whitePixels > 0){
                for (int k = 0; k < data.GetLength(0); k++)
                {
                    data[k, v] = 0;
                }
            }
        }
    }
    
    /// <summary>
    /// Flattens the matrix row by row as x + y * width into a one-byte-per-texel Alpha8 texture.
    /// rawTexture is replaced on each call and passed on to startAnalysis.
    /// </summary>
    void setRawTextureFromPixels(byte[,] data){
        int t_width = data.GetLength(0);
        int t_height = data.GetLength(1);
        
        byte[] t_pixels = new byte[t_width * t_height];
        for (int y = 0; y < t_height; y++)
        {
            for (int x = 0; x < t_width; x++)
            {
                t_pixels[System.Math.Min(x + y * t_width, t_width*t_height-1)] = data[x, y];
            }
        }
        
        Texture2D newTexture = new Texture2D(t_width, t_height, TextureFormat.Alpha8, false);
        newTexture.LoadRawTextureData(t_pixels);
        newTexture.Apply();
        rawTexture = newTexture;
    }
    
    public void debugRenderMatrix(ScanTarget.QuadInfo quadInfo)
    {
        GameObject targetQuad = quadInfo.targetQuad;
        PlaylistsDataHolder.eBottleType bottleType = quadInfo.bottleType;
        
        // Scans when the manager's type matches the quad's type, or for the fountainCup/dietCokeEN
        // and landmarkCup/landmarkCupDiet pairings.
        if (CLVuforiaManager.Instance.getBottleType() == bottleType ||
            (CLVuforiaManager.Instance.getBottleType() == PlaylistsDataHolder.eBottleType.fountainCup && bottleType == PlaylistsDataHolder.eBottleType.dietCokeEN) ||
            (CLVuforiaManager.Instance.getBottleType() == PlaylistsDataHolder.eBottleType.landmarkCup && bottleType == PlaylistsDataHolder.eBottleType.landmarkCupDiet)
        ){
            // Cherry and vanilla skip the image scan and post a fixed equalizer ID. They return
            // before lastKnownQuadPos is updated.
            if (bottleType == PlaylistsDataHolder.eBottleType.cherryCoke)
            {
                CLVuforiaManager.instance.postPlayListDetection(ScanAndSingleBottleController.cherryEqualizerID);
                return;
            }
            if (bottleType == PlaylistsDataHolder.eBottleType.vanillaCoke)
            {
                CLVuforiaManager.instance.postPlayListDetection(ScanAndSingleBottleController.vanillaEqualizerID);
                return;
            }
            
            Vector3 currentQuadPos = Camera.main.WorldToScreenPoint(targetQuad.transform.position);
            float quadMovementOffset = Vector3.Distance(currentQuadPos, lastKnownQuadPos);
            
            // The distance is never negative and includes the depth difference. A move from (100,
            // 200, 5) to (130, 240, 5) is exactly 50 and still scans.
            if (quadMovementOffset >= 0 && quadMovementOffset <= kMovementThreshold)
            {
                byte[,] roi = getScanArea(targetQuad, bottleType);
                
                if (roi.GetLength(0)>0 && roi.GetLength(1)>0){
                    // Cleanup runs before the texture is built so the texture shows the binarized
                    // image, and rawTexture must be set before startAnalysis reads it.
                    cleanupImage(roi);
                    setRawTextureFromPixels(roi);
                    JamMarkDispatcher.instance.startAnalysis(roi, bottleType, rawTexture, targetQuad);
                }
            }
            // Updated whether or not a scan ran, so the next call measures movement from this
            // frame.
            lastKnownQuadPos = currentQuadPos;
        }
    }

    /// <summary>
    /// Builds one text line per x index, with each value right-aligned in four characters.
    /// </summary>
    void print2DByteArray(string prefix, byte[,] array)
    {
        string returnString = prefix;
        for (int x = 0; x < array.GetLength(0); x++)
        {
            for (int y = 0; y < array.GetLength(1); y++)
            {
                returnString += string.Format("{0,4}", array[x, y]);
            }
            returnString += "\n";
        }
    }

    /// <summary>
    /// Largest quad movement, in screen pixels plus depth, that still allows a scan.
    /// </summary>
    private const float kMovementThreshold = 50.0f;
}
