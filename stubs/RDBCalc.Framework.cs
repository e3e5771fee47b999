// Stand-in for the RDBCalc.Framework assembly (the maker's RDBCalc engine), with only the members
// that RdbWebUseCalc uses. Metadata and attributes keep what they are given. Executor.Execute does not
// rebuild the engine, which loads the process, the log factory, the cache loaders and the workers from
// their assemblies and runs them joined by the queues: it only looks for each of those assembly files
// and runs none of them.
using System;
using System.Collections.Generic;
using System.IO;
using RDBCalc.Framework.Attributes;
using RDBCalc.Framework.Diagnostics;
using RDBCalc.Framework.Metadata;
using RDBCalc.Framework.Utils;

namespace RDBCalc.Framework.Metadata
{
    public enum ParamMappingUsageEnum { IN }

    public enum QueueDirectionEnum { INPUT, OUTPUT }

    public enum CacheLoadModeEnum { AT_INIT }

    public class ProcessDefinition
    {
        public string Name;
        public string Design;
        public int[] TraceLevels;
        public string Type;
        public string Assembly;
        public string AssemblyVersion;
        public LogDefinition Log;
        public Dictionary<string, ParamDefinition> Params = new Dictionary<string, ParamDefinition>();
        public List<ParamDefinitionReference> ParamMappings = new List<ParamDefinitionReference>();
        public Dictionary<string, WorkerDefinition> Workers = new Dictionary<string, WorkerDefinition>();
        public Dictionary<string, QueueDefinition> Queues = new Dictionary<string, QueueDefinition>();
        public Dictionary<string, CacheDefinition> Caches = new Dictionary<string, CacheDefinition>();
    }

    public class LogDefinition
    {
        public string FactoryType;
        public string FactoryAssembly;
        public string FactoryAssemblyVersion;
        public ProcessDefinition Process;
    }

    public class WorkerDefinition
    {
        public string Name;
        public string Description;
        public string Type;
        public string Assembly;
        public string AssemblyVersion;
        public int Threads;
        public bool NeverCancel;
        public bool CancelProcessOnException;
        public ProcessDefinition Process;
        public QueueDefinitionReference InputQueue;
        public List<QueueDefinitionReference> OutputQueues = new List<QueueDefinitionReference>();
        public List<CacheDefinitionReference> Caches = new List<CacheDefinitionReference>();
        public List<ParamDefinitionReference> ParamMappings = new List<ParamDefinitionReference>();
    }

    public class ParamDefinition
    {
        public string Name;
        public object DefaultValue;
        public bool Visible;
        public bool Optional;
        public ProcessDefinition Process;
        public List<ParamDefinitionReference> References = new List<ParamDefinitionReference>();
    }

    public class ParamDefinitionReference
    {
        public string Name;
        public string Alias;
        /// <summary>The process, its log, a worker or a cache.</summary>
        public object Owner;
        public ParamDefinition ParamDefinition;
        public ParamMappingAttribute Attribute;
    }

    public class QueueDefinition
    {
        public string Name;
        public int BoundedCapacity;
        public ProcessDefinition Process;
        public List<QueueDefinitionReference> References = new List<QueueDefinitionReference>();
    }

    public class QueueDefinitionReference
    {
        public string Name;
        public string Alias;
        public QueueDefinition QueueDefinition;
        public WorkerDefinition Worker;
        public QueueAttribute Attribute;
    }

    public class CacheDefinition
    {
        public string Name;
        public string LoaderAssembly;
        public string LoaderAssemblyVersion;
        public string LoaderType;
        public CacheLoadModeEnum LoadMode;
        public ProcessDefinition Process;
        public List<CacheDefinitionReference> References = new List<CacheDefinitionReference>();
        public List<ParamDefinitionReference> ParamMappings = new List<ParamDefinitionReference>();
    }

    public class CacheDefinitionReference
    {
        public string Name;
        public string Alias;
        public CacheDefinition CacheDefinition;
        public WorkerDefinition Worker;
        public CacheAttribute Attribute;
    }
}

