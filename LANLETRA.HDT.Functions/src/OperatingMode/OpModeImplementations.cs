using System;
using System.Collections;
using LANLETRA.HDT.Functions.PCB;
using LANLETRA.HDT.Functions.Registers;
using log4net;

namespace LANLETRA.HDT.Functions.OperatingMode
{
    /// <summary>
    /// Implements 32-bit mode. 
    /// Can be used by both Legacy 32-bit Protected Mode (Family 5 - 7)
    /// and the Compatible 32-bit Mode  (Family 8 and 9) 
    /// These modes should share as much code as possible.
    /// </summary>
    public class OpMode32Bits : OpMode
    {
        public OpMode32Bits(OP_MODE_TYPE opModeType, Hashtable regList, PCB.Core core)
        {
            m_eTypeOpMode = opModeType;
            m_RegList = regList;
            m_Core = core;
        }

        #region Translation paramater structures
        PageTrans2M m_pageTrans2M = new PageTrans2M();
        PageTrans4K m_pageTrans4K = new PageTrans4K();

        PageTrans2MPAE m_pageTrans2MPAE = new PageTrans2MPAE();
        PageTrans4KPAE m_pageTrans4KPAE = new PageTrans4KPAE();

        PageTrans4M m_pageTrans4M = new PageTrans4M();
        PageTrans4KNonPAE m_pageTrans4KNonPAE = new PageTrans4KNonPAE();
        #endregion  // Translation paramater structures

