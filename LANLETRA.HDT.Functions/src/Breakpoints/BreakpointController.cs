/*
 * Keeps one shared record of why the target stopped and which node and core caused it. BPStatus
 * computes the record on first use through UpdateBPStatus and caches it. The JTAG
 * OnDBReadyAssertedAll event is subscribed when the instance is created. Its handler restores
 * software breakpoint bytes on each core with DBReadyState set, and clears the cache when the
 * state is ALL_HIGH or MIXED.
 */
namespace LANLETRA.HDT.Functions.Breakpoints
{
	/// <summary>
	/// Summary description for BreakpointController.
	/// </summary>
	public class BreakpointController
	{
        /// <summary>
        /// Created lazily by Current, so the event subscription exists only after Current has been
        /// read once.
        /// </summary>
        static BreakpointController controller;

        BreakpointStatus m_bpStatus;

        BreakpointController()
        {
            Functions.JTAG.JTagOperation.OnDBReadyAssertedAll += new LANLETRA.HDT.Functions.JTAG.JTagOperation.JTagOperationDelegate(OnDBReadyAssertedAll);
            m_bpStatus = null;
        }

        public static BreakpointController Current
        {
            get
            {
                // only one instance of platform is used
                if( controller == null )
                {
                    controller = new BreakpointController();
                }

                return controller;
            }
        }

        private void OnDBReadyAssertedAll(JTAG.DBReadyState state)
        {
            // remove all software breakpoints
            foreach( LANLETRA.HDT.Functions.PCB.Node node in LANLETRA.HDT.Functions.PCB.Platform.Current.NodeList)
            {
                foreach( LANLETRA.HDT.Functions.PCB.Core core in node.Cores)
                {
                    if( core.DBReadyState == true)
                    {
                        LANLETRA.HDT.Functions.Breakpoints.BreakpointList.UnsetSWBreakpoints(core);
                    }
                }
            }

            // For any other state the cached status is kept, so BPStatus keeps returning the
            // earlier result.
            if( (state == JTAG.DBReadyState.ALL_HIGH) || (state == JTAG.DBReadyState.MIXED ) )
            {
                // need to determine status every time
                m_bpStatus = null;
            }
        }

        /// <summary>
        /// Platform-wide causes come first, in the order DBReq, CPU reset, trigger-in, each
        /// reported at node 0, core 0. Otherwise cores are scanned and the first one whose
        /// BreakpointList.BPStatus is non-null wins. If none matches, BPUnknown at node 0, core 0
        /// is returned.
        /// </summary>
        private BreakpointStatus UpdateBPStatus()
        {
            BreakpointType breakpoint = new BPUnknown();

            // DBReq has highest priority
            if(  JTAG.JTagOperation.DBReqAsserted )
            {
                breakpoint = new BPDBReqAssert();
            }
            else if( JTAG.JTagLib.Current.IsCPUResetDetected() )
            {
                breakpoint = new BPCPUReset();
            }
            else if( JTAG.JTagLib.Current.IsTriggerInDetected() )
            {
                breakpoint = new BPTriggerIn();
            }
            else
            {
                // look for the first DBReady node
                int node = JTAG.JTagLib.Current.GetFirstDBReadyNode();

                // When a DBReady node exists, only its cores are searched; a miss there falls
                // through to BPUnknown without trying other nodes.
                if( node >= 0 )
                {
                    // search core on the node which has break
                    for( int i=0; i < PCB.Platform.Current[node].Count; i++ )
                    {
                        // for each node, look for BPs for each core
                        BreakpointType bpStatus = PCB.Platform.Current[node,i].Breakpoints.BPStatus( PCB.Platform.Current[node].Family, PCB.Platform.Current[node].RevId); 
                        if( bpStatus!=null)
                        {
                            return new BreakpointStatus( node, i, bpStatus);
                        }
                    }
                }
                else
                {
                    // search all Nodes and Cores
                    for( int j=0; j<PCB.Platform.Current.Count; j++ )
                    {
                        for( int i=0; i < PCB.Platform.Current[j].Count; i++ )
                        {
                            // check break status for all nodes,cores. - for DB asserted
                            // for each node, look for BPs for each core
                            BreakpointType bpStatus = PCB.Platform.Current[j,i].Breakpoints.BPStatus(PCB.Platform.Current[j].Family, PCB.Platform.Current[j].RevId); 
                            if( bpStatus!=null)
                            {
                                return new BreakpointStatus( j,i, bpStatus);
                            }
                        }
                    }
                }
            }

            return new BreakpointStatus(0,0,breakpoint);
        }

        public BreakpointStatus BPStatus
        {
            get
            {
                // Null after construction and after each cache clear, so the next read scans the
                // hardware again.
                if( m_bpStatus == null )
                {
                    m_bpStatus = UpdateBPStatus();
                }

                return m_bpStatus;
            }
        }
    }

}
