-- Margin, contract and closing-rate imports: each procedure reads the uploaded CSV file (header line, comma separated;
-- layouts in the README) from the SaveCSVsql folder with COPY.
drop table if exists trans_mcxmargin, trans_icexmargin, trans_closingrates cascade;
drop function if exists sp_insup_nselmargin, sp_insup_icexmargin, sp_insup_ncdexcontractscsv, import_iacxclosingrates;
alter table master_products add column if not exists products_expirydate date;

-- Daily margins of each exchange's contracts, per company and segment (exch_internalid).
create table trans_mcxmargin (mcxmargin_id serial primary key, mcxmargin_companyid varchar(10), mcxmargin_segmentid int, mcxmargin_date date,
  mcxmargin_symbol varchar(50), mcxmargin_expirydate date, mcxmargin_initialmargin numeric(18,4), mcxmargin_additionalmargin numeric(18,4),
  mcxmargin_createuser int, mcxmargin_createdatetime timestamp default localtimestamp);
create table trans_icexmargin (icexmargin_id serial primary key, icexmargin_companyid varchar(10), icexmargin_segmentid int, icexmargin_date date,
  icexmargin_symbol varchar(50), icexmargin_expirydate date, icexmargin_initialmargin numeric(18,4), icexmargin_additionalmargin numeric(18,4),
  icexmargin_createuser int, icexmargin_createdatetime timestamp default localtimestamp);
-- Closing rate of a product on a date.
create table trans_closingrates (closingrates_id serial primary key, closingrates_productid int, closingrates_date date, closingrates_rate numeric(18,4),
  closingrates_createuser int, closingrates_createdatetime timestamp default localtimestamp, unique (closingrates_productid, closingrates_date));

-- SP_INSUP_NSELMARGIN (MCXMargin page): the file's margins replace those of the same dates for the company and segment.
create function sp_insup_nselmargin(module text default null, filepath text default null, segmentid text default null,
  companyid text default null, modifyuser text default null) returns setof refcursor language plpgsql as $$
begin
  if module = 'InsertNSELMARGIN' then
    drop table if exists imp_margin;
    create temp table imp_margin (date date, symbol text, expirydate date, initialmargin numeric, additionalmargin numeric);
    execute format('copy imp_margin from %L with (format csv, header true)', filepath);
    delete from trans_mcxmargin where mcxmargin_companyid = companyid and mcxmargin_segmentid = segmentid::int
      and mcxmargin_date in (select date from imp_margin);
    insert into trans_mcxmargin (mcxmargin_companyid, mcxmargin_segmentid, mcxmargin_date, mcxmargin_symbol, mcxmargin_expirydate,
      mcxmargin_initialmargin, mcxmargin_additionalmargin, mcxmargin_createuser)
    select companyid, segmentid::int, date, trim(symbol), expirydate, initialmargin, additionalmargin, modifyuser::int from imp_margin;
  end if;
end $$;

-- SP_INSUP_ICEXMARGIN (icexmargin page): the same for ICEX.
create function sp_insup_icexmargin(module text default null, filepath text default null, segmentid text default null,
  companyid text default null, modifyuser text default null) returns setof refcursor language plpgsql as $$
begin
  if module = 'InsertICEXMARGIN' then
    drop table if exists imp_margin;
    create temp table imp_margin (date date, symbol text, expirydate date, initialmargin numeric, additionalmargin numeric);
    execute format('copy imp_margin from %L with (format csv, header true)', filepath);
    delete from trans_icexmargin where icexmargin_companyid = companyid and icexmargin_segmentid = segmentid::int
      and icexmargin_date in (select date from imp_margin);
    insert into trans_icexmargin (icexmargin_companyid, icexmargin_segmentid, icexmargin_date, icexmargin_symbol, icexmargin_expirydate,
      icexmargin_initialmargin, icexmargin_additionalmargin, icexmargin_createuser)
    select companyid, segmentid::int, date, trim(symbol), expirydate, initialmargin, additionalmargin, modifyuser::int from imp_margin;
  end if;
end $$;

-- SP_INSUP_NCDEXContractsCSV: adds the file's contracts (symbol + expiry) missing from the product master of the exchange segment.
create function sp_insup_ncdexcontractscsv(module text default null, filepath text default null, modifyuser text default null,
  commodityexchangeid text default null) returns setof refcursor language plpgsql as $$
begin
  if module = 'InsertNCDEXCSV' then
    drop table if exists imp_contracts;
    create temp table imp_contracts (symbol text, name text, expirydate date);
    execute format('copy imp_contracts from %L with (format csv, header true)', filepath);
    insert into master_products (products_name, products_shortname, products_expirydate, products_exchangesegmentid, products_createuser)
    select distinct on (trim(symbol), expirydate) coalesce(nullif(trim(name), ''), trim(symbol)), trim(symbol), expirydate,
      commodityexchangeid::int, modifyuser::int
    from imp_contracts i where not exists (select 1 from master_products p where p.products_exchangesegmentid = commodityexchangeid::int
      and p.products_shortname = trim(i.symbol) and p.products_expirydate is not distinct from i.expirydate);
  end if;
end $$;

-- Import_IACXClosingRates: stores each known product's closing rate for its date (a re-import replaces it);
-- answers the message (table 0) and the file's products missing from the product master (table 1).
create function import_iacxclosingrates(module text default null, filepath text default null, modifyuser text default null)
  returns setof refcursor language plpgsql as $$
declare msg refcursor; missing refcursor; stored int;
begin
  if module is distinct from 'IACXClosingRates' then return; end if;
  drop table if exists imp_rates;
  create temp table imp_rates (date date, symbol text, expirydate date, closingrate numeric);
  execute format('copy imp_rates from %L with (format csv, header true)', filepath);
  insert into trans_closingrates (closingrates_productid, closingrates_date, closingrates_rate, closingrates_createuser)
  select distinct on (p.products_id, r.date) p.products_id, r.date, r.closingrate, modifyuser::int
  from imp_rates r join master_products p on p.products_shortname = trim(r.symbol) and p.products_expirydate is not distinct from r.expirydate
  on conflict (closingrates_productid, closingrates_date) do update set closingrates_rate = excluded.closingrates_rate,
    closingrates_createuser = excluded.closingrates_createuser, closingrates_createdatetime = localtimestamp;
  get diagnostics stored = row_count;
  delete from imp_rates r where exists (select 1 from master_products p where p.products_shortname = trim(r.symbol)
    and p.products_expirydate is not distinct from r.expirydate);
  open msg for select 'Closing Rates Imported: ' || stored || ' Rate(s) Stored, ' || (select count(*) from imp_rates) || ' Product(s) Not Found.' as message;
  return next msg;
  open missing for select distinct trim(symbol) as "Symbol", to_char(expirydate, 'YYYY-MM-DD') as "Expiry Date" from imp_rates order by 1, 2;
  return next missing;
end $$;

insert into master_products (products_name, products_shortname, products_exchangesegmentid, products_createuser)
select 'S&P BSE Sensex', 'SENSEX', 5, 1 where not exists (select 1 from master_products where products_shortname = 'SENSEX');
insert into master_products (products_name, products_shortname, products_expirydate, products_exchangesegmentid, products_createuser)
select 'Soybean Indore', 'SYBEANIDR', '2026-06-19', 9, 1 where not exists (select 1 from master_products where products_shortname = 'SYBEANIDR');
