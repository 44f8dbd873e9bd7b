/*
 * Declares the managed bindings to JTAGLib.dll and the constants their byte and integer parameters
 * expect. It also holds a lookup that turns negative library status codes into text, and a
 * JTagLibException that builds its message from that lookup. A helper calls msvcrt's _controlfp to
 * mask the floating-point invalid-operation exception, and both exception constructors call it.
 * Callers open a device to get a handle, pass that handle and usually a CPU mask to the other
 * entry points, then close it.
 */
using System;
using System.Runtime.InteropServices;

namespace LANLETRA.HDT.Functions.JTAG
{
	//Wrapper for the msvcrt.dll's _cfp functions
    public class FixForDotNetBug
    {
        //Floating point control word constants
        public const Int32 _MCW_EM = 0x0008001F;
        public const Int32 _EM_INVALID = 0x00000010;

        //import the _controlfp function from msvcrt.dll
        [DllImport("msvcrt.dll")]
        public static extern Int32 _controlfp(Int32 IN_New, Int32 IN_Mask);

        //call this function to turn off the "invalid floating point" exception
        public static void TurnOffFPException()
        {
            // _controlfp(new, mask) changes only the bits set in mask: 0x0008001F & 0x10 gives
            // 0x10, so the invalid-operation mask bit is set and that exception is no longer
            // raised.
            _controlfp(_MCW_EM, _EM_INVALID);
        }
    }

    /// <summary>
    /// Every extern here returns an int status; GetErrorMessage turns codes from -1 to -15 into
    /// text.
    /// </summary>
    internal class JTagLibWrapper
    {
		/// <summary>
		/// JTAG
		/// </summary>
		public const Byte JTAG_JLDEVICETYPE	= 1;
		/// <summary>
		/// Scan
		/// </summary>
		public const Byte SCAN_JLDEVICETYPE	= 2;
		/// <summary>
		/// HDT
		/// </summary>
		public const Byte HDT_JLDEVICETYPE	= 3;

        // AddrType Constants.
		public const Int32 ADDRTYPE_GPR = 1;
		/// <summary>
		/// The address types are Int32, but the addrType parameters below are byte, so callers must
		/// narrow them with a cast.
		/// </summary>
		public const Int32 ADDRTYPE_SR  = 2;
		public const Int32 ADDRTYPE_MSR = 3;
		public const Int32 ADDRTYPE_MEM = 4;
		public const Int32 ADDRTYPE_IO = 5;


        // Size Constants.
        public const Byte SIZE_8BIT = 8;
        /// <summary>
        /// These sizes are in bits and match the sizeInBits parameter of HDT_Read and HDT_Write.
        /// </summary>
        public const Byte SIZE_16BIT = 16;
        public const Byte SIZE_32BIT = 32;
        public const Byte SIZE_64BIT = 64;

		//Misc constants
		public const Int32 MISC_SUBFUNC_RESUME_EIP	  = 0;
		/// <summary>
		/// These values are nonnegative, so the constants convert implicitly to the UInt64
		/// subFunction parameter of HDT_Misc.
		/// </summary>
		public const Int32 MISC_SUBFUNC_RESUME_RESET  = 1;
		public const Int32 MISC_SUBFUNC_RESUME_INIT   = 2;
		public const Int32 MISC_SUBFUNC_RESUME_SMI    = 3;
		public const Int32 MISC_SUBFUNC_RESUME_RSM	  = 4;
		public const Int32 MISC_SUBFUNC_SINGLE_STEP	  = 5;
		public const Int32 MISC_SUBFUNC_RESUME		  = 6;
		public const Int32 MISC_SUBFUNC_BP_SETUP	  = 7;
		public const Int32 MISC_SUBFUNC_FLUSH_TLB	  = 8;
		public const Int32 MISC_SUBFUNC_WB_INV_CACHE  = 9;
		public const Int32 MISC_SUBFUNC_RESUME_DBREQ  = 10;
	
		/// <summary>
		/// This is a bare file name, so the standard DLL search order finds it on the first call to
		/// any of these externs; if it can't be loaded, that call throws.
		/// </summary>
		protected const string JTAGLIB_PATH = "JTAGLib.dll";


