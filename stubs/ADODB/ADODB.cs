// Stand-in for the ADODB interop types (MDAC, adodb.dll) that 001_Inside names but does not embed:
// the Connection coclass interface and the _ADO base interface of Connection15.
// Plain interfaces: on Mono no COM object can be created, so nothing implements them here.
namespace ADODB
{
    public interface _ADO
    {
    }

    public interface Connection : _Connection
    {
    }
}
