/*
 * Cancel callback type; StartProgress subscribes a non-null one to ProgressEventArgs.Cancel.
 */
namespace LANLETRA.HDT.HDTLib.SmartProgressBar
{
    public delegate void CancelDelegate(ProgressEventArgs e);
}
