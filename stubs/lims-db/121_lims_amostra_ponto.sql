-- Stand-in for the LIMS samples and collection points (tables, INSERE_AMOSTRA, PKGBELTATIA.CRIAPONTO writing descponto of 010_clientes.sql) on PostgreSQL: written from their callers in BeltaTia. Re-runnable.
-- amostra and pontocoleta are LIMS tables the application maps: their keys are NUMBER(15) as in the LIMS
-- (a sample number reads "yyyy000nnnnnnnn"), and the columns no class maps are added here; the application
-- adds the ones it maps.
create table if not exists amostra (amostra numeric(15) primary key);
alter table amostra add column if not exists horachegada timestamp, add column if not exists orgamostra varchar(1),
    add column if not exists ir varchar(1), add column if not exists tp numeric, add column if not exists consclima numeric,
    add column if not exists codmatriz numeric, add column if not exists detalhes varchar(4000), add column if not exists modulo varchar(30),
    add column if not exists posto numeric, add column if not exists registro integer;

create table if not exists pontocoleta (ponto numeric(15) primary key);
alter table pontocoleta add column if not exists codmunicipio integer, add column if not exists codarea integer,
    add column if not exists codbairro integer, add column if not exists codlogra integer, add column if not exists numero integer,
    add column if not exists numquadra varchar(20), add column if not exists refguia varchar(20), add column if not exists codorganog integer,
    add column if not exists codsetorabast integer, add column if not exists consstatuspto numeric, add column if not exists coordx numeric,
    add column if not exists coordy numeric, add column if not exists rgijallaza varchar(30), add column if not exists codsistema varchar(1),
    add column if not exists modulo varchar(30), add column if not exists posto numeric, add column if not exists codtipoamostra integer,
    add column if not exists codinst numeric, add column if not exists codbusinesspessoa integer;

-- A new sample: its number is the collection year, three zeros and the next number of that year.
create or replace function insere_amostra(pmodulo text, pposto numeric, pregistro integer, pponto numeric,
    phoracoleta timestamp, pdatacoleta timestamp, phorachegada timestamp, pdatachegada timestamp, pcodplancolet numeric,
    porgamostra text, pstatusamo text, pir text, ptp numeric, pconsclima numeric, pcodmatriz numeric, pdetalhes text,
    out pamostra numeric) language plpgsql as $$
declare ano numeric := extract(year from pdatacoleta) * 100000000000;
begin
    select coalesce(max(a.amostra), ano) + 1 into pamostra from amostra a where a.amostra > ano and a.amostra < ano + 100000000;
    insert into amostra (amostra, objecttype, ponto, datacoleta, horacoleta, datachegada, horachegada, statusamo, codplancolet,
        orgamostra, ir, tp, consclima, codmatriz, detalhes, modulo, posto, registro)
    values (pamostra, 'BeltaTia.Module.Amostra', pponto, pdatacoleta, phoracoleta, pdatachegada, phorachegada, pstatusamo, pcodplancolet,
        porgamostra, pir, ptp, pconsclima, pcodmatriz, pdetalhes, pmodulo, pposto, pregistro);
end $$;

create schema if not exists pkgbeltatia;

-- A new collection point with the key given in pponto or the next free one (returned in pponto), and its
-- description: the municipality's name and the street with its number. The cursor pRowSelect of the LIMS
-- procedure is read by no caller.
create or replace function pkgbeltatia.criaponto(inout pponto numeric, pcodmunicipio integer, pcodarea integer, pcodbairro integer,
    pidentponto text, pcodlogra integer, pnumero integer, pnumquadra text, prefguia text, pcomplementoponto text,
    pcodrededist integer, pcdclasse integer, pcodorganog integer, pcodsetorabast integer, pconsstatuspto numeric,
    pcoordx numeric, pcoordy numeric, prgijallaza text, pcodsistema text, pmodulo text, pposto numeric,
    pcodtipoamostra integer, pcodinst numeric, pcodbusinesspessoa integer) language plpgsql as $$
begin
    if pponto is null then
        select coalesce(max(p.ponto), 0) + 1 into pponto from pontocoleta p;
    end if;
    insert into pontocoleta (ponto, objecttype, identponto, complementoponto, codrededist, cdclasse, codmunicipio, codarea, codbairro,
        codlogra, numero, numquadra, refguia, codorganog, codsetorabast, consstatuspto, coordx, coordy, rgijallaza, codsistema,
        modulo, posto, codtipoamostra, codinst, codbusinesspessoa)
    values (pponto, 'BeltaTia.Module.PontoColeta', pidentponto, pcomplementoponto, pcodrededist, pcdclasse, pcodmunicipio, pcodarea,
        pcodbairro, pcodlogra, pnumero, pnumquadra, prefguia, pcodorganog, pcodsetorabast, pconsstatuspto, pcoordx, pcoordy,
        prgijallaza, pcodsistema, pmodulo, pposto, pcodtipoamostra, pcodinst, pcodbusinesspessoa);
    insert into descponto (ponto, descmunicipio, endereco)
    values (pponto, coalesce((select m.descmunicipio from municipio m where m.codmunicipio = pcodmunicipio), ''),
        concat_ws(', ', (select concat_ws(' ', t.abrevtpologra, ti.abrevtitlogra, pr.descprep, l.desclogra) from logradouro l
            left join tpologra t on t.codtpologra = l.codtpologra left join titlogra ti on ti.codtitlogra = l.codtitlogra
            left join preposicao pr on pr.codprep = l.codprep where l.codlogra = pcodlogra), pnumero));
end $$;
