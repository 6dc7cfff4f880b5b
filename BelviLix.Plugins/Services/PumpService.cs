/*
 * Base for pump services: each virtual method returns an empty string or null until a subclass
 * overrides it, so callers must handle those defaults.
 */
using System.Collections.Generic;
using BelviLix.Plugins.Models.Pump;

namespace BelviLix.Plugins.Services
{
    public abstract class PumpService
    {
        public virtual string InsertPump(Pump pump)
        {
            return string.Empty;
        }

        public virtual PumpPipeworkData ReadPipeData(List<BelviLixProjectSystem> systems)
        {
            return null;
        }

        public virtual string PumpSelection(string userPrompt)
        {
            return string.Empty;
        }
    }
}
