using System;
using System.Net.Http;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http;

namespace WebApiServiceMobile.Providers
{
    /// <summary>
    /// Reads "Authorization: Bearer token" on each request: a token of POST /token that is valid
    /// (signature and expiry) becomes the request's principal (its name and roles), so the
    /// [Authorize] attributes decide as they are. Without a valid token the request stays anonymous
    /// and an [Authorize] action answers 401.
    /// </summary>
    public class AutenticacaoToken : DelegatingHandler
    {
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            var autorizacao = request.Headers.Authorization;
            if (autorizacao != null && string.Equals(autorizacao.Scheme, "Bearer", StringComparison.OrdinalIgnoreCase))
            {
                IPrincipal principal = TokenAcesso.Validar(autorizacao.Parameter);
                if (principal != null)
                {
                    request.GetRequestContext().Principal = principal;
                    Thread.CurrentPrincipal = principal;
                    if (HttpContext.Current != null) { HttpContext.Current.User = principal; }
                }
            }

            return base.SendAsync(request, cancellationToken);
        }
    }
}
