using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace BelviLix.Plugins.Revit
{
    /// <summary>
    /// CustomUpdater is implements <see cref="IUpdater"/> for external events
    /// </summary>
    public class CustomUpdater : IUpdater
    {
        #region Private Members

        /// <summary>
        /// Collect added element ids in a collections
        /// </summary>
        private static readonly List<ElementId> AddedElementsId = new List<ElementId>();

        /// <summary>
        /// Updater id
        /// </summary>
        private readonly UpdaterId updaterId;

        /// <summary>
        /// Custom guid
        /// </summary>
        private readonly Guid updaterGuid = new Guid("5AD8A29E-2FD1-40CC-8196-2B2CFF7154ED");

        /// <summary>
        /// Updater unique name
        /// </summary>
        private readonly string updaterName = "BelviLix Plugin Custom Updater";

        /// <summary>
        /// Updater additional information
        /// </summary>
        private readonly string updaterAdditionalInfo = "Updater for BelviLix plugin Revit functionality.";

        #endregion Private Members

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="CustomUpdater"/> class.
        /// </summary>
        /// <param name="addInId">Add-in id</param>
        public CustomUpdater(AddInId addInId)
        {
            // A fixed GUID gives every instance the same updater id, so a new instance can
            // unregister an updater that was registered elsewhere.
            this.updaterId = new UpdaterId(addInId, this.updaterGuid);
        }

        #endregion Constructors

        /// <summary>
        /// Execute the registered event
        /// </summary>
        /// <param name="data">Event data</param>
        public void Execute(UpdaterData data)
        {
            // The list is static, so ids collected by every instance share one store until
            // ClearCollectedElements is called.
            AddedElementsId.AddRange(data.GetAddedElementIds());
        }

        /// <summary>
        /// Return collected elements
        /// </summary>
        /// <returns>Collected elements</returns>
        public List<ElementId> GetCollectedElements()
        {
            // Returns a copy, so clearing afterwards does not empty the list handed to the caller.
            return AddedElementsId.GetRange(0, AddedElementsId.Count);
        }

        /// <summary>
        /// Clear collected elements
        /// </summary>
        public void ClearCollectedElements()
        {
            AddedElementsId.Clear();
        }

        /// <summary>
        /// Gets additional description about updater
        /// </summary>
        /// <returns>Additional information.</returns>
        public string GetAdditionalInformation()
        {
            return this.updaterAdditionalInfo;
        }

        /// <summary>
        /// Gets the updater priority order information.
        /// <see href="https://www.revitapidocs.com/2016/9d8c2c86-743c-90ec-8e35-1ed4dd7634c2.htm"/>
        /// </summary>
        /// <returns>Updater change priority</returns>
        public ChangePriority GetChangePriority()
        {
            return ChangePriority.DetailComponents;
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
        /// Gets the unique name of this updater.
        /// </summary>
        /// <returns>Updater name</returns>
        public string GetUpdaterName()
        {
            return this.updaterName;
        }
    }
}
