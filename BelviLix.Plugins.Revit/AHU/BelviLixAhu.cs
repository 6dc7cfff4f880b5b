using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Autodesk.Revit.DB;
using BelviLix.Plugins.Models.AHU;

namespace BelviLix.Plugins.Revit.AHU
{
    [DataContract]
    [KnownType("GetKnownTypes")]
    public class BelviLixAhu : BaseBelviLixAhu
    {
        public BelviLixAhu()
        {
        }

        public BelviLixAhu(PluginAhu source) : base(source)
        {
        }

        /// <summary>
        /// new hides the base method, so the serializer resolves each class's own known-type list
        /// through the attribute.
        /// </summary>
        public static new List<Type> GetKnownTypes()
        {
            List<Type> knownTypes = BaseBelviLixAhu.GetKnownTypes();
            knownTypes.Add(typeof(BelviLixAhu));

            return knownTypes;
        }

        /// <summary>
        /// True when every duct connector of the placed unit is connected.
        /// </summary>
        public bool IsConnectedToDucts()
        {
            return Instance.MEPModel.ConnectorManager.Connectors.Cast<Connector>().All(connector => connector.IsConnected);
        }

        /// <summary>
        /// True when the sizing tool has given the unit an air flow (AirFlowSupply_ls or
        /// AirFlowExtract_ls above 0).
        /// </summary>
        public bool IsCalculated()
        {
            return Properties.GetPropertyValue("AirFlowSupply_ls", 0.0) > 0 || Properties.GetPropertyValue("AirFlowExtract_ls", 0.0) > 0;
        }

        protected override string SerializeToXml()
        {
            return XmlSerializeUtils.SerializeObject(this, GetKnownTypes().ToArray());
        }
    }
}