        #region Translation methods
        /// \details
        /// 
        /// For more information see section 14.5 
        /// of the LANLETRA64 Architecture Programmer's Manual, Volume 2: System Programming, 
        /// pub. #24593, rev. 3.13, Dec. 2006
        /// 
        /// Translate the Linear Address Space to the Physical Address Space in 64-bit Long mode.
        /// See APM Vol. 2 pg 208 in the 5.6 IA-32e Mode subchapter.  5.6 is 64bit (paging disabled) and IA-32e mode (paging
        /// enabled) rev 3.12.
        protected PageTranslationInfo LinToPhysTrans_64(UInt64 qwLinearAddr, ref UInt64 qwTblUpBoundLinAddr, ref UInt64 qwPhysAddr,
                                      out bool result)
        {
            result = true;
            m_ErrorMsg = null;
            m_bUpdatePhysType = true;

            // Initialize all global variables to zero for APM translation info
            m_pageTrans4K.BaseAddress[0] = 0;
            m_pageTrans4K.TableEntry[0] = 0;
            m_pageTrans4K.Offset[0] = 0;

            m_pageTrans4K.BaseAddress[1] = 0;
            m_pageTrans4K.TableEntry[1] = 0;
            m_pageTrans4K.Offset[1] = 0;

            m_pageTrans4K.BaseAddress[2] = 0;
            m_pageTrans4K.TableEntry[2] = 0;
            m_pageTrans4K.Offset[2] = 0;

            m_pageTrans4K.BaseAddress[3] = 0;
            m_pageTrans4K.TableEntry[3] = 0;
            m_pageTrans4K.Offset[3] = 0;

            m_pageTrans4K.BaseAddress[4] = 0;
            m_pageTrans4K.TableEntry[4] = 0;
            m_pageTrans4K.Offset[4] = 0;
            /*-------------------INITIALIZE COMPLETE -------------------------------*/

            //Locate address of Base Outer Structure :  PML4/CR3 register. ASSUMPTION PML4 present in all family of Processors
            //PML4 Base Address = Contents of CR3 & Physical Address/Mask 000F_FFFF_FFFF_F000h
            UInt64 qBaseAddrPML4 = (((Register)(m_RegList["2000000010A"])).Value & Convert.ToUInt64("000FFFFFFFFFF000",16));

            //T=1 GB => 2^30 Bytes of address.
            //Locate Base Address of PDP Structure
            //PML4 Index = Based on Figure 14 on page 144 of APM Volume 2, PML4 index is from 47:39(9 bits).
            //Address of PML4 Entry = PML4 Base Address + (PML4 index << 3).  Note, 3 bits for 8 bytes.
            //Address of PML4 Entry =  PML4 Base Address + ((GetBits(Linear Address,47,39)  <<  3)
            UInt64 qbaseAddrPDPTRegIndex = (qwLinearAddr & Convert.ToUInt64("0000FF8000000000",16)) >> 36;
            UInt64 qbaseAddrPDPTRegContent = 0;
            // Each step records base, entry and offset before result is checked, so a failed read
            // still leaves the partial walk in the returned structure.
            result &= DefineTable(qBaseAddrPML4, qbaseAddrPDPTRegIndex, ref qbaseAddrPDPTRegContent);
            
            m_pageTrans4K.BaseAddress[0] = qBaseAddrPML4;
            m_pageTrans4K.TableEntry[0] = qbaseAddrPDPTRegContent;
            m_pageTrans4K.Offset[0] = qbaseAddrPDPTRegIndex;
            // When the table read fails, no error message is set here and qwPhysAddr is left as it
            // came in.
            if (!result)
            {
                return (m_pageTrans4K);
            }

            //Bit 0 of PML4 should be present.
            if ((qbaseAddrPDPTRegContent & Convert.ToUInt64("0000000000000001",16)) < 1)
            {
                m_ErrorMsg = "Page Map L4 Table entry does not exist.";
                qwPhysAddr = qwLinearAddr;
                result = false;
                return (m_pageTrans4K);
            }

            //Locate the base address of PDPT Entry: PDBase.
            //Using bit 51:12 of PML4 to locate PDP Base Address.
            UInt64 qbaseAddrPDP = qbaseAddrPDPTRegContent & Convert.ToUInt64(0x000FFFFFFFFFF000);
            
            //Locate address of PDP entry PDE
            //Based on Figure 14 of APM Volume 2. PDE(Page Directory) is located at bit(Linear Address) 38:30.
            UInt64 qbaseAddrPDRegIndex = (qwLinearAddr & Convert.ToUInt64("0000007FC0000000",16)) >> 27;
            UInt64 qbaseAddrPDRegContent = 0;
            result &= DefineTable(qbaseAddrPDP, qbaseAddrPDRegIndex, ref qbaseAddrPDRegContent);
            
            m_pageTrans4K.BaseAddress[1] = qbaseAddrPDP;
            m_pageTrans4K.TableEntry[1] = qbaseAddrPDRegContent;
            this.m_pageTrans4K.Offset[1] = qbaseAddrPDRegIndex;

            if (!result)
            {
                return (m_pageTrans4K);
            }
            
            //Bit 0 of PDP should be present, so let us check bit zero
            if ((qbaseAddrPDRegContent & Convert.ToUInt64("0000000000000001",16)) < 1)
            {
                m_ErrorMsg = "Page Directory Pointer Table entry does not exist.";
                qwPhysAddr = qwLinearAddr;
                result = false;
                return (m_pageTrans4K);
            }

            //Now Locate Base of Page Directory Table.
            //Locate Base Address bits 51:12 bits. 
            UInt64 qwBaseAddrPD = qbaseAddrPDRegContent & Convert.ToUInt64(0x000FFFFFFFFFF000);

            //Locate address PD entry in the Page Directory Table
            //Based on Figure 14 of APM Volume 2. PDE is located at bit(Linear Address) 29:21.
            UInt64 qbaseAddrPDEntryRegIndex = (qwLinearAddr & Convert.ToUInt64("000000003FE00000",16)) >> 18;
            UInt64 qbaseAddrPDEntryRegContent = 0;
            result &= DefineTable(qwBaseAddrPD, qbaseAddrPDEntryRegIndex, ref qbaseAddrPDEntryRegContent);
 
            m_pageTrans4K.BaseAddress[2] = qwBaseAddrPD;
            m_pageTrans4K.TableEntry[2] = qbaseAddrPDEntryRegContent;
            this.m_pageTrans4K.Offset[2] = qbaseAddrPDEntryRegIndex;
            if (!result)
            {
                return (m_pageTrans4K);
            }

            //Bit 0 of PD should be present, so let us check bit zero and PS
            if ((qbaseAddrPDEntryRegContent & Convert.ToUInt64("0000000000000001",16)) < 1)
            {
                // Even on failure the page size is reported, taken from the PS bit of the
                // not-present entry, so the caller can size the region it skips.
                m_nPageSizeInKB = 4;
				//check if the PS bit is set, and if so, 
				//then we will assume this invalid entry was a 2MB, rather than 4KB
                if ((qbaseAddrPDEntryRegContent & Convert.ToUInt64("00000080",16)) > 0)
                {
                    m_nPageSizeInKB = 2048;
                }
                m_ErrorMsg = "Page Directory Table entry does not exist.";
                qwPhysAddr = qwLinearAddr;
                result = false;
                return (m_pageTrans4K);
            }

            //Check if we have a 2M destination page, then we have extra bit Field.
            //Is it 2MB or 4k page. pdEntry.ps=1 then we have 2MB.  Else 4K.
            //Bit 7 : PS : Page Size
            if ((qbaseAddrPDEntryRegContent & Convert.ToUInt64("0000000000000080",16)) > 0)
            {
                //Bit 7 of PD,=> 2M ,
                m_pageTrans2M.BaseAddress[0] = qBaseAddrPML4;
                m_pageTrans2M.TableEntry[0] = qbaseAddrPDPTRegContent;
                m_pageTrans2M.Offset[0] = qbaseAddrPDPTRegIndex;
                m_pageTrans2M.BaseAddress[1] = qbaseAddrPDP;
                m_pageTrans2M.TableEntry[1] = qbaseAddrPDRegContent;
                this.m_pageTrans2M.Offset[1] = qbaseAddrPDRegIndex;
                m_pageTrans2M.BaseAddress[2] = qwBaseAddrPD;
                m_pageTrans2M.TableEntry[2] = qbaseAddrPDEntryRegContent;
                m_pageTrans2M.Offset[2] = qbaseAddrPDEntryRegIndex;
                m_nPageSizeInKB = 2048;
                // The frame keeps bits 51:21; the low 21 bits of the linear address become the
                // offset. Example: entry 0x4000_0083 and linear 0x0012_3456 give physical
                // 0x4012_3456.
                UInt64 qwFrame = qbaseAddrPDEntryRegContent & Convert.ToUInt64("000FFFFFFFE00000",16);
                m_pageTrans2M.BaseAddress[3] =  qwFrame;
                // The upper bound is computed only after the page size is set, since it depends on
                // m_nPageSizeInKB.
                qwTblUpBoundLinAddr = GetFrameMaxLinearAddr(qwLinearAddr);
                UInt64 offset = qwLinearAddr & Convert.ToUInt64("00000000001FFFFF",16);
                m_pageTrans2M.Offset[3] = offset;
                qwPhysAddr = qwFrame | offset;
                m_pageTrans2M.TableEntry[3] = qwPhysAddr;
                return (m_pageTrans2M);
            }

            /*-----------------------------------------------------*/
            //If we get a 4K destination Page... then PDentry.ps=0...

            m_nPageSizeInKB = 4;
            //We have 4K, Page.  PageDirectoryPage = Base Address Bit51:12
            //Locate Base Address bits 51:12 bits.  
            UInt64 qwBaseAddrPDEntry = qbaseAddrPDEntryRegContent & Convert.ToUInt64("000FFFFFFFFFF000",16);
            m_pageTrans4K.BaseAddress[3] = qwBaseAddrPDEntry;
            //Next bits 20:12 are for Page Index.
            //Page Index = Linear Address Bits 20:12.
            UInt64 qbaseAddrPTDRegIndex = ((qwLinearAddr) & Convert.ToUInt64("00000000001FF000",16)) >> 9;
            m_pageTrans4K.Offset[3] = qbaseAddrPTDRegIndex;

            //Then find Base Address of final Page
            UInt64 qbaseAddrPTDRegContent = 0;
            result &= DefineTable(qwBaseAddrPDEntry, qbaseAddrPTDRegIndex, ref qbaseAddrPTDRegContent);
            m_pageTrans4K.TableEntry[3] = qbaseAddrPTDRegContent;
            if (!result)
            {
                return (m_pageTrans4K);
            }

            //Bit 0 of PD Entry should be present, so let us check bit zero...
            if ((qbaseAddrPTDRegContent & Convert.ToUInt64("0000000000000001",16)) < 1)
            {
                m_ErrorMsg = "Page Table entry does not exist.";
                result = false;
                qwPhysAddr = qwLinearAddr;
                return (m_pageTrans4K);
            }

            //We know that finally lets us remove zero's and get Page Base
            qbaseAddrPTDRegContent = qbaseAddrPTDRegContent & Convert.ToUInt64("000FFFFFFFFFF000",16);
            m_pageTrans4K.BaseAddress[4] = qbaseAddrPTDRegContent;
            //We have linear address that starts at bit 11 and ends at bit 0.
            qwTblUpBoundLinAddr = GetFrameMaxLinearAddr(qwLinearAddr);
            //Linear Address End for Page = Linear Address & 0000 0000 0000 0FFF.
            UInt64 physOffset = qwLinearAddr & Convert.ToUInt64("0000000000000FFF",16);
            m_pageTrans4K.Offset[4] = physOffset;
            // The frame keeps bits 51:12 and the low 12 bits come from the linear address; frame
            // 0x5000 and linear 0x1234 give 0x5234.
            qwPhysAddr = qbaseAddrPTDRegContent | physOffset;
            m_pageTrans4K.TableEntry[4] = qwPhysAddr;
            return (m_pageTrans4K);

        } // LinToPhysTrans_64


