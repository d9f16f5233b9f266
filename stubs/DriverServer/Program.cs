// Stand-in for the driver download site (www.driver-downloads.example) that DriversInstaller talks to.
// Serves on 127.0.0.1:PORT the packages of FOLDER, one subfolder a platform:
//   driver_install_manual.php?platfrom=P  the names of the files in FOLDER/P, one a line
//   get_driver.php?file=NAME              that file (from any platform's subfolder), 404 when absent
// Usage: DriverServer PORT FOLDER
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

int port = int.Parse(args[0]);
string folder = Path.GetFullPath(args[1]);
var listener = new HttpListener();
listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", port));
listener.Start();
Console.WriteLine("Listening on http://127.0.0.1:{0}/", port);

while (true)
{
    HttpListenerContext context = listener.GetContext();
    HttpListenerResponse response = context.Response;
    string path = context.Request.Url.AbsolutePath.TrimStart('/');
    if (path == "driver_install_manual.php")
    {
        string platformFolder = Path.Combine(folder, context.Request.QueryString["platfrom"] ?? string.Empty);
        string[] names = Directory.Exists(platformFolder)
            ? Directory.GetFiles(platformFolder).Select(Path.GetFileName).OrderBy(name => name, StringComparer.Ordinal).ToArray()
            : new string[0];
        byte[] body = Encoding.UTF8.GetBytes(string.Join("\n", names));
        response.ContentLength64 = body.Length;
        response.OutputStream.Write(body, 0, body.Length);
    }
    else if (path == "get_driver.php")
    {
        string name = Path.GetFileName(context.Request.QueryString["file"] ?? string.Empty);
        string file = Directory.GetDirectories(folder).Select(dir => Path.Combine(dir, name)).FirstOrDefault(File.Exists);
        FileStream stream = null;
        try
        {
            if (name.Length > 0 && file != null)
                stream = File.OpenRead(file);
        }
        catch (IOException)
        {
            // a listed file that cannot be opened, such as a dangling link, is absent too
        }
        if (stream == null)
        {
            response.StatusCode = 404;
        }
        else
        {
            using (stream)
            {
                response.ContentLength64 = stream.Length;
                stream.CopyTo(response.OutputStream);
            }
        }
    }
    else
    {
        response.StatusCode = 404;
    }
    response.Close();
}
