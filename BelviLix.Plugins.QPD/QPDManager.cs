/*
 * Builds and reads product databases in Qbase .qpd files, mapping air devices, climate beams, hood
 * modules, pumps and shunts to records with numbered attributes. qbaseSourceFile is opened from
 * the single .qpd near the assembly, from a stream or from QpdFileName, and is read or copied
 * from; qbaseTempFile is created fresh by OpenTempDb and receives records. Writing runs
 * CreateRecord, then Insert or Write helpers, then SaveRecord. Copying fetches a source record,
 * copies it and may rename, trim or delete records in the temporary database. Every attribute
 * reader reads the record fetched last, so fetch order decides what later reads see.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BelviLix.Plugins;
using BelviLix.Plugins.Models;
using BelviLix.Plugins.Models.Hood;
using BelviLix.Plugins.Models.Piping;
using BelviLix.Plugins.Models.Pump;
using BelviLix.Plugins.Models.Shunt;
using BelviLix.Plugins.Models.Ventilation;
using BelviLix.Plugins.MagiQpd;
using Qbase;

namespace BelviLix.Plugins.QPD
{
    public class QPDManager
    {
        #region Definitions

        /// <summary>
        /// Stays null until CreateTempDatabase first runs. After that it holds the instance that
        /// DeleteTempDatabase calls DeleteDB on.
        /// </summary>
        public static QPDManager qpdManager;

        /// <summary>
        /// Tells CreateOpenDatabase whether openDatabase is asked to create the file (NewDB passes
        /// true) or to open an existing one (OpenDB passes false).
        /// </summary>
        public enum Mode
        {
            NewDB,
            OpenDB
        }

        /// <summary>
        /// Function ids for the shunt's pipe connections. 10 and 11 go on the two connections with
        /// subItemId 101, and 20 and 21 on the two with subItemId 201.
        /// </summary>
        public enum PipeConnFunctID
        {
            primSupply = 10,
            primReturn = 11,
            secSupply = 20,
            secReturn = 21
        }

        /// <summary>
        /// Tells InsertAirDeviceDimData which record it is building. A family record gets D1 and D2
        /// zeroed, and a variant record may fall back to the family's data.
        /// </summary>
        public enum RecordType
        {
            Family,
            Variant
        }

        /// <summary>
        /// Used for the temporary names built in OpenTempDb and CopyRecordsToStream, and as both
        /// the search pattern and the extension check in OpenDb.
        /// </summary>
        private const string DatabaseFileExtension = ".qpd";

        /// <summary>
        /// The parameterless constructor joins this name to the assembly folder to form
        /// DdqFileName, which every openDatabase call in this class passes as the dictionary.
        /// </summary>
        private const string DefaultDictionary = "MagiQpd.ddq";
        private const string Wall = "W";
        private const string Ceiling = "C";
        private const string Floor = "F";
        private const string Sill = "S";
        private const string DuctBack = "B";
        private const string DuctHoriz = "H";
        private const string DuctDown = "D";
        private const string DuctUp = "U";
        private const string DuctLeft = "L";
        private const string DuctRight = "R";

        /// <summary>
        /// Handle that new and copied records are written to. Only CreateOpenDatabase assigns it,
        /// through OpenTempDb. The Insert, Write and Modify helpers all act on its current record,
        /// which is the one created or fetched last.
        /// </summary>
        private Qbase.CQbaseFile qbaseTempFile;
        /// <summary>
        /// Handle that products are read or copied from. OpenDb, OpenDb(stream) and OpenDatabase
        /// each replace it with a new instance. The Read and Get helpers use whatever record was
        /// fetched on it last.
        /// </summary>
        private Qbase.CQbaseFile qbaseSourceFile;

        /// <summary>
        /// Because it is static, it serialises the copy sections of CopyHoodRecords and
        /// CopyAirDeviceRecords across every QPDManager instance. The create paths and the read
        /// paths run without it.
        /// </summary>
        private static readonly object ThreadLock = new object();

        #endregion //Definitions

        #region Public_Member_Functions
        /// <summary>
        /// Writes the beam's family record, one record per variant and a model record into the
        /// temporary database, then reads the result into the beam's stream. OpenTempDb must
        /// already have opened qbaseTempFile. Unlike CreateAirDeviceRecords, no try block wraps
        /// this method, so a failure reaches the caller with its own exception.
        /// </summary>
        public void CreateClimateBeamRecords(ClimateBeam beam)
        {
            CreateAirDeviceFamilyRecord(beam);
            CreateAirDeviceVariantRecords(beam);
            // The stored model bytes are kept on the beam.
            beam.QModel = CreateQModelRecord(beam.GetModelSource(), beam.GeometryModelID, beam.GeometryModel64bitEncoded, beam.QModel);
            beam.QpdMemoryStream = CreateFamilyStreamFromDatabase(beam.QpdTempFileName, beam.Class, beam.ID);
        }

        /// <summary>
        /// Builds a beam from the family record that ReadProduct has just made current. The
        /// family's common attributes, its cooling and heating data and its size list are read
        /// first, because each ReadClimateBeamVariant call fetches a variant record and changes
        /// what later reads see.
        /// </summary>
        public ClimateBeam ReadClimateBeamProduct(string id, string className)
        {
            ClimateBeam climateBeam = new ClimateBeam();
            uint classId = MagiQpdClassId(className);
            climateBeam = (ClimateBeam)ReadCommonAttributes(climateBeam, id, className);
            climateBeam.CoolingDeviceDimData = ReadCoolingDimData();
            climateBeam.HeatingDeviceDimData = ReadHeatingDimData();

            // Throws "Family variant list not found." when the current record has no 1604 size
            // list.
            List<string> sizeList = GetSizeListVariantIDs();
            climateBeam.Variants = new List<AirDeviceVariant>();
            foreach (string variantId in sizeList)
            {
                ClimateBeamVariant variant = ReadClimateBeamVariant(variantId, classId, className);
                climateBeam.Variants.Add(variant);
            }
            // GetQmodelStreamForRecord fetches the family record again by id. That also makes it
            // current once more after the variant fetches.
            climateBeam = (ClimateBeam)ReadGeometryModelInfo(id, classId, climateBeam);
            return climateBeam;
        }

        /// <summary>
        /// Each writer returns false and writes nothing when its value is null, and these results
        /// are not checked. A variant can therefore lack any of the four beam attributes, and a
        /// failed setStruct does not stop the save.
        /// </summary>
        private void InsertClimateBeamVariantAttributes(ClimateBeamVariant variant)
        {
            WriteCoolingDimData(variant.CoolingDeviceDimData);
            WriteHeatingDimData(variant.HeatingDeviceDimData);
            WriteCoolingDpCurve(variant.CoolingCurve);
            WriteHeatingDpCurve(variant.HeatingCurve);
        }

        /// <summary>
        /// Stores the cooling reference point as a single struct at 1632; the heating curve uses
        /// 1631. The method returns false for a null curve or for a rejected write.
        /// </summary>
        private bool WriteCoolingDpCurve(DpCurve curve)
        {
            if (curve == null)
            {
                return false;
            }
            CCnDpCurve dpCurveStruct = new CCnDpCurve();
            dpCurveStruct.Dp = curve.DpRef;
            dpCurveStruct.Qv = curve.FlowRef;
            return qbaseTempFile.setStruct((short)1632, dpCurveStruct);
        }

        /// <summary>
        /// Same shape as WriteCoolingDpCurve, but the point goes into a CHnDpCurve at 1631, which
        /// ReadHeatingCurve reads back.
        /// </summary>
        private bool WriteHeatingDpCurve(DpCurve curve)
        {
            if (curve == null)
            {
                return false;
            }
            CHnDpCurve dpCurveStruct = new CHnDpCurve
            {
                Dp = curve.DpRef,
                Qv = curve.FlowRef
            };
            return qbaseTempFile.setStruct((short)1631, dpCurveStruct);
        }

        /// <summary>
        /// Cooling dimension data goes to 1648 and heating data to 1649. These writers take the Pa
        /// and Ls properties, while InsertDiagramData uses the kPa ones. ReadCoolingDimData maps
        /// the same fields back one for one.
        /// </summary>
        private bool WriteCoolingDimData(HeatingCoolingDimData data)
        {
            if (data == null)
            {
                return false;
            }
            CCnDeviceDimData dimDataStruct = new CCnDeviceDimData();
            dimDataStruct.DN = data.Dn;
            dimDataStruct.Func = data.Function;
            dimDataStruct.DpMax = data.DpMaxPa;
            dimDataStruct.DpMin = data.DpMinPa;
            dimDataStruct.QvMax = data.FlowMaxLs;
            dimDataStruct.QvMin = data.FlowMinLs;
            return qbaseTempFile.setStruct((short)1648, dimDataStruct);
        }

        /// <summary>
        /// Mirror of WriteCoolingDimData at 1649. Pumps also use 1649 through InsertDiagramData,
        /// but there it is written as a one-element array.
        /// </summary>
        private bool WriteHeatingDimData(HeatingCoolingDimData data)
        {
            if (data == null)
            {
                return false;
            }

            CHnDeviceDimData dimDataStruct = new CHnDeviceDimData();
            dimDataStruct.DN = data.Dn;
            dimDataStruct.Func = data.Function;
            dimDataStruct.DpMax = data.DpMaxPa;
            dimDataStruct.DpMin = data.DpMinPa;
            dimDataStruct.QvMax = data.FlowMaxLs;
            dimDataStruct.QvMin = data.FlowMinLs;
            return qbaseTempFile.setStruct((short)1649, dimDataStruct);
        }

        /// <summary>
        /// Reads 1648 from the current source record. A null result, or one that is not a
        /// CCnDeviceDimData, gives null, so a missing attribute is not confused with zero values.
        /// </summary>
        private HeatingCoolingDimData ReadCoolingDimData()
        {
            var structObject = qbaseSourceFile.getStruct((short)1648, typeof (CCnDeviceDimData)) as CCnDeviceDimData;
            if (structObject != null)
            {
                return new HeatingCoolingDimData
                {
                    Function = structObject.Func,
                    FlowMinLs = structObject.QvMin,
                    FlowMaxLs = structObject.QvMax,
                    DpMinPa = structObject.DpMin,
                    DpMaxPa = structObject.DpMax,
                    Dn = structObject.DN
                };
            }
            return null;
        }

        /// <summary>
        /// Mirror of ReadCoolingDimData for 1649, filling the same HeatingCoolingDimData fields.
        /// </summary>
        private HeatingCoolingDimData ReadHeatingDimData()
        {
            var structObject = qbaseSourceFile.getStruct((short)1649, typeof (CHnDeviceDimData)) as CHnDeviceDimData;
            if (structObject != null)
            {
                return new HeatingCoolingDimData
                {
                    Function = structObject.Func,
                    FlowMinLs = structObject.QvMin,
                    FlowMaxLs = structObject.QvMax,
                    DpMinPa = structObject.DpMin,
                    DpMaxPa = structObject.DpMax,
                    Dn = structObject.DN
                };
            }
            return null;
        }

        /// <summary>
        /// Reads the cooling reference point from 1632 of the current source record. It returns
        /// null when getStruct yields nothing usable as a CCnDpCurve.
        /// </summary>
        private DpCurve ReadCoolingCurve()
        {
            var structObject = qbaseSourceFile.getStruct(1632, typeof (CCnDpCurve)) as CCnDpCurve;
            if (structObject != null)
            {
                return new DpCurve
                {
                    DpRef = structObject.Dp,
                    FlowRef = structObject.Qv
                };
            }
            return null;
        }

        /// <summary>
        /// Heating counterpart of ReadCoolingCurve, reading 1631.
        /// </summary>
        private DpCurve ReadHeatingCurve()
        {
            var structObject = qbaseSourceFile.getStruct(1631, typeof (CHnDpCurve)) as CHnDpCurve;
            if (structObject != null)
            {
                return new DpCurve
                {
                    DpRef = structObject.Dp,
                    FlowRef = structObject.Qv
                };
            }
            return null;
        }

        /// <summary>
        /// ReadAirDeviceVariant fetches the variant record by id. The four beam reads that follow
        /// then take their values from that same record, so they must stay after it.
        /// </summary>
        private ClimateBeamVariant ReadClimateBeamVariant(string variantId, uint classId, string className)
        {
            ClimateBeamVariant variant = new ClimateBeamVariant();
            variant = (ClimateBeamVariant)ReadAirDeviceVariant(variant, variantId, classId, className);
            variant.CoolingDeviceDimData = ReadCoolingDimData();
            variant.HeatingDeviceDimData = ReadHeatingDimData();
            variant.CoolingCurve = ReadCoolingCurve();
            variant.HeatingCurve = ReadHeatingCurve();

            return variant;
        }

        /// <summary>
        /// For each hood module, copies the extract device, the optional supply device and their
        /// model records from the source into the temporary database. The copies are renamed to
        /// module-specific ids and trimmed to the curves that match the module. OpenDb opens the
        /// source from the assembly folder, and the temporary database must already be open.
        /// </summary>
        public void CopyHoodRecords(ref Hood hood)
        {
            try
            {
                OpenDb();

                // A local alias of the source handle. Helpers called further down still use the
                // field, which refers to the same object because neither is reassigned here.
                Qbase.CQbaseFile qpdSourceFile = qbaseSourceFile;
                // All source and temporary database work for the hood runs under the shared lock,
                // and the read lock is released before the stream is taken.
                lock (ThreadLock)
                {
                    LockDatabaseForRead(ref qpdSourceFile);
                    try
                    {
                        foreach (var module in hood.HoodModules)
                        {
                            // This fetch makes the module's product the current source record. The
                            // device template (1531) and the model ids read next therefore come
                            // from it.
                            FetchDatabaseRecord(ref qpdSourceFile, new List<string>(new[] { module.ProductId, string.Empty }), 5264463u);
                            // The 1531 text is split at its first ';' by ParseExtractDeviceId and
                            // ParseSupplyDeviceId. It is required, so a missing value throws and
                            // is wrapped below.
                            string hoodDevices = GetDbStringAttribute(qpdSourceFile, 1531);

                            // Attribute 1549 is preferred. 1525 is read only when 1549 is missing or
                            // empty, and that fallback read throws if 1525 is also absent.
                            short modelAttributeId = 1549;
                            string modelId = GetDbStringAttributeSilent(qpdSourceFile, modelAttributeId);
                            if (string.IsNullOrEmpty(modelId))
                            {
                                modelAttributeId = 1525;
                                modelId = GetDbStringAttribute(qpdSourceFile, modelAttributeId);
                            }

                            // Picks the first separator whose type is not "FS". First throws if every
                            // separator is "FS", and the outer catch then wraps that as a database
                            // handling error.
                            HoodSeparator separator = module.HoodSeparators.First(delegate(HoodSeparator mySeparator)
                            {
                                return mySeparator.SeparatorType != "FS";
                            });
                            // Example: separator type "X" and 1531 text "E-<erotin
                            // type>;S-<height>" give the extract family id "E-X".
                            string extractFamilyId = ParseExtractDeviceId(separator.SeparatorType, hoodDevices);
                            // The new extract id is the parsed family id followed by the module's
                            // extract and extension suffixes. That concatenation is what the copied
                            // record is renamed to.
                            module.ExtractDeviceId = extractFamilyId + module.DbIdExtract + module.DbIdExtension;
                            // These remain empty when the module has no supply device, and none of
                            // them is used in that case.
                            string supplyFamilyId = string.Empty;
                            string supplyModelId = string.Empty;
                            string supplyFamilyIdWOHgt = string.Empty;
                            short modelIDAttrId = 1534;
                            if (module.HasSupplyDevice)
                            {
                                supplyModelId = GetDbStringAttributeSilent(qpdSourceFile, modelIDAttrId);
                                if (string.IsNullOrEmpty(supplyModelId))
                                {
                                    modelIDAttrId = 1533;
                                    supplyModelId = GetDbStringAttribute(qpdSourceFile, modelIDAttrId);
                                }
                                // The height is substituted into the supply id template. The returned
                                // id keeps the height, while the out value drops it.
                                supplyFamilyId = ParseSupplyDeviceId(module.Height.ToString(), hoodDevices, out supplyFamilyIdWOHgt);
                                module.SupplyDeviceId = supplyFamilyId + module.DbIdSupply + module.DbIdExtension;
                            }

                            short extractSizingMode;
                            // Copy first, then modify: the Modify methods fetch the record from the
                            // temporary database under the new id assigned here.
                            CopyExtractDeviceRecord(extractFamilyId, out extractSizingMode, module.ExtractDeviceId);
                            module.ExtractDeviceSizingMode = extractSizingMode;
                            // The model stream is assigned inside the loop. With several modules,
                            // only the last module's extract stream remains on the hood, and the
                            // same applies to SupplyModelStream.
                            hood.ExtractModelStream = CreateModelRecord(modelId);
                            if (module.HasSupplyDevice)
                            {
                                short supplySizingMode;
                                // Both the family id without height and the id with height are
                                // copied. ModifySupplyDeviceRecord later deletes the copy made
                                // under the family id.
                                CopySupplyDeviceRecords(supplyFamilyId, supplyFamilyIdWOHgt, out supplySizingMode, module.SupplyDeviceId);
                                module.SupplyDeviceSizingMode = supplySizingMode;
                                hood.SupplyModelStream = CreateModelRecord(supplyModelId);
                            }
                            // The separator number picks which adjustable pressure curve is kept,
                            // and the extract connection size is written into d1 of the first
                            // dimension entry.
                            ModifyExtractDeviceRecord(module.ExtractDeviceId, separator.Number, modelAttributeId, modelId,
                                module.QModelParameters, module.ExtractConnSize);
                            if (module.HasSupplyDevice)
                            {
                                // The supply model id was read from 1534, or from 1533 as a fallback.
                                // It is written back under 1549 or 1525 to mirror which attribute
                                // supplied it.
                                ModifySupplyDeviceRecord(supplyFamilyIdWOHgt, module.SupplyDeviceId, module.Width,
                                    modelIDAttrId == 1534 ? (short)1549 : (short)1525,
                                    supplyModelId, module.QModelParameters, module.SupplyConnSize);
                            }
                        }
                    }
                    finally
                    {
                        UnlockDatabase(ref qpdSourceFile);
                    }
                    // The stream is produced only after every module has been written and the
                    // source lock released.
                    hood.QpdMemoryStream = GetDatabaseStream(TempQpdFileName);
                }
            }
            catch (Exception ex)
            {
                // Only the inner exception's message is carried into the new exception. Its type
                // and stack trace are not.
                throw new Exception("Database handling error. " + ex.Message);
            }
        }

        /// <summary>
        /// Rewrites the copied extract record in the temporary database while holding an update
        /// lock. It keeps only the curves for the separator number, sets the duct size, product
        /// code, model id and parameters, resets sizing mode to 0 and drops 1604. The record is
        /// saved before the lock is released.
        /// </summary>
        private void ModifyExtractDeviceRecord(string extractDeviceId, int separatorNumber,
            short modelAttributeId, string modelId, string modelParams, int ductSize)
        {
            // Alias of the temporary handle, so the lock, fetch and save all act on the same
            // object as qbaseTempFile.
            Qbase.CQbaseFile qpdModFile = qbaseTempFile;
            LockDatabaseForUpdate(ref qpdModFile);
            FetchDatabaseRecord(ref qpdModFile,
                new List<string>(new[] {extractDeviceId, string.Empty}),
                4474177u);
            // The curve index returned here drives the sound-point trimming, so these two calls
            // must stay in this order.
            int curveIndex = ModifyRecordAdpCurvesData(qpdModFile, separatorNumber);
            ModifyRecordQvDpLwPointsData(qpdModFile, curveIndex);
            ModifyAirDeviceDimData(qpdModFile, ductSize);
            SetDbStringAttribute(qpdModFile, 1562, extractDeviceId);
            SetDbStringAttribute(qpdModFile, modelAttributeId, modelId);
            SetDbStringAttribute(qpdModFile, 1507, modelParams);
            // Sizing mode 0 replaces the value copied from the source. The original value was
            // already taken by CopyExtractDeviceRecord and stored on the module.
            SetDbShortAttribute(qpdModFile, 1150, 0);
            // 1604 is the attribute this class uses for size lists, and it is removed from the
            // renamed extract record.
            qpdModFile.removeAttribute((short)1604);
            SaveRecord(ref qpdModFile);
            UnlockDatabase(ref qpdModFile);
        }

        /// <summary>
        /// Reads the whole 1650 array from the current record, changes only entry 0 and writes the
        /// array back, so the array needs at least one entry. For example, ductSize 125 sets d1 to
        /// 125 and leaves d2, Fnc and the flow and pressure limits as they were.
        /// </summary>
        private void ModifyAirDeviceDimData(CQbaseFile file, int ductSize)
        {
            var dimDatas =
                (CAirDeviceDimData[]) file.getStructArray((short)1650, typeof(CAirDeviceDimData));
            // Only the first dimension entry is resized, and d1 takes the duct size truncated to
            // short.
            dimDatas[0].d1 = (short)ductSize;
            file.setStructArray((short)1650, dimDatas);
        }

        /// <summary>
        /// Finishes the supply records copied by CopySupplyDeviceRecords. It captures shared
        /// attributes from the family copy, deletes that copy, then rewrites the renamed variant
        /// with those attributes, the curves for the module width, the duct size, the model id and
        /// the parameters. All of this happens under one update lock.
        /// </summary>
        private void ModifySupplyDeviceRecord(string supplyFamilyId, string supplyDeviceId, int width,
            short modelAttributeId, string modelId, string modelParams, int ductSize)
        {
            Qbase.CQbaseFile qpdModFile = qbaseTempFile;
            LockDatabaseForUpdate(ref qpdModFile);
            FetchDatabaseRecord(ref qpdModFile,
                new List<string>(new[] { supplyFamilyId, string.Empty }),
                4477761u);
            // These attributes are read from the family record before it is deleted, then written
            // onto the renamed variant record. Reading after the deleteRec call would lose them.
            var manufacturer = GetDbStringAttributeSilent(qpdModFile, 1503);
            // Silent reads give an empty string for absent attributes, and those empty strings are
            // written onto the variant later.
            var extraAttribute = GetDbStringAttributeSilent(qpdModFile, 1555);
            var market = GetDbStringAttributeSilent(qpdModFile, 1512);
            // Used as the product code (1562) of the new record, so the product code matches the
            // new id.
            string existingSupplyDeviceId = supplyDeviceId;
            var adjacencies = GetDbStringAttributeSilent(qpdModFile, 1550);
            var deviceType = GetDbStringAttributeSilent(qpdModFile, 1200);
            var valves = GetDbStringAttributeSilent(qpdModFile, 1504);
            // Removes the copied family record from the temporary database, leaving only the
            // renamed variant.
            qpdModFile.deleteRec(4477761u, supplyFamilyId);
            FetchDatabaseRecord(ref qpdModFile,
                new List<string>(new[] { supplyDeviceId, string.Empty }),
                4477761u);
            // Here the module width, not a separator number, selects the adjustable curve. A width
            // with no curve of the same whole-number adjustment throws "Product not found."
            int curveIndex = ModifyRecordAdpCurvesData(qpdModFile, width);
            ModifyRecordQvDpLwPointsData(qpdModFile, curveIndex);
            ModifyAirDeviceDimData(qpdModFile, ductSize);
            SetDbStringAttribute(qpdModFile, 1503, manufacturer);
            SetDbStringAttribute(qpdModFile, 1555, extraAttribute);
            SetDbStringAttribute(qpdModFile, 1512, market);
            SetDbStringAttribute(qpdModFile, 1562, existingSupplyDeviceId);
            SetDbStringAttribute(qpdModFile, 1550, adjacencies);
            SetDbStringAttribute(qpdModFile, 1200, deviceType);
            SetDbShortAttribute(qpdModFile, 1150, 0);
            SetDbStringAttribute(qpdModFile, 1504, valves);
            SetDbStringAttribute(qpdModFile, modelAttributeId, modelId);
            SetDbStringAttribute(qpdModFile, 1507, modelParams);
            SaveRecord(ref qpdModFile);
            UnlockDatabase(ref qpdModFile);
        }

        /// <summary>
        /// Works on 1652 of the file's current record. Each adjustment is cast to int before the
        /// comparison, so an adjustment of 20.7 matches a value of 20. When the first curve itself
        /// matches (index 0), the new array holds that curve twice.
        /// </summary>
        private int ModifyRecordAdpCurvesData(Qbase.CQbaseFile file, int value)
        {
            CaDpCurves[] adpCurves =
                (CaDpCurves[]) file.getStructArray((short) 1652, typeof (CaDpCurves));
            // Counts the curves before the first one whose adjustment equals the value, which
            // gives that curve's index. If nothing matches, the count equals the array length. For
            // example, adjustments {0, 10, 20} and value 20 give index 2.
            int curveIndex = adpCurves.TakeWhile(curve => (int)curve.a != value).Count();
            if (curveIndex >= adpCurves.Length)
                throw new Exception("Product not found.");
            // The rewritten array keeps the first curve plus the matching one, so the record ends
            // up with exactly two curves.
            CaDpCurves[] newAdpCurves = {adpCurves[0], adpCurves[curveIndex]};
            // The old attribute is removed before the shorter array is set. If setStructArray then
            // fails, the record is left without 1652 and the method throws.
            file.removeAttribute((short) 1652);
            if (!file.setStructArray((short) 1652, (newAdpCurves)))
                throw new Exception(string.Empty);
            return curveIndex;
        }

        private void ModifyRecordQvDpLwPointsData(Qbase.CQbaseFile file, int index)
        {
            CQvDpLwPoints[] qvDpLwPoints =
                (CQvDpLwPoints[]) file.getStructArray((short) 1653, typeof (CQvDpLwPoints));
            // The code reads two sound points per curve: curve k owns entries 2k and 2k+1. For
            // index 3 that keeps entries 0, 1, 6 and 7, which stay aligned with the two curves
            // kept by ModifyRecordAdpCurvesData. This requires the array to hold at least
            // 2*index+2 entries.
            CQvDpLwPoints[] newQvDpLwPoints = {qvDpLwPoints[0], qvDpLwPoints[1], qvDpLwPoints[index*2], qvDpLwPoints[index*2 + 1]};
            // This remove-then-set follows ModifyRecordAdpCurvesData. With index 0, entries 0 and
            // 1 appear twice in the four-entry result.
            file.removeAttribute((short) 1653);
            if (!file.setStructArray((short) 1653, (newQvDpLwPoints)))
                throw new Exception(string.Empty);
        }

        /// <summary>
        /// Finds the extract device in the source by product code, or by the FetchDatabaseRecord
        /// fallbacks, and reports its sizing mode to the caller. It then copies the record into the
        /// temporary database and moves it to the new id. Sizing mode is read here because the
        /// Modify step later overwrites 1150 with 0.
        /// </summary>
        private void CopyExtractDeviceRecord(string extractDeviceId, out short sizingMode, string extractDeviceIdNew)
        {
            // This fetch moves the source's current record away from the hood module. That is why
            // CopyHoodRecords reads every module attribute it needs before calling here.
            FetchDatabaseRecord(ref qbaseSourceFile,
                new List<string>(new[] {extractDeviceId, string.Empty}),
                4474177u);
            sizingMode = GetDbShortAttribute(qbaseSourceFile, 1150);
            // CopyRecord also saves the new record in the temporary database. The following fetch
            // finds it there under the id it had in the source.
            CopyRecord(ref qbaseSourceFile, ref qbaseTempFile);
            FetchDatabaseRecord(ref qbaseTempFile,
                new List<string>(new[] {extractDeviceId, string.Empty}),
                4474177u);
            // The copy is fetched under its original id, renamed, and the original id is then
            // deleted, leaving a single record under the new id.
            ChangeRecordId(ref qbaseTempFile,extractDeviceIdNew);
            DeleteRecord(ref qbaseTempFile,4474177u,extractDeviceId);

        }

        /// <summary>
        /// From CopyHoodRecords, the parameter named supplyFamilyId receives the id without height
        /// and supplyDeviceId receives the id with height. Sizing mode is read from the record
        /// without height.
        /// </summary>
        private void CopySupplyDeviceRecords(string supplyDeviceId, string supplyFamilyId, out short sizingMode, string supplyDeviceIdNew)
        {
            // A missing record at any fetch throws "Product not found.", and CopyHoodRecords wraps
            // that as a database handling error.
            FetchDatabaseRecord(ref qbaseSourceFile,
                new List<string>(new[] {supplyFamilyId, string.Empty}),
                4477761u);
            sizingMode = GetDbShortAttribute(qbaseSourceFile, 1150);
            // The record fetched first is copied first, then the one fetched second. Both land in
            // the temporary database, and only the second is renamed.
            CopyRecord(ref qbaseSourceFile, ref qbaseTempFile);
            FetchDatabaseRecord(ref qbaseSourceFile,
                new List<string>(new[] { supplyDeviceId, string.Empty }),
                4477761u);
            CopyRecord(ref qbaseSourceFile, ref qbaseTempFile);

            FetchDatabaseRecord(ref qbaseTempFile,
                new List<string>(new[] {supplyDeviceId, string.Empty}),
                4477761u);
            ChangeRecordId(ref qbaseTempFile, supplyDeviceIdNew);
            DeleteRecord(ref qbaseTempFile, 4477761u, supplyDeviceId);
        }

        /// <summary>
        /// Fetches the model record by id from the source, copies the record and then its
        /// attachment into the temporary database, and returns the attachment stream. An id with no
        /// model record throws "Model not found."
        /// </summary>
        private MemoryStream CreateModelRecord(string qmodelId)
        {
            FetchQmodelRecord(ref qbaseSourceFile, qmodelId);
            CopyRecord(ref qbaseSourceFile, ref qbaseTempFile);
            return CopyAttachment(ref qbaseSourceFile, ref qbaseTempFile);
        }

        /// <summary>
        /// Splits the 1531 template into the supply id with the height filled in and the family id
        /// without it. Only the part after the first ';' is used.
        /// </summary>
        private string ParseSupplyDeviceId(string height, string hoodDevices, out string supplyFamilyId)
        {
            string supplyDeviceId;
            if (hoodDevices.Contains("<height>"))
            {
                int supplyStartIndex = hoodDevices.IndexOf(';') + 1;
                // With a "<height>" template, the supply part is everything after the first ';'.
                // For example, "E1;S-<height>" with height "300" yields "S-300", and the family id
                // "S". If there is no ';', IndexOf returns -1, so the whole string is used.
                supplyDeviceId = hoodDevices.Substring(supplyStartIndex, hoodDevices.Length - supplyStartIndex);
                // The family id is taken before the height is substituted, so removing "-<height>"
                // strips the placeholder together with its dash. A template written without the
                // dash keeps "<height>" in the family id.
                supplyFamilyId = supplyDeviceId;
                supplyDeviceId = supplyDeviceId.Replace("<height>", height);
                supplyFamilyId = supplyFamilyId.Replace("-<height>", string.Empty);
            }
            else
            {
                // Example: "E1;S2" gives the supply id "S2", and the family id is the same "S2".
                int supplyStartIndex = hoodDevices.IndexOf(';');
                // Without a template, an empty result means there is no supply part. This applies
                // both when no ';' exists and when ';' is the first character.
                supplyDeviceId = supplyStartIndex > 0 ? hoodDevices.Substring(supplyStartIndex + 1, hoodDevices.Length - (supplyStartIndex + 1)) : string.Empty;
                supplyFamilyId = supplyDeviceId;
            }
            return supplyDeviceId;
        }

        /// <summary>
        /// Takes the text before the first ';' as the extract device id and fills in the separator
        /// type when the template asks for it.
        /// </summary>
        private string ParseExtractDeviceId(string separatorType, string hoodDevices)
        {
            string extractDeviceId;
                if (hoodDevices.Contains("<erotin type>"))
                {
                    // The extract part is the text before the first ';', or the whole string if
                    // there is none. The placeholder is then replaced by the separator type as it
                    // stands.
                    extractDeviceId = hoodDevices.Contains(";") ? hoodDevices.Substring(0, hoodDevices.IndexOf(';')) : hoodDevices;
                    extractDeviceId = extractDeviceId.Replace("<erotin type>", separatorType);
                }
                else
                {
                    // Without the placeholder, the extract part is used unchanged. For example,
                    // "E1;S-<height>" gives "E1". The placeholder test looks at the whole string,
                    // so a placeholder found only after the ';' still selects the first branch,
                    // and the replace there changes nothing.
                    extractDeviceId = hoodDevices.Contains(";") ? hoodDevices.Substring(0, hoodDevices.IndexOf(';')) : hoodDevices;
                }
            return extractDeviceId;
        }

        /// <summary>
        /// Same sequence as CreateClimateBeamRecords, for plain air devices. A null device and
        /// every failure become a bare "Database handling error.", and the original message is
        /// dropped.
        /// </summary>
        public void CreateAirDeviceRecords(AirDevice airDevice)
        {
            try
            {
                if (airDevice == null)
                {
                    throw new Exception();
                }
                CreateAirDeviceFamilyRecord(airDevice);
                CreateAirDeviceVariantRecords(airDevice);
                airDevice.QModel = CreateQModelRecord(airDevice.GetModelSource(), airDevice.GeometryModelID,
                    airDevice.GeometryModel64bitEncoded, airDevice.QModel);

                airDevice.QpdMemoryStream = CreateFamilyStreamFromDatabase(airDevice.QpdTempFileName,
                    airDevice.Class, airDevice.ID);
            }
            catch
            {
                throw new Exception("Database handling error.");
            }
        }

        /// <summary>
        /// Copies an existing product from a source database instead of building it: the family,
        /// every variant in its size list, and up to two model records with attachments. The stream
        /// is built afterwards. GetDatabaseSource picks the source, and a value other than the two
        /// cases leaves the current source handle in place.
        /// </summary>
        public void CopyAirDeviceRecords(ref AirDevice airDevice)
        {
            try
            {
                DatabaseSource databaseSource = airDevice.GetDatabaseSource();
                switch (databaseSource)
                {
                    case DatabaseSource.MagiRep:
                        OpenDb();
                        break;
                    case DatabaseSource.LocalSource:
                        OpenDb(airDevice.SourceDatabaseStream);
                        break;
                }

                lock (ThreadLock)
                {
                    LockDatabaseForRead(ref qbaseSourceFile);
                    try
                    {
                        string qmodelId = string.Empty;
                        string qmodelId13 = string.Empty;
                        string[] familySizeList = null;
                        // An unknown class name maps to 0 and stops the copy before anything is
                        // fetched.
                        uint qpdClass = MagiQpdClassId(airDevice.Class);
                        if (qpdClass == 0)
                        {
                            throw new Exception(string.Empty);
                        }
                        // This resolves the family by product code and fills in the id, size list,
                        // model ids and sizing mode. It throws if any of the required values are
                        // missing.
                        GetAtdFamilyRecordInfoWithProductCode(ref qbaseSourceFile, qpdClass, ref airDevice, ref qmodelId, ref qmodelId13, ref familySizeList);
                        // Copies the family record that the lookup just made current.
                        CopyRecord(ref qbaseSourceFile, ref qbaseTempFile);
                        // Every variant named in the family's size list is copied. A missing variant
                        // aborts the whole copy.
                        CopyVariantRecords(ref qbaseSourceFile, ref qbaseTempFile, qpdClass, familySizeList);
                        // The selected variant is looked up with "!" as the sizing-mode operator, and
                        // its id must appear in the size list to set VariantSizeIndex.
                        GetVariantRecordInfoWithProductCode(ref qbaseSourceFile, ref airDevice, qpdClass, familySizeList);
                        if (!string.IsNullOrEmpty(qmodelId))
                        {
                            FetchQmodelRecord(ref qbaseSourceFile, qmodelId);
                            CopyRecord(ref qbaseSourceFile, ref qbaseTempFile);
                            CopyAttachment(ref qbaseSourceFile, ref qbaseTempFile);
                        }
                        // Both model ids may be set, and each model record is copied with its
                        // attachment.
                        if (!string.IsNullOrEmpty(qmodelId13))
                        {
                            FetchQmodelRecord(ref qbaseSourceFile, qmodelId13);
                            CopyRecord(ref qbaseSourceFile, ref qbaseTempFile);
                            CopyAttachment(ref qbaseSourceFile, ref qbaseTempFile);
                        }
                    }
                    finally
                    {
                        UnlockDatabase(ref qbaseSourceFile);
                    }
                }
                // This runs after the lock is left and the source read lock has been released. The
                // temporary database then already holds every copied record.
                airDevice.QpdMemoryStream = CreateFamilyStreamFromDatabase(airDevice.QpdTempFileName, airDevice.Class, airDevice.ID);
            }
            catch (Exception ex)
            {
                throw new Exception("Database handling error. " + ex.Message);
            }
        }

        /// <summary>
        /// Reads the temporary database into the device's stream only when the device has none yet,
        /// so a stream built by the create or copy path is kept. It reads this instance's
        /// TempQpdFileName.
        /// </summary>
        public void GetDatabaseStream(ref AirDevice airDevice)
        {
            if (airDevice.QpdMemoryStream == null)
            {
                airDevice.QpdMemoryStream = GetDatabaseStream(TempQpdFileName);
            }
        }

        /// <summary>
        /// Creates the family record in the temporary database, fills it and saves it. The class
        /// name must map to a class id, or CreateRecord throws. The product codes must include an
        /// ALL entry, and the size list must have at least one id.
        /// </summary>
        private void CreateAirDeviceFamilyRecord(AirDevice airDevice)
        {
            CreateRecord(ref qbaseTempFile, airDevice.Class, airDevice.ID);
            // The same geometry model id is passed twice, so both 1549 and 1525 receive it when it
            // is not empty.
            InsertGeometryModelId(airDevice.GeometryModelID, airDevice.GeometryModelID);
            InsertProductCodes(airDevice.ProductCodes);
            InsertAirDeviceDimData(RecordType.Family, airDevice.AirDeviceDimData, null);
            InsertWebLinks(airDevice.WebLinks);
            InsertDescriptions(airDevice.Descriptions);
            // The size list must not be empty; the family record cannot be created without it.
            InsertVariantIDsToSizeList(airDevice.GetDatabaseVariantIdList());
            InsertAirDeviceFamilySingleFields(airDevice);
            // Climate beams also store cooling and heating dimension data on the family record.
            if (airDevice.Class == "CoolingBeamType")
            {
                WriteCoolingDimData(((ClimateBeam)airDevice).CoolingDeviceDimData);
                WriteHeatingDimData(((ClimateBeam)airDevice).HeatingDeviceDimData);
            }
            SaveRecord(ref qbaseTempFile);
        }

        /// <summary>
        /// Each variant becomes its own record of the family's class, created under the variant id
        /// and linked to the family through 1509. Every insert writes to the record created at the
        /// top of the iteration, and that record is saved before the next one is created.
        /// </summary>
        private void CreateAirDeviceVariantRecords(AirDevice airDevice)
        {
            foreach (AirDeviceVariant variant in airDevice.Variants)
            {
                CreateRecord(ref qbaseTempFile, airDevice.Class, variant.ID);
                InsertAirDeviceQpdFamilyId(airDevice.ID);
                InsertDescriptions(variant.Descriptions);
                InsertProductCodes(variant.ProductCodes);
                // Passing both data sets lets a variant with no dimension data of its own store a
                // copy of the family's data.
                InsertAirDeviceDimData(RecordType.Variant, airDevice.AirDeviceDimData, variant.AirDeviceDimData);
                InsertAirDeviceDpCurve(variant.DpCurve);
                InsertAirDeviceADpCurves(variant.ADpCurves);
                // The exponent is checked against the variant's own dimension data, or the
                // family's when the variant has none, matching what InsertAirDeviceDimData stored.
                InsertAirDpExponent(variant.AirDpExponent, (variant.AirDeviceDimData == null
                    ? airDevice.AirDeviceDimData
                    : variant.AirDeviceDimData));
                InsertAirDeviceQvDpLwPoints(variant.SoundGeneration);
                InsertSoundAttenuation(variant.Dlw);
                InsertAdjustableSoundAttenuation(variant.Adlw);
                InsertElectConnDimData(variant.ElectConnData);
                InsertGeometryModelParameters(variant.GeometryModelParams);
                if (airDevice.Class == "CoolingBeamType")
                {
                    InsertClimateBeamVariantAttributes((ClimateBeamVariant)variant);
                }
                SaveRecord(ref qbaseTempFile);
            }
        }

        /// <summary>
        /// Example: exponent 1.8 with Function 100 is written to 1365, while exponent 1.8 with
        /// Function 50 throws. For a positive exponent, dimData must not be null, because its
        /// Function is read.
        /// </summary>
        private void InsertAirDpExponent(float airDpExponent, AirDeviceDimData dimData)
        {
            if (airDpExponent <= 0f)
                return;
            // An exponent is accepted only for Function values of 100 or more. Zero or below means
            // no exponent and writes nothing.
            if (dimData.Function < 100)
                throw new Exception("air dp exponent can't be given when dp curved modeled with static pressure drop.'");
            if (!qbaseTempFile.setFloat((short)1365, airDpExponent))
                throw new Exception(string.Empty);
        }

        /// <summary>
        /// Wraps the single reference point in a one-element array at 1651. ReadDpCurve and
        /// GetDpCurveAttribute read 1651 back with getStruct.
        /// </summary>
        private void InsertAirDeviceDpCurve(DpCurve pressureCurveIn)
        {
            if (pressureCurveIn == null)
            {
                return;
            }
            CDpCurve[] curves =
            {
                new CDpCurve
                {
                    Qv = pressureCurveIn.FlowRef, Dp = pressureCurveIn.DpRef
                }
            };
            if (!qbaseTempFile.setStructArray((short)1651, curves))
                throw new Exception(string.Empty);
        }

        /// <summary>
        /// A null or empty list writes nothing. Otherwise the curves are stored in list order, each
        /// with its adjustment in the a field.
        /// </summary>
        private void InsertAirDeviceADpCurves(List<ADpCurve> aDpCurves)
        {
            if (aDpCurves == null || aDpCurves.Count == 0)
            {
                return;
            }
            CaDpCurves[] curves = new CaDpCurves[aDpCurves.Count];
            for (int i = 0; i < aDpCurves.Count; i++)
            {
                curves[i] = new CaDpCurves
                {
                    a = aDpCurves[i].Adjustment, Dp = aDpCurves[i].DpRef, Qv = aDpCurves[i].FlowRef
                };
            }

            if (!qbaseTempFile.setStructArray((short)1652, curves))
                throw new Exception(string.Empty);
        }

        /// <summary>
        /// Each point keeps its flow, pressure and the eight band levels Lw63 to Lw8000, in list
        /// order, and ReadSoundGeneration restores that order.
        /// </summary>
        private void InsertAirDeviceQvDpLwPoints(List<QvDpLwPoint> soundGenPointsList)
        {
            if (soundGenPointsList == null || soundGenPointsList.Count == 0)
            {
                return;
            }
            CQvDpLwPoints[] soundGenPoints = new CQvDpLwPoints[soundGenPointsList.Count];
            int i = 0;
            foreach (var p in soundGenPointsList)
            {
                soundGenPoints[i] = new CQvDpLwPoints
                {
                    Qv = p.Flow, Dp = p.Dp, Lw63 = p.Lw63, Lw125 = p.Lw125, Lw250 = p.Lw250,
                    Lw500 = p.Lw500, Lw1000 = p.Lw1000, Lw2000 = p.Lw2000, Lw4000 = p.Lw4000, Lw8000 = p.Lw8000
                };
                i++;
            }
            if (!qbaseTempFile.setStructArray((short)1653, soundGenPoints))
                throw new Exception(string.Empty);
        }

        /// <summary>
        /// A single attenuation set goes to 1654 as one struct, with each Lw field copied into the
        /// matching dLw field. Flow and Dp of the QvDpLwPoint are not stored.
        /// </summary>
        private void InsertSoundAttenuation(QvDpLwPoint dlw)
        {
            if (dlw == null)
            {
                return;
            }
            CdLw dLw = new CdLw();
            dLw.dLw63 = dlw.Lw63;
            dLw.dLw125 = dlw.Lw125;
            dLw.dLw250 = dlw.Lw250;
            dLw.dLw500 = dlw.Lw500;
            dLw.dLw1000 = dlw.Lw1000;
            dLw.dLw2000 = dlw.Lw2000;
            dLw.dLw4000 = dlw.Lw4000;
            dLw.dLw8000 = dlw.Lw8000;
            if (!qbaseTempFile.setStruct((short)1654, dLw))
                throw new Exception(string.Empty);
        }

        /// <summary>
        /// One CadLw per adjustment, in list order, is written to 1655.
        /// ReadAdjustableDeviceAttenuation reads them back.
        /// </summary>
        private void InsertAdjustableSoundAttenuation(List<ADlw> soundAttenuationList)
        {
            if (soundAttenuationList == null || soundAttenuationList.Count == 0)
            {
                return;
            }
            CadLw[] adLw = new CadLw[soundAttenuationList.Count];
            int i = 0;
            foreach (var l in soundAttenuationList)
            {
                adLw[i] = new CadLw
                {
                    a = l.Adjustment,
                    dLw63 = l.Lw63, dLw125 = l.Lw125, dLw250 = l.Lw250,
                    dLw500 = l.Lw500, dLw1000 = l.Lw1000, dLw2000 = l.Lw2000,
                    dLw4000 = l.Lw4000, dLw8000 = l.Lw8000
                };
                i++;
            }
            if (!qbaseTempFile.setStructArray((short)1655, adLw))
                throw new Exception(string.Empty);
        }

        /// <summary>
        /// MarketAreas has its spaces removed before the write. For example, "FIN, SWE" is stored
        /// as "FIN,SWE". A null MarketAreas throws at Replace before anything is written.
        /// </summary>
        private void InsertAirDeviceFamilySingleFields(AirDevice airDevice)
        {
            // The && chain stops at the first failed write and throws. The sizing mode is always
            // stored as 2.
            if (!(qbaseTempFile.setStr((short)1513, airDevice.InstallationDefinition) &&
                  qbaseTempFile.setStr((short)1503, airDevice.Manufacturer) &&
                  qbaseTempFile.setStr((short)1512,
                      airDevice.MarketAreas.Replace(" ", string.Empty)) &&
                  qbaseTempFile.setShort((short)1150, (short)2)))
            {
                throw new Exception(string.Empty);
            }

        }

        /// <summary>
        /// Example: family data with D1 125 and D2 0 stores D1 0 on the family record, while a
        /// variant with no data of its own stores D1 125. A variant with its own data stores that
        /// data instead.
        /// </summary>
        private void InsertAirDeviceDimData(RecordType recordType, AirDeviceDimData familyDimData,
            AirDeviceDimData variantDimData)
        {
            if (familyDimData == null && variantDimData == null)
            {
                return;
            }
            var dimData = new AirDeviceDimData();
            switch (recordType)
            {
                case RecordType.Family:
                    // The family record always stores D1 and D2 as zero. Connection sizes live
                    // only on the variants.
                    dimData = new AirDeviceDimData(familyDimData) {D1 = 0, D2 = 0};
                    break;
                case RecordType.Variant:
                    // A variant without its own dimension data inherits a copy of the family's
                    // data, so every variant record gets a 1650 entry whenever the family has one.
                    dimData = variantDimData == null ? new AirDeviceDimData(familyDimData) : new AirDeviceDimData(variantDimData);
                    break;
            }
            CAirDeviceDimData[] deviceDimDatas =
            {
                new CAirDeviceDimData
                {
                    Fnc = dimData.Function,
                    d1 = dimData.D1,
                    d2 = dimData.D2,
                    qvmin = dimData.FlowMin,
                    qvmax = dimData.FlowMax,
                    dpmin = dimData.DpMin,
                    dpmax = dimData.DpMax
                }
            };
            if(!qbaseTempFile.setStructArray((short)1650,deviceDimDatas))
                throw new Exception();
        }

        /// <summary>
        /// Links a variant record to its family by writing the family id to 1509 right after the
        /// variant is created.
        /// </summary>
        private void InsertAirDeviceQpdFamilyId(string qpdId)
        {
            if (!qbaseTempFile.setStr((short)1509, qpdId))
                throw new Exception(string.Empty);
        }

        /// <summary>
        /// Finds the family in the source by the device's combined product code and fills the
        /// device and the ref values from that record. The second criterion is empty, so
        /// FetchDatabaseRecord applies the 1150 filter with an empty operator. A missing
        /// installation definition defaults to "CH".
        /// </summary>
        private void GetAtdFamilyRecordInfoWithProductCode(ref Qbase.CQbaseFile source, uint qpdClass, ref AirDevice airDevice,
            ref string qmodelId, ref string qmodelId13, ref string[] familySizeList)
        {
            List<string> searchCriteria = new List<string>(new[] {airDevice.GetProductCodeAll(), string.Empty});
            FetchDatabaseRecord(ref source, searchCriteria, qpdClass);
            string id = string.Empty;
            if (!source.getObjId(ref id))
                throw new Exception("Product not found.");
            airDevice.ID = id;
            if (!source.getStrArray((short) 1604, ref familySizeList))
                throw new Exception("Family variant list not found.");
            string installationDefinition = string.Empty;
            if (!source.getStr((short) 1513, ref installationDefinition))
                airDevice.InstallationDefinition = "CH";
            else
                airDevice.InstallationDefinition = installationDefinition;
            // The 1549 value goes to qmodelId13 and the 1525 value to qmodelId. Either may be
            // absent, because the check below needs only one of them.
            source.getStr((short) 1549, ref qmodelId13);
            source.getStr((short) 1525, ref qmodelId);
            if (string.IsNullOrEmpty(qmodelId13) && string.IsNullOrEmpty(qmodelId))
                throw new Exception("Model not found.");
            short sizingMode = 0;
            if (!source.getShort((short) 1150, ref sizingMode))
                throw new Exception("Sizing mode not found.");
            airDevice.SizingMode = sizingMode;
        }

        /// <summary>
        /// Fetches the selected variant, which moves the current source record, so this comes after
        /// the family and variant copies. Example: size list {"V1","V2","V3"} and found id "V2"
        /// give VariantSizeIndex 1, while an id not in the list throws.
        /// </summary>
        private void GetVariantRecordInfoWithProductCode(ref Qbase.CQbaseFile source, ref AirDevice airDevice,
            uint qpdClass, string[] sizeList)
        {
            List<string> searchCriteria =
                new List<string>(new[] {airDevice.GetSelectedVariantProductCodeAll(), "!"});
            FetchDatabaseRecord(ref source, searchCriteria, qpdClass);
            string id = string.Empty;
            if (!source.getObjId(ref id))
                throw new Exception("Product not found.");
            airDevice.SetSelectedVariantId(id);
            string modelParams = string.Empty;
            if (!source.getStr((short) 1507, ref modelParams))
                throw new Exception("Model parameters not found.");
            // The parameters go to the variant at GetSelectedVariantIndex, which must be a valid
            // index into Variants.
            airDevice.Variants[airDevice.GetSelectedVariantIndex()].GeometryModelParams = modelParams;
            string deviceType = null;
            if (source.getStr((short)1517, ref deviceType))
            {
                airDevice.DeviceType = deviceType;
            }
            bool found = false;
            uint index = 0;
            foreach (string variant in sizeList)
            {
                if (id == variant)
                {
                    found = true;
                    airDevice.VariantSizeIndex = index;
                    break;
                }
                index++;
            }
            if (!found) throw new Exception("Product not found.");
        }

        /// <summary>
        /// Picks the object type by class id, so three ids come back as FlowDamper, FireDamper and
        /// Silencer. Every other id, listed or not, gives a plain AirDevice. ReadProduct must
        /// already have fetched the family record.
        /// </summary>
        private AirDevice ReadAirDeviceProduct(string id, string className)
        {
            AirDevice airDevice = null;
            uint classId = MagiQpdClassId(className);
            switch (classId)
            {
                case 4474177u:
                case 4476737u:
                case 4477761u:
                case 5784897u:
                    airDevice = new AirDevice();
                    break;
                case 4474433u:
                    airDevice = new FlowDamper();
                    break;
                case 4610113u:
                    airDevice = new FireDamper();
                    break;
                case 5462081u:
                    airDevice = new Silencer();
                    break;
                default:
                    airDevice = new AirDevice();
                    break;
            }
            airDevice = (AirDevice) ReadCommonAttributes(airDevice, id, className);
            airDevice.AirDeviceDimData = ReadAirDeviceDimData();
            // The family dimension data and the size list are read before the loop, because each
            // ReadAirDeviceVariant call fetches another record and changes what later reads see.
            List<string> sizeList = GetSizeListVariantIDs();
            airDevice.Variants = new List<AirDeviceVariant>();
            bool first = true;
            foreach (string variantId in sizeList)
            {
                AirDeviceVariant variant = new AirDeviceVariant();
                variant = ReadAirDeviceVariant(variant, variantId, classId, className);
                // Only the first variant in the size list is marked as selected.
                if (first)
                {
                    variant.Selected = "1";
                    first = false;
                }
                airDevice.Variants.Add(variant);
            }
            airDevice = ReadGeometryModelInfo(id, classId, airDevice);
            return airDevice;
        }

        /// <summary>
        /// Fills the device's base64 model and its model id. GetQmodelStreamForRecord fetches the
        /// product by class and id itself, so this does not depend on the record that was current
        /// before.
        /// </summary>
        private AirDevice ReadGeometryModelInfo(string id, uint classId, AirDevice device)
        {
            MemoryStream qmodelStream = GetQmodelStreamForRecord(classId, id);
            // The stream is converted from its current position after getAttachment.
            device.GeometryModel64bitEncoded = ConvertToBase64(qmodelStream);
            // This reads from whatever record is current in the source, which is the product
            // record re-fetched by GetQmodelStreamForRecord when a model was found.
            string modelId = GetDbStringAttributeSilent(qbaseSourceFile, 1549);
            device.GeometryModelID = modelId;
            return device;
        }

        private AirDeviceVariant ReadAirDeviceVariant(AirDeviceVariant variant, string variantId, uint classId, string className)
        {

            // If the variant record is not found, the new variant is returned with no fields set.
            if (FetchEqualRec(classId, variantId))
            {
                // With isVariant true, ReadCommonAttributes leaves Class unset on the variant and
                // reads codes, descriptions, manufacturer, market areas and links from the variant
                // record.
                variant = (AirDeviceVariant) ReadCommonAttributes(variant, variantId, className, true);
                // A variant without 1507 gets an empty string here rather than an error, unlike
                // the copy path, which requires it.
                variant.GeometryModelParams = GetDbStringAttributeSilent(qbaseSourceFile, 1507);
                variant.AirDeviceDimData = ReadAirDeviceDimData();
                variant.DpCurve = ReadDpCurve();
                // 2 is only a starting value. AirDpExponent is assigned only when attribute 1365
                // exists.
                float exponent = 2f;
                if(qbaseSourceFile.getFloat((short)1365, ref exponent))
                    variant.AirDpExponent = exponent;
                variant.ADpCurves = ReadADpCurves();
                variant.SoundGeneration = ReadSoundGeneration();
                variant.Dlw = ReadAttenuation();
                variant.Adlw = ReadAdjustableDeviceAttenuation();
            }
            return variant;
        }

        /// <summary>
        /// Returns null when 1655 is absent. Otherwise it returns a list, which is empty when every
        /// entry is null.
        /// </summary>
        private List<ADlw> ReadAdjustableDeviceAttenuation()
        {
            var structObject = qbaseSourceFile.getStructArray((short) 1655, typeof (CadLw));
            if (structObject == null)
                return null;
            var adlwList = new List<ADlw>();
            for (int i = 0; i < structObject.Length; i++)
            {
                var block = (CadLw)structObject.GetValue(i);
                var adlw = new ADlw();
                // Null blocks are skipped, so the list can be shorter than the stored array.
                if (block != null)
                {
                    adlw.Adjustment = block.a;
                    adlw.Lw63 = block.dLw63;
                    adlw.Lw125 = block.dLw125;
                    adlw.Lw250 = block.dLw250;
                    adlw.Lw500 = block.dLw500;
                    adlw.Lw1000 = block.dLw1000;
                    adlw.Lw2000 = block.dLw2000;
                    adlw.Lw4000 = block.dLw4000;
                    adlw.Lw8000 = block.dLw8000;
                    adlwList.Add(adlw);
                }
            }
            return adlwList;
        }

        /// <summary>
        /// The struct's dLw fields fill the Lw fields of a QvDpLwPoint, and Flow and Dp keep their
        /// defaults.
        /// </summary>
        private QvDpLwPoint ReadAttenuation()
        {
            var structObject = qbaseSourceFile.getStruct((short)1654, typeof(CdLw)) as CdLw;
            if (structObject == null)
                return null;
            return new QvDpLwPoint
            {
                Lw63 = structObject.dLw63,
                Lw125 = structObject.dLw125,
                Lw250 = structObject.dLw250,
                Lw500 = structObject.dLw500,
                Lw1000 = structObject.dLw1000,
                Lw2000 = structObject.dLw2000,
                Lw4000 = structObject.dLw4000,
                Lw8000 = structObject.dLw8000
            };
        }

        /// <summary>
        /// A null result and a struct that is not a CDpCurve both give null, so callers see no
        /// curve in either case.
        /// </summary>
        private DpCurve ReadDpCurve()
        {
            var curveStruct = qbaseSourceFile.getStruct((short)1651, typeof(CDpCurve));
            if (curveStruct == null)
                return null;

            var structObject = curveStruct as CDpCurve;
            if (structObject != null)
                return new DpCurve
                {
                    DpRef = structObject.Dp,
                    FlowRef = structObject.Qv
                };
            return null;
        }

        /// <summary>
        /// Follows the pattern of ReadAdjustableDeviceAttenuation: null when 1652 is absent, null
        /// entries skipped, and list order as stored.
        /// </summary>
        List<ADpCurve> ReadADpCurves()
        {
            var curveStructs =
                qbaseSourceFile.getStructArray((short) 1652, typeof (CaDpCurves));
            if (curveStructs == null)
                return null;
            var curveList = new List<ADpCurve>();
            for (int i = 0; i < curveStructs.Length; i++)
            {
                var block = (CaDpCurves) curveStructs.GetValue(i);
                var curve = new ADpCurve();
                if (block != null)
                {
                    curve.DpRef = block.Dp;
                    curve.FlowRef = block.Qv;
                    curve.Adjustment = block.a;
                    curveList.Add(curve);
                }
            }
            return curveList;
        }

        private AirDeviceDimData ReadAirDeviceDimData()
        {
            var structObject =
                qbaseSourceFile.getStruct((short)1650, typeof (CAirDeviceDimData)) as 
                    CAirDeviceDimData;
            if (structObject != null)
                return new AirDeviceDimData
                {
                    Function = structObject.Fnc,
                    D1 = structObject.d1,
                    D2 = structObject.d2,
                    FlowMin = structObject.qvmin,
                    FlowMax = structObject.qvmax,
                    DpMin = structObject.dpmin,
                    DpMax = structObject.dpmax
                };
            return null;
        }

        /// <summary>
        /// Returns null when 1653 is absent. Each entry is cast and read without a null test, so
        /// every array entry must be present.
        /// </summary>
        private List<QvDpLwPoint> ReadSoundGeneration()
        {
            var structObjects =
                qbaseSourceFile.getStructArray((short)1653, typeof(CQvDpLwPoints));
            if (structObjects == null)
                return null;
            var soundGenList = new List<QvDpLwPoint>();
            for (int i = 0; i < structObjects.Length; i++)
            {
                var structObject = (CQvDpLwPoints) structObjects.GetValue(i);
                var point = new QvDpLwPoint();
                point.Dp = structObject.Dp;
                point.Flow = structObject.Qv;
                point.Lw63 = structObject.Lw63;
                point.Lw125 = structObject.Lw125;
                point.Lw250 = structObject.Lw250;
                point.Lw500 = structObject.Lw500;
                point.Lw1000 = structObject.Lw1000;
                point.Lw2000 = structObject.Lw2000;
                point.Lw4000 = structObject.Lw4000;
                point.Lw8000 = structObject.Lw8000;
                soundGenList.Add(point);
            }
            return soundGenList;
        }
        #endregion //Public_Member_functions

        #region Private_Member_Functions
        /// <summary>
        /// Locates the dictionary and the Models folder next to the executing assembly and
        /// initialises MagiQpdSrv with that folder. DdqFileName is set only when the folder is
        /// known. QpdFileName is not set here.
        /// </summary>
        public QPDManager()
        {
            string ddqPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            if (ddqPath != null) 
                DdqFileName = Path.Combine(ddqPath, DefaultDictionary);
            QmdPath = Path.Combine(ddqPath, @"Models\");
            MagiQpdSrv.QpdSrv.init(ddqPath, string.Empty, string.Empty);
        }

        /// <summary>
        /// Stores the two names for OpenDatabase. Unlike the parameterless constructor, it does not
        /// set QmdPath and does not initialise MagiQpdSrv.
        /// </summary>
        public QPDManager(string ddqFileName, string qpdFileName)
        {
            DdqFileName = ddqFileName;
            QpdFileName = qpdFileName;
        }

        public string DdqFileName { get; private set; }
        /// <summary>
        /// Set by OpenTempDb. CopyHoodRecords and GetDatabaseStream(ref AirDevice) read the
        /// temporary database through this name.
        /// </summary>
        public string TempQpdFileName { get; set; }
        /// <summary>
        /// Set by OpenDb(), which searches the assembly folder. OpenDb(stream) leaves it unchanged.
        /// </summary>
        public string SourceQpdFileName { get; set; }
        /// <summary>
        /// The database that OpenDatabase opens as the read source.
        /// </summary>
        public string QpdFileName { get; set; }
        /// <summary>
        /// The folder from which GetModelFromFile loads the file named after the model id plus
        /// .qmd. Its trailing separator lets the id be appended directly.
        /// </summary>
        public string QmdPath { get; set; }

        #region Database operations

        #region Database_Interface_Functions

        /// <summary>
        /// Entry point for an air device. It creates a fresh temporary database, fills it by
        /// creating records from the device's data or by copying an existing product, and closes
        /// it. QpdTempFileName and the device stream are set along the way.
        /// </summary>
        public static void CreateTempDatabase(ref AirDevice airDevice)
        {
            // Each call works on its own instance, so concurrent calls keep their own temporary
            // databases. The shared static only keeps the last instance for DeleteTempDatabase,
            // which deletes the file it is given.
            QPDManager manager = new QPDManager();
            qpdManager = manager;
            manager.OpenTempDb(ref airDevice);
            try
            {
                // A null DatabaseExistent counts as false, so new records are created.
                if(airDevice.DatabaseExistent == null || !(bool)airDevice.DatabaseExistent)
                {
                    // The class name is resolved again here. An unknown name gives 0 and falls to
                    // the default case.
                    switch (MagiQpdClassId(airDevice.Class))
                    {
                        case 4474177u:
                        case 4474433u:
                        case 4476737u:
                        case 4477761u:
                        case 4610113u:
                        case 5462081u:
                        case 5784897u:
                            manager.CreateAirDeviceRecords(airDevice);
                            break;
                        case 4342595u:
                            // The cast requires the object to actually be a ClimateBeam, or it
                            // throws before anything is written.
                            manager.CreateClimateBeamRecords((ClimateBeam)airDevice);
                            break;
                        // Class names not listed here leave the temporary database empty, and it is
                        // still closed.
                        default:
                            break;
                    }
                }
                else
                {
                    manager.CopyAirDeviceRecords(ref airDevice);
                }
            }
            finally
            {
                // The temporary database is closed also when creating or copying the records fails.
                manager.CloseDB();
            }
        }

        /// <summary>
        /// Requires CreateTempDatabase to have run at least once, because qpdManager is null until
        /// then.
        /// </summary>
        public static void DeleteTempDatabase(string fileName)
        {
            qpdManager.DeleteDB(fileName);
        }

        /// <summary>
        /// Creates the temporary database under a unique .qpd name and writes that name back onto
        /// the product. Any failure, including a failed create, becomes "Database handling error
        /// (3)."
        /// </summary>
        public void OpenTempDb<T>(ref T product)
        {
            try
            {
                // GetTempFileName creates an empty file to reserve a unique name. The database is
                // created under the same name with the .qpd extension, and then the placeholder
                // file is removed.
                string tempFileName = Path.GetTempFileName();
                TempQpdFileName = Path.ChangeExtension(tempFileName, DatabaseFileExtension);
                CreateOpenDatabase(Mode.NewDB, ref qbaseTempFile, TempQpdFileName);
                File.Delete(tempFileName);

                // The temporary file name is written back only when T is exactly one of these
                // types. A derived type passed as T is left unchanged.
                if (typeof(T) == typeof(Shunt))
                {
                    Shunt tempShunt = product as Shunt;
                    if (tempShunt != null)
                        tempShunt.QpdTempFileName = TempQpdFileName;
                }
                else if (typeof(T) == typeof(AirDevice))
                {
                    AirDevice tempDevice = product as AirDevice;
                    if (tempDevice != null)
                        tempDevice.QpdTempFileName = TempQpdFileName;
                }
                else if (typeof(T) == typeof(Hood))
                {
                    Hood tempHood = product as Hood;
                    if (tempHood != null)
                        tempHood.QpdTempFileName = TempQpdFileName;
                }
                else if (typeof(T) == typeof(Pump))
                {
                   Pump pump = product as Pump;
                    if (pump != null)
                        pump.QpdTempFileName = TempQpdFileName;
                }
            }
            catch
            {
                throw new Exception("Database handling error (3).");
            }
        }

        /// <summary>
        /// Opens the file with a new handle of its own rather than either field, so it works
        /// independently of qbaseSourceFile and qbaseTempFile. Any false result throws an exception
        /// with no message.
        /// </summary>
        public MemoryStream GetDatabaseStream(string fileName)
        {
            MemoryStream outputStream = new MemoryStream();
            Qbase.CQbaseFile file = new Qbase.CQbaseFile();
            // The non-short-circuit & makes closeDatabase run even when the open or write step
            // fails, so the file handle is always released before the exception.
            if (!(file.openDatabase(DdqFileName, fileName, false) & file.writeStreamBuffer(ref outputStream) & file.closeDatabase()))
            {
                throw new Exception();
            }
            return outputStream;
        }

        /// <summary>
        /// Opens the only .qpd found under the assembly folder as the read source. The search
        /// message ("No files." or "Too many files.") is kept in the wrapped exception.
        /// </summary>
        public void OpenDb()
        {
            try
            {
                string path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                if (path == null) throw new Exception("Invalid path.");
                // The search is recursive below the assembly folder and must find exactly one .qpd
                // file. Zero or several files is an error.
                string[] fileList = Directory.GetFiles(path, "*" + DatabaseFileExtension, SearchOption.AllDirectories);
                if (fileList.Length != 1)
                    throw new Exception(fileList.Length == 0 ? "No files." : "Too many files.");
                // Path.GetExtension keeps the file's own case, and == compares exactly. A file
                // found as "A.QPD" is therefore rejected here with "No files."
                if (!string.IsNullOrEmpty(fileList[0]) && Path.GetExtension(fileList[0]) == DatabaseFileExtension)
                {
                    SourceQpdFileName = fileList[0];
                    CreateOpenDatabase(Mode.OpenDB, ref qbaseSourceFile, SourceQpdFileName);
                }
                else
                {
                    throw new Exception("No files.");
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Error in source database handling. " + ex.Message);
            }
        }

        /// <summary>
        /// Replaces the source handle with one loaded from the stream. Only an exception, not a
        /// false return from readStreamBuffer, is reported as an error.
        /// </summary>
        public void OpenDb(MemoryStream databaseStream)
        {
            try
            {
                qbaseSourceFile = new CQbaseFile();
                // A stream-loaded source has no file name, so SourceQpdFileName is not set.
                qbaseSourceFile.readStreamBuffer(databaseStream);
            }
            catch
            {
                throw new Exception("Error in source database handling.");
            }
        }

        /// <summary>
        /// Closes only the temporary database, and the source handle stays open. A false return and
        /// a null handle, when OpenTempDb never ran, both end up as error (4).
        /// </summary>
        public void CloseDB()
        {
            try
            {
                if (!qbaseTempFile.closeDatabase())
                {
                    throw new Exception(string.Empty);
                }
            }
            catch (Exception)
            {
                throw new Exception("Database handling error (4).");
            }
        }

        /// <summary>
        /// A null name means there is nothing to delete. File.Delete does not treat a missing file
        /// in an existing folder as an error, so error (5) comes from path or access failures.
        /// </summary>
        public void DeleteDB(string qpdFileName)
        {
            try
            {
                if (qpdFileName != null)
                {
                    File.Delete(qpdFileName);
                }
            }
            catch
            {
                throw new Exception("Database handling error (5).");
            }
        }

        /// <summary>
        /// Opens QpdFileName without creating it, as the source for ReadProduct and the public Get
        /// methods. It returns the library's result instead of throwing.
        /// </summary>
        public bool OpenDatabase()
        {
            qbaseSourceFile = new CQbaseFile();
            return qbaseSourceFile.openDatabase(DdqFileName, QpdFileName, false);
        }

        /// <summary>
        /// Reads a whole product, family and variants, by record id and class name. Only a known
        /// class whose record cannot be fetched throws here.
        /// </summary>
        public DBCommon ReadProduct(string recordId, string className)
        {
            uint classId = MagiQpdClassId(className);
            if (classId != 0)
            {
                // Fetching makes this the current record, and the Read methods below read
                // attributes from it.
                if (qbaseSourceFile.fetchEqualRec(classId, recordId))
                {
                    switch (classId)
                    {
                        case 4474177u:
                        case 4474433u:
                        case 4476737u:
                        case 4477761u:
                        case 4610113u:
                        case 5462081u:
                        case 5784897u:
                            return ReadAirDeviceProduct(recordId, className);
                        case 4342595u:
                            return ReadClimateBeamProduct(recordId, className);
                    }
                }
                else
                {
                    throw new Exception("Failed find the given database record. Please check record id and class name.");
                }
                
            }
            // An unknown class name, or a known class with no reader, returns an empty DBCommon.
            return new DBCommon();
        }

        /// <summary>
        /// Searches by product code (1562), optionally adding an equality filter on 1550, and
        /// returns the record id or an empty string.
        /// </summary>
        public string FindRecordIDWithProductCode(string productCode, string className, bool isVariant = false, string qpdExcludeApplication="")
        {
            Dictionary<short, string> searchCriteria = new Dictionary<short, string>();
            searchCriteria.Add((short)1562, productCode);
            // The exclusion filter on 1550 is added only when a non-empty value is given.
            if (qpdExcludeApplication != string.Empty)
            {
                searchCriteria.Add((short)1550, qpdExcludeApplication);
            }

            return FindRecord(searchCriteria, className);
        }

        /// <summary>
        /// Every entry becomes an equality filter, so a record must match all of them. Example:
        /// {1562: "ABC"} finds the first record of the class whose product code is ABC.
        /// </summary>
        public string FindRecord(Dictionary<short, string> searchCriteria, string className)
        {
            try
            {
                uint classId = MagiQpdClassId(className);
                if (classId != 0)
                {
                    FetchDatabaseRecord(ref qbaseSourceFile, searchCriteria, classId);
                    string recordId = string.Empty;
                    if (!qbaseSourceFile.getObjId(ref recordId))
                    {
                        throw new Exception("Product not found.");    
                    }
                    return recordId;
                }
            }
            catch (Exception)
            {
            }
            // Any failure, including a missing product, yields an empty string rather than an
            // exception.
            return string.Empty;
        }

        /// <summary>
        /// On success the record becomes current in the source, and the attribute getters then read
        /// from it.
        /// </summary>
        public bool FetchEqualRec(uint partClassId, string id)
        {
            return qbaseSourceFile.fetchEqualRec(partClassId, id);
        }

        /// <summary>
        /// Reads the class id of the record that is current in the source.
        /// </summary>
        public bool GetClassId(ref uint classId)
        {
            return qbaseSourceFile.getClassId(ref classId);
        }

        /// <summary>
        /// Closes the source handle. The temporary one is closed by CloseDB.
        /// </summary>
        public bool CloseDatabase()
        {
            return qbaseSourceFile.closeDatabase();
        }

        /// <summary>
        /// Reads from the record that is current in the source, and an absent attribute gives an
        /// empty string.
        /// </summary>
        public string GetStringAttribute(short attributeId)
        {
            return GetDbStringAttributeSilent(qbaseSourceFile, attributeId);
        }

        /// <summary>
        /// Returns the model attachment of a product record, found through the product's model id,
        /// as a stream.
        /// </summary>
        public MemoryStream GetQmodelStreamForRecord(uint classId, string recordID) 
        {
            MemoryStream qmodelStream = new MemoryStream();
            if (FetchEqualRec(classId, recordID))
            {
                string qmodelId = GetDbStringAttributeSilent(qbaseSourceFile, 1549);
                // As elsewhere, 1549 is preferred and 1525 is used only when 1549 is empty.
                if (qmodelId == string.Empty)
                {
                    qmodelId = GetDbStringAttributeSilent(qbaseSourceFile, 1525);   
                }
                // 4476241u is the same class id that FetchQmodelRecord and CreateQModelRecord use
                // for model records.
                if (qmodelId != string.Empty && FetchEqualRec(4476241u, qmodelId))
                {
                    if (qbaseSourceFile.getAttachment(ref qmodelStream))
                    {
                        // Re-fetches the product record, because fetching the model moved the
                        // current record. Callers such as ReadGeometryModelInfo read further
                        // attributes from the product afterwards.
                        FetchEqualRec(classId, recordID);
                        return qmodelStream;
                    }
                }
            }
            // When no model is found, the result is an empty stream rather than null.
            return qmodelStream;
        }

        /// <summary>
        /// Example: a stream at position 0 holding the bytes 1, 2 and 3 gives "AQID".
        /// </summary>
        public string ConvertToBase64(MemoryStream stream) {
            string modelBase64;
            using (MemoryStream ms = new MemoryStream())
            {
                // Copies from the stream's current position, so a stream already read to its end
                // gives an empty string.
                stream.CopyTo(ms);
                byte[] data = ms.ToArray();
                modelBase64 = Convert.ToBase64String(data);
            }
            return modelBase64;
        }

        public bool GetConnectionInfoFromAirDeviceDimData(out int shapeId, out double dim1, out double dim2)
        {
            shapeId = -1;
            dim1 = dim2 = 0;
            // Example: d1 125 and d2 0 give shape 0 with dim1 125; d1 300 and d2 200 give shape 1
            // with dims 300 and 200. The direct cast throws if getStruct returns an object of
            // another type.
            var dimDataObject = (CAirDeviceDimData)qbaseSourceFile.getStruct((short)1650, typeof(CAirDeviceDimData));
            if (dimDataObject != null)
            {
                // A zero d2 means a single dimension (shape 0), otherwise two dimensions (shape
                // 1). The method returns true even when the attribute is missing, leaving shape
                // -1.
                if (dimDataObject.d2 == 0)
                {
                    shapeId = 0;
                    dim1 = dimDataObject.d1;
                }
                else
                {
                    shapeId = 1;
                    dim1 = dimDataObject.d1;
                    dim2 = dimDataObject.d2;
                }
            }
            return true;
        }


        /// <summary>
        /// When 1651 is absent, the result is a curve with default values, never null.
        /// </summary>
        public DpCurve GetDpCurveAttribute()
        {
            DpCurve pressureCurve = new DpCurve();
            var curveObject = (CDpCurve)qbaseSourceFile.getStruct((short)1651, typeof(CDpCurve));
            if(curveObject != null)
            {
                pressureCurve.FlowRef = curveObject.Qv;
                pressureCurve.DpRef = curveObject.Dp;
            }
            return pressureCurve;
        }

        /// <summary>
        /// When present, the list holds eight values in band order, from dLw63 to dLw8000.
        /// </summary>
        public List<double> GetAttenuationAttribute()
        {
            var soundAttenuation = new List<double>();
            var dlwObject = (CdLw)qbaseSourceFile.getStruct((short)1654, typeof(CdLw));
            if (dlwObject != null)
            {
                soundAttenuation.Add(dlwObject.dLw63);
                soundAttenuation.Add(dlwObject.dLw125);
                soundAttenuation.Add(dlwObject.dLw250);
                soundAttenuation.Add(dlwObject.dLw500);
                soundAttenuation.Add(dlwObject.dLw1000);
                soundAttenuation.Add(dlwObject.dLw2000);
                soundAttenuation.Add(dlwObject.dLw4000);
                soundAttenuation.Add(dlwObject.dLw8000);
                return soundAttenuation;
            }
            // Returns null when no attenuation is stored, unlike GetDpCurveAttribute, which
            // returns an empty curve.
            return null;
        }

        /// <summary>
        /// Each stored point becomes one list entry, in stored order, with flow, pressure and the
        /// eight band levels.
        /// </summary>
        public List<QvDpLwPoint> GetSoundGenerationAttribute()
        {
            var soundGenObject = qbaseSourceFile.getStructArray((short)1653, typeof(CQvDpLwPoints));

            List<QvDpLwPoint> soundGenList = new List<QvDpLwPoint>();
            // A record without sound generation data gives an empty list.
            if (soundGenObject == null)
            {
                return soundGenList;
            }

            foreach (CQvDpLwPoints structObject in soundGenObject)
            {
                QvDpLwPoint point = new QvDpLwPoint()
                {
                    Flow = structObject.Qv,
                    Dp = structObject.Dp,
                    Lw63 = structObject.Lw63,
                    Lw125 = structObject.Lw125,
                    Lw250 = structObject.Lw250,
                    Lw500 = structObject.Lw500,
                    Lw1000 = structObject.Lw1000,
                    Lw2000 = structObject.Lw2000,
                    Lw4000 = structObject.Lw4000,
                    Lw8000 = structObject.Lw8000
                };
                soundGenList.Add(point);
            }

            return soundGenList;
        }

        /// <summary>
        /// Loads a database image from the stream into a new handle and writes it to fileName. Only
        /// exceptions become the error; false returns from either call are not reported.
        /// </summary>
        public void CreateLocalDatabaseFileFromStream(MemoryStream stream, string fileName)
        {
            try
            {
                Qbase.CQbaseFile qpdTempFile = new CQbaseFile();
                qpdTempFile.readStreamBuffer(stream);
                qpdTempFile.writeStreamFile(fileName);
            }
            catch
            {
                throw new Exception("Database handling error.");
            }
        }

        /// <summary>
        /// Builds a new database holding the listed source records, returns it as a stream and
        /// deletes the file. Keys are record ids and values are class ids, so each id appears once.
        /// Records not found in the source are skipped, and null is returned when the target cannot
        /// be created.
        /// </summary>
        public MemoryStream CopyRecordsToStream(Dictionary<string, uint> recordsInfo)
        {

            Qbase.CQbaseFile qpdTargetFile = new Qbase.CQbaseFile();
            // As in OpenTempDb, the empty file from GetTempFileName only reserves the name and is
            // removed once the database has been created under the .qpd name.
            string tempFileName = Path.GetTempFileName();
            string targetFileName = Path.ChangeExtension(tempFileName, DatabaseFileExtension);
            bool targetOpened = qpdTargetFile.openDatabase(DdqFileName, targetFileName, true);
            File.Delete(tempFileName);
            if (targetOpened)
            {
                foreach (var record in recordsInfo)
                {
                    // A successful fetch makes the record current in the source, which CopyRecord
                    // and getAttachment both rely on.
                    if (FetchEqualRec(record.Value, record.Key))
                    {
                        CopyRecord(ref qbaseSourceFile, ref qpdTargetFile);
                        // Only model records carry attachments. The copied record is fetched again
                        // in the target so the attachment lands on it.
                        if (record.Value == 4476241u)
                        {
                            MemoryStream ms = new MemoryStream();
                            qbaseSourceFile.getAttachment(ref ms);
                            if (qpdTargetFile.fetchEqualRec(record.Value, record.Key))
                            {
                                qpdTargetFile.setAttachment(ms);
                                qpdTargetFile.saveRec();
                            }
                        }
                    }
                }
                MemoryStream outputStream = new MemoryStream();
                qpdTargetFile.writeStreamBuffer(ref outputStream);
                qpdTargetFile.closeDatabase();
                // The temporary file is deleted after its contents are buffered into the returned
                // stream.
                File.Delete(targetFileName);
                return outputStream;
            }
            return null;
        }

        #endregion //Database_Interface_Functions

        #region Database_Implementation_Functions

        /// <summary>
        /// Replaces the given handle with a new one and opens it. The handle is passed by ref so
        /// that the field the caller passed is updated. Any failure becomes error (6).
        /// </summary>
        private void CreateOpenDatabase(Mode mode, ref Qbase.CQbaseFile qbaseFile, string qbaseFileName)
        {
            try
            {
                qbaseFile = new CQbaseFile();
                if (mode == Mode.NewDB)
                {
                    if (!qbaseFile.openDatabase(DdqFileName, qbaseFileName, true))
                        throw new Exception();
                }
                else if (!qbaseFile.openDatabase(DdqFileName, qbaseFileName, false))
                    throw new Exception();
            }
            catch
            {
                throw new Exception("Database handling error (6).");
            }
        }

        /// <summary>
        /// Writes the geometry model parameters to 1507 and throws when the write is rejected.
        /// </summary>
        private void InsertGeometryModelParameters(string modelParams)
        {
            if (!qbaseTempFile.setStr((short)1507, modelParams))
                throw new Exception(string.Empty);
        }

        /// <summary>
        /// The ids are stored in list order. That order becomes the order in which variants are
        /// read back and the index GetVariantRecordInfoWithProductCode reports.
        /// </summary>
        private void InsertVariantIDsToSizeList(List<string> variantIdList)
        {
            if (variantIdList == null || variantIdList.Count == 0)
                throw new Exception(string.Empty);
            if (!qbaseTempFile.setStrArray((short)1604, variantIdList.ToArray()))
                throw new Exception(string.Empty);
        }

        /// <summary>
        /// Used for the pump family record, which always stores sizing mode 2.
        /// </summary>
        private void InsertSizingMode(short sizingMode)
        {
            if (!qbaseTempFile.setShort((short)1150, sizingMode))
                throw new Exception(string.Empty);
        }

        private void InsertWebLinks(List<MarketAreaWebLink> webLinkList)
        {
            if (webLinkList == null || webLinkList.Count == 0)
                return;
            // At least one link must have a market area containing "ALL". A failed write is fatal
            // only for the area exactly "ALL"; the others are best effort.
            if (!webLinkList.Exists(link => link.MarketArea.Contains("ALL")))
                throw new Exception(string.Empty);
            foreach (var link in webLinkList)
            {
                // ALL maps to the base weblink attribute, and FIN maps to qpdWeblinkFIN. An area
                // such as "ALL,FIN" passes the check above but maps to 0, so it is skipped here.
                short webLinkAttrId = MagiQpdWebLinkId(link.MarketArea);
                // Areas with no matching attribute id map to 0 and are skipped.
                if (webLinkAttrId != 0)
                {
                    var result = qbaseTempFile.setStr(webLinkAttrId, link.WebLink);
                    if (link.MarketArea == "ALL" && !result)
                        throw new Exception(string.Empty);
                }
            }
        }

        private void InsertDescriptions(List<ProductDescription> descriptionList)
        {
            if (descriptionList == null || descriptionList.Count == 0)
                return;
            foreach (var vDescription in descriptionList)
            {
                // A language maps to "Description" plus its upper-cased code, so "swe" gives
                // DescriptionSWE. Unknown languages map to 0 and are skipped.
                short descrId = MagiQpdLanguageDescriptionId(vDescription.Language);
                if (descrId != 0)
                {
                    // Description writes ignore failure, unlike product codes and links.
                    qbaseTempFile.setStr(descrId, vDescription.Description);
                }
            }
        }

        private void InsertMarketAreas(string marketAreas)
        {
            if (!qbaseTempFile.setStr((short)1512, marketAreas.Replace(" ", string.Empty)))
                throw new Exception(string.Empty);
        }

        private void InsertManufacturer(string manufacturer)
        {
            if (!qbaseTempFile.setStr((short)1503, manufacturer))
                throw new Exception(string.Empty);
        }

        /// <summary>
        /// The first id always goes to 1549. The second goes to 1525 only when it is not empty, so
        /// pumps, which pass a single id, get no 1525.
        /// </summary>
        private void InsertGeometryModelId(string modelId2013, string modelId = "")
        {
            if (!qbaseTempFile.setStr((short) 1549,  modelId2013))
                throw new Exception(string.Empty);
            if (string.IsNullOrEmpty(modelId))
                return;
            if (!qbaseTempFile.setStr((short)1525, modelId))
                throw new Exception(string.Empty);

        }

        private void InsertProductCodes(List<ProductCode> productCodeList)
        {
            // An "ALL" product code is mandatory. Areas that map to id 0 are skipped, and a failed
            // write for any other area throws.
            if (productCodeList == null || productCodeList.Count == 0 || !productCodeList.Exists(pCode => pCode.Area == "ALL"))
                throw new Exception(string.Empty);
            foreach (var vProductCode in productCodeList)
            {
                // An area maps to "ProductCode" plus its upper-cased code, so "gbr" gives
                // ProductCodeGBR.
                short propertyIdNum = MagiQpdProductCodeId(vProductCode.Area);
                if (propertyIdNum != 0 && !qbaseTempFile.setStr(propertyIdNum, vProductCode.Value))
                {
                    throw new Exception();
                }
            }
        }

        /// <summary>
        /// Unlike ReadWebLinks and ReadDescriptions, an empty result comes back as an empty list,
        /// not null.
        /// </summary>
        private List<ProductCode> ReadProductCodes(List<string> productCodeAreaList)
        {
            var productCodes = new List<ProductCode>();
            foreach (var vProductCodeArea in productCodeAreaList)
            {
                short propertyIdNum = MagiQpdProductCodeId(vProductCodeArea);
                string attrValue = GetDbStringAttributeSilent(qbaseSourceFile, propertyIdNum);
                if (attrValue != string.Empty)
                {
                    productCodes.Add(new ProductCode {Area = vProductCodeArea, Value = attrValue});
                }
            }
            return productCodes;
        }

        private List<MarketAreaWebLink> ReadWebLinks(List<string> webLinkAreaList)
        {
            var webLinkList = new List<MarketAreaWebLink>();
            foreach (var vWebLinkArea in webLinkAreaList)
            {
                short propertyIdNum = MagiQpdWebLinkId(vWebLinkArea);
                string attrValue = GetDbStringAttributeSilent(qbaseSourceFile, propertyIdNum);
                if (attrValue != string.Empty)
                {
                    webLinkList.Add(new MarketAreaWebLink { MarketArea = vWebLinkArea, WebLink = attrValue });
                }
            }
            // An empty result is returned as null rather than an empty list, and descriptions work
            // the same way.
            return webLinkList.Count == 0 ? null : webLinkList;
                
        }

        private List<ProductDescription> ReadDescriptions(List<string> languageList)
        {
            var descriptionList = new List<ProductDescription>();
            foreach (var language in languageList)
            {
                short descrId = MagiQpdLanguageDescriptionId(language);
                string attrValue = GetDbStringAttributeSilent(qbaseSourceFile, descrId);
                if (attrValue != string.Empty)
                {
                    descriptionList.Add(new ProductDescription {Description = attrValue, Language = language});
                }
            }
            return descriptionList.Count == 0 ? null : descriptionList;
        }

        /// <summary>
        /// Gets the model bytes from a file under QmdPath, from a base64 string or from a given
        /// array, and stores them as the attachment of a new model record. It returns the bytes it
        /// used.
        /// </summary>
        private byte[] CreateQModelRecord(ModelSource modelSource, string modelId, string modelBase64 = "", byte[] modelData = null)
        {
            byte[] byteArray = null;
            switch (modelSource)
            {
                case ModelSource.LocalDll:
                    byteArray = GetModelFromFile(modelId);
                    break;
                case ModelSource.Base64String:
                    // Invalid base64 throws FormatException. An empty string decodes to an empty
                    // array, which still creates a record with an empty attachment.
                    byteArray = Convert.FromBase64String(modelBase64);
                    break;
                case ModelSource.ByteArray:
                    byteArray = modelData;
                    break;
            }
            // With no model bytes (an unknown source or null data), no model record is created and
            // null is returned.
            if (byteArray != null)
            {
                using (MemoryStream stream = new MemoryStream(byteArray))
                {
                    CreateRecord(ref qbaseTempFile, 4476241u, modelId);
                    SetAttachment(stream);
                    SaveRecord(ref qbaseTempFile);
                }
            }
            return byteArray;
        }

        private byte[] GetModelFromFile(string modelId)
        {
            byte[] byteArray;
            // The path is QmdPath, then the id, then .qmd. For id M1 that is QmdPath followed by
            // "M1.qmd", and a missing file throws.
            using (FileStream stream = new FileStream(QmdPath + modelId + ".qmd", FileMode.Open, FileAccess.Read))
            {
                byteArray = new byte[stream.Length];
                // A single Read call. The whole file is expected to be returned in one read, and
                // files over int range cannot be handled.
                stream.Read(byteArray, 0, (int)stream.Length);
            }
            return byteArray;
        }

        /// <summary>
        /// Resolves the class name first. An unknown name throws the same empty-message exception
        /// as a rejected createRec.
        /// </summary>
        private void CreateRecord(ref Qbase.CQbaseFile targetFile, string className, string recId)
        {
            uint classId = MagiQpdClassId(className);
            if (classId != 0)
            {
                if (!targetFile.createRec(classId, recId))
                {
                    throw new Exception(string.Empty);
                }
            }
            else
            {
                throw new Exception(string.Empty);
            }
        }

        /// <summary>
        /// Overload for callers that already hold a class id, such as CreateQModelRecord for model
        /// records.
        /// </summary>
        private void CreateRecord(ref Qbase.CQbaseFile targetFile, uint classId, string recId)
        {
            if (!targetFile.createRec(classId, recId))
            {
                throw new Exception(string.Empty);
            }
        }

        /// <summary>
        /// Attaches the stream to the current record of the temporary database only.
        /// </summary>
        private void SetAttachment(MemoryStream ms)
        {
            if (!qbaseTempFile.setAttachment(ms))
            {
                throw new Exception();
            }
        }

        /// <summary>
        /// Commits the current record of the given handle. Every create, copy and modify path in
        /// this class ends with it.
        /// </summary>
        private void SaveRecord(ref Qbase.CQbaseFile qbaseFile)
        {
            if (!qbaseFile.saveRec())
            {
                throw new Exception(string.Empty);
            }
        }

        /// <summary>
        /// The copy paths release read locks taken here with UnlockDatabase inside finally blocks.
        /// </summary>
        private void LockDatabaseForRead(ref Qbase.CQbaseFile qbaseFile)
        {
            if (!qbaseFile.lockForRead())
            {
                throw new Exception();
            }
        }

        private void LockDatabaseForUpdate(ref Qbase.CQbaseFile qbaseFile)
        {
            if (!qbaseFile.lockForUpdate())
            {
                throw new Exception();
            }
        }

        private void UnlockDatabase(ref Qbase.CQbaseFile qbaseFile)
        {
            if (!qbaseFile.endLock())
            {
                throw new Exception(string.Empty);
            }
        }

        /// <summary>
        /// Copies the current source record into the target through an intermediate CQbRecord, then
        /// saves the target. No fetch happens on the source, so the record stays current and
        /// CopyAttachment can read its attachment afterwards.
        /// </summary>
        private void CopyRecord(ref Qbase.CQbaseFile source, ref Qbase.CQbaseFile target)
        {
            Qbase.CQbRecord sourceRec = null;
            if (!source.copyRecTo(ref sourceRec))
            {
                throw new Exception(string.Empty);
            }
            if (!target.copyRecFrom(sourceRec))
            {
                throw new Exception(string.Empty);
            }
            // The intermediate record is reset once it has been copied into the target.
            sourceRec.reset();
            SaveRecord(ref target);
        }

        /// <summary>
        /// Renames the current record and saves it. The callers then delete the record still stored
        /// under the old id.
        /// </summary>
        private void ChangeRecordId(ref Qbase.CQbaseFile file, string newId)
        {
            if (!file.setObjId(newId)) throw new Exception("Database record ID change failed");
            SaveRecord(ref file);
        }

        /// <summary>
        /// Deletes the record by class and id, then saves the current record of the same handle.
        /// </summary>
        private void DeleteRecord(ref Qbase.CQbaseFile file, uint classId, string id)
        {
            if(!file.deleteRec(classId,id)) throw new Exception("Database record delete failed");
            SaveRecord(ref file);
        }

        private void FetchQmodelRecord(ref Qbase.CQbaseFile source, string qmodelId)
        {
            if (!source.fetchEqualRec(4476241u, qmodelId))
            {
                throw new Exception("Model not found.");
            }
        }

        private MemoryStream CopyAttachment(ref Qbase.CQbaseFile source, ref Qbase.CQbaseFile target)
        {
            MemoryStream attachment = null;
            // An empty attachment is not copied, but the target record is still saved. The
            // returned stream may be null or empty.
            if (source.getAttachment(ref attachment) && attachment.Length > 0 && !target.setAttachment(attachment))
            {
                throw new Exception(string.Empty);
            }
            SaveRecord(ref target);
            return attachment;
        }

        /// <summary>
        /// Uses exact id fetches, unlike the family lookup by product code. CopyRecord saves each
        /// variant in the target.
        /// </summary>
        private void CopyVariantRecords(ref Qbase.CQbaseFile source, ref Qbase.CQbaseFile target, uint qpdClass, string[] sizeList)
        {
            foreach (string vVariant in sizeList)
            {
                FetchDatabaseRecordWithID(ref source, vVariant, qpdClass);
                CopyRecord(ref source, ref target);
            }
        }

        private void FetchDatabaseRecord(ref Qbase.CQbaseFile source, List<string> searchCriteria, uint magiqpdClass)
        {
            const string noProduct = "Product not found.";
            // The first attempt matches the product code (1562) and, if a second criterion is
            // given, filters 1150 using that string as the operator. The fallback drops the 1150
            // filter, matches 1505, and finally tries the value as a record id.
            source.resetFilters();
            if (!source.setFilter((short) 1562, "=", searchCriteria[0]))
                throw new Exception(noProduct);
            // An empty second element still applies the 1150 filter with an empty operator.
            if (searchCriteria.Count > 1 &&
                !source.setFilter((short)1150, searchCriteria[1], string.Empty))
                throw new Exception(noProduct);
            if (!source.fetchFirstMember(magiqpdClass))
            {
                source.resetFilters();
                if (!source.setFilter((short) 1505, "=", searchCriteria[0]))
                    throw new Exception(noProduct);
                // Example for the criterion "ABC": first 1562 = ABC with the 1150 filter, then
                // 1505 = ABC, then a fetch of the record whose id is ABC. Only when all three fail
                // does it throw.
                if (!source.fetchFirstMember(magiqpdClass) && !source.fetchEqualRec(magiqpdClass, searchCriteria[0]))
                    throw new Exception(noProduct);
            }
        }

        private bool FetchDatabaseRecord(ref Qbase.CQbaseFile source, Dictionary<short, string> searchCriterias, uint magiqpdClass)
        {
            const string noProduct = "Product not found.";
            source.resetFilters();
            foreach (var vCriteria in searchCriterias)
            {
                if (!source.setFilter(vCriteria.Key, "=", vCriteria.Value))
                    throw new Exception(noProduct);
            }
            // Unlike the list overload, a miss returns false instead of throwing.
            if (source.fetchFirstMember(magiqpdClass))
            {
                return true;
            }
            return false;

        }

        /// <summary>
        /// Exact fetch by record id. A miss throws "Product not found."
        /// </summary>
        private void FetchDatabaseRecordWithID(ref Qbase.CQbaseFile source, string searchCriteria, uint magiqpdClass)
        {
            if (!source.fetchEqualRec(magiqpdClass, searchCriteria))
            {
                throw new Exception("Product not found.");    
            }
        }

        /// <summary>
        /// Used for required attributes. The thrown message is empty, and the public callers
        /// replace it with their own.
        /// </summary>
        private string GetDbStringAttribute(Qbase.CQbaseFile database, short attributeId)
        {
            string attribute = string.Empty;
            if (!database.getStr(attributeId, ref attribute))
                throw new Exception(string.Empty);
            return attribute;
        }

        /// <summary>
        /// A missing attribute and a stored empty string both give an empty string, so callers
        /// cannot tell them apart.
        /// </summary>
        private string GetDbStringAttributeSilent(Qbase.CQbaseFile database, short attributeId)
        {
            string attribute = string.Empty;
            if (!database.getStr(attributeId, ref attribute))
                return string.Empty;
            return attribute;
        }

        private void SetDbStringAttribute(Qbase.CQbaseFile database, short attributeId, string attributeValue)
        {
            if (!database.setStr(attributeId, attributeValue))
                throw new Exception(string.Empty);
        }

        private void SetDbStringArrayAttribute(Qbase.CQbaseFile database, short attributeId, string[] array)
        {
            if (!database.setStrArray(attributeId, array))
                throw new Exception(string.Empty);
        }

        private void SetDbShortAttribute(Qbase.CQbaseFile database, short attributeId, short attributeValue)
        {
            if (!database.setShort(attributeId, attributeValue))
                throw new Exception(string.Empty);
        }

        /// <summary>
        /// Used where sizing mode 1150 is required, as in CopyExtractDeviceRecord and
        /// CopySupplyDeviceRecords.
        /// </summary>
        private short GetDbShortAttribute(Qbase.CQbaseFile database, short attributeId)
        {
            short attribute = 0;
            if (!database.getShort(attributeId, ref attribute))
                throw new Exception(string.Empty);
            return attribute;
        }

        /// <summary>
        /// Returns -1 rather than 0 for a missing value, so a stored 0 stays distinct.
        /// </summary>
        private short GetDbShortAttributeSilent(Qbase.CQbaseFile database, short attributeId)
        {
            short attribute = 0;
            if (!database.getShort(attributeId, ref attribute))
                return -1;
            return attribute;
        }

        /// <summary>
        /// Optional data: null writes nothing. Otherwise one struct goes to 1694 and a rejected
        /// write throws.
        /// </summary>
        private void InsertElectConnDimData(ElectConnDimData electData)
        {
            if (electData == null)
            {
                return;
            }

            CqpdElectConnDimData dimData = new CqpdElectConnDimData
            {
                connId = electData.ConnId, cosPhi = electData.CosPhi, current = electData.Current,
                phases = electData.Phases, power = electData.Power, voltage = electData.Voltage
            };
                      
            if (!qbaseTempFile.setStruct((short)1694, dimData))
                throw new Exception(string.Empty);
        }

        /// <summary>
        /// Copies the stored 1604 array into a list in stored order, and that order drives the
        /// variant reads.
        /// </summary>
        private List<string> GetSizeListVariantIDs()
        {
            string[] sizeList = null;
            List<string> variants = new List<string>();
            if (!qbaseSourceFile.getStrArray((short)1604, ref sizeList))
                throw new Exception("Family variant list not found.");
            foreach(string item in sizeList)
            {
                variants.Add(item);
            }
            return variants;
        }

        private DBCommon ReadCommonAttributes(DBCommon product, string id, string className,
            bool isVariant = false)
        {
            // Reads from whatever source record is current, so callers fetch the product or
            // variant first.
            product.ID = id;
            if (!isVariant)
            {
                product.Class = className;
            }
            // Only the areas and languages listed here are read. Values that are empty or missing
            // are left out.
            product.ProductCodes = ReadProductCodes(new List<string> { "ALL", "FIN", "SWE", "NOR", "DNK", "GBR" });
            product.Descriptions = ReadDescriptions(new List<string> { "FIN", "SWE", "NOR", "DNK", "GBR", "DEU" , "POL", "CZE", "ITA", "RUS", "ESP", "FRA" });
            product.Manufacturer = GetDbStringAttributeSilent(qbaseSourceFile, 1503);
            product.MarketAreas = GetDbStringAttributeSilent(qbaseSourceFile, 1512);
            product.WebLinks = ReadWebLinks(new List<string> { "ALL", "FIN", "SWE", "NOR", "DNK", "GBR"});
            return product;
        }

        /// <summary>
        /// Pump counterpart of CreateAirDeviceRecords. The bytes returned by CreateQModelRecord are
        /// not stored back on the pump, unlike for air devices and beams.
        /// </summary>
        public void CreatePumpRecords(Pump pump)
        {
            try
            {
                if (pump == null)
                {
                    throw new Exception();
                }
                CreatePumpFamilyRecord(pump);
                CreatePumpVariantRecords(pump);
                CreateQModelRecord(pump.GetModelSource(), pump.GeometryModelID, string.Empty, pump.QModel);

                pump.QpdMemoryStream = CreateFamilyStreamFromDatabase(pump.QpdTempFileName, pump.Class, pump.ID);
            }
            catch
            {
                throw new Exception("Database handling error.");
            }
        }

        /// <summary>
        /// Writes product codes, manufacturer, market areas, links, descriptions, size list, model
        /// id and sizing mode 2 in that order. The first rejected required write aborts the pump.
        /// </summary>
        private void CreatePumpFamilyRecord(Pump pump)
        {
            CreateRecord(ref qbaseTempFile, pump.Class, pump.ID);
            InsertProductCodes(pump.ProductCodes);
            InsertManufacturer(pump.Manufacturer);
            InsertMarketAreas(pump.MarketAreas);
            InsertWebLinks(pump.WebLinks);
            InsertDescriptions(pump.Descriptions);
            InsertVariantIDsToSizeList(pump.GetDatabaseVariantIdList());
            InsertGeometryModelId(pump.GeometryModelID);
            InsertSizingMode(2);
            SaveRecord(ref qbaseTempFile);
        }

        /// <summary>
        /// Unlike air device variants, pump variants get no 1509 family id. Diagram data and at
        /// least one non-empty RPM curve are required, and range curves are optional.
        /// </summary>
        private void CreatePumpVariantRecords(Pump pump)
        {
            foreach (var variant in pump.Variants)
            {
                CreateRecord(ref qbaseTempFile, pump.Class, variant.ID);
                InsertDiagramData(variant.PumpDiagram);
                InsertProductCodes(variant.ProductCodes);
                InsertWebLinks(variant.WebLinks);
                InsertGeometryModelParameters(variant.GeometryModelParams);
                InsertPumpRpmCurves(variant.PumpRpmCurves);
                InsertPumpOperationRangeCurves(variant.PumpRangeCurves);
                SaveRecord(ref qbaseTempFile);
            }
        }

        private void InsertDiagramData(HeatingCoolingDimData diagramData)
        {
            // Pumps require diagram data, unlike climate beams where missing dimension data is
            // skipped.
            if (diagramData == null)
                throw new Exception();
            CHnDeviceDimData[] deviceDimDatas =
            {
                new CHnDeviceDimData
                {
                    // Pressures are taken in kPa here, while the beam writers use Pa.
                    DN = diagramData.Dn,
                    Func = diagramData.Function,
                    DpMin = diagramData.DpMinKpa,
                    DpMax = diagramData.DpMaxKpa,
                    QvMin = diagramData.FlowMinLs,
                    QvMax = diagramData.FlowMaxLs
                }
            };
            if (!qbaseTempFile.setStructArray((short) 1649, deviceDimDatas))
                throw new Exception();
        }

        private void InsertPumpRpmCurves(List<RpmCurve> rpmCurves)
        {
            // Every RPM curve must contain at least one point, otherwise the whole pump fails.
            if (rpmCurves == null || rpmCurves.Count == 0 || rpmCurves.Any(rpmCurve => rpmCurve.RpmCurvePoints.Count == 0))
                throw new Exception(string.Empty);
            // RPM curves are flattened into one array, and each point carries its curve's rpm. For
            // example, two curves of three points give six entries.
            var curves = new CQvDpPointsPump[rpmCurves.Sum((rpmCurve => rpmCurve.RpmCurvePoints.Count))];
            var i = 0;
            foreach (var rpmCurve in rpmCurves)
            {
                foreach (var rpmCurvePoint in rpmCurve.RpmCurvePoints)
                {
                    // Each point becomes one float entry. For example, curve rpm 1450 with point
                    // flow 2.5 and dp 40 gives Rpm 1450, Qv 2.5 and dP 40.
                    curves[i++] = new CQvDpPointsPump {Rpm = (float)rpmCurve.Rpm, Qv = (float)rpmCurvePoint.FlowLs, dP = (float)rpmCurvePoint.DpKpa};
                }
            }
            if (!qbaseTempFile.setStructArray((short) 1708, curves))
                throw new Exception(string.Empty);
        }

        private void InsertPumpOperationRangeCurves(List<RangeCurve> rangeCurves)
        {
            // Range curves are written only when exactly two are given; any other count is skipped
            // silently.
            if (rangeCurves == null || rangeCurves.Count != 2)
                return;
            var curves = new CaDpCurves[2];
            var i = 0;
            foreach (var rangeCurve in rangeCurves)
            {
                // Side is cast to float into the adjustment field a, so the two range curves share
                // the 1652 layout of adjustable pressure curves, in list order.
                curves[i++] = new CaDpCurves {a = (float)rangeCurve.Side, Dp = (float)rangeCurve.DpKpa, Qv = (float)rangeCurve.FlowLs};
            }
            if(!qbaseTempFile.setStructArray((short)1652, curves))
                throw new Exception(string.Empty);
        }
        #endregion //Database_Implementation_Functions

        #region Deprecated_code

        #region Shunt
        /// <summary>
        /// Writes one shunt record, its four pipe connections and its model record into the
        /// temporary database. Every failure becomes error (7). The shunt record is saved before
        /// the model record is created.
        /// </summary>
        public void CreateShuntRecords(Shunt shunt)
        {
            bool success = true;
            try
            {
                // The record id and product code are both limited to 30 characters.
                CreateRecord(ref qbaseTempFile, "hShuntStationType", shunt.LengthLimitedProductID(30));
                // The non-short-circuit & runs every setter even after one fails, and any single
                // failure still throws.
                if (!(  //set attributes
                        success                                 &

                        qbaseTempFile.setStr((short)9552, shunt.DescriptionGBR)
                    &   qbaseTempFile.setStr((short)9551, shunt.DescriptionSWE)
                    &   qbaseTempFile.setStr((short)1503, shunt.Manufacturer)
                    &   qbaseTempFile.setStr((short)1562, shunt.LengthLimitedProductCode(30))
                    &   qbaseTempFile.setStr((short)1549, shunt.GeometryModelID)
                    &   qbaseTempFile.setStr((short)1507, shunt.QModelParams)
                    &   qbaseTempFile.setStr((short)1512, shunt.MarketArea)
                    &   qbaseTempFile.setStr((short)1587, shunt.ProductURL)
                    &   qbaseTempFile.setShort((short)1150, shunt.SizingMode)
                    &   qbaseTempFile.setShort((short)1153, shunt.CValve.Position)
                    ))
                {
                    throw new Exception();
                }

                //set pipe connection attribute
                System.Collections.Generic.Dictionary<string, string> qModelParamsDict = shunt.CreateQModelParamsDictionary(); 
                string dnText1;
                string dnText2;
                string dnText3;
                string dnText4;
                // All four connections share one diameter when "D" is given. Otherwise "D1" to
                // "D4" must all be present and parse, or the whole record fails.
                CqpdPipeConnectionInfo[] connInfoArray = new CqpdPipeConnectionInfo[4];

                // Example: "D=25" gives four connections of dn 25. Without D, the values of D1 to
                // D4 go to connections 301 to 304 one by one.
                if(qModelParamsDict.TryGetValue("D", out dnText1))
                {
                    float dn;
                    if(float.TryParse(dnText1, out dn))
                    {
                        connInfoArray[0] = new CqpdPipeConnectionInfo { connId = 301, dn = dn, functionId = (int)PipeConnFunctID.primSupply, subItemId=101 };
                        connInfoArray[1] = new CqpdPipeConnectionInfo { connId = 302, dn = dn, functionId = (int)PipeConnFunctID.primReturn, subItemId = 101 };
                        connInfoArray[2] = new CqpdPipeConnectionInfo { connId = 303, dn = dn, functionId = (int)PipeConnFunctID.secSupply, subItemId = 201 };
                        connInfoArray[3] = new CqpdPipeConnectionInfo { connId = 304, dn = dn, functionId = (int)PipeConnFunctID.secReturn, subItemId = 201 };
                    }
                    else
                    {
                        throw new System.Exception();
                    }
                }
                else if(qModelParamsDict.TryGetValue("D1", out dnText1) && qModelParamsDict.TryGetValue("D2", out dnText2) &&
                        qModelParamsDict.TryGetValue("D3", out dnText3) && qModelParamsDict.TryGetValue("D4", out dnText4))
                {
                    float dn1;
                    float dn2;
                    float dn3;
                    float dn4;
                    if(float.TryParse(dnText1, out dn1) && float.TryParse(dnText2, out dn2) && float.TryParse(dnText3, out dn3) && float.TryParse(dnText4, out dn4))
                    {
                        connInfoArray[0] = new CqpdPipeConnectionInfo { connId = 301, dn = dn1, functionId = (int)PipeConnFunctID.primSupply, subItemId = 101 };
                        connInfoArray[1] = new CqpdPipeConnectionInfo { connId = 302, dn = dn2, functionId = (int)PipeConnFunctID.primReturn, subItemId = 101 };
                        connInfoArray[2] = new CqpdPipeConnectionInfo { connId = 303, dn = dn3, functionId = (int)PipeConnFunctID.secSupply, subItemId = 201 };
                        connInfoArray[3] = new CqpdPipeConnectionInfo { connId = 304, dn = dn4, functionId = (int)PipeConnFunctID.secReturn, subItemId = 201 };
                    }
                    else
                    {
                        throw new System.Exception();
                    }
                }
                else
                {
                    throw new System.Exception();
                }


                // The four connections are stored as one struct array at 1695, in the order 301 to
                // 304.
                if (!qbaseTempFile.setStructArray((short)1695, connInfoArray))
                    throw new Exception();
 
                SaveRecord(ref qbaseTempFile);

                //create QModel database record and attachment
                shunt.QModel = CreateQModelRecord(shunt.GetModelSource(), shunt.GeometryModelID);
            }
            catch (System.Exception)
            {
                throw new Exception("Database handling error (7).");
            }
        }
        /// <summary>
        /// Fills the shunt's stream from the shunt's own temporary file name, and only when it has
        /// no stream yet.
        /// </summary>
        public void GetDatabaseStream(ref Shunt shunt)
        {
            if (shunt.QpdMemoryStream == null)
            {
                shunt.QpdMemoryStream = GetDatabaseStream(shunt.QpdTempFileName);
            }
        }

        #endregion //Shunt

        #endregion //Deprecated_code




        #region Data_access_functions

        /// <summary>
        /// An unknown class name makes GetId fail, either with a missing field or a null
        /// dereference. That is caught and returned as 0, which callers treat as "no class".
        /// </summary>
        public static uint MagiQpdClassId(string className)
        {
            try
            {
                // The class name must exactly match a public static field of MagiQpd.cid, such as
                // "CoolingBeamType" as used elsewhere in this class.
                return (uint)GetId<MagiQpd.cid>(className);
            }
            catch (Exception)
            {
                return 0;
            }
        }

        public static short MagiQpdLanguageDescriptionId(string language)
        {
            try
            {
                // A null language throws at ToUpper and, like an unknown code, returns 0.
                return (short)GetId<MagiQpd.aid>("Description" + language.ToUpper());
            }
            catch (Exception)
            {
                return 0;
            }
        }

        public static short MagiQpdProductCodeId(string productCodeArea)
        {
            try
            {
                // Example: "fin" looks up the field ProductCodeFIN, and an unknown area returns 0.
                return (short)GetId<MagiQpd.aid>("ProductCode" + productCodeArea.ToUpper());
            }
            catch (Exception)
            {
                return 0;
            }
        }

        public static short MagiQpdWebLinkId(string marketArea)
        {
            try
            {
                // The "ALL" area maps to the base attribute name with no suffix.
                if (marketArea.ToUpper() == "ALL") marketArea = string.Empty;
                // Example: "swe" looks up qpdWeblinkSWE, while "all" looks up qpdWeblink.
                return (short)GetId<MagiQpd.aid>("qpdWeblink" + marketArea.ToUpper());
            }
            catch (Exception)
            {
                return 0;
            }
        }

        /// <summary>
        /// Translates a class name to its MagiQpdSrv part class name through its MagiQpd class id.
        /// Ids not listed and unknown names give an empty string.
        /// </summary>
        public static string MagiQpdSrvClassName(string className)
        {
            try
            {
                switch ((uint)GetId<MagiQpd.cid>(className))
                {
                    case 4476737u:
                        return Enum.GetName(typeof (MagiQpdSrv.partClassId), MagiQpdSrv.partClassId.dOutdoorType);
                    case 5784897u:
                        return Enum.GetName(typeof(MagiQpdSrv.partClassId), MagiQpdSrv.partClassId.dExhaustType);
                    case 4474177u:
                        return Enum.GetName(typeof(MagiQpdSrv.partClassId), MagiQpdSrv.partClassId.dExtractType);
                    case 4477761u:
                        return Enum.GetName(typeof(MagiQpdSrv.partClassId), MagiQpdSrv.partClassId.dSupplyType);
                    case 4342595u:
                        return Enum.GetName(typeof(MagiQpdSrv.partClassId), MagiQpdSrv.partClassId.CoolingBeamType);
                    case 4474433u:
                        return Enum.GetName(typeof(MagiQpdSrv.partClassId), MagiQpdSrv.partClassId.dFlowDamperType);
                    case 4610113u:
                        return Enum.GetName(typeof(MagiQpdSrv.partClassId), MagiQpdSrv.partClassId.dFireDamperType);
                    case 5462081u:
                        return Enum.GetName(typeof(MagiQpdSrv.partClassId), MagiQpdSrv.partClassId.dSilencerType);
                    case 5591112u:
                        return Enum.GetName(typeof(MagiQpdSrv.partClassId), MagiQpdSrv.partClassId.dPumpType);
                    case 5591880u:
                        return Enum.GetName(typeof(MagiQpdSrv.partClassId), MagiQpdSrv.partClassId.hWeldedPlateClassType);
                    default:
                        return string.Empty;
                }
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Example: a class name whose id maps to dSupplyType returns the integer value of
        /// partClassId.dSupplyType.
        /// </summary>
        public static int MagiQpdSrvClassId(string className)
        {
            try
            {
                string partClassName = MagiQpdSrvClassName(className);
                // An empty or unknown name makes Enum.Parse throw, which returns 0.
                return (int)Enum.Parse(typeof(MagiQpdSrv.partClassId), partClassName);
            }
            catch (Exception)
            {
                return 0;
            }
        }

        /// <summary>
        /// Reverse direction for seven part classes only. The ids of dSilencerType, dPumpType and
        /// hWeldedPlateClassType, which the string overload can produce, give an empty string here.
        /// </summary>
        public static string MagiQpdSrvClassName(int classId)
        {
            switch (classId)
            {
                case (int) MagiQpdSrv.partClassId.dSupplyType: return "dSupplyType";
                case (int) MagiQpdSrv.partClassId.dExtractType: return "dExtractType";
                case (int) MagiQpdSrv.partClassId.dExhaustType: return "dExhaustType";
                case (int) MagiQpdSrv.partClassId.dOutdoorType: return "dOutdoorType";
                case (int) MagiQpdSrv.partClassId.CoolingBeamType: return "CoolingBeamType";
                case (int) MagiQpdSrv.partClassId.dFlowDamperType: return "dFlowDamperType";
                case (int) MagiQpdSrv.partClassId.dFireDamperType: return "dFireDamperType";
                default: return string.Empty;
            }
        }

        /// <summary>
        /// Returns the value of one name=value pair from a ';'-separated parameter string, or an
        /// empty string. An empty value, as for A in "A=;B=2", also gives an empty string.
        /// </summary>
        public static string GetQmodelParameterValue(string paramName, string qmodelParameters)
        {
            // Searching for ";name=" first stops a short name matching the tail of a longer one.
            // For example, looking up "B" in "AB=5;B=2" must not hit "AB=". Only the first
            // parameter has no leading separator, so the fallback matches "name=" only at the
            // start of the string.
            string nameTocheck = ";" + paramName + "=";
            int paramIndex = qmodelParameters.IndexOf(nameTocheck, StringComparison.Ordinal);
            if (paramIndex == -1)
            {
                nameTocheck = paramName + "=";
                paramIndex = qmodelParameters.StartsWith(nameTocheck, StringComparison.Ordinal) ? 0 : -1;
            }
            if (paramIndex != -1)
            {
                // Worked example: in "A=1;B=2", looking up "B" finds ";B=" at index 3. The value
                // starts after the '=' at index 5, and with no later ';' it runs to the end,
                // giving "2". Looking up "A" falls back to "A=" at index 0 and stops at the ';' at
                // index 3, giving "1".
                int valueStartIndex = qmodelParameters.IndexOf("=", paramIndex + 1, StringComparison.Ordinal);
                int valueEndIndex = qmodelParameters.IndexOf(";", paramIndex + 1, StringComparison.Ordinal);
                if (valueStartIndex >= 0 || valueEndIndex >= 0)
                {
                    if (valueEndIndex < 0)
                        valueEndIndex = qmodelParameters.Length;
                    return qmodelParameters.Substring(valueStartIndex + 1, valueEndIndex - (valueStartIndex + 1));
                }
            }
            return string.Empty;
        }
        #endregion //Data_access_functions

        /// <summary>
        /// Looks up a public static field of T by exact name. A missing name makes GetField return
        /// null, and GetValue then throws.
        /// </summary>
        private static object GetId<T>(string name)
        {
            return typeof (T).GetField(name).GetValue(null);
        }

        #endregion //Private_Member_Functions

        #endregion //Database_handling
    } // class QPDManager
} // namespace BelviLix.Plugins.QPD
