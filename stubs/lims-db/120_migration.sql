-- Stand-in for the LIMS package pkgmigramylims (migration from the legacy myLIMS) on PostgreSQL: written from its callers in BeltaTia. Re-runnable.
-- Each publica_* publishes the legacy items of one kind to its mapping table (m_Rel*, created by the
-- application): every item that has no mapping yet gets one, its BeltaTia side left for the user to
-- choose (the lists hide New and Delete). Returns the number of mappings added.
create schema if not exists pkgmigramylims;

-- One kind of item: a row in the mapping table (its key the next free number) for each source item without one.
create or replace function pkgmigramylims.publica(mapa text, chave text, classe text, item text, origem text, coluna text)
    returns integer language plpgsql as $$
declare n integer;
begin
    execute format('insert into %1$I (%2$I, objecttype, %3$I)
        select (select coalesce(max(%2$I), 0) from %1$I) + row_number() over (order by s.%5$I), $1, s.%5$I
          from %4$I s where not exists (select 1 from %1$I r where r.%3$I = s.%5$I)', mapa, chave, item, origem, coluna) using classe;
    get diagnostics n = row_count;
    return n;
end $$;

create or replace function pkgmigramylims.publica_relanalisevarsaida() returns integer language sql as $$
    select pkgmigramylims.publica('m_relanalisevarsaida', 'codrelanalisevarsaida', 'BeltaTia.Module.m_RelAnaliseVarSaida', 'cdvs', 'm_varsaida_full', 'cdvs') $$;
create or replace function pkgmigramylims.publica_rellimite() returns integer language sql as $$
    select pkgmigramylims.publica('m_rellimite', 'codrellimite', 'BeltaTia.Module.m_RelLimite', 'idauxlimite', 'm_ultlimite', 'idauxlimite') $$;
create or replace function pkgmigramylims.publica_relmatriz() returns integer language sql as $$
    select pkgmigramylims.publica('m_relmatriz', 'codrelmatriz', 'BeltaTia.Module.m_RelMatriz', 'codmatrizlims', 'm_matriz', 'cdmatriz') $$;
create or replace function pkgmigramylims.publica_relmetodoudmetodo01() returns integer language sql as $$
    select pkgmigramylims.publica('m_relmetodoudmetodo01', 'codrelmetodoudmetodo01', 'BeltaTia.Module.m_RelMetodoUdmetodo01', 'cdudmetodo01', 'm_udmetodo01', 'cdudmetodo01') $$;
create or replace function pkgmigramylims.publica_relsitprocesso() returns integer language sql as $$
    select pkgmigramylims.publica('m_relsitprocesso', 'codrelsitprocesso', 'BeltaTia.Module.m_RelSitProcesso', 'cdsitprocesso', 'm_sitprocesso', 'cdsitprocesso') $$;
create or replace function pkgmigramylims.publica_relusuario() returns integer language sql as $$
    select pkgmigramylims.publica('m_relusuario', 'codrelusuario', 'BeltaTia.Module.m_RelUsuario', 'cdusuario', 'm_usuario', 'cdusuario') $$;
