// Stands in for Autodesk Revit's API (Revit 2020): dynamic model updaters. Registrations and triggers
// are kept by updater id (add-in GUID and updater GUID); when a transaction commits, each registered
// updater whose addition triggers match elements the transaction added is executed with those ids.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public interface IUpdater
    {
        void Execute(UpdaterData data);

        string GetAdditionalInformation();

        ChangePriority GetChangePriority();

        UpdaterId GetUpdaterId();

        string GetUpdaterName();
    }

    public class AddInId
    {
        private readonly Guid guid;

        public AddInId(Guid val)
        {
            guid = val;
        }

        public Guid GetGUID() => guid;
    }

    public class UpdaterId
    {
        private readonly AddInId addInId;
        private readonly Guid guid;

        public UpdaterId(AddInId addInId, Guid guid)
        {
            this.addInId = addInId;
            this.guid = guid;
        }

        public AddInId GetAddInId() => addInId;

        public Guid GetGUID() => guid;

        internal bool SameAs(UpdaterId other) => other != null && other.guid == guid && other.addInId.GetGUID() == addInId.GetGUID();
    }

    public class ChangeType
    {
        /// <summary>
        /// Element addition is the only change type this stub has. Revit also has deletion,
        /// geometry, parameter and any-change types (such as Element.GetChangeTypeElementDeletion
        /// and Element.GetChangeTypeAny), and its UpdaterData also gives deleted and modified ids.
        /// </summary>
        internal static readonly ChangeType ElementAddition = new ChangeType();

        private ChangeType()
        {
        }
    }

    public class UpdaterData : APIObject
    {
        private readonly Document document;
        private readonly List<ElementId> added;

        internal UpdaterData(Document document, List<ElementId> added)
        {
            this.document = document;
            this.added = added;
        }

        public Document GetDocument() => document;

        public ICollection<ElementId> GetAddedElementIds() => added.ToList();
    }

    public static class UpdaterRegistry
    {
        private static readonly object Lock = new object();
        private static readonly List<Registration> Registrations = new List<Registration>();

        public static void RegisterUpdater(IUpdater updater) => Register(updater, null);

        public static void RegisterUpdater(IUpdater updater, Document document) => Register(updater, document);

        public static bool IsUpdaterRegistered(UpdaterId id)
        {
            lock (Lock)
            {
                return Registrations.Any(r => r.Id.SameAs(id));
            }
        }

        public static void UnregisterUpdater(UpdaterId id)
        {
            lock (Lock)
            {
                Registrations.Remove(Find(id));
            }
        }

        public static void AddTrigger(UpdaterId id, ElementFilter filter, ChangeType change) => AddTrigger(id, null, filter, change);

        public static void AddTrigger(UpdaterId id, Document document, ElementFilter filter, ChangeType change)
        {
            lock (Lock)
            {
                Find(id).Triggers.Add(new Trigger { Document = document, Filter = filter, Change = change });
            }
        }

        public static void RemoveAllTriggers(UpdaterId id)
        {
            lock (Lock)
            {
                Find(id).Triggers.Clear();
            }
        }

        internal static void RunUpdaters(Document document, List<Element> added)
        {
            List<Registration> registrations;
            lock (Lock)
            {
                registrations = Registrations.Where(r => r.Document == null || r.Document == document).ToList();
            }
            // Updaters run in the order they were registered, and GetChangePriority is never
            // called here. Revit instead orders updater execution by each updater's change
            // priority.
            foreach (var registration in registrations)
            {
                var triggers = registration.Triggers.Where(t => (t.Document == null || t.Document == document) && t.Change == ChangeType.ElementAddition).ToList();
                var ids = added.Where(e => triggers.Any(t => t.Filter.PassesFilter(e))).Select(e => e.Id).ToList();
                if (ids.Count > 0)
                {
                    registration.Updater.Execute(new UpdaterData(document, ids));
                }
            }
        }

        private static void Register(IUpdater updater, Document document)
        {
            lock (Lock)
            {
                var id = updater.GetUpdaterId();
                if (Registrations.Any(r => r.Id.SameAs(id)))
                {
                    throw new Exceptions.ArgumentException("The updater is already registered.", "updater");
                }
                Registrations.Add(new Registration { Updater = updater, Id = id, Document = document });
            }
        }

        private static Registration Find(UpdaterId id)
        {
            return Registrations.FirstOrDefault(r => r.Id.SameAs(id)) ?? throw new Exceptions.ArgumentException("The updater is not registered.", "id");
        }

        private class Registration
        {
            public IUpdater Updater { get; set; }
            public UpdaterId Id { get; set; }
            public Document Document { get; set; }
            public List<Trigger> Triggers { get; } = new List<Trigger>();
        }

        private class Trigger
        {
            public Document Document { get; set; }
            public ElementFilter Filter { get; set; }
            public ChangeType Change { get; set; }
        }
    }
}