namespace RDBCalc.Framework.Attributes
{
    public class ParamMappingAttribute : Attribute
    {
        public string Name;
        public Type ParamType;
        public object DefaultValue;
        public ParamMappingUsageEnum Usage;

        public ParamMappingAttribute(string Name, Type ParamType, object DefaultValue, ParamMappingUsageEnum Usage)
        {
            this.Name = Name;
            this.ParamType = ParamType;
            this.DefaultValue = DefaultValue;
            this.Usage = Usage;
        }
    }

    public class QueueAttribute : Attribute
    {
        public string Name;
        public QueueDirectionEnum Direction;
        public Type ContainedType;

        public QueueAttribute(string Name, QueueDirectionEnum Direction, Type ContainedType)
        {
            this.Name = Name;
            this.Direction = Direction;
            this.ContainedType = ContainedType;
        }
    }

    public class CacheAttribute : Attribute
    {
        public string Name;
        public Type KeyType;
        public Type ValueType;

        public CacheAttribute(string Name, Type KeyType, Type ValueType)
        {
            this.Name = Name;
            this.KeyType = KeyType;
            this.ValueType = ValueType;
        }
    }
}

namespace RDBCalc.Framework.Log
{
    /// <summary>What QueueLog carries; nothing here reads it.</summary>
    public class LogItem
    {
    }
}

namespace RDBCalc.Framework.Diagnostics
{
    public class ProcessDiagnostics
    {
        public List<Exception> Exceptions = new List<Exception>();
    }
}

namespace RDBCalc.Framework.Utils
{
    public class ParamSet
    {
        Dictionary<string, object> values = new Dictionary<string, object>();

        public ParamSet(IEnumerable<ParamDefinition> Definitions)
        {
            foreach (ParamDefinition p in Definitions)
                values.Add(p.Name, p.DefaultValue);
        }

        public void SetParam(string Name, object Value)
        {
            if (!values.ContainsKey(Name))
                throw new ArgumentException("Param not defined by the process: " + Name, nameof(Name));
            values[Name] = Value;
        }
    }
}

namespace RDBCalc.Framework.Runtime
{
    public enum ProcessStatusEnum { NOT_STARTED, COMPLETED }

    public enum ProcessReturnCodeEnum { OK, WARNING, ERROR, FATAL }

    public class ProcessParams
    {
        public ParamSet Params;
    }

    public class ProcessState
    {
        public ProcessStatusEnum Status;
        public ProcessReturnCodeEnum ReturnCode;
        public ProcessDiagnostics Diagnostics = new ProcessDiagnostics();
    }

    public class Executor
    {
        public ProcessState Process { get; private set; }

        public static IEnumerable<ParamDefinition> GetParamDefinitions(ProcessDefinition Definition)
        {
            return Definition.Params.Values;
        }

        public static ParamSet BuildParamSet(IEnumerable<ParamDefinition> Definitions)
        {
            return new ParamSet(Definitions);
        }

        /// <summary>Stand-in for the engine's run: the first assembly file missing ends the process with ERROR.</summary>
        public void Execute(ProcessDefinition Definition, ProcessParams Params)
        {
            Process = new ProcessState();
            List<string> assemblies = new List<string> { Definition.Assembly, Definition.Log.FactoryAssembly };
            foreach (CacheDefinition c in Definition.Caches.Values)
                assemblies.Add(c.LoaderAssembly);
            foreach (WorkerDefinition w in Definition.Workers.Values)
                assemblies.Add(w.Assembly);

            foreach (string a in assemblies)
            {
                string file = a.Replace('\\', Path.DirectorySeparatorChar);
                if (!File.Exists(file))
                {
                    Process.ReturnCode = ProcessReturnCodeEnum.ERROR;
                    Process.Diagnostics.Exceptions.Add(new FileNotFoundException("Assembly not found: " + file, file));
                    return;
                }
            }
            Process.Status = ProcessStatusEnum.COMPLETED;
        }
    }
}
