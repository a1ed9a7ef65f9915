-- Stand-in for the LIMS analysis/method links and uncertainty history on PostgreSQL, with the views the module maps
-- (V_ANALIMETODO_DXAF, V_HISTINCERTEZA_DXAF): written from those classes in BeltaTia. Re-runnable.
create table if not exists analimetodo (
    codanali numeric not null, codmet numeric not null, codeng integer, minmetodo numeric, maxmetodo numeric,
    unideng varchar(20), nsignif integer not null default 0, consstatusim integer, primary key (codanali, codmet));
create or replace view v_analimetodo_dxaf as
    select codanali || '-' || codmet as pk, codanali, codmet, codeng, minmetodo, maxmetodo, unideng, nsignif, consstatusim
    from analimetodo;

create table if not exists histincerteza (
    codhistincerteza serial primary key, codanali numeric not null, codmet numeric not null, codinst integer not null default 0,
    instrumento varchar(46), liq double precision, lsq double precision, lid double precision, lsd double precision,
    codeng integer, unideng varchar(20), nsignif integer, casasdecimais boolean);
create or replace view v_histincerteza_dxaf as
    select cast(codhistincerteza as varchar) as pk, codanali, codmet, codinst, instrumento, liq, lsq, lid, lsd, codeng, unideng,
        nsignif, casasdecimais
    from histincerteza;
