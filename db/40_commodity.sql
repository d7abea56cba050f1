-- Commodity products (frmProductCommodity_iframe): product types and their sub-types, the procedure that adds a
-- commodity (or derivative) product, and a segment whose pages see every product type.
drop table if exists master_producttypes, master_productsubtypes cascade;
drop function if exists insert_productcommodity_derivative;
alter table master_products add column if not exists products_exercisestyle varchar(20);
create table master_producttypes (producttype_id int primary key, producttype_name varchar(50));
create table master_productsubtypes (productsubtype_id int primary key, productsubtype_name varchar(50), productsubtype_applicabletype int);

-- Type 10 (the commodity segments' list) has sub-types; type 8 has none. Segment 10 lists types 1,5,8,10,21.
insert into master_producttypes values (10, 'Commodity Futures'), (8, 'Commodity Spot'), (1, 'Equity'), (5, 'Index'), (21, 'Currency');
insert into master_productsubtypes values (1, 'Bullion', 10), (2, 'Base Metals', 10), (3, 'Energy', 10), (4, 'Agri', 10);
insert into tbl_master_segment select 10, 'ACCOUNTS' where not exists (select 1 from tbl_master_segment where seg_id = 10);
insert into tbl_master_companyexchange (exch_compid, exch_membershiptype, exch_tmcode)
  select 'COR0000001', 'ACCOUNTS', '' where not exists (select 1 from tbl_master_companyexchange where exch_membershiptype = 'ACCOUNTS');
insert into master_products (products_name, products_shortname, products_producttypeid, products_productsubtypeid, products_exchangesegmentid, products_createuser)
  select n, s, 10, st, 7, 1 from (values ('Gold', 'GOLD', 1), ('Silver', 'SILVER', 1), ('Crude Oil', 'CRUDEOIL', 3), ('Copper', 'COPPER', 2)) v(n, s, st)
  where not exists (select 1 from master_products where products_shortname = s and products_producttypeid = 10);

-- RETURN 2: the product was added; 3: a product of that short name, type and sub-type already exists.
create function insert_productcommodity_derivative(productname text default null, productshortname text default null,
  productsubtypeid text default null, productderivedfromid text default null, productoptiontype text default null,
  productexercisestyle text default null, commodityxml text default null, commorderive text default null,
  createuser text default null, producttypeid text default null)
returns setof refcursor language plpgsql as $$
declare o refcursor := '__out'; r int := 3;
begin
  if not exists (select 1 from master_products where upper(trim(products_shortname)) = upper(trim(productshortname))
      and products_producttypeid = producttypeid::int and coalesce(products_productsubtypeid, 0) = coalesce(nullif(productsubtypeid, '')::int, 0)) then
    insert into master_products (products_name, products_shortname, products_producttypeid, products_productsubtypeid, products_derivedfromid,
      products_optiontype, products_exercisestyle, products_createuser)
    values (trim(productname), trim(productshortname), producttypeid::int, coalesce(nullif(productsubtypeid, '')::int, 0),
      case when commorderive = 'COMMODITY' then null else nullif(productderivedfromid, '')::int end,
      case when commorderive = 'COMMODITY' then null else nullif(productoptiontype, '') end, nullif(productexercisestyle, ''), createuser::int);
    r := 2;
  end if;
  open o for select r as return_value;
  return next o;
end $$;
