/*
 * Checks a microcode patch image and loads it on the target. DoMicrocodePatch reads NB and SB IDs
 * from the image header and compares them with the PCI IDs that FindPCIDevices gets by probing
 * config space on bus 0. The user can stop at each warning. It then reads the patch ID register
 * and writes startAddress to register 300C0010020. The load counts as successful only if a second
 * read of the patch ID register matches the patch ID stored in the image. LoadToTargetMemory is a
 * separate step that copies a file into the target memory described by an SPBMemDisasmObj.
 */
using System;
using System.Collections;
using System.IO;
using System.Windows.Forms;
using LANLETRA.HDT.HDTLib;
using LANLETRA.HDT.Functions;
using LANLETRA.HDT.Functions.Memory;
using LANLETRA.HDT.Functions.PCB;
using LANLETRA.HDT.Functions.Registers;
using LANLETRA.HDT.Functions.JTAG;

namespace LANLETRA.HDT.Features.BinaryFileDownload
{
    public class BinaryFileDownloadController : IHDTController
    {
        public BinaryFileDownloadController()
            : base()
        {
        }

        // Patch microcode
        public bool DoMicrocodePatch(byte[] dataBytes, ulong startAddress)
        {
            // Retreive NB/SB ID on target computer
            // Verify NB/SB ID on target computer with ID retreived from MPB binary file
            //   prompt warning box if decide to continue the procedure
            // Preset Current NorthBridge base address, 300C0010_020
            int nbid = 0;
            int sbid = 0;
            int patchVersion, patchPackNo;

            // Both IDs are built big-endian from header bytes 16-19 and 20-23. For example, bytes
            // 12 34 56 78 give 0x12345678, and bytes FF FF FF FF overflow the int to -1.
            nbid = (int)((dataBytes[16] << 24) + (dataBytes[17] << 16) + (dataBytes[18] << 8) + (dataBytes[19]));
            sbid = (int)((dataBytes[20] << 24) + (dataBytes[21] << 16) + (dataBytes[22] << 8) + (dataBytes[23]));

            patchVersion = (int)dataBytes[26];
            patchPackNo = (int)dataBytes[27];

            int i;
            string s;

            // If this list is empty and the user continues, the loops below find no match, so each
            // defined ID leads to its mismatch prompt.
            ArrayList pciDevIDs = FindPCIDevices();
            if (pciDevIDs.Count == 0)
            {
               if (MessageBox.Show("PCI Device not found on the target computer."
                   + Environment.NewLine + Environment.NewLine
                   + "Continue Microcode Patch Procedure anyway?", "Microcodes Patch Warning",
                   MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.No)
               {
                   return false;
               }
            }

            // NB ID verification
            if (nbid != 0 && nbid != -1)
            {
                for (i = 0; i < pciDevIDs.Count; i++)
                {
                    if (nbid == (int)pciDevIDs[i])
                    {
                        break;
                    }
                }

                // The loop breaks early on a match, so i reaches Count only when no PCI ID equals
                // the header ID.
                if (i >= pciDevIDs.Count)
                {
                    s = String.Format("NB ID defined in Microcode Patch File = {0:x}, " + Environment.NewLine
                        + "which does not match with NB IDs on the target computer." + Environment.NewLine
                        + "Terminate Microcode Patch Procedure?", nbid);
                    // Yes here ends the procedure and is the default button. The not-defined
                    // prompts use No as their default, and No there also ends it.
                    if (DialogResult.Yes == MessageBox.Show(s, "Microcodes Patch Error",
                       MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1))
                    {
                        return false;
                    }
                }
            }
            else
            {
                s = "North Bridge ID Not Defined in Microcode Patch File Imported." + Environment.NewLine
                    + "Unable to Authenticate MPB Data using NB ID." + Environment.NewLine + Environment.NewLine
                    + "Continue Microcode Patch without NB Authentication?";
                if (System.Windows.Forms.DialogResult.No == MessageBox.Show(s, "Microcodes Patch Warning",
                    MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2))
                {
                    return false;
                }
            }

            // SB ID verification
            if (sbid != 0 && sbid != -1)
            {
                for (i = 0; i < pciDevIDs.Count; i++)
                {
                    if (sbid == (int)pciDevIDs[i])
                    {
                        break;
                    }
                }

                if (i >= pciDevIDs.Count)
                {
                    s = String.Format("SB ID defined in Microcode Patch File = {0:x}, " + Environment.NewLine
                        + "which does not match with NB IDs on the target computer." + Environment.NewLine
                        + "Terminate Microcode Patch Procedure?", sbid);
                    if (DialogResult.Yes == MessageBox.Show(s, "Microcodes Patch Error",
                       MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1))
                    {
                        return false;
                    }
                }
            }
            else
            {
                s = "South Bridge ID Not Defined in Microcode Patch File Imported." + Environment.NewLine
                    + "Unable to Authenticate MPB Data using SB ID." + Environment.NewLine + Environment.NewLine
                    + "Continue Microcode Patch without NB Authentication?";
                if (System.Windows.Forms.DialogResult.No == MessageBox.Show(s, "Microcodes Patch Warning",
                    MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2))
                {
                    return false;
                }
            }

            Register regTemp;  // MsrUCodeRev (MSR008B) Patch ID register
            regTemp = Platform.Current[0, 0].RegisterArray.RegByID("3000000008B");
            if (regTemp == null)
                return false;
            if (!regTemp.ReadTarget())  // check existing microcode patch id
                return false;
            ulong currentPatchId = regTemp.Value;

            // A zero register value means no patch is present, so the overwrite prompt is skipped.
            if (currentPatchId > 0)
            {
                s = "Microcode with 'Patch ID = {0:x}' " + Environment.NewLine + "already existed in system." + Environment.NewLine + Environment.NewLine 
                    + "Do you want to overwrite it?";
                s = String.Format(s, currentPatchId);
                if (DialogResult.No == MessageBox.Show(s, "Microcodes Patch Warning",
                    MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2))
                {
                    return false;
                }
            }
            
            Register regNBBaseAddr300C0010020;   // 300C0010_020
            regNBBaseAddr300C0010020 = Platform.Current[0, 0].RegisterArray.RegByID("300C0010020");
            if (regNBBaseAddr300C0010020 == null)
                return false;
            // This write goes to the target. The patch ID register read before it is read again
            // right after it to see what the target now reports.
            regNBBaseAddr300C0010020.Value = startAddress;
            if (!regNBBaseAddr300C0010020.WriteTarget())  //update to PCB's cache. Write value to target
                return false;

            // Read Current Patch ID
            if (!regTemp.ReadTarget())
                return false;
            ulong id = 0;
            // BitConverter reads header bytes 4-7 in the platform's byte order, unlike the manual
            // big-endian assembly used for the bridge IDs.
            id = BitConverter.ToUInt32(dataBytes, 4);
            ulong currentPatchID = regTemp.Value;
            // A patch ID that does not match ends the procedure with an error box, even though the
            // address write above succeeded.
            if (id != currentPatchID)
            {
                s = String.Format("Patch ID defined in Microcode Patch File = {0:x}" + Environment.NewLine, id);
                string s1 = String.Format("Patch ID retrieved from the target system = {0:x}" + Environment.NewLine, currentPatchID);
                s = s + s1 + "Microcode Patch Procedure failed!";
                MessageBox.Show(s, "Microcodes Patch Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            // Microcode patch succeeded, notify user
            MessageBox.Show("Microcode Patch loaded successfully." + Environment.NewLine + Environment.NewLine,
                    "Microcodes Patch status", MessageBoxButtons.OK);
            return true;
        }

        // Find PCI devices on Target computer
        public ArrayList FindPCIDevices()
        {
            ulong ul, id = 0;
            ArrayList devIDs = new ArrayList();
            // Probes device numbers 0-31 on bus 0 through the PCI configuration address port 0xCF8
            // and data port 0xCFC.
            for (int i = 0; i < 32; i++)
            {
                // Build PCI address. 0x80000000 plus bus 0, Device IDs: 0-31, plus 0x100, Reg. 0x00
                ul = (ulong)0x80000000 + (ulong)((i << 11)) + (ulong)0x100;
                JTagLib.Current.HDT_Write(JTagLib.Current.GetCpuMask(0, 0), 0x5, 0xCF8, 32, ul);
                id = JTagLib.Current.HDT_Read(JTagLib.Current.GetCpuMask(0, 0), 0x05, 0xCF8+4, 32);
                // A read of all ones means no device answered. Found IDs are stored as int so they
                // compare directly with the int bridge IDs in DoMicrocodePatch.
                if (id != 0xFFFFFFFF)
                {
                    devIDs.Add((int)id);
                }
            }
            return devIDs;
        }

        // Download updated microcode binary file to target computer's memory
        public uint LoadToTargetMemory(string filename, SPBMemDisasmObj memObj)
        {
            FileStream fileStream = new FileStream(filename, FileMode.Open, FileAccess.Read);
            byte[] fileBytes = new byte[fileStream.Length];
            // A dummy buffer sized to the file is created only when memObj has no bytes yet.
            // Otherwise memObj keeps its existing size.
            if (memObj.NumOfBytes == 0)
            {
                memObj.CreateDummyBuffer((uint)fileStream.Length);
            }
            fileStream.Read(fileBytes, 0, (int)fileStream.Length);
            memObj.SetMemBytes(0, fileBytes, true);
            memObj.WriteTarget();
            fileStream.Close();
            // Returns memObj's byte count, which is not always the file length when memObj already
            // had a buffer.
            return memObj.NumOfBytes;
        }
   }
}
