-- Stand-in for the LIMS package procedures and legend functions the proposals and contracts call (pkgbeltatia), on the tables BeltaTia maps. Re-runnable.
create schema if not exists pkgbeltatia;

-- Cancels the contract year/number: each service order of the contract without any collected sample
-- (a sample is collected once its status leaves 'A') is deleted with its collection sheets, samples,
-- items, executions and planning events; the current contract version becomes Cancelado (3).
-- Returns the number of orders deleted.
create or replace function pkgbeltatia.cancelacontrato(panoproposta integer, pnumproposta integer) returns integer
language plpgsql as $$
declare
    vordens integer[];
    vamostras numeric[];
begin
    select coalesce(array_agg(o.codordemservico), '{}') into vordens
      from ordemservico o join propostaatual pa on pa.codpropostaatual = o.codpropostaatual
     where pa.anoproposta = panoproposta and pa.numproposta = pnumproposta
       and not exists (select 1 from ordemservicoamostra oa join amostra a on a.amostra = oa.amostra
                        where oa.codordemservico = o.codordemservico and a.statusamo <> 'A')
       and not exists (select 1 from ordemservicoitemobj i join ositemobjexec e on e.codordemservicoitemobj = i.codordemservicoitemobj
                       join amostra a on a.amostra = e.amostra where i.codordemservico = o.codordemservico and a.statusamo <> 'A');
    select coalesce(array_agg(distinct x.amostra), '{}') into vamostras
      from (select oa.amostra from ordemservicoamostra oa where oa.codordemservico = any(vordens)
            union select e.amostra from ositemobjexec e join ordemservicoitemobj i on i.codordemservicoitemobj = e.codordemservicoitemobj
             where i.codordemservico = any(vordens) and e.amostra is not null) x;
    delete from plancoletinfgeral
     where codplancolet in (select codplanilha from ordemservico where codordemservico = any(vordens))
        or codplancolet in (select codplancolet from amostra where amostra = any(vamostras));
    delete from ositemobjexec where codordemservicoitemobj in (select codordemservicoitemobj from ordemservicoitemobj where codordemservico = any(vordens));
    delete from ordemservicoitemobj where codordemservico = any(vordens);
    delete from ordemservicoamostra where codordemservico = any(vordens);
    delete from amostra where amostra = any(vamostras);
    delete from event where codordemservico = any(vordens);
    delete from ordemservico where codordemservico = any(vordens);
    update proposta set statuscontrato = 3
     where codproposta = (select codpropostacontrato from propostaatual where anoproposta = panoproposta and numproposta = pnumproposta);
    return coalesce(array_length(vordens, 1), 0);
end $$;

-- Replicates the lines of contract pcodproposta into its scheduled work:
-- 1. each service order without a collection sheet gets the lines it lacks, with the order's quantity
--    (the largest of its lines, at least 1) and one pending execution per unit;
-- 2. each sample of its orders not yet collected (status 'A') gets an execution of every line it lacks,
--    the order's line being added when missing and its quantity raised by one per execution.
-- Returns the number of lines and executions inserted.
create or replace function pkgbeltatia.replicaalteracoescontrato(pcodproposta integer) returns integer
language plpgsql as $$
declare
    vinseridos integer := 0;
    n integer;
    r record;
    vlinha integer;
begin
    for r in select o.codordemservico, l.numitemobj,
                    coalesce((select max(i.qtd) from ordemservicoitemobj i where i.codordemservico = o.codordemservico), 0) qtd
               from ordemservico o join propostaatual pa on pa.codpropostaatual = o.codpropostaatual
               join proposta p on p.anoproposta = pa.anoproposta and p.numproposta = pa.numproposta
               cross join (select distinct c.numitemobj from itemobj c join itemproposta ip on ip.coditemproposta = c.coditemproposta
                            where ip.codproposta = pcodproposta and c.numitemobj is not null) l
              where p.codproposta = pcodproposta and o.codplanilha is null
                and not exists (select 1 from ordemservicoitemobj i where i.codordemservico = o.codordemservico and i.numitemobj = l.numitemobj)
    loop
        insert into ordemservicoitemobj (objecttype, codordemservicoitemobj, codordemservico, numitemobj, qtd)
        values ('BeltaTia.Module.OrdemServicoItemOBJ', nextval('ordemservicoitemobj_codordemservicoitemobj_seq'), r.codordemservico, r.numitemobj, greatest(r.qtd, 1))
        returning codordemservicoitemobj into vlinha;
        insert into ositemobjexec (objecttype, codositemobjexec, numoperacao, codordemservicoitemobj, executado, faturado)
        select 'BeltaTia.Module.OsItemOBJExec', nextval('ositemobjexec_codositemobjexec_seq'), g, vlinha, false, false
          from generate_series(1, greatest(r.qtd, 1)) g;
        get diagnostics n = row_count;
        vinseridos := vinseridos + 1 + n;
    end loop;

    for r in select oa.codordemservico, oa.amostra, l.numitemobj
               from ordemservicoamostra oa join amostra a on a.amostra = oa.amostra
               join ordemservico o on o.codordemservico = oa.codordemservico
               join propostaatual pa on pa.codpropostaatual = o.codpropostaatual
               join proposta p on p.anoproposta = pa.anoproposta and p.numproposta = pa.numproposta
               cross join (select distinct c.numitemobj from itemobj c join itemproposta ip on ip.coditemproposta = c.coditemproposta
                            where ip.codproposta = pcodproposta and c.numitemobj is not null) l
              where p.codproposta = pcodproposta and a.statusamo = 'A'
                and not exists (select 1 from ositemobjexec e join ordemservicoitemobj i on i.codordemservicoitemobj = e.codordemservicoitemobj
                                 where i.codordemservico = oa.codordemservico and i.numitemobj = l.numitemobj and e.amostra = oa.amostra)
    loop
        select codordemservicoitemobj into vlinha from ordemservicoitemobj where codordemservico = r.codordemservico and numitemobj = r.numitemobj;
        if vlinha is null then
            insert into ordemservicoitemobj (objecttype, codordemservicoitemobj, codordemservico, numitemobj, qtd)
            values ('BeltaTia.Module.OrdemServicoItemOBJ', nextval('ordemservicoitemobj_codordemservicoitemobj_seq'), r.codordemservico, r.numitemobj, 0)
            returning codordemservicoitemobj into vlinha;
            vinseridos := vinseridos + 1;
        end if;
        insert into ositemobjexec (objecttype, codositemobjexec, numoperacao, codordemservicoitemobj, executado, faturado, amostra)
        select 'BeltaTia.Module.OsItemOBJExecAmostra', nextval('ositemobjexec_codositemobjexec_seq'), coalesce(max(e.numoperacao), 0) + 1, vlinha, false, false, r.amostra
          from ositemobjexec e where e.codordemservicoitemobj = vlinha;
        update ordemservicoitemobj set qtd = qtd + 1 where codordemservicoitemobj = vlinha;
        vinseridos := vinseridos + 1;
    end loop;
    return vinseridos;
end $$;
