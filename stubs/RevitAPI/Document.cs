// Stand-in for the host's Document: an in-memory element table with transactions that can roll back.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.ApplicationServices;

namespace Autodesk.Revit.DB
{
    public class Document : IDisposable
    {
        static long nextId = 100000;
        internal static long NextId() => ++nextId;
        readonly List<Element> elements = new List<Element>();
        internal List<string> changes = new List<string>();
        internal Transaction openTransaction;
        internal List<(Parameter, object)> snapshot;
        readonly Dictionary<BuiltInParameter, StorageType> storageTypes = new Dictionary<BuiltInParameter, StorageType>();

        public Document(Application app = null) { Application = app ?? new Application(); Create = new Creation.Document(this); FamilyCreate = new Creation.FamilyItemFactory(this); }
        public IEnumerable<Element> Elements => elements;
        /// <summary>Lines telling what transactions committed, for the host to print.</summary>
        public IList<string> Changes => changes;
        public Application Application { get; }
        public string Title { get; set; } = "Model";
        public string PathName { get; set; } = "";
        public bool IsReadOnly { get; set; }
        public bool IsModifiable => openTransaction != null;
        public bool IsWorkshared { get; set; }
        public bool IsFamilyDocument { get; set; }
        public Creation.Document Create { get; }
        public Creation.FamilyItemFactory FamilyCreate { get; }
        public DocumentSettings Settings { get; } = new DocumentSettings();
        public BindingMap ParameterBindings => bindings ??= new BindingMap(this);
        BindingMap bindings;
        public ProjectInfo ProjectInformation => elements.OfType<ProjectInfo>().FirstOrDefault();
        public View ActiveView { get; set; }

        public Element GetElement(ElementId id) => id == null ? null : elements.FirstOrDefault(e => e.Id == id);
        public Element GetElement(string uniqueId) => elements.FirstOrDefault(e => e.UniqueId == uniqueId);
        public Element GetElement(Reference reference) => GetElement(reference.ElementId);

        public void Add(Element e)
        {
            e.Document = this;
            if (e.Id.Value > nextId) nextId = e.Id.Value;
            elements.Add(e);
            if (openTransaction != null) { openTransaction.Log(() => elements.Remove(e)); Changed("created " + e.GetType().Name + " " + e.Name + " (" + e.Id + ")"); }
        }

        public ICollection<ElementId> Delete(ElementId id)
        {
            CheckModifiable();
            var gone = elements.Where(e => e.Id == id || e.HostId == id || e.OwnerViewId == id && e is not View).ToList();
            foreach (var e in gone)
            {
                int at = elements.IndexOf(e);
                elements.Remove(e);
                openTransaction.Log(() => elements.Insert(Math.Min(at, elements.Count), e));
                Changed("deleted " + e.GetType().Name + " " + e.Name + " (" + e.Id + ")");
            }
            return gone.Select(e => e.Id).ToList();
        }
        public ICollection<ElementId> Delete(ICollection<ElementId> ids) => ids.ToList().SelectMany(Delete).ToList();

        internal void CheckModifiable()
        {
            if (openTransaction == null) throw new Exceptions.ModificationOutsideTransactionException("Attempt to modify the model outside of transaction.");
            if (IsReadOnly) throw new Exceptions.InvalidOperationException("The document is read-only.");
        }
        internal void Changed(string what) { if (openTransaction != null) openTransaction.pending.Add(what); }

        public void Regenerate() { }
        public WorksetTable GetWorksetTable() => new WorksetTable();
        public WorksetId GetWorksetId(ElementId id) => GetElement(id)?.WorksetId ?? WorksetId.InvalidWorksetId;
        public Units GetUnits() => new Units();
        public ElementId GetDefaultElementTypeId(ElementTypeGroup group) =>
            elements.OfType<ElementType>().FirstOrDefault(t => t.GetType().Name == group.ToString() || group == ElementTypeGroup.TextNoteType && t is TextNoteType)?.Id ?? ElementId.InvalidElementId;
        public StorageType get_TypeOfStorage(BuiltInParameter bip)
        {
            if (storageTypes.TryGetValue(bip, out var t)) return t;
            var p = elements.Select(e => e.get_Parameter(bip)).FirstOrDefault(x => x != null);
            if (p == null) throw new Exceptions.ArgumentException("The parameter is not in the document.");
            return p.StorageType;
        }
        public bool Close() => true;
        public bool Close(bool save) => true;
        public void SaveAs(string path) => PathName = path;
        public Family LoadFamily(Document target)
        {
            var f = new Family(target) { Name = Title };
            target.Add(f);
            target.Add(new FamilySymbol(target) { Family = f, Name = Title, FamilyName = Title });
            return f;
        }
        public void Dispose() { }
    }

    public class ProjectInfo : Element { public ProjectInfo(Document d) : base(d) { } }

    public class Units
    {
        public FormatOptions GetFormatOptions(ForgeTypeId spec) => new FormatOptions();
    }
    public class FormatOptions
    {
        public ForgeTypeId GetUnitTypeId() => UnitTypeId.Millimeters;
        public double Accuracy { get; set; } = 1;
    }

    public enum TransactionStatus { Uninitialized, Started, RolledBack, Committed, Error }

