-- Part 020 Memory Dump: the segment and offset registers of MemoryAddressInput's index address lists
-- (013 MemoryAddressInput m_SegRegsIdList/m_OffsRegsIdList; the first of each sets the masks) and the
-- SS:rSP pair the Memory Dump auto-track reads (CS selector and rIP are in 02_rows.sql), and the MSRs of
-- 012 MemoryMapping.m_MemMapRegIds that no other file has (every memory read sets up its list).
INSERT INTO RegisterRec (SeqId, RegUniID, CPURev_Low, CPURev_High, Name, Description, Address, AccessRight, ValueSizeInBits, RegClass, BuildPrivilege, RegDependent, FieldId) VALUES
(2001, '10000000000', 80000, 89999, 'rAX', 'Accumulator', '0', 0, 64, 1, 10, 3, 0),
(2002, '10000000001', 80000, 89999, 'rCX', 'Counter', '1', 0, 64, 1, 10, 3, 0),
(2003, '10000000002', 80000, 89999, 'rDX', 'Data', '2', 0, 64, 1, 10, 3, 0),
(2004, '10000000003', 80000, 89999, 'rBX', 'Base', '3', 0, 64, 1, 10, 3, 0),
(2005, '10000000004', 80000, 89999, 'rSP', 'Stack pointer', '4', 0, 64, 1, 10, 3, 0),
(2006, '10000000005', 80000, 89999, 'rBP', 'Base pointer', '5', 0, 64, 1, 10, 3, 0),
(2007, '10000000006', 80000, 89999, 'rSI', 'Source index', '6', 0, 64, 1, 10, 3, 0),
(2008, '10000000007', 80000, 89999, 'rDI', 'Destination index', '7', 0, 64, 1, 10, 3, 0),
(2009, '200000000E0', 80000, 89999, 'ESSel', 'ES selector', 'E0', 0, 16, 2, 10, 3, 0),
(2010, '200000000E2', 80000, 89999, 'SSSel', 'SS selector', 'E2', 0, 16, 2, 10, 3, 0),
(2011, '200000000E3', 80000, 89999, 'DSSel', 'DS selector', 'E3', 0, 16, 2, 10, 3, 0),
(2012, '200000000E4', 80000, 89999, 'FSSel', 'FS selector', 'E4', 0, 16, 2, 10, 3, 0),
(2013, '200000000E5', 80000, 89999, 'GSSel', 'GS selector', 'E5', 0, 16, 2, 10, 3, 0),
(2014, '300C0010010', 80000, 89999, 'SYSCFG', 'System configuration', 'C0010010', 0, 64, 3, 10, 3, 0),
(2015, '300C0010112', 80000, 89999, 'SMM_ADDR', 'SMM TSEG base address', 'C0010112', 0, 64, 3, 10, 3, 0),
(2016, '300C0010113', 80000, 89999, 'SMM_MASK', 'SMM TSEG address mask', 'C0010113', 0, 64, 3, 10, 3, 0),
(2017, '300C0011005', 80000, 89999, 'CPUID_EXT_FEATURES', 'CPUID extended features', 'C0011005', 0, 64, 3, 10, 3, 0);
