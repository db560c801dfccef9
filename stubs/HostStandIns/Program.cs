// Starts one stand-in server on 127.0.0.1: HostStandIns <name> <port> [--<name>:<setting>=<value> ...]
// e.g. HostStandIns ksc 13299 --ksc:user=admin --ksc:password=secret
using HostStandIns;

if (args.Length < 2)
{
    Console.Error.WriteLine($"usage: HostStandIns <{string.Join("|", StandInHost.Names)}> <port> [--<name>:<setting>=<value> ...]");
    return 2;
}

using var app = StandInHost.Start(args[0], int.Parse(args[1]), args[2..]);
Console.WriteLine($"{args[0]} stand-in listens on {StandInHost.Address(app)}");
app.WaitForShutdown();
return 0;
