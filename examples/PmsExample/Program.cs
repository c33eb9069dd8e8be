/*
 * Logs in through PmsComClient with the user and password from args[2] and args[3], prints the
 * server date and, given a fifth argument, runs it as SQL and prints each row's values joined by
 * commas.
 */
using System;
using PmsBridge;

// Does a COM client's part: PmsExample host:port service user password ["sql"]
class Program
{
    static void Main(string[] args)
    {
        var client = new PmsComClient();
        client.Set_Appserver(args[0], args[1]);
        object dataOut;
        string error;
        // ProgramLogin returns 1 on failure, with the reason in error.
        if (client.ProgramLogin(new object[] { args[2], args[3] }, out dataOut, out error) == 1)
        {
            Console.WriteLine("Login failed: " + error);
            return;
        }
        Console.WriteLine("Logged in as " + args[2]);
        Console.WriteLine("Server date: " + client.BuscarFechaServidor());
        if (args.Length > 4)
        {
            if (client.EjecutarSQL(new object[] { args[4] }, out dataOut, out error) == 1)
                Console.WriteLine("Error: " + error);
            else
                foreach (object[] row in (object[])dataOut)
                    Console.WriteLine(string.Join(", ", row));
        }
        client.Dispose();
    }
}
