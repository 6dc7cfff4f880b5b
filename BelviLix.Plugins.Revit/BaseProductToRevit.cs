/*
 * Turns a product model into Revit content: it builds or loads a family, places instances of its
 * symbol, and for hood products adds separate cold water and sewer connector instances beside the
 * placed instance. The hood constructor reads connection ports from the model stream, keeps them
 * as stubs, and loads a connector family for each port kind that has ports. The pump constructor
 * instead fixes the part class id and the family name. Instance creation needs FamilySymbol, which
 * one of the CreateFamily overloads sets, and connector placement works relative to the last entry
 * in FamilyInstances. Each Revit change runs in its own transaction, and failures come back as
 * false or null with a status message rather than as exceptions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using BelviLix.Plugins.Application;
using BelviLix.Plugins.Library.QPD;
using BelviLix.Plugins.Models.Hood;
using BelviLix.Plugins.Models.Pump;
using BelviLix.Plugins.QPD;
using BelviLix.Plugins.QPD.Interfaces;
using BelviLix.Plugins.Revit.CreateFamily;
using BelviLix.Plugins.Revit.ExportQpdData;
using Welvidor;
using Welvidor.LegacyQpd;
using Welvidor.LegacyQpd.Serialization;
using Welvidor.Qpd3;
using Welvidor.QpdClient.Json;
using Welvidor.RevitAPI.Document;
using Welvidor.RevitAPI.Element;
using Welvidor.RevitAPI.Unit.ForgeEmulate;
using Welvidor.RevitCommonUtils;
using UnitUtils = Welvidor.RevitAPI.Unit.ForgeEmulate.UnitUtils;
using UnitTypeId = Welvidor.RevitAPI.Unit.ForgeEmulate.UnitTypeId;

namespace BelviLix.Plugins.Revit
{
    /// <summary>
    /// Product to Revit creates family for product that doesn't have one e.g air terminal and duct accessory.
    /// </summary>
    public abstract class BaseProductToRevit
    {
        public UIDocument RevitUiDoc;
        public Document RevitDoc;
        public Autodesk.Revit.ApplicationServices.Application RevitApp;
        public FamilySymbol FamilySymbol;
        /// <summary>
        /// Accumulates every main instance placed by this object, across calls. The connector
        /// methods treat the last entry as the instance they attach to, so anything added here
        /// after placement changes where connectors go.
        /// </summary>
        public List<FamilyInstance> FamilyInstances = new List<FamilyInstance>();
        /// <summary>
        /// Family name used for lookups by RenameRfa and ContainsSameClassId; only the pump
        /// constructor sets it here.
        /// </summary>
        public string RfaName;
        /// <summary>
        /// Id of the MEP system that connectors are moved into by DefineConnectorInstanceAndSystem;
        /// the value 0 means connectors are only taken out of their old system and joined to none.
        /// </summary>
        public int SystemId;
        public string ModelParameters;

        public const string FamilyTemplatesFolder = "FamilyTemplates";
        public const string DatabaseDictionaryFile = "Magiqpd.ddq";

        /// <summary>
        /// Part class id compared against the ID_CLASS parameter of existing family symbols when
        /// deciding whether a name is taken; only the pump constructor assigns it.
        /// </summary>
        private readonly uint partClassId;
        /// <summary>
        /// Model data passed, together with ModelParameters, to QmodelService when reading
        /// connection ports.
        /// </summary>
        private readonly MemoryStream modelStream;

        /// <summary>
        /// Non-null only when the model has cold water ports and the connector family could be
        /// found or loaded; CreateFamilyInstance skips cold water connectors when this is null.
        /// </summary>
        private readonly Family coldWaterConnectorFamily;
        private readonly Family sewerConnectorFamily;

        /// <summary>
        /// Set only when cold water ports exist, which is also the only case where
        /// coldWaterConnectorFamily can be non-null, so the First() call guarded by that field
        /// always finds a stub.
        /// </summary>
        private List<BelviLixConnectionStub> coldWaterConnectionStubs;

        /// <summary>
        /// Same rule as the cold water stubs: filled only when sewer ports exist, which is the
        /// precondition for sewerConnectorFamily being loaded.
        /// </summary>
        private List<BelviLixConnectionStub> sewerConnectionStubs;

        protected BaseProductToRevit(Autodesk.Revit.ApplicationServices.Application revitApp, UIDocument revitUiDoc,
            Hood hood, MemoryStream modelStream, string modelParameters)
        {
            RevitApp = revitApp;
            RevitUiDoc = revitUiDoc;
            RevitDoc = revitUiDoc.Document;

            // The stream and parameters must be assigned before the two GetFamilyForConnectors
            // calls below, because those calls build a QmodelService from these fields.
            this.modelStream = modelStream;
            ModelParameters = modelParameters;

            // Each call also fills the matching stub list as a side effect, so after construction
            // each connector family field is either null or paired with a non-empty stub list.
            coldWaterConnectorFamily = GetFamilyForConnectors(ConnectorFamily.ConnectorType.ColdWater);
            sewerConnectorFamily = GetFamilyForConnectors(ConnectorFamily.ConnectorType.Sewer);
        }

        protected BaseProductToRevit(Autodesk.Revit.ApplicationServices.Application revitApp, UIDocument revitUiDoc, Pump pump)
        {
            FamilyInstances = new List<FamilyInstance>();
            RevitApp = revitApp;
            RevitUiDoc = revitUiDoc;
            RevitDoc = revitUiDoc.Document;

            // The product class name is turned into the numeric id that ContainsSameClassId
            // compares with each symbol's class parameter.
            partClassId = (uint)QpdUtils.partClassNameToId(pump.Class);
            // Leading and trailing spaces are trimmed first, then characters not allowed in a
            // family name are removed in place through the ref argument.
            RfaName = pump.GetProductCodeAll().TrimStart(' ').TrimEnd(' ');
            StaticUtils.RemoveIllegalRfaCharacters(ref RfaName);
        }

        /// <summary>
        /// Loads specified <see cref="ConnectorFamily"/> to Revit. 
        /// </summary>
        /// <param name="connectorType"><see cref="ConnectorFamily.ConnectorType"/> to use.</param>
        /// <returns><see cref="Family"/> if connector family was succesfully loaded, otherwise null.</returns>
        public virtual Family LoadConnectorFamily(ConnectorFamily.ConnectorType connectorType)
        {
            Transaction loadConnectorFamilyTransaction = null;

            try
            {
                // The connector type decides which family file is used; without that file on disk
                // there is nothing to load, so the method returns null without opening a
                // transaction.
                var connectorFamily = new ConnectorFamily(connectorType);
                if (!File.Exists(connectorFamily.ConnectorFamilyFileName))
                {
                    return null;
                }

                using (loadConnectorFamilyTransaction = new Transaction(RevitDoc, "Load connector family"))
                {
                    loadConnectorFamilyTransaction.Start();

                    // Families are matched by the file name without its extension, so a family
                    // already in the document under that name is reused instead of being loaded
                    // twice.
                    var existingConnectorFamilies =
                        RevitUtils.GetFamiliesWithName(RevitDoc,
                            Path.GetFileNameWithoutExtension(connectorFamily.ConnectorFamilyFileName)).ToList();
                    if (existingConnectorFamilies.Any())
                    {
                        // Nothing has changed yet at this point, so rolling back only closes the
                        // transaction before the existing family is returned.
                        loadConnectorFamilyTransaction.RollBack();
                        return existingConnectorFamilies.First();
                    }

                    // The family file is loaded under the mechanical equipment category; when the
                    // load gives null, the transaction is disposed without a commit and the method
                    // falls through to return null.
                    var family = StaticUtils.loadFamilyFromDisk(RevitDoc, BuiltInCategory.OST_MechanicalEquipment, connectorFamily.ConnectorFamilyFileName);
                    if (family != null)
                    {
                        loadConnectorFamilyTransaction.Commit();
                        return family;
                    }
                }
            }
            catch
            {
                // Any exception, from the constructor, the lookup or the load, ends here; a
                // transaction that is still open is rolled back, and the caller gets null with no
                // message.
                if (loadConnectorFamilyTransaction != null && loadConnectorFamilyTransaction.IsValidObject && loadConnectorFamilyTransaction.GetStatus() == TransactionStatus.Started)
                {
                    loadConnectorFamilyTransaction.RollBack();
                }
            }
            return null;
        }

        /// <summary>
        /// Rename rfa if another instance has same rfa name
        /// </summary>
        public virtual void RenameRfa()
        {
            // A name counts as taken only if a family with that name has a symbol of the same part
            // class; a same-named family of another class leaves the name unchanged.
            if (ContainsSameClassId(RfaName))
            {
                string candidateName;
                var counter = 1;
                // Suffixes are tried from 0001 upward until one is free. For RfaName "Pump", the
                // loop tries "Pump_0001", then "Pump_0002"; for "Pump_" it tries "Pump_0001"
                // directly, without adding a second underscore.
                do
                {
                    // Only one branch of the conditional runs per pass, so the counter goes up by
                    // exactly one each time, and the format "0000" pads it to four digits.
                    candidateName = $"{(RfaName.EndsWith("_") ? $"{RfaName}{counter++.ToString("0000")}" : $"{RfaName}_{counter++.ToString("0000")}")}";
                } while (ContainsSameClassId(candidateName));

                RfaName = candidateName;
            }
        }

        /// <summary>
        /// Creates family
        /// </summary>
        /// <param name="productDataSettings"><see cref="CProductDataSettings"/> to use.</param>
        /// <param name="statusMsg"> Message containing:
        /// <list type="bullet">
        /// <item>
        /// <description>Success message if creation succeed.</description>
        /// </item>
        /// <item>
        /// <description>Faulire reason if creation failed.</description>
        /// </item>
        /// </list>
        ///</param>
        public virtual bool CreateFamily(CProductDataSettings productDataSettings, ref string statusMsg)
        {
            // Declared outside the try block so the catch can still see the transaction and roll
            // it back if it was started.
            Transaction createFamilyTransaction = null;

            try
            {
                if (productDataSettings == null)
                {
                    // This exception is caught by the surrounding catch, so a null settings object
                    // gives false with this message in statusMsg.
                    throw new Exception("Create family: No settings defined");
                }
                using (createFamilyTransaction = new Transaction(RevitDoc, "Create family"))
                {
                    createFamilyTransaction.Start();

                    var familyCreator = new CFamilyCreator(RevitApp, RevitDoc, productDataSettings.SymbolPath);
                    // The transaction is handed to the creator, and FamilySymbol is filled through
                    // the ref argument; the result tells whether the whole operation succeeded.
                    var operationResult = familyCreator.CreateFamily(productDataSettings, createFamilyTransaction, ref FamilySymbol);

                    if (operationResult.result == COperationResult.ResultType.False)
                    {
                        // On failure, everything the creator did inside the transaction is undone
                        // before the errors are reported.
                        createFamilyTransaction.RollBack();

                        foreach (var error in operationResult)
                        {
                            // Error lines are appended to whatever statusMsg already holds, one
                            // line per error in the form "objectId: description", so text the
                            // caller put there before is kept.
                            statusMsg += (error.objectId + ": " + error.description + System.Environment.NewLine);
                        }

                        return false;
                    }

                    createFamilyTransaction.Commit();
                    return true;
                }
            }
            catch (Exception ex)
            {
                if (createFamilyTransaction != null && createFamilyTransaction.IsValidObject && createFamilyTransaction.GetStatus() == TransactionStatus.Started)
                {
                    createFamilyTransaction.RollBack();
                }
                // The exception message is appended too, not assigned, and the method then returns
                // false below.
                statusMsg += ex.Message;
            }

            return false;
        }

        public virtual bool CreateFamily(CreateFamily.CreateFamily familyData, out string statusMsg)
        {
            statusMsg = string.Empty;
            // Instead of a settings object, this overload serializes the family description to XML
            // and hands it to the plugin creator as a stream; no transaction is opened here.
            var family = XmlSerializeUtils.SerializeObject(familyData);
            // The XML text is encoded as UTF-8, which XML readers take by default, so non-ASCII
            // characters in the family data are kept.
            var memoryStream = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(family));
            var pluginData = new CPluginFamilyCreator(RevitApp, RevitDoc, memoryStream);

            // The result of the call is stored in FamilySymbol directly, so a failed creation
            // clears any symbol set earlier.
            FamilySymbol = pluginData.CreateFamily();

            return FamilySymbol != null;
        }

        /// <summary>
        /// Creates family instances and defines parameters and system to it
        /// </summary>
        /// <param name="statusMsg"> Message containing:
        /// <list type="bullet">
        /// <item>
        /// <description>Success message if creation succeed.</description>
        /// </item>
        /// <item>
        /// <description>Faulire reason if creation failed.</description>
        /// </item>
        /// </list>
        ///</param> 
        public virtual bool CreateFamilyInstances(ref string statusMsg)
        {
            try
            {
                // Placing instances is pointless without a symbol, so this check runs before any
                // creator is built.
                if (FamilySymbol == null)
                {
                    statusMsg = "Family symbol is null.";
                    return false;
                }

                var familyInstanceCreator = new CInstanceCreator(RevitApp, RevitUiDoc, FamilySymbol);

                // Creating a family instance.
                var operationResult = familyInstanceCreator.placeInstances();
                // A null result means placement produced nothing; the method then returns false
                // and leaves statusMsg as it was.
                if (operationResult == null)
                {
                    return false;
                }

                // Only FamilyInstance elements from the result are kept, and they are appended to
                // instances placed earlier, so the hooks below see the whole accumulated list.
                FamilyInstances.AddRange(operationResult.OfType<FamilyInstance>());
                // The parameter hook runs before the system hook, the same order used by
                // CreateFamilyInstance.
                SetFamilyInstanceParams();

                SetFamilyInstanceSystem();

                return true;
            }
            catch (Exception ex)
            {
                // Any exception from placement or from either hook ends here with a fixed message;
                // the exception text itself is not passed on.
                statusMsg = "Family instance creation failed.";
            }
            return false;
        }

        public virtual bool CreateFamilyInstance(RevitFamilyInstanceLocation location, Autodesk.Revit.DB.Level level, out List<ElementId> elementIds, out ElementId categoryId, out string statusMsg)
        {
            // All out values are given defaults first, so every return path leaves them assigned,
            // and the caller always gets a list even on failure.
            elementIds = new List<ElementId>();
            categoryId = null;
            statusMsg = string.Empty;
            Transaction createInstanceTransaction = null;
            try
            {
                if (FamilySymbol == null)
                {
                    statusMsg = "Family symbol is null.";
                    return false;
                }

                using (createInstanceTransaction = new Transaction(RevitDoc, "Create family instance"))
                {
                    createInstanceTransaction.Start();
                    // The instance is created non-structural at the given location and level; only
                    // one creation record is passed, so only the first created id is used below.
                    var data = new Autodesk.Revit.Creation.FamilyInstanceCreationData(location.Location, FamilySymbol, level, StructuralType.NonStructural);

                    var createdIds = RevitDoc.Create.NewFamilyInstances2(new List<Autodesk.Revit.Creation.FamilyInstanceCreationData>() { data });

                    var createdInstance = RevitDoc.GetElement(createdIds.First()) as FamilyInstance;
                    if (createdInstance == null)
                    {
                        // When the created element is not a family instance, the placement is
                        // undone and nothing is added to FamilyInstances.
                        createInstanceTransaction.RollBack();
                        return false;
                    }

                    // This commit makes the placement permanent on its own; a failure in the
                    // second transaction below rolls back only that transaction, and the placed
                    // instance stays in the document and in FamilyInstances.
                    createInstanceTransaction.Commit();

                    FamilyInstances.Add(createdInstance);
                    elementIds.Add(createdIds.First());
                }
                // The using variable is reassigned so that the catch block rolls back whichever
                // transaction is open at the time of failure.
                using (createInstanceTransaction = new Transaction(RevitDoc, "Define family instance"))
                {
                    createInstanceTransaction.Start();
                    // FamilyInstances.Last() is the instance just placed above. Its connectors are
                    // positioned and rotated relative to that instance.
                    CInstanceCreator.rotateInstance(FamilyInstances.Last(), location.HandOrientation, location.Normal);
                    // The category of the newly placed instance is returned to the caller through
                    // the out parameter.
                    categoryId = FamilyInstances.Last().Category.Id;

                    SetFamilyInstanceParams();

                    SetFamilyInstanceSystem();

                    createInstanceTransaction.Commit();
                }

                // A cold water connector is added only when the placed instance has no incoming
                // domestic cold water piping connector and a connector family was loaded; only the
                // first stub is used.
                if (!FamilyInstances.Last().ContainsConnector(Domain.DomainPiping, PipeSystemType.DomesticColdWater, FlowDirectionType.In) && coldWaterConnectorFamily != null)
                {
                    // On failure, CreateConnector puts its own reason into statusMsg, replacing
                    // the empty default set above.
                    var connector = CreateConnector(coldWaterConnectorFamily, coldWaterConnectionStubs.First(), Domain.DomainPiping, PipeSystemType.DomesticColdWater, FlowDirectionType.In, out statusMsg);
                    if (connector == null)
                    {
                        return false;
                    }

                    elementIds.Add(connector.Id);
                }

                // The sewer branch follows the same rule, with outgoing sanitary connectors; cold
                // water is handled first, so a failure there returns before this step.
                if (!FamilyInstances.Last().ContainsConnector(Domain.DomainPiping, PipeSystemType.Sanitary, FlowDirectionType.Out) && sewerConnectorFamily != null)
                {
                    var connector = CreateConnector(sewerConnectorFamily, sewerConnectionStubs.First(), Domain.DomainPiping, PipeSystemType.Sanitary, FlowDirectionType.Out, out statusMsg);
                    if (connector == null)
                    {
                        return false;
                    }

                    // The ids of the connector instances are added after the main instance id, so
                    // the caller receives all new elements in one list.
                    elementIds.Add(connector.Id);
                }

                return true;
            }
            catch (Exception ex)
            {
                if (createInstanceTransaction != null && createInstanceTransaction.IsValidObject && createInstanceTransaction.GetStatus() == TransactionStatus.Started)
                {
                    createInstanceTransaction.RollBack();
                }
                statusMsg = "Family instance creation failed.";
            }
            return false;
        }
        /// <summary>
        /// Runs three separate transactions in order, placement, rotation, then system assignment;
        /// each failure returns null, and steps already committed stay in the document.
        /// </summary>
        FamilyInstance CreateConnector(Family family, BelviLixConnectionStub connectionStub, Domain domain, PipeSystemType systemType, FlowDirectionType flowDirection, out string statusMsg)
        {
            // The connector family's symbol is looked up first, and the new connector instance is
            // created from it.
            var familySymbol = family.LookupSymbol();
            var instance = CreateConnectorFamilyInstance(familySymbol, connectionStub, out statusMsg);
            if (instance == null)
            {
                return null;
            }

            if (!RotateConnector(connectionStub, instance, out statusMsg))
            {
                return null;
            }

            if (!DefineConnectorInstanceAndSystem(new List<FamilyInstance>() { instance }, domain, systemType, flowDirection, out statusMsg))
            {
                return null;
            }

            return instance;
        }
        /// <summary>
        /// Defines system to connector instance
        /// </summary>
        /// <param name="instances">Instances to define.</param>
        /// <param name="domain"><see cref="Domain"/> to compare connector.</param>
        /// <param name="sysType"><see cref="PipeSystemType"/> to compare connector.</param>
        /// <param name="flowDirection"><see cref="FlowDirectionType"/> to compare connector.</param>
        /// <param name="statusMsg"> Message containing:
        /// <list type="bullet">
        /// <item>
        /// <description>Success message if creation succeed.</description>
        /// </item>
        /// <item>
        /// <description>Faulire reason if creation failed.</description>
        /// </item>
        /// </list>
        ///</param> 
        bool DefineConnectorInstanceAndSystem(List<FamilyInstance> instances, Domain domain, PipeSystemType sysType, FlowDirectionType flowDirection, out string statusMsg)
        {
            statusMsg = string.Empty;
            // The transaction is created outside the try so that the catch can check its state and
            // roll back a started transaction.
            var createConnectorInstanceTransaction = new Transaction(RevitDoc, "Define connector instance");
            try
            {
                using (createConnectorInstanceTransaction)
                {
                    createConnectorInstanceTransaction.Start();

                    foreach (var instance in instances)
                    {
                        // Only connectors matching the given domain, pipe system type and flow
                        // direction are changed; other connectors on the instance keep their
                        // systems.
                        instance.MEPModel.ConnectorManager.Connectors.Cast<Connector>()
                            .Where(connector => connector.Domain == domain && connector.PipeSystemType == sysType && connector.Direction == flowDirection)
                            .ToList().ForEach(connector =>
                            {
                                // Each connector is wrapped in its own one-element set, because
                                // the system Remove and Add calls take a set.
                                var c = new ConnectorSet();
                                c.Insert(connector);
                                // A connector is first taken out of the system it belongs to, if
                                // any, so it can then join the target system without being in two.
                                if (connector.MEPSystem != null && connector.MEPSystem.Id != new ElementId(0))
                                {
                                    RevitUtils.GetMepSystemWithId(RevitDoc, connector.MEPSystem.Id).Remove(c);
                                }

                                // With SystemId at 0 the connector ends up in no system at all.
                                if (SystemId != 0)
                                {
                                    var mepSystem = RevitUtils.GetMepSystemWithId(RevitDoc, new ElementId(SystemId));
                                    mepSystem.Add(c);
                                }
                            });
                    }

                    createConnectorInstanceTransaction.Commit();
                    return true;
                }
            }
            catch
            {
                if (createConnectorInstanceTransaction.IsValidObject && createConnectorInstanceTransaction.GetStatus() == TransactionStatus.Started)
                {
                    createConnectorInstanceTransaction.RollBack();
                }
                statusMsg = "Connector definition failed.";
            }
            return false;
        }
        /// <summary>
        /// Creates family instance
        /// </summary>
        /// <param name="familySymbol">Symbol to create instance from.</param>
        /// <param name="stub"><see cref="BelviLixConnectionStub"/> to use.</param>
        /// <param name="statusMsg"> Message containing:
        /// <list type="bullet">
        /// <item>
        /// <description>Success message if creation succeed.</description>
        /// </item>
        /// <item>
        /// <description>Faulire reason if creation failed.</description>
        /// </item>
        /// </list>
        ///</param> 
        FamilyInstance CreateConnectorFamilyInstance(FamilySymbol familySymbol, BelviLixConnectionStub stub, out string statusMsg)
        {
            statusMsg = string.Empty;
            var createConnectorFamilyInstanceTransaction = new Transaction(RevitDoc, "Create connector instance");
            try
            {
                using (createConnectorFamilyInstanceTransaction)
                {
                    createConnectorFamilyInstanceTransaction.Start();
                    // The connector is placed on the same level as the last main instance and
                    // offset from that instance's location point.
                    var level = RevitDoc.GetElement(FamilyInstances.Last().LevelId) as Autodesk.Revit.DB.Level;
                    var pointInstanceLocation = FamilyInstances.Last().GetLocationPoint();

                    // The stub position is given in millimetres and converted axis by axis into
                    // internal units before it is added to the instance point.
                    var location = new XYZ(
                        UnitUtils.ConvertToInternalUnits(stub.Position.X, UnitTypeId.Millimeters),
                        UnitUtils.ConvertToInternalUnits(stub.Position.Y, UnitTypeId.Millimeters),
                        UnitUtils.ConvertToInternalUnits(stub.Position.Z, UnitTypeId.Millimeters));
                    // The sum of instance point and stub offset is lowered by the level's project
                    // elevation before placement. For an instance point Z of 10, an offset Z of
                    // 0.5 and a level elevation of 8, the connector is placed with Z 2.5.
                    var connectorLocation = new XYZ(
                        pointInstanceLocation.Point.X + location.X,
                        pointInstanceLocation.Point.Y + location.Y,
                        pointInstanceLocation.Point.Z + location.Z - level.ProjectElevation);

                    var instance = RevitDoc.NewFamilyInstance(connectorLocation, familySymbol, level, StructuralType.NonStructural);
                    // The diameter parameter is set only when the stub's shape id is 0; for other
                    // shapes the family's own size is kept.
                    if (stub.ShapeID == 0)
                    {
                        instance.SetNamedParameter(ParameterExtensions.ParamMcDiameter, stub.Diameter, UnitTypeId.Millimeters);
                    }

                    createConnectorFamilyInstanceTransaction.Commit();
                    return instance;
                }
            }
            catch
            {
                if (createConnectorFamilyInstanceTransaction.IsValidObject && createConnectorFamilyInstanceTransaction.GetStatus() == TransactionStatus.Started)
                {
                    createConnectorFamilyInstanceTransaction.RollBack();
                }
                // Any failure in the lookup, placement or parameter step rolls back the open
                // transaction and returns null with this message.
                statusMsg = "Connector family instance creation failed.";
            }
            return null;
        }
        /// <summary>
        /// Rotates connector instance
        /// </summary>
        /// <param name="instance">Instance to rotate.</param>
        /// <param name="modelConnector"><see cref="BelviLixConnectionStub"/> to use.</param>
        /// <param name="statusMsg"> Message containing:
        /// <list type="bullet">
        /// <item>
        /// <description>Success message if creation succeed.</description>
        /// </item>
        /// <item>
        /// <description>Faulire reason if creation failed.</description>
        /// </item>
        /// </list>
        ///</param> 
        private bool RotateConnector(BelviLixConnectionStub modelConnector, FamilyInstance instance, out string statusMsg)
        {
            statusMsg = string.Empty;
            var rotateConnectorTransaction = new Transaction(RevitDoc, "Rotate connector instance");
            try
            {
                using (rotateConnectorTransaction)
                {
                    rotateConnectorTransaction.Start();

                    // The axis is +Y when the stub direction is closer to +Z than to -Z, and -Y
                    // otherwise; a direction lying exactly along the horizontal plane has equal
                    // angles and takes -Y.
                    var handOrientationAxis = (modelConnector.Direction.ToXYZ().AngleTo(XYZ.BasisZ) < modelConnector.Direction.ToXYZ().AngleTo(XYZ.BasisZ.Negate())) ? XYZ.BasisY : XYZ.BasisY.Negate();
                    // The angle between the stub direction and the Y axis is passed together with
                    // the chosen axis.
                    CInstanceCreator.rotateInstance(instance, handOrientationAxis, modelConnector.Direction.ToXYZ().AngleTo(XYZ.BasisY));

                    // After the stub's own orientation is applied, the connector is turned about a
                    // vertical line through the main instance's location point by that instance's
                    // rotation, so it follows the instance's plan orientation.
                    var locationPoint = FamilyInstances.Last().GetLocationPoint();
                    // A main instance without a location point skips this second rotation, and the
                    // connector keeps only the stub orientation.
                    if (locationPoint is { })
                    {
                        var axis = Line.CreateUnbound(new XYZ(locationPoint.Point.X, locationPoint.Point.Y, locationPoint.Point.Z), XYZ.BasisZ);
                        ElementTransformUtils.RotateElement(instance.Document, instance.Id, axis, locationPoint.Rotation);
                    }

                    rotateConnectorTransaction.Commit();
                }
            }
            catch
            {
                // The message is set before the rollback, so it is already in place even if the
                // rollback itself throws.
                statusMsg = "Connector rotation failed.";
                if (rotateConnectorTransaction.IsValidObject && rotateConnectorTransaction.GetStatus() == TransactionStatus.Started)
                {
                    rotateConnectorTransaction.RollBack();
                }
                return false;
            }

            return true;
        }

        private bool ContainsSameClassId(string rfaName)
        {
            // When no family has the given name, the name is free and the symbol checks are
            // skipped.
            var existingFamilies = RevitUtils.GetFamiliesWithName(RevitDoc, rfaName).ToList();
            if (!existingFamilies.Any())
            {
                return false;
            }

            foreach (var family in existingFamilies)
            {
                // Every symbol of every same-named family is checked, and the first symbol whose
                // class parameter equals partClassId makes the name count as taken.
                foreach (var familySymbolId in family.GetFamilySymbolIds())
                {
                    var paramMap = new CElementParameters(RevitUiDoc.Document.GetElement(familySymbolId));
                    var id = 0;

                    // The class parameter is read into id, which starts at 0 before the call.
                    paramMap.tryGetValue(CParamId.ID_CLASS, ref id);
                    if (id == partClassId)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        private Family GetFamilyForConnectors(ConnectorFamily.ConnectorType connectorType)
        {
            try
            {
                List<ConnectionPort> ports = new List<ConnectionPort>();
                switch (connectorType)
                {
                    case ConnectorFamily.ConnectorType.ColdWater:
                        // A fresh QmodelService is built from the stream and parameters for each
                        // connector type, and the ports it returns become the stubs for that type.
                        ports = new QmodelService(modelStream, ModelParameters).GetConnectionPortsDomesticColdWater();
                        SetConnectionStubs(ports, ref coldWaterConnectionStubs);
                        break;
                    case ConnectorFamily.ConnectorType.Sewer:
                        ports = new QmodelService(modelStream, ModelParameters).GetConnectionPortsSewer();
                        SetConnectionStubs(ports, ref sewerConnectionStubs);
                        break;
                }

                // A connector family is loaded only for a type that has ports; without ports the
                // method returns null.
                if (ports.Any())
                {
                    return LoadConnectorFamily(connectorType);
                }
            }
            catch
            {
            }
            return null;
        }

        private void SetConnectionStubs(List<ConnectionPort> ports, ref List<BelviLixConnectionStub> connectionStubs)
        {
            // With no ports the ref list is left untouched, so it keeps its previous value.
            if (ports.Any())
            {
                // Each port is copied into a stub with its position, direction, normal and
                // diameter; the order of ports is kept, and the first entry is the one used for
                // placement.
                connectionStubs = ports.Select(port => new BelviLixConnectionStub
                {
                    Position = port.Position,
                    Direction = port.Direction,
                    Normal = port.Normal,
                    Diameter = port.Diameter
                }).ToList();
            }
        }
        /// <summary>
        /// Called after instances are placed, by CreateFamilyInstance inside its definition
        /// transaction; implementations set parameters on the instances in FamilyInstances.
        /// </summary>
        public abstract void SetFamilyInstanceParams();

        /// <summary>
        /// Called right after SetFamilyInstanceParams in both creation paths, so implementations
        /// can depend on the parameters being set already.
        /// </summary>
        public abstract void SetFamilyInstanceSystem();
    }

    /// <summary>
    /// Holds default dictionary and 2D symbol identifiers as constants; the constructor sets no
    /// state.
    /// </summary>
    public class Product2DSymbols
    {
        public const string DefaultDictionary = "MagiMcs.ddq";
        public const string DefaultAtd2DSymbolId = "MCX1150GEN_STD003A";
        public const string DefaultPump2DSymbolId = "MCX1260GEN_PUMP001";
        public const string DefaultAirFlow2DSymbolId = "MCX1050GEN_01_ARR_001";

        public Product2DSymbols()
        {
        }
    }
}
