/*
 * Snapshot of one person: identity, status, last notification, position, timestamps and battery
 * text. A real position of 0,0 looks the same as an unset one, since zero is the default for both
 * coordinates.
 */
namespace WebApiServiceMobile.Models.V2
{
    public struct Pessoa
    {
        public int codigo;

        public int ultNotificaOS;

        public string nome;

        public string tipo;

        public string status;

        public string ultNotificaTipo;

        public double latitude;

        public double longitude;

        public System.DateTime ultimoEvento;

        public System.DateTime ultNotificaDt;

        public int gerente;

        public string informacaoBateria;

        public string statusOs;
        
        public string descricaoAgendamento;

    }
}
