using UnityEngine;

/// <summary>
/// Finds the top horizontal line and the left and right vertical lines of the mark in a binarized
/// rect. It intersects them and reports the origin, X axis end and Y axis end in 0..1 rect
/// coordinates. The delegate is called only when all three lines are found.
/// </summary>
public class JamMarkAxesExtractor
{
	/// <summary>
	/// The delegate to call after extracting axes and resolved bottleType
	/// </summary>
	public delegate void AxesExtractedDelegate(long timeStamp, Vector2 distortedRectOrigin,
		Vector2 distortedRectXAxisEnd, Vector2 distortedRectYAxisEnd, PlaylistsDataHolder.eBottleType bottleType, GameObject targetQuad);

	/// <summary>
	/// The side of the raw rect to scan (from the bottom to the top)
	/// </summary>
	enum eScanAxisSide
	{
		Bottom,
		Left,
		Right
	}

	/// <summary>
	/// A distance in percantage rect width between tracing lines looking for x axis (horizontal nominees lines)
	/// </summary>
	private const float kTracesDistance_Vertical = 0.02f;
	/// <summary>
	/// A distance in percantage rect height between tracing lines looking for y axis (vertical nominees lines)
	/// </summary>
	private const float kTracesDistance_Horizontal = 0.02f;

	/// <summary>
	/// A distance from origin (percantage from rect height) to start scanning for y axis lines
	/// </summary>
	private const float kVerticalLineDistanceToOrigin = 0.05f;

	/// <summary>
	/// The threshold for a line to be counted as horizontal (result of arctan(Dy/Dx))
	/// </summary>
	private const float kHorizontalLineAngleThreshold = 0.1740f;
	/// <summary>
	/// The threshold for a line to be counted as vertical (result of arctan(Dy/Dx))
	/// </summary>
	private const float kVerticalLineAngleThreshold = 0.1740f;

	/// <summary>
	/// A distance depricated from which a point is counted as lying on the line, percantage of long side
	/// </summary>
	private const float kPointToLineDistanceEpsilon = 0.005f;

	/// <summary>
	/// A portion of collected points to lie on the line to be accepted as line
	/// </summary>
	private const float kLineAcceptancePointsPortion = 0.3f;

	/// <summary>
	/// The relation of the Y axis length to X axis length (depends on the jam mark structure)
	/// </summary>
	private const float kYAxisLengthToXAxisLength = 0.3705263f;

