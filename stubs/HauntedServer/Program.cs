// Stand-in for the admins' server that the Rain World plugin's HauntedClient connects to: it
// listens on loopback on the port given (default 7777), accepts game clients, and sends each line
// typed on its standard input to every client connected.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

int port = args.Length > 0 ? int.Parse(args[0]) : 7777;
TcpListener listener = new TcpListener(IPAddress.Loopback, port);
listener.Start();
Console.WriteLine($"Admins' server listening on {listener.LocalEndpoint}; type lines to send (join <admin> Mario|Ratrat, input <admin> <bits>, leave <admin>)");
List<TcpClient> clients = new List<TcpClient>();
_ = Task.Run(async () =>
{
    while (true)
    {
        TcpClient client = await listener.AcceptTcpClientAsync();
        lock (clients)
        {
            clients.Add(client);
        }
        Console.WriteLine("Game connected from " + client.Client.RemoteEndPoint);
    }
});

string line;
while ((line = Console.ReadLine()) != null)
{
    byte[] data = Encoding.UTF8.GetBytes(line + "\n");
    lock (clients)
    {
        foreach (TcpClient client in clients.ToArray())
        {
            try
            {
                client.GetStream().Write(data, 0, data.Length);
            }
            catch (Exception e) when (e is System.IO.IOException || e is SocketException || e is InvalidOperationException)
            {
                clients.Remove(client);
                Console.WriteLine("Game gone");
            }
        }
        Console.WriteLine($"Sent to {clients.Count} game(s)");
    }
}
listener.Stop();
