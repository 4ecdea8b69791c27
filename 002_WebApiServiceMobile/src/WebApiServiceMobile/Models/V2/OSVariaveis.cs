/*
 * Fills four fixed placeholders in a text with field values read by reflection from the
 * service-order object given at construction. SubstituirVariaveis stores the text, the name list
 * and its comma-joined form on the instance. PesquisaColunasOs then reads those fields, so it
 * depends on SubstituirVariaveis having run first. The resulting name-to-value map is applied to
 * the text.
 */
using WebApiServiceMobile.Models.Util;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Reflection;

namespace WebApiServiceMobile.Models.V2
{
    /// <summary>
    /// Replaces the placeholders [ordem], [codcliente], [nomecliente] and [nometecnico] in a text
    /// with field values from a service order.
    /// </summary>
    public class OSVariaveis
    {
        private string texto;
        private List<string> variaveis;
        private string colunasComVirgula;

        private OSOrdemServico.OSOrdemServicoVariaveis os;

        public OSVariaveis(OSOrdemServico.OSOrdemServicoVariaveis os)
        {
            this.os = os;
        }

        public string SubstituirVariaveis(string texto)
        {
            this.texto = texto;
            variaveis = new List<string> { "ordem", "codcliente", "nomecliente", "nometecnico" };
            colunasComVirgula = GetNomeVariaveisSeparadasPorVirgula();

            Dictionary<string, string> variaveisComValor = PesquisaColunasOs();

            return SubstituiuVariaveisPorValor(texto, variaveisComValor);
        }

        private string SubstituiuVariaveisPorValor(string texto, Dictionary<string, string> variaveisComValor)
        {
            foreach (KeyValuePair<string, string> item in variaveisComValor)
            {
                // Only the bracketed name is replaced, so "[ordem]" becomes the bare value while the
                // word "ordem" and any other bracket in the text stay as written.
                texto = texto.Replace("[" + item.Key + "]", item.Value);
            }

            return texto;
        }

        public Dictionary<string, string> PesquisaColunasOs()
        {
            if (colunasComVirgula.Length == 0)
            {
                return new Dictionary<string, string>();
            }

            try
            {
                var variaveisComValor = new Dictionary<string, string>();

                foreach (var item in variaveis)
                {
                    // Looks up a public instance field whose name equals the placeholder name in
                    // any letter case. A missing field leaves propInfo null, and the exception
                    // that follows is wrapped by the catch below.
                    var propInfo = os.GetType().GetField(item, BindingFlags.Instance | BindingFlags.Public | BindingFlags.IgnoreCase);
                    var val = propInfo.GetValue(os);

                    // Each value is stored as its ToString text, and a null field value throws
                    // here and is wrapped the same way.
                    variaveisComValor.Add(item, val.ToString());
                }

                return variaveisComValor;
            }
            catch (Exception e)
            {
                SqlException sqlEx = e as SqlException;

                if (sqlEx?.Number == 207)
                {
                    //Extrair nome da variável buscada
                    string msgOriginal = sqlEx.Message;
                    // Takes the text between the first and last single quote of the message, so
                    // "... 'abc' ..." yields abc.
                    string nomeVariavel = msgOriginal.Substring(msgOriginal.IndexOf("'") + 1, msgOriginal.LastIndexOf("'") - msgOriginal.IndexOf("'") - 1);

                    throw new Exception($"Variável de envio de OSs '[{nomeVariavel}]' inválida informada.");
                }

                throw new Exception(e.Message + " - " + e.Source);
            }
        }

        private string GetNomeVariaveisSeparadasPorVirgula()
        {
            string result = string.Empty;

            // Joins the names with ", " and nothing after the last, giving "ordem, codcliente,
            // nomecliente, nometecnico". Only the length check in PesquisaColunasOs reads the
            // result.
            for (int i = 0; i < variaveis.Count; i++)
            {
                result += variaveis[i];

                if (i != variaveis.Count - 1)
                    result += ", ";
            }

            return result;
        }
    }
}
