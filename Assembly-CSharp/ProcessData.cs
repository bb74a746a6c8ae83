using fr_ixvitor_gind_model;
using gind_csharp_utils;

/// <summary>
/// Reads the generic model out of a report item at runtime through dynamic binding.
/// </summary>
public class ProcessData
{
    public ProcessData(report rep)
    {
        // Throws at runtime if the item has no genericModel member.
        dynamic o = rep.Item;
        genericModel gm = o.genericModel;
        foreach(node n in gm.node)
        {
        }
    }
}
