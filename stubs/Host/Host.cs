/*
 * Stand-in for Excel's program. It opens the workbook named first on its command line through the
 * Excel stand-in and makes it active, loads the add-in as Excel-DNA does (AutoOpen of each
 * IExcelAddIn class, then the ExcelRibbon's markup and its onLoad callback), and runs the other
 * arguments in order:
 *   select <Sheet!range>   press <control id>   run <macro> [caller]   save <path>
 * Between steps, and at the end until every window has closed, it runs the macros the add-in
 * queued and pumps the message loop. Last it prints the workbook.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;
using ExcelDna.Integration;
using ExcelDna.Integration.CustomUI;
using Excel = Microsoft.Office.Interop.Excel;

internal static class Host
{
    private static readonly Excel.Application App = new Excel.Application();
    private static readonly HashSet<string> Invalidated = new HashSet<string>();
    private static readonly string[] Steps = { "select", "press", "run", "save" };
    private static Assembly addIn;
    private static object ribbon;
    private static XElement markup;

    [STAThread]
    private static int Main(string[] args)
    {
        if (args.Length == 0)
        {
            Console.Error.WriteLine("usage: Host <workbook.xlsx> [select <Sheet!range> | press <control id> | run <macro> [caller] | save <path>]...");
            return 2;
        }
        ExcelDnaUtil.Application = App;
        // Excel's main window: the owner the add-in's message boxes and panel are given.
        App.Hwnd = new Form { ShowInTaskbar = false, Bounds = Screen.PrimaryScreen.Bounds }.Handle.ToInt32();
        Excel.Workbook book = App.Workbooks.Open(args[0]);
        book.Activate();
        LoadAddIn();
        Pump();
        for (int i = 1; i < args.Length; i++)
        {
            string step = args[i];
            try
            {
                string arg = args[++i];
                if (step == "select") Select(arg);
                else if (step == "press") Press(arg);
                else if (step == "run") Run(arg, i + 1 < args.Length && !Steps.Contains(args[i + 1]) ? args[++i] : null);
                else if (step == "save") book.SaveAs(arg);
                else throw new ArgumentException("unknown step");
            }
            catch (Exception e)
            {
                Console.WriteLine(step + " failed: " + ((e as TargetInvocationException)?.InnerException ?? e).Message);
            }
            Pump();
        }
        while (Application.OpenForms.Cast<Form>().Any(f => f.Visible))
        {
            Pump();
            Thread.Sleep(20);
        }
        Print(book);
        return 0;
    }

    private static void LoadAddIn()
    {
        addIn = Assembly.Load("AddIn");
        Type[] types = addIn.GetTypes();
        foreach (Type type in types.Where(t => typeof(IExcelAddIn).IsAssignableFrom(t) && !t.IsAbstract))
        {
            ((IExcelAddIn)Activator.CreateInstance(type)).AutoOpen();
        }
        Type ribbonType = types.FirstOrDefault(t => t.IsSubclassOf(typeof(ExcelRibbon)) && !t.IsAbstract);
        if (ribbonType == null)
        {
            Console.WriteLine("ribbon: none in the add-in");
            return;
        }
        ribbon = Activator.CreateInstance(ribbonType);
        markup = XElement.Parse(((ExcelRibbon)ribbon).GetCustomUI("Microsoft.Excel.Workbook"));
        Console.WriteLine("ribbon " + ribbonType.FullName + (markup.Attribute("onLoad") is XAttribute load ? " onLoad=" + load.Value : ""));
        foreach (XElement control in markup.Descendants().Where(e => Id(e) != null))
        {
            var callbacks = control.Attributes().Where(a => a.Name.LocalName.StartsWith("on") || a.Name.LocalName.StartsWith("get")).ToList();
            if (callbacks.Count > 0)
            {
                Console.WriteLine("  " + control.Name.LocalName + " " + Id(control) + ": " + string.Join(" ", callbacks.Select(a => a.Name + "=" + a.Value)));
            }
        }
        Call(markup, "onLoad", new RibbonUI());
    }

    private static string Id(XElement e) => (string)e.Attribute("id") ?? (string)e.Attribute("idMso");

    /// <summary>Calls the ribbon method that the element's attribute names, as Excel does; null when there is none.</summary>
    private static object Call(XElement e, string attribute, params object[] args)
    {
        string name = (string)e.Attribute(attribute);
        if (name == null) return null;
        MethodInfo method = ribbon.GetType().GetMethod(name) ?? throw new MissingMethodException(ribbon.GetType().Name, name);
        return method.Invoke(ribbon, args);
    }

    private static void Select(string reference)
    {
        int bang = reference.LastIndexOf('!');
        var sheet = bang < 0 ? (Excel.Worksheet)App.ActiveSheet : App.ActiveWorkbook.Worksheets[reference.Substring(0, bang).Trim('\'')];
        sheet.Activate();
        sheet.Range[reference.Substring(bang + 1)].Select();
    }

    /// <summary>A click: a toggle gets its flipped state, a repurposed command its cancelDefault flag.</summary>
    private static void Press(string id)
    {
        XElement e = markup?.Descendants().FirstOrDefault(x => Id(x) == id) ?? throw new ArgumentException("no control " + id);
        var control = new RibbonControl(id);
        if (e.Attribute("getPressed") != null)
        {
            Call(e, "onAction", control, !(bool)Call(e, "getPressed", control));
        }
        else if (e.Name.LocalName == "command")
        {
            var args = new object[] { control, false };
            Call(e, "onAction", args);
            Console.WriteLine(id + ": cancelDefault=" + args[1]);
        }
        else
        {
            Call(e, "onAction", control);
        }
    }

    /// <summary>Runs an [ExcelCommand] by its name, as Application.Run or a shape's macro does; the shape's name is the Caller.</summary>
    private static void Run(string macro, string caller)
    {
        macro = macro.Substring(macro.LastIndexOf('!') + 1);
        MethodInfo command = addIn.GetTypes().SelectMany(t => t.GetMethods(BindingFlags.Public | BindingFlags.Static))
            .FirstOrDefault(m => m.GetCustomAttribute<ExcelCommandAttribute>() is ExcelCommandAttribute a && (a.Name ?? m.Name) == macro)
            ?? throw new ArgumentException("no macro " + macro);
        App.Caller = caller;
        try { command.Invoke(null, null); }
        finally { App.Caller = null; }
    }

    /// <summary>Runs the queued macros and the message loop once, then reports what the ribbon re-reads for invalidated controls.</summary>
    private static void Pump()
    {
        try { ExcelAsyncUtil.RunQueuedMacros(); }
        catch (Exception e) { Console.WriteLine("queued macro failed: " + e.Message); }
        Application.DoEvents();
        foreach (string id in Invalidated.ToList())
        {
            XElement e = markup.Descendants().FirstOrDefault(x => Id(x) == id);
            if (e == null) continue;
            Console.WriteLine("ribbon " + id + ": " + string.Join(" ", new[] { "getPressed", "getVisible" }
                .Where(a => e.Attribute(a) != null).Select(a => a.Substring(3).ToLowerInvariant() + "=" + Call(e, a, new RibbonControl(id)))));
        }
        Invalidated.Clear();
    }

    private static void Print(Excel.Workbook book)
    {
        Console.WriteLine("workbook " + book.FullName);
        foreach (Excel.Worksheet sheet in book.Worksheets)
        {
            Console.WriteLine("sheet " + sheet.Name);
            foreach (Excel.Range cell in sheet.UsedRange.Cells)
            {
                string formula = cell.HasFormula is true ? "  " + cell.Formula : "";
                string comment = cell.Comment is Excel.Comment c ? "  comment: " + c.Text() : "";
                if (cell.Value2 != null || comment.Length > 0)
                {
                    Console.WriteLine("  " + cell.Address[false, false] + "  " + cell.Value2 + formula + comment);
                }
            }
            foreach (Excel.Shape shape in sheet.Shapes)
            {
                Console.WriteLine("  shape " + shape.Name + " macro " + shape.OnAction);
            }
        }
        foreach (Excel.Name name in book.Names)
        {
            Console.WriteLine("name " + name.Name + " " + name.RefersTo);
        }
        Console.WriteLine("status bar: " + App.StatusBar);
    }

    private sealed class RibbonControl : IRibbonControl
    {
        public RibbonControl(string id) { Id = id; }
        public string Id { get; }
        public string Tag => "";
    }

    private sealed class RibbonUI : IRibbonUI
    {
        public void Invalidate() => Invalidated.UnionWith(markup.Descendants().Select(Id).Where(id => id != null));
        public void InvalidateControl(string ControlID) => Invalidated.Add(ControlID);
    }
}
