-- Stand-in for the LIMS package pkgmigramylims (migration from the legacy myLIMS) on PostgreSQL: written from its callers in BeltaTia. Re-runnable.
-- Each publica_* publishes the legacy items of one kind to its mapping table (m_Rel*, created by the
-- application): every item that has no mapping yet gets one, its BeltaTia side left for the user to
-- choose (the lists hide New and Delete). Returns the number of mappings added.
create schema if not exists pkgmigramylims;

create or replace function pkgmigramylims.publica_relanalisevarsaida() returns integer language plpgsql as $$
declare n integer;
begin
    insert into m_relanalisevarsaida (codrelanalisevarsaida, objecttype, cdvs)
    select nextval('m_relanalisevarsaida_codrelanalisevarsaida_seq'), 'BeltaTia.Module.m_RelAnaliseVarSaida', s.cdvs
      from m_varsaida_full s where not exists (select 1 from m_relanalisevarsaida r where r.cdvs = s.cdvs) order by s.cdvs;
    get diagnostics n = row_count;
    return n;
end $$;

create or replace function pkgmigramylims.publica_rellimite() returns integer language plpgsql as $$
declare n integer;
begin
    insert into m_rellimite (codrellimite, objecttype, idauxlimite)
    select nextval('m_rellimite_codrellimite_seq'), 'BeltaTia.Module.m_RelLimite', s.idauxlimite
      from m_ultlimite s where not exists (select 1 from m_rellimite r where r.idauxlimite = s.idauxlimite) order by s.idauxlimite;
    get diagnostics n = row_count;
    return n;
end $$;

create or replace function pkgmigramylims.publica_relmatriz() returns integer language plpgsql as $$
declare n integer;
begin
    insert into m_relmatriz (codrelmatriz, objecttype, codmatrizlims)
    select nextval('m_relmatriz_codrelmatriz_seq'), 'BeltaTia.Module.m_RelMatriz', s.cdmatriz
      from m_matriz s where not exists (select 1 from m_relmatriz r where r.codmatrizlims = s.cdmatriz) order by s.cdmatriz;
    get diagnostics n = row_count;
    return n;
end $$;

-- m_RelMetodoUdmetodo01 has a key the application does not generate: the next free numbers are given here.
create or replace function pkgmigramylims.publica_relmetodoudmetodo01() returns integer language plpgsql as $$
declare n integer;
begin
    insert into m_relmetodoudmetodo01 (codrelmetodoudmetodo01, objecttype, cdudmetodo01)
    select (select coalesce(max(codrelmetodoudmetodo01), 0) from m_relmetodoudmetodo01) + row_number() over (order by s.cdudmetodo01),
           'BeltaTia.Module.m_RelMetodoUdmetodo01', s.cdudmetodo01
      from m_udmetodo01 s where not exists (select 1 from m_relmetodoudmetodo01 r where r.cdudmetodo01 = s.cdudmetodo01);
    get diagnostics n = row_count;
    return n;
end $$;

create or replace function pkgmigramylims.publica_relsitprocesso() returns integer language plpgsql as $$
declare n integer;
begin
    insert into m_relsitprocesso (codrelsitprocesso, objecttype, cdsitprocesso)
    select nextval('m_relsitprocesso_codrelsitprocesso_seq'), 'BeltaTia.Module.m_RelSitProcesso', s.cdsitprocesso
      from m_sitprocesso s where not exists (select 1 from m_relsitprocesso r where r.cdsitprocesso = s.cdsitprocesso) order by s.cdsitprocesso;
    get diagnostics n = row_count;
    return n;
end $$;

create or replace function pkgmigramylims.publica_relusuario() returns integer language plpgsql as $$
declare n integer;
begin
    insert into m_relusuario (codrelusuario, objecttype, cdusuario)
    select nextval('m_relusuario_codrelusuario_seq'), 'BeltaTia.Module.m_RelUsuario', s.cdusuario
      from m_usuario s where not exists (select 1 from m_relusuario r where r.cdusuario = s.cdusuario) order by s.cdusuario;
    get diagnostics n = row_count;
    return n;
end $$;
