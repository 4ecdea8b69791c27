using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Reflection;
using WebApiServiceMobile.Handlers;

namespace WebApiServiceMobile.Models.V2.SigmaModels
{
    /// <summary>
    /// Alarm panel model of the monitoring system (SIGMA desk table MODELO_CENTRAL, or the cloud's
    /// alarmPanels catalogue).
    /// </summary>
    public class ModeloCentral
    {
        public int codigoModeloCentral;
        public string modeloCentral;

        /// <summary>
        /// Lists the panel models of the SIGMA desk database of the unit and company; an empty
        /// list when the unit has no such connection.
        /// </summary>
        public static List<ModeloCentral> listaModeloCentral(int unidade, int empresaSigma)
        {
            var lista = new List<ModeloCentral>();
            try
            {
                string strSigma = Funcoes.connStringSigma(unidade, empresaSigma);
                if (strSigma.Equals(""))
                    return lista;

                using (var cn = new SqlConnection(strSigma))
                {
                    cn.Open();
                    using (var cm = new SqlCommand("SELECT CD_MODELO_CENTRAL, NM_MODELO_CENTRAL FROM MODELO_CENTRAL ORDER BY NM_MODELO_CENTRAL", cn))
                    using (var dr = cm.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            lista.Add(new ModeloCentral
                            {
                                codigoModeloCentral = Convert.ToInt32(Funcoes.DbNull(dr, "CD_MODELO_CENTRAL")),
                                modeloCentral = Convert.ToString(Funcoes.DbNull(dr, "NM_MODELO_CENTRAL")).Trim()
                            });
                        }
                    }
                }
                return lista;
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw new Exception(ex.Message);
            }
        }
    }
}
