/*
 * Turns one database row describing a service order into a model object. The result is either the
 * full OrdemServico or the lighter OrdemServicoBase. The same row also yields the customer or the
 * technician as a ClienteOsBase, tagged "C" or "T". All three order mappers read the same core
 * columns, then apply the same two derivations in the same order: an open status "A" becomes "E"
 * when the mobile side has closed the order, and the deadline code statusPrazo comes from
 * StatusStartup or, when that is blank, from Prazo compared with the clock. Only MapToModel
 * derives statusAtendimento, only the overload with a route list attaches route progress, and
 * every indexed column must exist in the row because DataRow's indexer throws for an unknown name.
 */
using MyApp;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using WebApiServiceMobile.Handlers;

namespace WebApiServiceMobile.Models.V2.HorusModels
{
    public class OrdemServicoBase
    {
        public int codigo;
        public int numero;
        public int codigoEmpresa;
        public int codigoCliente;
        public int planilha;
        public string nomeCliente;
        public string fantasiaCliente;
        public int codigoTecnico;
        public string nomeTecnico;
        /// <summary>
        /// One-letter deadline code: "P" or "F" from the Prazo comparison when StatusStartup is
        /// blank, otherwise "X", "D" or "N" copied through, or "C" for any other value.
        /// </summary>
        public string statusPrazo;
        public string status;
        public string tipo;
        public string prioridade;
        public bool agendada;
        public bool emAtendimento;
        public string dataAbertura;
        public string dataAgendamento;
        public string dataFinalAgendamento;
        public string dataFechamento;
        /// <summary>
        /// Holds the Prazo column, not the closing date, which goes to dataFechamento; null when
        /// Prazo reads as DateTime.MinValue.
        /// </summary>
        public string dataEncerramento;
        public Endereco endereco;
        public int area;
        public int subArea;
        /// <summary>
        /// The three route fields are filled only by the MapToModelBasic overload that receives the
        /// active-route list, and stay 0 otherwise.
        /// </summary>
        public int codigoRota;
        public int totalOssRota;
        public int totalOssRealizadasRota;
        /// <summary>
        /// Set only by the single-argument MapToModelBasic, and empty when the row has no
        /// DefeitoSigma column.
        /// </summary>
        public string defeito;
        public string observacoes;

