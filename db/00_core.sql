-- The back office's core tables: users and their rights, company, exchanges and segments, financial year,
-- menu, contacts, branches, settings and the product master, with the seeded sign-in (admin / admin).
create table tbl_master_company (cmp_id serial primary key, cmp_internalid varchar(10), cmp_name varchar(100), cmp_currencyid int default 1, cmp_expirydate timestamp);
create table tbl_master_exchange (exh_id serial primary key, exh_cntid varchar(10), exh_shortname varchar(20));
create table tbl_master_segment (seg_id int primary key, seg_name varchar(30));
create table tbl_master_companyexchange (exch_internalid serial primary key, exch_compid varchar(10), exch_exchid varchar(10),
  exch_segmentid varchar(10), exch_membershiptype varchar(20), exch_tmcode varchar(20));
create table tbl_master_finyear (finyear_id serial primary key, finyear_code varchar(9), finyear_startdate timestamp, finyear_enddate timestamp);
create table tbl_master_branch (branch_id serial primary key, branch_code varchar(20), branch_description varchar(100), branch_parentid int default 0);
create table tbl_master_contact (cnt_id serial primary key, cnt_internalid varchar(10), cnt_firstname varchar(50), cnt_middlename varchar(50),
  cnt_lastname varchar(50), cnt_shortname varchar(50), cnt_ucc varchar(20), cnt_branchid int, cnt_contacttype varchar(10));
create table tbl_master_user (user_id serial primary key, user_name varchar(50), user_loginid varchar(50), user_password varchar(100),
  user_contactid varchar(10), user_branchid int, user_entryprofiletype varchar(5));
create table tbl_trans_lastsegment (ls_id serial primary key, ls_userid int, ls_lastsegment int, ls_lastcompany varchar(10), ls_lastfinyear varchar(9));
create table tbl_trans_menu (mnu_id serial primary key, mnu_menuname varchar(100), mnu_menulink varchar(200), mnu_segmentid int);
create table tbl_trans_access (acc_userid int, acc_menuid int, acc_access varchar(10));
create table tbl_master_lock (lck_compid varchar(10), lck_segmentid int, lck_type varchar(10), lck_date timestamp);
create table config_globalsettings (globalsettings_id serial primary key, globalsettings_name varchar(50), globalsettings_value varchar(100), globalsettings_segmentid varchar(20));
create table master_products (products_id serial primary key, products_name varchar(100), products_shortname varchar(50),
  products_producttypeid int, products_productsubtypeid int default 0, products_sectorid int, products_derivedfromid int,
  products_optiontype varchar(5), products_indexid int, products_exchangesegmentid int, products_createuser int, products_createdatetime timestamp default localtimestamp);

-- GetGlobalSettingsValue('<segment>~GS_NAME') and GetGlobalSettingsNarration(...): the setting of that segment.
create function getglobalsettingsnarration(arg text) returns text language sql as $$
  select globalsettings_value from config_globalsettings
  where globalsettings_segmentid = split_part(arg, '~', 1) and globalsettings_name = split_part(arg, '~', 2) limit 1 $$;
create function getglobalsettingsvalue(arg text) returns int language sql as $$ select coalesce(getglobalsettingsnarration(arg), '0')::int $$;

insert into tbl_master_company (cmp_internalid, cmp_name, cmp_expirydate) values ('COR0000001', 'Demo Broking Ltd', '2027-03-31');
insert into tbl_master_exchange (exh_cntid, exh_shortname) values ('EXN0000002', 'NSE'), ('EXB0000001', 'BSE'), ('EXM0000001', 'MCX'), ('EXI0000001', 'ICEX'), ('EXN0000004', 'NCDEX');
insert into tbl_master_segment values (1, 'NSE-CM'), (5, 'BSE-FO'), (7, 'MCX-COMM'), (9, 'NCDEX-COMM'), (17, 'ICEX-COMM'), (61, 'NSDL'), (62, 'CDSL');
insert into tbl_master_companyexchange (exch_compid, exch_exchid, exch_segmentid, exch_membershiptype, exch_tmcode) values
  ('COR0000001', 'EXN0000002', 'CM', 'TM', '11111'), ('COR0000001', 'EXB0000001', 'FO', 'TM', '2222'), ('COR0000001', 'EXM0000001', 'COMM', 'TM', '33333'),
  ('COR0000001', 'EXN0000004', 'COMM', 'TM', '44444'), ('COR0000001', 'EXI0000001', 'COMM', 'TM', '55555'),
  ('COR0000001', null, null, 'NSDL', 'IN300999'), ('COR0000001', null, null, 'CDSL', '12099900');
