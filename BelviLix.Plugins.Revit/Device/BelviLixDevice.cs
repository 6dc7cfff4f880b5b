/*
 * Turns a plugin device into a Revit family and places it in the open document.
 * AddRevitCommandData must run first, because the install steps and GetPlatformVersion read the
 * stored UI document and application. Install serializes the device to XML. InstallToPureRevit
 * then writes a family-creator XML into a memory stream and builds the family inside one
 * transaction group. It either fits the family into an existing duct bend or hands it to the
 * instance creator, and finally writes instance parameters. The bend path chains GetFlowDirection,
 * AlignSilencer and ConnectBendSilencer, and any of them can end the install with false.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows;
using System.Xml.Serialization;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BelviLix.Plugins.Models.AHU;
using BelviLix.Plugins.Models.Device;
using BelviLix.Plugins.Models.PolymorphicHandling;
using BelviLix.Plugins.QPD;
using BelviLix.Plugins.Revit.Selections;
using Application = Autodesk.Revit.ApplicationServices.Application;
using UnitTypeId = Welvidor.RevitAPI.Unit.ForgeEmulate.UnitTypeId;

namespace BelviLix.Plugins.Revit.Device
{
    /// <summary>
    /// The KnownType attribute names the static GetKnownTypes method, so the serializer resolves
    /// the AHU type list plus this class when reading or writing a device.
    /// </summary>
    [DataContract]
    [KnownType("GetKnownTypes")]
    public class BaseBelviLixDevice : PluginDevice
    {
        // Unit conversion
        private const double FeetToMillimeters = 304.8;
        /// <summary>
        /// Roughly 1/304.8, the number of feet in one millimetre: 1000 mm × 0.00328084 ≈ 3.28 ft.
        /// </summary>
        private const double MillimetersToRevitInternalUnit = 0.00328084;
        /// <summary>
        /// Litres in one cubic foot, so a flow of 1 ft³/s equals about 28.3168 L/s.
        /// </summary>
        private const double LiterPerSecondToRevitInternalUnit = 28.316846592000005;
        /// <summary>
        /// A pascal is 1 kg/(m·s²), which is 0.3048 kg/(ft·s²) once the length is expressed in
        /// feet.
        /// </summary>
        private const double PaToRevitInternalUnit = 0.3048;

        /// <summary>
        /// Starts every device with empty strings and no Revit references. The data-contract path
        /// sets the same defaults in OnDeserializingMethod.
        /// </summary>
        public BaseBelviLixDevice()
        {
            InitializeProperties();
        }

        /// <summary>
        /// Revit element references are excluded from XML because they only mean something inside
        /// the live document.
        /// </summary>
        [XmlIgnore]
        public FamilyInstance Instance { get; set; }

        [XmlIgnore]
        public FamilyInstance ParentInstance { get; set; }

        #region Magi Data Members

        public string CustomPartGeometry_ACAD_BlockName { get; set; }

        public string MagiPartType { get; set; }

        #endregion

        #region Non Serializable
        [XmlIgnore]
        public FamilySymbol ElementSymbol { get; set; }

        [XmlIgnore]
        // Data that is received in AddRevitCommandData and can't be serialized
        public UIDocument UiDoc { get; private set; }

        [XmlIgnore]
        public Application RvtApp { get; private set; }

        /// <summary>
        /// Builds the list fresh on each call, starting from the AHU types and appending this
        /// class. BelviLixDevice extends the same list with its own type.
        /// </summary>
        public static List<Type> GetKnownTypes()
        {
            List<Type> knownTypes = PluginAhu.GetKnownTypes();
            knownTypes.Add(typeof(BaseBelviLixDevice));

            return knownTypes;
        }
        #endregion

        /// <summary>
        /// The data-contract serializer creates the object without running its constructor, so this
        /// callback is where the defaults are set before the members are read.
        /// </summary>
        [OnDeserializing]
        private void OnDeserializingMethod(StreamingContext context)
        {
            InitializeProperties(); // If a data member is missing it isn't initialized, this fixes that problem.
        }

        /// <summary>
        /// SystemID and UserCode belong to the plugin base class. They are reset here so that a
        /// device that was never given them holds empty strings rather than null.
        /// </summary>
        private void InitializeProperties()
        {
            // String data members default to null
            this.SystemID = string.Empty;
            this.UserCode = string.Empty;

            CustomPartGeometry_ACAD_BlockName = string.Empty;
            MagiPartType = string.Empty;

            ElementSymbol = null;
            Instance = null;
            ParentInstance = null;
        }

        /// <summary>
        /// Call this before Install or GetPlatformVersion, because both read the UI document or
        /// application stored here.
        /// </summary>
        public void AddRevitCommandData(UIDocument uiDocument, Application application)
        {
            this.UiDoc = uiDocument;
            this.RvtApp = application;
        }

        public override string GetPlatform()
        {
            return "Revit";
        }

        public override string GetPlatformVersion()
        {
            // RvtApp is null until AddRevitCommandData has run, so calling this earlier throws.
            return this.RvtApp.VersionNumber;
        }

        /// <summary>
        /// The base version installs nothing and reports failure. BelviLixDevice overrides it to
        /// route into InstallToPureRevit.
        /// </summary>
        protected virtual bool InstallToDrw(bool move)
        {
            return false;
        }

        /// <summary>
        /// Creates the family from a generated XML description and places it, either into a duct
        /// bend or through the instance creator. It then writes the instance parameters. It returns
        /// false on any failed step, and most failures roll back the whole transaction group.
        /// </summary>
        protected bool InstallToPureRevit(string xmlData)
        {
            // For a BelviLixDevice this round-trips the XML to fill the product code and stamp the
            // vendor. For other types the string comes back unchanged.
            xmlData = ValidateXmlData(xmlData);
            InstallationInfo installInfo = InstallationInfo.GetInstance();
            string installDir = installInfo.GetInstallationDirectory();
            // These values stay at zero within this method, so every parameter written below
            // receives 0 in its stated unit.
            double airflow = 0;
            double applied_auralization_silencer_power_level_w = 0;
            double applied_dynamic_silencer_power_levels_one_third_octaves_w_hz_50_16000 = 0;
            double applied_generated_silencer_power_levels_eight_octaves_w_hz_28_15500 = 0;
            double applied_generated_silencer_power_levels_one_third_octaves_w_hz_50_16000 = 0;
            double applied_static_silencer_power_levels_one_third_octaves_pa_hz_50_16000 = 0;
            double verification_silencer_power_levels_eight_octaves_pa_hz_29_15500 = 0;
            // CreateXmlForFamilyCreator fills this stream, and the family creator below reads it.
            MemoryStream familyCreatorStream = new MemoryStream();
            if (!CreateXmlForFamilyCreator(familyCreatorStream))
            {
                return false;
            }

            // The group gathers every transaction of the install. Assimilate merges them into one
            // undo step, while RollBack discards them all.
            TransactionGroup mainTransaction = new TransactionGroup(UiDoc.Document, "Insert family");
            mainTransaction.Start();
            // A null symbol means the family could not be built, which is handled by the final
            // else branch.
            FamilySymbol revitFamSym = new Welvidor.RevitCommonUtils.CPluginFamilyCreator(this.RvtApp, UiDoc.Document, familyCreatorStream).CreateFamily();
            if (revitFamSym != null)
            {
                List<Element> resultList = null;

                // Opened before IsBendSilencer because that check places a probe instance, which
                // needs an open transaction.
                Transaction pt = new Transaction(UiDoc.Document, "Install bend silencer");
                pt.Start();

                if (IsBendSilencer(revitFamSym))
                {
                    resultList = InstallBendSilencer(this.RvtApp, UiDoc, revitFamSym);

                    if (resultList == null)
                    {
                        // The inner transaction must be closed before its enclosing group can be
                        // rolled back.
                        pt.RollBack();
                        mainTransaction.RollBack();
                        return false;
                    }
                    pt.Commit();
                }
                else
                {
                    // Rolling back discards any probe instance IsBendSilencer left behind before
                    // the instance creator places the symbol.
                    pt.RollBack();

                    // Place symbols / instances
                    Welvidor.RevitCommonUtils.CInstanceCreator instanceCreator = new Welvidor.RevitCommonUtils.CInstanceCreator(this.RvtApp, UiDoc, revitFamSym);
                    resultList = instanceCreator.placeInstances();
                }

                // A null or empty result skips parameter writing, yet the method still reaches
                // Assimilate and returns true.
                if (resultList != null && resultList.Count > 0)
                {
                    // Set the instance parameters.
                    Transaction ptInstParam = null;
                    try
                    {
                        ptInstParam = new Transaction(UiDoc.Document, "Set instance parameters");
                        ptInstParam.Start();
                        foreach (Element insertedElem in resultList)
                        {
                            // Wraps one placed element so its parameters can be set by built-in or
                            // shared parameter id with a unit.
                            Welvidor.RevitCommonUtils.CElementParameters devInstParams = new Welvidor.RevitCommonUtils.CElementParameters(insertedElem);


                            // Specific for exhaust from room
                            if (insertedElem.Category.Id.IntegerValue == (int)BuiltInCategory.OST_DuctTerminal)
                            {
                                // Duct terminals only get their flow parameter. Every other placed
                                // element gets the set of silencer shared parameters below.
                                devInstParams.setValue(BuiltInParameter.RBS_DUCT_FLOW_PARAM, airflow, UnitTypeId.LitersPerSecond);
                            }
                            else
                            {
                                // Static Silencer Power Levels - 8 octaves - [Pa]
                                devInstParams.setValue(Welvidor.RevitCommonUtils.CSharedParamId.ID_applied_static_silencer_power_levels_eight_octaves_pa_hz_29_15500, airflow, UnitTypeId.LitersPerSecond);

                                // Auralization Silencer Power Level - [W]
                                devInstParams.setValue(Welvidor.RevitCommonUtils.CSharedParamId.ID_applied_auralization_silencer_power_level_w, applied_auralization_silencer_power_level_w, UnitTypeId.Watts);

                                // Applied Generated Silencer Power Levels - [W]
                                devInstParams.setValue(Welvidor.RevitCommonUtils.CSharedParamId.ID_applied_generated_silencer_power_levels_eight_octaves_w_hz_28_15500, applied_generated_silencer_power_levels_eight_octaves_w_hz_28_15500, UnitTypeId.Watts);

                                // Airflow
                                devInstParams.setValue(Welvidor.RevitCommonUtils.CSharedParamId.ID_airflow, airflow, UnitTypeId.LitersPerSecond);

                                // Applied Dynamic Silencer Power Levels - [m3 / s]
                                devInstParams.setValue(Welvidor.RevitCommonUtils.CSharedParamId.ID_applied_dynamic_silencer_power_levels_eight_octaves_w_hz_29_15500, airflow, UnitTypeId.LitersPerSecond);

                                // Static Silencer Power Levels One Third - [Pa]
                                devInstParams.setValue(Welvidor.RevitCommonUtils.CSharedParamId.ID_applied_static_silencer_power_levels_one_third_octaves_pa_hz_50_16000, applied_static_silencer_power_levels_one_third_octaves_pa_hz_50_16000, UnitTypeId.Pascals);

                                // Verification Silencer Power Insertion Loss - [Pa]
                                devInstParams.setValue(Welvidor.RevitCommonUtils.CSharedParamId.ID_verification_silencer_power_levels_eight_octaves_pa_hz_29_15500, verification_silencer_power_levels_eight_octaves_pa_hz_29_15500, UnitTypeId.Pascals);

                                // Applied Generated Silencer Power Levels One Third - [W]
                                devInstParams.setValue(Welvidor.RevitCommonUtils.CSharedParamId.ID_applied_generated_silencer_power_levels_one_third_octaves_w_hz_50_16000, applied_generated_silencer_power_levels_one_third_octaves_w_hz_50_16000, UnitTypeId.Pascals);

                                // Dynamic Silencer Power Levels
                                devInstParams.setValue(Welvidor.RevitCommonUtils.CSharedParamId.ID_applied_dynamic_silencer_power_levels_one_third_octaves_w_hz_50_16000, applied_dynamic_silencer_power_levels_one_third_octaves_w_hz_50_16000, UnitTypeId.Pascals);
                            }
                        }
                        ptInstParam.Commit();
                    }
                    catch (Autodesk.Revit.Exceptions.InvalidOperationException)
                    {
                        // The transaction is rolled back only while it is still started, because
                        // the exception may come after Commit or before Start.
                        if (ptInstParam != null && ptInstParam.GetStatus() == TransactionStatus.Started)
                        {
                            ptInstParam.RollBack();
                        }
                        mainTransaction.RollBack();
                        return false;
                    }
                }
            }
            else
            {
                // Family-creation failure assimilates the group instead of rolling it back, then
                // reports false.
                MessageBox.Show("Family creation failed.", CustomerData.ApplicationName, MessageBoxButton.OK);
                mainTransaction.Assimilate();
                return false;
            }
            mainTransaction.Assimilate();

            return true;
        }

        /// <summary>
        /// Places one instance of the symbol, finds the flow direction, aligns the instance with
        /// the bend and swaps it in. It returns a one-element list, or null on any failure. Each
        /// null makes InstallToPureRevit roll back the open transaction, which also removes the
        /// placed instance.
        /// </summary>
        private List<Element> InstallBendSilencer(Application application, UIDocument uiDocument, FamilySymbol familySymbol)
        {
            List<Element> resultList = new List<Element>();

            familySymbol.Activate();
            // The instance starts at (-1000, -1000, 0) in internal units (feet), away from the
            // model, and AlignSilencer moves it later. Regenerate makes its connectors readable.
            FamilyInstance symbolInstance = familySymbol.Document.Create.NewFamilyInstance(new XYZ(-1000, -1000, 0), familySymbol, Autodesk.Revit.DB.Structure.StructuralType.NonStructural);
            if (symbolInstance == null)
                return null;
            familySymbol.Document.Regenerate();

            XYZ flowDirection = null;

            // A preset ReplaceableElement that is not a family instance becomes null, and
            // GetFlowDirection then asks the user to pick a bend.
            FamilyInstance bendInstance = ReplaceableElement as FamilyInstance;

            if (!GetFlowDirection(UiDoc, symbolInstance, ref bendInstance, ref flowDirection))
                return null;

            if (!AlignSilencer(symbolInstance, bendInstance, flowDirection))
                return null;

            if (!ConnectBendSilencer(symbolInstance, bendInstance))
                return null;

            resultList.Add(symbolInstance);

            return resultList;
        }

        /// <summary>
        /// Deletes the bend and the elements that joined it to its ducts. It then snaps each
        /// remaining duct end onto the nearer silencer connector, connects the two, and adds a
        /// transition fitting where their sizes differ.
        /// </summary>
        private bool ConnectBendSilencer(FamilyInstance silencer, FamilyInstance bend)
        {
            if (bend == null)
                return false;

            Document doc = silencer.Document;

            // Expects at least two end connectors on the bend, and indexes 0 and 1 directly.
            List<Connector> connList = BelviLixMgr.GetEndConnectors(bend);
            // The neighbours are read before the bend is deleted, because the bend's connectors
            // can no longer be queried after deletion.
            Connector neighbourConn0 = GetNeighbourDuctConnector(connList[0]);
            Connector neighbourConn1 = GetNeighbourDuctConnector(connList[1]);

            doc.Delete(bend.Id);

            if (neighbourConn0 != null)
            {
                // Removes the first other end-connected element still attached to the neighbour.
                // When the neighbour was reached through a flex duct, that element is the flex
                // duct.
                foreach (Connector rConn in neighbourConn0.AllRefs)
                {
                    if (rConn.ConnectorType != ConnectorType.End)
                        continue;

                    if (rConn.Owner.Id.IntegerValue == neighbourConn0.Owner.Id.IntegerValue)
                        continue;

                    doc.Delete(rConn.Owner.Id);
                    break;
                }
            }

            if (neighbourConn1 != null)
            {
                foreach (Connector rConn in neighbourConn1.AllRefs)
                {
                    if (rConn.ConnectorType != ConnectorType.End)
                        continue;

                    if (rConn.Owner.Id.IntegerValue == neighbourConn1.Owner.Id.IntegerValue)
                        continue;

                    doc.Delete(rConn.Owner.Id);
                    break;
                }
            }

            // The deletions must take effect before the silencer connectors are read and the duct
            // ends are moved.
            doc.Regenerate();

            try
            {
                List<Connector> silenceConnList = BelviLixMgr.GetEndConnectors(silencer);
                if (neighbourConn0 != null)
                {
                    Connector silenceConnector = null;
                    // Picks the silencer connector closer to this neighbour, so each duct end goes
                    // to the silencer end that faces it.
                    if (silenceConnList[0].Origin.DistanceTo(neighbourConn0.Origin) < silenceConnList[1].Origin.DistanceTo(neighbourConn0.Origin))
                        silenceConnector = silenceConnList[0];
                    else
                        silenceConnector = silenceConnList[1];

                    // Moving the connector origin stretches or shortens the duct end onto the
                    // silencer connector.
                    neighbourConn0.Origin = silenceConnector.Origin;
                    // Regenerating first lets the moved duct end coincide with the silencer
                    // connector before they are joined.
                    doc.Regenerate();

                    silenceConnector.ConnectTo(neighbourConn0);

                    bool transitionNeeded = false;

                    // Sizes are compared after rounding to 5 decimals of internal feet. For
                    // example, radii 0.328084 and 0.3281 round to 0.32808 and 0.3281, which
                    // differ, so a transition is added.
                    if (silenceConnector.Shape == ConnectorProfileType.Round && Math.Round(silenceConnector.Radius, 5) != Math.Round(neighbourConn0.Radius, 5))
                        transitionNeeded = true;
                    else if (silenceConnector.Shape == ConnectorProfileType.Rectangular)
                    {
                        if (Math.Round(silenceConnector.Width, 5) != Math.Round(neighbourConn0.Width, 5) ||
                            Math.Round(silenceConnector.Height, 5) != Math.Round(neighbourConn0.Height, 5))
                            transitionNeeded = true;
                    }

                    if (transitionNeeded)
                    {
                        // Inserts a reducer-type fitting between the duct connector and the
                        // silencer connector, so a size mismatch is bridged rather than left open.
                        doc.Create.NewTransitionFitting(neighbourConn0, silenceConnector);
                    }
                }

                // Repeats the same snap, connect and size check for the bend's second neighbour.
                if (neighbourConn1 != null)
                {
                    Connector silenceConnector = null;
                    if (silenceConnList[0].Origin.DistanceTo(neighbourConn1.Origin) < silenceConnList[1].Origin.DistanceTo(neighbourConn1.Origin))
                        silenceConnector = silenceConnList[0];
                    else
                        silenceConnector = silenceConnList[1];

                    neighbourConn1.Origin = silenceConnector.Origin;
                    doc.Regenerate();

                    silenceConnector.ConnectTo(neighbourConn1);

                    bool transitionNeeded = false;
                    if (silenceConnector.Shape == ConnectorProfileType.Round && Math.Round(silenceConnector.Radius, 5) != Math.Round(neighbourConn1.Radius, 5))
                        transitionNeeded = true;
                    else if (silenceConnector.Shape == ConnectorProfileType.Rectangular)
                    {
                        if (Math.Round(silenceConnector.Width, 5) != Math.Round(neighbourConn1.Width, 5) ||
                            Math.Round(silenceConnector.Height, 5) != Math.Round(neighbourConn1.Height, 5))
                            transitionNeeded = true;
                    }

                    if (transitionNeeded)
                    {
                        doc.Create.NewTransitionFitting(neighbourConn1, silenceConnector);
                    }
                }

            }
            catch (Exception)
            {
                // Any failure while connecting is reported once, and the false return lets the
                // caller roll back.
                MessageBox.Show("Can't connect the silencer", CustomerData.ApplicationName, MessageBoxButton.OK);
                return false;
            }


            return true;
        }

        /// <summary>
        /// Moves the silencer to the bend's location point and turns it to match the bend's
        /// connectors. It then rotates until the longer end connector points along flowDir. It
        /// returns false if a helper fails or no orientation matches within the turn limit.
        /// </summary>
        private bool AlignSilencer(FamilyInstance silencer, FamilyInstance bend, XYZ flowDir)
        {
            if (bend == null)
                return false;

            LocationPoint bendLoc = bend.Location as LocationPoint;
            if (!Welvidor.RevitCommonUtils.CInstanceCreator.moveTo(silencer, bendLoc.Point))
                return false;

            List<Connector> bendConnList = BelviLixMgr.GetEndConnectors(bend);

            // The helper receives the bend's end connectors, so the silencer takes the bend's
            // orientation before the flow check.
            if (!Welvidor.RevitCommonUtils.CInstanceCreator.rotateInstance(silencer, bendConnList))
                return false;

            Connector silenceConn = BelviLixMgr.GetLongerEndConnector(silencer);

            if (silenceConn != null)
            {
                // When there is no longer end connector, the flow check is skipped and the method
                // reports success.
                if (!silenceConn.CoordinateSystem.BasisZ.IsAlmostEqualTo(flowDir))
                {
                    // The first correction is a half turn about the flow direction itself.
                    Welvidor.RevitCommonUtils.CInstanceCreator.rotateInstance(silencer, flowDir, Math.PI);
                    silencer.Document.Regenerate();

                    int rotateCounter = 0;

                    List<Connector> silenceConnList = BelviLixMgr.GetEndConnectors(silencer);

                    // Each further step is a quarter turn about the normal of the plane of the two
                    // silencer end connectors.
                    while (!silenceConn.CoordinateSystem.BasisZ.IsAlmostEqualTo(flowDir))
                    {
                        XYZ rotAxis = silenceConnList[0].CoordinateSystem.BasisZ.CrossProduct(silenceConnList[1].CoordinateSystem.BasisZ);
                        Welvidor.RevitCommonUtils.CInstanceCreator.rotateInstance(silencer, rotAxis, Math.PI / 2);
                        silencer.Document.Regenerate();

                        // The method gives up on the 11th quarter turn. Four quarter turns return
                        // the silencer to where it started, so a longer run means no orientation
                        // matched.
                        if (++rotateCounter > 10)
                        {
                            return false;
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Sets flowDir from the duct the user picks next to the bend, and asks for the bend first
        /// if none is preset. A cancelled pick deletes the probe silencer and returns false. A
        /// silencer without a longer end connector returns true with flowDir left null, which
        /// AlignSilencer then skips.
        /// </summary>
        private bool GetFlowDirection(UIDocument uiDocument, FamilyInstance silencer, ref FamilyInstance bend, ref XYZ flowDir)
        {
            Connector silenceConn = BelviLixMgr.GetLongerEndConnector(silencer);
            if (silenceConn != null)
            {
                if (bend == null)
                {
                    // Runs only when no bend came from ReplaceableElement, and lets the user pick
                    // the bend in the model.
                    DuctSelection bendSelector = new DuctSelection(uiDocument);
                    Element resultBend = bendSelector.SelectBendDuct("Select bend where device will be replaced");

                    if (resultBend != null && resultBend is FamilyInstance)
                        bend = resultBend as FamilyInstance;
                }

                // A cancelled bend pick, or a pick that is not a family instance, cancels like the
                // duct pick below.
                if (bend == null)
                {
                    silencer.Document.Delete(silencer.Id);
                    return false;
                }

                List<Connector> bendConnList = BelviLixMgr.GetEndConnectors(bend);

                // The bend's two neighbour ducts are what the duct pick below is checked against.
                Connector neighbourConn0 = GetNeighbourDuctConnector(bendConnList[0]);
                Connector neighbourConn1 = GetNeighbourDuctConnector(bendConnList[1]);

                Connector neighbourConn = null;
                Welvidor.RevitCommonUtils.CSelection objSelector = new Welvidor.RevitCommonUtils.CSelection(uiDocument);
                objSelector.addFilter(BuiltInCategory.OST_DuctCurves);
                // Keeps asking until the picked duct is one of the two neighbours, or until the
                // user cancels.
                while (neighbourConn == null)
                {
                    Element pickedDuct = objSelector.selectElement("Select an adjacent duct to show flow direction");
                    if (pickedDuct == null)
                    {
                        silencer.Document.Delete(silencer.Id);
                        return false;
                    }

                    if (neighbourConn0 != null && pickedDuct.Id.IntegerValue == neighbourConn0.Owner.Id.IntegerValue)
                        neighbourConn = neighbourConn0;
                    if (neighbourConn1 != null && pickedDuct.Id.IntegerValue == neighbourConn1.Owner.Id.IntegerValue)
                        neighbourConn = neighbourConn1;

                    if (neighbourConn == null)
                    {
                        MessageBox.Show("Please, select an adjacent duct to show flow direction", CustomerData.ApplicationName, MessageBoxButton.OK);
                    }
                    else
                    {
                        // A Revit connector's Z axis points out of its owner, so the negation
                        // points from the bend into the picked duct.
                        flowDir = neighbourConn.CoordinateSystem.BasisZ.Negate();
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Returns the first rigid-duct end connector joined to the given connector. If a flex duct
        /// sits in between, it walks through the flex duct to the rigid duct on its far side. It
        /// returns null when neither case is found.
        /// </summary>
        private Connector GetNeighbourDuctConnector(Connector connector)
        {
            foreach (Connector refedSilenceConn in connector.AllRefs)
            {
                if (refedSilenceConn.ConnectorType == ConnectorType.End)
                {
                    if (refedSilenceConn.Owner.Category.Id.IntegerValue == (int)BuiltInCategory.OST_DuctCurves)    // DuctCurves
                    {
                        return refedSilenceConn;
                    }
                    else if (refedSilenceConn.Owner.Category.Id.IntegerValue == -2008010)// FlexDuctCurves   
                    {
                        // The category value is matched by number, which the inline comment
                        // identifies as flex duct.
                        FamilyInstance flexDuct = refedSilenceConn.Owner as FamilyInstance;
                        if (flexDuct != null)
                        {
                            foreach (Connector flexConn in flexDuct.MEPModel.ConnectorManager.Connectors)
                            {
                                if (flexConn.ConnectorType == ConnectorType.End)
                                {
                                    foreach (Connector flexRefConn in flexConn.AllRefs)
                                    {
                                        if (flexRefConn.ConnectorType != ConnectorType.End)
                                            continue;

                                        // Skips the connector's own owner, so the walk does not
                                        // return back through the flex duct to the starting
                                        // element.
                                        if (flexRefConn.Owner.Id.IntegerValue == connector.Owner.Id.IntegerValue)
                                            continue;

                                        if (flexRefConn.Owner.Category.Id.IntegerValue != (int)BuiltInCategory.OST_DuctCurves)//  DuctCurves
                                            continue;

                                        return flexRefConn;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Detects a bend silencer by whether its two end connectors face different directions. For
        /// example, (1,0,0) and (-1,0,0) give a zero cross product, meaning straight. (1,0,0) and
        /// (0,1,0) give (0,0,1) with length 1, meaning bend. Only duct accessories are tested.
        /// </summary>
        private bool IsBendSilencer(FamilySymbol familySymbol)
        {
            if (familySymbol.Category.Id.IntegerValue != (int)BuiltInCategory.OST_DuctAccessory)  // DuctAccessory
                return false;

            familySymbol.Activate();
            // A temporary instance is needed because connectors exist only on placed instances. It
            // is deleted on the true path.
            FamilyInstance symbolInstance = familySymbol.Document.Create.NewFamilyInstance(new XYZ(-1000, -1000, 0), familySymbol, Autodesk.Revit.DB.Structure.StructuralType.NonStructural);
            if (symbolInstance == null)
                return false;
            familySymbol.Document.Regenerate();

            List<Connector> connList = BelviLixMgr.GetEndConnectors(symbolInstance);

            if (connList == null)
                return false;

            XYZ normal = connList[0].CoordinateSystem.BasisZ.CrossProduct(connList[1].CoordinateSystem.BasisZ);

            if (normal.GetLength() < 0.0001)   // is the normal zero
                return false;

            familySymbol.Document.Delete(symbolInstance.Id);

            return true;
        }

        /// <summary>
        /// Writes the family-creator request into xmlStream. The request holds the product id and
        /// class, the database and dictionary paths, the template folder, the application name and
        /// the template file chosen by shape. It returns false and shows the error if saving fails.
        /// </summary>
        private bool CreateXmlForFamilyCreator(MemoryStream xmlStream)
        {
            string content_dir = InstallationInfo.GetInstance().GetInstallationDirectory() + "\\";
            string applicationTempPath = Utils.GetApplicationTempPath(CustomerData.ApplicationName);

            string dbFileAllowingEverything = content_dir;
            string family_dir = content_dir + "FamilyTemplates";
            string rfaFileName = null;
            Welvidor.RevitCommonUtils.CXmlParser xmlObj = new Welvidor.RevitCommonUtils.CXmlParser();
            string productId = null;
            string qpdClassName = null;

            productId = ID;
            qpdClassName = ClassName;

            // Rectangular and adjustable shapes have their own template, and circular or any other
            // value falls back to the circular one.
            switch (Properties.GetPropertyValue<int>("Shape_ID"))
            {
                case (int)DeviceShape.RECTANGULAR:
                    rfaFileName = "mcx1130gen_r001.rfa";
                    break;
                case (int)DeviceShape.ADJUSTABLE:
                    rfaFileName = "mcx1130gen_r002.rfa";
                    break;
                case (int)DeviceShape.CIRCULAR:
                default:
                    rfaFileName = "mcx1130gen_c001.rfa";
                    break;
            }

            // If the XML document cannot be created, no values are inserted, and the save result
            // below still decides the return value.
            if (xmlObj.createXmlFile("CreateFamily"))
            {
                xmlObj.insertStringValue("QPDClass/Name", qpdClassName);
                xmlObj.insertStringValue("ProductID", productId);
                // The product database is read from the application temp folder, while the
                // dictionary comes from the installation folder.
                xmlObj.insertStringValue("QPD/Filename", applicationTempPath + DatabaseFileName);
                xmlObj.insertStringValue("DDQ/Filename", dbFileAllowingEverything + DictionaryFileName);
                xmlObj.insertStringValue("TemplateFolder", family_dir);
                xmlObj.insertStringValue("Application/Name", CustomerData.ApplicationName);
                xmlObj.insertStringValue("SymbolRfaName", rfaFileName);
            }

            if (!xmlObj.saveXmlStream(xmlStream))
            {
                MessageBox.Show("Can't save XML stream:\n" + xmlObj.errorDesc(), CustomerData.ApplicationName, MessageBoxButton.OK);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Opens the product database, checks that this device's ID exists under the silencer
        /// class, and reads the class of the current record. Every failure shows a message and
        /// returns false.
        /// </summary>
        private bool GetQpdProductData(string productId, string productClass)
        {
            QPDManager qpdObj = new QPDManager(DictionaryFileName, DatabaseFileName);
            if (!qpdObj.OpenDatabase())
            {
                MessageBox.Show("Can't open product database", CustomerData.ApplicationName, MessageBoxButton.OK);
                return false;
            }

            int classCID = QPDManager.MagiQpdSrvClassId("dSilencerType");
            // A class id of zero or below skips the record lookup, and the method goes straight to
            // reading the class.
            if (classCID > 0)
            {
                if (!qpdObj.FetchEqualRec((uint)classCID, ID))
                {
                    MessageBox.Show("Can not find device in product database", CustomerData.ApplicationName, MessageBoxButton.OK);
                    qpdObj.CloseDatabase();
                    return false;
                }
            }

            uint actualClassID = 0;
            // Reads the class id of the record the database is positioned on and turns it into a
            // class name.
            qpdObj.GetClassId(ref actualClassID);
            productClass = Welvidor.RevitCommonUtils.QpdUtils.partClassCIDToName(actualClassID.ToString());

            if (!qpdObj.CloseDatabase())
            {
                MessageBox.Show("Can not close product database", CustomerData.ApplicationName, MessageBoxButton.OK);
                return false;
            }

            return true;
        }

        private string ValidateXmlData(string xmlData)
        {
            // Only for BelviLixDevice: an empty product code is filled from the name without
            // colons, and the vendor is stamped into the XML.
            if (this is BelviLixDevice)
            {
                // Reads the XML into a separate BelviLixDevice, so the fixes below change the
                // string that is returned as well as this object.
                BelviLixDevice device = XmlSerializeUtils.DeserializeObject<BelviLixDevice>(xmlData, BelviLixDevice.GetKnownTypes().ToArray());
                if (string.IsNullOrWhiteSpace(ProductCode))
                {
                    // For example, a Name of "AB:12" yields the product code "AB12".
                    ProductCode = Name.Replace(":", string.Empty);
                }

                if (string.IsNullOrWhiteSpace(device.ProductCode))
                {
                    device.ProductCode = device.Name.Replace(":", string.Empty);
                }

                device.Vendor = CustomerData.Customer;
                xmlData = XmlSerializeUtils.SerializeObject<BelviLixDevice>(device, BelviLixDevice.GetKnownTypes().ToArray());
            }

            return xmlData;
        }
    }

    /// <summary>
    /// The Revit device class that actually installs. It adds a vendor field filled during install
    /// and sets MagiPartType from the customer data.
    /// </summary>
    [DataContract]
    [KnownType("GetKnownTypes")]
    public class BelviLixDevice : BaseBelviLixDevice
    {
        /// <summary>
        /// The base constructor has already run its own reset and left MagiPartType empty, so this
        /// call supplies the real value afterwards.
        /// </summary>
        public BelviLixDevice()
        {
            this.InitializeProperties();
        }

        #region Magi Data Members
        [DataMember]
        public string Vendor { get; set; }
        #endregion

        /// <summary>
        /// Hides the base method. The KnownType attribute on this class resolves to this version,
        /// which adds BelviLixDevice to the base list.
        /// </summary>
        public static new List<Type> GetKnownTypes()
        {
            List<Type> knownTypes = BaseBelviLixDevice.GetKnownTypes();
            knownTypes.Add(typeof(BelviLixDevice));

            return knownTypes;
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Globalization", "CA1305:Specify IFormatProvider", MessageId = "System.String.Format(System.String,System.Object[])", Justification = "Not exposed to user")]
        public void InitializeProperties()
        {
            if (this.CustomerData != null)
            {
                // A customer value C produces the part type "C device".
                this.MagiPartType = String.Format("{0} device", this.CustomerData.Customer);
            }
            else
            {
                this.MagiPartType = "BelviLix Device";
            }
        }

        /// <summary>
        /// Runs together with the base class callback on deserialization, so MagiPartType is set
        /// again after the base reset clears it.
        /// </summary>
        [OnDeserializing]
        private void OnDeserializingMethod(StreamingContext context)
        {
            this.InitializeProperties();
        }

        /// <summary>
        /// Serializes this device and runs the full Revit install. It returns false on any failed
        /// step.
        /// </summary>
        public override bool Install()
        {
            return this.InstallToDrw(true);
        }

        public bool IsCalculated()
        {
            return true;
        }

        protected override bool InstallToDrw(bool move)
        {
            // The serialized form is passed on so ValidateXmlData can normalize product code and
            // vendor.
            string xmlData = XmlSerializeUtils.SerializeObject<BelviLixDevice>(this, BelviLixDevice.GetKnownTypes().ToArray());
            return InstallToPureRevit(xmlData);
        }
    }
}