        /// <see cref="OpMode.LinToPhys(UInt64, ref UInt64, ref UInt64)"/>
        protected override bool LinToPhys(UInt64 qwLinearAddr,
                                          ref UInt64 qwTblUpBoundLinAddr, ref UInt64 qwPhysAddr)
        {
            bool result = true;
            // COMPATIBLE_32 uses the four-level long-mode walk; other 32-bit types use the legacy
            // PAE or non-PAE walk.
            if (m_eTypeOpMode == OP_MODE_TYPE.COMPATIBLE_32)
            {
                LinToPhysTrans_64(qwLinearAddr, ref qwTblUpBoundLinAddr, ref qwPhysAddr, out result);
            }
            else
            {
                LinToPhysTrans(qwLinearAddr, ref qwTblUpBoundLinAddr, ref qwPhysAddr, out result);
            }
            return result;
        }
        /// <see cref="OpMode.LinToPhysWithPageInfo(UInt64, ref UInt64, ref UInt64, out bool)"/>
        protected override PageTranslationInfo LinToPhysWithPageInfo(UInt64 qwLinearAddr, ref UInt64 qwTblUpBoundLinAddr,
                                  ref UInt64 qwPhysAddr, out bool result)
        {
            // COMPATIBLE_32 uses the long-mode walk as in LinToPhys; otherwise this calls the virtual
            // LinToPhysTrans, so in OpMode64Bits it runs the long-mode walk for the page-info path.
            PageTranslationInfo pg;
            if (m_eTypeOpMode == OP_MODE_TYPE.COMPATIBLE_32)
            {
                pg = LinToPhysTrans_64(qwLinearAddr, ref qwTblUpBoundLinAddr, ref qwPhysAddr, out result);
            }
            else
            {
                pg = LinToPhysTrans(qwLinearAddr, ref qwTblUpBoundLinAddr, ref qwPhysAddr, out result);
            }
            return pg;
        }
        /// <see cref="OpMode.LinToPhys(UInt64, ref UInt64, ref UInt64)"/>
        protected virtual PageTranslationInfo LinToPhysTrans(UInt64 qwLinearAddr,
                                          ref UInt64 qwTblUpBoundLinAddr, ref UInt64 qwPhysAddr, out bool result)
        {
            // Initialize external parameters
            m_pageTrans4KPAE.BaseAddress[0] = 0;
            m_pageTrans4KPAE.TableEntry[0] = 0;
            m_pageTrans4KPAE.Offset[0] = 0;
            m_pageTrans4KPAE.BaseAddress[1] = 0;
            m_pageTrans4KPAE.TableEntry[1] = 0;
            m_pageTrans4KPAE.Offset[1] = 0;
            m_pageTrans4KPAE.BaseAddress[2] = 0;
            m_pageTrans4KPAE.TableEntry[2] = 0;
            m_pageTrans4KPAE.Offset[2] = 0;
            m_pageTrans4KPAE.BaseAddress[3] = 0;
            m_pageTrans4KPAE.TableEntry[3] = 0;
            m_pageTrans4KPAE.Offset[3] = 0;


            m_pageTrans4KNonPAE.BaseAddress[0] = 0;
            m_pageTrans4KNonPAE.TableEntry[0] = 0;
            m_pageTrans4KNonPAE.Offset[0] = 0;
            m_pageTrans4KNonPAE.BaseAddress[1] = 0;
            m_pageTrans4KNonPAE.TableEntry[1] = 0;
            m_pageTrans4KNonPAE.Offset[1] = 0;
            m_pageTrans4KNonPAE.BaseAddress[2] = 0;
            m_pageTrans4KNonPAE.TableEntry[2] = 0;
            m_pageTrans4KNonPAE.Offset[2] = 0;


            result = true;

            m_ErrorMsg = null;
            // Protection on with paging off means no page walk: the physical address equals the
            // linear address and a NoPage result is returned.
            if (((Register)m_RegList["20000000000"]).GetFieldValue("CR0_PE") > 0 &&
                ((Register)m_RegList["20000000000"]).GetFieldValue("CR0_PG") < 1
                )
            {   // Real mode and flat mode are all IDENTICAL.
                qwTblUpBoundLinAddr = qwLinearAddr | 0xFFF;
                qwPhysAddr = qwLinearAddr;
                return (new NoPage());
            }


            m_bUpdatePhysType = true;

            // The physical width starts at 32 and is widened only by PAE below or by the 4 MB
            // branch for later families.
            m_nPhysAddrWidthInBits = 32;    // Higher adders are in MAX_PHYS_ADDR


            if (((Register)m_RegList["20000000001"]).GetFieldValue("Physical Addr Exts") > 0)
            {
                // The PAE flag is valid only in protected mode.
                m_nPhysAddrWidthInBits = 36;
                // Families above 7 report a 52-bit physical width under PAE.
                if (m_Core.Node.Family > 7)
                {
                    // Support 52-bit addresses of family 10h 
                    //     and up.  See APM Volume 2, page 132.
                    m_nPhysAddrWidthInBits = 52;
                }

                // Get PDPT base address from CR3 (mask off incomplete bits)
                UInt64 qwPdptBaseAddr =
                    (((Register)m_RegList["2000000010A"]).Value & 0xFFFFFFE0);

                // Has address index into the PDPT (32 bits - address looks like
                //   2-bit:9-bit:9-bit:12-bit)
                UInt64 qwPdptIndex = (qwLinearAddr & 0xC0000000) >> 27;

                // Read table base address from PDPT
                UInt64 qwPdAddr = 0;
                result &= DefineTable(qwPdptBaseAddr, qwPdptIndex, ref qwPdAddr);

                m_pageTrans4KPAE.BaseAddress[0] = qwPdptBaseAddr;
                m_pageTrans4KPAE.TableEntry[0] = qwPdAddr;
                m_pageTrans4KPAE.Offset[0] = qwPdptIndex;

                if (!result)
                {
                    return (m_pageTrans4KPAE);
                }
                if ((qwPdAddr & 0x1) < 1)
                {
                    m_ErrorMsg = "Page Directory Pointer Table entry does not exist.";
                    qwPhysAddr = qwLinearAddr;
                    result = false;
                    return (m_pageTrans4KPAE);
                }

                // Get base of PDT
                UInt64  pdtBaseAddr = qwPdAddr & 0x000FFFFFFFFFF000UL;

                // Get PDT offset
                UInt64 pdtOffset = (qwLinearAddr & 0x3FE00000) >> 18;

                // Read PDT entry
                UInt64 pdEntry = 0;
                result &= DefineTable(pdtBaseAddr, pdtOffset, ref pdEntry);

                m_pageTrans4KPAE.BaseAddress[1] = pdtBaseAddr;
                m_pageTrans4KPAE.TableEntry[1] = pdEntry;
                this.m_pageTrans4KPAE.Offset[1] = pdtOffset; 

                if (!result)
                {
                    return (m_pageTrans4KPAE);
                }
                if ((pdEntry & 0x1) < 1)
                {
                    m_ErrorMsg = "Page Directory Table entry does not exist.";
                    qwPhysAddr = qwLinearAddr;
                    result = false;
                    return (m_pageTrans4KPAE);
                }

                // Bit 7 (PS) of the PD entry selects a 2 MB page; the walk then has three steps
                // rather than four.
                if ((pdEntry & 0x80) > 0)
                {
                    // 2 MB page translation
                    m_pageTrans2MPAE.BaseAddress[0]   = qwPdptBaseAddr;
                    m_pageTrans2MPAE.TableEntry[0] = qwPdAddr;
                    m_pageTrans2MPAE.Offset[0] = qwPdptIndex;

                    m_pageTrans2MPAE.BaseAddress[1] = pdtBaseAddr;
                    m_pageTrans2MPAE.TableEntry[1] = pdEntry;
                    this.m_pageTrans2MPAE.Offset[1] = pdtOffset;
                    m_nPageSizeInKB = 2048;
                    // The frame keeps bits 51:21, so frame 0x0040_0000 and linear 0x0012_3456 give
                    // 0x0052_3456.
                    UInt64 frame = pdEntry & 0x000FFFFFFFE00000UL;

                    // Save offset of PTD and output the addr
                    m_pageTrans2MPAE.BaseAddress[2] = frame;
                    qwTblUpBoundLinAddr = GetFrameMaxLinearAddr(qwLinearAddr);
                    UInt64 offset = qwLinearAddr & 0x1FFFFF;
                    m_pageTrans2MPAE.Offset[2] = offset;
                    qwPhysAddr = frame | offset;
                    m_pageTrans2MPAE.TableEntry[2] = qwPhysAddr;
                    return (m_pageTrans2MPAE);
                }

                else
                {
                    m_nPageSizeInKB = 4;

                    // The PD entry's bits 51:12 are reused here as the page table base; the
                    // variable now holds the PT, not the PDT.
                    pdtBaseAddr = pdEntry & 0x000FFFFFFFFFF000UL;
                    m_pageTrans4KPAE.BaseAddress[2] = pdtBaseAddr;

                    // Get PTE offset
                    pdtOffset = (qwLinearAddr & 0x001FF000) >> 9;
                    m_pageTrans4KPAE.Offset[2] = pdtOffset;

                    // Read PT entry
                    UInt64 ptEntry = 0;
                    result &= DefineTable(pdtBaseAddr, pdtOffset, ref ptEntry);
                    m_pageTrans4KPAE.TableEntry[2] = ptEntry;

                    if (!result)
                    {
                        return (m_pageTrans4KPAE);
                    }
                    if ((ptEntry & 0x1) < 1)
                    {
                        m_ErrorMsg = "Page Table entry does not exist.";
                        result = false;
                        qwPhysAddr = qwLinearAddr;
                        return (m_pageTrans4KPAE);
                    }

                    // Clear off the reserved bits
                    ptEntry &= 0x000FFFFFFFFFF000UL;
                    m_pageTrans4KPAE.BaseAddress[3] = ptEntry;

                    // Save offset of Page and output the physical addr
                    qwTblUpBoundLinAddr = GetFrameMaxLinearAddr(qwLinearAddr);
                    UInt64 offset = qwLinearAddr & 0xFFF;
                    m_pageTrans4KPAE.Offset[3] = offset;
                    qwPhysAddr = ptEntry | offset;
                    m_pageTrans4KPAE.TableEntry[3] = qwPhysAddr;
                    return (m_pageTrans4KPAE);
                }
            }
            else    // Non-PAE Mode
            {
                // Get page base addr (CSAddress)
                UInt64 pdtBaseAddr =
                    (((Register)m_RegList["2000000010A"]).Value & 0xFFFFF000) & 0xFFFFFFFF;

                // Get PDT offset
                UInt64 pdtOffset = (qwLinearAddr & 0xFFC00000) >> 20;
                // Read PDT entry
                UInt64 pdEntry = 0;
                result &= DefineTable(pdtBaseAddr, pdtOffset, ref pdEntry);
                m_pageTrans4KNonPAE.BaseAddress[0] = pdtBaseAddr;
                m_pageTrans4KNonPAE.TableEntry[0] = pdEntry;
                m_pageTrans4KNonPAE.Offset[0] = pdtOffset;

                if (!result)
                {
                    return (m_pageTrans4KNonPAE);
                }
                // On a not-present PD entry, the PS bit still decides whether 4 KB or 4 MB is
                // reported as the page size.
                if ((pdEntry & 0x1) < 1)
                {
                    m_nPageSizeInKB = 4;
                    if ((pdEntry & 0x80) > 0)
                    {
                        m_nPageSizeInKB = 4096;
                    }
                    m_ErrorMsg = "Page Directory Table entry does not exist.";
                    qwPhysAddr = qwLinearAddr;
                    result = false;
                    return (m_pageTrans4KNonPAE);
                }

                // Check PDE bit 7 for PSE
                if ((pdEntry & 0x80) > 0)
                {
                    m_pageTrans4M.BaseAddress[0] = pdtBaseAddr;
                    m_pageTrans4M.TableEntry[0] = pdEntry;
                    m_pageTrans4M.Offset[0] = pdtOffset;

                    // Families above 7 report a 40-bit physical width for 4 MB pages only; the 4
                    // KB non-PAE path keeps 32.
                    if (m_Core.Node.Family > 7)
                    {
                        // Support larger addresses of family 10h 
                        //     and up.  Note, this is not in bits for PDE!
                        // arragement of page table.  Note, this is set
                        // only for 4mb and not paged!
                        m_nPhysAddrWidthInBits = 40;
                    }

                    // 4 MB page translation
                    m_nPageSizeInKB = 4096;
                    // The frame keeps bits 31:22 and the low 22 bits are the offset; frame
                    // 0x0080_0000 and linear 0x0012_3456 give 0x0092_3456.
                    UInt64 frame = (pdEntry & 0xFFC00000);
                    m_pageTrans4M.BaseAddress[1] = frame;
                    qwTblUpBoundLinAddr = GetFrameMaxLinearAddr(qwLinearAddr);
                    UInt64 offset = qwLinearAddr & 0x3FFFFF;
                    m_pageTrans4M.Offset[1] = offset;
                    qwPhysAddr = frame | offset;
                    m_pageTrans4M.TableEntry[1] = qwPhysAddr;
                    return (m_pageTrans4M);
                }

                m_nPageSizeInKB = 4;    // Page size = 4KB = 2^(10+2) (offset of 10+2 bits)
                pdtBaseAddr = pdEntry & 0xFFFFF000;
                m_pageTrans4KNonPAE.BaseAddress[1] = pdtBaseAddr;

                // Get PTE offset
                pdtOffset = (qwLinearAddr & 0x3FF000) >> 10;
                m_pageTrans4KNonPAE.Offset[1] = pdtOffset;

                // Read PT entry
                UInt64 ptEntry = 0;
                result &= DefineTable(pdtBaseAddr, pdtOffset, ref ptEntry);
                m_pageTrans4KNonPAE.TableEntry[1] = ptEntry;

                if (!result)
                {
                    return (m_pageTrans4KNonPAE);
                }
                if ((ptEntry & 0x1) < 1)
                {
                    m_ErrorMsg = "Page Table entry does not exist.";
                    qwPhysAddr = qwLinearAddr;
                    result = false;
                    return (m_pageTrans4KNonPAE);
                }

                // Clear off the 20-bit address in PTE.
                ptEntry &= 0xFFFFF000;
                m_pageTrans4KNonPAE.BaseAddress[2] = ptEntry;

                // Save offset of Page and output the 32-bit physical addr
                qwTblUpBoundLinAddr = GetFrameMaxLinearAddr(qwLinearAddr);
                UInt64 offset2 = qwLinearAddr & 0xFFF;
                m_pageTrans4KNonPAE.Offset[2] = offset2;
                qwPhysAddr = ptEntry | offset2;
                m_pageTrans4KNonPAE.TableEntry[2] = qwPhysAddr;
                return (m_pageTrans4KNonPAE);
            }
        }

