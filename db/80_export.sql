-- Margin pledge export (frm_ExportNsdlMarginPledge_Old): the margin pledge, re-pledge and release instructions of the
-- company's DP accounts, put into numbered batches when exported; the log of the exported batch files.
-- File record layouts: README.
drop table if exists trans_marginpledge, trans_exportfiles_demat cascade;
drop function if exists marginpledge_nextbatch, export_marginfile, export_nsdlpoamargin, export_nsdlpoamargin_edpm_old,
  export_nsdlmarginrepledge_edpm_old, export_nsdlmarginrelease_edpm_old, export_marginrelease_ncl, export_cdslpoamargin,
  insert_exportfiles_demat, sp_show_dematbatchsummary;

-- One instruction on a margin account (master_dpaccounts): type 'Margin Pledge' (by POA / e-DIS slip), 'Margin Re-Pledge',
-- 'Margin Release' or 'Margin Release NSCCL'; the client's BO id, ISIN and quantity; batch number once exported.
create table trans_marginpledge (mp_id serial primary key, mp_accountid int, mp_type varchar(30), mp_transdate date, mp_execdate date,
  mp_slipnumber varchar(20), mp_settlement varchar(13), mp_boid varchar(16), mp_isin varchar(12), mp_quantity numeric(18,3),
  mp_agreementref varchar(20), mp_batchnumber int);
create table trans_exportfiles_demat (ef_id serial primary key, ef_userid int, ef_segid varchar(20), ef_filetype varchar(30),
  ef_filename varchar(200), ef_batchnumber int, ef_dpid varchar(20), ef_filepath varchar(300), ef_createdate timestamp default localtimestamp);

-- Batch numbers run per DP id.
create function marginpledge_nextbatch(dp text) returns int language sql as $$
  select coalesce(max(mp_batchnumber), 0) + 1 from trans_marginpledge join master_dpaccounts on dpaccounts_id = mp_accountid
  where dpaccounts_dpid = dp $$;

