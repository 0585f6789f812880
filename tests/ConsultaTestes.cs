/*
 * Checks the three consultation methods of plugin_digifred_rtc against answers read from files
 * that each test writes under controle/ in the current directory. A file is named from the
 * provider CNPJ and a lookup key: the protocol, the RPS number and series, or the NFS-e number. It
 * holds, one per line, the RPS number and series joined by a pipe, the key, the issue date and,
 * optionally, the NFS-e number. Each test writes its file first, then calls the plugin with an
 * empty address and parses the ABRASF answer returned through the ref argument.
 */
using System.IO;
using System.Linq;
using System.Xml.Linq;
using nfsetipos;
using Xunit;

namespace testes
{
    /// <summary>The consultations, answered from the control files in controle/.</summary>
    public class ConsultaTestes : PastaDeTrabalho
    {
        private const string CNPJ = "12345678000199";
        /// <summary>
        /// Fifty digits in segments of 7, 1, 1, 14, 13, 4, 9 and 1, the layout that
        /// ServicoDigifred.GerarNfse builds; its 13-digit segment, 0000000001234, holds the number
        /// that the lot test expects when a file has no fourth line.
        /// </summary>
        private const string CHAVE = "4314902" + "1" + "2" + CNPJ + "0000000001234" + "2601" + "123456789" + "1";
        private static readonly XNamespace ABRASF = "http://www.abrasf.org.br/nfse.xsd";
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own plugin object.
        /// </summary>
        private readonly nfsecomum.IPluginSolucao plugin = new plugins.plugin_digifred_rtc();

        /// <summary>
        /// Paths are relative to the current directory; CreateDirectory does nothing when the
        /// folder already exists.
        /// </summary>
        private static void Controle(string nome, string conteudo)
        {
            Directory.CreateDirectory("controle");
            File.WriteAllText(Path.Combine("controle", nome), conteudo);
        }

        private static tcIdentificacaoPessoaEmpresa Prestador()
        {
            return new tcIdentificacaoPessoaEmpresa { CpfCnpj = new tcCpfCnpj { Item = CNPJ, ItemElementName = ItemChoiceType.Cnpj } };
        }

        private XElement ConsultarLoteRps(string protocolo)
        {
            string resposta = null;
            // The ref argument starts null and receives the answer XML as a string.
            plugin.BeltaroConsultarLoteRps(new BeltaroConsultarLoteRpsEnvio { ConsultarLoteRpsEnvio = new ConsultarLoteRpsEnvio { Prestador = Prestador(), Protocolo = protocolo } }, "", null, ref resposta);
            return XElement.Parse(resposta);
        }

        private XElement ConsultarNfse(string numeroFinal)
        {
            string resposta = null;
            plugin.BeltaroConsultarNfse(new BeltaroConsultarNfseEnvio { ConsultarNfseFaixaEnvio = new ConsultarNfseFaixaEnvio
            {
                Prestador = Prestador(), Faixa = new ConsultarNfseFaixaEnvioFaixa { NumeroNfseFinal = numeroFinal },
            } }, "", null, ref resposta);
            return XElement.Parse(resposta);
        }

        private static string Valor(XElement raiz, string nome)
        {
            // Takes the first descendant of that name anywhere in the answer, or null when there
            // is none; for Numero this is the NFS-e number, which comes before the RPS number.
            return raiz.Descendants(ABRASF + nome).FirstOrDefault()?.Value;
        }

        /// <summary>
        /// With a fourth line, the answer's Numero is that line, 77; when the file ends after the
        /// date, Numero is expected as 1234, the number segment of CHAVE without its leading zeros.
        /// </summary>
        [Theory]
        [InlineData("\n77\n", "77")]
        [InlineData("\n", "1234")]
        public void ConsultarLoteRpsLeArquivoDeControle(string fim, string numero)
        {
            // The file name joins the CNPJ and the protocol, 12345678000199.900; the first line
            // gives RPS number 15 and series A1.
            Controle(CNPJ + ".900", "15|A1\n" + CHAVE + "\n2026-03-10" + fim);

            XElement resposta = ConsultarLoteRps("900");

            Assert.Equal("4", resposta.Element(ABRASF + "Situacao").Value);
            Assert.Equal(numero, Valor(resposta, "Numero"));
            Assert.Equal(CHAVE, Valor(resposta, "CodigoVerificacao"));
            Assert.Equal("2026-03-10", Valor(resposta, "DataEmissao"));
            Assert.Equal("A1", Valor(resposta, "Serie"));
        }

