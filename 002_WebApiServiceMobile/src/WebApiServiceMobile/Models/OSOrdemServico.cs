using System;
using System.Collections.Generic;

namespace WebApiServiceMobile.Models
{
    public class OSOrdemServico
    {
        public class DadosSyvania
        {
            public string syvaniaApi;
            public string syvaniaApiKey;
        }
    }
}
