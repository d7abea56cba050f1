-- NSDL slip line entry (Web_Source/people/management_historical/display_signature_nsdl): the DP's NSDL clients,
-- the NSDL business partners (bprole 1 clearing corporation, 2 clearing member, 3 depository participant) and
-- market types, the CDSL exchanges, market types and clients for inter-depository lines, and the holdings.
drop table if exists master_nsdlclients, master_nsdlbplist, master_nsdlmarkettypes, master_cdslexchange,
  master_cdslmarkettypes, master_cdslclients, trans_nsdlholding cascade;
drop function if exists sp_edit_searchslip(text, text, text, text, text);

create table master_nsdlclients (nsdlclients_id serial primary key, nsdlclients_dpid varchar(8), nsdlclients_benaccountid varchar(8),
  nsdlclients_benfirstholdername varchar(100), nsdlclients_correspondingbpid varchar(8) default '', nsdlclients_branchid int);
create table master_nsdlbplist (nsdlbplist_bpid varchar(8), nsdlbplist_bpname varchar(100), nsdlbplist_bprole int,
  nsdlbplist_associatedccid varchar(8), nsdlbplist_dpid varchar(8));
create table master_nsdlmarkettypes (nsdlmarkettype_ccid varchar(8), nsdlmarkettype_dpmcode varchar(4), nsdlmarkettype_description varchar(50));
create table master_cdslexchange (cdslexchange_exchangeid varchar(4), cdslexchange_name varchar(50), cdslexchange_clearinghouseid varchar(4));
create table master_cdslmarkettypes (cdslmarkettypes_exchangeid varchar(4), cdslmarkettypes_typeid varchar(4),
  cdslmarkettypes_type varchar(10), cdslmarkettypes_description varchar(50));
create table master_cdslclients (cdslclients_boid varchar(16), cdslclients_firstholdername varchar(100), cdslclients_exchangeid varchar(4));
create table trans_nsdlholding (nsdlholding_id serial primary key, nsdlholding_dpid varchar(8), nsdlholding_benaccountnumber varchar(8),
  nsdlholding_isin varchar(12), nsdlholding_isinname varchar(100), nsdlholding_settlementnumber varchar(20) default '',
  nsdlholding_freebalance numeric(18,3), nsdlholding_statementdatetime timestamp);

-- The client's free holding of the ISIN (@letter) in the settlement (blank: outside settlements) on the latest
-- statement of the account at the DP, as "quantity~ISIN".
create function sp_edit_searchslip(letter text default null, cdslholding_benaccountnumber text default null,
  cdslholding_dpid text default null, dp text default null, settlement text default null) returns table (holding text) language sql as $$
  select trim_scale(coalesce(sum(nsdlholding_freebalance), 0))::text || '~' || letter from trans_nsdlholding h
  where nsdlholding_dpid = cdslholding_dpid and nsdlholding_benaccountnumber = cdslholding_benaccountnumber and nsdlholding_isin = letter
    and coalesce(nsdlholding_settlementnumber, '') = coalesce(settlement, '')
    and nsdlholding_statementdatetime = (select max(nsdlholding_statementdatetime) from trans_nsdlholding
      where nsdlholding_dpid = h.nsdlholding_dpid and nsdlholding_benaccountnumber = h.nsdlholding_benaccountnumber) $$;

insert into master_nsdlbplist values ('IN001002', 'NSCCL', 1, 'IN001002', null), ('IN001019', 'ICCL', 1, 'IN001019', null),
  ('IN555501', 'Demo Broking CM', 2, 'IN001002', 'IN300999'), ('IN300126', 'HDFC Bank DP', 3, null, 'IN300126');
insert into master_nsdlmarkettypes values ('IN001002', '01', 'Normal'), ('IN001002', '03', 'Trade for Trade'), ('IN001019', '01', 'Rolling');
insert into master_cdslexchange values ('12', 'NSE', '1'), ('11', 'BSE', '2');
insert into master_cdslmarkettypes values ('12', '01', 'N', 'Normal'), ('11', '01', 'RM', 'Rolling');
insert into master_cdslclients values ('1209990000000201', 'Demo Broking CM Pool', '12');
insert into master_nsdlclients (nsdlclients_dpid, nsdlclients_benaccountid, nsdlclients_benfirstholdername, nsdlclients_correspondingbpid, nsdlclients_branchid)
  values ('IN300999', '10000101', 'Ramesh Kumar', 'IN001002', 1), ('IN300999', '10000102', 'Sita Devi', '', 1);
insert into trans_nsdlholding (nsdlholding_dpid, nsdlholding_benaccountnumber, nsdlholding_isin, nsdlholding_isinname, nsdlholding_settlementnumber, nsdlholding_freebalance, nsdlholding_statementdatetime)
  values ('IN300999', '10000101', 'INE002A01018', 'RELIANCE INDUSTRIES', '', 100, localtimestamp),
         ('IN300999', '10000101', 'INE009A01021', 'INFOSYS', '', 50, localtimestamp),
         ('IN300999', '10000101', 'INE009A01021', 'INFOSYS', '2026101', 10, localtimestamp);
