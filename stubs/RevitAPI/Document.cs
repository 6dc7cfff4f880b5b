// Stands in for Autodesk Revit's API (Revit 2020): Document, Transaction and TransactionGroup.
// A document keeps its elements in memory. Every change is made inside a transaction (or inside an
// operation that Revit runs as its own transaction, such as loading a family) and logs its undo step;
// RollBack, and disposing a transaction or group that was not committed, replays those steps.
// Committing a transaction runs the registered updaters on the elements it added.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB.Mechanical;
using Application = Autodesk.Revit.ApplicationServices.Application;

namespace Autodesk.Revit.DB
{
    public class Document : IDisposable
    {
        private readonly List<Element> elements = new List<Element>();
        private readonly Dictionary<int, Element> byId = new Dictionary<int, Element>();
        private readonly Dictionary<BuiltInCategory, Category> categories = new Dictionary<BuiltInCategory, Category>();
        private readonly List<Action> undoLog = new List<Action>();
        private readonly List<Element> addedInTransaction = new List<Element>();
        private readonly Creation.Document create;
        private int nextId = 1000;
        private int internalDepth;
        private string pathName = string.Empty;
        private string title;

        internal Document(Application application, bool isFamilyDocument, string title)
        {
            Application = application;
            IsFamilyDocument = isFamilyDocument;
            this.title = title;
            create = new Creation.Document(this);
            if (isFamilyDocument)
            {
                FamilyCreate = new Creation.FamilyItemFactory(this);
                FamilyManager = new FamilyManager(this);
            }
            IsValidObject = true;
        }

        public Application Application { get; }
        public bool IsFamilyDocument { get; }
        /// <summary>
        /// Always false in this stub; in Revit it is true whenever the document cannot be modified
        /// at that moment.
        /// </summary>
        public bool IsReadOnly => false;
        public bool IsModifiable => OpenTransaction != null || internalDepth > 0;
        public bool IsValidObject { get; private set; }
        public string Title => title;
        public string PathName => pathName;
        public Creation.Document Create => create;
        public Creation.FamilyItemFactory FamilyCreate { get; }
        public FamilyManager FamilyManager { get; }
        public Family OwnerFamily { get; internal set; }
        public View ActiveView => ActiveViewInternal;

        internal View ActiveViewInternal { get; set; }
        internal Transaction OpenTransaction { get; set; }
        internal List<TransactionGroup> OpenGroups { get; } = new List<TransactionGroup>();
        internal UI.Selection.Selection Selection { get; set; }

        public Element GetElement(ElementId id)
        {
            return id != null && byId.TryGetValue(id.IntegerValue, out var element) ? element : null;
        }

        public Element GetElement(string uniqueId)
        {
            return elements.FirstOrDefault(e => e.UniqueId == uniqueId);
        }

        public Element GetElement(Reference reference)
        {
            return GetElement(reference?.ElementId);
        }

        public ICollection<ElementId> Delete(ElementId elementId)
        {
            return Delete(new List<ElementId> { elementId });
        }

        public ICollection<ElementId> Delete(ICollection<ElementId> elementIds)
        {
            CheckModifiable();
            var toDelete = new List<Element>();
            foreach (var id in elementIds)
            {
                var element = GetElement(id);
                if (element == null)
                {
                    throw new Exceptions.ArgumentException("The element " + id + " does not exist in the document.", "elementIds");
                }
                Collect(element, toDelete);
            }

            foreach (var element in toDelete)
            {
                foreach (var connector in element.GetOwnConnectors())
                {
                    foreach (var other in connector.Links.ToList())
                    {
                        connector.DisconnectFrom(other);
                    }
                    connector.MEPSystem?.RemoveConnector(connector);
                }
                if (element is MEPSystem system)
                {
                    foreach (var member in system.Members.ToList())
                    {
                        system.RemoveConnector(member);
                    }
                }
                RemoveElement(element);
            }
            return toDelete.Select(e => e.Id).ToList();
        }

