-- Mutual-fund products (crmMutualFund) and trade-code links (frmTradeCodeLink): a client's trades in one segment
-- booked to another client's code in another company segment through a broker; with the clients and brokers they name.
drop table if exists tbl_master_mutualfund, config_tradecodelink cascade;
create table tbl_master_mutualfund (mf_id serial primary key, mf_name varchar(100), mf_shortname varchar(50), mf_amc varchar(100),
  mf_schemetype varchar(30), mf_isin varchar(12));
create table config_tradecodelink (tradecodelink_id serial primary key, tradecodelink_companyid varchar(10), tradecodelink_segmentid int,
  tradecodelink_customerid varchar(10), tradecodelink_brokerid varchar(10), tradecodelink_othercompanyid varchar(10),
  tradecodelink_othersegmentid int, tradecodelink_othercustomerid varchar(10), tradecodelink_createuser int,
  tradecodelink_createdatetime timestamp, tradecodelink_modifyuser int, tradecodelink_modifydatetime timestamp);

insert into tbl_master_mutualfund (mf_name, mf_shortname, mf_amc, mf_schemetype, mf_isin) values
  ('Demo Bluechip Fund - Growth', 'DEMOBLUE', 'Demo Asset Management', 'Equity', 'INF000A01011'),
  ('Demo Liquid Fund - Growth', 'DEMOLIQ', 'Demo Asset Management', 'Debt', 'INF000A01029');

delete from tbl_master_contact where cnt_internalid in ('CLT0000001', 'CLT0000002', 'BOT0000001');
insert into tbl_master_contact (cnt_internalid, cnt_firstname, cnt_lastname, cnt_shortname, cnt_ucc, cnt_branchid, cnt_contacttype) values
  ('CLT0000001', 'Ravi', 'Kumar', 'RAVI', 'RK001', 1, 'CL'),
  ('CLT0000002', 'Sunita', 'Rao', 'SUNITA', 'SR002', 1, 'CL'),
  ('BOT0000001', 'Prime', 'Securities', 'PRIME', 'PS01', 1, 'BO');
insert into config_tradecodelink (tradecodelink_companyid, tradecodelink_segmentid, tradecodelink_customerid, tradecodelink_brokerid,
  tradecodelink_othercompanyid, tradecodelink_othersegmentid, tradecodelink_othercustomerid, tradecodelink_createuser, tradecodelink_createdatetime)
  values ('COR0000001', 1, 'CLT0000001', 'BOT0000001', 'COR0000001', 2, 'CLT0000002', 1, localtimestamp);
