/*
 * Runs the UO file-load process for one input file: it resolves the binaries folder, builds the
 * definition through Builder.GetAlimUODaFile, fills every registered parameter, executes it with
 * Executor and reports failure through an optional log writer. Returns 0 when the status is
 * COMPLETED and -1 otherwise.
 */
using System;
using RDBCalc.Framework.Metadata;
using RDBCalc.Framework.Runtime;
using RDBCalc.Framework.Utils;
using RdbWebUseCalc;
using RDBCalc.Framework.Log;
using RDBCalc.Framework.Diagnostics;
using RDBClass;
using RDBConfigManager.Interfaces;
using RDBConfigManager.Class;
using RDBLogger;

namespace RdbWebUseCalc {
    public class RdbUseCalc {

        public Int32 CalcExecuteAlim(PropertyBag pPb, String inFile, String DatiConnectionString, RDBDiaWriter pLogWriter) {
            WOption Wop = new WOption(pPb);
            int rCode = 0;

            // Reads the PATH option, falling back to the FSSERVICESPATH folder plus Bin; the same
            // value is the builder's dll folder and the Pathexe and Calc_Pathexe parameters.
            String Pathexe = Wop.GetOption(Wop.TIPO_SYSTEM, Wop.ENTITA_SYSTEM, "RDBCALC", "PATH", pPb[pPb.FSSERVICESPATH].ToString().TrimEnd('\\') + "\\Bin");

            ProcessDefinition def = Builder.GetAlimUODaFile(Pathexe);
            ProcessParams pParams = new ProcessParams();
            pParams.Params = Executor.BuildParamSet(Executor.GetParamDefinitions(def));

            // A new GUID with its four hyphens removed and upper-cased gives a 32-character key,
            // used as IdExec and quoted in the error text.
            String e_IdFile = Guid.NewGuid().ToString().Replace("-", "").ToUpper();

            // All twenty parameters registered by the builder are set below.
            pParams.Params.SetParam("Processo", pPb["CalcAlimProcess"].ToString());
            pParams.Params.SetParam("IdExec", e_IdFile);
            pParams.Params.SetParam("IdFile", "");
            pParams.Params.SetParam("UODefsName", "DEF_REAUDV");
            pParams.Params.SetParam("Pathexe", Pathexe);
            pParams.Params.SetParam("Calc_Pathexe", Pathexe);
            pParams.Params.SetParam("Installazione", 0);
            pParams.Params.SetParam("DBDati", DatiConnectionString);
            pParams.Params.SetParam("TipoAgg", "M");
            pParams.Params.SetParam("DataMarter", false);
            pParams.Params.SetParam("FileInput", inFile);
            pParams.Params.SetParam("DBDomi", pPb["DomiCalcConnectionString"].ToString());
            pParams.Params.SetParam("ListBancaProvnPeriodi", "");
            pParams.Params.SetParam("PeriodiRifColonne", "");
            String v_TableNames = Wop.GetOption(Wop.TIPO_SYSTEM, Wop.ENTITA_SYSTEM, Wop.OPTION_VARIAZIONI_BUDGET, "UDVNAME", "REAUDV,REAUDV");
            pParams.Params.SetParam("TableNames", v_TableNames);
            pParams.Params.SetParam("TabCLD", "");
            pParams.Params.SetParam("PartitionRows", 75000);
            pParams.Params.SetParam("ForcedPartitions", 0);
            pParams.Params.SetParam("AttivaModelli", false);
            pParams.Params.SetParam("Feed_Riesegui", "S");

            // Sets the updater to one thread, the value AddWorker already gives every worker.
            def.Workers["UODbUpdater"].Threads = 1;
            // Replaces the empty trace-level array left by SetHeader with levels 0 through 5.
            def.TraceLevels = new int[] { 0, 1, 2, 3, 4, 5 }; 

            Executor e = new Executor();
            e.Execute(def, pParams);

            // Any status other than COMPLETED counts as failure; a return code other than ERROR,
            // FATAL or WARNING adds no type label, and the reason is taken from the first recorded
            // exception.
            if (e.Process.Status != ProcessStatusEnum.COMPLETED) {
                String l_AddMsg = "Alimentazione Calc terminata in modo anomalo. Errore di tipo:";
                if (e.Process.ReturnCode == ProcessReturnCodeEnum.ERROR)
                    l_AddMsg += " Error. ";
                else if (e.Process.ReturnCode == ProcessReturnCodeEnum.FATAL)
                    l_AddMsg += " Fatal. ";
                else if (e.Process.ReturnCode == ProcessReturnCodeEnum.WARNING)
                    l_AddMsg += " Warning. ";
                l_AddMsg += "Processo= " + pPb["CalcAlimProcess"].ToString() + ". ";
                l_AddMsg += "Motivo: " + e.Process.Diagnostics.Exceptions[0].Message;
                l_AddMsg += ". Verificare in tabella REAEX2 (Db Dati) il dettaglio elaborazione per la chiave: " + e_IdFile;
                // Without a writer the message is dropped, but -1 is still returned.
                if (pLogWriter!=null)
                    pLogWriter.WriteLog(new RDBDiaMessage(RDBMessageType.RDBMessageTypeEnum.ERROR, "RdbUseCalc in errore", 0, 1, l_AddMsg));
                rCode = -1;
            }
            return rCode;
        }
    }
}
