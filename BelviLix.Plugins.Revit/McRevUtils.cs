using Autodesk.Revit.DB;
using Welvidor.BelviLix.API.V3;
using Welvidor.RevitCommonUtils;
using System.IO;

namespace BelviLix.Plugins.Revit
{
    /// <summary>
    /// Utilities for fetching data from MagiRevClient
    /// </summary>
    public static class McRevUtils
    {
        /// <summary>
        /// Get datase as memorystream from BelviLix
        /// </summary>
        /// <param name="magiRevClient">MagiRevClient instance as object</param>
        /// <returns>Dataset as memory stream</returns>
        public static MemoryStream GetDatasetStream(object magiRevClient)
        {
            if(magiRevClient != null)
            {
                // A client that does not implement IApiAccess yields null, the same as a null
                // client.
                var apiAccess = magiRevClient as IApiAccess;
                if (apiAccess != null)
                {
                    MemoryStream qpdStream = null;
                    // Any status other than Success returns null, even if the call set the stream.
                    if (apiAccess.Api.ProjectManagement.GetDataset(ref qpdStream) == ApiStatusCode.Success)
                    {
                        return qpdStream;
                    }
                }
            }

            return null;
        }
    }
}
