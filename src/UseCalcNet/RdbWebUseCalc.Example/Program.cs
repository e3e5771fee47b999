/*
 * Command-line runner that puts the services folder, the process name and the DomiCalc connection
 * string into a PropertyBag, then runs RdbUseCalc.CalcExecuteAlim on the input file with the Dati
 * connection string, writing diagnostics to standard output.
 */
using System;
using RDBClass;
using RDBLogger;
using RdbWebUseCalc;

namespace RdbWebUseCalc.Example
{
    /// <summary>Feeds a file into Calc as RdbWeb does.</summary>
    class Program
    {
        static int Main(string[] args)
        {
            if (args.Length != 5)
            {
                Console.Error.WriteLine("Uso: <FSServicesPath> <InputFile> <CalcAlimProcess> <DatiConnectionString> <DomiCalcConnectionString>");
                return 2;
            }
            PropertyBag pb = new PropertyBag();
            pb[pb.FSSERVICESPATH] = args[0];
            pb["CalcAlimProcess"] = args[2];
            pb["DomiCalcConnectionString"] = args[4];

            int rCode = new RdbUseCalc().CalcExecuteAlim(pb, args[1], args[3], new RDBDiaWriter(Console.Out));
            Console.WriteLine("CalcExecuteAlim returned " + rCode);
            // Exit code 2 means a wrong argument count, 1 any nonzero result from CalcExecuteAlim
            // (such as -1), and 0 success.
            return rCode == 0 ? 0 : 1;
        }
    }
}
