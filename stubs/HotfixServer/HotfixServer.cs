// Stand-in for the game's download server: serves a folder's update files over HTTP on 127.0.0.1.
// The client's download host is pointed here through the proxy setting.
using System;
using System.IO;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.FileProviders;
using Microsoft.Extensions.Logging;

public static class HotfixServer
{
    public static WebApplication Start(string folder, int port)
    {
        WebApplicationBuilder builder = WebApplication.CreateBuilder();
        builder.Logging.ClearProviders();
        builder.WebHost.UseUrls("http://127.0.0.1:" + port);
        WebApplication app = builder.Build();
        app.UseStaticFiles(new StaticFileOptions { FileProvider = new PhysicalFileProvider(Path.GetFullPath(folder)), ServeUnknownFileTypes = true });
        app.Start();
        return app;
    }

    // Arguments: the folder to serve, and the port.
    public static void Main(string[] args)
    {
        WebApplication app = Start(args[0], int.Parse(args[1]));
        Console.WriteLine("Serving " + args[0] + " on " + app.Urls.First());
        app.WaitForShutdown();
    }
}
