-- Rows of the data store: what discovery, Core.Create, the breakpoint list and the status grid read.
-- Register ids are class digit + address (1 GPR, 2 SR, 3 MSR; A = compound cache-array register, see Registers/RegIds.cs).
-- Registers cover every family-8 revision key (80000..89999), so an unknown family-8 CPU still builds.
-- Codes: AccessRight 0 read/write, 1 read-only; RegClass 1 GPR, 2 SR, 3 MSR, 8 PCI; BuildPrivilege 10 public;
-- RegDependent 1 platform, 3 core.

-- CPU id 0212 (IDCODE bits 27:12): family 8, RevId 4, stepping 2 as DataStore's own decoding gives; dual core.
INSERT INTO CpuRec VALUES ('0212', 8, 4, 1, 2, 940, 2, 'K8 dual-core 940 (simulated)', 80402);

INSERT INTO RegisterRec (SeqId, RegUniID, CPURev_Low, CPURev_High, Name, Description, Address, AccessRight, ValueSizeInBits, RegClass, BuildPrivilege, RegDependent, FieldId) VALUES
(1,  '10000000008', 80000, 89999, 'rFLAGS', 'Flags register', '8', 0, 64, 1, 10, 3, 1),
(2,  '10000000009', 80000, 89999, 'rIP', 'Instruction pointer', '9', 0, 64, 1, 10, 3, 0),
(3,  '10000000040', 80000, 89999, 'XMM0_LO', 'XMM0 bits 63:0', '40', 0, 64, 1, 10, 3, 0),
(4,  '10000000041', 80000, 89999, 'XMM0_HI', 'XMM0 bits 127:64', '41', 0, 64, 1, 10, 3, 0),
(5,  '20000000000', 80000, 89999, 'CR0', 'Control register 0', '0', 0, 64, 2, 10, 3, 2),
(6,  '20000000001', 80000, 89999, 'CR4', 'Control register 4', '1', 0, 64, 2, 10, 3, 3),
(7,  '20000000002', 80000, 89999, 'DR0', 'Breakpoint address 0', '2', 0, 64, 2, 10, 3, 0),
(8,  '20000000003', 80000, 89999, 'DR1', 'Breakpoint address 1', '3', 0, 64, 2, 10, 3, 0),
(9,  '20000000004', 80000, 89999, 'DR2', 'Breakpoint address 2', '4', 0, 64, 2, 10, 3, 0),
(10, '20000000005', 80000, 89999, 'DR3', 'Breakpoint address 3', '5', 0, 64, 2, 10, 3, 0),
(11, '20000000006', 80000, 89999, 'DR7', 'Debug control', '6', 0, 64, 2, 10, 3, 4),
(12, '2000000001C', 80000, 89999, 'PHYS_TYPE', 'Upper 4 bits of physical address and memory type of table walks', '1C', 0, 32, 2, 10, 3, 0),
(13, '200000000A1', 80000, 89999, 'CSBase', 'CS base', 'A1', 0, 64, 2, 10, 3, 0),
(14, '200000000AA', 80000, 89999, 'GDTRBase', 'GDTR base', 'AA', 0, 64, 2, 10, 3, 0),
(15, '200000000AB', 80000, 89999, 'LDTRBase', 'LDTR base', 'AB', 0, 64, 2, 10, 3, 0),
(16, '200000000C1', 80000, 89999, 'CSAttr', 'CS attributes', 'C1', 0, 16, 2, 10, 3, 5),
(17, '200000000CA', 80000, 89999, 'GDTRAttr', 'GDTR attributes', 'CA', 0, 16, 2, 10, 3, 0),
(18, '200000000CB', 80000, 89999, 'LDTRAttr', 'LDTR attributes', 'CB', 0, 16, 2, 10, 3, 0),
(19, '200000000E1', 80000, 89999, 'CSSel', 'CS selector', 'E1', 0, 16, 2, 10, 3, 0),
(20, '2000000010A', 80000, 89999, 'CR3', 'Control register 3', '10A', 0, 64, 2, 10, 3, 0),
(21, '20000000248', 80000, 89999, 'DR6', 'Debug status', '248', 0, 64, 2, 10, 3, 6),
(22, '3000000001B', 80000, 89999, 'APIC_BASE', 'APIC base address', '1B', 0, 64, 3, 10, 3, 7),
(23, '300000001D9', 80000, 89999, 'DebugCtlMSR', 'Debug control MSR', '1D9', 0, 64, 3, 10, 3, 8),
(24, '300C0000080', 80000, 89999, 'EFER', 'Extended feature enable', 'C0000080', 0, 64, 3, 10, 3, 9),
(25, '300C0011006', 80000, 89999, 'DebugStatusMSR', 'Debug status MSR', 'C0011006', 0, 64, 3, 10, 3, 10),
(26, '300C001100A', 80000, 89999, 'HDT_CFG', 'HDT configuration', 'C001100A', 0, 64, 3, 10, 3, 11),
(27, '300C0012112', 80000, 89999, 'SRB112', 'L2 size and region (bits 30:28, 12, 3:2)', 'C0012112', 1, 64, 3, 10, 3, 0),
(28, '300C00121A0', 80000, 89999, 'SRB1A0', 'D-cache array address', 'C00121A0', 0, 64, 3, 10, 3, 0),
(29, '300C00121A2', 80000, 89999, 'SRB1A2', 'D-cache array data', 'C00121A2', 0, 64, 3, 10, 3, 0);

