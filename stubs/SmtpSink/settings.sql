-- Stand-in setup: points the program's mail settings (CFGNetC rows UNILIVE_*) at the SMTP sink; run with psql -v port=<sink port>. Re-runnable.
create table if not exists cfgnetc (paramnetc varchar(100) primary key, valornetc varchar(100));
insert into cfgnetc (paramnetc, valornetc)
    values ('UNILIVE_SMTP', '127.0.0.1'), ('UNILIVE_PORT', :'port'), ('UNILIVE_USARSSL', 'N'), ('UNILIVE_FROM', 'beltatia@localhost')
    on conflict (paramnetc) do update set valornetc = excluded.valornetc;
