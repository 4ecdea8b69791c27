/*
 * Loads the recorded signing details of one signer of a digital acceptance (name, CPF, e-mail,
 * signing time, geolocation and IP) into read-only properties. The constructor picks the source by
 * signer type. The main client is read from the AceiteDigital row and from the acceptance object
 * itself. The secondary signer and both witnesses are read from the witness tables, joined on the
 * acceptance code and the signer's internal code. When the query returns no row, every property
 * keeps its default: null strings and DateTime.MinValue.
 */
using System;
using WebApiServiceMobile.Enums;

namespace WebApiServiceMobile.Models
{
    public class AceiteDigitalAssinante
    {
        public string Nome { get; private set; }
        public string Cpf { get; private set; }
        public string Email { get; private set; }
        public DateTime DataAssinatura { get; private set; }
        public string Latitude { get; private set; }
        public string Longitude { get; private set; }
        public string Ip { get; private set; }

        /// <summary>
        /// The aceite argument must carry codigo and, for the non-client types, the matching signer
        /// code field. Any enum value outside the four handled cases throws ArgumentException
        /// before any query runs.
        /// </summary>
        public AceiteDigitalAssinante(AceiteDigital aceite, TipoAssinanteAceiteDigital tipoAssinanteAceite)
        {
            int codigoAceite = aceite.codigo;

            switch (tipoAssinanteAceite)
            {
                case TipoAssinanteAceiteDigital.CLIENTE:
                    SetDadosAssinantePrincipal(aceite);
                    break;

                case TipoAssinanteAceiteDigital.ASSINANTE_SECUNDARIO:
                    SetDadosAssinanteTestemunha(codigoAceite, aceite.assinanteSecundario);
                    break;

                case TipoAssinanteAceiteDigital.TESTEMUNHA_PRIMARIA:
                    SetDadosAssinanteTestemunha(codigoAceite, aceite.testemunhaPrimaria);
                    break;

                case TipoAssinanteAceiteDigital.TESTEMUNHA_SECUNDARIA:
                    SetDadosAssinanteTestemunha(codigoAceite, aceite.testemunhaSecundario);
                    break;

                default:
                    throw new ArgumentException("Tipo de assinante do Aceite Digital inválido.");
            }
        }

        /// <summary>
        /// Name, CPF, latitude, longitude and IP come from query columns 0 to 4, while e-mail and
        /// signing time are copied from the aceite object rather than the database. The
        /// null-conditional calls turn a null column into a null property, and the name is
        /// upper-cased.
        /// </summary>
        private void SetDadosAssinantePrincipal(AceiteDigital aceite)
        {
            object[] dados = Funcoes.PesquisaComMultiplasColunas($@"SELECT Ace_NomeInformado,
                          Ace_CPFInformado,
                          Ace_PrecisaoLatitude,
                          Ace_PrecisaoLongitude,
                          Ace_Ip
                     FROM AceiteDigital
                    WHERE Ace_Codigo = {aceite.codigo}");

            if (dados.Length > 0)
            {
                Nome = dados.GetValue(0)?.ToString().ToUpper();
                Cpf = dados.GetValue(1)?.ToString();
                Email = aceite.email;
                DataAssinatura = aceite.aceDataHoraAceite;
                Latitude = dados.GetValue(2)?.ToString();
                Longitude = dados.GetValue(3)?.ToString();
                Ip = dados.GetValue(4)?.ToString();
            }
        }

        /// <summary>
        /// codAssinante is the signer's internal code, so this one query serves the secondary
        /// signer and both witnesses. Columns map by position: 0 name, 1 CPF, 2 e-mail, 3 signing
        /// time, 4 latitude, 5 longitude, 6 IP.
        /// </summary>
        private void SetDadosAssinanteTestemunha(int codigoAceite, long codAssinante)
        {
            object[] dados = Funcoes.PesquisaComMultiplasColunas($@"SELECT adet.NomeInformado,
                          adet.CpfInformado,
                          adt.Email,
                          adet.DataHoraAceite,
                          adet.PrecisaoLatitude,
                          adet.PrecisaoLongitude,
                          adet.Ip
                     FROM AceiteDigitalTestemunha AS adt
                     JOIN AceiteDigitalEnvioTestemunha AS adet
                       ON adt.CodInterno = adet.CodInternoTestemunha
                    WHERE adet.AceiteCodigo = {codigoAceite}
                      AND adet.CodInternoTestemunha = {codAssinante}");

            // Index 3 is read only when a row was returned. A date that cannot be parsed leaves
            // DateTime.MinValue.
            DateTime dataHoraAceite = DateTime.MinValue;
            if (dados.Length > 0)
                DateTime.TryParse(dados.GetValue(3).ToString(), out dataHoraAceite);

            if (dados.Length > 0)
            {
                Nome = dados.GetValue(0).ToString().ToUpper();
                Cpf = dados.GetValue(1).ToString();
                Email = dados.GetValue(2).ToString();
                DataAssinatura = dataHoraAceite;
                Latitude = dados.GetValue(4).ToString();
                Longitude = dados.GetValue(5).ToString();
                Ip = dados.GetValue(6).ToString();
            }
        }
    }
}