	public void startAnalysis(byte[,] rawRectData, long timeStamp,
		AxesExtractedDelegate postExtractionDelegate, PlaylistsDataHolder.eBottleType bottleType, GameObject targetQuad
	)
	{
		byte whiteColorThreshold = JamMarkDataHolder.getWhiteColorThreshold(rawRectData);

		// Scans each sampled first-axis column from second-axis index 0. MaxValue is clamped to 1,
		// meaning full depth.
		float[,] hNomineePointsFromTop = getNomineePoints(
			rawRectData, eScanAxisSide.Bottom, float.MaxValue, whiteColorThreshold
		);
		float[,] hNomineeValidPointsFromTop = getValidNomineePoints(hNomineePointsFromTop);
		float[] topHorizontalLine = getBestLine(hNomineeValidPointsFromTop, true);
        
        // getBestLine returns all -1 when no line qualifies, so a non-negative index 2 serves as
        // the "found" flag.
        if (topHorizontalLine[HORIZONTAL_LINE_RIGHT_END_X_INDEX] >= 0)
        {
            // Scan for left vertical line
            float rayMaxDepth = topHorizontalLine[HORIZONTAL_LINE_LEFT_END_X_INDEX] + kVerticalLineDistanceToOrigin;
            // The left scan reaches only the top line's left end x plus 0.05 of the width. For
            // example, a left end of 0.2 gives depth 0.25.
            float[,] vNomineePointsFromLeft = getNomineePoints(rawRectData, eScanAxisSide.Left, rayMaxDepth, whiteColorThreshold);
            float[,] vNomineeValidPointsFromLeft = getValidNomineePoints(vNomineePointsFromLeft);
            float[] leftVerticalLine = getBestLine(vNomineeValidPointsFromLeft, false);

            // If there is a valid left vertical line - scan for right vertical line
            if (leftVerticalLine[HORIZONTAL_LINE_RIGHT_END_X_INDEX] >= 0)
            {
                // The right scan runs from the last column inward, stopping before the top line's
                // right end x minus 0.05.
                rayMaxDepth = topHorizontalLine[HORIZONTAL_LINE_RIGHT_END_X_INDEX] - kVerticalLineDistanceToOrigin;
                float[,] vNomineePointsFromRight = getNomineePoints(rawRectData, eScanAxisSide.Right, rayMaxDepth, whiteColorThreshold);
                float[,] vNomineeValidPointsFromRight = getValidNomineePoints(vNomineePointsFromRight);
                float[] rightVerticalLine = getBestLine(vNomineeValidPointsFromRight, false);
                
                if (rightVerticalLine[HORIZONTAL_LINE_RIGHT_END_X_INDEX] >= 0)
                {

                    float[] leftIntersectionVals = linesIntersection(
                        topHorizontalLine[HORIZONTAL_LINE_LEFT_END_X_INDEX],
                        topHorizontalLine[HORIZONTAL_LINE_LEFT_END_Y_INDEX],
                        topHorizontalLine[HORIZONTAL_LINE_RIGHT_END_X_INDEX],
                        topHorizontalLine[HORIZONTAL_LINE_RIGHT_END_Y_INDEX],
                        leftVerticalLine[HORIZONTAL_LINE_LEFT_END_X_INDEX],
                        leftVerticalLine[HORIZONTAL_LINE_LEFT_END_Y_INDEX],
                        leftVerticalLine[HORIZONTAL_LINE_RIGHT_END_X_INDEX],
                        leftVerticalLine[HORIZONTAL_LINE_RIGHT_END_Y_INDEX]
                    );
                    Vector2 leftIntersectionPoint = new Vector2(leftIntersectionVals[0], leftIntersectionVals[1]);

                    float[] rightIntersectionVals = linesIntersection(
                        topHorizontalLine[HORIZONTAL_LINE_LEFT_END_X_INDEX],
                        topHorizontalLine[HORIZONTAL_LINE_LEFT_END_Y_INDEX],
                        topHorizontalLine[HORIZONTAL_LINE_RIGHT_END_X_INDEX],
                        topHorizontalLine[HORIZONTAL_LINE_RIGHT_END_Y_INDEX],
                        rightVerticalLine[HORIZONTAL_LINE_LEFT_END_X_INDEX],
                        rightVerticalLine[HORIZONTAL_LINE_LEFT_END_Y_INDEX],
                        rightVerticalLine[HORIZONTAL_LINE_RIGHT_END_X_INDEX],
                        rightVerticalLine[HORIZONTAL_LINE_RIGHT_END_Y_INDEX]
                    );
                    Vector2 rightIntersectionPoint = new Vector2(rightIntersectionVals[0], rightIntersectionVals[1]);

                    // The arguments map to intersectionPoint, horizontalLine and verticalLine. The
                    // X axis runs left intersection to right intersection, and the Y direction
                    // points at the left line's larger-y end.
                    Vector2 horizontalLineEndPoint = new Vector2(leftVerticalLine[HORIZONTAL_LINE_RIGHT_END_X_INDEX], leftVerticalLine[HORIZONTAL_LINE_RIGHT_END_Y_INDEX]);
                    Vector2 adjustedVerticalEndPoint = adjustedYAxesEnd(rawRectData, leftIntersectionPoint,
                            rightIntersectionPoint, horizontalLineEndPoint);

                    postExtractionDelegate(timeStamp, leftIntersectionPoint, rightIntersectionPoint, adjustedVerticalEndPoint, bottleType, targetQuad);
                }
            }
        }
	}

	private float[,] getNomineePoints(byte[,] rawRectData, eScanAxisSide scanSide, float maxAcceptableValue, byte colorThreshold)
	{
		bool scanHorizontally = !(scanSide == eScanAxisSide.Bottom);

		// Depth is a 0..1 fraction of the scanned axis.
		maxAcceptableValue = Mathf.Clamp(maxAcceptableValue, 0.0f, 1.0f);

		int collectionSlotSize = (scanHorizontally) ? rawRectData.GetLength(1) : rawRectData.GetLength(0);
		int loopSlotSize = (scanHorizontally) ? rawRectData.GetLength(0) : rawRectData.GetLength(1);
		float[,] scanPoints = new float[collectionSlotSize, 2];
		for (int i = 0; i < collectionSlotSize; i++)
		{	// -1 == No Nominees were found
			scanPoints[i, 0] = -1;
		}

		int loopDirection = (scanSide == eScanAxisSide.Right) ? -1 : 1;
		// Traces every 2% of the slots, at least every slot. For example, 300 slots gives every
		// 6th.
		int stepSize =
			(scanHorizontally) ?
				Mathf.Max(Mathf.RoundToInt(collectionSlotSize * kTracesDistance_Vertical), 1) :
				Mathf.Max(Mathf.RoundToInt(collectionSlotSize * kTracesDistance_Horizontal), 1);
		int stepDirection = loopDirection;
		int stepLoopsFrom = (scanSide == eScanAxisSide.Right) ? rawRectData.GetLength(0) - 1 : 0;
		// Negated for Right so that loopDirection*idx < stepLoopsTill works in both directions.
		// For example, width 200 and depth 0.85 give -170, so idx runs from 199 down to 171.
		int stepLoopsTill = Mathf.RoundToInt(maxAcceptableValue * loopSlotSize) * loopDirection;

		// Unsampled slots, and traces with no bright pixel, keep -1 and are dropped by
		// getValidNomineePoints.
		for (int step = 0; step < collectionSlotSize; step += stepSize)
		{
			for (int idx = stepLoopsFrom; loopDirection * idx < stepLoopsTill; idx += stepDirection)
			{
				if (rawRectData[(scanHorizontally) ? idx : step, (scanHorizontally) ? step : idx] > colorThreshold)
				{
					// Stored as (x, y) fractions whatever the scan direction, dividing by size-1
					// so the last index maps to 1.
					float u = (float)step / (collectionSlotSize - 1);
					float v = (float)idx / (loopSlotSize - 1);

					scanPoints[step, 0] = (scanHorizontally) ? v : u;
					scanPoints[step, 1] = (scanHorizontally) ? u : v;

					break;
				}
			}

		}
		return scanPoints;
	}