        /// <summary>
        /// Only the transaction check runs and no regeneration happens, unlike Revit, where
        /// Regenerate brings the model's elements and geometry up to date.
        /// </summary>
        public void Regenerate()
        {
            CheckModifiable();
        }

        public bool LoadFamily(string filename)
        {
            return LoadFamily(filename, out _);
        }

        public bool LoadFamily(string filename, out Family family)
        {
            CheckModifiable();
            family = null;
            var definition = Application.FindSavedFamily(filename);
            if (definition == null || FindFamily(definition.Name) != null)
            {
                return false;
            }
            family = LoadDefinition(definition, null);
            return true;
        }

        public Family LoadFamily(Document targetDocument)
        {
            return LoadFamily(targetDocument, null);
        }

        public Family LoadFamily(Document targetDocument, IFamilyLoadOptions familyLoadOptions)
        {
            if (!IsFamilyDocument)
            {
                throw new Exceptions.InvalidOperationException("This document is not a family document.");
            }
            if (IsModifiable || targetDocument.IsModifiable)
            {
                throw new Exceptions.InvalidOperationException("The document is currently modifiable (a transaction is open).");
            }
            var definition = FamilyDefinition.From(this);
            Family family = null;
            targetDocument.RunInternal(() => family = targetDocument.LoadDefinition(definition, familyLoadOptions));
            targetDocument.ForgetUndo();
            return family;
        }

        /// <summary>
        /// This stub makes no check for a file already at that path, unlike Revit, whose
        /// SaveAs(string) throws when the file exists.
        /// </summary>
        public void SaveAs(string filepath)
        {
            if (IsModifiable)
            {
                throw new Exceptions.InvalidOperationException("The document cannot be saved while a transaction is open.");
            }
            pathName = filepath;
            title = System.IO.Path.GetFileNameWithoutExtension(filepath.Replace('\\', '/'));
            Application.Save(filepath, this);
        }

        public bool Close() => Close(true);

        /// <summary>
        /// saveModified is ignored and nothing is saved; the document is only marked invalid. In
        /// Revit, passing true saves a modified document first, and closing the active document
        /// throws.
        /// </summary>
        public bool Close(bool saveModified)
        {
            if (IsModifiable)
            {
                throw new Exceptions.InvalidOperationException("The document cannot be closed while a transaction is open.");
            }
            IsValidObject = false;
            return true;
        }

        public void Dispose()
        {
        }

        internal Category GetCategory(BuiltInCategory category)
        {
            if (!categories.TryGetValue(category, out var result))
            {
                result = Category.Create(category);
                categories[category] = result;
            }
            return result;
        }

        internal IEnumerable<Element> AllElements() => elements;

        internal int NewIdValue() => nextId++;

        internal void CheckModifiable()
        {
            if (!IsModifiable)
            {
                throw new Exceptions.ModificationOutsideTransactionException();
            }
        }

        /// <summary>Makes a change and logs the step that undoes it.</summary>
        internal void Change(Action apply, Action undo)
        {
            CheckModifiable();
            apply();
            undoLog.Add(undo);
        }

        /// <summary>Runs work that Revit does in its own transaction (loading a family, creating a document).</summary>
        internal void RunInternal(Action action)
        {
            internalDepth++;
            try
            {
                action();
            }
            finally
            {
                internalDepth--;
            }
        }

        internal T AddElement<T>(T element) where T : Element
        {
            CheckModifiable();
            if (element.Id == null)
            {
                var id = nextId++;
                element.Id = new ElementId(id);
                element.UniqueId = Guid.NewGuid() + "-" + id.ToString("x8");
            }
            Insert(element);
            addedInTransaction.Add(element);
            undoLog.Add(() => Remove(element));
            return element;
        }

        internal void RemoveElement(Element element)
        {
            Remove(element);
            undoLog.Add(() => Insert(element));
        }

        internal int UndoMark => undoLog.Count;

