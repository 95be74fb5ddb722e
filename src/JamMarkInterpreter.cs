using UnityEngine;
using System;

/// <summary>
/// Reads a 7-column by 5-row grid. Row 0 is the base row and column 3 is the check column; the
/// other six columns give the base-5 digits of the playlist ID.
/// </summary>
public class JamMarkInterpreter
{
	public delegate void JamMarkInterpretedDelegate(
		long timeStamp, 
		int playListID,
		GameObject targetQuad);
	
	const float kAcceptableRectangleAspectRatio = 1.5f;
	const float kAcceptableRectangleAspectRatioTolerance = 0.01f;

	const int kEqualizersColumnCount = 7;
	const int kEqualizersRowCount = 5;
	const int kFakeMarksRowCount = 1;
	const int kErrorColumnIndex = 3;
	
	const float kElementsHorizontalRelativeGap = 0.021053f;
	const float kElementsVerticalRelativeGap = 0.03125f;

	public JamMarkInterpreter()
	{
	}
	
	/// <summary>
	/// Always calls the delegate, with -1 when any cell is Mixed or the grid fails validation.
	/// </summary>
	public void startAnalysis(JamMarkDataHolder data, 
		                      long timeStamp, 
		                      JamMarkInterpretedDelegate markInterpretedDelegate, 
		                      PlaylistsDataHolder.eBottleType bottleType, 
		                      GameObject targetQuad)
	{
		// Reads the colour (white or coloured) of every element of the marker grid.
		
		JamMarkDataHolder.eColorType[,] equalizersColor = new JamMarkDataHolder.eColorType[kEqualizersColumnCount, kEqualizersRowCount];

		bool colorMixingError = false;
		int resPlaylistID = -1;

		// - For each column and row, get the colour of the element. A mixed colour stops the analysis.
		for (int  columnIndex= 0; columnIndex < kEqualizersColumnCount; columnIndex++ )
		{
			for (int rowIndex = 0; rowIndex < kEqualizersRowCount; rowIndex++ )
			{			
				JamMarkDataHolder.eColorType currentColor = data.rectangleColor_Circle(getElementStartCoords(rowIndex, columnIndex), getElementsSize());

				if (currentColor == JamMarkDataHolder.eColorType.Mixed)
				{
					colorMixingError = true;
					break;
				}
				
				equalizersColor[columnIndex, rowIndex] = currentColor;
			}

			if (colorMixingError)
			{
				break;
			}
		}
		
		// - If the data is potentially okay, get the playlist ID based off colour data
		if (!colorMixingError && dataIsPotentiallyOk(equalizersColor))
		{
			System.Collections.Generic.List<int> marksRead = readMarks(equalizersColor);
			if (marksRead.Count == kEqualizersColumnCount)
			{
				resPlaylistID = getPlayListID(marksRead);
			}
		}

		markInterpretedDelegate(timeStamp, resPlaylistID, targetQuad);
	}
	
