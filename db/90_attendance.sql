-- Employee attendance (OMS_Management/management/frm_Attendance_EmployeeWise_fromMyPage): the employees' CTC rows
-- (company, working-hour schedule, leave scheme), schedules, holidays, leaves, official delays, the monthly
-- attendance rows (atd_statusday1..31) and each day's in and out times.
drop table if exists tbl_trans_employeectc, tbl_master_workinghours, tbl_master_holiday, tbl_master_holiday_workingschdule,
  tbl_trans_leaveapplication, tbl_trans_officialdelay, tbl_master_leavescheme, tbl_trans_attendance, tbl_trans_attendancedetail cascade;

create table tbl_trans_employeectc (emp_id serial primary key, emp_cntid varchar(10), emp_organization int, emp_effectiveuntil timestamp,
  emp_workinghours int, emp_totalleavepa int);
-- Columns 2..15: each weekday's in and out time, Monday to Sunday (no in time: weekly off).
create table tbl_master_workinghours (wor_id serial primary key, wor_name varchar(50),
  wor_monin varchar(10), wor_monout varchar(10), wor_tuein varchar(10), wor_tueout varchar(10), wor_wedin varchar(10), wor_wedout varchar(10),
  wor_thuin varchar(10), wor_thuout varchar(10), wor_friin varchar(10), wor_friout varchar(10), wor_satin varchar(10), wor_satout varchar(10),
  wor_sunin varchar(10), wor_sunout varchar(10), wor_isthisthedefaultworkinghourschedule varchar(1) default 'N');
create table tbl_master_holiday (hol_id serial primary key, hol_name varchar(50), hol_dateofholiday timestamp);
create table tbl_master_holiday_workingschdule (holw_id serial primary key, holw_hol_id int, holw_workid int);
-- la_appType: PL, CL, SL or A; la_consideration 'L' counts the days as leave; la_appStatus 'AP'/'AM' approved.
create table tbl_trans_leaveapplication (la_id serial primary key, la_cntid varchar(10), la_apptype varchar(5), la_startdateapr timestamp,
  la_enddateapr timestamp, la_joindatetime timestamp, la_consideration varchar(1), la_appstatus varchar(2));
-- od_type: OD (official delay, reported at od_reportTime) or OV (official visit).
create table tbl_trans_officialdelay (od_id serial primary key, od_cntid varchar(10), od_type varchar(2), od_from timestamp, od_to timestamp,
  od_reporttime varchar(10));
-- Whether a holiday next to a leave counts as that leave: Y yes, O only between two leave days, N no.
create table tbl_master_leavescheme (ls_id serial primary key, ls_plcount_pswo_ph varchar(1), ls_clcount_pswo_ph varchar(1),
  ls_slcount_pswo_ph varchar(1));
do $$ begin
  execute 'create table tbl_trans_attendance (atd_id serial primary key, atd_cntid varchar(10), atd_month int, atd_year int'
    || (select string_agg(', atd_statusday' || d || ' varchar(5)', '' order by d) from generate_series(1, 31) d) || ')';
end $$;
create table tbl_trans_attendancedetail (atd_detailid serial primary key, atd_atdid int, atd_dateofattendance timestamp,
  atd_intime varchar(10), atd_outtime varchar(10), createdate timestamp, createuser int);

-- The seeded user's contact: a Monday to Friday schedule, November 2026 with a holiday (4th), an approved CL (11th-12th),
-- an official delay (17th) and a stored day (19th).
insert into tbl_master_workinghours (wor_name, wor_monin, wor_monout, wor_tuein, wor_tueout, wor_wedin, wor_wedout, wor_thuin, wor_thuout,
  wor_friin, wor_friout, wor_isthisthedefaultworkinghourschedule)
  values ('General', '09:30', '18:30', '09:30', '18:30', '09:30', '18:30', '09:30', '18:30', '09:30', '18:30', 'Y');
insert into tbl_master_leavescheme (ls_plcount_pswo_ph, ls_clcount_pswo_ph, ls_slcount_pswo_ph) values ('Y', 'O', 'N');
insert into tbl_trans_employeectc (emp_cntid, emp_organization, emp_workinghours, emp_totalleavepa) values ('EMA0000001', 1, 1, 1);
insert into tbl_master_holiday (hol_name, hol_dateofholiday) values ('Diwali', '2026-11-04');
insert into tbl_master_holiday_workingschdule (holw_hol_id, holw_workid) values (1, 1);
insert into tbl_trans_leaveapplication (la_cntid, la_apptype, la_startdateapr, la_enddateapr, la_joindatetime, la_consideration, la_appstatus)
  values ('EMA0000001', 'CL', '2026-11-11', '2026-11-12', '2026-11-13', 'L', 'AP');
insert into tbl_trans_officialdelay (od_cntid, od_type, od_from, od_to, od_reporttime) values ('EMA0000001', 'OD', '2026-11-17', '2026-11-17', '11:00');
insert into tbl_trans_attendance (atd_cntid, atd_month, atd_year, atd_statusday19) values ('EMA0000001', 11, 2026, 'P');
insert into tbl_trans_attendancedetail (atd_atdid, atd_dateofattendance, atd_intime, atd_outtime, createdate, createuser)
  values (1, '2026-11-19', '10:05', '19:10', localtimestamp, 1);