		/// <summary>
		/// Wrapper of JTAGLib.dll's DLL entry points.
		/// </summary>
        [DllImport(JTAGLIB_PATH)]
        public static extern int JL_OpenDevice(
            Byte deviceType,
            ref IntPtr phDevice);


	
		/// <summary>
		/// Wrapper of JTAGLib.dll's DLL entry points.
		/// </summary>
		[DllImport(JTAGLIB_PATH)]
        public static extern int JL_CloseDevice(
            IntPtr deviceHandle);


		[DllImport(JTAGLIB_PATH)]		
		public static extern int JTAG_ShiftOutInstruction(IntPtr deviceHandle,
			byte[] OutBits, int numberOfBits);


		[DllImport(JTAGLIB_PATH)]		
		public static extern int HDT_GetDBRdyAsserted(IntPtr deviceHandle,
			UInt64 cpuMask, ref bool DBRdyAsserted);


        
        /// <summary>
        /// The device handle is the value JL_OpenDevice writes through its ref parameter.
        /// </summary>
        [DllImport(JTAGLIB_PATH)]
        public static extern int HDT_AssertDBReq(
            IntPtr  deviceHandle,
            UInt64 cpuMask,
            bool asserted);


        [DllImport(JTAGLIB_PATH)]
		public static extern int HDT_Read(
            IntPtr  deviceHandle,  
            UInt64 cpuMask, 
            byte addrType,
            UInt64 regAddr,
            byte sizeInBits,
            ref UInt64 regValue);

        /// <summary>
        /// A byte[] is blittable, so the marshaler pins it and the native side writes straight into
        /// the caller's array.
        /// </summary>
        [DllImport(JTAGLIB_PATH)]
		public static extern int HDT_ReadBlock(
            IntPtr  deviceHandle,  
            UInt64 cpuMask, 
            byte addrType,
            UInt64 regAddr,
			ref UInt32 bytesRead,
			byte[] regBytes);

		[DllImport(JTAGLIB_PATH)]
		public static extern int HDT_WriteBlock(
			IntPtr  deviceHandle,  
			UInt64 cpuMask, 
			byte addrType,
			UInt64 regAddr,
			ref UInt32 bytesWritten,
			byte[] regBytes);

        [DllImport(JTAGLIB_PATH)]
        public static extern int HDT_Write(
            IntPtr  deviceHandle,  
            UInt64 cpuMask, 
            byte addrType,
            UInt64 regAddr,
            byte sizeInBits,
            UInt64 regValue);


        [DllImport(JTAGLIB_PATH)]
        public static extern int JL_GetLastErrorCode();

        [DllImport(JTAGLIB_PATH)]
        public static extern int JL_LockDriver();

        [DllImport(JTAGLIB_PATH)]
        public static extern int JL_UnlockDriver();

        [DllImport(JTAGLIB_PATH)]
        public static extern int JTAG_ConnectedToTarget(IntPtr deviceHandle);

        [DllImport(JTAGLIB_PATH)]
        public static extern int JTAG_GetVersionInfo(IntPtr deviceHandle, ref UInt64 versionInfo);

        [DllImport(JTAGLIB_PATH)]
        public static extern int JTAG_ResetTAP(IntPtr deviceHandle);

        [DllImport(JTAGLIB_PATH)]
        public static extern int JTAG_TAPCommand(IntPtr deviceHandle, UInt64 cpuMask, byte command, UInt64 numBits, Byte[] data);


		[DllImport(JTAGLIB_PATH)]		
		public static extern int JTAG_ShiftOutInData(IntPtr deviceHandle,
			byte[] OutBits,
			int numberOfBits,
			byte[] InBits);
		
				

		[DllImport(JTAGLIB_PATH)]
		public static extern int HDT_EnterHDTMode(IntPtr deviceHandle,
			UInt64 cpuMask);
		
		[DllImport(JTAGLIB_PATH)]
		public static extern int HDT_Misc(IntPtr deviceHandle,
			UInt64 cpuMask, UInt64 subFunction);

        [DllImport(JTAGLIB_PATH)]
        public static extern int HDT_NULLCommand(IntPtr deviceHandle,
            UInt64 cpuMask, UInt64 value);

		[DllImport(JTAGLIB_PATH)]
		public static extern int HDT_ExecuteCommand(IntPtr      deviceHandle,  
			UInt64 cpuMask, 
			byte command, UInt64 data);

		[DllImport(JTAGLIB_PATH)]
		public static extern int HDT_GetCommandResults(IntPtr      deviceHandle,  
			UInt64 cpuMask,
			ref UInt64 dataResult);

