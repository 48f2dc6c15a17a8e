// The COM caller's part: dotnet run --project example -- HOST PORT USER PASSWORD [SQL]
using System;
using KNmCobonBD;

KNmCobon cobon = new KNmCobon();
// The host and port must be set before ProgramLogin, and the calls below rely on that login.
cobon.Set_Appserver(args[0], args[1]);

int login = cobon.ProgramLogin(new object[] { args[2], args[3] }, out _, out string error);
Console.WriteLine("ProgramLogin: " + login + " " + error);

if (login == 0)
{
    Console.WriteLine("BuscarFechaServidor: " + cobon.BuscarFechaServidor());
    Console.WriteLine("AS_GetProviderNames: " + cobon.AS_GetProviderNames());

    if (args.Length > 4)
    {
        // Zero means success. Rows then holds the column names as its first entry and one object[]
        // per row after that, so the loop prints a header line first.
        if (cobon.EjecutarSQL(new object[] { args[4] }, out object rows, out string sqlError) != 0)
            Console.WriteLine("EjecutarSQL: " + sqlError);
        else
            foreach (object[] row in (object[])rows)
                Console.WriteLine(string.Join(" | ", row));
    }
}
cobon.Dispose();
