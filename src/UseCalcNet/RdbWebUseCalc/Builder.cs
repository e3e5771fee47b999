/*
 * Assembles a ProcessDefinition step by step: the header and process type come first, then
 * parameters, log, queues, caches and workers, each attached to the same def instance. Mapping and
 * reference calls then link a registered parameter, queue or cache to an owner by name. Four
 * private dictionaries keep, per name, the parameter types, queue item types and cache key/value
 * types given at registration, because the reference objects need them later as attributes. Since
 * every lookup is by name, a parameter, queue, cache, worker or the log must be added before any
 * call that refers to it. GetAlimUODaFile follows this order to wire a three-worker chain plus a
 * log worker, and GetDefinition hands back the result.
 */
using System;
using System.Collections.Generic;
using RDBCalc.Framework.Metadata;
using RDBCalc.Framework.Attributes;

namespace RdbWebUseCalc
{
    public class Builder
    {

        /// <summary>
        /// The one definition every Add and Set call mutates and every child object points back to
        /// through its Process or Owner property, so reusing a Builder keeps adding to the same
        /// process.
        /// </summary>
        ProcessDefinition def = new ProcessDefinition();

        /// <summary>
        /// Keyed by parameter name, filled by AddProcessParam and read by every mapping call, so a
        /// mapping for an unregistered name throws KeyNotFoundException and registering the same
        /// name twice throws ArgumentException.
        /// </summary>
        Dictionary<string, ParamMappingAttribute> paramMappingAttributes = new Dictionary<string, ParamMappingAttribute>();
        /// <summary>
        /// Item type of each queue, recorded by AddQueue and turned into the QueueAttribute of
        /// every reference AddQueueReference creates for that queue.
        /// </summary>
        Dictionary<string, Type> queueContainedTypes = new Dictionary<string, Type>();
        /// <summary>
        /// Key and value types per cache, stored by AddCache and combined into the CacheAttribute
        /// that AddCacheReference builds.
        /// </summary>
        Dictionary<string, Type> cacheKeyTypes = new Dictionary<string, Type>();
        Dictionary<string, Type> cacheValueTypes = new Dictionary<string, Type>();

        public ProcessDefinition GetDefinition()
        {
            // Returns the builder's own instance, so later builder calls keep changing the object
            // already handed out.
            return def;
        }

        public void SetHeader(string Name, string Design)
        {
            def.Name = Name;
            def.Design = Design;
            // Starts with no trace levels; callers can replace the array afterwards, as RdbUseCalc
            // does with levels 0 through 5.
            def.TraceLevels = new int[0];
        }

        public void SetProcess(string Type, string Assembly, string AssemblyVersion)
        {
            def.Type = Type;
            def.Assembly = Assembly;
            def.AssemblyVersion = AssemblyVersion;
        }

        /// <summary>
        /// Description may be null, as every call in GetAlimUODaFile passes; NeverCancel and
        /// CancelProcessOnException are copied unchanged.
        /// </summary>
        public void AddWorker(string Name, string Description, string Type, string Assembly, string AssemblyVersion, bool NeverCancel, bool CancelProcessOnException)
        {
            // Every worker starts with one thread; the count can only be changed on the definition
            // afterwards.
            WorkerDefinition w = new WorkerDefinition()
            {
                Name = Name,
                Description = Description,
                Type = Type,
                Assembly = Assembly,
                AssemblyVersion = AssemblyVersion,
                Threads = 1,
                NeverCancel = NeverCancel,
                CancelProcessOnException = CancelProcessOnException,
                Process = def
            };
            // The key is the worker Name, which later worker mapping, queue reference and cache
            // reference calls use to find it.
            def.Workers.Add(Name, w);
        }

        public void AddProcessParam(string Name, object DefaultValue, bool Visible, bool Optional, Type ParamType, ParamMappingUsageEnum Usage)
        {
            // The ParamDefinition holds only the default value and the visibility flags; ParamType
            // and Usage go solely into the attribute stored below.
            ParamDefinition p = new ParamDefinition()
            {
                Name = Name,
                DefaultValue = DefaultValue,
                Visible = Visible,
                Optional = Optional,
                Process = def
            };
            def.Params.Add(Name, p);

            // The attribute is built once here, with a null third argument, and shared by every
            // reference later created for this parameter.
            paramMappingAttributes.Add(Name, new ParamMappingAttribute(Name, ParamType, null, Usage));
        }

