/*
 * Loads a rental receipt from one outgoing invoice row, the issuing company's data and a
 * per-company title flag, each through its own connection and query. RetornaRecibo fills
 * codigoEmpresa, and that code is the key that retornaDadosEmpresa and
 * alterarNomenclaturaParaNotaCobranca take. The three react differently to a missing row. A
 * missing invoice throws, a missing company yields an empty Empresa struct, and the flag is true
 * only for a nonzero stored value.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace WebApiServiceMobile.Models
{
    /// <summary>
    /// Rental receipt of an outgoing invoice (NotasFiscaisSaída, the rental part in Locação),
    /// with its recipient as written on the invoice and the issuing company.
    /// </summary>
    public class RecibosLocacao
    {
        /// <summary>
        /// The invoice's CodInterno, not its note number. It is the only input RetornaRecibo needs.
        /// </summary>
        public int codigoRecibo;
        public int codigoEmpresa;
        public int cliCodigo;
        /// <summary>
        /// Holds the receipt number chosen in RetornaRecibo, which is not always the raw
        /// NúmeroNota.
        /// </summary>
        public string numeroNota;
        public DateTime dataEmissao;
        /// <summary>
        /// Comes from VencimentoNota, or from the earliest ContasReceber due date of the same
        /// Planílha when that column is NULL.
        /// </summary>
        public DateTime vencimentoNota;
        public decimal valor;
        public string textoRecibo;
        /// <summary>
        /// The recipient fields from here down are copied from the invoice row itself, not read
        /// from the client record.
        /// </summary>
        public string nomeRazao;
        public string cnpjCpf;
        public string inscricaoEstadual;
        public string endereco;
        public string numeroEndereco;
        public string bairro;
        public string cidade;
        public string estado;
        public string cep;
        public string fone;

        /// <summary>
        /// A value type, returned by copy from retornaDadosEmpresa. Its strings stay null and
        /// unidade stays 0 when the company is not found.
        /// </summary>
        public struct Empresa
        {
            public int unidade;
            public string razaoSocial;
            public string cnpj;
            public string inscricaoEstadual;
            public string endereco;
            public string bairro;
            public string cidade;
            public string estado;
            public string cep;
            public string telefone;
        }

        /// <summary>
        /// The receipt number is NúmeroReciboLocação when the company numbers receipts with its own
        /// counter (LocaçãoUsaContador), else the year of issue followed by the invoice number, as
        /// in the receipt list.
        /// </summary>
        public static RecibosLocacao RetornaRecibo(int codigoRecibo)
        {
            var recibo = new RecibosLocacao { codigoRecibo = codigoRecibo };
            using (SqlConnection con = new SqlConnection(Funcoes.ConnString(false)))
            {
                con.Open();
                // The LEFT JOIN still reads an invoice whose company row is missing.
                // LocaçãoUsaContador then comes back NULL.
                using (SqlCommand cmd = new SqlCommand(@"SELECT NFS.Empresa, NFS.Cliente, NFS.NúmeroNota, NFS.NúmeroReciboLocação, NFS.DataEmissão,
                                                                Isnull(VencimentoNota, (Select Min(Vencimento) From ContasReceber Where Planílha=NFS.Planílha)) As VencimentoNota,
                                                                NFS.Locação, NFS.TextoReciboLocação, NFS.NomeCliente, NFS.CGCCPF, NFS.Inscrição, NFS.Endereço, NFS.Número,
                                                                NFS.Bairro, NFS.Cidade, NFS.Estado, NFS.CEP, NFS.Fone, E.LocaçãoUsaContador
                                                         FROM NotasFiscaisSaída NFS
                                                         LEFT JOIN Empresas E ON (E.CodEmpresa = NFS.Empresa)
                                                         WHERE NFS.CodInterno = @CodInterno", con))
                {
                    cmd.Parameters.Add("@CodInterno", SqlDbType.Int).Value = codigoRecibo;
                    using (SqlDataReader dr = cmd.ExecuteReader())
                    {
                        // Only the first row is read. Having no row at all throws instead of
                        // returning an empty receipt.
                        if (!dr.Read())
                            throw new Exception("Recibo de locação não encontrado.");

                        // If Funcoes.DbNull hands back null for a NULL column, Convert turns it
                        // into 0, an empty string or DateTime.MinValue rather than throwing.
                        recibo.codigoEmpresa = Convert.ToInt32(Funcoes.DbNull(dr, "Empresa"));
                        recibo.cliCodigo = Convert.ToInt32(Funcoes.DbNull(dr, "Cliente"));
                        recibo.dataEmissao = Convert.ToDateTime(Funcoes.DbNull(dr, "DataEmissão"));
                        recibo.vencimentoNota = Convert.ToDateTime(Funcoes.DbNull(dr, "VencimentoNota"));
                        // Builds the year of issue followed by NúmeroNota left-padded with zeros
                        // to ten characters. For example, note 1234 gives the four-digit year then
                        // 0000001234, fourteen characters in all. A note longer than ten digits is
                        // kept whole.
                        string numeroAno = recibo.dataEmissao.Year + Convert.ToString(Funcoes.DbNull(dr, "NúmeroNota")).PadLeft(10, '0');
                        // When LocaçãoUsaContador is 1, the stored NúmeroReciboLocação text and
                        // numeroAno are passed to Funcoes.Nz. Every other value, including the
                        // NULL from a missing company, uses numeroAno directly.
                        recibo.numeroNota = Convert.ToInt32(Funcoes.DbNull(dr, "LocaçãoUsaContador")) == 1
                            ? Convert.ToString(Funcoes.Nz(Convert.ToString(Funcoes.DbNull(dr, "NúmeroReciboLocação")), numeroAno))
                            : numeroAno;
                        recibo.valor = Convert.ToDecimal(Funcoes.DbNull(dr, "Locação"));
                        recibo.textoRecibo = Convert.ToString(Funcoes.DbNull(dr, "TextoReciboLocação"));
                        recibo.nomeRazao = Convert.ToString(Funcoes.DbNull(dr, "NomeCliente"));
                        recibo.cnpjCpf = Convert.ToString(Funcoes.DbNull(dr, "CGCCPF"));
                        recibo.inscricaoEstadual = Convert.ToString(Funcoes.DbNull(dr, "Inscrição"));
                        recibo.endereco = Convert.ToString(Funcoes.DbNull(dr, "Endereço"));
                        recibo.numeroEndereco = Convert.ToString(Funcoes.DbNull(dr, "Número"));
                        recibo.bairro = Convert.ToString(Funcoes.DbNull(dr, "Bairro"));
                        recibo.cidade = Convert.ToString(Funcoes.DbNull(dr, "Cidade"));
                        recibo.estado = Convert.ToString(Funcoes.DbNull(dr, "Estado"));
                        recibo.cep = Convert.ToString(Funcoes.DbNull(dr, "CEP"));
                        recibo.fone = Convert.ToString(Funcoes.DbNull(dr, "Fone"));
                    }
                }
            }
            return recibo;
        }

        /// <summary>
        /// Reads the company master row. Unlike RetornaRecibo, it does not throw for an unknown
        /// code and returns the default struct instead.
        /// </summary>
        public static Empresa retornaDadosEmpresa(int codigoEmpresa)
        {
            var empresa = new Empresa();
            using (SqlConnection con = new SqlConnection(Funcoes.ConnString(false)))
            {
                con.Open();
                using (SqlCommand cmd = new SqlCommand(@"SELECT Unidade, RazãoSocial, CGC, InscriçãoEstadual, Endereço, Bairro, Município, Uf, CEP, Telefone
                                                         FROM Empresas WHERE CodEmpresa = @CodEmpresa", con))
                {
                    cmd.Parameters.Add("@CodEmpresa", SqlDbType.Int).Value = codigoEmpresa;
                    using (SqlDataReader dr = cmd.ExecuteReader())
                    {
                        if (dr.Read())
                        {
                            empresa.unidade = Convert.ToInt32(Funcoes.DbNull(dr, "Unidade"));
                            empresa.razaoSocial = Convert.ToString(Funcoes.DbNull(dr, "RazãoSocial"));
                            empresa.cnpj = Convert.ToString(Funcoes.DbNull(dr, "CGC"));
                            empresa.inscricaoEstadual = Convert.ToString(Funcoes.DbNull(dr, "InscriçãoEstadual"));
                            empresa.endereco = Convert.ToString(Funcoes.DbNull(dr, "Endereço"));
                            empresa.bairro = Convert.ToString(Funcoes.DbNull(dr, "Bairro"));
                            // Município and Uf from Empresas map to cidade and estado.
                            empresa.cidade = Convert.ToString(Funcoes.DbNull(dr, "Município"));
                            empresa.estado = Convert.ToString(Funcoes.DbNull(dr, "Uf"));
                            empresa.cep = Convert.ToString(Funcoes.DbNull(dr, "CEP"));
                            empresa.telefone = Convert.ToString(Funcoes.DbNull(dr, "Telefone"));
                        }
                    }
                }
            }
            return empresa;
        }

        /// <summary>
        /// Companies whose receipts are titled "Nota de Cobrança" (Empresas.NomenclaturaNotaCobrança).
        /// </summary>
        public static bool alterarNomenclaturaParaNotaCobranca(int codigoEmpresa)
        {
            // The where clause is built by concatenating the integer code. ISNULL makes an unset
            // flag count as 0, so only a nonzero value gives true.
            return Convert.ToInt32(Funcoes.Pesquisa("ISNULL(NomenclaturaNotaCobrança, 0)", "Empresas", "CodEmpresa = " + codigoEmpresa, false)) != 0;
        }
    }
}
