/*
 * Tests for the Digifred plug-in that call it through its interface, build requests in memory and
 * check the XML it produces or returns, plus three static text helpers. Each test runs in a new
 * temporary folder set up by the base class, so files the plug-in writes do not carry over between
 * tests.
 */
using System.IO;
using System.Xml.Linq;
using System.Xml.Serialization;
using TCEvento = nfse_nacional_eventos_v1_02.TCEvento;
using nfsetipos;
using Xunit;

namespace testes
{
    public class PluginTestes : PastaDeTrabalho
    {
        private static readonly XNamespace NFSE = "http://www.sped.fazenda.gov.br/nfse";
        /// <summary>
        /// xUnit makes a new class instance for each test, so each test gets its own plug-in
        /// object.
        /// </summary>
        private readonly nfsecomum.IPluginSolucao plugin = new plugins.plugin_digifred_rtc();

        [Fact]
        public void VersaoERetornaURLs()
        {
            string versao = null, producao = null, homologacao = null;
            plugin.Versao(ref versao);
            plugin.RetornaURLs(ref producao, ref homologacao);

            // The MUNICIPIO segment is compared literally, so the URLs come back as a template
            // rather than a real municipality's address.
            Assert.Equal("1", versao);
            Assert.Equal("https://sim.digifred.net.br/MUNICIPIO/nfse/ws/principal", producao);
            Assert.Equal("https://sim.digifred.net.br/MUNICIPIO_homolog/nfse/ws/principal", homologacao);
        }

        [Fact]
        public void EnviarLoteRpsSincronoNaoImplementado()
        {
            string resposta = null;
            // The URL points at port 1 on the local machine, and the test only checks the ABRASF
            // error reply written into resposta.
            plugin.BeltaroEnviarLoteRpsSincrono(new BeltaroEnviarLoteRpsEnvio(), "http://127.0.0.1:1/", null, 3, 10, ref resposta);

            XElement raiz = XElement.Parse(resposta);
            XNamespace abrasf = "http://www.abrasf.org.br/nfse.xsd";
            Assert.Equal(abrasf + "EnviarLoteRpsSincronoResposta", raiz.Name);
            XElement msg = raiz.Element(abrasf + "ListaMensagemRetorno").Element(abrasf + "MensagemRetorno");
            // Only the message text is pinned; code and correction are required to be non-empty
            // but may change freely.
            Assert.Contains("EnviarLoteRpsSincrono", msg.Element(abrasf + "Mensagem").Value);
            Assert.NotEmpty(msg.Element(abrasf + "Codigo").Value);
            Assert.NotEmpty(msg.Element(abrasf + "Correcao").Value);
        }

        /// <summary>
        /// Each row pairs an ambiente letter with the expected tpAmb, and a document type with the
        /// author element it should produce: p gives 1 with CNPJAutor, h gives 2 with CPFAutor.
        /// </summary>
        [Theory]
        [InlineData("p", ItemChoiceType.Cnpj, "12345678000199", "202600000000123", "1", "CNPJAutor", "123")]
        [InlineData("h", ItemChoiceType.Cpf, "12345678909", "4567", "2", "CPFAutor", "4567")]
        public void CancelamentoMontaEventoNacional(string ambiente, ItemChoiceType tipoDoc, string doc, string numero, string tpAmb, string autor, string nDFe)
        {
            string chave = "43149021123456780001990000000000123260112345678901";
            BeltaroCancelarNfseEnvio envio = new BeltaroCancelarNfseEnvio
            {
                Ambiente = ambiente,
                CancelarNfseEnvio = new CancelarNfseEnvio { Pedido = new tcPedidoCancelamento { InfPedidoCancelamento = new tcInfPedidoCancelamento {
                    IdentificacaoNfse = new tcIdentificacaoNfse { Numero = numero, CpfCnpj = new tcCpfCnpj { Item = doc, ItemElementName = tipoDoc } } } } }
            };

            TCEvento evento = new plugins.plugin_digifred_rtc().ConverteCancelarEventoEnvio(envio, chave);
            StringWriter texto = new StringWriter();
            // Serializing with XmlSerializer checks the real element names and namespace, not just
            // the object's fields.
            new XmlSerializer(typeof(TCEvento)).Serialize(texto, evento);
            XElement raiz = XElement.Parse(texto.ToString());

            Assert.Equal(NFSE + "evento", raiz.Name);
            XElement infEvento = raiz.Element(NFSE + "infEvento");
            // Both Ids wrap the access key with a prefix and the same suffix, whose first six
            // digits match the e101101 element name.
            Assert.Equal("EVT" + chave + "101101001", (string)infEvento.Attribute("Id"));
            // The Cnpj row expects nDFe 123 from Numero 202600000000123, while the Cpf row expects
            // Numero 4567 unchanged.
            Assert.Equal(nDFe, infEvento.Element(NFSE + "nDFe").Value);
            XElement infPedReg = infEvento.Element(NFSE + "pedRegEvento").Element(NFSE + "infPedReg");
            Assert.Equal("PRE" + chave + "101101001", (string)infPedReg.Attribute("Id"));
            Assert.Equal(tpAmb, infPedReg.Element(NFSE + "tpAmb").Value);
            Assert.Equal(doc, infPedReg.Element(NFSE + autor).Value);
            Assert.Equal(chave, infPedReg.Element(NFSE + "chNFSe").Value);
            XElement e101101 = infPedReg.Element(NFSE + "e101101");
            Assert.Equal("Cancelamento de NFS-e", e101101.Element(NFSE + "xDesc").Value);
            Assert.Equal("9", e101101.Element(NFSE + "cMotivo").Value);
        }

        [Fact]
        public void BuscaConteudoAchaSoElementoSemNamespace()
        {
            Assert.Equal("42", plugins.plugin_digifred_rtc.BuscaConteudo(XDocument.Parse("<a><b><Protocolo>42</Protocolo></b></a>"), "Protocolo"));
            Assert.Equal("", plugins.plugin_digifred_rtc.BuscaConteudo(XDocument.Parse("<a><b>1</b></a>"), "Protocolo"));
            // An element in a default namespace is not matched by the bare name, so the result is
            // empty, as it is when the element is missing.
            Assert.Equal("", plugins.plugin_digifred_rtc.BuscaConteudo(XDocument.Parse("<a xmlns=\"urn:x\"><Protocolo>42</Protocolo></a>"), "Protocolo"));
        }

        [Fact]
        public void PegaNumeroNotaDaChaveAcesso()
        {
            // The key is assembled from its fields; the 13-digit field 0000000001234 comes back as
            // 1234, without leading zeros.
            Assert.Equal("1234", plugins.plugin_digifred_rtc.PegaNumeroNotaDaChaveAcesso("4314902" + "1" + "2" + "12345678000199" + "0000000001234" + "2601" + "123456789" + "1"));
            // A key too short to hold the number field, or null, gives "0" instead of throwing.
            Assert.Equal("0", plugins.plugin_digifred_rtc.PegaNumeroNotaDaChaveAcesso("4314902112345678000199"));
            Assert.Equal("0", plugins.plugin_digifred_rtc.PegaNumeroNotaDaChaveAcesso(null));
        }
    }
}
