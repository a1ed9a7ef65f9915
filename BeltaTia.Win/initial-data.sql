-- The program's own rows that no screen enters: a full-access role for Administrador, who is made active; the system
-- proposal statuses; the stored reports. Loaded once after the first start (which makes the tables), see the README.
-- Re-runnable.

-- A role with full access (the form a role's permission row takes in the database), given to Administrador.
insert into regraacesso (objecttype, codregraacesso, nomeregraacesso)
  values ('BeltaTia.Module.RegraAcesso', 1, 'Administradores') on conflict do nothing;
insert into permissaoacesso (objecttype, codpermissaoacesso, codregraacesso, permissaoserialiazada)
  select 'BeltaTia.Module.PermissaoAcesso', 1, 1,
    '<IPermission class="DevExpress.ExpressApp.Security.ObjectAccessPermission, DevExpress.StandIn" version="1" ObjectType="System.Object, mscorlib">'
    || string_agg('<AccessItem Type="System.Object, mscorlib" Access="' || a || '" Modifier="Allow"/>', '') || '</IPermission>'
  from unnest(array['Read', 'Write', 'Create', 'Delete', 'Navigate']) a
  on conflict do nothing;
insert into relusuarioregraacesso (oid, usuarios, regras) select 1, registro, 1 from usuario where nomelogin = 'Administrador'
  on conflict do nothing;

-- A user's status comes from the LIMS (constants group 44): Administrador is active, so ticking "Responsável OS" on his
-- form makes him a responsible for service orders.
update usuario set consstatus = (select min(codconst) from constantes where gruconsts = 44 and abrev = 'A')
  where nomelogin = 'Administrador';

-- The system statuses of a proposal: the key is the TipoStatusProposta value. A proposal not approved or lost needs
-- a reason (the status's reasons are entered on its form); a cancelled one may have one.
insert into statusproposta (objecttype, codstatus, tipostatus, descstatus, sistema, permitemotivo, obrigamotivo) values
  ('BeltaTia.Module.StatusProposta', 0, 0, 'Finalizada', true, false, false),
  ('BeltaTia.Module.StatusProposta', 1, 1, 'Aberta', true, false, false),
  ('BeltaTia.Module.StatusProposta', 2, 2, 'Esperando aprovação', true, false, false),
  ('BeltaTia.Module.StatusProposta', 3, 3, 'Aprovada', true, false, false),
  ('BeltaTia.Module.StatusProposta', 4, 4, 'Cancelada', true, true, false),
  ('BeltaTia.Module.StatusProposta', 5, 5, 'Não aprovada', true, true, true),
  ('BeltaTia.Module.StatusProposta', 6, 6, 'Perdida', true, true, true),
  ('BeltaTia.Module.StatusProposta', 7, 7, 'Parcialmente aprovada', true, false, false),
  ('BeltaTia.Module.StatusProposta', 8, 8, 'Vencida', true, false, false)
  on conflict do nothing;

-- The reports: a layout names the data type and the parameters object that filters it ("Show Report" on the report
-- list). The last one is the proposal report a critical review previews (BELTATIA_OIDRELATPROPOSTA).
insert into reportdata (objecttype, oid, reportname, datatypename, mostrarelatorio, content)
  select 'BeltaTia.Module.BeltatiaRelat', oid, nome, 'BeltaTia.Module.' || dados, true,
    convert_to('<Report Class="XafReport" Name="' || nome || '" DataType="BeltaTia.Module.' || dados || '"'
      || coalesce(' ParametersObjectType="BeltaTia.Module.' || parametros || '"', '') || ' />', 'UTF8')
  from (values (1, 'Cotações', 'PropostaAtual', 'RPCotacoes'),
    (2, 'Cotações aprovadas', 'PropostaAtual', 'RPCotacoesAprovadas'),
    (3, 'Propostas', 'PropostaAtual', 'PropostaAtualReportParameters'),
    (4, 'Contratos', 'PropostaAtual', 'PropostaAtualReportParameters_Contrato'),
    (5, 'Ordens de serviço', 'OrdemServico', 'RPOrdemServico'),
    (6, 'Produtos', 'OBJComercial', 'RPProdutos'),
    (7, 'Proposta', 'Proposta', null)) r (oid, nome, dados, parametros)
  on conflict do nothing;
insert into cfgnetc (paramnetc, valornetc) values ('BELTATIA_OIDRELATPROPOSTA', '7') on conflict do nothing;
