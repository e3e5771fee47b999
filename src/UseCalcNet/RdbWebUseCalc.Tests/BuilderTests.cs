/*
 * xUnit tests of Builder. The first test builds a small process definition step by step, then
 * checks that every queue, cache and parameter reference is linked from both sides, with the
 * worker or owner holding the same object the definition lists. The second test checks the fixed
 * file-loading process built by Builder.GetAlimUODaFile.
 */
using System.Linq;
using RDBCalc.Framework.Log;
using RDBCalc.Framework.Metadata;
using RdbWebUseCalc;
using Xunit;

namespace RdbWebUseCalc.Tests
{
    public class BuilderTests
    {
        [Fact]
        public void ComposedDefinitionJoinsEachReferenceAtBothEnds()
        {
            Builder b = new Builder();
            b.SetHeader("PROVA", "<Design />");
            b.SetProcess("Prova.Process", "Process.dll", "1.0.0.0");
            b.SetLog("Prova.LoggerFactory", "Logger.dll", "1.0.0.0");
            b.AddProcessParam("DBDati", "", true, false, typeof(string), ParamMappingUsageEnum.IN);
            b.AddWorker("Worker", null, "Prova.Worker", "Workers.dll", "1.0.0.0", false, true);
            b.AddQueue("QueueIn", 10, typeof(LogItem));
            b.AddQueue("QueueOut", 10, typeof(LogItem));
            b.AddQueueReference("Worker", "QueueIn", "In", QueueDirectionEnum.INPUT);
            b.AddQueueReference("Worker", "QueueOut", "Out", QueueDirectionEnum.OUTPUT);
            b.AddCache("Cache", "Caches.dll", "1.0.0.0", "Prova.Loader", CacheLoadModeEnum.AT_INIT, typeof(int), typeof(string));
            b.AddCacheReference("Worker", "Cache", "CacheAlias");
            b.SetCacheParamMapping("Cache", "DBDati", "dbCache");
            b.SetLogParamMapping("DBDati", "dbLog");
            b.SetWorkerParamMapping("Worker", "DBDati", "dbWorker");
            b.SetProcessParamMapping("DBDati", "dbProcess");
            ProcessDefinition def = b.GetDefinition();

            WorkerDefinition w = def.Workers["Worker"];
            Assert.Same(def.Queues["QueueIn"], w.InputQueue.QueueDefinition);
            Assert.Same(w.InputQueue, Assert.Single(def.Queues["QueueIn"].References));
            QueueDefinitionReference output = Assert.Single(w.OutputQueues);
            Assert.Same(def.Queues["QueueOut"], output.QueueDefinition);
            Assert.Same(output, Assert.Single(def.Queues["QueueOut"].References));
            CacheDefinitionReference cache = Assert.Single(w.Caches);
            Assert.Same(def.Caches["Cache"], cache.CacheDefinition);
            Assert.Same(cache, Assert.Single(def.Caches["Cache"].References));
            // The cache reference's attribute takes the value type given as the last argument of
            // AddCache.
            Assert.Equal(typeof(string), cache.Attribute.ValueType);

            ParamDefinition p = def.Params["DBDati"];
            // Mapping order follows the order of the Set...ParamMapping calls: cache, log, worker,
            // process; each owner is the object the mapping was set on, and for the log that
            // object is def.Log.
            Assert.Equal(new object[] { def.Caches["Cache"], def.Log, w, def }, p.References.Select(r => r.Owner));
            Assert.All(p.References, r => Assert.Same(p, r.ParamDefinition));
            Assert.Same(p.References[0], Assert.Single(def.Caches["Cache"].ParamMappings));
            Assert.Same(p.References[2], Assert.Single(w.ParamMappings));
            // The log mapping and the process mapping both land in the process definition's own
            // ParamMappings list, at positions 1 and 3 of the parameter's references.
            Assert.Equal(new[] { p.References[1], p.References[3] }, def.ParamMappings);
        }

        /// <summary>
        /// Both cases, with and without a trailing backslash, must give the same assembly paths, so
        /// the builder must join the folder without doubling the separator.
        /// </summary>
        [Theory]
        [InlineData(@"C:\Calc\Bin")]
        [InlineData(@"C:\Calc\Bin\")]
        public void AlimUODaFileTakesItsAssembliesFromTheBinFolderAndJoinsItsGraph(string path)
        {
            ProcessDefinition def = Builder.GetAlimUODaFile(path);

            Assert.Equal(@"C:\Calc\Bin\RDBCalcUOProcesses.dll", def.Assembly);
            Assert.Equal(@"C:\Calc\Bin\RDBCalcLogger.dll", def.Log.FactoryAssembly);
            Assert.Equal(@"C:\Calc\Bin\RDBCalcCaches.dll", def.Caches["CacheListaEseguiti"].LoaderAssembly);
            // Workers come out in insertion order: three from the UO workers assembly, then the
            // log worker from RDBCalcWorkers.dll.
            Assert.Equal(new[] { @"C:\Calc\Bin\RDBCalcUOWorkers.dll", @"C:\Calc\Bin\RDBCalcUOWorkers.dll", @"C:\Calc\Bin\RDBCalcUOWorkers.dll", @"C:\Calc\Bin\RDBCalcWorkers.dll" },
                def.Workers.Values.Select(w => w.Assembly));

            // A null InputQueue prints as empty, so the partitioner has no input queue and the log
            // worker no output queue.
            Assert.Equal(new[] {
                    "UOFilePartitioner reads  writes QueueLog,QueuePartitions",
                    "UOFileReader reads QueuePartitions writes QueueLog,QueueUpdateSet",
                    "UODbUpdater reads QueueUpdateSet writes QueueLog",
                    "WorkerLog reads QueueLog writes " },
                def.Workers.Values.Select(w => w.Name + " reads " + w.InputQueue?.Name + " writes " + string.Join(",", w.OutputQueues.Select(q => q.Name))));
            // QueueLog is written by the three UO workers and read by WorkerLog, giving four
            // references.
            Assert.Equal(4, def.Queues["QueueLog"].References.Count);
            Assert.Equal("CacheListaEseguiti", Assert.Single(def.Workers["UOFileReader"].Caches).Name);
            // The process maps its DBDati parameter twice, under the aliases DBDati and
            // DBSourceDati.
            Assert.Equal(new[] { "DBDati", "DBSourceDati" }, def.ParamMappings.Where(r => r.Owner == def && r.Name == "DBDati").Select(r => r.Alias));
        }
    }
}