        /// <see cref="OpMode.LogToLin"/>
        protected override bool LogToLinTrans(UInt64 qwSelector, UInt64 qwOffset,
                                              ref UInt64 qwTblUpBoundLinAddr,
                                              ref UInt64 qwLinearAddr)
        {
            // The list receives the segment base at index 0 and the table upper bound at index 1;
            // only index 1 is passed back.
            ArrayList translationInfo = new ArrayList();
            bool result = LogToLinTrans(qwSelector, qwOffset, ref translationInfo, ref qwLinearAddr);
            qwTblUpBoundLinAddr = (UInt64)translationInfo[1];
            return result;
        }

        /// <summary>
        /// 32 bit Protected Mode
        /// Calculates Linear Address Given Selector and Offset
        /// for Intel and LANLETRA64. Calling Function gets information on Table Entry
        /// and accesses control bits for granularity.  Linear Address is returned
        /// and GDT base adder is determined by table indicator bit 2.
        /// </summary>
        /// <param name="qwSelector">Selector</param>
        /// <param name="qwOffset">Offset within Selector Segment</param>
        /// <param name="translationInfo">Receives the segment base and the table upper bound of the translation</param>
        /// <param name="qwLinearAddr">Calculted Linear Address</param>
        /// <returns>true, if success; Otherwise, false.</returns>
        protected override bool LogToLinTrans(UInt64 qwSelector, UInt64 qwOffset, 
                                              ref ArrayList translationInfo,
                                              ref UInt64 qwLinearAddr)

