// Stand-in for the host's RevitAPIUI and AdWindows: the ribbon the add-in builds, the UI application and
// document, scripted picks, and TaskDialog text written to the console.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.Attributes
{
    public enum TransactionMode { Manual, ReadOnly }
    public enum RegenerationOption { Manual }
    [AttributeUsage(AttributeTargets.Class)] public class TransactionAttribute : Attribute { public TransactionAttribute(TransactionMode m) { Mode = m; } public TransactionMode Mode { get; } }
    [AttributeUsage(AttributeTargets.Class)] public class RegenerationAttribute : Attribute { public RegenerationAttribute(RegenerationOption o) { } }
    [AttributeUsage(AttributeTargets.Class)] public class JournalingAttribute : Attribute { public JournalingAttribute(JournalingMode m) { } }
    public enum JournalingMode { UsingCommandData, NoCommandData }
}

namespace Autodesk.Revit.UI
{
    public enum Result { Failed = -1, Succeeded = 0, Cancelled = 1 }
    public interface IExternalCommand { Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements); }
    public interface IExternalApplication { Result OnStartup(UIControlledApplication application); Result OnShutdown(UIControlledApplication application); }

    public class ExternalCommandData
    {
        public ExternalCommandData(UIApplication app) { Application = app; }
        public UIApplication Application { get; }
        public View View => Application.ActiveUIDocument.ActiveView;
    }

    public class UIApplication
    {
        public UIApplication(ApplicationServices.Application app) { Application = app; }
        public ApplicationServices.Application Application { get; }
        public UIDocument ActiveUIDocument { get; set; }
    }

    public class UIDocument
    {
        public UIDocument(Document doc) { Document = doc; Selection = new Selection.Selection(doc); }
        public Document Document { get; }
        public Selection.Selection Selection { get; }
        public View ActiveView { get => Document.ActiveView; set => Document.ActiveView = value; }
        public View ActiveGraphicalView => Document.ActiveView is ViewSchedule ? null : Document.ActiveView;
        public void RefreshActiveView() { }
        public void ShowElements(ICollection<ElementId> ids) { }
    }

    public enum TaskDialogCommonButtons { None = 0, Ok = 1, Yes = 2, No = 4, Cancel = 8, Retry = 16, Close = 32 }
    public enum TaskDialogResult { None = 0, Ok = 1, Cancel = 2, Retry = 4, Yes = 6, No = 7, Close = 8 }

    /// <summary>Writes the dialog to the console; the answer comes from <see cref="Answers"/>, else the first button.</summary>
    public class TaskDialog
    {
        public static readonly Queue<TaskDialogResult> Answers = new Queue<TaskDialogResult>();
        public static readonly List<string> Shown = new List<string>();
        public static TaskDialogResult Show(string title, string text) => Show(title, text, TaskDialogCommonButtons.Close);
        public static TaskDialogResult Show(string title, string text, TaskDialogCommonButtons buttons)
        {
            Shown.Add(title + ": " + text);
            Console.WriteLine("[TaskDialog] " + title + ": " + text);
            if (Answers.Count > 0) return Answers.Dequeue();
            foreach (TaskDialogCommonButtons b in Enum.GetValues(typeof(TaskDialogCommonButtons)))
                if (b != TaskDialogCommonButtons.None && buttons.HasFlag(b))
                    return (TaskDialogResult)Enum.Parse(typeof(TaskDialogResult), b.ToString());
            return TaskDialogResult.Close;
        }
    }

    public abstract class RibbonItemData
    {
        protected RibbonItemData(string name, string text) { Name = name; Text = text; }
        public string Name { get; } public string Text { get; set; }
        public string ToolTip { get; set; }
        public object LargeImage { get; set; }
        public object Image { get; set; }
    }
    public class PushButtonData : RibbonItemData
    {
        public PushButtonData(string name, string text, string assemblyName, string className) : base(name, text) { AssemblyName = assemblyName; ClassName = className; }
        public string AssemblyName { get; } public string ClassName { get; }
    }
    public class PulldownButtonData : RibbonItemData { public PulldownButtonData(string name, string text) : base(name, text) { } }

    public abstract class RibbonItem
    {
        public string Name { get; internal set; }
        public string ItemText { get; set; }
        public string ToolTip { get; set; }
        public object LargeImage { get; set; }
        public object Image { get; set; }
        public bool Enabled { get; set; } = true;
        public bool Visible { get; set; } = true;
    }
    public class PushButton : RibbonItem { public string AssemblyName { get; internal set; } public string ClassName { get; internal set; } }
    public class PulldownButton : PushButton
    {
        public List<PushButton> Items { get; } = new List<PushButton>();
        public PushButton AddPushButton(PushButtonData d) { var b = RibbonPanel.Make(d); Items.Add(b); return b; }
        public IList<RibbonItem> GetItems() => Items.Cast<RibbonItem>().ToList();
    }

    public class RibbonPanel
    {
        public RibbonPanel(string name, string tab) { Name = name; Tab = tab; }
        public string Name { get; set; }
        public string Title { get => Name; set => Name = value; }
        public string Tab { get; }
        public bool Enabled { get; set; } = true;
        public List<RibbonItem> Items { get; } = new List<RibbonItem>();
        public IList<RibbonItem> GetItems() => Items;
        internal static PushButton Make(PushButtonData d) => new PushButton { Name = d.Name, ItemText = d.Text, ToolTip = d.ToolTip, LargeImage = d.LargeImage, AssemblyName = d.AssemblyName, ClassName = d.ClassName };
        public RibbonItem AddItem(RibbonItemData d)
        {
            RibbonItem item = d is PushButtonData p ? Make(p) : new PulldownButton { Name = d.Name, ItemText = d.Text, ToolTip = d.ToolTip, LargeImage = d.LargeImage };
            Items.Add(item);
            return item;
        }
        public void AddSeparator() { }
    }

    /// <summary>What the add-in sees of the host at startup: the ribbon tabs and panels it may add.</summary>
    public class UIControlledApplication
    {
        public const string AddInsTab = "Add-Ins";
        public List<RibbonPanel> Panels { get; } = new List<RibbonPanel>();
        public RibbonPanel CreateRibbonPanel(string name) => CreateRibbonPanel(AddInsTab, name);
        public RibbonPanel CreateRibbonPanel(string tab, string name)
        {
            if (Panels.Any(p => p.Tab == tab && p.Name == name)) throw new Exceptions.ArgumentException("A panel named " + name + " already exists.");
            if (!Windows.ComponentManager.Ribbon.Tabs.Any(t => t.Title == tab) && tab != AddInsTab) throw new Exceptions.ArgumentException("The tab " + tab + " does not exist.");
            var p = new RibbonPanel(name, tab);
            Panels.Add(p);
            return p;
        }
        public List<RibbonPanel> GetRibbonPanels() => GetRibbonPanels(AddInsTab);
        public List<RibbonPanel> GetRibbonPanels(string tab) => Panels.Where(p => p.Tab == tab).ToList();
        public void CreateRibbonTab(string name)
        {
            if (Windows.ComponentManager.Ribbon.Tabs.Any(t => t.Title == name)) throw new Exceptions.ArgumentException("The tab " + name + " already exists.");
            Windows.ComponentManager.Ribbon.Tabs.Add(new Windows.RibbonTab { Title = name, Id = name });
        }
        public ApplicationServices.Application ControlledApplication { get; set; }
    }
}

