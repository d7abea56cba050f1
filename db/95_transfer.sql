-- Inter-account transfer (POS/management/InterAccountTransfer/OtherAccount): the main accounts and their sub-accounts,
-- and the journal vouchers whose lines make the accounts' balances (DBEngine.OpeningBalanceJournal1).
drop table if exists master_mainaccount, master_subaccount, trans_journalvoucher, trans_journalvoucherdetail cascade;
drop function if exists insert_journalvoucherentry, jv_field;

-- A main account: reference id (what the page's search box hands on), account code (what the journal lines carry)
-- and the kind of sub-ledger its sub-accounts are ('None' when it has none).
create table master_mainaccount (mainaccount_referenceid serial primary key, mainaccount_accountcode varchar(20), mainaccount_name varchar(100),
  mainaccount_subledgertype varchar(30) default 'None');
create table master_subaccount (subaccount_referenceid serial primary key, subaccount_mainacreferenceid varchar(20), subaccount_code varchar(20),
  subaccount_name varchar(100));
-- A journal voucher (prefix and number, date, bill number, narration, reference IBRef) and its debit and credit lines.
create table trans_journalvoucher (journalvoucher_id serial primary key, journalvoucher_companyid varchar(10), journalvoucher_exchangesegmentid varchar(10),
  journalvoucher_finyear varchar(9), journalvoucher_transactiondate timestamp, journalvoucher_prefix varchar(5), journalvoucher_vouchernumber varchar(20),
  journalvoucher_billnumber varchar(50), journalvoucher_settlementnumber varchar(20), journalvoucher_settlementtype varchar(5),
  journalvoucher_narration text, journalvoucher_ibref varchar(40), journalvoucher_whichtypeitem varchar(5), journalvoucher_currencyid int,
  journalvoucher_createuser int, journalvoucher_entryuserprofile varchar(5), journalvoucher_createdatetime timestamp default localtimestamp);
create table trans_journalvoucherdetail (journalvoucherdetail_id serial primary key, journalvoucherdetail_journalvoucherid int,
  journalvoucherdetail_branchid int, journalvoucherdetail_mainaccountcode varchar(20), journalvoucherdetail_subaccountcode varchar(20),
  journalvoucherdetail_subledgertype varchar(30), journalvoucherdetail_amountdr numeric(18,4) default 0, journalvoucherdetail_amountcr numeric(18,4) default 0,
  journalvoucherdetail_narration text, journalvoucherdetail_valuedate timestamp);

-- Stores the lines of @JournalVoucherXML (the page's DtJournalVoucher rows: main account by reference id, sub-account code,
-- debit, credit, branch) as one voucher of the prefix numbered next in the company, segment and financial year; FormMode 1
-- replaces the voucher OldVoucherNumber of reference OldIBRef. Answers the stored voucher.
create function jv_field(r xml, n text) returns text language sql immutable as $$ select (xpath('/*/' || n || '/text()', r))[1]::text $$;
create function insert_journalvoucherentry(journalvoucherxml text default null, createuser text default null, finyear text default null,
  compid text default null, journalvoucherdetail_transactiondate text default null, journalvoucher_settlementnumber text default null,
  journalvoucher_settlementtype text default null, journalvoucher_billnumber text default null, journalvoucher_prefix text default null,
  segmentid text default null, whichtypeitemsexist text default null, ibref text default null, entryuserprofile text default null,
  formmode text default null, oldibref text default null, oldvouchernumber text default null, oldwhichtypeitem text default null,
  currencyid text default null) returns setof refcursor language plpgsql as $$
declare d timestamp := journalvoucherdetail_transactiondate::timestamp; pfx text := journalvoucher_prefix; bill text := journalvoucher_billnumber;
  sno text := journalvoucher_settlementnumber; sty text := journalvoucher_settlementtype; lines xml[] := xpath('/*/*', journalvoucherxml::xml);
  vid int; c refcursor;
begin
  if formmode = '1' then
    delete from trans_journalvoucherdetail where journalvoucherdetail_journalvoucherid in (select journalvoucher_id from trans_journalvoucher
      where journalvoucher_vouchernumber = oldvouchernumber and journalvoucher_ibref = oldibref);
    delete from trans_journalvoucher where journalvoucher_vouchernumber = oldvouchernumber and journalvoucher_ibref = oldibref;
  end if;
  lock table trans_journalvoucher in exclusive mode;
  insert into trans_journalvoucher (journalvoucher_companyid, journalvoucher_exchangesegmentid, journalvoucher_finyear, journalvoucher_transactiondate,
    journalvoucher_prefix, journalvoucher_vouchernumber, journalvoucher_billnumber, journalvoucher_settlementnumber, journalvoucher_settlementtype,
    journalvoucher_narration, journalvoucher_ibref, journalvoucher_whichtypeitem, journalvoucher_currencyid, journalvoucher_createuser,
    journalvoucher_entryuserprofile)
  select compid, segmentid, finyear, d, pfx, pfx || lpad((count(*) + 1)::text, 6, '0'), bill, sno, sty,
    jv_field(lines[1], 'JournalVoucherDetail_Narration'), ibref, whichtypeitemsexist, nullif(currencyid, '')::int, createuser::int, entryuserprofile
  from trans_journalvoucher j where j.journalvoucher_companyid = compid and j.journalvoucher_exchangesegmentid = segmentid
    and j.journalvoucher_finyear = finyear and j.journalvoucher_prefix = pfx
  returning journalvoucher_id into vid;
  insert into trans_journalvoucherdetail (journalvoucherdetail_journalvoucherid, journalvoucherdetail_branchid, journalvoucherdetail_mainaccountcode,
    journalvoucherdetail_subaccountcode, journalvoucherdetail_subledgertype, journalvoucherdetail_amountdr, journalvoucherdetail_amountcr,
    journalvoucherdetail_narration, journalvoucherdetail_valuedate)
  select vid, nullif(jv_field(r, 'JournalVoucherDetail_BranchID'), '')::int, m.mainaccount_accountcode,
    nullif(jv_field(r, 'JournalVoucherDetail_SubAccountCode'), ''), jv_field(r, 'Type'),
    coalesce(nullif(jv_field(r, 'JournalVoucherDetail_AmountDr'), ''), '0')::numeric, coalesce(nullif(jv_field(r, 'JournalVoucherDetail_AmountCr'), ''), '0')::numeric,
    jv_field(r, 'JournalVoucherDetail_Narration'), d
  from unnest(lines) r join master_mainaccount m on m.mainaccount_referenceid::text = jv_field(r, 'JournalVoucherDetail_MainAccountCode');
  open c for select journalvoucher_id as "JournalVoucher_ID", journalvoucher_vouchernumber as "JournalVoucher_VoucherNumber",
    journalvoucher_ibref as "JournalVoucher_IBRef" from trans_journalvoucher where journalvoucher_id = vid;
  return next c;
end $$;

-- Seeds: a control account of clients (sub-ledger) with two clients, one holding a debit balance, and the cash account.
insert into master_mainaccount (mainaccount_accountcode, mainaccount_name, mainaccount_subledgertype) values
  ('SYSTM00001', 'Clients Control', 'Customers'), ('SYSTM00002', 'Cash In Hand', 'None');
insert into master_subaccount (subaccount_mainacreferenceid, subaccount_code, subaccount_name) values
  ('SYSTM00001', 'CL0001', 'Ravi Kumar'), ('SYSTM00001', 'CL0002', 'Asha Mehta');
insert into trans_journalvoucher (journalvoucher_companyid, journalvoucher_exchangesegmentid, journalvoucher_finyear, journalvoucher_transactiondate,
  journalvoucher_prefix, journalvoucher_vouchernumber, journalvoucher_narration, journalvoucher_createuser)
  values ('COR0000001', '1', '2026-2027', '2026-04-01', 'OP', 'OP000001', 'Opening balance', 1);
insert into trans_journalvoucherdetail (journalvoucherdetail_journalvoucherid, journalvoucherdetail_branchid, journalvoucherdetail_mainaccountcode,
  journalvoucherdetail_subaccountcode, journalvoucherdetail_subledgertype, journalvoucherdetail_amountdr, journalvoucherdetail_amountcr, journalvoucherdetail_narration, journalvoucherdetail_valuedate)
  values (1, 1, 'SYSTM00001', 'CL0001', 'Customers', 25000, 0, 'Opening balance', '2026-04-01'),
         (1, 1, 'SYSTM00002', null, 'None', 0, 25000, 'Opening balance', '2026-04-01');
