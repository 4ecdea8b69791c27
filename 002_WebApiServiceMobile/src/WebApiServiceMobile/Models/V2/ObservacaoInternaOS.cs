using Dapper;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Web;
using WebApiServiceMobile.Models.Util;

namespace WebApiServiceMobile.Models.V2
{
    /// <summary>
    /// Each instance is one note entry. The instance methods only use it as a worker and do not
    /// read its own fields.
    /// </summary>
    public class ObservacaoInternaOS
    {

        // responsavel por organizar a listagem das observações internas, auxiliado pelos métodos responsaveis por obter as informações no texto
        private static ObservacaoInternaOS OrganizarListagem(string descricao)
        {
            var obs = new ObservacaoInternaOS();
            obs.dataHora = RegexUtil.ObterDataHora(descricao);
            // The date is removed before the user is read, so the user lookup does not see the
            // timestamp.
            descricao = descricao.RemoveDataHora(obs?.dataHora);
            obs.usuario = RegexUtil.ObterUsuario(descricao);
            obs.descricao = RegexUtil.ObterDescricao(descricao);
            return obs;
        }

        public static List<ObservacaoInternaOS> ObterObservacoes(string descricao)
        {
            // Stripping "\r" first lets both CRLF and LF text split into one entry per line.
            var observacoes = descricao.Replace("\r", "").Split('\n').ToList();
            List<ObservacaoInternaOS> observacoesInternas = new List<ObservacaoInternaOS>();

            observacoes.ForEach(observacao => {
                // Blank lines, including the trailing one left by the saved format, produce no
                // entry.
                if (!observacao.Equals(string.Empty))
                {
                    observacoesInternas.Add(OrganizarListagem(observacao));
                }
            });

            return observacoesInternas;
        }

        // salvar gravando as informações no sql
        public void salvarInformacoes(List<ObservacaoInternaOS> observacoesInterna, int planilha)
        {
            try
            {
                using (SqlConnection con = new SqlConnection(Funcoes.ConnString(false)))
                {
                    con.Open();

                    using (SqlCommand command = new SqlCommand())
                    {
                        command.Connection = con;
                        // The UPDATE replaces the whole ObservacoesInternas column with the given
                        // group. If the same sheet shows up again in a later, non-adjacent run,
                        // that run overwrites the earlier one.
                        command.CommandText = $@" UPDATE OSs
	                                                    SET ObservacoesInternas = @observacaoInterna
	                                                    WHERE Planílha = @planilha";

                        // An empty group would store an empty string, but callers only pass
                        // non-empty groups.
                        command.Parameters.Add("@observacaoInterna", System.Data.SqlDbType.NVarChar).Value = organizarListagem(observacoesInterna);
                        command.Parameters.Add("@planilha", System.Data.SqlDbType.Int).Value = planilha;
                        command.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception e)
            {
                // Only the message and source are kept, so the original stack trace and exception
                // type are lost to callers.
                throw new Exception(e.Message + " - " + e.Source);
            }
        }

        // auxiliar do método salvar, irá organizar a listagem
        private string organizarListagem(List<ObservacaoInternaOS> observacoesInterna)
        {
            string observacaoInternaOS = string.Empty;
            observacoesInterna.ForEach(delegate (ObservacaoInternaOS observacaoInterna) 
            {
                // This writes the "<usuario dataHora> descricao" form, one entry per line. Each
                // entry is followed by Environment.NewLine, so the stored text ends with a line
                // break.
                observacaoInternaOS += $"<{observacaoInterna.usuario} {observacaoInterna.dataHora}> {observacaoInterna.descricao}";
                observacaoInternaOS += Environment.NewLine;
            });
            return observacaoInternaOS;
        }

        // responsavel por salvar todas as observações
        public List<int> gravarTodasObservacaoInterna(List<dynamic> observacoesInterna)
        {
            // If any save throws, the exception leaves this method and the sheets saved so far are
            // not returned. An empty input returns an empty list.
            List<int> planilhasComErro = new List<int>();
            List<ObservacaoInternaOS> observacoesInternasplanilha = new List<ObservacaoInternaOS>();
            
            for (int i = 0; i < observacoesInterna.Count;i++)
            {
                // The dynamic calls here suggest a JSON token per element, converted once and read
                // through dynamic members.
                var observacoesInternaFiltrado = observacoesInterna[i].ToObject<dynamic>();
                
                // caso planilha 1, o comportamento é diferente pois não irá verificar se já existe mais.
                if (i == 0)
                {
                    observacoesInternasplanilha.Add(
                        preencherObjeto(observacoesInternaFiltrado)
                    );
                }
                else
                {
                    // auxiliar para verificar se a planilha mudou de valor.
                    if (observacoesInterna[i - 1].ToObject<dynamic>().planilha != observacoesInternaFiltrado.planilha)
                    {
                        // Each group holds at least the item that opened it, so this count is
                        // never zero here.
                        if (!observacoesInternasplanilha.Count.Equals(0))
                        {
                            // salvar informações da planilha anterior.
                            salvarInformacoes(observacoesInternasplanilha, Convert.ToInt32(observacoesInterna[i - 1].ToObject<dynamic>().planilha));
                        }

                        // caso cair aqui, o sql foi executado com sucesso, inserindo a planilha no array.
                        planilhasComErro.Add(Convert.ToInt32(observacoesInterna[i - 1].ToObject<dynamic>().planilha));


                        // limpar array aqui para separar por planilha e gerar um por um
                        observacoesInternasplanilha = new List<ObservacaoInternaOS>();

                        // preencher variável do array com o objeto criado.
                        observacoesInternasplanilha.Add(
                            preencherObjeto(observacoesInternaFiltrado)
                        );

                    }
                    else
                    {
                        // preencher variável do array com o objeto criado.
                        observacoesInternasplanilha.Add(
                            preencherObjeto(observacoesInternaFiltrado)
                        );
                    }
                }

                // caso for o último indice, irá chamar este if, que irá salvar as informações.
                if (i.Equals(observacoesInterna.Count-1))
                {
                    if (!observacoesInternasplanilha.Count.Equals(0))
                    {
                        // The last group is flushed here, because no later sheet change will
                        // trigger its save.
                        salvarInformacoes(observacoesInternasplanilha, Convert.ToInt32(observacoesInternaFiltrado.planilha));
                    }

                    // This is reached only after salvarInformacoes returned without throwing. The
                    // list therefore holds the sheets that were written, in input order.
                    planilhasComErro.Add(Convert.ToInt32(observacoesInternaFiltrado.planilha));
                }
            }

            return planilhasComErro;
        }

        // responsavel por criar / preencher o objeto
        private ObservacaoInternaOS preencherObjeto(dynamic observacaoInterna)
        {
            return new ObservacaoInternaOS {
                usuario = Convert.ToString(observacaoInterna.usuario),
                dataHora = Convert.ToString(observacaoInterna.dataHora),
                descricao = Convert.ToString(observacaoInterna.descricao),
            };
        }

        public ObservacaoInternaOS()
        {
        }

        public ObservacaoInternaOS(string usuario, string dataHora, string descricao)
        {
            this.usuario = usuario;
            this.dataHora = dataHora;
            this.descricao = descricao;
        }

        public string usuario { get; set; }
        public string dataHora { get; set; }
        public string descricao { get; set; }
    }
}