        /// <summary>
        /// Builds the full OrdemServico, which unlike the basic model also carries phones, bairro,
        /// coordinates, closing notes and statusAtendimento; its date columns are read as strings
        /// through DefaultString, except Prazo, which is formatted as dd/MM/yyyy HH:mm:ss.
        /// </summary>
        public static OrdemServico MapToModel(System.Data.DataRow dataRow)
        {
            var os = new OrdemServico();
            os.codigo = dataRow["codInterno"].DefaultInt();
            os.numero = dataRow["Ordem"].DefaultInt();
            os.codigoUnidade = dataRow["Unidade"].DefaultInt();
            os.codigoCliente = dataRow["Cliente"].DefaultInt();
            os.nomeCliente = dataRow["NomeCliente"].DefaultString();
            os.telefoneCliente = Funcoes.KeepDigits(dataRow["FoneCliente"].DefaultString());
            os.fantasiaCliente = dataRow["ClienteFantasia"].DefaultString();
            os.codigoEmpresa = dataRow["Empresa"].DefaultInt();
            os.tipo = dataRow["tipo"].DefaultString();
            os.bairro = dataRow["Bairro"].DefaultString();
            os.prioridade = dataRow["prioridade"].DefaultString();
            os.planilha = dataRow["Planílha"].DefaultInt();
            os.agendada = dataRow["Agendada"].DefaultInt() != 0;
            os.codigoTecnico = dataRow["Técnico"].DefaultInt();
            os.nomeTecnico = dataRow["NomeTécnico"].DefaultString();
            os.telefoneTecnico = Funcoes.KeepDigits(dataRow["FoneTecnico"].DefaultString());
            os.latitude = dataRow["Latitude"].DefaultDouble();
            os.longitude = dataRow["Longitude"].DefaultDouble();
            os.dataAbertura = dataRow["DataAbertura"].DefaultString();
            os.dataAgendamento = dataRow["DataAgenda"].DefaultString(null);
            os.dataFinalAgendamento = dataRow["FimAgenda"].DefaultString(null);
            os.dataFechamento = dataRow["DataFechamento"].DefaultString(null);
            var prazoOs = dataRow["Prazo"].DefaultDateTime();
            // A Prazo of DateTime.MinValue gives a null dataEncerramento, but prazoOs is still
            // used for statusPrazo below, where MinValue always compares as past and so gives "F".
            os.dataEncerramento = prazoOs != DateTime.MinValue ? prazoOs.ToString("dd/MM/yyyy HH:mm:ss") : null;
            os.observacoes = dataRow["Observações"].DefaultString();
            os.observacoesFechamento = dataRow["ObservaçõesFechamento"].DefaultString();
            os.status = dataRow["status"].DefaultString();
            // The address is built from this same row by Endereco.MapToModel.
            os.endereco = Endereco.MapToModel(dataRow);

            // A mobile-closed order is reported as "E" only while its stored status is still "A";
            // any other status is left as read.
            if(dataRow["MobileEncerrada"].DefaultInt() > 0 && os.status == "A")
            {
                os.status = "E";
            }

            // Exact, case-sensitive match on the last notification type: six active states
            // collapse to "em atendimento", "Em Deslocamento" and "Encerrada" are lower-cased to
            // "em deslocamento" and "encerrada", and anything else, including an empty value,
            // becomes "offline".
            var statusUltimaNotificacao = dataRow["TipoUltimaNotificação"].DefaultString();
            switch (statusUltimaNotificacao)
            {
                case "Online":
                case "In":
                case "No Local":
                case "Em Pausa":
                case "Cancelamento":
                case "Cancelou Atendimento":
                    os.statusAtendimento = "em atendimento";
                    break;
                case "Em Deslocamento":
                case "Encerrada":
                    os.statusAtendimento = statusUltimaNotificacao.ToLower();
                    break;
                case "Offline":
                case "Out":
                    os.statusAtendimento = "offline";
                    break;
                default:
                    os.statusAtendimento = "offline";
                    break;
            }

            // A nonblank StatusStartup decides statusPrazo; only when it is blank or whitespace
            // does Prazo decide.
            var prazoStartup = dataRow["StatusStartup"].DefaultString();
            if (string.IsNullOrWhiteSpace(prazoStartup))
            {
                // Scheduled orders compare by calendar day, unscheduled ones by exact time: with
                // Prazo today at 14:00 and the clock at 16:00, a scheduled order is "P" while an
                // unscheduled one is "F".
                if (os.agendada)
                {
                    if (prazoOs.Date >= DateTime.Today)
                    {
                        os.statusPrazo = 'P'.ToString();
                    }
                    else
                    {
                        os.statusPrazo = 'F'.ToString();
                    }
                }
                else
                {
                    if (prazoOs >= DateTime.Now)
                    {
                        os.statusPrazo = 'P'.ToString();
                    }
                    else
                    {
                        os.statusPrazo = 'F'.ToString();
                    }
                }
            }
            else
            {
                // "X", "D" and "N" pass through unchanged; any other nonblank value becomes "C".
                switch (prazoStartup)
                {
                    case "X":
                        os.statusPrazo = 'X'.ToString();
                        break;
                    case "D":
                        os.statusPrazo = 'D'.ToString();
                        break;
                    case "N":
                        os.statusPrazo = 'N'.ToString();
                        break;
                    default:
                        os.statusPrazo = 'C'.ToString();
                        break;
                }
            }

            return os;
        }

        /// <summary>
        /// Extracts the customer part of the order row, tagged "C"; Modalidade is read with "Venda"
        /// as the DefaultString argument.
        /// </summary>
        public static ClienteOsBase MapToClienteOs(DataRow dataRow)
        {
            return new ClienteOsBase()
            {
                codigo = dataRow["Cliente"].DefaultInt(),
                nome = dataRow["NomeCliente"].DefaultString(),
                modalidade = dataRow["Modalidade"].DefaultString("Venda"),
                nomeFantasia = dataRow["ClienteFantasia"].DefaultString(),
                telefone = Funcoes.KeepDigits(dataRow["FoneCliente"].DefaultString()),
                tipo = "C"
            };
        }

