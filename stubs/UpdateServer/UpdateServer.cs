// Stand-in for the game's update server (the address service and the CDN), not the real one: serves a
// folder's files over HTTP on 127.0.0.1, taking the URL path of each request sent to it as a proxy, so that
// http://api.example/android/cdn is the file android/cdn; 404 for a missing file.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

public class UpdateServer
{
	private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);

	public string folder;

	public readonly int port;

	public UpdateServer(string folder)
	{
		this.folder = folder;
		listener.Start();
		port = ((IPEndPoint)listener.LocalEndpoint).Port;
		Task.Run(Accept);
	}

	private async Task Accept()
	{
		while (true)
		{
			TcpClient client = await listener.AcceptTcpClientAsync();
			_ = Task.Run(() => Serve(client));
		}
	}

	//one request a connection: "GET http://host/path HTTP/1.1" (or "GET /path") and its headers
	private void Serve(TcpClient client)
	{
		using (client)
		using (NetworkStream stream = client.GetStream())
		{
			StreamReader reader = new StreamReader(stream);
			string target = reader.ReadLine().Split(' ')[1];
			while (string.IsNullOrEmpty(reader.ReadLine()) == false)
			{
			}
			string path = Path.Combine(folder, new Uri(new Uri("http://127.0.0.1/"), target).AbsolutePath.TrimStart('/'));
			bool found = File.Exists(path);
			byte[] body = found ? File.ReadAllBytes(path) : new byte[0];
			string status = found ? "200 OK" : "404 Not Found";
			stream.Write(Encoding.ASCII.GetBytes("HTTP/1.1 " + status + "\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n"));
			stream.Write(body);
		}
	}
}
