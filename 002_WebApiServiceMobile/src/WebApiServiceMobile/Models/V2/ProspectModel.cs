/*
 * Exceptions raised when a new prospect repeats an existing prospect's name or address, each with
 * a fixed Portuguese message.
 */
using System;
using System.Data.SqlClient;
using System.Drawing.Drawing2D;
using System.Web.Http;
using WebApiServiceMobile.Handlers;

namespace WebApiServiceMobile.Models.V2
{
    /// <summary>
    /// Only a parameterless constructor exists, so no custom text or inner exception can be
    /// attached.
    /// </summary>
    public class NomePropectJaCadastradoExcpetion : Exception
    {
        public NomePropectJaCadastradoExcpetion() : base ("Já existe um prospect cadastrado com este nome.") {}
    }

    public class EnderecoProspectJaCadastradoExcpetion : Exception
    {
        public EnderecoProspectJaCadastradoExcpetion() : base("Já existe um prospect cadastrado para este endereço.") { }
    }


}
