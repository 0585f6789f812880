// Stand-in for the Digifred NFS-e web service, which cannot be had here. It answers GerarNfse as
// proxy_digifred_rtc.NfseService calls it (SOAP 1.1, document/literal wrapped, namespace urn:digifred:nfse): it
// checks the national NFSe it receives, numbers the accepted ones and gives each its national access key. What it
// accepted stays in memory while it runs.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.Linq;

namespace digifred
{
    public class ServicoDigifred
    {
        private const string NS_DIGIFRED = "urn:digifred:nfse";
        private const string NS_NFSE = "http://www.sped.fazenda.gov.br/nfse";
        private const string NS_ABRASF = "http://www.abrasf.org.br/nfse.xsd";

        private readonly HttpListener listener = new HttpListener();
        private readonly Random aleatorio = new Random();

        /// <summary>The NFSe documents accepted so far, as received; the count is the last protocol and NFS-e number.</summary>
        public readonly List<XmlDocument> Aceitos = new List<XmlDocument>();

        public ServicoDigifred(int porta)
        {
            listener.Prefixes.Add("http://127.0.0.1:" + porta + "/");
        }

        public void Iniciar()
        {
            listener.Start();
            new Thread(Atender) { IsBackground = true }.Start();
        }

        public void Parar()
        {
            listener.Close();
        }

        private void Atender()
        {
            while (true)
            {
                HttpListenerContext contexto;
                try { contexto = listener.GetContext(); }
                catch (Exception) { return; }

                XmlDocument envelope = new XmlDocument();
                using (StreamReader leitor = new StreamReader(contexto.Request.InputStream, Encoding.UTF8))
                    envelope.LoadXml(leitor.ReadToEnd());
                XmlElement xml = (XmlElement)envelope.GetElementsByTagName("xml", NS_DIGIFRED)[0];
                string chave = "";
                string retorno = GerarNfse(xml.InnerText, ref chave);

                XNamespace soap = "http://schemas.xmlsoap.org/soap/envelope/";
                XNamespace digifred = NS_DIGIFRED;
                XDocument resposta = new XDocument(new XElement(soap + "Envelope", new XElement(soap + "Body",
                    new XElement(digifred + "GerarNfseResponse",
                        new XElement(digifred + "GerarNfseResult", retorno),
                        new XElement(digifred + "chave", chave)))));
                byte[] dados = Encoding.UTF8.GetBytes(resposta.ToString(SaveOptions.DisableFormatting));
                contexto.Response.ContentType = "text/xml; charset=utf-8";
                contexto.Response.ContentLength64 = dados.Length;
                contexto.Response.OutputStream.Write(dados, 0, dados.Length);
                contexto.Response.Close();
            }
        }

        /// <summary>
        /// Checks one NFSe and answers an ABRASF-style GerarNfseResposta: Protocolo, NumeroLote and
        /// DataRecebimento when accepted, one MensagemRetorno for each failed check otherwise.
        /// </summary>
        public string GerarNfse(string xmlNfse, ref string chave)
        {
            XmlDocument nfse = new XmlDocument();
            nfse.LoadXml(xmlNfse);
            XmlNamespaceManager ns = new XmlNamespaceManager(nfse.NameTable);
            ns.AddNamespace("n", NS_NFSE);
            string cnpj = Valor(nfse, ns, "/n:NFSe/n:infNFSe/n:emit/n:CNPJ");
            string cpf = Valor(nfse, ns, "/n:NFSe/n:infNFSe/n:emit/n:CPF");
            string nDPS = Valor(nfse, ns, "//n:DPS/n:infDPS/n:nDPS");
            string cTribNac = Valor(nfse, ns, "//n:DPS/n:infDPS/n:serv/n:cServ/n:cTribNac");
            string vServ = Valor(nfse, ns, "//n:DPS/n:infDPS/n:valores/n:vServPrest/n:vServ");
            decimal valor;

            XNamespace abrasf = NS_ABRASF;
            XElement mensagens = new XElement(abrasf + "ListaMensagemRetorno");
            if (!Digitos(cnpj, 14) && !Digitos(cpf, 11))
                mensagens.Add(Mensagem("E01", "CNPJ/CPF do emitente ausente ou inválido.", "Informe o CNPJ (14 dígitos) ou o CPF (11 dígitos) do emitente."));
            if (nDPS == "")
                mensagens.Add(Mensagem("E02", "DPS sem número (nDPS).", "Informe o número do RPS."));
            if (!Digitos(cTribNac, 6))
                mensagens.Add(Mensagem("E03", "Código de tributação nacional (cTribNac) inválido: " + cTribNac + ".", "Informe o código do serviço com 6 dígitos."));
            if (!decimal.TryParse(vServ, NumberStyles.Number, CultureInfo.InvariantCulture, out valor) || valor <= 0)
                mensagens.Add(Mensagem("E04", "Valor do serviço (vServ) deve ser maior que zero.", "Informe o valor dos serviços."));
            if (mensagens.HasElements)
                return new XElement(abrasf + "GerarNfseResposta", mensagens).ToString(SaveOptions.DisableFormatting);

            Aceitos.Add(nfse);
            DateTime agora = DateTime.Now;
            string documento = cnpj != "" ? cnpj : cpf;
            chave = Valor(nfse, ns, "//n:DPS/n:infDPS/n:cLocEmi").PadLeft(7, '0') + "1" + (cnpj != "" ? "2" : "1") +
                    documento.PadLeft(14, '0') + Aceitos.Count.ToString("D13") + agora.ToString("yyMM") +
                    aleatorio.Next(0, 1000000000).ToString("D9");
            chave += DigitoVerificador(chave);
            return new XElement(abrasf + "GerarNfseResposta",
                new XElement(abrasf + "NumeroLote", nDPS),
                new XElement(abrasf + "DataRecebimento", agora.ToString("yyyy-MM-dd'T'HH:mm:ss")),
                new XElement(abrasf + "Protocolo", Aceitos.Count.ToString())).ToString(SaveOptions.DisableFormatting);
        }

        private static string Valor(XmlDocument documento, XmlNamespaceManager ns, string caminho)
        {
            XmlNode no = documento.SelectSingleNode(caminho, ns);
            return no == null ? "" : no.InnerText.Trim();
        }

        private static bool Digitos(string valor, int tamanho)
        {
            if (valor.Length != tamanho)
                return false;
            foreach (char c in valor)
                if (!char.IsDigit(c))
                    return false;
            return true;
        }

        private static XElement Mensagem(string codigo, string mensagem, string correcao)
        {
            XNamespace abrasf = NS_ABRASF;
            return new XElement(abrasf + "MensagemRetorno",
                new XElement(abrasf + "Codigo", codigo),
                new XElement(abrasf + "Mensagem", mensagem),
                new XElement(abrasf + "Correcao", correcao));
        }

        /// <summary>Modulo 11 check digit, weights 2 to 9 from the right.</summary>
        private static int DigitoVerificador(string numero)
        {
            int soma = 0, peso = 2;
            for (int i = numero.Length - 1; i >= 0; i--)
            {
                soma += (numero[i] - '0') * peso;
                peso = peso == 9 ? 2 : peso + 1;
            }
            int resto = soma % 11;
            return resto < 2 ? 0 : 11 - resto;
        }

        public static void Main(string[] args)
        {
            int porta = args.Length > 0 ? int.Parse(args[0]) : 8080;
            ServicoDigifred servico = new ServicoDigifred(porta);
            servico.Iniciar();
            Console.WriteLine("Digifred stand-in at http://127.0.0.1:" + porta + "/ (Ctrl+C ends it)");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
