-- BSE-FO trade import (Tradesiframe.aspx): the exchange trades, the terminal master, the eight file-type import
-- procedures (one layout, read by bsefo_importtrades), the missing-contract procedures, and seed rows.
drop table if exists trans_exchangetrades cascade;
drop table if exists tbl_master_terminal cascade;
drop function if exists bsefo_importtrades, bsefo_col, import_bsefotrades_csv, import_bsefotrades_fow, import_bsefotrades_dnld,
  import_bsefotrades_odin, import_bsefotrades_odincsv, import_bsefotrades_csv2, import_bsefotrades_symphony, import_bsefotrades_emkay,
  sp_selecttradeproductbse, import_bsefoscript cascade;

-- A derivative contract of the product master: symbol (products_shortname), instrument type, expiry, strike, option type.
alter table master_products add column if not exists products_tickercode varchar(20);
alter table master_products add column if not exists products_instrumenttype varchar(10);
alter table master_products add column if not exists products_expirydate date;
alter table master_products add column if not exists products_strikeprice numeric(18,4);

-- The company's trading terminals (dealer terminal IDs) per exchange segment (exch_internalid).
create table tbl_master_terminal (terminal_id serial primary key, terminal_companyid varchar(10), terminal_segmentid int, terminal_code varchar(20));

create table trans_exchangetrades (exchangetrades_id serial primary key, exchangetrades_companyid varchar(10), exchangetrades_segment int,
  exchangetrades_tradedate timestamp, exchangetrades_tradeno varchar(30), exchangetrades_settno varchar(10), exchangetrades_setttype varchar(2),
  exchangetrades_customerucc varchar(20), exchangetrades_customerid varchar(10), exchangetrades_branchid int, exchangetrades_terminalid varchar(20),
  exchangetrades_securitycode varchar(20), exchangetrades_securitysymbol varchar(50), exchangetrades_securitytype varchar(10),
  exchangetrades_securityexpiry timestamp, exchangetrades_securitystrikeprice numeric(18,4), exchangetrades_securityseries varchar(5),
  exchangetrades_productid int, exchangetrades_buysell char(1), exchangetrades_quantity numeric(18,4), exchangetrades_unitprice numeric(18,4),
  exchangetrades_createuser int, exchangetrades_createdatetime timestamp default localtimestamp);

-- A named column of a split line (header names upper-cased, blanks and quotes trimmed); null when the file lacks it.
create function bsefo_col(f text[], hdr text[], name text) returns text language sql immutable as $$
  select nullif(btrim(f[array_position(hdr, name)], ' "'), '') $$;

-- Loads a trade file (header line naming the columns, then one trade a line, comma separated) into trans_exchangetrades
-- for the company and segment, replacing trades of the same date and trade number; refuses a file with a trade dated on
-- or before the lock date (lockmsg). Result sets: trades without a product, unidentified client codes, per settlement
-- records and obligations, unknown terminal IDs, the trade date — over that date's trades of the company and segment.
create function bsefo_importtrades(modifyuser text, excsegmt text, filepath text, companyid text, lcktradedate text)
returns setof refcursor language plpgsql as $$
declare
  seg int := excsegmt::int; lck date := coalesce(lcktradedate::timestamp::date, '1900-01-01'); hdr text[]; c text; d date; msg text;
  c0 refcursor := 'c0'; c1 refcursor := 'c1'; c2 refcursor := 'c2'; c3 refcursor := 'c3'; c4 refcursor := 'c4'; o refcursor := '__out';
