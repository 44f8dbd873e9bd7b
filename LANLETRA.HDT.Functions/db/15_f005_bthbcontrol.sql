-- Part 005 BTHB Control (also read by 006 and 013 BTHBTraceAddressControl): the branch trace buffer
-- base, pointer, limit, control and user data MSRs. Control: bit 29 set = buffer runs down (0 = clockwise).
INSERT INTO RegisterRec (SeqId, RegUniID, CPURev_Low, CPURev_High, Name, Description, Address, AccessRight, ValueSizeInBits, RegClass, BuildPrivilege, RegDependent, FieldId) VALUES
(1501, '300C0011007', 80000, 89999, 'BTHB_BASE', 'Branch trace buffer base', 'C0011007', 0, 64, 3, 10, 3, 0),
(1502, '300C0011008', 80000, 89999, 'BTHB_PTR', 'Branch trace buffer pointer', 'C0011008', 0, 64, 3, 10, 3, 0),
(1503, '300C0011009', 80000, 89999, 'BTHB_LIMIT', 'Branch trace buffer limit', 'C0011009', 0, 64, 3, 10, 3, 0),
(1504, '300C0011010', 80000, 89999, 'BTHB_CTL', 'Branch trace control', 'C0011010', 0, 64, 3, 10, 3, 1501),
(1505, '300C0011011', 80000, 89999, 'BTHB_USER', 'Branch trace user data', 'C0011011', 0, 64, 3, 10, 3, 0);

INSERT INTO FieldRec (ID, FieldId, AccessRight, Name, Description, StartBit, EndBit, BuildPrivilege) VALUES
(1501, 1501, 0, 'Enable Time Stamp', 'Write time stamp entries', 0, 0, 10),
(1502, 1501, 0, 'Memory Type Descriptor', 'Memory type of the buffer writes', 1, 3, 10),
(1503, 1501, 0, 'Enable Branch Trace', 'Write branch entries', 6, 6, 10),
(1504, 1501, 0, 'Trace Exceptions and Interrupts', 'Write exception and interrupt entries', 7, 7, 10),
(1505, 1501, 0, 'Trace Operation Control', 'What the trace does when the buffer fills', 8, 9, 10),
(1506, 1501, 0, 'Enable Privilege Level Specific Trace', 'Privilege levels traced', 10, 11, 10),
(1507, 1501, 0, 'TRNG Field Privilege', 'Privilege level of the user data entries', 12, 13, 10),
(1508, 1501, 0, 'Trace SMI Code', 'Tracing inside SMM', 14, 15, 10),
(1509, 1501, 0, 'Message Goes to DRAM', 'Buffer writes go to DRAM, not the IO bus', 16, 16, 10),
(1510, 1501, 0, 'Buffer Runs Down', 'Buffer pointer decrements', 29, 29, 10);

INSERT INTO FieldValuesRec (FieldID, Name, HexValue) VALUES
(1502, 'UC', '0'), (1502, 'WC', '1'), (1502, 'WT', '4'), (1502, 'WP', '5'), (1502, 'WB', '6'),
(1505, 'Disabled', '0'), (1505, 'Stop when full', '1'), (1505, 'Stop at DBReady', '2'), (1505, 'Wrap when full', '3'),
(1506, 'All levels', '0'), (1506, 'CPL 0 only', '1'), (1506, 'CPL 3 only', '2'), (1506, 'CPL 1-3', '3'),
(1507, 'Any level', '0'), (1507, 'CPL 0', '1'), (1507, 'CPL 3', '2'),
(1508, 'Do not trace', '0'), (1508, 'Trace', '1'), (1508, 'Entry and exit only', '2');
