// Stand-in for the control-box server, which commands hardware boxes and is not part of this project.
using System;
using System.Collections;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Runtime.Serialization.Formatters;
using System.Threading;

namespace RscServerStub
{
	public static class Program
	{
		public const string ServerName = "RscServer";

		/// <summary>
		/// Usage: RscServerStub.exe port [number of boxes, 2 if left out]. Prints the server's URL
		/// and runs until it is stopped.
		/// </summary>
		public static void Main (string[] args)
		{
			// Full, since clients pass their listeners by reference.
			BinaryServerFormatterSinkProvider formatter = new BinaryServerFormatterSinkProvider ();
			formatter.TypeFilterLevel = TypeFilterLevel.Full;
			Hashtable props = new Hashtable ();
			props ["port"] = int.Parse (args [0]);
			props ["bindTo"] = "127.0.0.1";
			TcpChannel channel = new TcpChannel (props, new BinaryClientFormatterSinkProvider (), formatter);
			ChannelServices.RegisterChannel (channel, false);

			StubServer server = new StubServer ();
			int numBoxes = args.Length > 1 ? int.Parse (args [1]) : 2;
			for (int i = 0; i < numBoxes; i++) {
				server.AddBox ();
			}
			RemotingServices.Marshal (server, ServerName);
			Console.WriteLine (channel.GetUrlsForUri (ServerName) [0]);
			Thread.Sleep (Timeout.Infinite);
		}
	}
}
