/*
 * Tests FormulaFormatter, which rewrites a cell's formula with its references replaced by the
 * referenced cells' formulas or values, and R1C1Parser's scan of relative references. Grid, Page,
 * Range and Cell implement Book, Sheet, CellRange and FormulaCell over dictionaries, so the
 * formatter walks sheets, ranges and cells as it would in a workbook. Each Set stores a formula
 * together with the value Excel would have computed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Citations;
using Xunit;

public class CitationsFormulaTests
{
    // An in-memory workbook for FormulaFormatter: cells hold a formula and the value Excel computed for it.
    class Grid : Book
    {
        public readonly Dictionary<string, Page> Pages = new Dictionary<string, Page>();
        /// <summary>
        /// Indexing creates a sheet on first use, but GetSheet returns null for an unknown name, so
        /// the formatter sees a missing sheet as absent.
        /// </summary>
        public Page this[string name] => Pages.TryGetValue(name, out var page) ? page : Pages[name] = new Page(this, name);
        public override Sheet GetSheet(string name) => Pages.TryGetValue(name, out var page) ? page : null;
    }

    class Page : Sheet
    {
        readonly Grid grid; readonly string name;
        /// <summary>
        /// Addresses ignore case, so "a1" and "A1" reach the same cell.
        /// </summary>
        public readonly Dictionary<string, Cell> Cells = new Dictionary<string, Cell>(StringComparer.OrdinalIgnoreCase);
        public Page(Grid grid, string name) { this.grid = grid; this.name = name; }
        public void Set(string address, string formula, double value) => Cells[address] = new Cell(this, address, formula, CellValue.FromNumber(value));
        public void Set(string address, CellValue value) => Cells[address] = new Cell(this, address, null, value);
        public override string GetName() => name;
        // A cell, or a range down one column ("A1:A3").
        public override CellRange GetRange(string address)
        {
            // Strips $ and splits at the colon, then reads the column as the first character of
            // the first end and the rows from the rest: "A1:A3" gives A1, A2, A3. Cells never Set
            // are skipped, and a range with none yields null.
            string[] ends = address.Replace("$", "").Split(':');
            int first = int.Parse(ends[0].Substring(1)), last = int.Parse(ends[ends.Length - 1].Substring(1));
            var cells = Enumerable.Range(first, last - first + 1).Select(row => ends[0].Substring(0, 1) + row)
                .Where(Cells.ContainsKey).Select(key => (FormulaCell)Cells[key]).ToList();
            return cells.Count == 0 ? null : new Range(cells);
        }
        public override Book GetBook() => grid;
        /// <summary>
        /// Evaluate throws, so the formatter can only use the stored formulas and values here.
        /// </summary>
        public override CellValue Evaluate(string formula) => throw new NotSupportedException();
    }

    class Range : CellRange
    {
        readonly List<FormulaCell> cells;
        public Range(List<FormulaCell> cells) { this.cells = cells; }
        public override int GetCount() => cells.Count;
        public override IEnumerable<FormulaCell> GetCells() => cells;
    }

    class Cell : FormulaCell
    {
        readonly Page page; readonly string address, formula; readonly CellValue value;
        public Cell(Page page, string address, string formula, CellValue value) { this.page = page; this.address = address; this.formula = formula; this.value = value; }
        public override Sheet GetSheet() => page;
        public override string GetAddress() => address;
        public override bool HasFormula() => formula != null;
        public override string GetFormula() => formula;
        public override CellValue GetValue() => value;
    }

    [Fact]
    public void FormatExpandsReferencesIntoFormulasAndValues()
    {
        var grid = new Grid();
        grid["Main"].Set("A1", "=B1+C1*2", 3.17);
        grid["Main"].Set("B1", CellValue.FromText("2,5"));
        grid["Main"].Set("C1", "='My Data'!A1", 1 / 3d);
        grid["My Data"].Set("A1", "=$A$2", 1 / 3d);
        grid["My Data"].Set("A2", CellValue.FromNumber(1 / 3d));

        // Traced: B1 holds the text "2,5" and prints as 2.5; C1 refers to 'My Data'!A1, whose
        // formula =$A$2 leads to the plain value 1/3, printed as 0.33.
        Assert.Equal("=2.5+0.33*2", new FormulaFormatter().Format(grid["Main"].Cells["A1"]));

        var data = grid["Data"];
        data.Set("A1", CellValue.FromNumber(2));
        data.Set("A2", CellValue.FromNumber(3));
        data.Set("A3", CellValue.FromNumber(4));
        data.Set("B1", "=SUM(A1:A3)", 9);
        data.Set("B2", "=A1*A2+1", 7);
        data.Set("B3", "=AVERAGE(A1:A3)", 3);
        data.Set("B4", "=B2*(A1+A3)", 42);
        // SUM over A1:A3 becomes the parenthesised sum of its values and AVERAGE that sum divided
        // by the count 3. In B4, B2's formula 2*3+1 appears in parentheses because it is
        // multiplied.
        Assert.Equal("=(2+3+4)", new FormulaFormatter().Format(data.Cells["B1"]));
        Assert.Equal("=(2+3+4)/3", new FormulaFormatter().Format(data.Cells["B3"]));
        Assert.Equal("=(2*3+1)*(2+4)", new FormulaFormatter().Format(data.Cells["B4"]));
    }

    [Fact]
    public void FormatShowsTheValueAtACycleAndPastTheDepthLimit()
    {
        var grid = new Grid();
        grid["S"].Set("A1", "=B1+1", 7);
        grid["S"].Set("B1", "=A1*2", 14);
        // A1 expands to B1's formula =A1*2; meeting A1 again closes a cycle, so its stored value 7
        // is printed: 7*2+1.
        Assert.Equal("=7*2+1", new FormulaFormatter().Format(grid["S"].Cells["A1"]));

        // Sixty cells, each referring to the next and holding its own row as its value. The
        // expected text is the value of row MaxDepth + 2, so the formatter must stop at its depth
        // limit and print that cell's stored value; this holds only while MaxDepth + 2 is at most
        // 60.
        for (int row = 1; row <= 60; row++)
            grid["S"].Set("C" + row, "=C" + (row + 1), row);
        Assert.Equal("=" + (FormulaFormatter.MaxDepth + 2), new FormulaFormatter().Format(grid["S"].Cells["C1"]));
    }

    [Fact]
    public void ParseRelativeRefsReportsAbsoluteAndOutOfBlockRows()
    {
        // With current row 10 and block rows 8 to 12: R5C1 is reported as absolute; R[-3]C is row
        // 7, outside, and is reported; R[1]C (11) and RC (10) lie inside and are dropped; the
        // other sheet's range and the quoted "R2C2" are ignored; the local range gives rows 1 and
        // 2.
        var refs = R1C1Parser.ParseRelativeRefs(
            "=R5C1+R[-3]C+R[1]C+SUM(Other!R[-9]C:R[-8]C)&\"R2C2\"+SUM(R[-9]C:R[-8]C)+ROUND(RC,0)", 10, 8, 12);

        Assert.Equal(new[] { (5, true), (7, false), (1, false), (2, false) }, refs.Select(r => (r.Row(), r.IsAbsolute())));
    }
}
