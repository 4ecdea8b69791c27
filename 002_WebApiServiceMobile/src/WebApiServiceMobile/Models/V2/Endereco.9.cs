using DocumentFormat.OpenXml.Wordprocessing;
using BrariFen;
using RestSharp;
using System.Net.Http;
using System.Net.Http.Formatting;
using WebApiServiceMobile.Models.Propostas;

namespace WebApiServiceMobile.Models.V2
{
    public partial class Endereco
    {
        /// <summary>
        /// Maps geocoding address parts into a new Endereco, keyed only on each part's first type
        /// label; parts whose first label matches none of the cases are skipped.
        /// </summary>
        public void preencheEndereco(dynamic resp, out Endereco endereco)
        {
            // Always replaces the caller's record, so fields with no matching part stay unset.
            endereco = new Endereco();

            // address
            for (int i = 0; i < resp.Length; i++)
            {
                // número
                if (true == (resp[i].types[0] == "street_number"))
                {
                    endereco.numero = resp[i].long_name;
                    continue;
                }

                // rua
                if (true == (resp[i].types[0] == "route"))
                {
                    endereco.endereco = resp[i].long_name;
                    continue;
                }

                // bairro
                if (true == (resp[i].types[0] == "political"))
                {
                    // Any part whose first label is "political" lands here, and a later one
                    // overwrites an earlier one.
                    endereco.bairro = resp[i].long_name;
                    continue;
                }

                // cidade
                if (true == (resp[i].types[0] == "administrative_area_level_2"))
                {
                    endereco.cidade = resp[i].long_name;
                    continue;
                }

                // estado
                if (true == (resp[i].types[0] == "administrative_area_level_1"))
                {
                    endereco.estado = resp[i].long_name;
                    // The state's short name becomes the state code.
                    endereco.uf = resp[i].short_name;
                    continue;
                }

                // cep
                if (true == (resp[i].types[0] == "postal_code"))
                {
                    endereco.cep = resp[i].long_name;
                    continue;
                }
            }
        }
    }
}
