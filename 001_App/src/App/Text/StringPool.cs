/*
 * The add-in's own texts, behind numbered getters. Each getter returns its own name, except where a
 * job needs the value itself; such a getter carries a one-line comment saying what needs it.
 */
namespace App.Text;

internal static class StringPool
{
    public static string DefaultPurchaseUrl() => nameof(DefaultPurchaseUrl);
    public static string FK() => nameof(FK);
    public static string FL() => nameof(FL);
    public static string FM() => nameof(FM);
    public static string FN() => nameof(FN);
    public static string FO() => nameof(FO);
    public static string Fk() => nameof(Fk);
    public static string Fl() => nameof(Fl);
    public static string Fm() => nameof(Fm);
    public static string Fn() => nameof(Fn);
    // Plan that Ribbon.PaidCommand asks the licence gate for: the base product
    public static string GetPaidFeatureKey() => App.Excel.LicenseGate.BasePlanId;
    // Ribbon markup that Ribbon.GetCustomUI returns: the control ids are the getters Ribbon.cs looks up, the callbacks its methods; labels stay placeholders
    public static string GetString0() =>
        "<customUI xmlns=\"http://schemas.microsoft.com/office/2009/07/customui\" onLoad=\"OnRibbonLoad\">" +
        "<commands><command idMso=\"Paste\" onAction=\"OnPasteCommand\"/></commands><ribbon><tabs><tab idMso=\"TabAddIns\">" +
        $"<group id=\"{GetString4()}\" label=\"{GetString4()}\" getImage=\"GetImage\">" +
        $"<toggleButton id=\"{GetString5()}\" label=\"{GetString5()}\" size=\"large\" getImage=\"GetImage\" getPressed=\"GetPanelPressed\" onAction=\"OnPanelToggle\"/>" +
        $"<button id=\"{GetString12()}\" label=\"{GetString12()}\" size=\"large\" getImage=\"GetImage\" onAction=\"OnWorkspace\"/>" +
        $"<button id=\"{GetString13()}\" label=\"{GetString13()}\" getImage=\"GetImage\" onAction=\"OnNoteAdd\"/>" +
        $"<button id=\"{GetString7()}\" label=\"{GetString7()}\" getImage=\"GetImage\" onAction=\"OnNoteDelete\"/>" +
        $"<button id=\"{GetString9()}\" label=\"{GetString9()}\" getImage=\"GetImage\" onAction=\"OnExpand\"/>" +
        $"<button id=\"{GetString8()}\" label=\"{GetString8()}\" getImage=\"GetImage\" onAction=\"OnSettings\"/>" +
        $"<toggleButton id=\"{GetString10()}\" label=\"{GetString10()}\" getImage=\"GetImage\" getPressed=\"GetToolsPressed\" onAction=\"OnToolsToggle\"/>" +
        $"<separator id=\"{GetString15()}\" getVisible=\"GetToolsVisible\"/>" +
        $"<button id=\"{GetString16()}\" label=\"{GetString16()}\" getImage=\"GetImage\" getVisible=\"GetToolsVisible\" onAction=\"OnNoteToggle\"/>" +
        $"<button id=\"{GetString17()}\" label=\"{GetString17()}\" getImage=\"GetImage\" getVisible=\"GetToolsVisible\" onAction=\"OnVor\"/></group>" +
        $"<group id=\"{GetString11()}\" label=\"{GetString11()}\" getImage=\"GetImage\">" +
        $"<button id=\"{GetString6()}\" label=\"{GetString6()}\" size=\"large\" getImage=\"GetImage\" onAction=\"OnLicense\"/>" +
        $"<button id=\"{GetString14()}\" label=\"{GetString14()}\" size=\"large\" getImage=\"GetImage\" onAction=\"OnAbout\"/>" +
        "</group></tab></tabs></ribbon></customUI>";
    public static string GetString1() => nameof(GetString1);
    public static string GetString2() => nameof(GetString2);
    public static string GetString3() => nameof(GetString3);
    public static string GetString4() => nameof(GetString4);
    public static string GetString5() => nameof(GetString5);
    public static string GetString6() => nameof(GetString6);
    public static string GetString7() => nameof(GetString7);
    public static string GetString8() => nameof(GetString8);
    public static string GetString9() => nameof(GetString9);
    public static string GetString10() => nameof(GetString10);
    public static string GetString11() => nameof(GetString11);
    public static string GetString12() => nameof(GetString12);
    public static string GetString13() => nameof(GetString13);
    public static string GetString14() => nameof(GetString14);
    public static string GetString15() => nameof(GetString15);
    public static string GetString16() => nameof(GetString16);
    public static string GetString17() => nameof(GetString17);
    // The empty string that the code uses as "none" (`?? GetString18()`, `Length > 0`).
    public static string GetString18() => "";
    // Quote around a sheet name in a reference formula (SheetMerger, SheetHelpers)
    public static string GetString19() => "'";
    // That quote doubled inside a sheet name
    public static string GetString20() => "''";
    // Closing quote and the bang before the cell part of such a reference
    public static string GetString21() => "'!";
    // Leading '=' of a name's formula, which ThemeManager.ReadColor strips to parse a stored colour back
    public static string GetString22() => "=";
    public static string GetString26() => nameof(GetString26);
    public static string GetString27() => nameof(GetString27);
    public static string GetString28() => nameof(GetString28);
    public static string GetString29() => nameof(GetString29);
    // Date format the date input writes and parses back, as CitationFormatter.ParseDate reads the act dates
    public static string GetString30() => "dd.MM.yyyy";
    public static string GetString31() => nameof(GetString31);
    public static string GetString32() => nameof(GetString32);
    // Opening text of NumberSpinner's box, parsed back as its count: its first value, 1
    public static string GetString33() => "1";
    public static string GetString34() => nameof(GetString34);
    public static string GetString35() => nameof(GetString35);
    public static string GetString36() => nameof(GetString36);
    public static string GetString37() => nameof(GetString37);
    public static string GetString83() => nameof(GetString83);
    public static string GetString86() => nameof(GetString86);
    public static string GetString88() => nameof(GetString88);
    public static string GetString89() => nameof(GetString89);
    public static string GetString115() => nameof(GetString115);
    public static string GetString120() => nameof(GetString120);
    // Windows line break, turned into GetString218 before lines are split (LayoutEngine.SplitLines, dialogs)
    public static string GetString146() => "\r\n";
    // Main document part of a .docx package, read by OfficePackageTools
    public static string GetString162() => "word/document.xml";
    // WordprocessingML namespace, read by OfficePackageTools and LayoutEngine
    public static string GetString167() => "http://schemas.openxmlformats.org/wordprocessingml/2006/main";
    // WordprocessingML text element
    public static string GetString169() => "t";
    // WordprocessingML width attribute and character-scale element, read by LayoutEngine
    public static string GetString171() => "w";
    // WordprocessingML character-spacing element, read by LayoutEngine.GetOffset
    public static string GetString174() => "spacing";
    // WordprocessingML run-properties element
    public static string GetString179() => "rPr";
    // WordprocessingML font-size element (half points), read by LayoutEngine
    public static string GetString180() => "sz";
    // WordprocessingML value attribute
    public static string GetString181() => "val";
    // WordprocessingML paragraph element
    public static string GetString208() => "p";
    public static string GetString211() => nameof(GetString211);
    public static string GetString213() => nameof(GetString213);
    // Line break that joins unwrapped lines and that OfficePackageTools turns into breaks
    public static string GetString218() => "\n";
    // WordprocessingML on/off value that turns a toggle off, read by LayoutEngine.IsOn
    public static string GetString220() => "0";
    public static string GetString221() => nameof(GetString221);
    public static string GetString223() => nameof(GetString223);
    // Opens the sum that ExcelHelper writes into a room block's first row, over the rows below it
    public static string GetString224() => "=SUM(";
    // Range separator: between the two addresses of that sum, and between the column letters of a span
    public static string GetString225() => ":";
    // Closes that sum
    public static string GetString226() => ")";
    public static string GetString228() => nameof(GetString228);
    public static string GetString229() => nameof(GetString229);
    public static string GetString231() => nameof(GetString231);
    // Whole-rows address of a room's first to last row, which RoomNavigator and SheetHelpers look up in Worksheet.Rows
    public static string GetString233() => "{0}:{1}";
    public static string GetString234() => nameof(GetString234);
    public static string GetString235() => nameof(GetString235);
    // Space that joins words when LayoutEngine wraps text and separates numbers in PDF operators
    public static string GetString236() => " ";
    public static string GetString237() => nameof(GetString237);
    // Macro that WorkbookRepairer gives room marker shapes: RoomLabelCommand's [ExcelCommand] name
    public static string GetString241() => App.Excel.WorkbookRepairer.CurrentPrefix + "ToggleRoom";
    public static string GetString245() => nameof(GetString245);
    public static string GetString246() => nameof(GetString246);
    public static string GetString247() => nameof(GetString247);
    public static string GetString248() => nameof(GetString248);
    public static string GetString249() => nameof(GetString249);
    public static string GetString250() => nameof(GetString250);
    public static string GetString251() => nameof(GetString251);
    public static string GetString252() => nameof(GetString252);
    public static string GetString253() => nameof(GetString253);
    public static string GetString254() => nameof(GetString254);
    public static string GetString255() => nameof(GetString255);
    public static string GetString256() => nameof(GetString256);
    public static string GetString257() => nameof(GetString257);
    public static string GetString267() => nameof(GetString267);
    public static string GetString268() => nameof(GetString268);
    public static string GetString269() => nameof(GetString269);
    public static string GetString270() => nameof(GetString270);
    public static string GetString271() => nameof(GetString271);
    public static string GetString272() => nameof(GetString272);
    public static string GetString273() => nameof(GetString273);
    // Package part of the workspace workbook that holds its version marker (SheetMerger.WorkspaceResourceInternalVersion)
    public static string GetString274() => "docProps/custom.xml";
    public static string GetString275() => nameof(GetString275);
    // The version marker in that part: a custom property whose number is the first group
    public static string GetString276() => "name=\"WorkspaceVersion\"><vt:r8>(\\d+)<";
    public static string GetString277() => nameof(GetString277);
    // File name of an extracted copy of the workspace workbook; Excel opens it by its extension
    public static string GetString278() => "{0}.xlsx";
    public static string GetString281() => nameof(GetString281);
    public static string GetString283() => nameof(GetString283);
    public static string GetString285() => nameof(GetString285);
    // Separator of a question's areas, which QuestionSheet.SelectQuestion splits on
    public static string GetString286() => ";";
    // Name of the questions sheet, which AddQuestion and the selection status compare with
    public static string GetString287() => App.Widgets.QuestionSheet.SheetName;
    // Template file in the temp folder for a workbook never saved: a .docx so the shell opens it in its application
    public static string GetString297() => nameof(GetString297) + ".docx";
    public static string GetString298() => nameof(GetString298);
    // Reads width and height back from the settings dialog's size that GetString300 writes
    public static string GetString299() => @"(\d+)x(\d+)";
    // Settings dialog size stored in a hidden name, parsed back by GetString299
    public static string GetString300() => "{0}x{1}";
    public static string GetString301() => nameof(GetString301);
    public static string GetString304() => nameof(GetString304);
    public static string GetString307() => nameof(GetString307);
    public static string GetString308() => nameof(GetString308);
    public static string GetString309() => nameof(GetString309);
    public static string GetString310() => nameof(GetString310);
    public static string GetString311() => nameof(GetString311);
    public static string GetString312() => nameof(GetString312);
    public static string GetString313() => nameof(GetString313);
    public static string GetString326() => nameof(GetString326);
    public static string GetString328() => nameof(GetString328);
    public static string GetString336() => nameof(GetString336);
    // Package folders the folders tool makes: the attachments the act form copies, the schemes, and the acts the export writes
    public static string GetString348() => App.Excel.ExcelReportHelper.DocumentsFolderName;
    public static string GetString349() => App.Excel.ExcelReportHelper.SchemesFolderName;
    public static string GetString350() => App.Excel.ExcelReportHelper.ActsFolderName;
    // Program that OpenFolderWindow starts from the Windows folder to show the package folder
    public static string GetString351() => "explorer.exe";
    // Quote: around the folder argument of explorer.exe, and closing the text constant SetDefinedName writes
    public static string GetString352() => "\"";
    public static string GetString356() => nameof(GetString356);
    public static string GetString357() => nameof(GetString357);
    public static string GetString358() => nameof(GetString358);
    public static string GetString359() => nameof(GetString359);
    public static string GetString360() => nameof(GetString360);
    public static string GetString361() => nameof(GetString361);
    public static string GetString362() => nameof(GetString362);
    public static string GetString363() => nameof(GetString363);
    public static string GetString364() => nameof(GetString364);
    public static string GetString365() => nameof(GetString365);
    public static string GetString366() => nameof(GetString366);
    public static string GetString367() => nameof(GetString367);
    public static string GetString368() => nameof(GetString368);
    public static string GetString369() => nameof(GetString369);
    public static string GetString370() => nameof(GetString370);
    public static string GetString371() => nameof(GetString371);
    public static string GetString372() => nameof(GetString372);
    public static string GetString373() => nameof(GetString373);
    public static string GetString374() => nameof(GetString374);
    public static string GetString375() => nameof(GetString375);
    public static string GetString379() => nameof(GetString379);
    public static string GetString380() => nameof(GetString380);
    public static string GetString381() => nameof(GetString381);
    public static string GetString382() => nameof(GetString382);
    public static string GetString383() => nameof(GetString383);
    public static string GetString384() => nameof(GetString384);
    public static string GetString385() => nameof(GetString385);
    public static string GetString386() => nameof(GetString386);
    // Separator the date input puts between day, month and year, one that CitationFormatter.ParseDate splits on
    public static string GetString389() => ".";
    public static string GetString396() => nameof(GetString396);
    public static string GetString397() => nameof(GetString397);
    public static string GetString398() => nameof(GetString398);
    public static string GetString399() => nameof(GetString399);
    public static string GetString400() => nameof(GetString400);
    public static string GetString401() => nameof(GetString401);
    public static string GetString402() => nameof(GetString402);
    public static string GetString403() => nameof(GetString403);
    public static string GetString404() => nameof(GetString404);
    public static string GetString405() => nameof(GetString405);
    public static string GetString406() => nameof(GetString406);
    public static string GetString407() => nameof(GetString407);
    public static string GetString408() => nameof(GetString408);
    public static string GetString409() => nameof(GetString409);
    public static string GetString410() => nameof(GetString410);
    public static string GetString411() => nameof(GetString411);
    public static string GetString412() => nameof(GetString412);
    public static string GetString413() => nameof(GetString413);
    public static string GetString414() => nameof(GetString414);
    public static string GetString415() => nameof(GetString415);
    public static string GetString416() => nameof(GetString416);
    public static string GetString417() => nameof(GetString417);
    public static string GetString418() => nameof(GetString418);
    public static string GetString419() => nameof(GetString419);
    public static string GetString420() => nameof(GetString420);
    public static string GetString421() => nameof(GetString421);
    public static string GetString422() => nameof(GetString422);
    public static string GetString434() => nameof(GetString434);
    public static string GetString435() => nameof(GetString435);
    public static string GetString436() => nameof(GetString436);
    public static string GetString437() => nameof(GetString437);
    public static string GetString438() => nameof(GetString438);
    public static string GetString440() => nameof(GetString440);
    public static string GetString441() => nameof(GetString441);
    public static string GetString442() => nameof(GetString442);
    public static string GetString443() => nameof(GetString443);
    // Reads width and height back from the panel-size name that GetString445 writes
    public static string GetString444() => @"(\d+)x(\d+)";
    // Panel size stored per workbook in a hidden name, parsed back by GetString444
    public static string GetString445() => "=\"{0}x{1}\"";
    public static string GetString447() => nameof(GetString447);
    public static string GetString449() => nameof(GetString449);
    public static string GetString460() => nameof(GetString460);
    public static string GetString461() => nameof(GetString461);
    public static string GetString462() => nameof(GetString462);
    public static string GetString463() => nameof(GetString463);
    public static string GetString464() => nameof(GetString464);
    public static string GetString465() => nameof(GetString465);
    public static string GetString466() => nameof(GetString466);
    public static string GetString471() => nameof(GetString471);
    public static string GetString484() => nameof(GetString484);
    public static string GetString485() => nameof(GetString485);
    public static string GetString486() => nameof(GetString486);
    public static string GetString492() => nameof(GetString492);
    public static string GetString493() => nameof(GetString493);
    public static string GetString494() => nameof(GetString494);
    public static string GetString500() => nameof(GetString500);
    public static string GetString526() => nameof(GetString526);
    public static string GetString527() => nameof(GetString527);
    public static string GetString528() => nameof(GetString528);
    public static string GetString529() => nameof(GetString529);
    public static string GetString530() => nameof(GetString530);
    public static string GetString531() => nameof(GetString531);
    public static string GetString532() => nameof(GetString532);
    // Culture name that ExcelHelper hands to CultureInfo.GetCultureInfo: the empty name, the invariant culture
    public static string GetString533() => "";
    // Defined-name prefix of old workbooks that WorkbookRepairer renames
    public static string GetString534() => App.Excel.WorkbookRepairer.LegacyPrefix;
    // The add-in's defined-name prefix: WorkbookRepairer renames to it, ExcelHelper skips names with it (QuestionSheet's among them)
    public static string GetString535() => App.Excel.WorkbookRepairer.CurrentPrefix;
    // The old room macro that marker shapes of old workbooks call, repointed by WorkbookRepairer
    public static string GetString536() => App.Excel.WorkbookRepairer.LegacyPrefix + "ToggleRoom";
    public static string GetString538() => nameof(GetString538);
    public static string GetString539() => nameof(GetString539);
    public static string GetString540() => nameof(GetString540);
    public static string GetString541() => nameof(GetString541);
    // Plan that PanelController.RunForPage asks the licence gate for on the pages other than export: the base product
    public static string GetString573() => App.Excel.LicenseGate.BasePlanId;
    public static string GetString602() => nameof(GetString602);
    public static string GetString603() => nameof(GetString603);
    public static string GetString604() => nameof(GetString604);
    public static string GetString605() => nameof(GetString605);
    public static string GetString606() => nameof(GetString606);
    // File-dialog filter of AddNote's picture dialog ("text|patterns"; OpenFileDialog rejects other forms): the image patterns of CellComments.ImageFileFilter
    public static string GetString607() => "*.png;*.jpg;*.jpeg;*.bmp;*.gif|*.png;*.jpg;*.jpeg;*.bmp;*.gif";
    public static string GetString608() => nameof(GetString608);
    public static string GetString609() => nameof(GetString609);
    public static string GetString610() => nameof(GetString610);
    public static string GetString611() => nameof(GetString611);
    public static string GetString612() => nameof(GetString612);
    public static string GetString613() => nameof(GetString613);
    public static string GetString614() => nameof(GetString614);
    public static string GetString615() => nameof(GetString615);
    public static string GetString616() => nameof(GetString616);
    public static string GetString617() => nameof(GetString617);
    public static string GetString618() => nameof(GetString618);
    public static string GetString619() => nameof(GetString619);
    public static string GetString620() => nameof(GetString620);
    public static string GetString621() => nameof(GetString621);
    public static string GetString622() => nameof(GetString622);
    public static string GetString623() => nameof(GetString623);
    public static string GetString624() => nameof(GetString624);
    public static string GetString625() => nameof(GetString625);
    public static string GetString626() => nameof(GetString626);
    public static string GetString627() => nameof(GetString627);
    public static string GetString628() => nameof(GetString628);
    public static string GetString629() => nameof(GetString629);
    public static string GetString630() => nameof(GetString630);
    public static string GetString631() => nameof(GetString631);
    public static string GetString632() => nameof(GetString632);
    public static string GetString633() => nameof(GetString633);
    public static string GetString635() => nameof(GetString635);
    // Number format of PDF coordinates in PdfMerger (no exponent, point as decimal separator)
    public static string GetString636() => "0.###";
    public static string GetString637() => nameof(GetString637);
    public static string GetString638() => nameof(GetString638);
    public static string GetString640() => nameof(GetString640);
    // A formula that is a reference to one cell of a sheet, quoted as GetCellReference writes it or as Excel shows it unquoted, read back by ExtractExternalReference
    public static string GetString642() => @"^=(?:'(?:[^']|'')+'|[\w.]+)!\$?[A-Z]{1,3}\$?\d+$";
    // Reads the text back out of the constant that SetDefinedName writes (GetString644 + value + GetString352)
    public static string GetString643() => "^=\"(.*)\"$";
    // Opens the text constant that SetDefinedName writes as a hidden name's formula
    public static string GetString644() => "=\"";
    public static string GetString645() => nameof(GetString645);
    public static string GetString646() => nameof(GetString646);
    public static string GetString647() => nameof(GetString647);
    public static string GetString648() => nameof(GetString648);
    public static string GetString649() => nameof(GetString649);
    public static string GetString650() => nameof(GetString650);
    public static string GetString651() => nameof(GetString651);
    public static string GetString652() => nameof(GetString652);
    public static string GetString653() => nameof(GetString653);
    public static string GetString654() => nameof(GetString654);
    public static string GetString655() => nameof(GetString655);
    public static string GetString656() => nameof(GetString656);
    public static string GetString657() => nameof(GetString657);
    public static string GetString658() => nameof(GetString658);
    public static string GetString659() => nameof(GetString659);
    public static string GetString660() => nameof(GetString660);
    public static string GetString661() => nameof(GetString661);
    public static string GetString662() => nameof(GetString662);
    public static string GetString663() => nameof(GetString663);
    public static string GetString664() => nameof(GetString664);
    public static string GetString665() => nameof(GetString665);
    public static string GetString666() => nameof(GetString666);
    public static string GetString667() => nameof(GetString667);
    public static string GetString668() => nameof(GetString668);
    public static string GetString669() => nameof(GetString669);
    public static string GetString670() => nameof(GetString670);
    public static string GetString671() => nameof(GetString671);
    public static string GetString672() => nameof(GetString672);
    public static string GetString673() => nameof(GetString673);
    public static string GetString674() => nameof(GetString674);
    public static string GetString675() => nameof(GetString675);
    public static string GetString676() => nameof(GetString676);
    // Template file in the package folder: a .docx so the shell opens it and Word converts it
    public static string GetString677() => nameof(GetString677) + ".docx";
    public static string GetString678() => nameof(GetString678);
    public static string GetString679() => nameof(GetString679);
    // File name of a numbered copy (name, counter, extension) in FileHelper.CopyIntoFolder
    public static string GetString681() => "{0} ({1}){2}";
    // WordprocessingML paragraph-properties element, read by OfficePackageTools.ReadPlaceholderCounts
    public static string GetString698() => "pPr";
    // xml:space attribute that keeps spaces in rewritten text elements
    public static string GetString699() => "space";
    // xml:space value that keeps spaces in rewritten text elements
    public static string GetString700() => "preserve";
    // WordprocessingML run-fonts element, read by LayoutEngine
    public static string GetString707() => "rFonts";
    // WordprocessingML font attribute of rFonts, read by LayoutEngine
    public static string GetString708() => "ascii";
    public static string GetString709() => nameof(GetString709);
    // WordprocessingML bold element, read by LayoutEngine
    public static string GetString710() => "b";
    // WordprocessingML italic element, read by LayoutEngine
    public static string GetString711() => "i";
    // WordprocessingML on/off value that turns a toggle off, read by LayoutEngine.IsOn
    public static string GetString712() => "false";
    // XML namespace of the xml:space attribute
    public static string GetString713() => "http://www.w3.org/XML/1998/namespace";
    // A paragraph whose whole text is one brace-delimited placeholder, laid out by LayoutEngine.Apply
    public static string GetString714() => @"^\{([^{}]+)\}$";
    // WordprocessingML run property that follows the character scale in rPr (LayoutEngine.ApplyWidth)
    public static string GetString715() => "kern";
    // WordprocessingML run property that follows the character scale in rPr (LayoutEngine.ApplyWidth)
    public static string GetString716() => "position";
    // WordprocessingML run property that follows the character scale in rPr (LayoutEngine.ApplyWidth)
    public static string GetString717() => "szCs";
    // WordprocessingML run property that follows the character scale in rPr (LayoutEngine.ApplyWidth)
    public static string GetString718() => "highlight";
    // WordprocessingML run property that follows the character scale in rPr (LayoutEngine.ApplyWidth)
    public static string GetString719() => "u";
    // WordprocessingML run property that follows the character scale in rPr (LayoutEngine.ApplyWidth)
    public static string GetString720() => "effect";
    // WordprocessingML run property that follows the character scale in rPr (LayoutEngine.ApplyWidth)
    public static string GetString721() => "bdr";
    // WordprocessingML run property that follows the character scale in rPr (LayoutEngine.ApplyWidth)
    public static string GetString722() => "shd";
    // WordprocessingML run property that follows the character scale in rPr (LayoutEngine.ApplyWidth)
    public static string GetString723() => "fitText";
    // WordprocessingML run property that follows the character scale in rPr (LayoutEngine.ApplyWidth)
    public static string GetString724() => "vertAlign";
    // WordprocessingML run property that follows the character scale in rPr (LayoutEngine.ApplyWidth)
    public static string GetString725() => "rtl";
    // WordprocessingML run property that follows the character scale in rPr (LayoutEngine.ApplyWidth)
    public static string GetString726() => "cs";
    // WordprocessingML run property that follows the character scale in rPr (LayoutEngine.ApplyWidth)
    public static string GetString727() => "em";
    // WordprocessingML run property that follows the character scale in rPr (LayoutEngine.ApplyWidth)
    public static string GetString728() => "lang";
    // WordprocessingML run property that follows the character scale in rPr (LayoutEngine.ApplyWidth)
    public static string GetString729() => "eastAsianLayout";
    // WordprocessingML run property that follows the character scale in rPr (LayoutEngine.ApplyWidth)
    public static string GetString730() => "specVanish";
    // WordprocessingML run property that follows the character scale in rPr (LayoutEngine.ApplyWidth)
    public static string GetString731() => "oMath";
    public static string GetString732() => nameof(GetString732);
    public static string GetString733() => nameof(GetString733);
    // Suffix of the XML parts that OfficePackageTools measures
    public static string GetString734() => @"(?i)\.xml$";
    // Suffix of OPC relationship parts
    public static string GetString735() => ".rels";
    public static string GetString736() => nameof(GetString736);
    public static string GetString737() => nameof(GetString737);
    // OPC relationship target attribute
    public static string GetString738() => "Target";
    public static string GetString739() => nameof(GetString739);
    public static string GetString740() => nameof(GetString740);
    public static string GetString741() => nameof(GetString741);
    // OPC relationship element
    public static string GetString742() => "Relationship";
    // OPC relationship type attribute
    public static string GetString743() => "Type";
    public static string GetString744() => nameof(GetString744);
    public static string GetString745() => nameof(GetString745);
    public static string GetString746() => nameof(GetString746);
    // Relationship part of the main document part
    public static string GetString747() => "word/_rels/document.xml.rels";
    // Main document part whose elements refer to the stripped relationships
    public static string GetString748() => "word/document.xml";
    public static string GetString749() => nameof(GetString749);
    // WordprocessingML break element that InsertBreaks adds
    public static string GetString750() => "br";
    // Brace-delimited placeholder; group 1 holds the key (OfficePackageTools.FieldPattern)
    public static string GetString751() => @"\{([^{}]+)\}";
    // OPC relationships namespace
    public static string GetString752() => "http://schemas.openxmlformats.org/package/2006/relationships";
    // Namespace of r:id attributes that refer to relationships
    public static string GetString753() => "http://schemas.openxmlformats.org/officeDocument/2006/relationships";
    public static string GetString754() => nameof(GetString754);
    public static string GetString755() => nameof(GetString755);
    // PDF operators that open a translation of the page content (PdfMerger.ClampPageOrigin)
    public static string GetString756() => "q 1 0 0 1 ";
    // PDF operator that ends the translation matrix (PdfMerger.ClampPageOrigin)
    public static string GetString757() => " cm\n";
    // PDF operator that restores the graphics state after the page content
    public static string GetString758() => "\nQ\n";
    // PDF page key of the crop box
    public static string GetString759() => "/CropBox";
    // PDF operator that saves the graphics state before the page content
    public static string GetString760() => "q\n";
    // PDF operator that restores the graphics state before the stamp is drawn
    public static string GetString761() => "\nQ\n";
    public static string GetString762() => nameof(GetString762);
    // ProgID that ComAutomationSession creates Word by
    public static string GetString763() => "Word.Application";
    public static string GetString764() => nameof(GetString764);
    public static string GetString765() => nameof(GetString765);
    public static string GetString766() => nameof(GetString766);
    public static string GetString767() => nameof(GetString767);
    public static string GetString768() => nameof(GetString768);
    public static string GetString769() => nameof(GetString769);
    public static string GetString770() => nameof(GetString770);
    public static string GetString771() => nameof(GetString771);
    public static string GetString772() => nameof(GetString772);
    public static string GetString773() => nameof(GetString773);
    public static string GetString781() => nameof(GetString781);
    public static string GetString782() => nameof(GetString782);
    public static string GetString783() => nameof(GetString783);
    public static string GetString784() => nameof(GetString784);
    public static string GetString785() => nameof(GetString785);
    public static string GetString786() => nameof(GetString786);
    public static string GetString787() => nameof(GetString787);
    public static string GetString788() => nameof(GetString788);
    public static string GetString789() => nameof(GetString789);
    public static string GetString790() => nameof(GetString790);
    public static string GetString791() => nameof(GetString791);
    public static string GetString792() => nameof(GetString792);
    public static string GetString793() => nameof(GetString793);
    public static string GetString794() => nameof(GetString794);
    // Manifest resource name of the licence text that LicenseDialog shows (LogicalName in AddIn.csproj).
    public static string GetString795() => "License.txt";
    public static string GetString796() => nameof(GetString796);
    public static string GetString797() => nameof(GetString797);
    public static string GetString798() => nameof(GetString798);
    public static string GetString799() => nameof(GetString799);
    public static string GetString800() => nameof(GetString800);
    public static string GetString801() => nameof(GetString801);
    public static string GetString802() => nameof(GetString802);
    public static string GetString803() => nameof(GetString803);
    public static string GetString804() => nameof(GetString804);
    public static string GetString805() => nameof(GetString805);
    public static string GetString806() => nameof(GetString806);
    public static string GetString807() => nameof(GetString807);
    public static string GetString808() => nameof(GetString808);
    public static string GetString809() => nameof(GetString809);
    public static string GetString810() => nameof(GetString810);
    public static string GetString811() => nameof(GetString811);
    public static string GetString812() => nameof(GetString812);
    public static string GetString813() => nameof(GetString813);
    public static string GetString814() => nameof(GetString814);
    public static string GetString815() => nameof(GetString815);
    public static string GetString818() => nameof(GetString818);
    public static string GetString819() => nameof(GetString819);
    public static string GetString820() => nameof(GetString820);
    public static string GetString822() => nameof(GetString822);
    public static string GetString825() => nameof(GetString825);
    // Plan that PanelController.RunForPage asks the licence gate for on the export page: the acts module
    public static string GetString829() => App.Excel.LicenseGate.SecondaryPlanId;
    public static string GetString831() => nameof(GetString831);
    public static string GetString835() => nameof(GetString835);
    public static string GetString836() => nameof(GetString836);
    // Macro that Excel's undo list runs: UndoCommand's [ExcelCommand] name
    public static string GetString837() => fennoVan.AddIn.Commands.UndoCommand.UndoCommandName;
    public static string GetString844() => nameof(GetString844);
    public static string GetString847() => nameof(GetString847);
    public static string GetString848() => nameof(GetString848);
    public static string GetString849() => nameof(GetString849);
    public static string GetString850() => nameof(GetString850);
    // A numbered placeholder's text, {key:line}: group 1 the key, group 2 the line; SettingsForm.GetHighestNumber reads it
    public static string GetString851() => @"^\{([^{}]+):(\d+)\}$";
    public static string GetString852() => nameof(GetString852);
    public static string GetString853() => nameof(GetString853);
    public static string GetString854() => nameof(GetString854);
    public static string GetString855() => nameof(GetString855);
    public static string GetString856() => nameof(GetString856);
    public static string GetString857() => nameof(GetString857);
    public static string GetString858() => nameof(GetString858);
    public static string GetString859() => nameof(GetString859);
    public static string GetString860() => nameof(GetString860);
    public static string GetString861() => nameof(GetString861);
    public static string GetString862() => nameof(GetString862);
    public static string GetString863() => nameof(GetString863);
    public static string GetString864() => nameof(GetString864);
    public static string GetString865() => nameof(GetString865);
    public static string GetString866() => nameof(GetString866);
    public static string GetString867() => nameof(GetString867);
    public static string GetString878() => nameof(GetString878);
    public static string GetString880() => nameof(GetString880);
    public static string GetString881() => nameof(GetString881);
    public static string GetString882() => nameof(GetString882);
    public static string GetString883() => nameof(GetString883);
    public static string GetString917() => nameof(GetString917);
    public static string GetString918() => nameof(GetString918);
    public static string GetString919() => nameof(GetString919);
    public static string GetString920() => nameof(GetString920);
    public static string GetString921() => nameof(GetString921);
    public static string GetString922() => nameof(GetString922);
    public static string GetString923() => nameof(GetString923);
    // Font cache key (name, size, style) in LayoutEngine; distinct formats need distinct keys
    public static string GetString926() => "{0}|{1}|{2}";
    // Package parts whose placeholders FillTemplateCopy fills
    public static string GetString927() => @"^word/(document|header\d+|footer\d+)\.xml$";
    // OPC relationship target-mode attribute
    public static string GetString928() => "TargetMode";
    // OPC target mode of a relationship that points outside the package
    public static string GetString929() => "External";
    // Suffix of the hyperlink relationship type, which the remote-link check lets pass
    public static string GetString930() => "/hyperlink";
    // OPC relationship id attribute
    public static string GetString931() => "Id";
    // r:id attribute by which content refers to a relationship
    public static string GetString932() => "id";
    public static string GetString933() => nameof(GetString933);
    public static string GetString934() => nameof(GetString934);
    public static string GetString935() => nameof(GetString935);
    public static string GetString936() => nameof(GetString936);
    public static string GetString937() => nameof(GetString937);
    public static string GetString938() => nameof(GetString938);
    public static string GetString940() => nameof(GetString940);
    public static string GetString941() => nameof(GetString941);
    public static string GetString942() => nameof(GetString942);
    public static string GetString943() => nameof(GetString943);
    public static string GetString944() => nameof(GetString944);
    public static string GetString945() => nameof(GetString945);
    public static string GetString946() => nameof(GetString946);
    public static string GetString947() => nameof(GetString947);
    public static string GetString948() => nameof(GetString948);
    public static string GetString950() => nameof(GetString950);
    public static string GetString951() => nameof(GetString951);
    public static string GetString952() => nameof(GetString952);
    public static string GetString953() => nameof(GetString953);
    public static string GetString955() => nameof(GetString955);
    public static string GetString956() => nameof(GetString956);
    public static string GetString957() => nameof(GetString957);
    public static string GetString985() => nameof(GetString985);
    public static string GetString987() => nameof(GetString987);
    public static string GetString988() => nameof(GetString988);
    public static string GetString989() => nameof(GetString989);
    public static string GetString990() => nameof(GetString990);
    public static string GetString991() => nameof(GetString991);
    public static string GetString996() => nameof(GetString996);
    public static string GetString997() => nameof(GetString997);
    public static string GetString998() => nameof(GetString998);
    public static string GetString999() => nameof(GetString999);
    public static string GetString1009() => nameof(GetString1009);
    public static string GetString1010() => nameof(GetString1010);
    public static string GetString1011() => nameof(GetString1011);
    public static string GetString1012() => nameof(GetString1012);
    public static string GetString1013() => nameof(GetString1013);
    public static string GetString1014() => nameof(GetString1014);
    public static string GetString1015() => nameof(GetString1015);
    public static string GetString1016() => nameof(GetString1016);
    public static string GetString1020() => nameof(GetString1020);
    public static string GetString1021() => nameof(GetString1021);
    public static string GetString1022() => nameof(GetString1022);
    public static string GetString1023() => nameof(GetString1023);
    public static string GetString1024() => nameof(GetString1024);
    public static string GetString1025() => nameof(GetString1025);
    public static string GetString1026() => nameof(GetString1026);
    public static string GetString1027() => nameof(GetString1027);
    public static string GetString1028() => nameof(GetString1028);
    public static string GetString1029() => nameof(GetString1029);
    public static string GetString1030() => nameof(GetString1030);
    public static string GetString1032() => nameof(GetString1032);
    public static string GetString1034() => nameof(GetString1034);
    public static string GetString1035() => nameof(GetString1035);
    // Registry value of the last licence sync, declared in LicenseState
    public static string LastSyncValue() => App.Excel.LicenseState.LastSyncValueName;
    public static string PlanSeparator() => nameof(PlanSeparator);
    public static string PurchaseUrlPrefix() => nameof(PurchaseUrlPrefix);
    public static string SettingsKeyPath() => nameof(SettingsKeyPath);
    public static string VersionFormat() => nameof(VersionFormat);
    public static string eW() => nameof(eW);
    public static string eX() => nameof(eX);
    public static string eY() => nameof(eY);
    public static string eZ() => nameof(eZ);
    public static string ex() => nameof(ex);
    public static string ey() => nameof(ey);
    // WordprocessingML table-grid element, read by LayoutEngine
    public static string gF() => "tblGrid";
    // WordprocessingML paragraph-properties element, kept by LayoutEngine
    public static string gG() => "pPr";
    // WordprocessingML table-cell properties element, written by LayoutEngine
    public static string gH() => "tcPr";
    // WordprocessingML grid-span element, read and written by LayoutEngine
    public static string gI() => "gridSpan";
    public static string gJ() => nameof(gJ);
    // WordprocessingML width-type attribute, written by LayoutEngine
    public static string gK() => "type";
    // WordprocessingML run element
    public static string gL() => "r";
    // xml:space value that keeps spaces in rewritten text elements
    public static string gM() => "preserve";
    // WordprocessingML default cell-margins element, read by LayoutEngine
    public static string gN() => "tblCellMar";
    // WordprocessingML start cell-margin element (other name of left), read by LayoutEngine
    public static string gO() => "start";
    // WordprocessingML end cell-margin element (other name of right), read by LayoutEngine
    public static string gP() => "end";
    // WordprocessingML table-cell element, read by LayoutEngine
    public static string ge() => "tc";
    // WordprocessingML grid-column element, read by LayoutEngine
    public static string gf() => "gridCol";
    public static string gg() => nameof(gg);
    public static string gh() => nameof(gh);
    public static string gi() => nameof(gi);
    // WordprocessingML table-cell width element, written by LayoutEngine
    public static string gj() => "tcW";
    // WordprocessingML width type in twentieths of a point, written by LayoutEngine
    public static string gk() => "dxa";
    // xml:space attribute that keeps spaces in rewritten text elements
    public static string gl() => "space";
    // WordprocessingML table-properties element, read by LayoutEngine
    public static string gm() => "tblPr";
    // WordprocessingML left cell-margin element, read by LayoutEngine
    public static string gn() => "left";
    // WordprocessingML right cell-margin element, read by LayoutEngine
    public static string go() => "right";
}
