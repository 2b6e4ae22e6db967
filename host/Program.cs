// Host: the start program. Builds the login scene, then reads one command a line from standard
// input and prints what each did, until `quit` or the end of the input.
using System;

namespace Host
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			var session = new HostSession(args.Length > 0 ? args[0] : null);
			Console.Write(session.StartOutput);
			Console.Out.Flush();
			string line;
			while ((line = Console.ReadLine()) != null)
			{
				Console.Write(session.Run(line));
				Console.Out.Flush();
				if (session.Quit)
					break;
			}
			return 0;
		}
	}
}
