// Example of a .NET caller of WDtoNET (004_WL): WDtoNET.Example.exe <text> <password>
using System;
using WL;

class Program
{
    static int Main(string[] args)
    {
        if (args.Length < 2)
        {
            Console.Error.WriteLine("usage: WDtoNET.Example.exe <text> <password>");
            // Returns 1 when the text or the password is missing; arguments after the second are
            // ignored.
            return 1;
        }
        // Glo takes the password as static state before WDesencriptar runs, while Decript below
        // takes it as an instance property; each path prints the same input.
        Glo.password = args[1];
        Console.WriteLine("Glo.password: " + Glo.password);
        Console.WriteLine("Glo.WDesencriptar: " + Glo.WDesencriptar(args[0]));

        Decript decript = new Decript();
        decript.Password = args[1];
        Console.WriteLine("Decript.Password: " + decript.Password);
        Console.WriteLine("Decript.Desencriptar: " + decript.Desencriptar(args[0]));
        return 0;
    }
}
