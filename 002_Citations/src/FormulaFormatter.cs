/*
 * Expands a cell's formula into a readable expression. Each reference is replaced, recursively, by
 * the referenced cell's own expanded formula or by its formatted value, a set of functions is
 * rewritten or resolved, and Normalize tidies the result. Format clears the visiting set and calls
 * ExpandCell, which hands the formula body to FormatExpression. That scanner dispatches to
 * FormatFunction and ExpandReference, which lead back into ExpandCell with depth + 1, and a cycle
 * or a too-deep chain stops at the cell's CellValue. Because visiting is instance state, one
 * formatter must handle one Format call at a time.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Localization;

namespace Citations
{
    /// <summary>Значение ячейки, вычисленное при пересчёте формулы.</summary>
    public readonly struct CellValue
    {
        /// <summary>
        /// Set only by FromText and FromError; for other kinds it stays null and the Text property
        /// falls back to GetString6.
        /// </summary>
        private readonly string text;
        private readonly ValueKind kind;
        private readonly double number;
        private readonly bool flag;

        private CellValue(ValueKind kind, double number, string text, bool flag)
        {
            this.kind = kind;
            this.number = number;
            this.text = text;
            this.flag = flag;
        }

        public ValueKind Kind => kind;

        public double Number => number;

        public string Text => text ?? StringTable.GetString6();

        public bool Flag => flag;

        /// <summary>
        /// Empty is the all-default struct, so its kind is default(ValueKind); FormatByValue treats
        /// that kind like an error.
        /// </summary>
        public static CellValue Empty => default(CellValue);

        public static CellValue FromNumber(double value) => new CellValue(ValueKind.Number, value, null, false);

        public static CellValue FromText(string value) => new CellValue(ValueKind.Text, 0d, value, false);

        public static CellValue FromBool(bool value) => new CellValue(ValueKind.Boolean, 0d, null, value);

        public static CellValue FromError(string value = "#VALUE!") => new CellValue(ValueKind.Error, 0d, value, false);

        public override string ToString()
        {
            // Numbers print with the invariant culture; Text and Error kinds fall to the default
            // branch and print Text.
            switch (Kind)
            {
                case ValueKind.Number:  return Number.ToString(CultureInfo.InvariantCulture);
                case ValueKind.Boolean: return Flag ? StringTable.GetString57() : StringTable.GetString56();
                case ValueKind.Blank:   return StringTable.GetString58();
                default:                return Text;
            }
        }
    }

    public sealed class FormulaFormatter
    {
        public const string ArgumentSeparator = ",";

        public const string UnionSeparator = ";";

        public const int DefaultDecimals = 2;

        /// <summary>
        /// Depth counts reference hops, not parentheses or nested function calls; past this many
        /// hops a cell is shown by its value.
        /// </summary>
        public const int MaxDepth = 50;

        private readonly int? decimals;
        /// <summary>
        /// Keys of the cells being expanded on the current path. ExpandCell adds a key on entry and
        /// removes it on exit, so a reference back into the path shows a value instead of recursing
        /// without end.
        /// </summary>
        private readonly HashSet<string> visiting = new HashSet<string>(StringComparer.Ordinal);

        /// <summary>
        /// Passing null skips fixed-place rounding; numbers are then only rounded to 10 places in
        /// FormatNumber.
        /// </summary>
        public FormulaFormatter(int? decimals = DefaultDecimals)
        {
            this.decimals = decimals;
        }

        /// <summary>Разворачивает формулу ячейки в выражение с подставленными ссылками.</summary>
        public string Format(FormulaCell cell)
        {
            // Cleared at the start of every call, so each Format starts with no cell marked as
            // visited.
            visiting.Clear();
            string result = ExpandCell(cell, 0);
            // The top-level result always begins with GetString59 before Normalize runs, whether
            // or not the expansion already produced it.
            if (!result.StartsWith(StringTable.GetString59(), StringComparison.Ordinal))
                result = StringTable.GetString59() + result;
            return Normalize(result);
        }

        private string ExpandCell(FormulaCell cell, int depth)
        {
            // Past MaxDepth the GetValue() value replaces the formula, which ends long chains that are
            // not cycles.
            if (depth > MaxDepth)
                return FormatValue(cell.GetValue());

            // Two cells count as the same for cycle detection exactly when both cell.GetSheet().GetName() and
            // cell.GetAddress() match.
            string key = cell.GetSheet().GetName() + StringTable.GetString60() + cell.GetAddress();
            // Add fails for a cell already on the path, which is a cycle, and the GetValue() value is
            // shown instead. The key is not removed here, because the outer expansion of that cell
            // still owns it.
            if (!visiting.Add(key))
                return FormatValue(cell.GetValue());
            if (!cell.HasFormula())
            {
                // The key is released before returning, so other references later in the same
                // formula can still reach this cell.
                visiting.Remove(key);
                return FormatValue(cell.GetValue());
            }

            string formula = cell.GetFormula();
            // One leading character is stripped when the formula starts with GetString59, so only
            // the body is expanded; Format adds the prefix back at the top level.
            if (formula.StartsWith(StringTable.GetString59(), StringComparison.Ordinal))
                formula = formula.Substring(1);

            // Expansion runs while the key is still in visiting, so references back to this cell
            // are caught.
            formula = FormatExpression(formula, cell, depth);
            visiting.Remove(key);
            return formula;
        }

        /// <summary>
        /// Scans left to right. Literals, numbers and operators are copied unchanged, while
        /// references and function calls are replaced by their expansions. Every branch advances
        /// position, so the loop always ends.
        /// </summary>
        private string FormatExpression(string text, FormulaCell cell, int depth)
        {
            var builder = new StringBuilder();
            int position = 0;
            while (position < text.Length)
            {
                char current = text[position];
                if (current == '"')
                {
                    // String literals are copied whole, including doubled quotes, so nothing
                    // inside them is taken as a reference or an operator.
                    builder.Append(ReadStringLiteral(text, ref position));
                    continue;
                }
                if (current == '\'')
                {
                    // A single quote starts a quoted sheet reference, read by ReadQuotedSheet and
                    // then expanded like any other reference.
                    string reference = ReadQuotedSheet(text, ref position);
                    AppendOperand(builder, ExpandReference(reference, cell, depth), text, position);
                    continue;
                }
                if (IsLetter(current) || current == '$')
                {
                    string identifier = ReadIdentifier(text, ref position);
                    // An identifier followed by '!' is a sheet name. The address and an optional
                    // ':' end are read and joined with GetString60 and GetString61 into one
                    // reference for ExpandReference.
                    if (position < text.Length && text[position] == '!')
                    {
                        position++;
                        string address = ReadIdentifier(text, ref position);
                        if (position < text.Length && text[position] == ':')
                        {
                            position++;
                            address = address + StringTable.GetString61() + ReadIdentifier(text, ref position);
                        }
                        identifier = identifier + StringTable.GetString60() + address;
                        AppendOperand(builder, ExpandReference(identifier, cell, depth), text, position);
                    }
                    else if (position < text.Length && text[position] == '(')
                    {
                        // Function names are upper-cased before FormatFunction compares them with
                        // the StringTable names.
                        string name = identifier.ToUpperInvariant();
                        string arguments = ReadParenthesized(text, ref position);
                        AppendOperand(builder, FormatFunction(name, arguments, cell, depth), text, position);
                    }
                    else
                    {
                        // A bare ':' range is rejoined with GetString61. ExpandReference leaves
                        // such text, and any name it cannot resolve, exactly as written.
                        if (position < text.Length && text[position] == ':')
                        {
                            position++;
                            identifier = identifier + StringTable.GetString61() + ReadIdentifier(text, ref position);
                        }
                        AppendOperand(builder, ExpandReference(identifier, cell, depth), text, position);
                    }
                    continue;
                }
                if (IsDigit(current))
                {
                    // Numbers in the formula are copied as written; FormatNumber only applies to
                    // values taken from cells.
                    builder.Append(ReadNumber(text, ref position));
                    continue;
                }
                if (current == '(')
                {
                    string inner = ReadParenthesized(text, ref position);
                    // Parenthesized sub-expressions are expanded recursively at the same depth and
                    // keep their own parentheses.
                    builder.Append('(').Append(FormatExpression(inner, cell, depth)).Append(')');
                    continue;
                }
                // Everything else, such as operators, commas and spaces, is copied one character
                // at a time.
                builder.Append(current);
                position++;
            }
            return builder.ToString();
        }

        /// <summary>
        /// Parentheses are decided from the nearest non-space character already written and the
        /// next one still to be read. For A1*B1, where A1 expands to 2+3, the top-level '+' gives
        /// (2+3) before the '*'.
        /// </summary>
        private static void AppendOperand(StringBuilder builder, string operand, string source, int position)
        {
            char before = LastNonSpace(builder);
            char after = NextNonSpace(source, position);
            builder.Append(Parenthesize(operand, before, after));
        }

        private string FormatFunction(string name, string argumentText, FormulaCell cell, int depth)
        {
            // Arguments are split on top-level commas before dispatch; each handler expands its
            // pieces itself.
            List<string> arguments = SplitArguments(argumentText);
            if (name == StringTable.GetString62())
                return FormatSum(arguments, cell, depth);
            if (name == StringTable.GetString67())
                return FormatProduct(arguments, cell, depth);
            if (name == StringTable.GetString68())
                return FormatAverage(arguments, cell, depth);
            if (name == StringTable.GetString63() || name == StringTable.GetString64())
                return FormatList(arguments, cell, depth, name);
            // These names keep their wrapper, but only the first argument is expanded. Further
            // arguments are dropped, and a missing first argument leaves GetString6 inside.
            if (name == StringTable.GetString65() || name == StringTable.GetString66())
                return name + StringTable.GetString76() + FormatExpression(ArgumentAt(arguments, 0), cell, depth) + StringTable.GetString77();
            if (name == StringTable.GetString69() || name == StringTable.GetString71() || name == StringTable.GetString73())
                return FormatTwoArguments(arguments, cell, depth, name);
            if (name == StringTable.GetString74())
                return FormatIf(arguments, cell, depth);
            if (name == StringTable.GetString70())
                return FormatIfError(arguments, cell, depth);
            // These calls are evaluated and shown as a value, not expanded.
            if (name == StringTable.GetString72() || name == StringTable.GetString75())
                return FormatByValue(arguments, cell, name);
            // An unrecognised name keeps its call form, with each argument expanded in place and
            // joined by GetString78.
            return name + StringTable.GetString76() + string.Join(StringTable.GetString78(), arguments.Select(argument => FormatExpression(argument, cell, depth))) + StringTable.GetString77();
        }

        private string FormatSum(List<string> arguments, FormulaCell cell, int depth)
        {
            // Pieces equal to GetString79 are dropped from a sum. If none are left the result is
            // GetString79, and a single piece is returned without wrapping.
            List<string> values = ExpandArguments(arguments, cell, depth).Where(value => value != StringTable.GetString79()).ToList();
            if (values.Count == 0)
                return StringTable.GetString79();
            if (values.Count == 1)
                return values[0];
            return StringTable.GetString76() + string.Join(StringTable.GetString80(), values) + StringTable.GetString77();
        }

        private string FormatProduct(List<string> arguments, FormulaCell cell, int depth)
        {
            List<string> values = ExpandArguments(arguments, cell, depth);
            if (values.Count == 0)
                return StringTable.GetString79();
            if (values.Count == 1)
                return values[0];
            // Each factor is wrapped as if a '*' stood on both sides, so 2+3 becomes (2+3) while
            // 2*3 stays bare. Unlike in sums, GetString79 pieces are kept.
            return StringTable.GetString76() + string.Join(StringTable.GetString81(), values.Select(value => Parenthesize(value, '*', '*'))) + StringTable.GetString77();
        }

        private string FormatAverage(List<string> arguments, FormulaCell cell, int depth)
        {
            List<string> values = ExpandArguments(arguments, cell, depth);
            // count is taken before filtering, so the divisor includes pieces that became
            // GetString79. For example, the pieces 4, GetString79 and 6 give the two kept values
            // joined, then GetString82 and 3.
            int count = values.Count;
            List<string> nonEmpty = values.Where(value => value != StringTable.GetString79()).ToList();
            if (nonEmpty.Count == 0)
                return StringTable.GetString79();
            // A lone value is returned bare only when it was also the only piece; one kept value
            // out of two pieces still gets the division form.
            if (nonEmpty.Count == 1 && count == 1)
                return nonEmpty[0];
            return StringTable.GetString76() + string.Join(StringTable.GetString80(), nonEmpty) + StringTable.GetString82() + count.ToString(CultureInfo.InvariantCulture);
        }

        private string FormatList(List<string> arguments, FormulaCell cell, int depth, string name)
        {
            List<string> values = ExpandArguments(arguments, cell, depth);
            if (values.Count == 0)
                return StringTable.GetString79();
            if (values.Count == 1)
                return values[0];
            // A single value drops the function name; several values keep it, joined by
            // GetString78.
            return name + StringTable.GetString76() + string.Join(StringTable.GetString78(), values) + StringTable.GetString77();
        }

        private string FormatTwoArguments(List<string> arguments, FormulaCell cell, int depth, string name)
        {
            string first = FormatExpression(ArgumentAt(arguments, 0), cell, depth);
            // A missing second argument becomes GetString79, and any third or later argument is
            // omitted.
            string second = arguments.Count >= 2 ? FormatExpression(arguments[1], cell, depth) : StringTable.GetString79();
            return name + StringTable.GetString76() + first + StringTable.GetString78() + second + StringTable.GetString77();
        }

        private string FormatIf(List<string> arguments, FormulaCell cell, int depth)
        {
            if (arguments.Count < 2)
                return StringTable.GetString79();

            // The raw condition text, prefixed with GetString59, is passed to cell.GetSheet().Evaluate, and the
            // resulting CellValue decides the branch.
            CellValue condition = cell.GetSheet().Evaluate(StringTable.GetString59() + arguments[0]);
            // An Error kind, or text that is neither a number nor a boolean, leaves truth null.
            bool? truth = condition.Kind != ValueKind.Error ? ToTruth(condition) : null;
            if (!truth.HasValue)
            {
                string whenTrue = FormatExpression(arguments[1], cell, depth);
                string whenFalse = arguments.Count >= 3 ? FormatExpression(arguments[2], cell, depth) : StringTable.GetString79();
                // With no decision both branches are expanded, but the condition is written as its
                // original text, unexpanded.
                return StringTable.GetString83() + arguments[0] + StringTable.GetString78() + whenTrue + StringTable.GetString78() + whenFalse + StringTable.GetString77();
            }
            if (truth.Value)
                return FormatExpression(arguments[1], cell, depth);
            // A false condition without a third argument yields GetString79.
            if (arguments.Count < 3)
                return StringTable.GetString79();
            return FormatExpression(arguments[2], cell, depth);
        }

        private string FormatIfError(List<string> arguments, FormulaCell cell, int depth)
        {
            if (arguments.Count < 2)
                return StringTable.GetString79();
            // Only one argument is expanded: the first when its evaluated result is not an Error,
            // otherwise the second.
            if (cell.GetSheet().Evaluate(StringTable.GetString59() + arguments[0]).Kind != ValueKind.Error)
                return FormatExpression(arguments[0], cell, depth);
            return FormatExpression(arguments[1], cell, depth);
        }

        private string FormatByValue(List<string> arguments, FormulaCell cell, string name)
        {
            // The call is rebuilt from the raw argument text and handed to cell.GetSheet().Evaluate, so its
            // references are never expanded and depth plays no part.
            CellValue value = cell.GetSheet().Evaluate(StringTable.GetString59() + name + StringTable.GetString76() + string.Join(StringTable.GetString78(), arguments) + StringTable.GetString77());
            ValueKind kind = value.Kind;
            // default(ValueKind), which is the kind of CellValue.Empty, is treated like an error
            // and yields GetString79.
            if (kind == default(ValueKind) || kind == ValueKind.Error)
                return StringTable.GetString79();
            return FormatValue(value);
        }

        private string ExpandReference(string reference, FormulaCell cell, int depth)
        {
            Sheet sheet;
            string address;
            // A '!' splits the reference into sheet and address. The sheet part loses every
            // GetString39 occurrence, the same string ReadQuotedSheet puts in front of quoted
            // references.
            int bang = reference.IndexOf('!');
            if (bang >= 0)
            {
                string sheetName = reference.Substring(0, bang).Replace(StringTable.GetString39(), StringTable.GetString6());
                address = reference.Substring(bang + 1);
                sheet = cell.GetSheet().GetBook().GetSheet(sheetName);
                // A reference that does not resolve is returned exactly as written.
                if (sheet == null) return reference;
            }
            else
            {
                sheet = cell.GetSheet();
                address = reference;
            }

            CellRange range = sheet.GetRange(address);
            if (range == null) return reference;
            // Only a range for which range.GetCount() is 1 is replaced by the first item of range.GetCells();
            // other ranges stay as text.
            if (range.GetCount() != 1) return reference;
            // Together with AddRangeCells, this is the only place where depth grows.
            return ExpandCell(range.GetCells().First(), depth + 1);
        }

        private List<string> ExpandArguments(List<string> arguments, FormulaCell cell, int depth)
        {
            var result = new List<string>();
            foreach (string argument in arguments)
                ExpandArgument(argument, cell, depth, result);
            return result;
        }

        /// <summary>
        /// Turns one argument into zero or more expanded pieces. A range contributes one piece per
        /// qualifying cell, which is how sums and averages list every cell.
        /// </summary>
        private void ExpandArgument(string argument, FormulaCell cell, int depth, List<string> result)
        {
            string text = argument.Trim(' ');
            // Empty arguments contribute nothing, so a,,b yields two pieces.
            if (text.Length == 0)
                return;

            int bang = text.IndexOf('!');
            if (bang >= 0)
            {
                // The sheet name gets the same cleanup as in ExpandReference.
                string sheetName = text.Substring(0, bang).Replace(StringTable.GetString39(), StringTable.GetString6());
                string address = text.Substring(bang + 1);
                // The null-conditional chain gives null for an unknown sheet as well as for an
                // unknown address.
                CellRange range = cell.GetSheet().GetBook().GetSheet(sheetName)?.GetRange(address);
                if (range == null)
                {
                    // An unresolved sheet-qualified argument is kept as its trimmed text.
                    result.Add(text);
                    return;
                }

                AddRangeCells(range, depth, result);
                return;
            }

            // CellReferencePattern is tested before RangeNamePattern, so text matching both takes
            // this branch. Here an unresolved reference adds nothing at all.
            if (CellReferencePattern.IsMatch(text))
            {
                CellRange range = cell.GetSheet().GetRange(text);
                if (range == null)
                    return;
                AddRangeCells(range, depth, result);
                return;
            }
            if (RangeNamePattern.IsMatch(text))
            {
                CellRange range = cell.GetSheet().GetRange(text);
                if (range == null)
                {
                    // An unresolved name is kept as text, unlike in the cell-reference branch.
                    result.Add(text);
                    return;
                }
                AddRangeCells(range, depth, result);
                return;
            }

            // Anything else is treated as an expression and expanded as a single piece.
            result.Add(FormatExpression(text, cell, depth));
        }

        private void AddRangeCells(CellRange range, int depth, List<string> result)
        {
            foreach (FormulaCell item in range.GetCells())
            {
                ValueKind kind = item.GetValue().Kind;
                // Only Number and Error cells are listed, and text, blank and boolean cells are
                // skipped. For example, an average over four cells with one text cell divides by
                // 3.
                if (kind == ValueKind.Number || kind == ValueKind.Error)
                    result.Add(ExpandCell(item, depth + 1));
            }
        }

        private static string ReadIdentifier(string text, ref int position)
        {
            int start = position;
            // Letters follow IsLetter, which includes Cyrillic. The result is empty, and position
            // unchanged, when position is not on an identifier character.
            while (position < text.Length && (IsLetter(text[position]) || IsDigit(text[position]) || text[position] == '$' || text[position] == '_'))
            {
                position++;
            }

            return text.Substring(start, position - start);
        }

        private static string ReadQuotedSheet(string text, ref int position)
        {
            // The builder starts with GetString39, then takes the characters after the opening
            // quote up to and including the first closing quote.
            var builder = new StringBuilder(StringTable.GetString39());
            position++;
            while (position < text.Length)
            {
                char current = text[position];
                builder.Append(current);
                position++;
                if (current == '\'')
                {
                    break;
                }
            }

            // Without a '!' after the closing quote, the quoted text is returned alone and
            // position stays just past that quote.
            if (position < text.Length && text[position] == '!')
            {
                builder.Append('!');
                position++;
            }
            else
            {
                return builder.ToString();
            }

            string address = ReadIdentifier(text, ref position);
            if (position < text.Length && text[position] == ':')
            {
                position++;
                address = address + StringTable.GetString61() + ReadIdentifier(text, ref position);
            }

            return builder.ToString() + address;
        }

        private static string ReadNumber(string text, ref int position)
        {
            int start = position;
            // Only digits and '.' are read; a sign is copied separately as an operator character.
            while (position < text.Length && (IsDigit(text[position]) || text[position] == '.'))
            {
                position++;
            }

            return text.Substring(start, position - start);
        }

        private static string ReadStringLiteral(string text, ref int position)
        {
            int start = position;
            position++;
            while (position < text.Length)
            {
                if (text[position] == '"')
                {
                    // A doubled quote is an escaped quote inside the literal; an unterminated
                    // literal runs to the end of the text.
                    if (position + 1 < text.Length && text[position + 1] == '"')
                    {
                        position += 2;
                        continue;
                    }

                    position++;
                    break;
                }

                position++;
            }

            // The returned text includes both enclosing quotes.
            return text.Substring(start, position - start);
        }

        private static string ReadParenthesized(string text, ref int position)
        {
            // Returns GetString6 without moving when position is not on '('.
            if (text[position] != '(')
            {
                return StringTable.GetString6();
            }

            int level = 1;
            position++;
            int start = position;
            while (position < text.Length && level > 0)
            {
                char current = text[position];
                // Quoted text is skipped, so parentheses inside string literals do not change the
                // level.
                if (current == '"')
                {
                    position++;
                    while (position < text.Length)
                    {
                        if (text[position] == '"')
                        {
                            if (position + 1 < text.Length && text[position + 1] == '"')
                            {
                                position += 2;
                                continue;
                            }

                            position++;
                            break;
                        }

                        position++;
                    }
                }
                else if (current == '(')
                {
                    level++;
                    position++;
                }
                else if (current == ')')
                {
                    level--;
                    if (level == 0)
                    {
                        // Returns the text between the outer parentheses and leaves position just
                        // past the matching ')'.
                        string inner = text.Substring(start, position - start);
                        position++;
                        return inner;
                    }

                    position++;
                }
                else
                {
                    position++;
                }
            }

            // For unbalanced input, everything after '(' is returned and position is left at the
            // end.
            return text.Substring(start, position - start);
        }

        /// <summary>
        /// Splits on commas at nesting level 0 outside double-quoted text and trims spaces. For
        /// example, a,,b gives a, an empty piece and b, but a trailing empty piece is dropped, so
        /// a, gives only a, and empty text gives no pieces.
        /// </summary>
        private static List<string> SplitArguments(string text)
        {
            var result = new List<string>();
            int level = 0;
            var current = new StringBuilder();
            for (int index = 0; index < text.Length; index++)
            {
                char symbol = text[index];
                if (symbol == '"')
                {
                    current.Append(symbol);
                    index++;
                    for (; index < text.Length; index++)
                    {
                        symbol = text[index];
                        current.Append(symbol);
                        if (symbol == '"')
                        {
                            if (index + 1 >= text.Length || text[index + 1] != '"')
                            {
                                break;
                            }

                            // The second quote of an escaped pair is appended and skipped here, so
                            // the literal continues.
                            current.Append('"');
                            index++;
                        }
                    }
                }
                else if (symbol == '(')
                {
                    level++;
                    current.Append(symbol);
                }
                else if (symbol == ')')
                {
                    level--;
                    current.Append(symbol);
                }
                else if (symbol == ',' && level == 0)
                {
                    result.Add(current.ToString().Trim(' '));
                    current.Clear();
                }
                else
                {
                    current.Append(symbol);
                }
            }

            string last = current.ToString().Trim(' ');
            if (last.Length > 0)
            {
                result.Add(last);
            }

            return result;
        }

        private static string ArgumentAt(List<string> arguments, int index)
        {
            // A missing position reads as GetString6.
            if (index >= arguments.Count)
            {
                return StringTable.GetString6();
            }

            return arguments[index];
        }

        // Заключает операнд в скобки, если его операторы верхнего уровня слабее соседних.
        private static string Parenthesize(string text, char before, char after)
        {
            var operators = TopLevelOperators(text);
            // Additive, concatenation and comparison operators always force parentheses, even
            // without neighbours, so a negative -5 becomes (-5).
            bool needed = operators.Contains('+') || operators.Contains('-') || operators.Contains('&') || operators.Contains('=') || operators.Contains('<') || operators.Contains('>');
            if (!needed)
            {
                bool multiplicative = operators.Contains('*') || operators.Contains('/');
                // '*' or '/' needs parentheses only after '/' or next to '^'. For example, 2*3
                // after '/' becomes (2*3), while after '+' it stays bare.
                if (multiplicative) multiplicative = before == '/' || before == '^' || after == '^';
                needed = multiplicative;
            }

            // A power operand is wrapped only when a '^' precedes it.
            if (!needed && operators.Contains('^') && before == '^')
            {
                needed = true;
            }

            if (!needed)
            {
                return text;
            }

            return StringTable.GetString76() + text + StringTable.GetString77();
        }

        /// <summary>
        /// Collects operator characters outside parentheses and outside double or single quotes;
        /// operators in nested groups do not count.
        /// </summary>
        private static HashSet<char> TopLevelOperators(string text)
        {
            var result = new HashSet<char>();
            int level = 0;
            char quote = '\0';
            foreach (char symbol in text)
            {
                if (quote != '\0')
                {
                    if (symbol == quote)
                    {
                        quote = '\0';
                    }

                    continue;
                }

                if (symbol == '"' || symbol == '\'')
                {
                    quote = symbol;
                    continue;
                }

                if (symbol == '(')
                {
                    level++;
                    continue;
                }

                if (symbol == ')')
                {
                    level--;
                    continue;
                }

                bool topLevel = level == 0;
                if (topLevel && (symbol == '&' || symbol == '*' || symbol == '+' || symbol == '-' || symbol == '/' || symbol == '<' || symbol == '=' || symbol == '>' || symbol == '^'))
                {
                    result.Add(symbol);
                }
            }

            return result;
        }

        private static char LastNonSpace(StringBuilder builder)
        {
            for (int index = builder.Length - 1; index >= 0; index--)
            {
                if (builder[index] != ' ')
                {
                    return builder[index];
                }
            }

            // A NUL character means there is no neighbour, and it matches no operator in
            // Parenthesize.
            return '\0';
        }

        private static char NextNonSpace(string text, int position)
        {
            for (int index = position; index < text.Length; index++)
            {
                if (text[index] != ' ')
                {
                    return text[index];
                }
            }

            return '\0';
        }

        private string FormatValue(CellValue value)
        {
            switch (value.Kind)
            {
                // Error values show as GetString84, while blanks and false booleans both yield
                // GetString79.
                case ValueKind.Error:   return StringTable.GetString84();
                case ValueKind.Blank:   return StringTable.GetString79();
                case ValueKind.Number:  return FormatNumber(value.Number);
                case ValueKind.Boolean: return value.Flag ? StringTable.GetString45() : StringTable.GetString79();
                default:
                    if (value.Text.Length == 0) return StringTable.GetString79();
                    // Text that parses as a number in ParseCulture is formatted as a number; other
                    // text is wrapped in GetString34 on both sides.
                    if (TryParseNumber(value.Text, out double parsed)) return FormatNumber(parsed);
                    return StringTable.GetString34() + value.Text + StringTable.GetString34();
            }
        }

        private string FormatNumber(double number)
        {
            // Rounding to 10 places first removes binary noise: 0.1+0.2, stored as
            // 0.30000000000000004, becomes 0.3.
            number = Math.Round(number, 10);
            if (decimals.HasValue)
            {
                int digits = decimals.GetValueOrDefault();
                // The 1e15 bound keeps the cast to decimal within its range; larger magnitudes
                // skip fixed-place rounding. With 2 decimals, 2.345 becomes 2.35, because the
                // midpoint rounds away from zero.
                if (Math.Abs(number) < 1e15)
                    number = (double)Math.Round((decimal)number, digits, MidpointRounding.AwayFromZero);
            }
            return number.ToString(StringTable.GetString85(), CultureInfo.InvariantCulture);
        }

        private static bool TryParseNumber(string text, out double number)
        {
            // Leading and trailing spaces, a sign, a decimal point, thousands separators and an
            // exponent are accepted, all read with ParseCulture rather than the current culture.
            return double.TryParse(text, NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite | NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint | NumberStyles.AllowThousands | NumberStyles.AllowExponent, ParseCulture, out number);
        }

        private static bool? ToTruth(CellValue value)
        {
            switch (value.Kind)
            {
                // Blank counts as false, and numbers count as true when non-zero.
                case ValueKind.Blank:   return false;
                case ValueKind.Number:  return value.Number != 0;
                case ValueKind.Boolean: return value.Flag;
                default:
                    if (TryParseNumber(value.Text, out double number))
                    {
                        return number != 0;
                    }

                    // bool.TryParse accepts True or False in any case. Anything else returns null,
                    // and FormatIf then keeps both branches.
                    if (bool.TryParse(value.Text, out bool flag))
                    {
                        return flag;
                    }

                    return null;
            }
        }

        private static bool IsLetter(char symbol)
        {
            // Accepts ASCII letters and '_', plus Cyrillic from U+0410 to U+044F and the two
            // letters U+0401 and U+0451 that lie outside that block.
            return (symbol >= 'A' && symbol <= 'Z') || (symbol >= 'a' && symbol <= 'z') || symbol == '_'
                || (symbol >= '\u0410' && symbol <= '\u044F') || symbol == '\u0451' || symbol == '\u0401';
        }

        private static bool IsDigit(char symbol)
        {
            return symbol >= '0' && symbol <= '9';
        }

        /// <summary>Приводит развёрнутое выражение к единообразной записи.</summary>
        private static string Normalize(string formula)
        {
            // The first step removes every GetString47 occurrence, but only outside quoted text.
            string text = TransformOutsideLiterals(formula, part => part.Replace(StringTable.GetString47(), StringTable.GetString6()));
            string previous;
            // Reruns all the rewrites until a pass changes nothing, because one rewrite can create
            // a match for another.
            do
            {
                previous = text;
                text = Regex.Replace(text, StringTable.GetString86(), StringTable.GetString79());
                text = Regex.Replace(text, StringTable.GetString87(), StringTable.GetString88());
                text = Regex.Replace(text, StringTable.GetString89(), StringTable.GetString79());
                text = Regex.Replace(text, StringTable.GetString90(), StringTable.GetString91());
                text = Regex.Replace(text, StringTable.GetString92(), StringTable.GetString76());
                text = Regex.Replace(text, StringTable.GetString93(), StringTable.GetString94());
                text = Regex.Replace(text, StringTable.GetString95(), StringTable.GetString79());
                // When GetString96 matches, the first three characters become GetString59;
                // otherwise a GetString97 match swaps them for GetString98.
                if (Regex.IsMatch(text, StringTable.GetString96())) text = StringTable.GetString59() + text.Substring(3);
                else if (Regex.IsMatch(text, StringTable.GetString97())) text = StringTable.GetString98() + text.Substring(3);
            } while (text != previous);

            // These plain replacements run once, after the fixed-point loop.
            text = text.Replace(StringTable.GetString99(), StringTable.GetString80());
            text = text.Replace(StringTable.GetString100(), StringTable.GetString80());
            text = text.Replace(StringTable.GetString101(), StringTable.GetString102());
            text = text.Replace(StringTable.GetString103(), StringTable.GetString102());
            // A text starting with GetString104 has its first two characters replaced by
            // GetString59.
            if (text.StartsWith(StringTable.GetString104(), StringComparison.Ordinal))
                text = StringTable.GetString59() + text.Substring(2);
            text = ReplaceUntilStable(text, StringTable.GetString105(), StringTable.GetString106());
            text = ReplaceUntilStable(text, StringTable.GetString107(), StringTable.GetString91());
            text = ReplaceUntilStable(text, StringTable.GetString108(), StringTable.GetString91());
            // The final rewrite touches only text outside quotes: GetString78 becomes
            // GetString217, and then the GetString218 pattern is applied.
            return TransformOutsideLiterals(text, part => Regex.Replace(part.Replace(StringTable.GetString78(), StringTable.GetString217()), StringTable.GetString218(), StringTable.GetString219()));
        }

        private static string ReplaceUntilStable(string text, string pattern, string replacement)
        {
            string previous;
            do
            {
                previous = text;
                // Ends once a pass leaves the text unchanged.
                text = Regex.Replace(text, pattern, replacement);
            } while (text != previous);
            return text;
        }

        /// <summary>
        /// Applies transform to each run outside quotes and copies quoted runs verbatim. transform
        /// also receives empty runs, such as the one before a leading quote. For a"b""c"d it
        /// receives a and d, while "b""c" is copied whole.
        /// </summary>
        private static string TransformOutsideLiterals(string text, Func<string, string> transform)
        {
            var result = new StringBuilder();
            var segment = new StringBuilder();
            int position = 0;
            while (position < text.Length)
            {
                char current = text[position];
                if (current == '"' || current == '\'')
                {
                    result.Append(transform(segment.ToString()));
                    segment.Clear();
                    int end = text.IndexOf(current, position + 1);
                    // Doubled double quotes are escapes; a single-quoted run ends at the next
                    // single quote.
                    while (current == '"' && end >= 0 && end + 1 < text.Length && text[end + 1] == '"')
                    {
                        end = text.IndexOf(current, end + 2);
                    }

                    // An unclosed quote runs to the end of the text.
                    if (end < 0) end = text.Length - 1;
                    result.Append(text, position, end - position + 1);
                    position = end + 1;
                    continue;
                }
                segment.Append(current);
                position++;
            }
            result.Append(transform(segment.ToString()));
            return result.ToString();
        }

        /// <summary>
        /// GetCultureInfo throws if GetString109 is not a known culture name, which makes the type
        /// initializer fail.
        /// </summary>
        private static readonly CultureInfo ParseCulture = CultureInfo.GetCultureInfo(StringTable.GetString109());

        /// <summary>
        /// Both patterns ignore case, and ExpandArgument tests CellReferencePattern before
        /// RangeNamePattern.
        /// </summary>
        private static readonly Regex CellReferencePattern = new Regex(StringTable.GetString110(), RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

        private static readonly Regex RangeNamePattern = new Regex(StringTable.GetString111(), RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
    }
}
