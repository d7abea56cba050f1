-- Pledge release (POA/management/PledgeRelease): client holdings pledged in the company's margin pledge DP accounts
-- (master_dpaccounts of type '[MRGINP]', in core), client groups, and the release of pledged quantities to another account.
drop table if exists trans_pledgeholding, tbl_master_groupmaster, tbl_trans_group cascade;
drop function if exists fetch_accountname, report_deliveryprocessing, process_pledgerelease;

-- One movement of a client's holding in a margin pledge account: 'P' pledged in, 'PR' released out (negative quantity),
-- 'RI' received by release from another account (ph_otheraccountid: the account on the other side).
create table trans_pledgeholding (ph_id serial primary key, ph_companyid varchar(10), ph_finyear varchar(9), ph_accountid int,
  ph_customerid varchar(10), ph_productid int, ph_isin varchar(12), ph_segmentid int, ph_reference varchar(30),
  ph_clientdpid varchar(20), ph_clientdp varchar(20), ph_quantity numeric(18,3), ph_type varchar(2), ph_date date,
  ph_otheraccountid int, ph_releasetype varchar(2), ph_remarks varchar(200), ph_menuid int, ph_createuser int,
  ph_createdatetime timestamp default localtimestamp);
-- Client groups (gpm_type: the kind of grouping, e.g. Family) and their members.
create table tbl_master_groupmaster (gpm_id serial primary key, gpm_description varchar(100), gpm_type varchar(50));
create table tbl_trans_group (grp_id serial primary key, grp_contactid varchar(10), grp_groupmaster int);

-- The DP accounts chosen by Criteria (a T-SQL where clause on master_dpaccounts) as ID "id~DP id~client id~type~CM BP id~segment"
-- and ShortName.
create function fetch_accountname(criteria text default null) returns setof refcursor language plpgsql as $$
declare c refcursor := 'c'; ids int[];
begin
  execute 'select array_agg(dpaccounts_id) from master_dpaccounts ' || regexp_replace(coalesce(criteria, ''), 'isnull\s*\(', 'coalesce(', 'gi') into ids;
  open c for select dpaccounts_id::varchar || '~' || rtrim(dpaccounts_dpid) || '~' || rtrim(dpaccounts_clientid) || '~' || rtrim(dpaccounts_accounttype)
      || '~' || rtrim(coalesce(dpaccounts_cmbpid, '')) || '~' || coalesce(dpaccounts_exchangesegmentid::varchar, '') as ID,
    rtrim(dpaccounts_shortname) as ShortName
    from master_dpaccounts where dpaccounts_id = any(ids) order by dpaccounts_id;
  return next c;
end $$;

-- Type 'PR': the holdings pledged in the release-from account (ReleaseAcDetails, an ID of fetch_accountname) of the clients
-- in the user's branches: all or the chosen clients ('id','id'), scrips (product ids) and branches (GrpType BRANCH) or groups
-- of GrpType (GrpId: ids or ALL). Quantity: still pledged; ReleaseQty: released from it so far.
create function report_deliveryprocessing(finyear text default null, companyid text default null, segmentid text default null,
  payoutdate text default null, client text default null, branchhiearchy text default null, scrip text default null,
  grpid text default null, grptype text default null, type text default null, releaseacdetails text default null,
  acttype text default null) returns setof refcursor language plpgsql as $$
