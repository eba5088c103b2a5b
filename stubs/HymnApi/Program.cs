namespace HymnApi
{
    public static class Program
    {
        // dotnet run --project stubs/HymnApi -- --urls http://127.0.0.1:5080
        public static void Main(string[] args)
        {
            string url = "http://127.0.0.1:5080";
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--urls" && i + 1 < args.Length) url = args[i + 1];
                else if (args[i].StartsWith("--urls=")) url = args[i].Substring(7);
            }
            var app = ApiServer.Start(url);
            Console.WriteLine("HymnApi stand-in listening on " + string.Join(", ", app.Urls));
            app.WaitForShutdown();
        }
    }
}