        {
            UInt64 qbaseAddrPT;
            UInt64 qbaseAddr1 = 0, qbaseAddr2 = 0, qbaseAddr3 = 0;

            ulong qwTblUpBoundLinAddr = 0;
            ulong dwHighWordStep3 = UInt64.MaxValue;
            ulong dwFullAddr = UInt64.MaxValue;
            m_bUpdatePhysType = true;

            m_ErrorMsg = null;
            /*--------------YES Some extra Logic thrown in to  check  if we are really in some
             * estrange mode which is basically in real mode but accessing a protected mode data segment sholud keep 
             * address 16 bit----------*/
            if (((Register)m_RegList["20000000000"]).GetFieldValue("CR0_PE") < 1 ||
                ((Register)m_RegList["10000000008"]).GetFieldValue("VM") > 0) 
            {
                
                qwLinearAddr = ((qwSelector << 4) + qwOffset);

                // Every return path adds exactly two items, because callers read index 1 without
                // checking the count.
                translationInfo.Add(dwHighWordStep3);
                translationInfo.Add(qwTblUpBoundLinAddr);

                return (true);
            }

            /*****************************************/


            //If processor does not use Segmentation and if we dont have 32bit address.
            if (((Register)m_RegList["20000000000"]).GetFieldValue("CR0_PE") > 0 &&
                ((Register)m_RegList["20000000000"]).GetFieldValue("CR0_PG") < 1) 
            {   // Real mode and flat mode are all IDENTICAL.
                
                // With paging off, the linear address is the CS base plus the offset, read from
                // the target rather than from the cached list.
                Register reg = this.m_Core.RegisterArray.RegByID("200000000A1");
                if(reg.ReadTarget())
                {
                    qwLinearAddr = qwOffset + reg.Value;
                    translationInfo.Add(dwHighWordStep3);
                    translationInfo.Add(qwTblUpBoundLinAddr);
                    return(true);

                }
                m_ErrorMsg = "Fail to read CSBase register.";
                // On a failed read the address is still computed from the register's current value
                // so the out value is defined, but false is returned.
                qwLinearAddr = qwOffset + reg.Value;
                translationInfo.Add(dwHighWordStep3);
                translationInfo.Add(qwTblUpBoundLinAddr);


                return false;
            }

            //get the linear address base for the selected descriptor.  STEP 1
            //  Access the descriptor in the table indicated by the table indicator bit(s) in the selector or at 
            //      the offset indicated by the descriptor control register in a call gate.
            //  Use GDTR if TA[2] == 0
            //  Use LDTR if TA[2] == 1  NOTE: only access when TA[2] = 1.
            //              An LDT segment is similar to any other segment in that it is defined by a descriptor entry in the GDT.
            //              The difference is that an LDT is an entry in a GDT, whereas all other segments are independent entries
            //              in the GDT.
            //GDTR 
            qbaseAddrPT = 
                (((Register)m_RegList["200000000AA"]).Value);

            //IF TA[2] EQUALS 1
            //LDTR 

            if ((qwSelector & 0x4) ==  0x4)
            {
                qbaseAddrPT = (((Register)m_RegList["200000000AB"]).Value);
            }

            // Get the base address of GDT (mask off incomplete bits)
            UInt64 qwIndex = (qwSelector & 0xFFF8);
            //If processor does not use Segmentation...
            if (!LinearToPhysical(qbaseAddrPT+qwIndex, ref qwTblUpBoundLinAddr, ref dwFullAddr))
            {
                translationInfo.Add(dwHighWordStep3);
                translationInfo.Add(qwTblUpBoundLinAddr);
                return (false);
            }

            
            if (!DefineTable(dwFullAddr, ref dwHighWordStep3))
            {
                translationInfo.Add(dwHighWordStep3);
                translationInfo.Add(qwTblUpBoundLinAddr);
                return false;
            }
            

            //get the linear address base for the selected descriptor.  STEP 3
            //Locate the final linear address...
            qbaseAddr1 = ((dwHighWordStep3) &
                                      0x000000FFFFFF0000) >> 16;
            qbaseAddr2 = ((dwHighWordStep3) &
                          0xFF00000000000000) >> 32;
          
            qbaseAddr3 = qbaseAddr1 | qbaseAddr2;

            // The offset is added without limit checks; the sum is the reported linear address.
            qwLinearAddr = (qbaseAddr3 + qwOffset) ;
            translationInfo.Add((ulong)qbaseAddr3);
            translationInfo.Add(qwTblUpBoundLinAddr);


            return (true);
        }
        #endregion // Translation methods

