/*
 * Parameter object for the OSs insert. Dapper binds each property by name to the matching @
 * parameter in the INSERT, so renaming a property breaks the statement unless the SQL changes too.
 * Getec and Tecnico are sent as NULL when absent.
 */
namespace WebApiServiceMobile.Controllers.CriarOsIntegracao.Dtos
{
    using System;

    public class InserirOrdemServicoDto
    {
        public long Empresa { get; set; }
        public long Ordem { get; set; }
        public DateTime DataAbertura { get; set; }
        public long Cliente { get; set; }
        public char Status { get; set; }
        public char Tipo { get; set; }
        public char Prioridade { get; set; }
        public long Planilha { get; set; }
        public string Observacoes { get; set; }
        public string Usuario { get; set; }
        public long? Getec { get; set; }
        public long? Tecnico { get; set; }
        public DateTime DataEntrega { get; set; }
        public string EventosOs { get; set; }
    }
}
