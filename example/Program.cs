// The host's part, no more: reads a request file into the envelope of the operation, calls the plug-in through
// IPluginSolucao in the current folder (which holds controle/, lotes/ and configurador/) and prints the reply.
using System;
using System.IO;
using System.Xml.Serialization;
using nfsecomum;
using nfsetipos;

namespace example
{
    public static class Program
    {
        /// <summary>
        /// Reads the operation from args[0], the request file from args[1] and an optional URL or
        /// key from args[2]. It runs one plug-in call and prints the reply. It returns 0 after
        /// printing, or 1 with nothing on standard output for an unknown or absent operation.
        /// </summary>
        public static int Main(string[] args)
        {
            // The plug-in is created as its concrete class so that the CancelarNfse branch can
            // cast back to it for a conversion that IPluginSolucao does not declare.
            IPluginSolucao plugin = new plugins.plugin_digifred_rtc();
            // With no arguments the operation is "", which falls to the usage message.
            string operacao = args.Length > 0 ? args[0] : "";
            string urlOuChave = args.Length > 2 ? args[2] : "";
            string resposta = "";
            switch (operacao)
            {
                case "Versao":
                    string producao = "", homologacao = "";
                    plugin.Versao(ref resposta);
                    plugin.RetornaURLs(ref producao, ref homologacao);
                    // Versao prints three lines: the plug-in's version, then the production URL
                    // and then the homologation URL that RetornaURLs filled in.
                    resposta += Environment.NewLine + producao + Environment.NewLine + homologacao;
                    break;
                case "EnviarLoteRps":
                    plugin.BeltaroEnviarLoteRps(Ler<BeltaroEnviarLoteRpsEnvio>(args[1]), urlOuChave, null, ref resposta);
                    break;
                case "EnviarLoteRpsSincrono":
                    // Passes 1 as tentativas and 0 as intervalo. Like the other Beltaro calls
                    // here, it passes null as the certificate.
                    plugin.BeltaroEnviarLoteRpsSincrono(Ler<BeltaroEnviarLoteRpsEnvio>(args[1]), urlOuChave, null, 1, 0, ref resposta);
                    break;
                case "ConsultarLoteRps":
                    plugin.BeltaroConsultarLoteRps(Ler<BeltaroConsultarLoteRpsEnvio>(args[1]), urlOuChave, null, ref resposta);
                    break;
                case "ConsultarNfseRps":
                    plugin.BeltaroConsultarNfseRps(Ler<BeltaroConsultarNfseRpsEnvio>(args[1]), urlOuChave, null, ref resposta);
                    break;
                case "ConsultarNfse":
                    plugin.BeltaroConsultarNfse(Ler<BeltaroConsultarNfseEnvio>(args[1]), urlOuChave, null, ref resposta);
                    break;
                case "CancelarNfse":
                    StringWriter evento = new StringWriter();
                    // No service is reached: the cancel request and urlOuChave go through the
                    // plug-in's conversion, and the resulting national TCEvento is serialized to
                    // XML and printed as the reply.
                    new XmlSerializer(typeof(nfse_nacional_eventos_v1_02.TCEvento)).Serialize(evento, ((plugins.plugin_digifred_rtc)plugin).ConverteCancelarEventoEnvio(Ler<BeltaroCancelarNfseEnvio>(args[1]), urlOuChave));
                    resposta = evento.ToString();
                    break;
                default:
                    Console.Error.WriteLine("uso: example.exe <Versao|EnviarLoteRps|EnviarLoteRpsSincrono|ConsultarLoteRps|ConsultarNfseRps|ConsultarNfse|CancelarNfse> <arquivo.xml> [url|chave]");
                    return 1;
            }
            Console.WriteLine(resposta);
            return 0;
        }

        /// <summary>
        /// Deserializes the whole file as T. The using block closes the stream even when
        /// XmlSerializer throws on malformed XML or on a root element that does not match T.
        /// </summary>
        private static T Ler<T>(string arquivo)
        {
            using (FileStream leitor = File.OpenRead(arquivo))
                return (T)new XmlSerializer(typeof(T)).Deserialize(leitor);
        }
    }
}