    /// <summary>Records undo steps so RollBack restores the elements and parameter values.</summary>
    public class Transaction : IDisposable
    {
        readonly Document doc;
        readonly List<Action> undo = new List<Action>();
        internal readonly List<string> pending = new List<string>();
        TransactionStatus status;
        public Transaction(Document document, string name) { doc = document; Name = name; }
        public Transaction(Document document) : this(document, "") { }
        public string Name { get; set; }
        internal void Log(Action a) => undo.Add(a);
        public TransactionStatus Start()
        {
            if (doc.openTransaction != null) throw new Exceptions.InvalidOperationException("A transaction is already open.");
            if (doc.IsReadOnly) throw new Exceptions.InvalidOperationException("The document is read-only.");
            doc.openTransaction = this;
            doc.snapshot = doc.Elements.SelectMany(e => e.parameters.items.Select(p => (p, p.AsObject()))).ToList();
            return status = TransactionStatus.Started;
        }
        public TransactionStatus Start(string name) { Name = name; return Start(); }
        public TransactionStatus Commit()
        {
            if (status != TransactionStatus.Started) throw new Exceptions.InvalidOperationException("The transaction is not started.");
            doc.openTransaction = null;
            if (pending.Count > 0) doc.changes.Add("Transaction \"" + Name + "\": " + string.Join("; ", pending));
            return status = TransactionStatus.Committed;
        }
        public TransactionStatus RollBack()
        {
            if (status != TransactionStatus.Started) return status;
            doc.openTransaction = null;
            for (int i = undo.Count - 1; i >= 0; i--) undo[i]();
            foreach (var (p, v) in doc.snapshot) p.Restore(v);
            return status = TransactionStatus.RolledBack;
        }
        public TransactionStatus GetStatus() => status;
        FailureHandlingOptions failureOptions = new FailureHandlingOptions();
        public FailureHandlingOptions GetFailureHandlingOptions() => failureOptions;
        public void SetFailureHandlingOptions(FailureHandlingOptions o) => failureOptions = o;
        public bool HasStarted() => status == TransactionStatus.Started;
        public bool HasEnded() => status == TransactionStatus.Committed || status == TransactionStatus.RolledBack;
        public void Dispose() { if (status == TransactionStatus.Started) RollBack(); }
    }

    public class TransactionGroup : IDisposable
    {
        readonly Document doc;
        public TransactionGroup(Document document, string name) { doc = document; Name = name; }
        public string Name { get; set; }
        public TransactionStatus Start() => TransactionStatus.Started;
        public TransactionStatus Assimilate() => TransactionStatus.Committed;
        public TransactionStatus Commit() => TransactionStatus.Committed;
        public TransactionStatus RollBack() => TransactionStatus.RolledBack;
        public void Dispose() { }
    }

    public class SubTransaction : IDisposable
    {
        public SubTransaction(Document document) { }
        public TransactionStatus Start() => TransactionStatus.Started;
        public TransactionStatus Commit() => TransactionStatus.Committed;
        public TransactionStatus RollBack() => TransactionStatus.RolledBack;
        public void Dispose() { }
    }
}

namespace Autodesk.Revit.Exceptions
{
    public class ApplicationException : System.Exception { public ApplicationException(string m) : base(m) { } }
    public class InvalidOperationException : ApplicationException { public InvalidOperationException(string m) : base(m) { } }
    public class ModificationOutsideTransactionException : InvalidOperationException { public ModificationOutsideTransactionException(string m) : base(m) { } }
    public class ArgumentException : ApplicationException { public ArgumentException(string m) : base(m) { } }
    public class OperationCanceledException : ApplicationException { public OperationCanceledException(string m) : base(m) { } }
}

namespace Autodesk.Revit.DB
{
    public enum FailureProcessingResult { Continue, ProceedWithCommit, ProceedWithRollBack, WaitForUserInput }
    public enum FailureSeverity { None, Warning, Error, DocumentCorruption }
    public interface IFailuresPreprocessor { FailureProcessingResult PreprocessFailures(FailuresAccessor failuresAccessor); }
    public class FailureDefinitionId
    {
        readonly Guid guid;
        public FailureDefinitionId(Guid g) { guid = g; }
        public override bool Equals(object obj) => obj is FailureDefinitionId f && f.guid == guid;
        public override int GetHashCode() => guid.GetHashCode();
        public static bool operator ==(FailureDefinitionId a, FailureDefinitionId b) => Equals(a, b);
        public static bool operator !=(FailureDefinitionId a, FailureDefinitionId b) => !Equals(a, b);
    }
    public static class BuiltInFailures
    {
        public static class OverlapFailures { public static FailureDefinitionId DuplicateInstances { get; } = new FailureDefinitionId(new Guid("00000000-0000-0000-0000-000000000001")); }
    }
    public class FailureMessageAccessor
    {
        internal FailureDefinitionId id;
        public FailureDefinitionId GetFailureDefinitionId() => id;
        public FailureSeverity GetSeverity() => FailureSeverity.Warning;
        public string GetDescriptionText() => "";
    }
    /// <summary>The stand-in raises no failures, so the list is empty.</summary>
    public class FailuresAccessor
    {
        readonly List<FailureMessageAccessor> messages = new List<FailureMessageAccessor>();
        public IList<FailureMessageAccessor> GetFailureMessages() => messages;
        public void DeleteWarning(FailureMessageAccessor m) => messages.Remove(m);
        public void DeleteAllWarnings() => messages.Clear();
    }
    public class FailureHandlingOptions
    {
        internal IFailuresPreprocessor preprocessor;
        public FailureHandlingOptions SetFailuresPreprocessor(IFailuresPreprocessor p) { preprocessor = p; return this; }
        public FailureHandlingOptions SetClearAfterRollback(bool b) => this;
    }
}
