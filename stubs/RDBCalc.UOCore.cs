// Stand-in for the RDBCalc.UOCore assembly, with only the type that RdbWebUseCalc uses.
namespace RDBCalc.UOCore
{
    /// <summary>What QueuePartitions and QueueUpdateSet carry; nothing here reads it.</summary>
    public class UOPartitions
    {
    }
}
