/*
 * Produces a PDF Pix charge for one receivable installment. Each public GerarCobrancaPixPDF
 * overload finds the row, either by company, client, number and letter or by internal code, using
 * one shared SELECT. It checks the row with ValidarDadosCobranca and hands it to GerarCobrancaPix.
 * That method builds a QR code from PixUrl with the service logo centred on it, fills the
 * placeholders of the HTML layout resource, and converts the HTML to PDF. The database context
 * comes from the connection-string constructor and is released in Dispose.
 */
using Inside.Service.Cobranca.Dto;
using Inside.Service.Commons.Infra;
using iText.Html2pdf;
using QRCoder;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;

namespace Inside.Service.Cobranca
{
    public class CobrancaPix : ICobrancaPix
    {
        /// <summary>
        /// Only the connection-string constructor sets this; after the protected constructor it
        /// stays null, which Dispose allows for.
        /// </summary>
        private readonly IServiceContext serviceContext;

        protected CobrancaPix()
        {
        }

        public CobrancaPix(string connectionString)
        {
            this.serviceContext = new ServiceContext(connectionString);
        }

        private static Bitmap ObterImagemLogoService()
        {
            var dadosImagem = Properties.Resources.logo_service;

            using (var stream = new MemoryStream(dadosImagem))
            {
                stream.Position = 0;
                // Returns a copy, so the Bitmap does not depend on the stream disposed when the
                // using block ends.
                using (var imagem = new Bitmap(stream))
                {
                    return new Bitmap(imagem);
                }
            }
        }

        private static string ObterConsultaDuplicata(string where)
        {
            // Column aliases match the property names of CobrancaPixDto so the query result maps
            // onto it. With inner joins, a receivable lacking its company or client row returns
            // nothing and is reported as not found.
            return @"SELECT ContasReceber.CodInterno, 
       CAST(ContasReceber.Empresa AS DECIMAL) AS CodEmpresa,
       ContasReceber.Cliente AS CodCliente,
       ContasReceber.Número AS Numero, 
       ContasReceber.Letra, 
       ContasReceber.Saldo, 
       ContasReceber.Vencimento,
       ContasReceber.PixUrl,
       Clientes.Nome AS NomeCliente, 
       Empresas.RazãoSocial AS RazaoSocialEmpresa, 
       Empresas.CGC, 
       concat(Empresas.Endereço, ',', Empresas.Bairro, ' - ', Empresas.Município, '/', Empresas.Uf) as Endereco,
       Empresas.Telefone,
       Empresas.Email,
       Empresas.Logo
FROM ContasReceber
INNER JOIN Empresas ON Empresas.CodEmpresa = ContasReceber.Empresa
INNER JOIN Clientes ON Clientes.CodCliente = ContasReceber.Cliente
" + where;
        }

