using System;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace OmapSign.Tests
{
    public abstract class ProgramRun : IDisposable
    {
        protected readonly string Folder = Directory.CreateTempSubdirectory("omapfileconvert").FullName;

        protected ProgramRun()
        {
            Directory.SetCurrentDirectory(AppContext.BaseDirectory);
        }

        protected string PathOf(string name)
        {
            return Path.Combine(Folder, name);
        }

        protected string Output { get; private set; }

        protected int Run(params string[] args)
        {
            TextWriter console = Console.Out;
            StringWriter writer = new StringWriter();
            Console.SetOut(writer);
            try
            {
                return program.Main(args);
            }
            finally
            {
                Console.SetOut(console);
                Output = writer.ToString();
            }
        }

        public void Dispose()
        {
            Directory.Delete(Folder, true);
        }
    }
}
