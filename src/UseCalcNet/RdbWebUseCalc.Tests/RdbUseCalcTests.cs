/*
 * xUnit tests of RdbUseCalc.CalcExecuteAlim against a temporary services folder. Each test fills a
 * bin folder with empty files named after the process assemblies, leaving one out where a failure
 * is wanted, then reads what the method wrote to a StringWriter log. Dispose removes the folder
 * after each test.
 */
using System;
using System.IO;
using RDBClass;
using RDBLogger;
using RdbWebUseCalc;
using Xunit;

namespace RdbWebUseCalc.Tests
{
    public class RdbUseCalcTests : IDisposable
    {
        static readonly string[] Assemblies = { "RDBCalcUOProcesses.dll", "RDBCalcLogger.dll", "RDBCalcCaches.dll", "RDBCalcUOWorkers.dll", "RDBCalcWorkers.dll" };

        /// <summary>
        /// Gives each test instance a new folder name, since xUnit creates one instance per test,
        /// so tests don't see each other's files.
        /// </summary>
        string services = Path.Combine(Path.GetTempPath(), "RdbUseCalcTests" + Guid.NewGuid().ToString("N"));
        StringWriter log = new StringWriter();

        public void Dispose()
        {
            if (Directory.Exists(services))
                Directory.Delete(services, true);
        }

        string MakeBin(string folder, string missing)
        {
            string bin = Path.Combine(services, folder);
            Directory.CreateDirectory(bin);
            foreach (string a in Assemblies)
                if (a != missing)
                    File.WriteAllText(Path.Combine(bin, a), "");
            return bin;
        }

        int CalcExecuteAlim(PropertyBag pb, RDBDiaWriter writer)
        {
            // Overwrites the services path and process keys on the caller's bag, so a test can
            // only add other keys, such as the RDBCALC path option.
            pb[pb.FSSERVICESPATH] = services;
            pb["CalcAlimProcess"] = "ALIM_PROVA";
            pb["DomiCalcConnectionString"] = "domi";
            return new RdbUseCalc().CalcExecuteAlim(pb, Path.Combine(services, "input.txt"), "dati", writer);
        }

        [Fact]
        public void ProcessCompletesReturnsZeroAndLogsNothing()
        {
            MakeBin("Bin", null);

            Assert.Equal(0, CalcExecuteAlim(new PropertyBag(), new RDBDiaWriter(log)));
            Assert.Equal("", log.ToString());
        }

        [Fact]
        public void MissingAssemblyReturnsMinusOneAndLogsOneError()
        {
            MakeBin("Bin", "RDBCalcCaches.dll");

            Assert.Equal(-1, CalcExecuteAlim(new PropertyBag(), new RDBDiaWriter(log)));
            string line = Assert.Single(log.ToString().Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries));
            Assert.StartsWith("ERROR ", line);
            Assert.Contains("Processo= ALIM_PROVA.", line);
            Assert.Contains(Path.Combine(services, "Bin", "RDBCalcCaches.dll"), line);
            // The message must end with a key of 32 uppercase hexadecimal characters.
            Assert.Matches("per la chiave: [0-9A-F]{32}$", line);
        }

        [Fact]
        public void BinFolderComesFromRdbCalcPathOption()
        {
            PropertyBag pb = new PropertyBag();
            pb["SYSTEM.SYSTEM.RDBCALC.PATH"] = MakeBin("Altrove", null);

            Assert.Equal(0, CalcExecuteAlim(pb, new RDBDiaWriter(log)));
        }

        [Fact]
        public void FailureWithoutLogWriterReturnsMinusOne()
        {
            // No bin folder is made here, so the run fails, and a null writer must not turn that
            // failure into an exception.
            Assert.Equal(-1, CalcExecuteAlim(new PropertyBag(), null));
        }
    }
}
