/*
 * Builds the list of charges billed to one client from the Clientes, ClientesServiçosAdicionais
 * and ServiçosAdicionais tables, pairing each charge's name with its value.
 * buscarServicosContratados reuses a command from the caller, which must already carry the open
 * connection and a @CodCliente parameter. It replaces the command text, runs it and turns each
 * result row into a ServicoCliente.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace WebApiServiceMobile.Models.V2
{
    public class ServicoCliente
    {
        public ServicoCliente(string descreveServico, decimal valorServico)
        {
            this.descreveServico = descreveServico;
            this.valorServico = valorServico;
        }

        /// <summary>
        /// Holds the service name read from the NomeServiço column.
        /// </summary>
        public string descreveServico;
        public decimal valorServico;

        public static List<ServicoCliente> buscarServicosContratados(SqlCommand cmd)
        {
            List<ServicoCliente> servicos = new List<ServicoCliente>();
            // Three UNION ALL branches return the monthly monitoring remainder, the equipment loan
            // charge and each additional service, and the outer query then keeps one client's
            // rows. The monitoring value is ValorME minus the loan value and the sum of the
            // client's additional services: ValorME 300, ValorComodato 50 and services of 60 and
            // 40 give 150. Branches whose value is zero are dropped, the loan row is also dropped
            // for Modalidade 'V', and additional services need CodInterno above 0.
            cmd.CommandText = @"Select
	                                *
                                From (

	                                Select
		                                C.CodCliente,
		                                0 As CodServiço,
		                                'MONITORAMENTO MENSAL' AS NomeServiço,
		                                (IsNull(C.ValorME,0) - (IsNull(C.ValorComodato,0) + IsNull((Select Sum(ValorServiço) From ClientesServiçosAdicionais Where CodCliente = C.CodCliente),0))) As ValorServiço
	                                From
		                                Clientes As C
	                                Where
		                                (IsNull(C.ValorME,0) - (IsNull(C.ValorComodato,0) + IsNull((Select Sum(ValorServiço) From ClientesServiçosAdicionais Where CodCliente = C.CodCliente),0))) <> 0

	                                UNION ALL

	                                Select
		                                C.CodCliente,
		                                0 As CodServiço,
		                                'COMODATO/LOCAÇÃO DE EQUIPAMENTOS' AS NomeServiço,
		                                IsNull(C.ValorComodato,0) As ValorServiço
	                                From
		                                Clientes As C
	                                Where
		                                IsNull(C.ValorComodato,0) <> 0 AND C.Modalidade <> 'V'

	                                UNION ALL

	                                Select
		                                C.CodCliente,
		                                SA.CodInterno As CodServiço,
		                                SA.Descrição As NomeServiço,
		                                IsNull(CSA.ValorServiço,0) As ValorServiço
	                                From
		                                Clientes As C
		                                Inner Join ClientesServiçosAdicionais As CSA On (C.CodCliente = CSA.CodCliente)
		                                Inner Join ServiçosAdicionais As SA On (SA.CodInterno = CSA.CodServiço)
	                                Where
		                                SA.CodInterno > 0
                                ) As Serv
                                Where
	                                Serv.CodCliente = @CodCliente
	                                ORDER BY Serv.NomeServiço";

            // The reader is disposed once reading ends, so the caller's connection can run further
            // commands; rows arrive sorted by service name.
            using (SqlDataReader dr = cmd.ExecuteReader())
            {
                while (dr.Read())
                {
                    servicos.Add(new ServicoCliente(Convert.ToString(Funcoes.DbNull(dr, "NomeServiço")), Convert.ToDecimal(Funcoes.DbNull(dr, "ValorServiço"))));
                }
            }

            return servicos;
        }
    }
}
