namespace WebApiServiceMobile.Enums
{
    /// <summary>
    /// SMSControle.PrioridadeEnvio das mensagens de WhatsApp enviadas pelo MessageHub; as de
    /// atendimento (deslocamento, segunda via) usam 5.
    /// </summary>
    public enum PrioridadeEnvioWhatsApp
    {
        AceiteOrcamento = 1,
        AceiteContratoAditivoDistratoPosto = 2,
        Atendimentos = 5
    }
}