namespace Autodesk.Revit.UI.Selection
{
    public enum ObjectType { Nothing, Element, PointOnElement, Edge, Face, LinkedElement }
    public interface ISelectionFilter { bool AllowElement(Element elem); bool AllowReference(Reference reference, XYZ position); }

    /// <summary>The user's selection; picks are answered from <see cref="Picks"/> (element ids), and an empty queue cancels as Esc does.</summary>
    public class Selection
    {
        readonly Document doc;
        public static readonly Queue<long> Picks = new Queue<long>();
        internal Selection(Document d) { doc = d; }
        public List<ElementId> Selected { get; } = new List<ElementId>();
        public ICollection<ElementId> GetElementIds() => Selected.ToList();
        public void SetElementIds(ICollection<ElementId> ids) { Selected.Clear(); Selected.AddRange(ids); }
        public Reference PickObject(ObjectType type) => PickObject(type, null, "");
        public Reference PickObject(ObjectType type, string prompt) => PickObject(type, null, prompt);
        public Reference PickObject(ObjectType type, ISelectionFilter filter) => PickObject(type, filter, "");
        public Reference PickObject(ObjectType type, ISelectionFilter filter, string prompt)
        {
            Console.WriteLine("[Pick] " + prompt);
            while (Picks.Count > 0)
            {
                var e = doc.GetElement(new ElementId(Picks.Dequeue()));
                if (e != null && (filter == null || filter.AllowElement(e))) return new Reference(e);
            }
            throw new Exceptions.OperationCanceledException("The user aborted the pick operation.");
        }
        public IList<Reference> PickObjects(ObjectType type) => PickObjects(type, null, "");
        public IList<Reference> PickObjects(ObjectType type, string prompt) => PickObjects(type, null, prompt);
        public IList<Reference> PickObjects(ObjectType type, ISelectionFilter filter) => PickObjects(type, filter, "");
        public IList<Reference> PickObjects(ObjectType type, ISelectionFilter filter, string prompt)
        {
            Console.WriteLine("[Pick] " + prompt);
            var list = new List<Reference>();
            while (Picks.Count > 0)
            {
                var e = doc.GetElement(new ElementId(Picks.Dequeue()));
                if (e != null && (filter == null || filter.AllowElement(e))) list.Add(new Reference(e));
            }
            return list;
        }
    }
}

namespace Autodesk.Windows
{
    public class RibbonTab { public string Title { get; set; } public string Id { get; set; } }
    public class RibbonControl { public List<RibbonTab> Tabs { get; } = new List<RibbonTab>(); }
    public static class ComponentManager { public static RibbonControl Ribbon { get; } = new RibbonControl(); }
}
