/*
 * Fetches the partitions of one account from the Sigma cloud API through
 * SigmaCloudRequest.GETRequest and maps each JSON item to a SigmaCloudParticao. A non-OK response
 * becomes an exception whose inner exception holds the response's message field.
 */
using Newtonsoft.Json;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Net;
using WebApiServiceMobile.Models.V2.SigmaModels.Cloud;

namespace WebApiServiceMobile.Models.V2
{
    public class SigmaCloudParticao : SigmaCloudRequest
    {

        public SigmaCloudParticao(bool habilitado, string descricao, int id, string particao)
        {
            this.habilitado = habilitado;
            this.descricao = descricao;
            this.id = id;
            this.particao = particao;
        }
        public bool habilitado;
        public string descricao;
        public int id;
        public string particao;
        /// <summary>
        /// centralId becomes the account segment of the path, and empresaSigma is passed to
        /// GETRequest together with an empty second argument. The body is parsed before the status
        /// check, which lets the error branch read its message field. On success the body is
        /// iterated item by item.
        /// </summary>
        public static List<SigmaCloudParticao> GetParticoes(int centralId, int empresaSigma)
        {
            try
            {
                List<SigmaCloudParticao> particoes = new List<SigmaCloudParticao>();

                var _getResult = SigmaCloudRequest.GETRequest($"v1/accounts/{centralId}/partitions", "", empresaSigma);

                dynamic respostaJsonParticoes = JsonConvert.DeserializeObject<object>(_getResult.Content);

                if (_getResult.StatusCode != HttpStatusCode.OK) { throw new Exception("Não foi possível Obter as partições da central.", new Exception(Convert.ToString(respostaJsonParticoes.message))); }

                foreach (var item in respostaJsonParticoes)
                {
                    // The API's number field is kept as a string in particao, while id is
                    // converted to int. A value that fails to convert throws, and the catch below
                    // rewraps it.
                    particoes.Add(new SigmaCloudParticao(
                        habilitado: Convert.ToBoolean(item.enabled),
                        descricao: Convert.ToString(item.description),
                        id: Convert.ToInt32(item.id),
                        particao: Convert.ToString(item.number)));
                }

                return particoes;
            }
            catch (Exception ex)
            {
                // This rewraps every failure with its message, keeping the original exception
                // (and the service's message it holds) as the inner exception.
                throw new Exception(ex.Message, ex);
            }

        }

    }
}
