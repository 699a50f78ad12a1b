/*
 * The texts of the 002 part. Each getter returns its own name, except where a job needs the value
 * itself: those carry a comment saying what needs them.
 */
namespace Localization
{
    internal static class StringTable
    {
        // RowReader upper-cases the kind cell before comparing it, so the kind labels are upper case
        public static string GetString0() => nameof(GetString0).ToUpperInvariant();
        // kind label, upper case for RowReader (see GetString0)
        public static string GetString1() => nameof(GetString1).ToUpperInvariant();
        // kind label, upper case for RowReader (see GetString0)
        public static string GetString2() => nameof(GetString2).ToUpperInvariant();
        public static string GetString3() => nameof(GetString3);
        public static string GetString4() => nameof(GetString4);
        public static string GetString5() => nameof(GetString5);
        // "none": fallback of unset fields and missing cells, and what Replace removes with
        public static string GetString6() => "";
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
        // names Excel reads as a cell reference (A1, R1C1, R, C); ToSheetName prefixes them
        public static string GetString18() => @"^(?:[A-Za-z]{1,3}\d+|[RrCc]|[Rr]\d*[Cc]\d*)$";
        // unit spelling, lower case: ParseUnit lower-cases the unit before comparing
        public static string GetString19() => nameof(GetString19).ToLowerInvariant();
        // unit spelling, lower case for ParseUnit (see GetString19)
        public static string GetString20() => nameof(GetString20).ToLowerInvariant();
        // unit spelling, lower case for ParseUnit (see GetString19)
        public static string GetString21() => nameof(GetString21).ToLowerInvariant();
        // unit spelling, lower case for ParseUnit (see GetString19)
        public static string GetString22() => nameof(GetString22).ToLowerInvariant();
        // unit spelling, lower case for ParseUnit (see GetString19)
        public static string GetString23() => nameof(GetString23).ToLowerInvariant();
        // unit spelling, lower case for ParseUnit (see GetString19)
        public static string GetString24() => nameof(GetString24).ToLowerInvariant();
        // unit spelling, lower case for ParseUnit (see GetString19)
        public static string GetString25() => nameof(GetString25).ToLowerInvariant();
        // unit spelling, lower case for ParseUnit (see GetString19)
        public static string GetString26() => nameof(GetString26).ToLowerInvariant();
        // unit spelling, lower case for ParseUnit (see GetString19)
        public static string GetString27() => nameof(GetString27).ToLowerInvariant();
        public static string GetString28() => nameof(GetString28);
        public static string GetString29() => nameof(GetString29);
        public static string GetString30() => nameof(GetString30);
        public static string GetString31() => nameof(GetString31);
        public static string GetString32() => nameof(GetString32);
        public static string GetString33() => nameof(GetString33);
        // quote around text values in an expanded formula, which Normalize's TransformOutsideLiterals skips
        public static string GetString34() => "\"";
        public static string GetString35() => nameof(GetString35);
        public static string GetString36() => nameof(GetString36);
        public static string GetString37() => nameof(GetString37);
        public static string GetString38() => nameof(GetString38);
        // sheet-name quote: ReadQuotedSheet puts it in front and ExpandReference strips it from the name
        public static string GetString39() => "'";
        public static string GetString40() => nameof(GetString40);
        public static string GetString41() => nameof(GetString41);
        public static string GetString42() => nameof(GetString42);
        public static string GetString43() => nameof(GetString43);
        // trailing number that WithSequence raises and keeps the text before (same as GenerateUniqueKey)
        public static string GetString44() => @"(\d+)$";
        // a true value in an expanded formula; the first number NextName and GenerateUniqueKey give
        public static string GetString45() => "1";
        public static string GetString46() => nameof(GetString46);
        public static string GetString47() => nameof(GetString47);
        public static string GetString48() => nameof(GetString48);
        public static string GetString49() => nameof(GetString49);
        public static string GetString50() => nameof(GetString50);
        // NaturalComparer tokens: runs of digits and runs of other characters
        public static string GetString51() => @"\d+|\D+";
        public static string GetString52() => nameof(GetString52);
        public static string GetString53() => nameof(GetString53);
        // R1C1Parser blanks string literals and quoted sheet names before looking for row references
        public static string GetString54() => "\"(?:[^\"]|\"\")*\"|'(?:[^']|'')*'";
        // R1C1 row part (group 1: empty, [n] or n) of a reference, optionally followed by its column part
        public static string GetString55() => @"(?<![\w.])R(\[-?\d+\]|\d*)(?=(?:C(?:\[-?\d+\]|\d*))?(?![\w.(\[]))";
        public static string GetString56() => nameof(GetString56);
        public static string GetString57() => nameof(GetString57);
        public static string GetString58() => nameof(GetString58);
        // formula prefix, stripped by ExpandCell and given to Sheet.Evaluate; ParseQuantities splits pairs at '='
        public static string GetString59() => "=";
        // sheet/address joint that ExpandReference splits at '!'
        public static string GetString60() => "!";
        // range and row-key joint: GetBaseKey splits at ':'
        public static string GetString61() => ":";
        // function FormatSum rewrites
        public static string GetString62() => "SUM";
        public static string GetString63() => nameof(GetString63);
        public static string GetString64() => nameof(GetString64);
        public static string GetString65() => nameof(GetString65);
        public static string GetString66() => nameof(GetString66);
        // function FormatProduct rewrites
        public static string GetString67() => "PRODUCT";
        // function FormatAverage rewrites
        public static string GetString68() => "AVERAGE";
        public static string GetString69() => nameof(GetString69);
        // function FormatIfError resolves
        public static string GetString70() => "IFERROR";
        public static string GetString71() => nameof(GetString71);
        public static string GetString72() => nameof(GetString72);
        public static string GetString73() => nameof(GetString73);
        // function FormatIf resolves
        public static string GetString74() => "IF";
        public static string GetString75() => nameof(GetString75);
        // opens a group or a call's arguments in an expanded formula (Parenthesize, every rebuilt call)
        public static string GetString76() => "(";
        // closes that group or call
        public static string GetString77() => ")";
        // argument separator of a rebuilt call and of the text given to Sheet.Evaluate
        public static string GetString78() => Citations.FormulaFormatter.ArgumentSeparator;
        // a blank or false value, and an empty sum, in an expanded formula
        public static string GetString79() => "0";
        // joins the terms of an expanded sum or average
        public static string GetString80() => "+";
        // joins the factors of an expanded product
        public static string GetString81() => "*";
        // closes an average's terms before its count (FormatAverage writes no GetString77)
        public static string GetString82() => ")/";
        // opens an undecided IF, closed by GetString77
        public static string GetString83() => "IF(";
        public static string GetString84() => nameof(GetString84);
        // number format of expanded values, down to the 10 places FormatNumber rounds to
        public static string GetString85() => "0.##########";
        public static string GetString86() => nameof(GetString86);
        public static string GetString87() => nameof(GetString87);
        public static string GetString88() => nameof(GetString88);
        public static string GetString89() => nameof(GetString89);
        public static string GetString90() => nameof(GetString90);
        public static string GetString91() => nameof(GetString91);
        public static string GetString92() => nameof(GetString92);
        public static string GetString93() => nameof(GetString93);
        public static string GetString94() => nameof(GetString94);
        public static string GetString95() => nameof(GetString95);
        public static string GetString96() => nameof(GetString96);
        public static string GetString97() => nameof(GetString97);
        public static string GetString98() => nameof(GetString98);
        public static string GetString99() => nameof(GetString99);
        public static string GetString100() => nameof(GetString100);
        public static string GetString101() => nameof(GetString101);
        public static string GetString102() => nameof(GetString102);
        public static string GetString103() => nameof(GetString103);
        public static string GetString104() => nameof(GetString104);
        public static string GetString105() => nameof(GetString105);
        public static string GetString106() => nameof(GetString106);
        public static string GetString107() => nameof(GetString107);
        public static string GetString108() => nameof(GetString108);
        // culture FormulaFormatter parses numeric cell text in (the file's comments and identifier letters are Russian)
        public static string GetString109() => "ru-RU";
        // cell reference or range in A1 form, that ExpandArgument lists cell by cell
        public static string GetString110() => @"^\$?[A-Z]{1,3}\$?\d+(?::\$?[A-Z]{1,3}\$?\d+)?$";
        // defined name (the identifier letters ReadIdentifier accepts), that ExpandArgument resolves
        public static string GetString111() => @"^[A-Za-z_\u0401\u0410-\u044F\u0451][A-Za-z0-9_\u0401\u0410-\u044F\u0451]*$";
        public static string GetString112() => nameof(GetString112);
        public static string GetString113() => nameof(GetString113);
        public static string GetString114() => nameof(GetString114);
        // line break: GetLine splits on '\n' and SetLine joins with it
        public static string GetString115() => "\n";
        // height-key suffix; IsHeightKey and BuildFieldMap strip exactly one character
        public static string GetString116() => "^";
        public static string GetString117() => nameof(GetString117);
        public static string GetString118() => nameof(GetString118);
        public static string GetString119() => nameof(GetString119);
        public static string GetString120() => nameof(GetString120);
        public static string GetString121() => nameof(GetString121);
        public static string GetString122() => nameof(GetString122);
        public static string GetString123() => nameof(GetString123);
        public static string GetString124() => nameof(GetString124);
        public static string GetString125() => nameof(GetString125);
        public static string GetString126() => nameof(GetString126);
        public static string GetString127() => nameof(GetString127);
        public static string GetString128() => nameof(GetString128);
        public static string GetString129() => nameof(GetString129);
        public static string GetString130() => nameof(GetString130);
        public static string GetString131() => nameof(GetString131);
        public static string GetString132() => nameof(GetString132);
        public static string GetString133() => nameof(GetString133);
        public static string GetString134() => nameof(GetString134);
        public static string GetString135() => nameof(GetString135);
        public static string GetString136() => nameof(GetString136);
        public static string GetString137() => nameof(GetString137);
        public static string GetString138() => nameof(GetString138);
        public static string GetString139() => nameof(GetString139);
        public static string GetString140() => nameof(GetString140);
        public static string GetString141() => nameof(GetString141);
        public static string GetString142() => nameof(GetString142);
        public static string GetString143() => nameof(GetString143);
        public static string GetString144() => nameof(GetString144);
        public static string GetString145() => nameof(GetString145);
        public static string GetString146() => nameof(GetString146);
        public static string GetString147() => nameof(GetString147);
        public static string GetString148() => nameof(GetString148);
        public static string GetString149() => nameof(GetString149);
        public static string GetString150() => nameof(GetString150);
        public static string GetString151() => nameof(GetString151);
        public static string GetString152() => nameof(GetString152);
        public static string GetString153() => nameof(GetString153);
        // pair separator of FormatQuantities, which ParseQuantities splits on ';'
        public static string GetString154() => ";";
        public static string GetString161() => nameof(GetString161);
        public static string GetString165() => nameof(GetString165);
        public static string GetString166() => nameof(GetString166);
        public static string GetString167() => nameof(GetString167);
        public static string GetString168() => nameof(GetString168);
        public static string GetString169() => nameof(GetString169);
        public static string GetString170() => nameof(GetString170);
        public static string GetString171() => nameof(GetString171);
        public static string GetString172() => nameof(GetString172);
        public static string GetString173() => nameof(GetString173);
        public static string GetString174() => nameof(GetString174);
        public static string GetString175() => nameof(GetString175);
        public static string GetString176() => nameof(GetString176);
        public static string GetString177() => nameof(GetString177);
        public static string GetString178() => nameof(GetString178);
        public static string GetString179() => nameof(GetString179);
        public static string GetString180() => nameof(GetString180);
        public static string GetString181() => nameof(GetString181);
        public static string GetString182() => nameof(GetString182);
        public static string GetString183() => nameof(GetString183);
        public static string GetString184() => nameof(GetString184);
        public static string GetString185() => nameof(GetString185);
        public static string GetString186() => nameof(GetString186);
        public static string GetString187() => nameof(GetString187);
        public static string GetString188() => nameof(GetString188);
        public static string GetString189() => nameof(GetString189);
        public static string GetString190() => nameof(GetString190);
        public static string GetString191() => nameof(GetString191);
        public static string GetString192() => nameof(GetString192);
        public static string GetString193() => nameof(GetString193);
        public static string GetString194() => nameof(GetString194);
        public static string GetString195() => nameof(GetString195);
        public static string GetString196() => nameof(GetString196);
        public static string GetString197() => nameof(GetString197);
        public static string GetString214() => nameof(GetString214);
        public static string GetString215() => nameof(GetString215);
        public static string GetString216() => nameof(GetString216);
        // displayed argument separator that Normalize swaps GetString78 for: the same one
        public static string GetString217() => Citations.FormulaFormatter.ArgumentSeparator;
        public static string GetString218() => nameof(GetString218);
        public static string GetString219() => nameof(GetString219);
        public static string GetString220() => nameof(GetString220);
        public static string GetString221() => nameof(GetString221);
        public static string GetString222() => nameof(GetString222);
        public static string GetString223() => nameof(GetString223);
    }
}
