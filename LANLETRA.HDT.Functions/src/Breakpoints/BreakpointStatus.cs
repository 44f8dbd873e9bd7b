/*
 * Immutable result built by BreakpointController: the cause of a stop and the node and core
 * indices it came from; platform-wide causes and BPUnknown carry node 0, core 0.
 */
namespace LANLETRA.HDT.Functions.Breakpoints
{
	/// <summary>
	/// Summary description for BreakpointStatus.
	/// </summary>
	public class BreakpointStatus
	{
        int m_nodeIndex;
        int m_coreIndex;
        BreakpointType m_breakpoint;

        public BreakpointStatus( int nodeIndex, int coreIndex, BreakpointType breakpoint)
        {
            m_nodeIndex = nodeIndex;
            m_coreIndex = coreIndex;
            m_breakpoint = breakpoint;

        }

        public int Node
        {
            get
            {
                return m_nodeIndex;
            }
        }

        public int Core
        {
            get
            {
                return m_coreIndex;
            }
        }

        public BreakpointType Breakpoint
        {
            get
            {
                return m_breakpoint;
            }
        }
    }
}