-- Cache-array access registers: written through SRB1A0/SRB1A2, read directly (MiscFunction -1: no misc command).
INSERT INTO CompoundRegisterRec (SeqId, RegUniID, CPURev_Low, CPURev_High, Name, Description, Address, AccessRight, ValueSizeInBits, RegClass, BuildPrivilege, RegDependent, FieldId, Register1, MiscFunction) VALUES
(1, 'A01C00121A0', 80000, 89999, 'DCacheDataAddr', 'D-cache data array address', 'C00121A0', 0, 64, 3, 10, 3, 12, '300C00121A0', -1),
(2, 'A01C00121A2', 80000, 89999, 'DCacheDataData', 'D-cache data array data', 'C00121A2', 0, 64, 3, 10, 3, 13, '300C00121A2', -1);

-- Reg0 holds the high part.
INSERT INTO CombinationRegisterRec (SeqId, RegUniID, CPURev_Low, CPURev_High, Name, Description, Address, AccessRight, ValueSizeInBits, RegClass, BuildPrivilege, RegDependent, FieldId, Reg0, Reg1) VALUES
(1, '10100000040', 80000, 89999, 'XMM0', 'XMM0', '40', 0, 128, 1, 10, 3, 0, '10000000041', '10000000040');

-- SeqId is the CACHES id (4 = DCacheDataArray); ArrayID goes into the address register's ArrayID field.
INSERT INTO CacheArrayRec VALUES (4, 80000, 89999, 'DCache Data', 'A01C00121A0', 'A01C00121A2', 1);