        #region Properties
        /// <summary>
        /// Gets operating mode name
        /// </summary>
        public override string NameOpMode
        {
            get
            {
                if (m_eTypeOpMode == OP_MODE_TYPE.LEGACY_32)
                {
                    if (m_Core.Node.Family < 8)
                    {
                        return ("Protected Mode");
                    }
                    else
                    {
                        return ("Legacy 32-bit Mode");
                    }
                }
                return ("Compatible 32-bit Mode");
            }
        }
        /// <see cref="OpMode.MaxLinearAddrWidthInBits"/>
        public override UInt16 MaxLinearAddrWidthInBits
        {
            get
            {
                return 32;  // Only 32-bits for flat mode.
            }
        }
        #endregion  // Properties
    }

    /// <remarks>Implements 64-bit mode. Can be used by both 64-bit mode and Compatibility mode.
    /// Theses mode should share as much code as possible.
    /// </remarks>
    public class OpMode64Bits : OpMode32Bits
    {
        /// <summary>
        /// These fields hide the base class fields of the same name; the inherited
        /// LinToPhysTrans_64 fills the base class instances, not these.
        /// </summary>
        PageTrans2M m_pageTrans2M = new PageTrans2M();
        PageTrans4K m_pageTrans4K = new PageTrans4K();

        #region Public methods

        /// <summary>
        /// Creates an instance of 64-bit operating mode.
        /// </summary>
        /// <param name="opModeType">Operating mode type.</param>
        /// <param name="regList">Register list of the belonging core.</param>
        /// <param name="core">The belonging core.</param>
        public OpMode64Bits(OP_MODE_TYPE opModeType, Hashtable regList, PCB.Core core)
            : base(opModeType, regList, core)
        {
            // The base constructor already sets these fields; only the 52-bit physical width is
            // new here.
            m_eTypeOpMode = opModeType;
            m_RegList = regList;
            m_nPhysAddrWidthInBits = 52;
            m_Core = core;
        }
        #endregion  // Public methods

        #region Translation methods
        /// <summary>
        /// Implements translation paths for various paging options.  Invokes method
        /// from parent class.
        /// </summary>
        /// <param name="qwLinearAddr"></param>
        /// <param name="qwTblUpBoundLinAddr"></param>
        /// <param name="qwPhysAddr"></param>
        /// <returns></returns>
        protected override PageTranslationInfo LinToPhysTrans(UInt64 qwLinearAddr,
                                          ref UInt64 qwTblUpBoundLinAddr, ref UInt64 qwPhysAddr, out bool result)
        {
            return(LinToPhysTrans_64(qwLinearAddr, ref qwTblUpBoundLinAddr, ref qwPhysAddr, out result));
            
        }

        /// <see cref="OpMode.LogToLin"/>
        protected override bool LogToLinTrans(UInt64 qwSelector, UInt64 qwOffset, ref UInt64 qwTblUpBoundLinAddr, ref UInt64 qwLinearAddr)
        {

            ArrayList translationInfo = new ArrayList();
            bool result = LogToLinTrans(qwSelector, qwOffset, ref translationInfo, ref qwLinearAddr);

            qwTblUpBoundLinAddr = (UInt64)translationInfo[1];
            // This returns true whatever the inner call returns.
            return true;

        }

