-- Part 014 (HT memory map): the memory-map registers of function 1 (device id 1101, DevId 0x11011022) that
-- HTMemoryMapController takes by partial name (DRAM, Memory-Mapped I/O and PCI I/O base/limit pairs, DRAM hole), and
-- their fields; one field definition serves every register that has it.
INSERT INTO PCIConfigRegisters (SeqId, CPURev_Low, CPURev_High, Name, Description, AccessRight, ValueSizeInBits, RegClass, BuildPrivilege, RegDependent, FieldId, ConfigRegId, Offset, SizeInBits) VALUES
(1401, 80000, 89999, 'DRAM Base 0', 'DRAM range 0 base', 0, 32, 8, 10, 1, 0, 1401, 64, 32),
(1402, 80000, 89999, 'DRAM Limit 0', 'DRAM range 0 limit and destination node', 0, 32, 8, 10, 1, 0, 1402, 68, 32),
(1403, 80000, 89999, 'DRAM Base 1', 'DRAM range 1 base', 0, 32, 8, 10, 1, 0, 1403, 72, 32),
(1404, 80000, 89999, 'DRAM Limit 1', 'DRAM range 1 limit and destination node', 0, 32, 8, 10, 1, 0, 1404, 76, 32),
(1405, 80000, 89999, 'DRAM Base 2', 'DRAM range 2 base', 0, 32, 8, 10, 1, 0, 1405, 80, 32),
(1406, 80000, 89999, 'DRAM Limit 2', 'DRAM range 2 limit and destination node', 0, 32, 8, 10, 1, 0, 1406, 84, 32),
(1407, 80000, 89999, 'DRAM Base 3', 'DRAM range 3 base', 0, 32, 8, 10, 1, 0, 1407, 88, 32),
(1408, 80000, 89999, 'DRAM Limit 3', 'DRAM range 3 limit and destination node', 0, 32, 8, 10, 1, 0, 1408, 92, 32),
(1409, 80000, 89999, 'Memory-Mapped I/O Base 0', 'MMIO range 0 base', 0, 32, 8, 10, 1, 0, 1409, 128, 32),
(1410, 80000, 89999, 'Memory-Mapped I/O Limit 0', 'MMIO range 0 limit and destination node', 0, 32, 8, 10, 1, 0, 1410, 132, 32),
(1411, 80000, 89999, 'Memory-Mapped I/O Base 1', 'MMIO range 1 base', 0, 32, 8, 10, 1, 0, 1411, 136, 32),
(1412, 80000, 89999, 'Memory-Mapped I/O Limit 1', 'MMIO range 1 limit and destination node', 0, 32, 8, 10, 1, 0, 1412, 140, 32),
(1413, 80000, 89999, 'Memory-Mapped I/O Base 2', 'MMIO range 2 base', 0, 32, 8, 10, 1, 0, 1413, 144, 32),
(1414, 80000, 89999, 'Memory-Mapped I/O Limit 2', 'MMIO range 2 limit and destination node', 0, 32, 8, 10, 1, 0, 1414, 148, 32),
(1415, 80000, 89999, 'Memory-Mapped I/O Base 3', 'MMIO range 3 base', 0, 32, 8, 10, 1, 0, 1415, 152, 32),
(1416, 80000, 89999, 'Memory-Mapped I/O Limit 3', 'MMIO range 3 limit and destination node', 0, 32, 8, 10, 1, 0, 1416, 156, 32),
(1417, 80000, 89999, 'PCI I/O Base 0', 'PCI I/O range 0 base', 0, 32, 8, 10, 1, 0, 1417, 192, 32),
(1418, 80000, 89999, 'PCI I/O Limit 0', 'PCI I/O range 0 limit and destination node', 0, 32, 8, 10, 1, 0, 1418, 196, 32),
(1419, 80000, 89999, 'PCI I/O Base 1', 'PCI I/O range 1 base', 0, 32, 8, 10, 1, 0, 1419, 200, 32),
(1420, 80000, 89999, 'PCI I/O Limit 1', 'PCI I/O range 1 limit and destination node', 0, 32, 8, 10, 1, 0, 1420, 204, 32),
(1421, 80000, 89999, 'DRAM Hole Address', 'DRAM hole base and offset', 0, 32, 8, 10, 1, 0, 1421, 240, 32);

