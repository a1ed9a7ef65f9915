-- Stand-in for the LIMS tables and the PKGBELTATIA procedure of the customer jobs on PostgreSQL: written from the SQL in BeltaTia. Re-runnable.
-- Supply sector of each BeltaTia customer (the sector itself is the mapped setorabast table).
create table if not exists setorabastclienteub (codbusinesspessoa integer primary key, codsetorabast integer not null);

-- LIMS people and the LIMS side of the user table (the Usuario class maps the rest of it).
create table if not exists pessoa (codpessoa integer primary key, email varchar(255));
create table if not exists usuario (registro integer primary key);
alter table usuario add column if not exists codpessoa integer;

-- Description of a collection point: municipality and address.
create table if not exists descponto (ponto numeric primary key, descmunicipio varchar(255), endereco varchar(255));

-- LIMS suppliers, one per BeltaTia customer replicated into them.
create table if not exists fornecedor (
    codfornecedor serial primary key, codbusinesspessoa integer not null unique, descfornecedor varchar, nomefantasia varchar,
    cnpj varchar, inscrestadual varchar, homepage varchar, classificacao integer, tpopessoa integer, email varchar, descramoativ varchar,
    desclogra varchar, descbairro varchar, descmunicipio varchar, abrevestado varchar, descestado varchar, cep varchar,
    complemento varchar, numero integer, abrevtpologra varchar, abrevtitlogra varchar, descprep varchar);

create schema if not exists pkgbeltatia;

-- Writes the customer as a LIMS supplier (new, or the one already made from it) and returns the supplier code.
create or replace function pkgbeltatia.replicaclienteubparafornecedor(
    pcodbusinesspessoa integer, pdescbusinesspessoa text, pnomefantasia text, pcnpj text, pinscrestadual text, phomepage text,
    pclassificacao integer, ptpopessoa integer, pemail text, pdescramoativ text, pdesclogra text, pdescbairro text, pdescmunicipio text,
    pabrevestado text, pdescestado text, pcep text, pcomplemento text, pnumero integer, pabrevtpologra text, pabrevtitlogra text, pdescprep text)
returns integer language sql as $$
    insert into fornecedor (codbusinesspessoa, descfornecedor, nomefantasia, cnpj, inscrestadual, homepage, classificacao, tpopessoa, email,
        descramoativ, desclogra, descbairro, descmunicipio, abrevestado, descestado, cep, complemento, numero, abrevtpologra, abrevtitlogra, descprep)
    values (pcodbusinesspessoa, pdescbusinesspessoa, pnomefantasia, pcnpj, pinscrestadual, phomepage, pclassificacao, ptpopessoa, pemail,
        pdescramoativ, pdesclogra, pdescbairro, pdescmunicipio, pabrevestado, pdescestado, pcep, pcomplemento, pnumero, pabrevtpologra, pabrevtitlogra, pdescprep)
    on conflict (codbusinesspessoa) do update set descfornecedor = excluded.descfornecedor, nomefantasia = excluded.nomefantasia,
        cnpj = excluded.cnpj, inscrestadual = excluded.inscrestadual, homepage = excluded.homepage, classificacao = excluded.classificacao,
        tpopessoa = excluded.tpopessoa, email = excluded.email, descramoativ = excluded.descramoativ, desclogra = excluded.desclogra,
        descbairro = excluded.descbairro, descmunicipio = excluded.descmunicipio, abrevestado = excluded.abrevestado,
        descestado = excluded.descestado, cep = excluded.cep, complemento = excluded.complemento, numero = excluded.numero,
        abrevtpologra = excluded.abrevtpologra, abrevtitlogra = excluded.abrevtitlogra, descprep = excluded.descprep
    returning codfornecedor
$$;
