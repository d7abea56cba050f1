-- SEBI banned entities (frmSebi): the entities of the imported SEBI workbook, and the clients' registration numbers (PAN)
-- that the page matches them against.
drop table if exists master_bannedentity, tbl_master_contactregistration cascade;
drop function if exists xmldatainsert;

-- One banned entity of a SEBI order: replaced when the same PAN and order date come again.
create table master_bannedentity (bannedentity_id serial primary key, bannedentity_pan varchar(20), bannedentity_orderdate timestamp,
  bannedentity_orderparticulars text, bannedentity_name varchar(300), bannedentity_banperiod varchar(200),
  bannedentity_circularno varchar(100), bannedentity_circulardate varchar(50), bannedentity_link text,
  bannedentity_createuser int, bannedentity_createdatetime timestamp default localtimestamp);
-- A contact's registration numbers (crg_type 'Pancard', ...).
create table tbl_master_contactregistration (crg_id serial primary key, crg_cntid varchar(10), crg_type varchar(30), crg_number varchar(50));

-- xmlDataInsert: stores each <Table> row of @Data (<NewDataSet><Table><DateofOrder/><OrderOfParticulars/>
-- <EntityIndividualName/><Pan/><Period/><NSECircularNo/><DateofNSECircular/><UrlLink/></Table>...) as a banned entity,
-- replacing one already stored for the same PAN (the name when it has none) and order date. A row that cannot be stored fails the whole file.
create function xmldatainsert(data text default null, createuser text default null) returns void language plpgsql as $$
begin
  drop table if exists imp_banned;
  create temp table imp_banned as
  select nullif(trim(pan), '') pan, nullif(trim(dateoforder), '')::timestamp orderdate, trim(particulars) particulars,
    trim(name) as name, trim(period) period, trim(circularno) circularno, trim(circulardate) circulardate, trim(urllink) urllink
  from xmltable('/NewDataSet/Table' passing xmlparse(document data) columns dateoforder text path 'DateofOrder',
    particulars text path 'OrderOfParticulars', name text path 'EntityIndividualName', pan text path 'Pan', period text path 'Period',
    circularno text path 'NSECircularNo', circulardate text path 'DateofNSECircular', urllink text path 'UrlLink') x;
  delete from master_bannedentity b using imp_banned i
  where coalesce(b.bannedentity_pan, b.bannedentity_name) = coalesce(i.pan, i.name) and b.bannedentity_orderdate is not distinct from i.orderdate;
  insert into master_bannedentity (bannedentity_pan, bannedentity_orderdate, bannedentity_orderparticulars, bannedentity_name,
    bannedentity_banperiod, bannedentity_circularno, bannedentity_circulardate, bannedentity_link, bannedentity_createuser)
  select distinct on (coalesce(pan, name), orderdate) pan, orderdate, particulars, name, period, circularno, circulardate, urllink, createuser::int
  from imp_banned;
end $$;

-- A client whose PAN is registered.
delete from tbl_master_contact where cnt_internalid = 'CLS0000001';
insert into tbl_master_contact (cnt_internalid, cnt_firstname, cnt_middlename, cnt_lastname, cnt_shortname, cnt_ucc, cnt_branchid, cnt_contacttype)
  values ('CLS0000001', 'Ravi', 'K', 'Mehta', 'RAVI', 'RKM001', 1, 'CL');
insert into tbl_master_contactregistration (crg_cntid, crg_type, crg_number) values ('CLS0000001', 'Pancard', 'AAAPM1234Q');
