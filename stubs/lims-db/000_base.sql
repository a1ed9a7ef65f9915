-- Stand-in for the LIMS database base objects (Oracle's dual and nvl) on PostgreSQL: written from the SQL in BeltaTia. Re-runnable.
create table if not exists dual (dummy varchar(1) not null default 'X');
insert into dual (dummy) select 'X' where not exists (select 1 from dual);

-- nvl(a, b): b when a is null. anycompatible gives the common type of both arguments, so integer with
-- numeric, text with varchar or a literal, date or timestamp with timestamp all resolve.
create or replace function nvl(anycompatible, anycompatible) returns anycompatible
    language sql immutable as 'select coalesce($1, $2)';
