/*
 * Enumerations for the module's options and states: company class, registration kind, price base,
 * freight responsibility, version and proposal status, critical-analysis result, service-order
 * status, approval state, person type and sex, answer kind, email and phone kinds, contract status
 * and taxes. Members without explicit values are numbered from 0 in order, so inserting or
 * reordering a member shifts the values stored for every later member.
 */
namespace BeltaTia.Module
{
    public enum ClassificacaoEmpresa { A, B, C, D, E }
    public enum TipoCadastro { Provisorio, Definitivo }
    public enum BasePreco { Fixo, Custo }
    public enum ResponsabilidadeFrete { Cliente, Laboratorio, Indefinido }
    public enum StatusVersao { Parcial, Finalizada }
    public enum TipoStatusProposta { Finalizada, Aberta, EsperandoAprovacao, Aprovada, Cancelada, NAprovada, Perdida, ParcialmenteAprovada, Vencida}
    public enum AnaliseCriticaStatus { Aguardando, Aprovado, Reprovado}

    /// <summary>
    /// Explicit values keep each status's integer fixed, for example Faturada stays 3, even if the
    /// members are reordered.
    /// </summary>
    public enum StatusOrdemServico
    {
        Pendente = 0,
        Executando = 1,
        Executada = 2,
        Faturada = 3
    }

    /// <summary>
    /// NaoAvaliado is 0, so a field of this type with no value set reads as not evaluated.
    /// </summary>
    public enum EstadoAprovacao
    {
        NaoAvaliado = 0,
        Aprovado = 1,
        NaoAprovado = 2
    }

    public enum TipoPessoa
    {
        Juridica,
        Fisica,
        ProdutorRural
    }
    public enum PessoaSexo
    {
        Masculino,
        Feminino
    }
    public enum AnaliseCriticaTipoResposta
    {
        NaoRespondido,
        Sim,
        Nao
    }

    public enum TipoEmail{
        Trabalho,
        Pessoal,
        Outros
    }

    public enum TipoTelefone
    {
        Trabalho,
        Celular,
        Residencia,
        FAX,
        Outros
    }

    public enum StatusContrato
    {
        Aberto,
        Finalizado,
        Andamento,
        Cancelado,
        Vencido,
        Liberado
    }

    public enum IMPOSTOS
    {
        PIS,
        COFINS,
        ISSQN,
        ICMS
    }
}
