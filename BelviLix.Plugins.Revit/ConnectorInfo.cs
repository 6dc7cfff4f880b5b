using Autodesk.Revit.DB;
using Welvidor.RevitCommonUtils;

namespace BelviLix.Plugins.Revit
{
    /// <summary>
    /// Static class for acquiring CConnectorInfo from the MEP symbol family
    /// </summary>
    public static class ConnectorInfo
    {
        /// <summary>
        /// Gives connector info data away
        /// </summary>
        /// <param name="connector">Connector to retreive datafrom</param>
        /// <returns>The connectordata, or null if data was not found</returns>
        public static CConnectorInfo Get(Connector connector)
        {
            // A connector owned by anything but a FamilyInstance (a pipe or duct) has no family
            // connector data.
            var data = connector.Owner is FamilyInstance familyInstance ? StaticUtils.familyConnectorData(familyInstance.Symbol.Family) : null;
            if (data != null)
            {
                foreach (CConnectorInfo connectionInfo in data.connectorInfoSet)
                {
                    // Connectors are matched by id against the family's stored connector info; the
                    // first match wins.
                    if (connectionInfo.id == connector.Id)
                    {
                        return connectionInfo;
                    }
                }
            }

            // Null means either the owner or its family has no connector data or none matches this
            // connector.
            return null;
        }
    }
}