        protected override bool LogToLinTrans(UInt64 qwSelector, UInt64 qwOffset, ref ArrayList translationInfo, ref UInt64 qwLinearAddr)
        {


            // In 64-bit mode segmentation is flat: the linear address is the offset and the list
            // still gets two items so index 1 can be read.
            translationInfo.Add(UInt64.MaxValue);
            translationInfo.Add((UInt64)0);
            qwLinearAddr = qwOffset;

            return(true);

        }
        #endregion // Translation methods

        #region Properties
        /// <summary>
        /// Gets operating mode name
        /// </summary>
        public override string NameOpMode
        {
            get
            {
                return ("Long 64-bit Mode");
            }
        }
        /// <see cref="OpMode.MaxLinearAddrWidthInBits"/>
        public override UInt16 MaxLinearAddrWidthInBits
        {
            get
            {
                return 64;
            }
        }
        #endregion
    }


    /// <remarks>Implements 16-bit mode. Can be used by both Real Mode, and the 
    /// Compatibility Mode. As with other modes, these mode should should
    /// share as much code as possible.
    /// </remarks>
    public class OpMode16Bits : OpMode
    {
        #region Public methods
        /// <summary>
        /// Creates an instance of 16-bit operating mode.
        /// </summary>
        /// <param name="opModeType">Operating mode type.</param>
        /// <param name="regList">Register list of the belonging core.</param>
        /// <param name="core">The belonging core.</param>
        public OpMode16Bits(OP_MODE_TYPE opModeType, Hashtable regList, PCB.Core core)
        {
            m_eTypeOpMode = opModeType;
            m_RegList = regList;
            m_Core = core;
        }
        #endregion  // Public methods

        #region Translation methods
        /// <see cref="OpMode.LinToPhys(UInt64, ref UInt64, ref UInt64)"/>
        protected override bool LinToPhys(UInt64 qwLinearAddr,
                                          ref UInt64 qwTblUpBoundLinAddr, ref UInt64 qwPhysAddr)
        {
            // Real mode: The linear address is identical to the physical address
            qwTblUpBoundLinAddr = UInt64.MaxValue;
            qwPhysAddr = qwLinearAddr;
            return (true);
        }
        /// <see cref="OpMode.LinToPhysWithPageInfo(UInt64, ref UInt64, ref UInt64, out bool)"/>
        protected override PageTranslationInfo LinToPhysWithPageInfo(UInt64 qwLinearAddr, ref UInt64 qwTblUpBoundLinAddr,
                                  ref UInt64 qwPhysAddr, out bool result)
        {
            result = true;
            // Real mode: The linear address is identical to the physical address
            qwTblUpBoundLinAddr = Convert.ToUInt64("0x0000000000FFFFF",16);
            qwPhysAddr = qwLinearAddr;
            return (new NoPage());
        }
        /// <see cref="OpMode.LogToLin"/>
        protected override bool LogToLinTrans(UInt64 qwSelector, UInt64 qwOffset, 
                                              ref UInt64 qwTblUpBoundLinAddr,
                                              ref UInt64 qwLinearAddr)
        {
            ArrayList translationInfo = new ArrayList();
            bool result = LogToLinTrans(qwSelector, qwOffset,
                                            ref translationInfo, ref qwLinearAddr);
            qwTblUpBoundLinAddr = (UInt64)translationInfo[1];
            return result;
        }

        protected override bool LogToLinTrans(UInt64 qwSelector, UInt64 qwOffset, ref ArrayList translationInfo, ref UInt64 qwLinearAddr)
        {
            // 16-bit mode: The logical segment is simply SELECTOR:OFFSET.

            translationInfo.Add(UInt64.MaxValue);
            translationInfo.Add((UInt64)0xFFFFF);
            qwLinearAddr = ((qwSelector << 4) + qwOffset);

            return (true);

        }
        #endregion // Translation methods

        #region Properties
        /// <summary>
        /// Gets operating mode name
        /// </summary>
        public override string NameOpMode
        {
            get
            {
                if (m_eTypeOpMode == OP_MODE_TYPE.LEGACY_16)
                {
                    if (m_Core.Node.Family < 8)
                    {
                        return("Real Mode");
                    }
                    else
                    {
                        return ("Legacy 16-bit Mode");
                    }
                }
                return("Compatible 16-bit Mode");
            }
        }
        #endregion  // Properties

    }

    /// <remarks>Implements Invalid operating mode. All methods of this class
    /// purposely fail because no method should be called by
    /// user.
    /// </remarks>
    public class OpModeInvalid : OpMode
    {
        #region Public methods

        /// <summary>
        /// Creates an instance of an invalid operating mode.
        /// </summary>
        /// <param name="opModeType">Operating mode type.</param>
        /// <param name="regList">Register list of the belonging core.</param>
        /// <param name="core">The belonging core.</param>
        public OpModeInvalid(OP_MODE_TYPE opModeType, Hashtable regList, PCB.Core core)
        {
            m_eTypeOpMode = opModeType;
            m_RegList = regList;
            m_Core = core;
        }
        #endregion  // Public methods

        #region Translation methods
        /// <see cref="OpMode.LinToPhys(UInt64, ref UInt64, ref UInt64)"/>
        protected override bool LinToPhys(UInt64 qwLinearAddr,
                                          ref UInt64 qwTblUpBoundLinAddr, ref UInt64 qwPhysAddr)
        {
            qwPhysAddr = UInt64.MaxValue;
            return false;
        }
        /// <see cref="OpMode.LinToPhysWithPageInfo(UInt64, ref UInt64, ref UInt64, out bool)"/>
        protected override PageTranslationInfo LinToPhysWithPageInfo(UInt64 qwLinearAddr, ref UInt64 qwTblUpBoundLinAddr,
                                  ref UInt64 qwPhysAddr, out bool result)
        {
            result = false;
            qwPhysAddr = UInt64.MaxValue;
            return (new NoPage());
        }
        /// <see cref="OpMode.LogToLin"/>
        protected override bool LogToLinTrans(UInt64 qwSelector, UInt64 qwOffset, ref UInt64 qwTblUpBoundLinAddr, ref UInt64 qwLinearAddr)
        {
            // Invalid mode returns false from every translation and sets outputs to MaxValue or
            // zero so no stale values remain.
            qwTblUpBoundLinAddr = 0;
            qwLinearAddr = UInt64.MaxValue;
            return false;
        }

