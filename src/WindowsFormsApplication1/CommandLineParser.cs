namespace WindowsFormsApplication1
{
    /// <summary>
    /// Keeps the program's command line arguments.
    /// </summary>
    public class CommandLineParser
    {
        public string[] Arguments;

        public CommandLineParser(string[] args)
        {
            Arguments = args;
        }
    }
}
