/*
 * Runs the bot as a console program in an interactive session, waiting for ENTER before stopping
 * it, and otherwise as a Windows service.
 */
using System.ServiceProcess;

namespace Bot_Vucem_472
{
    internal static class Program
    {
        static void Main()
        {
            // Detecta si se ejecuta como consola
            if (System.Environment.UserInteractive)
            {
                var service = new Service1();
                service.StartDebug();
                System.Console.WriteLine("Presiona ENTER para salir...");
                System.Console.ReadLine();
                // This only signals cancellation, and Main returns without waiting for the worker
                // task.
                service.StopDebug();
            }
            else
            {
                // Ejecución como servicio normal
                ServiceBase.Run(new ServiceBase[] { new Service1() });
            }
        }
    }
}