        internal void UndoTo(int mark)
        {
            for (var i = undoLog.Count - 1; i >= mark; i--)
            {
                undoLog[i]();
            }
            undoLog.RemoveRange(mark, undoLog.Count - mark);
        }

        internal void ForgetUndo()
        {
            if (OpenTransaction == null && OpenGroups.Count == 0)
            {
                undoLog.Clear();
            }
        }

        internal void BeginTransaction(Transaction transaction)
        {
            OpenTransaction = transaction;
            addedInTransaction.Clear();
        }

        internal List<Element> TakeAdded()
        {
            var added = addedInTransaction.Where(e => e.IsValidObject).ToList();
            addedInTransaction.Clear();
            return added;
        }

        internal Family FindFamily(string name)
        {
            return elements.OfType<Family>().FirstOrDefault(f => string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        private Family LoadDefinition(FamilyDefinition definition, IFamilyLoadOptions options)
        {
            var existing = FindFamily(definition.Name);
            if (existing == null)
            {
                var family = AddElement(new Family(this, definition));
                foreach (var type in definition.TypesOrDefault())
                {
                    AddElement(new FamilySymbol(this, family, type));
                }
                return family;
            }

            var overwriteParameterValues = false;
            if (options != null)
            {
                var inUse = existing.Symbols().Any(s => s.GetDependents().Any());
                if (!options.OnFamilyFound(inUse, out overwriteParameterValues))
                {
                    return existing;
                }
            }
            existing.Reload(definition, overwriteParameterValues);
            return existing;
        }

        private void Collect(Element element, List<Element> result)
        {
            if (result.Contains(element))
            {
                return;
            }
            foreach (var dependent in element.GetDependents().ToList())
            {
                Collect(dependent, result);
            }
            result.Add(element);
        }

        private void Insert(Element element)
        {
            var index = elements.FindIndex(e => e.Id.IntegerValue > element.Id.IntegerValue);
            elements.Insert(index < 0 ? elements.Count : index, element);
            byId[element.Id.IntegerValue] = element;
            element.IsValidObject = true;
        }

        private void Remove(Element element)
        {
            elements.Remove(element);
            byId.Remove(element.Id.IntegerValue);
            element.IsValidObject = false;
        }
    }

    public class Transaction : IDisposable
    {
        private readonly Document document;
        private string name;
        private TransactionStatus status = TransactionStatus.Uninitialized;
        private int mark;

        public Transaction(Document document) : this(document, null)
        {
        }

        public Transaction(Document document, string name)
        {
            this.document = document ?? throw new Exceptions.ArgumentNullException("document");
            this.name = name;
        }

        /// <summary>
        /// Always true in this stub; in Revit a transaction reports false once it has been
        /// disposed.
        /// </summary>
        public bool IsValidObject => true;

        public TransactionStatus Start()
        {
            if (status != TransactionStatus.Uninitialized)
            {
                throw new Exceptions.InvalidOperationException("The transaction has already been started.");
            }
            if (document.OpenTransaction != null)
            {
                throw new Exceptions.InvalidOperationException("Starting a new transaction is not permitted. It could be because another transaction already started and has not been completed, or the document is in a state in which it cannot start a new transaction.");
            }
            if (string.IsNullOrEmpty(name))
            {
                throw new Exceptions.InvalidOperationException("The transaction's name is not set.");
            }
            if (!document.IsValidObject)
            {
                throw new Exceptions.InvalidOperationException("The document is closed.");
            }
            mark = document.UndoMark;
            document.BeginTransaction(this);
            status = TransactionStatus.Started;
            return status;
        }

        public TransactionStatus Start(string transactionName)
        {
            name = transactionName;
            return Start();
        }

        /// <summary>
        /// No failure processing or regeneration runs here, so Commit can only return Committed; in
        /// Revit it may also return RolledBack or Pending when failures are reported.
        /// </summary>
        public TransactionStatus Commit()
        {
            CheckStarted();
            UpdaterRegistry.RunUpdaters(document, document.TakeAdded());
            document.OpenTransaction = null;
            status = TransactionStatus.Committed;
            document.ForgetUndo();
            return status;
        }

        public TransactionStatus RollBack()
        {
            CheckStarted();
            document.UndoTo(mark);
            document.TakeAdded();
            document.OpenTransaction = null;
            status = TransactionStatus.RolledBack;
            document.ForgetUndo();
            return status;
        }

        public bool HasStarted() => status != TransactionStatus.Uninitialized;

        public bool HasEnded() => status == TransactionStatus.Committed || status == TransactionStatus.RolledBack;

        public TransactionStatus GetStatus() => status;

        public string GetName() => name;

        public void SetName(string transactionName)
        {
            name = transactionName;
        }

        public void Dispose()
        {
            if (status == TransactionStatus.Started)
            {
                RollBack();
            }
        }

        private void CheckStarted()
        {
            if (status != TransactionStatus.Started)
            {
                throw new Exceptions.InvalidOperationException("The transaction has not been started or has already ended.");
            }
        }
    }

    public class TransactionGroup : IDisposable
    {
        private readonly Document document;
        private string name;
        private TransactionStatus status = TransactionStatus.Uninitialized;
        private int mark;

        public TransactionGroup(Document document) : this(document, null)
        {
        }

        public TransactionGroup(Document document, string name)
        {
            this.document = document ?? throw new Exceptions.ArgumentNullException("document");
            this.name = name;
        }

        /// <summary>
        /// Always true in this stub; in Revit a group reports false once it has been disposed.
        /// </summary>
        public bool IsValidObject => true;

        public TransactionStatus Start()
        {
            if (status != TransactionStatus.Uninitialized)
            {
                throw new Exceptions.InvalidOperationException("The transaction group has already been started.");
            }
            if (document.OpenTransaction != null)
            {
                throw new Exceptions.InvalidOperationException("A transaction group cannot be started while a transaction is open.");
            }
            mark = document.UndoMark;
            document.OpenGroups.Add(this);
            status = TransactionStatus.Started;
            return status;
        }

        public TransactionStatus Start(string transactionName)
        {
            name = transactionName;
            return Start();
        }

        /// <summary>
        /// Assimilate acts exactly like Commit in this stub; in Revit it merges the group's
        /// transactions into one undo item, while Commit keeps them as separate items.
        /// </summary>
        public TransactionStatus Assimilate() => Close(TransactionStatus.Committed);

        public TransactionStatus Commit() => Close(TransactionStatus.Committed);

        public TransactionStatus RollBack() => Close(TransactionStatus.RolledBack);

        public bool HasStarted() => status != TransactionStatus.Uninitialized;

        public bool HasEnded() => status == TransactionStatus.Committed || status == TransactionStatus.RolledBack;

        public TransactionStatus GetStatus() => status;

        public string GetName() => name;

        public void SetName(string transactionName)
        {
            name = transactionName;
        }

        public void Dispose()
        {
            if (status == TransactionStatus.Started)
            {
                // What is still open inside the group goes first, as when an exception leaves it.
                document.OpenTransaction?.RollBack();
                while (document.OpenGroups.Last() != this)
                {
                    document.OpenGroups.Last().RollBack();
                }
                RollBack();
            }
        }

        private TransactionStatus Close(TransactionStatus result)
        {
            if (status != TransactionStatus.Started)
            {
                throw new Exceptions.InvalidOperationException("The transaction group has not been started or has already ended.");
            }
            if (document.OpenTransaction != null || document.OpenGroups.Last() != this)
            {
                throw new Exceptions.InvalidOperationException("The transaction group still has an open transaction or group inside it.");
            }
            if (result == TransactionStatus.RolledBack)
            {
                document.UndoTo(mark);
            }
            document.OpenGroups.Remove(this);
            status = result;
            document.ForgetUndo();
            return status;
        }
    }
}
