/*
 * Exception for a missing parameter, whose message is built by a static helper before the base
 * constructor runs.
 */
using System;

namespace WebApiServiceMobile.Exceptions
{
  public class ValidacaoParametroException : Exception
  {
    public ValidacaoParametroException(string parametro, bool personalizado = false) : base(Validate(parametro, personalizado)){}

    /// <summary>
    /// Static because it runs in the base-constructor call, before the instance exists; parametro
    /// "codUnidade" gives "O parâmetro 'codUnidade' deve ser informado".
    /// </summary>
    private static string Validate(string parametro, bool personalizado)
    {
      if (personalizado)
      {
        return parametro;
      }
      return $"O parâmetro '{parametro}' deve ser informado";
    }
  }
}
