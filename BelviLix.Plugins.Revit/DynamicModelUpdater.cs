using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace BelviLix.Plugins.Revit
{
    /// <summary>
    /// Updater for dynamic elements, such as family instances (families) 
    /// </summary>
    public class DynamicModelUpdater : IUpdater
    {
        #region Private Members

        /// <summary>
        /// Collected elements
        /// </summary>
        private readonly List<Element> elements;

        /// <summary>
        /// Updater id
        /// </summary>
        private readonly UpdaterId updaterId;

        #endregion Private Members

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="DynamicModelUpdater"/> class.
        /// </summary>
        /// <param name="addInId">Add-in id</param>
        public DynamicModelUpdater(AddInId addInId)
        {
            // A new GUID per instance means each updater must be unregistered through this same
            // object.
            this.updaterId = new UpdaterId(addInId, Guid.NewGuid());
            this.elements = new List<Element>();
        }

        #endregion Constructors

        /// <summary>
        /// Register updater.
        /// </summary>
        public void Register(Document doc, BuiltInCategory category)
        {
            // Registration is done inside a transaction that is committed even when the updater
            // was already registered.
            using (Transaction updaterTransaction = new Transaction(doc, "Dynamic model updater registering"))
            {
                updaterTransaction.Start();

                if (!UpdaterRegistry.IsUpdaterRegistered(this.updaterId))
                {
                    UpdaterRegistry.RegisterUpdater(this, doc);
                }

                updaterTransaction.Commit();
            }

            // Change type: Add
            AddTriggerForUpdater(doc, typeof(FamilyInstance), category);
        }

        /// <summary>
        /// UnRegister the updater
        /// </summary>
        public void UnRegister()
        {
            UpdaterRegistry.UnregisterUpdater(this.updaterId);
        }

        /// <summary>
        /// Return collected elements
        /// </summary>
        /// <returns>Element is collection</returns>
        public List<Element> GetCollectedElements()
        {
            // Elements deleted or undone after collection become invalid and are filtered out
            // here; the underlying list is never cleared.
            return this.elements.Where(element => element.IsValidObject).ToList();
        }

        /// <summary>
        /// Add trigger types
        /// </summary>
        /// <param name="doc">Document to trigger in.</param>
        /// <param name="type">Element type to filter</param>
        /// <param name="category">Element category to filter</param>
        public void AddTriggerForUpdater(Document doc, Type type, BuiltInCategory category)
        {
            // Clearing first leaves exactly one trigger, so repeated calls do not stack filters.
            UpdaterRegistry.RemoveAllTriggers(this.updaterId);

            // Element type based filter
            ElementClassFilter elementClassFilter = new ElementClassFilter(type);

            // Element category based filter
            ElementCategoryFilter categoryFilter = new ElementCategoryFilter(category);

            // Combine both filter
            LogicalAndFilter andFilter = new LogicalAndFilter(elementClassFilter, categoryFilter);

            // Filter the elements to react on addition change type
            UpdaterRegistry.AddTrigger(this.updaterId, doc, andFilter, Element.GetChangeTypeElementAddition());
        }

        /// <summary>
        /// Execute the registered event
        /// </summary>
        /// <param name="data">Event data</param>
        public void Execute(UpdaterData data)
        {
            Document doc = data.GetDocument();
            ICollection<ElementId> collection = data.GetAddedElementIds();
            foreach (ElementId elementId in collection)
            {
                // Stores the element objects themselves, not their ids, so validity is checked
                // later when they are read.
                this.elements.Add(doc.GetElement(elementId));
            }
        }

        /// <summary>
        /// Gets the registered updater id.
        /// </summary>
        /// <returns>updater id</returns>
        public UpdaterId GetUpdaterId()
        {
            return this.updaterId;
        }

        /// <summary>
        /// Gets the updater priority order information.
        /// <see href="https://www.revitapidocs.com/2016/9d8c2c86-743c-90ec-8e35-1ed4dd7634c2.htm"/>
        /// </summary>
        /// <returns>Updater change priority</returns>
        public ChangePriority GetChangePriority()
        {
            return ChangePriority.FreeStandingComponents;
        }

        /// <summary>
        /// Gets the unique name of this updater.
        /// </summary>
        /// <returns>Updater name</returns>
        public string GetUpdaterName()
        {
            return "BelviLix Connect Dynamic Model Updater";
        }

        /// <summary>
        /// Gets additional description about updater
        /// </summary>
        /// <returns>Additional information.</returns>
        public string GetAdditionalInformation()
        {
            return "Collects the installed elements (family instances) according to filter definition";
        }
    }
}
