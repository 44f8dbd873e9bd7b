-- Part 008 Cache Diagnostic Loader: MTRRdefType, which its register setup writes (the GPRs it uses come from 30_f020).
INSERT INTO RegisterRec (SeqId, RegUniID, CPURev_Low, CPURev_High, Name, Description, Address, AccessRight, ValueSizeInBits, RegClass, BuildPrivilege, RegDependent, FieldId) VALUES
(1801, '300000002FF', 80000, 89999, 'MTRRdefType', 'MTRR default memory type', '2FF', 0, 64, 3, 10, 3, 0);
