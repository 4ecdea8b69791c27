/*
 * Exception with no arguments; its message is always the AceiteDigital.MSG_CONTRATO_EXISTENTE
 * constant.
 */
using System;
using WebApiServiceMobile.Models;

namespace WebApiServiceMobile.Exceptions
{
  public class AceiteDigitalContratoExistenteException : Exception
  {
    public AceiteDigitalContratoExistenteException() : base(AceiteDigital.MSG_CONTRATO_EXISTENTE){}
  }
}
