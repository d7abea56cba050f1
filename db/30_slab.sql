-- Insurance commission slabs (frm_insurancecommissionslab_entry.aspx): a slab set is a slab code and type with ranges of
-- premium amount (MinAmount..MaxAmount, the last ending at 999999999999) within ranges of premium paying term in years
-- (MinPPT..MaxPPT, the last ending at 100); each range pays a rate (%) or a fixed amount, and an overriding commission (ORC).
drop table if exists master_inscommissionslab cascade;
drop function if exists insurancecommissionslab_insert cascade;

create table master_inscommissionslab (inscommissionslab_id serial primary key, inscommissionslab_code varchar(20),
  inscommissionslab_type varchar(1), inscommissionslab_minamount numeric(18,2), inscommissionslab_maxamount numeric(18,2),
  inscommissionslab_minppt int, inscommissionslab_maxppt int, inscommissionslab_rate numeric(18,2) default 0,
  inscommissionslab_fixedamount numeric(18,2) default 0, inscommissionslab_orc numeric(18,2), inscommissionslab_notes text,
  inscommissionslab_createuser int, inscommissionslab_createdatetime timestamp default localtimestamp,
  inscommissionslab_modifyuser int, inscommissionslab_modifydatetime timestamp);

-- Stores one range of a slab set. resultslab: '1' stored (EntryType 'Add'), '2' stored (EntryType 'Edit'),
-- '3' refused: it overlaps a range of the same code, type and term.
create function insurancecommissionslab_insert(inscommissionslab_code text default null, inscommissionslab_type text default null,
  inscommissionslab_minamount text default null, inscommissionslab_maxamount text default null, inscommissionslab_minppt text default null,
  inscommissionslab_maxppt text default null, inscommissionslab_orc text default null, inscommissionslab_fixedamount text default null,
  inscommissionslab_rate text default null, inscommissionslab_createuser text default null, inscommissionslab_notes text default null,
  entrytype text default null, resultslab text default null)
returns setof refcursor language plpgsql as $$
declare
  cd text := inscommissionslab_code; ty text := inscommissionslab_type; mn numeric := inscommissionslab_minamount::numeric;
  mx numeric := inscommissionslab_maxamount::numeric; pmn int := inscommissionslab_minppt::int; pmx int := inscommissionslab_maxppt::int;
  r text; o refcursor := '__out';
begin
  if exists (select 1 from master_inscommissionslab s where s.inscommissionslab_code = cd and s.inscommissionslab_type = ty
      and s.inscommissionslab_minppt <= pmx and s.inscommissionslab_maxppt >= pmn
      and s.inscommissionslab_minamount <= mx and s.inscommissionslab_maxamount >= mn) then
    r := '3';
  else
    insert into master_inscommissionslab (inscommissionslab_code, inscommissionslab_type, inscommissionslab_minamount,
      inscommissionslab_maxamount, inscommissionslab_minppt, inscommissionslab_maxppt, inscommissionslab_rate, inscommissionslab_fixedamount,
      inscommissionslab_orc, inscommissionslab_notes, inscommissionslab_createuser)
    values (cd, ty, mn, mx, pmn, pmx, coalesce(nullif(inscommissionslab_rate, '')::numeric, 0),
      coalesce(nullif(inscommissionslab_fixedamount, '')::numeric, 0), nullif(inscommissionslab_orc, '')::numeric,
      nullif(inscommissionslab_notes, ''), inscommissionslab_createuser::int);
    r := case when entrytype = 'Edit' then '2' else '1' end;
  end if;
  open o for select r as resultslab;
  return next o;
end $$;

-- One slab set to edit: code STD, type B (both), terms 1 to 100 years.
insert into master_inscommissionslab (inscommissionslab_code, inscommissionslab_type, inscommissionslab_minamount, inscommissionslab_maxamount,
  inscommissionslab_minppt, inscommissionslab_maxppt, inscommissionslab_rate, inscommissionslab_fixedamount, inscommissionslab_orc,
  inscommissionslab_notes, inscommissionslab_createuser) values
  ('STD', 'B', 0.01, 100000, 1, 100, 5, 0, 1, 'Standard slab', 1),
  ('STD', 'B', 100000.01, 500000, 1, 100, 7.5, 0, 1, 'Standard slab', 1),
  ('STD', 'B', 500000.01, 999999999999, 1, 100, 0, 50000, 1, 'Standard slab', 1);
