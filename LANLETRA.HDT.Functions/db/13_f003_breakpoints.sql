-- Part 003 Breakpoints: the registers and fields BreakpointsFeatureController builds its grids from that
-- no other file holds. DR0-3, DR7, DebugCtlMSR, DR6, CR4 and the debug status MSR are in 02_rows.sql;
-- 300C0011014/15/18/25-27, 300C0011000 and 300C001100E/0F are in 32_f022_registers.sql.
INSERT INTO RegisterRec (SeqId, RegUniID, CPURev_Low, CPURev_High, Name, Description, Address, AccessRight, ValueSizeInBits, RegClass, BuildPrivilege, RegDependent, FieldId) VALUES
(1301, '20000000189', 80000, 89999, 'IEnables', 'Instruction and data match breakpoint enables', '189', 0, 64, 2, 10, 3, 1302),
(1302, '300C0011016', 80000, 89999, 'CondHDTCmpLo', 'Conditional HDT compare value, low', 'C0011016', 0, 64, 3, 10, 3, 0),
(1303, '300C0011017', 80000, 89999, 'CondHDTCmpHi', 'Conditional HDT compare value, high', 'C0011017', 0, 64, 3, 10, 3, 0),
(1304, '300C0010111', 80000, 89999, 'SMM_BASE', 'SMM base (ASEG)', 'C0010111', 0, 64, 3, 10, 3, 0);

INSERT INTO FieldRec (ID, FieldId, AccessRight, Name, Description, StartBit, EndBit, BuildPrivilege) VALUES
-- 11 HDT_CFG (HDT_DBG is bit 0 in 02_rows.sql): the conditional HDT controls
(1310, 11, 0, 'Conditional HDT Compare Reg Address', 'Register compared for conditional HDT', 4, 8, 10),
(1311, 11, 0, 'False Branch', 'Action when the compare is false', 9, 10, 10),
(1312, 11, 0, 'True Branch', 'Action when the compare is true', 11, 12, 10),
(1313, 11, 0, 'Enable Conditional HDT', 'Enter HDT only when the compare matches', 13, 13, 10),
(1314, 11, 0, 'Disable Snoops in HDT', 'No cache snoops while in HDT', 14, 14, 10),
-- 1301 exception breakpoint control (300C0011018, row in 32_f022_registers.sql)
(1301, 1301, 0, 'Excpt/Int Vector', 'Exception or interrupt vector to break on', 0, 7, 10),
(1302, 1301, 0, 'Excpt/Int Vector Enable', 'Break on the vector', 8, 8, 10),
-- 1302 IEnables
(1320, 1302, 0, 'Data Match BPs', 'Data match mode of DR0-3', 0, 1, 10),
(1321, 1302, 0, 'Data Match DR0', 'Data match on DR0', 4, 4, 10),
(1322, 1302, 0, 'Data Match DR1', 'Data match on DR1', 5, 5, 10),
(1323, 1302, 0, 'Data Match DR2', 'Data match on DR2', 6, 6, 10),
(1324, 1302, 0, 'Data Match DR3', 'Data match on DR3', 7, 7, 10);
