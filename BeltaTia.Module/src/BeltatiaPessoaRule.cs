/*
 * Checks the CPF or CNPJ of a BeltatiaPessoa on save, through a code rule named ValidaCNPJCPF.
 * IsValidInternal picks which document to check from the person type and from whether the field is
 * filled. It passes the text to IsCpf or IsCnpj, which strip the mask, require exactly 11 or 14
 * digits and recompute the two mod-11 check digits. A failed check returns false with a message
 * naming the field. An empty field, or one holding only mask characters, passes.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using DevExpress.Persistent.Base;
using DevExpress.Persistent.Validation;
using DevExpress.ExpressApp.ConditionalAppearance;

namespace BeltaTia.Module
{
    [CodeRule]
    public class BeltatiaPessoaRule : RuleBase<BeltatiaPessoa>
    {
        private bool IsCnpj(string cnpj)
        {
            // These are the standard CNPJ check-digit weights: the first digit uses the twelve
            // base digits, and the second uses those plus the first computed digit.
            int[] multiplicador1 = new int[12] { 5, 4, 3, 2, 9, 8, 7, 6, 5, 4, 3, 2 };
            int[] multiplicador2 = new int[13] { 6, 5, 4, 3, 2, 9, 8, 7, 6, 5, 4, 3, 2 };
            int soma, resto;
            string digito;
            string tempCnpj;
            // Strips mask characters. Any other non-digit makes the check return false.
            cnpj = cnpj.Replace(".", "").Replace("-", "").Replace("/", "");
            cnpj = cnpj.Trim();
            if (cnpj.Length != 14 || cnpj.Any(c => c < '0' || c > '9'))
            {
                return false;
            }
            tempCnpj = cnpj.Substring(0, 12);
            soma = 0;
            for (int i = 0; i < 12; i++)
                soma += int.Parse(tempCnpj[i].ToString()) * multiplicador1[i];
            resto = (soma % 11);

            // A remainder of 0 or 1 gives digit 0, and any other remainder r gives 11 - r. For
            // example, a sum leaving remainder 7 yields check digit 4.
            if (resto < 2)
            {
                resto = 0;
            }
            else
            {
                resto = 11 - resto;
            }

            digito = resto.ToString();
            tempCnpj = tempCnpj + digito;
            soma = 0;
            for (int i = 0; i < 13; i++)
                soma += int.Parse(tempCnpj[i].ToString()) * multiplicador2[i];
            resto = (soma % 11);

            if (resto < 2)
            {
                resto = 0;
            }
            else
            {
                resto = 11 - resto;
            }            

            digito = digito + resto.ToString();
            // The two computed digits are compared with the last two characters; because the
            // length is already known to be 14, EndsWith checks exactly those positions.
            return cnpj.EndsWith(digito);
        }

        private bool IsCpf(string cpf)
        {
            // Same scheme as IsCnpj, using the CPF weights over nine base digits and then ten.
            int[] multiplicador1 = new int[9] { 10, 9, 8, 7, 6, 5, 4, 3, 2 };
            int[] multiplicador2 = new int[10] { 11, 10, 9, 8, 7, 6, 5, 4, 3, 2 };
            string tempCpf;
            string digito;
            int soma = 0;
            int resto;
            // A CPF mask has no slash, so only dots and dashes are removed before the length and
            // digit check.
            cpf = cpf.Replace(".", "").Replace("-", "");
            cpf = cpf.Trim();
            if (cpf.Length != 11 || cpf.Any(c => c < '0' || c > '9'))
                return false;
            tempCpf = cpf.Substring(0, 9);
            for (int i = 0; i < 9; i++)
                soma += int.Parse(tempCpf[i].ToString()) * multiplicador1[i];
            resto = soma % 11;

            if (resto < 2)
            {
                resto = 0;
            }
            else
            {
                resto = 11 - resto;
            }

            digito = resto.ToString();
            tempCpf = tempCpf + digito;
            soma = 0;
            for (int i = 0; i < 10; i++)
                soma += int.Parse(tempCpf[i].ToString()) * multiplicador2[i];
            resto = soma % 11;

            if (resto < 2)
            {
                resto = 0;
            }
            else
            {
                resto = 11 - resto;
            }

            digito = digito + resto.ToString();
            return cpf.EndsWith(digito);
        }

        protected override bool IsValidInternal(BeltatiaPessoa target, out string errorMessageTemplate)
        {
            errorMessageTemplate = string.Empty;
            // A person counts as physical unless typed Juridica, and as legal unless typed Fisica,
            // each only when the matching field is non-empty. If TpoPessoa is neither value, both
            // documents are checked.
            var isFisica = target.TpoPessoa != TipoPessoa.Juridica && (
                        !string.IsNullOrEmpty(target.CPF)
                        );
            var isJuridica = (target.TpoPessoa != TipoPessoa.Fisica) && (
                        !string.IsNullOrEmpty(target.CNPJ)
                        );

            // This test lets a field holding only mask characters, such as "   .   .   -  ", pass
            // instead of failing the length check in IsCpf.
            if (isFisica
                && (target.CPF.Replace(".", "").Replace("-", "").Trim() != "")
                && (!IsCpf(target.CPF)))
            {
                errorMessageTemplate = "\"CPF\" Inválido.";
                return false;
            }
            if (isJuridica
                && (target.CNPJ.Replace(".", "").
                                Replace("-", "").
                                Replace("/", "").
                                Trim() != string.Empty)
                && (!IsCnpj(target.CNPJ)))
            {
                errorMessageTemplate = "\"CNPJ\" Inválido.";
                return false;
            }            

            return true;
        }

        public override ReadOnlyCollection<string> UsedProperties
        {
            get
            {
                return new ReadOnlyCollection<string>(new string[]{
               "CNPJ", "CPF"
            });

            }
        }

        public BeltatiaPessoaRule()
            : base("ValidaCNPJCPF", DefaultContexts.Save)
        {
            // Turning off SkipNullOrEmptyValues makes the rule run even when CPF and CNPJ are
            // empty; IsValidInternal then accepts that case itself.
            Properties.SkipNullOrEmptyValues = false;
        }

        public BeltatiaPessoaRule(IRuleBaseProperties properties) : base(properties)
        {
            properties.SkipNullOrEmptyValues = false;
        }
    }    
}
