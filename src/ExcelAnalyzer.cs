/*
 * Reports whether any cell value in an Excel workbook on disk contains a given text or regex
 * match. Each call loads the workbook anew, searches its worksheets in order, and returns true at
 * the first hit or false once all sheets are checked; the methods share no state.
 */
using System;
using System.Text.RegularExpressions;
using Aspose.Cells;

namespace PelvaDex
{
    /// <summary>
    /// Wrapper around Excel Analysis
    /// </summary>
    public class ExcelAnalyzer
    {
        public bool TextExists(String fileName, string text)
        {
            // An empty file name or text returns false without opening any file.
            if (String.IsNullOrEmpty(fileName) || String.IsNullOrEmpty(text))
            {
                return false;
            }
            Workbook workbook = new Workbook(fileName);
            foreach (Worksheet worksheet in workbook.Worksheets)
            {
                FindOptions findOptions = new FindOptions();
                // Plain search, so regex symbols in text are matched literally.
                findOptions.RegexKey = false;
                findOptions.LookInType = LookInType.Values;
                findOptions.LookAtType = LookAtType.Contains;
                // A null previous cell starts the search from the sheet's first cell.
                Aspose.Cells.Cell cell = null;
                Aspose.Cells.Cell cellFound = worksheet.Cells.Find(text, cell, findOptions);
                if (cellFound != null)
                {
                    return true;
                }
            }
            return false;
        }

        public bool RegexExists(String fileName, Regex pattern)
        {
            // Only the file name is checked; a null pattern is passed to Find as is.
            if (String.IsNullOrEmpty(fileName))
            {
                return false;
            }
            Workbook workbook = new Workbook(fileName);
            foreach (Worksheet worksheet in workbook.Worksheets)
            {
                FindOptions findOptions = new FindOptions();
                findOptions.RegexKey = true;
                findOptions.LookInType = LookInType.Values;
                findOptions.LookAtType = LookAtType.Contains;
                Aspose.Cells.Cell cell = null;
                Aspose.Cells.Cell cellFound = worksheet.Cells.Find(pattern, cell, findOptions);
                if (cellFound != null)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
