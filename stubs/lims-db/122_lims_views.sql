-- Stand-in for the LIMS master-data tables no class maps and the read-only V_*_DXAF views on PostgreSQL: written from the classes that map them in BeltaTia. Re-runnable.
-- V_ANALIMETODO_DXAF and V_HISTINCERTEZA_DXAF are in 060_products.sql.
-- Standard limits of the legislation groups (portarias) per analysis, regulator and matrix (component and class).
create table if not exists gruport (gruport integer primary key, descgruport varchar(100) not null);
create table if not exists limitepadrao (
    gruport integer not null references gruport, codanali numeric not null, codorg numeric not null, codcompdist integer not null,
    cdclasse integer not null, liminf double precision, limsup double precision, multeng double precision, unideng varchar(20),
    limitetxt varchar(30), nsignif integer not null default 0, casasdecimais integer not null default 0,
    primary key (gruport, codanali, codorg, codcompdist, cdclasse));
create or replace view v_limitespadraomatriz_dxaf as
    select concat_ws('-', l.gruport, l.codanali, l.codorg, l.codcompdist, l.cdclasse) as pk, g.descgruport, l.gruport, l.codanali,
        l.codorg, l.codcompdist, l.cdclasse, l.liminf, l.limsup, l.multeng, l.unideng, l.limitetxt, l.nsignif, l.casasdecimais
    from limitepadrao l join gruport g on g.gruport = l.gruport;

-- Team membership of the users.
create table if not exists eqpusuario (codequipe integer not null, registro integer not null, primary key (codequipe, registro));
create or replace view v_eqpusuario_dxaf as
    select codequipe || '-' || registro as pk, codequipe, registro from eqpusuario;

-- Critical reviews with their proposal ("number/year") and its requesting and contracting companies. The
-- tables are the application's, made after this file loads: the view reads them through a function, whose
-- body PostgreSQL binds when it runs.
create or replace function v_analisecritica_dxaf_linhas() returns table (codanalisecritica integer, numanalisecritica integer,
    versaonumero integer, dhanalisecritica timestamp, ultimaversao boolean, status integer, registro integer, codproposta integer,
    numproposta text, codempresasolicit integer, solicitante text, codempresacontr integer, contratante text)
    language plpgsql stable as $$
begin
    return query select a.codanalisecritica, a.numanalisecritica, a.versaonumero, a.dhanalisecritica, a.ultimaversao, a.status,
        a.registro, a.codproposta, p.numproposta || '/' || p.anoproposta, p.codempresasolicit,
        coalesce(s.nomefantasia, s.descbusinesspessoa)::text, p.codempresacontr, coalesce(c.nomefantasia, c.descbusinesspessoa)::text
        from analisecritica a left join proposta p on p.codproposta = a.codproposta
        left join beltatiapessoa s on s.codbusinesspessoa = p.codempresasolicit left join beltatiapessoa c on c.codbusinesspessoa = p.codempresacontr;
end $$;
create or replace view v_analisecritica_dxaf as select * from v_analisecritica_dxaf_linhas();