        /// <summary>
        /// Extracts the technician from the same row into the customer shape, tagged "T", with an
        /// empty nomeFantasia and modalidade left null.
        /// </summary>
        public static ClienteOsBase MapToTecnicoOs(DataRow dataRow)
        {
            return new ClienteOsBase()
            {
                codigo = dataRow["Técnico"].DefaultInt(),
                nome = dataRow["NomeTécnico"].DefaultString(),
                nomeFantasia = "",
                telefone = Funcoes.KeepDigits(dataRow["FoneTecnico"].DefaultString()),
                tipo = "T"
            };
        }

        /// <summary>
        /// Lighter mapping without route data. Every date except dataEncerramento goes through
        /// DefaultDateTime and ToString, so those fields are never null. The "/" in the format is
        /// the .NET date-separator placeholder, so the separator printed depends on the current
        /// culture.
        /// </summary>
        public static OrdemServicoBase MapToModelBasic(DataRow dataRow)
        {
            OrdemServicoBase os = new OrdemServicoBase();
            os.codigo = dataRow["codInterno"].DefaultInt();
            os.numero = dataRow["Ordem"].DefaultInt();
            os.codigoCliente = dataRow["Cliente"].DefaultInt();
            os.nomeCliente = dataRow["NomeCliente"].DefaultString();
            os.fantasiaCliente = dataRow["ClienteFantasia"].DefaultString();
            os.codigoEmpresa = dataRow["Empresa"].DefaultInt();
            os.tipo = dataRow["tipo"].DefaultString();
            os.prioridade = dataRow["prioridade"].DefaultString();
            os.agendada = dataRow["Agendada"].DefaultInt() != 0;
            os.planilha = dataRow["Planílha"].DefaultInt();
            os.codigoTecnico = dataRow["Técnico"].DefaultInt();
            os.nomeTecnico = dataRow["NomeTécnico"].DefaultString();
            os.dataAbertura = dataRow["DataAbertura"].DefaultDateTime().ToString("yyyy/MM/dd HH:mm:ss");
            os.dataAgendamento = dataRow["DataAgenda"].DefaultDateTime().ToString("yyyy/MM/dd HH:mm:ss");
            os.dataFinalAgendamento = dataRow["FimAgenda"].DefaultDateTime().ToString("yyyy/MM/dd HH:mm:ss");
            os.dataFechamento = dataRow["DataFechamento"].DefaultDateTime().ToString("yyyy/MM/dd HH:mm:ss");
            var prazoOs = dataRow["Prazo"].DefaultDateTime();
            os.dataEncerramento = prazoOs != DateTime.MinValue ? prazoOs.ToString("yyyy/MM/dd HH:mm:ss") : null;
            os.status = dataRow["status"].DefaultString();
            os.area = dataRow["Área"].DefaultInt();
            os.subArea = dataRow["SubÁrea"].DefaultInt();
            // DefeitoSigma is the only optional column here: it is checked with Columns.Contains
            // and yields an empty string when absent, whereas every other column is indexed
            // directly.
            os.defeito = dataRow.Table.Columns.Contains("DefeitoSigma") ? dataRow["DefeitoSigma"].DefaultString() : string.Empty;
            os.observacoes = dataRow["Observações"].DefaultString();
            os.endereco = Endereco.MapToModel(dataRow);

            // Same closing override and deadline rules as MapToModel, applied after status and
            // prazoOs are read.
            if (dataRow["MobileEncerrada"].DefaultInt() > 0 && os.status == "A")
            {
                os.status = "E";
            }

            var prazoStartup = dataRow["StatusStartup"].DefaultString();
            if (string.IsNullOrWhiteSpace(prazoStartup))
            {
                if (os.agendada)
                {
                    if (prazoOs.Date >= DateTime.Today)
                    {
                        os.statusPrazo = 'P'.ToString();
                    }
                    else
                    {
                        os.statusPrazo = 'F'.ToString();
                    }
                }
                else
                {
                    if (prazoOs >= DateTime.Now)
                    {
                        os.statusPrazo = 'P'.ToString();
                    }
                    else
                    {
                        os.statusPrazo = 'F'.ToString();
                    }
                }
            }
            else
            {
                switch (prazoStartup)
                {
                    case "X":
                        os.statusPrazo = 'X'.ToString();
                        break;
                    case "D":
                        os.statusPrazo = 'D'.ToString();
                        break;
                    case "N":
                        os.statusPrazo = 'N'.ToString();
                        break;
                    default:
                        os.statusPrazo = 'C'.ToString();
                        break;
                }
            }

            return os;
        }

