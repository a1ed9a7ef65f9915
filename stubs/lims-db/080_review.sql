-- Stand-in for the LIMS function that builds the proposal approval link of the e-mails on PostgreSQL: written from its caller in BeltaTia (ModeloEmail.LinkAprovacao). Re-runnable.
-- The proposal and contact tables are made by the program's first start, so the body is checked when it first runs.
set check_function_bodies = off;
create schema if not exists pkgbeltatia;

-- The HTML link with which the contact approves the proposal version on the web: the approval page address (the CFGNetC
-- row BELTATIA_URLAPROVACAO) with the proposal, the contact and the proposal's SecurityID as key; null when either is missing.
create or replace function pkgbeltatia.geralinkaprovacaohtmltag(pcodproposta integer, pcodcontato integer) returns text
    language sql stable as $$
    select '<a href="' || coalesce((select valornetc from cfgnetc where paramnetc = 'BELTATIA_URLAPROVACAO'), '')
        || '?proposta=' || p.codproposta || '&amp;contato=' || c.codcontato || '&amp;chave=' || p.securityid
        || '">Aprovar a proposta ' || p.numproposta || '/' || p.anoproposta || ' - V' || p.versaonumero || '</a>'
    from proposta p, contato c
    where p.codproposta = pcodproposta and c.codcontato = pcodcontato
$$;
