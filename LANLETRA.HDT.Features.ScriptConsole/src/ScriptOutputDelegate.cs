/*
 * Callback through which script output and completion arrive as ScriptOutputArgs.
 */
namespace LANLETRA.HDT.Features.ScriptConsole
{
    public delegate void ScriptOutputDelegate(object sender, ScriptOutputArgs e);
}