INSERT INTO PCIDevicesToRegisters (DevId, RegId) VALUES
(285282338, 1401), (285282338, 1402), (285282338, 1403), (285282338, 1404), (285282338, 1405), (285282338, 1406), (285282338, 1407), (285282338, 1408), (285282338, 1409), (285282338, 1410), (285282338, 1411), (285282338, 1412), (285282338, 1413), (285282338, 1414), (285282338, 1415), (285282338, 1416), (285282338, 1417), (285282338, 1418), (285282338, 1419), (285282338, 1420), (285282338, 1421);

INSERT INTO PCISubFields (ID, FieldId, AccessRight, Name, Description, StartBit, EndBit, BuildPrivilege, SubFieldId, SubFieldName, CPURev_Low, CPURev_High) VALUES
(1401, 1401, 0, 'ReadEnable', 'Read enable', 0, 0, 10, 1401, 'ReadEnable', 80000, 89999),
(1402, 1402, 0, 'WriteEnable', 'Write enable', 1, 1, 10, 1402, 'WriteEnable', 80000, 89999),
(1403, 1403, 0, 'DRAMBase[39:24]', 'DRAM base address bits 39:24', 16, 31, 10, 1403, 'DRAMBase[39:24]', 80000, 89999),
(1404, 1404, 0, 'DstNode', 'Destination node', 0, 2, 10, 1404, 'DstNode', 80000, 89999),
(1405, 1405, 0, 'DRAMLimit[39:24]', 'DRAM limit address bits 39:24', 16, 31, 10, 1405, 'DRAMLimit[39:24]', 80000, 89999),
(1406, 1406, 0, 'MMIOBase[39:16]', 'MMIO base address bits 39:16', 8, 31, 10, 1406, 'MMIOBase[39:16]', 80000, 89999),
(1407, 1407, 0, 'NP', 'Non-posted', 7, 7, 10, 1407, 'NP', 80000, 89999),
(1408, 1408, 0, 'MMIOLimit[39:16]', 'MMIO limit address bits 39:16', 8, 31, 10, 1408, 'MMIOLimit[39:16]', 80000, 89999),
(1409, 1409, 0, 'IOBase[24:12]', 'I/O base address bits 24:12', 12, 24, 10, 1409, 'IOBase[24:12]', 80000, 89999),
(1410, 1410, 0, 'IOLimit[24:12]', 'I/O limit address bits 24:12', 12, 24, 10, 1410, 'IOLimit[24:12]', 80000, 89999),
(1411, 1411, 0, 'DramHoleValid', 'DRAM hole valid', 0, 0, 10, 1411, 'DramHoleValid', 80000, 89999),
(1412, 1412, 0, 'DramHoleOffset[31:24]', 'DRAM hole offset bits 31:24', 8, 15, 10, 1412, 'DramHoleOffset[31:24]', 80000, 89999),
(1413, 1413, 0, 'DramHoleBase[31:24]', 'DRAM hole base bits 31:24', 24, 31, 10, 1413, 'DramHoleBase[31:24]', 80000, 89999);

INSERT INTO PCIRegistersToSubfields (Register, Subfield) VALUES
(1401, 1401), (1401, 1402), (1401, 1403), (1402, 1404), (1402, 1405), (1403, 1401), (1403, 1402), (1403, 1403), (1404, 1404), (1404, 1405), (1405, 1401), (1405, 1402), (1405, 1403), (1406, 1404), (1406, 1405), (1407, 1401), (1407, 1402), (1407, 1403), (1408, 1404), (1408, 1405), (1409, 1401), (1409, 1402), (1409, 1406), (1410, 1404), (1410, 1407), (1410, 1408), (1411, 1401), (1411, 1402), (1411, 1406), (1412, 1404), (1412, 1407), (1412, 1408), (1413, 1401), (1413, 1402), (1413, 1406), (1414, 1404), (1414, 1407), (1414, 1408), (1415, 1401), (1415, 1402), (1415, 1406), (1416, 1404), (1416, 1407), (1416, 1408), (1417, 1401), (1417, 1402), (1417, 1409), (1418, 1404), (1418, 1410), (1419, 1401), (1419, 1402), (1419, 1409), (1420, 1404), (1420, 1410), (1421, 1411), (1421, 1412), (1421, 1413);