begin
  create temp table bsefo_file on commit drop as
    select n, string_to_array(line, ',') f from regexp_split_to_table(replace(pg_read_file(filepath), E'\r', ''), E'\n') with ordinality t(line, n)
    where btrim(line) <> '';
  hdr := (select string_to_array(upper(replace(replace(array_to_string(f, ','), ' ', ''), '"', '')), ',') from bsefo_file order by n limit 1);
  delete from bsefo_file where n = (select min(n) from bsefo_file);
  foreach c in array array['TRADENO','TRADEDATE','CLIENTCODE','SYMBOL','INSTRUMENTTYPE','EXPIRY','BUYSELL','QUANTITY','PRICE'] loop
    if not c = any(hdr) then raise exception 'The file has no % column', c; end if;
  end loop;
  create temp table bsefo_new on commit drop as select
    bsefo_col(f, hdr, 'TRADENO') tradeno, to_date(bsefo_col(f, hdr, 'TRADEDATE'), 'DD-MM-YYYY') tradedate,
    upper(bsefo_col(f, hdr, 'CLIENTCODE')) ucc, bsefo_col(f, hdr, 'TERMINALID') terminalid, bsefo_col(f, hdr, 'SCRIPCODE') code,
    upper(bsefo_col(f, hdr, 'SYMBOL')) symbol, upper(bsefo_col(f, hdr, 'INSTRUMENTTYPE')) stype, to_date(bsefo_col(f, hdr, 'EXPIRY'), 'DD-MM-YYYY') expiry,
    coalesce(bsefo_col(f, hdr, 'STRIKEPRICE')::numeric, 0) strike, upper(bsefo_col(f, hdr, 'OPTIONTYPE')) series,
    upper(left(bsefo_col(f, hdr, 'BUYSELL'), 1)) bs, bsefo_col(f, hdr, 'QUANTITY')::numeric qty, bsefo_col(f, hdr, 'PRICE')::numeric price
    from bsefo_file;
  d := (select max(tradedate) from bsefo_new);
  if exists (select 1 from bsefo_new where tradedate <= lck) then
    msg := 'Trades of ' || to_char((select min(tradedate) from bsefo_new), 'DD-MM-YYYY') || ' are locked (lock date '
      || to_char(lck, 'DD-MM-YYYY') || '): nothing was imported.';
    open o for select msg as lockmsg; return next o; return;
  end if;
  delete from trans_exchangetrades t using bsefo_new n where t.exchangetrades_companyid = companyid and t.exchangetrades_segment = seg
    and t.exchangetrades_tradedate = n.tradedate and t.exchangetrades_tradeno = n.tradeno;
  insert into trans_exchangetrades (exchangetrades_companyid, exchangetrades_segment, exchangetrades_tradedate, exchangetrades_tradeno,
    exchangetrades_settno, exchangetrades_setttype, exchangetrades_customerucc, exchangetrades_customerid, exchangetrades_branchid,
    exchangetrades_terminalid, exchangetrades_securitycode, exchangetrades_securitysymbol, exchangetrades_securitytype,
    exchangetrades_securityexpiry, exchangetrades_securitystrikeprice, exchangetrades_securityseries, exchangetrades_productid,
    exchangetrades_buysell, exchangetrades_quantity, exchangetrades_unitprice, exchangetrades_createuser)
  select companyid, seg, n.tradedate, n.tradeno, to_char(n.tradedate, 'YYYYDDD'), 'F', n.ucc, k.cnt_internalid, k.cnt_branchid,
    n.terminalid, n.code, n.symbol, n.stype, n.expiry, n.strike, n.series,
    (select products_id from master_products where products_exchangesegmentid = seg and upper(products_shortname) = n.symbol
       and products_instrumenttype = n.stype and products_expirydate = n.expiry and coalesce(products_strikeprice, 0) = n.strike
       and products_optiontype is not distinct from n.series limit 1),
    n.bs, n.qty, n.price, modifyuser::int
  from bsefo_new n left join lateral (select cnt_internalid, cnt_branchid from tbl_master_contact
    where cnt_contacttype = 'CL' and upper(cnt_ucc) = n.ucc limit 1) k on true;
  create temp table bsefo_day on commit drop as select * from trans_exchangetrades
    where exchangetrades_companyid = companyid and exchangetrades_segment = seg and exchangetrades_tradedate = d;
  open c0 for select * from bsefo_day where exchangetrades_productid is null; return next c0;
  open c1 for select distinct exchangetrades_customerucc from bsefo_day where exchangetrades_customerid is null; return next c1;
  open c2 for select exchangetrades_settno "Sett.No", exchangetrades_setttype "Sett.Type", count(*) "Records",
      sum(case when exchangetrades_buysell = 'B' then exchangetrades_quantity * exchangetrades_unitprice else 0 end) "Buy Obligation",
      sum(case when exchangetrades_buysell = 'S' then exchangetrades_quantity * exchangetrades_unitprice else 0 end) "Sell Obligation",
      sum(case when exchangetrades_buysell = 'S' then 1 else -1 end * exchangetrades_quantity * exchangetrades_unitprice) "Net Obligation"
    from bsefo_day group by 1, 2 order by 1; return next c2;
  open c3 for select distinct exchangetrades_terminalid "TerminalID" from bsefo_day where exchangetrades_terminalid is not null
    and exchangetrades_terminalid not in (select terminal_code from tbl_master_terminal where terminal_companyid = companyid and terminal_segmentid = seg);
  return next c3;
  open c4 for select d::timestamp "TradeDate"; return next c4;
  open o for select null::text as lockmsg; return next o;
end $$;

-- The eight file types (page list values 1-8) share the one plain layout; expiredate (Session["ExpireDate"]) is accepted, not used.
create function import_bsefotrades_csv(modifyuser text default null, excsegmt text default null, filepath text default null,
  exchangetrades_companyid text default null, lcktradedate text default null, expiredate text default null, lockmsg text default null)
