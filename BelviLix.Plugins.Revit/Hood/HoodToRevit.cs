/*
 * Creates and places a hood family in Revit, then writes its offset and airflow and attaches it to
 * a duct system. The constructor fixes the family name and decides whether the hood extracts or
 * supplies air. AddHoodDevice builds the family and instance inside one transaction group, and the
 * overrides act on the last created instance. CreateFamilyObject gathers the template, dictionary
 * and product database paths that family creation needs.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Reflection;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.UI;
using BelviLix.Plugins.Models.Hood;
using BelviLix.Plugins.Revit.CreateFamily;
using Welvidor.RevitCommonUtils;
using QpdClass = BelviLix.Plugins.Revit.CreateFamily.QpdClass;

namespace BelviLix.Plugins.Revit.Hood
{
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "This class is to keep all revit related stuff clear")]
    public sealed class HoodToRevit: BaseProductToRevit
    {
        #region Variables
        /// <summary>
        /// Holds the raw product id, while RfaName holds the same value with illegal characters
        /// removed.
        /// </summary>
        private readonly string familyId;
        private readonly string partClassName;
        private readonly double airFlow;
        private readonly FlowDirectionType flowDirectionType;
        private readonly DuctSystemType ductSystemType;
        /// <summary>
        /// Supplies the QPD temp file for family creation and the top offset for the placed
        /// instance.
        /// </summary>
        private readonly Models.Hood.Hood hood;

        #endregion

        #region Constructors

        /// <summary>
        /// Constructor for Exhaust Hood
        /// </summary>
        public HoodToRevit(Application revitApp, UIDocument revitUiDoc, Models.Hood.Hood hood, string familyId, string qpdClassName, MemoryStream modelStream,
            string modelParameters, double airFlow, int systemId) : base(revitApp, revitUiDoc, hood, modelStream, modelParameters)
        {
            this.hood = hood;
            this.RfaName = familyId; // Family name same as id
            this.familyId = familyId;
            this.partClassName = qpdClassName;
            this.airFlow = airFlow;
            this.SystemId = systemId;
            // Sanitized in place, so the transaction name and the family name both use the cleaned
            // text.
            StaticUtils.RemoveIllegalRfaCharacters(ref RfaName);

            // Extract
            if (qpdClassName == "dExtractType")
            {
                // Extract hoods draw air out, so the connectors kept later are outflow connectors
                // on a return-air system.
                this.flowDirectionType = FlowDirectionType.Out;
                this.ductSystemType = DuctSystemType.ReturnAir;
            }
            // Supply
            else if (qpdClassName == "dSupplyType")
            {
                // Supply hoods take air in on a supply-air system. Any other class name leaves
                // both fields at their enum defaults.
                this.flowDirectionType = FlowDirectionType.In;
                this.ductSystemType = DuctSystemType.SupplyAir;
            }
        }

        #endregion

        #region Public

        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Breaking the method would make reading taxing")]
        public bool AddHoodDevice(ref string statusMsg, RevitFamilyInstanceLocation location, Level level, out List<ElementId> elementIds, out ElementId categoryId)
        {
            bool retVal = false;

            elementIds = new List<ElementId>();
            categoryId = null;
            // Declared outside the using block so the catch can still reach it to roll back. A
            // group the using block has already disposed was rolled back by the disposal.
            TransactionGroup addingTrans = null;
            try
            {
                using (addingTrans = new TransactionGroup(RevitDoc, "Insert " + RfaName))
                {
                    addingTrans.Start();
                    CreateFamily.CreateFamily cFamily = CreateFamilyObject();
                    if (CreateFamily(cFamily, out statusMsg))
                    {
                        // Only a successful placement assimilates the group. On false, the using
                        // block disposes the still-started group, which discards the work.
                        retVal = CreateFamilyInstance(location, level, out elementIds, out categoryId, out statusMsg);

                        if (retVal)
                        {
                            addingTrans.Assimilate();
                        }
                    }
                    else
                    {
                        // Thrown so the catch below rolls the group back. The message from
                        // CreateFamily is still in statusMsg.
                        throw new Exception("Family creation failed");
                    }
                }
            }
            catch
            {
                // Every exception is swallowed here, so the caller only sees false and statusMsg.
                if (addingTrans != null && addingTrans.IsValidObject && addingTrans.GetStatus() == TransactionStatus.Started)
                {
                    addingTrans.RollBack();
                }
            }
            return retVal;
        }

        public override void SetFamilyInstanceParams()
        {
            // Acts on the most recently created instance and throws rather than returning a flag
            // when a value cannot be set.
            var isOffsetSet = FamilyInstances.Last().SetOffset(hood.TopOffset, null);
            if (!isOffsetSet)
            {
                throw new Exception();
            }

            var isAirFlowSet = FamilyInstances.Last().SetAirFlow(airFlow, null);
            if (!isAirFlowSet)
            {
                throw new Exception();
            }
        }

        public override void SetFamilyInstanceSystem()
        {
            // Get system (if chosen)
            var systemCollector = new FilteredElementCollector(RevitDoc).OfClass(typeof(MechanicalSystem));
            MechanicalSystem mechanicalSystem = null;
            // A SystemId of 0 means no system was chosen. Otherwise exactly one system must match
            // the id, or Single throws.
            if (SystemId != 0)
            {
                mechanicalSystem = systemCollector
                        .Single(system => system.Id.IntegerValue == SystemId) as MechanicalSystem;
            }

            // Need to add family instance connector to system, so create ConnectorSet
            ConnectorSet connectorSet = new ConnectorSet();
            // Go through connectors, get the correct connectors
            if (FamilyInstances.Last().MEPModel.ConnectorManager != null)
            {
                foreach (Connector connector in FamilyInstances.Last().MEPModel.ConnectorManager.Connectors)
                {
                    // Want to connect to "duct" connectors
                    if (connector.Domain == Domain.DomainHvac)
                    {
                        // Only one (side) connector needs to be connected when exhaust hood is used
                        if (connector.Direction == flowDirectionType && connector.DuctSystemType == ductSystemType)
                        {
                            // Only HVAC connectors whose direction and system type match the
                            // hood's kind are collected. For an exhaust hood these are the outflow
                            // return-air connectors.
                            connectorSet.Insert(connector);
                        }
                    }
                }

                if (mechanicalSystem != null)
                {
                    // Without a chosen system the connector set is built but not added anywhere.
                    mechanicalSystem.Add(connectorSet);
                }
            }
        }

        #endregion

        #region Private

        private CreateFamily.CreateFamily CreateFamilyObject()
        {
            string qpdFileFullName = hood.QpdTempFileName;

            // Logic where template should be: AppData and customer specific data
            string destinationDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            // Returns null when the assembly folder cannot be determined, and no family
            // description is built.
            if (string.IsNullOrEmpty(destinationDir)) return null;

            // Family Creation data
            string templateFolder = Path.Combine(destinationDir, FamilyTemplatesFolder);
            // The template folder and the dictionary file are looked up next to the plugin
            // assembly, while the product database is the hood's own temp file.
            string dbFileAllowingEverything = Path.Combine(destinationDir, DatabaseDictionaryFile);
            CreateFamily.CreateFamily cFamily = new CreateFamily.CreateFamily
            {
                QpdClass = new QpdClass { Name = partClassName },
                DdqFile = new DdqFile { FileName = dbFileAllowingEverything },
                QpdFile = new QpdFile { FileName = qpdFileFullName },
                ProductId = familyId,
                TemplateFolder = templateFolder,
                QmodelParams = ModelParameters,
                RfaName = RfaName
            };

            return cFamily;
        }
        #endregion
    }
}
