/*
 * Builds lists of one node's or core's registers from the current platform's register array. The
 * MSR and GPR lists pass through the private GetCurrBuildRegList, which keeps registers whose
 * BuildPrivilege is at or below Build.ACCESS_PRIVILEGE, plus any IDs named in an exception list.
 * The SRB list either takes every SRB-class register or looks up a fixed ID list, with no
 * privilege filter.
 */
using System;
using System.Collections;
using LANLETRA.HDT.Functions.Breakpoints;
using LANLETRA.HDT.Functions.JTAG;
using LANLETRA.HDT.Functions.PCB;
using LANLETRA.HDT.Functions.Utilities;
namespace LANLETRA.HDT.Functions.Registers
{

	public class RegisterUtilities
	{
		public RegisterUtilities()
		{
		}
		
		/// <summary>
		/// Set once from Platform.Current when the class is first initialized; the field is not
		/// refreshed afterwards.
		/// </summary>
		[NonSerialized]
		protected static PCB.Platform pCurPlatform = LANLETRA.HDT.Functions.PCB.Platform.Current;
		
		/// <summary>
		/// The exception ID is matched against each register's ID through ArrayList.Contains, so it
		/// is kept whatever its BuildPrivilege.
		/// </summary>
		public static ArrayList GetMSRList( int node, int core )
		{
			ArrayList excList = new ArrayList();

			// always include the 64-bit 300C001210B register
			excList.Add( "300C001210B" );

			ArrayList regList = GetCurrBuildRegList( node, core, REG_CLASS.MSR, excList );

			return regList;
		}
		/// <summary>
		/// Unlike GetCurrBuildRegList, this always indexes by both node and core and has no
		/// node-only branch for a negative core.
		/// </summary>
		public static ArrayList GetSRBList( int node, int core )
		{
			ArrayList srb = new ArrayList();
			
			if( Build.ACCESS_PRIVILEGE == BUILD_PRIVILEGE.INTERNAL )
				srb = pCurPlatform[node, core].RegisterArray.RegistersByClass( REG_CLASS.SRB );
			else
			{
				// The array order sets the result order, and an ID with no matching register is
				// skipped.
				srb = new ArrayList();
				string[] arrSRB = 
					{
						"20000000000",
						"20100000228",
						"2000000010A",
						"20000000001",
						"201000002A8",
						"20000000002",
						"20000000003",
						"20000000004",
						"20000000005",
						"20000000248",
						"20000000006",
						"200000000E1",
						"200000000E3",
						"200000000E0",
						"200000000E4",
						"200000000E5",
						"200000000E2",
						"200000000A1",
						"200000000A3",
						"200000000A0",
						"200000000A4",
						"200000000A5",
						"200000000A2",
						"20000000081",
						"20000000083",
						"20000000080",
						"20000000084",
						"20000000085",
						"20000000082",
						"200000000C1",
						"200000000C3",
						"200000000C0",
						"200000000C4",
						"200000000C5",
						"200000000C2",
						"20000000218",
						"2000000021C",
						"200000000AA",
						"200000000AB",
						"200000000AC",
						"200000000AD",
						"2000000008A",
						"2000000008B",
						"2000000008C",
						"2000000008D",
						"200000000CA",
						"200000000CB",
						"200000000CC",
						"200000000CD"
					};
				Register reg;
				for(int i = 0; i < arrSRB.Length; i++ )
				{
					reg = pCurPlatform[node, core].RegisterArray.RegByID( arrSRB[i] );
					if( reg != null )
						srb.Add(reg);
				}
			}

			return srb;
		}
		public static ArrayList GetGPRList( int node, int core )
		{
			ArrayList regList = GetCurrBuildRegList( node, core, REG_CLASS.GPR, null );

			return regList;
		}
		/// <summary>
		/// A core of zero or more selects core scope, and a negative core selects node scope.
		/// Privilege levels compare as enum values. A null regExc means no exceptions, and a null
		/// class list gives an empty list, never null.
		/// </summary>
		private static ArrayList GetCurrBuildRegList( int node, int core, REG_CLASS regClass, ArrayList regExc )
		{
			ArrayList currBuildRegList = new ArrayList();

			ArrayList regList;
			if( core >= 0 )
				// scope core
				regList = pCurPlatform[node,core].RegisterArray.RegistersByClass( regClass );
			else
				// scope node
				regList = pCurPlatform[node].RegisterArray.RegistersByClass( regClass );

			if( regList != null )
				foreach( Register reg in regList )
					if( reg != null )
						if( (reg.BuildPrivilege <= Build.ACCESS_PRIVILEGE) || ((regExc != null) && regExc.Contains(reg.ID) ) )
							currBuildRegList.Add(reg);

			return currBuildRegList;
        }

        /// <summary>
        /// Applies the same privilege filter with no exceptions; a null input gives an empty
        /// RegisterList, and entries that are not a Register are skipped.
        /// </summary>
        public static RegisterList GetCurrBuildRegList(RegisterList regList)
        {
            Register reg;
            RegisterList currRegList = new RegisterList();

            if (regList != null)
            {
                for (int i = 0; i < regList.Registers.Count; i++)
                {
                    reg = regList.Registers[i] as Register;
                    if (reg != null)
                        if (reg.BuildPrivilege <= Build.ACCESS_PRIVILEGE)
                            currRegList.Add(reg);
                }
            }

            return currRegList;
        }
    }
}
