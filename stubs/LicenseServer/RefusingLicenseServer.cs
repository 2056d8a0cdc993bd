// Stand-in for the EvbeDex License API server, which can't be had here.
// It refuses every activation: each request is answered with Result false and ActivationResult NotFound.
// No key, signature or licence is ever granted.
using System;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace LicenseServer
{
	public static class RefusingLicenseServer
	{
		private const string Refusal = "{\"Result\":false,\"ActivationResult\":\"NotFound\"}";

		public static void Main(string[] args)
		{
			if (args.Length != 1)
			{
				Console.Error.WriteLine("Usage: LicenseServer http://127.0.0.1:PORT/");
				Environment.Exit(2);
			}
			Start(args[0]);
			Console.WriteLine("License server stand-in listening on " + args[0] + "; it refuses every activation.");
			Thread.Sleep(Timeout.Infinite);
		}

		/// <summary>
		/// Starts answering on the given loopback prefix until the listener is stopped
		/// </summary>
		public static HttpListener Start(string prefix)
		{
			HttpListener listener = new HttpListener();
			listener.Prefixes.Add(prefix);
			listener.Start();
			Task.Run(() =>
			{
				while (listener.IsListening)
				{
					HttpListenerContext context;
					try
					{
						context = listener.GetContext();
					}
					catch (HttpListenerException)
					{
						return;
					}
					catch (ObjectDisposedException)
					{
						return;
					}
					Console.WriteLine(context.Request.HttpMethod + " " + context.Request.Url.AbsolutePath + ": refused");
					byte[] body = Encoding.UTF8.GetBytes(Refusal);
					context.Response.ContentType = "application/json";
					context.Response.OutputStream.Write(body, 0, body.Length);
					context.Response.Close();
				}
			});
			return listener;
		}
	}
}
