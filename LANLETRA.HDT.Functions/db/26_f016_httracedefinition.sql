-- Parts 016 (HT trace control) and 015 (HT trace data viewer): the fields of the trace clause registers
-- of 31_f021 (153 start, 154 stop, 155 capture; the conditions by description, the trigger bits as
-- "<packet> Trigger n", the pointer fields at bits 20:16 and 28:24) and of Trace Control (152: the
-- C/NC enables of each trigger, MpEnable), and the link type registers of function 0 (DevId
-- 0x11001022) that HTTraceUtilities.GetNCLinkTotal reads.
INSERT INTO PCIConfigRegisters (SeqId, CPURev_Low, CPURev_High, Name, Description, AccessRight, ValueSizeInBits, RegClass, BuildPrivilege, RegDependent, FieldId, ConfigRegId, Offset, SizeInBits) VALUES
(1601, 80000, 89999, 'LDT 0 Type', 'HyperTransport link 0 type', 1, 32, 8, 10, 1, 0, 1601, 152, 32),
(1602, 80000, 89999, 'LDT 1 Type', 'HyperTransport link 1 type', 1, 32, 8, 10, 1, 0, 1602, 184, 32),
(1603, 80000, 89999, 'LDT 2 Type', 'HyperTransport link 2 type', 1, 32, 8, 10, 1, 0, 1603, 216, 32);

INSERT INTO PCIDevicesToRegisters (DevId, RegId) VALUES (285216802, 1601), (285216802, 1602), (285216802, 1603);

