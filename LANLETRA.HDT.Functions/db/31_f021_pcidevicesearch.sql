-- Part 021 (PCI device search, PCI/HT trace registers): the HT trace registers of function 2 (device id 1102,
-- DevId 0x11021022), whose ConfigRegIds 148-163 HTTRegisterController takes in id order (152 control, 153 start,
-- 154 stop), and the extra registers HTTraceUtilities.GetDisableObjects names (LDT Transaction Control of
-- function 0, DevId 0x11001022, and the MSR 300C001101F shown as NB_CFG).
INSERT INTO PCIConfigRegisters (SeqId, CPURev_Low, CPURev_High, Name, Description, AccessRight, ValueSizeInBits, RegClass, BuildPrivilege, RegDependent, FieldId, ConfigRegId, Offset, SizeInBits) VALUES
(2101, 80000, 89999, 'Trace Buffer Base/Limit Address', 'Trace buffer base and limit, address bits 39:24', 0, 32, 8, 10, 1, 0, 148, 128, 32),
(2102, 80000, 89999, 'Trace Buffer Address Pointer', 'Trace buffer address pointer, address bits 37:6', 0, 32, 8, 10, 1, 0, 149, 132, 32),
(2103, 80000, 89999, 'Time Stamp Counter Low', 'Time stamp counter bits 31:0', 1, 32, 8, 10, 1, 0, 150, 136, 32),
(2104, 80000, 89999, 'Time Stamp Counter High', 'Time stamp counter bits 63:32', 1, 32, 8, 10, 1, 0, 151, 140, 32),
(2105, 80000, 89999, 'Trace Control', 'Trace control', 0, 32, 8, 10, 1, 0, 152, 144, 32),
(2106, 80000, 89999, 'Trace Start', 'Trace start clause', 0, 32, 8, 10, 1, 0, 153, 148, 32),
(2107, 80000, 89999, 'Trace Stop', 'Trace stop clause', 0, 32, 8, 10, 1, 0, 154, 152, 32),
(2108, 80000, 89999, 'Trace Capture', 'Trace capture clause', 0, 32, 8, 10, 1, 0, 155, 156, 32),
(2109, 80000, 89999, 'Trigger Event 0 Command Low', 'Trigger event 0 command bits 31:0', 0, 32, 8, 10, 1, 0, 156, 160, 32),
(2110, 80000, 89999, 'Trigger Event 0 Command High', 'Trigger event 0 command bits 63:32', 0, 32, 8, 10, 1, 0, 157, 164, 32),
(2111, 80000, 89999, 'Trigger Event 0 Mask Low', 'Trigger event 0 mask bits 31:0', 0, 32, 8, 10, 1, 0, 158, 168, 32),
(2112, 80000, 89999, 'Trigger Event 0 Mask High', 'Trigger event 0 mask bits 63:32', 0, 32, 8, 10, 1, 0, 159, 172, 32),
(2113, 80000, 89999, 'Trigger Event 1 Command Low', 'Trigger event 1 command bits 31:0', 0, 32, 8, 10, 1, 0, 160, 176, 32),
(2114, 80000, 89999, 'Trigger Event 1 Command High', 'Trigger event 1 command bits 63:32', 0, 32, 8, 10, 1, 0, 161, 180, 32),
(2115, 80000, 89999, 'Trigger Event 1 Mask Low', 'Trigger event 1 mask bits 31:0', 0, 32, 8, 10, 1, 0, 162, 184, 32),
(2116, 80000, 89999, 'Trigger Event 1 Mask High', 'Trigger event 1 mask bits 63:32', 0, 32, 8, 10, 1, 0, 163, 188, 32),
(2117, 80000, 89999, 'LDT Transaction Control', 'HyperTransport transaction control', 0, 32, 8, 10, 1, 0, 2101, 104, 32);

INSERT INTO PCIDevicesToRegisters (DevId, RegId) VALUES
(285347874, 148), (285347874, 149), (285347874, 150), (285347874, 151), (285347874, 152), (285347874, 153),
(285347874, 154), (285347874, 155), (285347874, 156), (285347874, 157), (285347874, 158), (285347874, 159),
(285347874, 160), (285347874, 161), (285347874, 162), (285347874, 163),
(285216802, 2101);

INSERT INTO PCISubFields (ID, FieldId, AccessRight, Name, Description, StartBit, EndBit, BuildPrivilege, SubFieldId, SubFieldName, CPURev_Low, CPURev_High) VALUES
(2101, 2101, 0, 'TrcBufDramBase[39:24]', 'Trace buffer base address bits 39:24', 0, 15, 10, 2101, 'TrcBufDramBase[39:24]', 80000, 89999),
(2102, 2102, 0, 'TrcBufDramLimit[39:24]', 'Trace buffer limit address bits 39:24', 16, 31, 10, 2102, 'TrcBufDramLimit[39:24]', 80000, 89999),
(2103, 2103, 0, 'TraceModeEn', 'Trace mode enable', 0, 0, 10, 2103, 'TraceModeEn', 80000, 89999),
(2104, 2104, 0, 'TcbModeEn', 'Trace capture buffer mode enable', 1, 1, 10, 2104, 'TcbModeEn', 80000, 89999),
(2105, 2105, 0, 'FlushTcb', 'Flush the trace capture buffer', 12, 12, 10, 2105, 'FlushTcb', 80000, 89999),
(2106, 2106, 0, 'TrcAddrPtr[39:38]', 'Trace buffer address pointer bits 39:38', 16, 17, 10, 2106, 'TrcAddrPtr[39:38]', 80000, 89999),
(2107, 2107, 0, 'SeqIdSrcNodeEn', 'Sequence id source node enable', 19, 19, 10, 2107, 'SeqIdSrcNodeEn', 80000, 89999);

INSERT INTO PCIRegistersToSubfields (Register, Subfield) VALUES
(148, 2101), (148, 2102), (152, 2103), (152, 2104), (152, 2105), (152, 2106), (2101, 2107);

INSERT INTO RegisterRec (SeqId, RegUniID, CPURev_Low, CPURev_High, Name, Description, Address, AccessRight, ValueSizeInBits, RegClass, BuildPrivilege, RegDependent, FieldId) VALUES
(2101, '300C001101F', 80000, 89999, 'NB_CFG', 'Northbridge configuration', 'C001101F', 0, 64, 3, 10, 3, 2101);

INSERT INTO FieldRec (ID, FieldId, AccessRight, Name, Description, StartBit, EndBit, BuildPrivilege) VALUES
(2101, 2101, 0, 'Disable MCT-SRI Bypass', 'Disable the memory controller to SRI bypass', 8, 8, 10),
(2102, 2101, 0, 'Disable SRI-MCT Bypass', 'Disable the SRI to memory controller bypass', 9, 9, 10);
