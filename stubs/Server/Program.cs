// Stand-in for the real application server, which is not rebuilt here: it hosts the project's own
// contract (src/ServiceReference) over net.tcp and computes every answer from the requests and one
// in-memory SQLite database.
using System;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Threading;
using KactusDiscovery;
using KAcNivelBD.ServiceReference;

namespace KAcNivelServer
{
    public static class Program
    {
        /// <summary>
        /// Adds the login user:password and opens the service at net.tcp://hostPort/KAcNivelWCF.
        /// </summary>
        public static ServiceHost Start(string hostPort, string user, string password)
        {
            KAcNivelWCFService.AddUser(user, password);
            ServiceHost host = new ServiceHost(typeof(KAcNivelWCFService));
            ServiceEndpoint endpoint = host.AddServiceEndpoint(typeof(IKAcNivelWCF), new NetTcpBinding(SecurityMode.None), "net.tcp://" + hostPort + "/KAcNivelWCF");
            KnownTypesSerializerBehavior.Apply(endpoint);
            host.Description.Behaviors.Find<ServiceDebugBehavior>().IncludeExceptionDetailInFaults = true;
            host.Open();
            return host;
        }

        public static void Main(string[] args)
        {
            string hostPort = args.Length > 0 ? args[0] : "127.0.0.1:8523";
            string[] login = (args.Length > 1 ? args[1] : "admin:admin").Split(new[] { ':' }, 2);
            Start(hostPort, login[0], login[1]);
            Console.WriteLine("Listening on net.tcp://{0}/KAcNivelWCF, login {1}", hostPort, login[0]);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