        public void SetProcessParamMapping(string Name, string Alias)
        {
            // Requires AddProcessParam for Name first; the reference is stored both on the process
            // and on the parameter, so each side can reach the other.
            ParamDefinition p = def.Params[Name];
            ParamDefinitionReference r = new ParamDefinitionReference()
            {
                Name = Name,
                Alias = Alias,
                Owner = def,
                ParamDefinition = p,
                Attribute = paramMappingAttributes[Name]
            };
            def.ParamMappings.Add(r);
            p.References.Add(r);
        }

        public void SetLogParamMapping(string Name, string Alias)
        {
            // Owner is read from def.Log at call time, so SetLog must come first; the reference
            // still lands in the process-level ParamMappings list and differs from process
            // mappings only by its Owner.
            ParamDefinition p = def.Params[Name];
            ParamDefinitionReference r = new ParamDefinitionReference()
            {
                Name = Name,
                Alias = Alias,
                Owner = def.Log,
                ParamDefinition = p,
                Attribute = paramMappingAttributes[Name]
            };
            def.ParamMappings.Add(r);
            p.References.Add(r);
        }

        public void SetWorkerParamMapping(string WorkerName, string Name, string Alias)
        {
            // Worker and parameter must both be registered; unlike process and log mappings, the
            // reference goes into the worker's own list.
            WorkerDefinition w = def.Workers[WorkerName];
            ParamDefinition p = def.Params[Name];
            ParamDefinitionReference r = new ParamDefinitionReference()
            {
                Name = Name,
                Alias = Alias,
                Owner = w,
                ParamDefinition = p,
                Attribute = paramMappingAttributes[Name]
            };
            w.ParamMappings.Add(r);
            p.References.Add(r);
        }

        public void SetLog(string FactoryType, string FactoryAssembly, string FactoryAssemblyVersion)
        {
            // Replaces any earlier log definition; references made by earlier SetLogParamMapping
            // calls keep pointing at the old one.
            def.Log = new LogDefinition()
            {
                FactoryType = FactoryType,
                FactoryAssembly = FactoryAssembly,
                FactoryAssemblyVersion = FactoryAssemblyVersion,
                Process = def
            };
        }

        public void AddQueue(string Name, int BoundedCapacity, Type ContainedType)
        {
            // BoundedCapacity is stored as given; the contained type is kept apart in
            // queueContainedTypes because only references carry it.
            def.Queues.Add(Name, new QueueDefinition()
            {
                Name = Name,
                BoundedCapacity = BoundedCapacity,
                Process = def
            });
            queueContainedTypes.Add(Name, ContainedType);
        }

        public void AddQueueReference(string WorkerName, string Name, string Alias, QueueDirectionEnum Direction)
        {
            WorkerDefinition w = def.Workers[WorkerName];
            QueueDefinition q = def.Queues[Name];
            QueueDefinitionReference qr = new QueueDefinitionReference()
            {
                Alias = Alias,
                Name = Name,
                QueueDefinition = q,
                Worker = w,
                Attribute = new QueueAttribute(Name, Direction, queueContainedTypes[Name])
            };
            // A worker holds one input queue but a list of outputs: a second INPUT reference
            // replaces the first on the worker, and any direction other than INPUT is appended as
            // an output. Both kinds are recorded in the queue's References.
            if (Direction == QueueDirectionEnum.INPUT)
                w.InputQueue = qr;
            else
                w.OutputQueues.Add(qr);
            q.References.Add(qr);
        }

        public void AddCache(string Name, string LoaderAssembly, string LoaderAssemblyVersion, string LoaderType, CacheLoadModeEnum LoadMode, Type KeyType, Type ValueType)
        {
            CacheDefinition c = new CacheDefinition()
            {
                Name = Name,
                LoaderAssembly = LoaderAssembly,
                LoaderAssemblyVersion = LoaderAssemblyVersion,
                LoaderType = LoaderType,
                LoadMode = LoadMode,
                Process = def
            };
            def.Caches.Add(Name, c);

            // Key and value types stay out of CacheDefinition and reach the runtime only through
            // the CacheAttribute of each reference.
            cacheKeyTypes.Add(Name, KeyType);
            cacheValueTypes.Add(Name, ValueType);
        }

