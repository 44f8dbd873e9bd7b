-- Part 002 Binary File Loader: the microcode patch registers DoMicrocodePatch reads and writes
-- (patch id MSR 8B; the patch loader MSR C0010020, written with the patch image's start address).
INSERT INTO RegisterRec (SeqId, RegUniID, CPURev_Low, CPURev_High, Name, Description, Address, AccessRight, ValueSizeInBits, RegClass, BuildPrivilege, RegDependent, FieldId) VALUES
(1201, '3000000008B', 80000, 89999, 'PATCH_LEVEL', 'Microcode patch id', '8B', 0, 64, 3, 10, 3, 0),
(1202, '300C0010020', 80000, 89999, 'PATCH_LOADER', 'Microcode patch loader', 'C0010020', 0, 64, 3, 10, 3, 0);

-- The valid bit DCacheData's best fit reads from D-cache tag A (tag array data fields are in 17_f007_cachearrays.sql).
INSERT INTO FieldRec (ID, FieldId, AccessRight, Name, Description, StartBit, EndBit, BuildPrivilege) VALUES
(1201, 1702, 0, 'V', 'Valid', 3, 3, 10);