INSERT INTO PCISubFields (ID, FieldId, AccessRight, Name, Description, StartBit, EndBit, BuildPrivilege, SubFieldId, SubFieldName, CPURev_Low, CPURev_High) VALUES
(1601, 1601, 0, 'TgtDone0', 'Target Done Trigger 0', 0, 0, 10, 1601, 'TgtDone0', 80000, 89999),
(1602, 1602, 0, 'SrcDone0', 'Source Done Trigger 0', 1, 1, 10, 1602, 'SrcDone0', 80000, 89999),
(1603, 1603, 0, 'Probe0', 'Probe Trigger 0', 2, 2, 10, 1603, 'Probe0', 80000, 89999),
(1604, 1604, 0, 'Response0', 'Response Trigger 0', 3, 3, 10, 1604, 'Response0', 80000, 89999),
(1605, 1605, 0, 'CmdTrig0', 'Command Trigger 0', 4, 4, 10, 1605, 'CmdTrig0', 80000, 89999),
(1606, 1606, 0, 'TgtDone1', 'Target Done Trigger 1', 5, 5, 10, 1606, 'TgtDone1', 80000, 89999),
(1607, 1607, 0, 'SrcDone1', 'Source Done Trigger 1', 6, 6, 10, 1607, 'SrcDone1', 80000, 89999),
(1608, 1608, 0, 'Probe1', 'Probe Trigger 1', 7, 7, 10, 1608, 'Probe1', 80000, 89999),
(1609, 1609, 0, 'Response1', 'Response Trigger 1', 8, 8, 10, 1609, 'Response1', 80000, 89999),
(1610, 1610, 0, 'CmdTrig1', 'Command Trigger 1', 9, 9, 10, 1610, 'CmdTrig1', 80000, 89999),
(1611, 1611, 0, 'TrigIn', 'External Trigger In', 12, 12, 10, 1611, 'TrigIn', 80000, 89999),
(1612, 1612, 0, 'DbgEnter', 'Debug Mode Entered', 13, 13, 10, 1612, 'DbgEnter', 80000, 89999),
(1613, 1613, 0, 'BufFull', 'Trace Buffer Full', 14, 14, 10, 1613, 'BufFull', 80000, 89999),
(1614, 1614, 0, 'TrcCmdSrcPtr[4:0]', 'All Commands to SrcPtr[4:0]', 16, 20, 10, 1614, 'TrcCmdSrcPtr[4:0]', 80000, 89999),
(1615, 1615, 0, 'TrcCmdDstPtr[4:0]', 'All Commands to DstPtr[4:0]', 24, 28, 10, 1615, 'TrcCmdDstPtr[4:0]', 80000, 89999),
(1616, 1616, 0, 'StartNow', 'Start Now', 31, 31, 10, 1616, 'StartNow', 80000, 89999),
(1617, 1617, 0, 'StopNow', 'Stop Now', 31, 31, 10, 1617, 'StopNow', 80000, 89999),
(1618, 1618, 0, 'DataAssoc0', 'Data Associated Trigger 0', 0, 0, 10, 1618, 'DataAssoc0', 80000, 89999),
(1619, 1619, 0, 'ProbeIss0', 'Probe Issued Trigger 0', 1, 1, 10, 1619, 'ProbeIss0', 80000, 89999),
(1620, 1620, 0, 'Response0', 'Response Trigger 0', 2, 2, 10, 1620, 'Response0', 80000, 89999),
(1621, 1621, 0, 'CmdTrig0', 'Command Trigger 0', 3, 3, 10, 1621, 'CmdTrig0', 80000, 89999),
(1622, 1622, 0, 'DataAssoc1', 'Data Associated Trigger 1', 4, 4, 10, 1622, 'DataAssoc1', 80000, 89999),
(1623, 1623, 0, 'ProbeIss1', 'Probe Issued Trigger 1', 5, 5, 10, 1623, 'ProbeIss1', 80000, 89999),
(1624, 1624, 0, 'Response1', 'Response Trigger 1', 6, 6, 10, 1624, 'Response1', 80000, 89999),
(1625, 1625, 0, 'CmdTrig1', 'Command Trigger 1', 7, 7, 10, 1625, 'CmdTrig1', 80000, 89999),
(1626, 1626, 0, 'AllResp', 'All Response Packets', 31, 31, 10, 1626, 'AllResp', 80000, 89999),
(1627, 1627, 0, 'MpEnable', 'Trace all nodes', 2, 2, 10, 1627, 'MpEnable', 80000, 89999),
(1628, 1628, 0, 'cLDTEn0', 'Coherent Packets Trigger 0', 4, 4, 10, 1628, 'cLDTEn0', 80000, 89999),
(1629, 1629, 0, 'ncLDTEn0', 'Noncoherent Packets Trigger 0', 5, 5, 10, 1629, 'ncLDTEn0', 80000, 89999),
(1630, 1630, 0, 'cLDTEn1', 'Coherent Packets Trigger 1', 6, 6, 10, 1630, 'cLDTEn1', 80000, 89999),
(1631, 1631, 0, 'ncLDTEn1', 'Noncoherent Packets Trigger 1', 7, 7, 10, 1631, 'ncLDTEn1', 80000, 89999),
(1632, 1632, 1, 'InitComplete', 'Link initialization complete', 1, 1, 10, 1632, 'InitComplete', 80000, 89999),
(1633, 1633, 1, 'NC', 'Noncoherent link', 2, 2, 10, 1633, 'NC', 80000, 89999);

INSERT INTO PCIRegistersToSubfields (Register, Subfield) VALUES
(153, 1601), (153, 1602), (153, 1603), (153, 1604), (153, 1605), (153, 1606), (153, 1607), (153, 1608), (153, 1609),
(153, 1610), (153, 1611), (153, 1612), (153, 1614), (153, 1615), (153, 1616),
(154, 1601), (154, 1602), (154, 1603), (154, 1604), (154, 1605), (154, 1606), (154, 1607), (154, 1608), (154, 1609),
(154, 1610), (154, 1611), (154, 1612), (154, 1613), (154, 1614), (154, 1615), (154, 1617),
(155, 1618), (155, 1619), (155, 1620), (155, 1621), (155, 1622), (155, 1623), (155, 1624), (155, 1625), (155, 1614),
(155, 1615), (155, 1626),
(152, 1627), (152, 1628), (152, 1629), (152, 1630), (152, 1631),
(1601, 1632), (1601, 1633), (1602, 1632), (1602, 1633), (1603, 1632), (1603, 1633);
