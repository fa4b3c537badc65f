/*
 * Command-line tool that starts or stops one Windows service and switches a second, master service
 * between automatic and disabled start. Main handles the arguments in order, passes each
 * recognized flag to ServiceStarter and combines the results into the exit code. Any exception,
 * including a wait that times out, becomes a false result.
 */
using QuickControlNativeLib;
using System;
using System.ServiceProcess;
using System.Timers;

namespace QuickControlAdminExecuter
{
    class Program
    {
        private enum SERVICE_STATUS
        {
            START,
            STOP,
            RESTART,
        }
        private const String SERVICE_NAME = "QuickControlService";
        private const String MASTER_SERVICE_NAME = "QuickControlMasterSvc";

        static int Main(string[] args)
        {
            // Stays true when no flag is recognized, so empty or unknown arguments exit with 0.
            Boolean bSucceeded = true;
            foreach (var value in args)
            {
                switch (value)
                {
                    case "-start":
                        // The &= operator still makes the call after an earlier failure, so every
                        // flag runs.
                        bSucceeded &= ServiceStarter(SERVICE_STATUS.START);
                        break;
                    case "-stop":
                        bSucceeded &= ServiceStarter(SERVICE_STATUS.STOP);
                        break;
                    default:
                        break;
                }
            }
            return bSucceeded ? 0 : 1;
        }

        private static Boolean ServiceStarter(SERVICE_STATUS status)
        {
            ServiceController serviceController = new ServiceController(SERVICE_NAME);
            ServiceController masterController = new ServiceController(MASTER_SERVICE_NAME);


            try
            {
                if (status == SERVICE_STATUS.START)
                {
                    // On start, the master service is set to automatic before the main service is
                    // started.
                    ServiceHelper.ChangeStartMode(masterController, ServiceStartMode.Automatic);


                    if (serviceController.Status != ServiceControllerStatus.Running)
                    {
                        serviceController.Start();

                        // WaitForStatus throws once the 15 seconds pass, and the catch below turns
                        // that into false.
                        serviceController.WaitForStatus(ServiceControllerStatus.Running, new TimeSpan(0, 0, 15));
                    }
                }
                else if (status == SERVICE_STATUS.STOP)
                {
                    if(serviceController.Status != ServiceControllerStatus.Stopped)
                    {
                        serviceController.Stop();

                        serviceController.WaitForStatus(ServiceControllerStatus.Stopped, new TimeSpan(0, 0, 15));
                    }

                    // Runs only after the stop is confirmed or the service was already stopped.
                    ServiceHelper.ChangeStartMode(masterController, ServiceStartMode.Disabled);
                }

                masterController.Dispose();
                serviceController.Dispose();
                return true;
            }
            catch (Exception)
            {
                masterController.Dispose();
                serviceController.Dispose();
                return false;
            }
        }
    }
}