INSERT INTO FieldRec (ID, FieldId, AccessRight, Name, Description, StartBit, EndBit, BuildPrivilege) VALUES
-- 1 rFLAGS
(1, 1, 0, 'CF', 'Carry flag', 0, 0, 10),
(2, 1, 0, 'PF', 'Parity flag', 2, 2, 10),
(3, 1, 0, 'AF', 'Auxiliary carry flag', 4, 4, 10),
(4, 1, 0, 'ZF', 'Zero flag', 6, 6, 10),
(5, 1, 0, 'SF', 'Sign flag', 7, 7, 10),
(6, 1, 0, 'TF', 'Trap flag', 8, 8, 10),
(7, 1, 0, 'IF', 'Interrupt flag', 9, 9, 10),
(8, 1, 0, 'DF', 'Direction flag', 10, 10, 10),
(9, 1, 0, 'OF', 'Overflow flag', 11, 11, 10),
(10, 1, 0, 'IOPL', 'I/O privilege level', 12, 13, 10),
(11, 1, 0, 'NT', 'Nested task', 14, 14, 10),
(12, 1, 0, 'RF', 'Resume flag', 16, 16, 10),
(13, 1, 0, 'VM', 'Virtual-8086 mode', 17, 17, 10),
(14, 1, 0, 'AC', 'Alignment check', 18, 18, 10),
(15, 1, 0, 'VIF', 'Virtual interrupt flag', 19, 19, 10),
(16, 1, 0, 'VIP', 'Virtual interrupt pending', 20, 20, 10),
(17, 1, 0, 'ID', 'ID flag', 21, 21, 10),
-- 2 CR0
(20, 2, 0, 'CR0_PE', 'Protection enable', 0, 0, 10),
(21, 2, 0, 'CR0_MP', 'Monitor coprocessor', 1, 1, 10),
(22, 2, 0, 'CR0_EM', 'Emulation', 2, 2, 10),
(23, 2, 0, 'CR0_TS', 'Task switched', 3, 3, 10),
(24, 2, 0, 'CR0_ET', 'Extension type', 4, 4, 10),
(25, 2, 0, 'CR0_NE', 'Numeric error', 5, 5, 10),
(26, 2, 0, 'CR0_WP', 'Write protect', 16, 16, 10),
(27, 2, 0, 'CR0_AM', 'Alignment mask', 18, 18, 10),
(28, 2, 0, 'CR0_NW', 'Not write-through', 29, 29, 10),
(29, 2, 0, 'CR0_CD', 'Cache disable', 30, 30, 10),
(30, 2, 0, 'CR0_PG', 'Paging', 31, 31, 10),
-- 3 CR4
(40, 3, 0, 'Virtual-8086 Mode Exts', 'VME', 0, 0, 10),
(41, 3, 0, 'Protected-Mode Virtual Ints', 'PVI', 1, 1, 10),
(42, 3, 0, 'Time Stamp Disable', 'TSD', 2, 2, 10),
(43, 3, 0, 'Debugging Exts', 'DE', 3, 3, 10),
(44, 3, 0, 'Page Size Exts', 'PSE', 4, 4, 10),
(45, 3, 0, 'Physical Addr Exts', 'PAE', 5, 5, 10),
(46, 3, 0, 'Machine Check Enable', 'MCE', 6, 6, 10),
(47, 3, 0, 'Page Global Enable', 'PGE', 7, 7, 10),
(48, 3, 0, 'Performance-Monitering Counter Enable', 'PCE', 8, 8, 10),
(49, 3, 0, 'Oper System FXSAVE/FXRSTOR Support', 'OSFXSR', 9, 9, 10),
(50, 3, 0, 'Oper System Unmasked Excpt', 'OSXMMEXCPT', 10, 10, 10),
-- 4 DR7
(60, 4, 0, 'L0', 'Local enable 0', 0, 0, 10),
(61, 4, 0, 'G0', 'Global enable 0', 1, 1, 10),
(62, 4, 0, 'L1', 'Local enable 1', 2, 2, 10),
(63, 4, 0, 'G1', 'Global enable 1', 3, 3, 10),
(64, 4, 0, 'L2', 'Local enable 2', 4, 4, 10),
(65, 4, 0, 'G2', 'Global enable 2', 5, 5, 10),
(66, 4, 0, 'L3', 'Local enable 3', 6, 6, 10),
(67, 4, 0, 'G3', 'Global enable 3', 7, 7, 10),
(68, 4, 0, 'Local Exact Enabled', 'LE', 8, 8, 10),
(69, 4, 0, 'Global Exact Enabled', 'GE', 9, 9, 10),
(70, 4, 0, 'General Detect Enabled', 'GD', 13, 13, 10),
(71, 4, 0, 'RW0', 'Type of breakpoint 0', 16, 17, 10),
(72, 4, 0, 'LEN0', 'Length of breakpoint 0', 18, 19, 10),
(73, 4, 0, 'RW1', 'Type of breakpoint 1', 20, 21, 10),
(74, 4, 0, 'LEN1', 'Length of breakpoint 1', 22, 23, 10),
(75, 4, 0, 'RW2', 'Type of breakpoint 2', 24, 25, 10),
(76, 4, 0, 'LEN2', 'Length of breakpoint 2', 26, 27, 10),
(77, 4, 0, 'RW3', 'Type of breakpoint 3', 28, 29, 10),
(78, 4, 0, 'LEN3', 'Length of breakpoint 3', 30, 31, 10),
-- 5 segment attributes (descriptor bits 8-23)
(80, 5, 0, 'Type', 'Segment type', 0, 3, 10),
(81, 5, 0, 'S', 'Code or data segment', 4, 4, 10),
(82, 5, 0, 'DPL', 'Descriptor privilege level', 5, 6, 10),
(83, 5, 0, 'P', 'Present', 7, 7, 10),
(84, 5, 0, 'AVL', 'Available', 12, 12, 10),
(85, 5, 0, 'L', '64-bit code segment', 13, 13, 10),
(86, 5, 0, 'D', 'Default operand size', 14, 14, 10),
(87, 5, 0, 'G', 'Granularity', 15, 15, 10),
-- 6 DR6
(90, 6, 0, 'B0', 'Breakpoint 0 condition detected', 0, 0, 10),
(91, 6, 0, 'B1', 'Breakpoint 1 condition detected', 1, 1, 10),
(92, 6, 0, 'B2', 'Breakpoint 2 condition detected', 2, 2, 10),
(93, 6, 0, 'B3', 'Breakpoint 3 condition detected', 3, 3, 10),
(94, 6, 0, 'BD', 'Debug register access detected', 13, 13, 10),
(95, 6, 0, 'BS', 'Single step', 14, 14, 10),
(96, 6, 0, 'BT', 'Task switch', 15, 15, 10),
-- 7 APIC_BASE
(100, 7, 0, 'BSP', 'Bootstrap processor', 8, 8, 10),
(101, 7, 0, 'ApicEn', 'APIC enable', 11, 11, 10),
(102, 7, 0, 'ApicBase', 'APIC base address bits 39:12', 12, 39, 10),
-- 8 DebugCtlMSR
(110, 8, 0, 'LBR', 'Last branch record', 0, 0, 10),
(111, 8, 0, 'BTF', 'Single step on branches', 1, 1, 10),
(112, 8, 0, 'PB0', 'Performance monitor pin control 0', 2, 2, 10),
(113, 8, 0, 'PB1', 'Performance monitor pin control 1', 3, 3, 10),
(114, 8, 0, 'PB2', 'Performance monitor pin control 2', 4, 4, 10),
(115, 8, 0, 'PB3', 'Performance monitor pin control 3', 5, 5, 10),
-- 9 EFER
(120, 9, 0, 'SCE', 'System call extensions', 0, 0, 10),
(121, 9, 0, 'LME', 'Long mode enable', 8, 8, 10),
(122, 9, 0, 'LMA', 'Long mode active', 10, 10, 10),
(123, 9, 0, 'NXE', 'No-execute enable', 11, 11, 10),
-- 10 DebugStatusMSR (bit 2: SMM, as the status grid reads it)
(130, 10, 0, 'Excpt BP Match', 'Exception breakpoint match', 0, 0, 10),
(131, 10, 0, 'Brnch Hist Buf Ovrflw', 'Branch history trace buffer overflow', 1, 1, 10),
(132, 10, 0, 'Sys Manage Mode Active', 'System management mode active', 2, 2, 10),
-- 11 HDT_CFG
(140, 11, 0, 'HDT_DBG', 'Redirect debug exceptions to HDT', 0, 0, 10),
-- 12 D-cache data array address (64 KB, 2 ways, 64-byte lines of 8 banks)
(150, 12, 0, 'Bank', 'Bank (8 bytes) in the line', 3, 5, 10),
(151, 12, 0, 'Index', 'Set index', 6, 14, 10),
(152, 12, 0, 'WAY', 'Way', 15, 15, 10),
(153, 12, 0, 'ArrayID', 'Array selector', 16, 23, 10),
(154, 12, 0, 'W', 'Write', 31, 31, 10),
-- 13 D-cache data array data
(160, 13, 0, 'Data', 'Data', 0, 63, 10);