	/// <summary>
	/// In order: the base row must be all white, at least one non-check column must be all white,
	/// then the fixed reference pattern passes at once; anything else must pass the checksum.
	/// </summary>
	private bool dataIsPotentiallyOk(JamMarkDataHolder.eColorType[,] colorData)
	{
		bool res = true;

		// Make sure the base row is all white to start with, otherwise there's a problem.
		for (int rowIndex = 0; rowIndex < kFakeMarksRowCount; rowIndex++ )
		{
			for (int colIndex = 0; colIndex < kEqualizersColumnCount; colIndex++ )
			{
				if (colorData[colIndex, rowIndex] != JamMarkDataHolder.eColorType.White)
				{
					res = false;
					break;
				}
			}
		}

		// If the base pattern is right, check the rest of the table.
		if (res)
		{
			res = false;
			
			// At least one column other than the error column must be completely white.
			for ( int colIndex = 0; colIndex < kEqualizersColumnCount; colIndex++ )
			{
				if (colIndex != kErrorColumnIndex) 
				{
					bool isColumnEmpty = true;
					for ( int rowIndex = 0; rowIndex < kEqualizersRowCount; rowIndex++ )
					{
						if (colorData[colIndex, rowIndex] != JamMarkDataHolder.eColorType.White)
						{
							isColumnEmpty = false;
							break;
						}
					}
					
					if (isColumnEmpty)
					{
						res = true;
						break;
					}
				}
			}
		}
		
		if (res)
		{
			// Define the colours of the reference pattern.
			var white = JamMarkDataHolder.eColorType.White;
			var color = JamMarkDataHolder.eColorType.Colored;

			JamMarkDataHolder.eColorType[,] desiredColors = new JamMarkDataHolder.eColorType[kEqualizersColumnCount, kEqualizersRowCount] {
				// These are all the columns, and what the column *should* look like, read as 0 to 4.

				// --- 1st is 0
				{
					white, color, color, color, color 
				},
				
				// --- 2nd is 4
				{
					white, white, white, white, white 
				},
				
				// --- 3rd is 4
				{
					white, white, white, white, white 
				},
				
				// --- 4th is 1
				{
					white, white, color, color, color 
				},
				
				// --- 5th is 4
				{
					white, white, white, white, white 
				},
				
				// --- 6th is 4
				{
					white, white, white, white, white 
				},
				
				// --- 7th is 3
				{
					white, white, white, white, color 
				}
			};
			
			bool desiredEqualsColorData = true;
		
			// Compare the read data with the reference pattern.
			for (int row = 0; row < kEqualizersRowCount; row++)
			{
				for( int column = 0; column < kEqualizersColumnCount; column++)
				{
					if( colorData[column, row] != desiredColors[column, row] )
					{
						desiredEqualsColorData = false;
						break;
					}
				} 
				
				if( !desiredEqualsColorData ) 
				{
					break;
				}
			}

			// If the data is the reference pattern, it is accepted.
			if (desiredEqualsColorData)
			{
				return res;
			}
			
			// Otherwise count the white elements above the base row in each column, separately
			// for the error column and the other columns.
			int numValWithZero = 0;
			int numErrorColumnValWithZero = 0;

			for(int col = 0; col < kEqualizersColumnCount; col++)
			{
				// Skips the base row; stops at the first coloured element of the column.
				for(int row = 1; row < kEqualizersRowCount; row++)
				{
					if( colorData[col, row] != white ) 
					{
						break;
					}

					if(col == kErrorColumnIndex)
					{
						numErrorColumnValWithZero++;
					}
					else
					{
						numValWithZero++;
					}
				}
			}

			// The error column acts as a checksum of the other columns.
			res = numValWithZero % kEqualizersRowCount == numErrorColumnValWithZero;
		}
		

		return res;
	}
	
	
	/// <summary>
	/// Counting stops at the first non-white cell, so white, coloured, white reads as 1; each value
	/// is 0 to 4.
	/// </summary>
	private System.Collections.Generic.List<int> readMarks(JamMarkDataHolder.eColorType[,] colorData)
	{
		// Returns, for each column, how many white elements it has above the base row.
		
		var res = new System.Collections.Generic.List<int>();

		// Go horizontally through each column
		for (int colIndex = 0; colIndex < kEqualizersColumnCount; colIndex++)
		{
			// And vertically through each row
			int whiteCount = 0;
			for (int row = 1; row < kEqualizersRowCount; row++)
			{
				// Count until we don't see a white.
				if( colorData[colIndex, row] == JamMarkDataHolder.eColorType.White )
				{
					whiteCount++;
				}
				else
				{
					break;
				} 
			}

			// We then count how many whites we have from 0 to 4 and add them to the list.
			res.Add(whiteCount);
		}
		
		return res;
	}

	// Builds the playlist ID as a base-5 number from the values read in each column,
	// skipping the error column.
	private int getPlayListID(System.Collections.Generic.List<int> notesRead)
	{
		// Start off zero'd out with an error value if nothing was read.
		var res = notesRead.Count > 0 ? 0 : -1;
		
		for(int i = notesRead.Count - 1; i >= 0; i--)
		{
			// Skip the error column.
			if (i == kErrorColumnIndex) continue;
			
			// The power of 5 each column is worth; columns before the error column
			// move down by one so that no power is left out.
			var power = notesRead.Count - 1 - i - (i < kErrorColumnIndex ? 1 : 0);
			res += notesRead[i] * Mathf.RoundToInt(Mathf.Pow(kEqualizersRowCount, power));
		}
		
		return res;
	}
	
