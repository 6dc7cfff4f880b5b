using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace BelviLix.Plugins.Models.AHU
{
    /// <summary>
    /// Collection of ModelProperty
    /// </summary>
    public class ModelProperties : List<ModelProperty>
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public ModelProperties()
        {

        }

        /// <summary>
        /// Checksm if there is a certain ModelProperty
        /// </summary>
        /// <param name="id">id to be checked</param>
        /// <returns>true if property id is found</returns>
        public bool HasProperty(string id)
        {
            // Matching is by ordinal ID equality. The first property with the ID is used, and
            // later duplicates are never seen.
            return Exists(p => p.ID == id);
        }

        /// <summary>
        /// Gets value of the property
        /// </summary>
        /// <param name="id">id of the property</param>
        /// <returns>value of the property or string.Empty</returns>
        public ModelProperty GetProperty(string id)
        {
            return Find(p => p.ID == id);
        }

        /// <summary>
        /// Gets visibility of the property
        /// </summary>
        /// <param name="id">id of the property</param>
        /// <returns>true if property is visible, false otherwise or if property do not exist</returns>
        public bool GetVisibility(string id)
        {
            // A missing ID gives false, and the "true" test ignores case. A null Visibility on a
            // present property throws.
            bool visibility = Exists(p => p.ID == id);

            if (visibility)
                if(GetProperty(id).Visibility.ToLower() == "true")
                {
                    visibility = true;
                }
                else
                {
                    visibility = false;
                }

            return visibility;
        }

        /// <summary>
        /// Sets value of a property. Creates a new one property if it do not exist
        /// </summary>
        /// <typeparam name="T">type of the property</typeparam>
        /// <param name="id">id of the property</param>
        /// <param name="val">value of the property</param>
        public void SetPropertyValue<T>(string id, T val)
        {
            // Updates the first property with this ID, or adds a new one that is hidden ("false").
            // On an existing property only the value changes, and its description and unit stay as
            // they were.
            ModelProperty p = GetProperty(id);
            if (p == null)
            {
                p = new ModelProperty(id, string.Empty, string.Empty, string.Empty, "false");
                Add(p);
            }
            p.SetValue(val);
        }

        /// <summary>
        /// Sets value of a property. Creates a new one property if it do not exist
        /// </summary>
        /// <typeparam name="T">type of the property</typeparam>
        /// <param name="id">id of the property</param>
        /// <param name="val">value of the property</param>
        /// <param name="description">description of the property</param>
        /// <param name="unit">unit of the property</param>
        public void SetPropertyValue<T>(string id, T val, string description, string unit)
        {
            ModelProperty p = GetProperty(id);
            if (p == null)
            {
                // Description and unit are applied only when the property is created, and are
                // ignored if it already exists.
                p = new ModelProperty(id, description, string.Empty, unit, "false");
                Add(p);
            }
            p.SetValue(val);
        }

        /// <summary>
        /// Sets value of a property. Creates a new one property if it do not exist
        /// </summary>
        /// <typeparam name="T">type of the property</typeparam>
        /// <param name="id">id of the property</param>
        /// <param name="val">value of the property</param>
        /// <param name="description">description of the property</param>
        /// <param name="unit">unit of the property</param>
        public void SetPropertyValue<T>(string id, T val, string description, string unit, string visibility)
        {
            ModelProperty p = GetProperty(id);
            if (p == null)
            {
                // Visibility is applied only on creation, in the same way as description and unit.
                p = new ModelProperty(id, description, string.Empty, unit, visibility);
                Add(p);
            }
            p.SetValue(val);
        }

        

        /// <summary>
        /// Gets value of the property
        /// </summary>
        /// <typeparam name="T">type of the property</typeparam>
        /// <param name="id">id of the property</param>
        /// <returns>value of the property, otherwise default value</returns>
        public T GetPropertyValue<T>(string id)
        {
            ModelProperty p = GetProperty(id);
            if (p != null)
            {
                return p.GetValue<T>();
            }
            else
            {
                // The exception is built but never thrown, so a missing ID quietly gives
                // default(T): 0 for numbers, null for strings.
                ApplicationException exception = new ApplicationException($"GetPropertyValue: Property with id={id} do not exist");
            }
            return default(T);
        }

        /// <summary>
        /// Gets value of the property
        /// </summary>
        /// <typeparam name="T">type of the property</typeparam>
        /// <param name="id">id of the property</param>
        /// <param name="default_value">value to be returned in case of the property do not exist</param>
        /// <returns>value of the property, otherwise default value</returns>
        public T GetPropertyValue<T>(string id, T default_value)
        {
            ModelProperty p = GetProperty(id);
            if (p != null)
            {
                // The default is used only when the property is missing. A present property with a
                // value that cannot be converted still throws.
                return p.GetValue<T>();
            }
            return default_value;
        }
    }

    /// <summary>
    /// ModelProperty object contains some value to describe the AC properties, like nominal power or
    /// nominal value in general. ModelProperty is mainly used inside Dimensioning Softwares to create
    /// a model selection lists and model description table. It is not mandatory to use it.
    /// </summary>
    [DataContract]
    public class ModelProperty
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        public ModelProperty()
        {
            InitializeProperties();
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="id">Id of the property</param>
        /// <param name="description">Description of the property</param>
        /// <param name="value">Value of the property</param>
        /// <param name="unit">Unit of the value</param>
        public ModelProperty(string id, string description, string value, string unit, string visibility)
        {
            ID = id;
            Description = description;
            Value = value;
            Unit = unit;
            Visibility = visibility;
        }

        /// <summary>
        /// Sets the value using type converter
        /// </summary>
        /// <typeparam name="T">type of the property</typeparam>
        /// <param name="val">value of the property</param>
        public void SetValue<T>(T val)
        {
            // TypeConverter is used with the invariant culture so that values round-trip between
            // machines. 1.5 is always stored as "1.5", never as "1,5".
            TypeConverter converter = TypeDescriptor.GetConverter(typeof(T));
            if (converter != null)
            {
                Value = converter.ConvertToInvariantString(val);
            }
        }

        /// <summary>
        /// Gets the value as object type using type converter
        /// </summary>
        /// <typeparam name="T">Type of the property</typeparam>
        /// <returns>value of the property</returns>
        public T GetValue<T>()
        {
            return GetValue<T>(default(T));
        }

        /// <summary>
        /// Gets the value as object of type using type converter
        /// </summary>
        /// <typeparam name="T">Type of the property</typeparam>
        /// <param name="default_value">default value to be returned in case the type do not match</param>
        /// <returns>value of the property</returns>
        public T GetValue<T>(T default_value)
        {
            T res = default_value;
            TypeConverter converter = TypeDescriptor.GetConverter(typeof(T));
            if (converter != null)
            {
                // Parse failures throw instead of returning default_value. The default is returned
                // only when no converter exists. An empty Value also throws for numeric types.
                res = (T)converter.ConvertFromInvariantString(Value);
            }
            return res;
        }

        /// <summary>
        /// Id of the property
        /// </summary>
        [DataMember(Name = "id", IsRequired = false)]
        [XmlAttribute("id")]
        public string ID { get; set; }

        /// <summary>
        /// Description text or name of the property
        /// </summary>
        [DataMember(Name = "d", IsRequired = false)]
        [XmlAttribute("d")]
        public string Description { get; set; }

        /// <summary>
        /// Value of the property
        /// </summary>
        [DataMember(Name = "v", IsRequired = false)]
        [XmlAttribute("v")]
        public string Value { get; set; }

        /// <summary>
        /// Unit of the value
        /// </summary>
        [DataMember(Name = "u", IsRequired = false)]
        [XmlAttribute("u")]
        public string Unit { get; set; }

        /// <summary>
        /// Visibility of the property. Normal user NOT allowed to see this property if false.
        /// </summary>
        [DataMember(Name = "visibility", IsRequired = false)]
        [XmlAttribute("visibility")]
        public string Visibility { get; set; }

        /// <summary>
        /// Runs in place of the default constructor during DataContract deserialization, so fields
        /// missing from the payload stay empty and Visibility becomes "false".
        /// </summary>
        [OnDeserializing]
        private void OnDeserializingMethod(StreamingContext context)
        {
            InitializeProperties();
        }

        private void InitializeProperties()
        {
            ID = string.Empty;
            Description = string.Empty;
            Value = string.Empty;
            Unit = string.Empty;
            Visibility = "false";
        }
    }
}
