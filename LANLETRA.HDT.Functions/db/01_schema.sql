-- Tables of the ODBC data source HDTDataStore (DB/DataStore.cs), built into SQLite by HDTDataStore.targets.
-- Column names are the field names of DB/Records.cs: every query result goes DataSet -> XML -> XmlSerializer.
-- Hex values (CPUId, RegUniID, Address, register references) are text; all numbers are INTEGER.

CREATE TABLE CpuRec (
    CPUId TEXT, FamilyId INTEGER, RevId INTEGER, DieId INTEGER, Stepping INTEGER,
    NumPins INTEGER, NumCMPs INTEGER, ProcName TEXT, RevKey INTEGER);

CREATE TABLE RegisterRec (
    SeqId INTEGER, RegUniID TEXT, CPURev_Low INTEGER, CPURev_High INTEGER, Name TEXT, Description TEXT,
    Address TEXT, AccessRight INTEGER, ValueSizeInBits INTEGER, RegClass INTEGER, BuildPrivilege INTEGER,
    RegDependent INTEGER, FieldId INTEGER);

CREATE TABLE CompoundRegisterRec (
    SeqId INTEGER, RegUniID TEXT, CPURev_Low INTEGER, CPURev_High INTEGER, Name TEXT, Description TEXT,
    Address TEXT, AccessRight INTEGER, ValueSizeInBits INTEGER, RegClass INTEGER, BuildPrivilege INTEGER,
    RegDependent INTEGER, FieldId INTEGER,
    Register1 TEXT, Register2 TEXT, Register3 TEXT, Register4 TEXT, Register5 TEXT, Register6 TEXT,
    MiscFunction INTEGER);

CREATE TABLE CombinationRegisterRec (
    SeqId INTEGER, RegUniID TEXT, CPURev_Low INTEGER, CPURev_High INTEGER, Name TEXT, Description TEXT,
    Address TEXT, AccessRight INTEGER, ValueSizeInBits INTEGER, RegClass INTEGER, BuildPrivilege INTEGER,
    RegDependent INTEGER, FieldId INTEGER,
    Reg0 TEXT, Reg1 TEXT, Reg2 TEXT, Reg3 TEXT);

CREATE TABLE CacheArrayRec (
    SeqId INTEGER, CPURev_Low INTEGER, CPURev_High INTEGER, Name TEXT,
    AddrRegister TEXT, DataRegister TEXT, ArrayID INTEGER);

-- FieldId groups the fields of one register (RegisterRec.FieldId); ID is the field's own key (FieldValuesRec.FieldID).
CREATE TABLE FieldRec (
    ID INTEGER, FieldId INTEGER, AccessRight INTEGER, Name TEXT, Description TEXT,
    StartBit INTEGER, EndBit INTEGER, BuildPrivilege INTEGER);

CREATE TABLE FieldValuesRec (FieldID INTEGER, Name TEXT, HexValue TEXT);

-- PCI: column 2 (from 0) of PCIVendors and PCIDevices is the name the code shows; column 3 of PCIDevices is the ECS flag.
CREATE TABLE PCIVendors (VendorId INTEGER, VendorIdString TEXT, VendorName TEXT);
CREATE TABLE PCIDevices (DeviceIdString TEXT, VidDid TEXT, DeviceName TEXT, ECS INTEGER);

-- Registers of the standard PCI headers and the per-device (HT) configuration registers, as PCIRegisterRec.
CREATE TABLE PCIHeader0 (
    SeqId INTEGER, RegUniID TEXT, CPURev_Low INTEGER, CPURev_High INTEGER, Name TEXT, Description TEXT,
    Address TEXT, AccessRight INTEGER, ValueSizeInBits INTEGER, RegClass INTEGER, BuildPrivilege INTEGER,
    RegDependent INTEGER, FieldId INTEGER,
    ConfigRegId INTEGER, Offset INTEGER, SizeInBits INTEGER);
CREATE TABLE PCIHeader1 (
    SeqId INTEGER, RegUniID TEXT, CPURev_Low INTEGER, CPURev_High INTEGER, Name TEXT, Description TEXT,
    Address TEXT, AccessRight INTEGER, ValueSizeInBits INTEGER, RegClass INTEGER, BuildPrivilege INTEGER,
    RegDependent INTEGER, FieldId INTEGER,
    ConfigRegId INTEGER, Offset INTEGER, SizeInBits INTEGER);
CREATE TABLE PCIConfigRegisters (
    SeqId INTEGER, RegUniID TEXT, CPURev_Low INTEGER, CPURev_High INTEGER, Name TEXT, Description TEXT,
    Address TEXT, AccessRight INTEGER, ValueSizeInBits INTEGER, RegClass INTEGER, BuildPrivilege INTEGER,
    RegDependent INTEGER, FieldId INTEGER,
    ConfigRegId INTEGER, Offset INTEGER, SizeInBits INTEGER);

-- DevId is device id and vendor id as one number (0x11001022 = 285216802); RegId is a ConfigRegId.
CREATE TABLE PCIDevicesToRegisters (DevId INTEGER, RegId INTEGER);

-- Sub-fields of PCI registers, as PCIRegisterFieldRec (FieldRec plus SubFieldId and SubFieldName).
CREATE TABLE PCISubFields (
    ID INTEGER, FieldId INTEGER, AccessRight INTEGER, Name TEXT, Description TEXT,
    StartBit INTEGER, EndBit INTEGER, BuildPrivilege INTEGER,
    SubFieldId INTEGER, SubFieldName TEXT, CPURev_Low INTEGER, CPURev_High INTEGER);
CREATE TABLE PCIRegistersToSubfields (Register INTEGER, Subfield INTEGER);
