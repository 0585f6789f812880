using System;
using System.IO;
using Xunit;

// The plug-in reads and writes controle/, lotes/, configurador/ and log/ under the current folder, so the tests run
// one at a time, each in a new folder of its own.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace testes
{
    public abstract class PastaDeTrabalho : IDisposable
    {
        private readonly string pastaAnterior = Environment.CurrentDirectory;
        protected readonly string pasta = Path.Combine(Path.GetTempPath(), "digifred_" + Guid.NewGuid().ToString("N"));

        protected PastaDeTrabalho()
        {
            Directory.CreateDirectory(pasta);
            Environment.CurrentDirectory = pasta;
        }

        public virtual void Dispose()
        {
            Environment.CurrentDirectory = pastaAnterior;
            Directory.Delete(pasta, true);
        }
    }
}
