/*
 * Holds one scan line as alternating runs of dark and light pixels. LoadRuns builds the runs and
 * color counts from a pixel row, Invert mirrors them so decoders can read the line backwards, and
 * NextRunAfter with CountBlackRunsBefore lets a decoder find a black run to start from and how
 * many black runs remain. Runs returns the current list itself, and Invert replaces it with a new
 * list, so the order seen through Runs follows the current orientation.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Neodynamic.SDK.BarcodeReader;

internal sealed class ScanLine
{
    //fields

    //length of the scan line
    int width;
    //indicates if the runs are inverted
    bool isReversed;

    /// <summary>
    /// Set by LoadRuns and left unchanged by Invert, which only reorders runs.
    /// </summary>
    int blackElementsCount;
    int whiteElementsCount;

    List<BarRun> elementsList = new List<BarRun>();

    //constructor
    internal ScanLine(byte[] Data)
    {
        LoadRuns(Data);
    }

    internal int TotalLength()
    {
        return this.width;
    }

    internal int BlackCount()
    {
        return this.blackElementsCount;
    }

    internal int WhiteCount()
    {
        return this.whiteElementsCount;
    }

    internal bool IsInverted()
    {
        return this.isReversed;
    }

    internal List<BarRun> Runs()
    {
        return this.elementsList;
    }

    /// <summary>
    /// Returns the run that starts at the given position.
    /// </summary>
    /// <param name="index"></param>
    /// <returns></returns>
    internal BarRun FindRunStartingAt(int index)
    {
        // Searches by pixel position, not list index; with no match it returns a run whose start
        // and width are -1, the same marker NextRunAfter uses.
        for (int i = 0; i < this.elementsList.Count; i++)
        {
            BarRun e = elementsList[i];
            if (e.startPosition == index)
            {
                return e;
            }
        }

        return new BarRun(-1, -1, false);
    }
    /// <summary>
    /// Gets the first black run at or after index.  Returns the run and outputs the number of
    /// black runs from it on (remainingBlackRuns) and its index (i).
    /// Note: index starts at zero.
    /// </summary>
    /// <param name="index"></param>
    /// <param name="remainingBlackRuns"></param>
    /// <param name="i"></param>
    /// <returns></returns>
    internal BarRun NextRunAfter(int index, out int remainingBlackRuns, out int i)
    {
        // When nothing is found, i keeps the given index and remainingBlackRuns is 0.
        i = index;
        int totalCount = this.elementsList.Count;
        if (index < totalCount)
        {
            int tmpindex = index;
            // LoadRuns starts a new run on each color change, so when the run at index is light
            // the next one is dark.
            if (elementsList[tmpindex].isBlack == false)
            {
                tmpindex++;
            }

            if (tmpindex < totalCount)
            {
                i = tmpindex;

                // The count includes the found run itself: with black runs at list indexes 0, 2
                // and 4 and a start at 2, the result is 3 - 1 = 2.
                remainingBlackRuns = this.BlackCount() - CountBlackRunsBefore(tmpindex);

                return elementsList[tmpindex];
            }
        }

        remainingBlackRuns = 0;

        // The start position -1 tells the decoders that no black run is left.
        return new BarRun(-1, -1, false);
        
    }

    internal void LoadRuns(byte[] Data)
    {
        // Null or empty data returns early and leaves runs and counts from an earlier load in
        // place.
        if (Data == null || Data.Length <= 0)
        {
            return;
        }
        
        elementsList.Clear();

        int length = Data.Length; 
        this.width = length;

        int moduleStart = 0;
        // A zero byte counts as dark, any other value as light.
        bool isBlack = Data[0] == 0;

        int moduleWidth = 1;
        int totalBlacks = 0;
        int totalWhites = 0;

        // Each change of color closes the current run. Example: bytes 0, 0, 255, 255, 255, 0 give
        // black (0, 2), white (2, 3) and black (5, 1), with 2 black and 1 white.
        for (int i = 1; i < length; i++)
        {
            if (isBlack == (Data[i] == 0))
            {
                moduleWidth++;
            }
            else
            {
                elementsList.Add(new BarRun(moduleStart, moduleWidth, isBlack));
                totalBlacks += isBlack ? 1 : 0;
                totalWhites += isBlack ? 0 : 1;

                moduleStart = i;
                isBlack = Data[i] == 0;
                moduleWidth = 1;
            }
        }

        //add the last element
        elementsList.Add(new BarRun(moduleStart, moduleWidth, isBlack));
        totalBlacks += isBlack ? 1 : 0;
        totalWhites += isBlack ? 0 : 1;

        //set the values
        this.blackElementsCount = totalBlacks;
        this.whiteElementsCount = totalWhites;
        // Freshly loaded runs are in reading order.
        this.isReversed = false;
        
    }

    internal void Invert()
    {
        int count = this.elementsList.Count;
        if (count > 0)
        {
            List<BarRun> reverseList = new List<BarRun>();

            for (int i = count - 1; i >= 0; i--)
            {
                // Mirrors each run: its start becomes total length minus its end. With length 6,
                // black (5, 1) becomes (0, 1), white (2, 3) becomes (1, 3) and black (0, 2)
                // becomes (4, 2). Widths and colors stay the same, and inverting twice restores
                // the list.
                reverseList.Add(new BarRun(this.TotalLength() - (this.elementsList[i].startPosition + this.elementsList[i].width), this.elementsList[i].width, this.elementsList[i].isBlack));
            }

            this.elementsList = reverseList;
        }

        // The flag toggles even when there are no runs.
        this.isReversed = !this.isReversed; 
    }
    
    
    /// <summary>
    /// Gathers the black run widths in the current order and hashes them with
    /// HashCombiner.HashSequence, so the key depends on orientation; with no runs it returns -1.
    /// </summary>
    internal int ComputeBlackWidthKey()
    {
        if (this.elementsList != null && this.elementsList.Count > 0)
        {
            int[] arrData = new int[this.blackElementsCount];

            int j = 0;
            int totalElements = this.blackElementsCount + this.whiteElementsCount;
            for (int i = 0; i < totalElements; i++)
            {
                if (this.elementsList[i].isBlack)
                {
                    arrData[j] = this.elementsList[i].width;
                    j++;
                }
            }

            return HashCombiner.HashSequence(arrData);
        }

        return -1;
    }
    
    //Gets the number of black runs before the run indicated by "index"
    internal int CountBlackRunsBefore(int index)
    {
        if (this.elementsList != null && this.elementsList.Count > 0)
        {
            int blackRuns = 0;
            // Counts black runs at list indexes below index, in the current orientation.
            for (int i = 0; i < index; i++)
            {
                if (this.elementsList[i].isBlack)
                    blackRuns++;
            }

            return blackRuns;

        }

        return 0;
    }

    public override string ToString()
    {
        return GetTextRepresentation();
    }

    /// <summary>
    /// Lists position, width and color for each run, tab-separated, then the black and white
    /// totals.
    /// </summary>
    string GetTextRepresentation()
    {
        int elementCount = this.elementsList.Count;
        if (elementCount == 0)
        {
            return "RowData is empty.";
        }
        else
        {
            StringBuilder result = new StringBuilder("RowData Info:");
            result.Append(Environment.NewLine);
            result.Append("Pos" + '\t' + "Width" + '\t' + "IsBlack");
            result.Append(Environment.NewLine);
            for (int i = 0; i < elementCount; i++)
            {
                result.Append(elementsList[i].startPosition.ToString());
                result.Append('\t');
                result.Append(elementsList[i].width.ToString());
                result.Append('\t');
                result.Append(elementsList[i].isBlack ? "Black" : "White");
                result.Append(Environment.NewLine);
            }

            result.Append("Blacks: ");
            result.Append(blackElementsCount.ToString());
            result.Append(Environment.NewLine);
            result.Append("Whites: ");
            result.Append(whiteElementsCount.ToString());
            result.Append(Environment.NewLine);
            return result.ToString();
        }
    }
}
