/*
 * Resolves addresses for authorized GET requests from either a latitude and longitude pair or a
 * postal code, handing the lookup to the Endereco model. Both actions log their arguments first,
 * and they log any failure before rethrowing it.
 */
using System;
using System.Reflection;
using System.Web.Http;
using WebApiServiceMobile.Handlers;
using WebApiServiceMobile.Models.V2;

namespace WebApiServiceMobile.Controllers
{
    public class EnderecoController : ApiController
    {
        [Authorize]
        [HttpGet]
        public Endereco GetEndereco(string latitude, string longitude)
        {
            try
            {
                LogHandler.WriteAlertLog(
                    $"GetEndereco({latitude}, {longitude})",
                    "Endereco"
                );

                // This action always passes an empty string as the third argument.
                return new Endereco().BuscaEndereco(latitude, longitude, "");
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name,
                    ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);

                throw new Exception("EnderecoController: " + MethodBase.GetCurrentMethod().Name + " => " + ex.Message);
            }
        }

        [Authorize]
        [HttpGet]
        public Endereco GetEndereco(string cep, bool isCep)
        {
            try
            {
                LogHandler.WriteAlertLog(
                    $"GetEndereco({cep}, {isCep})",
                    "Endereco"
                );

                // isCep selects the lookup. True calls buscaEnderecoCEPViaCep. False calls
                // buscaEnderecoCEP with isCep false, then true, then a null last argument.
                if (isCep)
                {
                    return new Endereco().buscaEnderecoCEPViaCep(cep);
                }
                else
                {
                    return new Endereco().buscaEnderecoCEP(cep, isCep, true, null);
                }
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name,
                    ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                // The coordinate overload adds a controller and method prefix to the message, but
                // this one keeps only the original message.
                throw new Exception(ex.Message);
            }
        }
    }
}
