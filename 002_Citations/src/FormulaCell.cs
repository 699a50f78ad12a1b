/*
 * What FormulaFormatter reads a formula through: a cell, its sheet, the sheet's workbook and a range
 * of cells. The member names are the ones FormulaFormatter calls. The add-in implements them over Excel cells;
 * tests implement them over an in-memory grid.
 */
using System.Collections.Generic;

namespace Citations
{
    /// <summary>Kind of a CellValue; Blank is the default, so CellValue.Empty is blank.</summary>
    public enum ValueKind
    {
        Blank,
        Number,
        Text,
        Boolean,
        Error
    }

    public abstract class FormulaCell
    {
        /// <summary>The sheet that holds the cell.</summary>
        public abstract Sheet GetSheet();

        /// <summary>The cell's address, unique within its sheet.</summary>
        public abstract string GetAddress();

        /// <summary>True when the cell holds a formula.</summary>
        public abstract bool HasFormula();

        /// <summary>The formula in A1 form with ',' between arguments, starting with '='.</summary>
        public abstract string GetFormula();

        /// <summary>The cell's current value.</summary>
        public abstract CellValue GetValue();
    }

    public abstract class Sheet
    {
        /// <summary>The sheet's name.</summary>
        public abstract string GetName();

        /// <summary>The cells at an address or defined name, or null when it does not resolve.</summary>
        public abstract CellRange GetRange(string address);

        /// <summary>The workbook that holds the sheet.</summary>
        public abstract Book GetBook();

        /// <summary>Evaluates a formula ('=' and an expression) in this sheet.</summary>
        public abstract CellValue Evaluate(string formula);
    }

    public abstract class Book
    {
        /// <summary>The sheet of that name, or null when there is none.</summary>
        public abstract Sheet GetSheet(string name);
    }

    public abstract class CellRange
    {
        /// <summary>The number of cells.</summary>
        public abstract int GetCount();

        /// <summary>The cells, in order.</summary>
        public abstract IEnumerable<FormulaCell> GetCells();
    }
}
