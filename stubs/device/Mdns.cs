// Stand-in for the meeting-room device: its mDNS answer for _vpmirror._tcp.local., on the loopback interface only.
using System.Net;
using System.Net.Sockets;
using Makaretu.Dns;

namespace Device;

/// <summary>
/// Joins 224.0.0.251:5353 on 127.0.0.1 only and answers PTR/SRV/TXT/A questions about the
/// device. Queries from other than a loopback address are ignored; a query from a port other than
/// 5353 is answered unicast to its sender, else the answer is multicast on loopback.
/// </summary>
public static class Mdns
{
    static readonly IPAddress Group = IPAddress.Parse("224.0.0.251");

    public static void Start(string deviceName, int port)
    {
        var service = new DomainName("_vpmirror._tcp.local");
        var instance = new DomainName(deviceName, "_vpmirror", "_tcp", "local");
        var host = new DomainName(deviceName.Replace(' ', '-'), "local");

        var receiver = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
        var sender = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
        try
        {
            receiver.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            receiver.Bind(new IPEndPoint(Group, 5353));
            receiver.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.AddMembership, new MulticastOption(Group, IPAddress.Loopback));
            sender.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            sender.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastInterface, IPAddress.Loopback.GetAddressBytes());
            sender.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastLoopback, true);
            sender.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastTimeToLive, 1);
            sender.Bind(new IPEndPoint(IPAddress.Loopback, 5353));
        }
        catch (SocketException e)
        {
            Console.WriteLine($"mdns: off ({e.Message})");
            return;
        }

        Task.Run(async () =>
        {
            var buffer = new byte[9000];
            while (true)
            {
                try
                {
                    var r = await receiver.ReceiveFromAsync(buffer, new IPEndPoint(IPAddress.Any, 0));
                    var from = (IPEndPoint)r.RemoteEndPoint;
                    if (!IPAddress.IsLoopback(from.Address)) continue;
                    var query = new Message();
                    query.Read(buffer, 0, r.ReceivedBytes);
                    if (!query.IsQuery) continue;
                    var answer = new Message { QR = true, AA = true };
                    foreach (var q in query.Questions)
                    {
                        if (q.Name == service && q.Type is DnsType.PTR or DnsType.ANY)
                            answer.Answers.Add(new PTRRecord { Name = service, DomainName = instance });
                        if (q.Name == instance || q.Name == service)
                        {
                            (q.Name == instance ? answer.Answers : answer.AdditionalRecords).Add(new SRVRecord { Name = instance, Target = host, Port = (ushort)port });
                            answer.AdditionalRecords.Add(new TXTRecord { Name = instance, Strings = { $"name={deviceName}" } });
                        }
                        if (q.Name == host || q.Name == instance || q.Name == service)
                            (q.Name == host ? answer.Answers : answer.AdditionalRecords).Add(new ARecord { Name = host, Address = IPAddress.Loopback });
                    }
                    if (answer.Answers.Count == 0) continue;
                    var unicast = from.Port != 5353;
                    if (unicast)
                    {
                        answer.Id = query.Id;
                        answer.Questions.AddRange(query.Questions);
                    }
                    await sender.SendToAsync(answer.ToByteArray(), unicast ? from : new IPEndPoint(Group, 5353));
                    Console.WriteLine($"mdns: answered {from} ({(unicast ? "unicast" : "multicast")}) with {instance}");
                }
                catch (Exception e)
                {
                    Console.WriteLine($"mdns: {e.Message}");
                }
            }
        });
        Console.WriteLine($"mdns: answering for {instance} on 127.0.0.1");
    }
}
