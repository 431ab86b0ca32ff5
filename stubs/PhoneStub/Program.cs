// Stand-in for the smartphone app that receives the files (a device's program, not on this machine).
// Usage: PhoneStub.exe <folder> <capacity in bytes> [app version]
// Listens on http://127.0.0.1:8080/ and keeps the received files in <folder>:
//   GET /info?name=<file name>  200 {"version","freeSize","count","exists"} counted from the folder
//   PUT /files/<file name>      200 when stored, 500 when the write fails
// Any request is answered 409 while an upload is being received.

using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;

namespace PhoneStub
{
	static class Program
	{
		static string folder;
		static long capacity;
		static string version = "1.0";
		static int receiving;

		static void Main(string[] args)
		{
			folder = args[0];
			capacity = long.Parse(args[1]);
			if (args.Length > 2) version = args[2];
			HttpListener listener = new HttpListener();
			listener.Prefixes.Add("http://127.0.0.1:8080/");
			listener.Start();
			Console.WriteLine("PhoneStub - listening on http://127.0.0.1:8080/, folder {0}", folder);
			while (true){
				HttpListenerContext context = listener.GetContext();
				new Thread(() => Handle(context)).Start();
			}
		}

		static void Handle(HttpListenerContext context)
		{
			HttpListenerRequest request = context.Request;
			HttpListenerResponse response = context.Response;
			Console.WriteLine("PhoneStub - {0} {1}", request.HttpMethod, request.Url.AbsolutePath);
			bool put = request.HttpMethod == "PUT";
			if (put ? Interlocked.CompareExchange(ref receiving, 1, 0) != 0 : receiving != 0){
				response.StatusCode = 409;
			}else if (put){
				string path = Path.Combine(folder, Uri.UnescapeDataString(request.Url.AbsolutePath.Substring("/files/".Length)));
				try{
					using (FileStream file = File.Create(path)){
						request.InputStream.CopyTo(file);
					}
				}catch (Exception e){
					Console.WriteLine("PhoneStub - write failed: {0}", e.Message);
					request.InputStream.CopyTo(Stream.Null);
					response.StatusCode = 500;
				}
				receiving = 0;
			}else{
				FileInfo[] files = new DirectoryInfo(folder).GetFiles();
				string name = request.QueryString["name"];
				string json = string.Format("{{\"version\":\"{0}\",\"freeSize\":{1},\"count\":{2},\"exists\":{3}}}",
					version, capacity - files.Sum(f => f.Length), files.Length, File.Exists(Path.Combine(folder, name)) ? "true" : "false");
				byte[] body = Encoding.UTF8.GetBytes(json);
				response.ContentType = "application/json";
				response.OutputStream.Write(body, 0, body.Length);
			}
			response.Close();
		}
	}
}
