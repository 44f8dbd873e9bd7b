/*
 * Builds model-specific register objects for one node and core of the current platform, either
 * stored in that core's register list or returned without being stored; listing a core's registers
 * is handed to RegisterUtilities.
 */
using System.Collections;
using System.Windows.Forms;

using LANLETRA.HDT.Functions.Registers;
using LANLETRA.HDT.Functions.PCB;
using LANLETRA.HDT.Functions.DB;
using LANLETRA.HDT.Functions;
using LANLETRA.HDT.HDTLib;

namespace LANLETRA.HDT.Features.SingleMSR {
	public class SingleMSRController : IHDTController {
		public SingleMSRController() { }
		#region Properties
		#endregion Properties

		#region Public Methods
		public ArrayList GetMSRRegisters(int node, int core) {
			return RegisterUtilities.GetMSRList(node, core);
		}
		public Register AddMSRToNodeCore( string address, string name, string description, ACCESS_RIGHT rights, int size, int node, int core ) {
			// The key is "3SM" plus the address left-padded with zeros to 16 characters, so "1B"
			// gives "3SM00000000000000" followed by "1B"; the node's RevKey fills both revision
			// fields.
			RegisterRec r = new RegisterRec( 0, "3SM" + address.PadLeft( 16, '0' ), Platform.Current[node].RevKey, Platform.Current[node].RevKey,
				name, description, address, (byte)rights, (byte)size, (byte)3, (byte)Build.ACCESS_PRIVILEGE, (byte)3, 0 );
			Register rr = new Register( new RegisterData( r ), Platform.Current[node, core].CoreMask );
				// This step stores the register in the core's RegisterArray.
				Platform.Current[node, core].RegisterArray.Add( rr );
			return rr;
		}
		public Register CreateTemporaryRegister(string address, string name, string description, ACCESS_RIGHT rights, int size, int node, int core) {
			RegisterRec r = new RegisterRec(0, "3SM" + address.PadLeft(16, '0'), Platform.Current[node].RevKey, Platform.Current[node].RevKey,
				name, description, address, (byte)rights, (byte)size, (byte)3, (byte)Build.ACCESS_PRIVILEGE, (byte)3, 0);
			// Built the same way as in AddMSRToNodeCore, but never added to any core's
			// RegisterArray.
			Register rr = new Register(new RegisterData(r), Platform.Current[node, core].CoreMask);
			return rr;
		}
		#endregion Public Methods
	}
}