        private static string ObterConsultaDuplicataPorNumero()
        {
            // All four conditions must match; the parameter names here must equal the
            // anonymous-object property names in ObterDadosCobrancaPorNumero.
            return ObterConsultaDuplicata(@"WHERE CAST(ContasReceber.Empresa AS DECIMAL) = @CodEmpresa
  AND ContasReceber.Cliente = @CodCliente
  AND ContasReceber.Número = @NumeroDuplicata
  AND ContasReceber.Letra = @Letra");
        }

        private static string ObterConsultaDuplicataPorCodInteno()
        {
            return ObterConsultaDuplicata(@"WHERE ContasReceber.CodInterno = @CodInterno");
        }

        private static string ObterBase64ImagemQRCode(string chavePix)
        {
            var generator = new QRCodeGenerator();
            // Error-correction level Q lets a QR code be read with roughly a quarter of its
            // modules damaged, which leaves room for the logo drawn over the centre.
            var codigoQrCode = generator.CreateQrCode(chavePix, QRCodeGenerator.ECCLevel.Q, false);

            var qrCode = new QRCode(codigoQrCode);
            // Each QR module is drawn 20 pixels square.
            var imagemQRCode = qrCode.GetGraphic(20);
            var imagemLogo = ObterImagemLogoService();

            using (var g = Graphics.FromImage(imagemQRCode))
            {
                // The logo is drawn at its own size, without scaling. For an 820-pixel code and a
                // 200-pixel logo the corner is at (820-200)/2 = 310 on each axis.
                g.DrawImage(imagemLogo, new Point((imagemQRCode.Width - imagemLogo.Width) / 2, (imagemQRCode.Height - imagemLogo.Height) / 2));
            }

            using (var stream = new MemoryStream())
            {
                imagemQRCode.Save(stream, ImageFormat.Jpeg);
                stream.Position = 0;
                return Convert.ToBase64String(stream.GetBuffer());
            }
        }

        /// <summary>
        /// A plain white 200x200 JPEG fills the company-logo slot when the row has no logo, so the
        /// layout still gets an image.
        /// </summary>
        private static string ObterBase64ImagemEmBranco()
        {
            var image = new System.Drawing.Bitmap(200, 200);
            using (Graphics g = Graphics.FromImage(image))
                g.FillRectangle(System.Drawing.Brushes.White, new Rectangle(0, 0, 200, 200));
            using (var stream = new MemoryStream())
            {
                image.Save(stream, ImageFormat.Jpeg);
                stream.Position = 0;
                return Convert.ToBase64String(stream.GetBuffer());
            }
        }

        /// <summary>
        /// The HTML is written to memory and converted to PDF; FileMode.Create overwrites any
        /// existing file at the path.
        /// </summary>
        private static void SalvarArquivo(string caminhoArquivo, string conteudo)
        {
            using (var stream = new MemoryStream())
            using (var writer = new StreamWriter(stream))
            {
                writer.Write(conteudo);
                // Flush pushes the writer's buffered characters into the stream, and the position
                // reset makes the converter read from the start; without either the PDF would miss
                // content.
                writer.Flush();

                stream.Position = 0;

                using (var file = File.Open(caminhoArquivo, FileMode.Create))
                {
                    var converterProps = new ConverterProperties();

                    HtmlConverter.ConvertToPdf(stream, file, converterProps);
                }
            }
        }

        /// <summary>
        /// Checks run in order: no row, then a zero balance taken as already paid, then a blank
        /// PixUrl, which would leave nothing to encode. Each failure throws with a Portuguese
        /// message; otherwise the same object is returned.
        /// </summary>
        private static CobrancaPixDto ValidarDadosCobranca(CobrancaPixDto dadosCobranca)
        {
            if (dadosCobranca == null)
            {
                throw new Exception("Não foi possível localizar a duplicata.");
            }
            if (dadosCobranca.Saldo == 0)
            {
                throw new Exception("A duplicata já foi paga.");
            }
            if (string.IsNullOrWhiteSpace(dadosCobranca.PixUrl))
            {
                throw new Exception("A duplicata não possui dados de cobrança pelo PIX");
            }
            return dadosCobranca;
        }

        private CobrancaPixDto ObterDadosCobrancaPorNumero(string empresa, int cliente, string numeroDuplicata, string letra)
        {
            var parametros = new
            {
                CodEmpresa = empresa,
                CodCliente = cliente,
                NumeroDuplicata = numeroDuplicata,
                Letra = letra
            };

            var dadosCobranca = this.serviceContext.QueryFirstOrDefault<CobrancaPixDto>(ObterConsultaDuplicataPorNumero(), parametros);

            return ValidarDadosCobranca(dadosCobranca);
        }

        private CobrancaPixDto ObterDadosCobrancaPorCodInterno(int codInterno)
        {
            var parametros = new
            {
                CodInterno = codInterno
            };

            var dadosCobranca = this.serviceContext.QueryFirstOrDefault<CobrancaPixDto>(ObterConsultaDuplicataPorCodInteno(), parametros);

            return ValidarDadosCobranca(dadosCobranca);
        }

        private void GerarCobrancaPix(CobrancaPixDto dadosCobranca, string caminhoArquivoPdf)
        {
            var base64ImagemQRCode = ObterBase64ImagemQRCode(dadosCobranca.PixUrl);
            // A null or empty Logo gets the blank image instead of the stored one.
            var base64ImageLogoEmpresa = dadosCobranca.Logo == null || dadosCobranca.Logo.Length == 0 ? ObterBase64ImagemEmBranco() : Imagens.Imagem.ObterBase64(dadosCobranca.Logo);

            // String.Replace changes every occurrence of a placeholder, and a null field value
            // simply removes its placeholder.
            var layout = Properties.Resources.layout_pix
                .Replace("[Emp.Logo]", base64ImageLogoEmpresa)
                .Replace("[Emp.RazaoSocial]", dadosCobranca.RazaoSocialEmpresa)
                .Replace("[Emp.CGC]", dadosCobranca.CGC)
                .Replace("[Emp.Endereco]", dadosCobranca.Endereco)
                .Replace("[Emp.Telefone]", dadosCobranca.Telefone)
                .Replace("[Emp.Email]", dadosCobranca.Email)
                .Replace("[QRCode]", base64ImagemQRCode)
                .Replace("[Cli.Nome]", dadosCobranca.NomeCliente)
                .Replace("[Dup.Valor]", dadosCobranca.Saldo.ToString("C", CultureInfo.CreateSpecificCulture("pt-BR")))
                .Replace("[Dup.Vencimento]", dadosCobranca.Vencimento.ToString("dd/MM/yyyy"))
                .Replace("[Dup.Observacoes]", "<b>REFERENTE DUPLICATA:</b> " + dadosCobranca.Numero.PadLeft(6, '0') + " - " + dadosCobranca.Letra);

            SalvarArquivo(caminhoArquivoPdf, layout);
        }

        #region :: Implementacao 'ICobrancaPix' ::

        public void GerarCobrancaPixPDF(string empresa, int cliente, string numeroDuplicata, string letra, string caminhoArquivoPdf)
        {
            var dadosCobranca = this.ObterDadosCobrancaPorNumero(empresa, cliente, numeroDuplicata, letra);

            this.GerarCobrancaPix(dadosCobranca, caminhoArquivoPdf);
        }

        public void GerarCobrancaPixPDF(int codInterno, string caminhoArquivoPdf)
        {
            var dadosCobranca = this.ObterDadosCobrancaPorCodInterno(codInterno);

            this.GerarCobrancaPix(dadosCobranca, caminhoArquivoPdf);
        }

        /// <summary>
        /// The finalizer is suppressed after the context is disposed, since nothing else is left to
        /// release.
        /// </summary>
        public void Dispose()
        {
            this.serviceContext?.Dispose();
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
