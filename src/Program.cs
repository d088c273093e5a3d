/*
 * Builds the web host with controllers, and serves the files of a profiles folder beside the
 * program's assembly under the /img request path.
 */
using System.IO;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.FileProviders;

namespace AldeTec
{
    public class Program
    {
        public static void Main(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            builder.Services.AddControllers();
            var app = builder.Build();

            var folderPath = Path.GetDirectoryName(typeof(Program).Assembly.Location) + "/profiles";
            // PhysicalFileProvider throws on a root folder that does not exist, so the folder is
            // created first.
            Directory.CreateDirectory(folderPath);
            app.UseStaticFiles(new StaticFileOptions { FileProvider = new PhysicalFileProvider(folderPath), RequestPath = "/img" });
            app.MapControllers();
            app.Run();
        }
    }
}