	private Vector2 getElementsSize()
	{
		// Relative size of one element of the marker grid.
		return new Vector2(0.12481172f, 0.175f);
	}
	
	/// <summary>
	/// Rows and columns move one element plus one gap from the marker origin; column 6 starts at
	/// about 6 * 0.1459 = 0.875 and ends near 1.0, inside the rectangle.
	/// </summary>
	private Vector2 getElementStartCoords(int row, int column)
	{
		// Relative start position of an element, based on the element size plus the gap
		// between neighbouring elements.
		var elemSize = getElementsSize() + new Vector2(kElementsHorizontalRelativeGap, kElementsVerticalRelativeGap);
		return new Vector2( elemSize.x*column, elemSize.y*row );
	}
	
	/// <summary>
	/// Draws a diagonal for White cells and the other diagonal for Mixed cells; Colored cells are
	/// left bare. Index and drawing exceptions are logged and swallowed so debugging can't stop a
	/// run.
	/// </summary>
	public void startMarkingRecsOnTexture(JamMarkDataHolder data, long timeStamp, JamMarkInterpretedDelegate markInterpretedDelegate, Texture2D debugTexture, PlaylistsDataHolder.eBottleType bottleType)
	{
		try{
		
		for(int  column = 0; column < kEqualizersColumnCount; column++ )
		{
			for(int row = 0; row < kEqualizersRowCount; row++ )
			{			
				var column_row_Color = data.rectangleColor_Circle(getElementStartCoords(row, column), getElementsSize());
				
				var elStartCoord = getElementStartCoords(row, column);
				var elSize = getElementsSize();
				
				var p0 = data.convertRelativToRawCoord( elStartCoord );
				var p1 = data.convertRelativToRawCoord( elStartCoord + new Vector2(0, elSize.y) );
				var p2 = data.convertRelativToRawCoord( elStartCoord + elSize );
				var p3 = data.convertRelativToRawCoord( elStartCoord + new Vector2(elSize.x, 0) );
				
				if(column_row_Color == JamMarkDataHolder.eColorType.White)
				{
					drawLine(debugTexture, Color.cyan, data.returnXIndex(p0), data.returnYIndex(p0), data.returnXIndex(p2), data.returnYIndex(p2));
				}
				else if(column_row_Color == JamMarkDataHolder.eColorType.Mixed)
				{
					drawLine(debugTexture, Color.cyan, data.returnXIndex(p1), data.returnYIndex(p1), data.returnXIndex(p3), data.returnYIndex(p3));
				}
			}
		}
		
		debugTexture.Apply();
		}
		catch(SystemException e)
		{
			Debug.Log("ZEXCEPTION - Caught debug marking error ("+bottleType.ToString()+"): " + e.Message);
		}
	}
	
	/// <summary>
	/// Only draws when the start x is at or below the end x. When both x values are equal the
	/// division is by zero.
	/// </summary>
	private void drawLine(Texture2D texture, Color lineColor, int startIndexX, int startIndexY, int endIndexX, int endIndexY)
	{
		for(int x = startIndexX; x <= endIndexX; x++)
		{
			// Linear interpolation between the start and end point.
			int y = startIndexY + Mathf.RoundToInt ( (float)(x - startIndexX)*(float)(endIndexY - startIndexY)/(endIndexX - startIndexX) );
			
			texture.SetPixel(x, y, lineColor);
		}
	}
	
	// --- STRING DEBUGGING/LOGGING FUNCTION
	
	private void printColorData(JamMarkDataHolder.eColorType[,] colorData)
	{
		string res = "Color Data: \n";
		for(int row = colorData.GetLength(1) - 1; row >= 0; row--)
		{
			for (int column = 0; column < colorData.GetLength(0); column++)
			{
				res += string.Format("{0,15}", colorData[column, row].ToString());
			}
			
			res += "\n";
		}
		
		Debug.Log(res);
	}
}
