/*
 * Stand-in for the enums of Excel's interop assembly and of Office's shared library
 * (Microsoft.Office.Core) that the add-in uses, with Excel's own numeric values.
 */
namespace Microsoft.Office.Interop.Excel
{
    public enum XlReferenceStyle { xlA1 = 1, xlR1C1 = -4150 }
    public enum XlHAlign { xlHAlignGeneral = 1, xlHAlignLeft = -4131, xlHAlignCenter = -4108, xlHAlignRight = -4152, xlHAlignJustify = -4130 }
    public enum XlVAlign { xlVAlignTop = -4160, xlVAlignCenter = -4108, xlVAlignBottom = -4107, xlVAlignJustify = -4130 }
    public enum XlBordersIndex { xlDiagonalDown = 5, xlDiagonalUp = 6, xlEdgeLeft = 7, xlEdgeTop = 8, xlEdgeBottom = 9, xlEdgeRight = 10, xlInsideVertical = 11, xlInsideHorizontal = 12 }
    public enum XlLineStyle { xlContinuous = 1, xlDash = -4115, xlDot = -4118, xlDouble = -4119, xlLineStyleNone = -4142 }
    public enum XlBorderWeight { xlHairline = 1, xlThin = 2, xlMedium = -4138, xlThick = 4 }
    public enum XlSheetVisibility { xlSheetVisible = -1, xlSheetHidden = 0, xlSheetVeryHidden = 2 }
    public enum XlDeleteShiftDirection { xlShiftToLeft = -4159, xlShiftUp = -4162 }
    public enum XlInsertShiftDirection { xlShiftDown = -4121, xlShiftToRight = -4161 }
    public enum XlDirection { xlDown = -4121, xlToLeft = -4159, xlToRight = -4161, xlUp = -4162 }
    public enum XlCellType { xlCellTypeBlanks = 4, xlCellTypeComments = -4144, xlCellTypeConstants = 2, xlCellTypeFormulas = -4123, xlCellTypeLastCell = 11, xlCellTypeVisible = 12 }
    public enum XlSpecialCellsValue { xlNumbers = 1, xlTextValues = 2, xlLogical = 4, xlErrors = 16 }
    public enum XlCutCopyMode { xlCopy = 1, xlCut = 2 }
    public enum XlLookAt { xlWhole = 1, xlPart = 2 }
    public enum XlSearchOrder { xlByRows = 1, xlByColumns = 2 }
    public enum XlErrorChecks { xlEvaluateToError = 1, xlTextDate = 2, xlNumberAsText = 3, xlInconsistentFormula = 4, xlOmittedCells = 5, xlUnlockedFormulaCells = 6, xlEmptyCellReferences = 7 }
}

namespace Microsoft.Office.Core
{
    public enum MsoTriState { msoTrue = -1, msoFalse = 0, msoCTrue = 1, msoTriStateMixed = -2, msoTriStateToggle = -3 }
    public enum MsoTextOrientation { msoTextOrientationHorizontal = 1, msoTextOrientationUpward = 2, msoTextOrientationDownward = 3 }
    public enum MsoAutoSize { msoAutoSizeMixed = -2, msoAutoSizeNone = 0, msoAutoSizeShapeToFitText = 1, msoAutoSizeTextToFitShape = 2 }
}
