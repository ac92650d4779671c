/*
 * Passes a single MainServ to ServiceBase.Run, which hosts it as a Windows service.
 */
using System.ServiceProcess;

namespace TelOrderAuto
{
    class Program
    {
        static void Main(string[] args)
        {
            ServiceBase[] ServicesToRun;

            ServicesToRun = new ServiceBase[] { new MainServ() };

            ServiceBase.Run(ServicesToRun);
        }
    }
}
