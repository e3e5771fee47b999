// Stand-in for the RDBClass assembly, with only what RdbWebUseCalc uses: the PropertyBag of named values.
using System.Collections.Generic;

namespace RDBClass
{
    public class PropertyBag : Dictionary<string, object>
    {
        /// <summary>The name under which the services folder is kept.</summary>
        public readonly string FSSERVICESPATH = "FSServicesPath";
    }
}