		/// <summary>
		/// [In][Out] makes the marshaler copy each BatchElement back into the managed array after
		/// the call, so the native side's results reach the caller.
		/// </summary>
		[DllImport(JTAGLIB_PATH)]
		public static extern int HDT_DoBatch(IntPtr deviceHandle,
			[In][Out] BatchElement[] batchElements, int size);

		[DllImport(JTAGLIB_PATH)]
		public static extern int SCAN_RetrieveData(IntPtr deviceHandle,
			UInt64 cpuMask, byte[] flopStates, int numberOfBits);

		[DllImport(JTAGLIB_PATH)]		
		public static extern int JTAG_GetNumberNodes(IntPtr deviceHandle,
				ref byte numberOfNodes);

		[DllImport(JTAGLIB_PATH)]		
		public static extern int JTAG_GetNumberCoresPerNode(IntPtr deviceHandle,
			ref byte numberOfCoresPerNodes);

		/// <summary>
		/// This yields the UInt64 mask for one node and core, in the form the cpuMask parameters of
		/// the HDT_ calls take.
		/// </summary>
		[DllImport(JTAGLIB_PATH)]		
		public static extern int JTAG_GetCPUMask(IntPtr deviceHandle,
			byte node, byte core, ref UInt64 cpuMask);

		[DllImport(JTAGLIB_PATH)]
		public static extern int JTAG_GetCoreEnabled(IntPtr deviceHandle,
			byte node, byte core, ref UInt64 enabled);
		
		[DllImport(JTAGLIB_PATH)]
		public static extern int HDT_FirstDBRdyNode(IntPtr deviceHandle, 
			ref byte node);

		[DllImport(JTAGLIB_PATH)]
		public static extern int HDT_GetDBReqAsserted(IntPtr deviceHandle,
			UInt64 cpuMask, ref bool DBRdyAsserted);

		[DllImport(JTAGLIB_PATH)]
		public static extern int JL_GetDeviceInfo(IntPtr deviceHandle, 
			ref DEVICE_INFO deviceInfo);

		[DllImport(JTAGLIB_PATH)]
		public static extern int HDT_FunctionControl(IntPtr deviceHandle,
			ref FUNCCTRL funcCtrl);

		[DllImport(JTAGLIB_PATH)]
		public static extern int HDT_Configuration(
			IntPtr      deviceHandle,  
			byte opType, 
			byte cfgType,
			ref UInt64 lCfgValue);

		/// <summary>
		/// The index is the negated status code: -4 maps to "Invalid Arguments". Entry 0 is never
		/// returned, because GetErrorMessage accepts only negative codes.
		/// </summary>
		private static string[] errorMsgs = 
			{
				"OK", 
				"General Failure",
				"Unitialized Device",
				"Invalid Device Type",
				"Invalid Arguments",
				"Invalid Bit Size",
				"No memory avialable",
				"Invalid Addr Type",
				"Load Library Fail",
				"Locate DLL Proc Fail",
				"Target Not Connected",
				"Driver Locked",
				"Invalid Unlocked",
                "Thread Locked",
				"Command Timed out",
				"Overflow error"
			};

		public static string GetErrorMessage(int errorCode)
		{
			// With 16 entries, only codes from -1 to -15 pass this check. Zero, positive codes and
			// anything below -15 fall to the out-of-range text, so the array index can't overflow.
			if (errorCode < 0 && errorCode > -errorMsgs.Length)
				return errorMsgs[-errorCode];
			else
				return "ErrorCode is out of range: " + errorCode;
		}

    }


	/// <summary>
	/// An exception class for JTagLib.
	/// </summary>
	public class JTagLibException : ApplicationException
    {
		/// <summary>
		/// Constructor for JTagLibException.
		/// </summary>
		public JTagLibException(string what) :  base(what)
		{
			// Each construction masks the invalid-operation exception again, so reporting a
			// library error also resets that part of the floating-point control word.
			FixForDotNetBug.TurnOffFPException();
		}

        /// <summary>Constructor for JTagLibException</summary>
        public JTagLibException(IntPtr handle) :
            base(JTagLibWrapper.GetErrorMessage(JTagLibWrapper.JL_GetLastErrorCode()))
        {
            // The base constructor runs first, so the library's last error code is read and turned
            // into text before the floating-point call.
            FixForDotNetBug.TurnOffFPException();
        }
    }

}
