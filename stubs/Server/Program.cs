// Stand-in for the SMS gateway of the Qualarix Conversation Client (not available): entry point.
namespace Server
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            Gateway.Build(args).Run();
        }
    }
}
