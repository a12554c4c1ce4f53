// Stand-in for the connection server: serves the add-in's gRPC service on a free loopback port, prints the
// port, answers the connection type named by its argument (Default when none) and a new ticket per request.
using System;
using System.Linq;
using System.Threading.Tasks;
using ESX3DExperience.grpc;
using Grpc.Core;
using static ESX3DExperience.grpc.GetCurrentConnectionTypeResponse.Types;

namespace ConnectionServer
{
    public class ConnectionService : ESX3DExperienceConnectionAddinService.ESX3DExperienceConnectionAddinServiceBase
    {
        private readonly ConnectionType connectionType;

        public ConnectionService(ConnectionType connectionType) => this.connectionType = connectionType;

        public override Task<GetCurrentConnectionTypeResponse> GetCurrentConnectionType(Empty request, ServerCallContext context)
        {
            return Task.FromResult(new GetCurrentConnectionTypeResponse { ConnectionType = connectionType });
        }

        public override Task<GetEcpServiceTicketResponse> GetEcpServiceTicket(GetEcpServiceTicketRequest request, ServerCallContext context)
        {
            return Task.FromResult(new GetEcpServiceTicketResponse { Data = Guid.NewGuid().ToString("N") });
        }
    }

    public static class Program
    {
        public static void Main(string[] args)
        {
            var connectionType = args.Length > 0 ? (ConnectionType)Enum.Parse(typeof(ConnectionType), args[0]) : ConnectionType.Default;
            var server = new Server
            {
                Services = { ESX3DExperienceConnectionAddinService.BindService(new ConnectionService(connectionType)) },
                Ports = { new ServerPort("127.0.0.1", 0, ServerCredentials.Insecure) },
            };
            server.Start();
            Console.WriteLine(server.Ports.First().BoundPort);
            Console.ReadLine();
            server.ShutdownAsync().Wait();
        }
    }
}
