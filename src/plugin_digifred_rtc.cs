/*
 * Adapts ABRASF-style NFS-e requests to the national NFS-e XML model and back. For a batch,
 * ConverteEnviarLoteRpsEnvio_NFSe builds a TCNFSe around the DPS from
 * ConverteEnviarLoteRpsEnvio_DPS. BeltaroEnviarLoteRps then serializes it, posts it through the
 * generated NfseService proxy and rewrites the reply as an EnviarLoteRpsResposta. The three query
 * operations make no network call: they read files under controle holding "numero|serie", the
 * access key, the date and optionally the note number, one per line. Paths under controle and
 * lotes are resolved against the current directory and pass CaminhoDentroDe before use.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Linq;
using nfsecomum;
using nfsetipos;
using Funcoes;
using nfse_nacional_NFSe_v1_02;
using ItemChoiceType = nfse_nacional_NFSe_v1_02.ItemChoiceType;
using ItemChoiceType1 = nfse_nacional_NFSe_v1_02.ItemChoiceType1;
using ItemChoiceType2 = nfse_nacional_NFSe_v1_02.ItemChoiceType2;

namespace plugins
{
    /// <summary>
    /// Implements IPluginSolucao and has no instance fields. Each method works from its arguments,
    /// the constants below and files under the controle and lotes folders, so one instance can
    /// serve calls in any order. Some methods change process-wide ServicePointManager settings, and
    /// those settings then apply to every other web request in the same process.
    /// </summary>
    public class plugin_digifred_rtc : nfsecomum.IPluginSolucao
    {
        /// <summary>
        /// Value reported through Versao. VERSAO, by contrast, is only concatenated into the log
        /// lines written at the start of each operation.
        /// </summary>
        private const string VERSAONOVA = "1";
        private const string VERSAO = "v1 20/02/2026";
        private const string NAMESPACE = "http://www.sped.fazenda.gov.br/nfse";

        /// <summary>
        /// Overwrites the caller's string with VERSAONOVA; whatever the ref argument held on entry
        /// is discarded.
        /// </summary>
        public void Versao(ref string versao)
        {
            versao = VERSAONOVA;
        }

        /// <summary>
        /// Fills both ref arguments with fixed endpoint strings; the homologation one differs from
        /// production only by the _homolog suffix on the path segment before /nfse. Nothing here
        /// reads configuration, so changing an endpoint means editing these literals.
        /// </summary>
        public void RetornaURLs(ref string producao, ref string homologacao)
        {
            producao      = "https://sim.digifred.net.br/MUNICIPIO/nfse/ws/principal";
            homologacao   = "https://sim.digifred.net.br/MUNICIPIO_homolog/nfse/ws/principal";
        }

        /// <summary>
        /// Server-certificate callback registered by Transmite. It logs the certificate subject and
        /// accepts the connection only when SslPolicyErrors is None, so a name mismatch or an
        /// untrusted chain makes the TLS handshake fail and the request throw a WebException.
        /// </summary>
        private static bool ValidaCertificado(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            Log.WriteLine("Validando certificado: " + certificate.GetName());
            return sslPolicyErrors == SslPolicyErrors.None;
        }

        /// <summary>
        /// Sends one batch: converts the request, serializes it to a string, posts it through the
        /// proxy's GerarNfse and translates the reply into an EnviarLoteRpsResposta written to
        /// resposta. Failures during conversion, serialization or the web call are not caught here
        /// and reach the caller; only the parsing of the reply is wrapped, and a failure there
        /// produces an E99 message.
        /// </summary>
        public void BeltaroEnviarLoteRps(BeltaroEnviarLoteRpsEnvio envio, string url, X509Certificate2 certificado, ref string resposta)
        {
            Log.WriteLine("plugin_digifred_rtc BeltaroEnviarLoteRps " + VERSAO);

            // Both arguments come from the same request: envio supplies the complement data
            // (municipality names, provider details, service complements) and
            // envio.EnviarLoteRpsEnvio supplies the RPS list itself.
            TCNFSe sendPost = ConverteEnviarLoteRpsEnvio_NFSe(envio, envio.EnviarLoteRpsEnvio);
            // 500 * 1024 is only the initial capacity of the memory stream; it grows if the
            // serialized document is larger.
            Stream str = new MemoryStream(500 * 1024);
            XmlSerializer xmlSerializerNfseEnvio = new XmlSerializer(typeof(TCNFSe));
            // XmlSerializer writes the TCNFSe graph using the element names declared on the
            // generated types. Reference members left null are not written unless their attributes
            // mark them nullable, which is why the converters set unwanted optional groups to
            // null.
            xmlSerializerNfseEnvio.Serialize(str, sendPost);
            // Rewinding is required: after Serialize the position sits at the end of the stream,
            // and reading from there would copy nothing into buf.
            str.Seek(0, SeekOrigin.Begin);
            byte[] buf = new byte[str.Length];
            str.Read(buf, 0, (int)str.Length);
            // The bytes are decoded as UTF-8 to get the text that is edited, logged and sent.
            string xmlEnvio = Encoding.UTF8.GetString(buf);
            // Both replacements are literal text matches. The first adds the encoding attribute
            // only to a declaration written exactly as <?xml version="1.0"?>; the second deletes a
            // procEmi element only when its value is 1 and it has no attributes or inner spacing.
            // Any other form of either leaves the text unchanged.
            xmlEnvio = xmlEnvio.Replace("<?xml version=\"1.0\"?>", "<?xml version=\"1.0\" encoding=\"UTF-8\"?>").Replace("<procEmi>1</procEmi>", "");
            Log.WriteLine("ENVIO convertido\r\n" + xmlEnvio);

            // Parsing happens outside any try block, so malformed converted XML throws to the
            // caller before any request is made.
            XmlDocument xml = new XmlDocument();
            xml.LoadXml(xmlEnvio);

            // The certificate is only logged here; a null certificate skips these log lines, but
            // for an https URL it is still handed to the proxy below.
            if (certificado != null)
            {
                Log.WriteLine("certificado versao: " + certificado.Version);
                Log.WriteLine("certificado expira: " + certificado.GetExpirationDateString());
            }
            // The string actually sent is the parsed document's OuterXml, that is XmlDocument's
            // re-serialization of the converted text rather than the text produced above.
            xmlEnvio = xml.OuterXml;
            Log.WriteLine("ENVIO assinado\r\n" + xmlEnvio);

            // The generated proxy is pointed at the url argument, so the fixed URLs from
            // RetornaURLs apply only if the caller passes them in.
            proxy_digifred_rtc.NfseService digifred_sem_assinatura = new proxy_digifred_rtc.NfseService();
            digifred_sem_assinatura.Url = url;

            // The prefix test here is case-sensitive, so a URL starting with HTTPS in capitals
            // does not get the client certificate attached.
            if (url.StartsWith("https"))
                digifred_sem_assinatura.ClientCertificates.Add(certificado);

            // ServicePointManager is process-wide: turning off Expect: 100-continue here also
            // affects every later HttpWebRequest in the process, not just this call.
            ServicePointManager.Expect100Continue = false;
            Log.WriteLine("GerarNfse");
            string chave;
            // GerarNfse receives the whole document as one string and returns the reply XML as a
            // string; the out parameter chave is filled by the proxy.
            string retornoGeral = digifred_sem_assinatura.GerarNfse(xmlEnvio, out chave);
            Log.WriteLine("GerarNfse OK");
            Log.WriteLine("RESPOSTA\r\n" + retornoGeral);

            XmlDocument xmlDoc = new XmlDocument();
            // Only the handling of the reply is guarded; an exception thrown by GerarNfse itself
            // is not caught in this method.
            try
            {
                xmlDoc.LoadXml(retornoGeral);

                // The namespace wildcard matches these elements by local name in any namespace, so
                // the reply's own namespace does not have to be known.
                XmlNodeList listProtocolo    = xmlDoc.GetElementsByTagName("Protocolo", "*");
                XmlNodeList listNumeroLote   = xmlDoc.GetElementsByTagName("NumeroLote", "*");
                XmlNodeList listDataRecebimento = xmlDoc.GetElementsByTagName("DataRecebimento", "*");
                XmlNodeList listMsg          = xmlDoc.GetElementsByTagName("MensagemRetorno", "*");

                // A Protocolo element marks acceptance. NumeroLote and DataRecebimento are read at
                // index 0 without a count check; XmlNodeList returns null for a missing index, so
                // the InnerText access throws and the catch below turns it into an E99 response.
                if (listProtocolo.Count > 0)
                {
                    // The reply is rebuilt by string concatenation in the nfse.xsd namespace with
                    // only lot number, reception date and protocol; any other content of the
                    // service reply is not carried over.
                    resposta = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><EnviarLoteRpsResposta xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns=\"http://www.abrasf.org.br/nfse.xsd\">" +
                               "<NumeroLote>" + listNumeroLote[0].InnerText + "</NumeroLote>" +
                               "<DataRecebimento>" + listDataRecebimento[0].InnerText + "</DataRecebimento>" +
                               "<Protocolo>" + listProtocolo[0].InnerText + "</Protocolo>" +
                               "</EnviarLoteRpsResposta>";
                }
                else if (listMsg != null && listMsg.Count > 0)
                {
                    // Reached only without a protocol. If the reply has neither Protocolo nor
                    // MensagemRetorno, no branch runs and resposta keeps whatever value the caller
                    // passed in.
                    string msgs = "";
                    // Each MensagemRetorno is read by position: its first three child nodes are
                    // taken as code, message and correction, whatever their names. LoadXml drops
                    // insignificant whitespace by default, so indentation does not shift the
                    // positions. A message with fewer than three children yields null from
                    // ChildNodes.Item, and the resulting exception lands in the catch.
                    foreach (XmlNode msg in listMsg)
                    {
                        msgs += "<MensagemRetorno><Codigo>" + msg.ChildNodes.Item(0).InnerText +
                                "</Codigo><Mensagem>" + msg.ChildNodes.Item(1).InnerText +
                                "</Mensagem><Correcao>" + msg.ChildNodes.Item(2).InnerText +
                                "</Correcao></MensagemRetorno>";
                    }
                    // All collected messages go into one ListaMensagemRetorno, in the order they
                    // appear in the reply.
                    resposta = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><EnviarLoteRpsResposta xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><ListaMensagemRetorno>" + msgs + "</ListaMensagemRetorno></EnviarLoteRpsResposta>";
                }
            }
            catch (Exception e)
            {
                // The exception text is placed in Correcao while Mensagem carries fixed text
                // pointing to the integrator log; this fallback reply has no XML declaration and
                // declares only the default namespace.
                Log.WriteLine("Nota com erro 2: catch: " + e.Message);
                resposta = "<EnviarLoteRpsResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><ListaMensagemRetorno><MensagemRetorno><Codigo>E99</Codigo><Mensagem>Verficiar Log do integrador para identificar erro</Mensagem><Correcao>" + e.Message + "</Correcao></MensagemRetorno></ListaMensagemRetorno></EnviarLoteRpsResposta>";
            }
        }

        /// <summary>
        /// Does not contact any service: resposta is whatever Rotinas.OperacaoNaoImplementada
        /// returns for the operation name, and tentativas and intervalo play no part in the result.
        /// </summary>
        public void BeltaroEnviarLoteRpsSincrono(BeltaroEnviarLoteRpsEnvio envio, string url, X509Certificate2 certificado, int tentativas, int intervalo, ref string resposta)
        {
            Log.WriteLine("plugin_digifred_rtc BeltaroEnviarLoteRpsSincrono " + VERSAO);
            resposta = Rotinas.OperacaoNaoImplementada("EnviarLoteRpsSincrono");
        }

        public void BeltaroConsultarLoteRps(BeltaroConsultarLoteRpsEnvio envio, string url, X509Certificate2 certificado, ref string resposta)
        {
            Log.WriteLine("plugin_digifred_rtc BeltaroConsultarLoteRps " + VERSAO);

            // Example: provider 12345678000100 and protocol 987 give the name 12345678000100.987.
            // The values are concatenated without trimming, so trailing spaces become part of the
            // name.
            string nomeArq = envio.ConsultarLoteRpsEnvio.Prestador.CpfCnpj.Item + "." + envio.ConsultarLoteRpsEnvio.Protocolo;
            Log.WriteLine("Procurando arquivo: " + nomeArq);

            // The containment check runs first, so a protocol or document value containing .. or
            // separators cannot point the read outside controle; a path that fails the check is
            // reported as not found.
            if (CaminhoDentroDe("controle", Path.Combine("controle", nomeArq)) && File.Exists(Path.Combine("controle", nomeArq)))
            {
                StreamReader arq = null;
                try
                {
                    arq = new StreamReader(Path.Combine("controle", nomeArq));
                    string linha = arq.ReadLine();
                    string[] strArray = linha.Split('|');
                    string strChaveAcesso = arq.ReadLine();
                    string strDataAut = arq.ReadLine();
                    string strNfseDsNumero = VerificaRetornanNFSe(arq, strChaveAcesso);

                    // Tipo, Status and OptanteSimplesNacional are fixed at 1. The same line-3
                    // string fills DataEmissao of the note, DataEmissao of the RPS and
                    // Competencia, whatever format the file uses.
                    resposta = "<ConsultarLoteRpsResposta xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><Situacao>4</Situacao><ListaNfse><CompNfse><Nfse><InfNfse>" +
                               "<Numero>" + strNfseDsNumero + "</Numero>" +
                               "<CodigoVerificacao>" + strChaveAcesso + "</CodigoVerificacao>" +
                               "<DataEmissao>" + strDataAut + "</DataEmissao>" +
                               "<DeclaracaoPrestacaoServico><InfDeclaracaoPrestacaoServico>" +
                               "<Rps><IdentificacaoRps><Numero>" + strArray[0] + "</Numero><Serie>" + strArray[1] + "</Serie><Tipo>1</Tipo></IdentificacaoRps><DataEmissao>" + strDataAut + "</DataEmissao><Status>1</Status></Rps>" +
                               "<Competencia>" + strDataAut + "</Competencia><OptanteSimplesNacional>1</OptanteSimplesNacional>" +
                               "</InfDeclaracaoPrestacaoServico></DeclaracaoPrestacaoServico>" +
                               "</InfNfse></Nfse></CompNfse></ListaNfse></ConsultarLoteRpsResposta>";
                }
                catch (Exception e)
                {
                    Log.WriteLine("Erro BeltaroConsultarLoteRps" + e.Message);
                    // Any read or split failure is reported as Situacao 3 with code E99 and the
                    // exception text as the message.
                    resposta = "<ConsultarLoteRpsResposta xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><Situacao>3</Situacao><ListaMensagemRetorno><MensagemRetorno><Codigo>E99</Codigo><Mensagem>" + e.Message + "</Mensagem></MensagemRetorno></ListaMensagemRetorno></ConsultarLoteRpsResposta>";
                }
                finally
                {
                    // The reader is closed in finally, so the file handle is released on both the
                    // success and the error path.
                    if (arq != null)
                        arq.Close();
                }
            }
            else
            {
                // Reached both when the file does not exist and when the computed path falls
                // outside controle; the two cases produce the same message.
                resposta = "<ConsultarLoteRpsResposta xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><Situacao>3</Situacao><ListaMensagemRetorno><MensagemRetorno><Codigo>E99</Codigo><Mensagem>Arquivo [ " + nomeArq + " ] não encontrado na pasta controle...!</Mensagem><Correcao>Confira se o arquivo foi salvo na pasta controle em C: > Inetpub> Services > IntegradorNFSe > bin > controle.</Correcao></MensagemRetorno></ListaMensagemRetorno></ConsultarLoteRpsResposta>";
            }
            Log.WriteLine("RESPOSTA \n" + resposta);
        }

        /// <summary>
        /// Same local-file lookup as BeltaroConsultarLoteRps, but keyed by RPS as controle/&lt;cpf
        /// or cnpj&gt;.&lt;numero&gt;.&lt;serie&gt;. Number and series are TrimEnd-ed while the
        /// CPF/CNPJ is not: number "15  " and series "A" with CNPJ 12345678000100 give
        /// 12345678000100.15.A.
        /// </summary>
        public void BeltaroConsultarNfseRps(BeltaroConsultarNfseRpsEnvio envio, string url, X509Certificate2 certificado, ref string resposta)
        {
            Log.WriteLine("plugin_digifred_rtc BeltaroConsultarNfseRps " + VERSAO);

            string nomeArq     = envio.ConsultarNfseRpsEnvio.Prestador.CpfCnpj.Item + "." + envio.ConsultarNfseRpsEnvio.IdentificacaoRps.Numero.TrimEnd() + "." + envio.ConsultarNfseRpsEnvio.IdentificacaoRps.Serie.TrimEnd();
            string strDiretorio = "controle";
            // Only a log line; the backslash is written literally, while the path actually opened
            // below comes from Path.Combine.
            Log.WriteLine("Diretorio Completo = " + strDiretorio + @"\" + nomeArq);

            if (CaminhoDentroDe(strDiretorio, Path.Combine(strDiretorio, nomeArq)) && File.Exists(Path.Combine(strDiretorio, nomeArq)))
            {
                StreamReader arq = null;
                try
                {
                    arq = new StreamReader(Path.Combine(strDiretorio, nomeArq));
                    string linha               = arq.ReadLine();
                    string[] strArray          = linha.Split('|');
                    string strChaveAcesso      = arq.ReadLine();
                    string strDataAut          = arq.ReadLine();
                    string strNfseDsNumero     = VerificaRetornanNFSe(arq, strChaveAcesso);
                    Log.WriteLine("Chave acesso = " + strChaveAcesso);

                    resposta = "<ConsultarNfseRpsResposta xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns=\"http://www.abrasf.org.br/nfse.xsd\">" +
                               "<CompNfse>" +
                               "<Nfse>" +
                               "<InfNfse>" +
                               "<Numero>" + strNfseDsNumero + "</Numero>" +
                               "<CodigoVerificacao>" + strChaveAcesso + "</CodigoVerificacao>" +
                               "<DataEmissao>" + strDataAut + "</DataEmissao>" +
                               "<DeclaracaoPrestacaoServico><InfDeclaracaoPrestacaoServico>" +
                               "<Rps><IdentificacaoRps><Numero>" + strArray[0] + "</Numero><Serie>" + strArray[1] + "</Serie><Tipo>1</Tipo></IdentificacaoRps><DataEmissao>" + strDataAut + "</DataEmissao><Status>1</Status></Rps>" +
                               "<Competencia>" + strDataAut + "</Competencia><OptanteSimplesNacional>1</OptanteSimplesNacional>" +
                               "</InfDeclaracaoPrestacaoServico></DeclaracaoPrestacaoServico>" +
                               "<NfseXml><![CDATA[" + resposta + "]]></NfseXml></InfNfse></Nfse></CompNfse></ConsultarNfseRpsResposta>";
                }
                catch (Exception e)
                {
                    Log.WriteLine(e.Message);
                    // On failure the reply carries only a ListaMensagemRetorno with E99 and the
                    // exception text.
                    resposta = "<ConsultarNfseRpsResposta xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><ListaMensagemRetorno><MensagemRetorno><Codigo>E99</Codigo><Mensagem>" + e.Message + "</Mensagem><Correcao>Verficiar Log do integrador para identificar erro.</Correcao></MensagemRetorno></ListaMensagemRetorno></ConsultarNfseRpsResposta>";
                }
                finally
                {
                    if (arq != null)
                        arq.Close();
                }
            }
            else
            {
                resposta = "<ConsultarNfseRpsResposta xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><ListaMensagemRetorno><MensagemRetorno><Codigo>E99</Codigo><Mensagem>Arquivo [ " + nomeArq + " ] não encontrado na pasta controle...!</Mensagem><Correcao>Confira se o arquivo foi salvo na pasta controle em C: > Inetpub> Services > IntegradorNFSe > bin > controle.</Correcao></MensagemRetorno></ListaMensagemRetorno></ConsultarNfseRpsResposta>";
            }
            Log.WriteLine("RESPOSTA \n" + resposta);
        }

        /// <summary>
        /// Answers a note query by number from a local file. Only NumeroNfseFinal of the range is
        /// used; the file is controle/&lt;cpf or cnpj&gt;.&lt;number&gt;, read through ObterDados.
        /// </summary>
        public void BeltaroConsultarNfse(BeltaroConsultarNfseEnvio envio, string url, X509Certificate2 certificado, ref string resposta)
        {
            Log.WriteLine("plugin_digifred_rtc BeltaroConsultarNfse " + VERSAO);

            string strNumeroNota = envio.ConsultarNfseFaixaEnvio.Faixa.NumeroNfseFinal;
            // Numbers longer than 10 characters lose their first four characters and are re-parsed
            // to drop leading zeros: "999900000012345" (15 characters) becomes "00000012345" and
            // then "12345". A non-numeric remainder makes Convert.ToInt64 throw, and nothing in
            // this method catches it.
            if (envio.ConsultarNfseFaixaEnvio.Faixa.NumeroNfseFinal.Length > 10)
            {
                strNumeroNota = strNumeroNota.Substring(4);
                strNumeroNota = Convert.ToInt64(strNumeroNota).ToString();
            }

            // The file name uses the reduced number, for example 12345678000100.12345.
            string nomeArq      = envio.ConsultarNfseFaixaEnvio.Prestador.CpfCnpj.Item + "." + strNumeroNota;
            string strNumero    = "";
            string strSerie     = "";
            string strChaveAcesso = "";
            string strNfseDsNumero = "";
            string strDataAut   = "";

            // ObterDados returns false both for a missing file and for one it cannot parse, so
            // both cases produce the not-found reply below.
            if (ObterDados(nomeArq, ref strNumero, ref strSerie, ref strChaveAcesso, ref strDataAut, ref strNfseDsNumero))
            {
                resposta = "<ConsultarNfseFaixaResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><ListaNfse><CompNfse><Nfse><InfNfse>" +
                           "<Numero>" + strNumeroNota + "</Numero>" +
                           "<CodigoVerificacao>" + strChaveAcesso + "</CodigoVerificacao>" +
                           "<DataEmissao>" + strDataAut + "</DataEmissao>" +
                           "<DeclaracaoPrestacaoServico><InfDeclaracaoPrestacaoServico>" +
                           "<Rps><IdentificacaoRps><Numero>" + strNumero + "</Numero><Serie>" + strSerie + "</Serie><Tipo>1</Tipo></IdentificacaoRps><DataEmissao>" + strDataAut + "</DataEmissao><Status>1</Status></Rps>" +
                           "<Competencia>" + strDataAut + "</Competencia>" +
                           "</InfDeclaracaoPrestacaoServico></DeclaracaoPrestacaoServico>" +
                           "</InfNfse></Nfse></CompNfse></ListaNfse></ConsultarNfseFaixaResposta>";
            }
            else
            {
                resposta = "<ConsultarNfseFaixaResposta xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><ListaMensagemRetorno><MensagemRetorno><Codigo>E99</Codigo><Mensagem>Arquivo [ " + nomeArq + " ] não encontrado na pasta controle...!</Mensagem><Correcao>Confira se o arquivo foi salvo na pasta controle em C: > Inetpub> Services > IntegradorNFSe > bin > controle.</Correcao></MensagemRetorno></ListaMensagemRetorno></ConsultarNfseFaixaResposta>";
            }

            Log.WriteLine("RESPOSTA \n" + resposta);
        }

        /// <summary>
        /// Returns the number reduced as in BeltaroConsultarNfse for inputs longer than 10
        /// characters, and the input itself otherwise. When the conversion fails, retorno already
        /// holds the string without its first four characters, so that is what comes back:
        /// "ABCD12345X7890" returns "12345X7890". A null input throws on Length and the catch
        /// returns null.
        /// </summary>
        public string VerificaRetornaNumeroNota(string numeroNota)
        {
            string retorno = numeroNota;
            try
            {
                // Same reduction as in BeltaroConsultarNfse, but here a parse failure is logged
                // and the input is returned unchanged.
                if (numeroNota.Length > 10)
                {
                    retorno = numeroNota.Substring(4);
                    retorno = Convert.ToInt64(retorno).ToString();
                }
                return retorno;
            }
            catch (Exception e)
            {
                Log.WriteLine("Erro em 'VerificaRetornaNumeroNota': " + e.Message);
                return retorno;
            }
        }
        /// <summary>
        /// Returns the text of the first descendant named campo, or "" when there is none. The name
        /// is an XName without namespace, so elements inside a default namespace do not match;
        /// FirstOrDefault then yields null, the Value access throws, and the catch logs and returns
        /// "". An element that exists but is empty also returns "" through the normal path.
        /// </summary>
        public static string BuscaConteudo(XDocument docRetorno, string campo)
        {
            try
            {
                string valor = docRetorno.Descendants(campo).FirstOrDefault().Value;
                Log.WriteLine(campo + " encontrado com valor: " + valor);
                return valor;
            }
            catch (Exception e)
            {
                Log.WriteLine(campo + " não encontrado no xml");
                Log.WriteLine("Erro em 'BuscaConteudo': " + e.Message);
                return "";
            }
        }

        public static bool ObterDados(string chave, ref string numero, ref string serie, ref string chaveAcesso, ref string dataEmissao, ref string nNFSe)
        {
            Log.WriteLine("Procurando arquivo: controle\\" + chave);
            // A name that resolves outside controle is treated exactly like a missing file and
            // returns false without reaching the catch.
            if (CaminhoDentroDe("controle", Path.Combine("controle", chave)) && File.Exists(Path.Combine("controle", chave)))
            {
                Log.WriteLine("Encontrado arquivo: controle\\" + chave);
                StreamReader arq = null;
                try
                {
                    arq = new StreamReader(Path.Combine("controle", chave));
                    string linha = arq.ReadLine();
                    string[] strArray = linha.Split('|');
                    chaveAcesso  = arq.ReadLine();
                    dataEmissao  = arq.ReadLine();
                    nNFSe        = VerificaRetornanNFSe(arq, chaveAcesso);
                    numero       = strArray[0];
                    serie        = strArray[1];
                    return true;
                }
                catch (Exception e)
                {
                    Log.WriteLine("Erro em 'ObterDados': " + e.Message);
                    return false;
                }
                finally
                {
                    if (arq != null)
                        arq.Close();
                }
            }
            return false;
        }

        /// <summary>
        /// Builds the cancellation event for the note identified by ChaveAcesso, bottom-up:
        /// infPedReg, then pedRegEvento, then infEvento, then the root, with the pieces linked only
        /// at the end. The result is returned as an object graph; this method does not serialize or
        /// send it.
        /// </summary>
        public nfse_nacional_eventos_v1_02.TCEvento ConverteCancelarEventoEnvio(BeltaroCancelarNfseEnvio orig, string ChaveAcesso)
        {
            nfse_nacional_eventos_v1_02.TCEvento dest                             = new nfse_nacional_eventos_v1_02.TCEvento();
            nfse_nacional_eventos_v1_02.TCInfEvento dest_infEvento                = new nfse_nacional_eventos_v1_02.TCInfEvento();
            nfse_nacional_eventos_v1_02.TCPedRegEvt dest_infEvento_pedRegEvento   = new nfse_nacional_eventos_v1_02.TCPedRegEvt();
            nfse_nacional_eventos_v1_02.TCInfPedReg dest_infEvento_pedRegEvento_infPedReg = new nfse_nacional_eventos_v1_02.TCInfPedReg();

            dest.versao = "1.00";

            // Format "zzz" yields only the local UTC offset, such as -03:00, which is appended to
            // the local time below to form a timestamp with offset.
            string dataFormatada = DateTime.Now.ToString("zzz");

            dest_infEvento.ambGer  = nfse_nacional_eventos_v1_02.TSAmbGeradorEvt.Item1;
            dest_infEvento.verAplic = "1";
            dest_infEvento.nSeqEvento = "1";
            // dhProc uses the moment of conversion, not any date from the request, and the same
            // string is reused for dhEvento, so both carry identical times.
            dest_infEvento.dhProc = DateTime.Now.ToString("yyyy-MM-dd'T'HH:mm:ss") + dataFormatada;
            // The note number is reduced in the same way as in BeltaroConsultarNfse when it is
            // longer than 10 characters.
            dest_infEvento.nDFe = VerificaRetornaNumeroNota(orig.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.IdentificacaoNfse.Numero);
            // Both identifiers are the access key wrapped in a fixed prefix and a fixed
            // nine-character suffix; the key is used as given, so its length decides the
            // identifier length.
            dest_infEvento.Id = "EVT" + ChaveAcesso + "101101001";

            dest_infEvento_pedRegEvento_infPedReg.Id = "PRE" + ChaveAcesso + "101101001";
            dest_infEvento_pedRegEvento.versao = "1.00";
            // Only the exact lowercase "p" selects Item1; any other value, including "P" or null,
            // selects Item2.
            dest_infEvento_pedRegEvento_infPedReg.tpAmb = orig.Ambiente == "p" ? nfse_nacional_eventos_v1_02.TSTipoAmbiente.Item1 : nfse_nacional_eventos_v1_02.TSTipoAmbiente.Item2;
            dest_infEvento_pedRegEvento_infPedReg.verAplic = "1";
            dest_infEvento_pedRegEvento_infPedReg.dhEvento = dest_infEvento.dhProc;
            // Only an identification marked Cnpj maps to CNPJ and everything else becomes CPF, the
            // reverse default from the batch converters, which treat anything but Cpf as CNPJ.
            dest_infEvento_pedRegEvento_infPedReg.ItemElementName = orig.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CpfCnpj.ItemElementName == nfsetipos.ItemChoiceType.Cnpj ? nfse_nacional_eventos_v1_02.ItemChoiceType.CNPJ : nfse_nacional_eventos_v1_02.ItemChoiceType.CPF;
            dest_infEvento_pedRegEvento_infPedReg.Item = orig.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CpfCnpj.Item;
            dest_infEvento_pedRegEvento_infPedReg.chNFSe = ChaveAcesso;
            dest_infEvento_pedRegEvento_infPedReg.nPedRegEvento = "1";
            // Reason code, description and text are fixed, so every cancellation built here
            // carries the same justification whatever the request says.
            dest_infEvento_pedRegEvento_infPedReg.Item1 = new nfse_nacional_eventos_v1_02.TE101101() { xDesc = nfse_nacional_eventos_v1_02.TE101101XDesc.CancelamentodeNFSe, cMotivo = nfse_nacional_eventos_v1_02.TSCodJustCanc.Item9, xMotivo = "CANCELAMENTO DA NOTA NFS-e" };

            dest_infEvento_pedRegEvento.infPedReg = dest_infEvento_pedRegEvento_infPedReg;
            dest_infEvento.pedRegEvento = dest_infEvento_pedRegEvento;
            dest.infEvento = dest_infEvento;
            return dest;
        }

        /// <summary>
        /// Returns an empty string whatever the arguments.
        /// </summary>
        private string ConsultarSituacaoLoteRps(BeltaroConsultarLoteRpsEnvio envio, string url, X509Certificate2 certificado)
        {
            return "";
        }

        /// <summary>
        /// Builds the outer TCNFSe for a batch. The loop walks the first QuantidadeRps entries of
        /// ListaRps and writes each into the single dest_infNFSe, so with several RPS the fields
        /// hold the values of the last one. A count larger than the array throws
        /// IndexOutOfRangeException, and a count of zero returns a TCNFSe with an empty infNFSe and
        /// no version.
        /// </summary>
        private TCNFSe ConverteEnviarLoteRpsEnvio_NFSe(nfsetipos.BeltaroEnviarLoteRpsEnvio envio, nfsetipos.EnviarLoteRpsEnvio orig)
        {
            Log.WriteLine("inicio ConverteEnviarLoteRpsEnvio_NFSe");
            TCNFSe dest           = new TCNFSe();
            TCInfNFSe dest_infNFSe = new TCInfNFSe();

            for (int i = 0; i < orig.LoteRps.QuantidadeRps; i++)
            {
                dest.versao = "1.01";

                // The offset is the machine's current UTC offset, so a DataEmissao from a period
                // with a different offset still gets the present offset appended.
                string dataFormatada = DateTime.Now.ToString("zzz");
                tcInfDeclaracaoPrestacaoServico orig_infDeclaracaoPrestacaoServico = orig.LoteRps.ListaRps[i].InfDeclaracaoPrestacaoServico;
                dest_infNFSe.xLocEmi       = envio.ComplementoLote.NomeMunicipioPrestador;
                dest_infNFSe.cLocIncid     = envio.ComplementoLote.DadosPrestador.Endereco.CodigoMunicipio.ToString();
                dest_infNFSe.xLocPrestacao = envio.ComplementoLote.NomeMunicipioPrestador;
                // Empty strings, unlike null, are still written by XmlSerializer as empty
                // elements.
                dest_infNFSe.nNFSe         = "";
                dest_infNFSe.nDFSe         = "";
                dest_infNFSe.xLocIncid     = envio.ComplementoLote.NomeMunicipioPrestador;
                // The service list item code is copied unchanged into xTribNac.
                dest_infNFSe.xTribNac      = orig.LoteRps.ListaRps[i].InfDeclaracaoPrestacaoServico.Servico.ItemListaServico;
                dest_infNFSe.verAplic      = "1";
                dest_infNFSe.ambGer        = TSAmbGeradorNFSe.Item1;
                dest_infNFSe.tpEmis        = TSTipoEmissao.Item1;
                dest_infNFSe.cStat         = TStat.Item100;
                // Pattern yyyy-MM-dd'T'HH:mm:ss plus offset: an emission at 14:05:00 local with
                // offset -03:00 ends in T14:05:00-03:00.
                dest_infNFSe.dhProc        = orig.LoteRps.ListaRps[i].InfDeclaracaoPrestacaoServico.Rps.DataEmissao.ToString("yyyy-MM-dd'T'HH:mm:ss") + dataFormatada;

                TCEmitente dest_infNFSe_emit = new TCEmitente();
                // Anything other than Cpf is treated as CNPJ.
                dest_infNFSe_emit.ItemElementName = orig_infDeclaracaoPrestacaoServico.Prestador.CpfCnpj.ItemElementName == nfsetipos.ItemChoiceType.Cpf ? ItemChoiceType.CPF : ItemChoiceType.CNPJ;
                // The document number comes from the lot header while its element name (CPF or
                // CNPJ) comes from the RPS provider, so the two must agree for the emitter block
                // to be consistent.
                dest_infNFSe_emit.Item              = envio.EnviarLoteRpsEnvio.LoteRps.CpfCnpj.Item;
                dest_infNFSe_emit.IM                = orig.LoteRps.InscricaoMunicipal;
                dest_infNFSe_emit.xNome             = envio.ComplementoLote.DadosPrestador.RazaoSocial;
                dest_infNFSe_emit.fone              = envio.ComplementoLote.DadosPrestador.Contato.Telefone;
                dest_infNFSe_emit.email             = envio.ComplementoLote.DadosPrestador.Contato.Email;

                //EnderNac
                dest_infNFSe_emit.enderNac = new TCEnderecoEmitente();
                dest_infNFSe_emit.enderNac.xLgr    = envio.ComplementoLote.DadosPrestador.Endereco.Endereco;
                dest_infNFSe_emit.enderNac.nro     = envio.ComplementoLote.DadosPrestador.Endereco.Numero;
                dest_infNFSe_emit.enderNac.xBairro = envio.ComplementoLote.DadosPrestador.Endereco.Bairro;
                dest_infNFSe_emit.enderNac.cMun    = envio.ComplementoLote.DadosPrestador.Endereco.CodigoMunicipio.ToString();
                // selecionaTuf_NFSe upper-cases the code and falls back to TO for anything it does
                // not list.
                dest_infNFSe_emit.enderNac.UF      = selecionaTuf_NFSe(envio.ComplementoLote.DadosPrestador.Endereco.Uf);
                dest_infNFSe_emit.enderNac.CEP     = envio.ComplementoLote.DadosPrestador.Endereco.Cep;

                dest_infNFSe.emit = dest_infNFSe_emit;

                TCValoresNFSe dest_infNFSe_valores = new TCValoresNFSe();
                // decimal.ToString() follows the current culture; replacing commas gives a dot
                // separator either way, so 1500,50 under a comma culture becomes 1500.50. The
                // default format uses no grouping separators, so no other commas appear.
                dest_infNFSe_valores.vBC      = orig_infDeclaracaoPrestacaoServico.Servico.Valores.ValorServicos.ToString().Replace(",", ".");
                dest_infNFSe_valores.pAliqAplic = orig_infDeclaracaoPrestacaoServico.Servico.Valores.Aliquota.ToString().Replace(",", ".");
                dest_infNFSe_valores.vISSQN   = orig_infDeclaracaoPrestacaoServico.Servico.Valores.ValorIss.ToString().Replace(",", ".");
                // The net value is computed from the declared amounts by RetornaValorLiquido
                // rather than copied from the request.
                dest_infNFSe_valores.vLiq     = RetornaValorLiquido(orig_infDeclaracaoPrestacaoServico).Replace(",", ".");

                dest_infNFSe.valores = dest_infNFSe_valores;

                // The reform tax group is created only when the RPS carries IBSCBS; without it the
                // NFSe has no IBSCBS element at all, even if the service complement has reform
                // data.
                if (orig_infDeclaracaoPrestacaoServico.IBSCBS != null)
                {
                    dest_infNFSe.IBSCBS = new TCRTCIBSCBS();
                    dest_infNFSe.IBSCBS.cLocalidadeIncid = orig_infDeclaracaoPrestacaoServico.IBSCBS.finNFSe;
                    dest_infNFSe.IBSCBS.xLocalidadeIncid = orig_infDeclaracaoPrestacaoServico.IBSCBS.indFinal;

                    // Each level is checked before descending, so a partial source tree yields a
                    // smaller totCIBS group instead of an exception.
                    if (orig_infDeclaracaoPrestacaoServico.IBSCBS.valores != null
                        && orig_infDeclaracaoPrestacaoServico.IBSCBS.valores.trib != null && orig_infDeclaracaoPrestacaoServico.IBSCBS.valores.trib.total != null)
                    {
                        if (orig_infDeclaracaoPrestacaoServico.IBSCBS.valores.trib.total.IBSCBSTot != null)
                        {
                            dest_infNFSe.IBSCBS.totCIBS = new TCRTCTotalCIBS();
                            dest_infNFSe.IBSCBS.totCIBS.vTotNF =
                                FormataDecimal(orig_infDeclaracaoPrestacaoServico.IBSCBS.valores.trib.total.IBSCBSTot.vBCIBSCBS);

                            // When gIBS is present, its gIBSUF and gIBSMun are read without their
                            // own checks, so both must be present; a missing one throws and aborts
                            // the whole conversion.
                            if (orig_infDeclaracaoPrestacaoServico.IBSCBS.valores.trib.total.IBSCBSTot.gIBS != null)
                            {
                                dest_infNFSe.IBSCBS.totCIBS.gIBS = new TCRTCTotalIBS();
                                dest_infNFSe.IBSCBS.totCIBS.gIBS.vIBSTot =
                                    FormataDecimal(orig_infDeclaracaoPrestacaoServico.IBSCBS.valores.trib.total.IBSCBSTot.gIBS.vIBS);

                                dest_infNFSe.IBSCBS.totCIBS.gIBS.gIBSUFTot = new TCRTCTotalIBSUF();
                                dest_infNFSe.IBSCBS.totCIBS.gIBS.gIBSUFTot.vDifUF =
                                    FormataDecimal(orig_infDeclaracaoPrestacaoServico.IBSCBS.valores.trib.total.IBSCBSTot.gIBS.gIBSUF.vDif);
                                dest_infNFSe.IBSCBS.totCIBS.gIBS.gIBSUFTot.vIBSUF =
                                    FormataDecimal(orig_infDeclaracaoPrestacaoServico.IBSCBS.valores.trib.total.IBSCBSTot.gIBS.gIBSUF.vIBSUF);

                                dest_infNFSe.IBSCBS.totCIBS.gIBS.gIBSMunTot = new TCRTCTotalIBSMun();
                                dest_infNFSe.IBSCBS.totCIBS.gIBS.gIBSMunTot.vDifMun =
                                    FormataDecimal(orig_infDeclaracaoPrestacaoServico.IBSCBS.valores.trib.total.IBSCBSTot.gIBS.gIBSMun.vDif);
                                dest_infNFSe.IBSCBS.totCIBS.gIBS.gIBSMunTot.vIBSMun =
                                    FormataDecimal(orig_infDeclaracaoPrestacaoServico.IBSCBS.valores.trib.total.IBSCBSTot.gIBS.gIBSMun.vIBSMun);
                            }

                            // The CBS total is independent of the IBS total: either may be present
                            // without the other.
                            if (orig_infDeclaracaoPrestacaoServico.IBSCBS.valores.trib.total.IBSCBSTot.gCBS != null)
                            {
                                dest_infNFSe.IBSCBS.totCIBS.gCBS = new TCRTCTotalCBS();
                                dest_infNFSe.IBSCBS.totCIBS.gCBS.vCBS =
                                    FormataDecimal(orig_infDeclaracaoPrestacaoServico.IBSCBS.valores.trib.total.IBSCBSTot.gCBS.vCBS);
                                dest_infNFSe.IBSCBS.totCIBS.gCBS.vDifCBS =
                                    FormataDecimal(orig_infDeclaracaoPrestacaoServico.IBSCBS.valores.trib.total.IBSCBSTot.gCBS.vDif);
                            }
                        }
                    }
                    // The rates come from the first service complement, ComplementoServicos[0],
                    // for every RPS. The array must have at least one entry, and when that entry's
                    // Servico is set, its IBSCBS and gIBSCBS must also be set or the accesses
                    // below throw.
                    tcDadosServico tcds = envio.ComplementoServicos[0].Servico;
                    if (tcds != null)
                    {
                        dest_infNFSe.IBSCBS.valores = new TCRTCValoresIBSCBS();
                        // FormataDecimal turns a null into 0.00, so an absent base value is sent
                        // as zero rather than omitted.
                        dest_infNFSe.IBSCBS.valores.vBC =
                            FormataDecimal(tcds.IBSCBS.gIBSCBS.vBC);
                        if (tcds.IBSCBS.gIBSCBS.gIBSUF != null)
                        {
                            dest_infNFSe.IBSCBS.valores.uf = new TCRTCValoresIBSCBSUF();
                            dest_infNFSe.IBSCBS.valores.uf.pIBSUF =
                                FormataDecimal(tcds.IBSCBS.gIBSCBS.gIBSUF.pIBSUF);
                            dest_infNFSe.IBSCBS.valores.uf.pAliqEfetUF =
                                FormataDecimal(tcds.IBSCBS.gIBSCBS.gIBSUF.vIBSUF);
                            // Reduction percentages are written only when the matching deferral
                            // group exists; the municipal and federal parts below follow the same
                            // rule.
                            if (tcds.IBSCBS.gIBSCBS.gIBSUF.gDif != null)
                                dest_infNFSe.IBSCBS.valores.uf.pRedAliqUF =
                                    FormataDecimal(tcds.IBSCBS.gIBSCBS.gIBSUF.gDif.pDif);
                        }
                        if (tcds.IBSCBS.gIBSCBS.gIBSMun != null)
                        {
                            dest_infNFSe.IBSCBS.valores.mun = new TCRTCValoresIBSCBSMun();
                            dest_infNFSe.IBSCBS.valores.mun.pIBSMun =
                                FormataDecimal(tcds.IBSCBS.gIBSCBS.gIBSMun.pIBSMun);
                            dest_infNFSe.IBSCBS.valores.mun.pAliqEfetMun =
                                FormataDecimal(tcds.IBSCBS.gIBSCBS.gIBSMun.vIBSMun);
                            if (tcds.IBSCBS.gIBSCBS.gIBSMun.gDif != null)
                                dest_infNFSe.IBSCBS.valores.mun.pRedAliqMun =
                                    FormataDecimal(tcds.IBSCBS.gIBSCBS.gIBSMun.gDif.pDif);
                        }
                        if (tcds.IBSCBS.gIBSCBS.gCBS != null)
                        {
                            dest_infNFSe.IBSCBS.valores.fed = new TCRTCValoresIBSCBSFed();
                            dest_infNFSe.IBSCBS.valores.fed.pCBS =
                                FormataDecimal(tcds.IBSCBS.gIBSCBS.gCBS.pCBS);
                            dest_infNFSe.IBSCBS.valores.fed.pAliqEfetCBS =
                                FormataDecimal(tcds.IBSCBS.gIBSCBS.gCBS.vCBS);
                            if (tcds.IBSCBS.gIBSCBS.gCBS.gDif != null)
                                dest_infNFSe.IBSCBS.valores.fed.pRedAliqCBS =
                                    FormataDecimal(tcds.IBSCBS.gIBSCBS.gCBS.gDif.pDif);
                        }
                    }
                }

                // The NFSe identifier is sent empty.
                dest_infNFSe.Id = "";
                // ConverteEnviarLoteRpsEnvio_DPS runs its own loop over all RPS of the lot, so it
                // is called once per pass of this loop and each call writes the lotes files again
                // before the last result is kept.
                dest_infNFSe.DPS = ConverteEnviarLoteRpsEnvio_DPS(envio, orig);
            }

            // infNFSe is attached once after the loop, so the NFSe holds whatever the final pass
            // wrote.
            dest.infNFSe = dest_infNFSe;
            Log.WriteLine("Fim ConverteEnviarLoteRpsEnvio_NFSe 2 retornando return...");
            return dest;
        }

        /// <summary>
        /// Computes the net amount: service value minus each deduction that is greater than zero,
        /// with ISS deducted only when IssRetido.Equals(1) holds. Example: services 1000.00, PIS
        /// 6.50, COFINS 30.00, IR 15.00 and retained ISS 50.00 give 1000 - 6.50 - 30 - 15 - 50 =
        /// 898.50. Negative inputs are ignored rather than added back.
        /// </summary>
        private static string RetornaValorLiquido(tcInfDeclaracaoPrestacaoServico declaracaoOrig)
        {
            tcValoresDeclaracaoServico vds = declaracaoOrig.Servico.Valores;
            decimal ValorLiquido = 0;
            decimal DescontoIncondicionado = 0;
            decimal DescontoCondicionado = 0;
            decimal ValorPis = 0;
            decimal ValorCofins = 0;
            decimal ValorIss = 0, ValorIr = 0, ValorCsll = 0, OutrasRetencoes = 0;
            decimal ValorServicos = vds.ValorServicos;
            if (vds.DescontoCondicionado > 0)
                DescontoCondicionado = vds.DescontoCondicionado;
            if (vds.DescontoIncondicionado > 0)
                DescontoIncondicionado = vds.DescontoIncondicionado;
            if (vds.ValorPis > 0)
                ValorPis = vds.ValorPis;
            if (vds.ValorCofins > 0)
                ValorCofins = vds.ValorCofins;
            if (vds.ValorIr > 0)
                ValorIr = vds.ValorIr;
            if (vds.ValorCsll > 0)
                ValorCsll = vds.ValorCsll;
            if (vds.ValorIss > 0 && declaracaoOrig.Servico.IssRetido.Equals(1))
                ValorIss = vds.ValorIss;
            if (vds.OutrasRetencoes > 0)
                OutrasRetencoes = vds.OutrasRetencoes;
            ValorLiquido = ValorServicos - ValorPis - DescontoCondicionado - DescontoIncondicionado - ValorCofins - ValorIss - ValorIr - ValorCsll - OutrasRetencoes;
            // #0.00 gives two decimals and at least one integer digit using the current culture's
            // separator; the caller replaces a comma with a dot.
            return ValorLiquido.ToString("#0.00");
        }

        /// <summary>
        /// Builds the DPS inside the NFSe. For each RPS it fills identification, provider, taker,
        /// intermediary, service, values and taxes into the single dest.infDPS, so the last RPS
        /// determines the result. Most optional data is looked up first per RPS through
        /// BuscaCampoComplementoRps and then in the provider configuration through
        /// BuscaComplementosConfigurador.
        /// </summary>
        private nfse_nacional_NFSe_v1_02.TCDPS ConverteEnviarLoteRpsEnvio_DPS(nfsetipos.BeltaroEnviarLoteRpsEnvio envio, nfsetipos.EnviarLoteRpsEnvio orig)
        {
            // Read once per lot; the later comparison with "sim" ignores case, and any other value
            // keeps the municipal registration in the output.
            string naoEnviarInscricaoMunicipalPrestador = FunGenericas.BuscaComplementosConfigurador(orig.LoteRps.CpfCnpj.Item, "naoEnviarInscricaoMunicipalPrestador");

            nfse_nacional_NFSe_v1_02.TCDPS dest = new TCDPS();
            dest.infDPS           = new TCInfDPS();
            dest.infDPS.valores   = new TCInfoValores();
            dest.infDPS.valores.trib = new TCInfoTributacao();
            dest.infDPS.valores.trib.totTrib = new TCTribTotal();

            dest.versao           = "1.01";

            // One offset is taken before the loop and appended to every emission time in the lot.
            string dataFormatada = DateTime.Now.ToString("zzz");

            for (int i = 0; i < orig.LoteRps.QuantidadeRps; i++)
            {
                tcInfRps orig_rps              = orig.LoteRps.ListaRps[i].InfDeclaracaoPrestacaoServico.Rps;
                tcInfDeclaracaoPrestacaoServico orig_infDeclaracaoPrestacaoServico = orig.LoteRps.ListaRps[i].InfDeclaracaoPrestacaoServico;

                dest.infDPS.Id        = "";
                // Each RPS records the current DPS Id under
                // lotes/<provider>/<numero>.<serie>.<tipo>, the file SelecionaChaveDPS reads back;
                // the value saved is the Id assigned just above.
                SalvaArquivoConsultaRps_ChaveDPS(dest.infDPS.Id, orig_infDeclaracaoPrestacaoServico.Prestador.CpfCnpj.Item, orig_rps.IdentificacaoRps);
                // The environment is fixed at Item1 here and does not follow any environment value
                // of the request.
                dest.infDPS.tpAmb     = TSTipoAmbiente.Item1;
                dest.infDPS.dhEmi     = orig_infDeclaracaoPrestacaoServico.Rps.DataEmissao.ToString("yyyy-MM-dd'T'HH:mm:ss") + dataFormatada;

                // The check uses DataEmissao formatted with the current culture's default pattern,
                // so whether it finds 00:00:00 depends on that culture; when it does and dhEmi
                // contains 12:00:00, that text is replaced by 00:00:00.
                var data = orig_infDeclaracaoPrestacaoServico.Rps.DataEmissao.ToString();
                Log.WriteLine("DataEmissao: " + data);
                if (data.Contains("00:00:00") && dest.infDPS.dhEmi.Contains("12:00:00"))
                {
                    Log.WriteLine("Antes - dest.infDPS.dhEmi: " + dest.infDPS.dhEmi);
                    dest.infDPS.dhEmi = dest.infDPS.dhEmi.Replace("12:00:00", "00:00:00");
                    Log.WriteLine("Depois - dest.infDPS.dhEmi: " + dest.infDPS.dhEmi);
                }

                dest.infDPS.verAplic  = "1";
                dest.infDPS.serie     = orig_rps.IdentificacaoRps.Serie;
                dest.infDPS.nDPS      = orig_rps.IdentificacaoRps.Numero;
                // Competence is sent as a date only, in yyyy-MM-dd.
                dest.infDPS.dCompet   = orig_infDeclaracaoPrestacaoServico.Competencia.ToString("yyyy-MM-dd");
                dest.infDPS.tpEmit    = TSEmitenteDPS.Item1;
                dest.infDPS.cLocEmi   = orig.LoteRps.ListaRps[i].InfDeclaracaoPrestacaoServico.Servico.CodigoMunicipio.ToString();

                // Substitution data is sent only when the RPS names a replaced RPS; key and reason
                // text start as null and are filled from the lookups below.
                if (orig_infDeclaracaoPrestacaoServico.Rps.RpsSubstituido != null)
                {
                    dest.infDPS.subst = new TCSubstituicao();
                    dest.infDPS.subst.chSubstda = null;
                    dest.infDPS.subst.xMotivo   = null;
                    // Os valores de "chNFSubstituida", "codMotivoSubst" e "motivoSubst" devem vir do Complemento do Lote
                    string chNFSubstituida = FunGenericas.BuscaCampoComplementoRps(envio, "chNFSubstituida", orig_rps.IdentificacaoRps.Numero, orig_rps.IdentificacaoRps.Serie, orig_rps.IdentificacaoRps.Tipo);
                    if (string.IsNullOrEmpty(chNFSubstituida)) chNFSubstituida = FunGenericas.BuscaComplementosConfigurador(envio.EnviarLoteRpsEnvio.LoteRps.CpfCnpj.Item, "chNFSubstituida").Trim().ToUpper();
                    if (!string.IsNullOrEmpty(chNFSubstituida))
                        dest.infDPS.subst.chSubstda = chNFSubstituida;
                    string codMotivoSubst = FunGenericas.BuscaCampoComplementoRps(envio, "codMotivoSubst", orig_rps.IdentificacaoRps.Numero, orig_rps.IdentificacaoRps.Serie, orig_rps.IdentificacaoRps.Tipo);
                    if (string.IsNullOrEmpty(codMotivoSubst)) codMotivoSubst  = FunGenericas.BuscaComplementosConfigurador(envio.EnviarLoteRpsEnvio.LoteRps.CpfCnpj.Item, "codMotivoSubst").Trim().ToUpper();
                    if (!string.IsNullOrEmpty(codMotivoSubst))
                    {
                        // Codes 1 to 5 map to their items; any other non-empty text, such as 9 or
                        // 01, becomes Item99. When no code is found, cMotivo keeps its default
                        // enum value.
                        switch (codMotivoSubst)
                        {
                            case "1": dest.infDPS.subst.cMotivo = TSCodJustSubst.Item01; break;
                            case "2": dest.infDPS.subst.cMotivo = TSCodJustSubst.Item02; break;
                            case "3": dest.infDPS.subst.cMotivo = TSCodJustSubst.Item03; break;
                            case "4": dest.infDPS.subst.cMotivo = TSCodJustSubst.Item04; break;
                            case "5": dest.infDPS.subst.cMotivo = TSCodJustSubst.Item05; break;
                            default : dest.infDPS.subst.cMotivo = TSCodJustSubst.Item99; break;
                        }
                    }
                    string motivoSubst = FunGenericas.BuscaCampoComplementoRps(envio, "motivoSubst", orig_rps.IdentificacaoRps.Numero, orig_rps.IdentificacaoRps.Serie, orig_rps.IdentificacaoRps.Tipo);
                    if (string.IsNullOrEmpty(motivoSubst)) motivoSubst = FunGenericas.BuscaComplementosConfigurador(envio.EnviarLoteRpsEnvio.LoteRps.CpfCnpj.Item, "motivoSubst").Trim().ToUpper();
                    if (!string.IsNullOrEmpty(motivoSubst))
                        dest.infDPS.subst.xMotivo   = motivoSubst;
                }

                // The branch compares the enum's member name as text. The first branch sends
                // identification, registration and contacts with no name and no address; the
                // second adds the corporate name and a national address.
                string ItemTpEmi = dest.infDPS.tpEmit.ToString();
                if (ItemTpEmi.Equals("Item1"))
                {
                    dest.infDPS.prest                    = new TCInfoPrestador();
                    dest.infDPS.prest.Item               = orig_infDeclaracaoPrestacaoServico.Prestador.CpfCnpj.Item;
                    dest.infDPS.prest.ItemElementName    = orig_infDeclaracaoPrestacaoServico.Prestador.CpfCnpj.ItemElementName == nfsetipos.ItemChoiceType.Cpf ? ItemChoiceType1.CPF : ItemChoiceType1.CNPJ;
                    dest.infDPS.prest.CAEPF              = null;
                    // IM is omitted only when the configuration says sim, in any letter case.
                    dest.infDPS.prest.IM = !naoEnviarInscricaoMunicipalPrestador.Equals("sim", StringComparison.OrdinalIgnoreCase) ? orig_infDeclaracaoPrestacaoServico.Prestador.InscricaoMunicipal : null;
                    dest.infDPS.prest.email              = envio.ComplementoLote.DadosPrestador.Contato.Email;
                    dest.infDPS.prest.fone               = envio.ComplementoLote.DadosPrestador.Contato.Telefone;
                    dest.infDPS.prest.end                = new TCEndereco();
                    // end is created and then set to null, so no provider address is serialized in
                    // this branch.
                    dest.infDPS.prest.end                = null;
                }
                else
                {
                    dest.infDPS.prest                    = new TCInfoPrestador();
                    dest.infDPS.prest.Item               = orig_infDeclaracaoPrestacaoServico.Prestador.CpfCnpj.Item;
                    dest.infDPS.prest.ItemElementName    = orig_infDeclaracaoPrestacaoServico.Prestador.CpfCnpj.ItemElementName == nfsetipos.ItemChoiceType.Cpf ? ItemChoiceType1.CPF : ItemChoiceType1.CNPJ;
                    dest.infDPS.prest.CAEPF              = null;
                    dest.infDPS.prest.IM = !naoEnviarInscricaoMunicipalPrestador.Equals("sim", StringComparison.OrdinalIgnoreCase) ? orig_infDeclaracaoPrestacaoServico.Prestador.InscricaoMunicipal : null;
                    dest.infDPS.prest.xNome              = envio.ComplementoLote.DadosPrestador.RazaoSocial;
                    dest.infDPS.prest.email              = envio.ComplementoLote.DadosPrestador.Contato.Email;
                    dest.infDPS.prest.fone               = envio.ComplementoLote.DadosPrestador.Contato.Telefone;
                    dest.infDPS.prest.end                = new TCEndereco();
                    dest.infDPS.prest.end.xLgr           = envio.ComplementoLote.DadosPrestador.Endereco.Endereco;
                    dest.infDPS.prest.end.nro            = envio.ComplementoLote.DadosPrestador.Endereco.Numero;
                    dest.infDPS.prest.end.xCpl           = envio.ComplementoLote.DadosPrestador.Endereco.Complemento;
                    dest.infDPS.prest.end.xBairro        = envio.ComplementoLote.DadosPrestador.Endereco.Bairro;
                    TCEnderNac EnderNac                  = new TCEnderNac();
                    EnderNac.cMun                        = envio.ComplementoLote.DadosPrestador.Endereco.CodigoMunicipio.ToString();
                    EnderNac.CEP                         = envio.ComplementoLote.DadosPrestador.Endereco.Cep;
                    dest.infDPS.prest.end.Item           = EnderNac;
                }
                // regApTribSN is serialized only when regApTribSNSpecified is true, which the code
                // below sets only for TmpSimples 3.
                dest.infDPS.prest.regTrib            = new TCRegTrib();
                dest.infDPS.prest.regTrib.regApTribSNSpecified = false;

                // TmpSimples mirrors the opSimpNac choice as a number (1, 2 or 3) for the later
                // decisions on pAliq and on the total-tax group.
                sbyte TmpSimples = 0;

                // OptanteSimplesNacional 2 maps to Item1 with TmpSimples 1. Otherwise
                // RegimeEspecialTributacao decides: 5 gives Item2 and TmpSimples 2, while 6 and
                // every other value give Item3 and TmpSimples 3. A non-optant with regime 0, for
                // example, ends as Item3 with TmpSimples 3.
                if (orig_infDeclaracaoPrestacaoServico.OptanteSimplesNacional.Equals(2))
                {
                    dest.infDPS.prest.regTrib.opSimpNac = TSOpSimpNac.Item1;
                    TmpSimples = 1;
                }
                else
                {
                    switch (orig_infDeclaracaoPrestacaoServico.RegimeEspecialTributacao)
                    {
                        case 5: dest.infDPS.prest.regTrib.opSimpNac = TSOpSimpNac.Item2; TmpSimples = 2; break;
                        case 6: dest.infDPS.prest.regTrib.opSimpNac = TSOpSimpNac.Item3; TmpSimples = 3; break;
                        default: dest.infDPS.prest.regTrib.opSimpNac = TSOpSimpNac.Item3; TmpSimples = 3; break;
                    }
                }

                if (TmpSimples.Equals(3))
                    dest.infDPS.prest.regTrib.regApTribSNSpecified = true;

                // The configured value is trimmed and upper-cased; 1, 2 and 3 select their items,
                // and anything else, including an empty value, falls back to Item1.
                string regApTribSN = FunGenericas.BuscaComplementosConfigurador(envio.EnviarLoteRpsEnvio.LoteRps.CpfCnpj.Item, "regApTribSN").Trim().ToUpper();
                switch (regApTribSN)
                {
                    case "1": dest.infDPS.prest.regTrib.regApTribSN = TSRegimeApuracaoSimpNac.Item1; break;
                    case "2": dest.infDPS.prest.regTrib.regApTribSN = TSRegimeApuracaoSimpNac.Item2; break;
                    case "3": dest.infDPS.prest.regTrib.regApTribSN = TSRegimeApuracaoSimpNac.Item3; break;
                    default : dest.infDPS.prest.regTrib.regApTribSN = TSRegimeApuracaoSimpNac.Item1; break;
                }

                // Regimes 0, 5, 6 and unlisted values all give Item0, and the item numbers for 1,
                // 2, 3 and 4 do not follow the source numbers, so this table has to be read entry
                // by entry.
                switch (orig_infDeclaracaoPrestacaoServico.RegimeEspecialTributacao)
                {
                    case 0: dest.infDPS.prest.regTrib.regEspTrib = TSRegEspTrib.Item0; break;  // Nenhum
                    case 1: dest.infDPS.prest.regTrib.regEspTrib = TSRegEspTrib.Item3; break;  // ItemMicroempresaMunicipal
                    case 2: dest.infDPS.prest.regTrib.regEspTrib = TSRegEspTrib.Item2; break;  // NaoIncidencia
                    case 3: dest.infDPS.prest.regTrib.regEspTrib = TSRegEspTrib.Item6; break;  // ProfissionalAutonomo
                    case 4: dest.infDPS.prest.regTrib.regEspTrib = TSRegEspTrib.Item1; break;  // Se eu nao envio Cooperativa eu tenho que setar como item 1
                    case 5: dest.infDPS.prest.regTrib.regEspTrib = TSRegEspTrib.Item0; break;  // Desimplificacao
                    case 6: dest.infDPS.prest.regTrib.regEspTrib = TSRegEspTrib.Item0; break;  // Desimplificacao
                    default: dest.infDPS.prest.regTrib.regEspTrib = TSRegEspTrib.Item0; break; // Nenhum
                }

                // Tomador NFSe

                dest.infDPS.toma          = new TCInfoPessoa();
                // The taker's document goes into Item with CPF or CNPJ as its element name; the
                // foreign-address branch below overrides the element name with NIF.
                dest.infDPS.toma.Item     = orig_infDeclaracaoPrestacaoServico.Tomador.IdentificacaoTomador.CpfCnpj.Item;
                dest.infDPS.toma.ItemElementName  = orig_infDeclaracaoPrestacaoServico.Tomador.IdentificacaoTomador.CpfCnpj.ItemElementName == nfsetipos.ItemChoiceType.Cpf ? ItemChoiceType2.CPF : ItemChoiceType2.CNPJ;
                // A CAEPF for the taker is set only when a lookup finds one; otherwise the field
                // stays null and is not sent.
                string CAEPF_Tomador = FunGenericas.BuscaCampoComplementoRps(envio, "CAEPF_Tomador", orig_rps.IdentificacaoRps.Numero, orig_rps.IdentificacaoRps.Serie, orig_rps.IdentificacaoRps.Tipo);
                if (string.IsNullOrEmpty(CAEPF_Tomador)) CAEPF_Tomador  = FunGenericas.BuscaComplementosConfigurador(envio.EnviarLoteRpsEnvio.LoteRps.CpfCnpj.Item, "CAEPF_Tomador").Trim().ToUpper();
                if (!string.IsNullOrEmpty(CAEPF_Tomador))
                    dest.infDPS.toma.CAEPF = CAEPF_Tomador;
                dest.infDPS.toma.IM       = orig_infDeclaracaoPrestacaoServico.Tomador.IdentificacaoTomador.InscricaoMunicipal;
                dest.infDPS.toma.xNome    = orig_infDeclaracaoPrestacaoServico.Tomador.RazaoSocial;
                dest.infDPS.toma.email    = orig_infDeclaracaoPrestacaoServico.Tomador.Contato.Email;
                dest.infDPS.toma.fone     = orig_infDeclaracaoPrestacaoServico.Tomador.Contato.Telefone;

                dest.infDPS.toma.end      = new TCEndereco();

                // Uf must be exactly EX, in upper case, for the foreign-address branch; any other
                // value, including ex, is treated as a national address.
                if (!orig_infDeclaracaoPrestacaoServico.Tomador.Endereco.Uf.Equals("EX"))
                {
                    dest.infDPS.toma.end.xLgr         = orig_infDeclaracaoPrestacaoServico.Tomador.Endereco.Endereco;
                    dest.infDPS.toma.end.nro          = orig_infDeclaracaoPrestacaoServico.Tomador.Endereco.Numero;
                    dest.infDPS.toma.end.xCpl         = orig_infDeclaracaoPrestacaoServico.Tomador.Endereco.Complemento;
                    dest.infDPS.toma.end.xBairro      = orig_infDeclaracaoPrestacaoServico.Tomador.Endereco.Bairro;
                    TCEnderNac EnderNac = new TCEnderNac();
                    EnderNac.cMun                     = orig_infDeclaracaoPrestacaoServico.Tomador.Endereco.CodigoMunicipio.ToString();
                    EnderNac.CEP                      = orig_infDeclaracaoPrestacaoServico.Tomador.Endereco.Cep;
                    dest.infDPS.toma.end.Item         = EnderNac;
                }
                else
                {
                    // For a foreign taker the same document value is sent under NIF and the
                    // country comes from CodigoPais. Postal code, city and region default to
                    // EXTERIOR unless the lookups return text.
                    TCEnderExt EnderExterno           = new TCEnderExt();
                    dest.infDPS.toma.Item             = orig_infDeclaracaoPrestacaoServico.Tomador.IdentificacaoTomador.CpfCnpj.Item;
                    dest.infDPS.toma.ItemElementName  = ItemChoiceType2.NIF;
                    EnderExterno.cPais                = orig_infDeclaracaoPrestacaoServico.Tomador.Endereco.CodigoPais.ToString();

                    EnderExterno.cEndPost             = "EXTERIOR";
                    EnderExterno.xCidade              = "EXTERIOR";
                    EnderExterno.xEstProvReg          = "EXTERIOR";

                    string endPostExterior = FunGenericas.BuscaCampoComplementoRps(envio, "endPostExterior", orig_rps.IdentificacaoRps.Numero, orig_rps.IdentificacaoRps.Serie, orig_rps.IdentificacaoRps.Tipo);
                    if (string.IsNullOrEmpty(endPostExterior)) endPostExterior = FunGenericas.BuscaComplementosConfigurador(envio.EnviarLoteRpsEnvio.LoteRps.CpfCnpj.Item, "endPostExterior").Trim().ToUpper();
                    if (!string.IsNullOrEmpty(endPostExterior))
                        EnderExterno.cEndPost = endPostExterior;

                    string cidadeExterior = FunGenericas.BuscaCampoComplementoRps(envio, "cidadeExterior", orig_rps.IdentificacaoRps.Numero, orig_rps.IdentificacaoRps.Serie, orig_rps.IdentificacaoRps.Tipo);
                    if (string.IsNullOrEmpty(cidadeExterior)) cidadeExterior  = FunGenericas.BuscaComplementosConfigurador(envio.EnviarLoteRpsEnvio.LoteRps.CpfCnpj.Item, "cidadeExterior").Trim().ToUpper();
                    if (!string.IsNullOrEmpty(cidadeExterior))
                        EnderExterno.xCidade = cidadeExterior;

                    string estProvExterior = FunGenericas.BuscaCampoComplementoRps(envio, "estProvExterior", orig_rps.IdentificacaoRps.Numero, orig_rps.IdentificacaoRps.Serie, orig_rps.IdentificacaoRps.Tipo);
                    if (string.IsNullOrEmpty(estProvExterior)) estProvExterior  = FunGenericas.BuscaComplementosConfigurador(envio.EnviarLoteRpsEnvio.LoteRps.CpfCnpj.Item, "estProvExterior").Trim().ToUpper();
                    if (!string.IsNullOrEmpty(estProvExterior))
                        EnderExterno.xEstProvReg        = estProvExterior;

                    dest.infDPS.toma.end.Item = EnderExterno;
                }

                //--------------- Intermediario -----------------
                if (orig_infDeclaracaoPrestacaoServico.Intermediario != null)
                {
                    // Built only when an intermediary is present. Its end object is created with
                    // all text fields null and no address choice, and phone and e-mail are
                    // cleared.
                    dest.infDPS.interm                    = new TCInfoPessoa();
                    dest.infDPS.interm.Item               = orig_infDeclaracaoPrestacaoServico.Intermediario.IdentificacaoIntermediario.CpfCnpj.Item;
                    dest.infDPS.interm.ItemElementName    = orig_infDeclaracaoPrestacaoServico.Intermediario.IdentificacaoIntermediario.CpfCnpj.ItemElementName == nfsetipos.ItemChoiceType.Cpf ? ItemChoiceType2.CPF : ItemChoiceType2.CNPJ;
                    dest.infDPS.interm.CAEPF              = null;
                    dest.infDPS.interm.IM                 = orig_infDeclaracaoPrestacaoServico.Intermediario.IdentificacaoIntermediario.InscricaoMunicipal;
                    dest.infDPS.interm.xNome              = orig_infDeclaracaoPrestacaoServico.Intermediario.RazaoSocial;
                    dest.infDPS.interm.end                = new TCEndereco();
                    dest.infDPS.interm.end.xLgr         = null;
                    dest.infDPS.interm.end.nro          = null;
                    dest.infDPS.interm.end.xCpl         = null;
                    dest.infDPS.interm.end.xBairro      = null;
                    dest.infDPS.interm.fone               = null;
                    dest.infDPS.interm.email              = null;
                }
                // ------- Serv
                dest.infDPS.serv                        = new TCServ();
                dest.infDPS.serv.locPrest               = new TCLocPrest();
                dest.infDPS.serv.locPrest.cLocPrestacao = orig_infDeclaracaoPrestacaoServico.Servico.CodigoMunicipio.ToString();
                dest.infDPS.serv.cServ                  = new TCCServ();
                dest.infDPS.serv.cServ.cTribNac         = orig_infDeclaracaoPrestacaoServico.Servico.ItemListaServico;
                // The description is cut to at most 2000 characters: a 2500-character text keeps
                // its first 2000, a 300-character one is kept whole. A null Discriminacao throws
                // here.
                dest.infDPS.serv.cServ.xDescServ        = orig_infDeclaracaoPrestacaoServico.Servico.Discriminacao.Substring(0, Math.Min(2000, orig_infDeclaracaoPrestacaoServico.Servico.Discriminacao.Length));
                                                          // Optativo Ver validação no manual
                if (orig_infDeclaracaoPrestacaoServico.Servico.CodigoNbs != null)
                    dest.infDPS.serv.cServ.cNBS         = orig_infDeclaracaoPrestacaoServico.Servico.CodigoNbs;

                // The lookup key is codIntContrib while the target field is cIntContrib.
                string cIntContrib = FunGenericas.BuscaCampoComplementoRps(envio, "codIntContrib", orig_rps.IdentificacaoRps.Numero, orig_rps.IdentificacaoRps.Serie, orig_rps.IdentificacaoRps.Tipo);
                if (string.IsNullOrEmpty(cIntContrib)) cIntContrib  = FunGenericas.BuscaComplementosConfigurador(envio.EnviarLoteRpsEnvio.LoteRps.CpfCnpj.Item, "codIntContrib").Trim().ToUpper();
                if (!string.IsNullOrEmpty(cIntContrib))
                    dest.infDPS.serv.cServ.cIntContrib      = cIntContrib;
                // Ainda não homologado o envio com este campo
                dest.infDPS.serv.comExt                 = new TCComExterior();
                // Each of these optional groups is created and immediately replaced with null, so
                // none of them is serialized.
                dest.infDPS.serv.comExt                 = null;
                // Rotina lsadppu ainda não disponibilizada
                dest.infDPS.serv.lsadppu                = new TCLocacaoSublocacao();
                dest.infDPS.serv.lsadppu                = null;
                // Ainda não homologado o envio com este campo - Porém é opcional !!!
                dest.infDPS.serv.obra                   = new TCInfoObra();
                dest.infDPS.serv.obra                   = null;
                // Ainda não homologado o envio com este campo - Porém é opcional !!!
                dest.infDPS.serv.atvEvento              = new TCAtvEvento();
                dest.infDPS.serv.atvEvento              = null;
                // Ainda não homologado o envio com este campo - Porém é opcional !!!
                dest.infDPS.serv.explRod                = new TCExploracaoRodoviaria();
                dest.infDPS.serv.explRod                = null;
                // Campo opcional
                dest.infDPS.serv.infoCompl              = new TCInfoCompl();
                dest.infDPS.serv.infoCompl              = null;

                // Valores
                dest.infDPS.valores                     = new TCInfoValores();
                // valores was replaced by a fresh object just above, discarding the trib and
                // totTrib objects created before the loop; both are rebuilt below.
                dest.infDPS.valores.vServPrest          = new TCVServPrest();
                // vReceb is omitted in the Item1 branch and carries the service value otherwise.
                if (ItemTpEmi.Equals("Item1"))
                {
                    dest.infDPS.valores.vServPrest.vReceb     = null;
                }
                else
                {
                    dest.infDPS.valores.vServPrest.vReceb     = orig_infDeclaracaoPrestacaoServico.Servico.Valores.ValorServicos.ToString().Replace(",", ".");
                }
                dest.infDPS.valores.vServPrest.vServ          = orig_infDeclaracaoPrestacaoServico.Servico.Valores.ValorServicos.ToString().Replace(",", ".");

                // The discount group appears only if at least one discount is positive, and inside
                // it a non-positive discount is left null.
                if (orig_infDeclaracaoPrestacaoServico.Servico.Valores.DescontoIncondicionado > 0 || orig_infDeclaracaoPrestacaoServico.Servico.Valores.DescontoCondicionado > 0)
                {
                    dest.infDPS.valores.vDescCondIncond       = new TCVDescCondIncond();
                    dest.infDPS.valores.vDescCondIncond.vDescIncond = orig_infDeclaracaoPrestacaoServico.Servico.Valores.DescontoIncondicionado > 0 ? orig_infDeclaracaoPrestacaoServico.Servico.Valores.DescontoIncondicionado.ToString().Replace(",", ".") : null;
                    dest.infDPS.valores.vDescCondIncond.vDescCond   = orig_infDeclaracaoPrestacaoServico.Servico.Valores.DescontoCondicionado   > 0 ? orig_infDeclaracaoPrestacaoServico.Servico.Valores.DescontoCondicionado.ToString().Replace(",", ".") : null;
                }

                // Desconto Proposto
                dest.infDPS.valores.vDedRed                     = new TCInfoDedRed();
                dest.infDPS.valores.vDedRed                     = null;

                dest.infDPS.valores.trib                        = new TCInfoTributacao();
                dest.infDPS.valores.trib.tribMun                = new TCTribMunicipal();

                // Exigibility 1 maps to Item1, 2 and 3 to Item4, 4 to Item3 and 5 to Item2. Values
                // 6 and 7, treated below as suspensions, and any other value leave tribISSQN at
                // its default enum value.
                switch (orig_infDeclaracaoPrestacaoServico.Servico.ExigibilidadeISS)
                {
                    case 1: // "Exigivel";
                        dest.infDPS.valores.trib.tribMun.tribISSQN        = TSTribISSQN.Item1;
                        break;
                    case 2: // "Nao incidencia"; Optante simples nacional
                        dest.infDPS.valores.trib.tribMun.tribISSQN        = TSTribISSQN.Item4;
                        break;
                    case 3: // "NaoIncidencia";  Optante simples nacional
                        dest.infDPS.valores.trib.tribMun.tribISSQN        = TSTribISSQN.Item4;
                        break;
                    case 4: // "Isencao";  Optante do MEI
                        dest.infDPS.valores.trib.tribMun.tribISSQN        = TSTribISSQN.Item3;
                        break;
                    case 5: // "Exportacao";
                        dest.infDPS.valores.trib.tribMun.tribISSQN        = TSTribISSQN.Item2;
                        break;
                }
                dest.infDPS.valores.trib.tribMun.BM                   = new TCBeneficioMunicipal();
                dest.infDPS.valores.trib.tribMun.BM                   = null;

                // Retained ISS (1) maps to Item2 and not retained (2) to Item1; any other value
                // leaves the default.
                switch (orig_infDeclaracaoPrestacaoServico.Servico.IssRetido)
                {
                    case 1: dest.infDPS.valores.trib.tribMun.tpRetISSQN = TSTipoRetISSQN.Item2; break;
                    case 2: dest.infDPS.valores.trib.tribMun.tpRetISSQN = TSTipoRetISSQN.Item1; break;
                }

                // The rate is sent only when TmpSimples is 3 and ISS is retained as Item2 or
                // Item3; otherwise pAliq stays null and is omitted.
                dest.infDPS.valores.trib.tribMun.pAliq = null;
                if (TmpSimples.Equals(3) && (dest.infDPS.valores.trib.tribMun.tpRetISSQN.Equals(TSTipoRetISSQN.Item2) || dest.infDPS.valores.trib.tribMun.tpRetISSQN.Equals(TSTipoRetISSQN.Item3)))
                    dest.infDPS.valores.trib.tribMun.pAliq = orig_infDeclaracaoPrestacaoServico.Servico.Valores.Aliquota.ToString().Replace(",", ".");

                // Tratar os imunes que enviam aliquota 0,00
                dest.infDPS.valores.trib.tribMun.tpImunidadeSpecified = false;
                // Exigibility 6 and 7 mark a suspension: the immunity type is flagged as specified
                // and taken from the lookups (0 to 5, anything else Item0), the process number
                // comes from the lookups, and tpSusp is Item1 for 6 and Item2 for 7.
                if (orig_infDeclaracaoPrestacaoServico.Servico.ExigibilidadeISS.Equals(6) || orig_infDeclaracaoPrestacaoServico.Servico.ExigibilidadeISS.Equals(7))
                {
                    dest.infDPS.valores.trib.tribMun.tpImunidadeSpecified = true;
                    dest.infDPS.valores.trib.tribMun.exigSusp             = new TCExigSuspensa();
                    string tpImunidadeISS = FunGenericas.BuscaCampoComplementoRps(envio, "tpImunidadeISS", orig_rps.IdentificacaoRps.Numero, orig_rps.IdentificacaoRps.Serie, orig_rps.IdentificacaoRps.Tipo);
                    if (string.IsNullOrEmpty(tpImunidadeISS)) tpImunidadeISS = FunGenericas.BuscaComplementosConfigurador(envio.EnviarLoteRpsEnvio.LoteRps.CpfCnpj.Item, "tpImunidadeISS").Trim().ToUpper();
                    if (!string.IsNullOrEmpty(tpImunidadeISS))
                    {
                        switch (tpImunidadeISS)
                        {
                            case "0": dest.infDPS.valores.trib.tribMun.tpImunidade = TSTipoImunidadeISSQN.Item0; break;
                            case "1": dest.infDPS.valores.trib.tribMun.tpImunidade = TSTipoImunidadeISSQN.Item1; break;
                            case "2": dest.infDPS.valores.trib.tribMun.tpImunidade = TSTipoImunidadeISSQN.Item2; break;
                            case "3": dest.infDPS.valores.trib.tribMun.tpImunidade = TSTipoImunidadeISSQN.Item3; break;
                            case "4": dest.infDPS.valores.trib.tribMun.tpImunidade = TSTipoImunidadeISSQN.Item4; break;
                            case "5": dest.infDPS.valores.trib.tribMun.tpImunidade = TSTipoImunidadeISSQN.Item5; break;
                            default : dest.infDPS.valores.trib.tribMun.tpImunidade = TSTipoImunidadeISSQN.Item0; break;
                        }
                    }
                    dest.infDPS.valores.trib.tribMun.exigSusp.nProcesso       = null;
                    string nProcesso = FunGenericas.BuscaCampoComplementoRps(envio, "nProcesso", orig_rps.IdentificacaoRps.Numero, orig_rps.IdentificacaoRps.Serie, orig_rps.IdentificacaoRps.Tipo);
                    if (string.IsNullOrEmpty(nProcesso)) nProcesso = FunGenericas.BuscaComplementosConfigurador(envio.EnviarLoteRpsEnvio.LoteRps.CpfCnpj.Item, "nProcesso").Trim().ToUpper();
                    if (!string.IsNullOrEmpty(nProcesso))
                        dest.infDPS.valores.trib.tribMun.exigSusp.nProcesso   = nProcesso;
                    switch (orig_infDeclaracaoPrestacaoServico.Servico.ExigibilidadeISS)
                    {
                        case 6: dest.infDPS.valores.trib.tribMun.exigSusp.tpSusp = TSOpExigSuspensa.Item1; break;
                        case 7: dest.infDPS.valores.trib.tribMun.exigSusp.tpSusp = TSOpExigSuspensa.Item2; break;
                    }
                }
                // Fim situação Imune
                TCTribFederal tribFed                 = new TCTribFederal();
                TCTribOutrosPisCofins outrosPisCofins = new TCTribOutrosPisCofins();

                // IR and CSLL retentions are included only when positive; otherwise their fields
                // stay null and are not sent.
                if (orig_infDeclaracaoPrestacaoServico.Servico.Valores.ValorIr > 0)
                    tribFed.vRetIRRF = orig_infDeclaracaoPrestacaoServico.Servico.Valores.ValorIr.ToString().Replace(",", ".");
                if (orig_infDeclaracaoPrestacaoServico.Servico.Valores.ValorCsll > 0)
                    tribFed.vRetCSLL = orig_infDeclaracaoPrestacaoServico.Servico.Valores.ValorCsll.ToString().Replace(",", ".");

                // The PIS rate is derived from the values: 6.50 / 1000.00 * 100 = 0.65, sent as
                // 0.65. A zero ValorServicos with a positive ValorPis divides by zero and throws.
                if (orig_infDeclaracaoPrestacaoServico.Servico.Valores.ValorPisSpecified == true && orig_infDeclaracaoPrestacaoServico.Servico.Valores.ValorPis > 0)
                {
                    outrosPisCofins.vPis = orig_infDeclaracaoPrestacaoServico.Servico.Valores.ValorPis.ToString().Replace(",", ".");
                    outrosPisCofins.pAliqPis = (orig_infDeclaracaoPrestacaoServico.Servico.Valores.ValorPis /
                                orig_infDeclaracaoPrestacaoServico.Servico.Valores.ValorServicos * 100).ToString("#0.00").Replace(",", ".");
                }
                if (orig_infDeclaracaoPrestacaoServico.Servico.Valores.ValorCofinsSpecified == true && orig_infDeclaracaoPrestacaoServico.Servico.Valores.ValorCofins > 0)
                {
                    outrosPisCofins.vCofins = orig_infDeclaracaoPrestacaoServico.Servico.Valores.ValorCofins.ToString().Replace(",", ".");
                    outrosPisCofins.pAliqCofins = (orig_infDeclaracaoPrestacaoServico.Servico.Valores.ValorCofins /
                                orig_infDeclaracaoPrestacaoServico.Servico.Valores.ValorServicos * 100).ToString("#0.00").Replace(",", ".");
                }
                // Só inclui PIS Cofins no XML caso seja necessário
                if (outrosPisCofins != null && (outrosPisCofins.vPis != null && outrosPisCofins.vPis != "0" || outrosPisCofins.vCofins != null && outrosPisCofins.vCofins != "0"))
                {
                    Log.WriteLine("Entrei no Pis Cofins");
                    outrosPisCofins.vBCPisCofins = orig_infDeclaracaoPrestacaoServico.Servico.Valores.ValorServicos.ToString().Replace(",", ".");
                    outrosPisCofins.CST = TSTipoCST.Item01;
                    outrosPisCofins.tpRetPisCofins = TSTipoRetPISCofins.Item1;
                }

                // The PIS/COFINS object is attached even when empty. The PIS/COFINS block after
                // IBSCBS replaces it whenever either value is positive.
                tribFed.piscofins = outrosPisCofins;
                dest.infDPS.valores.trib.tribFed = tribFed;

                // Enumerations are built by prefixing Item to the source text, so finNFSe 0
                // becomes Item0; text with no matching member makes Enum.Parse throw an
                // ArgumentException that ends the conversion.
                if (orig_infDeclaracaoPrestacaoServico.IBSCBS != null)
                {
                    dest.infDPS.IBSCBS = new TCRTCInfoIBSCBS();
                    if (!string.IsNullOrEmpty(orig_infDeclaracaoPrestacaoServico.IBSCBS.finNFSe))
                    {
                        dest.infDPS.IBSCBS.finNFSe = (TSRTCFinNFSe)Enum.Parse(typeof(TSRTCFinNFSe), "Item" + orig_infDeclaracaoPrestacaoServico.IBSCBS.finNFSe);
                    }
                    if (!string.IsNullOrEmpty(orig_infDeclaracaoPrestacaoServico.IBSCBS.indFinal))
                    {
                        dest.infDPS.IBSCBS.indFinal = (TSRTCIndFinal)Enum.Parse(typeof(TSRTCIndFinal), "Item" + orig_infDeclaracaoPrestacaoServico.IBSCBS.indFinal);
                    }
                    dest.infDPS.IBSCBS.cIndOp = orig_infDeclaracaoPrestacaoServico.IBSCBS.cIndOp;
                    if (!string.IsNullOrEmpty(orig_infDeclaracaoPrestacaoServico.IBSCBS.tpOper))
                    {
                        // tpOper needs its Specified flag; without it the serializer leaves the
                        // parsed value out.
                        dest.infDPS.IBSCBS.tpOper = (TSRTCTpOper)Enum.Parse(typeof(TSRTCTpOper), "Item" + orig_infDeclaracaoPrestacaoServico.IBSCBS.tpOper);
                        dest.infDPS.IBSCBS.tpOperSpecified = true;
                    }

                    if (orig_infDeclaracaoPrestacaoServico.IBSCBS.gRefNFSe != null
                         && orig_infDeclaracaoPrestacaoServico.IBSCBS.gRefNFSe.refNFSe != null)
                    {
                        dest.infDPS.IBSCBS.gRefNFSe = orig_infDeclaracaoPrestacaoServico.IBSCBS.gRefNFSe.refNFSe.ToArray();
                    }
                    if (!string.IsNullOrEmpty(orig_infDeclaracaoPrestacaoServico.IBSCBS.tpEnteGov))
                    {
                        // Same rule as tpOper: the parsed value is only written because
                        // tpEnteGovSpecified is set.
                        dest.infDPS.IBSCBS.tpEnteGov = (TSRTCTpEnteGov)Enum.Parse(typeof(TSRTCTpEnteGov), "Item" + orig_infDeclaracaoPrestacaoServico.IBSCBS.tpEnteGov);
                        dest.infDPS.IBSCBS.tpEnteGovSpecified = true;
                    }
                    if (!string.IsNullOrEmpty(orig_infDeclaracaoPrestacaoServico.IBSCBS.indDest))
                    {
                        dest.infDPS.IBSCBS.indDest = (TSRTCIndDest)Enum.Parse(typeof(TSRTCIndDest), "Item" + orig_infDeclaracaoPrestacaoServico.IBSCBS.indDest);
                    }
                }


                // dest.infDPS.IBSCBS exists here because the same null test above created it.
                if (orig_infDeclaracaoPrestacaoServico.IBSCBS != null && orig_infDeclaracaoPrestacaoServico.IBSCBS.dest != null)
                {
                    dest.infDPS.IBSCBS.dest = new TCRTCInfoDest();
                    dest.infDPS.IBSCBS.dest.Item = orig_infDeclaracaoPrestacaoServico.IBSCBS.dest.Item;
                    dest.infDPS.IBSCBS.dest.ItemElementName = orig_infDeclaracaoPrestacaoServico.IBSCBS.dest.ItemElementName == nfsetipos.ItemChoiceType.Cpf ? ItemChoiceType2.CPF : ItemChoiceType2.CNPJ;
                    dest.infDPS.IBSCBS.dest.xNome = orig_infDeclaracaoPrestacaoServico.IBSCBS.dest.xNome;
                    if (orig_infDeclaracaoPrestacaoServico.IBSCBS.dest.end != null)
                    {
                        dest.infDPS.IBSCBS.dest.end = new TCEndereco();
                        dest.infDPS.IBSCBS.dest.end.xLgr = orig_infDeclaracaoPrestacaoServico.IBSCBS.dest.end.xLgr;
                        dest.infDPS.IBSCBS.dest.end.nro = orig_infDeclaracaoPrestacaoServico.IBSCBS.dest.end.nro;
                        dest.infDPS.IBSCBS.dest.end.xCpl = orig_infDeclaracaoPrestacaoServico.IBSCBS.dest.end.xCpl;
                        dest.infDPS.IBSCBS.dest.end.xBairro = orig_infDeclaracaoPrestacaoServico.IBSCBS.dest.end.xBairro;
                        // Only tcEndExt is treated as foreign; any other choice is cast to
                        // tcEndNac, and an Item of another type makes the cast throw.
                        if (orig_infDeclaracaoPrestacaoServico.IBSCBS.dest.end.ItemElementName == nfsetipos.tcEndChoice.tcEndExt)
                        {
                            nfsetipos.tcEndExt orig_item = (nfsetipos.tcEndExt)orig_infDeclaracaoPrestacaoServico.IBSCBS.dest.end.Item;
                            dest.infDPS.IBSCBS.dest.end.Item = new TCEnderExt();
                            TCEnderExt dest_item = (TCEnderExt)dest.infDPS.IBSCBS.dest.end.Item;
                            dest_item.cPais = orig_item.cPais;
                            dest_item.cEndPost = orig_item.cEndPost;
                            dest_item.xCidade = orig_item.xCidade;
                            dest_item.xEstProvReg = orig_item.xEstProvReg;
                        }
                        else {
                            nfsetipos.tcEndNac orig_item = (nfsetipos.tcEndNac)orig_infDeclaracaoPrestacaoServico.IBSCBS.dest.end.Item;
                            dest.infDPS.IBSCBS.dest.end.Item = new TCEnderNac();
                            TCEnderNac dest_item = (TCEnderNac)dest.infDPS.IBSCBS.dest.end.Item;
                            dest_item.cMun = orig_item.cMun;
                            dest_item.CEP = orig_item.CEP;
                        }
                    }
                    dest.infDPS.IBSCBS.dest.fone = orig_infDeclaracaoPrestacaoServico.IBSCBS.dest.fone;
                    dest.infDPS.IBSCBS.dest.email = orig_infDeclaracaoPrestacaoServico.IBSCBS.dest.email;
                }

                if (orig_infDeclaracaoPrestacaoServico.IBSCBS != null
                    && orig_infDeclaracaoPrestacaoServico.IBSCBS.imovel != null)
                {
                    dest.infDPS.IBSCBS.imovel = new TCRTCInfoImovel();
                    dest.infDPS.IBSCBS.imovel.inscImobFisc = orig_infDeclaracaoPrestacaoServico.IBSCBS.imovel.inscImobFisc;
                }

                if (orig_infDeclaracaoPrestacaoServico.IBSCBS != null
                    && orig_infDeclaracaoPrestacaoServico.IBSCBS.valores != null)
                {
                    dest.infDPS.IBSCBS.valores = new TCRTCInfoValoresIBSCBS();
                    if (orig_infDeclaracaoPrestacaoServico.IBSCBS.valores.gReeRepRes != null
                            && orig_infDeclaracaoPrestacaoServico.IBSCBS.valores.gReeRepRes.documentos != null)
                    {
                        List<TCRTCListaDoc> lista = new List<TCRTCListaDoc>();
                        // Each document keeps its kind: DFe key, other fiscal document or other
                        // document, and any other kind leaves Item null. fornec must be set,
                        // tpReeRepRes is parsed with the Item prefix, and the amount is formatted
                        // invariantly, so 150.5 becomes 150.50.
                        foreach (nfsetipos.tcDocumentos item in orig_infDeclaracaoPrestacaoServico.IBSCBS.valores.gReeRepRes.documentos)
                        {
                            TCRTCListaDoc dest_item = new TCRTCListaDoc();
                            if (item.ItemElementName == nfsetipos.tcDocumentosChoiceType.DFeNacional)
                            {
                                nfsetipos.tcDFeNacional orig_item = (nfsetipos.tcDFeNacional)item.Item;
                                dest_item.Item = new TCRTCListaDocDFe();
                                TCRTCListaDocDFe dest_item_item = (TCRTCListaDocDFe)dest_item.Item;
                                dest_item_item.tipoChaveDFe = (TSRTCTipoChaveDFe)Enum.Parse(typeof(TSRTCTipoChaveDFe), "Item" + orig_item.tipoChaveDFe);
                                dest_item_item.xTipoChaveDFe = orig_item.xTipoChaveDFe;
                                dest_item_item.chaveDFe = orig_item.chaveDFe;
                            }
                            else if (item.ItemElementName == nfsetipos.tcDocumentosChoiceType.DocFiscalOutro)
                            {
                                nfsetipos.tcDocFiscalOutro orig_item = (nfsetipos.tcDocFiscalOutro)item.Item;
                                dest_item.Item = new TCRTCListaDocFiscalOutro();
                                TCRTCListaDocFiscalOutro dest_item_item = (TCRTCListaDocFiscalOutro)dest_item.Item;
                                dest_item_item.cMunDocFiscal = orig_item.cMunDocFiscal;
                                dest_item_item.nDocFiscal = orig_item.nDocFiscal;
                                dest_item_item.xDocFiscal = orig_item.xDocFiscal;
                            }
                            else if (item.ItemElementName == nfsetipos.tcDocumentosChoiceType.DocOutro)
                            {
                                nfsetipos.tcDocOutro orig_item = (nfsetipos.tcDocOutro)item.Item;
                                dest_item.Item = new TCRTCListaDocOutro();
                                TCRTCListaDocOutro dest_item_item = (TCRTCListaDocOutro)dest_item.Item;
                                dest_item_item.nDoc = orig_item.nDoc;
                                dest_item_item.xDoc = orig_item.xDoc;
                            }
                            dest_item.fornec = new TCRTCListaDocFornec();
                            dest_item.fornec.Item = item.fornec.Item;
                            dest_item.fornec.ItemElementName = item.fornec.ItemElementName == nfsetipos.ItemChoiceType.Cpf ? ItemChoiceType2.CPF : ItemChoiceType2.CNPJ;
                            dest_item.fornec.xNome = item.fornec.xNome;

                            dest_item.dtEmiDoc = item.dtEmiDoc;
                            dest_item.dtCompDoc = item.dtCompDoc;
                            dest_item.tpReeRepRes = (TSRTCTpReeRepRes)Enum.Parse(typeof(TSRTCTpReeRepRes), "Item" + item.tpReeRepRes);
                            dest_item.xTpReeRepRes = item.xTpReeRepRes;
                            dest_item.vlrReeRepRes = item.vlrReeRepRes.ToString("F2", CultureInfo.InvariantCulture);

                            lista.Add(dest_item);
                        }
                        dest.infDPS.IBSCBS.valores.gReeRepRes = lista.ToArray();
                    }
                    // The tax classification is copied only when gIBSCBS exists; the
                    // regular-taxation and deferral subgroups follow the same presence rule.
                    if (orig_infDeclaracaoPrestacaoServico.IBSCBS.valores.trib != null
                        && orig_infDeclaracaoPrestacaoServico.IBSCBS.valores.trib.gIBSCBS != null)
                    {
                        nfsetipos.tcTrib trib = orig_infDeclaracaoPrestacaoServico.IBSCBS.valores.trib;
                        dest.infDPS.IBSCBS.valores.trib = new TCRTCInfoTributosIBSCBS();
                        dest.infDPS.IBSCBS.valores.trib.gIBSCBS = new TCRTCInfoTributosSitClas();
                        dest.infDPS.IBSCBS.valores.trib.gIBSCBS.CST = trib.gIBSCBS.CST;
                        dest.infDPS.IBSCBS.valores.trib.gIBSCBS.cClassTrib = trib.gIBSCBS.cClassTrib;
                        dest.infDPS.IBSCBS.valores.trib.gIBSCBS.cCredPres = trib.gIBSCBS.cCredPres;

                        if (trib.gIBSCBS.gTribRegular != null)
                        {
                            dest.infDPS.IBSCBS.valores.trib.gIBSCBS.gTribRegular = new TCRTCInfoTributosTribRegular();
                            dest.infDPS.IBSCBS.valores.trib.gIBSCBS.gTribRegular.CSTReg = trib.gIBSCBS.gTribRegular.CSTReg;
                            dest.infDPS.IBSCBS.valores.trib.gIBSCBS.gTribRegular.cClassTribReg = trib.gIBSCBS.gTribRegular.cClassTribReg;
                        }
                        if (trib.gIBSCBS.gDif != null)
                        {
                            dest.infDPS.IBSCBS.valores.trib.gIBSCBS.gDif = new TCRTCInfoTributosDif();
                            // The deferral percentages use F2 with the invariant culture, so 12.5
                            // is written as 12.50 with a dot on any machine.
                            dest.infDPS.IBSCBS.valores.trib.gIBSCBS.gDif.pDifUF = trib.gIBSCBS.gDif.pDifUF.ToString("F2", CultureInfo.InvariantCulture);
                            dest.infDPS.IBSCBS.valores.trib.gIBSCBS.gDif.pDifMun = trib.gIBSCBS.gDif.pDifMun.ToString("F2", CultureInfo.InvariantCulture);
                            dest.infDPS.IBSCBS.valores.trib.gIBSCBS.gDif.pDifCBS = trib.gIBSCBS.gDif.pDifCBS.ToString("F2", CultureInfo.InvariantCulture);
                        }
                    }
                }
                //Fim IBSCBS
                if (orig_infDeclaracaoPrestacaoServico.Servico.Valores.ValorPis > 0
                        || orig_infDeclaracaoPrestacaoServico.Servico.Valores.ValorCofins > 0)
                {
                    // The fresh object drops the rates computed earlier from ValorPis and
                    // ValorCofins; those fields are set again from fixed rates below.
                    dest.infDPS.valores.trib.tribFed.piscofins             = new TCTribOutrosPisCofins();
                    // CST text 00 to 09 maps to its item; any other text, including null or a
                    // single digit such as 1, falls back to Item01.
                    switch (orig_infDeclaracaoPrestacaoServico.Servico.CST)
                    {
                        case "00": dest.infDPS.valores.trib.tribFed.piscofins.CST = TSTipoCST.Item00; break;
                        case "01": dest.infDPS.valores.trib.tribFed.piscofins.CST = TSTipoCST.Item01; break;
                        case "02": dest.infDPS.valores.trib.tribFed.piscofins.CST = TSTipoCST.Item02; break;
                        case "03": dest.infDPS.valores.trib.tribFed.piscofins.CST = TSTipoCST.Item03; break;
                        case "04": dest.infDPS.valores.trib.tribFed.piscofins.CST = TSTipoCST.Item04; break;
                        case "05": dest.infDPS.valores.trib.tribFed.piscofins.CST = TSTipoCST.Item05; break;
                        case "06": dest.infDPS.valores.trib.tribFed.piscofins.CST = TSTipoCST.Item06; break;
                        case "07": dest.infDPS.valores.trib.tribFed.piscofins.CST = TSTipoCST.Item07; break;
                        case "08": dest.infDPS.valores.trib.tribFed.piscofins.CST = TSTipoCST.Item08; break;
                        case "09": dest.infDPS.valores.trib.tribFed.piscofins.CST = TSTipoCST.Item09; break;
                        default: dest.infDPS.valores.trib.tribFed.piscofins.CST = TSTipoCST.Item01; break;
                    }

                    // 1=Pis/Cofins devidos no período
                    // 2=Pis/Cofins retidos na fonte
                    // 3=Pis/Cofins já recolhidos no Simples Nacional
                    // 4=Pis/Cofins suspensos por decisão judicial
                    dest.infDPS.valores.trib.tribFed.piscofins.tpRetPisCofins = TSTipoRetPISCofins.Item1;
                    dest.infDPS.valores.trib.tribFed.piscofins.tpRetPisCofinsSpecified = true;


                    // With calculaPisCofins set to sim in any case, both taxes are recalculated
                    // from the service value at 0.65% and 3.00%; otherwise the declared ValorPis
                    // and ValorCofins are copied. The rate fields hold the fixed texts 0.65 and
                    // 3.00 in both branches.
                    if (FunGenericas.BuscaComplementosConfigurador(envio.EnviarLoteRpsEnvio.LoteRps.CpfCnpj.Item, "calculaPisCofins").Equals("sim", StringComparison.OrdinalIgnoreCase))
                    {
                        dest.infDPS.valores.trib.tribFed.piscofins.vBCPisCofins   = orig_infDeclaracaoPrestacaoServico.Servico.Valores.ValorServicos.ToString().Replace(",", ".");

                        dest.infDPS.valores.trib.tribFed.piscofins.pAliqPis       = "0.65";
                        // 0.65 divided by 100 gives 0.0065. Example: 1000.00 × 0.0065 = 6.50 for PIS.
                        // COFINS below uses 3.00 / 100 = 0.03, giving 30.00.
                        decimal vPis = orig_infDeclaracaoPrestacaoServico.Servico.Valores.ValorServicos * 0.65m / 100m;
                        // F2 rounds to two places: 1234.56 * 0.65 / 100 = 8.02464 becomes 8.02.
                        dest.infDPS.valores.trib.tribFed.piscofins.vPis           = vPis.ToString("F2").Replace(",", ".");

                        dest.infDPS.valores.trib.tribFed.piscofins.vBCPisCofins   = orig_infDeclaracaoPrestacaoServico.Servico.Valores.ValorServicos.ToString().Replace(",", ".");

                        dest.infDPS.valores.trib.tribFed.piscofins.pAliqCofins    = "3.00";
                        decimal vCofins = orig_infDeclaracaoPrestacaoServico.Servico.Valores.ValorServicos * 3.00m / 100m;
                        dest.infDPS.valores.trib.tribFed.piscofins.vCofins = vCofins.ToString("F2").Replace(",", ".");
                    }
                    else
                    {
                        dest.infDPS.valores.trib.tribFed.piscofins.vBCPisCofins   = orig_infDeclaracaoPrestacaoServico.Servico.Valores.ValorServicos.ToString().Replace(",", ".");
                        dest.infDPS.valores.trib.tribFed.piscofins.pAliqPis       = "0.65";
                        dest.infDPS.valores.trib.tribFed.piscofins.vPis           = orig_infDeclaracaoPrestacaoServico.Servico.Valores.ValorPis.ToString().Replace(",", ".");
                        dest.infDPS.valores.trib.tribFed.piscofins.vBCPisCofins   = orig_infDeclaracaoPrestacaoServico.Servico.Valores.ValorServicos.ToString().Replace(",", ".");
                        dest.infDPS.valores.trib.tribFed.piscofins.pAliqCofins    = "3.00";
                        dest.infDPS.valores.trib.tribFed.piscofins.vCofins        = orig_infDeclaracaoPrestacaoServico.Servico.Valores.ValorCofins.ToString().Replace(",", ".");
                    }
                }

                // For TmpSimples 2 or 3 the amounts are sent: federal is PIS + COFINS + INSS + IR
                // + CSLL, so 6.50 + 30.00 + 0 + 15.00 + 10.00 gives 61.50, state is fixed at 0.00,
                // and municipal is the ISS value. For TmpSimples 1 only the indicator Item0 is
                // sent.
                dest.infDPS.valores.trib.totTrib = new TCTribTotal();
                if (TmpSimples == 2 || TmpSimples == 3)
                {
                    TCTribTotalMonet monetario              = new TCTribTotalMonet
                    {
                        vTotTribFed = (orig_infDeclaracaoPrestacaoServico.Servico.Valores.ValorPis +
                            orig_infDeclaracaoPrestacaoServico.Servico.Valores.ValorCofins +
                            orig_infDeclaracaoPrestacaoServico.Servico.Valores.ValorInss +
                            orig_infDeclaracaoPrestacaoServico.Servico.Valores.ValorIr +
                            orig_infDeclaracaoPrestacaoServico.Servico.Valores.ValorCsll
                            ).ToString("#0.00").Replace(",", "."),
                        vTotTribEst = "0.00",
                        vTotTribMun = orig_infDeclaracaoPrestacaoServico.Servico.Valores.ValorIss.ToString("#0.00").Replace(",", ".")
                    };
                    dest.infDPS.valores.trib.totTrib.Item     = monetario;
                }
                else
                {
                    dest.infDPS.valores.trib.totTrib.Item     = TSTipoIndTotTrib.Item0;
                }
            }
            // The returned DPS reflects the last RPS of the lot; with a zero count it is the
            // skeleton created before the loop, with version 1.01.
            return dest;
        }

        /// <summary>
        /// Maps a two-letter state code to TSUF after upper-casing, so rs and RS both give RS.
        /// Unlisted codes, including EX or an empty string, return TO, and a null argument throws
        /// on ToUpper.
        /// </summary>
        private TSUF selecionaTuf_NFSe(string uf)
        {
            switch (uf.ToUpper())
            {
                case "AC": return TSUF.AC;
                case "AL": return TSUF.AL;
                case "AM": return TSUF.AM;
                case "AP": return TSUF.AP;
                case "BA": return TSUF.BA;
                case "CE": return TSUF.CE;
                case "DF": return TSUF.DF;
                case "ES": return TSUF.ES;
                case "GO": return TSUF.GO;
                case "MA": return TSUF.MA;
                case "MG": return TSUF.MG;
                case "MS": return TSUF.MS;
                case "MT": return TSUF.MT;
                case "PA": return TSUF.PA;
                case "PB": return TSUF.PB;
                case "PE": return TSUF.PE;
                case "PI": return TSUF.PI;
                case "PR": return TSUF.PR;
                case "RJ": return TSUF.RJ;
                case "RN": return TSUF.RN;
                case "RO": return TSUF.RO;
                case "RR": return TSUF.RR;
                case "RS": return TSUF.RS;
                case "SC": return TSUF.SC;
                case "SE": return TSUF.SE;
                case "SP": return TSUF.SP;
                case "TO": return TSUF.TO;
                default:   return TSUF.TO;
            }
        }

        /// <summary>
        /// Inverse of the string overload for the listed members; any other value returns an empty
        /// string.
        /// </summary>
        private string selecionaTuf_NFSe(TSUF tsUf)
        {
            switch (tsUf)
            {
                case TSUF.AC:  return "AC";
                case TSUF.AL:  return "AL";
                case TSUF.AM:  return "AM";
                case TSUF.AP:  return "AP";
                case TSUF.BA:  return "BA";
                case TSUF.CE:  return "CE";
                case TSUF.DF:  return "DF";
                case TSUF.ES:  return "ES";
                case TSUF.GO:  return "GO";
                case TSUF.MA:  return "MA";
                case TSUF.MG:  return "MG";
                case TSUF.MS:  return "MS";
                case TSUF.MT:  return "MT";
                case TSUF.PA:  return "PA";
                case TSUF.PB:  return "PB";
                case TSUF.PE:  return "PE";
                case TSUF.PI:  return "PI";
                case TSUF.PR:  return "PR";
                case TSUF.RJ:  return "RJ";
                case TSUF.RN:  return "RN";
                case TSUF.RO:  return "RO";
                case TSUF.RR:  return "RR";
                case TSUF.RS:  return "RS";
                case TSUF.SC:  return "SC";
                case TSUF.SE:  return "SE";
                case TSUF.SP:  return "SP";
                case TSUF.TO:  return "TO";
                default:       return "";
            }
        }

        /// <summary>
        /// Wraps the payload in a SOAP 1.1 envelope whose body element is named after operacao,
        /// with the XML text inside a CDATA section of an xml element, so the service receives it
        /// as text rather than as child elements.
        /// </summary>
        private string MontaEnvelopeSoapWsEnvio(String xml, String operacao)
        {
            return "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:web=\"http://webservices.sil.com/\"><soapenv:Header/><soapenv:Body><web:" + operacao + "><xml><![CDATA[" + xml + "]]></xml></web:" + operacao + "></soapenv:Body></soapenv:Envelope>";
        }

        /// <summary>
        /// Posts the SOAP envelope over HttpWebRequest and returns the raw response body.
        /// cancelamento chooses NotaFiscalNacionalCancelar instead of NotaFiscalNacionalGerar. An
        /// HTTP error status still returns the body of the error response, a failure without any
        /// response returns an empty string, and exceptions other than WebException reach the
        /// caller.
        /// </summary>
        private string Transmite(string url, X509Certificate2 certificado, string metodo, string xml, bool cancelamento = false)
        {
            string result     = "";
            string operacao   = "NotaFiscalNacionalGerar";
            Log.WriteLine("Url: " + url);
            if (cancelamento)
                operacao      = "NotaFiscalNacionalCancelar";

            string requestString = MontaEnvelopeSoapWsEnvio(xml, operacao);

            // Both settings are process-wide: TLS 1.2 becomes the protocol for later requests, and
            // ValidaCertificado is added to the shared validation callback.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            ServicePointManager.ServerCertificateValidationCallback += ValidaCertificado;

            try
            {
                HttpWebRequest request    = (HttpWebRequest)WebRequest.Create(url);

                // The prefix check ignores case here, unlike in BeltaroEnviarLoteRps. A null
                // certificate throws on the first log line.
                if (url.ToLower().StartsWith("https"))
                {
                    Log.WriteLine("certificado versao: " + certificado.Version);
                    Log.WriteLine("certificado expira :" + certificado.GetExpirationDateString());
                    request.ClientCertificates.Add(certificado);
                }
                // metodo comes from the caller and is used unchanged as the HTTP verb.
                request.Method          = metodo;
                request.ContentType     = "text/xml;charset=UTF-8";
                request.KeepAlive       = false;
                var encoding            = new UTF8Encoding();
                var data                = encoding.GetBytes(requestString);
                // ContentLength is the UTF-8 byte count, not the character count: an accented
                // letter such as ç counts as two bytes.
                request.ContentLength   = data.Length;
                var stream              = request.GetRequestStream();
                stream.Write(data, 0, data.Length);
                stream.Close();

                // GetResponse throws a WebException for error statuses such as 500, which is how a
                // SOAP fault reaches the catch below.
                WebResponse response    = request.GetResponse();
                StreamReader reader     = new StreamReader(response.GetResponseStream());
                result                  = reader.ReadToEnd();
                reader.Close();
            }
            catch (WebException ex)
            {
                Log.WriteLine("ERRO Transm...: " + ex.ToString());
                // A WebException without a response, such as a DNS or TLS failure, is only logged
                // and leaves result empty.
                if (ex.Response != null)
                {
                    using (HttpWebResponse resposta = (HttpWebResponse)ex.Response)
                    {
                        using (StreamReader reader = new StreamReader(resposta.GetResponseStream()))
                        {
                            result = reader.ReadToEnd();
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Decompresses a GZip byte array and decodes the result as UTF-8; data that is not valid
        /// GZip throws from CopyTo.
        /// </summary>
        private string Unzip(byte[] bytes)
        {
            using (MemoryStream msi = new MemoryStream(bytes))
            using (MemoryStream mso = new MemoryStream())
            {
                using (var gs = new GZipStream(msi, CompressionMode.Decompress))
                {
                    gs.CopyTo(mso);
                }

                return Encoding.UTF8.GetString(mso.ToArray());
            }
        }

        /// <summary>
        /// Records the DPS identifier for one RPS at
        /// lotes/&lt;cnpj&gt;/&lt;numero&gt;.&lt;serie&gt;.&lt;tipo&gt;, for example
        /// lotes/12345678000100/15.A.1. The directory is created on demand and an existing file is
        /// overwritten; a path that escapes lotes is logged and nothing is written.
        /// </summary>
        private void SalvaArquivoConsultaRps_ChaveDPS(string ID, string cnpj, nfsetipos.tcIdentificacaoRps rps)
        {
            string nome_diretorio = Path.Combine("lotes", cnpj);
            string nome_arquivo = Path.Combine(nome_diretorio, rps.Numero + "." + rps.Serie + "." + rps.Tipo);

            if (!CaminhoDentroDe("lotes", nome_diretorio) || !CaminhoDentroDe("lotes", nome_arquivo))
            {
                Log.WriteLine("ERRO: caminho \"" + nome_arquivo + "\" fora da pasta lotes");
                return;
            }

            if (!Directory.Exists(nome_diretorio))
            {
                Directory.CreateDirectory(nome_diretorio);
            }

            StreamWriter sw;

            sw = new StreamWriter(nome_arquivo);
            sw.WriteLine(ID);
            sw.Close();
        }

        /// <summary>
        /// Reads back the first line of the file written by SalvaArquivoConsultaRps_ChaveDPS for
        /// the queried RPS, using the same name layout; a missing or out-of-folder file gives an
        /// empty string.
        /// </summary>
        private string SelecionaChaveDPS(nfsetipos.BeltaroConsultarNfseRpsEnvio envio)
        {
            string nome_arquivo = Path.Combine("lotes", envio.ConsultarNfseRpsEnvio.Prestador.CpfCnpj.Item, envio.ConsultarNfseRpsEnvio.IdentificacaoRps.Numero + "." + envio.ConsultarNfseRpsEnvio.IdentificacaoRps.Serie + "." + envio.ConsultarNfseRpsEnvio.IdentificacaoRps.Tipo);

            if (!CaminhoDentroDe("lotes", nome_arquivo) || !File.Exists(nome_arquivo))
            {
                Log.WriteLine("ERRO: arquivo \"" + nome_arquivo + "\" contendo a chave do DPS não encontrado");
                return "";
            }

            StreamReader arq        = new StreamReader(nome_arquivo);
            string chaveDPS         = arq.ReadLine();
            arq.Close();
            return chaveDPS;
        }

        /// <summary>
        /// Resolves both paths against the current directory and tests the prefix without regard to
        /// case. The separator appended to the base keeps a sibling such as controle2 from matching
        /// controle, and a path equal to the base folder itself also fails. controle/../x.txt
        /// resolves outside controle and returns false. Invalid path characters make GetFullPath
        /// throw, which the catch reports as false.
        /// </summary>
        private static bool CaminhoDentroDe(string pastaBase, string caminho)
        {
            try
            {
                string baseCompleta = Path.GetFullPath(pastaBase).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
                string caminhoCompleto = Path.GetFullPath(caminho);
                return caminhoCompleto.StartsWith(baseCompleta, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Null becomes 0 before formatting. F2 with the invariant culture gives two decimals and a
        /// dot: 1234.5 becomes 1234.50, and null becomes 0.00.
        /// </summary>
        private static string FormataDecimal(decimal? valor)
        {
            return valor.GetValueOrDefault().ToString("F2", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Writes selected IBSCBS values of an RPS to the log. Groups are checked down to
        /// IBSCBSTot, but gIBS and gIBSUF below it are read without checks and must be present.
        /// </summary>
        private void ImprimeNovasTagsValorIBSCBS(nfsetipos.tcInfDeclaracaoPrestacaoServico declaracaoOrig)
        {
            if (declaracaoOrig.IBSCBS != null
                && declaracaoOrig.IBSCBS.valores != null
                && declaracaoOrig.IBSCBS.valores.trib != null)
            {
                if (declaracaoOrig.IBSCBS.valores.trib.gCompraGov != null)
                {
                    nfsetipos.tcGCompraGov gcompragov = declaracaoOrig.IBSCBS.valores.trib.gCompraGov;
                    if (gcompragov.tpEnteGov != null)
                        Log.WriteLine("declaracaoOrig.IBSCBS.valores.trib.gCompraGov.tpEnteGov " + declaracaoOrig.IBSCBS.valores.trib.gCompraGov.tpEnteGov);
                    if (gcompragov.pRedutor != null)
                        Log.WriteLine("declaracaoOrig.IBSCBS.valores.trib.gCompraGov.pRedutor " + declaracaoOrig.IBSCBS.valores.trib.gCompraGov.pRedutor);
                    if (gcompragov.tpOperGov != null)
                        Log.WriteLine("declaracaoOrig.IBSCBS.valores.trib.gCompraGov.tpOperGov " + declaracaoOrig.IBSCBS.valores.trib.gCompraGov.tpOperGov);
                }
                if (declaracaoOrig.IBSCBS.valores.trib.total != null)
                {
                    nfsetipos.tcTotal total = declaracaoOrig.IBSCBS.valores.trib.total;
                    if (total.IBSCBSTot != null)
                    {
                        nfsetipos.tcIBSCBSTot ibscbsTot = total.IBSCBSTot;
                        if (ibscbsTot != null)
                        {
                            Log.WriteLine("ibscbsTot.vBCIBSCBS " + ibscbsTot.vBCIBSCBS);
                            Log.WriteLine("ibscbsTot.gIBS.gIBSUF.vDevTrib " + ibscbsTot.gIBS.gIBSUF.vDevTrib);
                            Log.WriteLine("ibscbsTot.gIBS.gIBSUF.vIBSUF " + ibscbsTot.gIBS.gIBSUF.vIBSUF);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Logs cClassTrib for every service complement that carries IBSCBS; each entry's Servico
        /// must be non-null.
        /// </summary>
        private void ImprimeNovasTagsServicoIBSCBS(nfsetipos.BeltaroEnviarLoteRpsEnvio envio)
        {
            for (int i = 0; i < envio.ComplementoServicos.Length; i++)
            {
                nfsetipos.tcDadosServico servicos = envio.ComplementoServicos[i].Servico;
                if (servicos.IBSCBS != null)
                {
                    Log.WriteLine("servicos.IBSCBS.cClassTrib " + servicos.IBSCBS.cClassTrib);
                }
            }
        }

        /// <summary>
        /// Extracts the note number from an access key longer than 40 characters: the nine
        /// characters starting at index 27 with leading zeros removed, so 000004321 gives 4321.
        /// Shorter, null or empty keys return 0, and nine zeros give an empty string.
        /// </summary>
        public static string PegaNumeroNotaDaChaveAcesso(string chave)
        {
            if (!string.IsNullOrEmpty(chave) && chave.Length > 40)
            {
                string nNFSe = chave.Substring(27, 9);
                nNFSe = nNFSe.TrimStart('0');
                return nNFSe;
            }
            return "0";
        }

        public static string VerificaRetornanNFSe(StreamReader arq, string chave)
        {
            try
            {
                string retorno = arq.ReadLine();
                if (string.IsNullOrEmpty(retorno))
                    retorno = PegaNumeroNotaDaChaveAcesso(chave);
                Log.WriteLine("VerificaRetornanNFSe_nNFSe: " + retorno);
                return retorno;
            }
            catch (Exception e)
            {
                Log.WriteLine("Erro VerificaRetornanNFSe: " + e.Message);
                return "0";
            }
        }
    }
}
