/*
 * Stand-in for Excel-DNA (ExcelDna.Integration and ExcelDna.Integration.CustomUI), the layer that
 * loads the add-in into Excel. The host (or a test) plays Excel's part: it sets
 * ExcelDnaUtil.Application, calls AutoOpen, runs the macros the add-in queued with
 * ExcelAsyncUtil.RunQueuedMacros, and hands the ribbon its IRibbonUI and IRibbonControl objects.
 */
using System;
using System.Collections.Concurrent;

namespace ExcelDna.Integration
{
    public delegate void ExcelAction();

    public static class ExcelDnaUtil
    {
        /// <summary>The running Excel application object; the host sets it.</summary>
        public static object Application { get; set; }
        public static double ExcelVersion { get; set; } = 16.0;
    }

    public static class ExcelAsyncUtil
    {
        private static readonly ConcurrentQueue<ExcelAction> Queue = new ConcurrentQueue<ExcelAction>();

        /// <summary>Queues the action to run on Excel's thread when it can take macro calls.</summary>
        public static void QueueAsMacro(ExcelAction action) => Queue.Enqueue(action);

        /// <summary>Runs the queued actions, including those they queue in turn, on the calling thread, and returns how many ran.</summary>
        public static int RunQueuedMacros()
        {
            int count = 0;
            while (Queue.TryDequeue(out var action))
            {
                action();
                count++;
            }
            return count;
        }
    }

    public interface IExcelAddIn
    {
        void AutoOpen();
        void AutoClose();
    }

    /// <summary>Marks a public static void method as an Excel macro under Name.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class ExcelCommandAttribute : Attribute
    {
        public string Name { get; set; }
        public string Description { get; set; }
    }
}

namespace ExcelDna.Integration.CustomUI
{
    public interface IRibbonUI
    {
        void Invalidate();
        void InvalidateControl(string ControlID);
    }

    public interface IRibbonControl
    {
        string Id { get; }
        string Tag { get; }
    }

    /// <summary>Base of the add-in's ribbon: Excel asks GetCustomUI for the ribbon's markup, then calls back the methods it names.</summary>
    public abstract class ExcelRibbon
    {
        public virtual string GetCustomUI(string RibbonID) => null;
    }
}