        /// <summary>
        /// Same mapping as the single-argument MapToModelBasic minus defeito and observacoes, plus
        /// route progress looked up by the order's codigo. codigo must therefore be set before the
        /// lookup, and ossRotasAtivas must not be null.
        /// </summary>
        public static OrdemServicoBase MapToModelBasic(DataRow dataRow, List<OsRotaAtiva> ossRotasAtivas)
        {
            OrdemServicoBase os = new OrdemServicoBase();
            os.codigo = dataRow["codInterno"].DefaultInt();
            os.numero = dataRow["Ordem"].DefaultInt();
            os.codigoCliente = dataRow["Cliente"].DefaultInt();
            os.nomeCliente = dataRow["NomeCliente"].DefaultString();
            os.fantasiaCliente = dataRow["ClienteFantasia"].DefaultString();
            os.codigoEmpresa = dataRow["Empresa"].DefaultInt();
            os.tipo = dataRow["tipo"].DefaultString();
            os.prioridade = dataRow["prioridade"].DefaultString();
            os.agendada = dataRow["Agendada"].DefaultInt() != 0;
            os.planilha = dataRow["Planílha"].DefaultInt();
            os.codigoTecnico = dataRow["Técnico"].DefaultInt();
            os.nomeTecnico = dataRow["NomeTécnico"].DefaultString();
            os.dataAbertura = dataRow["DataAbertura"].DefaultDateTime().ToString("yyyy/MM/dd HH:mm:ss");
            os.dataAgendamento = dataRow["DataAgenda"].DefaultDateTime().ToString("yyyy/MM/dd HH:mm:ss");
            os.dataFinalAgendamento = dataRow["FimAgenda"].DefaultDateTime().ToString("yyyy/MM/dd HH:mm:ss");
            os.dataFechamento = dataRow["DataFechamento"].DefaultDateTime().ToString("yyyy/MM/dd HH:mm:ss");
            var prazoOs = dataRow["Prazo"].DefaultDateTime();
            os.dataEncerramento = prazoOs != DateTime.MinValue ? prazoOs.ToString("yyyy/MM/dd HH:mm:ss") : null;
            os.status = dataRow["status"].DefaultString();
            os.area = dataRow["Área"].DefaultInt();
            os.subArea = dataRow["SubÁrea"].DefaultInt();
            os.endereco = Endereco.MapToModel(dataRow);

            // Find returns the first entry whose codigoOs matches, so with duplicate entries for
            // one order the first wins; the route fields are copied only when that entry's
            // codigoRota is nonzero and otherwise keep 0.
            var rotaAtiva = ossRotasAtivas.Find(osRota => osRota.codigoOs == os.codigo);
            if(rotaAtiva.codigoRota != 0)
            {
                os.codigoRota = rotaAtiva.codigoRota;
                os.totalOssRota = rotaAtiva.totalOSsRota;
                os.totalOssRealizadasRota = rotaAtiva.totalOSsRealizadas;
            }

            if (dataRow["MobileEncerrada"].DefaultInt() > 0 && os.status == "A")
            {
                os.status = "E";
            }

            var prazoStartup = dataRow["StatusStartup"].DefaultString();
            if (string.IsNullOrWhiteSpace(prazoStartup))
            {
                if (os.agendada)
                {
                    if (prazoOs.Date >= DateTime.Today)
                    {
                        os.statusPrazo = 'P'.ToString();
                    }
                    else
                    {
                        os.statusPrazo = 'F'.ToString();
                    }
                }
                else
                {
                    if (prazoOs >= DateTime.Now)
                    {
                        os.statusPrazo = 'P'.ToString();
                    }
                    else
                    {
                        os.statusPrazo = 'F'.ToString();
                    }
                }
            }
            else
            {
                switch (prazoStartup)
                {
                    case "X":
                        os.statusPrazo = 'X'.ToString();
                        break;
                    case "D":
                        os.statusPrazo = 'D'.ToString();
                        break;
                    case "N":
                        os.statusPrazo = 'N'.ToString();
                        break;
                    default:
                        os.statusPrazo = 'C'.ToString();
                        break;
                }
            }

            return os;
        }
    }
}