-- The six exports (kind = the page's ddlTrans value): puts the account's not yet exported instructions of the type, dates
-- (and slip) into the DP's next batch; answers the file's lines (table 0) and name (table 1), both empty when there are none.
create function export_marginfile(kind int, companyid text, accountid text, trndate text, execdate text, mastersegid text,
  slipnum text, createuser text) returns setof refcursor language plpgsql as $$
declare a master_dpaccounts; b int; t text; fname text; c0 refcursor; c1 refcursor;
begin
  lock table trans_marginpledge in exclusive mode;
  select * into a from master_dpaccounts where dpaccounts_id = nullif(accountid, '')::int and dpaccounts_companyid = companyid
    and dpaccounts_exchangesegmentid::text = mastersegid;
  t := (array['Margin Pledge', 'Margin Pledge', 'Margin Pledge', 'Margin Re-Pledge', 'Margin Release', 'Margin Release NSCCL'])[kind];
  b := marginpledge_nextbatch(a.dpaccounts_dpid);
  update trans_marginpledge set mp_batchnumber = b where mp_accountid = a.dpaccounts_id and mp_type = t and mp_batchnumber is null
    and mp_transdate = trndate::date and mp_execdate = execdate::date and (coalesce(slipnum, '') = '' or mp_slipnumber = slipnum);
  if not found then
    open c0 for select ''::text as line where false;
    open c1 for select ''::text as "FileName" where false;
    return next c0; return next c1; return;
  end if;
  fname := a.dpaccounts_dpid || '_' || a.dpaccounts_clientid || '_' || (array['MPL', 'MPL', 'MPL', 'MRP', 'MRL', 'MRN'])[kind]
    || '_' || lpad(b::text, 5, '0') || case when kind = 3 then '.xml' else '.txt' end;
  if kind = 3 then  -- CDSL: header then one record per instruction; the page turns them into XML elements
    open c0 for select ('01~' || fname) as "Tp", to_char(execdate::date, 'DDMMYYYY') as "Dt", a.dpaccounts_dpid as "DpId",
        lpad(b::text, 5, '0') as "BatchNo", count(*)::text as "RecCnt", null as "BoId", null as "CtrBoId", null as "Isin",
        null as "Qty", null as "SlipNo", null as "Arf"
      from trans_marginpledge where mp_accountid = a.dpaccounts_id and mp_batchnumber = b
      union all
      select * from (select '02', to_char(mp_execdate, 'DDMMYYYY'), null, null, null, mp_boid, a.dpaccounts_dpid || a.dpaccounts_clientid,
        mp_isin, to_char(mp_quantity, 'FM999999999999990.000'), mp_slipnumber, rpad(coalesce(mp_agreementref, ''), 20)
        from trans_marginpledge where mp_accountid = a.dpaccounts_id and mp_batchnumber = b order by mp_id) d;
    open c1 for select ''::text as "Arf";  -- the CDSL name travels in table 0; an empty Arf element is dropped from the XML
  else
    open c0 for select (array['MPL', 'MPL', 'MPL', 'MRP', 'MRL', 'MRN'])[kind]
        || lpad((row_number() over (order by mp_id))::text, case when kind = 1 then 5 else 6 end, '0')
        || rpad(a.dpaccounts_dpid, 8) || rpad(a.dpaccounts_clientid, 8) || rpad(mp_boid, 16) || rpad(mp_isin, 12)
        || lpad(round(mp_quantity * 1000)::bigint::text, 15, '0') || to_char(mp_transdate, 'DDMMYYYY') || to_char(mp_execdate, 'DDMMYYYY')
        || rpad(coalesce(mp_slipnumber, ''), 20) || lpad(b::text, 5, '0') || rpad(coalesce(a.dpaccounts_cmbpid, ''), 8)
        || rpad(coalesce(mp_settlement, ''), 13) as line
      from trans_marginpledge where mp_accountid = a.dpaccounts_id and mp_batchnumber = b order by mp_id;
    open c1 for select fname as "FileName";
    insert into trans_exportfiles_demat (ef_userid, ef_segid, ef_filetype, ef_filename, ef_batchnumber, ef_dpid, ef_filepath)
      values (nullif(createuser, '')::int, a.dpaccounts_dpid, 'Demat Batch', fname, b, a.dpaccounts_dpid, 'ExportFiles/DematBatch/' || fname);
  end if;
  return next c0; return next c1;
end $$;

do $$ declare p text[];
begin
  foreach p slice 1 in array array[['export_nsdlpoamargin', '1'], ['export_nsdlpoamargin_edpm_old', '2'], ['export_cdslpoamargin', '3'],
    ['export_nsdlmarginrepledge_edpm_old', '4'], ['export_nsdlmarginrelease_edpm_old', '5'], ['export_marginrelease_ncl', '6']] loop
    execute format('create function %s(companyid text default null, finyear text default null, segmentid text default null,
      accountid text default null, trndate text default null, execdate text default null, mastersegid text default null,
      slipnum text default null, createuser text default null) returns setof refcursor language sql as
      $f$ select * from export_marginfile(%s, companyid, accountid, trndate, execdate, mastersegid, slipnum, createuser) $f$', p[1], p[2]);
  end loop;
end $$;

-- Records a file the page wrote (the CDSL file, encrypted or not); without a batch number, the DP's latest batch.
create function insert_exportfiles_demat(userid text default null, segid text default null, file_type text default null,
  file_name text default null, batch_number text default null, dpid text default null, file_path text default null)
  returns table (ef_id int) language sql as $$
  insert into trans_exportfiles_demat (ef_userid, ef_segid, ef_filetype, ef_filename, ef_batchnumber, ef_dpid, ef_filepath)
  values (nullif(userid, '')::int, segid, file_type, file_name, coalesce(nullif(batch_number, '')::int, marginpledge_nextbatch(dpid) - 1),
    dpid, file_path) returning ef_id $$;

-- The account's instructions of the date with batch and slip numbers (grid), the DP's next batch number, the account type.
create function sp_show_dematbatchsummary(accid text default null, dpid text default null, transdate text default null,
  type text default null) returns setof refcursor language plpgsql as $$
declare c0 refcursor; c1 refcursor; c2 refcursor;
begin
  open c0 for select mp_batchnumber as batch, mp_slipnumber as slip, mp_settlement as settlement, mp_type as type, mp_boid as boid,
      mp_isin as isin, mp_quantity as quantity
    from trans_marginpledge where mp_accountid = nullif(accid, '')::int and mp_transdate = transdate::timestamp::date
    order by mp_batchnumber nulls first, mp_id;
  open c1 for select marginpledge_nextbatch(dpid) as nextbatch;
  open c2 for select dpaccounts_accounttype as accounttype from master_dpaccounts where dpaccounts_id = nullif(accid, '')::int;
  return next c0; return next c1; return next c2;
end $$;

delete from config_globalsettings where globalsettings_name in ('GS_CDSLENCRYPTION', 'GS_CDSLOPERATORID');
insert into config_globalsettings (globalsettings_name, globalsettings_value, globalsettings_segmentid) values
  ('GS_CDSLENCRYPTION', '0', '12099900'), ('GS_CDSLOPERATORID', 'OP01', '12099900');
-- Today's instructions of the NSDL margin account 1 and the CDSL margin account 3 (POA ones on slips EDIS0001, EDIS1001).
insert into trans_marginpledge (mp_accountid, mp_type, mp_transdate, mp_execdate, mp_slipnumber, mp_settlement, mp_boid, mp_isin, mp_quantity, mp_agreementref) values
  (1, 'Margin Pledge', current_date, current_date, 'EDIS0001', null, 'IN30099912345678', 'INE002A01018', 100, null),
  (1, 'Margin Pledge', current_date, current_date, 'EDIS0001', null, 'IN30099912345678', 'INE009A01021', 25, null),
  (1, 'Margin Re-Pledge', current_date, current_date, null, '2026201', 'IN30099912345679', 'INE040A01034', 50, null),
  (1, 'Margin Release', current_date, current_date, null, null, 'IN30099912345678', 'INE002A01018', 40, null),
  (1, 'Margin Release NSCCL', current_date, current_date, null, '2026201', 'IN30099912345679', 'INE040A01034', 10, null),
  (3, 'Margin Pledge', current_date, current_date, 'EDIS1001', null, '1209990000001234', 'INE002A01018', 75, 'AGR0001'),
  (3, 'Margin Pledge', current_date, current_date, 'EDIS1001', null, '1209990000001235', 'INE467B01029', 12, null);
