// Stand-in for the RDBConfigManager assembly. The real WOption reads the options of the configuration
// database; this one reads them from the PropertyBag it is made on, each under the name
// "<tipo>.<entita>.<opzione>.<chiave>", e.g. "SYSTEM.SYSTEM.RDBCALC.PATH".
using RDBClass;
using RDBConfigManager.Interfaces;

namespace RDBConfigManager.Interfaces
{
    public interface IWOption
    {
        string GetOption(string Tipo, string Entita, string Opzione, string Chiave, string Default);
    }
}

namespace RDBConfigManager.Class
{
    public class WOption : IWOption
    {
        public readonly string TIPO_SYSTEM = "SYSTEM";
        public readonly string ENTITA_SYSTEM = "SYSTEM";
        public readonly string OPTION_VARIAZIONI_BUDGET = "VARIAZIONI_BUDGET";

        PropertyBag pb;

        public WOption(PropertyBag pPb)
        {
            pb = pPb;
        }

        public string GetOption(string Tipo, string Entita, string Opzione, string Chiave, string Default)
        {
            object value;
            if (pb.TryGetValue(Tipo + "." + Entita + "." + Opzione + "." + Chiave, out value))
                return value.ToString();
            return Default;
        }
    }
}