declare c refcursor := 'c'; acc int := nullif(split_part(releaseacdetails, '~', 1), '')::int;
begin
  open c for select h.ph_customerid as CustomerID, trim(concat_ws(' ', k.cnt_firstname, k.cnt_lastname)) as ClientName,
      h.ph_productid as Productid, p.products_name as ProductName, h.ph_isin as Isin, sum(h.ph_quantity) as Quantity,
      sum(case when h.ph_type = 'PR' then -h.ph_quantity else 0 end) as ReleaseQty, h.ph_segmentid as SegID,
      h.ph_reference as Reference, h.ph_clientdpid as ClientdPdID, h.ph_clientdp as ClientDP
    from trans_pledgeholding h join tbl_master_contact k on k.cnt_internalid = h.ph_customerid
      left join master_products p on p.products_id = h.ph_productid
    where type = 'PR' and h.ph_companyid = companyid and h.ph_accountid = acc
      and k.cnt_branchid::text = any(string_to_array(replace(branchhiearchy, ' ', ''), ','))
      and (client = 'ALL' or h.ph_customerid = any(string_to_array(replace(replace(client, '''', ''), ' ', ''), ',')))
      and (scrip = 'ALL' or h.ph_productid::text = any(string_to_array(replace(scrip, ' ', ''), ',')))
      and case when grptype = 'BRANCH' then grpid = 'ALL' or k.cnt_branchid::text = any(string_to_array(replace(grpid, ' ', ''), ','))
        else exists (select 1 from tbl_trans_group g join tbl_master_groupmaster m on m.gpm_id = g.grp_groupmaster
          where g.grp_contactid = h.ph_customerid and m.gpm_type = grptype
            and (grpid = 'ALL' or m.gpm_id::text = any(string_to_array(replace(grpid, ' ', ''), ',')))) end
    group by h.ph_customerid, k.cnt_firstname, k.cnt_lastname, h.ph_productid, p.products_name, h.ph_isin, h.ph_segmentid,
      h.ph_reference, h.ph_clientdpid, h.ph_clientdp
    having sum(h.ph_quantity) > 0
    order by 2, 4, 5;
  return next c;
end $$;

-- Releases the chosen rows (TABLEReport: <NewDataSet><Table><CustomerID/><Productid/><Isin/><Quantity/><SegID/><Reference/>
-- <ClientdPdID/><ClientDP/></Table>...</NewDataSet>) on PositingDate: each quantity leaves the release-from account and enters
-- the release-to account. Refuses a quantity above what is still pledged. rows_affected: the rows written.
create function process_pledgerelease(tablereport text default null, finyear text default null, companyid text default null,
  positingdate text default null, menuid text default null, remarks text default null, createuser text default null,
  releasefromacdetails text default null, releasetoacdetails text default null, segmentid text default null,
  releasetype text default null) returns setof refcursor language plpgsql as $$
declare o refcursor := '__out'; r record; n int := 0; bal numeric;
  fromacc int := nullif(split_part(releasefromacdetails, '~', 1), '')::int; toacc int := nullif(split_part(releasetoacdetails, '~', 1), '')::int;
begin
  if toacc is null or toacc = fromacc then raise exception 'Choose a release-to account other than the release-from account'; end if;
  lock table trans_pledgeholding in exclusive mode;
  for r in select * from xmltable('/NewDataSet/Table' passing xmlparse(document tablereport) columns customerid text path 'CustomerID',
      productid text path 'Productid', isin text path 'Isin', quantity numeric path 'Quantity', segid text path 'SegID',
      reference text path 'Reference', clientdpid text path 'ClientdPdID', clientdp text path 'ClientDP') loop
    select coalesce(sum(ph_quantity), 0) into bal from trans_pledgeholding where ph_companyid = companyid and ph_accountid = fromacc
      and ph_customerid = r.customerid and coalesce(ph_productid::text, '') = coalesce(r.productid, '') and ph_isin = r.isin
      and coalesce(ph_segmentid::text, '') = coalesce(r.segid, '') and coalesce(ph_reference, '') = coalesce(r.reference, '')
      and coalesce(ph_clientdpid, '') = coalesce(r.clientdpid, '') and coalesce(ph_clientdp, '') = coalesce(r.clientdp, '');
    if r.quantity <= 0 or r.quantity > bal then
      raise exception 'Release quantity % of % (%) is more than the pledged quantity %', r.quantity, r.customerid, r.isin, bal;
    end if;
    insert into trans_pledgeholding (ph_companyid, ph_finyear, ph_accountid, ph_customerid, ph_productid, ph_isin, ph_segmentid,
      ph_reference, ph_clientdpid, ph_clientdp, ph_quantity, ph_type, ph_date, ph_otheraccountid, ph_releasetype, ph_remarks,
      ph_menuid, ph_createuser)
    select companyid, finyear, a, r.customerid, nullif(r.productid, '')::int, r.isin, nullif(r.segid, '')::int, r.reference,
      r.clientdpid, r.clientdp, q, t, positingdate::timestamp::date, b, releasetype, remarks, nullif(menuid, '')::int,
      nullif(createuser, '')::int
    from (values (fromacc, -r.quantity, 'PR', toacc), (toacc, r.quantity, 'RI', fromacc)) v(a, q, t, b);
    n := n + 2;
  end loop;
  open o for select n as rows_affected;
  return next o;
end $$;

-- Seed: two clients (one in a Family group), two scrips, pledged in the first NSDL margin pledge account.
delete from tbl_master_contact where cnt_internalid in ('CLP0000001', 'CLP0000002');
insert into tbl_master_contact (cnt_internalid, cnt_firstname, cnt_lastname, cnt_shortname, cnt_ucc, cnt_branchid, cnt_contacttype) values
  ('CLP0000001', 'Anil', 'Kapoor', 'AKAPOOR', 'PL1001', 1, 'CL'), ('CLP0000002', 'Sunita', 'Rao', 'SRAO', 'PL1002', 1, 'CL');
delete from master_products where products_shortname in ('INFY', 'TCS') and products_exchangesegmentid = 1;
insert into master_products (products_name, products_shortname, products_exchangesegmentid, products_createuser)
  values ('Infosys Ltd', 'INFY', 1, 1), ('Tata Consultancy Services Ltd', 'TCS', 1, 1);
insert into tbl_master_groupmaster (gpm_description, gpm_type) values ('Rao Family', 'Family'), ('Kapoor Associates', 'Associates');
insert into tbl_trans_group (grp_contactid, grp_groupmaster) values ('CLP0000002', 1), ('CLP0000001', 2);
insert into trans_pledgeholding (ph_companyid, ph_finyear, ph_accountid, ph_customerid, ph_productid, ph_isin, ph_segmentid, ph_reference,
  ph_clientdpid, ph_clientdp, ph_quantity, ph_type, ph_date)
select 'COR0000001', '2026-2027', 1, c, products_id, i, 1, rf, 'IN300999', bo, q, 'P', '2026-04-15'
from (values ('CLP0000001', 'INFY', 'INE009A01021', 'PLG001', '10456781', 100), ('CLP0000001', 'TCS', 'INE467B01029', 'PLG002', '10456781', 50),
  ('CLP0000002', 'INFY', 'INE009A01021', 'PLG003', '10456782', 40)) s(c, sym, i, rf, bo, q)
join master_products on products_shortname = sym and products_exchangesegmentid = 1;
