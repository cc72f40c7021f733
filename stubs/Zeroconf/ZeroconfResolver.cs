// Stand-in for the Zeroconf package's ZeroconfResolver: a real mDNS query, sent and answered on the loopback interface only.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Makaretu.Dns;

namespace Zeroconf
{
    /// <summary>
    /// Browses for mDNS services (RFC 6762/6763).
    /// </summary>
    public static class ZeroconfResolver
    {
        private static readonly IPEndPoint MulticastGroup = new IPEndPoint(IPAddress.Parse("224.0.0.251"), 5353);

        /// <summary>
        /// Asks for the PTR records of <paramref name="protocol"/> (e.g. "_vpmirror._tcp.local."), then for the
        /// SRV/TXT/A records the answers lack, and returns the hosts that answered within <paramref name="scanTime"/>.
        /// The query goes out from an ephemeral port, so responders answer it by unicast.
        /// </summary>
        public static async Task<IReadOnlyList<IZeroconfHost>> ResolveAsync(string protocol, TimeSpan scanTime = default, CancellationToken cancellationToken = default)
        {
            // The socket is bound to loopback and multicasts only there, so only responders on
            // this machine are found, whereas the Zeroconf package sends its queries over the
            // machine's network interfaces.
            using var udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
            udp.Client.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastInterface, IPAddress.Loopback.GetAddressBytes());
            udp.Client.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastLoopback, true);
            udp.Client.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastTimeToLive, 1);

            var asked = new HashSet<(DomainName, DnsType)>();
            async Task Ask(DomainName name, params DnsType[] types)
            {
                var query = new Message();
                foreach (var type in types.Where(t => asked.Add((name, t))))
                {
                    query.Questions.Add(new Question { Name = name, Type = type, Class = DnsClass.IN });
                }
                if (query.Questions.Count > 0)
                {
                    await udp.SendAsync(query.ToByteArray(), MulticastGroup, cancellationToken);
                }
            }

            var records = new List<ResourceRecord>();
            var instances = new Dictionary<DomainName, IPAddress>();    // instance -> address that answered
            using var scan = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
            scan.CancelAfter(scanTime > TimeSpan.Zero ? scanTime : TimeSpan.FromSeconds(2));
            try
            {
                // The PTR question is sent once per scan, whereas the Zeroconf package's
                // ResolveAsync also takes retry settings and repeats the query.
                await Ask(protocol, DnsType.PTR);
                while (true)
                {
                    var result = await udp.ReceiveAsync(scan.Token);
                    Message answer;
                    try
                    {
                        answer = (Message)new Message().Read(result.Buffer);
                    }
                    catch (Exception)
                    {
                        continue;
                    }
                    if (!answer.IsResponse)
                    {
                        continue;
                    }
                    records.AddRange(answer.Answers.Concat(answer.AdditionalRecords));
                    foreach (var ptr in answer.Answers.OfType<PTRRecord>().Where(p => p.Name == protocol))
                    {
                        instances[ptr.DomainName] = result.RemoteEndPoint.Address;
                    }
                    foreach (var instance in instances.Keys.Where(i => !records.OfType<SRVRecord>().Any(s => s.Name == i)).ToList())
                    {
                        await Ask(instance, DnsType.SRV, DnsType.TXT);
                    }
                    foreach (var srv in records.OfType<SRVRecord>().Where(s => !records.OfType<ARecord>().Any(a => a.Name == s.Target)).ToList())
                    {
                        await Ask(srv.Target, DnsType.A);
                    }
                }
            }
            catch (OperationCanceledException) when (!cancellationToken.IsCancellationRequested)
            {
            }

            return instances.Select(i =>
            {
                var srv = records.OfType<SRVRecord>().FirstOrDefault(s => s.Name == i.Key);
                var a = records.OfType<ARecord>().FirstOrDefault(r => srv != null && r.Name == srv.Target);
                return (IZeroconfHost)new ZeroconfHost(i.Key.Labels[0], (a?.Address ?? i.Value).ToString());
            }).Distinct().ToList();
        }
    }
}
