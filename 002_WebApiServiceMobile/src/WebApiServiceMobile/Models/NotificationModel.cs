/*
 * Holds the OS, technician, unit, order number and client read for the technician-on-the-way
 * notification.
 */
using System;

namespace WebApiServiceMobile.Models
{
    public class NotificationModel
    {
        public int PlanilhaOs { get; set; }
        public string NomeTecnico { get; set; } = String.Empty;
        public string Unidade { get; set; } = String.Empty;
        public int Ordem { get; set; }
        public int CodCliente { get; set; }
    }
}