	private float[,] getValidNomineePoints(float[,] rawPoints)
	{
		int nomineesCount = 0;
		for (int i = 0; i < rawPoints.GetLength(0); i++)
		{
			if (rawPoints[i, 0] >= 0 && rawPoints[i, 1] >= 0)
			{
				nomineesCount++;
			}
		}

		// Counts first, then copies into an exact-size array, keeping scan order.
		float[,] nomineePoints = new float[nomineesCount, 2];
		int rawPointer = 0;
		for (int i = 0; i < rawPoints.GetLength(0); i++)
		{
			if (rawPoints[i, 0] >= 0 && rawPoints[i, 1] >= 0)
			{
				nomineePoints[rawPointer, 0] = rawPoints[i, 0];
				nomineePoints[rawPointer, 1] = rawPoints[i, 1];
				rawPointer++;
			}
		}

		return nomineePoints;
	}

	// Standartized array indexes for returning line values as random array of floats
	private const int HORIZONTAL_LINE_LEFT_END_X_INDEX = 0;
	private const int HORIZONTAL_LINE_LEFT_END_Y_INDEX = 1;
	private const int HORIZONTAL_LINE_RIGHT_END_X_INDEX = 2;
	private const int HORIZONTAL_LINE_RIGHT_END_Y_INDEX = 3;

	/// <summary>
	/// Tries every pair of nominees, cubic in their count. A pair qualifies if its slope is within
	/// about 10 degrees of the wanted axis. It scores the other points lying within 0.005 of the
	/// line through the pair. Returns all -1 when no pair is accepted.
	/// </summary>
	private float[] getBestLine(float[,] nomineePoints, bool lookForHorizontalLine)
	{
		float[] bestLine = new float[] { -1, -1, -1, -1 };

		float[,] linePointsArray = new float[nomineePoints.GetLength(0), 2];
		int linePointsCount = 0;

		for (int left = 0; left < nomineePoints.GetLength(0) - 1; left++)
		{
			for (int right = left + 1; right < nomineePoints.GetLength(0); right++)
			{
				float dx = Mathf.Abs(nomineePoints[left, 0] - nomineePoints[right, 0]);
				float dy = Mathf.Abs(nomineePoints[left, 1] - nomineePoints[right, 1]);

				if ((lookForHorizontalLine && dy < dx * kHorizontalLineAngleThreshold)
					|| (!lookForHorizontalLine && dx < dy * kVerticalLineAngleThreshold))
				{
					int pointsOnTheLineCount = 0;
					for (int i = 0; i < nomineePoints.GetLength(0); i++)
					{
						if (i == left || i == right)
						{
							continue;
						}

						if (pointDistanceFromLine(nomineePoints[left, 0], nomineePoints[left, 1],
									nomineePoints[right, 0], nomineePoints[right, 1],
									nomineePoints[i, 0], nomineePoints[i, 1]) < kPointToLineDistanceEpsilon
							)
						{
							linePointsArray[pointsOnTheLineCount, 0] = nomineePoints[i, 0];
							linePointsArray[pointsOnTheLineCount, 1] = nomineePoints[i, 1];
							pointsOnTheLineCount++;
						}
					}

					// Accepted only if the pair beats the previous best and has more than 30% of
					// the points including the pair. For example, 40 nominees need at least 11
					// others. Ties keep the first pair.
					if (pointsOnTheLineCount > linePointsCount &&
						pointsOnTheLineCount + 2 > kLineAcceptancePointsPortion * nomineePoints.GetLength(0))
					{
						// This is a better nominee to contest
						linePointsCount = pointsOnTheLineCount;

						bestLine = new float[]{	//placing two most distant points
							nomineePoints[left, 0],
							nomineePoints[left, 1],
							nomineePoints[right, 0],
							nomineePoints[right, 1]
						};
						// iterating over acceptable points to fill line endings
						for (int i = 0; i < pointsOnTheLineCount; i++)
						{
							// Nominees stay in scan order, so the first point of a pair already
							// has the smaller x (horizontal) or y (vertical). Inliers only push
							// the ends outward.
							if ((lookForHorizontalLine && linePointsArray[i, 0] > bestLine[HORIZONTAL_LINE_RIGHT_END_X_INDEX])
								|| (!lookForHorizontalLine && linePointsArray[i, 1] > bestLine[HORIZONTAL_LINE_RIGHT_END_Y_INDEX]))
							{
								bestLine[HORIZONTAL_LINE_RIGHT_END_X_INDEX] = linePointsArray[i, 0];
								bestLine[HORIZONTAL_LINE_RIGHT_END_Y_INDEX] = linePointsArray[i, 1];
								// making sure that the line 'left' point tells about line beginning
							}
							else if ((lookForHorizontalLine && linePointsArray[i, 0] < bestLine[HORIZONTAL_LINE_LEFT_END_X_INDEX])
								|| (!lookForHorizontalLine && linePointsArray[i, 1] < bestLine[HORIZONTAL_LINE_LEFT_END_Y_INDEX]))
							{
								bestLine[HORIZONTAL_LINE_LEFT_END_X_INDEX] = linePointsArray[i, 0];
								bestLine[HORIZONTAL_LINE_LEFT_END_Y_INDEX] = linePointsArray[i, 1];
							}
						}
					}
				}
			}	// For Right point loop
		}	// For Left point loop

		return bestLine;
	}