-- April to March; a year ends at its last day's last moment (as a SQL Server datetime holds it).
insert into tbl_master_finyear (finyear_code, finyear_startdate, finyear_enddate)
  select y || '-' || (y + 1), make_date(y, 4, 1), make_timestamp(y + 1, 3, 31, 23, 59, 59.997) from generate_series(2000, 2099) y;
insert into tbl_master_branch (branch_code, branch_description) values ('HO', 'Head Office');
insert into tbl_master_contact (cnt_internalid, cnt_firstname, cnt_lastname, cnt_shortname, cnt_branchid, cnt_contacttype)
  values ('EMA0000001', 'Admin', 'User', 'ADMIN', 1, 'EM');
-- user_password: "<salt>:<hash>" (Base64), the PBKDF2-HMAC-SHA1 (10000 rounds) of the password; this one is "admin".
insert into tbl_master_user (user_name, user_loginid, user_password, user_contactid, user_branchid, user_entryprofiletype)
  values ('Admin User', 'admin', 'keYl5V87WwWkfAuGybokrQ==:W68NIlcj7QJJzPB69Jgg8FVSRfQ=', 'EMA0000001', 1, 'F');
-- The menu: one row for each segment a page works in; a null segment: any.
insert into tbl_trans_menu (mnu_menuname, mnu_menulink, mnu_segmentid) select m, l, unnest(s) from (values
  ('MCX Margin Import', '/management/mis/MCXMargin.aspx', array[7]),
  ('ICEX Margin Import', '/management/mis/icexmargin.aspx', array[17]),
  ('NCDEX Contracts Import', '/TrainingGround/Managementmodule/management/frmImportContractsNCDEX.aspx', array[9]),
  ('Closing Rates Import', '/PelraRia_ProjectManagement/_IncludeFor_Page_IACXM2MNSEFO__imp/frm_IACXClosingRates.aspx', array[5]),
  ('BSE-FO Trades Import', '/PelraRia_ProjectManagement/_IncludeFor_Page_IACXM2MNSEFO__imp/Tradesiframe.aspx', array[5]),
  ('Mutual Fund Products', '/TrainingGround/Managementmodule/management/crmMutualFund.aspx', array[null::int]),
  ('Trade Code Link', '/TrainingGround/Managementmodule/management/frmTradeCodeLink.aspx', array[1, 5, 7, 9, 17]),
  ('Insurance Commission Slab', '/MASTER_ERP/management/frm_insurancecommissionslab_entry.aspx?id=ADD', array[null::int]),
  ('Commodity Products', '/management/Master/frmProductCommodity_iframe.aspx', array[7, 9, 10, 17]),
  ('SEBI Banned Entities', '/Reports/management/frmSebi.aspx', array[null::int]),
  ('Pledge Release', '/POA/management/PledgeRelease.aspx', array[61, 62]),
  ('NSDL Slip Entry', '/Web_Source/people/management_historical/frm_NsdlSlipEntry.aspx', array[61]),
  ('Margin Pledge Export', '/_Project/management/frm_ExportNsdlMarginPledge_Old.aspx', array[61, 62]),
  ('My Attendance', '/OMS_Management/management/frm_Attendance_EmployeeWise_fromMyPage.aspx', array[null::int]),
  ('Inter Account Transfer', '/POS/management/InterAccountTransfer/OtherAccount.aspx', array[null::int])) v(m, l, s);
insert into tbl_trans_access select 1, mnu_id, 'All' from tbl_trans_menu;

-- The company's own DP accounts (pledge, margin and pool accounts) at its depository participants.
create table master_dpaccounts (dpaccounts_id serial primary key, dpaccounts_companyid varchar(10), dpaccounts_exchangesegmentid int,
  dpaccounts_dpid varchar(20), dpaccounts_clientid varchar(20), dpaccounts_cmbpid varchar(20), dpaccounts_accounttype varchar(20),
  dpaccounts_shortname varchar(50), dpaccounts_isclosed varchar(1));
insert into master_dpaccounts (dpaccounts_companyid, dpaccounts_exchangesegmentid, dpaccounts_dpid, dpaccounts_clientid, dpaccounts_cmbpid, dpaccounts_accounttype, dpaccounts_shortname, dpaccounts_isclosed) values
  ('COR0000001', 61, 'IN300999', '10000001', 'IN555501', '[MRGINP]', 'Margin Pledge NSDL', 'O'),
  ('COR0000001', 61, 'IN300999', '10000002', 'IN555501', '[MRGINP]', 'Margin Pledge NSDL 2', 'O'),
  ('COR0000001', 62, '12099900', '00000001', '', '[MRGINP]', 'Margin Pledge CDSL', 'O'),
  ('COR0000001', 61, 'IN300999', '10000003', 'IN555501', '[POOL]', 'Pool NSDL', 'O');
