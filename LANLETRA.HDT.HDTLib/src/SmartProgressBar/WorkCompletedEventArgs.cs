/*
 * Unit-of-work callback; SPBMemDisasmObj handlers end work by setting e.WorkIsDone.
 */
namespace LANLETRA.HDT.HDTLib.SmartProgressBar
{
    public delegate void WorkDelegate(ProgressEventArgs e);

}
