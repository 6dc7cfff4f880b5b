/*
 * Validates XML text against XSD schemas, either a schema file chosen by ValidationClass or
 * schemas embedded as assembly resources. Each path builds an XmlSchemaSet, parses the XML into an
 * XDocument and validates it with ValidationEventHandler, which turns the first error into an
 * XmlSchemaValidationException. Each method catches every exception, copies its message into the
 * ref parameter and returns false, so callers get one error text, not a list.
 */
using static BelviLix.Plugins.Models.CustomerData;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml.Linq;
using System.Xml.Schema;

namespace BelviLix.Plugins.Schemas
{
    public class ProductXmlSchemaValidator
    {
        /// <summary>
        /// Maps each ValidationClass to a schema path relative to the assembly's folder; filled
        /// once in the constructor.
        /// </summary>
        private Dictionary<ValidationClass, string> schemaDictionary;

        /// <summary>
        /// Numbered from 1; the values only select a dictionary entry.
        /// </summary>
        public enum ValidationClass
        {
            AirDevice = 1,
            ClimateBeamDevice = 2,
        }

        public ProductXmlSchemaValidator()
        {
            this.InitializeSchemaDictionary();
        }

        /// <summary>
        /// Validate XML schema
        /// </summary>
        /// <param name="xml"></param>
        /// <param name="validationClass"></param>
        /// <param name="message">validation error message if validation fails</param>
        /// <returns></returns>
        public bool Validate(string xml, ValidationClass validationClass, ref string message)
        {
            // A validationClass missing from the dictionary skips validation, and the method
            // returns true.
            try
            {
                var schemaset = new XmlSchemaSet();

                // Read schema path
                if (this.schemaDictionary.ContainsKey(validationClass))
                {
                    var schemaName = this.schemaDictionary[validationClass];

                    // Schema files are resolved next to the executing assembly's file, so for
                    // AirDevice the path ends in XmlSchemas\AirDeviceSchema.xsd under that folder.
                    var pluginDir = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

                    var fullSchemaPath = System.IO.Path.Combine(pluginDir, schemaName);

                    schemaset.Add(string.Empty, fullSchemaPath);

                    XDocument doc = XDocument.Parse(xml);

                    // A validation error throws out of this call through the handler, so later
                    // errors in the same document are not reported.
                    doc.Validate(schemaset, ValidationEventHandler);
                }
            }
            catch (XmlSchemaValidationException ex)
            {
                message = ex.Message;
                return false;
            }
            catch (Exception ex)
            {
                message = ex.Message;
                return false;
            }

            return true;
        }

        public bool ValidateWithEmbeddedSchemas(string xml, List<string> schemas, ref string message)
        {
            try
            {
                var schemaset = new XmlSchemaSet();
                foreach (var schemaName in schemas)
                {
                    // The resource name is this class's namespace plus the given name, for example
                    // "BelviLix.Plugins.Schemas.AirDeviceSchema.xsd". Names with no matching
                    // resource are skipped silently.
                    using (Stream schemaStream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(GetType().Namespace + "." + schemaName))
                    {
                        if (schemaStream == null) continue;
                        XmlSchema schema = XmlSchema.Read(schemaStream, null);
                        schemaset.Add(schema);
                    }
                }

                // Throwing here reuses the catch below, so this text reaches message and the
                // method returns false.
                if (schemaset.Count == 0)
                {
                    throw new Exception("No embedded XML schemas found. Please use 'Embedded resource' as schema file build action.");
                }

                XDocument doc = XDocument.Parse(xml);
                doc.Validate(schemaset, ValidationEventHandler);

                return true;
            }
            catch (XmlSchemaValidationException ex)
            {
                message = ex.Message;
                return false;
            }
            catch (Exception ex)
            {
                message = ex.Message;
                return false;
            }
        }

        public bool ValidateWithEmbeddedSchemas(string xml, ref string message)
        {
            // Schema names come from CustomerSpecificData.SchemaNames; a null or empty list fails
            // without parsing the XML.
            var schemas = CustomerSpecificData.SchemaNames;
            if (schemas == null || schemas.Count == 0)
            {
                message = "XML schemas not defined.";
                return false;
            }

            return this.ValidateWithEmbeddedSchemas(xml, schemas, ref message);
        }

        /// <summary>
        /// Validation error handler
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ValidationEventHandler(object sender, ValidationEventArgs e)
        {
            // Only errors fail validation; warnings, such as an element no schema covers, pass.
            if(e.Severity == XmlSeverityType.Error)
            {
                throw new XmlSchemaValidationException(e.Message);
            }
        }

        /// <summary>
        /// Initialize schema dictionary
        /// </summary>
        private void InitializeSchemaDictionary()
        {
            // Both entries must match files deployed under XmlSchemas beside the assembly; a
            // missing file makes schemaset.Add throw, which Validate reports as false.
            this.schemaDictionary = new Dictionary<ValidationClass, string>();
            this.schemaDictionary.Add(ValidationClass.AirDevice, @"XmlSchemas\AirDeviceSchema.xsd");
            this.schemaDictionary.Add(ValidationClass.ClimateBeamDevice, @"XmlSchemas\ClimateBeamSchema.xsd");
        }
    }
}
