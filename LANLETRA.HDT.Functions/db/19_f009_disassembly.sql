-- Part 009 ICache Disassembly: the valid bit its tag search reads (ICacheDisasmController.ReadTarget,
-- GetField("V") of the I-cache tag array 15 and the L2 tag array 30), next to their Tag and State fields.
INSERT INTO FieldRec (ID, FieldId, AccessRight, Name, Description, StartBit, EndBit, BuildPrivilege) VALUES
(19001, 1713, 0, 'V', 'Valid', 3, 3, 10),
(19002, 1722, 0, 'V', 'Valid', 3, 3, 10);
