using UnityEngine;
using System;

/// <summary>
/// Holds one grayscale camera capture plus the distorted marker rectangle in it, and classifies
/// points given in marker-relative coordinates as white or coloured.
/// </summary>
public class JamMarkDataHolder 
{
	public enum eColorType
	{
		White,
		Colored,
		Mixed
	}
	
	byte[,] rawRectData;
	PlaylistsDataHolder.eBottleType mBottleType;
	Vector2 distortedRectOrigin;
	Vector2 distortedRectXAxis;
	Vector2 distortedRectYAxis;

	byte whiteColorThreshold;

	public static byte getWhiteColorThreshold(byte[,] rawData)
	{
		return getWhiteColorThreshold(rawData, 0, rawData.GetLength(0));
	}
	
	/// <summary>
	/// Scans columns startX to endX-1 over every row. If lightest minus darkest is 40 or less the
	/// threshold stays 255, so only pixels of exactly 255 count as white. Example: min 60, max 200
	/// gives 60 + 140/2 = 130.
	/// </summary>
	public static byte getWhiteColorThreshold(byte[,] rawData, int startX, int endX)
	{
		byte thresholdColor = 255;

		byte minPixelValue = 255;
		byte maxPixelValue = 0;

		// Go through the whole image, find out what the lightest and darkest
		// pixels are.
		for (int x = startX; x < endX; x++)
		{
			for (int y = 0; y < rawData.GetLength(1); y++)
			{
				minPixelValue = (byte)Math.Min(minPixelValue, rawData[x, y]);
				maxPixelValue = (byte)Math.Max(maxPixelValue, rawData[x, y]);
			}
		} 
	
		// If the difference between the darkest and lightest pixels is low, then the image might
		// not contain white at all, so the threshold stays at its maximum.
		if (maxPixelValue - minPixelValue > 40)
		{
			// The middle of the range of values between darkest and lightest gives us
			// a good threshold of white. The 'gap' between this value and dark and colour
			// should be as big as possible to minimize errors.
			thresholdColor = (byte) (minPixelValue + (maxPixelValue - minPixelValue) / 2);
		}

		return thresholdColor;
	}
	
	/// <summary>
	/// Stores the two axes as offsets from the origin, not as end points, so a relative (1,1) lands
	/// on the far corner. Recomputes the white threshold for every new capture.
	/// </summary>
	public void setData(byte[,] rawRectData_Input, Vector2 distortedRectOrigin_Input, Vector2 distortedRectXAxisEnd_Input,Vector2 distortedRectYAxisEnd_Input, PlaylistsDataHolder.eBottleType bottleType)
	{
		rawRectData = rawRectData_Input;
		mBottleType = bottleType;
		distortedRectOrigin = distortedRectOrigin_Input;
		distortedRectXAxis = distortedRectXAxisEnd_Input - distortedRectOrigin;
		distortedRectYAxis = distortedRectYAxisEnd_Input - distortedRectOrigin;
		whiteColorThreshold = getWhiteColorThreshold(rawRectData);
	}	
	
	public eColorType pixelColor(float relativeX, float relativeY)
	{
		eColorType result = eColorType.Mixed;

		// Convert the relative point into a point on the raw camera image.
		Vector2 pixelCoord = distortedRectOrigin + relativeX*distortedRectXAxis + relativeY*distortedRectYAxis;
		
		// Find out what the pixel colour is at that point. Make sure the index is not less
		// than zero, otherwise we might get an index out of bounds.
		if (rawRectData.GetLength(0) > 0 && rawRectData.GetLength(1) > 0)
		{
			// Origin and axes are used as fractions of the image size here, so 0..1 maps onto
			// 0..width-1; CeilToInt(v*w - 1) turns 0.5 on a width of 100 into 49. Only the low end
			// is clamped; a coordinate above 1 indexes past the array and throws.
			int x = Mathf.Max(Mathf.CeilToInt(pixelCoord.x*rawRectData.GetLength(0) - 1), 0);
			int y = Mathf.Max(Mathf.CeilToInt(pixelCoord.y*rawRectData.GetLength(1) - 1), 0);
			byte pixelColorByte = rawRectData[x, y];

			// A pixel exactly at the threshold is white on both branches.
			if(mBottleType != PlaylistsDataHolder.eBottleType.dietCokeEN && mBottleType != PlaylistsDataHolder.eBottleType.dietCokeFR)
			{
				// Returns pixel colour as 'white' if the pixel is higher than our white threshold; otherwise,
				// it's considered coloured.
				result = (pixelColorByte >= whiteColorThreshold) ? eColorType.White : eColorType.Colored;
			}
			else
			{
				result = (pixelColorByte < whiteColorThreshold) ? eColorType.Colored : eColorType.White;
			}			
		}

		return result;
	}
	
	public eColorType pixelColor(Vector2 relativeCoords)
	{
		return pixelColor(relativeCoords.x, relativeCoords.y);
	}
	
