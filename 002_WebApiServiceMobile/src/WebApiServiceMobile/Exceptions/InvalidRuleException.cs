/*
 * Subtype of UnauthorizedException; the message is required, with no default.
 */
namespace WebApiServiceMobile.Exceptions
{
  public class InvalidRuleException: UnauthorizedException
  {
    public InvalidRuleException(string msg) : base(msg) { }
  }
}