INSERT INTO PCIVendors VALUES (4130, '1022', 'LANLETRA');
INSERT INTO PCIDevices VALUES
('1100', '10221100', 'HyperTransport Technology Configuration', 0),
('1101', '10221101', 'Address Map', 0),
('1102', '10221102', 'DRAM Controller', 0),
('1103', '10221103', 'Miscellaneous Control', 0);

-- Standard configuration headers: type 0 (device) and type 1 (PCI-to-PCI bridge).
INSERT INTO PCIHeader0 (SeqId, Name, Description, AccessRight, RegClass, BuildPrivilege, RegDependent, FieldId, ConfigRegId, Offset, SizeInBits) VALUES
(1, 'Vendor ID', 'Vendor ID', 1, 8, 10, 1, 0, 1, 0, 16),
(2, 'Device ID', 'Device ID', 1, 8, 10, 1, 0, 2, 2, 16),
(3, 'Command', 'Command', 0, 8, 10, 1, 0, 3, 4, 16),
(4, 'Status', 'Status', 0, 8, 10, 1, 0, 4, 6, 16),
(5, 'Revision ID', 'Revision ID', 1, 8, 10, 1, 0, 5, 8, 8),
(6, 'Class Code', 'Class code', 1, 8, 10, 1, 0, 6, 9, 24),
(7, 'Cache Line Size', 'Cache line size', 0, 8, 10, 1, 0, 7, 12, 8),
(8, 'Latency Timer', 'Latency timer', 0, 8, 10, 1, 0, 8, 13, 8),
(9, 'Header Type', 'Header type', 1, 8, 10, 1, 0, 9, 14, 8),
(10, 'BIST', 'Built-in self test', 0, 8, 10, 1, 0, 10, 15, 8),
(11, 'Base Address 0', 'Base address register 0', 0, 8, 10, 1, 0, 11, 16, 32),
(12, 'Base Address 1', 'Base address register 1', 0, 8, 10, 1, 0, 12, 20, 32),
(13, 'Base Address 2', 'Base address register 2', 0, 8, 10, 1, 0, 13, 24, 32),
(14, 'Base Address 3', 'Base address register 3', 0, 8, 10, 1, 0, 14, 28, 32),
(15, 'Base Address 4', 'Base address register 4', 0, 8, 10, 1, 0, 15, 32, 32),
(16, 'Base Address 5', 'Base address register 5', 0, 8, 10, 1, 0, 16, 36, 32),
(17, 'CardBus CIS Pointer', 'CardBus CIS pointer', 1, 8, 10, 1, 0, 17, 40, 32),
(18, 'Subsystem Vendor ID', 'Subsystem vendor ID', 1, 8, 10, 1, 0, 18, 44, 16),
(19, 'Subsystem ID', 'Subsystem ID', 1, 8, 10, 1, 0, 19, 46, 16),
(20, 'Expansion ROM Base Address', 'Expansion ROM base address', 0, 8, 10, 1, 0, 20, 48, 32),
(21, 'Capabilities Pointer', 'Capabilities pointer', 1, 8, 10, 1, 0, 21, 52, 8),
(22, 'Interrupt Line', 'Interrupt line', 0, 8, 10, 1, 0, 22, 60, 8),
(23, 'Interrupt Pin', 'Interrupt pin', 1, 8, 10, 1, 0, 23, 61, 8),
(24, 'Min_Gnt', 'Minimum grant', 1, 8, 10, 1, 0, 24, 62, 8),
(25, 'Max_Lat', 'Maximum latency', 1, 8, 10, 1, 0, 25, 63, 8);