	public eColorType circleColor(Vector2 circleRelativeCenter, float circleRelativeRadius)
	{
		ColourCounts counts = new ColourCounts(); 
		
		foreach(Vector2 v in circlePointsToTest(circleRelativeCenter,circleRelativeRadius))
		{
			incrementColourCount(ref counts, pixelColor(v.x, v.y));
		} 
		
		return counts.mainColour();
	}
	
	/// <summary>
	/// A single Mixed sample, or any disagreement among the centre, the four corners and two
	/// random inner points, makes the whole result Mixed.
	/// </summary>
	public eColorType rectangleColor(Vector2 relativeLeftBottomCorner, Vector2 relativeSize)
	{
		eColorType res = pixelColor(relativeLeftBottomCorner.x + 0.5f*relativeSize.x, relativeLeftBottomCorner.y + 0.5f*relativeSize.y);
		res = mixColors(res, pixelColor(relativeLeftBottomCorner));
		res = mixColors(res, pixelColor(relativeLeftBottomCorner + new Vector2(0, relativeSize.y)));
		res = mixColors(res, pixelColor(relativeLeftBottomCorner + relativeSize));
		res = mixColors(res, pixelColor(relativeLeftBottomCorner + new Vector2(relativeSize.x, 0)));
		for (int i = 0; i < 2; i++ )
		{
			res = mixColors(res, pixelColor(relativeLeftBottomCorner + new Vector2(UnityEngine.Random.Range(0f, relativeSize.x), UnityEngine.Random.Range(0f, relativeSize.y) )));
		}
		
		return res;
	}
	
	// Used as default. Gets the middle of the rectangle as a new centre point.
	public eColorType rectangleColor_Circle(Vector2 relativeLeftBottomCorner, Vector2 relativeSize)
	{
		float relativeRadius = relativeSize.y*0.05f;
		return circleColor(relativeLeftBottomCorner + 0.5f*relativeSize, relativeRadius);
	}
	
	// Returns a list of points to test within a certain circle. Used for marker recognition.
	System.Collections.Generic.List<Vector2> circlePointsToTest(Vector2 circleRelativeCenter, float circleRelativeRadius)
	{
		var points = new System.Collections.Generic.List<Vector2>();
		
		// A few fixed points around the centre and a few random ones inside the circle.
		points.Add(circleRelativeCenter + new Vector2(-circleRelativeRadius, 0));
		points.Add(circleRelativeCenter + new Vector2(0, circleRelativeRadius));
		points.Add(circleRelativeCenter + new Vector2(circleRelativeRadius, 0));
		points.Add(circleRelativeCenter + new Vector2(0, -circleRelativeRadius));
		
		for (int i = 0; i < 2; i++ )
		{
			points.Add(circleRelativeCenter + UnityEngine.Random.insideUnitCircle*circleRelativeRadius);
		}
		
		return points;
	}
	
	// Returns the colour if both colours are the same and not mixed; otherwise Mixed.
	eColorType mixColors(eColorType color1, eColorType color2)
	{
		var res = eColorType.Mixed;
		if (color1 != eColorType.Mixed && color2 != eColorType.Mixed && color1 == color2)
		{
			res = color1;
		}
		return res;
	}
	
	public struct ColourCounts
	{
		public int whiteCount;
		public int coloredCount;
		
		/// <summary>
		/// A colour must exceed 60% of the non-mixed samples; with six samples that means at least
		/// four. Mixed samples are left out of both counts.
		/// </summary>
		public eColorType mainColour()
		{
			if (whiteCount + coloredCount == 0)
			{
				return eColorType.Mixed;
			}
			if ((float)whiteCount / (whiteCount + coloredCount) > 0.6)
			{
				return eColorType.White;
			}
			else if ((float)coloredCount / (whiteCount + coloredCount) > 0.6)
			{
				return eColorType.Colored;
			}
			else
			{
				return eColorType.Mixed;
			}
		}
	}
	
	// Increments count per piece of colour that is white or colored
	void incrementColourCount(ref ColourCounts counts, eColorType colour)
	{
		if( colour == eColorType.White)
		{
			counts.whiteCount += 1;
		}
		else if (colour == eColorType.Colored)
		{
			counts.coloredCount += 1;
		}
	}
	
	/// <summary>
	/// Gives the point in the same 0..1 image fractions that pixelColor uses, before scaling to
	/// pixel indices.
	/// </summary>
	public Vector2 convertRelativToRawCoord(Vector2 relativePoint)
	{
		return distortedRectOrigin + relativePoint.x*distortedRectXAxis + relativePoint.y*distortedRectYAxis;
	}
	
	/// <summary>
	/// Rounds rather than using the ceiling-minus-one of pixelColor, so the debug index can be one
	/// pixel off from the sampled one, and it is not clamped.
	/// </summary>
	public int returnXIndex(Vector2 point)
	{
		return Mathf.RoundToInt(point.x*rawRectData.GetLength(0));
	
	}
	
	public int returnYIndex(Vector2 point)
	{
		return Mathf.RoundToInt(point.y*rawRectData.GetLength(1));
	}
}