        public void AddCacheReference(string WorkerName, string Name, string Alias)
        {
            WorkerDefinition w = def.Workers[WorkerName];
            CacheDefinition c = def.Caches[Name];
            CacheDefinitionReference cr = new CacheDefinitionReference()
            {
                Alias = Alias,
                Name = Name,
                CacheDefinition = c,
                Worker = w,
                Attribute = new CacheAttribute(Name, cacheKeyTypes[Name], cacheValueTypes[Name])
            };
            // Appended to the worker's cache list, so one worker can reference several caches.
            w.Caches.Add(cr);
            c.References.Add(cr);
        }

        public void SetCacheParamMapping(string CacheName, string Name, string Alias)
        {
            // Same pattern as the worker mapping, with the cache as owner; the cache must already
            // be registered through AddCache.
            CacheDefinition c = def.Caches[CacheName];
            ParamDefinition p = def.Params[Name];
            ParamDefinitionReference r = new ParamDefinitionReference()
            {
                Name = Name,
                Alias = Alias,
                Owner = c,
                ParamDefinition = p,
                Attribute = paramMappingAttributes[Name]
            };
            c.ParamMappings.Add(r);
            p.References.Add(r);
        }

        public static ProcessDefinition GetAlimUODaFile(string pPath)
        {
            // Forces exactly one trailing backslash so the dll names below join cleanly: Bin
            // becomes Bin\, and Bin\\ is trimmed to Bin before the single backslash is added.
            pPath = pPath.TrimEnd('\\') + "\\";
            Builder b = new Builder();

            // Gives an X and Y position for each of the four workers and three queues, using the
            // same names registered below, and is stored verbatim as the definition's Design.
            string Design = @"<Design>
                        <Worker Name=""WorkerLog"" X=""71"" Y=""622"" />
                        <Queue Name=""QueueUpdateSet"" X=""390"" Y=""390"" />
                        <Worker Name=""UODbUpdater"" X=""516"" Y=""522"" />
                        <Worker Name=""UOFileReader"" X=""286"" Y=""262"" />
                        <Worker Name=""UOFilePartitioner"" X=""66"" Y=""42"" />
                        <Queue Name=""QueuePartitions"" X=""160"" Y=""150"" />
                        <Queue Name=""QueueLog"" X=""65"" Y=""520"" />
                        </Design>";
            ///---------------------------------------------------
            b.SetHeader("ALIMUODAFILE", Design); //Nome processo, disegno del grafo. Il nome deve essere definito
            ///---------------------------------------------------
            b.SetProcess("RDBCalc.UOProcesses.UOProcess", pPath + "RDBCalcUOProcesses.dll", "9.0.5906.20613");
            ///---------------------------------------------------
            b.AddProcessParam("Processo", "", false, false, typeof(string), ParamMappingUsageEnum.IN);
            b.AddProcessParam("IdExec", "", false, false, typeof(string), ParamMappingUsageEnum.IN);
            b.AddProcessParam("IdFile", "", false, false, typeof(string), ParamMappingUsageEnum.IN);
            b.AddProcessParam("UODefsName", "", true, false, typeof(string), ParamMappingUsageEnum.IN);
            // Installazione, PartitionRows and ForcedPartitions are the int parameters with
            // default 0, DataMarter and AttivaModelli are bool with default false, and every other
            // parameter is a string; all twenty use Usage IN and none is optional.
            b.AddProcessParam("Installazione", 0, false, false, typeof(int), ParamMappingUsageEnum.IN);
            b.AddProcessParam("DBDati", "", true, false, typeof(string), ParamMappingUsageEnum.IN);
            b.AddProcessParam("TipoAgg", "", true, false, typeof(string), ParamMappingUsageEnum.IN);
            b.AddProcessParam("DataMarter", false, true, false, typeof(bool), ParamMappingUsageEnum.IN);
            b.AddProcessParam("FileInput", "", true, false, typeof(string), ParamMappingUsageEnum.IN);
            b.AddProcessParam("DBDomi", "", true, false, typeof(string), ParamMappingUsageEnum.IN);
            b.AddProcessParam("ListBancaProvnPeriodi", "", false, false, typeof(string), ParamMappingUsageEnum.IN);
            b.AddProcessParam("PeriodiRifColonne", "", true, false, typeof(string), ParamMappingUsageEnum.IN);
            b.AddProcessParam("TableNames", "", true, false, typeof(string), ParamMappingUsageEnum.IN);
            b.AddProcessParam("TabCLD", "", true, false, typeof(string), ParamMappingUsageEnum.IN);
            b.AddProcessParam("PartitionRows", 0, true, false, typeof(int), ParamMappingUsageEnum.IN);
            b.AddProcessParam("ForcedPartitions", 0, true, false, typeof(int), ParamMappingUsageEnum.IN);
            b.AddProcessParam("AttivaModelli", false, true, false, typeof(bool), ParamMappingUsageEnum.IN);
            // Feed_Riesegui is the only string parameter with a non-empty default, S.
            b.AddProcessParam("Feed_Riesegui", "S", true, false, typeof(string), ParamMappingUsageEnum.IN);
            b.AddProcessParam("Pathexe", "", true, false, typeof(string), ParamMappingUsageEnum.IN);
            b.AddProcessParam("Calc_Pathexe", "", true, false, typeof(string), ParamMappingUsageEnum.IN);
            ///---------------------------------------------------
            b.SetProcessParamMapping("UODefsName", "UODefsName");
            // Process-level mappings expose parameters under an alias, most of them reusing the
            // parameter name.
            b.SetProcessParamMapping("Installazione", "Installazione");
            b.SetProcessParamMapping("DBDati", "DBDati");
            b.SetProcessParamMapping("TipoAgg", "TipoAgg");
            // DBDati is mapped a second time under the alias DBSourceDati, giving the process two
            // references to the same parameter.
            b.SetProcessParamMapping("DBDati", "DBSourceDati");
            b.SetProcessParamMapping("DataMarter", "DataMarter");
            b.SetProcessParamMapping("FileInput", "FileInput");
            b.SetProcessParamMapping("IdExec", "IdExec");
            b.SetProcessParamMapping("IdFile", "IdFile");
            b.SetProcessParamMapping("DBDomi", "DBDomi");
            b.SetProcessParamMapping("ListBancaProvnPeriodi", "ListBancaProvnPeriodi");
            b.SetProcessParamMapping("PeriodiRifColonne", "PeriodiRifColonne");
            b.SetProcessParamMapping("Processo", "Processo");
            b.SetProcessParamMapping("TableNames", "TableNames");
            b.SetProcessParamMapping("TabCLD", "TabCLD");
            b.SetProcessParamMapping("TipoAgg", "TipoAgg");
            b.SetProcessParamMapping("Pathexe", "Pathexe");
            b.SetProcessParamMapping("Calc_Pathexe", "Calc_Pathexe");
            ///---------------------------------------------------
            b.SetLog("RDBCalc.Logger.CalcLoggerFactory", pPath + "RDBCalcLogger.dll", "9.0.5886.26016");
            // Log mappings depend on SetLog above; the log sees DBDati under the alias dbDati.
            b.SetLogParamMapping("DBDati", "dbDati");
            b.SetLogParamMapping("Processo", "Processo");
            b.SetLogParamMapping("IdExec", "IdExec");
            ///---------------------------------------------------
            b.AddQueue("QueueLog", 1000, typeof(RDBCalc.Framework.Log.LogItem));
            b.AddQueue("QueuePartitions", 1000, typeof(RDBCalc.UOCore.UOPartitions));
            b.AddQueue("QueueUpdateSet", 1000, typeof(RDBCalc.UOCore.UOPartitions));
            // The cache uses load mode AT_INIT and is typed int to int; its three parameter
            // mappings follow at once, so AddCache has to precede them.
            b.AddCache("CacheListaEseguiti", pPath + "RDBCalcCaches.dll", "6.0.5729.28502", "RDBCalc.Caches.LoaderCacheListaEseguiti", CacheLoadModeEnum.AT_INIT, typeof(int), typeof(int));
            b.SetCacheParamMapping("CacheListaEseguiti", "DBDati", "dbDati");
            b.SetCacheParamMapping("CacheListaEseguiti", "IdFile", "IdFile");
            b.SetCacheParamMapping("CacheListaEseguiti", "Feed_Riesegui", "Feed_Riesegui");
            ///---------------------------------------------------
            b.AddWorker("UOFilePartitioner", null, "RDBCalc.Workers.UOFilePartitioner", pPath + "RDBCalcUOWorkers.dll", "1.0.0.0", false, true);
            // UOFilePartitioner has no input queue: it writes to QueueLog and to QueuePartitions,
            // which feeds UOFileReader below.
            b.AddQueueReference("UOFilePartitioner", "QueueLog", "QueueLog", QueueDirectionEnum.OUTPUT);
            b.AddQueueReference("UOFilePartitioner", "QueuePartitions", "QueuePartitions", QueueDirectionEnum.OUTPUT);
            b.SetWorkerParamMapping("UOFilePartitioner", "TipoAgg", "TipoAgg");
            b.SetWorkerParamMapping("UOFilePartitioner", "PartitionRows", "PartitionRows");
            b.SetWorkerParamMapping("UOFilePartitioner", "ForcedPartitions", "ForcedPartitions");
            b.SetWorkerParamMapping("UOFilePartitioner", "UODefsName", "UODefsName");
            b.SetWorkerParamMapping("UOFilePartitioner", "DBDati", "DBDati");
            b.SetWorkerParamMapping("UOFilePartitioner", "DBDomi", "DBDomi");
            b.SetWorkerParamMapping("UOFilePartitioner", "FileInput", "FileInput");
            b.SetWorkerParamMapping("UOFilePartitioner", "ListBancaProvnPeriodi", "ListBancaProvnPeriodi");
            b.SetWorkerParamMapping("UOFilePartitioner", "TableNames", "TableNames");
            ///---------------------------------------------------
            b.AddWorker("UOFileReader", null, "RDBCalc.Workers.UOFileReader", pPath + "RDBCalcUOWorkers.dll", "1.0.0.0", false, true);
            // UOFileReader consumes QueuePartitions, writes QueueUpdateSet for UODbUpdater and is
            // the only worker referencing CacheListaEseguiti.
            b.AddQueueReference("UOFileReader", "QueuePartitions", "QueuePartitions", QueueDirectionEnum.INPUT);
            b.AddQueueReference("UOFileReader", "QueueLog", "QueueLog", QueueDirectionEnum.OUTPUT);
            b.AddQueueReference("UOFileReader", "QueueUpdateSet", "QueueUpdateSet", QueueDirectionEnum.OUTPUT);
            b.SetWorkerParamMapping("UOFileReader", "AttivaModelli", "AttivaModelli");
            b.SetWorkerParamMapping("UOFileReader", "DBDati", "DBDati");
            b.SetWorkerParamMapping("UOFileReader", "DBDomi", "DBDomi");
            b.SetWorkerParamMapping("UOFileReader", "FileInput", "FileInput");
            b.SetWorkerParamMapping("UOFileReader", "ListBancaProvnPeriodi", "ListBancaProvnPeriodi");
            b.SetWorkerParamMapping("UOFileReader", "TableNames", "TableNames");
            b.SetWorkerParamMapping("UOFileReader", "UODefsName", "UODefsName");
            b.SetWorkerParamMapping("UOFileReader", "Installazione", "Installazione");
            b.SetWorkerParamMapping("UOFileReader", "TabCLD", "TabCLD");
            b.AddCacheReference("UOFileReader", "CacheListaEseguiti", "CacheListaEseguiti");
            ///---------------------------------------------------
            b.AddWorker("UODbUpdater", null, "RDBCalc.Workers.UODbUpdater", pPath + "RDBCalcUOWorkers.dll", "1.0.0.0", false, true);
            // UODbUpdater ends the chain by consuming QueueUpdateSet.
            b.AddQueueReference("UODbUpdater", "QueueUpdateSet", "QueueUpdateSet", QueueDirectionEnum.INPUT);
            b.AddQueueReference("UODbUpdater", "QueueLog", "QueueLog", QueueDirectionEnum.OUTPUT);
            b.SetWorkerParamMapping("UODbUpdater", "TipoAgg", "TipoAgg");
            b.SetWorkerParamMapping("UODbUpdater", "DBDati", "DBDati");
            b.SetWorkerParamMapping("UODbUpdater", "ListBancaProvnPeriodi", "ListBancaProvnPeriodi");

            ///---------------------------------------------------
            b.AddWorker("WorkerLog", null, "RDBCalc.Workers.WorkerLog", pPath + "RDBCalcWorkers.dll", "1.0.0.0", true, false);
            // WorkerLog is the only worker added with NeverCancel true and
            // CancelProcessOnException false, and its one input, QueueLog, is written by all three
            // other workers.
            b.AddQueueReference("WorkerLog", "QueueLog", "QueueLog", QueueDirectionEnum.INPUT);

            return b.GetDefinition();
        }
    }
}
