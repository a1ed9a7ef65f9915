-- Stand-in for the LIMS master rows that BeltaTia reads and no screen of it enters, on PostgreSQL: country and states,
-- constants, analyses, methods, units and the analysis/method links (analimetodo of 060_products.sql). The tables are
-- the ones the program's classes map (Pais, Cep_UFs, Constantes, ANALISE, METODO, NotEng); made here with the columns
-- the rows need, the program adds the rest at its start. Re-runnable.
create table if not exists pais (codpais integer primary key, abrevpais varchar(100), descpais varchar(100));
insert into pais (codpais, abrevpais, descpais) values (1, 'BR', 'Brasil') on conflict do nothing;

create table if not exists cep_ufs (coduf integer primary key, descricao varchar(100), sigla varchar(100));
insert into cep_ufs (coduf, sigla, descricao) values
    (11, 'RO', 'Rondônia'), (12, 'AC', 'Acre'), (13, 'AM', 'Amazonas'), (14, 'RR', 'Roraima'), (15, 'PA', 'Pará'),
    (16, 'AP', 'Amapá'), (17, 'TO', 'Tocantins'), (21, 'MA', 'Maranhão'), (22, 'PI', 'Piauí'), (23, 'CE', 'Ceará'),
    (24, 'RN', 'Rio Grande do Norte'), (25, 'PB', 'Paraíba'), (26, 'PE', 'Pernambuco'), (27, 'AL', 'Alagoas'),
    (28, 'SE', 'Sergipe'), (29, 'BA', 'Bahia'), (31, 'MG', 'Minas Gerais'), (32, 'ES', 'Espírito Santo'),
    (33, 'RJ', 'Rio de Janeiro'), (35, 'SP', 'São Paulo'), (41, 'PR', 'Paraná'), (42, 'SC', 'Santa Catarina'),
    (43, 'RS', 'Rio Grande do Sul'), (50, 'MS', 'Mato Grosso do Sul'), (51, 'MT', 'Mato Grosso'), (52, 'GO', 'Goiás'),
    (53, 'DF', 'Distrito Federal')
    on conflict do nothing;

-- Constants by group: 0 Sim/Não, 44 status of a record (active/inactive), 121-124 the options of a sampling plan
-- (121 accessibility, 122 sampling transport, 123 transport to the site, 124 site conditions).
create table if not exists constantes (codconst integer primary key, gruconsts integer, descconst varchar(100), abrev varchar(100));
insert into constantes (codconst, gruconsts, abrev, descconst) values
    (1, 0, 'S', 'Sim'), (2, 0, 'N', 'Não'),
    (3, 44, 'A', 'Ativo'), (4, 44, 'I', 'Inativo'),
    (5, 121, 'LIVR', 'Livre'), (6, 121, 'ACOM', 'Com acompanhamento'),
    (7, 122, 'LAB', 'Veículo do laboratório'), (8, 122, 'CLIE', 'Veículo do cliente'), (9, 122, 'OUTR', 'Outros'),
    (10, 123, 'CARR', 'Carro'), (11, 123, 'BARC', 'Barco'), (12, 123, 'APE', 'A pé'),
    (13, 124, 'NORM', 'Normais'), (14, 124, 'DIFI', 'Difícil acesso')
    on conflict do nothing;

-- Analyses, methods and units, and which method measures which analysis (the link's status is constant 3, active).
create table if not exists analise (codanali numeric primary key, descanali varchar(100));
insert into analise (codanali, descanali) values (1, 'Chumbo'), (2, 'pH'), (3, 'Turbidez') on conflict do nothing;

create table if not exists metodo (codmet numeric primary key, descricao varchar(100), detmetodo varchar(100), nummetodo varchar(100));
insert into metodo (codmet, descricao) values
    (1, 'Espectrometria de absorção atômica'), (2, 'Espectrometria de emissão óptica (ICP-OES)'), (3, 'Potenciometria'),
    (4, 'Nefelometria')
    on conflict do nothing;

create table if not exists noteng (codeng integer primary key, desceng varchar(100), abreveng varchar(100), multeng numeric);
insert into noteng (codeng, desceng, abreveng, multeng) values
    (1, 'Miligrama por litro', 'mg/L', 1), (2, 'Unidade de pH', 'pH', 1), (3, 'Unidade nefelométrica de turbidez', 'NTU', 1)
    on conflict do nothing;

insert into analimetodo (codanali, codmet, codeng, minmetodo, maxmetodo, unideng, nsignif, consstatusim) values
    (1, 1, 1, 0.01, 10, 'mg/L', 2, 3), (1, 2, 1, 0.005, 5, 'mg/L', 3, 3), (2, 3, 2, 2, 12, 'pH', 1, 3),
    (3, 4, 3, 0.1, 1000, 'NTU', 1, 3)
    on conflict do nothing;
