using System.Runtime.CompilerServices;

// The Braspag client is internal to this assembly; its example calls it the way code inside it does.
[assembly: InternalsVisibleTo("ServicePagamento.Example")]