	// Returns shortest distance between a point (x0, y0) and a line defined as segment by two endpoints (p1x, p1y)...(p2x, p2y)
	private float pointDistanceFromLine(float p1x, float p1y, float p2x, float p2y, float x0, float y0)
	{
		// Measures the distance to the infinite line through both points, not to the segment.
		float lineLength = Mathf.Sqrt(Mathf.Pow(p2y - p1y, 2) + Mathf.Pow(p2x - p1x, 2));
		return Mathf.Abs((p2y - p1y) * x0 - (p2x - p1x) * y0 + p2x * p1y - p2y * p1x) / lineLength;
	}

	// Line-line intersection by 4 points of two lines (of eight scalars: X and Y coordinates of each line's endings)
	// Returns an array of X, Y (float values) coordinates of intersection
	private float[] linesIntersection(float p1x, float p1y, float p2x, float p2y, float p3x, float p3y, float p4x, float p4y)
	{
		// A zero divisor means parallel lines. The float result is then infinite or NaN.
		float divisor = (p1x - p2x) * (p3y - p4y) - (p1y - p2y) * (p3x - p4x);
		float x = ((p1x * p2y - p1y * p2x) * (p3x - p4x) - (p1x - p2x) * (p3x * p4y - p3y * p4x)) / divisor;
		float y = ((p1x * p2y - p1y * p2x) * (p3y - p4y) - (p1y - p2y) * (p3x * p4y - p3y * p4x)) / divisor;

		return new float[] { x, y };
	}

	private Vector2 adjustedYAxesEnd(byte[,] rawRectData, Vector2 intersectionPoint, Vector2 horizontalLine, Vector2 verticalLine)
	{
		// For X and Y scales the rect is distorted by arbitrary scales Dx / Dy
		// For sake of geometric calculations it's better to scale the plane to reject distortions
		Vector2 rescaledHorizontalLine = Vector2.Scale(horizontalLine, new Vector2(rawRectData.GetLength(0), rawRectData.GetLength(1)));
		Vector2 rescaledVerticalLine = Vector2.Scale(verticalLine, new Vector2(rawRectData.GetLength(0), rawRectData.GetLength(1)));
		Vector2 rescaledIntersectionPoint = Vector2.Scale(intersectionPoint, new Vector2(rawRectData.GetLength(0), rawRectData.GetLength(1)));

		// Apply a vector along the vertical direction, scaled relative to the horizontal length, over the intersection point
		Vector2 rescaledEndPoint = rescaledIntersectionPoint
			+ (rescaledVerticalLine - rescaledIntersectionPoint).normalized
			* (rescaledHorizontalLine - rescaledIntersectionPoint).magnitude * kYAxisLengthToXAxisLength;

		// Back to percants
		return Vector2.Scale(rescaledEndPoint, new Vector2(1.0f / rawRectData.GetLength(0), 1.0f / rawRectData.GetLength(1)));
	}
}