        [Fact]
        public void ConsultarLoteRpsSemArquivoOuForaDaPastaNaoEncontra()
        {
            // The file exists, but only through a path that leaves controle/.
            Directory.CreateDirectory(Path.Combine("controle", CNPJ + ".1"));
            // Creating the folder 12345678000199.1 lets the .. steps of the second protocol
            // resolve to fora in the current directory, so only the rule against leaving controle/
            // can turn that protocol away.
            File.WriteAllText("fora", "15|A1\n" + CHAVE + "\n2026-03-10\n");

            // Protocol 901 has no file at all; both protocols must give the same not-found E99.
            foreach (string protocolo in new[] { "901", "1/../../fora" })
            {
                XElement resposta = ConsultarLoteRps(protocolo);
                Assert.Equal("3", resposta.Element(ABRASF + "Situacao").Value);
                Assert.Equal("E99", resposta.Descendants(ABRASF + "Codigo").Single().Value);
                Assert.Contains("não encontrado", resposta.Descendants(ABRASF + "Mensagem").Single().Value);
            }
        }

        [Fact]
        public void ConsultarLoteRpsComPrimeiraLinhaSemSeparadorDaE99()
        {
            // A first line without the pipe still gives E99, but with a message other than
            // not-found, so a malformed file is told apart from an absent one.
            Controle(CNPJ + ".902", "15\n" + CHAVE + "\n2026-03-10\n");

            XElement resposta = ConsultarLoteRps("902");

            Assert.Equal("3", resposta.Element(ABRASF + "Situacao").Value);
            Assert.Equal("E99", resposta.Descendants(ABRASF + "Codigo").Single().Value);
            Assert.DoesNotContain("não encontrado", resposta.Descendants(ABRASF + "Mensagem").Single().Value);
        }

        [Fact]
        public void ConsultarNfseRpsLeArquivoDeControle()
        {
            // The file is named by CNPJ, RPS number and series; its fourth line, 55, is the NFS-e
            // number expected back.
            Controle(CNPJ + ".15.A1", "15|A1\n" + CHAVE + "\n2026-03-10\n55\n");
            string resposta = null;

            // Number and series carry trailing spaces, yet the lookup must still find
            // 12345678000199.15.A1, so they have to be trimmed first.
            plugin.BeltaroConsultarNfseRps(new BeltaroConsultarNfseRpsEnvio { ConsultarNfseRpsEnvio = new ConsultarNfseRpsEnvio
            {
                Prestador = Prestador(), IdentificacaoRps = new tcIdentificacaoRps { Numero = "15  ", Serie = "A1 ", Tipo = 1 },
            } }, "", null, ref resposta);

            XElement raiz = XElement.Parse(resposta);
            Assert.Equal("55", Valor(raiz, "Numero"));
            Assert.Equal(CHAVE, Valor(raiz, "CodigoVerificacao"));
            Assert.Equal("A1", Valor(raiz, "Serie"));
        }

        [Fact]
        public void ConsultarNfseReduzNumeroLongo()
        {
            Controle(CNPJ + ".123", "15|A1\n" + CHAVE + "\n2026-03-10\n");

            // The 15-digit number is expected to reach the file for 123, while 124 finds none and
            // names 12345678000199.124 in its message.
            XElement achada = ConsultarNfse("202600000000123");
            XElement faltando = ConsultarNfse("124");

            Assert.Equal("123", Valor(achada, "Numero"));
            Assert.Equal(CHAVE, Valor(achada, "CodigoVerificacao"));
            // The second Numero in the answer is the RPS number from the file's first line.
            Assert.Equal("15", achada.Descendants(ABRASF + "Numero").ElementAt(1).Value);
            Assert.Null(Valor(faltando, "Numero"));
            Assert.Contains(CNPJ + ".124", faltando.Descendants(ABRASF + "Mensagem").Single().Value);
        }
    }
}