        protected override bool LogToLinTrans(UInt64 qwSelector, UInt64 qwOffset, ref ArrayList translationInfo, ref UInt64 qwLinearAddr)
        {
            // The list is emptied, so a caller reading index 1 after this method would fail; the
            // wrapper above avoids the list.
            translationInfo.Clear();
            qwLinearAddr = UInt64.MaxValue;
            return false;
        }
        #endregion // Translation methods

        #region Properties
        /// <summary>
        /// Gets operating mode name
        /// </summary>
        public override string NameOpMode
        {
            get
            {
                return "Invalid Operating Mode";
            }
        }
        #endregion  // Properties
    }

    /// <summary>
    /// Each array index is one step of the walk, from the outermost table to the final page; all
    /// arrays of one subclass share one length.
    /// </summary>
    public abstract class PageTranslationInfo
    {
        public string[] PageTableName;
        public UInt64[] Offset; // 8 byte index into table
        public UInt64[] TableEntry;
        public UInt64[] BaseAddress;
        
        public int[] OffsetBitSize; // 8 byte index into table
        public int[] TableEntryBitSize;
        public int[] BaseAddressBitSize;
        public string TypeName;

        protected PageTranslationInfo()
        {
        }
    }

    public class NoPage : PageTranslationInfo
    {
        public NoPage()
        {
            this.TypeName = "No page table";
        }
    }

    public class PageTrans4KNonPAE : PageTranslationInfo
    {
        public PageTrans4KNonPAE()
        {
            this.TypeName = "4-Kbyte Non-PAE Page Translation - Legacy Mode";

            this.PageTableName = new string[3];
            this.PageTableName[0] = "Page-Directory Table";
            this.PageTableName[1] = "Page Table";
            this.PageTableName[2] = "4 Kbyte Physical Page";

            // Three steps: page directory, page table, and the final 4 KB page whose TableEntry
            // holds the physical address.
            this.Offset = new UInt64[3];
            this.TableEntry = new UInt64[3];
            this.BaseAddress = new UInt64[3];

            this.OffsetBitSize = new int[3];
            this.OffsetBitSize[0] = 10;
            this.OffsetBitSize[1] = 10;
            this.OffsetBitSize[2] = 12;

            this.TableEntryBitSize = new int[3];
            this.TableEntryBitSize[0] = 32;
            this.TableEntryBitSize[1] = 32;
            this.TableEntryBitSize[2] = 32;

            this.BaseAddressBitSize = new int[3];
        }

    }

    public class PageTrans4M : PageTranslationInfo
    {
        public PageTrans4M()
        {
            this.TypeName = "4-Mbyte Page Translation - Non-PAE Paging Legacy-Mode";
            
            this.PageTableName = new string[2];
            this.PageTableName[0] = "Page-Directory Table";
            this.PageTableName[1] = "4 Mbyte Physical Page";
            
            // Two steps only: the page directory and the 4 MB page, since the PD entry maps the
            // page directly.
            this.Offset = new UInt64[2];
            this.TableEntry = new UInt64[2];
            this.BaseAddress = new UInt64[2];
            
            this.OffsetBitSize = new int[2];
            this.TableEntryBitSize = new int[2];
            this.BaseAddressBitSize = new int[2];
        }
    }

    public class PageTrans4KPAE : PageTranslationInfo
    {
        public PageTrans4KPAE()
        {
            this.TypeName = "4-Kbyte PAE Page Translation - Legacy Mode";

            this.PageTableName = new string[4];
            this.PageTableName[0] = "Page-Directory-Pointer Table";
            this.PageTableName[1] = "Page-Directory Table";
            this.PageTableName[2] = "Page Table";
            this.PageTableName[3] = "4 Kbyte Physical Page";

            this.Offset = new UInt64[4];
            this.TableEntry = new UInt64[4];
            this.BaseAddress = new UInt64[4];

            this.OffsetBitSize = new int[4];
            this.TableEntryBitSize = new int[4];
            this.BaseAddressBitSize = new int[4];
        }
    }

    public class PageTrans2MPAE : PageTranslationInfo
    {
        public PageTrans2MPAE()
        {
            this.TypeName = "2-Mbyte PAE Page Translation - Legacy Mode";

            this.PageTableName = new string[3];
            this.PageTableName[0] = "Page-Directory-Pointer Table";
            this.PageTableName[1] = "Page-Directory Table";
            this.PageTableName[2] = "2 Mbyte Physical Page";

            this.Offset = new UInt64[3];
            this.TableEntry = new UInt64[3];
            this.BaseAddress = new UInt64[3];

            this.OffsetBitSize = new int[3];
            this.TableEntryBitSize = new int[3];
            this.BaseAddressBitSize = new int[3];
        }
    }

    public class PageTrans4K : PageTranslationInfo
    {
        public PageTrans4K()
        {
            this.TypeName = "4-Kbyte Page Translation - Long Mode";

            this.PageTableName = new string[5];
            this.PageTableName[0] = "Page-Map Level-4 Table";
            this.PageTableName[1] = "Page-Directory Pointer Table";
            this.PageTableName[2] = "Page-Directory Table";
            this.PageTableName[3] = "Page Table";
            this.PageTableName[4] = "4 Kbyte Physical Page";

            this.Offset = new UInt64[5];
            this.TableEntry = new UInt64[5];
            this.BaseAddress = new UInt64[5];
            
            this.OffsetBitSize = new int[5];
            this.TableEntryBitSize = new int[5];
            this.BaseAddressBitSize = new int[5];
        }
    }

    public class PageTrans2M : PageTranslationInfo
    {
        public PageTrans2M()
        {
            this.TypeName = "2-Mbyte Page Translation - Long Mode";

            this.PageTableName = new string[4];
            this.PageTableName[0] = "Page-Map Level-4 Table";
            this.PageTableName[1] = "Page-Directory Pointer Table";
            this.PageTableName[2] = "Page-Directory Table";
            this.PageTableName[3] = "2 Mbyte Physical Page";

            this.Offset = new UInt64[4];
            this.TableEntry = new UInt64[4];
            this.BaseAddress = new UInt64[4];

            this.OffsetBitSize = new int[4];
            this.TableEntryBitSize = new int[4];
            this.BaseAddressBitSize = new int[4];

        }
    }
}