returns setof refcursor language sql as $$ select bsefo_importtrades(modifyuser, excsegmt, filepath, exchangetrades_companyid, lcktradedate) $$;
do $$ declare t text; begin
  foreach t in array array['fow','dnld','odin','odincsv','csv2','symphony','emkay'] loop
    execute format('create function import_bsefotrades_%s(modifyuser text default null, excsegmt text default null, filepath text default null,
      exchangetrades_companyid text default null, lcktradedate text default null, expiredate text default null, lockmsg text default null)
      returns setof refcursor language sql as $f$ select bsefo_importtrades(modifyuser, excsegmt, filepath, exchangetrades_companyid, lcktradedate) $f$', t);
  end loop;
end $$;

-- Module SelectBSEFONullPId: the contracts of the segment's trades of that date that have no product.
create function sp_selecttradeproductbse(module text default null, segment text default null, tradedate text default null)
returns table (exchangetrades_securitycode varchar, exchangetrades_securitysymbol varchar, exchangetrades_securitytype varchar,
  exchangetrades_securityexpiry timestamp, exchangetrades_securityseries varchar, exchangetrades_securitystrikeprice numeric)
language sql as $$
  select distinct exchangetrades_securitycode, exchangetrades_securitysymbol, exchangetrades_securitytype, exchangetrades_securityexpiry,
    exchangetrades_securityseries, exchangetrades_securitystrikeprice from trans_exchangetrades
  where module = 'SelectBSEFONullPId' and exchangetrades_segment = segment::int and exchangetrades_tradedate = tradedate::date
    and exchangetrades_productid is null $$;

-- Adds the described contract to the product master (unless there) and links the company's trades of that date and segment to it.
-- filepath (a scrip file the page never writes) and filetype are accepted, not used.
create function import_bsefoscript(modifyuser text default null, excsegmt text default null, filepath text default null, tickercode text default null,
  companyid text default null, tradedate text default null, symbol text default null, securitytype text default null, expiry text default null,
  series text default null, strikeprice text default null, filetype text default null)
returns setof refcursor language plpgsql as $$
declare seg int := excsegmt::int; sym text := upper(btrim(symbol)); typ text := upper(btrim(securitytype)); exp date := expiry::date;
  opt text := nullif(upper(btrim(series)), ''); strike numeric := coalesce(nullif(btrim(strikeprice), '')::numeric, 0); pid int;
begin
  select products_id into pid from master_products where products_exchangesegmentid = seg and upper(products_shortname) = sym
    and products_instrumenttype = typ and products_expirydate = exp and coalesce(products_strikeprice, 0) = strike
    and products_optiontype is not distinct from opt limit 1;
  if pid is null then
    insert into master_products (products_name, products_shortname, products_exchangesegmentid, products_tickercode, products_instrumenttype,
      products_expirydate, products_strikeprice, products_optiontype, products_createuser)
    values (concat_ws(' ', sym, typ, to_char(exp, 'DD-Mon-YYYY'), case when strike <> 0 then trim_scale(strike)::text end, opt), sym, seg, tickercode, typ,
      exp, strike, opt, modifyuser::int)
    returning products_id into pid;
  end if;
  update trans_exchangetrades set exchangetrades_productid = pid where exchangetrades_companyid = companyid and exchangetrades_segment = seg
    and exchangetrades_tradedate = tradedate::date and exchangetrades_productid is null and exchangetrades_securitysymbol = sym
    and exchangetrades_securitytype = typ and exchangetrades_securityexpiry = exp and exchangetrades_securitystrikeprice = strike
    and exchangetrades_securityseries is not distinct from opt;
end $$;

-- Seed: two BSE-FO clients, a terminal and a contract of segment 2 (BSE-FO's exch_internalid).
delete from tbl_master_contact where cnt_internalid in ('CLB0000001', 'CLB0000002');
insert into tbl_master_contact (cnt_internalid, cnt_firstname, cnt_lastname, cnt_shortname, cnt_ucc, cnt_branchid, cnt_contacttype) values
  ('CLB0000001', 'Ravi', 'Shah', 'RSHAH', 'BF1001', 1, 'CL'), ('CLB0000002', 'Meera', 'Iyer', 'MIYER', 'BF1002', 1, 'CL');
insert into tbl_master_terminal (terminal_companyid, terminal_segmentid, terminal_code) values ('COR0000001', 2, 'T100');
delete from master_products where products_name = 'SENSEX FUTIDX 25-Jun-2026';
insert into master_products (products_name, products_shortname, products_exchangesegmentid, products_tickercode, products_instrumenttype,
  products_expirydate, products_strikeprice) values ('SENSEX FUTIDX 25-Jun-2026', 'SENSEX', 2, '800001', 'FUTIDX', '2026-06-25', 0);
