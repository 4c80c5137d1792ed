// Stand-in settings: the ports (always on 127.0.0.1), the SOAP credentials the web-service stand-in
// accepts, and how many documents one reply holds. Given on the command line as --name value.
using System;

namespace Evroria.IxraRix.Stubs
{
    public sealed class StubSettings
    {
        public int Port = 8085;
        public int SmtpPort = 2525;
        public string Username = "demo";
        public string Password = "demo";
        public int MaxDocumentsPerReply = 2;

        public static StubSettings FromArgs(string[] args)
        {
            StubSettings settings = new StubSettings();
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                string value = args[i + 1];
                switch (args[i])
                {
                    case "--port": settings.Port = int.Parse(value); break;
                    case "--smtp-port": settings.SmtpPort = int.Parse(value); break;
                    case "--username": settings.Username = value; break;
                    case "--password": settings.Password = value; break;
                    case "--max-docs": settings.MaxDocumentsPerReply = int.Parse(value); break;
                    default: throw new ArgumentException("Unknown setting " + args[i]);
                }
            }
            return settings;
        }
    }
}
