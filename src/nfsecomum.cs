using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using nfsetipos;

namespace nfsecomum
{
    /// <summary>
    /// The operations that the integrator calls on a plug-in. Each one answers with ABRASF-style reply XML in
    /// resposta.
    /// </summary>
    public interface IPluginSolucao
    {
        void Versao(ref string versao);
        void RetornaURLs(ref string producao, ref string homologacao);
        void BeltaroEnviarLoteRps(BeltaroEnviarLoteRpsEnvio envio, string url, X509Certificate2 certificado, ref string resposta);
        void BeltaroEnviarLoteRpsSincrono(BeltaroEnviarLoteRpsEnvio envio, string url, X509Certificate2 certificado, int tentativas, int intervalo, ref string resposta);
        void BeltaroConsultarLoteRps(BeltaroConsultarLoteRpsEnvio envio, string url, X509Certificate2 certificado, ref string resposta);
        void BeltaroConsultarNfseRps(BeltaroConsultarNfseRpsEnvio envio, string url, X509Certificate2 certificado, ref string resposta);
        void BeltaroConsultarNfse(BeltaroConsultarNfseEnvio envio, string url, X509Certificate2 certificado, ref string resposta);
    }

    /// <summary>
    /// The integrator's log: each line goes, with its time, to log/yyyyMMdd.log under the current folder.
    /// </summary>
    public static class Log
    {
        public static void WriteLine(string texto)
        {
            DateTime agora = DateTime.Now;
            Directory.CreateDirectory("log");
            File.AppendAllText(Path.Combine("log", agora.ToString("yyyyMMdd") + ".log"), agora.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + texto + Environment.NewLine);
        }
    }
}
