// Does the COM client's part: there is no COM here, so KNmRetaf is created with new, as the COM
// runtime would create it for the client.
// Start: dotnet run --project examples/Client -- <host> <port> <user> <password>
using System;
using KNmRetafBD;

using (var server = new KNmRetaf())
{
    server.Set_Appserver(args[0], args[1]);
    if (server.ProgramLogin(new object[] { args[2], args[3] }, out _, out var error) != 0 || error != "")
    {
        Console.WriteLine(error);
        return 1;
    }
    Console.WriteLine($"Server date: {server.BuscarFechaServidor()}");
    Console.WriteLine($"Providers: {server.AS_GetProviderNames()}");
}
return 0;
