// Stand-in for the app's API server: starts ApiServer on loopback (dotnet run --project stubs/Server [-- PORT [MIN_VERSION]]).
using Server;

var port = args.Length > 0 ? int.Parse(args[0]) : 8080;
var minimum = args.Length > 1 ? args[1] : Environment.GetEnvironmentVariable("LIP_MIN_VERSION");
using var server = new ApiServer(port, int.Parse(minimum ?? "1"));
server.Start();
Console.WriteLine($"API server stand-in on {server.BaseUrl} (minimum version {minimum ?? "1"})");
await Task.Delay(Timeout.Infinite);