INSERT INTO PCIHeader1 (SeqId, Name, Description, AccessRight, RegClass, BuildPrivilege, RegDependent, FieldId, ConfigRegId, Offset, SizeInBits) VALUES
(1, 'Vendor ID', 'Vendor ID', 1, 8, 10, 1, 0, 31, 0, 16),
(2, 'Device ID', 'Device ID', 1, 8, 10, 1, 0, 32, 2, 16),
(3, 'Command', 'Command', 0, 8, 10, 1, 0, 33, 4, 16),
(4, 'Status', 'Status', 0, 8, 10, 1, 0, 34, 6, 16),
(5, 'Revision ID', 'Revision ID', 1, 8, 10, 1, 0, 35, 8, 8),
(6, 'Class Code', 'Class code', 1, 8, 10, 1, 0, 36, 9, 24),
(7, 'Cache Line Size', 'Cache line size', 0, 8, 10, 1, 0, 37, 12, 8),
(8, 'Latency Timer', 'Latency timer', 0, 8, 10, 1, 0, 38, 13, 8),
(9, 'Header Type', 'Header type', 1, 8, 10, 1, 0, 39, 14, 8),
(10, 'BIST', 'Built-in self test', 0, 8, 10, 1, 0, 40, 15, 8),
(11, 'Base Address 0', 'Base address register 0', 0, 8, 10, 1, 0, 41, 16, 32),
(12, 'Base Address 1', 'Base address register 1', 0, 8, 10, 1, 0, 42, 20, 32),
(13, 'Primary Bus Number', 'Primary bus number', 0, 8, 10, 1, 0, 43, 24, 8),
(14, 'Secondary Bus Number', 'Secondary bus number', 0, 8, 10, 1, 0, 44, 25, 8),
(15, 'Subordinate Bus Number', 'Subordinate bus number', 0, 8, 10, 1, 0, 45, 26, 8),
(16, 'Secondary Latency Timer', 'Secondary latency timer', 0, 8, 10, 1, 0, 46, 27, 8),
(17, 'I/O Base', 'I/O base', 0, 8, 10, 1, 0, 47, 28, 8),
(18, 'I/O Limit', 'I/O limit', 0, 8, 10, 1, 0, 48, 29, 8),
(19, 'Secondary Status', 'Secondary status', 0, 8, 10, 1, 0, 49, 30, 16),
(20, 'Memory Base', 'Memory base', 0, 8, 10, 1, 0, 50, 32, 16),
(21, 'Memory Limit', 'Memory limit', 0, 8, 10, 1, 0, 51, 34, 16),
(22, 'Prefetchable Memory Base', 'Prefetchable memory base', 0, 8, 10, 1, 0, 52, 36, 16),
(23, 'Prefetchable Memory Limit', 'Prefetchable memory limit', 0, 8, 10, 1, 0, 53, 38, 16),
(24, 'Prefetchable Base Upper 32 Bits', 'Prefetchable base upper 32 bits', 0, 8, 10, 1, 0, 54, 40, 32),
(25, 'Prefetchable Limit Upper 32 Bits', 'Prefetchable limit upper 32 bits', 0, 8, 10, 1, 0, 55, 44, 32),
(26, 'I/O Base Upper 16 Bits', 'I/O base upper 16 bits', 0, 8, 10, 1, 0, 56, 48, 16),
(27, 'I/O Limit Upper 16 Bits', 'I/O limit upper 16 bits', 0, 8, 10, 1, 0, 57, 50, 16),
(28, 'Capabilities Pointer', 'Capabilities pointer', 1, 8, 10, 1, 0, 58, 52, 8),
(29, 'Expansion ROM Base Address', 'Expansion ROM base address', 0, 8, 10, 1, 0, 59, 56, 32),
(30, 'Interrupt Line', 'Interrupt line', 0, 8, 10, 1, 0, 60, 60, 8),
(31, 'Interrupt Pin', 'Interrupt pin', 1, 8, 10, 1, 0, 61, 61, 8),
(32, 'Bridge Control', 'Bridge control', 0, 8, 10, 1, 0, 62, 62, 16);
